using System;
using System.Text;

namespace ScreenService
{
    /// <summary>
    /// Lets handlers supply the resources of a <see cref="ScreenServer"/>: each request is handed to
    /// the handlers in the order they were added until one marks it handled with the resource's
    /// bytes; a request none handles is read from the resource folder.
    /// </summary>
    public class ScreenResourceLoader
    {
        private readonly ScreenServer server;
        private readonly object gate = new object();
        private EventHandler<ResourceRequestEventArgs> requested;

        public ScreenResourceLoader(ScreenServer server)
        {
            this.server = server;
        }

        public void AddResourceRequested(EventHandler<ResourceRequestEventArgs> handler)
        {
            lock (gate)
                requested += handler;
        }

        public void RemoveResourceRequested(EventHandler<ResourceRequestEventArgs> handler)
        {
            lock (gate)
                requested -= handler;
        }

        public void A(EventHandler<ResourceRequestEventArgs> handler) => AddResourceRequested(handler);

        /// <summary>The bytes a handler supplies for the resource; null when none does.</summary>
        public byte[] Supply(string resourceName)
        {
            EventHandler<ResourceRequestEventArgs> handlers;
            lock (gate)
                handlers = requested;
            if (handlers == null || string.IsNullOrEmpty(resourceName))
                return null;
            var request = new ResourceRequestEventArgs(resourceName.Replace('\\', '/'));
            foreach (EventHandler<ResourceRequestEventArgs> handler in handlers.GetInvocationList())
            {
                handler(server, request);
                if (request.Handled)
                    return request.Data;
            }
            return null;
        }

        /// <summary>A resource's text (UTF-8): a handler's, else the resource folder's; null when there is none.</summary>
        public string GetString(string resourceName) => server.GetStringResource(resourceName);

        public string c(string resourceName) => GetString(resourceName);
    }
}
