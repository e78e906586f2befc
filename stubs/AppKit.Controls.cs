// Stand-in for macOS AppKit (the host, not available here): controls and cells, text views, scroll, split
// and progress views. A control keeps its value; activating it (PerformClick, a Return in a text field, a
// slider move) raises Activated and sends its Action selector to its Target, as AppKit does. Key presses
// reach a focused text field through NSWindow.SendEvent: characters are typed in, Return, Tab and Escape go
// through DoCommandBySelector first.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSCell : NSObject
    {
        private NSObject objectValue;

        public NSCell()
        {
        }

        public NSCell(string aString)
        {
            StringValue = aString;
        }

        public NSCell(NSImage image)
        {
            Image = image;
        }

        public virtual string StringValue
        {
            get => objectValue?.ToString() ?? string.Empty;
            set => objectValue = value == null ? null : new NSString(value);
        }

        public virtual NSObject ObjectValue
        {
            get => objectValue;
            set => objectValue = value;
        }

        public NSAttributedString AttributedStringValue
        {
            get => new NSAttributedString(StringValue);
            set => StringValue = value?.Value;
        }

        public nint IntValue
        {
            get => long.TryParse(StringValue, out var v) ? (nint)v : 0;
            set => StringValue = ((long)value).ToString();
        }

        public double DoubleValue
        {
            get => double.TryParse(StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out var v) ? v : 0;
            set => StringValue = value.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        public NSCellStateValue State { get; set; }
        public NSImage Image { get; set; }
        public NSFont Font { get; set; }
        public NSTextAlignment Alignment { get; set; }
        public NSLineBreakMode LineBreakMode { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Editable { get; set; }
        public bool Selectable { get; set; }
        public bool Bordered { get; set; }
        public bool Bezeled { get; set; }
        public bool Highlighted { get; set; }
        public bool Wraps { get; set; }
        public bool Scrollable { get; set; }
        public bool UsesSingleLineMode { get; set; }
        public bool TruncatesLastVisibleLine { get; set; }
        public NSImageScale ImageScale { get; set; }
        public NSControlSize ControlSize { get; set; }
        public NSFocusRingType FocusRingType { get; set; }
        public NSView ControlView { get; set; }
        public nint Tag { get; set; }
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
        public string Title
        {
            get => StringValue;
            set => StringValue = value;
        }

        public virtual CGSize CellSize => new CGSize((Font ?? NSFont.SystemFontOfSize(13)).Measure(StringValue), (Font ?? NSFont.SystemFontOfSize(13)).LineHeight + 4);

        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual CGRect DrawingRectForBounds(CGRect theRect) => theRect;
        public virtual CGRect TitleRectForBounds(CGRect theRect) => theRect;
    }

    public class NSActionCell : NSCell
    {
        public NSActionCell()
        {
        }

        public NSActionCell(string aString) : base(aString)
        {
        }
    }

    public class NSButtonCell : NSActionCell
    {
        public NSBezelStyle BezelStyle { get; set; }
        public NSImagePosition ImagePosition { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSAttributedString AttributedTitle { get; set; }
        public string KeyEquivalent { get; set; } = string.Empty;
        public bool ShowsBorderOnlyWhileMouseInside { get; set; }
    }

    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell()
        {
        }

        public NSTextFieldCell(string aString) : base(aString)
        {
        }

        public string PlaceholderString { get; set; }
        public NSAttributedString PlaceholderAttributedString { get; set; }
        public NSColor TextColor { get; set; }
        public NSColor BackgroundColor { get; set; }
        public bool DrawsBackground { get; set; }
        public NSTextFieldBezelStyle BezelStyle { get; set; }
    }

    public class NSSearchFieldCell : NSTextFieldCell
    {
        public NSButtonCell SearchButtonCell { get; set; } = new NSButtonCell();
        public NSButtonCell CancelButtonCell { get; set; } = new NSButtonCell();
        public nint MaximumRecents { get; set; }
    }

    public class NSTableHeaderCell : NSTextFieldCell
    {
    }

    public class NSImageCell : NSCell
    {
    }

    public class NSSliderCell : NSActionCell
    {
        public NSSliderType SliderType { get; set; }
    }

    public delegate bool NSControlCommand(NSControl control, NSTextView textView, Selector commandSelector);

    public class NSControl : NSView
    {
        private NSCell cell;

        public NSControl()
        {
        }

        public NSControl(CGRect frameRect) : base(frameRect)
        {
        }

        public NSControl(IntPtr handle) : base(handle)
        {
        }

        protected virtual NSCell CreateDefaultCell() => new NSActionCell();

        public virtual NSCell Cell
        {
            get
            {
                if (cell == null)
                {
                    cell = CreateDefaultCell();
                    cell.ControlView = this;
                }
                return cell;
            }
            set
            {
                cell = value;
                if (value != null)
                    value.ControlView = this;
            }
        }

        public virtual string StringValue
        {
            get => Cell.StringValue;
            set
            {
                Cell.StringValue = value;
                NeedsDisplay = true;
            }
        }

        public virtual NSObject ObjectValue
        {
            get => Cell.ObjectValue;
            set => Cell.ObjectValue = value;
        }

        public NSAttributedString AttributedStringValue
        {
            get => attributedValue ?? new NSAttributedString(StringValue);
            set
            {
                attributedValue = value;
                Cell.StringValue = value?.Value;
            }
        }

        private NSAttributedString attributedValue;

        public virtual nint IntValue
        {
            get => Cell.IntValue;
            set => Cell.IntValue = value;
        }

        public virtual int IntegerValue
        {
            get => (int)Cell.IntValue;
            set => Cell.IntValue = value;
        }

        public virtual double DoubleValue
        {
            get => Cell.DoubleValue;
            set => Cell.DoubleValue = value;
        }

        public virtual float FloatValue
        {
            get => (float)DoubleValue;
            set => DoubleValue = value;
        }

        public virtual bool Enabled
        {
            get => Cell.Enabled;
            set => Cell.Enabled = value;
        }

        public NSFont Font
        {
            get => Cell.Font;
            set => Cell.Font = value;
        }

        public NSTextAlignment Alignment
        {
            get => Cell.Alignment;
            set => Cell.Alignment = value;
        }

        public NSLineBreakMode LineBreakMode
        {
            get => Cell.LineBreakMode;
            set => Cell.LineBreakMode = value;
        }

        public NSControlSize ControlSize
        {
            get => Cell.ControlSize;
            set => Cell.ControlSize = value;
        }

        public bool Highlighted
        {
            get => Cell.Highlighted;
            set => Cell.Highlighted = value;
        }

        public bool Continuous { get; set; }

        public bool RefusesFirstResponder { get; set; }

        public NSObject Target { get; set; }

        public Selector Action { get; set; }

        public event EventHandler Activated;

        public NSControlCommand DoCommandBySelector { get; set; }

        public virtual void SizeToFit()
        {
            var size = Cell.CellSize;
            SetFrameSize(new CGSize(NMath.Max(Frame.Width, size.Width), size.Height));
        }

        public CGSize SizeThatFits(CGSize size) => Cell.CellSize;

        public CGSize IntrinsicContentSize => Cell.CellSize;

        // Sends the control's action: the Activated handlers, then the Action selector to the Target
        // (or, with no target, along the responder chain to the application's delegate).
        public bool SendAction(Selector theAction, NSObject theTarget)
        {
            Activated?.Invoke(this, EventArgs.Empty);
            if (theAction == null)
                return Activated != null;
            return NSApplication.SharedApplication.SendAction(theAction, theTarget, this);
        }

        protected internal void SendActivation() => SendAction(Action, Target);

        public virtual void PerformClick(NSObject sender)
        {
            if (!Enabled)
                return;
            SendActivation();
        }

        public virtual void DidEndEditing(NSNotification notification) { }
        public virtual void DidBeginEditing(NSNotification notification) { }
        public virtual void DidChange(NSNotification notification) { }

        public void ValidateEditing() { }

        public bool AbortEditing() => true;
    }

    public class NSButton : NSControl
    {
        public NSButton()
        {
        }

        public NSButton(CGRect frameRect) : base(frameRect)
        {
        }

        public NSButton(IntPtr handle) : base(handle)
        {
        }

        protected override NSCell CreateDefaultCell() => new NSButtonCell();

        public new NSButtonCell Cell
        {
            get => (NSButtonCell)base.Cell;
            set => base.Cell = value;
        }

        public NSButtonType ButtonType { get; private set; } = NSButtonType.MomentaryPushIn;

        public void SetButtonType(NSButtonType aType) => ButtonType = aType;

        public string Title { get; set; } = string.Empty;

        public string AlternateTitle { get; set; }

        public NSAttributedString AttributedTitle
        {
            get => new NSAttributedString(Title);
            set => Title = value?.Value;
        }

        public NSImage Image
        {
            get => Cell.Image;
            set => Cell.Image = value;
        }

        public NSImage AlternateImage { get; set; }

        public NSImagePosition ImagePosition
        {
            get => Cell.ImagePosition;
            set => Cell.ImagePosition = value;
        }

        public NSImageScale ImageScaling
        {
            get => Cell.ImageScale;
            set => Cell.ImageScale = value;
        }

        public NSBezelStyle BezelStyle
        {
            get => Cell.BezelStyle;
            set => Cell.BezelStyle = value;
        }

        public bool Bordered { get; set; } = true;

        public bool Transparent { get; set; }

        public bool ShowsBorderOnlyWhileMouseInside { get; set; }

        public NSColor ContentTintColor { get; set; }

        public NSColor BezelColor { get; set; }

        public string KeyEquivalent
        {
            get => Cell.KeyEquivalent;
            set => Cell.KeyEquivalent = value;
        }

        public NSEventModifierMask KeyEquivalentModifierMask { get; set; }

        public NSCellStateValue State
        {
            get => Cell.State;
            set => Cell.State = value;
        }

        public override nint IntValue
        {
            get => (nint)(long)State;
            set => State = (NSCellStateValue)(long)value;
        }

        // A click toggles a switch, radio or on/off button, then sends the action.
        public override void PerformClick(NSObject sender)
        {
            if (!Enabled)
                return;
            switch (ButtonType)
            {
                case NSButtonType.Switch:
                case NSButtonType.PushOnPushOff:
                case NSButtonType.Toggle:
                case NSButtonType.OnOff:
                    State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
                    break;
                case NSButtonType.Radio:
                    State = NSCellStateValue.On;
                    break;
            }
            SendActivation();
        }

        // A key equivalent (Return for "\r", Escape for "\x1b") clicks the button.
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            var key = KeyEquivalent;
            if (string.IsNullOrEmpty(key) || !Enabled || IsHiddenOrHasHiddenAncestor)
                return false;
            var chars = theEvent.KeyCode == 36 ? "\r" : theEvent.KeyCode == 53 ? "\x1b" : theEvent.Characters;
            if (chars != key)
                return false;
            PerformClick(this);
            return true;
        }

        public static NSButton CreateButton(string title, Action action)
        {
            var b = new NSButton { Title = title, BezelStyle = NSBezelStyle.Rounded };
            if (action != null)
                b.Activated += (s, e) => action();
            return b;
        }

        public static NSButton CreateCheckbox(string title, Action action)
        {
            var b = CreateButton(title, action);
            b.SetButtonType(NSButtonType.Switch);
            return b;
        }
    }

    public class NSPopUpButton : NSButton
    {
        private readonly NSMenu menu = new NSMenu();

        public NSPopUpButton()
        {
        }

        public NSPopUpButton(CGRect buttonFrame, bool pullsDown) : base(buttonFrame)
        {
            PullsDown = pullsDown;
        }

        public bool PullsDown { get; set; }

        public override NSMenu Menu
        {
            get => menu;
            set
            {
                menu.RemoveAllItems();
                foreach (var i in value?.Items ?? Array.Empty<NSMenuItem>())
                    menu.AddItem(i);
            }
        }

        public nint IndexOfSelectedItem { get; private set; } = -1;

        public NSMenuItem SelectedItem => IndexOfSelectedItem >= 0 && IndexOfSelectedItem < menu.Count ? menu.ItemAt(IndexOfSelectedItem) : null;

        public string TitleOfSelectedItem => SelectedItem?.Title;

        public NSMenuItem[] Items() => menu.Items;

        public nint ItemCount => menu.Count;

        public void AddItem(string title)
        {
            menu.AddItem(new NSMenuItem(title));
            if (IndexOfSelectedItem < 0)
                IndexOfSelectedItem = 0;
        }

        public void AddItems(string[] itemTitles)
        {
            foreach (var t in itemTitles)
                AddItem(t);
        }

        public void RemoveAllItems()
        {
            menu.RemoveAllItems();
            IndexOfSelectedItem = -1;
        }

        public void SelectItem(nint index) => IndexOfSelectedItem = index;

        public void SelectItem(string title) => IndexOfSelectedItem = menu.IndexOf(title);

        public void SelectItemWithTitle(string title) => SelectItem(title);

        public NSMenuItem ItemAtIndex(nint index) => menu.ItemAt(index);
    }

    public class NSTextField : NSControl
    {
        public NSTextField()
        {
        }

        public NSTextField(CGRect frameRect) : base(frameRect)
        {
        }

        public NSTextField(IntPtr handle) : base(handle)
        {
        }

        protected override NSCell CreateDefaultCell() => new NSTextFieldCell { Editable = true, Selectable = true, Bezeled = true };

        public new NSTextFieldCell Cell
        {
            get => (NSTextFieldCell)base.Cell;
            set => base.Cell = value;
        }

        public static NSTextField CreateLabel(string stringValue)
        {
            var t = new NSTextField { Editable = false, Selectable = false, Bezeled = false, DrawsBackground = false, Bordered = false };
            t.StringValue = stringValue;
            return t;
        }

        public bool Editable
        {
            get => Cell.Editable;
            set => Cell.Editable = value;
        }

        public bool Selectable
        {
            get => Cell.Selectable;
            set => Cell.Selectable = value;
        }

        public bool Bezeled
        {
            get => Cell.Bezeled;
            set => Cell.Bezeled = value;
        }

        public bool Bordered
        {
            get => Cell.Bordered;
            set => Cell.Bordered = value;
        }

        public bool DrawsBackground
        {
            get => Cell.DrawsBackground;
            set => Cell.DrawsBackground = value;
        }

        public NSColor BackgroundColor
        {
            get => Cell.BackgroundColor;
            set => Cell.BackgroundColor = value;
        }

        public NSColor TextColor
        {
            get => Cell.TextColor;
            set => Cell.TextColor = value;
        }

        public string PlaceholderString
        {
            get => Cell.PlaceholderString;
            set => Cell.PlaceholderString = value;
        }

        public NSAttributedString PlaceholderAttributedString
        {
            get => Cell.PlaceholderAttributedString;
            set => Cell.PlaceholderAttributedString = value;
        }

        public NSTextFieldBezelStyle BezelStyle
        {
            get => Cell.BezelStyle;
            set => Cell.BezelStyle = value;
        }

        public nint MaximumNumberOfLines { get; set; }

        public nfloat PreferredMaxLayoutWidth { get; set; }

        public bool AllowsEditingTextAttributes { get; set; }

        public NSTextFieldDelegate Delegate { get; set; }

        public event EventHandler Changed;
        public event EventHandler EditingBegan;
        public event EventHandler EditingEnded;

        // The editor standing in for the field editor while the field has focus.
        public NSText CurrentEditor { get; private set; }

        public override bool AcceptsFirstResponder() => Editable || Selectable;

        public override bool BecomeFirstResponder()
        {
            CurrentEditor = new NSTextView { Value = StringValue };
            var n = new NSNotification(new NSString("NSControlTextDidBeginEditingNotification"), this);
            DidBeginEditing(n);
            Delegate?.EditingBegan(n);
            EditingBegan?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public override bool ResignFirstResponder()
        {
            if (CurrentEditor == null)
                return true;
            EndEditing();
            return true;
        }

        private void EndEditing()
        {
            CurrentEditor = null;
            var n = new NSNotification(new NSString("NSControlTextDidEndEditingNotification"), this);
            DidEndEditing(n);
            Delegate?.EditingEnded(n);
            EditingEnded?.Invoke(this, EventArgs.Empty);
        }

        public void SelectText(NSObject sender) => Window?.MakeFirstResponder(this);

        // Typing: characters go into the value (Changed is raised); Return, Tab, Escape and Backspace are commands.
        public override void KeyDown(NSEvent theEvent)
        {
            if (!Enabled || !Editable)
            {
                base.KeyDown(theEvent);
                return;
            }
            switch (theEvent.KeyCode)
            {
                case 36:
                case 76:
                    if (!RunCommand("insertNewline:"))
                        SendActivation();
                    return;
                case 48:
                    if (!RunCommand("insertTab:"))
                        Window?.MakeFirstResponder(null);
                    return;
                case 53:
                    RunCommand("cancelOperation:");
                    return;
                case 51:
                    if (!RunCommand("deleteBackward:") && StringValue.Length > 0)
                        SetTyped(StringValue.Substring(0, StringValue.Length - 1));
                    return;
            }
            if (!string.IsNullOrEmpty(theEvent.Characters))
                SetTyped(StringValue + theEvent.Characters);
        }

        private bool RunCommand(string selector)
        {
            var sel = new Selector(selector);
            var editor = CurrentEditor as NSTextView ?? new NSTextView { Value = StringValue };
            if (DoCommandBySelector != null && DoCommandBySelector(this, editor, sel))
                return true;
            return Delegate != null && Delegate.DoCommandBySelector(this, editor, sel);
        }

        private void SetTyped(string text)
        {
            StringValue = text;
            if (CurrentEditor != null)
                CurrentEditor.Value = text;
            var n = new NSNotification(new NSString("NSControlTextDidChangeNotification"), this);
            DidChange(n);
            Delegate?.Changed(n);
            Changed?.Invoke(this, EventArgs.Empty);
            if (Continuous)
                SendActivation();
        }
    }

    public class NSTextFieldDelegate : NSObject
    {
        public virtual void EditingBegan(NSNotification notification) { }
        public virtual void EditingEnded(NSNotification notification) { }
        public virtual void Changed(NSNotification notification) { }
        public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector) => false;
    }

    public class NSSecureTextField : NSTextField
    {
    }

    // A search field sends its action as the text changes (it is continuous), and on Return.
    public class NSSearchField : NSTextField
    {
        public NSSearchField()
        {
            Continuous = true;
        }

        public NSSearchField(CGRect frameRect) : base(frameRect)
        {
            Continuous = true;
        }

        public NSSearchField(IntPtr handle) : base(handle)
        {
            Continuous = true;
        }

        protected override NSCell CreateDefaultCell() => new NSSearchFieldCell { Editable = true, Selectable = true, Bezeled = true };

        public bool SendsSearchStringImmediately { get; set; }

        public bool SendsWholeSearchString { get; set; }

        public string[] RecentSearches { get; set; } = Array.Empty<string>();

        public event EventHandler SearchingStarted;
        public event EventHandler SearchingEnded;

        public override void KeyDown(NSEvent theEvent)
        {
            var wasEmpty = string.IsNullOrEmpty(StringValue);
            base.KeyDown(theEvent);
            var isEmpty = string.IsNullOrEmpty(StringValue);
            if (wasEmpty && !isEmpty)
                SearchingStarted?.Invoke(this, EventArgs.Empty);
            else if (!wasEmpty && isEmpty)
                SearchingEnded?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSSlider : NSControl
    {
        public NSSlider()
        {
        }

        public NSSlider(CGRect frameRect) : base(frameRect)
        {
        }

        protected override NSCell CreateDefaultCell() => new NSSliderCell();

        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 1;
        public double AltIncrementValue { get; set; }
        public nint NumberOfTickMarks { get; set; }
        public bool AllowsTickMarkValuesOnly { get; set; }
        public bool IsVertical { get; set; }
        public NSColor TrackFillColor { get; set; }

        public NSSliderType SliderType
        {
            get => ((NSSliderCell)Cell).SliderType;
            set => ((NSSliderCell)Cell).SliderType = value;
        }

        private double value;

        public override double DoubleValue
        {
            get => value;
            set => this.value = Math.Max(MinValue, Math.Min(MaxValue, value));
        }

        public override nint IntValue
        {
            get => (nint)Math.Round(value);
            set => DoubleValue = value;
        }

        public override string StringValue
        {
            get => value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            set => DoubleValue = double.TryParse(value, out var v) ? v : 0;
        }

        // The user drags the knob to a value: it is set and the action sent.
        public void MoveTo(double newValue)
        {
            if (!Enabled)
                return;
            DoubleValue = newValue;
            SendActivation();
        }
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator()
        {
        }

        public NSProgressIndicator(CGRect frameRect) : base(frameRect)
        {
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 100;
        public double DoubleValue { get; set; }
        public bool Indeterminate { get; set; } = true;
        public bool IsDisplayedWhenStopped { get; set; } = true;
        public bool UsesThreadedAnimation { get; set; }
        public NSProgressIndicatorStyle Style { get; set; }
        public NSControlSize ControlSize { get; set; }
        public bool Animating { get; private set; }

        public void StartAnimation(NSObject sender) => Animating = true;
        public void StopAnimation(NSObject sender) => Animating = false;
        public void IncrementBy(double delta) => DoubleValue += delta;
        public void SizeToFit() { }
    }

    public class NSImageView : NSControl
    {
        public NSImageView()
        {
        }

        public NSImageView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSImage Image { get; set; }
        public NSImageScale ImageScaling { get; set; }
        public bool Editable { get; set; }
    }

    public class NSBox : NSView
    {
        public NSBox()
        {
        }

        public NSBox(CGRect frameRect) : base(frameRect)
        {
        }

        public string Title { get; set; }
        public NSBorderType BorderType { get; set; }
        public NSView ContentView { get; set; }
        public NSColor FillColor { get; set; }
        public NSColor BorderColor { get; set; }
        public bool Transparent { get; set; }
    }

    // Text kept as a string with its attributes: a text view's storage.
    public class NSTextStorage : NSMutableAttributedString
    {
        public NSTextStorage() : base(string.Empty)
        {
        }

        public NSTextStorage(string str) : base(str)
        {
        }
    }

    public class NSTextContainer : NSObject
    {
        public CGSize Size { get; set; }
        public CGSize ContainerSize
        {
            get => Size;
            set => Size = value;
        }
        public bool WidthTracksTextView { get; set; } = true;
        public bool HeightTracksTextView { get; set; }
        public nfloat LineFragmentPadding { get; set; } = 5;
        public NSLineBreakMode LineBreakMode { get; set; }
        public nuint MaximumNumberOfLines { get; set; }
    }

    public class NSLayoutManager : NSObject
    {
        internal NSTextView TextView { get; set; }

        // The rectangle the text takes: one line per line of text, at the text view's font.
        public CGRect GetUsedRect(NSTextContainer container)
        {
            var text = TextView?.Value ?? string.Empty;
            var font = TextView?.Font ?? NSFont.SystemFontOfSize(12);
            var lines = text.Split('\n');
            return new CGRect(0, 0, lines.Max(l => (double)font.Measure(l)), lines.Length * (double)font.LineHeight);
        }

        public void EnsureLayoutForTextContainer(NSTextContainer container) { }

        public NSRange GlyphRangeForTextContainer(NSTextContainer container) => new NSRange(0, TextView?.Value?.Length ?? 0);
    }

    public class NSText : NSView
    {
        public NSText()
        {
        }

        public NSText(CGRect frameRect) : base(frameRect)
        {
        }

        public NSText(IntPtr handle) : base(handle)
        {
        }

        public virtual string Value { get; set; } = string.Empty;
        public NSFont Font { get; set; }
        public NSColor TextColor { get; set; }
        public NSColor BackgroundColor { get; set; }
        public bool DrawsBackground { get; set; } = true;
        public NSTextAlignment Alignment { get; set; }
        public bool Editable { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool RichText { get; set; } = true;
        public bool FieldEditor { get; set; }
        public bool VerticallyResizable { get; set; } = true;
        public bool HorizontallyResizable { get; set; }
        public CGSize MinSize { get; set; }
        public CGSize MaxSize { get; set; }
        public NSRange SelectedRange { get; set; }

        public void SelectAll(NSObject sender) => SelectedRange = new NSRange(0, Value?.Length ?? 0);

        public void SetTextColor(NSColor color, NSRange range) => TextColor = color;

        public void SizeToFit() { }
    }

    public class NSTextView : NSText
    {
        private readonly NSTextStorage storage;
        private readonly NSLayoutManager layoutManager;

        public NSTextView() : this(CGRect.Empty)
        {
        }

        public NSTextView(CGRect frameRect) : base(frameRect)
        {
            storage = new NSTextStorage();
            storage.Changed += () => base.Value = storage.Value;
            layoutManager = new NSLayoutManager { TextView = this };
            TextContainer = new NSTextContainer { Size = frameRect.Size };
        }

        public NSTextView(IntPtr handle) : this()
        {
        }

        public override string Value
        {
            get => storage == null ? base.Value : storage.Value;
            set
            {
                if (storage == null)
                    base.Value = value;
                else
                    storage.SetString(new NSAttributedString(value ?? string.Empty));
            }
        }

        public NSTextStorage TextStorage => storage;

        public NSLayoutManager LayoutManager => layoutManager;

        public NSTextContainer TextContainer { get; set; }

        public CGSize TextContainerInset { get; set; }

        public bool ContinuousSpellCheckingEnabled { get; set; }

        public bool AutomaticLinkDetectionEnabled { get; set; }

        public bool AutomaticQuoteSubstitutionEnabled { get; set; }

        public bool AllowsUndo { get; set; }

        public bool UsesFindBar { get; set; }

        public NSDictionary LinkTextAttributes { get; set; }

        public NSDictionary TypingAttributes { get; set; }

        public NSColor InsertionPointColor { get; set; }

        public NSTextViewDelegate Delegate { get; set; }

        public NSParagraphStyle DefaultParagraphStyle { get; set; }

        public void InsertText(NSObject insertString) => Value += insertString?.ToString();

        public void SetAlignment(NSTextAlignment alignment, NSRange range) => Alignment = alignment;

        // Clicking a link in the text: the delegate decides; true when it handled the link.
        public bool ClickLink(NSObject link, nuint charIndex) => Delegate != null && Delegate.LinkClicked(this, link, charIndex);
    }

    public class NSTextViewDelegate : NSObject
    {
        public virtual bool LinkClicked(NSTextView textView, NSObject link, nuint charIndex) => false;
        public virtual void TextDidChange(NSNotification notification) { }
    }

    public class NSClipView : NSView
    {
        public NSClipView()
        {
        }

        public NSClipView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSView DocumentView { get; set; }

        public bool DrawsBackground { get; set; }

        public NSColor BackgroundColor { get; set; }

        public CGRect DocumentVisibleRect => new CGRect(Bounds.Location, Bounds.Size);
    }

    public class NSScroller : NSControl
    {
    }

    public enum NSScrollerStyle : long
    {
        Legacy = 0,
        Overlay = 1,
    }

    public class NSScrollView : NSView
    {
        private NSView documentView;

        public NSScrollView()
        {
            AddSubview(ContentView);
        }

        public NSScrollView(CGRect frameRect) : base(frameRect)
        {
            AddSubview(ContentView);
            ContentView.Frame = new CGRect(0, 0, frameRect.Width, frameRect.Height);
            ContentView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
        }

        public NSScrollView(IntPtr handle) : base(handle)
        {
            AddSubview(ContentView);
        }

        public NSClipView ContentView { get; } = new NSClipView();

        public NSView DocumentView
        {
            get => documentView;
            set
            {
                documentView?.RemoveFromSuperview();
                documentView = value;
                ContentView.DocumentView = value;
                if (value != null)
                    ContentView.AddSubview(value);
            }
        }

        public bool HasVerticalScroller { get; set; }
        public bool HasHorizontalScroller { get; set; }
        public bool AutohidesScrollers { get; set; }
        public NSBorderType BorderType { get; set; }
        public bool DrawsBackground { get; set; } = true;
        public NSColor BackgroundColor { get; set; }
        public NSScrollerStyle ScrollerStyle { get; set; } = NSScrollerStyle.Overlay;
        public bool AutomaticallyAdjustsContentInsets { get; set; } = true;
        public NSScroller VerticalScroller { get; set; } = new NSScroller();
        public NSScroller HorizontalScroller { get; set; } = new NSScroller();
        public nfloat VerticalLineScroll { get; set; } = 10;
        public CGSize ContentSize => Frame.Size;
        public CGRect DocumentVisibleRect => ContentView.DocumentVisibleRect;

        public void Tile() { }

        public void ReflectScrolledClipView(NSClipView clipView) { }
    }

    public class NSSplitViewDelegate : NSObject
    {
        public virtual bool ShouldAdjustSize(NSSplitView splitView, NSView view) => true;
        public virtual nfloat ConstrainSplitPosition(NSSplitView splitView, nfloat proposedPosition, nint subviewDividerIndex) => proposedPosition;
        public virtual nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex) => proposedMaximumPosition;
        public virtual nfloat SetMinCoordinateOfSubview(NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex) => proposedMinimumPosition;
        public virtual bool CanCollapse(NSSplitView splitView, NSView subview) => false;
        public virtual void DidResizeSubviews(NSNotification notification) { }
        public virtual void SplitViewWillResizeSubviews(NSNotification notification) { }
    }

    // Lays its subviews side by side (vertical dividers) or stacked (horizontal), a divider between each.
    public class NSSplitView : NSView
    {
        public NSSplitView()
        {
        }

        public NSSplitView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSSplitView(IntPtr handle) : base(handle)
        {
        }

        public bool IsVertical { get; set; }

        public NSSplitViewDividerStyle DividerStyle { get; set; } = NSSplitViewDividerStyle.Thick;

        public nfloat DividerThickness => DividerStyle == NSSplitViewDividerStyle.Thin ? 1 : DividerStyle == NSSplitViewDividerStyle.PaneSplitter ? 10 : 9;

        public NSSplitViewDelegate Delegate { get; set; }

        public string AutosaveName { get; set; }

        public NSColor DividerColor { get; set; }

        public bool ArrangesAllSubviews { get; set; } = true;

        public void AdjustSubviews()
        {
            var views = Subviews.Where(v => !v.Hidden).ToArray();
            if (views.Length == 0)
                return;
            var total = IsVertical ? Bounds.Width : Bounds.Height;
            var sum = views.Sum(v => (double)(IsVertical ? v.Frame.Width : v.Frame.Height));
            var available = total - DividerThickness * (views.Length - 1);
            var adjustable = views.Where(v => Delegate == null || Delegate.ShouldAdjustSize(this, v)).ToArray();
            if (adjustable.Length == 0)
                adjustable = views;
            var delta = (available - sum) / adjustable.Length;
            nfloat pos = 0;
            foreach (var v in views)
            {
                var size = (IsVertical ? v.Frame.Width : v.Frame.Height) + (adjustable.Contains(v) ? (nfloat)delta : 0);
                size = NMath.Max(0, size);
                v.Frame = IsVertical ? new CGRect(pos, 0, size, Bounds.Height) : new CGRect(0, pos, Bounds.Width, size);
                pos += size + DividerThickness;
            }
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            AdjustSubviews();
        }

        // Moves a divider to a position, as the delegate constrains it.
        public void SetPositionOfDivider(nfloat position, nint dividerIndex)
        {
            var views = Subviews;
            if (dividerIndex < 0 || dividerIndex >= views.Length - 1)
                return;
            if (Delegate != null)
            {
                position = Delegate.ConstrainSplitPosition(this, position, dividerIndex);
                position = NMath.Min(position, Delegate.SetMaxCoordinateOfSubview(this, IsVertical ? Bounds.Width : Bounds.Height, dividerIndex));
                position = NMath.Max(position, Delegate.SetMinCoordinateOfSubview(this, 0, dividerIndex));
            }
            var before = views[dividerIndex];
            var after = views[dividerIndex + 1];
            if (IsVertical)
            {
                var end = after.Frame.X + after.Frame.Width;
                before.Frame = new CGRect(before.Frame.X, 0, NMath.Max(0, position - before.Frame.X), Bounds.Height);
                var start = position + DividerThickness;
                after.Frame = new CGRect(start, 0, NMath.Max(0, end - start), Bounds.Height);
            }
            else
            {
                var end = after.Frame.Y + after.Frame.Height;
                before.Frame = new CGRect(0, before.Frame.Y, Bounds.Width, NMath.Max(0, position - before.Frame.Y));
                var start = position + DividerThickness;
                after.Frame = new CGRect(0, start, Bounds.Width, NMath.Max(0, end - start));
            }
            Delegate?.DidResizeSubviews(new NSNotification(new NSString("NSSplitViewDidResizeSubviewsNotification"), this));
        }

        public bool IsSubviewCollapsed(NSView subview) => subview.Hidden || (IsVertical ? subview.Frame.Width : subview.Frame.Height) <= 0;

        public void AddArrangedSubview(NSView view) => AddSubview(view);

        public NSView[] ArrangedSubviews => Subviews;
    }
}
