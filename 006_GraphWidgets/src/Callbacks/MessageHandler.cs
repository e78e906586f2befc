/*
 * Callback that receives a single message string.
 */
namespace Callbacks
{
	public delegate void MessageHandler (string message);
}
