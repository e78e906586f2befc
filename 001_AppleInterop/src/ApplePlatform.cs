/*
 * Declares P/Invoke bindings for CoreFoundation's retain and release calls, and an interface that
 * reads a document at a path as bytes, text or a stream.
 */
using System.IO;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace Apple.Interop
{
    public static class CoreFoundationNative
    {
        /// <summary>
        /// Each CFRetain on a handle must be balanced by exactly one CFRelease, or the object leaks
        /// or is freed early.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        internal static extern void CFRelease(nint handle);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRetain")]
        internal static extern nint CFRetain(nint handle);
    }
    public interface IDocumentStore
    {
        byte[] ReadBytes(string path);
        string ReadText(string path);
        Stream OpenRead(string path);
    }
}
