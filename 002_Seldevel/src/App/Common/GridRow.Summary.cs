using System.Net;

namespace App.Common
{
    /// <summary>
    /// The summary window's names on a data row: whether the row's host shows a time graph, and the
    /// target address the row's address button shows.
    /// </summary>
    public partial class GridRow
    {
        private bool showsTimeGraph;

        /// <summary>Marks whether the row's host has a time graph open.</summary>
        public void b(bool value) => showsTimeGraph = value;

        public bool ShowsTimeGraph() => showsTimeGraph;

        /// <summary>The target address of the row (null until one is known).</summary>
        public IPAddress J() => GetTargetAddress();

        public void A(IPAddress address) => SetTargetAddress(address);
    }
}
