// Stand-in for macOS ObjCRuntime (the host, not available here): the called members only,
// in the classic Xamarin.Mac shape (an `IntPtr Handle`).
using System;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    public static class Runtime
    {
        // A stand-in object handle is a GCHandle to the object.
        public static NSObject GetNSObject(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target as NSObject;
        }
    }
}
