/*
 * A search field that runs OnEscape whenever a key-down has virtual key code 53 or 48, which are
 * Escape and Tab. The parameterless constructor installs an app-wide local monitor, so key-downs
 * anywhere in the app are checked, not only those sent while this field has focus. Every event is
 * passed on unchanged.
 */
using System;

using AppKit;

using Foundation;

using App.StringTables;

namespace HubServer
{
    public class EscapeSearchField : NSSearchField
    {
        public const float SearchFieldHeight = 22;
        public Action OnEscape;

        public override bool IsFlipped { get => true; }
        public EscapeSearchField()
        {
            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, MonitorKeyEvent);
            PlaceholderString = StringCache.EZ();
		}
        /// <summary>
        /// This constructor installs no key monitor and sets no placeholder.
        /// </summary>
        public EscapeSearchField(IntPtr handle) : base(handle)
        {
        }

        public void HandleKeyEvent(NSEvent theEvent)
        {
            if (theEvent.KeyCode == 53 || theEvent.KeyCode == 48)
            {
                OnEscape?.Invoke();
            }
        }

        NSEvent MonitorKeyEvent(NSEvent theEvent)
        {
            HandleKeyEvent(theEvent);
            return theEvent;
        }

        public override bool AcceptsFirstResponder()
        {
            return true;
        }
    }
}
