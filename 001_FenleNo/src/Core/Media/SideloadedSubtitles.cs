using System;
using System.Collections.Generic;
using System.Linq;

namespace FenleNo.Core.Media;

/// <summary>One sub-file the App's sideload window attached to a video, as
/// the Player's Subtitle submenu renders it.</summary>
public sealed record SiblingSubtitle(
    string Url,
    string Title,
    bool ExactName,
    string? Language = null,
    /// <summary>The path this element was sideloaded from — what names a cloud file
    /// the player can't name on its own, and so what a seek's re-attach is told
    /// about. Empty when no sideload produced it.</summary>
    string SourcePath = "");

/// <summary>
/// Which subtitle files the windows App sideloaded into which video — the passthrough
/// player reports only its own element set, so a seek (a stream swap: a URL change the
/// App reports back away) has to be told what else was attached, and asks here.
/// Stored through a two-string storage channel the App wires; unwired, every read is
/// empty and a swap carries no extras.
/// <see cref="Changed"/> fires after each write.
/// </summary>
public static class SideloadedSubtitles
{
    /// <summary>
    /// Each video's record lives under this prefix plus the video string, so one storage channel
    /// holds every video's set.
    /// </summary>
    const string Prefix = "player.sidesubs:";
    /// <summary>The two-string storage channel the App wires: read takes a key,
    /// write takes key + value. Unwired, every read is empty and a swap carries
    /// no extras.</summary>
    static Func<string, string>? _read;
    static Action<string, string>? _write;

    public static event Action<string>? Changed;

    public static void UseStorage(Func<string, string> read, Action<string, string> write)
    {
        _read = read;
        _write = write;
    }

    /// <summary>
    /// Stored form: the showing name, then one entry per record, each as name, path and "1" or "0"
    /// split by the field separator.
    /// </summary>
    const char FieldSeparator = '\u241F', EntrySeparator = '\u241E';

    /// <summary>Records one element the App sideloaded into <paramref name="video"/>.</summary>
    public static void Remember(string? video, string name, string path, bool isCloud)
    {
        // Nothing is recorded without both a video key and a path, since the path is what
        // identifies an entry.
        if (string.IsNullOrEmpty(video) || string.IsNullOrEmpty(path))
            return;
        var (entries, showing) = Read(video);
        // Entries are deduped by path ignoring case; a repeat keeps the first entry's name and the
        // current selection.
        if (entries.Any(e => string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase)))
            return; // a re-Add of a sub already carried
        entries.Add(new(name, path, isCloud));
        Write(video, entries, showing);
    }

    /// <summary>What the player no longer knows of the video's file-loaded set,
    /// which a seek must re-attach to the stream it swaps in — every carried
    /// element's file and display name.</summary>
    public static IReadOnlyList<Entry> For(string? video)
    {
        // Each call parses a fresh list, so callers can't alter the stored set through it.
        return string.IsNullOrEmpty(video) ? [] : Read(video).Entries;
    }

    /// <summary>Records which sub-file the player is showing now (null: none —
    /// the user turned off the one an Add had shown).</summary>
    public static void NoteShowing(string? video, string? name)
    {
        if (string.IsNullOrEmpty(video))
            return;
        var (entries, _) = Read(video);
        if (entries.Count == 0)
            return;
        // A name matching no carried entry is stored as none, so a stored selection names an
        // entry.
        var note = name is { Length: > 0 } n
            ? entries.FirstOrDefault(e => string.Equals(e.Name, n, StringComparison.OrdinalIgnoreCase))?.Name : null;
        // Skip the write, and so the Changed event, when the selection is unchanged; this check is
        // ordinal, while the match above ignores case.
        if (string.Equals(note, Showing(video), StringComparison.Ordinal))
            return;
        Write(video, entries, note);
    }

    /// <summary>The display name of the sub-file the player is showing for the
    /// video, for a seek to restore its selection.</summary>
    public static string? Showing(string? video) =>
        string.IsNullOrEmpty(video) ? null : Read(video).Showing;

    /// <summary>Drops everything recorded for the video — called when the App itself
    /// resolves a NEW stream for it, which removes every attached subtitle and
    /// returns sub selection to the player's default.</summary>
    public static void Forget(string? video)
    {
        if (string.IsNullOrEmpty(video))
            return;
        WriteRaw(video, "");
    }

    static (List<Entry> Entries, string? Showing) Read(string video)
    {
        var raw = _read?.Invoke(Prefix + video) ?? "";
        if (raw.Length == 0)
            return ([], null);
        var records = raw.Split(EntrySeparator);
        // The first record is the showing name; empty means none.
        var showing = records[0].Length > 0 ? records[0] : null;
        var entries = new List<Entry>();
        foreach (var record in records.Skip(1))
        {
            var f = record.Split(FieldSeparator);
            // Records with fewer than three fields are skipped rather than failing the whole read.
            if (f.Length >= 3)
                entries.Add(new(f[0], f[1], f[2] == "1"));
        }
        // A showing name with no entry of exactly that name reads back as none.
        if (showing is not null && !entries.Any(e => e.Name == showing))
            showing = null;
        return (entries, showing);
    }

    static void Write(string video, List<Entry> entries, string? showing)
    {
        // An empty set is written as the empty string, which reads back exactly like no record at
        // all.
        if (entries.Count == 0)
        {
            Forget(video);
            return;
        }

        // For example, showing "English" with one cloud entry gives "English", entry separator,
        // "English", field separator, the path, field separator, "1".
        var serialized = string.Join(EntrySeparator, new[] { showing ?? "" }
            .Concat(entries.Select(e => string.Join(FieldSeparator, e.Name, e.Path, e.IsCloud ? "1" : "0"))));
        WriteRaw(video, serialized);
    }

    static void WriteRaw(string video, string value)
    {
        _write?.Invoke(Prefix + video, value);
        // Changed fires even when no storage is wired.
        Changed?.Invoke(video);
    }

    /// <summary>One element the App sideloaded into a video — its selectable name
    /// beside the file it came from, so a seek can tell whether the stream it
    /// swaps in still names one of them.</summary>
    public sealed record Entry(string Name, string Path, bool IsCloud);
}
