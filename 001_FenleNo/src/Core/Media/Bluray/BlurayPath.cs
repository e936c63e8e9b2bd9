namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Path helpers for handing disc locations to libbluray.
/// </summary>
public static class BlurayPath
{
    /// <summary>
    /// Returns the extended-length form of a local or UNC path
    /// (C:\x -> \\?\C:\x, \\srv\share -> \\?\UNC\srv\share). Empty input,
    /// already-prefixed paths and http(s) locations are returned unchanged, as is
    /// any path that cannot be resolved to a full path.
    /// </summary>
    public static string Extended(string target)
    {
        if (string.IsNullOrEmpty(target)) return target;
        // Device paths starting with \\.\ are returned unchanged as well.
        if (target.StartsWith(@"\\?\", StringComparison.Ordinal) || target.StartsWith(@"\\.\", StringComparison.Ordinal)) return target;
        // Any string starting with "http" in any case counts as a URL, which covers "https" too.
        if (target.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return target;

        string full;
        try { full = Path.GetFullPath(target); }
        catch { return target; }   // leave it to libbluray

        // After GetFullPath a leading \\ means UNC. The two slashes are dropped before \\?\UNC\ is
        // added.
        if (full.StartsWith(@"\\", StringComparison.Ordinal))
            return @"\\?\UNC\" + full[2..];      // \\srv\share  ->  \\?\UNC\srv\share
        if (full.Length >= 3 && full[1] == ':' && full[2] == '\\')
            return @"\\?\" + full;               // C:\x -> \\?\C:\x
        // Any other full-path form comes back resolved but without the prefix.
        return full;
    }
}
