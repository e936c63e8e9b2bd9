/*
 * Draws the track row and runs the version, audio, subtitle and season pickers, plus the rail card
 * handlers and art URLs. Every picker is a ShowChipDropdown flyout that reports the chosen index,
 * and its handler writes the matching selection field and redraws the row. Audio and subtitle
 * lists are read from _mediaSource, so changing _selectedSourceId changes which tracks the row
 * offers. A version change therefore also resets track defaults and the media info.
 */
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace FenleNo.Pages;

// The track-chip row, media version and container labels (+ the track flyouts), the
// single-flyout season switcher and its episode list, card-invoke wiring and art
// URLs. Split from MediaDetailPage.xaml.cs.
public sealed partial class MediaDetailPage
{
    // Subtitle off plus every subtitle stream, current choice ticked.
    private void Subtitle_Click(object sender, RoutedEventArgs e)
    {
        var subtitles = SubtitleStreams;
        var options = new List<(string Label, bool Selected)>
        {
            (Loc.T("Media_DetailSubtitleOff"), _selectedSubtitleIndex == null)
        };
        options.AddRange(subtitles.Select<MediaStreamInfo, (string Label, bool Selected)>(stream =>
            (stream.TrackLabel, stream.Index == _selectedSubtitleIndex)));
        ShowChipDropdown(sender, options, index =>
        {
            // Option 0 is "off", so option k maps to subtitles[k - 1]; picking the third option
            // selects the second subtitle stream.
            _selectedSubtitleIndex = index == 0 ? null : subtitles[index - 1].Index;
            ApplyTrackRow();
        });
    }

    // ---------- track row + version + container ----------

    private MediaStreamInfo? VideoStream
        => (_mediaSource?.MediaStreams ?? []).FirstOrDefault(s => s.Type == "Video");

    private void ApplyTrackRow()
    {
        var audio = AudioStreams;
        var subtitles = SubtitleStreams;
        var video = MediaVideoLabels.VideoSummary(VideoStream);
        // A version chip appears only when there is more than one version.
        VersionButton.Visibility = _mediaSources.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        VersionValue.Text = _mediaSource?.VersionLabel ?? "";
        AutomationProperties.SetName(VersionButton, Loc.T("Media_DetailVersion") + ": " + VersionValue.Text);
        VersionLabelText.Text = Loc.T("Media_DetailVersion");
        VideoChipValue.Text = video ?? "";
        VideoChip.Visibility = video == null ? Visibility.Collapsed : Visibility.Visible;
        if (video != null) AutomationProperties.SetName(VideoChip, Loc.T("Media_StreamVideo") + ": " + video);
        // An audio chip appears only with two or more tracks to choose from; a subtitle chip
        // appears with any subtitle track, since "off" is always a choice.
        AudioButton.Visibility = audio.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        SubtitleButton.Visibility = subtitles.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // A chosen index missing from the list falls back to the first track's label.
        AudioValue.Text = audio.FirstOrDefault(s => s.Index == _selectedAudioIndex)?.TrackLabel
                          ?? audio.FirstOrDefault()?.TrackLabel ?? "";
        SubtitleValue.Text = _selectedSubtitleIndex is { } subtitleIndex
            ? subtitles.FirstOrDefault(s => s.Index == subtitleIndex)?.TrackLabel
              ?? Loc.T("Media_DetailSubtitleOff")
            : Loc.T("Media_DetailSubtitleOff");
        AutomationProperties.SetName(AudioButton, Loc.T("Media_DetailAudio") + ": " + AudioValue.Text);
        AutomationProperties.SetName(SubtitleButton, Loc.T("Media_DetailSubtitle") + ": " + SubtitleValue.Text);
        // The row collapses when no chip in it is visible.
        TrackRow.Visibility = VersionButton.Visibility == Visibility.Visible
                              || VideoChip.Visibility == Visibility.Visible
                              || AudioButton.Visibility == Visibility.Visible
                              || SubtitleButton.Visibility == Visibility.Visible
                               ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ApplyDefaultTrackSelection()
    {
        var audio = AudioStreams;
        var subtitles = SubtitleStreams;
        // Example: DefaultAudioStreamIndex 2 with an audio stream of index 2 gives 2; a negative
        // default or one not in the list gives the stream flagged default, else the first, else
        // null. For subtitles a server default that is negative or absent means off, and with no
        // server default the flagged subtitle, if any, is used.
        _selectedAudioIndex = _mediaSource?.DefaultAudioStreamIndex is { } defaultAudio
                               && defaultAudio >= 0 && audio.Any(s => s.Index == defaultAudio)
            ? defaultAudio
            : (audio.FirstOrDefault(s => s.IsDefault == true) ?? audio.FirstOrDefault())?.Index;
        // A server-chosen subtitle that isn't offered means "off".
        _selectedSubtitleIndex = _mediaSource?.DefaultSubtitleStreamIndex is { } defaultSubtitle
            ? (defaultSubtitle >= 0 && subtitles.Any(s => s.Index == defaultSubtitle) ? defaultSubtitle : null)
            : subtitles.FirstOrDefault(s => s.IsDefault == true)?.Index;
    }

    private void Version_Click(object sender, RoutedEventArgs e)
    {
        if (_mediaSources.Count < 2) return;
        var options = _mediaSources.Select(source => (source.VersionLabel, source.Id == _selectedSourceId)).ToList();
        ShowChipDropdown(sender, options, async index =>
        {
            _selectedSourceId = _mediaSources[index].Id;
            // A newly-selected version may itself be a .strm pointer.
            if (_client is { } client)
                await FollowSelectedStrmPointerAsync(client, CancellationToken.None);
            // Any earlier audio and subtitle choice is replaced by the new version's defaults.
            ApplyDefaultTrackSelection();
            ApplyTrackRow();
            ApplyMediaInfo();
        });
    }

    // Every audio stream, current choice ticked.
    private void Audio_Click(object sender, RoutedEventArgs e)
    {
        var audio = AudioStreams;
        if (audio.Count == 0) return;
        var options = audio.Select(stream => (stream.TrackLabel, stream.Index == _selectedAudioIndex)).ToList();
        ShowChipDropdown(sender, options, index =>
        {
            _selectedAudioIndex = audio[index].Index;
            ApplyTrackRow();
        });
    }

    private void Season_Click(object sender, RoutedEventArgs e)
    {
        if (_client is not { } client || _seasons.Count == 0) return;
        var options = _seasons.Select(season => (season.Name ?? "", season.Id == _selectedSeason?.Id)).ToList();
        ShowChipDropdown(sender, options, async index =>
        {
            _selectedSeason = _seasons[index];
            ApplySeasonChrome();
            // Runs with CancellationToken.None, so cancelling the current load does not stop it;
            // _detail.Id is passed as the series id.
            await LoadEpisodesAsync(client, _detail.Id!, _selectedSeason, CancellationToken.None);
        });
    }

    private void ApplySeasonChrome()
    {
        SeasonTitle.Text = _selectedSeason?.Name ?? Loc.T("Media_DetailEpisodes");
        SeasonButtonText.Text = _selectedSeason?.Name ?? Loc.T("Media_DetailSeason");
        AutomationProperties.SetName(SeasonButton, Loc.T("Media_DetailSeason") + ": " + SeasonButtonText.Text);
    }

    // One ticked option list under the tapped chip; picking reports its index.
    private static void ShowChipDropdown(object sender, IReadOnlyList<(string Label, bool Selected)> options, Action<int> pick)
    {
        // No flyout opens for a sender that is not an element or for an empty option list.
        if (sender is not FrameworkElement anchor || options.Count == 0) return;
        var flyout = new MenuFlyout { Placement = FlyoutPlacementMode.BottomEdgeAlignedLeft };
        for (var i = 0; i < options.Count; i++)
        {
            // Copied on each pass so every item's handler reports its own index, not the loop's
            // final value.
            var index = i;
            var item = new ToggleMenuFlyoutItem { Text = options[i].Label, IsChecked = options[i].Selected };
            item.Click += (_, _) => pick(index);
            flyout.Items.Add(item);
        }
        flyout.ShowAt(anchor);
    }

    // ---------- interactions ----------

    private void PlayEpisodeFromRail(object? parameter)
    {
        // A tap that ends a drag on the rail, as reported by ConsumeDrag, does not start playback.
        if (EpisodeRail.ConsumeDrag()) return;
        if (parameter is not MediaEpisodeViewModel card) return;
        // A series page queues its own episodes; an episode page queues its series'.
        var seriesId = _detail is { IsSeries: true } ? _detail.Id
            : _detail?.SeriesId is { Length: > 0 } detailSeriesId ? detailSeriesId
            : card.Episode.SeriesId;
        // Without any series id there is no queue to build, so the tap does nothing.
        if (seriesId is not { Length: > 0 } queueSeriesId) return;
        // Rail taps resume where the episode was left and queue its neighbours.
        _ = BeginPlayAsync(ct => PlayEpisodeQueueAsync(card.Episode, queueSeriesId, resume: true, ct));
    }

    private async void Episode_Invoked(object sender, object item)
    {
        if (item is not MediaEpisodeViewModel card || Server is not { } server) return;
        await MediaRouter.OpenItemAsync(server, card.Episode, _session);
    }

    private void Person_Invoked(object sender, object item)
    {
        if (item is not MediaPersonViewModel person || Server is not { } server) return;
        // A person card without a server id has nothing the person page can fetch.
        if (person.Id.Length == 0) return;
        MediaNav.Navigate(typeof(MediaActorPage),
            new MediaPersonArg(server, person.Id, person.Name));
    }

    // The item's own poster, else the opened item's, else the item's untagged
    // primary image.
    private string? PosterUrl(BaseItemDto? target)
    {
        if (_client is not { } client) return null;
        // Example: a target with a Primary tag uses its own image; a folder's resolved child
        // without one uses the opened item's image, whose tag may be null; the opened item itself
        // without a tag gets an untagged request.
        if (target!.PrimaryImageTag is not null)
            return client.ImageUrl(target.Id!, "Primary", target.PrimaryImageTag, 400);
        if (_item.Id != target.Id)
            return client.ImageUrl(_item.Id!, "Primary", _item.PrimaryImageTag, 400);
        return client.ImageUrl(target.Id!, "Primary", null, 400);
    }

    // The item's own backdrop, else the opened item's, else the item's untagged
    // backdrop.
    private string? BackdropUrl(BaseItemDto? target)
    {
        if (_client is not { } client) return null;
        var backdropTag = target!.BackdropImageTag;
        if (backdropTag is not null)
            return client.ImageUrl(target.Id!, "Backdrop", backdropTag, 1600);
        // The opened item's backdrop is used only when it has a tag; otherwise an untagged request
        // for the target follows.
        if (_item.Id != target.Id)
        {
            var itemBackdrop = _item.BackdropImageTag;
            if (itemBackdrop is not null)
                return client.ImageUrl(_item.Id!, "Backdrop", itemBackdrop, 1600);
        }
        return client.ImageUrl(target.Id!, "Backdrop", null, 1600);
    }
}
