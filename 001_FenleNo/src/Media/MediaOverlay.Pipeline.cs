using FenleNo.Core.Media;
using FenleNo.Core.Services;
using Microsoft.UI.Dispatching;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WinRT.Interop;

namespace FenleNo.Media;

/// <summary>
/// The picture pipeline, built on libmpv.
/// </summary>
public sealed partial class PlayerEngine
{
    /// <summary>
    /// The mpv video filter chain: the Dolby Vision layer selection
    /// (DolbyVisionRendering) and user flips. Pan/zoom stay with
    /// ApplyZoomAndPan.
    /// </summary>
    private void ApplyFlips()
    {
        _mpv?.SetString("vf", BuildVideoFilterChain());
    }

    /// <summary>The Dolby Vision layer filter, then the user's own flips.</summary>
    private string BuildVideoFilterChain()
    {
        var filters = new List<string>();
        if (DolbyVisionFilter(DolbyVisionRendering) is { } dolbyVisionFilter)
        {
            filters.Add(dolbyVisionFilter);
        }

        if (FlipHorizontal)
        {
            filters.Add("hflip");
        }

        if (FlipVertical)
        {
            filters.Add("vflip");
        }

        return string.Join(",", filters);
    }

    /// <summary>
    /// Forget the bars measured for the previous film and measure again.
    /// </summary>
    private void ResetLetterbox()
    {
        StopLetterboxProbe();
        _letterbox = null;
        _letterboxUnavailable = false;
        StartLetterboxProbe();
        ApplyZoomAndPan();
        ApplySubtitleStyle();
        UpdateLetterboxHint();
    }

    /// <summary>
    /// Begin measuring this title's black bars.
    /// </summary>
    private void StartLetterboxProbe()
    {
        if (_mpv is null || _letterboxProbeActive)
        {
            return;
        }

        _letterboxProbeActive = true;
        _letterboxProbeGeneration++;
        _letterboxReadings = 0;
        _letterboxLastAt = null;
        _letterboxSeen = 0;
        _letterboxStableSeen = 0;
        _letterboxErrors = 0;
        _letterboxProbeReading = false;
        _letterboxProbeLastError = null;
        _letterboxUnion = null;

        var timer = _dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(LetterboxProbeTickMs);
        timer.IsRepeating = true;
        timer.Tick += (sender, _) =>
        {
            if (!ReferenceEquals(_letterboxProbeTimer, sender))
            {
                sender.Stop();      // a superseded timer must not drive a newer probe
                return;
            }

            LetterboxProbeTick();
        };
        _letterboxProbeTimer = timer;
        timer.Start();
    }

    /// <summary>
    /// Stop measuring.
    /// </summary>
    private void StopLetterboxProbe()
    {
        _letterboxProbeTimer?.Stop();
        _letterboxProbeTimer = null;
        if (!_letterboxProbeActive)
        {
            return;
        }

        _letterboxProbeActive = false;
        _letterboxProbeGeneration++;                 // a task in flight must not restart us
    }

    /// <summary>
    /// One frame read back from the player by the letterbox probe.
    /// </summary>
    private void LetterboxProbeTick()
    {
        var mpv = _mpv;
        if (mpv is null)
        {
            StopLetterboxProbe();
            return;
        }

        if (_letterboxProbeReading)
        {
            return;                                  // our own read is still in flight
        }

        if (IsSeeking || _discLandingPending || mpv.GetFlag("core-idle", true))
        {
            return;
        }

        if (!double.TryParse(mpv.GetString("time-pos"), NumberStyles.Float, CultureInfo.InvariantCulture, out var position))
        {
            return;
        }

        // The first LetterboxProbeQuickReadings readings need 0.3s of picture between them; later
        // ones need a full second, so a long title is not sampled at the timer's pace.
        var interval = _letterboxReadings < LetterboxProbeQuickReadings ? LetterboxProbeQuickSpacing : LetterboxProbeSpacing;
        if (_letterboxLastAt is { } lastAt)
        {
            // Abs so that a backward jump in time-pos still counts as progress rather than
            // stalling the probe.
            var step = Math.Abs(position - lastAt);
            if (step < interval)
            {
                return;                              // a timer tick is not a decoded frame
            }

            // The clock may have jumped while the seek/idle/read-busy gates held the
            // probe closed; a large jump counts only up to a fixed cap.
            var counted = Math.Min(step, LetterboxProbeMaxStep);
            _letterboxSeen += counted;
            _letterboxStableSeen += counted;
        }

        // Set on the very first reading too, which adds nothing to the seen totals; only the
        // second reading onward advances the clock.
        _letterboxLastAt = position;
        _letterboxReadings++;
        _letterboxProbeReading = true;
        // Captured before the work starts; StopLetterboxProbe bumps the generation, so a result
        // from an older probe is dropped at the dispatcher.
        var generation = _letterboxProbeGeneration;       // a seek or re-detect supersedes a read still in flight

        // The measurement runs off the UI thread; its result comes back through the dispatcher.
        _ = Task.Run(() =>
        {
            (int W, int H, int X, int Y)? bounds = null;
            string? error = null;
            try
            {
                // LetterboxBlackLevel is passed straight to MeasurePictureBounds; error is only meaningful when
                // bounds come back null or an exception replaces it.
                bounds = mpv.MeasurePictureBounds(LetterboxBlackLevel, out error);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            _dispatcher.TryEnqueue(() =>
            {
                // On a superseded result _letterboxProbeReading is left alone, which is harmless
                // because StartLetterboxProbe clears it for the new probe.
                if (generation != _letterboxProbeGeneration)
                {
                    return;                          // disposed or superseded while measuring
                }

                _letterboxProbeReading = false;
                LetterboxProbeReading(bounds, error);
            });
        });
    }

    /// <summary>
    /// Fold one reading into the running union and settle once the frame says so.
    /// </summary>
    private void LetterboxProbeReading((int W, int H, int X, int Y)? bounds, string? error)
    {
        var mpv = _mpv;
        if (mpv is null)
        {
            StopLetterboxProbe();
            return;
        }

        if (error is not null)
        {
            _letterboxProbeLastError = error;    // kept so that an unusable title reports a cause rather than none
        }

        // Only consecutive errors count toward LetterboxProbeMaxErrors; one good reading resets
        // the run to zero.
        _letterboxErrors = error is null ? 0 : _letterboxErrors + 1;

        if (bounds is { } readBounds)
        {
            // Video space, before any zoom: the union of every picture rectangle read so far.
            var width = (int)mpv.GetDouble("video-params/w");
            var height = (int)mpv.GetDouble("video-params/h");
            (int Left, int Top, int Right, int Bottom, int VideoW, int VideoH)? previous = _letterboxUnion;
            // A change of video size starts the union over from this reading, since rectangles
            // from different resolutions cannot be merged. Example: a union of (0,140,1920,940)
            // joined with a read at X 0, Y 138, W 1920, H 800 grows to (0,138,1920,940).
            var grown = previous is { } u && u.VideoW == width && u.VideoH == height
                ? (Math.Min(u.Left, readBounds.X), Math.Min(u.Top, readBounds.Y),
                   Math.Max(u.Right, readBounds.X + readBounds.W),
                   Math.Max(u.Bottom, readBounds.Y + readBounds.H),
                   width, height)
                : (readBounds.X, readBounds.Y, readBounds.X + readBounds.W, readBounds.Y + readBounds.H, width, height);
            // Tuple equality compares all six fields, and a null previous always differs, so the
            // first reading also resets the stable time.
            if (grown != previous)
            {
                _letterboxStableSeen = 0;                  // the union is still growing, not converged
            }

            _letterboxUnion = grown;
        }

        // Converged: enough readings, no growth for a stretch, and bars that are
        // plausible and symmetric.
        bool converged;
        // Convergence needs at least six readings and LetterboxProbeStableSeconds of picture with
        // no growth, then bars that pass both the plausibility and symmetry checks.
        if (_letterboxUnion is { } settled && _letterboxReadings >= LetterboxProbeMinReadings &&
            _letterboxStableSeen >= LetterboxProbeStableSeconds)
        {
            var settledBars = LetterboxBars(settled);
            converged = IsPlausibleFraming(settledBars) && IsSymmetric(settledBars);
        }
        else
        {
            converged = false;
        }

        // Giving up still uses whatever union exists; it only changes how the bars are trimmed
        // below.
        var gaveUp = _letterboxSeen >= LetterboxProbeGiveUpSeconds ||
                     _letterboxErrors >= LetterboxProbeMaxErrors;
        if (!converged && !gaveUp)
        {
            return;
        }

        // Stopping here sets _letterboxProbeActive false before UpdateLetterboxHint runs, so the
        // hint leaves the detecting state.
        StopLetterboxProbe();
        (int Left, int Top, int Right, int Bottom, int VideoW, int VideoH)? union = _letterboxUnion;
        if (union is not { } raw || raw.VideoW <= 0 || raw.VideoH <= 0)
        {
            _letterbox = null;                   // no usable reading
            _letterboxUnavailable = true;
            FenleNo.Core.Media.Diagnostics.MediaLog.Write(
                $"[fill] black-bar probe read nothing; Fill keeps the frame-fill zoom" +
                (_letterboxProbeLastError is { } lastError ? $" ({lastError})" : ""));
        }
        else
        {
            var bars = LetterboxBars(raw);
            if (!converged)
            {
                // The union cannot tell a finished reading from a half-finished one, so
                // the smaller of each pair is taken.
                var vertical = Math.Min(bars.Top, bars.Bottom);
                var horizontal = Math.Min(bars.Left, bars.Right);
                bars = (vertical, vertical, horizontal, horizontal);
            }

            var plausible = IsPlausibleFraming(bars);
            // Implausible bars are stored as all zeros rather than null, so the hint reads as no
            // bars instead of unavailable.
            _letterbox = plausible ? bars : (0, 0, 0, 0);
            FenleNo.Core.Media.Diagnostics.MediaLog.Write(
                $"[fill] black bars: top {bars.Top:P1} bottom {bars.Bottom:P1} left {bars.Left:P1} " +
                $"right {bars.Right:P1} after {_letterboxSeen:F0}s of picture" +
                (converged ? "" : ", never settled — the smaller of each pair taken") +
                (plausible ? "" : " — implausible, treated as none"));
        }

        // Cleared so an error from this probe cannot be reported by a later one that read nothing.
        _letterboxProbeLastError = null;
        ApplyZoomAndPan();                       // back from "measuring" to "applies the measurement"
        ApplySubtitleStyle();
        UpdateLetterboxHint();
    }

    /// <summary>Convert the picture rectangle observed in video pixels to black-bar side fractions.</summary>
    private static (double Top, double Bottom, double Left, double Right) LetterboxBars(
        (int Left, int Top, int Right, int Bottom, int VideoW, int VideoH) r) =>
        (r.Top / (double)r.VideoH,
         (r.VideoH - r.Bottom) / (double)r.VideoH,
         r.Left / (double)r.VideoW,
         (r.VideoW - r.Right) / (double)r.VideoW);

    /// <summary>A film that is mostly black inside is not framing: reject implausible bars.</summary>
    private static bool IsPlausibleFraming((double Top, double Bottom, double Left, double Right) bars) =>
        1 - bars.Top - bars.Bottom >= LetterboxMinActiveFraction && 1 - bars.Left - bars.Right >= LetterboxMinActiveFraction;

    /// <summary>Whole-picture framing is symmetric; asymmetric black is content, not bars.</summary>
    private static bool IsSymmetric((double Top, double Bottom, double Left, double Right) bars) =>
        Math.Abs(bars.Top - bars.Bottom) <= LetterboxSymmetryTolerance &&
        Math.Abs(bars.Left - bars.Right) <= LetterboxSymmetryTolerance;

    /// <summary>True when no side has bars worth correcting.</summary>
    private static bool HasNoBars((double Top, double Bottom, double Left, double Right) bars) =>
        bars.Top < 0.004 && bars.Bottom < 0.004 &&
        bars.Left < 0.004 && bars.Right < 0.004;

    /// <summary>
    /// Apply the user's zoom and pan; in Fill mode, also zoom past the measured
    /// black bars and centre what remains.
    /// </summary>
    private void ApplyZoomAndPan()
    {
        var zoomMpv = _mpv;
        if (zoomMpv is null)
        {
            return;
        }

        var zoom = VideoZoom;
        var panX = PanX;
        var panY = PanY;

        if (DisplayMode == VideoDisplayMode.Fill
            && _letterbox is { } letterbox && !HasNoBars(letterbox))
        {
            // The share of each axis that is picture; the 0.25 floor keeps a
            // wholly-black measurement from dividing by zero.
            var underShownW = Math.Max(0.25, 1 - letterbox.Left - letterbox.Right);
            var underShownH = Math.Max(0.25, 1 - letterbox.Top - letterbox.Bottom);

            var videoW = zoomMpv.GetDouble("video-params/dw");
            var videoH = zoomMpv.GetDouble("video-params/dh");
            var windowW = zoomMpv.GetDouble("osd-dimensions/w");
            var windowH = zoomMpv.GetDouble("osd-dimensions/h");
            if (videoW > 0 && videoH > 0 && windowW > 0 && windowH > 0)
            {
                var aspect = videoW / videoH;
                double sizeW, sizeH;
                // The fitted picture size in window pixels: a picture wider than the window is
                // sized to its height and overflows sideways, as Fill fills the window.
                if (aspect >= windowW / windowH)
                {
                    sizeH = windowH;
                    sizeW = windowH * aspect;
                }
                else
                {
                    sizeW = windowW;
                    sizeH = windowW / aspect;
                }

                // The scale that makes the picture part cover the window on both axes, held
                // between 1 and 2 so Fill never shrinks and never more than doubles.
                var sideways = Math.Clamp(
                    Math.Max(windowW / (sizeW * underShownW), windowH / (sizeH * underShownH)),
                    1, 2);

                // video-zoom is a log2 scale, so a factor of 1.33 adds about 0.41 to the user's
                // own zoom. Example: a 16:9 picture with 0.12 bars top and bottom in a 16:9 window
                // gives 1/0.76, about 1.32.
                zoom += Math.Log2(sideways);
                // Pan offsets are fractions of the picture; half the bar difference moves the
                // remaining picture back to the centre, and equal bars need no pan.
                panX -= (letterbox.Left - letterbox.Right) / 2;  // centre whatever survives
                panY -= (letterbox.Top - letterbox.Bottom) / 2;
            }
        }

        zoomMpv.SetDouble("video-zoom", zoom);
        zoomMpv.SetDouble("video-pan-x", panX);
        zoomMpv.SetDouble("video-pan-y", panY);
    }

    /// <summary>
    /// What the probe has settled on, for the control to show. Null in every
    /// mode but Fill.
    /// </summary>
    private void UpdateLetterboxHint()
    {
        if (DisplayMode != VideoDisplayMode.Fill)
        {
            LetterboxHint = null;
            return;
        }

        if (_letterboxProbeActive)
        {
            LetterboxHint = Loc.T("Media_LetterboxDetecting");
            return;
        }

        if (_letterbox is { } bars)
        {
            if (HasNoBars(bars))
            {
                LetterboxHint = Loc.T("Media_LetterboxNone");
                return;
            }

            // The aspect of the picture that remains, written WIDTH:HEIGHT.
            double visibleWidth = _mpv?.GetDouble("video-params/dw") ?? 0;
            double visibleHeight = _mpv?.GetDouble("video-params/dh") ?? 0;
            var fileAspect = visibleWidth > 0 && visibleHeight > 0
                ? visibleWidth / visibleHeight : PicturePlaneAspect;
            // The aspect of what is left after the bars. Example: 1.78 with 0.12 bars top and
            // bottom gives 1.78 / 0.76, about 2.34:1.
            var full = fileAspect * (1 - bars.Left - bars.Right) / Math.Max(0.25, 1 - bars.Top - bars.Bottom);
            LetterboxHint = string.Format(
                CultureInfo.CurrentCulture, Loc.T("Media_LetterboxDetected"),
                full.ToString("0.00", CultureInfo.InvariantCulture) + ":1");
        }
        else
        {
            LetterboxHint = _letterboxUnavailable ? Loc.T("Media_LetterboxUnavailable") : null;
        }
    }

    /// <summary>
    /// The mpv filter that selects the Dolby Vision layers for a rendering, or
    /// null when none is needed or possible.
    /// </summary>
    private static string? DolbyVisionFilter(DolbyVisionRendering rendering) =>
        rendering switch
        {
            DolbyVisionRendering.WithoutEnhancementLayer when
                MpvCapabilities.SupportsEnhancementLayer => "format=enhancement-layer=no",
            DolbyVisionRendering.BaseLayer when
                MpvCapabilities.SupportsEnhancementLayer => "format=dolbyvision=no:enhancement-layer=no",
            DolbyVisionRendering.BaseLayer => "format=dolbyvision=no",
            _ => null,
        };

    /// <summary>
    /// Which rendering a newly opened title starts with, from the stored preference.
    /// </summary>
    private static DolbyVisionRendering DefaultDolbyVisionRendering =>
        PlayerPreferences.DolbyVisionEnhancementLayer
            ? DolbyVisionRendering.Full
            : DolbyVisionRendering.WithoutEnhancementLayer;

    /// <summary>
    /// The renderings the selected title allows: none at all where the source
    /// has no Dolby Vision to choose between.
    /// </summary>
    public IReadOnlyList<DolbyVisionRendering> DolbyVisionRenderings
    {
        get
        {
            var profile = SelectedVideoProfile;
            // Profile 5 offers no layers to choose between; profile 0 means the track reports
            // none, so the menu stays empty unless Dolby Vision was seen anyway.
            if (profile == 5 || (profile == 0 && !_dolbyVisionSeen))
            {
                return Array.Empty<DolbyVisionRendering>();
            }

            var renderings = new List<DolbyVisionRendering> { DolbyVisionRendering.Full };
            // WithoutEnhancementLayer only appears when the title has one and this mpv build can
            // drop it, matching the guards in DolbyVisionFilter.
            if (EnhancementLayerSeen && MpvCapabilities.SupportsEnhancementLayer)
            {
                renderings.Add(DolbyVisionRendering.WithoutEnhancementLayer);
            }

            renderings.Add(DolbyVisionRendering.BaseLayer);
            return renderings;
        }
    }

    /// <summary>What one item of the menu does, for it to say.</summary>
    public string DescribeDolbyVisionRendering(DolbyVisionRendering rendering) =>
        rendering switch
        {
            DolbyVisionRendering.Full when EnhancementLayerSeen => "Dolby Vision P7 FEL",
            DolbyVisionRendering.Full when SelectedVideoProfile > 0 => $"Dolby Vision P{SelectedVideoProfile}",
            DolbyVisionRendering.Full => "Dolby Vision",
            DolbyVisionRendering.WithoutEnhancementLayer => "Dolby Vision P7",
            _ => "HDR10",
        };

    /// <summary>Whether a menu item shows as checked: Full also counts while no enhancement layer was seen.</summary>
    public bool IsDolbyVisionRenderingCurrent(DolbyVisionRendering rendering) =>
        rendering == DolbyVisionRendering || rendering == DolbyVisionRendering.Full &&
        DolbyVisionRendering == DolbyVisionRendering.WithoutEnhancementLayer && !EnhancementLayerSeen;

    private long SelectedVideoProfile
    {
        get
        {
            // Falls back to the first track when the selected id is not among the video tracks.
            var video = VideoTracks.FirstOrDefault(t => t.Id == SelectedVideoId) ?? VideoTracks.FirstOrDefault();
            return video?.DolbyVisionProfile ?? 0;
        }
    }

    /// <summary>
    /// Apply a rendering, then watch the render passes until they settle.
    /// </summary>
    public void SetDolbyVisionRendering(DolbyVisionRendering rendering)
    {
        if (rendering == DolbyVisionRendering)
        {
            return;
        }

        DolbyVisionRendering = rendering;
        ApplyFlips();
        OnPropertyChanged(nameof(DolbyVisionRendering));
        // With the baseline set to the latest reading, occupancy counted under the previous
        // rendering does not carry into this one.
        _renderPassLooks = 200;                        // ~60s at the 300ms cadence
        _renderPassStable = 0;
        // The old timer is stopped only after the new one is built; its next tick sees it is no
        // longer _renderPassTimer and stops itself too.
        _renderPassBaseline = _renderPassReading;  // don't credit the rendering just left with any occupancy
        var timer = _dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(300);
        timer.Tick += (sender, _) =>
        {
            if (!ReferenceEquals(_renderPassTimer, sender) || _renderPassLooks <= 0 || _mpv is null)
            {
                sender.Stop();
                if (ReferenceEquals(_renderPassTimer, sender)) _renderPassTimer = null;
                return;
            }
            ReadRenderPasses();
        };
        _renderPassTimer?.Stop();
        _renderPassTimer = timer;
        timer.Start();
    }

    /// <summary>
    /// Reset every per-film user transform to its neutral value.
    /// </summary>
    public void ResetTransforms()
    {
        SetRotation(0);
        SetAspect("-1");
        SetZoom(0);
        SetPan(0, 0);
        FlipHorizontal = false;
        FlipVertical = false;
        ApplyFlips();
        SetDisplayMode(VideoDisplayMode.Fit);
    }

    /// <summary>True if any user transform is non-default.</summary>
    public bool HasTransform =>
        Rotation != 0 || VideoZoom != 0 || PanX != 0 || PanY != 0 ||
        FlipHorizontal || FlipVertical || AspectOverride != "-1" || DisplayMode != VideoDisplayMode.Fit;

    /// <summary>Add an external subtitle file.</summary>
    public void AddSubtitleFile(string url, string? title = null, string? language = null)
    {
        _mpv?.Command("sub-add", url, "select", title ?? "", language ?? "");
    }

    /// <summary>Add an external subtitle file without selecting it.</summary>
    public void AddSubtitleFileWithoutSelecting(string url, string? title = null, string? language = null)
    {
        _mpv?.Command("sub-add", url, "auto", title ?? "", language ?? "");
    }

    /// <summary>Refresh the exposed audio/subtitle/video track lists.</summary>
    public void RefreshTracks() => ReadTracks();

    /// <summary>Load an external subtitle file, select it, and return its track id.</summary>
    public long AddAndSelectSubtitleFile(string path, string title)
    {
        var mpv = _mpv;
        if (mpv is null)
        {
            return -1;
        }

        // On a failed add the track list is not reread and -1 is returned, the same value used
        // when no player exists.
        if (!mpv.Command("sub-add", path, "select", title))
        {
            return -1;
        }

        ReadTracks();
        // "select" made the new track the current one, so sid now holds its id.
        return mpv.GetInt("sid", -1);
    }

    /// <summary>
    /// Draw subtitles with the fonts in the given directory instead of the
    /// file's embedded attachments.
    /// </summary>
    public void UseSubtitleFontsFrom(string directory)
    {
        var mpv = _mpv;
        if (mpv is null)
        {
            return;
        }

        mpv.SetString("sub-fonts-dir", directory);
        mpv.SetString("embeddedfonts", "no");
        mpv.Command("sub-reload");
        FenleNo.Core.Media.Diagnostics.MediaLog.Write($"[subs] drawing subtitles with the script's own repaired fonts from {directory}");
    }

    /// <summary>Re-read one subtitle track's file from disk.</summary>
    public void ReloadSubtitleTrack(long id)
    {
        _mpv?.Command("sub-reload", id.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Remove one subtitle track.</summary>
    public void RemoveSubtitleTrack(long id)
    {
        var mpv = _mpv;
        if (mpv is null)
        {
            return;
        }

        mpv.Command("sub-remove", id.ToString(CultureInfo.InvariantCulture));
        ReadTracks();
    }

    /// <summary>Play one DVD title.</summary>
    public void PlayDvdTitle(int title)
    {
        _mpv?.LoadFile($"dvdnav://{title}");
    }

    /// <summary>
    /// The disc's main movie: the disc's own main title when it is known,
    /// otherwise mpv's default DVD title or the longest Blu-ray title.
    /// </summary>
    public void PlayMainTitle()
    {
        if (_disc is not null)
        {
            // A negative MainTitleIndex means the disc did not name a main title; index 0 is used
            // instead.
            SelectDiscTitle(_disc.MainTitleIndex >= 0 ? _disc.MainTitleIndex : 0, reload: true);
            return;
        }

        _mpv?.LoadFile(_source?.Kind == MediaSourceKind.DvdDisc ? "dvdnav://" : "bd://longest");
    }

    /// <summary>Number of DVD/Blu-ray titles exposed by the current image or volume.</summary>
    public int DiscTitleCount
    {
        get
        {
            return _disc is not null
                ? _disc.Titles.Count
                : (int)(_mpv?.GetInt("disc-titles") ?? 0);
        }
    }

    /// <summary>Ask a DVD to show its menu.</summary>
    public bool TryOpenDiscMenu() =>
        _source?.Kind == MediaSourceKind.DvdDisc && SendDiscNav("menu");

    /// <summary>One navigation step on the current disc's own menus.</summary>
    public void DiscMenuNavigate(string action) => SendDiscNav(action);

    private bool SendDiscNav(string action)
    {
        var mpv = _mpv;
        if (mpv is null)
        {
            return false;
        }

        // discnav first, dvdnav as the fallback spelling.
        return mpv.Command("discnav", action) || mpv.Command("dvdnav", action);
    }

    /// <summary>
    /// Rebuild the observable track lists from libmpv's track-list.
    /// </summary>
    private void ReadTracks()
    {
        var mpv = _mpv;
        if (mpv is null)
        {
            return;
        }

        var count = (int)mpv.GetInt("track-list/count");
        var video = new List<VideoTrackInfo>();
        var audio = new List<AudioTrackInfo>();
        var subs = new List<SubtitleTrackInfo>();
        var anyVideo = false;

        for (var i = 0; i < count; i++)
        {
            var type = mpv.GetString($"track-list/{i}/type");
            var id = mpv.GetInt($"track-list/{i}/id", -1);
            // Entries without an id are skipped, so list positions and mpv track numbers need not
            // agree.
            if (id < 0)
            {
                continue;
            }

            switch (type)
            {
                case "video":
                    // Cover art is published as a video track flagged albumart; it is not video.
                    if (mpv.GetFlag($"track-list/{i}/albumart"))
                    {
                        break;
                    }

                    anyVideo = true;
                    video.Add(new VideoTrackInfo
                    {
                        Id = id,
                        Codec = mpv.GetString($"track-list/{i}/codec") ?? "",
                        Title = mpv.GetString($"track-list/{i}/title"),
                        Language = mpv.GetString($"track-list/{i}/lang"),
                        Width = mpv.GetInt($"track-list/{i}/demux-w"),
                        Height = mpv.GetInt($"track-list/{i}/demux-h"),
                        DolbyVisionProfile = mpv.GetInt($"track-list/{i}/dolby-vision-profile"),
                        Selected = mpv.GetFlag($"track-list/{i}/selected"),
                    });
                    break;
                case "audio":
                    audio.Add(new AudioTrackInfo
                    {
                        Id = id,
                        DemuxerId = mpv.GetInt($"track-list/{i}/src-id", -1),
                        Codec = mpv.GetString($"track-list/{i}/codec") ?? "",
                        Channels = mpv.GetInt($"track-list/{i}/demux-channel-count"),
                        Layout = mpv.GetString($"track-list/{i}/demux-channels"),
                        Language = Language(mpv, i, _discAudioStreams, audio.Count),
                        Title = mpv.GetString($"track-list/{i}/title"),
                        SampleRate = mpv.GetInt($"track-list/{i}/demux-samplerate"),
                        Bitrate = mpv.GetInt($"track-list/{i}/demux-bitrate"),
                        Selected = mpv.GetFlag($"track-list/{i}/selected"),
                    });
                    break;
                case "sub":
                    subs.Add(new SubtitleTrackInfo
                    {
                        Id = id,
                        DemuxerId = mpv.GetInt($"track-list/{i}/src-id", -1),
                        Codec = mpv.GetString($"track-list/{i}/codec") ?? "",
                        Language = Language(mpv, i, _discSubtitleStreams, subs.Count),
                        Title = mpv.GetString($"track-list/{i}/title"),
                        IsExternal = mpv.GetFlag($"track-list/{i}/external"),
                        ExternalFilename = mpv.GetString($"track-list/{i}/external-filename"),
                        IsForced = mpv.GetFlag($"track-list/{i}/forced"),
                        IsDefault = mpv.GetFlag($"track-list/{i}/default"),
                        Selected = mpv.GetFlag($"track-list/{i}/selected"),
                    });
                    break;
            }
        }

        Replace(VideoTracks, video);
        Replace(AudioTracks, audio);
        Replace(SubtitleTracks, subs);
        HasVideoTrack = anyVideo;
        UpdateAudioLabel();
        ApplyChannelPlacement();    // a channel count can arrive after StartPlayback has already applied the preference
        UpdateHdr();
    }

    /// <summary>
    /// A stream's language. The container's tag when there is one; otherwise,
    /// on a disc, the disc stream with the same PID, and failing that the one
    /// at the same position.
    /// </summary>
    private static string? Language(FenleNo.Core.Media.MpvPlayer mpv, int index,
        IReadOnlyList<FenleNo.Core.Media.Bluray.BlurayStream> discStreams, int ordinal)
    {
        var tagged = mpv.GetString($"track-list/{index}/lang");
        if (!string.IsNullOrEmpty(tagged) || discStreams.Count == 0)
        {
            // An empty tag is returned as is for non-disc media, so callers may see "" rather than
            // null.
            return tagged;                      // ordinary media: the tag itself, empty and all
        }

        var srcId = mpv.GetInt($"track-list/{index}/src-id", -1);
        var byPid = discStreams.FirstOrDefault(s => s.Pid == srcId);
        if (byPid is not null)
        {
            return NormalizeLanguage(byPid.Language);
        }

        // The fallback by position assumes mpv lists a disc's streams in the disc's own order;
        // ordinal counts only tracks of the same type.
        return ordinal < discStreams.Count ? NormalizeLanguage(discStreams[ordinal].Language) : null;
    }

    /// <summary>A disc stream's ISO 639-2 code as mpv tags languages: trimmed, lower case; null when blank.</summary>
    private static string? NormalizeLanguage(string? code)
    {
        var trimmed = code?.Trim().ToLowerInvariant();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    public string? ExternalSubtitleBeforeLoad { get; private set; }

    /// <summary>
    /// Apply a disc's own audio/subtitle choice once the tracks it offers have
    /// arrived; until then the choice is kept.
    /// </summary>
    private void ApplyDiscTrackChoice()
    {
        var tracks = _discTracks;
        if (tracks is null)
        {
            return;
        }

        // Kept until tracks have actually arrived: with an empty track list the
        // choice would be thrown away rather than postponed.
        if (AudioTracks.Count == 0 && SubtitleTracks.Count == 0)
        {
            return;
        }

        _discTracks = null;
        ApplyDiscTracks(tracks.AudioStream, tracks.SubtitleStream, tracks.SubtitlesVisible);
    }

    /// <summary>
    /// Select the disc's audio and subtitle streams. True when a change was
    /// actually requested.
    /// </summary>
    private bool ApplyDiscTracks(int audio, int subtitle, bool subtitlesVisible)
    {
        // src-id is what connects the numbering systems; id is mpv's own. A stream
        // that is not in this playlist yields null and keeps mpv's own pick.
        var audioId = DiscTrackId(audio, _discAudioStreams,
            AudioTracks.Select(t => (t.Id, t.DemuxerId)));
        var subtitleId = subtitlesVisible
            ? DiscTrackId(subtitle, _discSubtitleStreams,
                SubtitleTracks.Select(t => (t.Id, t.DemuxerId)))
            : null;

        // Compared before selecting, so the result reports whether a real change was asked for.
        var audioChanged = audioId is not null && audioId.Value != SelectedAudioId;
        var subtitleChanged = subtitleId is not null && subtitleId.Value != SelectedSubtitleId;

        if (audioId is not null)
        {
            SelectAudioTrack(audioId.Value);
        }

        if (subtitleId is not null)
        {
            SelectSubtitleTrack(subtitleId.Value);
        }
        else if (!subtitlesVisible)
        {
            // An explicit off.
            SelectSubtitleTrack(-1);
        }

        FenleNo.Core.Media.Diagnostics.MediaLog.Write(
            $"[bluray] applied the disc's choice: audio {audio} → " +
            $"{(audioId is { } a ? $"aid {a}" : "not in the stream, left alone")}, " +
            (subtitlesVisible ? $"subtitle {subtitle} → " +
                (subtitleId is { } s ? $"sid {s}" : "not in the stream, left alone") : "subtitles off"));

        return audioChanged || subtitleChanged;
    }

    /// <summary>
    /// The mpv track id carrying this disc stream: the track whose demuxer id
    /// is the stream's PID, else the track at the stream number's position.
    /// Null for a number outside the list.
    /// </summary>
    private static long? DiscTrackId(int number, IReadOnlyList<FenleNo.Core.Media.Bluray.BlurayStream> discStreams,
        IEnumerable<(long Id, long DemuxerId)> tracks)
    {
        // Disc stream numbers start at 1; zero or less means the disc made no choice.
        if (number <= 0)
        {
            return null;
        }

        var list = tracks.ToList();
        var stream = discStreams.FirstOrDefault(s => s.Number == number);
        if (stream is not null)
        {
            foreach (var (id, demuxerId) in list)
            {
                if (stream.Pid == demuxerId)
                {
                    return id;
                }
            }
        }

        // The position fallback is one-based. Example: stream 2 with no PID match maps to the
        // second track of that type, and a number past the list end gives null.
        return number <= list.Count ? list[number - 1].Id : null;
    }
}
