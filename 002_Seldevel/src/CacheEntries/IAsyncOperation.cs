using System.Threading.Tasks;

namespace CacheEntries
{
    /// <summary>
    /// Performs an asynchronous operation.
    /// </summary>
    public interface IAsyncOperation
    {
        /// <summary>
        /// Asynchronously performs an action.
        /// </summary>
        /// <returns>The awaited value</returns>
        Task ExecuteAsync();
    }
}
