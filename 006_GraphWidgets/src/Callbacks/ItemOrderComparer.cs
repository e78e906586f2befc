/*
 * Delegate that maps a single GridRow to an int.
 */
namespace Callbacks
{
	public delegate int ItemOrderComparer (GridRow row);
}
