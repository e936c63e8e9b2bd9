using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Sacd;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Windows.Media;

namespace FenleNo.Media;

/// <summary>
/// The player's brain: libmpv embedded in our window.
/// </summary>
public sealed partial class PlayerEngine : ObservableObject, IDisposable
{ 
    private void ReadChapters()
    {
        MpvPlayer? mpv = _mpv;
        if (mpv == null)
        {
            return;
        }

        // Disc chapters, when there are any, replace mpv's list entirely.
        if (_discChapters.Count > 0)
        {
            Replace(Chapters, _discChapters);
            return;
        }

        // A missing count reads as 0, which clears Chapters.
        int count = (int)mpv.GetInt("chapter-list/count", 0);
        var chapters = new List<ChapterInfo>(count);
        for (int i = 0; i < count; i++)
        {
            chapters.Add(new ChapterInfo
            {
                Index = i,
                Title = mpv.GetString($"chapter-list/{i}/title"),
                Start = mpv.GetDouble($"chapter-list/{i}/time", 0.0)
            });
        }

        Replace(Chapters, chapters);
    }

    private void ReadPlaylist()
    {
        MpvPlayer? mpv = _mpv;
        if (mpv == null)
        {
            return;
        }

        int count = (int)mpv.GetInt("playlist-count", 0);
        // -1 when there is no position: no entry is then current, and the title stays as it is.
        long current = mpv.GetInt("playlist-pos", -1);
        var items = new List<PlaylistEntryInfo>(count);
        for (int i = 0; i < count; i++)
        {
            items.Add(new PlaylistEntryInfo
            {
                Index = i,
                Title = SacdTrackName(i) ?? mpv.GetString($"playlist/{i}/title"),
                Filename = mpv.GetString($"playlist/{i}/filename") ?? "",
                IsCurrent = i == current
            });
        }

        Replace(Playlist, items);

        // The title too, for the track that is current now.
        string? title = SacdTrackName(current);
        // Only SACD tracks set Title here; other sources keep theirs.
        if (title != null)
        {
            Title = title;
        }
    }

    /// <summary>An SACD track's own name, where it has one; otherwise a
    /// numbered name, prefixed with the album where there is one. Null for an
    /// index outside the SACD tracks.</summary>
    private string? SacdTrackName(long playlistIndex)
    {
        if (playlistIndex < 0 || playlistIndex >= _sacdTracks.Count)
        {
            return null;
        }

        // Playlist index i is SACD track i.
        SacdTrack track = _sacdTracks[(int)playlistIndex];
        if (!string.IsNullOrWhiteSpace(track.Title))
        {
            return track.Title;
        }

        // The track's own Index fills the number, not the playlist index.
        string number = string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Loc.T("Media_SacdTrackNumber"),
            track.Index);
        return string.IsNullOrEmpty(_sacdAlbum) ? number : $"{_sacdAlbum} — {number}";
    }

    private void MarkSelection()
    {
        foreach (VideoTrackInfo track in VideoTracks)
        {
            track.Selected = track.Id == SelectedVideoId;
        }

        foreach (AudioTrackInfo track in AudioTracks)
        {
            track.Selected = track.Id == SelectedAudioId;
        }

        foreach (SubtitleTrackInfo track in SubtitleTracks)
        {
            track.Selected = track.Id == SelectedSubtitleId;
        }

        // Selecting an internal subtitle leaves _externalSubtitleShowing as it was.
        SubtitleTrackInfo? selected = SubtitleTracks.FirstOrDefault(t => t.Id == SelectedSubtitleId);
        if (selected != null && selected.IsExternal)
        {
            _externalSubtitleShowing = selected.Title;
        }

        ApplySubtitleStyle();
    }

    private void UpdateHdr()
    {
        MpvPlayer? mpv = _mpv;
        if (mpv == null)
        {
            return;
        }

        string gamma = mpv.GetString("video-params/gamma") ?? "";
        string primaries = mpv.GetString("video-params/primaries") ?? "";

        // Authoritative only once mpv has parsed the stream: until then
        // VideoIsHdr is false for want of an answer rather than of HDR.
        VideoParamsKnown = gamma.Length > 0;
        VideoIsHdr = gamma == "pq" || gamma == "hlg";
        // HLG gets the SDR overlay; only PQ switches the menu to HDR10.
        UpdateMenuColorSpace(gamma);
        ApplySubtitleStyle();

        string? dolbyVision = DolbyVisionLabel();
        // A Dolby Vision label takes precedence over HDR10, PQ and HLG.
        if (dolbyVision != null)
        {
            HdrFormat = dolbyVision ;
            return;
        }

        // PQ with primaries other than bt.2020 shows as "PQ". Any other gamma leaves no label.
        HdrFormat = gamma switch
        {
            "pq" when primaries == "bt.2020" => "HDR10",
            "pq" => "PQ",
            "hlg" => "HLG",
            _ => null
        };
    }

    /// <summary>Turns the output's HDR passthrough hint on ("auto") or off
    /// ("no"). A renegotiation first writes "no" and, 900 ms later, "auto"
    /// again, unless another call has come in between.</summary>
    internal void SetHdrPassthrough(bool enabled, bool renegotiate = false)
    {
        MpvPlayer? mpv = _mpv;
        if (mpv == null)
        {
            return;
        }

        string value = enabled ? "auto" : "no";

        // renegotiate is the user asking explicitly; the no-op check must not
        // swallow that.
        if (!renegotiate && _colorspaceHintWanted == value)
        {
            return;
        }

        _colorspaceHintWanted = value;
        // The generation is bumped on every call that gets past the no-op check, so a
        // renegotiation still waiting below is superseded by any later call, including one that
        // turns the hint off.
        int generation = ++_colorspaceGeneration;

        if (!enabled)
        {
            WriteColorspaceHint(mpv, "no");
            return;
        }

        if (!renegotiate)
        {
            WriteColorspaceHint(mpv, "auto");
            return;
        }

        WriteColorspaceHint(mpv, "no");
        // The wait runs off the UI thread; the write is marshalled back through the dispatcher.
        Task.Delay(TimeSpan.FromMilliseconds(900)).ContinueWith(_ =>
            _dispatcher.TryEnqueue(() =>
            {
                // Only the newest call may write "auto", and only while a player still exists;
                // otherwise the delayed step does nothing.
                if (_colorspaceGeneration != generation || _mpv is not MpvPlayer current)
                {
                    return;
                }

                WriteColorspaceHint(current, "auto");
            }),
            TaskScheduler.Default);
    }

    /// <summary>Writes the hint together with the matching reference white:
    /// 203 while the hint is "no", "auto" otherwise.</summary>
    private static void WriteColorspaceHint(MpvPlayer mpv, string value)
    {
        mpv.SetString(ColorspaceHint, value);
        mpv.SetString("hdr-reference-white", value == "no" ? "203" : "auto");
    }

    private void UpdateMenuColorSpace(string gamma)
    {
        _menu?.SetVideoColorSpace(gamma == "pq"
            ? BlurayOverlayColorSpace.Pq
            : BlurayOverlayColorSpace.Sdr);
    }

    private string? DolbyVisionLabel()
    {
        if (EnhancementLayerActive)
        {
            return "DOLBY VISION P7 FEL";
        }

        // An enhancement layer seen earlier in this title still names it while
        // the rendering state is unknown.
        if (EnhancementLayerSeen && DolbyVisionRendering == DolbyVisionRendering.Unknown)
        {
            return "DOLBY VISION P7 FEL";
        }
        // Base-layer rendering hides both the profile and the reshaping label.
        if (DolbyVisionRendering == DolbyVisionRendering.BaseLayer)
        {
            return null;
        }

        // With no selected track, the first video track is used.
        VideoTrackInfo? selected = VideoTracks.FirstOrDefault(t => t.Id == SelectedVideoId)
            ?? VideoTracks.FirstOrDefault();
        long? profile = selected?.DolbyVisionProfile;
        // A missing or non-positive profile is skipped.
        if (profile is > 0)
        {
            return $"DOLBY VISION P{profile}";
        }

        return DolbyVisionReshaping ? "DOLBY VISION" : null;
    }

    /// <summary>True while this title's render passes include the FEL
    /// pass.</summary>
    public bool EnhancementLayerActive { get; private set; }

    /// <summary>Set once mpv has shown the FEL pass for this title.</summary>
    public bool EnhancementLayerSeen { get; private set; }

    private bool DolbyVisionReshaping { get; set; }

    /// <summary>A new title has started rendering - play, seek or a track change:
    ///  every verdict must be reached again.</summary>
    private void RearmRenderPassReads()
    {
        // 60 fast reads, one per call, before the slower watch takes over.
        _renderPassLooks = 60;
        _renderPassStable = 0;
        _renderPassBaseline = null;
    }

    /// <summary>Reads `vo-passes`, the passes this title is actually rendered
    /// with, and updates the enhancement-layer and reshaping state from them.
    /// The first reads after a rearm are taken on every call; after that, once
    /// per RenderPassWatchPeriod. Five matching reads in a row end the fast
    /// reads early.</summary>
    private void ReadRenderPasses()
    {
        // Without video no read is taken and no fast look is spent.
        if (!HasVideoTrack)
        {
            return;
        }

        // While fast looks remain, every call reads and spends one. After that, a read happens
        // only once _renderPassWatchDue has passed, and that read schedules the next one a
        // RenderPassWatchPeriod later.
        if (_renderPassLooks > 0)
        {
            _renderPassLooks--;
        }
        else if (DateTime.UtcNow < _renderPassWatchDue)
        {
            return;
        }
        else
        {
            _renderPassWatchDue = DateTime.UtcNow + RenderPassWatchPeriod;
        }

        string? passes = _mpv?.GetString("vo-passes");
        // An empty or missing pass list still spends a fast look but changes no state.
        if (string.IsNullOrEmpty(passes))
        {
            return;
        }

        bool fel = passes.Contains(EnhancementLayerPass, StringComparison.Ordinal);
        bool reshaping = passes.Contains(ReshapingPass, StringComparison.Ordinal);

        // A baseline, when present, swallows matching reads. The first read that differs clears it
        // for good and goes on to be counted below.
        if (_renderPassBaseline is (bool hasFel, bool hasReshaping))
        {
            if (fel == hasFel && reshaping == hasReshaping)
            {
                return;
            }

            _renderPassBaseline = null;
        }

        // A pass list like the last one read counts towards settling.
        if (_renderPassReading == (fel, reshaping))
        {
            // Five reads in a row equal to the one before them end the fast phase and start the
            // periodic watch. _renderPassReading survives a rearm, so the first read after one can
            // already count.
            if (++_renderPassStable >= RenderPassSettleTicks)
            {
                _renderPassLooks = 0;
                _renderPassWatchDue = DateTime.UtcNow + RenderPassWatchPeriod;
            }
        }
        else
        {
            _renderPassReading = (fel, reshaping);
            _renderPassStable = 0;
        }

        // Notifications and UpdateHdr run only when the published state actually changes.
        if (fel == EnhancementLayerActive && reshaping == DolbyVisionReshaping)
        {
            return;
        }

        EnhancementLayerActive = fel;
        DolbyVisionReshaping = reshaping;
        // The seen flags are only raised here, never lowered, so a later read without the pass
        // leaves them set.
        if (fel)
        {
            EnhancementLayerSeen = true;
        }
        if (fel || reshaping)
        {
            _dolbyVisionSeen = true;
        }
        OnPropertyChanged(nameof(EnhancementLayerActive));
        OnPropertyChanged("DolbyVisionRenderings");
        // This must follow the assignments above, because DolbyVisionLabel reads them to pick
        // HdrFormat.
        UpdateHdr();
    }

    private void ApplyChannelPlacement()
    {
        MpvPlayer? mpv = _mpv;
        if (mpv == null)
        {
            return;
        }

        // Unknown-layout titles with more than 8 channels only. Track switches
        // come back through here for the new track, in both directions.
        AudioTrackInfo? track = AudioTracks.FirstOrDefault(t => t.Id == SelectedAudioId);
        string? layout = track is { Channels: > 8, Layout: { } trackLayout }
                         && trackLayout.StartsWith("unknown", StringComparison.Ordinal)
            ? trackLayout
            : null;
        // The same layout as already placed, including null again, changes nothing, so repeated
        // calls add no duplicate filters.
        if (layout == _placedLayout)
        {
            return;
        }

        // Supersedes any listen in flight, including one from the track we are
        // leaving.
        _channelListenGeneration++;

        // Both labelled filters exist only while a layout is placed. They go before any new ones
        // are added under the same labels.
        if (_placedLayout != null)
        {
            mpv.Command("af", "remove", $"@{ChannelListenLabel}");
            mpv.Command("af", "remove", $"@{ChannelPlacementLabel}");
        }

        _placedLayout = layout;
        if (layout == null || track == null)
        {
            MediaLog.Write("[audio] channel placement withdrawn");
            return;
        }

        // The graph is built for at most 64 channels: a 70-channel track is placed as 64.
        int channels = (int)Math.Min(track.Channels, 64);

        // Placed at once, every extra channel going to the surrounds.
        mpv.Command("af", "add", $"@{ChannelPlacementLabel}:lavfi=[{PlacementGraph(channels, null)}]");

        // Measured in parallel: astats reports each channel's RMS level,
        // entropy and flat factor.
        mpv.Command("af", "pre", $"@{ChannelListenLabel}:lavfi=[astats=metadata=1:reset=0:measure_overall=none:measure_perchannel=RMS_level+Entropy+Flat_factor]");
        MediaLog.Write($"[audio] {channels} channels with no layout ({layout}): the first 8 play as 7.1 while the rest are listened to");

        // With 6 retries, up to 7 listening windows pass before a verdict.
        ListenToChannels(_channelListenGeneration, channels, ChannelListenRetries);
    }

    /// <summary>After the window: reads each channel's measurement and places
    /// the channels by what was heard. A window that held nothing audible is
    /// measured again, up to the given number of retries.</summary>
    private void ListenToChannels(int generation, int channels, int retries)
    {
        Task.Delay(ChannelListenWindow)
            .ContinueWith(_ => _dispatcher.TryEnqueue(() =>
            {
                // A newer placement or withdrawal has bumped the generation, or the player is
                // gone, so this result is dropped.
                if (_channelListenGeneration != generation || _mpv is not MpvPlayer mpv)
                {
                    return;
                }

                var heard = new ChannelContent[channels];
                double peak = double.NegativeInfinity;
                for (int i = 0; i < channels; i++)
                {
                    // astats numbers channels from 1: channel index 0 reads
                    // "lavfi.astats.1.RMS_level".
                    string key = $"af-metadata/{ChannelListenLabel}/lavfi.astats.{i + 1}.";
                    double level = ReadStat(mpv, key + "RMS_level", double.NegativeInfinity);
                    double entropy = ReadStat(mpv, key + "Entropy", double.NaN);
                    double flat = ReadStat(mpv, key + "Flat_factor", double.NaN);
                    peak = Math.Max(peak, level);
                    // Below SilentChannelDb the channel is silence. At or above LeastJudgedDb,
                    // entropy under 0.3 or flat factor over 1.0 marks it out-of-band. Everything
                    // else is sound, including levels between the two thresholds and channels
                    // whose entropy or flat factor is missing: NaN fails both comparisons.
                    heard[i] = level < SilentChannelDb
                        ? ChannelContent.Silence
                        : level >= LeastJudgedDb && (entropy < LeastSoundEntropy || flat > MostSoundFlatness)
                            ? ChannelContent.NotSound
                            : ChannelContent.Sound;
                }

                // Nothing measured loud enough to judge: listen again while
                // retries remain.
                if (peak < LeastJudgedDb && retries > 0)
                {
                    ListenToChannels(generation, channels, retries - 1);
                    return;
                }

                // Listening stops here on both paths below.
                mpv.Command("af", "remove", $"@{ChannelListenLabel}");

                // The peak stays negative infinity only when no channel reported a finite level. A
                // finite peak still below LeastJudgedDb after the retries is placed anyway, with
                // those channels judged as above.
                if (double.IsNegativeInfinity(peak))
                {
                    // Nothing measured after the retries: the first 8 keep
                    // their 7.1 placement.
                    MediaLog.Write("[audio] the channels stayed silent; the first 8 keep playing as 7.1");
                    return;
                }

                // The provisional graph is replaced by one built from what was heard.
                mpv.Command("af", "remove", $"@{ChannelPlacementLabel}");
                mpv.Command("af", "add", $"@{ChannelPlacementLabel}:lavfi=[{PlacementGraph(channels, heard)}]");
                MediaLog.Write("[audio] channels placed: "
                    + string.Join(" ", heard.Select((h, i) => $"{i + 1}={h switch
                    {
                        ChannelContent.Silence => "silent",
                        ChannelContent.Sound => "sound",
                        _ => "not-sound",
                    }}")));
            }), TaskScheduler.Default);
    }

    /// <summary>One astats value as a number: mpv's text parsed invariantly,
    /// "inf" in any case read as an infinity with its sign, and anything else
    /// (or no value at all) as the fallback.</summary>
    private static double ReadStat(MpvPlayer mpv, string key, double fallback)
    {
        string? text = mpv.GetString(key);
        if (text == null)
        {
            return fallback;
        }
        if (double.TryParse(text, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out double value))
        {
            return value;
        }
        if (!text.Contains("inf", StringComparison.OrdinalIgnoreCase))
        {
            return fallback;
        }
        // This is reached for texts that the invariant parse rejects but that contain "inf". A
        // leading minus, after whitespace, makes it negative.
        return text.TrimStart().StartsWith('-') ? double.NegativeInfinity : double.PositiveInfinity;
    }

    /// <summary>The 7.1 pan of a layout with no speaker mask. The first 8
    /// channels keep their places; every later channel goes, attenuated, to
    /// one side of the back pair - even ones left, odd ones right. heard=null
    /// is the start, where every channel is placed.</summary>
    private static string PlacementGraph(int channels, ChannelContent[]? heard)
    {
        string[] sevenDot1 = ["FL", "FR", "FC", "LFE", "BL", "BR", "SL", "SR"];
        var terms = new List<string>[8];
        for (int i = 0; i < 8; i++)
        {
            terms[i] = [];
        }

        // With no measurement every channel is placed. Sound is kept and silence dropped.
        // Out-of-band is kept in the first 8 and in even extras, and dropped for odd extras.
        bool placed(int i)
            => heard == null || heard[i] switch
            {
                ChannelContent.Sound => true,
                ChannelContent.Silence => false,
                _ => i < 8 || i % 2 == 0,
            };

        for (int i = 0; i < channels; i++)
        {
            if (!placed(i))
            {
                continue;
            }

            if (i < 8)
            {
                terms[i].Add($"c{i}");
            }
            else if (i % 2 == 0)
            {
                // The invariant format keeps a dot as the decimal point in the filter text
                // whatever the locale. Even extras go to BL (terms[4]) and odd ones to BR
                // (terms[5]). With 10 channels and no measurement:
                // "pan=7.1|FL=c0|FR=c1|FC=c2|LFE=c3|BL=c4+L*c8|BR=c5+L*c9|SL=c6|SR=c7", where L is
                // SurroundLevel to three decimals.
                terms[4].Add($"{SurroundLevel.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)}*c{i}");
            }
            else
            {
                terms[5].Add($"{SurroundLevel.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)}*c{i}");
            }
        }

        var parts = sevenDot1.Select((name, i) => $"{name}={string.Join("+", terms[i])}");
        return "pan=7.1|" + string.Join("|", parts);
    }

    private void UpdateAudioLabel()
    {
        AudioTrackInfo? track = AudioTracks.FirstOrDefault(t => t.Id == SelectedAudioId)
            ?? AudioTracks.FirstOrDefault();
        string codec = (track?.Codec ?? AudioCodec).ToUpperInvariant();
        long rate = track?.SampleRate ?? 0;

        BuildAudioBadges(track, codec, rate);

        string? dsd = SourceDsdName;
        if (dsd != null)
        {
            AudioFormatLabel = dsd;   // "DSD128"
            return;
        }

        // Technical terms stay English.
        if (rate >= 88200)
        {
            // 96,000 shows as "Hi-Res 96 kHz" and 88,200 as "Hi-Res 88.2 kHz".
            AudioFormatLabel = $"Hi-Res {rate / 1000.0:0.#} kHz";
        }
        else
        {
            long bitrate = track?.Bitrate ?? AudioBitrate;
            // Kilobits are truncated: 320,999 shows as "320 kbps". With no bitrate or no codec
            // only the codec shows, which may be empty.
            AudioFormatLabel = bitrate > 0 && !string.IsNullOrEmpty(codec) ? $"{codec} {bitrate / 1000} kbps" : codec;
        }
    }

    /// <summary>The badges for the playing audio: its native format (DSD rate,
    /// codec, bit depth, hi-res rate), its channel count, and the output
    /// mode.</summary>
    private void BuildAudioBadges(AudioTrackInfo? track, string codec, long rate)
    {
        var badges = new List<AudioBadge>();

        // A DSD source profile wins. Otherwise a codec name that looks like DSD is named from the
        // track's rate.
        string? dsd = SourceDsdName
            ?? (codec.Contains("DSD") || codec.Contains("DSF") || codec.Contains("DFF")
                ? DsdName(rate)
                : null);
        bool isDsd = dsd != null;
        if (dsd != null)
        {
            badges.Add(new AudioBadge(dsd, AudioBadgeStyle.Dsd));
        }

        string name = CodecName(codec);
        if (!isDsd && name.Length > 0)
        {
            badges.Add(new AudioBadge(name, track?.IsLossless == true ? AudioBadgeStyle.Lossless : AudioBadgeStyle.Codec));
        }

        // Bit depth only for lossless tracks.
        if (!isDsd && track?.IsLossless == true)
        {
            int depth = SourceBitDepth(track);
            if (depth > 0)
            {
                // Depths above 16 get the hi-res style; 16-bit and below get the codec style.
                badges.Add(new AudioBadge($"{depth}-bit", depth > 16 ? AudioBadgeStyle.HiRes : AudioBadgeStyle.Codec));
            }
        }

        // Anything above 44.1 kHz counts, so 48 kHz gets a badge.
        if (!isDsd && rate > 44100)
        {
            badges.Add(new AudioBadge(FormatRate(rate), AudioBadgeStyle.HiRes));
        }

        // The profile's channel count is used only when the profile itself is DSD. DSD found from
        // the codec name alone uses the track's channels.
        long channels = isDsd && _sourceProfile.IsDsd ? _sourceProfile.Channels : track?.Channels ?? 0;
        // Mono and stereo get no channel badge.
        if (channels > 2)
        {
            badges.Add(new AudioBadge(ChannelName(channels), AudioBadgeStyle.Channels));
        }

        // The output badge shows only for DSD, bitstreaming or bit-perfect output.
        if (isDsd || IsBitstreaming || (OutputPlan?.IsBitPerfect ?? false))
        {
            badges.Add(new AudioBadge(OutputModeLabel, AudioBadgeStyle.Output));
        }

        Replace(AudioBadges, badges);
    }

    /// <summary>The DSD name of the source's rate when the source is DSD;
    /// null otherwise.</summary>
    private string? SourceDsdName
    {
        get
        {
            if (!_sourceProfile.IsDsd)
                return null;

            return DsdFormat.DisplayName(_sourceProfile.Rate);
        }
    }

    /// <summary>What the source is, independent of what is sent: a DSD file
    /// stays DSD under DoP, a hi-res FLAC stays hi-res on a 48 kHz output.</summary>
    public AudioSourceProfile SourceProfile
        => _sourceProfile;

    /// <summary>The rate and format the DAC is actually being fed.</summary>
    public string OutputFormatLabel
    {
        get
        {
            if (IsBitstreaming)
            {
                return AudioOutFormat.ToUpperInvariant();   // "AC3", "DTS"
            }

            AudioOutputPlan? plan = OutputPlan;
            if (plan == null)
            {
                return "";
            }

            if (plan.Mode == DsdOutputMode.Dop)
            {
                // DoP is always labelled 24-bit.
                return $"{FormatRate(plan.SampleRate)} · 24-bit";
            }

            // A native plan with a non-DSD source falls through to the PCM description below.
            if (plan.Mode == DsdOutputMode.Native && _sourceProfile.IsDsd)
            {
                // The source is the sink: DSD256, not a fresh PCM number.
                return $"{DsdFormat.DisplayName(_sourceProfile.Rate)} "
                       + FormatDsdRate(DsdFormat.BitRate(_sourceProfile.Rate));
            }

            var parts = new List<string>();
            if (plan.SampleRate > 0)
            {
                parts.Add(FormatRate(plan.SampleRate));
            }

            if (AudioOutFormat.Length > 0)
            {
                parts.Add(AudioOutFormat);
            }

            // With neither a rate nor a format this is empty.
            return string.Join(" · ", parts);
        }
    }

    public long SourceBitrate
    {
        get
        {
            if (!_sourceProfile.IsDsd)
            {
                return AudioBitrate;
            }

            // A profile with zero channels still counts as one.
            return (long)DsdFormat.BitRate(_sourceProfile.Rate) * Math.Max(1, _sourceProfile.Channels);
        }
    }

    /// <summary>
    /// 2,822,400 shows as "2.8224 MHz".
    /// </summary>
    private static string FormatDsdRate(int bitsPerSecond)
        => $"{bitsPerSecond / 1_000_000.0:0.####} MHz";

    /// <summary>The mode chip's word: how the bytes reach the DAC.</summary>
    public string OutputModeLabel
    {
        get
        {
            if (IsBitstreaming)
            {
                return Loc.T("Media_OutputBitstream");
            }

            // A missing plan reads as PCM.
            return OutputPlan?.Mode switch
            {
                DsdOutputMode.Dop => Loc.T("Media_OutputDop"),
                DsdOutputMode.Native => Loc.T("Media_OutputNativeDsd"),
                _ => OutputPlan?.IsBitPerfect == true ? Loc.T("Media_OutputBitPerfect") : Loc.T("Media_OutputPcm")
            };
        }
    }

    /// <summary>One line, every fact: the mode, the output's own name for
    /// itself, and why this endpoint was chosen over the best one.</summary>
    public string OutputSummary
    {
        get
        {
            string? device = AudioDeviceManager.Shared.Current?.Name;
            var parts = new List<string> { OutputModeLabel };
            if (!string.IsNullOrEmpty(device))
            {
                parts.Add(device);
            }

            if (OutputPlan?.DemotedFrom != null)
            {
                // A reason is added only when the plan was demoted.
                parts.Add(OutputPlan.Reason);
            }

            return string.Join(" · ", parts);
        }
    }

    // MARK: metadata

    /// <summary>Tags mpv read from the file; for an SACD ISO, the area's own
    /// artist and album.</summary>
    private void UpdateMetadata()
    {
        // An SACD ISO never reads mpv's tags, even while a player exists.
        if (_source?.Kind == MediaSourceKind.SacdIso)
        {
            MediaArtist = _sacdAlbumArtist;
            MediaAlbum = _sacdAlbum;
            return;
        }

        MpvPlayer? mpv = _mpv;
        if (mpv == null)
        {
            return;
        }

        // Read tags come capitalised or not, depending on the container.
        MediaArtist = FirstTag(mpv, "Artist", "ARTIST", "artist", "album_artist");
        MediaAlbum = FirstTag(mpv, "Album", "ALBUM", "album");
        string? title = FirstTag(mpv, "Title", "TITLE", "title");
        TitleFromMetadata = !string.IsNullOrEmpty(title);
        // Without a tag title this falls back to the source name without its extension, else to
        // the current Title.
        Title = title ?? StripExtension(_source?.Title ?? Title);
    }

    /// <summary>True when the tag title is showing, not the file name.</summary>
    public bool TitleFromMetadata { get; private set; }

    /// <summary>What should show as a title: the tag only while it applies
    /// to the track actually playing, the file name otherwise.</summary>
    public string DisplayTitle(MediaSource? current)
        => TitleFromMetadata || current == null ? Title : StripExtension(current.Title);

    /// <summary>"3 Quartet.flac" reads as "3 Quartet": everything from the
    /// last dot on goes, unless that dot is the first character.</summary>
    private static string StripExtension(string name)
    {
        int dot = name.LastIndexOf('.');
        // ".flac" stays whole and "a.b.flac" becomes "a.b".
        return dot > 0 ? name[..dot] : name;
    }

    /// <summary>The first tag present and non-empty, trying each key in turn.</summary>
    private static string? FirstTag(MpvPlayer mpv, params string[] keys)
    {
        foreach (string key in keys)
        {
            string? value = mpv.GetString("metadata/by-key/" + key);
            // A whitespace-only value counts as absent.
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return null;
    }

    /// <summary>The source's bit depth: the declared one, else one named in
    /// the codec string, else one the bitrate fits exactly; 0 when none.</summary>
    private int SourceBitDepth(AudioTrackInfo track)
    {
        // The source profile carries the depth when the demuxer declared one.
        if (_sourceProfile.BitDepth > 0)
            return _sourceProfile.BitDepth;

        string codec = track.Codec.ToLowerInvariant();

        // The first match wins: "pcm_s24le" gives 24.
        foreach (int depth in new[] { 8, 16, 24, 32, 64 })
        {
            if (codec.Contains($"s{depth}") || codec.Contains($"u{depth}") || codec.Contains($"f{depth}"))
            {
                return depth;
            }
        }

        // A width that fits exactly: bitrate ÷ (rate × channels). Integer depths only.
        if (track.Bitrate > 0 && track.SampleRate > 0 && track.Channels > 0)
        {
            // For example, 1,411,200 / (44,100 × 2) = 16. A result within 0.5 of 16, 24 or 32 is
            // taken.
            double perSample = (double)track.Bitrate / (track.SampleRate * track.Channels);
            foreach (int depth in new[] { 16, 24, 32 })
            {
                if (Math.Abs(perSample - depth) < 0.5)
                {
                    return depth;
                }
            }
        }

        return 0;
    }

    private static string DsdName(long rate)
    {
        if (rate <= 0)
        {
            return "DSD";
        }

        // Stream rates are exact multiples of 44,100.
        foreach (long candidate in new[] { rate * 8 / 44100, rate / 44100 })
        {
            // The first candidate treats the rate as one-eighth of the stream rate: 352,800 × 8 /
            // 44,100 = 64. The second takes it as is: 2,822,400 / 44,100 = 64. Any other quotient
            // gives plain "DSD".
            if (candidate is 64 or 128 or 256 or 512 or 1024)
            {
                return $"DSD{candidate}";
            }
        }

        return "DSD";
    }

    /// <summary>mpv's codec strings are verbose ("FLAC (Free Lossless...)", "MLP (Meridian...)", "DSD_LSBF_PLANAR");
    /// the info row wants the word a user recognises.</summary>
    private static string CodecName(string codec) => codec switch
    {
        _ when codec.Contains("FLAC") => "FLAC",
        _ when codec.Contains("ALAC") => "ALAC",
        _ when codec.Contains("APE") => "APE",
        _ when codec.Contains("WAVPACK") => "WavPack",
        _ when codec.Contains("TRUEHD") || codec.Contains("MLP") => "TrueHD",
        _ when codec.Contains("EAC3") => "E-AC3",
        _ when codec.Contains("AC3") => "AC3",
        _ when codec.Contains("DTS") => "DTS",
        _ when codec.Contains("PCM") => "PCM",
        _ when codec.Contains("AAC") => "AAC",
        _ when codec.Contains("MP3") => "MP3",
        _ when codec.Contains("OPUS") => "Opus",
        _ when codec.Contains("VORBIS") => "OGG",
        "" => "",
        _ => codec.Split(' ')[0]
    };

    /// <summary>44,100 shows with its decimal point: "44 kHz" read as a mistake.</summary>
    private static string FormatRate(long rate)
        => rate % 1000 == 0 ? $"{rate / 1000} kHz" : $"{rate / 1000.0:0.#} kHz";

    /// <summary>
    /// Counts not listed show as "3ch", "4ch" and so on.
    /// </summary>
    private static string ChannelName(long channels) => channels switch
    {
        1 => "Mono",
        2 => "Stereo",
        6 => "5.1",
        7 => "6.1",
        8 => "7.1",
        _ => $"{channels}ch"
    };

    /// <summary>
    /// Observers see a reset, then one add per item.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, List<T> items)
    {
        target.Clear();
        foreach (T item in items)
        {
            target.Add(item);
        }
    }

    // MARK: formatting

    public static string FormatTime(double seconds)
    {
        // NaN, infinities and negative values all show as "0:00".
        if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0)
        {
            seconds = 0;
        }

        var span = TimeSpan.FromSeconds(seconds);
        // 3,725 s shows as "1:02:05" and 125 s as "2:05".
        return span.TotalHours >= 1
            ? $"{(int)span.TotalHours}:{span.Minutes:00}:{span.Seconds:00}"
            : $"{span.Minutes}:{span.Seconds:00}";
    }

    /// <summary>True while the native DSD path is playing.</summary>
    public bool IsNativeDsdActive => _native != null;
}
