namespace FenleNo.Core.Media;

/// <summary>
/// Drive paths for playlist entries: an entry's location is taken relative to
/// the playlist's folder unless it is absolute. Drive paths use '/'.
/// </summary>
public static class M3uPlaylistPaths
{
    /// <summary>"/a/b/list.m3u" -> "/a/b"; a file at the root -> "/".</summary>
    public static string FolderOf(string path)
    {
        var normalized = path.Replace('\\', '/');
        var slash = normalized.LastIndexOf('/');
        return slash <= 0 ? "/" : normalized[..slash];
    }

    /// <summary>The last segment of a path or location, '/' and '\' alike.</summary>
    public static string NameOf(string location)
    {
        var normalized = location.Replace('\\', '/').TrimEnd('/');
        return normalized[(normalized.LastIndexOf('/') + 1)..];
    }

    /// <summary>
    /// The drive path an entry names, resolved against <paramref name="home"/>;
    /// null for a URL, a Windows drive path or a path that climbs above the root,
    /// which only a name lookup in the playlist's folder can match.
    /// </summary>
    public static string? CandidatePath(string location, string home)
    {
        var normalized = location.Trim().Replace('\\', '/');
        if (normalized.Length == 0 || normalized.Contains("://") ||
            (normalized.Length >= 2 && normalized[1] == ':'))
        {
            return null;
        }

        var segments = new List<string>();
        var start = normalized.StartsWith('/') ? normalized : home.TrimEnd('/') + "/" + normalized;
        foreach (var segment in start.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (segment == ".") continue;
            if (segment == "..")
            {
                if (segments.Count == 0) return null;
                segments.RemoveAt(segments.Count - 1);
                continue;
            }
            segments.Add(segment);
        }
        return segments.Count == 0 ? null : "/" + string.Join('/', segments);
    }
}
