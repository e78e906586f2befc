using System.Threading.Tasks;

namespace Events
{
    /// <summary>A result is ready: the trace session hands a finished sample to its collector.</summary>
    public delegate Task ResultHandler<T>(object sender, T result);
}
