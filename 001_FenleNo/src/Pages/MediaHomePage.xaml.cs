/*
 * Loads a media server's home screen once navigation supplies a MediaServerArg. LoadAsync cancels
 * any earlier load and fetches user views, resume items and next-up items concurrently. It refills
 * the three collections the fixed rails show, picks a hero item, reveals the content, and only
 * then builds one extra rail per library from further concurrent fetches. Every fetch goes through
 * SafeAsync, so one failing request only empties its own rail, while cancellation ends the load
 * silently. Language changes re-apply text, refresh requests rerun LoadAsync, and Unloaded
 * detaches both and cancels.
 */
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Grpc.Net.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNo.Pages;

/// <summary>
/// Emby/Jellyfin landing page: featured hero + "Continue Watching" +
/// "Next Up" + one "Latest in {library}" rail per library, all loaded
/// concurrently via the <see cref="EmbyJellyfinClient"/>.
/// </summary>
public sealed partial class MediaHomePage : Page, IMediaServerPage
{
    /// <summary>
    /// Shared session that hands out a client per server and records the last visited server.
    /// </summary>
    private readonly MediaClientSession _session;
    /// <summary>
    /// The fixed rails are bound to these collections once in the constructor. Fill refills them in
    /// place on each load, so ItemsSource never needs reassigning.
    /// </summary>
    private readonly ObservableCollection<MediaLibraryCardViewModel> _libraries = new();
    private readonly ObservableCollection<MediaItemViewModel> _resume = new();
    private readonly ObservableCollection<MediaItemViewModel> _nextUp = new();

    /// <summary>
    /// Client from the most recent load that found one; ApplyHero builds image URLs from it.
    /// </summary>
    private EmbyJellyfinClient? _client;
    private BaseItemDto? _featured;
    /// <summary>
    /// Supplies the token for the current load. LoadAsync cancels the previous source before
    /// replacing it, and Unloaded cancels it.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <inheritdoc />
    public MediaServer Server { get; private set; } = null!;

    /// <summary>
    /// Server stays null until OnNavigatedTo receives a MediaServerArg, and each loading path
    /// checks for that first.
    /// </summary>
    public MediaHomePage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();

        LibrariesRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCLibraryTemplate"];
        LibrariesRail.ItemsSource = _libraries;
        ContinueRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCContinueTemplate"];
        ContinueRail.ItemsSource = _resume;
        NextUpRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCPosterTemplate"];
        NextUpRail.ItemsSource = _nextUp;

        ApplyLocalization();
        Loc.I.LanguageChanged += OnLanguageChanged;
        MediaNav.RefreshRequested += OnRefreshRequested;
        // Detaching here stops language and refresh events from reaching the page after it is
        // unloaded. Cancelling makes an in-flight LoadAsync discard its results.
        Unloaded += (_, _) =>
        {
            Loc.I.LanguageChanged -= OnLanguageChanged;
            MediaNav.RefreshRequested -= OnRefreshRequested;
            _cts?.Cancel();
        };
    }

    private void ApplyLocalization()
    {
        FeaturedLabel.Text = Loc.T("Media_Featured");
        HeroButtonText.Text = Loc.T("Media_ActionDetails");
        EmptyText.Text = Loc.T("Media_HomeEmpty");
        LibrariesRail.Title = Loc.T("Media_HomeLibraries");
        ContinueRail.Title = Loc.T("Media_HomeContinue");
        NextUpRail.Title = Loc.T("Media_HomeNextUp");
    }

    /// <summary>
    /// Marshals to the page's DispatcherQueue before touching TextBlocks, so the event may arrive
    /// on any thread.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
        => DispatcherQueue.TryEnqueue(ApplyLocalization);

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter leaves Server unset, and nothing loads.
        if (e.Parameter is not MediaServerArg arg) return;
        Server = arg.Server;
        MediaNav.SetTitle(Server.Name);
        _session.RememberLastVisited(Server);
        await LoadAsync();
    }

    private void OnRefreshRequested(object? sender, string serverId)
    {
        // Ignores refreshes that MediaNav.RefreshApplies rejects for this server, and any that
        // arrive before a server is known.
        if (Server is null || !MediaNav.RefreshApplies(serverId, Server.Id)) return;
        DispatcherQueue.TryEnqueue(async () => await LoadAsync());
    }

    // ------------------------------------------------------------------

    private async Task LoadAsync()
    {
        // Reads Server once, so the whole load works against a single server.
        var server = Server;
        if (server is null) return;

        // Cancelling the previous token lets an older load stop at its next
        // IsCancellationRequested check, before it writes to the page.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        ShowLoading();

        var client = _session.Client(server);
        // With no client for this server, the error replaces the loading ring, and _client keeps
        // whatever an earlier load stored.
        if (client is null)
        {
            ShowError(Loc.T("Media_ErrorNotConnected"));
            return;
        }
        _client = client;

        try
        {
            // The three requests run concurrently, with resume and next-up capped at 12 items.
            // SafeAsync turns any failure other than cancellation into an empty list, so awaiting
            // WhenAll throws only on cancellation.
            var viewsTask = SafeAsync(() => client.UserViewsAsync(ct));
            var resumeTask = SafeAsync(() => client.ResumeItemsAsync(12, ct));
            var nextUpTask = SafeAsync(() => client.NextUpAsync(12, ct: ct));
            await Task.WhenAll(viewsTask, resumeTask, nextUpTask);
            // A newer LoadAsync or Unloaded may have cancelled this load while it waited;
            // returning leaves the page to that newer state.
            if (ct.IsCancellationRequested) return;

            var libraries = viewsTask.Result;
            var resume = resumeTask.Result;
            var nextUp = nextUpTask.Result;

            Fill(_libraries, libraries.Select(l => MediaLibraryCardViewModel.From(l, client)));
            Fill(_resume, resume.Select(i => MediaItemViewModel.From(i, client)));
            Fill(_nextUp, nextUp.Select(i => MediaItemViewModel.From(i, client)));

            LibrariesRail.Visibility = Vis(_libraries.Count > 0);
            ContinueRail.Visibility = Vis(_resume.Count > 0);
            NextUpRail.Visibility = Vis(_nextUp.Count > 0);

            // Picks the first resume item, else the first next-up item, else the first library.
            // For example, with no resume items and next-up [A, B] the hero shows A; with all
            // three empty it is hidden.
            _featured = resume.FirstOrDefault() ?? nextUp.FirstOrDefault() ?? libraries.FirstOrDefault();
            ApplyHero();

            // Content is revealed before the per-library rails load, so the fixed rails show while
            // the slower latest lists arrive.
            ShowContent();
            await LoadLatestRailsAsync(client, libraries, ct);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { ShowError(ex.Message); }
    }

    private async Task LoadLatestRailsAsync(
        EmbyJellyfinClient client,
        System.Collections.Generic.List<BaseItemDto> libraries,
        CancellationToken ct)
    {
        // Rails from a previous load are removed first, so a refresh does not duplicate them.
        LatestRails.Children.Clear();
        // With no libraries there are no rails; the empty text still depends on the resume and
        // next-up collections.
        if (libraries.Count == 0)
        {
            ApplyEmptyState();
            return;
        }

        // All the libraries' latest lists load concurrently; once all have
        // arrived, the rails are added in library order.
        var tasks = libraries
            .Select(library => (library, task: SafeAsync(() => client.LatestItemsAsync(library.Id, 16, ct))))
            .ToList();
        // Waits for every library, each asked for at most 16 items. SafeAsync has already turned
        // individual failures into empty lists, which the loop below skips.
        await Task.WhenAll(tasks.Select(t => t.task));
        if (ct.IsCancellationRequested) return;

        foreach (var (library, task) in tasks)
        {
            var latest = task.Result;
            // Libraries with nothing recent, including those whose request failed, get no rail.
            if (latest.Count == 0) continue;

            var rail = new MediaRail
            {
                Title = string.Format(Loc.T("Media_HomeRecentIn"), library.Name ?? ""),
                ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCPosterTemplate"],
                ItemsSource = new ObservableCollection<MediaItemViewModel>(
                    latest.Select(i => MediaItemViewModel.From(i, client))),
                ShowSeeAll = true
            };
            rail.ItemInvoked += Item_Invoked;
            // library is this iteration's own deconstructed variable, so each See All handler
            // opens the library of its own rail.
            rail.SeeAllInvoked += (_, _) => OpenLibrary(library);
            LatestRails.Children.Add(rail);
        }

        // Runs after the rails are added, because the empty text also counts LatestRails.Children.
        ApplyEmptyState();
    }

    /// <summary>
    /// Visible only when all three collections and the rail panel are empty.
    /// </summary>
    private void ApplyEmptyState()
        => EmptyText.Visibility = Vis(
            _libraries.Count == 0 && _resume.Count == 0 && _nextUp.Count == 0
            && LatestRails.Children.Count == 0);

    /// <summary>
    /// Needs both a featured item and a client; otherwise the hero is collapsed.
    /// </summary>
    private void ApplyHero()
    {
        var item = _featured;
        if (item is null || _client is null)
        {
            Hero.Visibility = Visibility.Collapsed;
            return;
        }

        HeroTitle.Text = item.Name ?? "";
        HeroYear.Text = item.ProductionYear?.ToString() ?? "";
        HeroYear.Visibility = Vis(HeroYear.Text.Length > 0);
        // Requests the backdrop with 1280 as the size argument, using the tag when the item has
        // one and null otherwise. The primary image is set as fallback, with a placeholder brush
        // computed from the item Id.
        HeroImage.SourceUrl = item.BackdropImageTag is { } bt
            ? _client.ImageUrl(item.Id, "Backdrop", bt, 1280)
            : _client.ImageUrl(item.Id, "Backdrop", null, 1280);
        HeroImage.FallbackUrl = _client.ImageUrl(item.Id, "Primary", item.PrimaryImageTag, 1280);
        HeroImage.PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(item.Id);
        AutomationProperties.SetName(HeroButton,
            string.Format(Loc.T("Media_ActionDetailsFor"), item.Name ?? ""));
        Hero.Visibility = Visibility.Visible;
    }

    private async void Hero_Click(object sender, RoutedEventArgs e)
    {
        if (_featured is { } item && Server is { } server)
            await MediaRouter.OpenItemAsync(server, item, _session);
    }

    private void Library_Invoked(object? sender, object item)
    {
        // Only library card view models open a library; other item types are ignored.
        if (item is MediaLibraryCardViewModel card) OpenLibrary(card.Library);
    }

    private void OpenLibrary(BaseItemDto library)
    {
        var server = Server;
        if (server is null) return;
        // Enter the library at page 1 from the persisted page size, rather
        // than resuming at a now-stale scroll position from a previous
        // session.
        LibraryPrefsStore.ResetPaging(server.Id, library.Id);
        MediaNav.Navigate(typeof(MediaLibraryPage),
            new MediaLibraryArg(server, library, FolderTree: null));
    }

    private async void Item_Invoked(object? sender, object item)
    {
        // Handles items invoked from every per-library rail added in LoadLatestRailsAsync; items
        // that are not MediaItemViewModel are ignored.
        if (item is MediaItemViewModel vm && Server is { } server)
            await MediaRouter.OpenItemAsync(server, vm.Item, _session);
    }

    // ------------------------------------------------------------------
    // Helpers
    // ------------------------------------------------------------------

    private void ShowLoading()
    {
        // ShowLoading, ShowContent and ShowError each set the loading ring, content scroller and
        // error text, leaving exactly one of the three visible.
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        ContentScroller.Visibility = Visibility.Collapsed;
        ErrorText.Visibility = Visibility.Collapsed;
    }

    private void ShowContent()
    {
        LoadingRing.IsActive = false;
        LoadingRing.Visibility = Visibility.Collapsed;
        ErrorText.Visibility = Visibility.Collapsed;
        ContentScroller.Visibility = Visibility.Visible;
    }

    private void ShowError(string message)
    {
        LoadingRing.IsActive = false;
        LoadingRing.Visibility = Visibility.Collapsed;
        ContentScroller.Visibility = Visibility.Collapsed;
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private static Visibility Vis(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    private static void Fill<T>(ObservableCollection<T> target, System.Collections.Generic.IEnumerable<T> items)
    {
        // Clearing and re-adding in place keeps the collection instance the rail is bound to.
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }

    /// <summary>Runs a fetch, returning an empty list (not a whole-page error)
    /// if this particular piece fails (e.g. one library's items timing out).
    /// Cancellation still propagates.</summary>
    internal static async Task<System.Collections.Generic.List<T>> SafeAsync<T>(
        Func<Task<System.Collections.Generic.List<T>>> work)
    {
        // The await sits inside the try, so both an exception thrown while starting the work and a
        // task that faults later are caught.
        try
        {
            return await work();
        }
        catch (OperationCanceledException)
        {
            // Rethrowing cancellation makes Task.WhenAll in the callers end as cancelled, which
            // LoadAsync then swallows.
            throw;
        }
        catch
        {
            // Any other exception is discarded and replaced by a fresh empty list, which callers
            // treat the same as a server that returned no items.
            return new System.Collections.Generic.List<T>();
        }
    }
}
