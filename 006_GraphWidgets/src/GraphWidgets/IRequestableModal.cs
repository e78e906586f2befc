/*
 * Extends IModalController with add and remove methods for close callbacks typed to
 * IRequestableModal.
 */
using System.Runtime.CompilerServices;

namespace GraphWidgets
{
	public interface IRequestableModal : TraceWindows.IModalController
	{
		[SpecialName]
		void AddCloseHandler (TraceWindows.ControllerCallback<IRequestableModal> value);

		[SpecialName]
		void RemoveCloseHandler (TraceWindows.ControllerCallback<IRequestableModal> value);
	}
}
