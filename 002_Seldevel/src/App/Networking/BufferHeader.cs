using System.Runtime.InteropServices;

namespace App.Networking
{
    /// <summary>
    /// The header of a packet in a native capture buffer (<see cref="NativeBuffer.HeaderPointer"/>).
    /// Nothing in the program reads its fields, so none are declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BufferHeader
    {
    }
}
