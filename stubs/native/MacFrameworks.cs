// Stand-in for the macOS frameworks' native side (the host, not available here): routes an assembly's
// [DllImport("/System/Library/Frameworks/...")] calls (CoreFoundation, CFNetwork, SystemConfiguration,
// Foundation, ApplicationServices) to libmacstandin.so, built from stubs/native/macstandin.c next to the
// program, and answers that library's callbacks: the text of a CFString handle (a GCHandle to its text, see
// CoreFoundation.cs) and new CFString/NSString handles, and runs run-loop callouts on the main loop.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Foundation;

namespace Stubs
{
    public static unsafe class MacFrameworks
    {
        public const string LibraryFile = "libmacstandin.so";
        private const string FrameworksPrefix = "/System/Library/Frameworks/";

        private static readonly object gate = new object();
        private static IntPtr library;
        private static delegate* unmanaged<IntPtr, void> cfRelease;

        [StructLayout(LayoutKind.Sequential)]
        private struct Callbacks
        {
            public delegate* unmanaged<IntPtr, byte*, int, int> StringUtf8;
            public delegate* unmanaged<byte*, IntPtr> CFStringNew;
            public delegate* unmanaged<byte*, IntPtr> NSStringNew;
            public delegate* unmanaged<IntPtr, void> HandleFree;
            public delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr, void> PostMain;
        }

        // Sends the assembly's framework calls to the stand-in library (its other imports load as usual).
        public static void Route(Assembly assembly)
        {
            NativeLibrary.SetDllImportResolver(assembly, (name, _, _) =>
                name.StartsWith(FrameworksPrefix, StringComparison.Ordinal) ? Load() : IntPtr.Zero);
        }

        // Loads the stand-in library once, beside this assembly, and registers the callbacks.
        public static IntPtr Load()
        {
            lock (gate)
            {
                if (library != IntPtr.Zero)
                    return library;
                var folder = Path.GetDirectoryName(typeof(MacFrameworks).Assembly.Location);
                var lib = NativeLibrary.Load(Path.Combine(string.IsNullOrEmpty(folder) ? AppContext.BaseDirectory : folder, LibraryFile));
                cfRelease = (delegate* unmanaged<IntPtr, void>)NativeLibrary.GetExport(lib, "CFRelease");
                var callbacks = new Callbacks
                {
                    StringUtf8 = &StringUtf8,
                    CFStringNew = &CFStringNew,
                    NSStringNew = &NSStringNew,
                    HandleFree = &HandleFree,
                    PostMain = &PostMain,
                };
                ((delegate* unmanaged<Callbacks*, void>)NativeLibrary.GetExport(lib, "MacStandInRegister"))(&callbacks);
                library = lib;
                return library;
            }
        }

        // The UTF-8 text of a CFString or NSString handle into the buffer (NUL-ended) when it fits; its length
        // in bytes, or -1 when the handle holds no text.
        [UnmanagedCallersOnly]
        private static int StringUtf8(IntPtr handle, byte* buffer, int capacity)
        {
            try
            {
                var text = GCHandle.FromIntPtr(handle).Target switch
                {
                    string s => s,
                    NSString s => s.ToString(),
                    _ => null,
                };
                if (text == null)
                    return -1;
                var bytes = Encoding.UTF8.GetBytes(text);
                if (bytes.Length < capacity)
                {
                    bytes.AsSpan().CopyTo(new Span<byte>(buffer, capacity));
                    buffer[bytes.Length] = 0;
                }
                return bytes.Length;
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }

        [UnmanagedCallersOnly]
        private static IntPtr CFStringNew(byte* utf8) =>
            GCHandle.ToIntPtr(GCHandle.Alloc(Marshal.PtrToStringUTF8((IntPtr)utf8)));

        [UnmanagedCallersOnly]
        private static IntPtr NSStringNew(byte* utf8) =>
            GCHandle.ToIntPtr(GCHandle.Alloc(new NSString(Marshal.PtrToStringUTF8((IntPtr)utf8))));

        [UnmanagedCallersOnly]
        private static void HandleFree(IntPtr handle) => GCHandle.FromIntPtr(handle).Free();

        // A run-loop source's callout runs on the main thread, as sources added to the main run loop do; while
        // no thread runs the main loop, it runs at once. Then the store and keys it was given are released.
        [UnmanagedCallersOnly]
        private static void PostMain(IntPtr callout, IntPtr store, IntPtr keys, IntPtr info)
        {
            Action run = () =>
            {
                try
                {
                    ((delegate* unmanaged<IntPtr, IntPtr, IntPtr, void>)callout)(store, keys, info);
                }
                finally
                {
                    cfRelease(keys);
                    cfRelease(store);
                }
            };
            if (MainLoop.IsBound)
            {
                MainLoop.Post(run);
                return;
            }
            try
            {
                run();
            }
            catch (Exception e)
            {
                ObjCRuntime.Runtime.ReportManagedException(e);
            }
        }
    }
}
