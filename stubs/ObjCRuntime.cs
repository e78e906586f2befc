// Stand-in for macOS ObjCRuntime (the host, not available here): the called members only,
// in the classic Xamarin.Mac shape (an `IntPtr Handle`). A selector sent to an object runs the
// method marked with [Export] or [Action] of that selector's name, as the Objective-C runtime does.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    public class Selector : IEquatable<Selector>
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Equals(Selector other) => other != null && other.Name == Name;
        public override bool Equals(object obj) => Equals(obj as Selector);
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        public override string ToString() => Name;

        // The method of the target's class exported under this selector, or null.
        internal MethodInfo FindMethod(object target)
        {
            if (target == null || Name == null)
                return null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var m in type.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    var export = m.GetCustomAttribute<ExportAttribute>(false);
                    if (export != null && export.Selector == Name)
                        return m;
                }
            }
            return null;
        }

        // Sends the selector to the target with the arguments; false when the target has no such method.
        internal bool TrySend(object target, out object result, params object[] args)
        {
            result = null;
            var method = FindMethod(target);
            if (method == null)
                return false;
            var parameters = method.GetParameters();
            var call = new object[parameters.Length];
            for (var i = 0; i < call.Length; i++)
                call[i] = i < args.Length ? args[i] : null;
            try
            {
                result = method.Invoke(method.IsStatic ? null : target, call);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }
    }

    public enum MarshalManagedExceptionMode
    {
        Default = 0,
        UnwindNativeCode = 1,
        ThrowObjectiveCException = 2,
        Abort = 3,
        Disable = 4,
    }

    public enum MarshalObjectiveCExceptionMode
    {
        Default = 0,
        UnwindManagedCode = 1,
        ThrowManagedException = 2,
        Abort = 3,
        Disable = 4,
    }

    public class MarshalManagedExceptionEventArgs
    {
        public Exception Exception { get; set; }
        public MarshalManagedExceptionMode ExceptionMode { get; set; }
    }

    public class MarshalObjectiveCExceptionEventArgs
    {
        public NSException Exception { get; set; }
        public MarshalObjectiveCExceptionMode ExceptionMode { get; set; }
    }

    public delegate void MarshalManagedExceptionHandler(object sender, MarshalManagedExceptionEventArgs args);

    public delegate void MarshalObjectiveCExceptionHandler(object sender, MarshalObjectiveCExceptionEventArgs args);

    public static class Runtime
    {
        // Raised when managed code called back from the main loop throws.
        public static event MarshalManagedExceptionHandler MarshalManagedException;

        // Raised when native code throws into managed code (nothing native throws here).
        public static event MarshalObjectiveCExceptionHandler MarshalObjectiveCException;

        // A stand-in object handle is a GCHandle to the object.
        public static NSObject GetNSObject(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target as NSObject;
        }

        // Hands an exception thrown by a main-loop callback to the handlers. As AppKit reports an exception
        // from event handling and goes on, the loop goes on (true), unless a handler asks to abort (false).
        internal static bool ReportManagedException(Exception e)
        {
            var args = new MarshalManagedExceptionEventArgs { Exception = e, ExceptionMode = MarshalManagedExceptionMode.ThrowObjectiveCException };
            var handlers = MarshalManagedException;
            if (handlers == null)
                Console.Error.WriteLine(e);
            else
                handlers(null, args);
            return args.ExceptionMode != MarshalManagedExceptionMode.Abort;
        }
    }
}
