/*
 * Carries unhandled exception reports across a remoting boundary. The service marks each incoming
 * bundle as a service-boundary exception and raises OnUnHandledException. The client proxy turns
 * subscribing and unsubscribing to that event into remote calls under a string-table event name.
 */
using Remoting;
using Seldevel.ExceptionManagement;
using Caching;
using App.Strings;

namespace Sessions
{
    public class ExceptionBoundaryService : RemotableService, IBoundaryExceptionService
    {
        public event ExceptionReportHandler OnUnHandledException;

        public ExceptionBoundaryService(IServerTransport transport)
            : base(transport, StringTable.GetString929(), true)
        {
        }

        public void HandleBoundaryException(ExceptionBundle info)
        {
            info.WasServiceBoundaryException = true;

            // When there are no subscribers, nothing is raised and the marked bundle is simply
            // dropped.
            this.OnUnHandledException?.Invoke(info);
        }
    }

    [ConstructClass(ConstructType.Proxy)]
    public class ExceptionBoundaryClient : Remotable, IBoundaryExceptionService
    {
        public ExceptionBoundaryClient(string name, IClientTransport transport) : base(name, transport)
        {
        }

        public event ExceptionReportHandler OnUnHandledException
        {
            add
            {
                SubscribeEvent(value, StringTable.GetString930());
            }
            remove
            {
                UnsubscribeEvent(value, StringTable.GetString930());
            }
        }
    }
}
