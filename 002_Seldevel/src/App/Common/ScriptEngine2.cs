/*
 * Creates a COM scripting engine from a ProgID or CLSID string and attaches a ScriptSite, which
 * supplies named host objects and records script errors. The constructor picks the 32-bit or
 * 64-bit dispatch interface from pointer size and initializes it. ParseScript then sets the engine
 * running and either evaluates an expression for its value, or runs statements and wraps the
 * engine's global object in a ScriptObject. Script failures surface as the ScriptException2 the
 * site built, thrown in place of the COM exception. Dispose releases the COM references.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;
using System.Threading;
using App.Strings;

namespace App.Common
{
    // Hosts a Windows Active Scripting engine, given by ProgID or CLSID, to run scripts and evaluate expressions
    public sealed partial class ScriptEngine2 : IDisposable
    {
        public const string EvalMethodName = "EvalMethod";
        public const string JavaScriptName = "javascript";
        public const string JavaScriptLanguage = "javascript";
        public const string VbScriptLanguage = "vbscript";
        public const string ScriptEngineClassId = "{16d51579-a30b-4c8b-a276-0ff4dc41e755}";

        private IScriptControl scriptControl;
        private IScriptDispatch32 dispatch32;
        private IScriptDispatch64 dispatch64;
        internal ScriptSite site;
        private Version version;
        private string engineName;

        /// <summary>
        /// HRESULTs the site returns to the engine: TypeElementNotFound for a name never
        /// registered, NotImplemented for a CodeOnly request.
        /// </summary>
        private const int TypeElementNotFound = -2147319765;
        private const int NotImplemented = -2147467263;
        /// <summary>
        /// Indexes handed to INamedItemValues.GetItemValue to read engine properties.
        /// </summary>
        private const int EngineNameProperty = 0;
        private const int MajorVersionProperty = 1;
        private const int MinorVersionProperty = 2;
        private const int BuildVersionProperty = 3;

        /// <summary>
        /// Unlike the constructor, an unknown language returns null rather than throwing, because
        /// both type lookups pass false. An engine without INamedItemValues reports version
        /// 1.0.0.0.
        /// </summary>
        public static Version GetEngineVersion(string language)
        {
            if (language == null)
            {
                throw new ArgumentNullException(StringTable.GetString44());
            }

            Type engineType;
            Guid classId;
            if (Guid.TryParse(language, out classId))
            {
                engineType = Type.GetTypeFromCLSID(classId, false);
            }
            else
            {
                engineType = Type.GetTypeFromProgID(language, false);
            }

            if (engineType == null)
            {
                return null;
            }

            var control = Activator.CreateInstance(engineType) as IScriptControl;
            if (control == null)
            {
                return null;
            }

            var values = control as INamedItemValues;
            if (values == null)
            {
                return new Version(1, 0, 0, 0);
            }

            // The layout is major.minor.OSbuild.engineBuild. For example, engine values 5, 8 and
            // 16384 on OS build 19045 give 5.8.19045.16384.
            int major = ReadValue(values, MajorVersionProperty, 0);
            int minor = ReadValue(values, MinorVersionProperty, 0);
            int build = ReadValue(values, BuildVersionProperty, 0);
            var result = new Version(major, minor, Environment.OSVersion.Version.Build, build);
            Marshal.ReleaseComObject(values);
            Marshal.ReleaseComObject(control);
            return result;
        }

        /// <summary>
        /// A nonzero HRESULT or a failed conversion yields defaultValue. For example, a property
        /// returned as the string "5" converts to int 5 through Convert.ChangeType, while "abc"
        /// gives the default.
        /// </summary>
        private static T ReadValue<T>(INamedItemValues values, int index, T defaultValue)
        {
            object value;
            if (values.GetItemValue(index, IntPtr.Zero, out value) != 0)
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Unlike GetEngineVersion, an unknown ProgID or CLSID throws here, because both lookups
        /// pass true.
        /// </summary>
        public ScriptEngine2(string language)
        {
            if (language == null)
            {
                throw new ArgumentNullException(StringTable.GetString44());
            }

            Type engineType;
            Guid classId;
            if (Guid.TryParse(language, out classId))
            {
                engineType = Type.GetTypeFromCLSID(classId, true);
            }
            else
            {
                engineType = Type.GetTypeFromProgID(language, true);
            }

            scriptControl = Activator.CreateInstance(engineType) as IScriptControl;
            // A created object that does not expose IScriptControl is rejected with
            // ArgumentException.
            if (scriptControl == null)
            {
                throw new ArgumentException(language + StringTable.GetString45(), StringTable.GetString44());
            }

            // The site is attached before dispatch initialization, so the engine's later callbacks
            // for named items, locale and errors all reach it.
            site = new ScriptSite();
            scriptControl.SetSite(site);

            // A 4-byte pointer means a 32-bit process, which uses IScriptDispatch32; otherwise
            // IScriptDispatch64 is used. Only one of the two fields is ever set, and ParseScript
            // and Dispose branch on which one.
            if (IntPtr.Size == 4)
            {
                dispatch32 = (IScriptDispatch32)scriptControl;
                dispatch32.InitializeDispatch();
            }
            else
            {
                dispatch64 = (IScriptDispatch64)scriptControl;
                dispatch64.InitializeDispatch();
            }
        }

        /// <summary>
        /// Read from the engine once and cached, using the same layout as GetEngineVersion.
        /// </summary>
        public Version Version
        {
            get
            {
                if (version == null)
                {
                    int major = GetValue(MajorVersionProperty, 0);
                    int minor = GetValue(MinorVersionProperty, 0);
                    int build = GetValue(BuildVersionProperty, 0);
                    version = new Version(major, minor, Environment.OSVersion.Version.Build, build);
                }
                return version;
            }
        }

        /// <summary>
        /// Cached after the first read. If the engine cannot supply a name it stays string.Empty,
        /// which is non-null, so the engine is not asked again.
        /// </summary>
        public string EngineName
        {
            get
            {
                if (engineName == null)
                {
                    engineName = GetValue(EngineNameProperty, string.Empty);
                }
                return engineName;
            }
        }

        /// <summary>
        /// Reads an engine property by index and converts it to T, falling back to defaultValue if
        /// either the read or the conversion fails.
        /// </summary>
        public T GetValue<T>(int index, T defaultValue)
        {
            object value;
            if (!TryGetValueByIndex(index, out value))
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        public bool TryGetValueByIndex(int index, out object value)
        {
            value = null;
            var values = scriptControl as INamedItemValues;
            if (values == null)
            {
                return false;
            }
            // Only an HRESULT of 0 counts as success; any other code makes this false.
            return values.GetItemValue(index, IntPtr.Zero, out value) == 0;
        }

        /// <summary>
        /// Returns false when the engine lacks INamedItemValues or the set call returns a nonzero
        /// HRESULT.
        /// </summary>
        public bool TrySetValue(int index, object value)
        {
            var values = scriptControl as INamedItemValues;
            if (values == null)
            {
                return false;
            }
            return values.SetItemValue(index, IntPtr.Zero, ref value) == 0;
        }

        public void SetNamedItem(string name, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(StringTable.GetString46());
            }

            // Registers the name with the engine as a visible global, and stores the value in the
            // site, which hands it out when the engine calls GetItemDispatch. Setting the same
            // name again replaces the stored value.
            scriptControl.AddNamedItem(name, ItemAddFlags.IsVisible | ItemAddFlags.IsGlobal);
            site.namedItems[name] = value;
        }

        public static object Evaluate(string language, string expression)
        {
            // The typed null array binds this call to the params overload with namedItems null, so
            // no items are registered.
            return Evaluate(language, expression, (KeyValuePair<string, object>[])null);
        }

        public static object Evaluate(string language, string expression, params KeyValuePair<string, object>[] namedItems)
        {
            if (language == null)
            {
                throw new ArgumentNullException(StringTable.GetString44());
            }
            if (expression == null)
            {
                throw new ArgumentNullException(StringTable.GetString47());
            }

            // A fresh engine is created and disposed for each call, so named items and script
            // state never carry over between calls.
            using (var engine = new ScriptEngine2(language))
            {
                if (namedItems != null)
                {
                    foreach (var item in namedItems)
                    {
                        engine.SetNamedItem(item.Key, item.Value);
                    }
                }
                return engine.EvaluateExpression(expression);
            }
        }

        /// <summary>
        /// Returns the value the engine computes. If the site recorded a script error, that error
        /// is thrown as ScriptException2.
        /// </summary>
        public object EvaluateExpression(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(StringTable.GetString47());
            }
            return ParseScript(expression, true);
        }

        /// <summary>
        /// Runs statements, such as function definitions, and returns the engine's global object,
        /// so those functions can be called through ScriptObject.Invoke. The cast holds because the
        /// statement path of ParseScript returns a ScriptObject.
        /// </summary>
        public ScriptObject GetObject(string script)
        {
            if (script == null)
            {
                throw new ArgumentNullException(StringTable.GetString48());
            }
            return (ScriptObject)ParseScript(script, false);
        }

        private object ParseScript(string text, bool isExpression)
        {
            // The engine is switched to Running before each parse, so the text runs immediately.
            scriptControl.SetState(ScriptState.Running);

            object result;
            InvokeFlags flags = InvokeFlags.None;
            if (isExpression)
            {
                // ResultRequired asks the engine to hand back the expression's value; statements
                // run without it.
                flags |= InvokeFlags.ResultRequired;
            }

            EXCEPINFO exceptionInfo;
            try
            {
                if (dispatch32 != null)
                {
                    if (isExpression)
                    {
                        // On the 32-bit path the expression gets a fixed StringTable prefix. Its
                        // value is read back afterwards from the global object rather than from
                        // result.
                        text = StringTable.GetString49() + text;
                    }
                    dispatch32.InvokeNamedMember32(text, null, IntPtr.Zero, null, 0, 0u, flags, out result, out exceptionInfo);
                }
                else
                {
                    dispatch64.InvokeNamedMember64(text, null, IntPtr.Zero, null, 0L, 0u, flags, out result, out exceptionInfo);
                }
            }
            catch
            {
                // The site's OnScriptError stores a ScriptException2 with line, column and source
                // text, and that exception is thrown in place of the COM one. OnEnterScript clears
                // it when each script run starts.
                if (site.lastError != null)
                {
                    throw site.lastError;
                }
                throw;
            }

            IntPtr dispatch;
            // Statement path: the global object is wrapped so that functions defined by the script
            // can be invoked. The ScriptObject owns that reference and releases it on Dispose.
            if (!isExpression)
            {
                scriptControl.GetScriptDispatch(null, out dispatch);
                return new ScriptObject(this, dispatch);
            }

            // On the 64-bit path, result already holds the expression's value.
            if (dispatch32 == null)
            {
                return result;
            }

            // 32-bit path: the value is fetched through late binding, by reading a
            // StringTable-named property of the global object.
            scriptControl.GetScriptDispatch(null, out dispatch);
            object scriptObject = Marshal.GetObjectForIUnknown(dispatch);
            try
            {
                return scriptObject.GetType().InvokeMember(StringTable.GetString50(), BindingFlags.GetProperty, null, scriptObject, null);
            }
            catch
            {
                if (site.lastError != null)
                {
                    throw site.lastError;
                }
                throw;
            }
        }

        public void Dispose()
        {
            // Each field is nulled after release, so a second Dispose does nothing. ScriptObjects
            // created earlier hold their own references.
            if (dispatch32 != null)
            {
                Marshal.ReleaseComObject(dispatch32);
                dispatch32 = null;
            }

            if (dispatch64 != null)
            {
                Marshal.ReleaseComObject(dispatch64);
                dispatch64 = null;
            }

            if (scriptControl != null)
            {
                Marshal.ReleaseComObject(scriptControl);
                scriptControl = null;
            }
        }

        /// <summary>
        /// Host callback object the engine calls into. It serves registered named items, reports
        /// the current thread's culture as the locale, and turns script errors into a
        /// ScriptException2 kept in lastError. ParseScript and ScriptObject read lastError to
        /// rethrow it.
        /// </summary>
        internal class ScriptSite : IScriptSite
        {
            internal ScriptException2 lastError;
            internal Dictionary<string, object> namedItems = new Dictionary<string, object>();

            int IScriptSite.GetLcid(out int lcid)
            {
                // Scripts use the calling thread's culture, for example LCID 1033 for en-US.
                lcid = Thread.CurrentThread.CurrentCulture.LCID;
                return 0;
            }

            int IScriptSite.GetItemDispatch(string name, NamedItemFlags flags, out IntPtr item, IntPtr typeInfo)
            {
                item = IntPtr.Zero;
                // Requests carrying the CodeOnly flag are declined with NotImplemented; only
                // requests for the item's object are served.
                if ((flags & NamedItemFlags.CodeOnly) == NamedItemFlags.CodeOnly)
                {
                    return NotImplemented;
                }

                object value;
                if (!namedItems.TryGetValue(name, out value))
                {
                    return TypeElementNotFound;
                }

                // GetIUnknownForObject returns an AddRef'd IUnknown for the managed value, and the
                // engine takes over that reference.
                item = Marshal.GetIUnknownForObject(value);
                return 0;
            }

            int IScriptSite.GetDocVersionString(out string version)
            {
                version = null;
                return 0;
            }

            /// <summary>
            /// Termination and state changes are acknowledged with success and otherwise ignored.
            /// </summary>
            int IScriptSite.OnScriptTerminate(object result, EXCEPINFO exceptionInfo)
            {
                return 0;
            }

            int IScriptSite.OnStateChange(ScriptState state)
            {
                return 0;
            }

            int IScriptSite.OnScriptError(IScriptError error)
            {
                string sourceLine = null;
                // Source text is optional. A failure to read it is swallowed, and the message then
                // uses the shorter format.
                try
                {
                    error.GetSourceLineText(out sourceLine);
                }
                catch
                {
                }

                uint context;
                int line, column;
                error.GetSourcePosition(out context, out line, out column);
                line++;
                column++;

                EXCEPINFO exceptionInfo;
                error.GetExceptionInfo(out exceptionInfo);

                string format;
                if (!string.IsNullOrEmpty(sourceLine))
                {
                    format = StringTable.GetErrorFormatWithSource();
                }
                else
                {
                    format = StringTable.GetErrorFormat();
                }

                // Format arguments, in order, are scode, source, description, line, column and
                // source line. The structured fields are also set, so callers need not parse the
                // message.
                lastError = new ScriptException2(string.Format(format, exceptionInfo.scode, exceptionInfo.bstrSource, exceptionInfo.bstrDescription, line, column, sourceLine));
                lastError.Column = column;
                lastError.Description = exceptionInfo.bstrDescription;
                lastError.Line = line;
                lastError.ErrorCode = exceptionInfo.scode;
                lastError.SourceText = sourceLine;
                return 0;
            }

            int IScriptSite.OnEnterScript()
            {
                // Clearing on entry keeps lastError tied to the latest script run.
                lastError = null;
                return 0;
            }

            int IScriptSite.OnLeaveScript()
            {
                return 0;
            }
        }

        /// <summary>
        /// COM declarations bound to the engine by IID. PreserveSig makes methods return raw
        /// HRESULTs instead of throwing, and member order must match the native vtable layout.
        /// </summary>
        [Guid("BB1A2AE1-A4F9-11cf-8F20-00805F2CD064")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IScriptControl
        {
            [PreserveSig]
            int SetSite(IScriptSite site);
            [PreserveSig]
            int GetEngineInterface(Guid interfaceId, out IntPtr result);
            [PreserveSig]
            int SetState(ScriptState state);
            [PreserveSig]
            int GetState(out ScriptState state);
            [PreserveSig]
            int Close();
            [PreserveSig]
            int AddNamedItem(string name, ItemAddFlags flags);
            [PreserveSig]
            int SetScriptParser(Guid typeLibId, uint major, uint minor, uint flags);
            [PreserveSig]
            int GetScriptDispatch(string itemName, out IntPtr dispatch);
            [PreserveSig]
            int GetThreadId(out uint threadId);
            [PreserveSig]
            int GetThreadState(uint win32ThreadId, out uint threadId);
            [PreserveSig]
            int GetThreadResult(uint threadId, out ScriptThreadState state);
            [PreserveSig]
            int InterruptThread(uint threadId, out EXCEPINFO exceptionInfo, uint flags);
            [PreserveSig]
            int CloneScriptControl(out IScriptControl clone);
        }

        [Guid("DB01A1E3-A42B-11cf-8F20-00805F2CD064")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IScriptSite
        {
            [PreserveSig]
            int GetLcid(out int lcid);
            [PreserveSig]
            int GetItemDispatch(string name, NamedItemFlags flags, out IntPtr item, IntPtr typeInfo);
            [PreserveSig]
            int GetDocVersionString(out string version);
            [PreserveSig]
            int OnScriptTerminate(object result, EXCEPINFO exceptionInfo);
            [PreserveSig]
            int OnStateChange(ScriptState state);
            [PreserveSig]
            int OnScriptError(IScriptError error);
            [PreserveSig]
            int OnEnterScript();
            [PreserveSig]
            int OnLeaveScript();
        }

        /// <summary>
        /// The 32-bit and 64-bit variants differ in the width of sourceContext in
        /// InvokeNamedMember, so process bitness decides which declaration fits.
        /// </summary>
        [Guid("BB1A2AE2-A4F9-11cf-8F20-00805F2CD064")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IScriptDispatch32
        {
            [PreserveSig]
            int InitializeDispatch();
            [PreserveSig]
            int ExecuteProcedure(string code, string formalParams, string procedureName, string itemName, string context, string delimiter, IntPtr sourceContext, uint startingLine, InvokeFlags flags, out string result, out EXCEPINFO exceptionInfo);
            [PreserveSig]
            int InvokeNamedMember32(string code, string itemName, IntPtr context, string delimiter, int sourceContext, uint startingLine, InvokeFlags flags, out object result, out EXCEPINFO exceptionInfo);
        }

        /// <summary>
        /// These values are passed to the engine as-is, so they must keep these exact numbers.
        /// </summary>
        [Flags]
        private enum InvokeFlags
        {
            None = 0,
            ResultRequired = 32,
            Reserved = 64,
        }

        [Flags]
        private enum ItemAddFlags
        {
            IsVisible = 2,
            IsGlobal = 4,
        }

        /// <summary>
        /// Numeric values match the engine's states; ParseScript only ever sets Running.
        /// </summary>
        private enum ScriptState
        {
            Uninitialized = 0,
            Initialized = 1,
            Running = 2,
            Disconnected = 3,
            Closed = 4,
            Destroyed = 5,
        }

        [Guid("4954E0D0-FBC7-11D1-8410-006008C3FBFC")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface INamedItemValues
        {
            [PreserveSig]
            int GetItemValue(int index, IntPtr reserved, out object value);
            [PreserveSig]
            int SetItemValue(int index, IntPtr reserved, ref object value);
        }

        [Guid("EAE1BA61-A4ED-11cf-8F20-00805F2CD064")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IScriptError
        {
            [PreserveSig]
            int GetExceptionInfo(out EXCEPINFO exceptionInfo);
            [PreserveSig]
            int GetSourcePosition(out uint context, out int line, out int column);
            [PreserveSig]
            int GetSourceLineText(out string sourceLine);
        }

        [Guid("C7EF7658-E1EE-480E-97EA-D52CB4D76D17")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IScriptDispatch64
        {
            [PreserveSig]
            int InitializeDispatch();
            [PreserveSig]
            int ExecuteProcedure(string code, string formalParams, string procedureName, string itemName, string context, string delimiter, IntPtr sourceContext, uint startingLine, InvokeFlags flags, out string result, out EXCEPINFO exceptionInfo);
            [PreserveSig]
            int InvokeNamedMember64(string code, string itemName, IntPtr context, string delimiter, long sourceContext, uint startingLine, InvokeFlags flags, out object result, out EXCEPINFO exceptionInfo);
        }

        [Flags]
        private enum NamedItemFlags
        {
            CodeOnly = 2,
        }
    }
}
