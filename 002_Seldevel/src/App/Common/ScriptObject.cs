/*
 * Wraps the global object of a ScriptEngine2 so script functions can be called by name through
 * late binding. It keeps the engine in order to rethrow the ScriptException2 recorded by the
 * engine's site, and it releases its COM reference on Dispose.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using App.Strings;

namespace App.Common
{
    // A script object returned by a script engine whose methods can be invoked by name
    public sealed class ScriptObject : IDisposable
    {
        private object instance;
        private readonly ScriptEngine2 engine;

        internal ScriptObject(ScriptEngine2 engine, IntPtr dispatch)
        {
            this.engine = engine;
            // Builds a runtime callable wrapper over the raw dispatch pointer handed over by the
            // engine.
            instance = Marshal.GetObjectForIUnknown(dispatch);
        }

        public object Invoke(string methodName, params object[] arguments)
        {
            // After Dispose, instance is null, so any further call throws
            // InvalidOperationException.
            if (instance == null)
            {
                throw new InvalidOperationException();
            }
            if (methodName == null)
            {
                throw new ArgumentNullException(StringTable.GetString51());
            }

            try
            {
                // Arguments are passed positionally; for example, Invoke("add", 2, 3) calls the
                // script function add(2, 3).
                return instance.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, instance, arguments);
            }
            catch
            {
                if (engine.site.lastError != null)
                {
                    throw engine.site.lastError;
                }
                throw;
            }
        }

        /// <summary>
        /// Explicit implementation: callers dispose through a using block or a cast to IDisposable.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (instance != null)
            {
                Marshal.ReleaseComObject(instance);
                instance = null;
            }
        }
    }
}
