using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live.Asr;

/// <summary>
/// The ggml weights offered for live transcription. Each is fixed by sha256 and byte
/// size, so a model that downloads and verifies is the file that was expected.
/// </summary>
public sealed class WhisperModelStore
{
    /// <summary>
    /// This must match a catalogue id, or Find returns null.
    /// </summary>
    public const string DefaultModelId = "base";

    /// <summary>
    /// Bytes must be exact. IsDownloaded trusts a matching size alone, and VerifyAsync rejects any
    /// other length.
    /// </summary>
    public static readonly IReadOnlyList<WhisperModel> Catalogue =
    [
        new("tiny", "ggml-tiny.bin", 77691713L,
            "be07e048e1e599ad46341c8d2a135645097a538221678b7acdd1b1919c6e1b21", "Live_ModelQuality_Tiny"),
        new("base", "ggml-base.bin", 147951465L,
            "60ed5bc3dd14eea856493d334349b405782ddcaf0028d4b5df4088345fba2efe", "Live_ModelQuality_Base"),
        new("small", "ggml-small.bin", 487601967L,
            "1be3a9b2063867b937e64e2ec7483364a79917e157fa98c5d94b5c1fffea987b", "Live_ModelQuality_Small"),
        new("medium", "ggml-medium.bin", 1533763059L,
            "6c14d5adee5f86394037b4e4e8b59f1673b6cee10e3cf0b11bbdbee79c156208", "Live_ModelQuality_Medium"),
        new("turbo", "ggml-large-v3-turbo-q5_0.bin", 574041195L,
            "394221709cd5ad1f40c46e6031ca61bce88931e6e088c188294c6d5a55ffa7e2", "Live_ModelQuality_Turbo"),
    ];

    /// <summary>Tried in order. Every source but the last is held to the bandwidth
    /// floor below.</summary>
    private static readonly string[] Sources =
    [
        "https://hf-mirror.com/ggerganov/whisper.cpp/resolve/main/",
        "https://huggingface.co/ggerganov/whisper.cpp/resolve/main/",
        "https://models-mirror.example/whisper/"
    ];

    /// <summary>A server that will not answer within this long is skipped, so a dead
    /// source costs eight seconds.</summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(8);

    /// <summary>Longest wait for a single read. A server already sending is not held to
    /// the bandwidth floor below until it has had twenty seconds.</summary>
    private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(20);
    private const double SlowWindowSeconds = 20;
    // Below this average rate after the window, a source that is not the last is abandoned.
    private const double SlowFloorBytesPerSecond = 100_000;
    private const int MaxSweeps = 3;

    public static string ModelsDirectory
    {
        get
        {
            // Reading this property creates the directory if it is missing.
            string dir = Path.Combine(BackendService.WorkingDirectory, "WhisperModels");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// The comparison is exact and case-sensitive. An unknown id gives null.
    /// </summary>
    public static WhisperModel? Find(string id) => Catalogue.FirstOrDefault(m => m.Id == id);

    /// <summary>Capitalised for display only; the id stays lowercase for the file and
    /// the settings.</summary>
    public static string DisplayName(WhisperModel model) =>
        model.Id.Length == 0 ? model.Id : char.ToUpperInvariant(model.Id[0]) + model.Id[1..];

    public static string ModelPath(WhisperModel model) => Path.Combine(ModelsDirectory, model.FileName);

    /// <summary>Checks the size only - hashing a large file on every call is too slow.</summary>
    public static bool IsDownloaded(WhisperModel model)
    {
        string path = ModelPath(model);
        if (!File.Exists(path))
            return false;
        // The file can vanish between the existence check and reading its length, and that counts
        // as not downloaded.
        try { return new FileInfo(path).Length == model.Bytes; } catch { return false; }
    }

    /// <summary>Top-level files in the models directory only.</summary>
    public static long DownloadedBytes()
    {
        // .part files sit in the same directory, so partial downloads count towards the total. Any
        // failure reports zero.
        try { return new DirectoryInfo(ModelsDirectory).EnumerateFiles().Sum(f => f.Length); }
        catch { return 0; }
    }

    /// <summary>Removes the half-downloaded .part with it.</summary>
    public static void Delete(WhisperModel model)
    {
        try
        {
            string path = ModelPath(model);
            // The partial is removed too, so a later download starts fresh instead of resuming.
            TryDeletePartial(path + ".part");
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[whisper] delete failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Downloads, resuming from a .part file. Cancellation keeps the partial file by
    /// design: the next attempt is the resume point.
    ///
    /// It walks every source itself, up to three sweeps. A sweep that got further than
    /// the one before it was working and ran out of time, so the next one picks up at
    /// the same offset; a sweep that added nothing ends the attempt.
    /// </summary>
    public static async Task<bool> DownloadAsync(
        WhisperModel model, IProgress<double>? progress, CancellationToken ct)
    {
        string target = ModelPath(model);
        string partial = target + ".part";
        for (int sweep = 1; sweep <= MaxSweeps; sweep++)
        {
            long before = PartialLength(partial);
            for (int i = 0; i < Sources.Length; i++)
            {
                string url = Sources[i] + model.FileName;
                try
                {
                    // The last source is never dropped for being slow.
                    await FetchAsync(model, url, partial, progress, mayGiveUp: i < Sources.Length - 1, ct);

                    PartialState state = await VerifyAsync(model, partial, ct);
                    if (state == PartialState.Corrupt)
                    {
                        // A complete file that is not ours. Only the hash catches this.
                        MediaLog.Write($"[whisper] {model.FileName}: verification failed from {url}");
                        TryDeletePartial(partial);
                        // The partial is gone, so the next source downloads from zero.
                        continue;
                    }
                    if (state == PartialState.Incomplete)
                    {
                        // The source gave up mid-file. The next one resumes where it stopped.
                        MediaLog.Write($"[whisper] {model.FileName}: incomplete from {url}, will resume");
                        // The partial is kept, and the next source asks for a range from its
                        // current length.
                        continue;
                    }

                    // File.Move without overwrite throws if the target exists.
                    if (File.Exists(target))
                        File.Delete(target);
                    File.Move(partial, target);
                    // The last stepped report can fall short of 1.0.
                    progress?.Report(1.0);
                    MediaLog.Write($"[whisper] downloaded {model.FileName} from {url}");
                    return true;
                }
                catch (OperationCanceledException)
                {
                    // The partial file is meant to survive this.
                    throw;
                }
                catch (Exception ex)
                {
                    MediaLog.Write($"[whisper] sweep {sweep} source {i + 1}/{Sources.Length} failed " +
                                   $"for {model.FileName} ({url}): {ex.Message}");
                }
            }

            // A sweep that added no bytes made no progress, and another would do the same.
            if (PartialLength(partial) <= before)
                break;
        }

        MediaLog.Write($"[whisper] download failed for {model.FileName}: every source failed");
        return false;
    }

    private static long PartialLength(string path)
    {
        try { return File.Exists(path) ? new FileInfo(path).Length : 0; } catch { return 0; }
    }

    /// <remarks>
    /// Returns at the end of the stream whether or not the file is complete; the caller
    /// looks at how much there is and decides whether to move on to the next source.
    /// </remarks>
    private static async Task FetchAsync(
        WhisperModel model, string url, string partial, IProgress<double>? progress, bool mayGiveUp, CancellationToken ct)
    {
        long have = File.Exists(partial) ? new FileInfo(partial).Length : 0;
        // A partial at or past the full size gets no range request, because a range starting at or
        // past the end is not satisfiable.
        if (have >= model.Bytes)
        {
            // Already complete, or longer than it should be - start over rather than ask for a range past the end.
            TryDeletePartial(partial);
            have = 0;
        }

        // An overall timeout would cut off large models on slow links, so the connect and read
        // phases have their own limits instead.
        using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (have > 0)
            request.Headers.Range = new RangeHeaderValue(have, null);

        using var connect = CancellationTokenSource.CreateLinkedTokenSource(ct);
        connect.CancelAfter(ConnectTimeout);
        HttpResponseMessage response;
        try
        {
            // With ResponseHeadersRead the connect timer covers only the headers. The body is
            // streamed under the per-read limit.
            response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, connect.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // The caller propagates OperationCanceledException as the user cancelling,
            // and stops entirely. A timeout has to be the one that moves to the next source.
            throw new TimeoutException($"no response within {ConnectTimeout.TotalSeconds:0}s");
        }
        using (response)
        {
            // Error statuses throw here, and the caller logs them and tries the next source.
            response.EnsureSuccessStatusCode();
            // 200 means the range was ignored and this is the whole file again, so it
            // is written from the start.
            bool resumed = response.StatusCode == HttpStatusCode.PartialContent && have > 0;
            long from = resumed ? have : 0;

            await using var source = await response.Content.ReadAsStreamAsync(ct);
            await using var destination = new FileStream(partial,
                resumed ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None);

            byte[] buffer = new byte[256 * 1024];
            // Progress counts resumed bytes too, so the bar continues from where it was. For
            // example, resuming base at 100,000,000 bytes first reports about 0.68.
            long written = from;
            long fromThisSource = 0;
            double lastReport = 0;
            var started = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                int read;
                // A fresh token for each read limits each read on its own, not the whole body.
                using (var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // HttpClient's Timeout is infinite here, so a stalled read needs its own limit.
                    readCts.CancelAfter(ReadTimeout);
                    try { read = await source.ReadAsync(buffer.AsMemory(0, buffer.Length), readCts.Token); }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        throw new TimeoutException($"no data for {ReadTimeout.TotalSeconds:0}s");
                    }
                }
                if (read <= 0)
                    break;
                await destination.WriteAsync(buffer.AsMemory(0, read), ct);
                written += read;
                fromThisSource += read;
                double fraction = Math.Min(1.0, (double)written / model.Bytes);
                // Reports go out only in steps of at least one percent, which keeps it to about a
                // hundred calls per download.
                if (fraction - lastReport >= 0.01)
                {
                    lastReport = fraction;
                    progress?.Report(fraction);
                }

                // Every source but the last is held to the bandwidth floor - the last has
                // to be allowed to finish however slowly, because there is nothing after it.
                if (mayGiveUp)
                {
                    double elapsed = started.Elapsed.TotalSeconds;
                    // With the 20-second window and 100,000 B/s floor, a source must have sent at
                    // least 2,000,000 bytes by twenty seconds in, and must keep averaging that
                    // rate afterwards. Only bytes from this response count, so resumed bytes never
                    // mask a slow source.
                    if (elapsed >= SlowWindowSeconds && fromThisSource / elapsed < SlowFloorBytesPerSecond)
                        throw new IOException(
                            $"too slow: {fromThisSource / elapsed / 1024:0} KB/s over {elapsed:0}s");
                }
            }
        }
    }

    private enum PartialState { Complete, Incomplete, Corrupt }

    private static async Task<PartialState> VerifyAsync(WhisperModel model, string path, CancellationToken ct)
    {
        long have = new FileInfo(path).Length;
        if (have < model.Bytes)
        {
            MediaLog.Write($"[whisper] {model.FileName}: {have} of {model.Bytes} bytes so far");
            return PartialState.Incomplete;
        }
        // A file longer than expected cannot be repaired by resuming, so it counts as corrupt and
        // the caller deletes it.
        if (have > model.Bytes)
        {
            MediaLog.Write($"[whisper] {model.FileName}: got {have} bytes, expected {model.Bytes}");
            return PartialState.Corrupt;
        }

        await using var stream = File.OpenRead(path);
        using var sha = SHA256.Create();
        // Lowercase hex output is compared case-insensitively with the catalogue value.
        string actual = Convert.ToHexString(await sha.ComputeHashAsync(stream, ct)).ToLowerInvariant();
        if (!string.Equals(actual, model.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            MediaLog.Write($"[whisper] {model.FileName}: sha256 {actual}, expected {model.Sha256}");
            return PartialState.Corrupt;
        }
        return PartialState.Complete;
    }

    private static void TryDeletePartial(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
        }
    }
}
