using System;
using System.Collections.Generic;
using CoreGraphics;
using D;

namespace Apple.Interop
{
	public static class ColorExtensions
	{
		public static CGColor ToCGColor(this ColorSpec color)
		{
			if (!ColorSpecToNativeColor.TryGetValue(color, out var native))
			{
				native = new CGColor((nfloat)color.f(), (nfloat)color.G(), (nfloat)color.g(), (nfloat)color.H());
			}
			return native;
		}

		private static Dictionary<ColorSpec, CGColor>
			ColorSpecToNativeColor = new Dictionary<ColorSpec, CGColor>();
	}
}
