using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;

namespace IxdaRex.Mac
{
    /// <summary>
    /// Base of the application's modal windows (message boxes, help, debug report, new version, licence and
    /// welcome windows). It keeps every open modal so they can all be closed at once, one current instance
    /// per window kind (a second Show of the same kind replaces the first), and whether a modal is enforcing
    /// modality, in which case the other windows refuse to become key and bring the modals back to the front.
    /// A subclass names its current-instance holder either through GetCurrentModal/SetCurrentModal or
    /// through CurrentInstance; each defaults to the other, the latter to a holder per window kind.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public abstract class BetterModalController
    {
        private static readonly List<BetterModalController> openModals = new List<BetterModalController>();
        private static readonly Dictionary<Type, BetterModalController> currentByKind = new Dictionary<Type, BetterModalController>();

        protected readonly NSWindow window;

        private bool forceClosing;
        private bool isClosed;

        protected BetterModalController(NSWindow window)
        {
            this.window = window;
            window.ReleasedWhenClosed = false;
            window.WillClose += OnWindowWillClose;
            window.WindowShouldClose = sender => forceClosing || CanClose();
        }

        /// <summary>The window this controller shows.</summary>
        public NSWindow Window => window;

        /// <summary>When the window was last shown (UTC).</summary>
        public DateTime DateShown { get; private set; }

        /// <summary>Whether this modal keeps the other windows from becoming key while it is open.</summary>
        public bool IsEnforcingModality { get; protected set; }

        public bool IsOpen => openModals.Contains(this);

        /// <summary>True while an open modal enforces modality.</summary>
        public static bool IsModalityEnforced => openModals.Any(modal => modal.IsEnforcingModality);

        /// <summary>The open modals, oldest first.</summary>
        public static IReadOnlyList<BetterModalController> OpenModals => openModals.ToList();

        protected virtual BetterModalController GetCurrentModal() => CurrentInstance;

        protected virtual void SetCurrentModal(BetterModalController controller) => CurrentInstance = controller;

        protected virtual BetterModalController CurrentInstance
        {
            get { return currentByKind.TryGetValue(GetType(), out var controller) ? controller : null; }
            set
            {
                if (value == null)
                    currentByKind.Remove(GetType());
                else
                    currentByKind[GetType()] = value;
            }
        }

        /// <summary>Brings the modals that enforce modality back in front, the newest one key.</summary>
        public static void EnforceOrdering()
        {
            var enforcing = openModals.Where(modal => modal.IsEnforcingModality).ToList();
            foreach (var modal in enforcing)
                modal.window.OrderFront(null);
            enforcing.LastOrDefault()?.window.MakeKeyAndOrderFront(null);
        }

        /// <summary>Closes every open modal, whether or not it would agree to close.</summary>
        public static void CloseAll()
        {
            foreach (var modal in openModals.ToArray())
                modal.ForceClose();
        }

        /// <summary>
        /// Shows the window centred and key. An open modal of the same kind is closed first, so one of a kind
        /// is shown at a time.
        /// </summary>
        public virtual void Show()
        {
            var existing = GetCurrentModal();
            if (existing != null && existing != this)
                existing.ForceClose();

            SetCurrentModal(this);
            if (!openModals.Contains(this))
                openModals.Add(this);
            isClosed = false;
            DateShown = DateTime.UtcNow;
            window.Center();
            window.MakeKeyAndOrderFront(null);
        }

        /// <summary>Asks the window to close; it closes when CanClose agrees.</summary>
        public void Close() => window.PerformClose(null);

        /// <summary>Closes the window without asking CanClose.</summary>
        public void ForceClose()
        {
            forceClosing = true;
            try
            {
                window.Close();
            }
            finally
            {
                forceClosing = false;
            }
            OnWindowWillClose(window, EventArgs.Empty);
        }

        /// <summary>Whether the user may close the window now.</summary>
        protected virtual bool CanClose() => true;

        /// <summary>Called once when the window has closed.</summary>
        public virtual void Closed()
        {
        }

        private void OnWindowWillClose(object sender, EventArgs e)
        {
            if (isClosed)
                return;
            isClosed = true;
            openModals.Remove(this);
            if (GetCurrentModal() == this)
                SetCurrentModal(null);
            Closed();
        }
    }
}
