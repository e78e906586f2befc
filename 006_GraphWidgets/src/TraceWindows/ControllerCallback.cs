/*
 * Callback that receives the modal controller raising it.
 */
namespace TraceWindows
{
	public delegate void ControllerCallback<TController> (TController sender) where TController : IModalController;
}
