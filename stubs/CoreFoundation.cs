// Stand-in for macOS CoreFoundation (the host, not available here): the called members only.
// A CFString's Handle is a GCHandle to its text, so stand-in native code can read it back.
using System;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace CoreFoundation
{
    public class CFString : INativeObject, IDisposable
    {
        private readonly string value;
        private readonly IntPtr borrowed;
        private GCHandle handle;

        public CFString(string value)
        {
            this.value = value;
            handle = GCHandle.Alloc(value);
        }

        public CFString(IntPtr handle)
        {
            borrowed = handle;
            value = handle == IntPtr.Zero ? null : (string)GCHandle.FromIntPtr(handle).Target;
        }

        public IntPtr Handle => handle.IsAllocated ? GCHandle.ToIntPtr(handle) : borrowed;

        public static implicit operator string(CFString s) => s?.value;

        public override string ToString() => value;

        public void Dispose()
        {
            if (handle.IsAllocated)
                handle.Free();
        }
    }
}
