namespace Concurrency
{
    /// <summary>The storage gate under the name the per-call runner uses (<see cref="global::A.AsyncGate"/>).</summary>
    public class AsyncGate : global::A.AsyncGate
    {
        public AsyncGate(string name) : base(name)
        {
        }
    }
}
