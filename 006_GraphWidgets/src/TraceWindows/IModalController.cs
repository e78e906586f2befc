/*
 * Paired add and remove methods register close and show callbacks of type ControllerCallback.
 * GetContentControl exposes the controller's NSControl.
 */
using System.Runtime.CompilerServices;
using AppKit;

namespace TraceWindows
{
	public interface IModalController
	{
		[SpecialName]
		void AddCloseHandler (ControllerCallback<IModalController> value);

		[SpecialName]
		void RemoveCloseHandler (ControllerCallback<IModalController> value);

		[SpecialName]
		void AddShowHandler (ControllerCallback<IModalController> value);

		[SpecialName]
		void RemoveShowHandler (ControllerCallback<IModalController> value);

		[SpecialName]
		NSControl GetContentControl ();
	}
}
