using System.Threading.Tasks;

namespace CacheEntries
{
    /// <summary>
    /// Provides a standardized mechanism for sending a file to a destination.
    /// </summary>
    /// <param name="pathToFileToSend">The path of the file to be copied.</param>
    /// <param name="key">An identifier for the local storage destination (e.g., device serial
    /// number).</param>
    /// <returns>The path to the file that was written.</returns>
    public delegate Task CompletionHandler(string pathToFileToSend, string key);
}
