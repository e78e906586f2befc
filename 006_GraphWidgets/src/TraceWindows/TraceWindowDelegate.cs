using System;
using AppKit;
using Foundation;

namespace TraceWindows
{
    /// <summary>
    /// The delegate of a trace or summary window. A close asked by the user (the close button, Cmd-W) goes to the
    /// ShouldClose handlers, which minimize the window or close it themselves after confirming
    /// (<see cref="SetCloseConfirmed"/>); once confirmed the window closes. It tells the WillClose handlers when the
    /// window closes and the FrameChanged handlers when it is moved or resized (the layout is saved then).
    /// </summary>
    public class TraceWindowDelegate : NSWindowDelegate
    {
        private Action shouldClose;
        private Action willClose;
        private Action frameChanged;
        private bool closeConfirmed;

        public void AddShouldClose(Action handler) => shouldClose += handler;

        public void RemoveShouldClose(Action handler) => shouldClose -= handler;

        public void AddWillClose(Action handler) => willClose += handler;

        public void RemoveWillClose(Action handler) => willClose -= handler;

        public void AddFrameChanged(Action handler) => frameChanged += handler;

        public void RemoveFrameChanged(Action handler) => frameChanged -= handler;

        public void b(Action handler) => AddFrameChanged(handler);

        public void B(Action handler) => AddFrameChanged(handler);

        public void SetCloseConfirmed(bool value) => closeConfirmed = value;

        public bool IsCloseConfirmed() => closeConfirmed;

        public override bool WindowShouldClose(NSObject sender)
        {
            Action handlers = shouldClose;
            if (closeConfirmed || handlers == null)
            {
                return true;
            }
            // the handlers minimize the window, or confirm and close it themselves
            handlers();
            return false;
        }

        public override void WillClose(NSNotification notification) => willClose?.Invoke();

        public override void DidResize(NSNotification notification) => frameChanged?.Invoke();

        public override void DidMove(NSNotification notification) => frameChanged?.Invoke();
    }
}
