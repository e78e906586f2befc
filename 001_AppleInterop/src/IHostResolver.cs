namespace Apple.Interop
{
    public interface IHostResolver
    {
    }
}
