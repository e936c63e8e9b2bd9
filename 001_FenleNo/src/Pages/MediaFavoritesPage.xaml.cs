/*
 * Builds a server's favourites overview: a people rail on top and one rail per item type below,
 * each with a See all button leading to MediaFavoritesListPage. OnNavigatedTo stores the server,
 * gets a client from the shared session and calls LoadAsync, which a matching refresh event also
 * triggers. LoadAsync cancels any earlier load through _cts, fetches items and people together,
 * and rebuilds the type rails from scratch. Invoking an item opens it through the router; invoking
 * a person opens the actor page.
 */
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNo.Pages;

/// <summary>Account-wide favourites for one server: the favourited people
/// on top, then a rail per item type in a fixed order, other types last.</summary>
public sealed partial class MediaFavoritesPage : Page, IMediaServerPage
{
    private readonly MediaClientSession _session;
    private EmbyJellyfinClient? _client;
    private CancellationTokenSource? _cts;
    private readonly ObservableCollection<MediaPersonViewModel> _people = new();

    /// <summary>Section order of the type rails.</summary>
    private static readonly string[] TypeOrder =
    {
        "Movie", "Series", "Episode", "Season", "BoxSet", "MusicAlbum", "MusicArtist", "Audio", "Playlist", "Video",
    };

    public MediaServer? Server { get; private set; }

    public MediaFavoritesPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        PeopleRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCPersonTemplate"];
        PeopleRail.ItemsSource = _people;
        PeopleRail.Title = Loc.T("Media_SearchPeople");
        EmptyText.Text = Loc.T("Media_FavoritesEmpty");
        MediaNav.RefreshRequested += OnRefreshRequested;
        Unloaded += (_, _) =>
        {
            MediaNav.RefreshRequested -= OnRefreshRequested;
            _cts?.Cancel();
        };
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is not MediaServerArg arg) { return; }
        Server = arg.Server;
        MediaNav.SetTitle(Loc.T("Media_SectionFavorites"));
        _client = _session.Client(Server);
        await LoadAsync();
    }

    private void OnRefreshRequested(object? sender, string serverId)
    {
        if (Server is null || !MediaNav.RefreshApplies(serverId, Server.Id)) { return; }
        DispatcherQueue.TryEnqueue(async () => await LoadAsync());
    }

    private async Task LoadAsync()
    {
        var client = _client;
        // Captured locally so the rest of the load and the See all lambdas keep the server and
        // client this load started with.
        var server = Server;
        if (client is null || server is null) { return; }
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        ContentScroller.Visibility = Visibility.Collapsed;
        EmptyText.Visibility = Visibility.Collapsed;
        try
        {
            // The server returns the account's favourites across all
            // libraries in one call; group them by type for the rails.
            var itemsTask = MediaHomePage.SafeAsync(() => client.FavoritesAsync(null, 300, ct));
            // The people request starts before anything is awaited, so both requests run
            // concurrently; items are capped at 300 and people at 100.
            var peopleTask = MediaHomePage.SafeAsync(() => client.FavoritePeopleAsync(100, ct));
            await Task.WhenAll(itemsTask, peopleTask);
            // Cancelled by a newer load or by unloading; returning leaves the previous rails
            // untouched.
            if (ct.IsCancellationRequested) { return; }

            _people.Clear();
            foreach (var p in peopleTask.Result)
            {
                _people.Add(MediaPersonViewModel.From(p, client, 240));
            }
            PeopleRail.Visibility = _people.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Rails are rebuilt on every load, so a refresh replaces them rather than appending.
            TypeRails.Children.Clear();
            // Items with no Type are grouped under "Other"; each key maps to its items in the
            // order the server returned them.
            var byType = itemsTask.Result.GroupBy(i => i.Type ?? "Other").ToDictionary(g => g.Key, g => g.ToList());
            // For groups Audio, Movie, Photo and Folder the rails come out as Movie, Audio,
            // Folder, Photo: listed types first in TypeOrder order, then the rest sorted
            // ordinally.
            foreach (var type in TypeOrder.Where(byType.ContainsKey)
                         .Concat(byType.Keys.Where(k => !TypeOrder.Contains(k)).OrderBy(k => k, StringComparer.Ordinal)))
            {
                var title = TypeTitle(type);
                var rail = new MediaRail
                {
                    Title = title,
                    ShowSeeAll = true,
                    ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCPosterTemplate"],
                    ItemsSource = new ObservableCollection<MediaItemViewModel>(
                        byType[type].Select(i => MediaItemViewModel.From(i, client))),
                };
                rail.ItemInvoked += Item_Invoked;
                // The lambda captures this iteration's type and title, so each rail's See all
                // opens the list page for its own type.
                rail.SeeAllInvoked += (_, _) => MediaNav.Navigate(typeof(MediaFavoritesListPage),
                    new MediaFavoritesListArg(server, type, title));
                TypeRails.Children.Add(rail);
            }

            // The content scroller appears if either the people rail or any type rail has entries;
            // otherwise only the empty text is shown.
            var any = _people.Count > 0 || TypeRails.Children.Count > 0;
            ContentScroller.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
            EmptyText.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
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

    /// <summary>
    /// Maps a type key to its localized rail title; keys without a case, such as "Video" or
    /// "Other", are shown as the raw key.
    /// </summary>
    private static string TypeTitle(string type) => type switch
    {
        "Movie" => Loc.T("Media_FavTypeMovies"),
        "Series" => Loc.T("Media_FavTypeShows"),
        "Episode" => Loc.T("Media_FavTypeEpisodes"),
        "Season" => Loc.T("Media_FavTypeSeasons"),
        "BoxSet" => Loc.T("Media_FavTypeCollections"),
        "MusicAlbum" => Loc.T("Media_FavTypeAlbums"),
        "MusicArtist" => Loc.T("Media_FavTypeArtists"),
        "Audio" => Loc.T("Media_FavTypeSongs"),
        "Playlist" => Loc.T("Media_FavTypePlaylists"),
        _ => type,
    };

    private async void Item_Invoked(object? sender, object item)
    {
        // Rails raise items as object; anything that is not an item view-model is ignored.
        if (item is not MediaItemViewModel vm || Server is null) { return; }
        await MediaRouter.OpenItemAsync(Server, vm.Item, _session);
    }

    private void Person_Invoked(object? sender, object item)
    {
        if (item is not MediaPersonViewModel person || Server is null) { return; }
        // An empty id cannot key the actor page, so such a person is ignored.
        if (person.Id.Length == 0) { return; }
        MediaNav.Navigate(typeof(MediaActorPage), new MediaPersonArg(Server, person.Id, person.Name));
    }

    private void PeopleSeeAll_Invoked(object? sender, EventArgs e)
    {
        if (Server is not null)
        {
            // "Person" is the type value that makes the list page show its people grid instead of
            // items.
            MediaNav.Navigate(typeof(MediaFavoritesListPage),
                new MediaFavoritesListArg(Server, "Person", Loc.T("Media_SearchPeople")));
        }
    }
}
