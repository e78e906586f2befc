namespace AppShell
{
    /// <summary>
    /// One button of an alert: its title and the value the alert returns when it is chosen.
    /// The buttons are added in order, so the first one is the default (Return).
    /// </summary>
    public class AlertChoice<T>
    {
        public AlertChoice(string title, T value)
        {
            Title = title;
            Value = value;
        }

        public string Title { get; }

        public T Value { get; }

        /// <summary>The title (the obfuscated accessor name).</summary>
        public string A() => Title;

        /// <summary>The value (the obfuscated accessor name).</summary>
        public T a() => Value;

        public static AlertChoice<T> Create(string title, T value) => new AlertChoice<T>(title, value);

        public static AlertChoice<T> A(string title, T value) => Create(title, value);
    }
}
