namespace Remoting
{
    public enum ConstructType
    {
        Local,
        Proxy,
        Singleton,
        FirstInstanceOnly,
        Event,
        Serializable,
        BitSerializer,
        NoPathToOutput,
        Headed
    }
}
