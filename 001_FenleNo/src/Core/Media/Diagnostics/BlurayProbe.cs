/*
 * Builds a plain-text diagnostic report on a Blu-ray target by driving libbluray through
 * BlurayDisc. Run checks that the native library loads, optionally walks a local folder for file
 * callbacks, and times the open. It then lists the disc summary, the titles, and the playlists,
 * including long playlists missing from the title list. For the main title it can also measure a
 * sequential read (ReadSample), and it can run disc navigation for a set time (RunMenuCheck). Each
 * early failure returns the report built so far, so the output always shows how far the probe got.
 */
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Diagnostics;

/// <summary>
/// Reads a Blu-ray through libbluray and reports what is on it: titles,
/// playlists, chapters, audio, subtitles, BD-J, encryption. The first job for
/// the probe when a disc will not play.
/// </summary>
internal static class BlurayProbe
{
    /// <summary>
    /// readSample only has an effect when the disc has a main title, and a menuSeconds of zero or
    /// less skips the navigation check entirely.
    /// </summary>
    public static string Run(string target, bool readSample, int menuSeconds, bool forceStream, bool inProcess = false, bool asFolder = false)
    {
        var report = new System.Text.StringBuilder();
        report.AppendLine("Blu-ray probe");
        report.AppendLine(new string('=', 60));
        report.AppendLine($"target : {target}");
        string access = asFolder ? "file callbacks (the unpacked-disc path)"
            : forceStream || target.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? "block callback (the no-mount path)" : "libbluray's own file I/O";
        report.AppendLine($"access : {access}");

        if (!BlurayNative.IsAvailable)
        {
            report.AppendLine();
            report.AppendLine("libbluray.dll is missing or would not load.");
            report.AppendLine("Build it with: fenleno_app\\platforms\\windows\\native\\libbluray\\build.ps1");
            return report.ToString();
        }
        report.AppendLine($"libbluray: {BlurayNative.Version}");
        report.AppendLine();

        BlurayFolder? folder = null;
        // With asFolder set, a null from FromLocal ends the probe. Without it, folder stays null
        // and Open gets no file callbacks.
        if (asFolder && BlurayFolder.FromLocal(target) is { } localFolder)
        {
            folder = localFolder;
            report.AppendLine($"folder   : {localFolder.Count} names");
        }
        else if (asFolder)
        {
            report.AppendLine("Could not walk that folder; is it a directory?");
            return report.ToString();
        }

        // The stopwatch brackets only the open, so the reported milliseconds are libbluray's own
        // open time and exclude the folder walk.
        var watch = System.Diagnostics.Stopwatch.StartNew();
        using var disc = BlurayDisc.Open(target, forceStream, withTitles: true, folder: folder);
        watch.Stop();
        if (disc == null)
        {
            report.AppendLine($"Could not open the disc ({watch.ElapsedMilliseconds} ms).");
            report.AppendLine("Set CD_MEDIA_LOG to a path and run again for libbluray's own reasons.");
            return report.ToString();
        }

        var summary = disc.Summary;
        report.AppendLine($"opened in {watch.ElapsedMilliseconds} ms");
        report.AppendLine($"name     : {summary.DiscName ?? summary.VolumeId ?? "(unnamed)"}");
        report.AppendLine($"menus    : {(summary.HasMenus ? "yes" : "no")}" +
                          (summary.UsesBdj ? $"  (BD-J, runnable: {(summary.BdjPlayable ? "yes" : "no")})" : "  (HDMV)"));
        report.AppendLine($"3D       : {(summary.Has3D ? "yes" : "no")}");
        report.AppendLine($"protected: {(summary.Encrypted ? (summary.EncryptionHandled ? "yes, decodable" : "yes, NOT decodable") : "no")}");
        report.AppendLine();

        report.AppendLine($"titles ({disc.Titles.Count}):");
        foreach (var title in disc.Titles)
        {
            report.AppendLine($"  [{title.Index,2}] playlist {title.PlaylistId:00000}  " +
                              $"{title.Duration:hh\\:mm\\:ss}  {title.ChapterCount,3} chapters" +
                              (title.AngleCount > 1 ? $"  {title.AngleCount} angles" : "") +
                              (title.IsMain ? "   <- main" : ""));
        }
        report.AppendLine();
        // Keeps playlists of at least 60 seconds, longest first, and at most eight of them.
        report.AppendLine("feature playlists: " + string.Join(", ",
            disc.FeaturePlaylists
                .Where(p => p.Value >= TimeSpan.FromSeconds(60))
                .OrderByDescending(p => p.Value)
                .Take(8)
                .Select(p => $"{p.Key:00000} ({p.Value:hh\\:mm\\:ss})")));

        // Playlists a menu can reach that the disc's own title list omits.
        var reachable = new List<string>();
        // Tries playlist ids 0 to 63 that the feature list lacks and keeps those of 300 seconds or
        // more. For example, id 12 resolving to 45 minutes prints as "00012 (00:45:00)".
        for (uint id = 0; id < 64; id++)
        {
            if (disc.FeaturePlaylists.ContainsKey(id)) continue;
            var duration = disc.ResolvePlaylistDuration(id);
            if (duration >= TimeSpan.FromSeconds(300))
                reachable.Add($"{id:00000} ({duration:hh\\:mm\\:ss})");
        }
        report.AppendLine(reachable.Count == 0
            ? "not in the title list: none over 5 minutes"
            : "not in the title list: " + string.Join(", ", reachable));

        // A negative MainTitleIndex means no main title was chosen, which also skips ReadSample.
        if (disc.MainTitleIndex >= 0)
        {
            var title = disc.Titles[disc.MainTitleIndex];
            var (chapters, audio, subtitles) = disc.SelectTitle(title.Index);
            report.AppendLine();
            report.AppendLine($"main title (playlist {title.PlaylistId:00000}):");
            // Converts bytes to GiB by dividing by 1024³; for example, 32212254720 bytes shows as
            // 30.00 GiB.
            report.AppendLine($"  size      : {disc.TitleSize / (1024.0 * 1024 * 1024):0.00} GiB");
            report.AppendLine($"  chapters  : {chapters.Count}" +
                              (chapters.Count > 0 ? $" (first at {chapters[0].Start:hh\\:mm\\:ss})" : ""));
            report.AppendLine($"  audio     : {(audio.Count == 0 ? "none" : string.Join(", ", audio.Select(a => $"#{a.Number} {Language(a)} {CodingName(a.CodingType)}")))}");
            report.AppendLine($"  subtitles : {(subtitles.Count == 0 ? "none" : string.Join(", ", subtitles.Select(s => $"#{s.Number} {Language(s)}")))}");

            // The sample read starts from wherever the disc's read position is after SelectTitle.
            if (readSample)
                report.Append(ReadSample(disc));
        }

        if (menuSeconds > 0)
            report.Append(RunMenuCheck(disc, menuSeconds, inProcess));

        return report.ToString();
    }

    /// <summary>
    /// Starts navigation, lets it run, and reports what it did: how much
    /// stream it produced, the size of the menu overlays it drew, and what it
    /// handed back to the service when it started a feature. This is what
    /// finds a disc that plays but whose menu has nothing to draw.
    /// </summary>
    private static string RunMenuCheck(BlurayDisc disc, int seconds, bool inProcess)
    {
        var report = new System.Text.StringBuilder();
        report.AppendLine();
        report.AppendLine("disc menus:");

        report.AppendLine($"  driver    : {(inProcess ? "in-process (--menus-in-process)" : "sidecar")}");

        if (!disc.Summary.HasMenus)
        {
            report.AppendLine("  the disc says it has no usable menus");
            return report.ToString();
        }

        // Gives the menu session a scratch directory under the system temp path.
        var temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fenleno-bluray-probe");
        var session = BlurayMenuSession.Start(disc, "en", temp, inProcess);
        if (session == null)
        {
            report.AppendLine("  navigation refused to start");
            return report.ToString();
        }

        var segments = new List<string>();
        int overlays = 0;
        string overlaySize = "";
        string handoff = "";
        string failure = "";

        // Segment URLs arrive through this event, and the drain thread below uses the list's count
        // to decide whether another segment exists.
        session.SegmentStarted += s => segments.Add(s.Url);
        session.OverlayChanged += frame =>
        {
            overlays++;
            if (!frame.Empty) overlaySize = $"{frame.Width}×{frame.Height}";
        };
        session.FeatureStarted += start =>
            handoff = $"playlist {start.Playlist:00000} at {start.Position:hh\\:mm\\:ss}, " +
                      $"audio {start.AudioStream}, subtitle {(start.SubtitlesVisible ? start.SubtitleStream.ToString() : "off")}";
        session.Failed += reason => failure = reason.ToString();

        // In real use the stream is read at the pace of playback. The probe
        // reads as fast as it can to see what the stream timeline spans.
        long bytes = 0;
        int segment = 0;
        // Drains the current segment until a read returns zero or less, then moves on only while
        // segments.Count exceeds the index. With two announced segments it reads 0, then 1, tries
        // 2, finds 2 <= 2 and stops.
        var reader = new System.Threading.Thread(() =>
        {
            const int Chunk = 64 * 1024;
            // One unmanaged 64 KiB buffer is reused for every read and freed in finally when the
            // loop ends.
            var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(Chunk);
            try
            {
                while (true)
                {
                    int read = session.ReadSegment(segment, buffer, Chunk);
                    if (read > 0) { bytes += read; continue; }
                    if (segments.Count <= segment) break;
                    segment++;
                }
            }
            finally { System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer); }
        }) { IsBackground = true, Name = "bluray-probe-drain" };
        reader.Start();

        // Navigation runs for the requested seconds. Disposing the session then ends it, and the
        // counters are read after at most two more seconds of waiting.
        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
        session.Dispose();
        reader.Join(TimeSpan.FromSeconds(2));

        // Reports the highest segment index reached plus one, so a run that never left segment 0
        // reports one segment.
        report.AppendLine($"  stream    : {bytes / 1048576.0:0.0} MiB over {segment + 1} segment(s) in {seconds} s");
        report.AppendLine($"  overlays  : {overlays} update(s)" +
                          (overlaySize.Length > 0 ? ", plane " + overlaySize : ", nothing drawn"));
        if (handoff.Length > 0) report.AppendLine($"  feature   : the disc started {handoff}");
        if (failure.Length > 0) report.AppendLine($"  stopped   : {failure}");
        // The verdict rests on bytes alone; overlays or a feature handoff without any stream still
        // report no stream.
        report.AppendLine(bytes > 0 ? "  verdict   : navigation is running" : "  verdict   : navigation started but produced no stream");
        return report.ToString();
    }

    /// <summary>
    /// An empty language code is shown as "und".
    /// </summary>
    private static string Language(BlurayStream stream) =>
        stream.Language.Length > 0 ? stream.Language : "und";

    /// <summary>
    /// Maps the coding-type byte to a readable name. Any unlisted byte prints as two-digit hex, so
    /// 0x07 becomes "0x07".
    /// </summary>
    private static string CodingName(byte coding) => coding switch
    {
        0x01 => "MPEG-1", 0x02 => "MPEG-2", 0x1b => "H.264", 0x24 => "HEVC", 0xea => "VC-1",
        0x03 => "MPEG-1 audio", 0x04 => "MPEG-2 audio", 0x80 => "LPCM", 0x81 => "AC-3",
        0x82 => "DTS", 0x83 => "TrueHD", 0x84 => "E-AC-3", 0x85 => "DTS-HD",
        0x86 => "DTS-HD MA", 0xa1 => "E-AC-3 (secondary)", 0xa2 => "DTS-HD (secondary)",
        0x90 => "PGS", 0x91 => "IGS", 0x92 => "TextST",
        var other => $"0x{other:x2}",
    };

    /// <summary>
    /// Reads 64 KiB chunks until 8 MiB have arrived or a read returns zero or less. Since 8 MiB is
    /// 128 whole chunks, the total stays at or under 8 MiB.
    /// </summary>
    private static string ReadSample(BlurayDisc disc)
    {
        var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(65536);
        try
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            long total = 0;
            const int Want = 8 * 1024 * 1024;
            while (total < Want)
            {
                int read = disc.Read(buffer, 65536);
                if (read <= 0) break;
                total += read;
            }
            watch.Stop();
            double megabytes = total / (1024.0 * 1024);
            // Guards against a zero elapsed time. Otherwise the speed is MiB over seconds; for
            // example, 8 MiB in 400 ms gives 20.0 MiB/s.
            double speed = watch.Elapsed.TotalSeconds > 0 ? megabytes / watch.Elapsed.TotalSeconds : 0;
            return total > 0
                ? $"  read      : {megabytes:0.0} MiB in {watch.ElapsedMilliseconds} ms ({speed:0.0} MiB/s)\n"
                : "  read      : FAILED — no data came back\n";
        }
        finally { System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer); }
    }
}
