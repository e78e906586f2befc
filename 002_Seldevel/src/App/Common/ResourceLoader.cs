namespace App.Common
{
    /// <summary>
    /// Hands a template engine (or a script engine) the content of a resource it asks for by name, such as a
    /// partial template a page includes. The default reads the application's embedded resources; a loader that
    /// should offer nothing overrides <see cref="A"/>.
    /// </summary>
    public class ResourceLoader
    {
        /// <summary>The bytes of the named resource, or null when there is none.</summary>
        public virtual byte[] A(string name) => ScreenResources.Resources.GetBytes(name, false);
    }
}
