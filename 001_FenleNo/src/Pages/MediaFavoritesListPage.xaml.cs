/*
 * Shows every favourite of one type on one server as a full page: a grid of people when the type
 * is "Person", otherwise an item list. OnNavigatedTo takes the server, type and title from its
 * argument, gets a client from the shared session and calls LoadAsync, which a refresh event for
 * the same server also triggers. Each load cancels the previous one through _cts, and Unloaded
 * cancels the last one and drops the refresh subscription. Clicking an item opens it through the
 * router; clicking a person opens the actor page.
 */
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNo.Pages;

/// <summary>Full-page list for one favourite type on a server. Reached from
/// the "See all" button of the favourites rails.</summary>
public sealed partial class MediaFavoritesListPage : Page, IMediaServerPage
{
    private readonly MediaClientSession _session;
    private EmbyJellyfinClient? _client;
    /// <summary>
    /// Token source of the current load, replaced on every LoadAsync so only the newest load may
    /// write to the collections.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Bound once in the constructor; each load clears and refills these rather than replacing
    /// them.
    /// </summary>
    private readonly ObservableCollection<MediaItemViewModel> _items = new();
    private readonly ObservableCollection<MediaPersonViewModel> _people = new();

    public MediaServer? Server { get; private set; }
    /// <summary>
    /// Set from the navigation argument; "Person" selects the people grid, any other value is
    /// passed to FavoritesAsync as the item type.
    /// </summary>
    private string _type = "";

    public MediaFavoritesListPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        Items.ItemsSource = _items;
        PeopleGrid.ItemsSource = _people;
        EmptyText.Text = Loc.T("Media_FavoritesEmpty");
        PeopleScroller.SizeChanged += (_, _) => MediaTileGrid.Centre(PeopleGrid,
            PeopleScroller.ActualWidth, MediaTileGrid.TileWidth("MediaCPersonWidth"));
        MediaNav.RefreshRequested += OnRefreshRequested;
        // Unsubscribing here stops an unloaded page from reloading on later refreshes, and
        // cancelling stops any load still in flight.
        Unloaded += (_, _) =>
        {
            MediaNav.RefreshRequested -= OnRefreshRequested;
            _cts?.Cancel();
        };
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter leaves _client null, so LoadAsync and refreshes do nothing.
        if (e.Parameter is not MediaFavoritesListArg arg) { return; }
        Server = arg.Server;
        _type = arg.Type;
        MediaNav.SetTitle(arg.Title);
        Items.ListName = arg.Title;
        AutomationProperties.SetName(PeopleGrid, arg.Title);
        _client = _session.Client(Server);
        await LoadAsync();
    }

    private void OnRefreshRequested(object? sender, string serverId)
    {
        if (Server is null || !MediaNav.RefreshApplies(serverId, Server.Id)) { return; }
        // The reload is queued on the page's dispatcher because LoadAsync updates controls.
        DispatcherQueue.TryEnqueue(async () => await LoadAsync());
    }

    private async Task LoadAsync()
    {
        // Copied locally so the whole load uses one client even if _client changes meanwhile.
        var client = _client;
        if (client is null) { return; }
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        // All content views start hidden; a completed load shows exactly one, while a cancelled or
        // failed load shows none.
        ItemsScroller.Visibility = Visibility.Collapsed;
        PeopleScroller.Visibility = Visibility.Collapsed;
        EmptyText.Visibility = Visibility.Collapsed;
        try
        {
            var isPeople = _type == "Person";
            if (isPeople)
            {
                var people = await MediaHomePage.SafeAsync(
                    () => client.FavoritePeopleAsync(300, ct));
                // A newer load or unload cancelled this token during the await; returning keeps
                // stale results out of the shared collections.
                if (ct.IsCancellationRequested) { return; }
                _people.Clear();
                foreach (var p in people)
                {
                    _people.Add(MediaPersonViewModel.From(p, client, 240));
                }
            }
            else
            {
                var items = await MediaHomePage.SafeAsync(() => client.FavoritesAsync(_type, 300, ct));
                if (ct.IsCancellationRequested) { return; }
                _items.Clear();
                foreach (var it in items)
                {
                    _items.Add(MediaItemViewModel.From(it, client));
                }
            }
            if ((isPeople ? _people.Count : _items.Count) == 0)
            {
                EmptyText.Visibility = Visibility.Visible;
            }
            else if (isPeople)
            {
                PeopleScroller.Visibility = Visibility.Visible;
            }
            else
            {
                ItemsScroller.Visibility = Visibility.Visible;
            }
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private async void Items_ItemInvoked(object? sender, MediaItemViewModel item)
    {
        if (Server is null) { return; }
        await MediaRouter.OpenItemAsync(Server, item.Item, _session);
    }

    /// <summary>Person tile: the Actor page keyed by the person id.</summary>
    private void People_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not MediaPersonViewModel person || Server is null) { return; }
        // The actor page is keyed by id, so a person without one is not opened.
        if (person.Id.Length == 0) { return; }
        MediaNav.Navigate(typeof(MediaActorPage), new MediaPersonArg(Server, person.Id, person.Name));
    }
}
