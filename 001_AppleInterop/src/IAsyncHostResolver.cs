namespace Apple.Interop
{
    public interface IAsyncHostResolver
    {
    }
}
