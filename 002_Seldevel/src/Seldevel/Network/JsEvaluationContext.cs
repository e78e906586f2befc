namespace Seldevel.Network
{
    /// <summary>
    /// What a JavaScript column's Evaluate function is called with (its statistics are set as the
    /// script's variables before the call). Nothing in the program reads members of it, so none are declared.
    /// </summary>
    public class JsEvaluationContext
    {
    }
}
