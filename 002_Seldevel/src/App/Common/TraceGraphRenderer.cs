/*
 * Renders a route-monitoring snapshot onto one NGraphics canvas: a header with target details, the
 * time window and a latency legend; a table of route items with latency bars; one time graph per
 * trace from the host monitor; any comments; and a version footer. RenderToCanvasAsync sizes the
 * whole image first and asks the caller's CanvasFactory for a canvas of that size. It then draws
 * each section and translates the canvas down by that section's height, so each drawing method
 * works in coordinates local to its own section. Each time graph goes through RenderContentAsync,
 * which recomputes the shared Layout margins from text measurements and then draws its layers in a
 * fixed back-to-front order. The helpers that translate, scale or rotate wrap those changes in
 * SaveState and RestoreState, so the caller's accumulated translation survives them.
 */
#nullable disable
namespace App.Common;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using App.Strings;
using CacheEntries;
using Collector;
using Events;
using NGraphics;
using Sessions;
using Seldevel.Model;
using Seldevel.Utils;

/// <summary>
/// Apart from the injected monitors, the only mutable state is the public Layout field, which
/// RenderContentAsync overwrites on every call. Two renders running at once on one instance would
/// therefore share those margins.
/// </summary>
public class TraceGraphRenderer
{
  /// <summary>
  /// Taken from the context at construction. Its IsActive flag switches the header captions, the
  /// status column and the average-latency connecting line between two layouts.
  /// </summary>
  private HostMonitor hostMonitor;
  private RouteMonitor routeMonitor;
  private Seldevel.Settings.DisplaySettings displaySettings;
  /// <summary>
  /// Besides supplying the monitors and settings, it is type-tested against TraceSession2 in the
  /// header to read a session name and a target count.
  /// </summary>
  private MonitorContext context;
  private const int FontSize = 12;
  private const double HorizontalScale = 1.0;
  private const double VerticalScale = 1.0;
  private const double LabelSpacing = 2.0;
  private const double DashLength = 7.0;
  private const double CommentRowHeight = 22.0;
  /// <summary>
  /// Returned by GetHeaderHeight. RenderToCanvasAsync uses it as the header band height, and the
  /// header legend is vertically centred against it.
  /// </summary>
  private const double HeaderHeight = 66.0;
  private const double FooterHeight = 22.0;
  /// <summary>
  /// Margins around each time graph, as the drawing code uses them: Top is the width of the left
  /// margin, where the plot's x offset and the latency labels sit. Right is the width of the right
  /// margin. Bottom is the height above the plot, and Left is the height below it, where the time
  /// axis sits. UpdateLayoutMetrics replaces these defaults at the start of every
  /// RenderContentAsync.
  /// </summary>
  public Bounds Layout = new Bounds()
  {
    Left = 20.0,
    Bottom = 20.0,
    Top = 20.0,
    Right = 20.0
  };
  /// <summary>
  /// Shared by every instance. The platform check chooses between two string-table entries for the
  /// font family. Size 12 is used for almost all text; LabelFont, at 13, is used only for the
  /// target values in the header.
  /// </summary>
  public static NGraphics.Font HeaderFont = OperatingSystem.IsMacOS() ? new NGraphics.Font(StringTable.GetString81(), 12.0) : new NGraphics.Font(StringTable.GetString80(), 12.0);
  public static NGraphics.Font LabelFont = OperatingSystem.IsMacOS() ? new NGraphics.Font(StringTable.GetString81(), 13.0) : new NGraphics.Font(StringTable.GetString80(), 13.0);

  /// <summary>
  /// Caches the host monitor and display settings from the context once. Later changes to which
  /// monitor the context returns are not seen by this instance.
  /// </summary>
  public TraceGraphRenderer(MonitorContext context, RouteMonitor routeMonitor)
  {
    this.routeMonitor = routeMonitor;
    this.context = context;
    this.hostMonitor = this.context.GetHostMonitor();
    this.displaySettings = this.context.DisplaySettings;
  }

  /// <summary>
  /// Reserves one GetRowHeight row for the column header, one per route item, and one more for the
  /// summary row that DrawGraph can add below the items. For example, 5 items give (5 + 2) × 22 =
  /// 154. This uses GetRowHeight, not the rowHeight passed to RenderToCanvasAsync.
  /// </summary>
  public double GetContentHeight() => (double) (this.routeMonitor.GetItemCount() + 2) * this.GetRowHeight();

  /// <summary>
  /// Produces the full snapshot in one pass. Here rowHeight is the height of each per-trace time
  /// graph, not of a table row. When log is given, it is called with a stage message and an empty
  /// argument array before each section is drawn.
  /// </summary>
  public async System.Threading.Tasks.Task RenderToCanvasAsync(
    double width,
    double rowHeight,
    ColumnDefCollection columnDefinitions,
    ColumnStateSet columnStates,
    TraceGraphRenderer.CanvasFactory canvasFactory,
    Action<string, object[]> log = null)
  {
    // Traces are ordered by hop index so the graphs follow the route. The list is materialised
    // because it is counted for sizing and then indexed in the drawing loop.
    List<HostLatencyTracker> list = this.hostMonitor.GetTraces().OrderBy<HostLatencyTracker, int>((Func<HostLatencyTracker, int>) (l => l.GetHopIndex())).ToList<HostLatencyTracker>();
    double conferenceSummaryHeight = 0.0;
    List<IComment> comments = (List<IComment>) null;
    // Comments come only from the first trace, and each one gets a 22-pixel band. With no traces,
    // comments stays null and the comment section is skipped entirely.
    if (list.Count > 0)
    {
      comments = await list[0].FetchCommentsAsync();
      conferenceSummaryHeight = (double) comments.Count * 22.0;
    }
    double num1 = this.GetHeaderHeight();
    double num2 = this.GetContentHeight();
    double num3 = (double) list.Count * rowHeight;
    double pathHeight = this.GetFooterRowHeight();
    // The canvas height must be known before drawing. For example, a header of 66, content of 154,
    // 2 traces at 150 = 300, a footer of 22 and 3 comments at 66 give 608.
    double height = num1 + num2 + num3 + pathHeight + conferenceSummaryHeight;
    // The factory is called once. Everything drawn afterwards must fit this fixed size, so a
    // section that draws taller than its computed height is clipped or overlaps the next section.
    NGraphics.ICanvas obj = canvasFactory(width, height);
    // The background fill is isolated in its own saved state so it leaves no canvas state behind
    // for the sections.
    obj.SaveState();
    obj.FillRectangle(0.0, 0.0, width, height, ColorExtensions.ToColor(ThemeColors.ScreenshotBackground));
    obj.RestoreState();
    Action<string, object[]> obj1 = log;
    if (obj1 != null)
      obj1(StringTable.GetString693(), new object[0]);
    this.DrawScreenshotHeader(obj, new NGraphics.Size(width, num1));
    // Translations accumulate from here on. After this call the origin is the top of the route
    // table; after the next one it is the top of the first time graph.
    obj.Translate(0.0, num1);
    Action<string, object[]> obj2 = log;
    if (obj2 != null)
      obj2(StringTable.GetString694(), new object[0]);
    this.DrawGraph(obj, new NGraphics.Size(width, num2), columnDefinitions, columnStates);
    obj.Translate(0.0, num2);
    Action<string, object[]> obj3 = log;
    if (obj3 != null)
      obj3(StringTable.GetString695(), new object[0]);
    // Each trace graph is drawn with its own origin at the top-left of its band, then the origin
    // moves down by rowHeight for the next trace.
    for (int index = 0; index < list.Count; ++index)
    {
      HostLatencyTracker trace = list.ElementAt<HostLatencyTracker>(index);
      await this.RenderContentAsync(trace, obj, new NGraphics.Size(width, rowHeight));
      obj.Translate(0.0, rowHeight);
    }
    if (comments != null)
    {
      Action<string, object[]> obj4 = log;
      if (obj4 != null)
        obj4(StringTable.GetString696(), new object[0]);
      // Comments are drawn oldest first. Each text rectangle starts at y 19 inside its 22-pixel
      // band, and the origin then advances one band.
      foreach (IComment comment in comments.OrderBy<IComment, DateTime>((Func<IComment, DateTime>) (m => m.Date)))
      {
        obj.DrawText(comment.Date.ToLocalTime().ToString() + StringTable.GetString66() + comment.Contents, new NGraphics.Rect(4.0, 19.0, width, 22.0), TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
        obj.Translate(0.0, 22.0);
      }
    }
    Action<string, object[]> obj5 = log;
    if (obj5 != null)
      obj5(StringTable.GetString697(), new object[0]);
    // The footer is drawn last, at whatever origin the accumulated translations have reached, with
    // its height from GetFooterRowHeight.
    this.DrawFooter(obj, new NGraphics.Size(width, pathHeight));
  }

  /// <summary>
  /// Rounds only the rectangle's origin to whole pixels and leaves its width and height as they
  /// are. DrawTraceLabels applies it to its two top labels.
  /// </summary>
  private void RoundPosition(ref NGraphics.Rect rect)
  {
    rect.X = Math.Round(rect.X);
    rect.Y = Math.Round(rect.Y);
  }

  protected virtual double MeasureTextWidth(NGraphics.ICanvas canvas, NGraphics.Font font, string text)
  {
    return canvas.MeasureText(text, font).Width;
  }

  /// <summary>
  /// Appends move/line pairs for a dashed line. The line is treated as horizontal when both Y
  /// values are equal; otherwise it runs vertically at start.X, and end.X is ignored. If the start
  /// coordinate is not below the end, no dashes are added. For example, from x 0 to 30 with dash 7
  /// and offset 3, it adds the dashes 3–10 and 17–24; the next start, 31, is past the end, so the
  /// loop stops.
  /// </summary>
  protected virtual void AddDashedLine(
    List<NGraphics.PathOp> pathOps,
    NGraphics.Point start,
    NGraphics.Point end,
    double dashLength,
    double offset = 0.0)
  {
    bool flag = (double) start.Y == (double) end.Y;
    double num1 = flag ? (double) start.X + offset : (double) start.Y + offset;
    double num2 = flag ? (double) end.X : (double) end.Y;
    for (double d1 = num1; d1 < num2; d1 += dashLength * 2.0)
    {
      // The last dash is cut short at the end coordinate so no segment overshoots the line.
      double d2 = Math.Min(d1 + dashLength, num2);
      if (flag)
      {
        pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(d1, (double) start.Y));
        pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(d2, (double) start.Y));
      }
      else
      {
        pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo((double) start.X, d1));
        pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo((double) start.X, d2));
      }
    }
  }

  protected virtual double GetHeaderHeight() => HeaderHeight;

  /// <summary>
  /// Lays out the header in three parts. On the left is a column of captions, right-aligned to a
  /// shared edge. Beside it is a column of values: target name, address or target count, and the
  /// time window. At the right edge is the latency legend, with threshold labels over three
  /// coloured swatches. No saved state is used, because nothing here changes the transform.
  /// </summary>
  protected virtual void DrawScreenshotHeader(NGraphics.ICanvas canvas, NGraphics.Size size)
  {
    string str1 = this.hostMonitor.IsActive() ? LocalizationResources.Strings.ScreenShotHeaderSummaryLabel : LocalizationResources.Strings.ScreenShotHeaderTargetLabel;
    NGraphics.TextMetrics textMetrics1 = canvas.MeasureText(str1, TraceGraphRenderer.HeaderFont);
    string str2 = this.hostMonitor.IsActive() ? LocalizationResources.Strings.ScreenShotHeaderSummaryTargetCountLabel : LocalizationResources.Strings.ScreenShotHeaderIPLabel;
    NGraphics.TextMetrics textMetrics2 = canvas.MeasureText(str2, TraceGraphRenderer.HeaderFont);
    string s = LocalizationResources.Strings.ScreenShotHeaderSamplesTimed;
    NGraphics.TextMetrics textMetrics3 = canvas.MeasureText(s, TraceGraphRenderer.HeaderFont);
    string str3;
    string str4;
    // In the active layout, the name and target count come from the session. A context that is not
    // a TraceSession2 falls back to a string-table name and an empty count.
    if (this.hostMonitor.IsActive())
    {
      TraceSession2 session = this.context as TraceSession2;
      if (session != null)
      {
        str3 = session.SessionName;
        str4 = session.GetTargets().Count.ToString();
      }
      else
      {
        str3 = StringTable.GetString59();
        str4 = string.Empty;
      }
    }
    else
    {
      // The current-host selector is invoked separately for the name and the address, so both
      // values come from whatever host it returns at each call.
      str3 = this.routeMonitor.GetCurrentHostSelector().Invoke().PreferredName;
      str4 = this.routeMonitor.GetCurrentHostSelector().Invoke().IPAddress.ToString();
    }
    NGraphics.TextMetrics textMetrics4 = canvas.MeasureText(str3, TraceGraphRenderer.LabelFont);
    NGraphics.TextMetrics textMetrics5 = canvas.MeasureText(str4, TraceGraphRenderer.LabelFont);
    // The start and end of the route monitor's time window are converted to local time and joined
    // with a string-table separator into one line.
    DateTime dateTime = this.routeMonitor.GetTimeWindow().GetStart();
    dateTime = dateTime.ToLocalTime();
    string str7 = dateTime.ToString(StringTable.GetString60()) + StringTable.GetString61();
    dateTime = this.routeMonitor.GetTimeWindow().GetEnd();
    dateTime = dateTime.ToLocalTime();
    string text = str7 + dateTime.ToString(StringTable.GetString60());
    NGraphics.TextMetrics textMetrics6 = canvas.MeasureText(text, TraceGraphRenderer.HeaderFont);
    // Half the first caption's height is used as the padding unit throughout the header.
    double num1 = textMetrics1.Size.Height / 2.0;
    // The caption column's right edge comes from the wider of the first and third captions plus
    // padding. Each caption rectangle starts at that edge minus the caption's own width.
    double num2 = Math.Max(textMetrics3.Width, textMetrics1.Width) + num1;
    // Rows stack downward: row one starts one text height plus padding from the top, and each
    // later row starts one padding below the previous one.
    NGraphics.Rect f1 = new NGraphics.Rect(num2 - textMetrics1.Width, textMetrics1.Size.Height + num1, textMetrics1.Width, textMetrics1.Size.Height);
    canvas.DrawText(str1, f1, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) null);
    NGraphics.Rect f2 = new NGraphics.Rect(num2 - textMetrics2.Width, f1.Bottom + num1, textMetrics2.Width, textMetrics2.Size.Height);
    canvas.DrawText(str2, f2, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) null);
    NGraphics.Rect f3 = new NGraphics.Rect(num2 - textMetrics3.Width, f2.Y + textMetrics1.Size.Height + num1, textMetrics3.Width, textMetrics3.Size.Height);
    canvas.DrawText(s, f3, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) null);
    // The value column starts one padding to the right of the caption edge, and each value shares
    // its caption's Y.
    double num3 = num2 + num1;
    NGraphics.Rect f4 = new NGraphics.Rect(num3, f1.Y, textMetrics4.Width, textMetrics4.Size.Height);
    canvas.DrawText(str3, f4, TraceGraphRenderer.LabelFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) null);
    NGraphics.Rect f5 = new NGraphics.Rect(num3, f2.Y, textMetrics5.Width, textMetrics5.Size.Height);
    canvas.DrawText(str4, f5, TraceGraphRenderer.LabelFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) null);
    NGraphics.Rect f6 = new NGraphics.Rect(num3, f3.Y, textMetrics6.Width, textMetrics6.Size.Height);
    canvas.DrawText(text, f6, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) null);
    // Both legend labels use the same format string, filled with the warning and the critical
    // threshold from the display settings.
    string text1 = string.Format(StringTable.GetString62(), (object) this.displaySettings.LatencyLevelWarn);
    NGraphics.TextMetrics textMetrics7 = canvas.MeasureText(text1, TraceGraphRenderer.HeaderFont);
    string text2 = string.Format(StringTable.GetString62(), (object) this.displaySettings.LatencyLevelCritical);
    NGraphics.TextMetrics textMetrics8 = canvas.MeasureText(text2, TraceGraphRenderer.HeaderFont);
    // The legend width is the two label widths plus 70 pixels, and 14 pixels is the spacing unit.
    // For example, labels 30 and 40 wide give a legend 140 wide, made of three swatches about 46.7
    // wide each.
    double num4 = 70.0;
    double num5 = num4 / 5.0;
    double num6 = textMetrics7.Width + textMetrics8.Width + num4;
    double num7 = 8.0;
    double num8 = num7 + textMetrics7.Size.Height + num1;
    double num9 = size.Width - num6 - num1;
    // Centres the legend block vertically: the block is an 8-pixel swatch plus the label height
    // plus padding, and it is centred on half the header height.
    double num10 = this.GetHeaderHeight() / 2.0 - num8 / 2.0;
    // The first label is indented two spacing units from the legend's left edge. The second label
    // follows the first with one unit between them.
    NGraphics.Point point1 = new NGraphics.Point(num9 + num5 * 2.0, num10 + textMetrics7.Size.Height);
    NGraphics.CanvasEx.DrawText(canvas, text1, point1, TraceGraphRenderer.HeaderFont, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
    NGraphics.Point point2 = new NGraphics.Point(point1.X + textMetrics7.Width + num5, num10 + textMetrics7.Size.Height);
    NGraphics.CanvasEx.DrawText(canvas, text2, point2, TraceGraphRenderer.HeaderFont, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
    // The swatches sit at the bottom of the centred block, directly under the labels, in the order
    // good, warning, critical.
    double y = num10 + num8 - num7;
    double num11 = num6 / 3.0;
    NGraphics.Rect rect1 = new NGraphics.Rect(num9, y, num11, num7);
    NGraphics.CanvasEx.FillRectangle(canvas, rect1, ColorExtensions.ToColor(ThemeColors.LatencyGood));
    NGraphics.Rect rect2 = new NGraphics.Rect(num9 + num11, y, num11, num7);
    NGraphics.CanvasEx.FillRectangle(canvas, rect2, ColorExtensions.ToColor(ThemeColors.LatencyWarning));
    NGraphics.Rect rect3 = new NGraphics.Rect(num9 + num11 * 2.0, y, num11, num7);
    NGraphics.CanvasEx.FillRectangle(canvas, rect3, ColorExtensions.ToColor(ThemeColors.LatencyCritical));
  }

  protected virtual double GetFooterRowHeight() => 22.0;

  /// <summary>
  /// Draws a light separator at the top, then one line of text centred in the footer band. The line
  /// holds the app version and, in most cases, an edition name.
  /// </summary>
  protected virtual void DrawFooter(NGraphics.ICanvas canvas, NGraphics.Size size)
  {
    NGraphics.CanvasEx.DrawLine(canvas, 0.0, 0.5, size.Width, 0.5, NGraphics.Colors.LightGray, 1.0);
    // A null host monitor counts as an Unknown licence status. Any status other than the three
    // named ones leaves the default string-table text as the edition.
    Seldevel.Licensing.LicenseStatusMode licenseStatusMode = this.hostMonitor?.GetLicenseStatus() ?? Seldevel.Licensing.LicenseStatusMode.Unknown;
    string arg = StringTable.GetString10();
    if (licenseStatusMode == Seldevel.Licensing.LicenseStatusMode.Free)
      arg = LocalizationResources.Strings.EditionNameFree;
    else if (licenseStatusMode == Seldevel.Licensing.LicenseStatusMode.Standard)
      arg = LocalizationResources.Strings.EditionNameStandard;
    else if (licenseStatusMode == Seldevel.Licensing.LicenseStatusMode.Professional)
      arg = LocalizationResources.Strings.EditionNamePro;
    // When the current version string equals the string-table value (compared case-insensitively),
    // the footer format without an edition is used. Otherwise the version and the edition name are
    // both formatted in.
    string str = string.Equals(AppVersion.GetCurrent().ToString(), StringTable.GetString63(), StringComparison.InvariantCultureIgnoreCase) ? string.Format(LocalizationResources.Strings.ScreenShotFooterWithoutEditionText, (object) AppVersion.GetCurrent().ToString()) : string.Format(LocalizationResources.Strings.ScreenShotFooterText, (object) AppVersion.GetCurrent().ToString(), (object) arg);
    NGraphics.TextMetrics textMetrics = canvas.MeasureText(str, TraceGraphRenderer.HeaderFont);
    // The text is centred horizontally. Vertically, a third of the free height goes above the
    // text. The rectangle's Y adds one text height on top of that, the same positioning used for
    // the other text rectangles in this class.
    double x = (size.Width - textMetrics.Width) / 2.0;
    double num = (size.Height - textMetrics.Size.Height) / 3.0;
    NGraphics.Rect f1 = new NGraphics.Rect(x, num + textMetrics.Size.Height, textMetrics.Width, textMetrics.Size.Height);
    canvas.DrawText(str, f1, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
  }

  /// <summary>
  /// Paints the margin colour over the whole graph area, then the latency bands inside the plot.
  /// The translate, scale(-1, -1) and translate sequence maps a rectangle drawn at the origin with
  /// height h onto the lowest h pixels of the plot. So each band grows upward from the plot bottom
  /// as its threshold rises.
  /// </summary>
  protected virtual void DrawLatencyBands(
    HostLatencyTracker trace,
    NGraphics.ICanvas canvas,
    NGraphics.Size size,
    NGraphics.Size graphSize,
    float maxLatency)
  {
    canvas.SaveState();
    NGraphics.CanvasEx.FillRectangle(canvas, 0.0, 0.0, size.Width, size.Height, ColorExtensions.ToColor(ThemeColors.GraphMargin));
    NGraphics.CanvasEx.Translate(canvas, this.Layout.Top, this.Layout.Left);
    NGraphics.CanvasEx.Scale(canvas, -1.0, -1.0);
    NGraphics.CanvasEx.Translate(canvas, -graphSize.Width, -graphSize.Height);
    // The fills overwrite one another in order: pink over the full plot, then orange up to the
    // critical threshold, then green up to the warning threshold. For example, with a maximum of
    // 200, a warning of 100, a critical of 150 and a height of 100, the bottom 50 pixels are
    // green, the next 25 orange and the rest pink. Each band is capped at the plot height.
    NGraphics.CanvasEx.FillRectangle(canvas, 0.0, 0.0, graphSize.Width, graphSize.Height, ColorExtensions.ToColor(ColorPalette.PalePink));
    NGraphics.CanvasEx.FillRectangle(canvas, 0.0, 0.0, graphSize.Width, Math.Min(graphSize.Height, (double) this.displaySettings.LatencyLevelCritical / (double) maxLatency * graphSize.Height), ColorExtensions.ToColor(ColorPalette.PaleOrange));
    NGraphics.CanvasEx.FillRectangle(canvas, 0.0, 0.0, graphSize.Width, Math.Min(graphSize.Height, (double) this.displaySettings.LatencyLevelWarn / (double) maxLatency * graphSize.Height), ColorExtensions.ToColor(ColorPalette.PaleGreen));
    canvas.RestoreState();
  }

  /// <summary>
  /// Draws horizontal dashed grid lines at the latency-scale positions, each with a value label.
  /// The dash phase is derived from how far the latest time sits from the window end, so the dash
  /// pattern is tied to time rather than restarting at the plot's left edge.
  /// </summary>
  protected virtual void DrawTimeGrid(
    HostLatencyTracker trace,
    NGraphics.ICanvas canvas,
    NGraphics.Size size,
    NGraphics.Size graphSize,
    double lineWidth,
    double offset)
  {
    canvas.SaveState();
    NGraphics.CanvasEx.Translate(canvas, this.Layout.Top, this.Layout.Bottom);
    // A zero window duration is replaced on the trace itself with 10 minutes. Later calls in
    // RenderContentAsync that divide by the duration see that value too.
    if (trace.GetWindowDuration().Ticks == 0L)
      trace.SetWindowDuration(TimeSpan.FromMinutes(10.0));
    // Ticks per pixel. For example, 10 minutes is 6,000,000,000 ticks, which over a 600-pixel plot
    // gives 10,000,000 ticks, or one second per pixel.
    long num1 = (long) ((double) trace.GetWindowDuration().Ticks / graphSize.Width);
    double num2 = -1.0 * offset + Math.Floor((double) ((trace.GetLatestTime().FloorToWholePeriod(num1) - trace.GetWindowEnd()).Ticks / num1));
    // C# remainder keeps the sign of its operand. A shift of 23 gives 2 and a dash offset of 5; a
    // shift of -3 gives -3 and an offset of 10.
    double num3 = num2 % 7.0;
    double num4 = 7.0 - num3;
    List<NGraphics.PathOp> list = new List<NGraphics.PathOp>();
    // The axis scale supplies pixel positions for the grid lines. The label at index i shows (i +
    // 1) × interval followed by a string-table suffix.
    HostLatencyTracker.AxisScale scale = trace.BuildAxisScale(this.displaySettings, graphSize.Height);
    List<float> positions = scale.GetPositions();
    double num5 = double.NaN;
    NGraphics.Brush brush = (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Color.FromHSB(0.0, 0.0, 0.029999999329447746, 0.17000000178813934));
    for (int index = 0; index < positions.Count; ++index)
    {
      float num6 = positions[index];
      this.AddDashedLine(list, new NGraphics.Point(0.0, (double) num6), new NGraphics.Point(graphSize.Width, (double) num6), 7.0, num4);
      string s = ((index + 1) * scale.GetInterval()).ToString() + StringTable.GetString64();
      // Each label sits 2 pixels past its grid line, at x 5 inside the plot, in a translucent dark
      // grey.
      num5 = (double) positions[index] + 2.0;
      NGraphics.TextMetrics textMetrics = canvas.MeasureText(s, TraceGraphRenderer.HeaderFont);
      canvas.DrawText(s, new NGraphics.Rect(5.0, num5 + textMetrics.Size.Height, textMetrics.Width, textMetrics.Size.Height), TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, brush);
    }
    // All dashes go into one path and are stroked once with the hidden-state grid colour.
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) list, new NGraphics.Pen(ColorExtensions.ToColor(ThemeColors.GetGridLine(Visibility.Hidden)), lineWidth), (NGraphics.Brush) null);
    canvas.RestoreState();
  }

  /// <summary>
  /// Plots the samples with y increasing upward from the plot bottom. The transform is a translate
  /// to the plot origin, a flip of Y, then a shift by offset + 1 horizontally and the plot height
  /// vertically. Gap markers, latency ticks and loss bars are collected into three separate paths
  /// and stroked at the end.
  /// </summary>
  protected virtual void DrawPingSeries(
    HostLatencyTracker trace,
    NGraphics.ICanvas canvas,
    NGraphics.Size size,
    NGraphics.Size graphSize,
    double lineWidth,
    double offset,
    GraphPoint[] points,
    float maxLatency)
  {
    canvas.SaveState();
    NGraphics.CanvasEx.Translate(canvas, this.Layout.Top, this.Layout.Bottom);
    NGraphics.CanvasEx.Scale(canvas, 1.0, -1.0);
    NGraphics.CanvasEx.Translate(canvas, offset + 1.0, -graphSize.Height);
    List<NGraphics.PathOp> list1 = new List<NGraphics.PathOp>();
    List<NGraphics.PathOp> list2 = new List<NGraphics.PathOp>();
    List<NGraphics.PathOp> list3 = new List<NGraphics.PathOp>();
    foreach (GraphPoint point in points)
    {
      // Points that are null, not valid, or carrying the NoValue latency are skipped entirely,
      // including their gap and loss marks.
      if (point != null && point.IsValid && point.GetLatency() != FloatComparer.NoValue)
      {
        double d = (double) point.GetX() / 1.0;
        // A gap is drawn as a full-height vertical line at the point's x.
        if (point.IsGap())
        {
          list1.Add((NGraphics.PathOp) new NGraphics.MoveTo(d, 0.0));
          list1.Add((NGraphics.PathOp) new NGraphics.LineTo(d, graphSize.Height));
        }
        // Latency is scaled against maxLatency over the plot height minus 2, and drawn as a
        // vertical tick rising 2 pixels above that value. When a lower latency is present, the
        // tick starts at the lower value instead. For example, a latency of 50 with a maximum of
        // 100 and a height of 102 gives y 50 to 52; with a lower latency of 40 the tick runs from
        // 40 to 52.
        if ((double) point.GetLatency() >= 0.0)
        {
          double y = Math.Round((double) point.GetLatency() / (double) maxLatency * (graphSize.Height - 2.0));
          double y2 = y + 2.0;
          if (!float.IsNaN(point.GetLowerLatency()))
            y = Math.Round((double) point.GetLowerLatency() / (double) maxLatency * (graphSize.Height - 2.0));
          // A tick whose top would pass the plot height is dropped rather than clipped.
          if (y2 <= graphSize.Height)
          {
            list2.Add((NGraphics.PathOp) new NGraphics.MoveTo(d, y));
            list2.Add((NGraphics.PathOp) new NGraphics.LineTo(d, y2));
          }
        }
        if (point.HasLoss())
        {
          // Loss height is the loss percent divided by the configured full-scale percent, times
          // the plot height, capped at the plot height. For example, 10% loss with a scale of 20
          // and a height of 100 gives 50. With loss graphing off or a scale of 0 or less, the
          // height is 0.
          double num1 = !this.displaySettings.GraphPacketLoss || this.displaySettings.LostPacketPc <= 0 ? 0.0 : Math.Min((double) point.GetLossPercent() / (double) this.displaySettings.LostPacketPc * graphSize.Height, graphSize.Height);
          list3.Add((NGraphics.PathOp) new NGraphics.MoveTo(d, 0.0));
          list3.Add((NGraphics.PathOp) new NGraphics.LineTo(d, num1));
        }
      }
    }
    // The draw order puts gaps first, loss over them, and the latency ticks on top.
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) list1, new NGraphics.Pen(ColorExtensions.ToColor(ThemeColors.Inactive), lineWidth), (NGraphics.Brush) null);
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) list3, new NGraphics.Pen(ColorExtensions.ToColor(ColorValue.PacketLoss()), lineWidth), (NGraphics.Brush) null);
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) list2, new NGraphics.Pen(ColorExtensions.ToColor(ColorValue.FromHsba(0.0f, 0.0f, 0.1f, 1f)), lineWidth), (NGraphics.Brush) null);
    canvas.RestoreState();
  }

  /// <summary>
  /// Marks each comment in the trace's window with a translucent red triangle whose tip touches the
  /// time axis. It runs synchronously and returns a completed task.
  /// </summary>
  private Task DrawCommentMarkers(HostLatencyTracker trace, NGraphics.ICanvas canvas, NGraphics.Size size)
  {
    canvas.SaveState();
    // The origin moves to the left end of the time axis, that is, the bottom edge of the plot.
    NGraphics.CanvasEx.Translate(canvas, this.Layout.Top, (double) size.Height - this.Layout.Left);
    List<IComment> commentsAll = trace.GetCommentsInWindow(true);
    foreach (IComment comment in commentsAll)
    {
      // The value returned by PercentAlongWindow is used directly as the x coordinate relative to
      // the plot's left edge.
      double num = trace.PercentAlongWindow(comment.Date);
      List<NGraphics.PathOp> pathOps = new List<NGraphics.PathOp>();
      // The tip is at the axis and the 12-pixel-wide base lies 12 pixels below it, in the bottom
      // margin.
      pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(num, 0.0));
      pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(num - 6.0, 12.0));
      pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(num + 6.0, 12.0));
      canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(new NGraphics.Color(1.0, 0.0, 0.0, 0.6000000238418579)));
    }
    canvas.RestoreState();
    return Task.CompletedTask;
  }

  /// <summary>
  /// Draws tick marks and time labels below the plot. The time scale chooses which labels fit the
  /// plot width, using a callback that measures text with the header font on this canvas.
  /// </summary>
  protected virtual void DrawTimeAxis(HostLatencyTracker trace, NGraphics.ICanvas canvas, NGraphics.Size size, NGraphics.Size graphSize)
  {
    canvas.SaveState();
    NGraphics.CanvasEx.Translate(canvas, this.Layout.Top, (double) size.Height - this.Layout.Left);
    TimeLabel[] array = trace.GetTimeScale().BuildLabels((Func<string, double>) (text => this.MeasureTextWidth(canvas, TraceGraphRenderer.HeaderFont, text)), (int) graphSize.Width);
    // An empty label set returns early. The state saved above must still be restored on this path.
    if (array.Length == 0)
    {
      canvas.RestoreState();
      return;
    }
    List<NGraphics.PathOp> pathOps = new List<NGraphics.PathOp>();
    // All label rectangles use the first label's text height.
    double height = canvas.MeasureText(array[0].GetText(), TraceGraphRenderer.HeaderFont).Size.Height;
    // The label's rectangle Y is one text height plus a third of the margin space left after that
    // height.
    double num1 = (this.Layout.Left - height) / 3.0;
    NGraphics.Brush brush = (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ColorValue.FromHex(StringTable.GetString65(), 1f)));
    foreach (TimeLabel label in array)
    {
      // The tick is drawn at the label's x plus its tick offset and runs 5 pixels down from the
      // axis. The text rectangle itself starts at the label's x.
      double x = label.GetX() + label.GetTickOffset();
      pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(x, 0.0));
      pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(x, 5.0));
      canvas.DrawText(label.GetText(), new NGraphics.Rect(label.GetX(), height + num1, label.GetWidth(), height), TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, brush);
    }
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps, new NGraphics.Pen(ColorExtensions.ToColor(ThemeColors.AxisTick), 1.0), (NGraphics.Brush) null);
    canvas.RestoreState();
  }

  /// <summary>
  /// Covers the left and right margins with the margin colour and draws a light top line. It then
  /// draws the axes as one path: a vertical axis at the plot's left edge, and a horizontal axis
  /// along the plot bottom with a short drop at its right end. Both axis ends reach half a margin
  /// beyond the corner.
  /// </summary>
  protected virtual void DrawGraphFrame(
    HostLatencyTracker trace,
    NGraphics.ICanvas canvas,
    NGraphics.Size size)
  {
    canvas.SaveState();
    // Because RenderContentAsync calls this after the plot layers, these fills hide anything those
    // layers drew into the side margins.
    NGraphics.CanvasEx.FillRectangle(canvas, 0.0, 0.0, this.Layout.Top, size.Height, ColorExtensions.ToColor(ThemeColors.GraphMargin));
    NGraphics.CanvasEx.FillRectangle(canvas, size.Width - this.Layout.Right, 0.0, this.Layout.Right, size.Height, ColorExtensions.ToColor(ThemeColors.GraphMargin));
    NGraphics.CanvasEx.DrawLine(canvas, 0.5, 0.5, size.Width, 0.5, NGraphics.Colors.LightGray, 1.0);
    // The half-pixel shift centres the 1-pixel axis strokes on pixel rows and columns.
    NGraphics.CanvasEx.Translate(canvas, 0.5, 0.5);
    List<NGraphics.PathOp> pathOps = new List<NGraphics.PathOp>();
    pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(this.Layout.Top, this.Layout.Bottom));
    pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(this.Layout.Top, (double) size.Height - this.Layout.Left * 0.5));
    pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(this.Layout.Top * 0.5, (double) size.Height - this.Layout.Left));
    pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo((double) size.Width - this.Layout.Right, (double) size.Height - this.Layout.Left));
    pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo((double) size.Width - this.Layout.Right, (double) size.Height - this.Layout.Left * 0.5));
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps, new NGraphics.Pen(ColorExtensions.ToColor(ThemeColors.GraphFrame), 1.0), (NGraphics.Brush) null);
    canvas.RestoreState();
  }

  /// <summary>
  /// Draws the text around the plot. Across the top are the host name, with a hop suffix, and the
  /// window description. In the left margin are the maximum latency at the top and a string-table
  /// label at the bottom, with the rotated latency caption between them. In the right margin are
  /// the loss scale and, when loss graphing is on, the rotated loss caption.
  /// </summary>
  protected virtual void DrawTraceLabels(
    HostLatencyTracker trace,
    NGraphics.ICanvas canvas,
    NGraphics.Size size,
    float maxLatency)
  {
    canvas.SaveState();
    // The hop suffix is added only when the hop index is above 0; otherwise the string-table
    // default is appended.
    string text = trace.GetHost().FullDisplayName + (trace.GetHopIndex() > 0 ? StringTable.GetString66() + LocalizationResources.Strings.TimeGraphHopLabel + StringTable.GetString66() + trace.GetHopIndex().ToString() : StringTable.GetString10());
    NGraphics.TextMetrics textMetrics1 = canvas.MeasureText(text, TraceGraphRenderer.HeaderFont);
    NGraphics.Rect f1 = new NGraphics.Rect(2.0, this.Layout.Bottom - 2.0, textMetrics1.Width, textMetrics1.Size.Height);
    this.RoundPosition(ref f1);
    ColorValue labelColor = ColorValue.FromHsba(0.0f, 0.0f, 0.25f, 1f);
    canvas.DrawText(text, f1, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(labelColor)));
    string str1 = trace.DescribeWindow();
    NGraphics.TextMetrics textMetrics2 = canvas.MeasureText(str1, TraceGraphRenderer.HeaderFont);
    // The window description is right-aligned 2 pixels from the right edge, on the same line as
    // the title.
    NGraphics.Rect f2 = new NGraphics.Rect(size.Width - textMetrics2.Width - 2.0, this.Layout.Bottom - 2.0, textMetrics2.Width, textMetrics2.Size.Height);
    this.RoundPosition(ref f2);
    canvas.DrawText(str1, f2, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(labelColor)));
    // The maximum latency is rounded up to a whole number. It is right-aligned to 2 pixels inside
    // the left margin, level with the plot top.
    string str2 = Math.Ceiling((double) maxLatency).ToString();
    NGraphics.TextMetrics textMetrics3 = canvas.MeasureText(str2, TraceGraphRenderer.HeaderFont);
    NGraphics.Point point1 = new NGraphics.Point(Math.Round(this.Layout.Top - textMetrics3.Width - 2.0), Math.Round(this.Layout.Bottom + textMetrics3.Size.Height + 2.0));
    NGraphics.CanvasEx.DrawText(canvas, str2, point1, TraceGraphRenderer.HeaderFont, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(labelColor)));
    string str3 = StringTable.GetString67();
    NGraphics.TextMetrics textMetrics4 = canvas.MeasureText(str3, TraceGraphRenderer.HeaderFont);
    NGraphics.Point point2 = new NGraphics.Point(Math.Round(this.Layout.Top - textMetrics4.Width - 2.0), Math.Round((double) size.Height - this.Layout.Left - 2.0));
    NGraphics.CanvasEx.DrawText(canvas, str3, point2, TraceGraphRenderer.HeaderFont, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(labelColor)));
    // The loss scale is empty unless loss graphing is on, but it is still measured; its height is
    // used to place the loss caption.
    string str4 = string.Empty;
    if (this.displaySettings.GraphPacketLoss)
      str4 = this.displaySettings.LostPacketPc.ToString();
    NGraphics.TextMetrics textMetrics5 = canvas.MeasureText(str4, TraceGraphRenderer.HeaderFont);
    NGraphics.Point point3 = new NGraphics.Point(Math.Round((double) size.Width - this.Layout.Right + 2.0), Math.Round(this.Layout.Bottom + textMetrics5.Size.Height + 2.0));
    NGraphics.CanvasEx.DrawText(canvas, str4, point3, TraceGraphRenderer.HeaderFont, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ThemeColors.PacketLossText)));
    // A nested saved state keeps the rotation for the latency caption from affecting the loss
    // caption drawn after it.
    canvas.SaveState();
    string str5 = LocalizationResources.Strings.TimeGraphLatencyAxisLabel;
    NGraphics.TextMetrics textMetrics6 = canvas.MeasureText(str5, TraceGraphRenderer.HeaderFont);
    // The space for the latency caption is the gap between the maximum-latency label and the
    // bottom label, minus 2. If the full caption is wider, the short caption is tried; if that is
    // also too wide, the caption is left empty.
    double num1 = point2.Y - point1.Y - textMetrics3.Size.Height - 2.0;
    if (textMetrics6.Width > num1)
    {
      str5 = LocalizationResources.Strings.TimeGraphLatencyAxisLabelShort;
      textMetrics6 = canvas.MeasureText(str5, TraceGraphRenderer.HeaderFont);
      if (textMetrics6.Width > num1)
        str5 = string.Empty;
    }
    // The canvas is rotated -90 degrees so the text reads bottom to top. The origin is placed so
    // the caption's midpoint lands halfway up the available gap.
    NGraphics.CanvasEx.Translate(canvas, Math.Round(this.Layout.Top - 2.0), Math.Round(point1.Y + (num1 + 2.0) / 2.0 + textMetrics6.Width / 2.0));
    NGraphics.CanvasEx.Rotate(canvas, -90.0);
    NGraphics.CanvasEx.DrawText(canvas, str5, new NGraphics.Point(0.0, 0.0), TraceGraphRenderer.HeaderFont, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ColorValue.FromHsba(0.0f, 0.0f, 0.25f, 1f))));
    canvas.RestoreState();
    if (this.displaySettings.GraphPacketLoss)
    {
      canvas.SaveState();
      string str6 = LocalizationResources.Strings.TimeGraphPacketLossLabel;
      NGraphics.TextMetrics textMetrics7 = canvas.MeasureText(str6, TraceGraphRenderer.HeaderFont);
      // The loss caption's space runs from the loss scale label down to the plot bottom, minus one
      // label height. It uses the same two-step fallback as the latency caption.
      double num2 = (double) size.Height - point3.Y - this.Layout.Left - textMetrics5.Size.Height;
      if (textMetrics7.Width > num2)
      {
        str6 = LocalizationResources.Strings.TimeGraphPacketLossLabelShort;
        textMetrics7 = canvas.MeasureText(str6, TraceGraphRenderer.HeaderFont);
        if (textMetrics7.Width > num2)
          str6 = string.Empty;
      }
      NGraphics.CanvasEx.Translate(canvas, Math.Round((double) size.Width - this.Layout.Right + 2.0), Math.Round(point1.Y + (num1 + 2.0) / 2.0 - textMetrics6.Width / 2.0));
      // A 90-degree rotation makes this caption read top to bottom in the right margin.
      NGraphics.CanvasEx.Rotate(canvas, 90.0);
      NGraphics.CanvasEx.DrawText(canvas, str6, new NGraphics.Point(0.0, 0.0), TraceGraphRenderer.HeaderFont, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ThemeColors.PacketLossLabel)));
      canvas.RestoreState();
    }
    canvas.RestoreState();
  }

  /// <summary>
  /// Shades the selected time range, but only while the trace's controller state is Active. There
  /// are bands in the top and bottom margins and dashed lines at both range edges across the plot
  /// height. It draws in the current coordinates and changes no transform.
  /// </summary>
  protected virtual void DrawHighlightRange(HostLatencyTracker trace, NGraphics.ICanvas canvas, NGraphics.Size size)
  {
    if (trace.GetState().GetControllerState() != StateCodes.ControllerState.Active)
      return;
    // The distance from the range edge back to the latest time, as a fraction of the window, maps
    // to an x measured from the right edge. For example, with a 10-minute window, a range start 4
    // minutes before the latest time and a width of 600, the fraction is 0.4 and x is 360.
    double num1 = (double) (trace.GetLatestTime() - trace.GetState().GetRangeStart()).Ticks / (double) trace.GetWindowDuration().Ticks;
    double num2 = Math.Round((double) size.Width - (double) size.Width * num1);
    double num3 = (double) (trace.GetLatestTime() - trace.GetState().GetRangeEnd()).Ticks / (double) trace.GetWindowDuration().Ticks;
    double x2 = Math.Round((double) size.Width - (double) size.Width * num3);
    NGraphics.Rect f1 = new NGraphics.Rect(num2, 0.0, x2 - num2, (double) size.Height);
    // The margin bands start one pixel left of the range and are one pixel wider. Both use
    // Layout.Bottom as their height, including the band placed in the bottom margin.
    NGraphics.CanvasEx.DrawRectangle(canvas, num2 - 1.0, 0.0, f1.Width + 1.0, this.Layout.Bottom, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ColorValue.FromHex(StringTable.GetString68(), 0.22f))));
    NGraphics.CanvasEx.DrawRectangle(canvas, num2 - 1.0, (double) size.Height - this.Layout.Left, f1.Width + 1.0, this.Layout.Bottom, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ColorValue.FromHex(StringTable.GetString68(), 0.22f))));
    List<NGraphics.PathOp> pathOps = new List<NGraphics.PathOp>();
    // The edge lines are moved half a pixel inward so the 2-pixel strokes stay inside the range,
    // and they use 5-pixel dashes.
    this.AddDashedLine(pathOps, new NGraphics.Point(num2 + 0.5, this.Layout.Bottom), new NGraphics.Point(num2 + 0.5, (double) size.Height - this.Layout.Left), 5.0);
    this.AddDashedLine(pathOps, new NGraphics.Point(x2 - 0.5, this.Layout.Bottom), new NGraphics.Point(x2 - 0.5, (double) size.Height - this.Layout.Left), 5.0);
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps, new NGraphics.Pen(ColorExtensions.ToColor(ColorValue.FromHex(StringTable.GetString68(), 0.3f)), 2.0), (NGraphics.Brush) null);
  }

  /// <summary>
  /// Sets the four margins from measured string-table samples, each rounded up. Bottom and Left are
  /// both 1.25 times the same text height; Top is a text width plus 6; Right is a text width plus
  /// 2.
  /// </summary>
  public void UpdateLayoutMetrics(NGraphics.ICanvas canvas)
  {
    this.Layout.Bottom = Math.Ceiling(canvas.MeasureText(StringTable.GetString69(), TraceGraphRenderer.HeaderFont).Size.Height * 1.25);
    this.Layout.Top = Math.Ceiling(canvas.MeasureText(StringTable.GetString70(), TraceGraphRenderer.HeaderFont).Width + 6.0);
    this.Layout.Left = Math.Ceiling(canvas.MeasureText(StringTable.GetString69(), TraceGraphRenderer.HeaderFont).Size.Height * 1.25);
    this.Layout.Right = Math.Ceiling(canvas.MeasureText(StringTable.GetString71(), TraceGraphRenderer.HeaderFont).Width + 2.0);
  }

  /// <summary>
  /// Draws one trace's time graph into a band of the given size. The layer order matters:
  /// background bands first, then grid, samples, range highlight, comment markers, time axis, then
  /// the frame, which covers the side margins, and finally the labels on top.
  /// </summary>
  public async Task RenderContentAsync(HostLatencyTracker trace, NGraphics.ICanvas canvas, NGraphics.Size size)
  {
    this.UpdateLayoutMetrics(canvas);
    // The plot is the band minus the four margins, with each side at least 1. For example, 800 ×
    // 150 with Top 40, Right 30, Bottom 18 and Left 18 gives 730 × 114.
    NGraphics.Size graphSize = new NGraphics.Size(Math.Max(1d, size.Width - this.Layout.Top - this.Layout.Right), Math.Max(1d, size.Height - this.Layout.Bottom - this.Layout.Left));
    int pointCount = trace.GetPointCount();
    // The point count is set to one point per plot pixel for this render, and the previous count
    // is put back after the last layer.
    trace.SetPointCount((int) Math.Round(graphSize.Width));
    double scaleX = 1d;
    // The offset is the difference between the latest time floored to a whole division and the
    // latest time itself, counted in whole divisions by flooring. The grid and the sample series
    // both shift by it.
    TimeSpan timeSpan = trace.GetLatestTime().FloorToWholePeriod(trace.GetDivisionTicks()) - trace.GetLatestTime();
    double offsetPixels = Math.Floor((double) timeSpan.Ticks / (double) trace.GetDivisionTicks());
    // The points and the latency scale are taken before the refresh is awaited, so this graph
    // draws them as they were before that refresh.
    GraphPoint[] pathPoints = trace.BuildGraphPoints();
    float maxLatency = trace.ResolveSampleRate();
    await trace.RefreshAsync(true, false);
    this.DrawLatencyBands(trace, canvas, size, graphSize, maxLatency);
    this.DrawTimeGrid(trace, canvas, size, graphSize, scaleX, offsetPixels);
    this.DrawPingSeries(trace, canvas, size, graphSize, scaleX, offsetPixels, pathPoints, maxLatency);
    this.DrawHighlightRange(trace, canvas, size);
    await this.DrawCommentMarkers(trace, canvas, size);
    this.DrawTimeAxis(trace, canvas, size, graphSize);
    this.DrawGraphFrame(trace, canvas, size);
    this.DrawTraceLabels(trace, canvas, size, maxLatency);
    trace.SetPointCount(pointCount);
  }

  protected virtual double GetRowHeight() => 22.0;

  /// <summary>
  /// Paints the column-header row white, draws light lines along its top and bottom edges, and
  /// draws a vertical separator at the left edge of each column. The separators are inset 2 pixels
  /// top and bottom, and the first one is at x 0.
  /// </summary>
  protected virtual void DrawColumnSeparators(NGraphics.ICanvas canvas, NGraphics.Size size, IEnumerable<TraceGraphRenderer.ColumnCell> cells)
  {
    NGraphics.CanvasEx.DrawRectangle(canvas, new NGraphics.Rect(size), (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.White));
    List<NGraphics.PathOp> pathOps = new List<NGraphics.PathOp>();
    pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(0.0, 0.5));
    pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(size.Width, 0.5));
    pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(0.0, size.Height - 0.5));
    pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(size.Width, size.Height - 0.5));
    double x = 0.0;
    foreach (TraceGraphRenderer.ColumnCell cell in cells)
    {
      pathOps.Add((NGraphics.PathOp) new NGraphics.MoveTo(x, 2.0));
      pathOps.Add((NGraphics.PathOp) new NGraphics.LineTo(x, size.Height - 2.0));
      x += cell.DisplayState.Width;
    }
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps, new NGraphics.Pen(NGraphics.Colors.LightGray, 1.0), (NGraphics.Brush) null);
  }

  /// <summary>
  /// Paints a table row white and, unless it is the last row, draws a 3-pixel line along its bottom
  /// edge.
  /// </summary>
  protected virtual void DrawRowSeparator(NGraphics.ICanvas canvas, NGraphics.Size size, int rowIndex, int rowCount)
  {
    NGraphics.CanvasEx.DrawRectangle(canvas, new NGraphics.Rect(size), (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.White));
    if (rowIndex == rowCount - 1)
      return;
    NGraphics.CanvasEx.DrawLine(canvas, 0.0, size.Height + 0.5, size.Width, size.Height + 0.5, NGraphics.Colors.LightGray, 3.0);
  }

  /// <summary>
  /// Centres the column caption in the header cell. For a graph column, it also right-aligns the
  /// scale maximum 3 pixels from the cell edge, followed by a string-table suffix.
  /// </summary>
  protected virtual void DrawColumnValue(NGraphics.ICanvas canvas, NGraphics.Size size, TraceGraphRenderer.ColumnCell cell, double maxValue)
  {
    bool isNumeric = cell.Definition is GraphColumnDef;
    string caption = cell.Definition.Caption;
    double height = canvas.MeasureText(StringTable.GetString72(), TraceGraphRenderer.HeaderFont).Size.Height;
    NGraphics.TextMetrics textMetrics = canvas.MeasureText(caption, TraceGraphRenderer.HeaderFont);
    double num = (size.Height - height) / 3.0;
    double x = (size.Width - textMetrics.Width) / 2.0;
    canvas.DrawText(caption, new NGraphics.Rect(x, height + num, size.Width, size.Height), TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
    if (isNumeric)
    {
      // Values under 10 keep one decimal and larger ones are rounded to whole numbers. For
      // example, 7.46 becomes 7.5 and 123.6 becomes 124.
      double rounded = Math.Round(maxValue, maxValue < 10.0 ? 1 : 0);
      string valueText = rounded.ToString() + StringTable.GetString73();
      NGraphics.TextMetrics valueMetrics = canvas.MeasureText(valueText, TraceGraphRenderer.HeaderFont);
      double valueX = size.Width - valueMetrics.Width - 3.0;
      canvas.DrawText(valueText, new NGraphics.Rect(valueX, height + num, valueMetrics.Width, size.Height), TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
    }
  }

  /// <summary>
  /// Draws one cell's display text aligned within the cell. A line height from a sample string
  /// serves as the horizontal padding unit and sets the vertical position.
  /// </summary>
  protected virtual void DrawCellText(NGraphics.ICanvas canvas, NGraphics.Size size, GridRow row, TraceGraphRenderer.ColumnCell cell)
  {
    string str = cell.Definition.GetDisplayText(row);
    ColumnAlignment horizontalAlignment = cell.Definition.Align;
    double height = canvas.MeasureText(StringTable.GetString72(), TraceGraphRenderer.HeaderFont).Size.Height;
    NGraphics.Size textSize;
    // Only for the two columns named by string-table entries, characters are dropped from the end
    // until the text plus one line height fits the cell, or the text is empty. For example, a cell
    // 100 wide with a line height of 14 keeps trimming until the text is at most 86 wide.
    while (true)
    {
      textSize = canvas.MeasureText(str, TraceGraphRenderer.HeaderFont).Size;
      string name = cell.Definition.Name;
      if ((name == StringTable.GetString74() || name == StringTable.GetString75()) && textSize.Width + height > size.Width && str.Length > 0)
        str = str.Substring(0, str.Length - 1);
      else
        break;
    }
    double num = height + (size.Height - height) / 3.0;
    double x;
    // Left alignment pads by half a line height and right alignment leaves the same gap at the
    // right. Any other alignment centres the text.
    if (horizontalAlignment == ColumnAlignment.Left)
      x = height / 2.0;
    else if (horizontalAlignment == ColumnAlignment.Right)
      x = size.Width - textSize.Width - height / 2.0;
    else
      x = (size.Width - textSize.Width) / 2.0;
    canvas.DrawText(str, new NGraphics.Rect(x, num, size.Width, size.Height), TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
  }

  /// <summary>
  /// Draws the extra summary row, choosing content by column name. One column gets a localized
  /// caption right-aligned in its cell. Another gets the first start time, in 65% black, only when
  /// it fits. Two columns delegate to DrawCellText, and any other column is left empty.
  /// </summary>
  protected virtual void DrawRowCells(
    NGraphics.ICanvas canvas,
    NGraphics.Size size,
    GridRow row,
    IEnumerable<TraceGraphRenderer.ColumnCell> cells)
  {
    NGraphics.CanvasEx.FillRectangle(canvas, new NGraphics.Rect(size), (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ThemeColors.ScreenshotBackground)));
    double height = canvas.MeasureText(StringTable.GetString72(), TraceGraphRenderer.HeaderFont).Size.Height;
    double num1 = height + (size.Height - height) / 3.0;
    double num2 = 0.0;
    foreach (TraceGraphRenderer.ColumnCell obj in cells)
    {
      if (obj.Definition.Name.Equals(StringTable.GetString74(), StringComparison.OrdinalIgnoreCase))
      {
        string text = LocalizationResources.Strings.TraceGraphRoundTrip;
        NGraphics.TextMetrics textMetrics1 = canvas.MeasureText(text, TraceGraphRenderer.HeaderFont);
        double num3 = num2 + obj.DisplayState.Width - textMetrics1.Width - height;
        NGraphics.Rect f1 = new NGraphics.Rect(num3, num1, textMetrics1.Width, height);
        canvas.DrawText(text, f1, TraceGraphRenderer.HeaderFont, NGraphics.TextAlignment.Left, (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(NGraphics.Colors.Black));
      }
      else if (obj.Definition.Name.Equals(StringTable.GetString76(), StringComparison.OrdinalIgnoreCase))
      {
        // The row's earliest start time is formatted by the route monitor's time window. Text
        // wider than the cell is skipped rather than trimmed.
        string text = this.routeMonitor.GetTimeWindow().FormatTime(row.GetStatistics().FirstStartedAt);
        NGraphics.TextMetrics textMetrics = canvas.MeasureText(text, TraceGraphRenderer.HeaderFont);
        if ((double) textMetrics.Width <= obj.DisplayState.Width)
        {
          double num4 = num2 + obj.DisplayState.Width - textMetrics.Width - height;
          NGraphics.Rect f2 = new NGraphics.Rect(num4, num1, textMetrics.Width, height);
          NGraphics.ICanvas obj1 = canvas;
          string s = text;
          NGraphics.Rect f3 = f2;
          NGraphics.Font headerFont = TraceGraphRenderer.HeaderFont;
          NGraphics.TextAlignment textAlignment = NGraphics.TextAlignment.Left;
          NGraphics.Color black = NGraphics.Colors.Black;
          NGraphics.Brush brush = (NGraphics.Brush) new NGraphics.SolidBrush(black.WithAlpha(0.65));
          obj1.DrawText(s, f3, headerFont, textAlignment, (NGraphics.Pen) null, brush);
        }
      }
      else if (obj.Definition.Name.Equals(StringTable.GetString77(), StringComparison.OrdinalIgnoreCase))
      {
        canvas.SaveState();
        try
        {
          NGraphics.CanvasEx.Translate(canvas, num2, 0.0);
          this.DrawCellText(canvas, new NGraphics.Size(obj.DisplayState.Width, size.Height), row, obj);
        }
        finally
        {
          canvas.RestoreState();
        }
      }
      else if (obj.Definition.Name.Equals(StringTable.GetString78(), StringComparison.OrdinalIgnoreCase))
      {
        canvas.SaveState();
        try
        {
          NGraphics.CanvasEx.Translate(canvas, num2, 0.0);
          // This column is sized by its definition's width rather than its display width, while
          // the running x still advances by the display width.
          this.DrawCellText(canvas, new NGraphics.Size((double) obj.Definition.Width, size.Height), row, obj);
        }
        finally
        {
          canvas.RestoreState();
        }
      }
      // The x position advances for every column, including unmatched ones, so the cells stay
      // aligned with the table above.
      num2 += obj.DisplayState.Width;
    }
  }

  /// <summary>
  /// Returns the point that lies distance units from the first point toward the second. For
  /// example, from (0, 0) toward (3, 4) with distance 2.5, the result is (1.5, 2).
  /// </summary>
  private static void OffsetTowards(
    double fromX,
    double fromY,
    double toX,
    double toY,
    double distance,
    out double x,
    out double y)
  {
    double num1 = Math.Atan2(toY - fromY, toX - fromX);
    double num2 = distance * Math.Cos(num1);
    double num3 = distance * Math.Sin(num1);
    x = fromX + num2;
    y = fromY + num3;
  }

  /// <summary>
  /// Fills the graph column behind all rows and draws per-row markers, scaled across the column
  /// width against maxValue: a loss bar, a min–max range line, a circle for the average and a cross
  /// for the last sample. In the inactive layout, consecutive averages are also joined by a line.
  /// </summary>
  protected virtual void DrawTraceBars(
    NGraphics.ICanvas canvas,
    NGraphics.Size size,
    ImmutableList<GridRow> rows,
    double rowHeight,
    double maxValue,
    bool idle)
  {
    // An idle monitor gets a flat inactive fill. Otherwise the fills overwrite in order: critical
    // across the full width, warning up to the critical threshold, then good up to the warning
    // threshold.
    if (idle)
    {
      NGraphics.CanvasEx.FillRectangle(canvas, new NGraphics.Rect(size), (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ThemeColors.Inactive)));
    }
    else
    {
      NGraphics.CanvasEx.FillRectangle(canvas, new NGraphics.Rect(size), (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ThemeColors.BarCritical)));
      NGraphics.CanvasEx.FillRectangle(canvas, new NGraphics.Rect(0.0, 0.0, Math.Min((double) this.displaySettings.LatencyLevelCritical / maxValue * size.Width, size.Width), size.Height), (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ThemeColors.BarWarning)));
      NGraphics.CanvasEx.FillRectangle(canvas, new NGraphics.Rect(0.0, 0.0, Math.Min((double) this.displaySettings.LatencyLevelWarn / maxValue * size.Width, size.Width), size.Height), (NGraphics.Brush) new NGraphics.SolidBrush(ColorExtensions.ToColor(ThemeColors.BarGood)));
    }
    // The marker geometry follows from the row height. For example, a row 22 high gives a circle
    // radius of 4.4 and a diameter of 8.8. The range ticks are 0.8 of the diameter, so half a tick
    // is Math.Round(3.52) = 4. The usable width is the column width minus 8.8, so a marker at the
    // maximum still fits.
    double num1 = rowHeight / 2.0;
    float num2 = 0.4f;
    double num3 = rowHeight * (double) num2 / 2.0;
    double val = num3 * 2.0;
    double num4 = val * 0.800000011920929;
    double num5 = Math.Round(num4 / 2.0);
    double num6 = size.Width - val;
    List<NGraphics.PathOp> pathOps1 = new List<NGraphics.PathOp>();
    List<NGraphics.PathOp> pathOps2 = new List<NGraphics.PathOp>();
    List<NGraphics.Point> pointList = new List<NGraphics.Point>();
    canvas.SaveState();
    // Shifting right by the rounded radius keeps a marker at value 0 fully inside the column.
    NGraphics.CanvasEx.Translate(canvas, Math.Round(num3), 0.0);
    ColorValue lineColor = ColorPalette.TranslucentRed;
    for (int index = 0; index < rows.Count; ++index)
    {
      GridRow row = rows[index];
      // Each row's marker line sits at the row's vertical centre, rounded and moved half a pixel
      // up.
      double num7 = Math.Round(rowHeight * (double) index + num1) - 0.5;
      if (!idle && row.HasLoss())
      {
        // The loss bar width uses the same loss-percent scaling as the time graph. It starts at
        // minus the rounded radius so that, after the shift above, it begins at the column edge.
        double num8 = !this.displaySettings.GraphPacketLoss || this.displaySettings.LostPacketPc <= 0 ? 0.0 : (double) row.GetLossPercent() / (double) this.displaySettings.LostPacketPc;
        double num9 = Math.Min(num8 * size.Width, size.Width);
        NGraphics.Rect f1 = new NGraphics.Rect(-Math.Round(num3), rowHeight * (double) index, num9, rowHeight);
        // The bar is inset 2.5 pixels top and bottom and filled, then inset another pixel and
        // outlined. Its outline size is kept at least 0.1 in each direction.
        f1.Inflate(0.0, -2.5);
        NGraphics.CanvasEx.FillRectangle(canvas, f1, ColorExtensions.ToColor(ColorValue.FromHex(StringTable.GetString79(), 1f)));
        f1.Inflate(-1.0, -1.0);
        NGraphics.Rect f2 = new NGraphics.Rect(f1.X, f1.Y, Math.Max(0.1, f1.Width), Math.Max(0.1, f1.Height));
        NGraphics.CanvasEx.StrokeRectangle(canvas, f2, ColorExtensions.ToColor(ColorPalette.PrimaryShade), 1.0);
      }
      // The range is drawn only when enabled, when both bounds are numbers and when they are not
      // both zero. It consists of a vertical tick at each bound and a horizontal line joining them
      // at the row centre.
      if (this.displaySettings.DrawLineToShowMinMaxRange && !float.IsNaN(row.GetMinLatency()) && !float.IsNaN(row.GetMaxLatency()) && ((double) row.GetMinLatency() != 0.0 || (double) row.GetMaxLatency() != 0.0))
      {
        double y = Math.Round(num6 * ((double) row.GetMinLatency() / maxValue));
        pathOps1.Add((NGraphics.PathOp) new NGraphics.MoveTo(y, num7 - num5));
        pathOps1.Add((NGraphics.PathOp) new NGraphics.LineTo(y, num7 + num5));
        double d = Math.Round(num6 * ((double) row.GetMaxLatency() / maxValue));
        pathOps1.Add((NGraphics.PathOp) new NGraphics.MoveTo(d, num7 - num5));
        pathOps1.Add((NGraphics.PathOp) new NGraphics.LineTo(d, num7 + num5));
        pathOps1.Add((NGraphics.PathOp) new NGraphics.MoveTo(y, num7));
        pathOps1.Add((NGraphics.PathOp) new NGraphics.LineTo(d, num7));
      }
      // Each average circle's centre is also collected for the connecting line.
      if (!float.IsNaN(row.GetAverageLatency()))
      {
        NGraphics.Point point = new NGraphics.Point(num6 * ((double) row.GetAverageLatency() / maxValue), num7);
        pointList.Add(point);
        NGraphics.CanvasEx.DrawEllipse(canvas, point.X - num3, point.Y - num3, val, val, new NGraphics.Pen(ColorExtensions.ToColor(lineColor), 1.0), (NGraphics.Brush) null);
      }
      // The last sample is drawn as an X spanning one diameter, centred on its value.
      if (!float.IsNaN(row.GetLastLatency()))
      {
        double num10 = num6 * ((double) row.GetLastLatency() / maxValue) - num3;
        double num11 = num7 - num3;
        double num12 = num10 + val;
        double num13 = num11 + val;
        pathOps2.Add((NGraphics.PathOp) new NGraphics.MoveTo(num10, num11));
        pathOps2.Add((NGraphics.PathOp) new NGraphics.LineTo(num12, num13));
        pathOps2.Add((NGraphics.PathOp) new NGraphics.MoveTo(num12, num11));
        pathOps2.Add((NGraphics.PathOp) new NGraphics.LineTo(num10, num13));
      }
    }
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps1, new NGraphics.Pen(ColorExtensions.ToColor(ColorPalette.TranslucentDark), 1.0), (NGraphics.Brush) null);
    canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps2, new NGraphics.Pen(ColorExtensions.ToColor(ColorPalette.TranslucentBlue), 1.0), (NGraphics.Brush) null);
    // The connecting line is drawn only in the inactive layout and only with two or more averages.
    if (!this.hostMonitor.IsActive() && pointList.Count > 1)
    {
      List<NGraphics.PathOp> pathOps3 = new List<NGraphics.PathOp>();
      for (int index = 0; index < pointList.Count - 1; ++index)
      {
        NGraphics.Point point1 = pointList[index];
        NGraphics.Point point2 = pointList[index + 1];
        double x;
        double y;
        // Each segment is shortened by one radius at both ends, so it meets the circle outlines
        // rather than their centres.
        TraceGraphRenderer.OffsetTowards((double) point1.X, (double) point1.Y, (double) point2.X, (double) point2.Y, num3, out x, out y);
        pathOps3.Add((NGraphics.PathOp) new NGraphics.MoveTo(x, y));
        TraceGraphRenderer.OffsetTowards((double) point2.X, (double) point2.Y, (double) point1.X, (double) point1.Y, num3, out x, out y);
        pathOps3.Add((NGraphics.PathOp) new NGraphics.LineTo(x, y));
      }
      canvas.DrawPath((IEnumerable<NGraphics.PathOp>) pathOps3, new NGraphics.Pen(ColorExtensions.ToColor(lineColor), 1.0), (NGraphics.Brush) null);
    }
    canvas.RestoreState();
  }

  /// <summary>
  /// Draws the route table: a column-header row, one row per route item and, when the last item is
  /// the current host, a summary row. A graph column, if present, gets latency bars across every
  /// item row.
  /// </summary>
  public void DrawGraph(NGraphics.ICanvas canvas, NGraphics.Size size, ColumnDefCollection columnDefinitions, ColumnStateSet columnStates)
  {
    ImmutableList<GridRow> immutableList = this.routeMonitor.GetItems();
    double num1 = this.GetRowHeight();
    List<TraceGraphRenderer.ColumnCell> list = new List<TraceGraphRenderer.ColumnCell>();
    double num2;
    if (columnStates != null)
    {
      // With saved column states, only non-hidden states with an index of 0 or more are used, in
      // index order. Each is paired with the first definition of the same name, and the pairing is
      // null when none matches.
      list.AddRange(from l in columnStates.Where<Seldevel.ViewModel.ColumnDisplayState>((Func<Seldevel.ViewModel.ColumnDisplayState, bool>) (k => !k.Hidden && k.Index >= 0)).OrderBy<Seldevel.ViewModel.ColumnDisplayState, int>((Func<Seldevel.ViewModel.ColumnDisplayState, int>) (k => k.Index)) select new TraceGraphRenderer.ColumnCell()
      {
        Definition = columnDefinitions.FirstOrDefault<ColumnDef>((Func<ColumnDef, bool>) (m => m.Name == l.ColDefName)),
        DisplayState = l
      });
    }
    else
    {
      // Without saved states, each visible definition gets a fresh display state at its own width.
      List<ColumnDef> list2 = columnDefinitions.Where<ColumnDef>((Func<ColumnDef, bool>) (k => k.Visible)).ToList<ColumnDef>();
      for (int index = 0; index < list2.Count; ++index)
      {
        ColumnDef columnDef = list2[index];
        list.Add(new TraceGraphRenderer.ColumnCell()
        {
          Definition = columnDef,
          DisplayState = new Seldevel.ViewModel.ColumnDisplayState()
          {
            ColDefName = columnDef.Name,
            Index = index,
            Width = columnDef.Width
          }
        });
      }
      // Space left over goes equally to the columns whose SizeAbility is above 0. For example, a
      // table 800 wide with columns totalling 600 and two such columns gives each of them 100
      // more.
      num2 = size.Width - list.Sum<TraceGraphRenderer.ColumnCell>((Func<TraceGraphRenderer.ColumnCell, double>) (k => k.DisplayState.Width));
      double num3 = (double) list.Count<TraceGraphRenderer.ColumnCell>((Func<TraceGraphRenderer.ColumnCell, bool>) (k => (double) k.Definition.SizeAbility > 0.0));
      double num4 = num2 / num3;
      foreach (TraceGraphRenderer.ColumnCell cell in list.Where<TraceGraphRenderer.ColumnCell>((Func<TraceGraphRenderer.ColumnCell, bool>) (o => (double) o.Definition.SizeAbility > 0.0)))
        cell.DisplayState.Width += num4;
    }
    this.DrawColumnSeparators(canvas, new NGraphics.Size(size.Width, num1), (IEnumerable<TraceGraphRenderer.ColumnCell>) list);
    // Item rows start one row below the top, after the header row.
    for (int index = 0; index < immutableList.Count; ++index)
    {
      canvas.SaveState();
      NGraphics.CanvasEx.Translate(canvas, 0.0, (double) (index + 1) * num1);
      this.DrawRowSeparator(canvas, new NGraphics.Size(size.Width, num1), index, immutableList.Count);
      canvas.RestoreState();
    }
    num2 = 0.0;
    // Header captions are drawn left to right, each translated to its column's running x.
    foreach (TraceGraphRenderer.ColumnCell cell in list)
    {
      canvas.SaveState();
      try
      {
        NGraphics.Size g1 = new NGraphics.Size(cell.DisplayState.Width, num1);
        NGraphics.CanvasEx.Translate(canvas, num2, 0.0);
        this.DrawColumnValue(canvas, g1, cell, (double) this.routeMonitor.GetSampleScale());
      }
      finally
      {
        canvas.RestoreState();
      }
      num2 += cell.DisplayState.Width;
    }
    TraceGraphRenderer.ColumnCell barCell = (TraceGraphRenderer.ColumnCell) null;
    double num5 = 0.0;
    // For each item row, every non-graph column is drawn in its cell. Graph columns are only
    // recorded here and are drawn later as one block spanning all rows.
    for (int index = 0; index < immutableList.Count; ++index)
    {
      num2 = 0.0;
      foreach (TraceGraphRenderer.ColumnCell cell2 in list)
      {
        if (!(cell2.Definition is GraphColumnDef))
        {
          canvas.SaveState();
          try
          {
            NGraphics.Size g2 = new NGraphics.Size(cell2.DisplayState.Width, num1);
            NGraphics.CanvasEx.Translate(canvas, num2, (double) (index + 1) * num1);
            // The status cell is indented 3 pixels. It gets a coloured marker only when the
            // average latency is 0 or more, the address is not empty and at least one sample
            // exists.
            if (cell2.Definition is StatusColumn)
            {
              NGraphics.CanvasEx.Translate(canvas, 3.0, 0.0);
              g2.Width -= 3.0;
              if ((double) immutableList[index].GetAverageLatency() >= 0.0 && !immutableList[index].GetAddress().IsEmpty() && immutableList[index].GetSampleCount() > 0)
              {
                float num6 = immutableList[index].GetAverageLatency();
                NGraphics.Color color = NGraphics.Colors.Clear;
                // Colour follows the thresholds. For example, with a warning of 100 and a critical
                // of 200, an average of 150 gives the warning colour and 250 gives critical.
                if ((double) num6 < (double) this.displaySettings.LatencyLevelWarn)
                  color = ColorExtensions.ToColor(ThemeColors.LatencyGood);
                else if ((double) num6 < (double) this.displaySettings.LatencyLevelCritical)
                  color = ColorExtensions.ToColor(ThemeColors.LatencyWarning);
                else
                  color = ColorExtensions.ToColor(ThemeColors.LatencyCritical);
                // When the hop number is wider than the reference string, the marker is stretched
                // into a pill by the difference: a rectangle between two circles. In the active
                // layout, the widths are forced equal, so only a circle is drawn.
                double width1 = canvas.MeasureText(StringTable.GetString67(), TraceGraphRenderer.HeaderFont).Width;
                double width2 = canvas.MeasureText(immutableList[index].GetHopNumber().ToString(), TraceGraphRenderer.HeaderFont).Width;
                if (this.hostMonitor.IsActive())
                  width2 = width1;
                canvas.DrawEllipse(new NGraphics.Rect(0.0, 1.0, num1 - 2.0, num1 - 2.0), (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(color));
                if (width2 > width1)
                {
                  NGraphics.CanvasEx.DrawRectangle(canvas, new NGraphics.Rect((num1 - 2.0) / 2.0, 1.0, width2 - width1, num1 - 2.0), (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(color));
                  canvas.DrawEllipse(new NGraphics.Rect(width2 - width1, 1.0, num1 - 2.0, num1 - 2.0), (NGraphics.Pen) null, (NGraphics.Brush) new NGraphics.SolidBrush(color));
                }
              }
            }
            // Status text is drawn unless this is a status column in the active layout.
            if (!(cell2.Definition is StatusColumn) || !this.hostMonitor.IsActive())
              this.DrawCellText(canvas, g2, immutableList[index], cell2);
          }
          finally
          {
            canvas.RestoreState();
          }
        }
        else
        {
          // When several graph columns exist, the last one and its x position are kept.
          barCell = cell2;
          num5 = num2;
        }
        num2 += cell2.DisplayState.Width;
      }
    }
    // The summary row goes directly below the last item row, one pixel lower and one pixel
    // shorter, and draws the last item again through DrawRowCells.
    if (this.routeMonitor.IsLastItemCurrentHost())
    {
      canvas.SaveState();
      try
      {
        NGraphics.CanvasEx.Translate(canvas, 0.0, (double) (immutableList.Count + 1) * num1 + 1.0);
        GridRow lastRow = immutableList.Last<GridRow>();
        this.DrawRowCells(canvas, new NGraphics.Size(size.Width, num1 - 1.0), lastRow, (IEnumerable<TraceGraphRenderer.ColumnCell>) list);
      }
      finally
      {
        canvas.RestoreState();
      }
    }
    // Without a graph column there are no bars to draw.
    if (barCell == null)
      return;
    canvas.SaveState();
    try
    {
      NGraphics.CanvasEx.Translate(canvas, num5, num1);
      // The bar block starts below the header row and spans the full height of all item rows.
      NGraphics.Size barSize = new NGraphics.Size(barCell.DisplayState.Width, num1 * (double) immutableList.Count);
      this.DrawTraceBars(canvas, barSize, immutableList, num1, (double) this.routeMonitor.GetSampleScale(), this.routeMonitor.IsIdle());
    }
    finally
    {
      canvas.RestoreState();
    }
  }

  /// <summary>
  /// Pairs a column definition with the display state used for its width and order. In DrawGraph's
  /// default branch the display state's width is increased in place.
  /// </summary>
  protected class ColumnCell
  {
    public ColumnDef Definition { get; set; }

    public Seldevel.ViewModel.ColumnDisplayState DisplayState { get; set; }
  }

  /// <summary>
  /// Called once by RenderToCanvasAsync with the final image width and height, and must return the
  /// canvas that all sections draw onto.
  /// </summary>
  public delegate NGraphics.ICanvas CanvasFactory(double width, double height);
}
