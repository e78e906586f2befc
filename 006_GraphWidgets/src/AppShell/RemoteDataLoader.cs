using System.Threading.Tasks;
using IxdaRex.Mac;

namespace AppShell
{
    /// <summary>
    /// The launch's last step: the data this installation was given from outside (the cloud agent
    /// configuration deployed with it) is compared with what the engine holds and applied when it
    /// has changed.
    /// </summary>
    public static class RemoteDataLoader
    {
        public static Task LoadAsync(PlatformSettings settings, bool force)
        {
            var app = AppDelegate.Instance;
            if (app == null || settings == null || AppDelegate.PingServer == null)
                return Task.CompletedTask;
            return app.LoadRemoteDataAsync(force);
        }
    }
}
