namespace Remoting
{
    public enum MessagePriority
    {
        Background
    }
}
