/*
 * Callback that receives a message and an integer progress value.
 */
namespace Callbacks
{
	public delegate void ProgressHandler (string message, int progress);
}
