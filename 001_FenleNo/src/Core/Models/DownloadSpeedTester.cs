using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;

namespace FenleNo.Core.Models;

/// <summary>
/// Pulls a URL into memory and reports how fast, and how steadily, the bytes arrive.
/// The bytes are discarded: only the rate matters.
/// </summary>
public static class DownloadSpeedTester
{
    /// <summary>One progress sample, as the tester reports it.</summary>
    public sealed class Progress
    {
        public long TotalBytes;
        public long ElapsedMs;
        public double InstantBytesPerSecond;
        public double AverageBytesPerSecond;

        /// <summary>
        /// The slowest recent stretch, after a start-up that always reads slow.
        /// </summary>
        public double MinBytesPerSecond;

        /// <summary>The 5th percentile of the recent stretches. Unlike MIN it ignores a single stall.</summary>
        public double P5BytesPerSecond;

        /// <summary>The fraction of stretches falling below half the average - how often the rate drops.</summary>
        public double DipFraction;

        /// <summary>
        /// The recent stretches, in bytes per second, oldest first.
        /// </summary>
        public IReadOnlyList<double> History = System.Array.Empty<double>();

        /// <summary>
        /// CPU the downloader's process spent during the last stretch, as a percentage of one core.
        /// </summary>
        public double CpuPercent;

        /// <summary>
        /// CpuPercent spread over all logical cores, so 150% on a 4-core device reads 37.5.
        /// </summary>
        public double CpuPercentOfDevice;

        public int HttpStatus;
        public bool Finished;
        public string Error;
    }

    /// <summary>
    /// Only the first Chunk bytes of the rented buffer are read into, since the pool may hand back
    /// a larger array.
    /// </summary>
    private const int Chunk = 256 * 1024;
    private const long EmitIntervalMs = 400;

    /// <summary>
    /// Enough readings for the dip statistics to mean something: roughly 150 x 0.4s,
    /// a minute.
    /// </summary>
    private const int MaxHistory = 150;

    /// <summary>
    /// About 1.2 s of samples at the 400 ms interval, left out of the floor statistics.
    /// </summary>
    private const int RampUpSamples = 3;

    /// <summary>
    /// One client for every probe, so a test does not create its own handler.
    /// </summary>
    private static readonly HttpClient Http = new(new HttpClientHandler())
    {
        Timeout = System.Threading.Timeout.InfiniteTimeSpan,
    };

    /// <summary>
    /// Downloads <paramref name="url"/> until it ends or <paramref name="ct"/> fires.
    /// </summary>
    /// <param name="headers">Extra request headers.</param>
    /// <param name="userAgent">The User-Agent to send, if any.</param>
    public static async Task RunAsync(
        string url,
        IReadOnlyDictionary<string, string>? headers,
        string? userAgent,
        Action<Progress> onProgress,
        CancellationToken ct)
    {
        var clock = Stopwatch.StartNew();
        long total = 0;
        var history = new List<double>(MaxHistory);

        // A running window, because the instant rate is what would collapse and the
        // reader needs to see the collapse rather than a stream averaged into calm.
        long windowBytes = 0;
        // Starting at zero makes the first window include the request and header wait, which is
        // part of why early samples read slow.
        var windowStart = TimeSpan.Zero;
        var lastEmit = TimeSpan.Zero;
        int status = 0;

        // Our own CPU, so a slow start can be told from a slow link.
        var process = Process.GetCurrentProcess();
        // TotalProcessorTime is cumulative for the process, so only the difference between
        // readings means anything.
        var lastCpu = process.TotalProcessorTime;
        int cores = Math.Max(1, Environment.ProcessorCount);

        var buffer = ArrayPool<byte>.Shared.Rent(Chunk);
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (headers != null)
                foreach (var (name, value) in headers)
                    request.Headers.TryAddWithoutValidation(name, value);
            if (!string.IsNullOrWhiteSpace(userAgent))
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);

            // ResponseHeadersRead returns before the body arrives, so the loop times the bytes as
            // they stream in rather than after buffering them.
            using var response = await Http.SendAsync(
                request, HttpCompletionOption.ResponseHeadersRead, ct);

            status = (int)response.StatusCode;
            // A failed status is reported once as finished and no body is read.
            if (!response.IsSuccessStatusCode)
            {
                onProgress(new Progress
                {
                    ElapsedMs = clock.ElapsedMilliseconds,
                    HttpStatus = status,
                    Finished = true,
                    Error = $"HTTP {status}",
                });
                return;
            }

            Stream stream = await response.Content.ReadAsStreamAsync(ct);
            try
            {
                while (true)
                {
                    // Cancellation ends in the OperationCanceledException catch, with no final
                    // report.
                    var read = await stream.ReadAsync(buffer.AsMemory(0, Chunk), ct);
                    if (read <= 0) break;

                    total += read;
                    windowBytes += read;

                    var now = clock.Elapsed;
                    // Reads between emits only add to the window, so every sample spans at least
                    // 400 ms.
                    if ((now - lastEmit).TotalMilliseconds >= EmitIntervalMs)
                    {
                        var windowSeconds = (now - windowStart).TotalSeconds;
                        var instant = windowSeconds > 0 ? windowBytes / windowSeconds : 0;
                        history.Add(instant);
                        if (history.Count > MaxHistory) history.RemoveAt(0);

                        var elapsed = now.TotalSeconds;
                        var average = elapsed > 0 ? total / elapsed : 0;

                        // Refresh drops cached process data so the CPU reading is current.
                        process.Refresh();
                        var cpuTime = process.TotalProcessorTime;
                        // For example, 0.2 s of CPU over a 0.4 s window gives 50%; several busy
                        // threads can push this above 100.
                        var cpuPercent = windowSeconds > 0
                            ? (cpuTime - lastCpu).TotalSeconds / windowSeconds * 100.0
                            : 0;
                        lastCpu = cpuTime;

                        var (min, p5, dip) = FloorStats(history, average);
                        // History is copied so the caller can keep it while the list keeps
                        // changing.
                        onProgress(new Progress
                        {
                            TotalBytes = total,
                            ElapsedMs = (long)now.TotalMilliseconds,
                            InstantBytesPerSecond = instant,
                            AverageBytesPerSecond = average,
                            History = history.ToList(),
                            MinBytesPerSecond = min,
                            P5BytesPerSecond = p5,
                            DipFraction = dip,
                            CpuPercent = cpuPercent,
                            CpuPercentOfDevice = cpuPercent / cores,
                            HttpStatus = status,
                        });

                        windowBytes = 0;
                        windowStart = now;
                        lastEmit = now;
                    }
                }

                // The final report leaves the instant rate and CPU at zero, and bytes read since
                // the last emit count in the total but add no history sample.
                var end = clock.Elapsed;
                var elapsedSeconds = end.TotalSeconds;
                var averageRate = elapsedSeconds > 0 ? total / elapsedSeconds : 0;
                var (minRate, p5Rate, dipFraction) = FloorStats(history, averageRate);

                onProgress(new Progress
                {
                    TotalBytes = total,
                    ElapsedMs = (long)end.TotalMilliseconds,
                    AverageBytesPerSecond = averageRate,
                    History = history.ToList(),
                    MinBytesPerSecond = minRate,
                    P5BytesPerSecond = p5Rate,
                    DipFraction = dipFraction,
                    HttpStatus = status,
                    Finished = true,
                });
            }
            finally
            {
                if (stream != null)
                {
                    await stream.DisposeAsync();
                }
            }
        }
        catch (OperationCanceledException) { return; }
        catch (Exception error)
        {
            // Any other failure still reports as finished, keeping the bytes and history gathered
            // so far.
            onProgress(new Progress
            {
                TotalBytes = total,
                ElapsedMs = clock.ElapsedMilliseconds,
                History = history.ToList(),
                HttpStatus = status,
                Finished = true,
                Error = error.Message,
            });
            return;
        }
        finally { ArrayPool<byte>.Shared.Return(buffer); }
    }

    private static (double Min, double P5, double DipFraction) FloorStats(List<double> history, double average)
    {
        // With three samples or fewer, every statistic is zero.
        var settled = history.Skip(RampUpSamples).ToList();
        if (settled.Count == 0)
            return (0, 0, 0);

        settled.Sort();
        double min = settled[0];

        // With 100 samples the index is 99*5/100 = 4, the 5th slowest; below 21 samples it lands
        // on 0 and equals the minimum.
        int p5Index = Math.Clamp((settled.Count - 1) * 5 / 100, 0, settled.Count - 1);
        double p5 = settled[p5Index];

        // A zero average counts no dips rather than comparing against zero.
        int dips = average > 0
            ? settled.Count(v => v < average * 0.5)
            : 0;

        return (min, p5, (double)dips / settled.Count);
    }

    // HTTPS at port 80, or HTTP at 443, is a mistake you can only make once and regret often.
    public static bool CanSwitchScheme(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var parsed)) return false;
        if (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps) return false;
        // Only the default ports can be swapped, because a port like 8080 has no counterpart under
        // the other scheme.
        return parsed.IsDefaultPort || parsed.Port is 80 or 443;
    }

    public static string WithScheme(string url, bool https)
    {
        if (!CanSwitchScheme(url)) return url;
        var uri = new Uri(url);
        var scheme = https ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
        // Same scheme returns the input untouched, not a normalized copy.
        if (string.Equals(uri.Scheme, scheme, StringComparison.OrdinalIgnoreCase)) return url;

        return new UriBuilder(uri) { Scheme = scheme, Port = -1 }.Uri.ToString();
    }

    public static bool IsHttps(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Decimal megabits: 1,250,000 B/s prints "10.0 Mbps", with '.' as the separator whatever the
    /// culture.
    /// </summary>
    public static string FormatMbps(double bytesPerSecond) =>
        string.Format(CultureInfo.InvariantCulture, "{0:0.0} Mbps", bytesPerSecond * 8 / 1_000_000);
}
