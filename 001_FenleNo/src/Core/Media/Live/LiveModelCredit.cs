using System;
using System.Collections.Generic;
using System.Linq;
using FenleNo.Core.Media.Live.Asr;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// The two lines a replay's Credit shows — what produced its speech model and what produced its
/// translation — taken off the settings and the endpoints.
/// </summary>
public static class LiveModelCredit
{
    /// <param name="whisperTranslates">No translation service, and the model decodes toward the
    /// target itself.</param>
    public static string Build(LiveTranslationSettings settings, LiveInputKind inputKind,
        RemoteEndpointConfig remote, bool whisperTranslates, string? language = null)
    {
        // The two names the Credit shows are UI display strings; honour the viewer's chosen
        // language when one is passed, else the resolved display language.
        var tag = language is null ? null : language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
            ? "zh-Hans" : "en-US";
        // With no language given, Loc.T resolves the display language itself; otherwise it is
        // pinned to zh-Hans for any tag starting with "zh" and en-US for every other tag.
        string Text(string key) => tag is null ? Loc.T(key) : Loc.T(key, tag);
        var lines = new List<string>(2);
        // Subtitle input was never transcribed here, so the credit carries only the translation
        // line.
        if (!inputKind.IsSubtitle())
            lines.Add(string.Format(Text("Live_CreditSpeech"), SpeechName(settings, remote)));
        lines.Add(string.Format(Text("Live_CreditTranslation"),
                                TranslationName(remote, whisperTranslates, Text)));
        return string.Join('\n', lines);
    }

    private static string SpeechName(LiveTranslationSettings settings, RemoteEndpointConfig remote)
    {
        if (settings.ModelSource == LiveModelSource.Remote)
        {
            // The endpoint is resolved against the transcription presets to know its service.
            var preset = LiveTranslationPresets.ResolveTranscribe(
                settings.RemoteTranscribeProvider, remote.TranscribeUrl);
            // The name and model are joined with " / ", and empty parts are dropped; with no
            // preset, no parsable URL and a blank model the result is an empty string.
            return RemoteName(preset?.Name, remote.TranscribeUrl, remote.TranscribeModel);
        }
        // An unknown model id falls back to the "base" catalogue entry, and to the literal "base"
        // when even that is missing, so the credit always names some Whisper model.
        var id = (WhisperModelStore.Find(settings.WhisperModelId) ?? WhisperModelStore.Find("base"))?.Id
                 ?? "base";
        // The "turbo" id is shown as "large-v3-turbo".
        return "Whisper (" + (id == "turbo" ? "large-v3-turbo" : id) + ")";
    }

    /// <summary>
    /// What produced the replay's translations: Whisper's own translation when the model decodes
    /// toward the target, nothing when no translation is set, else the chosen provider —
    /// MTranServer, or the chat service and its model.
    /// </summary>
    private static string TranslationName(RemoteEndpointConfig remote, bool whisperTranslates,
                                          Func<string, string> text)
    {
        // Whisper translating wins over any configured remote service.
        if (whisperTranslates) return text("Live_CreditWhisperTranslate");
        if (!remote.CanTranslate) return text("Live_CreditNone");
        if (remote.TranslateProvider == LiveTranslateProvider.MTranServer) return "MTranServer";
        var url = remote.TranslateUrl.Trim();
        // This compares the trimmed URL exactly against each preset endpoint, without the
        // normalization ChatPreset applies, so an endpoint that differs only in spelling reads as
        // its host.
        var preset = LiveTranslationPresets.Chat.FirstOrDefault(p => p.Endpoint == url);
        return RemoteName(preset?.Name, url, remote.ChatModel);
    }

    /// The provider's name then the model — the name from the resolved preset, else the URL's
    /// host, which is how a remembered or hand-typed endpoint reads to the viewer.
    private static string RemoteName(string? preset, string url, string model) =>
        string.Join(" / ", new[]
        {
            preset ?? (Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) ? uri.Host : ""),
            model.Trim(),
        }.Where(p => p.Length > 0));
}
