/*
 * Renders a screenshot image of per-hop latency and packet-loss data onto a canvas obtained from a
 * caller-supplied factory. ClearDevice measures every section, creates one canvas of the summed
 * height, then draws the header, the hop table, one time graph per hop, dated comment lines and
 * the footer, moving down by translating the canvas after each section. Each section method draws
 * from its own local origin, so callers translate first and keep SaveState/RestoreState pairs
 * balanced. Before each time graph, BuildSelection recomputes the margins held in il from font
 * metrics, then layers bands, grid, data, focus window, markers, axis and labels. Colours for
 * latency follow the warn and critical thresholds in displaySettings.
 */
using Newtonsoft.Json;
using NGraphics;
using Seldevel.Model;
using Utils;
using Seldevel.Settings;
using Seldevel.Settings.Connection;
using Seldevel.ViewModel;
using LocalizationResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{ // start of namespace CoreLib

  public partial class CommandSite
  { // start of class CommandSite

    /// <summary>
    /// Margins around the time graph of a hop
    /// </summary>
    public IconList il;

    /// <summary>
    /// Stroke width, in pixels, for the thin grey separators, axes and most data paths drawn below.
    /// </summary>
    const double lineWidth = 1;
    const double bucketWidth = 1;
    const double labelMargin = 2;
    const double dashLength = 7;
    const double footerHeight = 22; /// Height of the footer info panel
    const double headerHeight = 66; /// Height of header
    /// <summary>
    /// Row height shared by the hop table rows, the legend section and each dated comment line;
    /// DisconnectImage returns it.
    /// </summary>
    const double defaultRowHeight = 22;
    /// <summary>
    /// Point size of the im font; io uses 13.
    /// </summary>
    const int fontSize = 12;

    /// <summary>
    /// Source of the hops drawn as time graphs in ClearDevice and of the license mode named in the
    /// footer; BuildCondition tolerates it being null.
    /// </summary>
    MenuInfo menuInfo;

    /// <summary>
    /// Supplies the target host, the focus time range, the hop rows for the table, the
    /// final-destination flag and the route-wide maximum latency.
    /// </summary>
    ConnectionInfo connection;

    /// <summary>
    /// Warn and critical latency thresholds and packet-loss graph options, read by every band,
    /// legend and indicator.
    /// </summary>
    DisplaySettings displaySettings;

    /// <summary>
    /// Starts all four margin values at 20; ReplacePlugin overwrites them from font metrics before
    /// each time graph is drawn.
    /// </summary>
    public CommandSite(ConnectionInfo connectionInfo, MenuInfo menu, DisplaySettings settings)
    {
      var margins = new IconList();
      margins.currentFilter = margins.lastTimer =
        margins.logMap =
        margins.idToken = 20;
      il = margins;
      menuInfo = menu; connection = connectionInfo;
      displaySettings = settings;
    }

    /// <summary>
    /// Shared 12-point font for labels and body text, with the face chosen by
    /// AssemblyHelper.DisposeAddin. Being static, it is built once for the type and shared by all
    /// instances.
    /// </summary>
    public static Font im = AssemblyHelper.DisposeAddin ?
      new Font(SymbolList.QuoteDirectory(1873), fontSize) :
      new Font(SymbolList.QuoteDirectory(1858), fontSize);
    /// <summary>
    /// 13-point companion of im, used only for the target host name and IP address values in the
    /// header.
    /// </summary>
    public static Font io = AssemblyHelper.DisposeAddin ?
      new Font(SymbolList.QuoteDirectory(1873), 13) :
      new Font(SymbolList.QuoteDirectory(1858), 13);

    /// <summary>
    /// Factory that ClearDevice calls once, with the image width and summed height, to obtain the
    /// canvas to draw on.
    /// </summary>
    public delegate ICanvas MemoryConverter(double width, double height);

    public double UpdateNetwork()
    {
      // Example: RowCount 3 with the default 22 px rows gives (3 + 2) × 22 = 110. The two rows
      // beyond RowCount match the header row above and the summary row below the hop rows in
      // DeleteOptions.
      return (connection.RowCount + 2) * DisconnectImage();
    }

    public void ClearDevice(double width, double hopGraphHeight, TreeNodeConverter columnDefinitions, MethodTree columnStates, MemoryConverter createCanvas)
    {
      // Hops are sorted by HopNumber so the graphs stack in route order whatever order
      // BuildSelection returns them in.
      var hops = menuInfo.BuildSelection().OrderBy(h => h.HopNumber).ToList();

      double footerSegmentHeight = 0;
      var comments = TextFileLayout.currentFilter;
      if (hops.Count > 0)
      {
        // Comments come from the first hop after sorting; with no hops the comment area keeps a
        // height of zero.
        comments = hops[0].DetachReference(true);
        footerSegmentHeight = comments.Count * defaultRowHeight;
      }

      var headerSegmentHeight = PublishAssembly();
      var legendSectionHeight = UpdateNetwork();
      var individualHopGraphAreaHeight = hops.Count * hopGraphHeight;
      var timeScaleHeight = ViewOutline();

      // Worked example: header 66, legend 110, three hops at 100 px, time scale 22 and two
      // comments at 22 each give 66 + 110 + 300 + 22 + 44 = 542 px.
      var totalHeight =
        headerSegmentHeight + legendSectionHeight
        + individualHopGraphAreaHeight + timeScaleHeight
        + footerSegmentHeight;

      var g = createCanvas(width, totalHeight);

      // The background fill is wrapped in Save/RestoreState so it leaves no state behind before
      // the first translate.
      g.SaveState();
      g.FillRectangle(0, 0, width, totalHeight, AssistantProvider.QuoteDirectory(AddinLayout.userDataID));
      g.RestoreState();

      // Each section is drawn at the current origin and the canvas is then shifted down by that
      // section's height. The translations accumulate, so this order must match the heights summed
      // above.
      DisposeAddin(g, new Size(width, headerSegmentHeight));
      g.Translate(0, headerSegmentHeight);

      DeleteOptions(g, new Size(width, legendSectionHeight), columnDefinitions, columnStates);
      g.Translate(0, legendSectionHeight);

      for (var i = 0; i < hops.Count; ++i)
      {
        // Each hop graph gets the full width and the fixed hopGraphHeight passed in.
        BuildSelection(hops.ElementAt(i), g, new Size(width, hopGraphHeight));
        g.Translate(0, hopGraphHeight);
      }

      if (comments != null)
      {
        var info = string.Empty;
        // Comments are listed oldest first, one line per comment at defaultRowHeight, with the
        // date shown in local time.
        foreach (var comment in comments.OrderBy(c => c.Date))
        {
          info = string.Format("{0} - {1}", comment.Date.ToLocalTime(), comment.Contents);
          g.DrawText(info, new Rect(4, 19, width, defaultRowHeight), CommandSite.im, TextAlignment.Left, null, new SolidBrush(Colors.Black));
          g.Translate(0, defaultRowHeight);
        } // foreach comment
      } // if comments


      // The footer comes last, after the hop graphs and comment lines have moved the origin down
      // to the bottom strip.
      BuildCondition(g, new Size(width, timeScaleHeight));
    }

    /// <summary>
    /// Rounds only the position, not the size, so text lands on whole pixels; ref is needed so the
    /// caller's rect receives the change.
    /// </summary>
    void ChangePath(ref Rect rect)
    {
      rect.X = Math.Round(rect.X);
      rect.Y = Math.Round(rect.Y);
    }

    /// <summary>
    /// Returns only the text width. ClearAssistant passes it as the measuring callback for tick
    /// labels, so overriding it changes how tick labels are measured.
    /// </summary>
    protected virtual double QuoteDirectory(ICanvas canvas, NGraphics.Font font, string text)
    {
      var nameMetrics = canvas.MeasureText(text, font);

      return nameMetrics.Width;
    }

    /// <summary>
    /// Adds dashed line segments from one point to another, along a horizontal or vertical line.
    /// </summary>
    /// <param name="pathOps">Path operations to add to</param>
    /// <param name="from">Start point</param>
    /// <param name="to">End point</param>
    /// <param name="dash">Length of a dash and of a gap</param>
    /// <param name="offset">Offset of the first dash</param>
    protected virtual void AllocateDirectory(List<PathOp> pathOps, Point from, Point to, double dash, double offset = 0)
    {
      // A line counts as horizontal only when both Y values are equal; anything else is drawn
      // vertically at from.X, and to.X is ignored.
      var gridLinesAreHorizontal = from.Y == to.Y;
      var firstGridLinePosition = gridLinesAreHorizontal ?
        from.X + offset : from.Y + offset;
      var lastGridLinePosition = gridLinesAreHorizontal ? to.X : to.Y;
      // Dash and gap share one length, so a dash starts every 2 × dash. Example: from X 0 to 20
      // with dash 7 and offset 3 gives dashes 3–10 and 17–20, the last clipped by Math.Min. If to
      // lies before from, nothing is added.
      for (var i = firstGridLinePosition; i < lastGridLinePosition; i += dash * 2)
      {
        var nextI = Math.Min(
          i + dash,
          lastGridLinePosition);

        if (gridLinesAreHorizontal)
        {
          pathOps.Add(new MoveTo(i, from.Y));
          pathOps.Add(new LineTo(nextI, from.Y));
        }
        else
        {
          pathOps.Add(new MoveTo(from.X, i));
          pathOps.Add(new LineTo(from.X, nextI));
        }
      }
    }

    /// <summary>
    /// Header height; ClearDevice reserves this much, and DisposeAddin centres its legend
    /// vertically within it.
    /// </summary>
    protected virtual double PublishAssembly()
    {
      return headerHeight;
    }

    /// <summary>
    /// Draws a three-row label/value block (target, IP, sampled time range) and a latency colour
    /// legend on the right. Every text is measured first because all positions depend on label
    /// widths.
    /// </summary>
    protected virtual void DisposeAddin(ICanvas canvas, Size size)
    {
      var tragetHostTitle = Strings.ScreenShotHeaderTargetLabel;
      var targetMetrics = canvas.MeasureText(tragetHostTitle, im);

      var ipAddressTitle = Strings.ScreenShotHeaderIPLabel;
      var ipMetrics = canvas.MeasureText(ipAddressTitle, im);

      var samplesTimedTitle = Strings.ScreenShotHeaderSamplesTimed;
      var samplesTimedMetrics = canvas.MeasureText(samplesTimedTitle, im);

      var targetHost = connection.GetTargetHost().PreferredName;
      var targetHostMetrics = canvas.MeasureText(targetHost, io);

      var targetIPAddress = connection.GetTargetHost().IPAddress.ToString();
      var targetIPAddressMetrics = canvas.MeasureText(targetIPAddress, io);

      // The time range comes from the connection's focus window, formatted in local time.
      var samplesTimed = String.Format(Strings.ScreenShotHeaderSamplesTimedFormat,
                 connection.GraphTemporals.FocusLeftTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"),
                 connection.GraphTemporals.FocusRightTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));
      var samplesTimedVal = canvas.MeasureText(samplesTimed, im);

      // Layout
      var rightPadding = targetMetrics.Size.Height / 2;
      // Padding is half a label height. Column one is as wide as the wider of the target and
      // samples labels, so all three labels are right-aligned against col1Width; values start one
      // padding further right, at col3Left.
      var col1Width = Math.Max(samplesTimedMetrics.Width, targetMetrics.Width) + rightPadding;
      var col3Left = col1Width + rightPadding;

      // Label Y values add the text height to the top offset, the same convention used for
      // DrawText rectangles throughout this file.
      var headerRect =
        new Rect(col1Width - targetMetrics.Width, targetMetrics.Size.Height + rightPadding, targetMetrics.Width, targetMetrics.Size.Height);
      canvas.DrawText(
        tragetHostTitle,
        headerRect,
        im,
        TextAlignment.Left, null, PaneAttribute.currentFilter);

      // The second row begins one padding below the first.
      var col2RowTop = headerRect.Bottom + rightPadding;
      var ipRect =
        new Rect(col1Width - ipMetrics.Width, col2RowTop, ipMetrics.Width, ipMetrics.Size.Height);
      canvas.DrawText(
        ipAddressTitle,
        ipRect,
        im,
        TextAlignment.Left, null, PaneAttribute.currentFilter);

      // The third row is placed from the IP row using the target label's height, so it relies on
      // all labels sharing one line height.
      var samplesTimedRect =
        new Rect(col1Width - samplesTimedMetrics.Width, ipRect.Y + targetMetrics.Size.Height + rightPadding, samplesTimedMetrics.Width, samplesTimedMetrics.Size.Height);
      canvas.DrawText(
        samplesTimedTitle,
        samplesTimedRect,
        im,
        TextAlignment.Left, null, PaneAttribute.currentFilter);

      // Values share the rows of their labels but are left-aligned at col3Left and use the larger
      // io font, except the sampled time range, which uses im.
      var col3Top = headerRect.Y;
      var targetHostRect = new Rect(
        col3Left,
        col3Top,
        targetHostMetrics.Width, targetHostMetrics.Size.Height);
      canvas.DrawText(
        targetHost,
        targetHostRect,
        io,
        TextAlignment.Left, null, PaneAttribute.currentFilter);

      var targetIPRecord =
        new Rect(col3Left, col2RowTop, targetIPAddressMetrics.Width, targetIPAddressMetrics.Size.Height);
      canvas.DrawText(
        targetIPAddress,
        targetIPRecord,
        io,
        TextAlignment.Left, null, PaneAttribute.currentFilter);

      var samplesSinceRect = new Rect(
        col3Left,
        samplesTimedRect.Y,
        samplesTimedVal.Width, samplesTimedVal.Size.Height);
      canvas.DrawText(
        samplesTimed,
        samplesSinceRect,
        im,
        TextAlignment.Left, null, PaneAttribute.currentFilter);

      // Legend
      var warnText = String.Format("{0}ms", displaySettings.LatencyLevelWarn);
      var warnMetrics = canvas.MeasureText(warnText, im);
      var criticalText = String.Format("{0}ms", displaySettings.LatencyLevelCritical);
      var criticalMetrics = canvas.MeasureText(criticalText, im);

      // Legend geometry hangs on a fixed 70 px figure, giving a label spacing of 70 / 5 = 14 px.
      // Example: labels 40 px wide each give a legend width of 40 + 40 + 70 = 150 and three colour
      // boxes of 50 px.
      var legendHeight = 70.0;
      var legendRectHeight = legendHeight / 5;

      var legendWidth = warnMetrics.Width + criticalMetrics.Width + legendHeight;

      var boxRadius = 8d;

      var legendHeightWithPaddings = boxRadius + warnMetrics.Size.Height + rightPadding;
      // Here y holds the legend's left edge, one padding in from the right edge, and x holds its
      // top, centred within the header height.
      var y = size.Width - legendWidth - rightPadding;
      var x = PublishAssembly() / 2 - legendHeightWithPaddings / 2;
      // The warn label sits two spacing units in from the legend start; the critical label follows
      // it after one more unit, both above the colour boxes.
      var warnLabelPosition = new Point(y + (legendRectHeight * 2), x + warnMetrics.Size.Height);
      canvas.DrawText(warnText, warnLabelPosition, im, new SolidBrush(Colors.Black));
      var criticalLabelPosition = new Point(warnLabelPosition.X + warnMetrics.Width + legendRectHeight,
                    x + warnMetrics.Size.Height);
      canvas.DrawText(criticalText, criticalLabelPosition, im, new SolidBrush(Colors.Black));

      // The 8 px boxes sit under the labels and use the same three colours that DeleteOptions
      // picks for hops below warn, below critical and above critical.
      var colorBoxY = x + legendHeightWithPaddings - boxRadius;
      var thirdOfLegendWidth = legendWidth / 3;
      var boxBelowWarnLabel = new Rect(
        y,
        colorBoxY,
        thirdOfLegendWidth,
        boxRadius);
      canvas.FillRectangle(boxBelowWarnLabel, AssistantProvider.QuoteDirectory(AddinLayout.currentFilter));
      var boxBelowCriticalLabel = new Rect(
        y + thirdOfLegendWidth,
        colorBoxY,
        thirdOfLegendWidth,
        boxRadius);
      canvas.FillRectangle(boxBelowCriticalLabel, AssistantProvider.QuoteDirectory(AddinLayout.logMap));
      var boxBelowEllipsisLabel = new Rect(
        y + (thirdOfLegendWidth * 2),
        colorBoxY,
        thirdOfLegendWidth,
        boxRadius);
      canvas.FillRectangle(boxBelowEllipsisLabel, AssistantProvider.QuoteDirectory(AddinLayout.idToken));
    }

    /// <returns>Height of the footer in px</returns>
    protected virtual double ViewOutline()
    {
      // ClearDevice uses this as the time-scale strip height and passes it to BuildCondition as
      // the footer size.
      return footerHeight;
    }

    protected virtual void BuildCondition(ICanvas canvas, Size size)
    {
      // The line sits at Y 0.5 so a 1 px stroke covers a single pixel row.
      canvas.DrawLine(0, 0.5, size.Width, 0.5, Colors.LightGray, lineWidth);

      var editionName = String.Empty;
      // A null menuInfo, or any mode other than the three listed, leaves the edition name empty;
      // the format string still receives it.
      switch (menuInfo?.EffectiveMode ?? Seldevel.Licensing.LicenseStatusMode.Unknown)
      {
        case Seldevel.Licensing.LicenseStatusMode.Free:
          editionName = Strings.EditionNameFree;
          break;

        case Seldevel.Licensing.LicenseStatusMode.Standard:
          editionName = Strings.EditionNameStandard;
          break;

        case Seldevel.Licensing.LicenseStatusMode.Professional:
          editionName = Strings.EditionNamePro;
          break;
      }
      // The footer text joins PackageSerializer.QuoteDirectory and the edition name through the
      // localized format.
      var footerText = String.Format(Strings.ScreenShotFooterText, PackageSerializer.QuoteDirectory.ToString(), editionName);
      var footerTextMetrics = canvas.MeasureText(footerText, im);

      // Layout
      var col0Left = (size.Width - footerTextMetrics.Width) / 2;
      // Text is centred horizontally and placed in the upper third of the strip; the rect Y adds
      // the text height, as elsewhere.
      var row0Top = (size.Height - footerTextMetrics.Size.Height) / 3;

      var signatureRect =
        new Rect(col0Left, row0Top + footerTextMetrics.Size.Height, footerTextMetrics.Width, footerTextMetrics.Size.Height);
      canvas.DrawText(
        footerText,
        signatureRect,
        im,
        TextAlignment.Left, null, new SolidBrush(Colors.Black));
    }

    /// <summary>
    /// Paints the whole graph area, then the latency bands inside the chart. The axes are flipped
    /// so the bands grow upward from the chart's bottom edge.
    /// </summary>
    protected virtual void TestDeployment(ProjectHelper hop, ICanvas canvas, Size size, Size chartSize, float maxLatency)
    {
      Color graphBackgroundColor;

      graphBackgroundColor = AssistantProvider.QuoteDirectory(AddinLayout.captionAvailable);

      canvas.SaveState();
      canvas.FillRectangle(0, 0, size.Width, size.Height, graphBackgroundColor);

      // After Translate, Scale(-1, -1) and Translate(-w, -h), a rect at (0, 0) with height hh
      // spans the chart width from the left margin and rises hh from the chart bottom. This uses
      // il.currentFilter as the top offset where the other chart steps use il.lastTimer;
      // ReplacePlugin sets both from the same measurement.
      canvas.Translate(il.logMap, il.currentFilter);
      canvas.Scale(-1, -1);
      canvas.Translate(-chartSize.Width, -chartSize.Height);

      canvas.FillRectangle(0, 0, chartSize.Width, chartSize.Height, AssistantProvider.QuoteDirectory(AddinLayout.uriCount));
      // Bands are layered: full chart colour, then the critical height, then the warn height on
      // top, each capped at the chart height. Example: max latency 400, critical 200, warn 100 and
      // a 100 px chart give bands 50 and 25 px tall.
      canvas.FillRectangle(0, 0, chartSize.Width, Math.Min(chartSize.Height, displaySettings.LatencyLevelCritical / maxLatency * chartSize.Height), AssistantProvider.QuoteDirectory(AddinLayout.cancelMap));
      canvas.FillRectangle(0, 0, chartSize.Width, Math.Min(chartSize.Height, displaySettings.LatencyLevelWarn / maxLatency * chartSize.Height), AssistantProvider.QuoteDirectory(AddinLayout.rootVersion));

      canvas.RestoreState();
    }

    /// <summary>
    /// Draws dashed horizontal grid lines, with labels, at the hop's latency scale heights, in a
    /// frame whose origin is the chart's top-left corner.
    /// </summary>
    protected virtual void RebuildConfig(ProjectHelper hop, ICanvas canvas, Size size, Size chartSize, double penWidth, double xOffset)
    {
      canvas.SaveState();
      canvas.Translate(il.logMap, il.lastTimer);

      TimeSpan pointTimeSpan;

      // A zero view period is replaced with ten minutes on the hop itself, so the per-pixel span
      // below is never taken from zero.
      if (hop.ViewPeriod.Ticks == 0)
      {
        hop.ViewPeriod = TimeSpan.FromMinutes(10);
      }

      pointTimeSpan = hop.ViewPeriod;

      // Ticks per pixel. Example: 10 minutes (6,000,000,000 ticks) over a 600 px chart gives
      // 10,000,000 ticks, one second per pixel.
      var datePointSpan = (long)(pointTimeSpan.Ticks / chartSize.Width);

      double wallClockPointOffset = (-1) * xOffset;

      // Counts whole pixels of time between the oldest possible time and the rounded right edge,
      // so the dash phase follows wall-clock time rather than the canvas.
      pointTimeSpan = AssistantTree.QuoteDirectory(
        ToolboxQueueDirectoryTable.AllocateDirectory(hop.ViewRightTime, datePointSpan),
        hop.OldestPossibleTime);

      wallClockPointOffset += Math.Floor((double)(pointTimeSpan.Ticks / datePointSpan));

      // Example: xOffset 3 and 1000 elapsed pixels give 997; 997 mod 7 = 3, so the first dash
      // starts 7 − 3 = 4 px in.
      wallClockPointOffset %= 7;
      wallClockPointOffset = 7 - wallClockPointOffset;

      var verticalGridLinePositions = new List<PathOp>();
      // RegisterDevice supplies the grid heights and the increment for this chart height; line i
      // is labelled (i + 1) × LatencyIncrement.
      var latencyScale = hop.RegisterDevice(displaySettings, chartSize.Height);

      double latencyLabelY = Double.NaN;

      var latencyLabelBrush = new SolidBrush(Color.FromHSB(0, 0, 0.03f, 0.17f));
      for (var i = 0; i < latencyScale.LatencyHeights.Count; ++i)
      {
        var pos = latencyScale.LatencyHeights[i];
        AllocateDirectory(verticalGridLinePositions, new Point(0, pos), new Point(chartSize.Width, pos), 7, wallClockPointOffset);


        var latencyLabel = VectorService.QuoteDirectory((i + 1) * latencyScale.LatencyIncrement, Strings.TimeGraphLatencyUnitShort);
        // Each label sits 2 px below its grid line at X 5, with the text height added to Y.
        latencyLabelY = latencyScale.LatencyHeights[i] + 2;
        var latencyMetrics = canvas.MeasureText(latencyLabel, im);
        canvas.DrawText(latencyLabel,
          new Rect(5, latencyLabelY + latencyMetrics.Size.Height, latencyMetrics.Width, latencyMetrics.Size.Height),
          im,
          TextAlignment.Left, null, latencyLabelBrush);
      }

      // All grid dashes go out in one path after the loop.
      canvas.DrawPath(verticalGridLinePositions, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.managerToken), penWidth), PaneAttribute.currentFilter);

      canvas.RestoreState();
    }

    /// <summary>
    /// Plots per-bucket latency, packet loss and non-participation marks. Y is flipped so 0 is the
    /// chart bottom and values rise upward; X is shifted by xOffset + 1, the same xOffset
    /// BuildSelection passes to the grid step.
    /// </summary>
    protected virtual void ChangeDomain(ProjectHelper hop, ICanvas canvas, Size size, Size chartSize, double penWidth, double xOffset, DockingPaneEventArgs[] panesToDraw, float maxLatency)
    {
      canvas.SaveState();
      canvas.Translate(il.logMap, il.lastTimer);
      canvas.Scale(1, -1);

      canvas.Translate(xOffset + 1, -chartSize.Height);

      var xAxisPositions = new List<PathOp>();
      var linePositionsRed = new List<PathOp>();
      var packetLossPositions = new List<PathOp>();
      foreach (var bucket in panesToDraw)
      {
        // Null buckets and buckets whose currentFilter flag is false are skipped.
        if (bucket == null || !bucket.currentFilter)
        {
          continue;
        }

        if (bucket.AverageLatency == PackageInvoker.lastTimer)
        {
          // Packet sent, but no response.
          continue;
        }

        // One bucket per pixel column.
        var x = bucket.BucketNumber / (double)1;
        // A non-participating bucket gets a full-height line.
        if (bucket.HasNotParticipating)
        {
          xAxisPositions.Add(new MoveTo(x, 0));
          xAxisPositions.Add(new LineTo(x, chartSize.Height));
        }

        if (bucket.AverageLatency >= 0)
        {
          // Latency scales against the chart height less 2, leaving room for the 2 px segment.
          // Example: average 50, max 100 and height 102 give y 50 and a segment from 50 to 52;
          // with a connector value of 30 the segment instead runs from 30 up to 52.
          var y = Math.Round(bucket.AverageLatency / maxLatency * (chartSize.Height - 2));
          var ySlow = y + 2;
          if (!float.IsNaN(bucket.AverageLatencyConnector))
          {
            y = Math.Round(bucket.AverageLatencyConnector / maxLatency * (chartSize.Height - 2));
          }
          // Segments whose top would pass the chart height are dropped.
          if (ySlow <= chartSize.Height)
          {
            linePositionsRed.Add(new MoveTo(x, y));
            linePositionsRed.Add(new LineTo(x, ySlow));
          }
        }

        if (bucket.HasLostPackets)
        {
          double v;

          // Loss height is the bucket's percentage relative to the configured loss scale, capped
          // at the chart height. With the option off or the scale at 0, the line has zero height.
          if (displaySettings.GraphPacketLoss && displaySettings.LostPacketPc > 0)
          {
            v = Math.Min((bucket.LostPacketPc / (double)displaySettings.LostPacketPc) * chartSize.Height, chartSize.Height);
          }
          else
          {
            v = 0;
          }


          packetLossPositions.Add(new MoveTo(x, 0));
          packetLossPositions.Add(new LineTo(x, v));
        }
      }

      // Drawn in this order so latency segments sit over loss lines, which sit over
      // non-participation lines.
      canvas.DrawPath(xAxisPositions, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.parentContainer), penWidth), PaneAttribute.currentFilter);
      canvas.DrawPath(packetLossPositions, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.containerEnabled), penWidth), PaneAttribute.currentFilter);
      canvas.DrawPath(linePositionsRed, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.optionsPosition), penWidth), PaneAttribute.currentFilter);

      canvas.RestoreState();
    }

    /// <summary>
    /// Draws a filled triangle per comment of the hop. The origin is the chart's bottom-left, so
    /// the apex touches the time axis and the 12 px wide base lies 12 px below it, in
    /// semi-transparent red with no outline.
    /// </summary>
    void RegisterMenu(ProjectHelper hop, ICanvas canvas, Size size)
    {
      // CHART HEADER MARKERS FOR COMMENTS

      canvas.SaveState();
      canvas.Translate(il.logMap, size.Height - il.currentFilter);

      foreach (var comment in hop.DetachReference(false))
      {
        // ChangeAssembly maps the comment date to an X pixel within the chart.
        var col = hop.ChangeAssembly(comment.Date);

        var pathList = new List<PathOp>();
        pathList.Add(new MoveTo(col, 0));
        pathList.Add(new LineTo(col - 6, 12));
        pathList.Add(new LineTo(col + 6, 12));

        canvas.DrawPath(pathList, null, new SolidBrush(new Color(1, 0, 0, 0.6f)));
      } // foreach comment

      canvas.RestoreState();
    }

    /// <summary>
    /// Draws time-axis ticks and labels in the bottom margin strip, using spans the hop's TickMarks
    /// compute for the chart width.
    /// </summary>
    protected virtual void ClearAssistant(ProjectHelper hop, ICanvas canvas, Size size, Size chartSize)
    {
      canvas.SaveState();
      canvas.Translate(il.logMap, size.Height - il.currentFilter);

      // The callback measures label width with im, so the calculator works from the widths the
      // canvas will actually draw.
      var markSpans = hop.TickMarks.Calculator(
        delegate (string text)
        {
          return QuoteDirectory(canvas, im, text);
        },
        (int)chartSize.Width);

      // The early return must restore state so the SaveState above stays balanced.
      if (markSpans.Length == 0)
      {
        canvas.RestoreState();
        return;
      }

      var timeAxisPositions = new List<PathOp>();

      // Label height is measured once, from the first label, and used for every label.
      var textMetrics = canvas.MeasureText(markSpans[0].Label, im);
      var ySize = textMetrics.Size.Height;
      // A third of the spare margin height is used as padding. Example: a 20 px margin and 15 px
      // text give about 1.67 px.
      var yPad = (il.currentFilter - ySize) / 3;

      var labelBrush = new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.namesCache));
      foreach (var markSpan in markSpans)
      {
        // Each tick is 5 px long at the span's mark offset, while the label fills the span's
        // width.
        var markX = markSpan.X + markSpan.MarkOffset;
        timeAxisPositions.Add(new MoveTo(markX, 0));
        timeAxisPositions.Add(new LineTo(markX, 5));
        canvas.DrawText(markSpan.Label,
          new Rect(
            markSpan.X,
            ySize + yPad,
            markSpan.Width,
            ySize),
          im,
          TextAlignment.Left, null, labelBrush);
      }

      canvas.DrawPath(timeAxisPositions, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.pathID), 1), PaneAttribute.currentFilter);

      canvas.RestoreState();
    }

    /// <summary>
    /// Fills the side margins and draws the axis outline. BuildSelection calls it after the plot
    /// steps, so these fills cover anything the earlier steps drew into the side margins.
    /// </summary>
    protected virtual void RegisterForm(ProjectHelper hop, ICanvas canvas, Size size)
    {
      // X
      canvas.SaveState();

      canvas.FillRectangle(0, 0, il.logMap, size.Height, AssistantProvider.QuoteDirectory(AddinLayout.captionAvailable));
      canvas.FillRectangle(size.Width - il.idToken, 0, il.idToken, size.Height, AssistantProvider.QuoteDirectory(AddinLayout.captionAvailable));
      canvas.DrawLine(0.5, 0.5, size.Width, 0.5, Colors.LightGray, lineWidth);

      // The half-pixel shift keeps the 1 px axis strokes on single pixel rows and columns.
      canvas.Translate(0.5, 0.5);

      var aP = new List<PathOp>();

      // The left axis runs from the top margin to halfway into the bottom margin; the bottom axis
      // starts halfway into the left margin and ends at the chart's right edge, followed by a
      // short tick down at that edge.
      aP.Add(new MoveTo(il.logMap, il.lastTimer));
      aP.Add(new LineTo(il.logMap, size.Height - il.currentFilter * 0.5));

      aP.Add(new MoveTo(il.logMap * 0.5, size.Height - il.currentFilter));
      aP.Add(new LineTo(size.Width - il.idToken, size.Height - il.currentFilter));

      aP.Add(new LineTo(size.Width - il.idToken, size.Height - il.currentFilter * 0.5));

      canvas.DrawPath(aP, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.messageAvailable), lineWidth), PaneAttribute.currentFilter);

      canvas.RestoreState();
    }

    /// <summary>
    /// Draws the text around the chart: host and hop number, time label, latency scale endpoints,
    /// loss scale and two rotated axis titles. The outer SaveState pairs with the final
    /// RestoreState, and each rotated title uses its own nested pair.
    /// </summary>
    protected virtual void FindConfig(ProjectHelper hop, ICanvas canvas, Size size, float maxLatency)
    {
      canvas.SaveState();

      // Draw top left legend.
      var hostName = hop.Host.FullDisplayName;
      // The hop suffix appears only for hop numbers above 0.
      var hopNumber = hop.HopNumber > 0 ? (" - " + Strings.TimeGraphHopLabel + " - " + hop.HopNumber) : "";
      var fullHostName = MemoryResolver.QuoteDirectory(hostName, hopNumber);
      var hostNameMetrics = canvas.MeasureText(fullHostName, im);

      // Top-row labels sit 2 px above the top margin line and are snapped to whole pixels by
      // ChangePath.
      var hostNameRect = new Rect(2, il.lastTimer - 2, hostNameMetrics.Width, hostNameMetrics.Size.Height);
      ChangePath(ref hostNameRect);
      canvas.DrawText(
        fullHostName,
        hostNameRect,
        im,
        TextAlignment.Left, null, new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.firstNames)));

      // Draw top right legend - graph time label

      var graphTimeLabel = hop.GraphTimeLabel;
      var graphTimeLabelMetrics = canvas.MeasureText(graphTimeLabel, im);

      // Right-aligned 2 px from the right edge.
      var graphTimeLabelRect = new Rect(size.Width - graphTimeLabelMetrics.Width - 2, il.lastTimer - 2, graphTimeLabelMetrics.Width, graphTimeLabelMetrics.Size.Height);
      ChangePath(ref graphTimeLabelRect);
      canvas.DrawText(
        graphTimeLabel,
        graphTimeLabelRect,
        im,
        TextAlignment.Left, null, new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.firstNames)));

      // Draw top left legend - max graph latency number.

      var maxLatencyNumber = Math.Ceiling((double)maxLatency).ToString();
      var maxLatencyNumberMetrics = canvas.MeasureText(maxLatencyNumber, im);

      // The maximum latency is rounded up and right-aligned 2 px left of the chart, just below the
      // top margin; "0" goes at the chart bottom in the same column.
      var maxLatencyNumberRect =
        new Point(
          Math.Round(il.logMap - maxLatencyNumberMetrics.Width - 2),
          Math.Round(il.lastTimer + maxLatencyNumberMetrics.Size.Height + 2));
      canvas.DrawText(
        maxLatencyNumber,
        maxLatencyNumberRect,
        im,
        new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.firstNames)));

      // Draw bottom left legend - min latency number.
      var minLatencyNumber = "0";
      var minLatencyNumberMetrics = canvas.MeasureText(minLatencyNumber, im);

      var minLatencyNumberRect =
        new Point(
          Math.Round(il.logMap - minLatencyNumberMetrics.Width - 2),
          Math.Round(size.Height - il.currentFilter - 2));
      canvas.DrawText(
        minLatencyNumber,
        minLatencyNumberRect,
        im,
        new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.firstNames)));

      // Draw top right legend - packet loss %.

      var packetLossNumber = String.Empty;
      // With loss graphing off, an empty string is measured and drawn, so the positions computed
      // from it below still work.
      if (displaySettings.GraphPacketLoss)
      {
        packetLossNumber = displaySettings.LostPacketPc.ToString();
      }
      var packetLossNumberMetrics = canvas.MeasureText(packetLossNumber, im);

      var packetLossRect =
        new Point(
          Math.Round(size.Width - il.idToken + 2),
          Math.Round(il.lastTimer + packetLossNumberMetrics.Size.Height + 2));
      canvas.DrawText(
        packetLossNumber,
        packetLossRect,
        im,
        new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.previousPath)));

      // Y-axis label

      canvas.SaveState();

      var yAxisLatencyLabel = Strings.TimeGraphLatencyAxisLabel;
      var yAxisLatencyMetrics = canvas.MeasureText(yAxisLatencyLabel, im);

      // Space for the rotated title is the gap between the two scale numbers. Example: max Y 30,
      // min Y 130 and a number height of 14 give 130 − 30 − 14 − 2 = 84 px; a 100 px title falls
      // back to the short title, and if that is still too long nothing is shown.
      var yAxisLatencyLabelMaxSize =
        minLatencyNumberRect.Y - maxLatencyNumberRect.Y
        - maxLatencyNumberMetrics.Size.Height
        - 2;
      if (yAxisLatencyMetrics.Width > yAxisLatencyLabelMaxSize)
      {
        yAxisLatencyLabel = Strings.TimeGraphLatencyAxisLabelShort;
        yAxisLatencyMetrics = canvas.MeasureText(yAxisLatencyLabel, im);
        if (yAxisLatencyMetrics.Width > yAxisLatencyLabelMaxSize)
        {
          yAxisLatencyLabel = string.Empty;
        }
      }

      // The origin moves to the middle of that gap, shifted by half the title width, and
      // Rotate(-90) turns the text to read bottom to top.
      canvas.Translate(Math.Round(il.logMap - 2),
        Math.Round(maxLatencyNumberRect.Y + (yAxisLatencyLabelMaxSize + 2) / 2 + yAxisLatencyMetrics.Width / 2));
      canvas.Rotate(-90);
      canvas.DrawText(yAxisLatencyLabel,
        new Point(0, 0),
        im,
        new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.currentWrapper)));
      canvas.RestoreState();

      // Packet loss axis label

      if (displaySettings.GraphPacketLoss)
      {
        canvas.SaveState();
        var xAxisPacketLossLabel = Strings.TimeGraphPacketLossLabel;
        var xAxisPacketLossMetrics = canvas.MeasureText(xAxisPacketLossLabel, im);

        // decide which label to use, don't draw if full one can't fit
        var xAxisPacketLossLabelMaxSize =
           size.Height
           - packetLossNumberMetrics.Size.Height
           - packetLossRect.Y
           - il.currentFilter;

        // The packet-loss title follows the same fallback, limited by the height below the loss
        // number and above the bottom margin.
        if (xAxisPacketLossMetrics.Width > xAxisPacketLossLabelMaxSize)
        {
          xAxisPacketLossLabel = Strings.TimeGraphPacketLossLabelShort;
          xAxisPacketLossMetrics = canvas.MeasureText(xAxisPacketLossLabel, im);
          if (xAxisPacketLossMetrics.Width > xAxisPacketLossLabelMaxSize)
          {
            xAxisPacketLossLabel = string.Empty;
          }
        }

        // Rotate(90) makes this title read top to bottom in the right margin.
        canvas.Translate(Math.Round(size.Width - il.idToken + 2),
          Math.Round(maxLatencyNumberRect.Y + (yAxisLatencyLabelMaxSize + 2) / 2 - yAxisLatencyMetrics.Width / 2));
        canvas.Rotate(90);
        canvas.DrawText(xAxisPacketLossLabel,
          new Point(0, 0),
          im,
          new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.fontCollection)));
        canvas.RestoreState();
      }

      canvas.RestoreState();
    }

    /// <summary>
    /// Marks the focus window with translucent boxes in the top and bottom margin strips and with
    /// dashed vertical lines, and only when the interaction mode equals ToolbarQueue.lastTimer.
    /// </summary>
    protected virtual void LoadVector(ProjectHelper hop, ICanvas canvas, Size size)
    {
      if (hop.GraphTemporals.InteractionMode != ControlFactory.ToolbarQueue.lastTimer)
        return;

      {
        // Positions are the fraction of the view period between the focus time and the right edge,
        // measured from the right. Example: width 600, a 10-minute period and a focus start 5
        // minutes before the right edge give 0.5 and X 300.
        var xStart =
          (double)AssistantTree.QuoteDirectory(
            hop.ViewRightTime,
            hop.GraphTemporals.FocusLeftTime).Ticks /
          (double)hop.ViewPeriod.Ticks;
        var xStartPx =
          Math.Round(size.Width - size.Width * xStart);

        var xEnd =
          (double)AssistantTree.QuoteDirectory(
            hop.ViewRightTime,
            hop.GraphTemporals.FocusRightTime).Ticks /
          (double)hop.ViewPeriod.Ticks;
        var xEndPx =
          Math.Round(size.Width - size.Width * xEnd);

        var intervals = new Rect(
          xStartPx,
          0,
          xEndPx - xStartPx,
          size.Height);

        // knock out boxes for the start and end values
        {
          // The boxes reach 1 px left of the start so they meet the dashed line.
          canvas.DrawRectangle(xStartPx - 1, 0, intervals.Width + 1, il.lastTimer, null,
            new SolidBrush(AssistantProvider.QuoteDirectory(RgbColor.FromColor(Colors.LightBlue, 0.22f))));

          canvas.DrawRectangle(xStartPx - 1, size.Height - il.currentFilter, intervals.Width + 1, il.lastTimer, null,
            new SolidBrush(AssistantProvider.QuoteDirectory(RgbColor.FromColor(Colors.LightBlue, 0.22f))));
        }

        var linePositions = new List<PathOp>();

        // Lines are offset half a pixel inward and dashed at 5 px, from below the top margin to
        // above the bottom margin.
        AllocateDirectory(linePositions,
          new Point(xStartPx + 0.5, il.lastTimer), new Point(xStartPx + 0.5, size.Height - il.currentFilter), 5, 0);
        AllocateDirectory(linePositions,
          new Point(xEndPx - 0.5, il.lastTimer), new Point(xEndPx - 0.5, size.Height - il.currentFilter), 5, 0);

        canvas.DrawPath(linePositions, new Pen(AssistantProvider.QuoteDirectory(RgbColor.FromColor(Colors.LightBlue, 0.3f)), 2), PaneAttribute.currentFilter);
      }
    }

    /// <summary>
    /// Margins follow the font: top and bottom are 1.25 times the height of "HOST", rounded up; the
    /// left margin fits "99999" plus 6 px and the right one fits "T+60" plus 2 px.
    /// </summary>
    public void ReplacePlugin(ICanvas canvas)
    {
      il.lastTimer = Math.Ceiling(canvas.MeasureText("HOST", im).Size.Height * 1.25);

      il.logMap = Math.Ceiling(canvas.MeasureText("99999", im).Width + 6);
      il.currentFilter = Math.Ceiling(canvas.MeasureText("HOST", im).Size.Height * 1.25);
      il.idToken = Math.Ceiling(canvas.MeasureText("T+60", im).Width + 2);
    }

    /// <summary>
    /// Draws one hop's time graph in size-local coordinates.
    /// </summary>
    public void BuildSelection(ProjectHelper hop, ICanvas canvas, Size size)
    {
      ReplacePlugin(canvas);

      // The chart is what remains after the four margins, never smaller than 1 px in either
      // direction.
      var chartSize = new Size(
        Math.Max(1, size.Width - il.logMap - il.idToken),
        Math.Max(1, size.Height - il.lastTimer - il.currentFilter));

      // PlotPointCount is set to one point per chart pixel while drawing and put back at the end,
      // so the hop keeps its own value afterwards.
      int previousPlotPointCount = hop.PlotPointCount;
      hop.PlotPointCount = (int)Math.Round(chartSize.Width);
      var penWidth = 1.0;
      // xOffset is the gap, in whole points, between the right edge rounded by TicksPerPoint and
      // the exact right edge; the grid and data steps both shift by it.
      var rightEdgeOffset = AssistantTree.QuoteDirectory(
        ToolboxQueueDirectoryTable.AllocateDirectory(hop.ViewRightTime, hop.TicksPerPoint),
        hop.ViewRightTime);
      var xOffset = Math.Floor(rightEdgeOffset.Ticks / (double)hop.TicksPerPoint);
      // Buckets and the maximum latency are read after PlotPointCount has been set to the chart
      // width.
      var panesToDraw = hop.GeneratePath();
      var maxLatency = hop.SearchAssistant();
      hop.RemoveNode(true);

      // Steps run in painter's order: bands, grid, data, focus window, comment markers, time axis,
      // margins and axes, then labels.
      TestDeployment(hop, canvas, size, chartSize, maxLatency);

      RebuildConfig(hop, canvas, size, chartSize, penWidth, xOffset);

      ChangeDomain(hop, canvas, size, chartSize, penWidth, xOffset, panesToDraw, maxLatency);

      LoadVector(hop, canvas, size);

      RegisterMenu(hop, canvas, size);

      ClearAssistant(hop, canvas, size, chartSize);

      RegisterForm(hop, canvas, size);

      FindConfig(hop, canvas, size, maxLatency);
      hop.PlotPointCount = previousPlotPointCount;
    }

    /// <summary>
    /// Row height for the hop table and the legend section; UpdateNetwork multiplies it.
    /// </summary>
    protected virtual double DisconnectImage()
    {
      return defaultRowHeight;
    }

    /// <summary>
    /// Pairs a column definition with the display state that holds its index and width.
    /// </summary>
    protected class XmlFileLayout
    {
      PageQueue definition;
      ColumnDisplayState displayState;

      public PageQueue Definition { get => definition; set => definition = value; }
      public Seldevel.ViewModel.ColumnDisplayState DisplayState { get => displayState; set => displayState = value; }
    }

    /// <summary>
    /// Draws the table's header row frame: white fill, top and bottom borders half a pixel inside,
    /// and a separator at the left edge of each column, inset 2 px top and bottom.
    /// </summary>
    protected virtual void SaveMethod(ICanvas canvas, Size size, IEnumerable<XmlFileLayout> columns)
    {
      canvas.DrawRectangle(new Rect(size), null, new SolidBrush(Colors.White));
      var linePositions = new List<PathOp>();

      linePositions.Add(new MoveTo(0, 0.5));
      linePositions.Add(new LineTo(size.Width, 0.5));
      linePositions.Add(new MoveTo(0, size.Height - 0.5));
      linePositions.Add(new LineTo(size.Width, size.Height - 0.5));
      // Column split line marks
      double x = 0;
      foreach (var col in columns)
      {
        linePositions.Add(new MoveTo(x, 2));
        linePositions.Add(new LineTo(x, size.Height - 2));
        // Columns are laid out left to right by display width.
        x += col.DisplayState.Width;
      }

      canvas.DrawPath(linePositions, new Pen(Colors.LightGray, lineWidth), PaneAttribute.currentFilter);
    }

    /// <summary>
    /// White row background; only the last row gets a bottom line, drawn just below it at Height +
    /// 0.5.
    /// </summary>
    protected virtual void BatchBuildRegistry(ICanvas canvas, Size size, int rowIndex, int rowCount)
    {
      canvas.DrawRectangle(new Rect(size), null, new SolidBrush(Colors.White));

      if (rowIndex == rowCount - 1)
      {
        canvas.DrawLine(
          0, size.Height + 0.5,
          size.Width, size.Height + 0.5,
          Colors.LightGray, lineWidth);
      }
    }

    /// <summary>
    /// Draws one cell's text for the given column, with the text produced by the column definition
    /// from this hop.
    /// </summary>
    protected virtual void SearchAssistant(ICanvas canvas, Size size, DockingPaneHelper hop, XmlFileLayout column)
    {
      var dataString = column.Definition.AllocateDirectory(hop);
      var alignment = column.Definition.Align;

      // The height of "W" serves as both the horizontal margin unit and the vertical offset.
      var marginX = canvas.MeasureText("W", im).Size.Height; // Marker width

      var textSize = new Size();

      // Only the RoundTripTimeKey column is trimmed, one trailing character at a time, until text
      // plus margin fits the cell or the string is empty; every other column leaves on the first
      // pass.
      while (true)
      {
        textSize = canvas.MeasureText(dataString, im).Size;
        if (!string.Equals(column.Definition.Name, Config.RoundTripTimeKey) ||
          textSize.Width + marginX <= size.Width)
        {
          break;
        }

        if (dataString.Length <= 0)
        {
          break;
        }

        dataString = dataString.Substring(0, dataString.Length - 1);
      }

      double x = 0;

      // ConfigSet.currentFilter puts text half a margin from the left, ConfigSet.idToken half a
      // margin from the right, and any other value centres it.
      switch (alignment)
      {
        case ConfigSet.currentFilter:
          x = marginX / 2;
          break;

        case ConfigSet.idToken:
          x = size.Width - textSize.Width - marginX / 2;
          break;

        default:
          x = (size.Width - textSize.Width) / 2; // Default to centered
          break;
      }

      // Y is the margin plus a third of the remaining height, the same placement SortAction uses.
      var y = marginX + (size.Height - marginX) / 3;
      var at = new Point(x, y);

      canvas.DrawText(dataString, new Rect(at.X, at.Y, size.Width, size.Height), im, TextAlignment.Left, null, new SolidBrush(Colors.Black));
    }

    /// <summary>
    /// Draws the summary row for the final hop: a fixed round-trip label, the samples start text,
    /// and cells for the AsnNamesKey and NotesKey columns. Other columns stay empty but still
    /// advance X.
    /// </summary>
    protected virtual void SortAction(ICanvas canvas, Size size, DockingPaneHelper finalHop, IEnumerable<XmlFileLayout> columns)
    {
      canvas.FillRectangle(new Rect(size), new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.userDataID)));

      var w = canvas.MeasureText("W", im).Size;
      var xMarkerSeriesW = w.Height; // Marker width
      var y = xMarkerSeriesW + (size.Height - xMarkerSeriesW) / 3;  // Lower 1/3

      double x = 0;
      foreach (var col in columns)
      {
        if (col.Definition.Name.Equals(Config.RoundTripTimeKey, StringComparison.OrdinalIgnoreCase))
        {
          var rtt = Strings.TraceGraphRoundTrip;
          var rttMetrics = canvas.MeasureText(rtt, im);
          // Right-aligned within the column, one marker width in from its right edge.
          var rttCol = x + col.DisplayState.Width - rttMetrics.Width - xMarkerSeriesW;
          var rttRect = new Rect(rttCol, y, rttMetrics.Width, xMarkerSeriesW);
          canvas.DrawText(
            rtt,
            rttRect,
            im,
            TextAlignment.Left, null, new SolidBrush(Colors.Black));
        }
        else if (col.Definition.Name.Equals(Config.SamplesKey, StringComparison.OrdinalIgnoreCase))
        {
          var s = connection.GraphTemporals.ClearAssistant(finalHop.Collector.FirstStartedAt);
          var sMetrics = canvas.MeasureText(s, im);
          // The samples text is shown only when it fits the column, at 65% opacity.
          if (sMetrics.Width <= col.DisplayState.Width)
          {
            var sCol = x + col.DisplayState.Width - sMetrics.Width - xMarkerSeriesW;
            var sRect = new Rect(sCol, y, sMetrics.Width, xMarkerSeriesW);
            canvas.DrawText(
              s,
              sRect,
              im,
              TextAlignment.Left, null, new SolidBrush(Colors.Black.WithAlpha(0.65)));
          }
        }
        else if (col.Definition.Name.Equals(Config.AsnNamesKey, StringComparison.OrdinalIgnoreCase))
        {
          canvas.SaveState();
          try
          {
            // The cell is drawn in a translated frame that is always restored, so the column
            // offset does not carry into later columns.
            canvas.Translate(x, 0);
            SearchAssistant(canvas, new Size(col.DisplayState.Width, size.Height), finalHop, col);
          }
          finally
          {
            canvas.RestoreState();
          }
        }
        else if (col.Definition.Name.Equals(Config.NotesKey, StringComparison.OrdinalIgnoreCase))
        {
          canvas.SaveState();
          try
          {
            canvas.Translate(x, 0);
            // The notes cell uses the definition's PublishAssembly width rather than the display
            // width.
            SearchAssistant(canvas, new Size(col.Definition.PublishAssembly, size.Height), finalHop, col);
          }
          finally
          {
            canvas.RestoreState();
          }
        }
        x += col.DisplayState.Width;
      }
    }

    /// <summary>
    /// Returns the point at distance radius from (x1, y1) toward (x2, y2). Example: from (0, 0)
    /// toward (3, 4) with radius 2.5 gives (1.5, 2). Coinciding points give angle 0, so the offset
    /// goes along +X.
    /// </summary>
    static void ClearDomain(double x1, double y1, double x2, double y2, double radius, out double x, out double y)
    {
      var angle = Math.Atan2(y2 - y1, x2 - x1);

      var offx = radius * Math.Cos(angle);
      var offy = radius * Math.Sin(angle);

      x = x1 + offx;
      y = y1 + offy;
    }

    /// <summary>
    /// Draws a latency mini-graph down the notes column, one row per hop: loss bar, min–max range,
    /// average circle, last-sample cross, and lines linking the averages. Horizontal position is
    /// latency relative to maxLatency.
    /// </summary>
    protected virtual void ToggleDeployment(ICanvas canvas, Size size, List<DockingPaneHelper> hops, double rowHeight, double maxLatency, bool zeroSamples)
    {
      // With zero samples the column gets a single fill; otherwise bands run to the critical and
      // warn thresholds, warn on top, each capped at the width.
      if (zeroSamples)
      {
        canvas.FillRectangle(new Rect(size), new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.parentContainer)));
      }
      else
      {
        canvas.FillRectangle(new Rect(size), new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.fontMap)));
        canvas.FillRectangle(new Rect(0, 0, Math.Min(displaySettings.LatencyLevelCritical / maxLatency * size.Width, size.Width), size.Height), new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.previousWindow)));
        canvas.FillRectangle(new Rect(0, 0, Math.Min(displaySettings.LatencyLevelWarn / maxLatency * size.Width, size.Width), size.Height), new SolidBrush(AssistantProvider.QuoteDirectory(AddinLayout.variableHandle)));
      }

      var yHalf = rowHeight / 2;
      var pointRadiusRatio = 0.4f;

      // Always the same size on screen, not the square root of the height
      var latencyPointRadius = rowHeight * pointRadiusRatio / 2;
      // Example: a 22 px row gives radius 4.4, diameter 8.8 and a cross half-size of round(3.52) =
      // 4.
      var latencyPointDiameter = latencyPointRadius * 2;

      // Cross is half of circle height
      var latencyCrossSize = Math.Round(latencyPointDiameter * 0.8f / 2);

      // Usable latency width is reduced by one diameter so a point at maxLatency stays inside the
      // column.
      var packetLossRightEdge = size.Width - latencyPointDiameter;

      var rangeLinePositions = new List<PathOp>();
      var latencyLinePositions = new List<PathOp>();
      var avgPointPositions = new List<Point>();

      canvas.SaveState();
      // Shifted right by the rounded radius so a circle at zero latency is not cut off at the left
      // edge.
      canvas.Translate(Math.Round(latencyPointRadius), 0);
      // Rows
      for (var i = 0; i < hops.Count; ++i)
      {
        var hop = hops[i];

        // Row centre snapped to a half pixel. Example: row 1 of 22 px gives round(33) − 0.5 =
        // 32.5.
        var yOfs = Math.Round(rowHeight * i + yHalf) - 0.5;

        // Packet loss
        if (!zeroSamples && hop.ShouldDrawPacketLoss)
        {
          double lossFraction;

          if (displaySettings.GraphPacketLoss && displaySettings.LostPacketPc > 0)
          {
            // Loss is a ratio against the configured scale, zero when graphing is off or the scale
            // is 0; the bar is capped at full width.
            lossFraction = hop.PacketLoss / (double)displaySettings.LostPacketPc;
          }
          else
          {
            lossFraction = 0;
          }
          var packetLossWidth = Math.Min(lossFraction * size.Width, size.Width);

          // The bar starts at minus the rounded radius to undo the translate, then shrinks 2.5 px
          // top and bottom; the stroke is inset 1 px further and kept at least 0.1 px in each
          // direction.
          var packetLossFill = new Rect(-Math.Round(latencyPointRadius), rowHeight * i, packetLossWidth, rowHeight);
          packetLossFill.Inflate(0, -2.5);
          canvas.FillRectangle(packetLossFill, AssistantProvider.QuoteDirectory(AddinLayout.previousFilter));

          packetLossFill.Inflate(-1, -1);
          var packetLossStroke = new Rect(packetLossFill.X, packetLossFill.Y, Math.Max(0.1, packetLossFill.Width), Math.Max(0.1, packetLossFill.Height));
          canvas.StrokeRectangle(packetLossStroke, AssistantProvider.QuoteDirectory(AddinLayout.managerList), 1);
        }

        if (displaySettings.DrawLineToShowMinMaxRange)
        {
          // A range needs both bounds and is skipped when both are zero; it draws end ticks of
          // cross height and a line between them.
          if (!float.IsNaN(hop.Minimum) &&
            !float.IsNaN(hop.Maximum) &&
            (hop.Minimum != 0 || hop.Maximum != 0))
          {
            var xMin = Math.Round(packetLossRightEdge * (hop.Minimum / maxLatency));
            rangeLinePositions.Add(new MoveTo(xMin, yOfs - latencyCrossSize));
            rangeLinePositions.Add(new LineTo(xMin, yOfs + latencyCrossSize));

            var xMax = Math.Round(packetLossRightEdge * (hop.Maximum / maxLatency));
            rangeLinePositions.Add(new MoveTo(xMax, yOfs - latencyCrossSize));
            rangeLinePositions.Add(new LineTo(xMax, yOfs + latencyCrossSize));

            rangeLinePositions.Add(new MoveTo(xMin, yOfs));
            rangeLinePositions.Add(new LineTo(xMax, yOfs));
          }
        }

        // Averages
        if (!float.IsNaN(hop.Average))
        {
          // Average positions are not rounded and are kept for the linking lines.
          var averageDotPos = new Point(
            packetLossRightEdge * (hop.Average / maxLatency),
            yOfs);
          avgPointPositions.Add(averageDotPos);

          canvas.DrawEllipse(
            averageDotPos.X - latencyPointRadius,
            averageDotPos.Y - latencyPointRadius,
            latencyPointDiameter,
            latencyPointDiameter,
            new Pen(AssistantProvider.QuoteDirectory(AddinLayout.parentSession), lineWidth),
            PaneAttribute.currentFilter);
        }

        // Last sample
        if (!float.IsNaN(hop.LastLatency))
        {
          // The last sample is an X one diameter across, centred on its latency.
          var x = packetLossRightEdge * (hop.LastLatency / maxLatency) - latencyPointRadius;
          var y1 = yOfs - latencyPointRadius;
          var x2 = x + latencyPointDiameter;
          var y2 = y1 + latencyPointDiameter;

          latencyLinePositions.Add(new MoveTo(x, y1));
          latencyLinePositions.Add(new LineTo(x2, y2));

          latencyLinePositions.Add(new MoveTo(x2, y1));
          latencyLinePositions.Add(new LineTo(x, y2));
        }
      }
      canvas.DrawPath(rangeLinePositions, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.fontSet), lineWidth), PaneAttribute.currentFilter);
      canvas.DrawPath(latencyLinePositions, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.wrapperCollection), lineWidth), PaneAttribute.currentFilter);

      // Links join consecutive entries that have averages; ClearDomain trims each end by the
      // radius so the lines stop at the circle edges.
      if (avgPointPositions.Count > 1)
      {
        var averageLinePositions = new List<PathOp>();
        for (int i = 0; i < avgPointPositions.Count - 1; ++i)
        {
          var p1 = avgPointPositions[i];
          var p2 = avgPointPositions[i + 1];

          double x, y;

          ClearDomain(p1.X, p1.Y, p2.X, p2.Y, latencyPointRadius, out x, out y);
          averageLinePositions.Add(new MoveTo(x, y));

          ClearDomain(p2.X, p2.Y, p1.X, p1.Y, latencyPointRadius, out x, out y);
          averageLinePositions.Add(new LineTo(x, y));
        }

        canvas.DrawPath(averageLinePositions, new Pen(AssistantProvider.QuoteDirectory(AddinLayout.parentSession), lineWidth), PaneAttribute.currentFilter);
      }

      canvas.RestoreState();
    }

    /// <summary>
    /// Draws the hop table: header row, one row per hop, a summary row when the final destination
    /// was reached, and the notes mini-graph.
    /// </summary>
    public void DeleteOptions(ICanvas canvas, Size size, TreeNodeConverter columnDefinitions, MethodTree columnStates)
    {
      var hops = connection.TestDeployment();

      var rowHeight = DisconnectImage();
      var cols = new List<XmlFileLayout>(); // Ordered Columns view list to display

      if (columnStates != null)
      {
        // Saved column states are used in index order, with hidden and negative-index columns
        // dropped. A state with no name match is skipped.
        foreach (ColumnDisplayState definition in from rhs in columnStates
                                                  where (!rhs.Hidden && rhs.Index >= 0)
                                                  orderby rhs.Index
                                                  select rhs)
        {
          // The first definition with a matching name wins.
          PageQueue col = (from rhs in columnDefinitions
                           where rhs.Name == definition.ColDefName
                           select rhs).FirstOrDefault();
          if (col == null)
          {
            continue;
          }
          cols.Add(new XmlFileLayout { Definition = col, DisplayState = definition });
        } // foreach ColDef
      }
      else
      {
        // Generate defaults
        List<PageQueue> normalizedWidths = (from rhs in columnDefinitions where rhs.Visible select rhs).ToList();


        // Defaults take every visible definition in order, at its PublishAssembly width.
        for (int i__ = 0; i__ < normalizedWidths.Count; i__++)
        {
          PageQueue col = normalizedWidths[i__];
          cols.Add(new XmlFileLayout
          {
            Definition = col,
            DisplayState = new ColumnDisplayState() { ColDefName = col.Name, Index = i__, Width = col.PublishAssembly }
          });
        }

        // Leftover width is shared equally by columns with SizeAbility above 0. Example: width 800
        // and defaults of 100, 200 and 150 leave 350, so two sizeable columns get 175 each. A
        // negative leftover shrinks them instead.
        var widthToFit = size.Width - cols.Sum(c => c.DisplayState.Width);
        var visibleColCount = cols.Count(c => c.Definition.SizeAbility > 0);
        var widthPerCol = widthToFit / visibleColCount;

        foreach (var xmlFileLayout in cols.Where(c => c.Definition.SizeAbility > 0))
        {
          xmlFileLayout.DisplayState.Width += widthPerCol;
        }
      }

      // Screenshot frame outline
      SaveMethod(canvas, new Size(size.Width, rowHeight), cols);


      // Row i is drawn at (i + 1) × rowHeight because row 0 is the header.
      for (int i = 0; i < hops.Count; ++i)
      {
        canvas.SaveState();
        canvas.Translate(0, (i + 1) * rowHeight);
        BatchBuildRegistry(canvas, new Size(size.Width, rowHeight), i, hops.Count);
        canvas.RestoreState();
      }

      double xOfs = 0;

      foreach (var col in cols)
      {
        canvas.SaveState();
        try
        {
          var colSize = new Size(col.DisplayState.Width, rowHeight);

          canvas.Translate(xOfs, 0);
          // Each column's top cell is drawn by ChangeAssembly in a frame translated to the
          // column's X offset and given the route-wide maximum latency.
          ChangeAssembly(canvas, colSize, col, connection.MaxRouteLatency);
        }
        finally
        {
          canvas.RestoreState();
        }

        xOfs += col.DisplayState.Width;
      }

      XmlFileLayout notesCol = null;
      double notesX = 0;
      // rows
      {
        for (int i = 0; i < hops.Count; ++i)
        {
          xOfs = 0;
          foreach (var col in cols)
          {
            // Notes cells are skipped in every row; only the column's position is recorded for the
            // mini-graph drawn after all rows.
            if (col.Definition.Name == Config.NotesKey)
            {
              notesCol = col;
              notesX = xOfs;
            }
            else
            {
              canvas.SaveState();
              try
              {
                var colSize = new Size(col.DisplayState.Width, rowHeight);

                canvas.Translate(xOfs, (i + 1) * rowHeight);

                // The SamplePacketLossKey column is inset 3 px and gets a coloured indicator
                // behind its text.
                if (col.Definition.Name == Config.SamplePacketLossKey)
                {
                  canvas.Translate(
                    3, 0);
                  colSize.Width = colSize.Width - 3;

                  // No indicator is drawn for a negative average, an empty host, or zero packets.
                  if (hops[i].Average < 0)
                  {
                    // No packets recorded yet.
                  }
                  else if (hops[i].Host.IsEmpty())
                  {
                    // Cannot draw indicator for skipped hops.
                  }
                  else
                  {
                    if (hops[i].TotalPacketCount > 0)
                    {
                      var hopLatency = hops[i].Average;
                      Color indicatorColor;
                      // Colour by average latency: below warn, below critical, or the third
                      // colour, matching the header legend boxes.
                      if (hopLatency < displaySettings.LatencyLevelWarn)
                      {
                        indicatorColor = AssistantProvider.QuoteDirectory(AddinLayout.currentFilter);
                      }
                      else
                      if (hopLatency < displaySettings.LatencyLevelCritical)
                      {
                        indicatorColor = AssistantProvider.QuoteDirectory(AddinLayout.logMap);
                      }
                      else
                      {
                        indicatorColor = AssistantProvider.QuoteDirectory(AddinLayout.idToken);
                      }

                      // A number no wider than "0" fits one circle; wider numbers stretch it into
                      // a pill of two circles joined by a rectangle. Example: "0" at 7 px and "12"
                      // at 14 px stretch it by 7 px.
                      var indicatorMarkerXInset = canvas.MeasureText("0", im).Width;
                      var hopNumberWidth = canvas.MeasureText(hops[i].Hop.ToString(), im).Width;

                      canvas.DrawEllipse(new Rect(0, 1,
                                             rowHeight - 2, rowHeight - 2), null, new SolidBrush(indicatorColor));

                      if (hopNumberWidth > indicatorMarkerXInset)
                      {
                        canvas.DrawRectangle(
                          new Rect((rowHeight - 2) / 2, 1, hopNumberWidth - indicatorMarkerXInset, rowHeight - 2),
                          null, new SolidBrush(indicatorColor));
                        canvas.DrawEllipse(new Rect(hopNumberWidth - indicatorMarkerXInset, 1, rowHeight - 2, rowHeight - 2), null, new SolidBrush(indicatorColor));
                      }
                    }
                  }
                }

                SearchAssistant(canvas, colSize, hops[i], col);
              }
              finally
              {
                canvas.RestoreState();
              }
            }

            xOfs += col.DisplayState.Width;
          }
        }
        if (connection.FinalDestinationReached)
        {
          canvas.SaveState();
          try
          {
            // The summary row sits below the last hop row, shifted 1 px down and 1 px shorter, so
            // the last row's bottom line stays visible.
            canvas.Translate(0, (hops.Count + 1) * rowHeight + 1);

            var finalHop = hops.Last();
            SortAction(canvas, new Size(size.Width, rowHeight - 1), finalHop, cols);
          }
          finally
          {
            canvas.RestoreState();
          }
        }
        if (notesCol != null)
        {
          canvas.SaveState();
          try
          {
            // The notes mini-graph spans all hop rows, starting just under the header row.
            canvas.Translate(notesX, rowHeight);
            var notesColSize = new Size(notesCol.DisplayState.Width, rowHeight * hops.Count);

            ToggleDeployment(canvas, notesColSize, hops, rowHeight, connection.MaxRouteLatency, connection.ZeroSamplesInSet);
          }
          finally
          {
            canvas.RestoreState();
          }
        }
      }
    }
  } // end of class CommandSite
} // end of namespace CoreLib
