namespace Seldevel.NetworkDiscovery.Model
{
    /// <summary>One key of a multi-column sort: the field sorted on and its direction.</summary>
    public readonly struct SortCriterion<TField, TDirection>
    {
        public SortCriterion(TField field, TDirection ascending)
        {
            Field = field;
            Ascending = ascending;
        }

        public TField Field { get; }

        public TDirection Ascending { get; }
    }
}
