// The names the window image and text export (TraceImageExporter, ISummaryWindow) use for the engine's trace
// image renderer and the row set it draws: the exporter is the TraceGraphRenderer, its settings (the session,
// columns, rows and latency scale) are the RouteMonitor those are handed to.
global using GraphExporter = App.Common.TraceGraphRenderer;
global using GraphExportSettings = App.Common.RouteMonitor;

namespace AppShell
{
    using System.Collections.Generic;
    using App.Common;

    /// <summary>The short name the summary window's text export calls on the export settings (the row set).</summary>
    public static class GraphExportSettingsExtensions
    {
        /// <summary>The rows as report text, after the given summary rows (the default header when null).</summary>
        public static string A(this RouteMonitor settings, List<List<string>> summaryRows) => settings.BuildReport(summaryRows);
    }
}
