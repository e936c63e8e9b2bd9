/*
 * Shows one person from a media server: portrait, name, an optional biography, a favourite toggle
 * and a sortable filmography. OnNavigatedTo takes a MediaPersonArg, stores the server and person,
 * gets a client from the shared session and calls LoadAsync. LoadAsync fetches the person's
 * details and then calls ReloadFilmsAsync to fill the list. Sort, direction and view mode come
 * from ActorPrefsStore in the constructor and are saved whenever the toolbar changes them. Refresh
 * events from MediaNav reload the page only when they apply to its server.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>
/// Esplora della persona — regista, attore, sceneggiatore. Intestazione con ritratto,
/// nome e biografia espandibile, poi la filmografia con bacchette condivise.
/// </summary>
public sealed partial class MediaActorPage : Page, IMediaServerPage
{
    /// <summary>
    /// The session hands out one client per server; OnNavigatedTo asks it for the client to use.
    /// </summary>
    private readonly MediaClientSession _session;
    private readonly ObservableCollection<MediaItemViewModel> _films = new();
    private EmbyJellyfinClient? _client;
    private BaseItemDto? _person;
    private string _personId = "";
    private string _personName = "";

    private LibrarySort _sort;
    private bool _ascending;
    private bool _isFavorite;

    public MediaServer? Server { get; private set; }

    /// <summary>
    /// Only LoadAsync replaces this source, and it cancels the previous one first. Unloaded also
    /// cancels it.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MediaActorPage()
    {
        this.InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        Films.ItemsSource = _films;

        // Ordinamento e vista della filmografia si ricordano da soli, al solito modo.
        ActorFilmographyPrefs prefs = ActorPrefsStore.Load();
        _sort = prefs.Sort;
        _ascending = prefs.Ascending;
        Films.ViewMode = prefs.ViewMode;
        Toolbar.SetViewMode(prefs.ViewMode);
        Toolbar.SetFilter(false, 0);

        RoleLabel.Text = Loc.T("Media_ActorLabel");
        EmptyText.Text = Loc.T("Media_ActorNoFilms");

        MediaNav.RefreshRequested += OnRefreshRequested;
        // Unsubscribing stops refresh events from reaching the page after it unloads. Cancelling
        // ends any load still in progress.
        Unloaded += (_, _) =>
        {
            MediaNav.RefreshRequested -= OnRefreshRequested;
            _cts?.Cancel();
        };
    }

    protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter leaves the page without a title, a client or data.
        if (e.Parameter is not MediaPersonArg arg) return;
        Server = arg.Server;
        _personId = arg.PersonId;
        _personName = arg.PersonName;
        NameText.Text = _personName;
        Films.ListName = _personName;
        MediaNav.SetTitle(_personName);
        _client = _session.Client(Server);
        // Without a client no request is made, and the page stays in its initial state.
        if (_client is null) return;
        await LoadAsync();
    }

    private void OnRefreshRequested(object? sender, string serverId)
    {
        // Il server può cambiare mentre non si è su questa pagina — neanche aprire una sessione già morta.
        if (Server is null || !MediaNav.RefreshApplies(serverId, Server.Id)) return;
        // The load is queued on the page's dispatcher, so it updates the controls from that queue.
        DispatcherQueue.TryEnqueue(async () => await LoadAsync());
    }

    // ---- Caricamento ------------------------------------------------------

    private async Task LoadAsync()
    {
        // Takes a local copy so this run keeps the same client even if _client changes while it
        // awaits.
        EmbyJellyfinClient? client = _client;
        if (client is null) return;

        // Cancelling the earlier load makes it stop at its cancellation checks. Otherwise it could
        // overwrite the newer results.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        CancellationToken ct = _cts.Token;

        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        ContentScroller.Visibility = Visibility.Collapsed;

        try
        {
            // A failed detail fetch is tolerated and leaves _person null. The page still shows the
            // name from the argument, a placeholder portrait and a hidden biography, and the films
            // still load. Cancellation is rethrown to the outer catch so it ends quietly.
            try
            {
                _person = await client.ItemDetailAsync(_personId, ct);
            }
            catch (OperationCanceledException) { throw; }
            catch { _person = null; }
            if (ct.IsCancellationRequested) return;

            _isFavorite = _person?.UserData?.IsFavorite == true;
            ApplyFavorite();

            Portrait.SourceUrl = client.ImageUrl(_personId, "Primary", _person?.PrimaryImageTag, 640);
            Portrait.PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(_personId);

            string bio = _person?.Overview ?? "";
            Biography.Text = bio;
            // An empty or missing overview hides the biography block entirely.
            Biography.Visibility = bio.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            await ReloadFilmsAsync(ct);

            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
            ContentScroller.Visibility = Visibility.Visible;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Mostra ciò che si ha (probabilmente niente), la schermata non resta in attesa per sempre.
            App.LogException(ex);
            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
            ContentScroller.Visibility = Visibility.Visible;
        }
    }

    private async Task ReloadFilmsAsync(CancellationToken ct = default)
    {
        EmbyJellyfinClient? client = _client;
        if (client is null) return;

        List<BaseItemDto> items = await MediaHomePage.SafeAsync(
            () => client.PersonItemsAsync(_personId, _sort.SortBy(),
                _ascending ? "Ascending" : "Descending", ct: ct));
        // Sort reloads pass the default token, so this check only stops reloads started by
        // LoadAsync.
        if (ct.IsCancellationRequested) return;

        // The collection is cleared and refilled in place because Films.ItemsSource was bound to
        // this instance in the constructor.
        _films.Clear();
        foreach (BaseItemDto item in items)
            _films.Add(MediaItemViewModel.From(item, client));

        Toolbar.SetCount(_films.Count);
        Toolbar.SetSort(_sort, _ascending);
        EmptyText.Visibility = _films.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // ---- I preferiti della persona ----------------------------------------

    private void ApplyFavorite()
    {
        // The favourite state selects the glyph, the brush and the tooltip/automation name
        // together, so they always agree.
        FavoriteIcon.Glyph = _isFavorite ? "\uE735" : "\uE734";
        FavoriteIcon.Foreground = (Brush)Application.Current.Resources[
            _isFavorite ? "MediaCWarnBrush" : "MediaCTextHiBrush"];
        string tip = Loc.T(_isFavorite ? "Media_DetailFavorited" : "Media_DetailFavorite");
        AutomationProperties.SetName(FavoriteButton, tip);
        ToolTipService.SetToolTip(FavoriteButton, tip);
    }

    /// <summary>
    /// The update is optimistic. For example, if _isFavorite is false, the icon shows true at once.
    /// If SetFavoriteAsync throws, the state goes back to false and the error is logged.
    /// </summary>
    private async void Favorite_Click(object sender, RoutedEventArgs e)
    {
        EmbyJellyfinClient? client = _client;
        if (client is null) return;

        bool next = !_isFavorite;
        _isFavorite = next;
        ApplyFavorite();   // dà subito la risposta all'occhio, poi conferma il server
        try
        {
            await client.SetFavoriteAsync(_personId, next);
        }
        catch (Exception ex)
        {
            _isFavorite = !next;
            ApplyFavorite();
            App.LogException(ex);
        }
    }

    // ---- Toolbar condivisa ------------------------------------------------

    private void Toolbar_ViewModeChanged(object? sender, LibraryViewMode mode)
    {
        Films.ViewMode = mode;
        SavePrefs();
    }

    private async void Toolbar_SortInvoked(object? sender, EventArgs e)
    {
        // The current sort is listed as checked, with a trailing glyph that depends on its
        // direction. Other sorts get no glyph.
        var options = LibrarySortExtensions.All
            .Select(sort => new Dialogs.MediaSelectionOption
            {
                Label = sort.Label(),
                IsChecked = sort == _sort,
                TrailingGlyph = sort == _sort ? (_ascending ? "\uE74A" : "\uE74B") : ""
            }).ToList();
        // The dialog opens with the current sort preselected by its index in
        // LibrarySortExtensions.All. A null result means nothing was picked.
        int? idx = await Dialogs.MediaSelectionDialog.PickAsync(
            XamlRoot, Loc.T("Media_LibrarySort"), options, Array.IndexOf(LibrarySortExtensions.All, _sort));
        if (idx is null) return;
        LibrarySort chosen = LibrarySortExtensions.All[idx.Value];
        // Choosing the current sort again while ascending switches to descending. Choosing a
        // different sort starts at that sort's own default direction.
        if (chosen == _sort) _ascending = !_ascending;   // secondo click sullo stesso sinonimo inverte
        else
        {
            _sort = chosen;
            _ascending = chosen.DefaultAscending();
        }
        // The preferences are saved before reloading, so the choice persists even if the reload
        // fails.
        SavePrefs();
        await ReloadFilmsAsync();
    }

    /// <summary>
    /// All three settings are written together, so any change saves the others' current values too.
    /// </summary>
    private void SavePrefs() => ActorPrefsStore.Save(new ActorFilmographyPrefs
    {
        Sort = _sort,
        Ascending = _ascending,
        ViewMode = Films.ViewMode
    });

    // ---- Apre il film -----------------------------------------------------

    private async void Films_ItemInvoked(object? sender, MediaItemViewModel item)
    {
        // Server stays null until a valid MediaPersonArg arrives, and without it no item is
        // opened.
        MediaServer? server = Server;
        if (server is null) return;
        await MediaRouter.OpenItemAsync(server, item.Item, _session);
    }
}
