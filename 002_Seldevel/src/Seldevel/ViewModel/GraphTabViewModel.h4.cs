using System;
using System.Globalization;

namespace Seldevel.ViewModel
{
    public static class GraphTabViewModelH4Extensions
    {
        /// <summary>The summary window's round-trip row value: the span the graphs cover, from the view start up to
        /// <paramref name="end"/> (the current view end when default).</summary>
        public static string C(this GraphTabViewModel model, DateTime end)
        {
            DateTime to = end == default(DateTime) ? model.GetViewEnd() : end;
            TimeSpan span = to - model.GetViewStart();
            return (span < TimeSpan.Zero ? TimeSpan.Zero : span).ToString("g", CultureInfo.CurrentCulture);
        }
    }
}
