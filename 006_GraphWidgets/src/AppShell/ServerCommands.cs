using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace AppShell
{
    /// <summary>
    /// A request the engine's side (the helper service, the web interface, a URL) can make of the
    /// application: each wraps one handler of the application. The application registers them with
    /// its ping server (<see cref="ServerCommands.RegisterCommand"/>); a request finds the command by
    /// its type and runs it with its arguments.
    /// </summary>
    public abstract class ServerCommand
    {
        protected ServerCommand(Delegate handler)
        {
            Handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public Delegate Handler { get; }

        public string Name => GetType().Name;

        /// <summary>Runs the handler with <paramref name="args"/>; a handler's task is awaited and its result returned.</summary>
        public async Task<object> InvokeAsync(params object[] args)
        {
            object result;
            try
            {
                result = Handler.DynamicInvoke(args ?? Array.Empty<object>());
            }
            catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
            if (result is Task task)
            {
                await task.ConfigureAwait(false);
                var resultProperty = task.GetType().GetProperty("Result");
                return task.GetType().IsGenericType ? resultProperty?.GetValue(task) : null;
            }
            return result;
        }
    }

    /// <summary>The windows are brought up to the engine's state (stale summary windows close).</summary>
    public sealed class WindowCommand : ServerCommand
    {
        public WindowCommand(Action handler) : base(handler) { }
    }

    /// <summary>A summary's window is shown.</summary>
    public sealed class ShowSummaryCommand : ServerCommand
    {
        public ShowSummaryCommand(Func<Seldevel.Model.ISummary, string, Task<GraphWidgets.ISummaryWindow>> handler) : base(handler) { }
    }

    /// <summary>A session's trace window is opened (created when missing if asked).</summary>
    public sealed class ShowTraceCommand : ServerCommand
    {
        public ShowTraceCommand(Func<string, Seldevel.ViewModel.TraceWindowDetails, bool, Task<GraphWidgets.TraceWindowController>> handler) : base(handler) { }
    }

    /// <summary>The front window's graph is saved as an image to a path.</summary>
    public sealed class ExportCommand : ServerCommand
    {
        public ExportCommand(Func<string, Task> handler) : base(handler) { }
    }

    /// <summary>The windows reload their content.</summary>
    public sealed class RefreshCommand : ServerCommand
    {
        public RefreshCommand(Func<Task> handler) : base(handler) { }
    }

    /// <summary>The history of targets entered is cleared.</summary>
    public sealed class ClearCommand : ServerCommand
    {
        public ClearCommand(Func<Task> handler) : base(handler) { }
    }

    /// <summary>All windows close.</summary>
    public sealed class CloseCommand : ServerCommand
    {
        public CloseCommand(Func<Task> handler) : base(handler) { }
    }

    /// <summary>The windows are hidden or shown, as the status item's command does.</summary>
    public sealed class ToggleCommand : ServerCommand
    {
        public ToggleCommand(Func<Task> handler) : base(handler) { }
    }

    /// <summary>The windows close and one new trace window opens.</summary>
    public sealed class ResetCommand : ServerCommand
    {
        public ResetCommand(Func<Task> handler) : base(handler) { }
    }

    /// <summary>The commands and handlers registered with each ping server, by their type.</summary>
    public static class ServerCommands
    {
        private static readonly ConditionalWeakTable<IPingServer, Dictionary<Type, object>> registered =
            new ConditionalWeakTable<IPingServer, Dictionary<Type, object>>();

        private static Dictionary<Type, object> For(IPingServer server)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));
            return registered.GetValue(server, _ => new Dictionary<Type, object>());
        }

        /// <summary>Registers <paramref name="command"/>; it replaces an earlier command of its type.</summary>
        public static void RegisterCommand(this IPingServer server, ServerCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            var table = For(server);
            lock (table)
                table[command.GetType()] = command;
        }

        /// <summary>Registers a handler of a callback the engine's side makes (by its delegate type).</summary>
        public static void RegisterHandler(this IPingServer server, Delegate handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            var table = For(server);
            lock (table)
                table[handler.GetType()] = handler;
        }

        public static T GetRegistered<T>(this IPingServer server) where T : class
        {
            var table = For(server);
            lock (table)
                return table.TryGetValue(typeof(T), out var value) ? value as T : null;
        }

        /// <summary>Runs the registered command of type <typeparamref name="T"/>; false when none is registered.</summary>
        public static async Task<bool> RunCommandAsync<T>(this IPingServer server, params object[] args) where T : ServerCommand
        {
            var command = server.GetRegistered<T>();
            if (command == null)
                return false;
            await command.InvokeAsync(args).ConfigureAwait(false);
            return true;
        }
    }
}
