using Seldevel.Model;

namespace Events2
{
    /// <summary>
    /// A function to be called when a collector has changed its behavior.
    /// </summary>
    /// <param name="e">Whether the change was submitted by a human or a remote API call</param>
    public delegate void ProgressChangedEventHandler(IProgressChangedEventArgs e);
}
