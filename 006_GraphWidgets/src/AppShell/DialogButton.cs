using System;
using System.Threading.Tasks;

namespace AppShell
{
    /// <summary>
    /// A button of an alert that runs its action when chosen (none for a plain dismiss button).
    /// </summary>
    public class DialogButton
    {
        public DialogButton(string title, Func<Task> action)
        {
            Title = title;
            Action = action;
        }

        public string Title { get; }

        public Func<Task> Action { get; }

        public static DialogButton Create(string title, Func<Task> action) => new DialogButton(title, action);
    }
}
