/*
 * Loads named resources as bytes, a stream or text through one shared instance. Each lookup asks
 * ResourceLocator first and falls back to ScreenResources with that source's own error reporting
 * turned off. The Read and Open methods require a result and throw when both sources return null;
 * the Get methods called with c false may return null.
 */
namespace Apple.Interop
{
    public class ResourceLoader : IDocumentStore
    {
        public static ResourceLoader Instance = new ResourceLoader();

        private ResourceLoader()
        {
        }

        public byte[] ReadBytes(string b)
        {
            return GetBytes(b, true);
        }

        public byte[] GetBytes(string b,
                        bool c)
        {
            // The ?? operator consults the fallback only when the first source returns null.
            byte[] d = ResourceLocator.Instance.ReadBytes(b)
                    ?? ScreenResources.Resources.GetBytes(b, false);

            EnsureFound(c, d, b);

            return d;
        }


        public System.IO.Stream OpenRead(string b)
        {
            return GetStream(b, true);
        }

        public System.IO.Stream GetStream(string b,
                              bool c)
        {
            System.IO.Stream d = ResourceLocator.Instance.OpenRead(b)
                                 ?? ScreenResources.Resources.GetStream(b, false);

            EnsureFound(c, d, b);

            return d;
        }

        public string ReadText(string b)
        {
            return GetString(b, true);
        }

        public string GetString(string b,
                        bool c)
        {
            string d = ResourceLocator.Instance.ReadText(b)
                    ?? ScreenResources.Resources.GetString(b, false);

            EnsureFound(c, d, b);

            return d;
        }

        /// <summary>
        /// Throws only when a result is required (b) and missing, and appends the resource name d
        /// to the message.
        /// </summary>
        private void EnsureFound(bool b,
                       object c,
                       string d)
        {
            if (b && c == null) {
                throw new System.Exception(Native.StringTable.GetString10() + d);
            }
        }
    }
}
