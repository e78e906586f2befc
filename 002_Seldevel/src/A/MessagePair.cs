namespace A
{
    /// <summary>
    /// Two values sent together (as JSON: First and Second).
    /// </summary>
    public class MessagePair<T1, T2>
    {
        public MessagePair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }
}
