/*
 * Holds one track reference and converts it to and from a JsonObject tree. ToTree writes only
 * fields that are set, storing numbers as long and the codec through TrackMatcher.CanonicalCodec,
 * and FromTree reads them back, leaving missing or out-of-range numbers null.
 */
using System.Globalization;

namespace FenleNo.Core.ProgressSync;

public sealed record TrackRef(int? N = null, string? Lang = null, string? Codec = null,
    int? Ch = null, string? Title = null, bool Forced = false, int? Pid = null, string? File = null)
{
    public bool IsExternal => File != null;

    public JsonObject ToTree()
    {
        var tree = new JsonObject();
        if (N is { } n)
        {
            tree["n"] = (long)n;
        }

        if (!string.IsNullOrWhiteSpace(Lang))
        {
            tree["lang"] = Lang;
        }

        if (!string.IsNullOrWhiteSpace(Codec))
        {
            tree["codec"] = TrackMatcher.CanonicalCodec(Codec);
        }

        // Only a positive Ch is written, so zero or negative is left out.
        if (Ch is > 0)
        {
            tree["ch"] = (long)Ch.Value;
        }

        if (!string.IsNullOrWhiteSpace(Title))
        {
            tree["title"] = Title;
        }

        if (Forced)
        {
            tree["forced"] = true;
        }

        if (Pid is { } pid)
        {
            tree["pid"] = (long)pid;
        }

        if (File != null)
        {
            tree["file"] = File;
        }

        return tree;
    }

    /// <summary>
    /// File wins over N: File "a.srt" gives "file:a.srt", N 2 gives "2", and neither gives null.
    /// </summary>
    public string? DelayKey =>
        File is null ? N?.ToString(CultureInfo.InvariantCulture) : "file:" + File;

    public static TrackRef? FromTree(object? tree)
    {
        // Anything other than a JsonObject, null included, reads as no track.
        if (tree is not JsonObject node)
        {
            return null;
        }

        //// values outside the int range read as missing
        return new TrackRef(
            Clamp(node.GetLong("n")),
            node.GetString("lang"),
            node.GetString("codec"),
            Clamp(node.GetLong("ch")),
            node.GetString("title"),
            node.GetBool("forced") ?? false,
            Clamp(node.GetLong("pid")),
            node.GetString("file"));
    }

    /// <summary>
    /// Example: 3000000000 reads as null rather than wrapping.
    /// </summary>
    private static int? Clamp(long? value) => value is >= int.MinValue and <= int.MaxValue ? (int)value : null;
}
