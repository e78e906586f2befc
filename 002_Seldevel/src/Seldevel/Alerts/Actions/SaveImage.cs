/*
 * Renders a snapshot of the alert's target host and writes it as a PNG into a configured folder
 * when an alert fires or is tested. The snapshot is a latency timegraph, a route tracegraph, or
 * both side by side. SaveImageFileAsync reads the setting properties, builds a path with
 * GetFilePath and passes everything to GetScreenshotAsync. That method opens a temporary
 * TraceSession over the collector, bounds its time frame to the last OfLast seconds and draws onto
 * a canvas made by the CreatePlatformCanvas delegate. The delegate must be assigned before any
 * save, because every drawing branch calls it.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Common;
using Seldevel.Controller;
using NGraphics;
using MetaUI;
using Newtonsoft.Json.Linq;
using Utils;
using System.IO;
using App.Common;
using Events2;
using Sessions;

namespace Seldevel.Alerts.Actions
{
    [Obfuscation(ApplyToMembers = true)]
    public class SaveImage : AlertAction
    {
        #region Setting properties

        public override string TypeID { get { return "SaveImage"; } }
        public override string TypeName { get { return "Save Screenshot File"; } }

        string _saveFolder;
        [Setting]
        public string SaveFolder
        {
            get { return _saveFolder; }
            set { _saveFolder = value; }
        }

        double _imageWidth;
        [Setting(1400)]
        public double ImageWidth
        {
            get { return _imageWidth; }
            set { _imageWidth = value; }
        }

        /// <summary>
        /// Used as the canvas height whenever the timegraph is drawn, alone or beside the
        /// tracegraph; with the tracegraph alone the height comes from the renderer's content
        /// instead.
        /// </summary>
        double _timegraphHeight;
        [Setting(400)]
        public double TimegraphHeight
        {
            get { return _timegraphHeight; }
            set { _timegraphHeight = value; }
        }

        /// <summary>
        /// Measured in seconds and turned into a TimeSpan in SaveImageFileAsync, so the default
        /// 3600 covers the final hour of recorded data.
        /// </summary>
        double _ofLast;
        [Setting(3600)]
        public double OfLast
        {
            get { return _ofLast; }
            set { _ofLast = value; }
        }

        bool _includeTimegraph;
        [Setting(true)]
        public bool IncludeTimegraph
        {
            get { return _includeTimegraph; }
            set { _includeTimegraph = value; }
        }

        bool _includeTracegraph;
        [Setting]
        public bool IncludeTracegraph
        {
            get { return _includeTracegraph; }
            set { _includeTracegraph = value; }
        }

        /// <summary>
        /// Left out of the saved settings, so the host has to assign it in code before an image is
        /// rendered.
        /// </summary>
        CreatePlatformCanvasDelegate _createPlatformCanvas;
        [MetaSettingIgnore]
        public CreatePlatformCanvasDelegate CreatePlatformCanvas
        {
            get { return _createPlatformCanvas; }
            set { _createPlatformCanvas = value; }
        }

        PP2ExportPlatformInfoDelegate _pp2ExportPlatformInfo;
        [MetaSettingIgnore]
        public PP2ExportPlatformInfoDelegate PP2ExportPlatformInfo
        {
            get { return _pp2ExportPlatformInfo; }
            set { _pp2ExportPlatformInfo = value; }
        }


        #endregion

        #region Methods

        /// <summary>
        /// The alert state, change flag and trace event are not consulted, so every trigger writes
        /// a fresh image.
        /// </summary>
        public override async Task PerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            await SaveImageFileAsync();
        }

        string GetFilePath()
        {
            ICollector collector = Collector;
            IHost host = collector.GetTargetHost();
            // The name is the localized prefix, the host's preferred name, " - " and the current
            // time in the localized format, with illegal file-name characters encoded; no
            // extension is added here.
            string fileName = A.PathFormatter.FilenameEncode(Messages.Alert_SaveImage_FileName_Host + collector.TargetHost.PreferredName + " - " + Clock.Now.ToString(Messages.Alert_SaveImage_FileName_Time), AlertingContext.IllegalFileNameCharacters, false);
            var filePath = Path.Combine(SaveFolder, fileName);
            // The folder is created on demand so the FileStream opened later can find its parent
            // directory.
            if (!System.IO.Directory.Exists(SaveFolder))
            {
                System.IO.Directory.CreateDirectory(SaveFolder);
            }
            return filePath;
        }

        public override async Task<string> PerformTestAlertAsync()
        {
            JObject jsonResult = new JObject();
            var filePath = GetFilePath();
            await SaveImageFileAsync();
            // The result JSON reports the path and a saved message under localized keys, for
            // display to the user testing the alert.
            jsonResult[Common.Messages.Alert_Log_ActionResult_File] = filePath;
            jsonResult[Common.Messages.Alert_Log_ActionResult_Result] = Common.Messages.Alert_Log_ActionResult_FileSaved;
            return jsonResult.ToString();
        }

        public async Task<IImageCanvas> GetScreenshotAsync(TimeSpan ofLast, double sizeWidth, double sizeHeight, IPingServer pingServer, Licensing.ILicenseService licenseService, ICollector collector, IHost host, bool includeTimegraph, bool includeTracegraph, string fileName)
        {
            IImageCanvas canvas = null;

            var allStatDefs = pingServer.GetAllHostStatDefs();
            bool isMagnetoEnabled = await pingServer.IsMagnetoEnabledAsync();
            CacheEntries.HostInfo statDefs = new CacheEntries.HostInfo(allStatDefs);
            var recordConfig = CacheEntries.RecordConfiguration.Create(GridType.SingleTarget, licenseService.GetCurrent().EffectiveMode, isMagnetoEnabled, null);
            recordConfig.StatDefinitions = statDefs;
            DisplaySettings displaySettings = DisplaySettings.GetDefaults();
            GeneralSettings generalSettings = new GeneralSettings();
            // The scheduler callback runs each action at once on the calling thread and ignores
            // the delay, so work the session schedules happens inline during rendering.
            var graph = new TraceSession(pingServer, licenseService, displaySettings, generalSettings, recordConfig, delegate(Action a, TimeSpan t)
            {
                a();
            });
            graph.BackgroundException += delegate(Exception ex)
            {
                TriggerContextException(ex);
            };
            await graph.AttachCollectorAsync(collector, false);
            // The frame is pinned to the stored data: it ends at the latest sample, and start-ago,
            // duration and maximum duration all equal ofLast, e.g. one hour for the default.
            var dateRange = graph.GetDataTemporals();
            graph.TimeFrame.StartAgo = ofLast;
            graph.TimeFrame.Duration = ofLast;
            graph.TimeFrame.MaxDuration = ofLast;
            graph.TimeFrame.End = dateRange.End;
            graph.TimeFrame.LatestEnd = dateRange.End;
            graph.TimeFrame.Start = dateRange.Start;

            HostLatencyTracker timegraph = null;
            RouteMonitor tracegraph = null;
            try
            {
                // Create PingGraph
                if (includeTimegraph)
                {
                    timegraph = await graph.FindHostAsync(host);
                    // The cast truncates, so a width of 1400.7 gives a 1400-pixel graph.
                    timegraph.Width = (int)sizeWidth;
                    await timegraph.RefreshAsync(true, false);
                }

                // Create TracegraphGraph
                if (includeTracegraph)
                {
                    tracegraph = graph.TraceStore();
                    // Trace samples are reset relative to the end of the stored data, matching the
                    // time frame's end.
                    await tracegraph.ResetSamplesAsync(dateRange.End);
                }

                // Side by side
                TraceGraphRenderer grid = new TraceGraphRenderer(graph, tracegraph);
                canvas = null;
                if (includeTimegraph && includeTracegraph)
                {
                    // The renderer chooses the final size and asks the callback for a canvas; the
                    // closure stores it in canvas so the method can return it.
                    await grid.RenderToCanvasAsync(sizeWidth, sizeHeight, recordConfig, null, delegate(double w, double h)
                    {
                        // A factor of 1 keeps the canvas at exactly the requested size, and
                        // Scale(1) leaves drawing coordinates unchanged.
                        int scaleFactor = 1;
                        canvas = CreatePlatformCanvas(new Size(w * scaleFactor, h * scaleFactor));
                        canvas.Scale(scaleFactor);
                        return canvas;
                    }, null);
                }
                else if (includeTracegraph)
                {
                    // The tracegraph alone is drawn at the configured width but at whatever height
                    // its content needs.
                    Size size = new Size(sizeWidth, grid.GetContentHeight());
                    canvas = this.CreatePlatformCanvas(size);

                    grid.DrawGraph(canvas, size, recordConfig, null);
                }
                else if (includeTimegraph)
                {
                    Size size = new Size(sizeWidth, sizeHeight);
                    canvas = this.CreatePlatformCanvas(size);
                    await grid.RenderContentAsync(timegraph, canvas, size);
                }

                // With both flags false, no branch runs and null is returned, so no file is
                // written.
                return canvas;
            }
            finally
            {
                // Each graph exists only when its flag was set, hence the null-conditional calls;
                // cleanup runs even if rendering throws.
                tracegraph?.Shutdown();
                timegraph?.Dispose();
            }
        }

        public async Task SaveImageFileAsync()
        {
            TimeSpan ofLast = TimeSpan.FromSeconds(OfLast);
            double sizeWidth = ImageWidth;
            double sizeHeight = TimegraphHeight;
            ICollector collector = Collector;
            IHost host = collector.GetTargetHost();

            var filePath = GetFilePath();

            IImageCanvas canvas = await GetScreenshotAsync(ofLast, sizeWidth, sizeHeight, PingServer, LicenseService, collector, host, IncludeTimegraph, IncludeTracegraph, filePath);

            if (canvas != null)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // FileMode.Create replaces any file already at this path.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        // The PNG is encoded into memory first and then copied to disk
                        // asynchronously, keeping the file write off the synchronous encoder.
                        canvas.GetImage().SaveAsPng(memoryStream);
                        memoryStream.Position = 0;
                        await memoryStream.CopyToAsync(fileStream);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Supplied by the hosting platform so this class never creates a concrete canvas type
        /// itself.
        /// </summary>
        public delegate IImageCanvas CreatePlatformCanvasDelegate(Size size);
        public delegate void PP2ExportPlatformInfoDelegate(out string machineInfo, out Caching.ChartType platform, out string os, out string build);
    }
}
