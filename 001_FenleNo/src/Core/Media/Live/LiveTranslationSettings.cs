using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FenleNo.Core.Media.Live.Asr;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// The live-translation settings as one typed object over SettingsStore.
/// Every setter raises Changed.
/// </summary>
public sealed class LiveTranslationSettings
{
    public LiveTranslationSettings(SettingsStore store)
    {
        _store = store;
        // Both migrations run here, before any handler can subscribe, and write the store
        // directly, so construction never raises Changed. Each is guarded by its own flag, so
        // later constructions skip it.
        MigratePerEndpointKeys();
        MigrateTimingOffsets();
    }

    /// <summary>
    /// Raised after every write, including secret writes and writes of an unchanged value. It
    /// carries no key, so listeners re-read what they need.
    /// </summary>
    public event Action? Changed;

    private void Notify() => Changed?.Invoke();

    public bool Enabled
    {
        get => _store.GetBool($"{Prefix}enabled");
        // The string Set helper cannot take a bool, so typed setters write the store and call
        // Notify themselves.
        set { _store.Set($"{Prefix}enabled", value); Notify(); }
    }

    public string SpokenLanguage
    {
        get => Get("spokenLanguage", "en");
        set => Set("spokenLanguage", value);
    }

    public string TargetLanguage
    {
        // The device default is computed on each read and is not stored until a value is set.
        get => Get("targetLanguage", LiveLanguages.DeviceDefault());
        set => Set("targetLanguage", value);
    }

    public LiveSourceMode SourceMode
    {
        // Any unrecognised stored string reads as Auto. Stored names must stay in step with the
        // setter's mapping.
        get => Get("sourceMode", "auto") switch
        {
            "audio" => LiveSourceMode.Audio,
            "subtitle" => LiveSourceMode.Subtitle,
            _ => LiveSourceMode.Auto,
        };
        set => Set("sourceMode", value switch
        {
            LiveSourceMode.Audio => "audio",
            LiveSourceMode.Subtitle => "subtitle",
            _ => "auto",
        });
    }

    /// <summary>
    /// The embedded track the subtitle source switched to (-1 when none was picked).
    /// </summary>
    public int SubtitleSourceTrackId
    {
        // -1 is the "no track picked" sentinel.
        get => _store.GetInt($"{Prefix}subtitleSourceTrackId", -1);
        set { _store.Set($"{Prefix}subtitleSourceTrackId", value); Notify(); }
    }

    /// <summary>
    /// What Auto does when embedded subtitles turn out to be unusable. Off by default.
    /// </summary>
    public bool AutoEnableForNoSubtitles
    {
        get => _store.GetBool($"{Prefix}autoEnableNoSubs");
        set { _store.Set($"{Prefix}autoEnableNoSubs", value); Notify(); }
    }

    /// <summary>
    /// When on, navigating to the next/previous video inside a playlist
    /// carries live translation over instead of stopping at the changeover.
    /// Off by default.
    /// </summary>
    public bool ContinueInPlaylist
    {
        get => _store.GetBool($"{Prefix}continueInPlaylist");
        set { _store.Set($"{Prefix}continueInPlaylist", value); Notify(); }
    }

    public LiveModelSource ModelSource
    {
        // Anything other than "remote" reads as WhisperCpp.
        get => Get("modelSource", "whisper") == "remote"
            ? LiveModelSource.Remote
            : LiveModelSource.WhisperCpp;
        set => Set("modelSource", value == LiveModelSource.Remote ? "remote" : "whisper");
    }

    public string WhisperModelId
    {
        get => Get("whisperModel", "base");
        set => Set("whisperModel", value);
    }

    public bool UseGpu
    {
        get => _store.GetBool($"{Prefix}useGpu", true);
        set { _store.Set($"{Prefix}useGpu", value); Notify(); }
    }

    /// <summary>
    /// Which GPU to run on; empty by default.
    /// </summary>
    public string GpuDevice
    {
        get => Get("gpuDevice", "");
        set => Set("gpuDevice", value);
    }

    /// <summary>
    /// Keep only the voiced audio before transcription. On by default.
    /// </summary>
    public bool IsolateDialogueChannel
    {
        get => _store.GetBool($"{Prefix}isolateDialogueChannel", true);
        set { _store.Set($"{Prefix}isolateDialogueChannel", value); Notify(); }
    }

    /// <summary>
    /// Remote transcription: the display name of the preset the URL/key
    /// came from.
    /// </summary>
    public string RemoteTranscribeProvider
    {
        get => Get("transcribeProvider", "OpenAI Whisper");
        set => Set("transcribeProvider", value);
    }

    public string RemoteTranscribeUrl
    {
        get => Get("transcribeUrl", "https://api.openai.com/v1/audio/transcriptions");
        set => Set("transcribeUrl", value);
    }

    public string RemoteTranscribeModel
    {
        get => Get("transcribeModel", "whisper-1");
        set => Set("transcribeModel", value);
    }

    public string RemoteTranscribeApiKey
    {
        // The key follows the current URL, so after RemoteTranscribeUrl changes this returns the
        // new URL's key, or empty if none was saved.
        get => TranscribeApiKeyFor(RemoteTranscribeUrl);
        set => SetTranscribeApiKeyFor(RemoteTranscribeUrl, value);
    }

    /// <summary>
    /// Stored per endpoint, so switching endpoint cycles the active key
    /// instead of leaking it into the newly selected endpoint.
    /// </summary>
    public string TranscribeApiKeyFor(string endpoint) =>
        GetSecret(LiveTiming.SecretName(TranscribeKeyKind, endpoint));

    /// <summary>
    /// An empty key clears only this endpoint's entry.
    /// </summary>
    public void SetTranscribeApiKeyFor(string endpoint, string key) =>
        SetSecret(LiveTiming.SecretName(TranscribeKeyKind, endpoint), key);

    /// <summary>
    /// Last URL typed for a transcribe provider, kept per provider.
    /// </summary>
    public string SavedTranscribeUrl(string provider) =>
        Get("transcribeUrl." + provider, "");

    /// <summary>
    /// The provider name is part of the store key ("live.transcribeUrl." + provider), so a renamed
    /// preset loses its saved URL.
    /// </summary>
    public void SaveTranscribeUrl(string provider, string url) =>
        Set("transcribeUrl." + provider, url);

    /// <summary>The model typed for a Custom transcribe provider.</summary>
    public string SavedTranscribeModel(string provider) =>
        Get("transcribeModel." + provider, "");

    public void SaveTranscribeModel(string provider, string model) =>
        Set("transcribeModel." + provider, model);

    /// <summary>
    /// Every remembered offset, keyed by timing key.
    /// </summary>
    public IReadOnlyDictionary<string, double> TimingOffsets =>
        LiveTiming.ParseMap(Get(TimingOffsetsKey, ""));

    /// <summary>
    /// Parses the whole map on every call.
    /// </summary>
    public double TimingOffset(string timingKey) =>
        LiveTiming.Offset(TimingOffsets, timingKey);

    /// <summary>
    /// A single entry takes the batch path, so there is one write and one Changed.
    /// </summary>
    public void SetTimingOffset(string timingKey, double seconds) =>
        SetTimingOffsets(new[] { new KeyValuePair<string, double>(timingKey, seconds) });

    /// <summary>Writes several entries in one store pass.</summary>
    public void SetTimingOffsets(IEnumerable<KeyValuePair<string, double>> values)
    {
        // Read-modify-write: keys not in values are kept. For a key repeated in values, the last
        // entry wins.
        var all = LiveTiming.ParseMap(Get(TimingOffsetsKey, ""));
        foreach (var (key, seconds) in values)
            all[key] = seconds;
        Set(TimingOffsetsKey, LiveTiming.SerializeMap(all));
    }

    /// <summary>
    /// The timing key the active subtitle source is measured under. Encodes
    /// both the path and the model, so each keeps a separate offset.
    /// </summary>
    public string ActiveTimingKey => LiveTiming.Key(
        ModelSource == LiveModelSource.Remote,
        EffectiveWhisperModelId,
        RemoteTranscribeUrl,
        RemoteTranscribeModel);

    /// <summary>The offset for the subtitle source that is currently configured.</summary>
    public double ActiveTimingOffset
    {
        // The key is recomputed on each access, so switching model or URL switches which offset is
        // read and written.
        get => TimingOffset(ActiveTimingKey);
        set => SetTimingOffset(ActiveTimingKey, value);
    }

    public bool UseRemoteTranslation
    {
        get => _store.GetBool($"{Prefix}useRemoteTranslation", true);
        set { _store.Set($"{Prefix}useRemoteTranslation", value); Notify(); }
    }

    public LiveTranslateProvider TranslateProvider
    {
        get => Get("translateProvider", "openai") == "mtran"
            ? LiveTranslateProvider.MTranServer
            : LiveTranslateProvider.OpenAiCompat;
        set => Set("translateProvider",
            value == LiveTranslateProvider.MTranServer ? "mtran" : "openai");
    }

    public string RemoteTranslateUrl
    {
        get => Get("translateUrl", "https://api.openai.com/v1/chat/completions");
        set => Set("translateUrl", value);
    }

    public string RemoteChatModel
    {
        get => Get("chatModel", "gpt-4o-mini");
        set => Set("chatModel", value);
    }

    public string RemoteApiKey
    {
        get => TranslateApiKeyFor(RemoteTranslateUrl);
        // Keyed by RemoteTranslateUrl under TranslateKeyKind. The MTran token uses MTranTokenKind
        // instead.
        set => SetTranslateApiKeyFor(RemoteTranslateUrl, value);
    }

    /// <summary>
    /// Stored per chat endpoint, like the transcribe key.
    /// </summary>
    public string TranslateApiKeyFor(string endpoint) =>
        GetSecret(LiveTiming.SecretName(TranslateKeyKind, endpoint));

    public void SetTranslateApiKeyFor(string endpoint, string key) =>
        SetSecret(LiveTiming.SecretName(TranslateKeyKind, endpoint), key);

    public string MTranServerUrl
    {
        get => Get("mtranUrl", "");
        set => Set("mtranUrl", value);
    }

    /// <summary>
    /// Token for the MTran server, stored per URL so switching servers cycles
    /// the active token instead of overwriting one shared value.
    /// </summary>
    public string MTranServerToken
    {
        get => MTranTokenFor(MTranServerUrl);
        set => SetMTranTokenFor(MTranServerUrl, value);
    }

    public string MTranTokenFor(string url) => GetSecret(LiveTiming.SecretName(MTranTokenKind, url));

    public void SetMTranTokenFor(string url, string token)
        => SetSecret(LiveTiming.SecretName(MTranTokenKind, url), token);

    public LiveOutputFormat OutputFormat
    {
        // Anything other than "ass" reads as Srt.
        get => Get("outputFormat", "srt") == "ass" ? LiveOutputFormat.Ass : LiveOutputFormat.Srt;
        set => Set("outputFormat", value == LiveOutputFormat.Ass ? "ass" : "srt");
    }

    /// <summary>Emit the translation and the source as two stacked lines.</summary>
    public bool DualLanguage
    {
        get => _store.GetBool($"{Prefix}dualLanguage");
        set { _store.Set($"{Prefix}dualLanguage", value); Notify(); }
    }

    /// <summary>Balance long lines onto two rows.</summary>
    public bool WrapEnabled
    {
        get => _store.GetBool($"{Prefix}wrapEnabled", true);
        set { _store.Set($"{Prefix}wrapEnabled", value); Notify(); }
    }

    public static readonly IReadOnlyList<int> MaxCharsChoices = [30, 36, 42, 50, 60, 72];

    public int MaxCharsPerLine
    {
        // The default of 42 is one of MaxCharsChoices.
        get => _store.GetInt($"{Prefix}maxCharsPerLine", 42);
        set { _store.Set($"{Prefix}maxCharsPerLine", value); Notify(); }
    }

    public bool SaveNextToVideo
    {
        get => _store.GetBool($"{Prefix}saveNextToVideo", true);
        set { _store.Set($"{Prefix}saveNextToVideo", value); Notify(); }
    }

    /// <summary>Append model attribution to generated subtitles.</summary>
    public bool CreditModels
    {
        get => _store.GetBool($"{Prefix}creditModels");
        set { _store.Set($"{Prefix}creditModels", value); Notify(); }
    }

    public bool CanTranslateOnDevice =>
        LiveTranslationCapabilities.OnDeviceTranslationAvailable(TargetLanguage, ModelSource);

    /// <summary>
    /// True when on-device translation is possible and remote translation is off.
    /// </summary>
    public bool UsesWhisperTranslateTask => CanTranslateOnDevice && !UseRemoteTranslation;

    /// <summary>
    /// Remote endpoint config for a processor, built from the current settings.
    /// </summary>
    public RemoteEndpointConfig BuildRemoteConfig()
    {
        // In MTran mode the URL and key are swapped for the MTran server's. ChatModel is passed
        // either way. Keys are decrypted on every build.
        var mtran = TranslateProvider == LiveTranslateProvider.MTranServer;
        return new RemoteEndpointConfig
        {
            TranscribeUrl = RemoteTranscribeUrl,
            TranscribeModel = RemoteTranscribeModel,
            TranscribeApiKey = RemoteTranscribeApiKey,
            TranslateUrl = mtran ? MTranServerUrl : RemoteTranslateUrl,
            ChatModel = RemoteChatModel,
            TranslateApiKey = mtran ? MTranServerToken : RemoteApiKey,
            TranslateProvider = TranslateProvider,
        };
    }

    /// <summary>
    /// Resolves a model path for the saved id (or the base model when the saved
    /// id is not in the catalogue); null when that model is not downloaded.
    /// </summary>
    public string? ResolvedWhisperModelPath()
    {
        // Falls back to "base" when the saved id is unknown. It returns null if "base" is also
        // missing from the catalogue.
        var model = WhisperModelStore.Find(WhisperModelId)
            ?? WhisperModelStore.Find("base");
        if (model is null || !WhisperModelStore.IsDownloaded(model))
            return null;
        return WhisperModelStore.ModelPath(model);
    }

    /// <summary>
    /// The Whisper model id actually in use: the saved id when it is known, else
    /// the base model. Used to key the timing offset.
    /// </summary>
    public string EffectiveWhisperModelId =>
        (WhisperModelStore.Find(WhisperModelId) ?? WhisperModelStore.Find("base"))?.Id ?? "base";

    // A preset with a built-in endpoint is set up once its key is stored;
    // otherwise the URL saved under its name must be non-blank.
    public bool IsTranscribeProviderSetUp(LiveProviderPreset preset)
    {
        if (preset.Endpoint.Length != 0)
            return TranscribeApiKeyFor(preset.Endpoint).Length > 0;
        // Trim so a whitespace-only URL counts as not set up.
        return SavedTranscribeUrl(preset.Name).Trim().Length > 0;
    }

    // A chat preset is set up once a key is stored for its endpoint.
    public bool IsChatProviderSetUp(LiveProviderPreset preset)
        => TranslateApiKeyFor(preset.Endpoint).Length > 0;

    // Keys used to sit on one shared "transcribeApiKey" / "translateApiKey" /
    // "mtranToken" value. Copy the existing shared value onto the currently
    // active endpoint, once, without clobbering a key already set there.
    private void MigratePerEndpointKeys()
    {
        void Move(string kind, string endpoint)
        {
            var legacy = _store.Get($"{Prefix}{kind}", "");
            var scoped = $"{Prefix}{LiveTiming.SecretName(kind, endpoint)}";
            // Skips when there is no legacy value or the endpoint already has one, so a key
            // entered later is never overwritten. The legacy value is left in place.
            if (legacy.Length == 0 || _store.Get(scoped, "").Length > 0) return;
            _store.Set(scoped, legacy);
        }

        // The flag is set only after all three moves. If one throws, the next construction reruns
        // them, and that is harmless because Move never overwrites.
        if (_store.GetBool($"{Prefix}keysPerEndpointMigratedV1")) return;
        Move(TranscribeKeyKind, RemoteTranscribeUrl);
        Move(TranslateKeyKind, RemoteTranslateUrl);
        Move(MTranTokenKind, MTranServerUrl);
        _store.Set($"{Prefix}keysPerEndpointMigratedV1", true);
    }

    /// <summary>
    /// Move the two legacy single "live.timingOffset.*" values onto the per-path,
    /// per-model map, once.
    /// </summary>
    private void MigrateTimingOffsets()
    {
        if (_store.GetBool($"{Prefix}timingOffsetsMigratedV1")) return;
        // Legacy offsets are attributed to whichever model and URL are active at migration time.
        var migrated = LiveTiming.Migrate(
            TimingOffsets,
            LiveTiming.ParseLegacy(_store.Get($"{Prefix}timingOffset.onDevice", "")),
            LiveTiming.OnDeviceKey(EffectiveWhisperModelId),
            LiveTiming.ParseLegacy(_store.Get($"{Prefix}timingOffset.remote", "")),
            LiveTiming.RemoteKey(RemoteTranscribeUrl, RemoteTranscribeModel));
        // Writes the map only when something migrated, but the flag is set either way.
        if (migrated.Count > 0)
            _store.Set($"{Prefix}{TimingOffsetsKey}", LiveTiming.SerializeMap(migrated));
        _store.Set($"{Prefix}timingOffsetsMigratedV1", true);
    }

    private string Get(string key, string fallback) => _store.Get($"{Prefix}{key}", fallback);

    private void Set(string key, string value)
    {
        _store.Set($"{Prefix}{key}", value);
        Notify();
    }

    /// <summary>The key is read back as empty rather than thrown on if it can not be decrypted, e.g. for another user.</summary>
    private string GetSecret(string key)
    {
        var blob = _store.Get($"{Prefix}{key}", "");
        // Empty means no key stored.
        if (blob.Length == 0) return "";
        try
        {
            var plain = ProtectedData.Unprotect(Convert.FromBase64String(blob), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException)
        {
            return "";
        }
    }

    /// <summary>Empty clears the key. Encrypted for the current user.</summary>
    private void SetSecret(string key, string value)
    {
        if (value.Length == 0)
        {
            // Clearing writes empty rather than removing the entry.
            _store.Set($"{Prefix}{key}", "");
        }
        else
        {
            try
            {
                var blob = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
                _store.Set($"{Prefix}{key}", Convert.ToBase64String(blob));
            }
            catch (CryptographicException)
            {
                // If encryption fails the entry is emptied, so the previous key for this name does
                // not survive.
                _store.Set($"{Prefix}{key}", "");
            }
        }
        // Changed fires on all three paths.
        Notify();
    }

    /// <summary>
    /// Prepended to every store key, secret names included. Renaming any of these constants orphans
    /// values already stored.
    /// </summary>
    private const string Prefix = "live.";
    private const string TimingOffsetsKey = "timingOffsets";
    private const string TranscribeKeyKind = "transcribeApiKey";
    private const string TranslateKeyKind = "translateApiKey";
    private const string MTranTokenKind = "mtranToken";

    private readonly SettingsStore _store;
}
