/*
 * Shows a read-only, two-column metadata listing for one media item, where each row is a field
 * name and its text value. The constructor localizes the dialog and binds the rows that Build
 * produces. Build reads the item's scalar fields, lists, media sources and people in a fixed order
 * and converts each to a string. It adds only values that end up non-empty.
 */
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Dialogs;

public sealed partial class MediaMetadataDialog : ContentDialog
{
    public MediaMetadataDialog(XamlRoot xamlRoot, BaseItemDto item)
    {
        InitializeComponent();
        RequestedTheme = ThemeService.Effective;
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = Loc.T("Media_DetailMetadata");
        CloseButtonText = Loc.T("Common_Close");
        Rows.ItemsSource = Build(item);
    }

    /// <summary>
    /// Rows keep the order of the Add calls. Multi-valued fields become one row each, with genres,
    /// studios, tags and locations joined by commas and with trailers, provider ids and people
    /// joined by newlines.
    /// </summary>
    private static List<MediaStreamRow> Build(BaseItemDto item)
    {
        var rows = new List<MediaStreamRow>();
        Add("Id", item.Id);
        Add("Name", item.Name);
        Add("Type", item.Type);
        Add("Overview", item.Overview);
        Add("ProductionYear", item.ProductionYear?.ToString());
        // The "o" round-trip format gives ISO 8601 text with the full fraction and offset,
        // independent of the user's culture.
        Add("PremiereDate", item.PremiereDate?.ToString("o"));
        Add("DateCreated", item.DateCreated?.ToString("o"));
        // Invariant culture keeps the decimal point fixed, so a rating of 7.5 reads "7.5" even
        // under a locale that writes "7,5".
        Add("CommunityRating",
            item.CommunityRating?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Add("OfficialRating", item.OfficialRating);
        Add("RunTimeTicks",
            item.RunTimeTicks?.ToString());
        Add("SeriesName", item.SeriesName);
        Add("SeriesId", item.SeriesId);
        Add("SeasonId", item.SeasonId);
        Add("IndexNumber", item.IndexNumber?.ToString());
        Add("ParentIndexNumber",
            item.ParentIndexNumber?.ToString());
        Add("VideoType", item.VideoType);
        if (item.Genres is { Count: > 0 } g)
        {
            Add("Genres", string.Join(", ", g));
        }
        if (item.Studios is { Count: > 0 } st)
        {
            // Studios without a name are dropped; if none has one, the joined string is empty and
            // Add skips the row.
            Add("Studios", string.Join(", ", st.Select(s => s.Name).Where(n => n is { Length: > 0 })));
        }
        if (item.DisplayTags is { Count: > 0 } tg)
        {
            Add("Tags", string.Join(", ", tg));
        }
        if (item.ProductionLocations is { Count: > 0 } pl)
        {
            Add("ProductionLocations", string.Join(", ", pl));
        }
        if (item.RemoteTrailers is { Count: > 0 } tr)
        {
            Add("RemoteTrailers", string.Join("\n", tr.Select(t => t.Url).Where(u => u is { Length: > 0 })));
        }
        if (item.ProviderIds is { Count: > 0 } pi)
        {
            Add("ProviderIds", string.Join("\n",
                pi.Select(kv => kv.Key + "=" + kv.Value).OrderBy(s => s, StringComparer.Ordinal)));
        }
        if (item.MediaSources is { Count: > 0 } ms)
        {
            for (var i = 0; i < ms.Count; i++)
            {
                var m = ms[i];
                // A single source gets keys like "MediaSource.Path"; with two sources the keys are
                // "MediaSource[0].Path" and "MediaSource[1].Path".
                var pfx = ms.Count == 1 ? "MediaSource" : "MediaSource[" + i + "]";
                Add(pfx + ".Container", m.Container);
                Add(pfx + ".Path", m.Path);
                Add(pfx + ".Size", m.Size?.ToString());
                // A null stream list yields null and no row, while an empty list yields "0", which
                // is kept.
                Add(pfx + ".Streams", m.MediaStreams?.Count.ToString());
            }
        }
        if (item.People is { Count: > 0 } pp)
        {
            Add("People", string.Join("\n",
                pp.Where(p => p.Name is { Length: > 0 }).Select(p =>
                    p.Role is { Length: > 0 } r ? p.Name + " — " + r : p.Name)));
        }
        return rows;

        // Null and empty values are both dropped here, so callers pass raw nullable values without
        // checking them first.
        void Add(string key, string? value)
        {
            if (value is { Length: > 0 })
            {
                rows.Add(new MediaStreamRow(key, value));
            }
        }
    }
}
