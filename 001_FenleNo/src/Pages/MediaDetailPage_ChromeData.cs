using FenleNo.Core.MediaClient;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Pages;

// Source resolution and the media-info panel. Split from MediaDetailPage.xaml.cs.
public sealed partial class MediaDetailPage
{
    // ---------- source resolution ----------

    // Resolve an item to a playable DTO + source list:
    //   • anything but a folder → itself, with PlaybackInfo's sources or, when
    //     that has none, the item's inline ones.
    //   • Jellyfin Folder → virtual container: its first non-folder playable
    //     child, with that child's sources. Callers need the child's Id for
    //     streaming and images.
    private async Task<SourceSet?> ResolveSourcesAsync(BaseItemDto item, CancellationToken ct = default)
    {
        if (_client is not { } client) return null;
        if (item.IsFolder != true)
        {
            var info = await TryPlaybackInfoAsync(client, item, ct);
            return new SourceSet(item,
                info?.MediaSources is { Count: > 0 } s ? s : item.MediaSources ?? [],
                info?.PlaySessionId);
        }

        var children = await MediaHomePage.SafeAsync(() => client.PlayableChildrenAsync(item.Id!, 50, ct: ct));
        var child = children.FirstOrDefault(c => c.IsFolder != true);
        if (child is null)
            return new SourceSet(item, item.MediaSources ?? [], null);
        var childInfo = await TryPlaybackInfoAsync(client, child, ct);
        var childSources = childInfo?.MediaSources is { Count: > 0 } cs
            ? cs
            : child.MediaSources ?? [];
        return new SourceSet(child, childSources, childInfo?.PlaySessionId);
    }

    // Takes a resolved source list, keeping the selected version when it is
    // still offered.
    private void AdoptSources(List<MediaSourceInfo> sources)
    {
        _mediaSources = sources;
        if (_selectedSourceId == null || sources.All(s => s.Id != _selectedSourceId))
            _selectedSourceId = sources.FirstOrDefault()?.Id;
    }

    // PlaybackInfo that never fails the page: null on any error but cancellation.
    private static async Task<PlaybackInfoResponse?> TryPlaybackInfoAsync(EmbyJellyfinClient client, BaseItemDto? item, CancellationToken ct)
    {
        try
        {
            return await client.PlaybackInfoSkippingStrmProbeAsync(item!, ct);
        }
        catch (OperationCanceledException) { throw; }
        catch { return null; }
    }

    // ---------- media info ----------

    private void ApplyMediaInfo()
    {
        var source = _mediaSource ?? _detail.MediaSources?.FirstOrDefault();
        _streams.Clear();
        if (source is null)
        {
            MediaInfoPanel.Visibility = Visibility.Collapsed;
            return;
        }

        SourcePathText.Text = source.Path ?? "";
        SourcePathText.Visibility = !string.IsNullOrEmpty(source.Path) ? Visibility.Visible : Visibility.Collapsed;
        ContainerText.Text = (source.Container ?? "").ToUpperInvariant();
        ContainerChip.Visibility = ContainerText.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        SizeText.Text = source.Size is > 0 and var size ? ByteFormatter.Format(size) : "";

        foreach (var stream in source.MediaStreams ?? [])
            _streams.Add(MediaStreamCardViewModel.From(stream));
        AutomationProperties.SetName(StreamCards, Loc.T("Media_DetailMediaInfo"));
        MediaInfoPanel.Visibility = Visibility.Visible;
    }
}
