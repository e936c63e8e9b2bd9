/*
 * Fills the Series ▸ Season ▸ Episode breadcrumb and handles its links. ApplyHero calls
 * ApplyBreadcrumb with _detail. A click fetches the series record and opens a new detail page, and
 * the season link passes its season id so LoadSeriesAsync selects that season.
 */
using FenleNo.Core.MediaClient;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleNo.Pages;

// The ‹Series ▸ Season ▸ Ep› path above an episode title, each link opening the
// level above. Split from MediaDetailPage.xaml.cs.
public sealed partial class MediaDetailPage
{
    private void ApplyBreadcrumb(BaseItemDto item)
    {
        // Only an episode with a series name gets a breadcrumb.
        if (!item.IsEpisode || item.SeriesName is not { Length: > 0 } seriesName)
        {
            Breadcrumb.Visibility = Visibility.Collapsed;
            return;
        }
        Breadcrumb.Visibility = Visibility.Visible;
        BreadcrumbSeries.Content = seriesName;
        // The series link needs a series id, since OpenSeriesAsync fetches by it.
        BreadcrumbSeries.IsEnabled = item.SeriesId is { Length: > 0 };
        AutomationProperties.SetName(BreadcrumbSeries, string.Format(Loc.T("Media_A11yGoToSeries"), seriesName));
        // The season link opens the series at a season, so both ids are needed.
        var hasSeason = item.SeriesId is { Length: > 0 } && item.SeasonId is { Length: > 0 };
        if (item.ParentIndexNumber is { } season)
        {
            BreadcrumbSeasonSeparator.Visibility = Visibility.Visible;
            BreadcrumbSeason.Visibility = Visibility.Visible;
            // For example, ParentIndexNumber 3 shows "S3".
            BreadcrumbSeason.Content = $"S{season}";
            BreadcrumbSeason.IsEnabled = hasSeason;
            AutomationProperties.SetName(BreadcrumbSeason, string.Format(Loc.T("Media_A11yGoToSeason"), season));
        }
        else
        {
            BreadcrumbSeasonSeparator.Visibility = Visibility.Collapsed;
            BreadcrumbSeason.Visibility = Visibility.Collapsed;
        }
        if (item.IndexNumber is { } number)
        {
            BreadcrumbEpisodeSeparator.Visibility = Visibility.Visible;
            BreadcrumbEpisode.Visibility = Visibility.Visible;
            // The episode part is plain text, not a link.
            BreadcrumbEpisode.Text = $"E{number}";
        }
        else
        {
            BreadcrumbEpisodeSeparator.Visibility = Visibility.Collapsed;
            BreadcrumbEpisode.Visibility = Visibility.Collapsed;
        }
    }

    private async void BreadcrumbSeries_Click(object sender, RoutedEventArgs e)
        => await OpenSeriesAsync(null);

    private async void BreadcrumbSeason_Click(object sender, RoutedEventArgs e)
        => await OpenSeriesAsync(_detail?.SeasonId);

    // Fetches the series and opens its page, optionally at a season.
    private async Task OpenSeriesAsync(string? seasonId)
    {
        if (Server is not { } server || _detail?.SeriesId is not { Length: > 0 } seriesId) return;
        if (_session.Client(server) is not { } client) return;
        try
        {
            // Fetched without a cancellation token; any failure is swallowed and no navigation
            // happens.
            var series = await client.ItemDetailAsync(seriesId);
            MediaNav.Navigate(typeof(MediaDetailPage), new MediaItemArg(server, series, seasonId));
        }
        catch { /* best-effort — the crumb stays where it is */ }
    }

}
