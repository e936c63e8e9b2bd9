using System.Collections.Generic;
using FenleNo.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// One poster tile, prepared once when the page loads instead of on every layout pass.
/// Keeps the DTO reachable for click handling and async badge merges.
/// </summary>
public sealed class MediaItemViewModel
{
    public required BaseItemDto Item { get; init; }

    public string Id => Item.Id;
    public string Title { get; private init; } = "";
    public string Subtitle { get; private init; } = "";
    public bool HasSubtitle => Subtitle.Length > 0;
    public string? PosterUrl { get; private init; }
    public string? PosterFallbackUrl { get; private init; }
    public string? LandscapeUrl { get; private init; }

    /// <summary>The landscape image shown in Continue lanes: the item's own thumb or backdrop, then the
    /// series backdrop for episodes, then the poster. <see cref="ContinueIsLandscape"/>
    /// tells the tile whether this image is landscape or the poster.</summary>
    public string? ContinueUrl { get; private init; }
    public bool ContinueIsLandscape { get; private init; } = true;
    public bool IsPlayed => Item.IsPlayed;
    /// <summary>
    /// Only a strictly positive fraction counts as progress; null and zero both read as no
    /// progress.
    /// </summary>
    public bool HasProgress => Item.ResumeFraction is > 0;
    public bool ShowFolderGlyph => Item.IsFolderWithoutArtwork;
    public double ProgressFraction => Item.ResumeFraction ?? 0;
    public int CountBadge => Item.EpisodeCountBadge ?? 0;
    /// <summary>
    /// Played items never show a count badge, even when the server still reports unwatched
    /// episodes.
    /// </summary>
    public bool HasCountBadge => !IsPlayed && Item.EpisodeCountBadge is > 0;
    /// <summary>
    /// Counts above 99 collapse to "99+" so the badge keeps a fixed width; for example 140 shows as
    /// "99+".
    /// </summary>
    public string CountBadgeText => CountBadge <= 99 ? CountBadge.ToString() : "99+";
    public Brush PlaceholderBrush { get; private init; } = new SolidColorBrush(Colors.Transparent);

    // Metadata lines moved out of the tile (posters stay clean); surfaced in List mode and tooltips.
    public string SecondaryLine { get; private init; } = "";
    public bool HasSecondaryLine => SecondaryLine.Length > 0;
    public string MetaLine { get; private init; } = "";
    public bool HasMetaLine => MetaLine.Length > 0;

    /// <summary>Screen-reader name for this tile (UIA AutomationProperties).</summary>
    public string AutomationName
    {
        get
        {
            // Plain folders are announced with a localized folder prefix, so a screen reader can
            // tell them apart from titles.
            var parts = new List<string> { Item.IsPlainFolder ? Loc.T("Media_LibraryFolderBadge") + ": " + Title : Title };
            if (Subtitle.Length > 0) parts.Add(Subtitle);
            // The secondary line is skipped when it equals the subtitle, which is the case for
            // every non-episode with a year.
            if (SecondaryLine.Length > 0 && SecondaryLine != Subtitle) parts.Add(SecondaryLine);
            if (IsPlayed) parts.Add(Loc.T("Media_A11yWatched"));
            else if (HasProgress) parts.Add(string.Format(Loc.T("Media_A11yProgress"), (int)System.Math.Round(ProgressFraction * 100)));
            if (HasCountBadge) parts.Add(string.Format(Loc.T("Media_A11yEpisodeCount"), CountBadge));
            return string.Join(", ", parts);
        }
    }

    public static MediaItemViewModel From(BaseItemDto item, EmbyJellyfinClient? client)
    {
        var (continueUrl, continueIsLandscape) = ContinueArtwork(item, client);
        return new MediaItemViewModel
        {
            Item = item,
            Title = item.Name ?? "",
            Subtitle = item.ProductionYear?.ToString() ?? "",
            PosterUrl = client?.ImageUrl(item.Id, "Primary", item.PrimaryImageTag, 360),
            PosterFallbackUrl = item.PrimaryImageTag == null ? Landscape(item, client, 480) : null,
            LandscapeUrl = Landscape(item, client, 640),
            ContinueUrl = continueUrl,
            ContinueIsLandscape = continueIsLandscape,
            PlaceholderBrush = PlaceholderGradient(item.Id),
            SecondaryLine = BuildSecondaryLine(item),
            MetaLine = BuildMetaLine(item),
        };
    }

    private static string? Landscape(BaseItemDto item, EmbyJellyfinClient? client, int maxWidth)
    {
        if (client == null) return null;
        if (item.ThumbImageTag is { } thumb) return client.ImageUrl(item.Id, "Thumb", thumb, maxWidth);
        if (item.BackdropImageTag is { } backdrop) return client.ImageUrl(item.Id, "Backdrop", backdrop, maxWidth);
        // With no thumb or backdrop tag, this still asks for a backdrop without a tag; the server
        // may or may not have one.
        return client.ImageUrl(item.Id, "Backdrop", null, maxWidth);
    }

    // Emby/Jellyfin's /Resume feed returns 16:9 thumbs that the server itself falls back to from the
    // show's backdrop or per-episode primary. Reproduce that chain here, otherwise the UI would
    // fall back to PosterUrl and Banner mode would read as identical to Poster.
    private static (string? Url, bool IsLandscape) ContinueArtwork(BaseItemDto item, EmbyJellyfinClient? client)
    {
        if (client == null) return (null, true);
        if (item.ThumbImageTag is { } thumb) return (client.ImageUrl(item.Id, "Thumb", thumb, 640), true);
        if (item.BackdropImageTag is { } backdrop) return (client.ImageUrl(item.Id, "Backdrop", backdrop, 640), true);
        // Only episodes borrow the series backdrop, and only when the series id is non-empty.
        if (item.IsEpisode && item.SeriesId is { Length: > 0 } seriesId)
            return (client.ImageUrl(seriesId, "Backdrop", null, 640), true);
        // The poster is the last resort, and it is flagged as not landscape so the tile can lay it
        // out as a poster.
        if (item.PrimaryImageTag is { } primary) return (client.ImageUrl(item.Id, "Primary", primary, 640), false);
        return (null, true);
    }

    /// <summary>Line under the poster. For an episode that is "series · S1:E5"; otherwise the year.</summary>
    private static string BuildSecondaryLine(BaseItemDto item)
    {
        if (!item.IsEpisode) return item.ProductionYear?.ToString() ?? "";

        var parts = new List<string>();
        if (!string.IsNullOrEmpty(item.SeriesName)) parts.Add(item.SeriesName!);
        var numbers = new List<string>();
        if (item.ParentIndexNumber is { } season) numbers.Add($"S{season}");
        if (item.IndexNumber is { } episode) numbers.Add($"E{episode}");
        // With neither a season nor an episode number the line is just the series name, and it is
        // empty if that is missing too.
        if (numbers.Count > 0) parts.Add(string.Join(":", numbers));
        return string.Join(" · ", parts);
    }

    /// <summary>Year · runtime · rating, shown beneath the title in List mode and in poster tooltips.</summary>
    private static string BuildMetaLine(BaseItemDto item)
    {
        var parts = new List<string>();
        if (item.ProductionYear is { } year) parts.Add(year.ToString());
        if (item.RuntimeText is { } runtime) parts.Add(runtime);
        // The rating uses the current culture, so 7.25 shows as "★ 7.3" or "★ 7,3" depending on
        // the locale.
        if (item.CommunityRating is { } rating) parts.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, "★ {0:0.0}", rating));
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// A stable two-tone gradient from the item id, so items without artwork are still
    /// visually distinct and each poster keeps the same colour across page visits.
    /// </summary>
    public static Brush PlaceholderGradient(string id)
    {
        // Unchecked lets the 64-bit FNV-1a multiply wrap instead of throwing, which keeps the hash
        // stable for the same id across runs.
        unchecked
        {
            ulong hash = 1469598103934665603;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(id))
            {
                hash ^= b;
                hash *= 1099511628211;
            }
            // The hash picks a hue in 360 one-degree steps; a hash ending in 400 gives 40/360,
            // about 0.11.
            var hue = (hash % 360) / 360.0;
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
            };
            brush.GradientStops.Add(new GradientStop { Color = FromHsb(hue, 0.45, 0.38), Offset = 0 });
            // The end stop is shifted 0.08 in hue (about 29 degrees) and is darker, with the shift
            // wrapped back into 0..1.
            brush.GradientStops.Add(new GradientStop { Color = FromHsb((hue + 0.08) % 1.0, 0.55, 0.16), Offset = 1 });
            return brush;
        }
    }

    /// <summary>hue 0..1, saturation/brightness 0..1.</summary>
    private static Color FromHsb(double hue, double saturation, double brightness)
    {
        byte B(double v) => (byte)System.Math.Clamp(System.Math.Round(v * 255), 0, 255);

        var h = hue * 6;
        // The % 6 keeps the sector in 0..5 if the hue reaches exactly 1.0.
        var i = (int)System.Math.Floor(h) % 6;
        var f = h - System.Math.Floor(h);
        var p = brightness * (1 - saturation);
        var q = brightness * (1 - saturation * f);
        var t = brightness * (1 - saturation * (1 - f));
        var (r, g, b) = i switch
        {
            0 => (brightness, t, p),
            1 => (q, brightness, p),
            2 => (p, brightness, t),
            3 => (p, q, brightness),
            4 => (t, p, brightness),
            _ => (brightness, p, q),
        };
        return Color.FromArgb(255, B(r), B(g), B(b));
    }
}
