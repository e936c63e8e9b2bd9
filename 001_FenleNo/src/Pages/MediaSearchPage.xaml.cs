/*
 * Runs an instant search over one media server as the user types, filling a people rail and a
 * poster grid from two observable collections bound in the constructor. Each text change cancels
 * the previous search's token and starts `RunSearchAsync`, which waits 300 ms and then queries
 * items and people at the same time. Results are written only if no newer keystroke cancelled it
 * in the meantime. The server client is set in `OnNavigatedTo`, and until then searches return at
 * once. `SetState` switches the prompt, loading, results and no-results views, and unloading the
 * page cancels any pending search.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>
/// The instant search page. One query box filters everything
/// as the user types: a people rail above a poster grid of movies / series / episodes.
/// Cancellable with a short debounce — each keystroke cancels the in-flight search.
/// </summary>
public sealed partial class MediaSearchPage : Page, IMediaServerPage
{
    private readonly MediaClientSession _session;
    private readonly ObservableCollection<MediaItemViewModel> _items = [];
    private readonly ObservableCollection<MediaPersonViewModel> _people = [];
    /// <summary>
    /// Stays null until a navigation passes a `MediaServerArg`, and `RunSearchAsync` does nothing
    /// while it is null.
    /// </summary>
    private EmbyJellyfinClient? _client;
    /// <summary>
    /// Token source of the latest search; each non-empty keystroke replaces it, and both a new
    /// keystroke and `Unloaded` cancel it.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MediaServer? Server { get; private set; }

    public MediaSearchPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        Items.ItemsSource = _items;
        PeopleRail.ItemTemplate = (DataTemplate)Application.Current.Resources["MediaCPersonTemplate"];
        PeopleRail.ItemsSource = _people;

        ApplyLocalization();
        Loc.I.LanguageChanged += OnLanguageChanged;
        // Unsubscribing stops language events from reaching this page after it leaves the tree,
        // and cancelling stops a search that is still pending.
        Unloaded += (_, _) =>
        {
            Loc.I.LanguageChanged -= OnLanguageChanged;
            _cts?.Cancel();
        };
    }

    private void ApplyLocalization()
    {
        var prompt = Loc.T("Media_SearchPrompt");
        QueryBox.PlaceholderText = prompt;
        AutomationProperties.SetName(QueryBox, prompt);
        PromptText.Text = prompt;
        NoResultsText.Text = Loc.T("Media_SearchNoResults");
        PeopleRail.Title = Loc.T("Media_SearchPeople");
        Items.ListName = Loc.T("Media_SectionSearch");
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
        => DispatcherQueue.TryEnqueue(ApplyLocalization);

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A navigation without a `MediaServerArg` leaves `Server` and `_client` as they were.
        if (e.Parameter is not MediaServerArg arg) return;

        Server = arg.Server;
        MediaNav.SetTitle(Loc.T("Media_SectionSearch"));
        _client = _session.Client(Server);
        FocusQueryBox();
    }

    private void FocusQueryBox()
    {
        // Before the page is loaded, focusing is deferred to `Loaded`; removing the handler before
        // adding it keeps repeated navigations from registering it twice.
        if (!IsLoaded)
        {
            Loaded -= OnLoadedFocusQueryBox;
            Loaded += OnLoadedFocusQueryBox;
            return;
        }

        DispatcherQueue.TryEnqueue(() => QueryBox.Focus(FocusState.Programmatic));
    }

    private void OnLoadedFocusQueryBox(object sender, RoutedEventArgs e)
    {
        // A one-shot handler that removes itself, so focus is taken only on the first load after
        // the request.
        Loaded -= OnLoadedFocusQueryBox;
        DispatcherQueue.TryEnqueue(() => QueryBox.Focus(FocusState.Programmatic));
    }

    // ---- search ----

    private void Query_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Cancelling first makes a search still in its delay throw, so it never contacts the
        // server or overwrites the screen.
        _cts?.Cancel();
        var term = QueryBox.Text.Trim();

        // Whitespace-only text counts as empty, for example "   " trims to length 0, and it
        // returns the page to the prompt.
        if (term.Length == 0)
        {
            _items.Clear();
            _people.Clear();
            SetState(prompt: true, loading: false, results: false, noResults: false);
            return;
        }

        _cts = new CancellationTokenSource();
        // The search runs without being awaited; `RunSearchAsync` handles its own exceptions.
        _ = RunSearchAsync(term, _cts.Token);
    }

    private async Task RunSearchAsync(string term, CancellationToken ct)
    {
        // Read into a local so the whole search uses one client even if a later navigation
        // replaces `_client`.
        var client = _client;
        if (client is null) return;

        try
        {
            // Debounce: wait out a typing burst before hitting the server. Cancelled
            // keystrokes throw here and never issue a search request.
            await Task.Delay(TimeSpan.FromMilliseconds(300), ct);

            // Keep the previous results on screen while the new search runs (instant-feel);
            // only a first search with nothing to show gets the loading ring.
            SetState(prompt: false,
                     loading: _items.Count == 0 && _people.Count == 0,
                     results: _items.Count > 0 || _people.Count > 0,
                     noResults: false);

            // Both requests start before the await, so they run at the same time, with limits of
            // 50 items and 20 people.
            var itemsTask = MediaHomePage.SafeAsync(() => client.SearchAsync(term, limit: 50, ct));
            var peopleTask = MediaHomePage.SafeAsync(() => client.SearchPeopleAsync(term, limit: 20, ct));
            await Task.WhenAll(itemsTask, peopleTask);
            // Checked again after the network round trip, so results for an old term cannot
            // overwrite those of a newer keystroke.
            ct.ThrowIfCancellationRequested();

            // The collections are cleared only now, so the previous results stay visible until the
            // new ones are ready.
            _items.Clear();
            foreach (var dto in itemsTask.Result)
                _items.Add(MediaItemViewModel.From(dto, client));

            _people.Clear();
            foreach (var dto in peopleTask.Result)
                _people.Add(MediaPersonViewModel.From(dto, client));
            // With no people matched, the rail collapses, so the grid does not sit under an empty
            // header.
            PeopleRail.Visibility = _people.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Either list is enough: 0 items and 3 people still shows results.
            var any = _items.Count > 0 || _people.Count > 0;
            SetState(prompt: false, loading: false, results: any, noResults: !any);
        }
        catch (OperationCanceledException) { /* superseded by a newer keystroke */ }
        catch (Exception ex)
        {
            // Any other failure is logged and shown as no results, not as a stuck loading ring.
            App.LogException(ex);
            SetState(prompt: false, loading: false, results: false, noResults: true);
        }
    }

    /// <summary>
    /// Each flag sets one view by itself; callers pass the combination for the state they want.
    /// </summary>
    private void SetState(bool prompt, bool loading, bool results, bool noResults)
    {
        PromptPanel.Visibility = prompt ? Visibility.Visible : Visibility.Collapsed;
        LoadingRing.IsActive = loading;
        LoadingRing.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        Results.Visibility = results ? Visibility.Visible : Visibility.Collapsed;
        NoResultsText.Visibility = noResults ? Visibility.Visible : Visibility.Collapsed;
    }

    // ---- play / navigate ----

    private async void Items_ItemInvoked(object? sender, MediaItemViewModel item)
    {
        if (Server is not { } s) return;
        await MediaRouter.OpenItemAsync(s, item.Item, _session);
    }

    private void Person_Invoked(object? sender, object item)
    {
        if (item is not MediaPersonViewModel p || Server is not { } s || p.Id.Length == 0) return;
        MediaNav.Navigate(typeof(MediaActorPage), new MediaPersonArg(s, p.Id, p.Name));
    }
}
