/*
 * Turns page state into something the launcher plays. Each play entry point runs inside
 * BeginPlayAsync with its token and resolves items through ResolvePlayableAsync, which is
 * ResolveSourcesAsync followed by FollowStrmPointerAsync. BuildSourceAsync then builds one
 * MediaSource per item, and the list goes to Launch. BeginSession makes one MediaPlaybackSession
 * per play, every built source registers with it, and its Reported event reloads the page.
 * FollowSelectedStrmPointerAsync and BackfillProbedStreamsAsync run at load time and edit entries
 * of _mediaSources in place.
 */
using FenleNo.Core.MediaClient;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using FenleNo.Media;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.Pages;

// Turning a tapped item into something playable and handing it to the launcher:
// resolving playable sources (.strm pointers, stream backfill), building a
// MediaSource and launching it. Split from MediaDetailPage.xaml.cs.
public sealed partial class MediaDetailPage
{
    // .strm card: the PlaybackInfo "source" is a tiny media-pointer file, not media.
    // Read it and use the URL inside.
    private async Task FollowSelectedStrmPointerAsync(EmbyJellyfinClient client, CancellationToken ct)
    {
        if (_mediaSource is not { } selected) return;
        // The entry is located by Id so the followed source is written back to the same slot.
        var index = _mediaSources.FindIndex(s => s.Id == selected.Id);
        if (index < 0) return;
        if (await FollowStrmPointerAsync(selected, client, ct) is { } followed)
            _mediaSources[index] = followed;
    }

    private async Task<MediaSourceInfo?> FollowStrmPointerAsync(MediaSourceInfo? source, EmbyJellyfinClient client, CancellationToken ct)
    {
        // A source with no path, no server or a missing service is returned unchanged.
        if (source?.Path is not { } pointer || Server is not { } server) return source;
        if (App.Services?.GetService<GrpcClientService>() is not { } grpc) return source;
        if (App.Services?.GetService<MediaSourceResolver>() is not { } resolver) return source;
        // A pointer that does not resolve also leaves the source as it was.
        if (await DirectStreamResolver.ResolveStrmPointerAsync(server, grpc, resolver, pointer, client, ct) is not { } followed)
            return source;
        // The source is changed in place and returned: its path becomes the followed URL, its
        // container is "iso" for a disc image and cleared otherwise, and its size is replaced only
        // by a positive one.
        source.Path = followed.Url;
        source.Container = followed.IsDiscImage ? "iso" : null;
        if (followed.Size is > 0) source.Size = followed.Size;
        return source;
    }

    // A selected source that arrived without its track list is backfilled from
    // PlaybackInfo when the server offers a probe for it. Best-effort: any failure
    // leaves the container-only chrome. Runs behind the first paint (the caller
    // does not await it).
    private async Task BackfillProbedStreamsAsync(EmbyJellyfinClient client, BaseItemDto item, CancellationToken ct)
    {
        // Skipped when nothing is selected, when the selection already has streams, or when
        // ProbeFreeSources returns null for the item.
        if (_mediaSource is not { } selected
            || selected.MediaStreams is { Count: > 0 }
            || client.ProbeFreeSources(item) is null)
            return;
        PlaybackInfoResponse? info;
        try
        {
            // Any failure, cancellation included, ends the backfill quietly.
            info = await client.PlaybackInfoAsync(item.Id, ct);
        }
        catch
        {
            return;
        }
        // The probed source with the selected Id is preferred, else the first one returned.
        var probed = info?.MediaSources?.FirstOrDefault(s => s.Id == selected.Id)
                     ?? info?.MediaSources?.FirstOrDefault();
        // A load cancelled in the meantime drops the result.
        if (probed?.MediaStreams is not { Count: > 0 } streams || ct.IsCancellationRequested)
            return;
        // The slot is found again by Id after the await; a missing Id ends the backfill.
        var idx = _mediaSources.FindIndex(s => s.Id == selected.Id);
        if (idx < 0) return;
        _mediaSources[idx].MediaStreams = streams;
        ApplyDefaultTrackSelection();
        ApplyTrackRow();
        ApplyMediaInfo();
    }

    // Disc images stream as iso; anything else as its source's own extension,
    // mkv when unknown.
    private static string StreamExtensionFor(BaseItemDto? item, MediaSourceInfo? source)
        => item is { IsDiscVideo: true } ? "iso" : source?.StreamExtension ?? "mkv";

    // Turns a play target into a launchable source: a direct or server stream URL,
    // its classification, the track choices and external subtitles. Null when no
    // URL resolves.
    private async Task<MediaSource?> BuildSourceAsync(PlayTarget target, string title,
        int? resumePositionMs, bool applyTrackSelection, MediaPlaybackSession session,
        CancellationToken ct = default)
    {
        if (Server is not { } server || _client is not { } client) return null;
        var grpc = App.Services.GetRequiredService<GrpcClientService>();
        var resolver = App.Services.GetRequiredService<MediaSourceResolver>();
        var extension = StreamExtensionFor(target.Item, target.Source);
        var localPath = "";
        var url = "";
        var direct = false;
        // With a source, DirectStreamResolver chooses the URL and whether it streams directly;
        // without one, the server's direct-stream URL for the item is built with the chosen
        // extension.
        if (target.Source is { } mediaSource)
        {
            var resolution = await DirectStreamResolver.ResolveVideoUrlAsync(
                server, client, grpc, resolver, target.Item, mediaSource,
                target.PlaySessionId, ct);
            url = resolution.Url;
            direct = resolution.IsDirect;
            localPath = resolution.LocalPath ?? "";
            // Direct streams register their local path with MediaClientFolderNudge together with
            // the server folder of the source path.
            if (direct)
                MediaClientFolderNudge.Register(localPath, client,
                    DirectStreamResolver.ServerFolderOf(mediaSource.Path));
        }
        else
        {
            url = client.DirectStreamUrl(target.Item.Id!, null, extension, target.PlaySessionId) ?? "";
        }
        // An empty URL makes the whole build return null, which callers report as no URL.
        if (url.Length == 0) return null;
        var kind = await ClassifyAsync(extension, url, ct);
        var externalSubtitles = await ExternalSubtitlesAsync(target, ct);

        // Only embedded tracks with an index are listed; external subtitles travel separately
        // through ExternalSubtitles.
        var audioIndices = (target.Source?.MediaStreams ?? [])
            .Where(s => s.Type == "Audio" && s.Index != null && s.IsExternal != true)
            .Select(s => s.Index!.Value).ToList();
        var subtitleIndices = (target.Source?.MediaStreams ?? [])
            .Where(s => s.Type == "Subtitle" && s.Index != null && s.IsExternal != true)
            .Select(s => s.Index!.Value).ToList();

        // Track choices are applied only when applyTrackSelection is set, which callers pass for
        // the entry the user started on.
        var source = new MediaSource
        {
            Url = url,
            Title = title,
            Kind = kind,
            CloudPath = localPath,
            IsDirectStream = direct,
            InitialAudioStreamIndex = applyTrackSelection ? _selectedAudioIndex : null,
            InitialSubtitleStreamIndex = applyTrackSelection ? _selectedSubtitleIndex : null,
            ResumePositionMs = resumePositionMs,
            AudioStreamIndices = audioIndices,
            SubtitleStreamIndices = subtitleIndices,
            ExternalSubtitles = externalSubtitles,
            LogoUrl = LogoUrlFor(_detail),
            Observer = session
        };
        // Every queued entry reports its playback progress through the session.
        session.Register(source, new MediaPlaybackSession.Target(
            target.Item.Id!, target.Source?.Id, target.PlaySessionId));
        return source;
    }

    // Disc-image extensions are probed for their disc structure; everything else
    // plays as video.
    private static async Task<MediaSourceKind> ClassifyAsync(string extension, string url, CancellationToken ct)
    {
        // Only these disc-image extensions are probed; "mkv" or "mp4", for example, return Video
        // without touching the URL.
        if (extension is not ("iso" or "img" or "nrg" or "mdf" or "bin"))
            return MediaSourceKind.Video;
        // The probe runs on the thread pool; the token only stops it before it starts.
        return await Task.Run(() => DiscProbe.IdentifyStreamed(url), ct);
    }

    // The player's logo art; null when the item has no Logo tag.
    private string? LogoUrlFor(BaseItemDto? item)
        => _client is { } client && item?.LogoImageTag is { } tag
            ? client.ImageUrl(item.Id!, "Logo", tag, 480)
            : null;

    // External subtitle streams, each resolved to its own URL.
    private async Task<List<ExternalSubtitle>> ExternalSubtitlesAsync(PlayTarget target, CancellationToken ct)
    {
        if (Server is not { } server || _client is not { } client)
            return [];
        var streams = target.Source?.MediaStreams;
        if (streams == null) return [];
        var grpc = App.Services.GetRequiredService<GrpcClientService>();
        var resolver = App.Services.GetRequiredService<MediaSourceResolver>();
        var output = new List<ExternalSubtitle>();
        foreach (var stream in streams.Where(s => s.Type == "Subtitle" && s.IsExternal == true))
        {
            // Streams without an index are skipped and unresolved URLs dropped, so the result can
            // be shorter than the external stream list.
            if (stream.Index is not { } index) continue;
            var url = await DirectStreamResolver.ResolveExternalStreamUrlAsync(
                server, client, grpc, resolver, stream, target.Item.Id!, target.Source!.Id!, ct);
            if (url is { Length: > 0 })
                output.Add(new ExternalSubtitle(url, stream.TrackLabel, index, stream.Language));
        }
        return output;
    }

    private MediaPlaybackSession? BeginSession()
    {
        if (_client is not { } client) return null;
        // The previous session is unhooked first so its late reports no longer reload the page.
        DetachPlaybackSession();
        var session = new MediaPlaybackSession(client);
        session.Reported += OnPlaybackReported;
        _playbackSession = session;
        return session;
    }

    // A reported playback position reloads the page so the resume strip follows.
    private void OnPlaybackReported(object? sender, EventArgs e)
        => DispatcherQueue.TryEnqueue(async () => await LoadAsync());

    private void DetachPlaybackSession()
    {
        if (_playbackSession == null) return;
        _playbackSession.Reported -= OnPlaybackReported;
        _playbackSession = null;
    }

    private async Task PlayAsync(bool resume, CancellationToken ct = default)
    {
        if (_client is null) return;
        // A series plays through its episode queue.
        if (_detail.IsSeries)
        {
            await PlaySeriesAsync(resume, ct);
            return;
        }
        // An episode must still advance within its series.
        if (_detail.IsEpisode && _detail.SeriesId is { Length: > 0 } episodeSeriesId)
        {
            await PlayEpisodeQueueAsync(_detail, episodeSeriesId, resume, ct);
            return;
        }
        // Films, parts and episodes without a series id play alone.
        PlayTarget? target = await ResolvePlayableAsync(_detail, ct);
        if (target is null) { ShowFailure(Loc.T("Media_ErrorNotPlayable")); return; }
        var session = BeginSession();
        if (session is null) return;
        // The saved position is passed only for resume; the title prefers the shown item's name.
        var source = await BuildSourceAsync(target, _detail.Name ?? target.Item.Name ?? "",
            resumePositionMs: resume ? _detail.ResumePositionMs : null, applyTrackSelection: true, session, ct);
        if (source is null) { ShowFailure(Loc.T("Media_ErrorNoUrl")); return; }
        Launch([source], ct);
    }

    // Resume starts at the next-up episode; otherwise at the first regular episode.
    private async Task PlaySeriesAsync(bool resume, CancellationToken ct = default)
    {
        if (_client is not { } client) return;
        // Resume with a next-up episode starts there; otherwise, or with no next-up, play starts
        // at the first regular episode.
        var starter = resume && _nextUpEpisode is { } nextUp
            ? nextUp
            : await FirstRegularEpisodeAsync(client);
        if (starter is null)
        {
            ShowFailure(Loc.T("Media_ErrorNotPlayable"));
            return;
        }
        // The series' own Id keys the queue.
        await PlayEpisodeQueueAsync(starter, _detail.Id, resume, ct);
    }

    // The first episode of the first real season — read off the rail when that
    // season is the one already loaded.
    private async Task<BaseItemDto?> FirstRegularEpisodeAsync(EmbyJellyfinClient client)
    {
        var firstRegular = _seasons.FirstOrDefault(s => (s.IndexNumber ?? 0) >= 1)
                           ?? _seasons.FirstOrDefault();
        // When the first regular season is already on the rail, its first card is used without a
        // request.
        if (firstRegular != null && _selectedSeason?.Id == firstRegular.Id && _episodes.Count > 0)
            return _episodes[0].Episode;
        // Otherwise that season's episodes are fetched without a cancellation token, with a null
        // season id when there are no seasons.
        var episodes = await MediaHomePage.SafeAsync(() =>
            client.EpisodesAsync(_detail.Id, firstRegular?.Id, null, null, default));
        return episodes.FirstOrDefault();
    }

    // Resolves one item to its playable item, the selected source (with a .strm
    // pointer followed) and its play session.
    private async Task<PlayTarget?> ResolvePlayableAsync(BaseItemDto item, CancellationToken ct = default)
    {
        if (_client is not { } client) return null;
        var resolved = await ResolveSourcesAsync(item, ct);
        if (resolved is null) return null;
        // The page's selected version Id is tried for every item; an item whose sources do not
        // include it plays its first source.
        var selected = resolved.Sources.FirstOrDefault(s => s.Id == _selectedSourceId)
                       ?? resolved.Sources.FirstOrDefault();
        var followed = await FollowStrmPointerAsync(selected, client, ct);
        return new PlayTarget(resolved.Item, followed, resolved.PlaySessionId);
    }

    // Plays a series as one queue around the starter episode: up to
    // EpisodeQueueSpan regular episodes either side, resolved six at a time.
    // An episode that fails to resolve is dropped rather than failing the play.
    private async Task PlayEpisodeQueueAsync(BaseItemDto starter, string seriesId, bool resume, CancellationToken ct = default)
    {
        if (_client is not { } client) return;
        // Up to EpisodeQueueFetchLimit episodes are fetched, specials dropped, and the rest
        // ordered by season and episode.
        var allRegularEpisodes = OrderedRegularEpisodes(await MediaHomePage.SafeAsync(() =>
            client.EpisodesAsync(seriesId, limit: EpisodeQueueFetchLimit, ct: ct)));
        List<BaseItemDto> episodes;
        int startIndex;
        var starterPosition = allRegularEpisodes.FindIndex(e => e.Id == starter.Id);
        if (starterPosition >= 0)
        {
            // Example: a starter at position 150 of 400 gives the window 50 to 250, 201 entries,
            // with startIndex 100; one at position 10 gives 0 to 110 with startIndex 10.
            var windowStart = Math.Max(0, starterPosition - EpisodeQueueSpan);
            var windowEnd = Math.Min(allRegularEpisodes.Count, starterPosition + EpisodeQueueSpan + 1);
            episodes = allRegularEpisodes.GetRange(windowStart, windowEnd - windowStart);
            startIndex = starterPosition - windowStart;
        }
        else
        {
            // A starter missing from the ordered list, such as a special or one past the fetch
            // limit, gets a list fetched from it onward; ordering drops specials, so the starter
            // is removed if present and put back in front.
            episodes = OrderedRegularEpisodes(await MediaHomePage.SafeAsync(() =>
                client.EpisodesAsync(seriesId, startItemId: starter.Id, limit: EpisodeQueueSpan, ct: ct)));
            episodes.RemoveAll(e => e.Id == starter.Id);
            episodes.Insert(0, starter);
            startIndex = 0;
        }
        // Guards against an empty queue.
        if (episodes.Count == 0 || startIndex >= episodes.Count)
        {
            ShowFailure(Loc.T("Media_ErrorNotPlayable"));
            return;
        }

        // One session for the whole queue.
        var session = BeginSession();
        if (session is null) return;

        // At most six episodes resolve at once; Task.WhenAll keeps results in episode order.
        using var gate = new SemaphoreSlim(6);
        var built = await Task.WhenAll(episodes.Select(async (episode, index) =>
        {
            await gate.WaitAsync(ct);
            try
            {
                var target = await ResolvePlayableAsync(episode, ct);
                if (target is null) return null;
                // Only the starter receives the saved position, and only when resuming; only it
                // carries the page's track choices.
                return await BuildSourceAsync(target, EpisodeLabel(episode),
                    resumePositionMs: index == startIndex && resume ? episode.ResumePositionMs : null,
                    applyTrackSelection: index == startIndex, session, ct);
            }
            finally { gate.Release(); }
        }));
        var sources = new List<MediaSource>();
        var resolvedStartIndex = 0;
        for (var i = 0; i < built.Length; i++)
        {
            var source = built[i];
            if (source is null) continue;   // this one failed to resolve — keep the rest
            // Example: built [null, A, B, null, C] with startIndex 2 gives sources [A, B, C] and
            // resolvedStartIndex 1; if the starter itself failed, the queue starts at the first
            // entry.
            if (i == startIndex) resolvedStartIndex = sources.Count;
            sources.Add(source);
        }
        if (sources.Count == 0)
        {
            ShowFailure(Loc.T("Media_ErrorNoUrl"));
            return;
        }
        Launch(sources, resolvedStartIndex, ct);
    }

    /// <summary>
    /// Specials, with season 0 or no season number, are left out, and the rest sorted by season
    /// then episode number.
    /// </summary>
    private static List<BaseItemDto> OrderedRegularEpisodes(IEnumerable<BaseItemDto> episodes)
        => episodes.Where(e => (e.ParentIndexNumber ?? 0) >= 1)
            .OrderBy(e => e.ParentIndexNumber ?? 0)
            .ThenBy(e => e.IndexNumber ?? 0)
            .ToList();

    // "S2:E3 - Title" — either part may be missing on sparse metadata.
    private static string EpisodeLabel(BaseItemDto episode)
    {
        var position = episode.ParentIndexNumber is { } season && episode.IndexNumber is { } number
            ? $"S{season}:E{number}"
            : episode.IndexNumber is { } lone ? $"E{lone}" : "";
        var name = episode.Name ?? "";
        if (position.Length == 0) return name;
        return name.Length == 0 ? position : position + " - " + name;
    }

    private async Task PlayPartAsync(BaseItemDto part, CancellationToken ct = default)
    {
        PlayTarget? target = await ResolvePlayableAsync(part, ct);
        if (target is null) return;
        var session = BeginSession();
        if (session is null) return;
        // A part always starts at its own saved position, if it has one.
        var source = await BuildSourceAsync(target, part.Name ?? _detail.Name ?? "", part.ResumePositionMs, true, session, ct);
        if (source is null) { ShowFailure(Loc.T("Media_ErrorNoUrl")); return; }
        Launch([source], ct);
    }

    private async Task PlayAllAsync(CancellationToken ct = default)
    {
        var session = BeginSession();
        if (session is null) return;
        var sources = new List<MediaSource>();
        // The shown item plays first, then each extra part in order; entries resolve one after
        // another.
        var entries = new List<BaseItemDto> { _detail };
        entries.AddRange(_parts);
        for (var i = 0; i < entries.Count; i++)
        {
            PlayTarget? target = await ResolvePlayableAsync(entries[i], ct);
            if (target is null) continue;
            // An unnamed part is titled by its place, so the third entry is formatted with 3.
            var title = i == 0 ? _detail.Name ?? ""
                : entries[i].Name ?? string.Format(Loc.T("Media_DetailPart"), i + 1);
            var source = await BuildSourceAsync(target, title, null, applyTrackSelection: i == 0, session, ct);
            if (source == null) continue;
            // Flags every entry as part of one title.
            source.QueueIsOneTitle = true;
            sources.Add(source);
        }
        if (sources.Count == 0) { ShowFailure(Loc.T("Media_ErrorNoUrl")); return; }
        Launch(sources, ct);
    }

    private async Task PlayTrailerAsync(CancellationToken ct = default)
    {
        // A local trailer plays through the normal path; remote trailers are used only when there
        // is none.
        var trailer = _trailers.FirstOrDefault();
        if (trailer != null)
        {
            PlayTarget? target = await ResolvePlayableAsync(trailer, ct);
            if (target is null) return;
            var session = BeginSession();
            if (session is null) return;
            var source = await BuildSourceAsync(target, trailer.Name ?? _detail.Name ?? "", null, false, session, ct);
            if (source is null) { ShowFailure(Loc.T("Media_ErrorNoUrl")); return; }
            Launch([source], ct);
            return;
        }
        // Remote trailers open as web links.
        if (_detail.RemoteTrailers?.FirstOrDefault()?.Url is { Length: > 0 } url
            && Uri.TryCreate(url, UriKind.Absolute, out var link)
            && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
        {
            // Only an absolute http or https link is opened, with the system's default handler.
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex) { ShowFailure(ex.Message); }
        }
    }

    private void Launch(IReadOnlyList<MediaSource> sources, CancellationToken ct = default)
        => Launch(sources, 0, ct);

    /// <summary>Hands the queue to the launcher and shows its failure text.
    /// A cancelled or superseded play returns silently.</summary>
    private void Launch(IReadOnlyList<MediaSource> sources, int startIndex, CancellationToken ct = default)
    {
        if (ct.IsCancellationRequested) return;   // superseded or cancelled before the launch
        // A non-null string from OpenResolved is the launcher's error message.
        var error = App.Services.GetRequiredService<MediaLauncher>().OpenResolved(sources, startIndex);
        if (error != null) ShowFailure(error);
    }

    // ---------- interactions ----------

    private async void Part_Invoked(object sender, object item)
    {
        if (item is not MediaItemViewModel card) return;
        // The card for the shown item plays _detail; any other card plays the matching part, and
        // an unknown card does nothing.
        var target = card.Id == _detail.Id ? _detail : _parts.FirstOrDefault(p => p.Id == card.Id);
        if (target is null) return;
        await BeginPlayAsync(ct => PlayPartAsync(target, ct));
    }

    /// <summary>
    /// Both lists are rebuilt from the current source on every read, so they follow version
    /// changes.
    /// </summary>
    private IReadOnlyList<MediaStreamInfo> AudioStreams
        => _mediaSource?.MediaStreams?.Where(s => s.Type == "Audio").ToList() ?? [];
    private IReadOnlyList<MediaStreamInfo> SubtitleStreams
        => _mediaSource?.MediaStreams?.Where(s => s.Type == "Subtitle").ToList() ?? [];
}
