namespace Remoting
{
    /// <summary>
    /// The service side of a transport: services register under their contract id so that clients
    /// can call their members and subscribe to their events by name.
    /// </summary>
    public interface IServerTransport
    {
        void Register(RemotableService service);

        void Unregister(RemotableService service);

        RemotableService FindService(string contractId);

        string GetSingletonServiceIDByName(string name);
    }
}
