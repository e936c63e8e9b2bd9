/*
 * Draws timestamped samples on a UserControl. CPU and memory lines share a fixed 0–100% left
 * scale, and download and upload lines share a right scale whose top is the peak speed. Redraw is
 * the entry point: it stores the points so a width change can draw them again, and a flag makes
 * any SizeChanged or nested Redraw during drawing return at once. Each pass rebuilds the axis
 * canvas, then clears and refills the four polylines, with the newest sample at the right edge of
 * a fixed history window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Windows.Foundation;

namespace FenleNo.Components;

/// <summary>
/// Draws the persisted resource history as a line graph (Task Manager style).
/// Axes are open — no enclosing rectangle, so the colored lines read clearly.
/// </summary>
public sealed partial class PerformanceChart : UserControl
{
    /// <summary>
    /// Spacing of the vertical time gridlines. For example, a 120-second window gets lines at 0,
    /// 30, 60, 90 and 120 seconds ago.
    /// </summary>
    private const int TickIntervalSeconds = 30;

    /// <summary>
    /// The last points passed to Redraw, drawn again on resize. It starts empty, so a resize before
    /// any data shows the empty text.
    /// </summary>
    private IReadOnlyList<PerformanceHistoryPoint> _points = Array.Empty<PerformanceHistoryPoint>();
    private bool _isRedrawing;
    private double _lastWidth;

    public PerformanceChart()
    {
        this.InitializeComponent();
    }

    private void Root_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (_isRedrawing)
        {
            return;
        }

        // Ignores sub-pixel width changes. Height is not compared, so a height-only change never
        // redraws from here.
        if (Math.Abs(e.NewSize.Width - _lastWidth) < 1)
        {
            return;
        }

        _lastWidth = e.NewSize.Width;
        Redraw(_points);
    }

    public void Redraw(IReadOnlyList<PerformanceHistoryPoint> points)
    {
        if (_isRedrawing)
        {
            return;
        }

        _isRedrawing = true;
        try
        {
            RedrawCore(points);
        }
        finally
        {
            _isRedrawing = false;
        }
    }

    private void RedrawCore(IReadOnlyList<PerformanceHistoryPoint> points)
    {
        // Stored before the size check, so points that arrive while the control has no size are
        // drawn on a later resize.
        _points = points;

        Thickness padding = PlotArea.Margin;
        double width = Root.ActualWidth - padding.Left - padding.Right;
        double height = Root.ActualHeight - padding.Top - padding.Bottom;

        // A line needs at least two samples and a plot area with a positive size.
        if (points.Count < 2 || width <= 0 || height <= 0)
        {
            EmptyText.Visibility = Visibility.Visible;
            PlotArea.Visibility = Visibility.Collapsed;
            return;
        }

        EmptyText.Visibility = Visibility.Collapsed;
        PlotArea.Visibility = Visibility.Visible;

        DateTime newest = points[points.Count - 1].Timestamp;
        double windowSeconds = SystemStatusViewModel.HistoryWindow.TotalSeconds;
        // The scale top is the largest download or upload speed in MB/s, plus 20% headroom, with a
        // floor of 1. A 5 MB/s peak gives 6; all-zero traffic gives 1.
        double peak = Math.Max(points.SelectMany(p => new[] { p.DownloadSpeed, p.UploadSpeed }).DefaultIfEmpty(0).Max() / (1024.0 * 1024.0) * 1.2, 1);

        DrawAxes(width, height, newest, windowSeconds, peak);

        CpuLine.Points.Clear();
        MemoryLine.Points.Clear();
        DownloadLine.Points.Clear();
        UploadLine.Points.Clear();

        foreach (PerformanceHistoryPoint point in points)
        {
            double x = Plot(point, width, newest, windowSeconds);
            // Samples older than the window map to negative x and are dropped, so the lines start
            // at the left edge.
            if (x < 0)
            {
                continue;
            }

            CpuLine.Points.Add(new Point(x, PercentY(point.CpuUsage, height)));
            MemoryLine.Points.Add(new Point(x, PercentY(point.MemoryUsagePercent, height)));
            DownloadLine.Points.Add(new Point(x, SpeedY(point.DownloadSpeed, height, peak)));
            UploadLine.Points.Add(new Point(x, SpeedY(point.UploadSpeed, height, peak)));
        }
    }

    /// <summary>Newest sample pinned to the right edge; older ones slide left.</summary>
    private static double Plot(PerformanceHistoryPoint point, double width, DateTime newest, double windowSeconds)
    {
        // With a 60-second window and width 300, a sample 15 s older than the newest lands at 300
        // × (1 − 0.25) = 225.
        return width * (1 - (newest - point.Timestamp).TotalSeconds / windowSeconds);
    }

    private static double PercentY(double percent, double height)
    {
        // Canvas y grows downward, so 100% maps to 0 and 0% maps to height. Out-of-range values
        // are clamped.
        return height * (1 - (Math.Clamp(percent, 0, 100) / 100));
    }

    private static double SpeedY(long bytesPerSecond, double height, double peakMBps)
    {
        double megabytesPerSecond = bytesPerSecond / (1024.0 * 1024.0);
        // The speed becomes a percentage of the peak and then a y position. Speeds above the peak
        // are clamped to the top edge.
        return height * (1 - (Math.Clamp(megabytesPerSecond / peakMBps * 100, 0, 100) / 100));
    }

    private void DrawAxes(double width, double height, DateTime newest, double windowSeconds, double peakMBps)
    {
        AxisArea.Children.Clear();

        Brush stroke = (Brush)Application.Current.Resources["CDOutlineVariantBrush"];
        Brush muted = (Brush)Application.Current.Resources["CDOnSurfaceMutedBrush"];

        // Percent ticks down the left, throughput ticks up the right.
        for (int percent = 0; percent <= 100; percent += 25)
        {
            double y = height * (1 - (percent / 100.0));
            AxisArea.Children.Add(Rule(0, y, width, y, stroke, dashed: false));
            AddTick($"{percent}%", muted, right: false, y, width);
            // The right-hand label shows the speed at this gridline's fraction of the peak,
            // converted back to bytes per second for formatting.
            AddTick(FenleNo.Core.Models.ByteFormatter.FormatSpeed((long)(peakMBps * percent / 100.0 * 1024 * 1024)), muted, right: true, y, width);
        }

        for (double secondsAgo = 0; secondsAgo <= windowSeconds; secondsAgo += TickIntervalSeconds)
        {
            double x = width * (1 - (secondsAgo / windowSeconds));
            if (x < 0)
            {
                break;
            }

            AxisArea.Children.Add(Rule(x, 0, x, height, stroke, dashed: true));

            TextBlock label = Text(newest.AddSeconds(-secondsAgo).ToString("HH:mm:ss"), muted);
            // Centred under the gridline, using the size measured in Text.
            Canvas.SetLeft(label, x - (label.DesiredSize.Width / 2));
            Canvas.SetTop(label, height + 6);
            AxisArea.Children.Add(label);
        }
    }

    private static Line Rule(double x1, double y1, double x2, double y2, Brush stroke, bool dashed)
    {
        Line line = new() { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = stroke, StrokeThickness = 1, Opacity = dashed ? 0.45 : 0.3 };
        if (dashed)
        {
            line.StrokeDashArray = [4, 4];
        }

        return line;
    }

    private static TextBlock Text(string content, Brush brush)
    {
        TextBlock text = new() { Text = content, FontSize = 10, Foreground = brush };
        // Raw view keeps these labels out of the control and content views of the accessibility
        // tree.
        AutomationProperties.SetAccessibilityView(text, AccessibilityView.Raw);
        // Measuring with unlimited space fills DesiredSize before layout, so callers can offset
        // the label by its size right away.
        text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return text;
    }

    private void AddTick(string content, Brush brush, bool right, double y, double width)
    {
        TextBlock text = Text(content, brush);
        // Right labels sit 8 px past the plot edge. Left labels end 8 px before x = 0.
        Canvas.SetLeft(text, right ? width + 8 : -text.DesiredSize.Width - 8);
        Canvas.SetTop(text, y - (text.DesiredSize.Height / 2));
        AxisArea.Children.Add(text);
    }
}
