/*
 * Shows one media item from a media server and loads everything the page needs about it.
 * OnNavigatedTo stores the server and item. LoadAsync then fetches the full record, swaps a
 * Jellyfin folder for its first playable child, and paints the hero and metadata. It branches to
 * LoadSeriesAsync (seasons, watch position, episode rail) or LoadMovieAsync (versions, trailers,
 * parts, sibling episodes), then fills the track row, media info, resume strip, actions and theme
 * audio. Each load owns the token of _cts, which a newer load or the page unloading cancels, and
 * the awaits check that token so stale results are dropped. The fields set here (_detail,
 * _mediaSources, _selectedSourceId, _seasons, _nextUpEpisode and the track indices) are the shared
 * state the action, playback and chrome parts of the class read.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

public sealed partial class MediaDetailPage : Page, IMediaServerPage
{
    /// <summary>The media server this page was opened for.</summary>
    public MediaServer? Server { get; private set; }

    /// <summary>
    /// Receives playback progress for the current play; BeginSession replaces it and
    /// DetachPlaybackSession unhooks its Reported event.
    /// </summary>
    private MediaPlaybackSession? _playbackSession;
    /// <summary>
    /// True while BeginPlayAsync is running a play starter; a second start is ignored until it
    /// clears.
    /// </summary>
    private bool _playPreparing;
    /// <summary>
    /// Exists only while a play is being prepared; the overlay's Cancel button cancels it.
    /// </summary>
    private CancellationTokenSource? _playCts;

    /// <summary>
    /// The item the page was opened with; favourite, played and delete act on its Id even when
    /// _detail is a resolved child.
    /// </summary>
    private BaseItemDto _item = new();
    private BaseItemDto _detail = new();   // the item as shown — a folder's playable child when resolved
    private readonly MediaClientSession _session;
    /// <summary>
    /// Captured by LoadAsync once the session has a client for the server; methods in the other
    /// parts return early while it is null.
    /// </summary>
    private EmbyJellyfinClient? _client;
    /// <summary>
    /// The versions of the shown item, replaced on every load; FollowSelectedStrmPointerAsync and
    /// BackfillProbedStreamsAsync edit its entries in place.
    /// </summary>
    private List<MediaSourceInfo> _mediaSources = [];
    /// <summary>
    /// Id of the chosen version; a null or stale id falls back to the first source through
    /// _mediaSource.
    /// </summary>
    private string? _selectedSourceId;
    private List<BaseItemDto> _seasons = [];
    private BaseItemDto? _selectedSeason;
    private string? _initialSeasonId;   // a requested season may arrive before the season list
    private List<BaseItemDto> _trailers = [];
    private List<BaseItemDto> _parts = [];
    /// <summary>
    /// The episode the series resume strip and primary action point at: the last resumed episode,
    /// else the first next-up one.
    /// </summary>
    private BaseItemDto? _nextUpEpisode;

    private readonly ObservableCollection<MediaEpisodeViewModel> _episodes = [];
    private readonly ObservableCollection<MediaItemViewModel> _partCards = [];
    private readonly ObservableCollection<MediaPersonViewModel> _cast = [];
    private readonly ObservableCollection<MediaStreamCardViewModel> _streams = [];
    private readonly MediaRelayCommand _playEpisodeCommand;

    /// <summary>
    /// Upper bound on episodes fetched when building a play queue around a starter.
    /// </summary>
    private const int EpisodeQueueFetchLimit = 500;
    /// <summary>
    /// Episodes kept on each side of the starter, so a queue holds at most 201 entries.
    /// </summary>
    private const int EpisodeQueueSpan = 100;
    /// <summary>
    /// Example: with sources A and B and _selectedSourceId equal to B's id this yields B; with an
    /// id that matches neither it yields A; with no sources it is null.
    /// </summary>
    private MediaSourceInfo? _mediaSource =>
        _mediaSources.FirstOrDefault(s => s.Id == _selectedSourceId) ?? _mediaSources.FirstOrDefault();

    private int? _selectedAudioIndex;
    /// <summary>
    /// Null means subtitles off; the subtitle picker maps its first option to null.
    /// </summary>
    private int? _selectedSubtitleIndex;
    private bool _isFavorite;
    private bool _isPlayed;
    /// <summary>
    /// Stops a second delete from starting while the first request is still awaited.
    /// </summary>
    private bool _deleteInFlight;

    /// <summary>
    /// Cancelled and replaced at the start of every LoadAsync and on unload.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MediaDetailPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        _playEpisodeCommand = new MediaRelayCommand(PlayEpisodeFromRail);
        EpisodeRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCEpisodeTemplate"];
        EpisodeRail.ItemsSource = _episodes;
        EpisodeRail.ShowTitle = false;   // the season label above carries the value
        PartsRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCContinueTemplate"];
        PartsRail.ItemsSource = _partCards;
        CastRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCPersonTemplate"];
        CastRail.ItemsSource = _cast;
        StreamCards.ItemsSource = _streams;
        HorizontalStripScroller.Attach(StreamCards);
        ApplyLocalization();
        // Both events come from sources that outlive the page, so the handlers are removed in
        // Unloaded to stop the page reacting once it is gone.
        Loc.I.LanguageChanged += OnLanguageChanged;
        MediaNav.RefreshRequested += OnRefreshRequested;
        Unloaded += (_, _) =>
        {
            Loc.I.LanguageChanged -= OnLanguageChanged;
            MediaNav.RefreshRequested -= OnRefreshRequested;
            // Unhooking the session stops a late progress report from reloading a page that is no
            // longer shown.
            DetachPlaybackSession();
            // Theme audio belongs to this page, so leaving it silences the track.
            MediaThemeAudioPlayer.Instance.Stop();
            // Any load still running returns early instead of writing into the unloaded page.
            _cts?.Cancel();
        };
    }

    // Static chrome text, reapplied when the language changes.
    private void ApplyLocalization()
    {
        VideoChipLabel.Text = Loc.T("Media_StreamVideo");
        AudioLabel.Text = Loc.T("Media_DetailAudio");
        SubtitleLabel.Text = Loc.T("Media_DetailSubtitle");
        MediaInfoLabel.Text = Loc.T("Media_DetailMediaInfo");
        PartsRail.Title = Loc.T("Media_DetailAllParts");
        CastRail.Title = Loc.T("Media_DetailCast");
        PreparingCaption.Text = Loc.T("Media_DetailStarting");
        PreparingCancel.Content = Loc.T("Common_Cancel");
        AutomationProperties.SetName(PreparingCancel, Loc.T("Common_Cancel"));
    }

    /// <summary>
    /// Marshals onto the page's dispatcher before touching controls; the action row is rebuilt too
    /// because its labels are localized when the buttons are made.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
        => DispatcherQueue.TryEnqueue(() =>
        {
            ApplyLocalization();
            BuildActions();
        });

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter leaves the page as it is, with no server and nothing loaded.
        if (e.Parameter is not MediaItemArg arg) return;
        Server = arg.Server;
        _item = arg.Item;
        // _detail starts as the opened item so the hero and overlay have a name before the full
        // record arrives.
        _detail = arg.Item;
        // Kept until LoadSeriesAsync has the season list to match it against.
        _initialSeasonId = arg.SeasonId;
        MediaNav.SetTitle(_item.Name ?? "");
        await LoadAsync();
    }

    // Watched/favorited elsewhere for this server: reload so the page shows
    // the same refreshed state.
    private void OnRefreshRequested(object? sender, string serverId)
    {
        // Ignored before navigation has set a server and for refreshes that
        // MediaNav.RefreshApplies does not tie to this server.
        if (Server == null || !MediaNav.RefreshApplies(serverId, Server.Id)) return;
        // The reload runs on the UI dispatcher because it rebuilds controls.
        DispatcherQueue.TryEnqueue(async () => await LoadAsync());
    }

    // ---------- loading ----------

    private async Task LoadAsync()
    {
        var server = Server;
        if (server is null) return;
        // Cancelling the previous load makes its pending awaits return early instead of
        // overwriting this load's output.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        SetState(loading: true, content: false, error: null);

        // Without a connected client the page shows the not-connected error and nothing else.
        var client = _session.Client(server);
        if (client is null)
        {
            SetState(loading: false, content: false, Loc.T("Media_ErrorNotConnected"));
            return;
        }
        _client = client;

        try
        {
            // A failed detail fetch falls back to the listing-grade item the page was opened with.
            var loaded = await TryDetailAsync(client, _item.Id, ct) ?? _item;
            if (ct.IsCancellationRequested) return;
            // Read from the opened record, not a resolved child, matching the Id the toggles send.
            _isFavorite = loaded.UserData?.IsFavorite ?? false;
            _isPlayed = loaded.UserData?.Played ?? false;

            // A Jellyfin Folder item is a virtual container: the playable rows and
            // metadata live on its children. Show the resolved child; the folder id
            // stays as _item.Id so the favourite and played toggles still target
            // what was actually opened.
            var display = loaded;
            // Cleared so LoadMovieAsync can tell whether a folder already supplied sources or it
            // must resolve them itself.
            _mediaSources = [];
            _selectedSourceId = null;
            if (loaded.Type == "Folder")
            {
                var resolved = await ResolveSourcesAsync(loaded, ct);
                if (resolved is not null)
                {
                    var child = resolved.Item;
                    // ResolveSourcesAsync hands back the folder itself when it has no non-folder
                    // child; only a different child is swapped in.
                    if (child is not null && child.Id != loaded.Id)
                    {
                        var childDetail = await TryDetailAsync(client, child.Id, ct);
                        // The child's full record when it can be fetched, else the child as
                        // listed.
                        display = childDetail ?? child;
                        AdoptSources(resolved.Sources);
                    }
                }
            }
            _detail = display;
            MediaNav.SetTitle(display.Name ?? "");

            // Emptied before branching so a previous item's episodes never linger; only the series
            // and sibling loaders show the panel again.
            _episodes.Clear();
            SeasonsPanel.Visibility = Visibility.Collapsed;
            ApplyHero();
            ApplyMetadata();
            // Content is shown once the hero and metadata are in place, so the page paints while
            // rails and sources still load.
            SetState(loading: false, content: true, error: null);

            if (display.IsSeries)
                await LoadSeriesAsync(client, display, ct);
            else
                await LoadMovieAsync(client, display, ct);

            // These steps read state the branch just set: sources and track choices for the track
            // row and media info, _nextUpEpisode for the resume strip, and _parts and _trailers
            // for the actions.
            ApplyTrackRow();
            ApplyMediaInfo();
            ApplyResume();
            BuildActions();
            // Started last, after every other part of the page is built.
            await StartThemeAudioAsync(client, display, ct);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { SetState(loading: false, content: false, ex.Message); }
    }

    // A missing detail record must not hide the listing-grade item the page
    // was opened with: null on any failure but cancellation.
    private static async Task<BaseItemDto?> TryDetailAsync(EmbyJellyfinClient client, string itemId, CancellationToken ct)
    {
        try { return await client.ItemDetailAsync(itemId, ct); }
        catch (OperationCanceledException) { throw; }
        catch { return null; }
    }

    private async Task LoadSeriesAsync(EmbyJellyfinClient client, BaseItemDto series, CancellationToken ct)
    {
        // The three series lookups run concurrently and are awaited together.
        var seasonsTask = MediaHomePage.SafeAsync(() => client.SeasonsAsync(series.Id, ct));
        var lastResumedTask = TryLastResumedAsync(client, series.Id, ct);
        var nextUpTask = MediaHomePage.SafeAsync(() => client.NextUpAsync(1, series.Id, ct));
        await Task.WhenAll(seasonsTask, lastResumedTask, nextUpTask);
        if (ct.IsCancellationRequested) return;

        // Read with Result only after WhenAll has completed, so these never block.
        _seasons = seasonsTask.Result;
        // The last resumed episode wins over the server's next-up suggestion.
        _nextUpEpisode = lastResumedTask.Result ?? nextUpTask.Result.FirstOrDefault();

        // A requested season wins; otherwise land on the watch position's season,
        // else prefer a real season over the "specials" catch-all.
        var firstRegular = _seasons.FirstOrDefault(s => (s.IndexNumber ?? 0) >= 1)
                           ?? _seasons.FirstOrDefault();
        // Example: seasons Specials (index 0), Season 1 and Season 2 with no requested id: a
        // next-up episode in Season 2 selects Season 2; one whose season is not in the list, or no
        // next-up at all, selects Season 1; a series with only Specials selects Specials.
        var wanted = _initialSeasonId;
        var requested = wanted is { Length: > 0 }
            ? _seasons.FirstOrDefault(s => s.Id == wanted)
            : null;
        _selectedSeason = requested
                          ?? (_nextUpEpisode?.SeasonId is { Length: > 0 } seasonId
                              ? _seasons.FirstOrDefault(s => s.Id == seasonId) ?? firstRegular
                              : firstRegular);
        // Episodes load before the panel is shown, so it appears with the selected season already
        // in the rail.
        await LoadEpisodesAsync(client, series.Id, _selectedSeason, ct);

        SeasonsPanel.Visibility = Visibility.Visible;
        // The switcher is hidden when there is only one season to pick.
        SeasonButton.Visibility = _seasons.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        ApplySeasonChrome();
    }

    // LastResumed returns null on servers that don't implement it — the caller
    // falls back to NextUp.first() in that case.
    private static async Task<BaseItemDto?> TryLastResumedAsync(EmbyJellyfinClient client, string seriesId, CancellationToken ct)
    {
        try { return await client.LastResumedEpisodeAsync(seriesId, ct); }
        catch (OperationCanceledException) { throw; }
        catch { return null; }
    }

    private async Task LoadEpisodesAsync(EmbyJellyfinClient client, string seriesId, BaseItemDto? season, CancellationToken ct)
    {
        // Rebuilds the rail from scratch; no card is marked current on a series page.
        var episodes = await MediaHomePage.SafeAsync(() => client.EpisodesAsync(seriesId, season?.Id, null, ct: ct));
        if (ct.IsCancellationRequested) return;
        _episodes.Clear();
        foreach (var episode in episodes)
            _episodes.Add(MediaEpisodeViewModel.From(episode, client, false,
                _playEpisodeCommand));
        // The rail title falls back to the generic episodes label when no season is selected.
        EpisodeRail.Title = season?.Name ?? Loc.T("Media_DetailEpisodes");
    }

    private async Task LoadMovieAsync(EmbyJellyfinClient client, BaseItemDto item, CancellationToken ct)
    {
        // A folder's sources were adopted by LoadAsync; anything else resolves
        // its own here.
        if (_mediaSources.Count == 0)
        {
            // A non-folder item resolves its own versions through PlaybackInfo, or its inline
            // sources when that has none.
            var resolved = await ResolveSourcesAsync(item, ct);
            if (resolved is not null)
                AdoptSources(resolved.Sources);
        }

        // A .strm source holds a pointer file rather than media; follow it.
        await FollowSelectedStrmPointerAsync(client, ct);
        // Track defaults come from the selected source's streams as they are now; the unawaited
        // backfill below reruns this once probed streams arrive.
        ApplyDefaultTrackSelection();

        // Stream backfill runs behind the first paint and refreshes the track
        // row and media info once it lands.
        _ = BackfillProbedStreamsAsync(client, item, ct);

        // Trailers and additional parts are fetched together; a cancellation while they load
        // leaves the page untouched.
        var trailersTask = MediaHomePage.SafeAsync(() => client.LocalTrailersAsync(item.Id, ct));
        var partsTask = MediaHomePage.SafeAsync(() => client.AdditionalPartsAsync(item.Id, ct));
        await Task.WhenAll(trailersTask, partsTask);
        if (ct.IsCancellationRequested) return;

        _trailers = trailersTask.Result;
        _parts = partsTask.Result;
        _partCards.Clear();
        if (_parts.Count > 0)
        {
            // The item itself leads the parts rail, so a movie with two extra parts shows three
            // cards.
            _partCards.Add(MediaItemViewModel.From(item, client));
            foreach (var part in _parts)
                _partCards.Add(MediaItemViewModel.From(part, client));
        }
        PartsRail.Visibility = _parts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        // An episode opened on its own also gets its season's episodes in the strip.
        if (item.IsEpisode)
            await LoadSiblingEpisodesAsync(client, item, ct);
    }

    // The strip shows the season the episode belongs to, with it marked.
    private async Task LoadSiblingEpisodesAsync(EmbyJellyfinClient client, BaseItemDto episode, CancellationToken ct)
    {
        var seriesId = episode.SeriesId;
        // An episode without a series id gets no strip.
        if (string.IsNullOrEmpty(seriesId)) return;
        var episodes = await MediaHomePage.SafeAsync(() => client.EpisodesAsync(seriesId, episode.SeasonId, ct: ct));
        // An empty season leaves the strip hidden.
        if (ct.IsCancellationRequested || episodes.Count == 0) return;
        _episodes.Clear();
        foreach (var e in episodes)
            _episodes.Add(MediaEpisodeViewModel.From(e, client, e.Id == episode.Id,
                _playEpisodeCommand));
        var current = _episodes.FirstOrDefault(e => e.IsCurrent);
        if (current != null) EpisodeRail.ScrollTo(current);
        var title = SeasonRailTitle(episode);
        SeasonTitle.Text = string.Format(Loc.T("Media_DetailMoreFrom"), title);
        EpisodeRail.Title = title;
        SeasonButton.Visibility = Visibility.Collapsed;   // an episode isn't reseasonable
        SeasonsPanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Example: SeasonName "Season 2" is used as is; with no name but ParentIndexNumber 2 the
    /// localized season-number text is formatted with 2; with neither the generic episodes label is
    /// used.
    /// </summary>
    private static string SeasonRailTitle(BaseItemDto? episode)
    {
        if (episode?.SeasonName is { Length: > 0 } name) return name;
        return episode?.ParentIndexNumber is { } season
            ? string.Format(Loc.T("Media_DetailSeasonNumber"), season)
            : Loc.T("Media_DetailEpisodes");
    }

    // ---------- chrome ----------

    private void ApplyHero()
    {
        var item = _detail;
        // Art lives on the item being shown — a series view keeps the series' own
        // art rather than the episode's still.
        Backdrop.SourceUrl = BackdropUrl(item);
        // The poster URL is passed as the backdrop's fallback image.
        Backdrop.FallbackUrl = PosterUrl(item);
        // The placeholder gradient is derived from the item Id.
        Backdrop.PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(item.Id);
        Poster.SourceUrl = PosterUrl(item);
        Poster.PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(item.Id);

        ApplyBreadcrumb(item);
        TitleText.Text = item.Name ?? "";
        ApplyTitleLogo(item);

        // Example: year 2010, a runtime text, rating PG-13 and community rating 8.76 join as "2010
        // · runtime · PG-13 · ★ 8.8" in an English culture; missing parts are skipped rather than
        // left as empty separators.
        var meta = new List<string>();
        if (item.ProductionYear is { } year) meta.Add(year.ToString());
        if (item.RuntimeText is { } runtime) meta.Add(runtime);
        if (item.OfficialRating is { Length: > 0 } rating) meta.Add(rating);
        if (item.CommunityRating is { } stars) meta.Add(string.Format(CultureInfo.CurrentCulture, "★ {0:0.0}", stars));
        MetaLine.Text = string.Join(" · ", meta);

        ApplyOverview(item);
    }

    // Show the item's logo in place of the plain title text when the server has one.
    private async void ApplyTitleLogo(BaseItemDto item)
    {
        // Reset to the text title first so a previous item's logo does not stay on screen while
        // the new one loads.
        TitleLogo.Visibility = Visibility.Collapsed;
        TitleText.Visibility = Visibility.Visible;
        // Without a client or a Logo tag the text title stays.
        if (_client is not { } client || item.LogoImageTag is not { } tag) return;
        var url = client.ImageUrl(item.Id, "Logo", tag, 640);
        if (url is null) return;
        try
        {
            var bmp = await MediaImageCache.LoadAsync(url);
            // Dropped if the shown item changed mid-load.
            if (bmp is null || !ReferenceEquals(_detail, item)) return;
            TitleLogo.Source = bmp;
            TitleLogo.Visibility = Visibility.Visible;
            TitleText.Visibility = Visibility.Collapsed;
            AutomationProperties.SetName(TitleLogo, item.Name ?? "");
        }
        catch (Exception ex)
        {
            // The text title underneath is already showing — a failed logo load
            // just leaves it. Logged rather than swallowed silently.
            App.LogException(ex);
        }
    }

    // Plays the first theme song of the item (or its series); stops the
    // previous track when there is none.
    private async Task StartThemeAudioAsync(EmbyJellyfinClient client, BaseItemDto item, CancellationToken ct)
    {
        // An episode plays its series' theme; anything without a series id uses its own.
        var target = string.IsNullOrEmpty(item.SeriesId) ? item.Id : item.SeriesId;
        List<BaseItemDto> songs;
        try
        {
            songs = await client.ThemeSongsAsync(target, ct);
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex) { App.LogException(ex); return; }
        if (ct.IsCancellationRequested) return;
        var song = songs.FirstOrDefault();
        if (song is null)
        {
            MediaThemeAudioPlayer.Instance.Stop();
            return;
        }
        var container = song.MediaSources?.FirstOrDefault()?.Container;
        // Example: container "mkv,webm" gives "mkv"; an empty or missing container falls back to
        // "mp3".
        var format = container is { Length: > 0 } ? container.Split(',')[0] : "mp3";
        var url = client.DirectAudioStreamUrl(song.Id, format);
        // With no stream URL whatever theme is already playing keeps playing.
        if (url is null or { Length: 0 }) return;
        MediaThemeAudioPlayer.Instance.Play(song.Id, url);
    }

    private void ApplyOverview(BaseItemDto item)
    {
        // The text block is collapsed (not merely empty) when the server has no
        // overview.
        var overview = item.Overview ?? "";
        Overview.Visibility = overview.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        Overview.Text = overview;
    }

    private void ApplyCast()
    {
        _cast.Clear();
        // Only actors and directors become cards; a null People list yields none.
        foreach (var person in (_detail.People ?? [])
                     .Where(p => p.Type is "Actor" or "Director"))
            _cast.Add(MediaPersonViewModel.From(person, _client, 200));
        CastRail.Visibility = _cast.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ApplyMetadata()
    {
        ApplyCast();
        MetadataPanel.Children.Clear();
        var genres = _detail.Genres ?? [];
        // Studios without a name are dropped before the chips are made.
        var studios = (_detail.Studios ?? []).Select(s => s.Name)
            .Where(n => n is { Length: > 0 }).Select(n => n!).ToList();
        var tags = _detail.DisplayTags;
        var links = MediaVideoLabels.ProviderLinks(_detail.ProviderIds, _detail.Type);

        if (genres.Count > 0)
            MetadataPanel.Children.Add(ChipSection("Media_DetailGenres", genres, MediaFilterKind.Genre));
        if (studios.Count > 0)
            MetadataPanel.Children.Add(ChipSection("Media_DetailStudios", studios, MediaFilterKind.Studio));
        if (tags.Count > 0)
            MetadataPanel.Children.Add(ChipSection("Media_DetailTags", tags, MediaFilterKind.Tag));
        if (links.Count > 0)
            MetadataPanel.Children.Add(LinkSection(links));

        // The panel collapses when no section was added.
        MetadataPanel.Visibility = MetadataPanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private FrameworkElement ChipSection(string labelKey, IReadOnlyList<string> values, MediaFilterKind kind)
    {
        var section = new StackPanel { Spacing = 6 };
        section.Children.Add(new TextBlock
        {
            Text = Loc.T(labelKey),
            Style = (Style)Application.Current.Resources["MediaCGroupLabelStyle"]
        });
        var row = new ChipWrapPanel { Gap = 8 };
        foreach (var value in values)
        {
            var chip = new Button { Content = value, Style = (Style)Application.Current.Resources["MediaCMetaChipStyle"] };
            AutomationProperties.SetName(chip, string.Format(Loc.T("Media_DetailChipAction"), value));
            // Server is read at click time; the chip opens the library filtered by this value and
            // kind.
            chip.Click += (_, _) =>
            {
                if (Server is not { } server) return;
                MediaNav.Navigate(typeof(MediaFilteredLibraryPage), new MediaFilterArg(server, kind, value));
            };
            row.Children.Add(chip);
        }
        section.Children.Add(row);
        return section;
    }

    private FrameworkElement LinkSection(List<(string Label, string Url)> providers)
    {
        var section = new StackPanel { Spacing = 6 };
        section.Children.Add(new TextBlock
        {
            Text = Loc.T("Media_DetailLinks"),
            Style = (Style)Application.Current.Resources["MediaCGroupLabelStyle"]
        });
        var row = new ChipWrapPanel { Gap = 8 };
        foreach (var (label, url) in providers)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            content.Children.Add(new TextBlock { Text = label });
            content.Children.Add(new FontIcon { Glyph = "\uE8A7", FontSize = 11 });
            var chip = new Button { Content = content, Style = (Style)Application.Current.Resources["MediaCMetaChipStyle"] };
            AutomationProperties.SetName(chip, string.Format(Loc.T("Media_DetailOpenIn"), label));
            chip.Click += (_, _) =>
            {
                // Shell execution opens the link with the system's default handler; failures are
                // logged and the page stays.
                try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
                catch (Exception ex) { App.LogException(ex); }
            };
            row.Children.Add(chip);
        }
        section.Children.Add(row);
        return section;
    }

}
