using System.Text.RegularExpressions;
using FenleNo.Core.Models;

namespace FenleNo.Core.Media;

/// <summary>
/// Parsed .cue sheet: the album/title headers plus the track list that a media
/// file ordered by track number is indexed against.
/// </summary>
public sealed class CueSheet
{
    /// <summary>The album, where the sheet says one.</summary>
    public string? Title { get; init; }
    public string? Performer { get; init; }
    public required IReadOnlyList<CueTrack> Tracks { get; init; }

    /// <summary>The audio files the sheet refers to, in the order it declares them.</summary>
    public IReadOnlyList<string> FileNames =>
        Tracks.Select(t => t.FileName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>Parses a cue sheet's text. Returns null when the text has no TRACK entries.</summary>
    public static CueSheet? Parse(string content)
    {
        string? title = null, performer = null;
        // Tracks that appear before any FILE line carry an empty file name.
        string currentFile = "";
        var tracks = new List<CueTrack>();

        // Track number is taken from the TRACK line when it has one, and only
        // falls back to the position otherwise.
        int? number = null;
        string? trackTitle = null, trackPerformer = null;

        // Adds the pending track, if any, then clears it; called at each FILE, at each TRACK and
        // once at the end.
        void Flush()
        {
            if (number is { } n)
                tracks.Add(new CueTrack(n, trackTitle, trackPerformer, currentFile));
            number = null; trackTitle = null; trackPerformer = null;
        }

        // With CRLF text, Trim removes the leftover '\r'.
        foreach (var raw in content.Split('\n'))
        {
            var line = raw.Trim().Trim('\uFEFF').Trim();   // BOM mid-file does happen
            if (line.Length == 0) continue;

            if (line.StartsWith("FILE ", StringComparison.OrdinalIgnoreCase))
            {
                Flush();
                var rest = line[5..].Trim();
                // Only the quoted part is kept, so FILE "a.flac" WAVE gives a.flac; unquoted, the
                // type stays on: "a.flac WAVE".
                currentFile = QuotedValue(rest);
            }
            else if (line.StartsWith("TRACK ", StringComparison.OrdinalIgnoreCase))
            {
                Flush();
                // "TRACK 03 AUDIO" or "TRACK 003".
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The fallback counts only tracks already flushed, so "TRACK xx" as the third
                // entry becomes 3; duplicate numbers are kept as they are.
                number = parts.Length >= 2 && int.TryParse(parts[1], out var n) ? n : tracks.Count + 1;
            }
            else if (line.StartsWith("TITLE ", StringComparison.OrdinalIgnoreCase))
            {
                var rest = line[6..].Trim();
                // Flush also clears the number at each FILE line, so a TITLE between FILE and the
                // next TRACK sets the album title.
                if (number is null) title = QuotedValue(rest);
                else trackTitle = QuotedValue(rest);
            }
            else if (line.StartsWith("PERFORMER ", StringComparison.OrdinalIgnoreCase))
            {
                var rest = line[10..].Trim();
                if (number is null) performer = QuotedValue(rest);
                else trackPerformer = QuotedValue(rest);
            }
        }
        Flush();

        return tracks.Count == 0 ? null : new CueSheet { Title = title, Performer = performer, Tracks = tracks };
    }

    /// <summary>
    /// Resolves the sheet against one folder's audio.
    ///
    /// Precedence is deliberate: exact name first, because it is the unambiguous case;
    /// then the file under the sheet's own name with a different extension; then one
    /// file per track, matched by leading track number or title; and otherwise the
    /// first whole-file rip found.
    /// </summary>
    public Resolution Resolve(IReadOnlyList<FileItem> folder)
    {
        // Cue sheets are left out even when classed as audio.
        var audio = folder.Where(f => !f.IsDirectory && f.Kind == FileKind.Audio
                                      && !MediaSourceResolver.IsCueSheet(f.Name)).ToList();
        if (audio.Count == 0 || Tracks.Count == 0)
            return new Resolution(AsWritten: false, PerTrack: null, Whole: null);

        // Runs of tracks that share a FILE: one run per file a sheet names, in order.
        var runs = new List<(string File, List<CueTrack> Tracks)>();
        foreach (var track in Tracks)
        {
            // Only consecutive tracks merge, so a file named again after another file starts a new
            // run.
            if (runs.Count > 0 && string.Equals(runs[^1].File, track.FileName, StringComparison.OrdinalIgnoreCase))
                runs[^1].Tracks.Add(track);
            else
                runs.Add((track.FileName, new List<CueTrack> { track }));
        }

        var claimed = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // audio consumed, hence skipped
        var used = new List<FileItem>();
        bool everyFileArrived = true;
        FileItem? whole = null;

        foreach (var (named, runTracks) in runs)
        {
            if (audio.FirstOrDefault(f => string.Equals(f.Name, named, StringComparison.OrdinalIgnoreCase)) is { } exact)
            {
                claimed.Add(exact.Name);
                whole ??= exact;
                continue;
            }

            // One run without an exact match is enough to rule out AsWritten.
            everyFileArrived = false;

            // The same rip under a sibling extension.
            var stem = System.IO.Path.GetFileNameWithoutExtension(named);
            // An empty stem, as for tracks with no FILE, would match nothing useful, so it is
            // skipped.
            if (stem.Length > 0 && audio.FirstOrDefault(f => string.Equals(
                    System.IO.Path.GetFileNameWithoutExtension(f.Name), stem, StringComparison.OrdinalIgnoreCase))
                is { } renamed)
            {
                claimed.Add(renamed.Name);
                whole ??= renamed;
                continue;
            }

            if (FilesPerTrack(runTracks, audio, claimed) is { } perTrack)
            {
                foreach (var f in perTrack) claimed.Add(f.Name);
                used.AddRange(perTrack);
            }
        }

        if (everyFileArrived)
            return new Resolution(AsWritten: true, PerTrack: null, Whole: null);
        // Per-track files win only if they cover every track of the sheet; a partial match falls
        // through to the whole-file rip.
        if (used.Count == Tracks.Count)
            return new Resolution(AsWritten: false, PerTrack: used, Whole: null);

        // Whole may be null here when no run found a single file.
        return new Resolution(AsWritten: false, PerTrack: null, Whole: whole);
    }

    /// <summary>
    /// Matches each track of a run to a file of its own: by the number leading the
    /// file's name ("03 Something"), falling back to the track's title. Returns null
    /// when the run has fewer than two tracks or any track finds no file.
    /// </summary>
    private static List<FileItem>? FilesPerTrack(
        List<CueTrack> tracks,
        List<FileItem> audio,
        HashSet<string> claimed)
    {
        // A single track cannot be split into files of its own.
        if (tracks.Count < 2) return null;
        var pool = audio.Where(f => !claimed.Contains(f.Name)).ToList();
        if (pool.Count < tracks.Count) return null;

        var result = new List<FileItem>(tracks.Count);
        foreach (var track in tracks)
        {
            // Number first, then title; titles shorter than 3 characters are not tried.
            var hit = pool.FindIndex(f => LeadingTrackNumber(f.Name) == track.Number);
            if (hit < 0 && track.Title is { } title && title.Trim().Length >= 3)
                hit = pool.FindIndex(f => System.IO.Path.GetFileNameWithoutExtension(f.Name)
                                              .Contains(title.Trim(), StringComparison.OrdinalIgnoreCase));
            if (hit < 0) return null;
            result.Add(pool[hit]);
            // Removing the hit means one file never serves two tracks.
            pool.RemoveAt(hit);
        }
        return result;
    }

    /// <summary>
    /// The optional prefix takes a disc number, so "1-03 Name" gives 3 and "03. Name" gives 3;
    /// "2024 Live" gives null, since four digits are never followed by a separator.
    /// </summary>
    private static readonly Regex TrackNumber = new(
        @"^\s*(?:\d{1,2}[-_.])?(\d{1,3})(?:[\s._\-)\]]|$)", RegexOptions.Compiled);

    /// <summary>
    /// Reads the track number leading a media file name, so a file named
    /// "03 - Track Title.flac" matches a cue sheet's track 3. Null when the name
    /// does not start with one.
    /// </summary>
    public static int? LeadingTrackNumber(string fileName)
    {
        var m = TrackNumber.Match(System.IO.Path.GetFileNameWithoutExtension(fileName));
        return m.Success && int.TryParse(m.Groups[1].Value, out var n) ? n : null;
    }

    /// <summary>
    /// The display title of a track: "NN. Title" when the sheet names it, otherwise
    /// the file's name without its extension.
    /// </summary>
    public static string TrackTitle(CueTrack track, FileItem file)
    {
        var title = track.Title;
        // Numbers are padded to two digits: track 3 shows as "03. Title", while 123 stays "123.
        // Title".
        return title is { Length: > 0 }
            ? $"{track.Number:00}. {title}"
            : System.IO.Path.GetFileNameWithoutExtension(file.Name);
    }

    /// <summary>
    /// What one sheet resolves to against one folder.
    ///
    /// <see cref="AsWritten"/> is the common case: every file the sheet names arrived.
    /// Otherwise at most one of <see cref="PerTrack"/> and <see cref="Whole"/> is set -
    /// the folder holds one audio file per track, or one whole-file rip the sheet
    /// indexes into.
    /// </summary>
    public sealed record Resolution(
        bool AsWritten,
        IReadOnlyList<FileItem>? PerTrack,
        FileItem? Whole);

    private static string QuotedValue(string rest)
    {
        var trimmed = rest.Trim();
        if (trimmed.Length >= 2 && trimmed[0] == '"')
        {
            // Without a closing quote, everything after the opening one is kept.
            var end = trimmed.IndexOf('"', 1);
            return end > 0 ? trimmed[1..end] : trimmed[1..];
        }
        return trimmed;   // unquoted title/performer pairs do occur in the wild
    }
}
