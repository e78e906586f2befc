namespace App.Common
{
    public sealed partial class ScriptEngine2
    {
        // The engine's thread state, read back through IScriptControl.GetThreadResult.
        private enum ScriptThreadState
        {
        }
    }
}
