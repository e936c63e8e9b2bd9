/*
 * Loads media into mpv and keeps engine state in step with it. Option lists are built from the
 * source kind, the resolved output plan and the audio settings, and source URLs are wrapped for
 * DoP or DSF output. The SACD table of contents is read into _sacdTracks, which LoadSource then
 * turns into a playlist, so it must be read before an SACD load. ObserveAll registers the mpv
 * properties whose changes OnMpvProperty copies into engine properties. A lost audio output is
 * detected in the log callback and repaired by one background task at a time, guarded by
 * _audioRecovering and driven by _audioIdPlaying.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Sacd;
using FenleNo.Core.Services;

namespace FenleNo.Media;

public sealed partial class PlayerEngine : ObservableObject, IDisposable
{
    /// <summary>Append a track to the mpv playlist behind the current one (playlist mode),
    /// wrapped for the resolved output. The native DSD session appends on its own; SACD
    /// images and a session without mpv return false.</summary>
    public bool AppendToPlaylist(MediaSource source, AudioOutputPlan? plan)
    {
        // A native session takes precedence, and the mpv path below is not reached at all.
        if (_native is not null) return NativeAppendToPlaylist(source, plan);
        var mpv = _mpv;
        // _mpv is read once into a local so the null check and the append use the same instance.
        if (mpv is null || source.Kind == MediaSourceKind.SacdIso) return false;
        // A null plan, or any mode other than these two, leaves the URL unchanged. The PCM case
        // wraps only when this particular source was parsed as DSD.
        var url = plan?.Mode switch
        {
            DsdOutputMode.Dop => DopProtocol.BuildUrl(source.Url, _dopContainerBits),
            DsdOutputMode.Pcm when WasParsedAsDsd(source) => DsfProtocol.BuildUrl(source.Url),
            _ => source.Url,
        };
        return mpv.AppendFile(url);
    }

    /// <summary>Re-reads the output settings. A change of output mode or exclusivity needs
    /// a new session, which is asked for through <see cref="OutputDeviceChangeRequested"/>.</summary>
    public void ReapplyOutputSettings()
    {
        // Without a source or a session of either kind there is nothing to reapply.
        if (_source is null || (_mpv is null && _native is null)) return;
        // The old plan is kept so it can be compared with the re-resolved one.
        var previous = OutputPlan;
        // Only audio-only sources re-resolve their plan here, so for video the comparison below
        // normally finds the plan unchanged.
        if (_source.IsAudioOnly) ResolveOutputPlan(_source, true);
        VolumeController.RefreshRouting(!_source.IsAudioOnly);
        // If either plan is null, no new session is requested.
        if (previous is null || OutputPlan is null) return;
        // Only Mode and Exclusive decide the outcome. For example, going from shared to exclusive
        // raises the event, while a gain change alone is absorbed without it.
        if (previous.Mode == OutputPlan.Mode && previous.Exclusive == OutputPlan.Exclusive) return;
        OutputDeviceChangeRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised when an output change cannot be applied to the running session. The engine itself
    /// rebuilds nothing when it raises this.
    /// </summary>
    public event EventHandler? OutputDeviceChangeRequested;

    private void ReadSacdToc(MediaSource source)
    {
        // All SACD state is reset first, so a failed read leaves empty lists instead of the
        // previous disc's data.
        SacdAreas.Clear();
        _sacdTracks = new List<SacdTrack>();
        _sacdAlbum = null;
        _sacdAlbumArtist = null;
        try
        {
            // Local images open directly. Remote ones need an HTTP range stream, and a null from
            // TryOpen becomes an IOException that the catch swallows. The using disposes the image
            // when the try block ends.
            using var image = source.IsLocalPath
                ? SacdImage.Open(source.Url)
                : SacdImage.Open(HttpRangeStream.TryOpen(source.Url) ?? throw new IOException("no range support"));
            _sacdAlbum = image.AlbumTitle;
            _sacdAlbumArtist = image.AlbumArtist;
            var areas = image.Areas.ToList();
            // A disc with a single area leaves SacdAreas empty, so no area choice is offered.
            if (areas.Count > 1)
            {
                foreach (var area in areas)
                    SacdAreas.Add(new SacdAreaOption(area.Kind == SacdAreaKind.Multichannel, area.Describe(), area.Channels));
            }
            // The area chosen by SacdMultichannel supplies the tracks. A null area yields an empty
            // list, which the SACD loader plays as index 0.
            _sacdTracks = image.SelectArea(SacdMultichannel)?.Tracks.ToList() ?? new List<SacdTrack>();
        }
        catch
        {
            // an unreadable table of contents leaves the area and track lists empty
        }
    }

    public void SelectSacdArea(bool multichannel)
    {
        if ((_mpv is null && _native is null) || _source is null) return;
        // Only SACD images have areas, and re-selecting the current area returns without any
        // reload.
        if (_source.Kind != MediaSourceKind.SacdIso || multichannel == SacdMultichannel) return;
        SacdMultichannel = multichannel;
        // The track list differs between areas, so the table of contents is read again for the new
        // one.
        ReadSacdToc(_source);
        var previousMode = OutputPlan?.Mode;
        ResolveOutputPlan(_source, true);
        // A changed output mode, or any native session, is handed off as a session change instead
        // of reloading mpv in place.
        if (OutputPlan?.Mode != previousMode || _native is not null)
        {
            OutputDeviceChangeRequested?.Invoke(this, EventArgs.Empty);
            return;
        }
        // At this point _native is null and the earlier guard rejected both being null, so _mpv is
        // non-null. The new area's tracks are reloaded with the current plan.
        LoadSource(_mpv!, _source, multichannel, _sacdTracks, OutputPlan);
    }

    private static void LoadSacdPlaylist(MpvPlayer mpv, MediaSource source, bool multichannel, IReadOnlyList<SacdTrack> tracks, Func<string, string> wrap)
    {
        // With zero or one track, the image is loaded as index 0 rather than with that track's own
        // index.
        if (tracks.Count <= 1)
        {
            mpv.LoadFile(wrap(SacdProtocol.BuildUrl(source.Url, multichannel, 0)));
            return;
        }
        // Otherwise the first track is loaded and the rest are appended in order. For example,
        // track indexes 3, 4 and 5 give a load of 3 and then appends of 4 and 5. Each URL passes
        // through wrap for the output format.
        mpv.LoadFile(wrap(SacdProtocol.BuildUrl(source.Url, multichannel, tracks[0].Index)));
        for (var i = 1; i < tracks.Count; i++)
            mpv.AppendFile(wrap(SacdProtocol.BuildUrl(source.Url, multichannel, tracks[i].Index)));
    }

    private static List<KeyValuePair<string, string>> BuildOptions(MediaSource source, nint host, bool audioOnly, AudioOutputPlan? plan, bool hasOwnDisc)
    {
        // These are the base options shared by every session. Later branches only append, so a key
        // such as volume can appear twice and duplicates are kept, not replaced.
        var o = new List<KeyValuePair<string, string>>
        {
            new("ao", "wasapi"),
            new("terminal", "no"),
            new("osc", "no"),
            new("osd-level", "1"),
            new("osd-duration", "1400"),
            new("osd-font-size", "36"),
            new("osd-align-x", "center"),
            new("osd-align-y", "center"),
            new("input-default-bindings", "no"),
            new("input-vo-keyboard", "no"),
            new("volume", "100"),
            new("volume-max", "100"),
            new("mute", "no"),
            new("cache", "yes"),
            new("demuxer-max-bytes", "256MiB"),
            new("demuxer-readahead-secs", "20"),
            new("network-timeout", "30"),
            new("user-agent", "FenleNo/1.0"),
        };
        if (audioOnly)
        {
            // Audio-only playback has no video output and uses weak gapless playback with playlist
            // prefetch, which suits the appended SACD and playlist entries.
            o.Add(new("vo", "null"));
            o.Add(new("gapless-audio", "weak"));
            o.Add(new("prefetch-playlist", "yes"));
            o.Add(new("keep-open", "no"));
            o.Add(new("replaygain", "no"));
        }
        else
        {
            // Video renders into the host window, whose handle is formatted with the invariant
            // culture so it stays a plain integer.
            o.Add(new("wid", host.ToInt64().ToString(CultureInfo.InvariantCulture)));
            o.Add(new("vo", "gpu-next"));
            o.Add(new("hwdec", PlayerPreferences.HardwareDecoding ? "auto-safe" : "no"));
            o.Add(new("deinterlace", DeinterlaceOption));
            o.Add(new("screenshot-sw", "yes"));
            o.Add(new("keep-open", "yes"));
            o.Add(new("sub-visibility", "yes"));
            o.Add(new("sub-auto", "fuzzy"));
            var codepage = TextPreferences.SubtitleCodepage;
            // A subtitle codepage is passed only when a preference is set.
            if (codepage is not null) o.Add(new("sub-codepage", codepage));
            var filter = DolbyVisionFilter(DefaultDolbyVisionRendering);
            // A null filter means no vf option is added.
            if (filter is not null) o.Add(new("vf", filter));
            o.Add(new("window-dragging", "no"));
        }
        // The plan is passed only for audio-only sessions. Video sessions get just the device
        // choice and passthrough codecs.
        ApplyAudioOutputOptions(o, audioOnly ? plan : null, audioOnly);
        // A Blu-ray gets a bluray-device only when it is a local path with no disc session of its
        // own. A DVD always gets its dvd-device.
        if (source.Kind == MediaSourceKind.BlurayDisc && !hasOwnDisc && source.IsLocalPath)
            o.Add(new("bluray-device", source.Url));
        else if (source.Kind == MediaSourceKind.DvdDisc)
            o.Add(new("dvd-device", source.Url));
        // The lavf option is added only when a disc session of our own serves the Blu-ray.
        if (source.Kind == MediaSourceKind.BlurayDisc && hasOwnDisc)
            o.Add(new("demuxer-lavf-o", "skip_estimate_duration_from_pts=1"));
        return o;
    }

    private void OnMpvLog(string text)
    {
        // Every line is logged before the marker check, so the fault itself appears in the log.
        MediaLog.Write(text);
        if (text.Contains(AudioOutputLostMarker, StringComparison.Ordinal)) RecoverAudioOutput();
    }

    /// <summary>The output device went away mid-film. Waits for it to come back on its own;
    /// if it does not, the playing audio track is selected again so mpv reopens the output.
    /// This runs from the log callback, so the work is a single delayed task per episode
    /// while the flag holds.</summary>
    private void RecoverAudioOutput()
    {
        // Exactly one rebuild pass per fault episode: the episode's log lines (indefinite
        // flood) and the delayed task's own retry must all land on the same pass.
        if (Interlocked.Exchange(ref _audioRecovering, 1) == 1) return;
        // The indefinite flood lands on mpv's event thread — the wait must not starve it.
        _ = Task.Run(async () =>
        {
            try
            {
                // The first four attempts wait AudioRecoveryDelay and later ones wait
                // AudioRecoveryRetryDelay. Each wait comes before its check, which gives the
                // output a chance to return unaided.
                for (var attempt = 1; attempt <= AudioRecoveryAttempts; attempt++)
                {
                    await Task.Delay(attempt <= 4 ? AudioRecoveryDelay : AudioRecoveryRetryDelay);
                    var mpv = _mpv;
                    // If the session was closed or died, recovery stops. The finally block still
                    // clears the flag.
                    if (mpv is null || !mpv.IsAlive) return;
                    // A non-empty current-ao means the output is open again. Success on attempt 1
                    // means no reselect was ever posted.
                    if (!string.IsNullOrEmpty(mpv.GetString("current-ao")))
                    {
                        MediaLog.Write(attempt == 1
                            ? "[audio] output came back on its own"
                            : $"[audio] output is back after {attempt - 1} rebuild(s)");
                        return;
                    }
                    AudioDeviceManager.Shared.EnsureCurrentProbed();
                    var track = Interlocked.Read(ref _audioIdPlaying);
                    // A negative id means no audio track was ever recorded, so there is nothing to
                    // reselect.
                    if (track < 0) return;
                    // While displays are still changing, the reselect is skipped but the attempt
                    // is still used up.
                    if (DisplayMatch.DisplaysUnsettled())
                    {
                        MediaLog.Write($"[audio] output is gone — waiting for the displays to settle ({attempt}/{AudioRecoveryAttempts})");
                        continue;
                    }
                    MediaLog.Write($"[audio] output is gone — selecting audio track {track} again ({attempt}/{AudioRecoveryAttempts})");
                    // The reselect runs on the dispatcher without being awaited. The next
                    // attempt's current-ao check shows whether it worked.
                    _dispatcher.TryEnqueue(() => ReselectAudioTrack(track));
                }
                // This is reached only after every attempt ended without an output.
                MediaLog.Write("[audio] output could not be rebuilt; the film is playing silently");
            }
            catch (Exception ex) { MediaLog.Write("[audio] rebuild failed: " + ex.Message); }
            finally { Volatile.Write(ref _audioRecovering, 0); }
        });
    }

    private void ReselectAudioTrack(long id)
    {
        var mpv = _mpv;
        if (mpv is null || !mpv.IsAlive) return;
        // State may have changed between posting this and running it, so each condition is checked
        // again here.
        if (Interlocked.Read(ref _audioIdPlaying) != id) return;    // the user already chose another track
        if (!string.IsNullOrEmpty(mpv.GetString("current-ao"))) return; // recovered meanwhile
        // The aid property is compared as text against the id, formatted invariantly.
        if (mpv.GetString("aid") == id.ToString(CultureInfo.InvariantCulture))
            mpv.SetString("aid", "no");   // the same selection change does not fire — disable first
        SelectAudioTrack(id);
    }

    /// <summary>The audio settings, as engine options.</summary>
    private static void ApplyAudioOutputOptions(List<KeyValuePair<string, string>> o, AudioOutputPlan? plan, bool audioOnly)
    {
        // A stored device id that no probed device matches adds no audio-device option, so mpv
        // keeps its default device.
        var wantedDevice = AudioSettings.OutputDeviceId;
        if (!string.IsNullOrEmpty(wantedDevice))
        {
            AudioDeviceManager.Shared.EnsureCurrentProbed();
            var device = AudioDeviceManager.Shared.Devices.FirstOrDefault(d => d.Id == wantedDevice);
            if (device is not null)
                o.Add(new("audio-device", device.EngineDeviceName));
        }
        if (audioOnly)
        {
            // An audio-only session with no plan gets only the device option.
            if (plan is null) return;
            if (plan.Exclusive) o.Add(new("audio-exclusive", "yes"));
            ApplyPassthroughOptions(o, plan.Passthrough);
            // DoP carries DSD bytes inside PCM frames: volume, downmix and pitch correction
            // would alter them, so they are switched off for this file.
            if (plan.Mode == DsdOutputMode.Dop)
            {
                o.Add(new("volume", "100"));
                o.Add(new("mute", "no"));
                o.Add(new("audio-channels", "auto"));
                o.Add(new("audio-normalize-downmix", "no"));
                o.Add(new("audio-pitch-correction", "no"));
                return;
            }
            // For example, a GainDb of -3.5 becomes lavfi=[volume=-3.5dB]. A zero gain adds no
            // filter.
            if (plan.GainDb != 0)
                o.Add(new("af", "lavfi=[volume=" + plan.GainDb.ToString("0.0", CultureInfo.InvariantCulture) + "dB]"));
            // A fixed sample rate is forced only when resampling is set to Always and the plan has
            // a positive rate.
            if (AudioSettings.PcmResampling == PcmResamplingMode.Always && plan.SampleRate > 0)
                o.Add(new("audio-samplerate", plan.SampleRate.ToString(CultureInfo.InvariantCulture)));
            if (plan.Exclusive && AudioSettings.VolumeControlMode == VolumeControlMode.Dac)
            {
                // The DAC sets the level, so the player's own volume stays at full scale.
                o.Add(new("volume", "100"));
                o.Add(new("audio-channels", "auto"));
                o.Add(new("audio-normalize-downmix", "no"));
            }
            return;
        }
        // Video sessions take their passthrough codecs from the current device, probed just
        // before.
        AudioDeviceManager.Shared.EnsureCurrentProbed();
        var output = AudioDeviceManager.Shared.Current;
        MediaLog.Write($"[audio] output for this file: {output?.Name ?? "none"} ({output?.Kind.ToString() ?? "?"}), bitstream {(output?.SupportsPassthrough == true ? output.PassthroughDisplay : "none")}");
        ApplyPassthroughOptions(o, AudioOutputPlan.PassthroughFor(output));
    }

    /// <summary>The device's bitstream codecs offered to mpv, for audio and video alike.</summary>
    private static void ApplyPassthroughOptions(List<KeyValuePair<string, string>> o, IReadOnlyList<PassthroughCodec> codecs)
    {
        // An empty codec list adds no options and writes no log line.
        if (codecs.Count == 0) return;
        var engine = PassthroughFormats.EngineList(codecs);
        o.Add(new("audio-spdif", engine));
        o.Add(new("audio-channels", "auto"));
        MediaLog.Write("[audio] passthrough offered: " + engine);
    }

    private void LoadSource(MpvPlayer mpv, MediaSource source, bool sacdMultichannel = false, IReadOnlyList<SacdTrack>? sacdTracks = null, AudioOutputPlan? plan = null)
    {
        // The defaults let non-SACD callers omit tracks and plan.
        switch (source.Kind)
        {
            case MediaSourceKind.BlurayDisc:
            {
                // A disc session of our own is loaded through its url; otherwise mpv
                // opens the longest title itself.
                if (_discUrl is not null)
                    mpv.LoadFile(_discUrl);
                else
                    mpv.LoadFile("bd://longest");
                break;
            }
            // A DVD is always opened through dvdnav. The device path comes from the dvd-device
            // option set in BuildOptions.
            case MediaSourceKind.DvdDisc:
                mpv.LoadFile("dvdnav://");
                break;
            case MediaSourceKind.SacdIso:
                // Null tracks become an empty list, which loads track index 0.
                LoadSacdPlaylist(mpv, source, sacdMultichannel, sacdTracks ?? [], ForDop(plan));
                break;
            default:
                // Plain sources go through the same URL wrapping as SACD tracks.
                mpv.LoadFile(ForDop(plan)(source.Url));
                break;
        }
    }

    /// <summary>How a url is wrapped for the resolved output: DoP in its container, a source
    /// parsed as DSD through the DSF layer when the output is PCM, anything else as it is.</summary>
    private Func<string, string> ForDop(AudioOutputPlan? plan) =>
        plan?.Mode switch
        {
            DsdOutputMode.Dop => url => DopProtocol.BuildUrl(url, _dopContainerBits),
            DsdOutputMode.Pcm when _parsedDsdSource => DsfProtocol.BuildUrl,
            _ => url => url,
        };

    private void ObserveAll(MpvPlayer mpv)
    {
        // Each property observed here has a matching case in OnMpvProperty, so any addition needs
        // a case there as well.
        mpv.Observe("time-pos", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("duration", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("demuxer-cache-time", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("pause", FenleNo.Core.Native.MpvNative.MpvFormat.Flag);
        mpv.Observe("speed", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("volume", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("mute", FenleNo.Core.Native.MpvNative.MpvFormat.Flag);
        mpv.Observe("seeking", FenleNo.Core.Native.MpvNative.MpvFormat.Flag);
        mpv.Observe("paused-for-cache", FenleNo.Core.Native.MpvNative.MpvFormat.Flag);
        mpv.Observe("eof-reached", FenleNo.Core.Native.MpvNative.MpvFormat.Flag);
        mpv.Observe("width", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("height", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("container-fps", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("estimated-vf-fps", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("video-codec", FenleNo.Core.Native.MpvNative.MpvFormat.String);
        mpv.Observe("audio-codec-name", FenleNo.Core.Native.MpvNative.MpvFormat.String);
        mpv.Observe("audio-out-params/format", FenleNo.Core.Native.MpvNative.MpvFormat.String);
        mpv.Observe("hwdec-current", FenleNo.Core.Native.MpvNative.MpvFormat.String);
        mpv.Observe("video-bitrate", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("audio-bitrate", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("frame-drop-count", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("vid", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("aid", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("sid", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("sub-visibility", FenleNo.Core.Native.MpvNative.MpvFormat.Flag);
        // With no format, only the change notice matters, and the handler ignores the value.
        mpv.Observe("osd-dimensions", FenleNo.Core.Native.MpvNative.MpvFormat.None);
        mpv.Observe("sub-delay", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        mpv.Observe("audio-delay", FenleNo.Core.Native.MpvNative.MpvFormat.Double);
        // Counts are observed instead of the full lists. A change in a count triggers a fresh read
        // of the list.
        mpv.Observe("track-list/count", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("chapter-list/count", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("playlist-count", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("playlist-pos", FenleNo.Core.Native.MpvNative.MpvFormat.Int64);
        mpv.Observe("video-params/primaries", FenleNo.Core.Native.MpvNative.MpvFormat.String);
        mpv.Observe("video-params/gamma", FenleNo.Core.Native.MpvNative.MpvFormat.String);
    }

    public void Dispose()
    {
        // The static preference events are unsubscribed first, since they would otherwise keep the
        // engine reachable and keep calling into it.
        PlayerPreferences.GlobalAudioDelayChanged -= ApplyAudioDelay;
        PlayerPreferences.DeinterlaceChanged -= ApplyDeinterlace;
        StopNative();
        LeaveDiscMenu();
        _overlay?.Dispose();
        _overlay = null;
        // The field is cleared before disposal so code that copies _mpv into a local sees null
        // instead of a disposed player.
        var mpv = _mpv;
        _mpv = null;
        mpv?.Dispose();
        // Zero means no disc session exists. The session is released once, and its URL is dropped
        // with it.
        if (_discSession != 0)
        {
            BlurayProtocol.Release(_discSession);
            _discSession = 0;
            _discUrl = null;
        }
    }

    private void OnMpvProperty(object? sender, MpvPropertyChange change)
    {
        // The flag stays true while mpv's values are copied in, and the finally block clears it
        // even if a handler throws.
        _applyingRemote = true;
        try
        {
            switch (change.Name)
            {
                case "time-pos":
                    // A null value leaves the last position unchanged.
                    if (change.Value is null) break;
                    // Position is frozen while seeking, while a disc landing is pending, or inside
                    // a disc menu unless its feature is playing. The disc offset is added, so a
                    // time-pos of 12.5 with an offset of 600 gives 612.5.
                    if (!IsSeeking && !_discLandingPending && (!InDiscMenu || MenuFeatureActive))
                        Position = change.AsDouble(0) + _discTimeOffset;
                    ReadRenderPasses();
                    break;
                case "duration":
                    // A duration already known from the disc takes priority over mpv's value.
                    if (_discDuration <= 0 && !InDiscMenu)
                        Duration = change.AsDouble(0);
                    break;
                case "demuxer-cache-time":
                    BufferedTo = change.AsDouble(0);
                    break;
                case "pause":
                    IsPaused = change.AsBool(false);
                    _menu?.SetRate(!IsPaused);
                    // A pause nobody asked for inside a disc menu moves on to the next playlist entry.
                    if (IsPaused && !_pauseAsked && InDiscMenu && _mpv is { } mpv)
                    {
                        // The fallbacks -1 and 0 block any advance. For example, position 2 of 3
                        // is the last entry, so nothing moves on.
                        var pos = mpv.GetInt("playlist-pos", -1);
                        if (pos >= 0 && pos + 1 < mpv.GetInt("playlist-count", 0))
                        {
                            mpv.Command(new[] { "playlist-next", "force" });
                            mpv.SetFlag("pause", false);
                        }
                    }
                    break;
                case "speed":
                    Speed = change.AsDouble(1);
                    break;
                case "volume":
                    // mpv's volume is mirrored only under software routing or when no controller
                    // exists.
                    if (_volumeController is null || _volumeController.Routing == VolumeRouting.Software)
                        Volume = change.AsDouble(100);
                    break;
                case "mute":
                    IsMuted = change.AsBool(false);
                    break;
                case "seeking":
                    IsSeeking = change.AsBool(false);
                    // The end of a seek restores the cache settings.
                    if (!IsSeeking) RestoreSeekableCache();
                    break;
                case "paused-for-cache":
                    IsBuffering = change.AsBool(false);
                    break;
                case "eof-reached":
                    HasEnded = change.AsBool(false);
                    break;
                case "width":
                    VideoWidth = change.AsLong(0);
                    break;
                case "height":
                    VideoHeight = change.AsLong(0);
                    break;
                case "container-fps":
                    ContainerFps = change.AsDouble(0);
                    UpdatePictureFps();
                    break;
                case "estimated-vf-fps":
                    _estimatedFps = change.AsDouble(0);
                    UpdatePictureFps();
                    break;
                case "video-codec":
                    VideoCodec = change.AsString() ?? "";
                    break;
                case "audio-codec-name":
                    AudioCodec = change.AsString() ?? "";
                    UpdateAudioLabel();
                    break;
                case "audio-out-params/format":
                    AudioOutFormat = change.AsString() ?? "";
                    if (AudioOutFormat.Length > 0)
                        MediaLog.Write("[audio] " + AudioCodec + " → output format " + AudioOutFormat + (IsBitstreaming ? " (bitstreamed)" : ""));
                    UpdateAudioLabel();
                    break;
                case "hwdec-current":
                    DecoderName = change.AsString() ?? "";
                    break;
                case "video-bitrate":
                    VideoBitrate = change.AsLong(0);
                    break;
                case "audio-bitrate":
                    AudioBitrate = change.AsLong(0);
                    UpdateAudioLabel();
                    break;
                case "frame-drop-count":
                    DroppedFrames = change.AsLong(0);
                    break;
                case "vid":
                    SelectedVideoId = change.AsLong(-1);
                    MarkSelection();
                    RearmRenderPassReads();
                    OnPropertyChanged(nameof(DolbyVisionRenderings));
                    UpdateHdr();
                    break;
                case "aid":
                    SelectedAudioId = change.AsLong(-1);
                    // Negative ids, such as the aid of no set during recovery, do not overwrite
                    // the last real track, so recovery can still reselect it.
                    if (SelectedAudioId >= 0) _audioIdPlaying = SelectedAudioId;
                    MarkSelection();
                    ApplyChannelPlacement();
                    break;
                case "sid":
                    SelectedSubtitleId = change.AsLong(-1);
                    MarkSelection();
                    break;
                case "sub-visibility":
                    SubtitlesVisible = change.AsBool(true);
                    break;
                case "osd-dimensions":
                    ApplySubtitleStyle();
                    break;
                case "sub-delay":
                    // The disc shift is removed and the result rounded to milliseconds. For
                    // example, 0.25 with a shift of 0.1 shows as 0.15.
                    SubtitleDelay = Math.Round(change.AsDouble(0) - DiscSubtitleShift, 3);
                    break;
                case "audio-delay":
                    // Only the per-file part is shown. For example, 0.3 with a global delay of 0.2
                    // gives 0.1.
                    AudioDelay = Math.Round(change.AsDouble(0) - GlobalAudioDelay, 3);
                    break;
                case "track-list/count":
                    ReadTracks();
                    break;
                case "chapter-list/count":
                    ReadChapters();
                    break;
                case "playlist-count":
                case "playlist-pos":
                    ReadPlaylist();
                    break;
                case "video-params/gamma":
                case "video-params/primaries":
                    UpdateHdr();
                    break;
            }
        }
        finally
        {
            _applyingRemote = false;
        }
    }
}
