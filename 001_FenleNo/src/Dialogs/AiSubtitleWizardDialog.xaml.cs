/*
 * Edits the live-translation settings for AI subtitles in a content dialog: spoken and target
 * language, a transcription service (an on-device Whisper model or a remote preset or custom
 * endpoint), a translation service (on-device, chat preset, custom, or MTranServer), a per-model
 * subtitle delay, the source and the output format. The constructor fills every combo under the
 * `_loading` guard, then wires the change handlers, then runs `RefreshSections` once. Each change
 * handler re-derives the visible sections, the key notes and whether the primary button is
 * enabled. Typed endpoints, models, delays and secrets are held in per-tag dictionaries and
 * `EndpointSecret` instances, and reach `_settings` only when `Persist` runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Media.Live.Asr;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

/// <summary>
/// Progressive disclosure over the same parameter lists the config file holds: the dialog only shows the
/// group the current engines need, and nothing that has a sensible default.
/// </summary>
public sealed partial class AiSubtitleWizardDialog : ContentDialog
{
    /// <summary>
    /// The settings object that fills the page. `Persist` writes straight back into this same
    /// instance.
    /// </summary>
    private readonly LiveTranslationSettings _settings;
    /// <summary>
    /// Tracks the caller offers as subtitle sources. Each one becomes a "sub:&lt;id&gt;" item in
    /// the source combo.
    /// </summary>
    private readonly IReadOnlyList<(long Id, string Title)> _subtitleTracks;
    /// <summary>
    /// Decides the title, the primary button text, whether the batch section and the
    /// save-next-to-video box appear, and whether the generic "any subtitle" source is offered.
    /// </summary>
    private readonly AiWizardMode _mode;
    /// <summary>
    /// Optional choices saved for one video. Where it is non-null, its language and source values
    /// take precedence over the settings when the initial selections are made.
    /// </summary>
    private readonly AiWizardVideoChoices _video;
    /// <summary>
    /// Cancels the running model download. A new source is created for each download, and the
    /// previous one is cancelled first.
    /// </summary>
    private CancellationTokenSource _downloadCts;
    /// <summary>
    /// Set while code, not the user, changes controls. Handlers check it so that filling a box is
    /// not recorded as an edit and does not start a refresh partway through.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// The transcription, chat and MTran secret boxes each keep typed secrets per endpoint until
    /// `Persist` saves them.
    /// </summary>
    private readonly EndpointSecret _asrKey;
    private readonly EndpointSecret _chatKey;
    private readonly EndpointSecret _mtranToken;

    /// <summary>
    /// Tags stored on the service combo items. A preset's tag is `PresetPrefix` plus its name, and
    /// `TranscribePreset`/`ChatPresetOf` strip the prefix again to find the preset.
    /// </summary>
    private const string OnDeviceTag = "ondevice";
    private const string CustomTag = "custom";
    private const string MTranTag = "mtran";
    private const string PresetPrefix = "preset:";

    /// <summary>
    /// Batch options, read from the checkboxes whenever they are queried. `Persist` does not store
    /// them in the settings.
    /// </summary>
    public bool Recursive => RecursiveCheck.IsChecked == true;
    public bool SkipWithSubtitles => SkipWithSubsCheck.IsChecked == true;
    public bool LowPriority => LowPriorityCheck.IsChecked == true;

    // Timing is a per-model measurement, so a delay typed for one model must not overwrite the
    // measurement of another. Edits are read back as they saw the timing resolved, by exactly the
    // same key, and written as one map when the dialog is applied.
    private readonly Dictionary<string, double> _delayEdits = new();

    // The transcription model and endpoint are one stack in the config, so choosing a service changes
    // the model list, and the URL beside it has to follow rather than stay behind from the previous
    // choice. Only the service in play gets persisted — the alternatives keep their own fields.
    private readonly Dictionary<string, (string Url, string Model)> _asrFields = new();
    /// <summary>
    /// The translation counterpart of `_asrFields`, keyed by translate-service tag. It lets a URL
    /// or model typed for one service survive a switch to another service and back.
    /// </summary>
    private readonly Dictionary<string, (string Url, string Model)> _chatFields = new();

    public AiSubtitleWizardDialog(LiveTranslationSettings settings,
        IReadOnlyList<(long Id, string Title)> subtitleTracks, AiWizardMode mode = AiWizardMode.Player,
        AiWizardVideoChoices video = null)
    {
        // Must run first, because every later step touches the named controls.
        InitializeComponent();
        _settings = settings;
        _subtitleTracks = subtitleTracks;
        _mode = mode;
        _video = video;
        // The secrets are built before `PopulateChoices`, because `ShowAsrFields` and
        // `FillTranslateServices` call `Show` on them while the choices are filled.
        _asrKey = new EndpointSecret(AsrKeyBox, settings.TranscribeApiKeyFor, settings.SetTranscribeApiKeyFor);
        _chatKey = new EndpointSecret(ChatKeyBox, settings.TranslateApiKeyFor, settings.SetTranslateApiKeyFor);
        _mtranToken = new EndpointSecret(MTranTokenBox, settings.MTranTokenFor, settings.SetMTranTokenFor);
        RequestedTheme = FenleNo.Core.Services.ThemeService.Effective;

        ApplyLocalization();

        _loading = true;
        // The `finally` makes sure `_loading` is cleared even if filling throws, so later handlers
        // are not silenced for the life of the dialog.
        try { PopulateChoices(); }
        finally { _loading = false; }
        // Handlers are wired only after the initial selections are made, so those selections do
        // not count as edits. `RefreshSections` then computes the derived state once.
        WireEvents();
        RefreshSections();
    }

    private void ApplyLocalization()
    {
        // Both edit modes share one title. Player and Batch get the wizard title.
        Title = Loc.T(_mode is AiWizardMode.QueueEdit or AiWizardMode.PlayerEdit
            ? "Live_EditSettingsTitle"
            : "Live_WizardTitle");
        // Batch gets its own start text, the two edit modes get "Apply", and every other mode gets
        // the plain start text.
        PrimaryButtonText = Loc.T(
            _mode == AiWizardMode.Batch ? "Live_WizardStartBatch"
            : _mode is AiWizardMode.QueueEdit or AiWizardMode.PlayerEdit ? "Live_Apply" : "Live_WizardStart");
        CloseButtonText = Loc.T("Common_Cancel");

        IntroText.Text = Loc.T(_mode switch
        {
            AiWizardMode.QueueEdit => "Live_EditHintQueue",
            AiWizardMode.PlayerEdit => "Live_EditHintPlayer",
            _ => "Live_WizardSubtitle",
        });
        SpokenTitle.Text = Loc.T("Live_WizardSpokenTitle");
        SpokenHint.Text = Loc.T("Live_WizardSpokenHint");
        TargetTitle.Text = Loc.T("Live_WizardTargetTitle");
        TargetHint.Text = Loc.T("Live_WizardTargetHint");

        AsrTitle.Text = Loc.T("Live_SectionTranscribe");
        AsrHint.Text = Loc.T("Live_WizardAsrHint");
        AsrServiceLabel.Text = Loc.T("Live_TranscribeProvider");
        ModelTitle.Text = Loc.T("Live_WizardModelTitle");
        ModelHint.Text = Loc.T("Live_WizardModelHint");
        DownloadButton.Content = Loc.T("Live_Download");
        AsrModelLabel.Text = Loc.T("Live_TranscribeModel");
        AsrUrlLabel.Text = Loc.T("Live_MTranUrl");
        AsrKeyLabel.Text = Loc.T("Live_ApiKey");
        DelayLabel.Text = Loc.T("Live_SubtitleDelay");
        DelayHint.Text = Loc.T("Live_SubtitleDelayHint");
        DialogueChannelCheck.Content = Loc.T("Live_DialogueChannelOnly");
        DialogueChannelHint.Text = Loc.T("Live_DialogueChannelOnlyDesc");

        TranslateTitle.Text = Loc.T("Live_SectionTranslate");
        TranslateHint.Text = Loc.T("Live_WizardTranslateHint");
        TranslateServiceLabel.Text = Loc.T("Live_TranslateProvider");
        ChatModelLabel.Text = Loc.T("Live_TranslateModel");
        ChatUrlLabel.Text = Loc.T("Live_MTranUrl");
        ChatKeyLabel.Text = Loc.T("Live_ApiKey");
        MTranUrlLabel.Text = Loc.T("Live_MTranUrl");
        MTranTokenLabel.Text = Loc.T("Live_MTranToken");

        SourceTitle.Text = Loc.T("Live_WizardSourceTitle");
        SourceHint.Text = Loc.T("Live_WizardSourceHint");

        OutputTitle.Text = Loc.T("Live_SectionOutput");
        FormatTitle.Text = Loc.T("Live_WizardFormatTitle");
        FormatHint.Text = Loc.T("Live_WizardFormatHint");
        DualCheck.Content = Loc.T("Live_DualLanguage");
        WrapCheck.Content = Loc.T("Live_Wrap");
        MaxCharsLabel.Text = Loc.T("Live_MaxChars");
        SaveNextToVideoCheck.Content = Loc.T("Live_SaveNextToVideo");
        CreditModelsCheck.Content = Loc.T("Live_CreditModels");
        CreditModelsHint.Text = Loc.T("Live_CreditModelsDesc");

        BatchTitle.Text = Loc.T("Live_WizardBatchTitle");
        SkipWithSubsCheck.Content = Loc.T("Live_BatchSkipWithSubs");
        RecursiveCheck.Content = Loc.T("Live_BatchRecursive");
        LowPriorityCheck.Content = Loc.T("Live_BatchLowPriority");

        DisclaimerBar.Message = Loc.T("Live_Disclaimer");

        AutomationProperties.SetName(SpokenCombo, Loc.T("Live_WizardSpokenTitle"));
        AutomationProperties.SetName(TargetCombo, Loc.T("Live_WizardTargetTitle"));
        // Several sections repeat the same captions (model, endpoint, key), so each control needs
        // its section spelled into the accessible name too.
        AutomationProperties.SetName(AsrServiceCombo, Loc.T("Live_SectionTranscribe") + ": " + Loc.T("Live_TranscribeProvider"));
        AutomationProperties.SetName(ModelCombo, Loc.T("Live_WizardModelTitle"));
        AutomationProperties.SetName(AsrModelCombo, Loc.T("Live_SectionTranscribe") + ": " + Loc.T("Live_TranscribeModel"));
        AutomationProperties.SetName(AsrModelBox, Loc.T("Live_SectionTranscribe") + ": " + Loc.T("Live_TranscribeModel"));
        AutomationProperties.SetName(AsrUrlBox, Loc.T("Live_SectionTranscribe") + ": " + Loc.T("Live_MTranUrl"));
        AutomationProperties.SetName(AsrKeyBox, Loc.T("Live_SectionTranscribe") + ": " + Loc.T("Live_ApiKey"));
        AutomationProperties.SetName(DelayCombo, Loc.T("Live_SubtitleDelay"));
        AutomationProperties.SetHelpText(DelayCombo, Loc.T("Live_SubtitleDelayHint"));
        AutomationProperties.SetName(DialogueChannelCheck, Loc.T("Live_DialogueChannelOnly"));
        AutomationProperties.SetHelpText(DialogueChannelCheck, Loc.T("Live_DialogueChannelOnlyDesc"));
        AutomationProperties.SetName(TranslateServiceCombo, Loc.T("Live_SectionTranslate") + ": " + Loc.T("Live_TranslateProvider"));
        AutomationProperties.SetName(ChatModelCombo, Loc.T("Live_SectionTranslate") + ": " + Loc.T("Live_TranslateModel"));
        AutomationProperties.SetName(ChatModelBox, Loc.T("Live_SectionTranslate") + ": " + Loc.T("Live_TranslateModel"));
        AutomationProperties.SetName(ChatUrlBox, Loc.T("Live_SectionTranslate") + ": " + Loc.T("Live_MTranUrl"));
        AutomationProperties.SetName(ChatKeyBox, Loc.T("Live_SectionTranslate") + ": " + Loc.T("Live_ApiKey"));
        AutomationProperties.SetName(MTranUrlBox, Loc.T("Live_ProviderMTran") + ": " + Loc.T("Live_MTranUrl"));
        AutomationProperties.SetName(MTranTokenBox, Loc.T("Live_ProviderMTran") + ": " + Loc.T("Live_MTranToken"));
        AutomationProperties.SetName(SourceCombo, Loc.T("Live_WizardSourceTitle"));
        AutomationProperties.SetName(FormatCombo, Loc.T("Live_WizardFormatTitle"));
        AutomationProperties.SetName(DualCheck, Loc.T("Live_DualLanguage"));
        AutomationProperties.SetName(WrapCheck, Loc.T("Live_Wrap"));
        AutomationProperties.SetName(MaxCharsCombo, Loc.T("Live_MaxChars"));
        AutomationProperties.SetName(SaveNextToVideoCheck, Loc.T("Live_SaveNextToVideo"));
        AutomationProperties.SetName(CreditModelsCheck, Loc.T("Live_CreditModels"));
        AutomationProperties.SetHelpText(CreditModelsCheck, Loc.T("Live_CreditModelsDesc"));
        // A progress bar with nothing saying what it counts is no better than silence
        // for anyone who cannot see it move.
        AutomationProperties.SetName(DownloadProgress, Loc.T("Live_Download"));

        // The batch checkboxes only matter when a folder of files is queued, so they are collapsed
        // in every other mode.
        BatchSection.Visibility = _mode == AiWizardMode.Batch ? Visibility.Visible : Visibility.Collapsed;
        // Saving next to the video only makes sense where a single opened video is involved, which
        // is the two player modes.
        SaveNextToVideoCheck.Visibility = ListsTracks ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// True in the two player modes. These list the actual tracks of an open video instead of
    /// offering a generic subtitle choice.
    /// </summary>
    private bool ListsTracks => _mode is AiWizardMode.Player or AiWizardMode.PlayerEdit;

    // -- choices ------------------------------------------------------------------

    private void PopulateChoices()
    {
        foreach (var lang in LiveLanguages.All)
        {
            // Both language combos get the same list, with the language value as the tag so
            // `SelectByTag` and `Persist` work on it directly.
            SpokenCombo.Items.Add(new ComboBoxItem { Content = LiveLanguages.DisplayName(lang), Tag = lang });
            TargetCombo.Items.Add(new ComboBoxItem { Content = LiveLanguages.DisplayName(lang), Tag = lang });
        }
        // A null `_video`, or a null value inside it, falls back to the stored setting.
        SelectByTag(SpokenCombo, _video?.Spoken ?? _settings.SpokenLanguage);
        SelectByTag(TargetCombo, _video?.Target ?? _settings.TargetLanguage);

        // On-device exists only where the native library does, so its choice is only offered there.
        if (LiveTranslationCapabilities.OnDeviceAsrAvailable)
            AsrServiceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_OnThisDevice"), Tag = OnDeviceTag });
        // Presets are tagged with the prefix plus their name, so a preset is found again by name
        // rather than by its position in the list.
        foreach (var preset in LiveTranslationPresets.Transcribe)
            AsrServiceCombo.Items.Add(new ComboBoxItem { Content = preset.Name, Tag = PresetPrefix + preset.Name });
        AsrServiceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_ProviderCustom"), Tag = CustomTag });
        // If the configured tag is not in the list, `SelectByTag` falls back to the first item.
        SelectByTag(AsrServiceCombo, CurrentAsrTag());

        foreach (var model in WhisperModelStore.Catalogue)
        {
            // Each item reads as quality, size and a check mark if the file is already present.
            // The tag is the model id, which `WhisperModelStore.Find` looks up.
            var size = ByteFormatter.Format(model.Bytes);
            var downloaded = WhisperModelStore.IsDownloaded(model) ? "  ✓" : "";
            ModelCombo.Items.Add(new ComboBoxItem { Content = Loc.T(model.QualityKey) + " · " + size + downloaded, Tag = model.Id });
        }
        SelectByTag(ModelCombo, _settings.EffectiveWhisperModelId);

        // Tags hold whole milliseconds as invariant text, and labels show seconds. For example,
        // 1500 ms is tagged "1500" and labelled with `DelayLabel(1.5)`.
        foreach (int ms in LiveTiming.ChoicesMs)
            DelayCombo.Items.Add(new ComboBoxItem { Content = LiveModelChoices.DelayLabel(ms / 1000.0), Tag = ms.ToString(CultureInfo.InvariantCulture) });
        DialogueChannelCheck.IsChecked = _settings.IsolateDialogueChannel;

        PopulateSources();
        FormatCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_FormatSrt"), Tag = "srt" });
        FormatCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_FormatAss"), Tag = "ass" });
        SelectByTag(FormatCombo, _settings.OutputFormat == LiveOutputFormat.Ass ? "ass" : "srt");
        DualCheck.IsChecked = _settings.DualLanguage;
        // Dual-language output is only offered for ASS, so the checkbox follows the format choice.
        UpdateDualVisibility();

        WrapCheck.IsChecked = _settings.WrapEnabled;
        // A saved value that is not a standard choice is added to the list, so it stays selectable
        // instead of being replaced. For example, choices 32 and 42 with a saved 50 give 32, 42,
        // 50, sorted by `Order()`.
        var charChoices = LiveTranslationSettings.MaxCharsChoices.ToList();
        if (!charChoices.Contains(_settings.MaxCharsPerLine)) charChoices.Add(_settings.MaxCharsPerLine);
        foreach (int chars in charChoices.Order())
            MaxCharsCombo.Items.Add(new ComboBoxItem { Content = chars.ToString(CultureInfo.CurrentCulture), Tag = chars.ToString(CultureInfo.InvariantCulture) });
        SelectByTag(MaxCharsCombo, _settings.MaxCharsPerLine.ToString(CultureInfo.InvariantCulture));
        UpdateMaxCharsVisibility();

        SaveNextToVideoCheck.IsChecked = _settings.SaveNextToVideo;
        CreditModelsCheck.IsChecked = _settings.CreditModels;
        // Low priority is never carried over and starts unchecked each time.
        LowPriorityCheck.IsChecked = false;
        // Runs after the ASR and source combos have selections, because the offered translate
        // services depend on whether ASR is on-device and on the source choice.
        ShowAsrFields();
        FillTranslateServices(CurrentTranslateTag());
        MTranUrlBox.Text = _settings.MTranServerUrl;
        // The token box starts on the saved server URL. `MTranUrlBox` edits retarget it later.
        _mtranToken.Show(_settings.MTranServerUrl);
    }

    /// <summary>
    /// Auto and audio are always listed, "any subtitle" only where no tracks are listed, then the readable
    /// tracks; the choice saved for this video (or in the settings) is selected.
    /// </summary>
    private void PopulateSources()
    {
        // Auto and audio are always present, so `wanted` can only be missing from the list in the
        // subtitle cases.
        SourceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_SourceAuto"), Tag = "auto" });
        SourceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_SourceAudio"), Tag = "audio" });
        // Batch and queue modes have no concrete track list, so they get one generic subtitle
        // entry tagged `SubtitleTag`.
        if (!ListsTracks) SourceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_SourceSubtitle"), Tag = SubtitleTag });
        foreach (var (id, title) in _subtitleTracks)
            SourceCombo.Items.Add(new ComboBoxItem { Content = title, Tag = TrackTag(id) });

        var mode = _video?.SourceMode ?? _settings.SourceMode;
        // A track id below zero means no specific track, and maps to the generic subtitle tag.
        long trackId = _video?.SubtitleTrackId ?? _settings.SubtitleSourceTrackId;
        var wanted = mode switch
        {
            LiveSourceMode.Audio => "audio",
            LiveSourceMode.Subtitle => trackId >= 0 ? TrackTag(trackId) : SubtitleTag,
            _ => "auto",
        };

        // A track chosen for this video may no longer be among the readable ones; keep the choice.
        if (!SourceCombo.Items.OfType<ComboBoxItem>().Any(i => i.Tag as string == wanted))
            SourceCombo.Items.Add(new ComboBoxItem
            {
                Content = wanted == SubtitleTag
                    ? Loc.T("Live_SourceSubtitle")
                    : Loc.T("Live_SourceSubtitle") + " #" + trackId.ToString(CultureInfo.CurrentCulture),
                Tag = wanted,
            });
        SelectByTag(SourceCombo, wanted);
    }

    private const string SubtitleTag = "subtitle";

    /// <summary>
    /// Uses invariant formatting, so `Persist` can parse the number after "sub:" back regardless of
    /// locale.
    /// </summary>
    private static string TrackTag(long id) => "sub:" + id.ToString(CultureInfo.InvariantCulture);

    private void WireEvents()
    {
        WrapCheck.Click += (_, _) => UpdateMaxCharsVisibility();
        // The timing key for on-device ASR includes the model id, so a model change must also
        // reselect the delay.
        ModelCombo.SelectionChanged += (_, _) => { RefreshModelState(); ShowDelay(); };
        // Source and target both affect whether on-device translation is offered, so the whole
        // page is refreshed. This is skipped while code is filling the combos.
        SourceCombo.SelectionChanged += (_, _) => { if (!_loading) RefreshSections(); };
        TargetCombo.SelectionChanged += (_, _) => { if (!_loading) RefreshSections(); };
        // Showing the new service's fields rewrites the URL box, model combo and model box.
        // `_loading` keeps those writes from being stored in `_asrFields` as edits.
        // `RefreshSections` then runs because on-device translation depends on whether ASR is
        // on-device.
        AsrServiceCombo.SelectionChanged += (_, _) => { if (!_loading) { _loading = true; try { ShowAsrFields(); } finally { _loading = false; } RefreshSections(); } };
        // Every edit to the model or URL is recorded under the current service tag and retargets
        // the key box.
        AsrModelCombo.SelectionChanged += (_, _) => AsrFieldEdited();
        AsrModelBox.TextChanged += (_, _) => AsrFieldEdited();
        AsrUrlBox.TextChanged += (_, _) => AsrFieldEdited();
        // The secret itself is recorded by `EndpointSecret`'s own handler. This one only updates
        // the "missing key" note.
        AsrKeyBox.PasswordChanged += (_, _) => RefreshKeyNotes();
        DelayCombo.SelectionChanged += (_, _) =>
        {
            // Skipped when `ShowDelay` selects programmatically. Otherwise the choice is stored
            // under the current model's timing key. For example, tag "2000" stores 2.0 seconds.
            if (_loading || SelectedTag(DelayCombo) is not { } tag
                || !int.TryParse(tag, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ms)) return;
            _delayEdits[CurrentTimingKey()] = ms / 1000.0;
        };
        // Same pattern as the ASR service combo: refill the fields silently, then refresh the
        // page.
        TranslateServiceCombo.SelectionChanged += (_, _) => { if (!_loading) { _loading = true; try { ShowTranslateFields(); } finally { _loading = false; } RefreshSections(); } };
        ChatModelCombo.SelectionChanged += (_, _) => ChatFieldEdited();
        ChatModelBox.TextChanged += (_, _) => ChatFieldEdited();
        ChatUrlBox.TextChanged += (_, _) => ChatFieldEdited();
        ChatKeyBox.PasswordChanged += (_, _) => RefreshKeyNotes();
        MTranUrlBox.TextChanged += (_, _) =>
        {
            if (_loading) return;
            // Moves an unsaved typed token to the new URL, or loads the token stored for it.
            _mtranToken.Retarget(MTranUrlBox.Text);
            UpdatePrimaryEnabled();
        };
    }

    /// <summary>
    /// Null when nothing is selected. `ShowAsrFields` and `PersistSpeechRecognition` treat null as
    /// "nothing to do".
    /// </summary>
    private string AsrTag => SelectedTag(AsrServiceCombo);
    private bool AsrOnDevice => AsrTag == OnDeviceTag;

    /// <summary>
    /// Maps "preset:Name" to the transcription preset with that name. The on-device tag, the custom
    /// tag, null, and names with no match all give null.
    /// </summary>
    private static LiveProviderPreset TranscribePreset(string tag)
        => tag is { Length: > 0 } t && t.StartsWith(PresetPrefix, StringComparison.Ordinal)
            ? LiveTranslationPresets.Transcribe.FirstOrDefault(p => p.Name == t[PresetPrefix.Length..]) : null;

    /// <summary>On-device unless a remote source is configured or on-device is unavailable; otherwise the remote endpoint already configured.</summary>
    private string CurrentAsrTag()
    {
        // A remote source that is already configured, or a machine without the native library,
        // selects the configured remote service.
        if (_settings.ModelSource == LiveModelSource.Remote || !LiveTranslationCapabilities.OnDeviceAsrAvailable)
            return CurrentRemoteAsrTag();
        return OnDeviceTag;
    }

    /// <summary>The remote endpoint already configured: its preset if it is one, Custom otherwise.</summary>
    private string CurrentRemoteAsrTag()
    {
        // An explicit "Custom" provider wins before any attempt to match a preset by URL.
        if (_settings.RemoteTranscribeProvider == "Custom") return CustomTag;
        // When the saved provider and URL resolve to no preset, the service is shown as Custom.
        var preset = LiveTranslationPresets.ResolveTranscribe(_settings.RemoteTranscribeProvider, _settings.RemoteTranscribeUrl);
        return preset is null ? CustomTag : PresetPrefix + preset.Name;
    }

    /// <summary>
    /// Gives the preset name, or "Custom". This string is the key for the URL and model remembered
    /// per provider.
    /// </summary>
    private static string ProviderName(string tag) => TranscribePreset(tag)?.Name ?? "Custom";

    private void ShowAsrFields()
    {
        var tag = AsrTag;
        var onDevice = tag == OnDeviceTag;
        ModelSection.Visibility = onDevice ? Visibility.Visible : Visibility.Collapsed;
        AsrRemoteSection.Visibility = onDevice ? Visibility.Collapsed : Visibility.Visible;
        // With on-device ASR, or no service selected, only the model bar and delay are updated.
        // The remote fields keep whatever they held.
        if (onDevice || tag is null) { RefreshModelState(); ShowDelay(); return; }

        var preset = TranscribePreset(tag);
        var provider = ProviderName(tag);
        bool isCurrent = tag == CurrentRemoteAsrTag();
        // Precedence: an edit made in this dialog first; then the stored URL and model if this tag
        // is the configured service; otherwise the preset endpoint or the provider's saved URL,
        // with the provider's saved model, else the preset's first model, else empty.
        var (url, model) = _asrFields.TryGetValue(tag, out var f) ? f
            : isCurrent ? (_settings.RemoteTranscribeUrl, _settings.RemoteTranscribeModel)
            : (preset?.Endpoint is { Length: > 0 } ? preset.Endpoint : _settings.SavedTranscribeUrl(provider),
               _settings.SavedTranscribeModel(provider) is { Length: > 0 } saved ? saved
                   : (preset?.Models.FirstOrDefault() ?? ""));
        // A preset with a fixed endpoint always uses it, even if an edit or the settings held a
        // different URL.
        if (preset?.Endpoint is { Length: > 0 }) url = preset.Endpoint;

        // The URL box is hidden only when the preset fixes the endpoint. Custom services and
        // presets without an endpoint show it.
        AsrUrlPanel.Visibility = preset?.Endpoint is { Length: > 0 } ? Visibility.Collapsed : Visibility.Visible;
        AsrUrlBox.Text = url;

        bool custom = preset is null;
        AsrModelCombo.Visibility = custom ? Visibility.Collapsed : Visibility.Visible;
        AsrModelBox.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
        AsrModelCombo.Items.Clear();
        if (preset is not null)
        {
            foreach (var m in preset.Models) AsrModelCombo.Items.Add(m);
            // A model outside the preset's list, such as one saved earlier, is appended so it can
            // still be selected.
            if (model.Length > 0 && !preset.Models.Contains(model)) AsrModelCombo.Items.Add(model);
            AsrModelCombo.SelectedItem = model.Length > 0 ? model : preset.Models.FirstOrDefault();
        }
        // For presets the box is emptied, because `AsrModel` reads the combo instead.
        AsrModelBox.Text = custom ? model : "";

        // Loads the secret stored or typed for this endpoint, then updates the note. The delay is
        // reselected because the remote timing key depends on the endpoint and model.
        _asrKey.Show(AsrEndpoint());
        RefreshKeyNotes();
        ShowDelay();
    }

    private string AsrEndpoint()
    {
        var preset = TranscribePreset(AsrTag);
        // A preset with a non-empty endpoint supplies it. Otherwise the trimmed URL box is used.
        return preset is { Endpoint.Length: > 0 } ? preset.Endpoint : AsrUrlBox.Text.Trim();
    }

    private string AsrModel() =>
        (TranscribePreset(AsrTag) is not null ? (AsrModelCombo.SelectedItem as string ?? "") : AsrModelBox.Text).Trim();

    private void AsrFieldEdited()
    {
        // Ignored while code fills the fields, when no service is selected, or when on-device is
        // selected, so only real remote edits reach `_asrFields`.
        if (_loading || AsrTag is not { } tag || tag == OnDeviceTag) return;
        _asrFields[tag] = (AsrUrlBox.Text.Trim(), AsrModel());
        // A typed secret follows the endpoint it was typed for. The delay is reselected because
        // the timing key has changed.
        _asrKey.Retarget(AsrEndpoint());
        RefreshKeyNotes();
        ShowDelay();
        UpdatePrimaryEnabled();
    }

    private string CurrentTimingKey() => AsrOnDevice
        ? LiveTiming.OnDeviceKey(SelectedTag(ModelCombo) ?? _settings.EffectiveWhisperModelId)
        : LiveTiming.RemoteKey(AsrEndpoint(), AsrModel());

    /// <summary>A pending edit wins; otherwise the delay stored for this model, rounded onto the list.</summary>
    private void ShowDelay()
    {
        string key = CurrentTimingKey();
        double seconds = _delayEdits.TryGetValue(key, out double pending) ? pending : _settings.TimingOffset(key);
        // The caller's `_loading` value is saved and restored rather than cleared, because this
        // also runs inside already-guarded fills. Setting it stops the `DelayCombo` handler from
        // recording this programmatic choice as an edit.
        bool prev = _loading; _loading = true;
        try { SelectByTag(DelayCombo, LiveTiming.NearestChoiceMs(seconds).ToString(CultureInfo.InvariantCulture)); }
        finally { _loading = prev; }
    }

    private string TranslateTag => SelectedTag(TranslateServiceCombo);

    private static LiveProviderPreset ChatPresetOf(string tag)
        => tag is { Length: > 0 } t && t.StartsWith(PresetPrefix, StringComparison.Ordinal)
            ? LiveTranslationPresets.Chat.FirstOrDefault(p => p.Name == t[PresetPrefix.Length..]) : null;

    /// <summary>The remote service already configured: MTranServer when set, otherwise its preset or Custom.</summary>
    private string CurrentRemoteTranslateTag()
    {
        if (_settings.TranslateProvider == LiveTranslateProvider.MTranServer) return MTranTag;
        return CurrentChatTag();
    }

    private string CurrentChatTag()
    {
        // A chat preset is recognised from the stored URL alone. Any URL that matches no preset is
        // shown as Custom.
        var preset = LiveModelChoices.ChatPreset(_settings.RemoteTranslateUrl);
        return preset is null ? CustomTag : PresetPrefix + preset.Name;
    }

    private string CurrentTranslateTag()
    {
        // Remote is chosen when the settings ask for it, or when no on-device model fits the
        // current choices.
        if (_settings.UseRemoteTranslation || !OnDeviceTranslateAvailable()) return CurrentRemoteTranslateTag();
        return OnDeviceTag;
    }

    private bool OnDeviceTranslateAvailable() =>
        LiveModelChoices.OnDeviceTranslateAvailable(SelectedTag(TargetCombo) ?? _settings.TargetLanguage,
            AsrOnDevice ? LiveModelSource.WhisperCpp : LiveModelSource.Remote, !ExplicitSubtitleSource);

    /// <summary>
    /// Offers on-device only while the chosen language pair has a bundled model; remote always.
    /// </summary>
    private void FillTranslateServices(string keep)
    {
        // The list is rebuilt on every refresh. `_loading` silences the selection handler while
        // items are cleared and reselected.
        bool prev = _loading; _loading = true;
        try
        {
            TranslateServiceCombo.Items.Clear();
            if (OnDeviceTranslateAvailable())
                TranslateServiceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_OnThisDevice"), Tag = OnDeviceTag });
            foreach (var preset in LiveTranslationPresets.Chat)
                TranslateServiceCombo.Items.Add(new ComboBoxItem { Content = preset.Name, Tag = PresetPrefix + preset.Name });
            TranslateServiceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_ProviderMTran"), Tag = MTranTag });
            TranslateServiceCombo.Items.Add(new ComboBoxItem { Content = Loc.T("Live_ProviderCustom"), Tag = CustomTag });
            // Falls back to the configured remote service when on-device is no longer offered.
            var on = keep == OnDeviceTag && !OnDeviceTranslateAvailable() ? CurrentRemoteTranslateTag() : keep;
            // With no previous selection, the configured remote service is used. `SelectByTag`
            // falls back to the first item if even that tag is absent.
            SelectByTag(TranslateServiceCombo, on ?? CurrentRemoteTranslateTag());
            // The fields are filled inside the guard, so the values they receive are not recorded
            // in `_chatFields` as edits.
            ShowTranslateFields();
        }
        finally { _loading = prev; }
    }

    private void ShowTranslateFields()
    {
        var tag = TranslateTag;
        ChatSection.Visibility = tag is null or OnDeviceTag or MTranTag ? Visibility.Collapsed : Visibility.Visible;
        MTranSection.Visibility = tag == MTranTag ? Visibility.Visible : Visibility.Collapsed;
        // On-device and MTranServer need no chat fields. Only the key note is updated.
        if (tag is null or OnDeviceTag or MTranTag) { RefreshKeyNotes(); return; }

        var preset = ChatPresetOf(tag);
        bool isCurrent = tag == CurrentChatTag();
        // Same precedence as transcription, except that no per-provider saved values exist. A
        // service that is neither edited nor configured gets the preset's endpoint and first
        // model, or empty values for Custom.
        var (url, model) = _chatFields.TryGetValue(tag, out var f) ? f
            : isCurrent ? (_settings.RemoteTranslateUrl, _settings.RemoteChatModel)
            : ((preset?.Endpoint ?? ""), preset?.Models.FirstOrDefault() ?? "");
        // Chat presets always supply their endpoint, so any stored or edited URL is replaced.
        if (preset is not null) url = preset.Endpoint;

        // Only Custom shows the URL box.
        ChatUrlPanel.Visibility = preset is null ? Visibility.Visible : Visibility.Collapsed;
        ChatUrlBox.Text = url;

        bool custom = preset is null;
        ChatModelCombo.Visibility = custom ? Visibility.Collapsed : Visibility.Visible;
        ChatModelBox.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
        ChatModelCombo.Items.Clear();
        if (preset is not null)
        {
            foreach (var m in preset.Models) ChatModelCombo.Items.Add(m);
            // Keeps a non-list model selectable, as on the transcription side.
            if (model.Length > 0 && !preset.Models.Contains(model)) ChatModelCombo.Items.Add(model);
            ChatModelCombo.SelectedItem = model.Length > 0 ? model : preset.Models.FirstOrDefault();
        }
        ChatModelBox.Text = custom ? model : "";

        _chatKey.Show(ChatEndpoint());
        RefreshKeyNotes();
    }

    private string ChatEndpoint()
    {
        var preset = ChatPresetOf(TranslateTag);
        // A chat preset's endpoint is used as it is. Custom reads the trimmed URL box.
        return preset is not null ? preset.Endpoint : ChatUrlBox.Text.Trim();
    }

    private string ChatModel() =>
        (ChatPresetOf(TranslateTag) is not null ? (ChatModelCombo.SelectedItem as string ?? "") : ChatModelBox.Text).Trim();

    private void ChatFieldEdited()
    {
        // Ignored during programmatic fills, with no selection, or for services that have no chat
        // fields.
        if (_loading || TranslateTag is not { } tag || tag is OnDeviceTag or MTranTag) return;
        _chatFields[tag] = (ChatUrlBox.Text.Trim(), ChatModel());
        _chatKey.Retarget(ChatEndpoint());
        RefreshKeyNotes();
        UpdatePrimaryEnabled();
    }

    /// <summary>
    /// Only a concrete "sub:&lt;id&gt;" track counts. The generic subtitle tag and auto do not, so
    /// they still need transcription.
    /// </summary>
    private bool ExplicitSubtitleSource => SelectedTag(SourceCombo) is { } s && s.StartsWith("sub:", StringComparison.Ordinal);

    /// <summary>
    /// Changing a language (or the source) changes which sections are legitimate, so the page has to
    /// follow at once.
    /// </summary>
    private void RefreshSections()
    {
        // The current translate selection is kept where it is still offered.
        FillTranslateServices(TranslateTag);
        RefreshModelState();   // also recomputes the primary button
        RefreshKeyNotes();
        // Called again because `RefreshModelState` returns before recomputing when the model id is
        // unknown.
        UpdatePrimaryEnabled();
    }

    /// <summary>
    /// A secret that is needed here and not saved yet is said so on the page. Only the engine in play
    /// is asked about, like everything else on this page.
    /// </summary>
    private void RefreshKeyNotes()
    {
        // Only a preset with a fixed endpoint warns about an empty key. Custom services, and
        // presets without an endpoint, may run without one.
        var missingAsr = !AsrOnDevice && TranscribePreset(AsrTag) is { Endpoint.Length: > 0 } && AsrKeyBox.Password.Length == 0;
        SetNote(AsrKeyNote, missingAsr);

        var tag = TranslateTag;
        // Any chat preset or custom service with an empty key box gets the note. On-device and
        // MTranServer never do.
        var missingChat = tag is not null && tag is not (OnDeviceTag or MTranTag) && ChatKeyBox.Password.Length == 0;
        SetNote(ChatKeyNote, missingChat);
    }

    private static void SetNote(TextBlock note, bool show)
    {
        // The text is cleared as well as hidden, so nothing is left behind for screen readers.
        note.Text = show ? Loc.T("Live_MissingApiKey") : "";
        note.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The primary button needs a usable transcription — unless a subtitle track is the source — and
    /// a translation service with its endpoint and model (or server URL) filled in.
    /// </summary>
    private void UpdatePrimaryEnabled()
    {
        // An explicit subtitle track skips the transcription check. On-device needs the native
        // library and a downloaded model. Remote needs a non-empty endpoint and model.
        bool ok = ExplicitSubtitleSource
            || (AsrOnDevice
                ? WhisperNative.IsAvailable && WhisperModelStore.Find(SelectedTag(ModelCombo) ?? _settings.EffectiveWhisperModelId) is { } m
                    && WhisperModelStore.IsDownloaded(m)
                : AsrEndpoint().Length > 0 && AsrModel().Length > 0);
        // For example, an MTranServer URL of only spaces disables the button, while on-device
        // translation or no selection adds no requirement.
        ok = TranslateTag switch
        {
            null => ok,
            OnDeviceTag => ok,
            MTranTag => ok && MTranUrlBox.Text.Trim().Length > 0,
            _ => ok && ChatEndpoint().Length > 0 && ChatModel().Length > 0,
        };
        IsPrimaryButtonEnabled = ok;
    }

    // -- format / chars visibility -------------------------------------------------

    private void Format_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateDualVisibility();

    private void UpdateDualVisibility()
        => DualCheck.Visibility = SelectedTag(FormatCombo) == "ass" ? Visibility.Visible : Visibility.Collapsed;

    private void UpdateMaxCharsVisibility()
        => MaxCharsPanel.Visibility = WrapCheck.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

    // -- model state / download ----------------------------------------------------

    private void RefreshModelState()
    {
        var model = WhisperModelStore.Find(SelectedTag(ModelCombo) ?? _settings.EffectiveWhisperModelId);
        // An unknown model id leaves the bar and the primary button as they were.
        if (model is null) return;
        // Without the native library a download would not help, so the download button is hidden
        // and a warning is shown.
        if (!WhisperNative.IsAvailable)
        {
            ModelBar.Severity = InfoBarSeverity.Warning;
            ModelBar.Message = Loc.T("Live_ErrorWhisperUnavailable");
            ModelBar.IsOpen = true;
            DownloadButton.Visibility = Visibility.Collapsed;
            UpdatePrimaryEnabled();
            return;
        }
        bool downloaded = WhisperModelStore.IsDownloaded(model);
        ModelBar.Severity = downloaded ? InfoBarSeverity.Success : InfoBarSeverity.Informational;
        // A missing model shows its size from the catalogue and the download button. A present one
        // shows ready and hides the button.
        ModelBar.Message = downloaded
            ? Loc.T("Live_ModelReady")
            : string.Format(CultureInfo.CurrentCulture, Loc.T("Live_ModelNeedsDownload"), ByteFormatter.Format(model.Bytes));
        ModelBar.IsOpen = true;
        DownloadButton.Visibility = downloaded ? Visibility.Collapsed : Visibility.Visible;
        UpdatePrimaryEnabled();
    }

    /// <summary>
    /// The handler is async void, as UI event handlers are, and catches only cancellation. It runs
    /// on the UI thread between awaits.
    /// </summary>
    private async void Download_Click(object sender, RoutedEventArgs e)
    {
        var model = WhisperModelStore.Find(SelectedTag(ModelCombo) ?? _settings.EffectiveWhisperModelId);
        if (model is null) return;

        // Any earlier download is cancelled before its token source is replaced.
        _downloadCts?.Cancel();
        _downloadCts = new CancellationTokenSource();
        // The button stays disabled for the whole download, so a second click cannot start a
        // second download on top of this one.
        DownloadButton.IsEnabled = false;
        DownloadProgress.Visibility = Visibility.Visible;
        DownloadProgress.Value = 0;
        ModelBar.Severity = InfoBarSeverity.Informational;
        ModelBar.Message = Loc.T("Live_ModelDownloading");

        // `Progress<T>` posts to the context it was created on, here the UI thread, so controls
        // can be updated directly. For example, a fraction of 0.456 gives a bar value of 45.6 and
        // a message showing 46.
        var progress = new Progress<double>(fraction =>
        {
            DownloadProgress.Value = fraction * 100;
            ModelBar.Message = string.Format(CultureInfo.CurrentCulture,
                Loc.T("Live_ModelDownloadingPercent"), (int)Math.Round(fraction * 100));
        });

        bool ok;
        // Cancellation is reported the same way as any other failure that returns false.
        try { ok = await WhisperModelStore.DownloadAsync(model, progress, _downloadCts.Token); }
        catch (OperationCanceledException) { ok = false; }

        DownloadButton.IsEnabled = true;
        DownloadProgress.Visibility = Visibility.Collapsed;
        // On failure the button is re-enabled and still visible, so a retry is one click.
        if (!ok)
        {
            ModelBar.Severity = InfoBarSeverity.Error;
            ModelBar.Message = Loc.T("Live_ModelDownloadFailed");
            return;
        }
        // On success this hides the button, shows the ready state and re-enables the primary
        // button if everything else is filled.
        RefreshModelState();
    }

    // -- apply ---------------------------------------------------------------------

    /// <summary>Writes the choices back into the settings.</summary>
    public void Persist()
    {
        if (SelectedTag(SpokenCombo) is { } spoken) _settings.SpokenLanguage = spoken;
        if (SelectedTag(TargetCombo) is { } target) _settings.TargetLanguage = target;
        // The Whisper model id is stored even when a remote service is selected, so it is already
        // chosen the next time on-device is used.
        if (SelectedTag(ModelCombo) is { } model) _settings.WhisperModelId = model;

        // Only the engine in play is overwritten — the alternatives keep their saved values.
        PersistSpeechRecognition();
        PersistTranslation();
        // Delays are written as one map, and only when at least one was picked. Untouched models
        // keep their measured timing.
        if (_delayEdits.Count > 0) _settings.SetTimingOffsets(_delayEdits);

        _settings.IsolateDialogueChannel = DialogueChannelCheck.IsChecked == true;

        // Maps the source tag back to a mode and track id. Every case except a concrete track
        // stores -1.
        switch (SelectedTag(SourceCombo))
        {
            case "audio":
                _settings.SourceMode = LiveSourceMode.Audio;
                _settings.SubtitleSourceTrackId = -1;
                break;
            // For example, "sub:12" parses to track 12. A tag whose number does not parse falls
            // through to the default and is stored as Auto.
            case var tag when tag is not null && tag.StartsWith("sub:", StringComparison.Ordinal)
                && int.TryParse(tag.AsSpan(4), NumberStyles.Integer, CultureInfo.InvariantCulture, out int trackId):
                _settings.SourceMode = LiveSourceMode.Subtitle;
                _settings.SubtitleSourceTrackId = trackId;
                break;
            case SubtitleTag:
                _settings.SourceMode = LiveSourceMode.Subtitle;
                _settings.SubtitleSourceTrackId = -1;
                break;
            default:
                _settings.SourceMode = LiveSourceMode.Auto;
                _settings.SubtitleSourceTrackId = -1;
                break;
        }

        _settings.OutputFormat = SelectedTag(FormatCombo) == "ass" ? LiveOutputFormat.Ass : LiveOutputFormat.Srt;
        // The dual-language flag is written only for ASS, so choosing SRT keeps the previous dual
        // setting for later.
        if (_settings.OutputFormat == LiveOutputFormat.Ass) _settings.DualLanguage = DualCheck.IsChecked == true;

        _settings.WrapEnabled = WrapCheck.IsChecked == true;
        // The tag is invariant text, so parsing never depends on locale. An unparsable tag leaves
        // the stored value unchanged.
        if (SelectedTag(MaxCharsCombo) is { } chars && int.TryParse(chars, NumberStyles.Integer, CultureInfo.InvariantCulture, out int maxChars))
            _settings.MaxCharsPerLine = maxChars;

        // Outside the player modes the checkbox is hidden, so its value is not written.
        if (ListsTracks) _settings.SaveNextToVideo = SaveNextToVideoCheck.IsChecked == true;
        _settings.CreditModels = CreditModelsCheck.IsChecked == true;
        // Applying the dialog always turns live translation on.
        _settings.Enabled = true;
    }

    private void PersistSpeechRecognition()
    {
        // Secrets typed for any endpoint are saved first, whichever service ends up selected.
        _asrKey.Save();
        // On-device only switches the source. The remote provider, URL and model stay stored for a
        // later switch back.
        if (AsrOnDevice) { _settings.ModelSource = LiveModelSource.WhisperCpp; return; }
        // With no service selected, the remote fields are left as they are and the model source is
        // not changed.
        if (AsrTag is not { } tag) return;

        var preset = TranscribePreset(tag);
        var provider = ProviderName(tag);
        var url = AsrEndpoint();
        var model = AsrModel();
        _settings.RemoteTranscribeProvider = provider;
        _settings.RemoteTranscribeUrl = url;
        _settings.RemoteTranscribeModel = model;
        // A preset's endpoint is fixed, so there is nothing per-provider to remember about it;
        // the model is remembered per provider so a provider switch can bring it back.
        if (preset is not { Endpoint.Length: > 0 })
            _settings.SaveTranscribeUrl(provider, url);
        // An empty model is not remembered, so an earlier saved model for the provider is kept.
        if (model.Length > 0) _settings.SaveTranscribeModel(provider, model);
        _settings.ModelSource = LiveModelSource.Remote;
    }

    private void PersistTranslation()
    {
        // Both secret boxes save every endpoint that had a typed value, even if the selected
        // service uses neither.
        _chatKey.Save();
        _mtranToken.Save();
        switch (TranslateTag)
        {
            case OnDeviceTag:
                // Only the flag changes. The remote provider, URL and model stay stored.
                _settings.UseRemoteTranslation = false;
                break;
            case MTranTag:
                _settings.TranslateProvider = LiveTranslateProvider.MTranServer;
                _settings.MTranServerUrl = MTranUrlBox.Text.Trim();
                _settings.UseRemoteTranslation = true;
                // Preset/Custom keep their own saved endpoint and model for their next selection.
                break;
            // With no selection, nothing about translation is written.
            case null:
                break;
            default:
                // Every chat preset and Custom are stored as OpenAI-compatible, with the shown
                // endpoint and model.
                _settings.TranslateProvider = LiveTranslateProvider.OpenAiCompat;
                _settings.RemoteTranslateUrl = ChatEndpoint();
                _settings.RemoteChatModel = ChatModel();
                _settings.UseRemoteTranslation = true;
                break;
        }
    }

    // -- combo helpers -------------------------------------------------------------

    private static void SelectByTag(ComboBox combo, string tag)
    {
        // The first item whose tag matches is selected. Only `ComboBoxItem` entries with string
        // tags can match.
        foreach (var item in combo.Items)
            if (item is ComboBoxItem c && c.Tag as string == tag) { combo.SelectedItem = item; return; }
        // With no match the first item is selected. An empty combo keeps no selection.
        if (combo.Items.Count > 0) combo.SelectedIndex = 0;
    }

    /// <summary>
    /// Null when nothing is selected or the item has no string tag. The model combos hold plain
    /// strings and are read through `SelectedItem` instead.
    /// </summary>
    private static string SelectedTag(ComboBox combo) => (combo.SelectedItem as ComboBoxItem)?.Tag as string;

    // -- secrets -------------------------------------------------------------------

    /// <summary>
    /// One secret box shared by the endpoints of a section: what is shown follows the endpoint, and
    /// what is typed is kept per endpoint until it is saved.
    /// </summary>
    private sealed class EndpointSecret
    {
        /// <summary>
        /// `_saved` looks up the stored secret for an endpoint, and `_save` writes one back.
        /// `_typed` marks input since the last `Show`. `_filling` silences the handler during
        /// `Fill`. `_edits` holds typed secrets keyed by normalized endpoint. `_shown` is the value
        /// last filled in.
        /// </summary>
        private readonly PasswordBox _box;
        private readonly Func<string, string> _saved;
        private readonly Action<string, string> _save;
        private bool _typed;
        private bool _filling;
        private readonly Dictionary<string, string> _edits = new();
        private string _endpoint = "";
        private string _shown = "";

        public EndpointSecret(PasswordBox box, Func<string, string> saved, Action<string, string> save)
        {
            _box = box;
            _saved = saved;
            _save = save;
            box.PasswordChanged += (_, _) =>
            {
                // Programmatic fills are skipped. So is a change that reports exactly the value
                // just shown before anything was typed.
                if (_filling || (!_typed && box.Password == _shown)) return;
                // Edits are keyed by the normalized endpoint, so `Fill`, `Retarget` and `Save` all
                // agree on the key.
                _edits[LiveTiming.NormalizeEndpoint(_endpoint)] = box.Password;
                _typed = true;
            };
        }

        public void Show(string endpoint)
        {
            _endpoint = endpoint;
            // A new section shows the secret as untouched, so a later `Retarget` refills the box
            // instead of moving whatever it holds.
            _typed = false;
            Fill();
        }

        /// <summary>A typed secret moves with its endpoint; an untouched one is refilled for the new endpoint.</summary>
        public void Retarget(string endpoint)
        {
            var from = LiveTiming.NormalizeEndpoint(_endpoint);
            var to = LiveTiming.NormalizeEndpoint(endpoint);
            // Endpoints that normalize to the same key need neither a move nor a refill.
            if (from == to) return;
            _endpoint = endpoint;
            // For example, after typing a key and then editing the URL, the typed key is removed
            // from the old endpoint and stored under the new one. It is never saved for an
            // endpoint it was not meant for.
            if (_typed)
            {
                _edits.Remove(from);
                _edits[to] = _box.Password;
                return;
            }
            // An untouched box is refilled with whatever is edited or stored for the new endpoint.
            Fill();
        }

        public void Save()
        {
            // Every endpoint with a typed secret is written, not only the one currently shown.
            // Endpoints that were never typed for are not touched.
            foreach (var (endpoint, secret) in _edits)
                _save(endpoint, secret);
        }

        private void Fill()
        {
            _filling = true;
            try
            {
                // A pending edit for this endpoint wins. Otherwise the stored secret is looked up
                // using the endpoint as given.
                _shown = _edits.TryGetValue(LiveTiming.NormalizeEndpoint(_endpoint), out var edited) ? edited : _saved(_endpoint);
                _box.Password = _shown;
            }
            finally { _filling = false; }
        }
    }
}
