using System.Buffers;
using System.Runtime.InteropServices;
using System.Text;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// One entry of a Blu-ray disc folder. <see cref="Size"/> is <c>-1</c> for a
/// folder, so a reader can tell the two apart from one listing.
/// </summary>
public readonly record struct BlurayFolderEntry(string Path, long Size)
{
    /// <summary>
    /// Any negative size counts as a folder, not only -1.
    /// </summary>
    public bool IsDirectory => Size < 0;
}

/// <summary>
/// Everything learned about one disc's top folder.
///
/// It holds the file names and sizes under the disc root, and the shape of the
/// download address: the pieces left over once the part that names one
/// particular file has been taken out, so every other file can be addressed
/// the same way.
/// </summary>
public sealed class BlurayFolder
{
    /// <summary>
    /// The path of every Blu-ray disc folder's index, relative to its root.
    /// </summary>
    public const string IndexPath = "BDMV/index.bdmv";

    /// <summary>The same file by name alone.</summary>
    public const string IndexName = "index.bdmv";

    /// <summary>
    /// For a server folder this ends with the encoded root and its slash; for a local one it is the
    /// full root path and one separator.
    /// </summary>
    private readonly string _prefix;
    private readonly string _suffix;
    private readonly bool _local;
    /// <summary>
    /// Keys are paths relative to the root, '/'-separated and compared without case. Lookups are
    /// normalised, but entries are stored as given, so a listed path with a leading or trailing
    /// slash is never found.
    /// </summary>
    private readonly Dictionary<string, BlurayFolderEntry> _entries;
    /// <summary>
    /// Maps a folder path ("" for the root) to the names directly inside it.
    /// </summary>
    private readonly Dictionary<string, List<string>> _children;

    /// <summary>
    /// The disc folder a file path belongs to — the folder holding
    /// <c>BDMV</c> — or null when the path is not inside a disc folder.
    /// </summary>
    ///
    /// <remarks>
    /// Only a <c>.bdmv</c> file directly inside a <c>BDMV</c> folder counts,
    /// so a stream or other file elsewhere on the disc does not enter it.
    /// </remarks>
    public static string? RootOf(string? path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        if (!path.EndsWith(".bdmv", StringComparison.OrdinalIgnoreCase)) return null;

        // Backslash paths are accepted, but the root returned always uses '/'.
        var normalised = path.Replace('\\', '/');
        var slash = normalised.LastIndexOf('/');
        // Also rejects "/index.bdmv", whose only slash is at the start.
        if (slash <= 0) return null; // the file has no folder at all

        var folder = normalised.Substring(0, slash);
        var above = folder.LastIndexOf('/');
        if (above < 0) return null; // BDMV itself is the top level, so no root above it
        if (!folder[(above + 1)..].Equals("BDMV", StringComparison.OrdinalIgnoreCase)) return null;

        // "/Movies/Disc/BDMV/index.bdmv" gives "/Movies/Disc", and "/BDMV/index.bdmv" gives ""
        // here.
        var root = folder.Substring(0, above);

        // A BDMV folder directly under the top is rooted at "/".
        return root.Length == 0 ? "/" : root;
    }

    public string Root { get; }

    private BlurayFolder(string root, string prefix, string suffix, bool local,
                         IReadOnlyList<BlurayFolderEntry> entries)
    {
        Root = root;
        _prefix = prefix;
        _suffix = suffix;
        _local = local;
        _entries = new Dictionary<string, BlurayFolderEntry>(StringComparer.OrdinalIgnoreCase);
        _children = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in entries)
        {
            _entries[entry.Path] = entry;

            var slash = entry.Path.LastIndexOf('/');
            var folder = slash < 0 ? "" : entry.Path.Substring(0, slash);
            var name = slash < 0 ? entry.Path : entry.Path[(slash + 1)..];
            // A path ending in '/' has an empty name, so it stays findable but is listed in no
            // folder.
            if (name.Length == 0) continue;

            if (!_children.TryGetValue(folder, out var siblings))
                _children[folder] = siblings = new List<string>();
            siblings.Add(name);
        }

        // A folder that holds at least one file must itself be reportable, or
        // a reader descending from the top asks for it and is told there is
        // nothing there.
        foreach (var folder in _children.Keys.ToList())
        {
            // The root itself ("") is never added as an entry, so Find("") answers null even
            // though Children("") lists it.
            if (folder.Length > 0 && !_entries.ContainsKey(folder))
                _entries[folder] = new BlurayFolderEntry(folder, -1);
        }
    }

    public int Count => _entries.Count;

    /// <summary>
    /// Builds a folder from the server's listing, by working out how the
    /// sample's own download address is put together.
    /// </summary>
    ///
    /// <remarks>
    /// The encoded path of the sample inside the folder is searched for in its
    /// address; what stands before it is the prefix and what follows it is
    /// the suffix shared by every file in the folder.
    /// </remarks>
    public static BlurayFolder Create(string root, string samplePath, string sampleUrl,
                                      IReadOnlyList<BlurayFolderEntry> entries)
    {
        var top = root.Replace('\\', '/').Trim('/');
        var inside = samplePath.Replace('\\', '/').Trim('/');
        // With no leading or trailing slashes on either side, a root of "/" becomes "" and accepts
        // any sample.
        if (top.Length > 0 && !inside.StartsWith(top + "/", StringComparison.OrdinalIgnoreCase))
        {
            MediaLog.Write("[bluray] the sampled file is not inside the disc folder");
            // Every failure returns null despite the signature, so callers must check.
            return null!;
        }

        // The sample's path relative to the disc root.
        var name = top.Length == 0 ? inside : inside[(top.Length + 1)..];

        var folderParts = top.Length == 0 ? "" : Encode(top + "/");
        // '/' is escaped too. Root "/Movies/Disc" and sample "/Movies/Disc/BDMV/index.bdmv" search
        // for "Movies%2FDisc%2FBDMV%2Findex.bdmv". What precedes it plus "Movies%2FDisc%2F" is the
        // prefix, and what follows is the suffix.
        var encodedSample = folderParts + Encode(name);

        // The search is ordinal and Encode writes upper-case hex, so an address using lower-case
        // escapes is not matched. Only the first occurrence is used.
        var at = sampleUrl.IndexOf(encodedSample, StringComparison.Ordinal);
        if (at < 0)
        {
            MediaLog.Write("[bluray] the disc folder's download URL is not shaped as expected, " +
                           "so no other file in it can be addressed");
            return null!;
        }

        var folder = new BlurayFolder(
            root,
            prefix: sampleUrl.Substring(0, at) + folderParts,
            suffix: sampleUrl[(at + encodedSample.Length)..],
            local: false,
            entries);

        // A name containing something with special meaning to the server would
        // not come back the same way, and then every address built from it
        // would be silently wrong, which is a worse failure than no playback.
        if (folder.UrlFor(name) != sampleUrl)
        {
            MediaLog.Write("[bluray] the disc folder's URL rule does not reproduce its own sample");
            return null!;
        }

        return folder;
    }

    /// <summary>The address of a file in the folder, by its path within it.</summary>
    public string UrlFor(string relativePath)
    {
        var path = Normalise(relativePath);
        // The whole relative path is one encoded piece, slashes included, matching how the sample
        // was located.
        if (!_local) return _prefix + Encode(path) + _suffix;

        // On disk the path stays whole, and only its separators differ.
        return _prefix + path.Replace('/', System.IO.Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Builds the same index from a folder on disk, so a mounted folder can be
    /// opened like a server one. Null if the folder is not there.
    /// </summary>
    public static BlurayFolder FromLocal(string root)
    {
        try
        {
            // A relative root is resolved against the current directory, and the full path becomes
            // Root.
            var fullRoot = System.IO.Path.GetFullPath(root);
            if (!System.IO.Directory.Exists(fullRoot)) return null!;

            var entries = new List<BlurayFolderEntry>();
            var pending = new Queue<string>();
            // A breadth-first walk; "" stands for the root folder.
            pending.Enqueue("");
            while (pending.Count > 0)
            {
                var folder = pending.Dequeue();
                var onDisk = folder.Length == 0
                    ? fullRoot
                    : System.IO.Path.Combine(fullRoot,
                        folder.Replace('/', System.IO.Path.DirectorySeparatorChar));

                foreach (var child in System.IO.Directory.EnumerateFileSystemEntries(onDisk))
                {
                    var name = System.IO.Path.GetFileName(child);
                    var path = folder.Length == 0 ? name : folder + "/" + name;

                    if (System.IO.Directory.Exists(child))
                    {
                        entries.Add(new BlurayFolderEntry(path, -1));
                        pending.Enqueue(path);
                    }
                    else
                    {
                        // Sizes are read once, during the walk, and not refreshed.
                        entries.Add(new BlurayFolderEntry(path, new System.IO.FileInfo(child).Length));
                    }
                }
            }

            // A trailing separator on the root would make every joined path
            // two separators long, and nothing would be found.
            var trimmed = fullRoot.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            return new BlurayFolder(
                fullRoot,
                prefix: trimmed + System.IO.Path.DirectorySeparatorChar,
                suffix: "",
                local: true,
                entries);
        }
        catch (Exception ex)
        {
            // Any failure anywhere in the walk drops the whole folder rather than keeping a
            // partial index.
            MediaLog.Write($"[bluray] {root} could not be walked: {ex.Message}");
            return null!;
        }
    }

    /// <summary>The entry at a path within the folder, or null.</summary>
    public BlurayFolderEntry? Find(string relativePath)
        => _entries.TryGetValue(Normalise(relativePath), out var entry) ? entry : null;

    /// <summary>
    /// The names inside a folder, or null when there is no such folder. A
    /// path naming a file answers null rather than listing its neighbours,
    /// because a reader is opening directories here.
    /// </summary>
    public IReadOnlyList<string> Children(string relativeDirectory)
    {
        var path = Normalise(relativeDirectory);
        if (path.Length > 0 && _entries.TryGetValue(path, out var entry) && !entry.IsDirectory)
            return null!;
        // The list returned is the folder's own, not a copy, so callers must not change it.
        return _children.TryGetValue(path, out var names) ? names : null!;
    }

    private static string Normalise(string path)
        => path.Replace('\\', '/').Trim('/');

    /// <summary>
    /// The folder as text, so the process that reads it can be a later one.
    /// Nothing here holds a connection or an open file, only facts.
    /// </summary>
    public string Serialize()
    {
        // One field per line: root, prefix, suffix and the local flag, then one "size<TAB>path"
        // line per entry. A field containing '\n' would shift every line after it.
        var text = new StringBuilder();
        text.Append(Root).Append('\n');
        text.Append(_prefix).Append('\n');
        text.Append(_suffix).Append('\n');
        text.Append(_local ? '1' : '0').Append('\n');
        foreach (var entry in _entries.Values)
            text.Append(entry.Size).Append('\t').Append(entry.Path).Append('\n');
        return text.ToString();
    }

    /// <summary>The inverse of <see cref="Serialize"/>, or null for bad text.</summary>
    public static BlurayFolder Parse(string text)
    {
        if (string.IsNullOrEmpty(text)) return null!;

        var lines = text.Split('\n');
        // The trailing newline leaves an empty last element, which the loop skips.
        if (lines.Length < 4) return null!;

        var entries = new List<BlurayFolderEntry>(lines.Length);
        for (var i = 4; i < lines.Length; i++)
        {
            var line = lines[i];
            if (line.Length == 0) continue;

            // Only the first tab splits, so a path may contain tabs but a size cannot.
            var tab = line.IndexOf('\t');
            // A line that does not parse is dropped silently, not reported.
            if (tab < 0 || !long.TryParse(line.AsSpan(0, tab), out var size)) continue;
            entries.Add(new BlurayFolderEntry(line[(tab + 1)..], size));
        }

        return new BlurayFolder(lines[0], lines[1], lines[2],
            lines[3] == "1", entries);
    }

    private static string Encode(string value)
    {
        // Percent-encoding of the UTF-8 bytes: letters, digits and "-_.~"
        // stay as they are, every other byte is escaped.
        var utf8 = Encoding.UTF8.GetBytes(value);
        var sb = new StringBuilder(utf8.Length);
        foreach (var b in utf8)
        {
            // Compares bytes, so each byte of a multi-byte UTF-8 character is escaped separately.
            if ((b >= '0' && b <= '9') || (b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') ||
                b == '-' || b == '_' || b == '.' || b == '~')
                sb.Append((char)b);
            else
                sb.Append('%').Append(b.ToString("X2"));
        }
        return sb.ToString();
    }
}
