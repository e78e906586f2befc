namespace AppShell
{
    /// <summary>
    /// A button of a sheet or progress alert; the same as an <see cref="AlertChoice{T}"/>, so a row of
    /// them can be shown by any <see cref="AlertPresenter"/> method.
    /// </summary>
    public class ActionButton<T> : AlertChoice<T>
    {
        public ActionButton(string title, T value) : base(title, value)
        {
        }

        public static new ActionButton<T> Create(string title, T value) => new ActionButton<T>(title, value);

        public static new ActionButton<T> A(string title, T value) => Create(title, value);
    }
}
