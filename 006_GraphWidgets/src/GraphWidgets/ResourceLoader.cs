/*
 * Looks up binary, stream and text resources by key, trying StringResources.Cfr first and falling
 * back to ScreenResources.Resources, through one shared instance.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ImageIO;

namespace GraphWidgets
{
	public class ResourceLoader : TraceWindows.IResourceLoader
	{
		private ResourceLoader ()
		{
		}
		public byte[] ReadBytes (string key)
		{
			return GetBytesOrDefault (key, true);
		}
		/// <summary>
		/// The plain Read and Open methods pass true, so they throw when both sources return null;
		/// passing false returns null instead.
		/// </summary>
		public byte[] GetBytesOrDefault (string key, bool throwIfMissing)
		{
			var outStream = StringResources.Cfr.ReadBytes (key) ?? ScreenResources.Resources.GetBytes (key, false);
            ThrowIfMissing (throwIfMissing, (object)outStream, key);
			return outStream;
		}
		public System.IO.Stream OpenStream (string key)
		{
			return GetStreamOrDefault (key, true);
		}
		public System.IO.Stream GetStreamOrDefault (string key, bool throwIfMissing)
		{
			var stream = StringResources.Cfr.OpenStream (key) ?? ScreenResources.Resources.GetStream (key, false);
            ThrowIfMissing (throwIfMissing, (object)stream, key);
			return stream;
		}
		public string ReadText (string key)
		{
			return GetStringOrDefault (key, true);
		}
		public string GetStringOrDefault (string key, bool throwIfMissing)
		{
			var str = StringResources.Cfr.ReadText (key) ?? ScreenResources.Resources.GetString (key, false);
            ThrowIfMissing (throwIfMissing, (object)str, key);
			return str;
		}
		private void ThrowIfMissing (bool throwIfMissing, object value, string key)
		{
			if (throwIfMissing && value == null) {
				// The message is a cached string followed by the missing key.
				throw new System.Exception (App.StringTables.StringCache.gw () + key);
			}
		}

		/// <summary>
		/// The only instance, since the constructor is private.
		/// </summary>
		public static ResourceLoader Instance = new ResourceLoader ();
	}
}
