using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace HubServer
{
    /// <summary>Progress of opening a squad file, in percent.</summary>
    public class WorkspaceProgressArgs : EventArgs
    {
        public WorkspaceProgressArgs(double progressPercent)
        {
            ProgressPercent = progressPercent;
        }

        public double ProgressPercent { get; }
    }

    public delegate void ProgressChangedHandler(WorkspaceProgressArgs args);

    public delegate void TitleChangedHandler(string title);

    /// <summary>What was opened from a squad file: the workspace to keep and the windows to reopen.</summary>
    public class LoadedWorkspace
    {
        public WorkspaceState State { get; set; }

        public WindowStatesLayout Layout { get; set; }
    }

    /// <summary>The listeners of an opening squad file and the way to cancel it.</summary>
    public class WorkspaceOpenEvents
    {
        private readonly List<ProgressChangedHandler> progressHandlers = new List<ProgressChangedHandler>();
        private readonly List<TitleChangedHandler> titleHandlers = new List<TitleChangedHandler>();

        public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

        public void Add(ProgressChangedHandler handler)
        {
            lock (progressHandlers)
                progressHandlers.Add(handler);
        }

        public void Add(TitleChangedHandler handler)
        {
            lock (titleHandlers)
                titleHandlers.Add(handler);
        }

        internal void RaiseProgress(double percent)
        {
            ProgressChangedHandler[] handlers;
            lock (progressHandlers)
                handlers = progressHandlers.ToArray();
            var args = new WorkspaceProgressArgs(percent);
            foreach (var handler in handlers)
                handler(args);
        }

        internal void RaiseTitle(string title)
        {
            TitleChangedHandler[] handlers;
            lock (titleHandlers)
                handlers = titleHandlers.ToArray();
            foreach (var handler in handlers)
                handler(title);
        }
    }

    /// <summary>
    /// A squad file being opened: <see cref="Progress"/> starts the work when first asked for and
    /// completes with the loaded workspace.
    /// </summary>
    public class OpenedWorkspace
    {
        public OpenedWorkspace(Func<WorkspaceOpenEvents, Task<LoadedWorkspace>> load)
        {
            Events = new WorkspaceOpenEvents();
            Progress = new Lazy<Task<LoadedWorkspace>>(() => load(Events));
        }

        public WorkspaceOpenEvents Events { get; }

        public Lazy<Task<LoadedWorkspace>> Progress { get; }
    }
}
