namespace Remoting
{
    public enum ThreadContext
    {
        Fork
    }
}
