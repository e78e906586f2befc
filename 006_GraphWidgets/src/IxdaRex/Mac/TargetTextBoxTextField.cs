using System;
using System.Reflection;

using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace IxdaRex.Mac
{
    [Obfuscation(ApplyToMembers = true)]
    public class TargetTextBoxTextField : NSTextField
    {
        public event Action PopupRequest;
        public event Action Unfocused;
        public override bool IsFlipped => true;

        private NSTextView _label;
        private Action _enterPressed;
        private long _timestampBecameFirstResponder;

        public NSTextView Label { get { return _label; } set { _label = value; } }

        [Obfuscation ( Exclude = true )]
        public new TargetCell Cell
        {
            get => (TargetCell)base.Cell;
            set => base.Cell = value;
        }

        public event Action EnterPressed { add { _enterPressed += value; } remove { _enterPressed -= value; } }

        public TargetTextBoxTextField()
        {
            // set up the delegate for when the user presses Enter in the control
            DoCommandBySelector = DoCommand;

            // set up the gesture recognizer for when the user clicks on the control, so a click that gives it focus
            // can pop up the list of history entries
            AddGestureRecognizer(new NSClickGestureRecognizer(OnClick));
        }

        /// <summary>
        /// Called when the user clicks on the control. Shortly after the click, requests the history popup if the
        /// control became first responder less than a quarter of a second before
        /// </summary>
        private void OnClick(NSClickGestureRecognizer g)
        {
            NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(50), (NSTimer t) =>
            {
                bool singleClick = Window.FirstResponder is NSTextView t2 && AppShell.ButtonStyler.A(t2, this, 5);

                if (singleClick && Enabled == true)
                {
                    if (_timestampBecameFirstResponder != 0 && TimeSpan.FromTicks(D.TickClock.A() - _timestampBecameFirstResponder).TotalMilliseconds < 250)
                    {
                        this.PopupRequest?.Invoke();
                    }
                }
            });
        }

        /// <summary>
        /// Called when the user composes a command in the control, such as pressing Enter. Returns true if this function handled the command
        /// </summary>
        /// <returns><c>true</c>, if command was done, <c>false</c> otherwise.</returns>
        private bool DoCommand(NSControl c, NSTextView t, Selector s)
        {
            if (_enterPressed != null && s.Name == "insertNewline:")
            {
                _enterPressed();
                return true;
            }

            return false;
        }

        public override void Layout()
        {
            base.Layout();
            Label.Frame = new CGRect(3, 6, 55, 25);
            Cell.UsesSingleLineMode = true;
            Cell.Wraps = false;
            Cell.Scrollable = true;
        }


        public override bool BecomeFirstResponder()
        {
            _timestampBecameFirstResponder = D.TickClock.A();
            return base.BecomeFirstResponder();
        }

        public override void DidEndEditing(Foundation.NSNotification notification)
        {
            // notify any delegate registered that the control has lost focus
            Unfocused?.Invoke();

            base.DidEndEditing(notification);
        }
    }


} 
