using System;
using AppKit;

namespace Callbacks
{
    /// <summary>Fonts of the grid cells.</summary>
    public static class FontFactory
    {
        /// <summary>The system font with digits of one width (columns of figures line up); regular weight unless given.</summary>
        public static NSFont MonospacedDigitSystemFont(nfloat size, nfloat? weight) =>
            NSFont.MonospacedDigitSystemFontOfSize(size, weight ?? NSFontWeight.Regular);
    }
}
