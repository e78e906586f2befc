/*
 * Wraps one Jint engine that runs user scripts alongside a fixed set of host helpers and
 * caller-supplied variables, and turns script failures into ScriptException with source positions.
 * The static ModulePath must be set before any instance is built. The engine runs in debug mode,
 * so OnStep keeps lastLocation on the current statement. scriptText holds the text being run, so
 * SourceLineProvider can map an error's line back to its source text. Rebuilding the engine, as
 * AppendScript does, replays every entry in Variables.
 */
using App.Strings;
using Jint;
using Jint.Native;
using Jint.Parser;
using Jint.Runtime;
using Jint.Runtime.Debugger;
using ScriptEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Seldevel.Utils;

#nullable disable

namespace App.Common
{
    public partial class HtmlDocument
    {
        /// <summary>
        /// Shared by all instances and given to every engine; the constructor throws while it is
        /// null.
        /// </summary>
        public static string ModulePath = null;
        /// <summary>
        /// Called once per InitializeEngine, and its result is stored in the engine as a fixed
        /// boolean, so later changes only show after a rebuild.
        /// </summary>
        public static Func<bool> DebugProbe = new Func<bool>(DefaultDebugProbe);
        public ParserOptions ParseOptions = new ParserOptions();
        private string sourceName = StringTable.GetString10();
        /// <summary>
        /// Kept so that InitializeEngine can replay these values onto a newly built engine.
        /// </summary>
        public Dictionary<string, object> Variables = new Dictionary<string, object>();
        /// <summary>
        /// Scripts already passed to LoadScript or AppendScript; AppendScript checks it so a script
        /// it has seen is not appended twice.
        /// </summary>
        public List<string> LoadedScripts = new List<string>();
        /// <summary>
        /// Text of the script most recently executed, which GetSourceLine splits to show the
        /// offending line.
        /// </summary>
        private string scriptText = StringTable.GetString10();
        private bool strictMode;
        private IEnumerable<Type> clrTypes;
        private Action<Options> configure;
        /// <summary>
        /// Defaults to GetSourceLine, but can be replaced; every error message gets its source text
        /// through it.
        /// </summary>
        public Func<int, string> SourceLineProvider;
        /// <summary>
        /// Start of the last statement the engine stepped into; it stays null until a script runs.
        /// </summary>
        private Location lastLocation;
        public static bool TraceEnabled = false;
        private Engine engine;

        private static bool DefaultDebugProbe()
        {
            return false;
        }

        public bool GetStrictMode() => strictMode;

        public void SetStrictMode(bool value) => strictMode = value;

        public IEnumerable<Type> GetClrTypes() => clrTypes;

        public void SetClrTypes(IEnumerable<Type> value) => clrTypes = value;

        public Action<Options> GetConfigure() => configure;

        public void SetConfigure(Action<Options> value) => configure = value;

        public string GetSourceName() => sourceName;

        public void SetSourceName(string value) => sourceName = value;

        public HtmlDocument(
          Action<Options> configure = null,
          IEnumerable<Type> clrTypes = null,
          bool strictMode = false)
        {
            if (HtmlDocument.ModulePath == null)
                throw new Exception(StringTable.GetString11());
            this.SetStrictMode(strictMode);
            this.SetClrTypes(clrTypes);
            this.SetConfigure(configure);
            this.SourceLineProvider = new Func<int, string>(this.GetSourceLine);
            this.InitializeEngine();
        }

        /// <summary>
        /// Updates an existing entry or adds a new one, then pushes the value into the current
        /// engine; it returns this so calls can be chained.
        /// </summary>
        public HtmlDocument SetValue(string name, object value)
        {
            if (this.Variables.ContainsKey(name))
                this.Variables[name] = value;
            else
                this.Variables.Add(name, value);
            this.GetEngine().SetValue(name, value);
            return this;
        }

        public void InitializeEngine()
        {
            // Each call discards the previous engine and all its script state; ConfigureOptions
            // runs while the new engine is built.
            this.SetEngine(new Engine(new Action<Options>(this.ConfigureOptions)));
            this.GetEngine().Step += new Engine.DebugStepDelegate(this.OnStep);
            this.GetEngine().SetValue(StringTable.GetString2(), new Action<object>(this.OnBreak));
            this.GetEngine().SetValue(StringTable.GetString3(), new Action<string>(Console.WriteLine));
            this.GetEngine().SetValue(StringTable.GetString4(), new JavascriptHelper());
            this.GetEngine().SetValue(StringTable.GetString5(), HtmlDocument.ModulePath);
            this.GetEngine().SetValue(StringTable.GetString6(), HtmlDocument.TraceEnabled);
            this.GetEngine().SetValue(StringTable.GetString7(), HtmlDocument.DebugProbe());
            this.GetEngine().SetValue(StringTable.GetString8(), new Func<double, string>(TimeSpanParser.SecondsToDisplay));
            this.GetEngine().SetValue(StringTable.GetString9(), new Func<string, TimeSpan>(TimeSpanParser.TimeSpanFromString));
            // User variables are applied last, so one that shares a name with a built-in above
            // replaces it in the new engine.
            foreach (KeyValuePair<string, object> keyValuePair in this.Variables)
                this.GetEngine().SetValue(keyValuePair.Key, keyValuePair.Value);
        }

        private StepMode OnStep(object sender, DebugInformation debugInfo)
        {
            this.lastLocation = debugInfo.CurrentStatement.Location;
            // Into keeps the engine stepping through every statement, so lastLocation stays
            // current.
            return StepMode.Into;
        }

        public int GetCurrentLine()
        {
            Location location = this.lastLocation;
            // -1 means no statement has been stepped yet.
            return location == null ? -1 : location.Start.Line;
        }

        public Engine GetEngine()
        {
            return this.engine;
        }

        private void SetEngine(Engine value)
        {
            this.engine = value;
        }

        private void OnBreak(object value)
        {
            // Exposed to scripts; the argument is ignored, and nothing happens unless a debugger
            // is attached.
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        public string GetSourceLine(int line)
        {
            // Line endings are normalized by a replacement, then the text is split on each
            // character of Environment.NewLine.
            string[] strArray = this.scriptText.Replace(StringTable.GetString12(), StringTable.GetString13()).Split(Environment.NewLine.ToCharArray());
            if (line < strArray.Length && line > 0)
                return strArray[line - 1];
            return StringTable.GetString10();
        }

        private bool AnnotateException(Exception ex, string context)
        {
            // Host callbacks invoked through reflection arrive wrapped in
            // TargetInvocationException, so the inner message is the one that names the failure.
            string str1 = ex.Message;
            if (ex is TargetInvocationException && ex.InnerException != null)
                str1 = ex.InnerException.Message;
            string str2 = StringTable.GetString14() + str1 + StringTable.GetString15() + context;
            // Prefers the engine's last syntax node and falls back to the location that OnStep
            // recorded.
            Location location = this.GetEngine()?.GetLastSyntaxNode()?.Location ?? this.lastLocation;
            if (location != null)
                str2 = str2 + StringTable.GetString16() + location.Start.Line.ToString() + StringTable.GetString17() + location.Start.Column.ToString() + StringTable.GetString18() + this.SourceLineProvider(location.Start.Line);
            // Appends rather than replaces, so an exception passing through several annotating
            // calls collects one line per call.
            ex.Data[StringTable.GetString19()] = ex.Data[StringTable.GetString19()]?.ToString() + str2 + Environment.NewLine;
            // Always true, so it can be used inside a when filter.
            return true;
        }

        /// <summary>
        /// Calls a function that the loaded scripts define, by name; parse and script errors are
        /// rethrown as ScriptException with the failing line and its source text in Data.
        /// </summary>
        public JsValue InvokeFunction(string name, params object[] arguments)
        {
            try
            {
                return this.GetEngine().Invoke(name, arguments);
            }
            catch (ParserException ex)
            {
                this.AnnotateException(ex, name);
                ScriptException scriptEx = new ScriptException(ex.Message, ex);
                scriptEx.Data[StringTable.GetString19()] = StringTable.GetString20() + name + StringTable.GetString21() + this.GetSourceName() + StringTable.GetString18() + ex.Message + StringTable.GetString22() + ex.LineNumber.ToString() + StringTable.GetString18() + this.SourceLineProvider(ex.LineNumber);
                throw scriptEx;
            }
            catch (JavaScriptException ex)
            {
                this.AnnotateException(ex, name);
                ScriptException scriptEx = new ScriptException(ex.Error.ToString(), ex);
                scriptEx.Data[StringTable.GetString19()] = this.GetSourceName() + StringTable.GetString23() + name + StringTable.GetString24() + ex.LineNumber.ToString() + StringTable.GetString18() + this.SourceLineProvider(ex.LineNumber);
                throw scriptEx;
            }
            catch (Exception ex) when (this.AnnotateException(ex, name) && false)
            {
                // The when filter above runs AnnotateException for its side effect and then yields
                // false, so this block is never entered and the exception propagates with its
                // original stack.
                throw;
            }
        }

        public HtmlDocument LoadScript(string script)
        {
            // Only the first script is recorded as the base text; later calls just execute in the
            // existing engine.
            if (this.LoadedScripts.Count == 0)
            {
                this.LoadedScripts.Add(script);
                this.scriptText = script;
            }
            return this.ExecuteScript(script);
        }

        public HtmlDocument AppendScript(string script)
        {
            if (this.LoadedScripts.Count > 0)
            {
                // A script seen before is run again on its own in the current engine, without a
                // rebuild.
                if (this.LoadedScripts.IndexOf(script) >= 0)
                    return this.ExecuteScript(script);
                this.LoadedScripts.Add(script);
                this.scriptText = this.scriptText + StringTable.GetString25() + script;
                // Rebuilds the engine and runs the concatenated text, so every earlier script runs
                // again from a fresh state.
                this.InitializeEngine();
                return this.ExecuteScript(this.scriptText);
            }
            // With nothing loaded yet, it behaves like LoadScript.
            this.scriptText = script;
            this.LoadedScripts.Add(script);
            return this.ExecuteScript(script);
        }

        private HtmlDocument ExecuteScript(string script)
        {
            try
            {
                // Set before executing so that error lines are looked up in the text actually
                // being run.
                this.scriptText = script;
                this.GetEngine().Execute(script);
            }
            catch (ParserException ex)
            {
                this.AnnotateException(ex, this.GetSourceName());
                ScriptException scriptEx = new ScriptException(ex.Message, ex);
                scriptEx.Data[StringTable.GetString19()] = StringTable.GetString26() + this.GetSourceName() + StringTable.GetString18() + ex.Message + StringTable.GetString22() + ex.LineNumber.ToString() + StringTable.GetString18() + this.SourceLineProvider(ex.LineNumber);
                throw scriptEx;
            }
            catch (JavaScriptException ex)
            {
                this.AnnotateException(ex, this.GetSourceName());
                ScriptException scriptEx = new ScriptException(ex.Error.ToString(), ex);
                scriptEx.Data[StringTable.GetString19()] = this.GetSourceName() + StringTable.GetString27() + ex.LineNumber.ToString() + StringTable.GetString18() + this.SourceLineProvider(ex.LineNumber);
                throw scriptEx;
            }
            catch (Exception ex) when (this.AnnotateException(ex, this.GetSourceName()) && false)
            {
                throw;
            }
            return this;
        }

        public JsValue GetResult()
        {
            // Completion value of the last executed script.
            return this.GetEngine().GetCompletionValue();
        }

        private void ConfigureOptions(Options options)
        {
            // The caller's configure runs first; CLR access and debug mode are then always applied
            // on top.
            this.GetConfigure()?.Invoke(options);
            options.AllowClr(new Assembly[0]);
            if (this.GetClrTypes() != null)
                options.AllowClr(this.GetClrTypes().Select<Type, Assembly>(type => type.GetTypeInfo().Assembly).ToArray<Assembly>());
            // Needed for the Step events that OnStep relies on.
            options.DebugMode();
        }
    }
}
