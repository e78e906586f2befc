namespace TraceWindows
{
    /// <summary>Three groups of paths handled alike in most ways (the helper files moved to the new support folder).</summary>
    public class PathGroups<T1, T2, T3>
    {
        private readonly T1 first;
        private readonly T2 second;
        private readonly T3 third;

        public PathGroups(T1 first, T2 second, T3 third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public T1 First() => first;

        public T2 Second() => second;

        public T3 Third() => third;
    }
}
