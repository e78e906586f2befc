using System;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Licensing;
using TraceWindows;

namespace AppShell
{
    /// <summary>
    /// The helper service's engine services as the application uses them over its connection
    /// (<see cref="BasicTcpClient"/>): each names the service's contract id and hands out the service's
    /// interface, whose calls and events go over the connection.
    /// </summary>
    public abstract class RemoteService<T> where T : class
    {
        protected RemoteService(string contractId, IClientTransport client)
        {
            if (string.IsNullOrEmpty(contractId))
                throw new InvalidOperationException("The helper service does not offer " + typeof(T).Name + ".");
            ContractID = contractId;
            Client = client ?? throw new ArgumentNullException(nameof(client));
            Service = RemoteServiceProxy<T>.Create(contractId, client);
        }

        public string ContractID { get; }

        public IClientTransport Client { get; }

        public T Service { get; }
    }

    public sealed class RemotePingServer : RemoteService<IPingServer>
    {
        public RemotePingServer(string contractId, IClientTransport client) : base(contractId, client) { }
    }

    public sealed class RemoteLicenseService : RemoteService<ILicenseService>
    {
        public RemoteLicenseService(string contractId, IClientTransport client) : base(contractId, client) { }

        /// <summary>Fetches the licence the service runs under (a first call that checks the connection too).</summary>
        public async Task<ILicense> GetCurrentLicenseAsync()
        {
            return (ILicense)await Client.InvokeAsync(ContractID, nameof(ILicenseService.GetCurrent), Array.Empty<object>()).ConfigureAwait(false);
        }
    }

    public sealed class RemoteAlertSystem : RemoteService<IAlertSystem>
    {
        public RemoteAlertSystem(string contractId, IClientTransport client) : base(contractId, client) { }
    }

    public sealed class RemoteScreenService : RemoteService<ScreenService.IScreenService>
    {
        public RemoteScreenService(string contractId, IClientTransport client) : base(contractId, client) { }
    }

    /// <summary>Connects the application to the helper service on this machine.</summary>
    public static class HelperConnector
    {
        /// <summary>The TCP port the helper service listens on (loopback only).</summary>
        public static int Port { get; set; } = 47118;

        /// <summary>
        /// Connects to the helper service; a SocketException when it does not listen. A probe
        /// (<paramref name="probeOnly"/>) only checks that it answers; the caller disposes the client.
        /// </summary>
        public static Task<BasicTcpClient> ConnectAsync(bool probeOnly)
        {
            return BasicTcpClient.ConnectAsync(System.Net.IPAddress.Loopback.ToString(), Port);
        }
    }

    public partial class AppDelegate
    {
        public static void SetPingServer(RemotePingServer server) => SetPingServer(server.Service);

        public static void SetLicenseService(RemoteLicenseService service) => SetLicenseService(service.Service);

        public static void SetAlertSystem(RemoteAlertSystem service) => SetAlertSystem(service.Service);

        public static void SetScreenService(RemoteScreenService service) => SetScreenService(service.Service);

        /// <summary>The helper service's connection failed: it is logged and the user sees the error.</summary>
        private static void HandleClientException(Exception error)
        {
            ExceptionReporter.Instance.ShowException(error, true, null, null, null);
        }

        /// <summary>Each call sent to the helper service, in the diagnostics log.</summary>
        private static void LogTraceMessage(Message message) => DelegateCache.Instance.TraceMessage(message);

        /// <summary>The helper service's connection is back: the windows reload from the service.</summary>
        private static void HandleReconnected()
        {
            foreach (var window in F())
                window.Reload();
            StatusBarController.Refresh();
        }
    }
}
