using Seldevel.Persistence;

namespace Panels
{
    public partial class SessionMenuItem
    {
        /// <summary>The stored session the entry opens.</summary>
        private ISessionSnapshot CoE;
    }
}
