namespace ScreenService
{
    public partial class ScreenServer
    {
        private ScreenResourceLoader resourceLoader;

        /// <summary>
        /// The hook through which resources come from elsewhere than the resource folder (an alert
        /// package's folder or archive): its handlers are asked first for each resource served.
        /// </summary>
        public ScreenResourceLoader ResourceLoader => resourceLoader ?? (resourceLoader = new ScreenResourceLoader(this));
    }
}
