namespace FenleNo.Media;

using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

public sealed partial class PlayerEngine : ObservableObject, IDisposable
{
    void OnFileLoaded(object? sender, EventArgs e)
    {
        HasEnded = false;
        // The external subtitle shown before the load is only carried over while a disc is
        // attached. For a plain file it is cleared.
        ExternalSubtitleBeforeLoad = _disc == null ? null : _externalSubtitleShowing;
        _handingOff = false;
        // Seeks are locked on every load with a disc attached, and any pending landing is dropped,
        // so a stale landing cannot move the new stream.
        if (_disc != null) { BlurayProtocol.LockSeeks(_disc); _discLandingPending = false; }
        // The menu stream is loading, so the pending menu selection can settle.
        BlurayMenuSession? session = _menu; if (session is not null) BlurayMenuProtocol.Settle(session.Id);
        EnhancementLayerActive = false;
        DolbyVisionReshaping = false;
        OnPropertyChanged(nameof(EnhancementLayerActive));
        // Render pass reads are re-armed before the enhancement and Dolby Vision flags are read
        // again for the new file.
        RearmRenderPassReads();
        EnhancementLayerSeen = false;
        _dolbyVisionSeen = false;
        // Every new file starts from the default Dolby Vision rendering.
        DolbyVisionRendering reset = DefaultDolbyVisionRendering;
        // The flips are reapplied and the change raised only when the default differs from the
        // current rendering. The list of renderings is raised either way.
        if (reset != DolbyVisionRendering)
        {
            DolbyVisionRendering = reset;
            ApplyFlips();
            OnPropertyChanged(nameof(DolbyVisionRendering));
        }
        OnPropertyChanged(nameof(DolbyVisionRenderings));
        ResetLetterbox();
        // The path is only read while a menu session exists. Otherwise the segment offset lookup
        // is skipped and the previous _discTimeOffset stands.
        string? loaded = _menu != null ? _mpv?.GetString("path") : null;
        // A path found among the segment starts moves the disc clock to that segment's start, so
        // Position and the external subtitle shift follow the segment.
        if (loaded != null && _segmentStarts.TryGetValue(loaded, out double shift)) _discTimeOffset = shift;
        // A menu animation does not play on the film's clock, so the position is only
        // moved outside a menu or while a feature plays inside it.
        if (!InDiscMenu || MenuFeatureActive) Position = _discTimeOffset; ReadTracks();
        // Outside a menu, or once the feature segment is loaded, the viewer's disc track
        // choice is applied again.
        if (_menu == null || loaded == _featureSegmentUrl) ApplyDiscTrackChoice();
        ReadChapters();
        ReadPlaylist();
        UpdateHdr();
        UpdateAudioLabel();
        UpdateMetadata();
        // New stream: re-apply the saved subtitle styling and the delays.
        RestoreSubtitleStyle();
        var controller = VolumeController;
        // The volume is applied on load for video and for either disc kind. Audio-only files pass
        // false.
        controller.ApplyOnLoad(HasVideoTrack || _source?.Kind is FenleNo.Core.Media.MediaSourceKind.BlurayDisc or FenleNo.Core.Media.MediaSourceKind.DvdDisc);
        Loaded?.Invoke(this, EventArgs.Empty);
    }

    void OnEndFile(object? sender, FenleNo.Core.Media.MpvEndFile end)
    {
        // A failed load is handled before the end reason is checked, so a failure is never treated
        // as a stop or a normal end.
        if (end.Failed)
        {
            // A menu segment that cannot be opened must not close the player; it is only logged.
            if (InDiscMenu)
            {
                FenleNo.Core.Media.Diagnostics.MediaLog.Write("[bluray] mpv could not open a menu segment: " + end.ErrorText);
                return;
            }
            Failed?.Invoke(this, string.IsNullOrEmpty(end.ErrorText) ? Loc.T("Media_ErrorLoadFailed") : end.ErrorText!);
            return;
        }
        // Stopped (also when another file replaces this one) or quit — not the end of playback.
        if (end.Reason is 2 or 3)
            return;
        // A menu-to-feature handoff ends the menu stream on purpose; it must not close the player or advance the playlist.
        // A disc-menu stream that finished on its own likewise does not move on to the next folder entry.
        if (_handingOff || InDiscMenu)
        {
            FenleNo.Core.Media.Diagnostics.MediaLog.Write($"[bluray] menu stream ended ({end.Reason}); not advancing the folder");
            return;
        }
        // Only a stream that ended on its own outside a menu and outside a handoff reaches here.
        // PlayedThrough lets the listener tell a finished file from a cut-off one.
        Ended?.Invoke(this, end.PlayedThrough);
    }

    /// <summary>Toggles pause, handing over to the native session when one is playing.</summary>
    public void TogglePlayPause()
    {
        if (NativeTogglePlayPause()) return;
        // Recorded, so a pause the viewer did not ask for can be told apart.
        _pauseAsked = !IsPaused; _mpv?.SetFlag("pause", !IsPaused);
    }

    /// <summary>
    /// Releases the asked pause, through the native session when one is playing.
    /// </summary>
    public void Play()
    {
        _pauseAsked = false;
        // With a native session the pause is not written to mpv. The native session alone handles
        // it.
        if (_native is { } native) { NativePlay(native); return; }
        _mpv?.SetFlag("pause", false);
    }

    public void Pause()
    {
        _pauseAsked = true;
        if (_native is { } native) { NativePause(native); return; }
        _mpv?.SetFlag("pause", true);
    }

    /// <summary>
    /// Resumes playback when it is paused without the viewer having asked for it.
    /// </summary>
    void ReleaseHeldFrame()
    {
        MpvPlayer? mpv = _mpv;
        // Nothing happens when the viewer asked for the pause. Only a pause they did not ask for
        // is released.
        if (mpv is null || !IsPaused || _pauseAsked) return;
        mpv.SetFlag("pause", false);
    }

    /// <summary>Raised with the target position whenever <see cref="SeekTo"/> or <see cref="SeekBy"/> is called.</summary>
    public event Action<double>? Seeked;

    /// <param name="seconds">An absolute offset from the start of the opened file.</param>
    public void SeekTo(double seconds)
    {
        Seeked?.Invoke(seconds);
        if (NativeSeekTo(seconds)) return;
        if (MenuFeatureActive) { SeekMenuFeature(seconds); return; }
        // A player with a disc attached moves within the film it is playing rather than
        // within the stream mpv currently holds.
        if (_disc != null && _discDuration > 0) { SeekDisc(seconds); return; }
        // An absolute seek is clamped to the known duration. With no duration it is only kept from
        // going below zero. It is not exact, for speed.
        _mpv?.Seek(Duration > 0 ? Math.Clamp(seconds, 0, Duration) : Math.Max(0, seconds), exact: false);
    }

    /// <summary>Keyboard seek by a relative amount, respecting native and disc playback.</summary>
    public void SeekBy(double seconds)
    {
        // Listeners get the target floored at zero, while the branches below pass the raw sum on.
        // Each seek path handles a negative target itself.
        Seeked?.Invoke(Math.Max(0, Position + seconds));
        if (NativeSeekTo(Position + seconds)) return;
        if (MenuFeatureActive) { SeekMenuFeature(Position + seconds); return; }
        if (_disc != null && _discDuration > 0) { SeekDisc(Position + seconds); return; }
        // A relative plain seek is exact, so a repeated keyboard step of 5 s lands 5 s on each
        // time rather than on the nearest keyframe.
        _mpv?.Seek(seconds, relative: true, exact: true);
    }

    /// <summary>
    /// Sets the playback speed (0.25×–4×). Bitstream passthrough is withheld while the
    /// speed is not 1×, since mpv then has to decode the audio itself.
    /// </summary>
    public void SetSpeed(double value)
    {
        // While DSD or a disc menu blocks the speed, the call is ignored without changing Speed.
        if (SpeedUnavailableReason is not null) return;
        Speed = Math.Clamp(value, 0.25, 4.0);
        bool held = Speed != 1;
        // The spdif option is only rewritten when the 1× / not-1× state flips. Moving from 1.5× to
        // 2×, for example, leaves it alone. With nothing offered, it is never touched.
        if (_spdifOffered.Length > 0 && held != _spdifHeldForSpeed)
        {
            _spdifHeldForSpeed = held;
            // An empty audio-spdif turns passthrough off. The saved _spdifOffered list restores it
            // at 1×.
            _mpv?.SetString("audio-spdif", held ? "" : _spdifOffered);
            FenleNo.Core.Media.Diagnostics.MediaLog.Write(held
                ? $"[audio] speed {Speed:0.##}×: bitstream off, decoding here"
                : "[audio] speed 1×: bitstream offered again");
        }
        _mpv?.SetDouble("speed", Speed);
    }

    /// <summary>
    /// Why changing the rate is currently unavailable, or null when it is available.
    /// </summary>
    public string? SpeedUnavailableReason =>
        SpeedLocked ? Loc.T("Media_SpeedUnavailableDsd")
        : InDiscMenu ? Loc.T("Media_SpeedUnavailableDiscMenu")
        : null;

    /// <summary>
    /// True while DSD is played through an output that owns its own sample clock.
    /// </summary>
    public bool SpeedLocked => OutputPlan?.Mode is
        FenleNo.Core.Media.Dsd.DsdOutputMode.Dop or FenleNo.Core.Media.Dsd.DsdOutputMode.Native;

    public FenleNo.Core.Media.Audio.PlayerVolumeController VolumeController =>
        _volumeController ??= CreateVolumeController();

    private FenleNo.Core.Media.Audio.PlayerVolumeController CreateVolumeController()
    {
        // The controller works in a 0–1 level. A level of 0.42 becomes volume 42 in mpv, clamped
        // to 0–100.
        var controller = new FenleNo.Core.Media.Audio.PlayerVolumeController(level =>
        {
            double percent = Math.Clamp(level * 100, 0, 100);
            _mpv?.SetDouble("volume", percent);
        });
        // Volume and IsMuted are mirrored from the controller on each change, so the bound
        // properties follow the controller rather than mpv.
        controller.Changed += (_, _) =>
        {
            Volume = controller.Level * 100;
            IsMuted = controller.IsMuted;
        };
        return controller;
    }

    /// <summary>
    /// Sets the level in percent (0–100).
    /// </summary>
    public void SetVolume(double value)
    {
        // A remote refresh that echoes the current level back is dropped, so it is not saved again
        // as a software level.
        if (_applyingRemote) return; // a refresh asking for what we already have
        // Percent in, 0–1 out: 75 becomes 0.75, and 130 clamps to 1.
        VolumeController.Set(Math.Clamp(value, 0, 100) / 100, saveSoftware: true);
    }


    public void ToggleMute()
    {
        // With software routing, mute is mpv's own flag and IsMuted is set here directly. Other
        // routings go through the controller.
        if (VolumeController.Routing == FenleNo.Core.Media.Audio.VolumeRouting.Software)
        {
            bool next = !IsMuted;
            _mpv?.SetFlag("mute", next);
            IsMuted = next;
            return;
        }

        VolumeController.ToggleMute();
    }

    /// <summary>Passing <c>-1</c> hides the video altogether — the player is used for its audio alone.</summary>
    public void SelectVideoTrack(long id)
    {
        _mpv?.SetString("vid", id < 0 ? "no" : id.ToString(CultureInfo.InvariantCulture));
        SelectedVideoId = id;
        MarkSelection();
    }

    public void SelectAudioTrack(long id)
    {
        string wanted = id < 0 ? "no" : id.ToString(CultureInfo.InvariantCulture);
        // The comparison is made before the write. Otherwise the new id would always read back as
        // unchanged and the refill would never run.
        bool changed = _mpv?.GetString("aid") != wanted;
        _mpv?.SetString("aid", wanted);
        SelectedAudioId = id;
        _audioIdPlaying = id;
        MarkSelection();
        // A different stream would otherwise start from where the read-ahead has got to.
        if (id >= 0 && changed) RefillForNewStream("aid");
    }

    public void SelectSubtitleTrack(long id)
    {
        string wanted = id < 0 ? "no" : id.ToString(CultureInfo.InvariantCulture);
        bool changed = _mpv?.GetString("sid") != wanted;
        _mpv?.SetString("sid", wanted);
        SelectedSubtitleId = id;
        // Only an external track's title is remembered. Internal tracks and "no" clear it.
        _externalSubtitleShowing = SubtitleTracks.FirstOrDefault(t => t.Id == id)?.IsExternal == true
            ? SubtitleTracks.FirstOrDefault(t => t.Id == id)!.Title : null;
        MarkSelection();
        ApplySubtitleDelay();
        // The delay is applied before this return, because the disc shift depends on whether the
        // new track is external.
        if (id < 0 || !changed) return;
        // An external subtitles file is already a separate file, not a place in the stream.
        if (SubtitleTracks.FirstOrDefault(t => t.Id == id) is { IsExternal: true }) return;
        RefillForNewStream("sid");
    }

    public void ToggleSubtitles()
    {
        _mpv?.SetFlag("sub-visibility", !SubtitlesVisible);
    }

    /// <summary>The subtitle text on screen now. Empty between lines.</summary>
    public string CurrentSubtitleText => _mpv?.GetString("sub-text") ?? "";

    /// <summary>
    /// Renders the on-screen subtitle alone over black (<see cref="MpvPlayer.GrabSubtitleOverBlack"/>).
    /// Null when no player is open.
    /// </summary>
    public MpvPlayer.SubtitleGrab? GrabSubtitlePicture() => _mpv?.GrabSubtitleOverBlack();

    /// <summary>The start time of the subtitle line on screen, or NaN when unknown.</summary>
    public double CurrentSubtitleStart => _mpv?.GetDouble("sub-start", double.NaN) ?? double.NaN;

    /// <summary>
    /// Applies the value of the text-encoding menu: <c>auto</c> uses what the viewer chose in
    /// Settings, anything else forces that encoding. Text subtitles are reloaded at once.
    /// </summary>
    public void SetSubtitleEncoding(string key)
    {
        MpvPlayer? mpv = _mpv; if (mpv is null) return;
        SubtitleEncoding = key;
        // "auto" defers to the Settings codepage. A forced key gets mpv's "+" prefix, so that
        // encoding is used even when detection disagrees. An unknown key falls back to utf-8.
        string codepage = key == "auto"
            ? (FenleNo.Core.Services.TextPreferences.SubtitleCodepage ?? "auto")
            : "+" + (FenleNo.Core.Services.TextPreferences.MpvCodepageFor(key) ?? "utf-8");
        mpv.SetString("sub-codepage", codepage);
        // A picture subtitle has no text to decode.
        var track = SubtitleTracks.FirstOrDefault(t => t.Id == SelectedSubtitleId);
        // With no matching track, the text is still reloaded.
        if (track is not null && track.IsBitmap) return;
        mpv.Command("sub-reload");
        FenleNo.Core.Media.Diagnostics.MediaLog.Write("[player] re-reading the subtitle as " + codepage);
    }

    /// <summary>
    /// Switching subtitles or audio keeps reading where mpv has got to, which is the
    /// front of the read-ahead cache. So the source is told to read from the playhead
    /// again, with the seekable cache suspended for a few seconds.
    /// </summary>
    void RefillForNewStream(string what)
    {
        MpvPlayer? mpv = _mpv;
        if (mpv is null) return;
        // Only plain video files get the re-read.
        if (!HasVideoTrack || InDiscMenu || _disc != null) return;
        string? at = mpv.GetString("time-pos");
        // An empty time-pos means nothing is playing yet, so there is no place to re-read from.
        if (string.IsNullOrEmpty(at)) return;
        // With little buffer ahead of the playhead there is nothing to gain.
        if (BufferedTo - Position < MinimumCacheLeadToRefill) return;
        _seekableCacheSuspended = true;
        // The seekable cache is turned off before the seek, so the seek goes back to the source
        // instead of being served from cached data.
        mpv.SetString("demuxer-seekable-cache", "no");
        // An exact seek places the switch at the playhead itself.
        mpv.Command("seek", at, "absolute+exact");
        FenleNo.Core.Media.Diagnostics.MediaLog.Write($"[player] {what} changed at {at}: re-reading from the source so the new "
            + "stream does not wait for the read-ahead");
        // The continuation runs on a thread pool thread after 5 s. The flag makes a second restore
        // a no-op, so overlapping refills restore only once.
        Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(_ => RestoreSeekableCache());
    }

    /// <summary>Reattaches the seekable cache once its suspension ends.</summary>
    void RestoreSeekableCache()
    {
        if (!_seekableCacheSuspended) return;
        _seekableCacheSuspended = false; _mpv?.SetString("demuxer-seekable-cache", "auto");
    }

    /// <param name="direction">Negative steps backwards.</param>
    public void FrameStep(int direction)
    {
        _mpv?.Command(direction < 0 ? "frame-back-step" : "frame-step");
    }

    /// <param name="deltaMs">Positive makes the subtitles appear later.</param>
    public void AdjustSubtitleDelay(int deltaMs)
    {
        // Rounding to milliseconds keeps repeated steps from drifting. Ten +100 ms steps give
        // exactly 1.000.
        SubtitleDelay = Math.Round(SubtitleDelay + deltaMs / 1000.0, 3);
        ApplySubtitleDelay();
    }

    /// <summary>
    /// A disc's timeline does not start at zero, but external subtitles describe the disc's
    /// own feature clock. Shift them into mpv's file clock while a disc is attached.
    /// </summary>
    double DiscSubtitleShift => _discTimeOffset > 0
        && SubtitleTracks.FirstOrDefault(t => t.Id == SelectedSubtitleId) is { IsExternal: true }
        ? -Math.Round(_discTimeOffset, 3)
        : 0;

    /// <summary>
    /// This is the user delay plus the disc shift. A 0.2 s delay with a 600.5 s offset gives
    /// -600.3.
    /// </summary>
    public double EffectiveSubtitleDelay => Math.Round(SubtitleDelay + DiscSubtitleShift, 3);

    public void ApplySubtitleDelay()
    {
        _mpv?.SetDouble("sub-delay", EffectiveSubtitleDelay);
    }

    public void AdjustAudioDelay(int deltaMs)
    {
        AudioDelay = Math.Round(AudioDelay + deltaMs / 1000.0, 3);
        ApplyAudioDelay();
    }

    public void ApplyAudioDelay()
    {
        _mpv?.SetDouble("audio-delay", EffectiveAudioDelay);
    }

    /// <summary>The deinterlacing mode actually handed to mpv.</summary>
    static string DeinterlaceOption => FenleNo.Core.Services.PlayerPreferences.Deinterlace ? "auto" : "no";

    public void ApplyDeinterlace() => _mpv?.SetString("deinterlace", DeinterlaceOption);

    public void ResetDelays()
    {
        SubtitleDelay = 0;
        AudioDelay = 0;
        ApplySubtitleDelay();
        ApplyAudioDelay();
    }

    /// <summary>Clamps, rounds, saves and applies the subtitle font scale.</summary>
    /// <param name="scale">1.0 is mpv's own size.</param>
    public void SetSubtitleFontScale(double scale)
    {
        // The scale is clamped to 0.5–2.0 and kept to two decimals, so 2.345 is stored as 2.0 and
        // 1.234 as 1.23.
        SubtitleFontScale = Math.Round(Math.Clamp(scale, 0.5, 2.0), 2);
        FenleNo.Core.Services.PlayerPreferences.SubtitleFontScale = SubtitleFontScale;
        ApplySubtitleStyle();
    }

    /// <summary>
    /// The scale for styled (ASS/SSA) scripts, kept apart from the plain-text font scale.
    /// </summary>
    public void SetSubtitleAssScale(double scale)
    {
        SubtitleAssScale = Math.Round(Math.Clamp(scale, 0.5, 2.0), 2);
        FenleNo.Core.Services.PlayerPreferences.SubtitleAssScale = SubtitleAssScale;
        ApplySubtitleStyle();
    }

    public void SetSubtitleTextBold(bool bold)
    {
        SubtitleTextBold = bold;
        FenleNo.Core.Services.PlayerPreferences.SubtitleTextBold = bold;
        ApplySubtitleStyle();
    }

    public void SetSubtitleTextOutline(double outline)
    {
        // The outline is kept to 0–5 in tenths. The shadow below is kept to 0–4.
        SubtitleTextOutline = Math.Round(Math.Clamp(outline, 0, PlayerPreferences.MaxSubtitleTextOutline), 1);
        FenleNo.Core.Services.PlayerPreferences.SubtitleTextOutline = SubtitleTextOutline;
        ApplySubtitleStyle();
    }

    public void SetSubtitleTextShadow(double shadow)
    {
        SubtitleTextShadow = Math.Round(Math.Clamp(shadow, 0, PlayerPreferences.MaxSubtitleTextShadow), 1);
        FenleNo.Core.Services.PlayerPreferences.SubtitleTextShadow = SubtitleTextShadow;
        ApplySubtitleStyle();
    }

    // The height, in percent of the frame, of the control surface the host has over the
    // bottom of the picture. Not saved: each host reports its own. 0 = no obstruction.
    double _controlsCover;
    public void SetControlsCover(double percent)
    {
        // The cover is limited to 60% of the frame in tenths. A change under 0.05 equals the
        // stored value after rounding and skips a restyle.
        double value = Math.Round(Math.Clamp(percent, 0, 60), 1);
        if (Math.Abs(value - _controlsCover) < 0.05) return;
        _controlsCover = value;
        ApplySubtitleStyle();
    }

    // Raises every caption against the bottom of its picture, in percent. Saved and applied now.
    public void SetSubtitleLift(double lift)
    {
        // The lift is a whole percent from -60 to 60, and is subtracted from every feet target.
        SubtitleLift = Math.Round(Math.Clamp(lift, PlayerPreferences.MinSubtitleLift, PlayerPreferences.MaxSubtitleLift));
        FenleNo.Core.Services.PlayerPreferences.SubtitleLift = SubtitleLift;
        ApplySubtitleStyle();
    }

    /// <summary>
    /// Applies the subtitle styling and placement for the selected track, the current
    /// picture geometry and the host's control surface.
    /// </summary>
    void ApplySubtitleStyle()
    {
        MpvPlayer? mpv = _mpv; if (mpv is null) return;
        bool below = PlayerPreferences.SubtitleBelowVideo;
        var selected = SubtitleTracks.FirstOrDefault(t => t.Id == SelectedSubtitleId);
        bool bitmap = selected is { IsBitmap: true };
        // A picture subtitle whose dialogue the renderer can tell apart from signs.
        bool stacked = bitmap && RendererTellsDialogueFromSigns;
        // A picture track never counts as a styled script, so it always gets the plain font scale.
        bool assScript = selected is { IsBitmap: false } && IsStyledScript(selected.Codec);
        mpv.SetDouble("sub-scale", assScript ? SubtitleAssScale : SubtitleFontScale);
        mpv.SetFlag("sub-bold", SubtitleTextBold);
        mpv.SetDouble("sub-border-size", SubtitleTextOutline);
        mpv.SetDouble("sub-shadow-offset", SubtitleTextShadow);
        // The bars are measured first, because every placement below is expressed against the top
        // bar and the bottom of the top bars.
        var (barTop, barBottom, pictureShare) = FitBottomBars();
        // Only a picture subtitle scales its headroom with the picture's share of the window. Text
        // uses 1.0.
        double subFeet = SubtitleFeetTarget(barBottom, below, bitmap ? pictureShare : 1.0);
        double lineFeet = FeetInVideo(subFeet, barTop);
        bool hang = stacked && below && RendererHangsDialogueFromTop;
        double headFeet = FeetInVideo(100.0 - barBottom + SubtitleTopPadding - SubtitleLift, barTop);
        // A dialogue hung from the top is anchored near the bottom of the frame, at 98%, instead
        // of at the computed feet.
        if (hang) lineFeet = FeetInVideo(98.0, barTop);
        // Dialogue that would land below the picture is drawn into the bars.
        bool intoBars = stacked && below && barTop >= SmallestUsefulBar && (hang || lineFeet > 100);
        bool margins = intoBars && RendererPushesDialogueIntoMargins;
        // Keep captions clear of the host's control surface.
        if (_controlsCover > 0)
        {
            // The 1% gap keeps the caption off the control surface. A 20% cover caps the feet at
            // 79.
            double clear = 100.0 - _controlsCover - ControlsGap;
            subFeet = Math.Min(subFeet, clear);
            lineFeet = Math.Min(lineFeet, FeetInVideo(clear, barTop));
        }
        bool byFeet = bitmap && RendererPlacesDialogueByFeet;
        if (RendererPlacesDialogueByFeet)
            mpv.SetInt("image-subs-dialogue-feet", stacked ? (long)Math.Round(Math.Clamp(lineFeet, 0, 200) * 10) : -1L);
        if (RendererHangsDialogueFromTop)
            mpv.SetInt("image-subs-dialogue-head", hang ? (long)Math.Round(Math.Clamp(headFeet, 0, 200) * 10) : -1L);
        mpv.SetDouble("sub-pos", Math.Clamp(
            bitmap ? (stacked && !byFeet ? 100.0 + lineFeet - PictureSubtitleAnchorInPicture() : 100.0) : subFeet + ScriptBottomMarginAllowance,
            0, MaximumSubtitlePosition));
        if (RendererPushesDialogueIntoMargins)
            mpv.SetInt("image-subs-dialogue-margins", margins ? (long)Math.Round(UsableBarShare(barTop)) : 0L);
        mpv.SetFlag("sub-use-margins", true);
        mpv.SetFlag("sub-ass-force-margins", true);
        // Blending into the video is used only for an HDR picture subtitle that is not pushed into
        // margins and not stretched. Everything else blends in screen space.
        string wantedBlending = bitmap && VideoIsHdr && !margins && DisplayMode != VideoDisplayMode.Stretch ? "video" : "no";
        ApplySubtitleBlending(mpv, wantedBlending);
        if (RendererLaysDialogueOnItsOwnFrame) mpv.SetInt("image-subs-dialogue-fit",
            wantedBlending == "video" ? 1000L : (long)Math.Round(Math.Clamp(100.0 - 2.0 * barTop, 0, 100) * 10));
        // Stretching to the screen is only needed to reach the bars when margins are unavailable
        // and subtitles are not blended into the video.
        mpv.SetFlag("stretch-image-subs-to-screen", intoBars && !margins && wantedBlending == "no");
        mpv.SetString("sub-ass-override", "scale");
    }

    /// <summary>
    /// Whether the codec is a styled script format (ASS or SSA).
    /// </summary>
    static bool IsStyledScript(string codec) =>
        codec.Contains("ass", StringComparison.OrdinalIgnoreCase)
        || codec.Contains("ssa", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether the mpv build reports <c>image-subs-dialogue-band</c>. Read once.
    /// </summary>
    bool RendererTellsDialogueFromSigns => _dialogueBandAware ??= _mpv?.GetString("image-subs-dialogue-band") is not null;

    /// <summary>
    /// Whether the mpv build reports <c>image-subs-dialogue-margins</c>. Read once.
    /// </summary>
    bool RendererPushesDialogueIntoMargins => _dialogueMarginAware ??= _mpv?.GetString("image-subs-dialogue-margins") is not null;

    /// <summary>
    /// Whether the mpv build reports <c>image-subs-dialogue-fit</c>. Read once.
    /// </summary>
    bool RendererLaysDialogueOnItsOwnFrame => _dialogueFitAware ??= _mpv?.GetString("image-subs-dialogue-fit") is not null;

    /// <summary>
    /// Whether the mpv build reports <c>image-subs-cover-video</c> as "yes". Read once.
    /// </summary>
    bool RendererLaysPlaneOverPicture => _coverAware ??= _mpv?.GetString("image-subs-cover-video") == "yes";

    /// <summary>
    /// Whether the mpv build reports <c>image-subs-dialogue-feet</c>. Read once.
    /// </summary>
    bool RendererPlacesDialogueByFeet => _feetAware ??= _mpv?.GetString("image-subs-dialogue-feet") is not null;

    /// <summary>
    /// Whether the mpv build reports <c>image-subs-dialogue-head</c>. Read once.
    /// </summary>
    bool RendererHangsDialogueFromTop => _headAware ??= _mpv?.GetString("image-subs-dialogue-head") is not null;

    /// <summary>
    /// The picture-subtitle anchor mapped into the picture when the subtitle plane lies over a
    /// picture that is wider than the plane.
    /// </summary>
    double PictureSubtitleAnchorInPicture()
    {
        if (!RendererLaysPlaneOverPicture) return PictureSubtitleAnchor;
        double displayAspect = DisplayAspect;
        // The plane is treated as the picture unless the picture is wider than it.
        if (displayAspect <= PicturePlaneAspect) return PictureSubtitleAnchor; // the plane is the picture
        double scale = PicturePlaneAspect / displayAspect; // contain-fit picture
        double centred = (1.0 - scale) / 2.0;
        // With a plane aspect of 1.78 and a picture of 2.39, the scale is 0.744 and the margin
        // 12.8%. An anchor of 90 then maps to (90 - 12.8) / 0.744 ≈ 103.8.
        return (PictureSubtitleAnchor - centred * 100.0) / scale;
    }

    static double FeetInVideo(double feet, double windowBar)
    {
        double height = 100.0 - 2.0 * windowBar;
        // Window percent is mapped into the picture between equal bars. A value of 90 with 10%
        // bars gives 100. When the bars fill the window, the value passes through unchanged.
        return height > 0 ? (feet - windowBar) * 100.0 / height : feet;
    }

    /// <summary>
    /// Two percent of each bar is kept back. A 10% bar leaves 80% usable, and a bar of 2% or less
    /// leaves none.
    /// </summary>
    static double UsableBarShare(double windowBar) =>
        windowBar > 0 ? Math.Clamp((windowBar - 2.0) / windowBar * 100.0, 0, 100) : 0;

    /// <summary>
    /// Writes the wanted blending only when it changes.
    /// </summary>
    void ApplySubtitleBlending(MpvPlayer mpv, string wanted)
    {
        if (_subtitleBlending == wanted) return;
        _subtitleBlending = wanted;
        mpv.SetString("blend-subtitles", wanted);
    }

    /// <summary>
    /// Caption feet in percent of the frame, from the bar's share, never above 98.
    /// </summary>
    double SubtitleFeetTarget(double bar, bool below, double lineScale) =>
        // 'lineScale' grows the headroom below the picture with the picture's share of the window.
        Math.Min((below ? Math.Min(100.0 - bar + SubtitleTopPadding + SubtitleLineHeight * SubtitleFontScale * lineScale, 98) : Math.Min(100.0 - bar - PlayerPreferences.SubtitleOverVideoPadding, 98)) - SubtitleLift, 98);

    /// <summary>
    /// The bottom edge of the top bars in percent of the window; 0 while nothing is measured.
    /// </summary>
    double FitBottomBarPercent() => FitBottomBars().Item2;

    (double Top, double Bottom, double PictureHeightShare) FitBottomBars()
    {
        MpvPlayer? mpv = _mpv;
        if (mpv is null) return (0, 0, 1.0);
        long windowWidth = mpv.GetInt("osd-dimensions/w");
        long windowHeight = mpv.GetInt("osd-dimensions/h");
        if (windowWidth <= 0 || windowHeight <= 0) return (0, 0, 1.0); // not measured yet
        double imageAspect = DisplayAspect;
        if (imageAspect <= 0) return (0, 0, 1.0);
        double pictureTop = 0, pictureHeight = windowHeight;
        // Only a picture wider than the window gets top and bottom bars. A taller picture fills
        // the height, and stretch never has bars.
        if (DisplayMode != VideoDisplayMode.Stretch && imageAspect > (double)windowWidth / windowHeight)
        {
            // A 1920×1080 window with a 2.39 picture gives a picture height of 803 and a top of
            // 138.5, about 12.8%.
            pictureHeight = windowWidth / imageAspect;
            pictureTop = (windowHeight - pictureHeight) / 2.0;
        }
        double topBar = 0;
        if (_letterbox is { } box && !HasNoBars(box))
            topBar = box.Item2 * pictureHeight;
        // Bars are capped at 50% each, so two bars never cross. The picture share is a fraction
        // from 0 to 1.
        return (Math.Clamp(pictureTop / windowHeight * 100.0, 0, 50),
            Math.Clamp((pictureTop + topBar) / windowHeight * 100.0, 0, 50),
            Math.Clamp(pictureHeight / windowHeight, 0, 1.0));
    }

    /// <summary>Reloads the saved subtitle styling and re-applies it together with the delays.</summary>
    void RestoreSubtitleStyle()
    {
        SubtitleFontScale = PlayerPreferences.SubtitleFontScale;
        SubtitleAssScale = PlayerPreferences.SubtitleAssScale;
        SubtitleTextBold = PlayerPreferences.SubtitleTextBold;
        SubtitleTextOutline = PlayerPreferences.SubtitleTextOutline;
        SubtitleTextShadow = PlayerPreferences.SubtitleTextShadow;
        SubtitleLift = PlayerPreferences.SubtitleLift;
        // The cached value is cleared because a new file may reset blend-subtitles in mpv while
        // the cache still matches.
        _subtitleBlending = null; // force the blending to be written again
        ApplySubtitleStyle();
        // Re-assert the delays too, so the engine's value never drifts from the dialog's.
        ApplyAudioDelay();
        ApplySubtitleDelay();
    }

    public void SetLoopFile(bool loop)
    {
        _nativeLoopFile = loop;
        _mpv?.SetString("loop-file", loop ? "inf" : "no");
    }

    public void ShowOsdText(string text, int milliseconds = 1400)
    {
        // With no source, the text is also skipped.
        if (_source?.IsAudioOnly ?? true) return; // no OSD over fullscreen art
        _mpv?.Command("show-text", text, milliseconds.ToString(CultureInfo.InvariantCulture));
    }

    public void GoToChapter(int index)
    {
        // A disc has no chapter list mpv could walk — the chapters were read off the disc.
        if (_discChapters.Count > 0)
        {
            if (index >= 0 && index < _discChapters.Count) SeekTo(_discChapters[index].Start);
            return;
        }
        _mpv?.SetInt("chapter", index);
    }

    /// <summary>Steps to the next or previous chapter boundary. On a disc the boundaries are the ones
    /// read off the disc.</summary>
    /// <param name="delta">Positive moves forward; negative moves back.</param>
    public void StepChapter(int delta)
    {
        if (_discChapters.Count > 0)
        {
            // A 0.25 s tolerance counts a position just short of a chapter start, as after a
            // chapter seek, as being inside that chapter.
            int current = _discChapters.FindLastIndex(c => c.Start <= Position + 0.25);
            // Backwards from more than three seconds into a chapter restarts that chapter.
            if (delta < 0 && current >= 0 && Position - _discChapters[current].Start > 3) delta = 0;
            // Forwards past the last chapter of a mini feature goes to the feature's end.
            if (delta > 0
                && current + delta >= _discChapters.Count
                && MenuFeatureActive
                && MenuFeatureIsMini) { SeekMenuFeature(_discDuration); return; }
            // The target is clamped, so stepping back from before the first chapter goes to
            // chapter 0 and stepping forward from the last chapter stays there.
            GoToChapter(Math.Clamp(current + delta, 0, _discChapters.Count - 1));
            return;
        }
        // Same overshoot, the film stream's way.
        if (delta > 0 && MenuFeatureActive && MenuFeatureIsMini) { SeekMenuFeature(_discDuration); return; }
        // Without a disc, mpv's chapter walk is used; mpv reads the ASCII minus sign, whatever
        // the culture.
        _mpv?.Command("add", "chapter", delta.ToString(CultureInfo.InvariantCulture));
    }

    public void GoToPlaylistEntry(int index)
    {
        if (NativeGoToPlaylistEntry(index)) return;
        _mpv?.SetInt("playlist-pos", index);
    }

    public int PlaylistPosition
    {
        get
        {
            // The list is scanned on each read. With no current entry the result is -1, so
            // HasNextInPlaylist is true whenever there are two or more entries.
            for (int i = 0; i < Playlist.Count; i++)
                if (Playlist[i].IsCurrent) return i;
            return -1;
        }
    }

    /// <summary>
    /// Whether the playlist has an entry after the current one.
    /// </summary>
    public bool HasNextInPlaylist => Playlist.Count > 1 && PlaylistPosition < Playlist.Count - 1;

    /// <summary>Steps to a neighbouring playlist entry.</summary>
    /// <returns>Whether a move was made.</returns>
    public bool MoveInPlaylist(int delta)
    {
        if (Playlist.Count <= 1) return false;
        int target = PlaylistPosition + delta;
        if (target < 0 || target >= Playlist.Count) return false;
        GoToPlaylistEntry(target);
        return true;
    }

    /// <summary>
    /// The shape the picture is drawn at — mpv's display size, or the video size while that
    /// is not known.
    /// </summary>
    /// <returns>The picture's width-to-height ratio, or 0 when it is not known yet.</returns>
    public double DisplayAspect
    {
        get
        {
            MpvPlayer? mpv = _mpv;
            if (mpv is null || !HasVideoTrack) return 0;
            // mpv's display size includes any aspect override. The decoded video size is used only
            // until that is reported.
            long w = mpv.GetInt("video-out-params/dw", 0);
            long h = mpv.GetInt("video-out-params/dh", 0);
            if (w <= 0 || h <= 0)
            {
                long vw = VideoWidth;
                h = VideoHeight;
                w = vw;
            }
            return w > 0 && h > 0 ? (double)w / h : 0;
        }
    }

    public void SetRotation(int degrees)
    {
        // Any degree value is normalised into 0–359. For example, -90 becomes 270 and 450 becomes
        // 90.
        Rotation = ((degrees % 360) + 360) % 360;
        _mpv?.SetInt("video-rotate", Rotation);
    }

    /// <param name="aspect">A value such as "16:9", or "no" to play at the stream's own shape.</param>
    public void SetAspect(string aspect)
    {
        AspectOverride = aspect;
        _mpv?.SetString("video-aspect-override", aspect);
    }

    /// <param name="value">Clamped to what the view can represent.</param>
    public void SetZoom(double value)
    {
        // Zoom is limited to -2..2 and pan to -3..3 before they are passed to mpv.
        VideoZoom = Math.Clamp(value, -2, 2);
        ApplyZoomAndPan();
    }

    public void SetPan(double x, double y)
    {
        PanX = Math.Clamp(x, -3, 3);
        PanY = Math.Clamp(y, -3, 3);
        ApplyZoomAndPan();
    }

    /// <summary>
    /// Switches between fit, fill and stretch.
    /// </summary>
    public void SetDisplayMode(VideoDisplayMode mode)
    {
        DisplayMode = mode;
        MpvPlayer? mpv = _mpv;
        if (mpv is null) return;
        // Stretch drops keepaspect, and Fill uses a full panscan to crop the bars away.
        mpv.SetFlag("keepaspect", mode != VideoDisplayMode.Stretch);
        mpv.SetDouble("panscan", mode == VideoDisplayMode.Fill ? 1.0 : 0.0);
        // Fill needs the letterbox measured; start the measurement if it is not yet.
        if (mode == VideoDisplayMode.Fill && _letterbox == null && !_letterboxUnavailable)
            StartLetterboxProbe();
        ApplyZoomAndPan();
        UpdateLetterboxHint();
        // All three modes move the picture's bottom edge, the anchor for subtitles.
        ApplySubtitleStyle();
    }

    /// <summary>
    /// Mirrors the video horizontally.
    /// </summary>
    public void ToggleFlipHorizontal()
    {
        FlipHorizontal = !FlipHorizontal;
        ApplyFlips();
    }

    public void ToggleFlipVertical()
    {
        FlipVertical = !FlipVertical;
        ApplyFlips();
    }
}
