using AppKit;
using AppShell;
using CoreGraphics;
using Seldevel.ExceptionManagement;

namespace Callbacks
{
    /// <summary>
    /// The form of a support ticket (the accessory view of its dialog): name, e-mail address and a description
    /// of the problem, and, when the report has a screenshot, whether to send it. Name, address and the
    /// screenshot choice start from the ones last used.
    /// </summary>
    public class TicketFormView : NSView
    {
        /// <summary>The text fields of the form.</summary>
        public class Fields
        {
            internal Fields(NSTextField name, NSTextField email, NSTextField description)
            {
                Name = name;
                Email = email;
                Description = description;
            }

            public NSTextField Name { get; }

            public NSTextField Email { get; }

            public NSTextField Description { get; }

            public NSTextField A() => Name;

            public NSTextField a() => Email;

            public NSTextField B() => Description;
        }

        /// <summary>The screenshot choice of the form.</summary>
        public class ScreenshotChoice
        {
            internal ScreenshotChoice(NSButton checkBox)
            {
                CheckBox = checkBox;
            }

            public NSButton CheckBox { get; }

            public NSButton A() => CheckBox;
        }

        private const double Width = 380;
        private const double FieldHeight = 24;
        private const double DescriptionHeight = 96;
        private const double Gap = 8;

        private readonly Fields fields;
        private readonly ScreenshotChoice screenshot;

        public TicketFormView(ExceptionBundle bundle) : base(new CGRect(0, 0, Width, FieldHeight * 3 + DescriptionHeight + Gap * 3))
        {
            Bundle = bundle;
            var settings = AppDelegate.h();
            double y = 0;

            var checkBox = new NSButton(new CGRect(0, y, Width, FieldHeight));
            checkBox.SetButtonType(NSButtonType.Switch);
            checkBox.State = bundle?.Screenshot != null && (settings?.SupportTicketSendImage ?? true) ? NSCellStateValue.On : NSCellStateValue.Off;
            checkBox.Hidden = bundle?.Screenshot == null;
            AddSubview(checkBox);
            y += FieldHeight + Gap;

            var description = new NSTextField(new CGRect(0, y, Width, DescriptionHeight));
            AddSubview(description);
            y += DescriptionHeight + Gap;

            var email = new NSTextField(new CGRect(0, y, Width, FieldHeight)) { StringValue = settings?.SupportTicketEmail ?? string.Empty };
            AddSubview(email);
            y += FieldHeight + Gap;

            var name = new NSTextField(new CGRect(0, y, Width, FieldHeight)) { StringValue = settings?.SupportTicketName ?? string.Empty };
            AddSubview(name);

            fields = new Fields(name, email, description);
            screenshot = new ScreenshotChoice(checkBox);
        }

        /// <summary>The report the ticket is about.</summary>
        public ExceptionBundle Bundle { get; }

        public Fields A() => fields;

        public ScreenshotChoice C() => screenshot;

        /// <summary>Ends the editing of the form: the name and address lose surrounding blanks.</summary>
        public void c()
        {
            fields.Name.StringValue = (fields.Name.StringValue ?? string.Empty).Trim();
            fields.Email.StringValue = (fields.Email.StringValue ?? string.Empty).Trim();
        }
    }
}
