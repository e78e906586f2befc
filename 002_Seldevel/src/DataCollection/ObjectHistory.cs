/*
 * Fixes the TrackedValues generic base to object, adding no members.
 */
namespace DataCollection
{
    public class ObjectHistory : TrackedValues<object>
    {
    }
}
