using System;
using System.Collections.Generic;
using System.Linq;
using FenleNo.Core.Media.Live.Asr;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// A model the current input can be transcribed with — which the speech row offers.
///
/// One value names both halves of a choice — which engine, and which model of it: <c>OnDevice</c>
/// says the choice is a Whisper model on this machine, otherwise it is a transcription service the
/// user configured and <see cref="Model"/> is the model they gave it.
public sealed record LiveAsrChoice(
    bool   OnDevice,
    string WhisperModelId = "",
    string Provider       = "",
    string Endpoint       = "",
    string Model          = "")
{
    /// What the pass timing ledger files this engine under. On the device that is the model's
    /// <i>id</i>, not its name.
    public string TimingKey => LiveTiming.Key(!OnDevice, WhisperModelId, Endpoint, Model);

    /// The choice, as the row reads it — the service the model runs on, then the model. Custom
    /// providers show their host, as <see cref="LiveModelChoices.ServiceName"/> does, rather than
    /// "Custom".
    public string Label => OnDevice
        ? WhisperModelStore.Find(WhisperModelId) is { } m
            ? Loc.T("Live_OnThisDevice") + " · " + WhisperModelStore.DisplayName(m)
            : Loc.T("Live_OnThisDevice")
        : LiveModelChoices.Join(
            LiveModelChoices.ServiceName(
                Provider == "Custom" ? null
                    : LiveTranslationPresets.ResolveTranscribe(Provider, Endpoint)?.Name,
                Endpoint),
            Model);
}

/// A translation the current input can be done with — which the language row offers.
///
/// Two fields name every choice, as <see cref="LiveAsrChoice"/> does for speech: <c>OnDevice</c>
/// says there is none and nothing to fetch, otherwise <see cref="Endpoint"/> is where the work
/// goes and <see cref="Model"/> which of that service's models.
public sealed record LiveTranslateChoice(
    LiveTranslateChoiceKind Kind,
    string Endpoint = "",
    string Model    = "")
{
    /// The key spelling both the capability gate and the pass-timing ledger use.
    public string Id => $"{Kind}|{LiveTiming.RemoteKey(Endpoint, Model)}";

    /// <summary>
    /// Chat choices show the preset name when the endpoint matches one, else the endpoint's host,
    /// else "Custom", followed by the model when one is named.
    /// </summary>
    public string Label => Kind switch
    {
        LiveTranslateChoiceKind.OnDevice => Loc.T("Live_OnThisDevice"),
        LiveTranslateChoiceKind.MTran    => Loc.T("Live_ProviderMTran"),
        _ => LiveModelChoices.Join(
                 LiveModelChoices.ServiceName(
                     LiveModelChoices.ChatPreset(Endpoint)?.Name, Endpoint),
                 Model),
    };
}

/// The two rows — speech and language — and what each choice actuates. The choice lists come
/// off <see cref="LiveTranslationCapabilities"/> and the usable-provider filters, so the rows
/// offer what can run and what is set up.
public static class LiveModelChoices
{
    /// The speech model currently in actuation — the selected row's mark.
    public static LiveAsrChoice CurrentAsr(LiveTranslationSettings settings) =>
        settings.ModelSource != LiveModelSource.Remote
            ? new LiveAsrChoice(true,
                                WhisperModelId: settings.EffectiveWhisperModelId)
            : new LiveAsrChoice(false,
                                Provider:  settings.RemoteTranscribeProvider,
                                Endpoint:  settings.RemoteTranscribeUrl,
                                Model:     settings.RemoteTranscribeModel);

    /// Actuates a choice: turning the machine on, or — when the choice is on the network —
    /// remembering it as that service's pairing and, a model being named, saving it for that
    /// service.
    public static void Apply(LiveTranslationSettings settings, LiveAsrChoice choice)
    {
        // An on-device choice leaves the remote provider, URL and model untouched, so switching
        // back to the network later finds the last remote pairing still in the settings.
        if (choice.OnDevice)
        {
            settings.WhisperModelId = choice.WhisperModelId;
            settings.ModelSource    = LiveModelSource.WhisperCpp;
        }
        else
        {
            settings.RemoteTranscribeProvider = choice.Provider;
            settings.RemoteTranscribeUrl      = choice.Endpoint;
            settings.RemoteTranscribeModel    = choice.Model;
            // A model made only of whitespace is still written to the setting but is never saved
            // for the provider, so a blank entry cannot overwrite the model remembered for that
            // service.
            if (choice.Model.Trim().Length > 0)
                settings.SaveTranscribeModel(choice.Provider, choice.Model);
            // The source flips last, after provider, URL and model are written, so anything
            // reading the source as Remote already sees the new pairing alongside it.
            settings.ModelSource = LiveModelSource.Remote;
        }
    }

    /// The speech choices — one per downloaded Whisper model and one per entry of each usable
    /// network service — plus the current one, so nothing actuated shows unselected; on a
    /// machine with no engine the network entries are all there is.
    public static IReadOnlyList<LiveAsrChoice> AsrChoices(LiveTranslationSettings settings)
    {
        var all = new List<LiveAsrChoice>();
        // Without on-device capability no Whisper entries are listed even if models are
        // downloaded; only the current one can appear, through the fallback below.
        if (LiveTranslationCapabilities.OnDeviceAsrAvailable)
            foreach (var model in WhisperModelStore.Catalogue.Where(WhisperModelStore.IsDownloaded))
                all.Add(new LiveAsrChoice(true, WhisperModelId: model.Id));
        foreach (var preset in LiveTranslationPresets.Transcribe.Where(settings.IsTranscribeProviderSetUp))
        {
            // A fixed endpoint names the service; a free-form (Custom) one is the remembered URL.
            var endpoint = preset.Endpoint.Length > 0 ? preset.Endpoint
                                                      : settings.SavedTranscribeUrl(preset.Name);
            // A preset with no models contributes no entries, even when it is set up.
            foreach (var model in preset.Models) all.Add(new LiveAsrChoice(
                false, Provider: preset.Name, Endpoint: endpoint, Model: model));
        }
        // The current choice is appended when absent, for instance a Whisper model no longer
        // downloaded or a provider no longer set up, so the row can still mark what is in effect.
        var current = CurrentAsr(settings);
        // Matching goes by TimingKey rather than record equality, so a current choice that differs
        // only in fields the key ignores (for example Provider) is not listed twice.
        if (!all.Any(c => c.TimingKey == current.TimingKey)) all.Add(current);
        return all;
    }

    /// Whether the on-device translation route stands for this input and target — only a speech
    /// input has it, and then as far as
    /// <see cref="LiveTranslationCapabilities.OnDeviceTranslationAvailable"/> allows for the target
    /// and the speech model.
    public static bool OnDeviceTranslateAvailable(string targetLanguage, LiveModelSource asr,
                                                  bool speechInput = true) =>
        speechInput && LiveTranslationCapabilities.OnDeviceTranslationAvailable(targetLanguage, asr);

    /// The translation currently in actuation — the selected row's mark.
    public static LiveTranslateChoice CurrentTranslate(LiveTranslationSettings settings,
                                                       string targetLanguage,
                                                       bool speechInput = true) =>
        !settings.UseRemoteTranslation
            && OnDeviceTranslateAvailable(targetLanguage, settings.ModelSource, speechInput)
                ? new LiveTranslateChoice(LiveTranslateChoiceKind.OnDevice)
            : settings.TranslateProvider != LiveTranslateProvider.MTranServer
                ? new LiveTranslateChoice(LiveTranslateChoiceKind.Chat,
                                          Endpoint: settings.RemoteTranslateUrl,
                                          Model:    settings.RemoteChatModel)
                : new LiveTranslateChoice(LiveTranslateChoiceKind.MTran,
                                          Endpoint: settings.MTranServerUrl);

    /// Actuates a translation choice — one remote service at a time, the on-device route being
    /// the only way around it; a chat service keeps its endpoint and model and an MTranServer
    /// keeps its address.
    public static void Apply(LiveTranslationSettings settings, LiveTranslateChoice choice)
    {
        // UseRemoteTranslation is set last in each remote case, after the provider and its
        // endpoint are in place.
        switch (choice.Kind)
        {
            case LiveTranslateChoiceKind.OnDevice:
                // Only the flag is cleared; the provider, URLs and chat model stay as they were,
                // so picking a remote route afterwards restores the earlier remote setup.
                settings.UseRemoteTranslation = false;
                break;
            case LiveTranslateChoiceKind.MTran:
                settings.TranslateProvider = LiveTranslateProvider.MTranServer;
                settings.MTranServerUrl    = choice.Endpoint;
                settings.UseRemoteTranslation = true;
                break;
            default:
                // Any kind other than OnDevice and MTran is stored as an OpenAI-compatible chat
                // provider.
                settings.TranslateProvider = LiveTranslateProvider.OpenAiCompat;
                settings.RemoteTranslateUrl = choice.Endpoint;
                settings.RemoteChatModel    = choice.Model;
                settings.UseRemoteTranslation = true;
                break;
        }
    }

    /// The translation choices — on-device when capable, each usable chat service with each
    /// model it has, and the MTranServer when there is one — plus the current, so nothing
    /// actuated shows unselected.
    public static IReadOnlyList<LiveTranslateChoice> TranslateChoices(LiveTranslationSettings settings,
                                                                      string targetLanguage,
                                                                      bool speechInput = true)
    {
        var all = new List<LiveTranslateChoice>();
        // On-device comes first when it is allowed for this target and speech model.
        if (OnDeviceTranslateAvailable(targetLanguage, settings.ModelSource, speechInput))
            all.Add(new LiveTranslateChoice(LiveTranslateChoiceKind.OnDevice));
        foreach (var preset in LiveTranslationPresets.Chat.Where(settings.IsChatProviderSetUp))
            foreach (var model in preset.Models)
                all.Add(new LiveTranslateChoice(LiveTranslateChoiceKind.Chat,
                                                Endpoint: preset.Endpoint, Model: model));
        // A whitespace-only MTranServer URL counts as none, though the current choice can still
        // bring an MTran entry in below.
        if (settings.MTranServerUrl.Trim().Length > 0)
            all.Add(new LiveTranslateChoice(LiveTranslateChoiceKind.MTran,
                                            Endpoint: settings.MTranServerUrl));
        var current = CurrentTranslate(settings, targetLanguage, speechInput);
        // Matching goes by Id, which joins the kind with the normalized endpoint and model, so a
        // current choice already in the list is not added again.
        if (!all.Any(c => c.Id == current.Id)) all.Add(current);
        return all;
    }

    /// The delay step's readout, formatted in the current culture.
    public static string DelayLabel(double seconds) =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture,
                      Loc.T("Live_SubtitleDelayValue"), seconds);

    /// The service a chat endpoint matches — the endpoint compared after normalization.
    public static LiveProviderPreset? ChatPreset(string endpoint)
    {
        // Both sides are normalized, so spelling differences that normalization removes still
        // match a preset; the first match wins.
        var normalized = LiveTiming.NormalizeEndpoint(endpoint);
        return LiveTranslationPresets.Chat.FirstOrDefault(
            p => LiveTiming.NormalizeEndpoint(p.Endpoint) == normalized);
    }

    /// The service a row names — its preset's name, else the host the endpoint points at, else
    /// "Custom".
    public static string ServiceName(string? preset, string endpoint) =>
        !string.IsNullOrEmpty(preset)
            ? preset
            : Uri.TryCreate(endpoint.Trim(), UriKind.Absolute, out var url) && url.Host.Length > 0
                ? url.Host
                : Loc.T("Live_ProviderCustom");

    /// Service and model together — the service alone when no model is named.
    internal static string Join(string service, string model) =>
        model.Trim().Length > 0 ? service + " · " + model.Trim() : service;
}
