/*
 * Measures the download speed of one file and shows live statistics and a throughput chart. When
 * the dialog loads, it finds the cloud API whose path is the longest prefix of the file's path and
 * reads that cloud's config. A run writes a modified copy of that config so the daemon resolves
 * the chosen kind of link, then streams the URL through DownloadSpeedTester. Progress is posted
 * back to the UI thread, where the stats and chart are redrawn. On close, any running test is
 * cancelled and the config is written back if a run changed it.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace FenleNo.Dialogs;

public sealed partial class SpeedTestDialog : ContentDialog
{
    private readonly GrpcClientService _grpc;
    private readonly BackendService _backend;
    private readonly string _path;

    private string _cloudName = "";
    private string _cloudUser = "";
    private CloudAPIConfig? _originalConfig;
    /// <summary>
    /// Set only after a modified config was written successfully. It is cleared when the restore is
    /// queued, so the original config is written back at most once.
    /// </summary>
    private bool _configTouched;
    private bool _providerSupportsDirect;

    private CancellationTokenSource? _cts;
    private bool _running;
    /// <summary>
    /// Latest sample series, kept so a canvas resize can redraw the chart without waiting for new
    /// progress.
    /// </summary>
    private IReadOnlyList<double> _lastHistory = Array.Empty<double>();

    public SpeedTestDialog(XamlRoot xamlRoot, GrpcClientService grpc, BackendService backend, FileItem file)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;

        Title = Loc.T("Spd_Title");
        _grpc = grpc;
        _backend = backend;
        _path = file.Path;

        FileNameText.Text = file.Name;
        FileSizeText.Text = file.Size > 0 ? ByteFormatter.Format(file.Size) : "";

        // Start stays disabled and Direct stays off until LoadConfigAsync has found the cloud and
        // its config; proxy over HTTPS is the default.
        SourceDirectRadio.IsEnabled = false;
        SourceProxyRadio.IsChecked = true;
        SchemeHttpsRadio.IsChecked = true;
        StartStopButton.IsEnabled = false;

        Loaded += async (_, _) => await LoadConfigAsync();
        // The config is not restored after each run, only here, so a changed setting stays in
        // effect while the dialog is open.
        Closed += (_, _) =>
        {
            _cts?.Cancel();
            RestoreConfigFireAndForget();
        };
    }

    // -- config handling ---------------------------------------------------

    private async Task LoadConfigAsync()
    {
        var apis = await _grpc.GetAllCloudApisAsync();
        // Ordinal longest-prefix match: with API paths "/a" and "/a/b", the file "/a/b/c.mp4"
        // picks "/a/b". Empty paths are skipped because they would prefix every file.
        var api = apis
            .Where(c => !string.IsNullOrEmpty(c.Path) && _path.StartsWith(c.Path, StringComparison.Ordinal))
            .OrderByDescending(c => c.Path.Length)
            .FirstOrDefault();
        if (api == null)
        {
            ShowError(Loc.T("Spd_CloudUnknown"));
            return;
        }
        _cloudName = api.CloudName;
        _cloudUser = api.UserName;

        var config = await _grpc.GetCloudApiConfigAsync(_cloudName, _cloudUser);
        if (config == null)
        {
            ShowError(Loc.T("Spd_ResolveFailed"));
            return;
        }
        _originalConfig = config;
        // Direct download counts as supported only when the field is present and true.
        _providerSupportsDirect = config.HasSupportDirectDownloadUrl && config.SupportDirectDownloadUrl;

        SourceDirectRadio.IsEnabled = _providerSupportsDirect;
        if (_providerSupportsDirect)
        {
            SourceDirectRadio.IsChecked = true;
        }
        else
        {
            NoDirectText.Visibility = Visibility.Visible;
        }

        // Prefill the scheme choice from the user's current setting.
        bool current = config.HasUseHttpDownload && config.UseHttpDownload;
        // An absent UseHttpDownload field counts as false, so HTTPS is preselected.
        SchemeHttpRadio.IsChecked = current;
        SchemeHttpsRadio.IsChecked = !current;

        StartStopButton.IsEnabled = true;
    }

    private void ShowError(string message)
    {
        ErrorBar.Message = message;
        ErrorBar.IsOpen = true;
    }

    /// <summary>
    /// Restores the original config without waiting for the RPC to finish.
    /// </summary>
    private void RestoreConfigFireAndForget()
    {
        // Nothing to undo if no run wrote a config.
        if (!_configTouched || _originalConfig == null) return;
        // Copies the values into locals so the background task does not read fields that may
        // change later.
        string name = _cloudName, user = _cloudUser;
        CloudAPIConfig original = _originalConfig;
        _configTouched = false;
        _ = Task.Run(() => _grpc.SetCloudApiConfigAsync(name, user, original));
    }

    // -- run ---------------------------------------------------------------

    private void StartStop_Click(object sender, RoutedEventArgs e)
    {
        // One button toggles the run. Cancelling lets RunAsync reach its finally block, which
        // resets the button.
        if (_running)
        {
            _cts?.Cancel();
        }
        else
        {
            _ = RunAsync();
        }
    }

    private void SetRunning(bool running)
    {
        _running = running;
        string label = Loc.T(running ? "Spd_Stop" : "Spd_Start");
        StartStopButton.Content = label;
        AutomationProperties.SetName(StartStopButton, label);
        // Direct stays disabled after a run when the provider lacks support.
        SourceDirectRadio.IsEnabled = !running && _providerSupportsDirect;
        SourceProxyRadio.IsEnabled = !running;
        SchemeHttpRadio.IsEnabled = !running;
        SchemeHttpsRadio.IsEnabled = !running;
    }

    private async Task RunAsync()
    {
        // Without the loaded config there is nothing to clone, for example if loading failed.
        if (_originalConfig == null) return;

        ErrorBar.IsOpen = false;
        NoticeText.Visibility = Visibility.Collapsed;
        SetRunning(true);

        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        try
        {
            bool wantDirect = SourceDirectRadio.IsChecked == true;
            bool useHttps = SchemeHttpsRadio.IsChecked == true;

            // Temporarily switch the user's config so the daemon's resolver
            // yields the link we want to measure.
            var next = _originalConfig.Clone();
            next.UseHttpDownload = !useHttps;
            // Direct links are forced on when measuring direct; otherwise the original setting is
            // kept, and an absent field counts as false.
            next.SupportDirectLink = wantDirect || (_originalConfig.HasSupportDirectLink && _originalConfig.SupportDirectLink);

            // The config must be written before the URL is resolved, because the resolver reads
            // it.
            var (configOk, _) = await _grpc.SetCloudApiConfigAsync(_cloudName, _cloudUser, next, ct);
            if (!configOk)
            {
                ShowError(Loc.T("Spd_ConfigFailed"));
                return;
            }
            _configTouched = true;

            var info = await _grpc.GetDownloadUrlInfoAsync(_path, ct, getDirectUrl: wantDirect);
            if (info == null)
            {
                ShowError(Loc.T("Spd_ResolveFailed"));
                return;
            }

            string url;
            IReadOnlyDictionary<string, string>? headers = null;
            string? userAgent = null;

            if (wantDirect)
            {
                if (string.IsNullOrEmpty(info.DirectUrl))
                {
                    ShowError(Loc.T("Spd_DirectNeedsRole"));
                    return;
                }
                // WithScheme may leave the URL's scheme unchanged; the IsHttps check below shows a
                // notice when the requested scheme did not take effect.
                url = DownloadSpeedTester.WithScheme(info.DirectUrl, useHttps);
                headers = info.AdditionalHeaders;
                userAgent = info.UserAgent;
                if (DownloadSpeedTester.IsHttps(url) != useHttps)
                {
                    NoticeText.Text = Loc.T("Spd_SchemeNotApplied");
                    NoticeText.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(info.UrlPathTemplate))
                {
                    ShowError(Loc.T("Spd_ResolveFailed"));
                    return;
                }
                // BackendService picks the scheme from the user's current config,
                // which we just changed.
                url = _backend.ResolveHttpUrl(info.UrlPathTemplate);
            }

            UrlText.Text = url;
            UrlText.Visibility = Visibility.Visible;

            // The dispatcher queue is captured here so each progress update is queued onto the UI
            // thread for Render.
            var dq = DispatcherQueue;
            await DownloadSpeedTester.RunAsync(url, headers, userAgent, p => dq.TryEnqueue(() => Render(p)), ct);
        }
        finally
        {
            // This runs on every exit, including the early returns and cancellation, so the button
            // and radios always come back.
            _cts?.Dispose();
            _cts = null;
            SetRunning(false);
        }
    }

    private void Render(DownloadSpeedTester.Progress p)
    {
        // A zero instant rate shows a dash once the test has finished; before that, the previous
        // value stays on screen.
        InstantRateText.Text = p.InstantBytesPerSecond > 0
            ? ByteFormatter.FormatSpeed(p.InstantBytesPerSecond) : (p.Finished ? "—" : InstantRateText.Text);
        InstantMbpsText.Text = string.Format(Loc.T("Spd_MbpsValue"), DownloadSpeedTester.FormatMbps(p.InstantBytesPerSecond));
        AverageText.Text = ByteFormatter.FormatSpeed(p.AverageBytesPerSecond);
        FloorText.Text = $"{ByteFormatter.FormatSpeed(p.P5BytesPerSecond)} / {ByteFormatter.FormatSpeed(p.MinBytesPerSecond)}";
        // DipFraction is a ratio, shown as a whole percent: 0.12 gives "12%".
        DipsText.Text = $"{p.DipFraction * 100:0}%";
        CpuText.Text = string.Format(Loc.T("Spd_CpuValue"), $"{p.CpuPercent:0}", $"{p.CpuPercentOfDevice:0}");
        DownloadedText.Text = ByteFormatter.Format(p.TotalBytes);
        // ElapsedMs 2340 gives "2.3s".
        ElapsedText.Text = $"{p.ElapsedMs / 1000.0:0.0}s";

        if (!string.IsNullOrEmpty(p.Error)) ShowError(p.Error!);
        _lastHistory = p.History;
        RedrawChart();
    }

    // -- chart -------------------------------------------------------------

    private void ChartCanvas_SizeChanged(object sender, SizeChangedEventArgs e) => RedrawChart();

    private void RedrawChart()
    {
        double w = ChartCanvas.ActualWidth;
        double h = ChartCanvas.ActualHeight;
        // Skips drawing before layout has given the canvas a usable size; SizeChanged calls this
        // again later.
        if (w < 2 || h < 2) return;

        // Leave a one-pixel inset so the line's stroke isn't clipped at the
        // bottom edge. Everything below draws 0…max in that box.
        double baselineY = h - 1;
        ChartBaseline.X1 = 0; ChartBaseline.Y1 = baselineY;
        ChartBaseline.X2 = w; ChartBaseline.Y2 = baselineY;

        ChartLine.Points.Clear();

        var series = _lastHistory;
        // A line needs two points, and stepX below divides by Count - 1.
        if (series.Count < 2)
        {
            ChartMeanLine.Visibility = Visibility.Collapsed;
            return;
        }

        double max = series.Max();
        // A zero maximum would divide by zero when scaling, so the chart shows only the baseline.
        if (max <= 0) { ChartMeanLine.Visibility = Visibility.Collapsed; return; }

        // Draw the overall average as a guide across the whole plot area
        // so "above/below mean" reads at a glance.
        double mean = series.Average();
        if (mean > 0)
        {
            // Values scale linearly from the baseline (zero) to the top (max). With h = 101,
            // baselineY = 100, max = 10 and mean = 4, the line sits at y = 100 - 40 = 60.
            double mY = baselineY - (mean / max) * baselineY;
            ChartMeanLine.X1 = 0; ChartMeanLine.Y1 = mY;
            ChartMeanLine.X2 = w; ChartMeanLine.Y2 = mY;
            ChartMeanLine.Visibility = Visibility.Visible;
        }

        // Samples are spread evenly across the full width: w = 300 with 4 samples gives x = 0,
        // 100, 200, 300.
        double stepX = w / (series.Count - 1);
        for (int i = 0; i < series.Count; i++)
        {
            double x = stepX * i;
            double y = baselineY - (series[i] / max) * baselineY;
            ChartLine.Points.Add(new Point(x, y));
        }
    }
}
