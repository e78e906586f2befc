/*
 * Parameterless void callback, so handlers must query column state themselves.
 */
namespace Events2
{
    public delegate void CustomColumnChangedHandler();
}
