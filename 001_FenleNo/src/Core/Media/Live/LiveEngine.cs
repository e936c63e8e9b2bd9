using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Live.Asr;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// The endpoints for remote inference: provider, URLs, model names and API keys.
/// </summary>
public sealed class RemoteEndpointConfig
{
    public LiveTranslateProvider TranslateProvider { get; init; }
    public string TranscribeUrl { get; init; } = "";
    public string TranslateUrl { get; init; } = "";
    public string TranscribeModel { get; init; } = "";
    public string ChatModel { get; init; } = "";
    public string TranscribeApiKey { get; init; } = "";
    public string TranslateApiKey { get; init; } = "";

    /// <summary>
    /// Transcription needs only a URL; no API key is required.
    /// </summary>
    public bool CanTranscribe => !string.IsNullOrWhiteSpace(TranscribeUrl);
    // MTranServer does not require an API key.
    public bool CanTranslate => !string.IsNullOrWhiteSpace(TranslateUrl)
        && (TranslateProvider == LiveTranslateProvider.MTranServer
            || !string.IsNullOrWhiteSpace(TranslateApiKey));
}

/// <summary>
/// Knobs that vary per request.
/// </summary>
public sealed class LiveEngineConfig
{
    public required string TargetLanguage { get; init; }
    /// <summary>A source language hint, or null to leave detection to the model.</summary>
    public string? SourceLanguageHint { get; init; }
    /// <summary>
    /// Has no usable default; callers must always set it.
    /// </summary>
    public RemoteEndpointConfig Remote { get; init; } = null!;
    /// <summary>Local whisper.cpp model file, or null.</summary>
    public string? WhisperModelPath { get; init; }
    /// <summary>Run whisper.cpp with its translate task.</summary>
    public bool WhisperTranslateTask { get; init; }
    /// <summary>Whether whisper.cpp may use the GPU.</summary>
    public bool WhisperUseGpu { get; init; } = true;
    /// <summary>Pinned GPU device for the local model, or empty to use the default.</summary>
    public string WhisperGpuDevice { get; init; } = "";
    /// <summary>Hold translated lines back rather than emitting them immediately.</summary>
    public bool DeferTranslation { get; init; }
}

/// <summary>
/// A failure reported by a remote provider.
/// </summary>
public sealed class LiveTranslationException(string message) : Exception(message);

/// <summary>
/// What the local models could do right now, for gating a caller that means to go local.
/// </summary>
public static class LiveTranslationCapabilities
{
    /// <summary>Whether the native Whisper engine is available at runtime.</summary>
    public static bool OnDeviceAsrAvailable => WhisperNative.IsAvailable;

    /// <summary>On-device translation needs the automatic model source, local ASR and an English
    /// target.</summary>
    public static bool OnDeviceTranslationAvailable(string targetLanguage, LiveModelSource source) =>
        source == LiveModelSource.WhisperCpp
        && OnDeviceAsrAvailable
        && LiveLanguages.IsEnglish(targetLanguage);
}

/// <summary>
/// Shared HTTP access for the remote providers, with retries and backoff.
/// </summary>
public static class RemoteHttp
{
    // Created once for the lifetime of the process. SocketsHttpHandler keeps a connection pool, so
    // requests re-use keep-alive connections instead of paying the handshake each time.
    // PooledConnectionLifetime recycles the pool every 5 minutes.
    //
    // Two clients share the same handler config but have different timeouts:
    //   Client - 120 seconds; used for requests that should respond quickly.
    //   LongClient - 5 minutes; used for long-running requests such as transcription, because
    //                Timeout is per-HttpClient, not per-request.
    private static readonly HttpClient Client = new(new SocketsHttpHandler
    {
        PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        MaxConnectionsPerServer = 16,
    })
    {
        Timeout = TimeSpan.FromSeconds(120),
    };

    /// <summary>
    /// A separate client because Timeout applies to a whole HttpClient, not per request.
    /// </summary>
    private static readonly HttpClient LongClient = new(new SocketsHttpHandler
    {
        PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        MaxConnectionsPerServer = 16,
    })
    {
        Timeout = TimeSpan.FromMinutes(5),
    };

    /// <summary>
    /// Send a request with attempt-bounded, Retry-After-aware exponential backoff.
    /// Returns the response body of the eventual 2xx; throws the last failure otherwise.
    /// </summary>
    public static async Task<byte[]> SendAsync(
        string label,
        Func<HttpRequestMessage> buildRequest,
        CancellationToken ct,
        int maxRetries = 4, double baseBackoff = 0.6, double maxBackoff = 30.0,
        bool longRunning = false)
    {
        Exception? lastError = null;

        // Route to the right client based on how long the request will reasonably take.
        HttpClient client = longRunning ? LongClient : Client;

        // maxRetries counts retries, not attempts, so the default of 4 allows up to five sends.
        for (int attempt = 0; attempt <= maxRetries; attempt++)
        {
            // Reset on every attempt so a hint from an earlier response never governs the wait
            // after a later network failure.
            double? retryAfter = null;
            // Exceptions escaping here are sorted below: provider errors and caller cancellation
            // propagate, while anything else, including a client timeout, is retried.
            try
            {
                using HttpRequestMessage request = buildRequest();
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, ct);
                // The body is read before the status check so failures can carry the server's own
                // error text.
                byte[] body = await response.Content.ReadAsByteArrayAsync(ct);
                if (response.IsSuccessStatusCode)
                    return body;

                string message = $"{label} HTTP {(int)response.StatusCode}: {HumanError(body)}";
                double? hint = RetryAfterSeconds(response);
                if (response.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                {
                    // A 429 is retried only when the server says when to come back; without a
                    // usable Retry-After it fails at once rather than guessing a delay.
                    if (hint is null) throw new LiveTranslationException(message);
                    lastError = new LiveTranslationException(message);
                    retryAfter = hint;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.RequestTimeout
                         || (int)response.StatusCode >= 500)
                {
                    lastError = new LiveTranslationException(message);
                    retryAfter = hint;
                }
                else
                {
                    throw new LiveTranslationException(message);
                }
            }
            catch (LiveTranslationException) { throw; }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception ex) { lastError = ex; }

            // No wait after the final attempt; the loop ends and the last error is thrown.
            if (attempt >= maxRetries) break;

            // With the default 0.6 s base the waits run 0.6, 1.2, 2.4 and 4.8 s; a server hint
            // replaces this but is still capped at maxBackoff.
            double delay = Math.Min(retryAfter ?? Backoff(attempt + 1, baseBackoff), maxBackoff);
            MediaLog.Write($"[live] {label} retry {attempt + 1}/{maxRetries} in {delay:F1}s — {lastError?.Message ?? "no response"}");
            // Clamped because Task.Delay rejects a negative span, which a negative base or cap
            // would otherwise produce.
            await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, delay)), ct);
        }

        // lastError is null only when maxRetries is negative and nothing was sent.
        throw lastError ?? new LiveTranslationException(label + " failed");
    }

    /// <summary>
    /// The server's own wording for a failure, taken from a JSON error body when there is one.
    /// </summary>
    private static string HumanError(byte[] body)
    {
        string text = Encoding.UTF8.GetString(body);
        if (text.Length == 0) return "";
        try
        {
            using JsonDocument doc = JsonDocument.Parse(text);
            JsonElement root = doc.RootElement;
            // Checked in order: a string "error", then "error.message", then "error.code", then a
            // top-level "message".
            if (root.TryGetProperty("error", out JsonElement error))
            {
                if (error.ValueKind == JsonValueKind.String) return Trim(error.GetString());
                if (error.ValueKind == JsonValueKind.Object)
                {
                    if (error.TryGetProperty("message", out JsonElement message))
                        return Trim(message.GetString());
                    if (error.TryGetProperty("code", out JsonElement code))
                        return Trim(code.ToString());
                }
            }
            if (root.TryGetProperty("message", out JsonElement top)) return Trim(top.GetString());
        }
        catch (JsonException) { /* not JSON — fall through to the raw text */ }
        // Non-JSON bodies and JSON without a recognised field both fall back to the raw text.
        return Trim(text);
    }

    private static string Trim(string? s)
    {
        s = (s ?? "").Trim();
        // Capped at 240 characters so a large error page cannot flood the log or exception
        // message.
        return s.Length > 240 ? s.Substring(0, 240) : s;
    }

    /// <summary>
    /// The server's own retry guidance from the Retry-After header, in seconds.
    /// </summary>
    private static double? RetryAfterSeconds(HttpResponseMessage response)
    {
        var retryAfter = response.Headers.RetryAfter;
        if (retryAfter is null) return null;
        // A negative delta is treated as "retry now" rather than rejected.
        if (retryAfter.Delta is { } delta) return Math.Max(0, delta.TotalSeconds);
        if (retryAfter.Date is { } date)
        {
            var wait = (date - DateTimeOffset.UtcNow).TotalSeconds;
            // A date already past counts as no hint, so a 429 carrying one fails immediately.
            return wait > 0 ? wait : null;
        }
        return null;
    }

    /// <summary>
    /// The exponent stops at 5, so with a 0.6 s base no computed wait exceeds 19.2 s.
    /// </summary>
    private static double Backoff(int attempt, double b) => b * Math.Pow(2, Math.Min(attempt - 1, 5));

    public static string ToJson(object value) => JsonSerializer.Serialize(value);

    /// <summary>
    /// Invariant culture so "1.5" parses the same under any locale; unparseable input yields 0.
    /// </summary>
    public static double ParseSeconds(string s) =>
        double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0;
}

/// <summary>
/// Everything a sidecar run needs: the source, where the output goes, and the knobs that vary per
/// request.
/// </summary>
public sealed record SidecarConfig
{
    public required string BaseName { get; init; }
    public required string TargetLanguage { get; init; }
    public int AudioTrackIndex { get; init; }
    public string LocalFolder { get; init; } = "";
    public string CloudParentPath { get; init; } = "";
    public required string CacheKey { get; init; }
    public required string ValidationToken { get; init; }
    public bool WriteToSourceFolder { get; init; }
    public LiveOutputFormat Format { get; init; } = LiveOutputFormat.Srt;
    public bool DualLanguage { get; init; }
    /// <summary>
    /// Identifies the audio a timing sidecar was written against; "" when there is no timing.
    /// </summary>
    public string SourceKey { get; init; } = "";
    /// <summary>Attribution line for the sidecar, or null.</summary>
    public string? ModelCredit { get; init; }
    public double CreditStart { get; init; }
    /// <summary>
    /// Key of the ASR backend and model a timing file was written against.
    /// </summary>
    public string AsrTimingKey { get; init; } = "";
    /// <summary>
    /// Seconds to add to transcript cue timings before they are written.
    /// </summary>
    public double AsrOffset { get; init; }
}
