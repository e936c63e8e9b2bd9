using System.Security.Cryptography;
using System.Text;

namespace FenleNo.Core.Media.Subtitles;

/// <summary>
/// Hands the player a working copy of an ASS/SSA script whose embedded fonts
/// <see cref="AssFontSanitizer"/> has to repair. The copy and the fonts taken
/// out of it are kept in a folder of their own under the temp directory, named
/// after the source, so preparing the same subtitle again finds them.
/// Anything else, or a script with nothing to repair, plays as it is.
/// </summary>
public static class AssSubtitleRepair
{
    /// <summary>Put before the extension of a repaired copy: "Movie.chs.repaired.ass".</summary>
    private const string Marker = ".repaired";

    private const int SizeLimit = 64 * 1024 * 1024;

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    private static string CacheRoot => Path.Combine(Path.GetTempPath(), "FenleNo", "SubtitleRepair");

    /// <summary>
    /// The path or URL the player should load for <paramref name="source"/>:
    /// the repaired copy when the script's fonts needed repair, else the source.
    /// </summary>
    public static async Task<string> PrepareAsync(string source)
    {
        if (!IsAss(source))
        {
            return source;
        }
        var copy = Resolve(source);
        if (copy != source)
        {
            return copy;
        }

        try
        {
            var data = await ReadAsync(source);
            var repaired = data is null ? null : AssFontSanitizer.SanitizeScript(data);
            if (repaired is null)
            {
                return source;
            }

            var folder = FolderFor(source);
            Directory.CreateDirectory(folder);
            var fonts = Path.Combine(folder, "fonts");
            Directory.CreateDirectory(fonts);
            foreach (var font in AssFontSanitizer.ExtractFonts(repaired))
            {
                await File.WriteAllBytesAsync(Path.Combine(fonts, SafeName(font.Name)), font.Data);
            }
            var target = Path.Combine(folder, RepairedName(source));
            await File.WriteAllBytesAsync(target, repaired);
            return target;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException
                                       or TaskCanceledException)
        {
            // An unreadable or unwritable subtitle still plays unrepaired.
            return source;
        }
    }

    /// <summary>The repaired copy already made for <paramref name="source"/>, or the source itself.</summary>
    public static string Resolve(string source)
    {
        if (!IsAss(source))
        {
            return source;
        }
        var copy = Path.Combine(FolderFor(source), RepairedName(source));
        return File.Exists(copy) ? copy : source;
    }

    /// <summary>The folder of fonts taken out of the repaired copy of <paramref name="source"/>, or null.</summary>
    public static string? FontsDirectory(string source)
    {
        var fonts = Path.Combine(FolderFor(source), "fonts");
        return Directory.Exists(fonts) && Directory.EnumerateFiles(fonts).Any() ? fonts : null;
    }

    /// <summary>
    /// The subtitle's own file name for a path or URL, with the repair marker
    /// taken off, so a source and its repaired copy give the same name.
    /// </summary>
    public static string Original(string path)
    {
        var name = NameOf(path);
        var stem = Path.GetFileNameWithoutExtension(name);
        return stem.EndsWith(Marker, StringComparison.OrdinalIgnoreCase)
            ? stem[..^Marker.Length] + Path.GetExtension(name)
            : name;
    }

    private static bool IsAss(string source) =>
        Path.GetExtension(NameOf(source)).ToLowerInvariant() is ".ass" or ".ssa";

    // The last segment of a path or URL, without a query and unescaped.
    private static string NameOf(string source)
    {
        var query = source.IndexOf('?');
        var path = (query < 0 ? source : source[..query]).Replace('\\', '/');
        return Uri.UnescapeDataString(path[(path.LastIndexOf('/') + 1)..]);
    }

    private static string RepairedName(string source)
    {
        var name = SafeName(NameOf(source));
        return Path.GetFileNameWithoutExtension(name) + Marker + Path.GetExtension(name);
    }

    private static string FolderFor(string source)
    {
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)))[..16];
        return Path.Combine(CacheRoot, hash);
    }

    private static string SafeName(string name)
    {
        foreach (var c in Path.GetInvalidFileNameChars().Append('/').Append('\\'))
        {
            name = name.Replace(c, '_');
        }
        return name.Length == 0 ? "subtitle" : name;
    }

    private static async Task<byte[]?> ReadAsync(string source)
    {
        if (!source.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !source.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return new FileInfo(source).Length <= SizeLimit ? await File.ReadAllBytesAsync(source) : null;
        }
        using var response = await Http.GetAsync(source, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentLength is > SizeLimit)
        {
            return null;
        }
        return await response.Content.ReadAsByteArrayAsync();
    }
}
