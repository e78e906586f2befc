// Stand-in for macOS ObjCRuntime (the host, not available here): the called members only,
// in the classic Xamarin.Mac shape (an `IntPtr Handle`).
using System;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }
}
