/*
 * Translates subtitle lines through an OpenAI-style chat/completions endpoint, one line at a time
 * or in numbered batches. A batch first tries a film-aware prompt built from the shared
 * FilmContext (its brief and recently translated pairs), then a plain numbered prompt, and maps
 * each reply back to its sources by number. Unmappable replies go to the base class's batch path,
 * and content-filter refusals split the batch in half, recursing until single refused lines are
 * kept as spoken. Whenever FilmContext.Collect hands back a transcript, a background request
 * writes a film brief that later prompts include; Dispose cancels that request. Every request adds
 * temperature and reasoning fields chosen from the endpoint host and the model name.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live;

public sealed class RemoteChatTranslator : TextTranslatorBase
{
    private readonly RemoteEndpointConfig _config;
    private readonly string _languageName;
    private readonly FilmContext _film;
    /// <summary>
    /// Cancels background brief requests; it is cancelled only in Dispose, so a brief still running
    /// then is abandoned rather than written.
    /// </summary>
    private readonly CancellationTokenSource _briefCts;
    
    /// <summary>
    /// Markers that open an inline translator note, in full- and half-width bracket forms;
    /// WithoutTranslatorNotes cuts at the first marker found in this array order, not at the
    /// earliest position in the line.
    /// </summary>
    private static readonly string[] TranslatorNoteMarkers = new[] { "（注：", "(注：", "（注:", "(注:", "（译注", "(译注", "*修正", "（修正", "(Note:", "(note:" };
    public RemoteChatTranslator(RemoteEndpointConfig config, string targetLanguage)
    {
        _config = config;
        _languageName = LiveLanguages.EnglishName(targetLanguage);
        // One FilmContext per translator, shared by the background brief task and every batch.
        _film = new FilmContext();
        _briefCts = new CancellationTokenSource();
    }

    public override string BackendName => "chat · " + _config.ChatModel;
    public override bool UsesFilmContext => true;

    /// <summary>
    /// Plain single-line path, also used by TranslateChunkAsync for one-line chunks; blank input or
    /// an endpoint that cannot translate returns the original text untrimmed.
    /// </summary>
    public override async Task<string> TranslateAsync(string text, CancellationToken ct)
    {
        var trimmed = text.Trim();
        if (trimmed.Length == 0 || !_config.CanTranslate) return text;

        var system = "You are a subtitle translator. Translate the user's text into " + _languageName +
                     ". Output only the translation as a single line, with no quotes, labels, or commentary. " +
                     "Preserve meaning and tone and keep it concise.";

        // A missing choices/message/content path and an empty content both throw the same
        // exception; content can come back empty when WithoutThinking drops an unclosed thinking
        // block.
        var reply = ExtractContent(await PostChatAsync(system, trimmed, ct))
                    ?? throw new LiveTranslationException("translate: empty content");
        return reply.Length == 0 ? throw new LiveTranslationException("translate: empty content") : reply;
    }

    public override async Task<IReadOnlyList<string>> TranslateBatchAsync(
        IReadOnlyList<string> texts, CancellationToken ct)
    {
        var trimmed = texts.Select(t => t.Trim()).ToList();
        // Empty batches and unconfigured endpoints go to the base class with the untrimmed texts.
        if (texts.Count == 0 || !_config.CanTranslate) return await base.TranslateBatchAsync(texts, ct);

        // When Collect returns a transcript, the brief is requested in the background and this
        // batch continues without waiting for it.
        var transcript = _film.Collect(trimmed);
        if (transcript is not null) RequestBrief(transcript);

        return await TranslateChunkAsync(trimmed, ct);
    }

    /// <summary>
    /// Returns one translation per line in the same order, or null when the chunk could not be
    /// translated; cancellation of ct propagates.
    /// </summary>
    private async Task<IReadOnlyList<string>?> TranslateChunkAsync(List<string> trimmed, CancellationToken ct)
    {
        // The film-aware prompt returns null when there is no brief and no remembered lines, or on
        // any failure, and the plain numbered prompt below is then the fallback.
        var inFilm = await TranslateInFilmAsync(trimmed, ct);
        if (inFilm is not null)
        {
            // Remembered pairs are what Recent() later returns for the consistency section of the
            // next film-aware prompt.
            _film.Remember(trimmed, inFilm);
            return inFilm;
        }

        // A single line cannot be split, so it is sent alone: a content refusal keeps the source
        // text, any other failure yields null, and cancellation is rethrown.
        if (trimmed.Count == 1)
        {
            try
            {
                return [await TranslateAsync(trimmed[0], ct)];
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception e) when (!IsContentRejection(e))
            {
                MediaLog.Write("[live] translate line failed: " + e.Message);
                return null;
            }
            catch (Exception)
            {
                MediaLog.Write("[live] one line refused by the endpoint's content filter — kept as spoken");
                // This kept-as-spoken line is returned without being remembered in the film
                // context.
                return trimmed;
            }
        }

        var system = $"You are a subtitle translator. Translate EACH numbered line into {_languageName}. " +
                     $"EVERY line of your reply must be in {_languageName} — never leave a line in the source " +
                     "language or in English. Where a PERSON'S NAME has a reading you are unsure of, keep the " +
                     "original characters rather than inventing new ones. Reply with the SAME numbers in the " +
                     "SAME order, one translation per line as 'N. <translation>'. No quotes, labels, or " +
                     "commentary. Preserve meaning and tone; keep each line concise.";
        // Embedded newlines become spaces so each source takes exactly one numbered line, e.g.
        // "Wait\nno" is sent as "1. Wait no"; otherwise its second half would parse as a
        // continuation.
        var user = string.Join('\n', trimmed.Select((t, i) => $"{i + 1}. {t.Replace('\n', ' ').Trim()}"));

        // body stays null only when the content-rejection catch swallows the exception, and that
        // is how the split path below is reached.
        byte[]? body = null;
        var sw = Stopwatch.StartNew();
        try
        {
            body = await PostChatAsync(system, user, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception e) when (IsContentRejection(e))
        {
            // A specific line tripped the content filter — decompose rather than abandon.
        }
        catch (Exception e)
        {
            MediaLog.Write($"[live] chat batch failed after {sw.ElapsedMilliseconds}ms " +
                           $"({trimmed.Count} lines): {e.Message}");
            return null;
        }

        if (body is not null)
        {
            var content = ExtractContent(body);
            if (content is null)
            {
                MediaLog.Write($"[live] chat batch reply had no content ({trimmed.Count} lines)");
                return null;
            }

            // ParseNumbered returns null when a line is missing or too many lines come back
            // unchanged; both fall through to the per-line retry.
            var mapped = ParseNumbered(content, trimmed);
            if (mapped is not null)
            {
                MediaLog.Write($"[live] chat batch {trimmed.Count} lines in {sw.ElapsedMilliseconds}ms");
                _film.Remember(trimmed, mapped);
                return mapped;
            }

            // A reply that does not map back to the prompt cannot be aligned numerically; retry
            // line-by-line rather than guess about which translation belongs to which source.
            MediaLog.Write($"[live] chat batch reply unmapped ({trimmed.Count} lines) — retrying line by line");
            var lines = await base.TranslateBatchAsync(trimmed, ct);
            // The base class's result is remembered only when it is not null.
            if (lines is not null) _film.Remember(trimmed, lines);
            return lines;
        }

        MediaLog.Write($"[live] batch of {trimmed.Count} lines refused by the endpoint's content " +
                       "filter — splitting");
        // A batch here has at least two lines, since single lines return above, so neither half is
        // empty; integer halving puts the odd line second, e.g. 5 lines split as 2 and 3.
        var mid = trimmed.Count / 2;
        var first = await TranslateChunkAsync(trimmed.GetRange(0, mid), ct);
        // The second half starts only after the first succeeds, and a null from either half fails
        // the whole chunk.
        if (first is null) return null;
        var second = await TranslateChunkAsync(trimmed.GetRange(mid, trimmed.Count - mid), ct);
        return second is null ? null : [.. first, .. second];
    }

    /// <summary>
    /// Only LiveTranslationException messages are inspected, lower-cased and matched against known
    /// refusal phrases; other exception types never count as refusals.
    /// </summary>
    private static bool IsContentRejection(Exception e)
    {
        if (e is not LiveTranslationException) return false;
        var m = e.Message.ToLowerInvariant();
        return m.Contains("datainspectionfailed") || m.Contains("inappropriate content") ||
               m.Contains("content_filter") || m.Contains("content management policy") ||
               m.Contains("content policy") || m.Contains("unsafe content");
    }

    public override void ResetFilmContext() => _film.Discontinuity();

    /// <summary>
    /// Drops any prefix up to the last slash, then returns false for gpt-5 names and for names that
    /// are "o" plus a digit: "openai/o1" gives false, "gpt-4o" gives true.
    /// </summary>
    internal static bool TakesTemperature(string model)
    {
        var slash = model.LastIndexOf('/');
        var name = (slash < 0 ? model : model[(slash + 1)..]).ToLowerInvariant();
        if (name.StartsWith("gpt-5", StringComparison.Ordinal)) return false;
        if (name.Length > 1 && name[0] == 'o' && name[1] is >= '1' and <= '9') return false;
        return true;
    }

    /// <summary>
    /// Fire-and-forget: the task is never awaited, failures are only logged, and the brief affects
    /// only prompts built after it is set.
    /// </summary>
    private void RequestBrief(string transcript)
    {
        if (transcript.Length == 0 || !_config.CanTranslate) return;

        var ct = _briefCts.Token;
        _ = Task.Run(async () =>
        {
            var system = "You are preparing to subtitle a film into " + _languageName + ". Read this " +
                         "dialogue from it and write a SHORT brief for the translator, at most 250 words, " +
                         "covering: one or two sentences on what the film is about and its setting; the " +
                         "characters who speak, with the spelling to use for each name in " + _languageName +
                         " — give a reading only where the dialogue makes it certain, and otherwise say to " +
                         "keep the original characters rather than invent new ones; any recurring terms, " +
                         "places or jargon and the wording to use for each; and the register (formal/casual, " +
                         "era, profanity). Output the brief only — no preamble, no translation.";
            try
            {
                // Sent with longRunning and one retry instead of the default four used for
                // translation requests.
                var reply = ExtractContent(await PostChatAsync(system, transcript, ct, longRunning: true,
                                                              maxRetries: 1));
                if (string.IsNullOrWhiteSpace(reply))
                {
                    MediaLog.Write("[live] no film brief — translating without one");
                    return;
                }
                // Written from a thread-pool task; TranslateInFilmAsync reads it on the next
                // batch.
                _film.Brief = reply;
                MediaLog.Write($"[live] film brief ready ({reply.Length} chars from {transcript.Length} of dialogue)");
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { MediaLog.Write("[live] film brief failed: " + e.Message); }
        }, ct);
    }

    /// <summary>
    /// Matches any host containing the substring, subdomains included; a URL that does not parse
    /// never matches.
    /// </summary>
    private static bool IsZhipuGlm(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
        uri.Host.Contains("bigmodel.cn", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The host is lower-cased first, then must be the API host exactly or end in the provider's
    /// domain.
    /// </summary>
    private static bool IsGroq(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
        uri.Host.ToLowerInvariant() is var host &&
        (host == "api.groq.com" || host.EndsWith(".groq.com", StringComparison.Ordinal));

    /// <summary>
    /// Family key for the Groq switch in PostChatAsync; the empty string means no reasoning fields
    /// are added.
    /// </summary>
    private static string GroqReasoningFamily(string model)
    {
        var slash = model.LastIndexOf('/');
        var name = (slash < 0 ? model : model[(slash + 1)..]).ToLowerInvariant();
        if (name.StartsWith("gpt-oss", StringComparison.Ordinal)) return "gpt-oss";
        if (name.StartsWith("qwen3", StringComparison.Ordinal)) return "qwen";
        return "";
    }

    /// <summary>
    /// "&lt;think&gt;plan&lt;/think&gt; Hello" gives " Hello" (callers trim); "&lt;think&gt;plan"
    /// with no close gives ""; "Hi &lt;think&gt;" is returned whole, because text precedes the
    /// opening tag.
    /// </summary>
    internal static string WithoutThinking(string content)
    {
        // A reasoning model may write its thinking into the content. Keep only what follows
        // the closing tag; if it never closed, there is no translation in it at all.
        foreach (var close in new[] { "</think>", "</thinking>" })
        {
            // LastIndexOf keeps only what follows the final closing tag when several thinking
            // blocks appear.
            var i = content.LastIndexOf(close, StringComparison.Ordinal);
            if (i >= 0) return content[(i + close.Length)..];
        }
        foreach (var open in new[] { "<think>", "<thinking>" })
        {
            var i = content.IndexOf(open, StringComparison.Ordinal);
            if (i >= 0 && string.IsNullOrWhiteSpace(content[..i])) return "";
        }
        return content;
    }

    /// <summary>
    /// Only glm-5 names keep thinking enabled; every other model on that host is sent thinking
    /// disabled.
    /// </summary>
    private static bool GlmThinkingIsMandatory(string model)
    {
        var slash = model.LastIndexOf('/');
        var name = (slash < 0 ? model : model[(slash + 1)..]).ToLowerInvariant();
        return name.StartsWith("glm-5", StringComparison.Ordinal);
    }

    /// <summary>
    /// True only for a dashscope host and a model name that starts with "qwen" and contains
    /// "flash", e.g. "qwen-flash".
    /// </summary>
    private static bool SkipsThinking(string model, string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;
        if (!uri.Host.Contains("dashscope", StringComparison.OrdinalIgnoreCase)) return false;
        var slash = model.LastIndexOf('/');
        var name = (slash < 0 ? model : model[(slash + 1)..]).ToLowerInvariant();
        return name.StartsWith("qwen", StringComparison.Ordinal) && name.Contains("flash", StringComparison.Ordinal);
    }

    private async Task<IReadOnlyList<string>?> TranslateInFilmAsync(IReadOnlyList<string> texts, CancellationToken ct)
    {
        if (texts.Count == 0 || !_config.CanTranslate) return null;

        var brief = _film.Brief;
        var recent = _film.Recent();
        // No request is made while the context has neither a brief nor recent pairs, so early
        // batches go through the plain prompt.
        if (string.IsNullOrWhiteSpace(brief) && recent.Count == 0) return null;

        var system = new StringBuilder()
            .Append("You are a professional subtitle translator working on one film. ")
            .Append($"Translate EACH numbered line into {_languageName}. ")
            .Append("The lines are consecutive dialogue: keep names, terms and tone consistent with the ")
            .Append("brief and with the lines already translated. ")
            .Append($"EVERY line of your reply must be in {_languageName} — never leave a line in the source ")
            .Append("language or in English; where a PERSON'S NAME has a reading you are unsure of, keep the ")
            .Append("original characters rather than inventing new ones. Each line is one subtitle — translate it ")
            .Append("as its own line even when a sentence runs across two of them, and never merge, split ")
            .Append("or reorder lines. Reply with the SAME numbers in the SAME order, one translation per ")
            .Append("line as 'N. <translation>'. No quotes, labels, or commentary.");
        // The brief goes into the system message; the recent pairs go into the user message ahead
        // of the numbered lines.
        if (!string.IsNullOrWhiteSpace(brief)) system.Append("\n\n--- Brief for this film ---\n").Append(brief);

        var user = new StringBuilder();
        if (recent.Count > 0)
        {
            user.Append("--- Already translated earlier in this film (for consistency; do NOT translate again) ---\n");
            // Each remembered pair is the source, then a line starting with an arrow before its
            // translation; these lines are unnumbered, and only the final section is numbered.
            foreach (var (source, translation) in recent) user.Append(source).Append("\n→ ").Append(translation).Append('\n');
            user.Append("\n--- Translate ONLY these numbered lines ---\n");
        }
        user.Append(string.Join('\n', texts.Select((t, i) => $"{i + 1}. {t.Replace('\n', ' ').Trim()}")));

        byte[] body;
        try { body = await PostChatAsync(system.ToString(), user.ToString(), ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e) { MediaLog.Write($"[live] translate-film failed ({texts.Count} lines): {e.Message}"); return null; }

        return MapNumbered("translate-film", ExtractContent(body), texts);
    }

    /// <summary>
    /// An unmapped reply is logged as its first 160 characters with newlines flattened, keeping the
    /// log entry on one line.
    /// </summary>
    private static IReadOnlyList<string>? MapNumbered(string label, string? content, IReadOnlyList<string> sources)
    {
        var count = sources.Count;
        if (content is null) { MediaLog.Write($"[live] {label} reply had no content ({count} lines)"); return null; }
        var mapped = ParseNumbered(content, sources);
        if (mapped is not null) return mapped;
        MediaLog.Write($"[live] {label} reply did not map to {count} numbered lines: " +
                       $"{content[..Math.Min(160, content.Length)].Replace('\n', ' ')}");
        return null;
    }

 
    /// <summary>
    /// The JSON payload is built once; SendAsync receives a factory rather than a message because
    /// an HttpRequestMessage cannot be sent twice.
    /// </summary>
    private Task<byte[]> PostChatAsync(string system, string user, CancellationToken ct,
        bool longRunning = false, int maxRetries = 4)
    {
        var messages = new[] { new { role = "system", content = system }, new { role = "user", content = user } };

        var payloadObj = new Dictionary<string, object>
        {
            ["model"] = _config.ChatModel,
            ["messages"] = messages
        };

        // Only attach temperature when it is wanted; some providers reject the field.
        if (TakesTemperature(_config.ChatModel))
        {
            // Temperature 0 makes sampling as deterministic as the provider allows.
            payloadObj["temperature"] = 0;
        }

        // Non-standard, so the standard API cannot say it: DashScope's flash tier thinks before it
        // replies, and on a few short lines that is all of the latency. Other models on the same
        // endpoint reject the parameter, so it is only said to the flash tier.
        if (SkipsThinking(_config.ChatModel, _config.TranslateUrl)) payloadObj["enable_thinking"] = false;

        // Zhipu's GLM models think before they reply. GLM-5 cannot switch it off, so it keeps
        // thinking enabled at low effort; the other GLM models have it disabled. Other
        // endpoints reject the parameter, so it is only ever sent to Zhipu.
        if (IsZhipuGlm(_config.TranslateUrl))
        {
            payloadObj["thinking"] = GlmThinkingIsMandatory(_config.ChatModel)
                ? new { type = "enabled" }
                : new { type = "disabled" };
            if (GlmThinkingIsMandatory(_config.ChatModel))
                payloadObj["reasoning_effort"] = "low";
        }

        // Groq hosts gpt-oss and Qwen3 too, and both reason by default — whole seconds on a
        // subtitle line. gpt-oss is asked for low effort, Qwen3 for none with its reasoning
        // hidden. Other families on the endpoint reject unknown parameters, hence the host
        // and family gates.
        if (IsGroq(_config.TranslateUrl))
        {
            switch (GroqReasoningFamily(_config.ChatModel))
            {
                case "gpt-oss":
                    payloadObj["reasoning_effort"] = "low";
                    break;
                case "qwen":
                    payloadObj["reasoning_effort"] = "none";
                    payloadObj["reasoning_format"] = "hidden";
                    break;
            }
        }

        var payload = RemoteHttp.ToJson(payloadObj);

        return RemoteHttp.SendAsync("translate", () =>
        {
            var request = new HttpRequestMessage(HttpMethod.Post, _config.TranslateUrl)
            {
                Content = new StringContent(payload, Encoding.UTF8, "application/json"),
            };
            // With an empty key no Authorization header is sent; TryAddWithoutValidation skips the
            // header's format checks.
            if (_config.TranslateApiKey.Length > 0)
            {
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _config.TranslateApiKey);
            }
            return request;
        }, ct, maxRetries, 0.6, 30, longRunning);
    }

    /// <summary>Pull <c>choices[0].message.content</c> out of an OpenAI-style body.</summary>
    internal static string? ExtractContent(byte[] body)
    {
        // Malformed JSON returns null through the JsonException catch, as does content that is
        // neither a string nor an array.
        try
        {
            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("choices", out var choices) || choices.GetArrayLength() == 0)
                return null;
            var first = choices[0];
            if (!first.TryGetProperty("message", out var message)) return null;
            if (!message.TryGetProperty("content", out var content)) return null;

            if (content.ValueKind == JsonValueKind.String) return WithoutThinking(content.GetString() ?? "").Trim();

            if (content.ValueKind == JsonValueKind.Array)
            {
                var sb = new StringBuilder();
                // Multi-part content: each part's text is joined with a trailing space, and parts
                // without text are skipped.
                foreach (var part in content.EnumerateArray())
                    if (part.TryGetProperty("text", out var t)) sb.Append(t.GetString()).Append(' ');
                return WithoutThinking(sb.ToString()).Trim();
            }
        }
        catch (JsonException) { }
        return null;
    }

    /// <summary>
    /// Parse a numbered reply back into one translation per source line. Returns null unless
    /// every line is present and non-empty, which makes a malformed reply safe to retry.
    /// </summary>
    internal static IReadOnlyList<string>? ParseNumbered(string content, IReadOnlyList<string> sources)
    {
        // Two sources, reply "1. Hola\n2) Adiós": both slots fill. A number outside 1..n, or a
        // numbered line with nothing after it, sets no slot.
        var n = sources.Count;
        var slots = new string?[n];
        var echoes = new string?[n];
        var split = content.Split('\n');
        var current = -1;
        for (var i = 0; i < split.Length; i++)
        {
            var trimmed = split[i].Trim();
            if (trimmed.Length == 0) continue;

            var dot = trimmed.IndexOfAny(['.', ')', ':', '\t']);
            if (dot > 0 && int.TryParse(trimmed[..dot].Trim(), NumberStyles.Integer,
                                        CultureInfo.InvariantCulture, out var number)
                        && number >= 1 && number <= n)
            {
                var rest = trimmed[(dot + 1)..].Trim();
                if (rest.Length > 0)
                {
                    // A model asked to translate each numbered line still answers some of
                    // them by returning the source. Such an echo is set aside and used only
                    // when no translation for that line arrives.
                    if (SameLine(rest, sources[number - 1]))
                    {
                        echoes[number - 1] ??= rest;
                        // current is set only after an echo, so the next unnumbered line can still
                        // supply that line's translation; e.g. "1. Wait" then "→ Espera" fills
                        // slot 0 with "Espera".
                        current = number - 1;
                    }
                    else
                    {
                        current = -1;
                        // ??= keeps the first translation per number, so a later duplicate number
                        // cannot overwrite it.
                        slots[number - 1] ??= WithoutTranslatorNotes(rest);
                    }
                }
                continue;
            }

            // Continuation lines belong to the numbered line they follow.
            if (current >= 0 && slots[current] is null)
            {
                // Leading arrows, dashes, colons (full-width forms included) and spaces are
                // stripped, the same layout the film prompt uses for its translated pairs.
                var extra = trimmed.TrimStart('→', '>', '-', '—', '－', ':', '：', ' ');
                if (extra.Length > 0) slots[current] = WithoutTranslatorNotes(extra);
            }
            // Any unnumbered line ends the continuation, so only the first line after an echo can
            // fill its slot.
            current = -1;
        }

        // A line with no translation falls back to its echo; the echo count below decides
        // whether the reply is taken.
        for (var i = 0; i < n; i++) slots[i] ??= echoes[i];

        // A line with neither a translation nor an echo rejects the whole reply.
        if (slots.Any(s => s is null)) return null;

        var result = slots.Select(s => s!).ToList();

        // A reply that leaves at least two lines, and a third or more of the batch, the same
        // as their sources is not taken.
        var echoed = 0;
        for (var i = 0; i < n; i++) if (SameLine(sources[i], result[i])) echoed++;
        // With n = 6, two echoes give 6 >= 6 and the reply is rejected; with n = 7, two pass (6 <
        // 7) but three are rejected; one echo never rejects, so a one-line batch may return its
        // source.
        if (echoed >= 2 && echoed * 3 >= n)
        {
            MediaLog.Write($"[live] reply left {echoed} of {n} lines untranslated — not taken");
            return null;
        }
        return result;
    }

    /// <summary>
    /// Comparison ignores all whitespace and punctuation but not case: "Hello, world!" equals
    /// "Hello world", not "hello world".
    /// </summary>
    private static bool SameLine(string a, string b)
    {
        static string Strip(string s) =>
            new(s.Where(c => !char.IsWhiteSpace(c) && !char.IsPunctuation(c)).ToArray());
        return Strip(a) == Strip(b);
    }

    // Some models annotate their own work — "（注：「卡兹·达斯」為复数，指…）" —
    // and subtitles are bounded by what the picture holds, so the note is the
    // translation with the workings attached. Cut from the first note marker.
    private static string WithoutTranslatorNotes(string line)
    {
        foreach (var marker in TranslatorNoteMarkers)
        {
            var at = line.IndexOf(marker, StringComparison.Ordinal);
            // at > 0 keeps a line that starts with a marker whole instead of cutting it to
            // nothing.
            if (at > 0) return line[..at].Trim();
        }
        return line;
    }

    public override void Dispose()
    {
        // Cancel throws on a disposed source, so the catch lets a second Dispose still reach the
        // CTS dispose and base.Dispose.
        try { _briefCts.Cancel(); }
        catch (ObjectDisposedException) { }
        _briefCts.Dispose();
        base.Dispose();
    }
}
