using System;

namespace ScreenService
{
    /// <summary>
    /// A request for a resource handed to the <see cref="ScreenResourceLoader"/>'s handlers: a
    /// handler that has the resource sets <see cref="Data"/> and <see cref="Handled"/> (it may also
    /// note the path it read the resource from). el, ek and eL are the obfuscated names of
    /// Handled, Path and Data.
    /// </summary>
    public class ResourceRequestEventArgs : EventArgs
    {
        public ResourceRequestEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        public byte[] Data { get; set; }

        public bool Handled { get; set; }

        public bool el { get => Handled; set => Handled = value; }

        public string ek { get => Path; set => Path = value; }

        public byte[] eL { get => Data; set => Data = value; }
    }
}
