// The program's hook for the macOS stand-in: before any code of this assembly runs, its
// [DllImport("/System/Library/Frameworks/...")] calls are routed to the stand-in's native library
// (stubs/native/MacFrameworks.cs, stubs/native/macstandin.c).
using System.Runtime.CompilerServices;

namespace Apple.Interop
{
    internal static class MacFrameworksRoute
    {
        [ModuleInitializer]
        internal static void Route() => Stubs.MacFrameworks.Route(typeof(MacFrameworksRoute).Assembly);
    }
}
