/*
 * Hosts the media section. On navigation it registers its inner frame as the shared MediaNav host
 * and refreshes the Pro feature gate when needed, then shows either an upgrade gate or a shell
 * whose frame opens the default server's home or the add-server page. Session revision changes
 * move the frame between the add-server page and a server home, and MediaNav title and navigation
 * events keep the section bar in sync through the dispatcher queue. MediaRouter decides whether an
 * item opens as a browsable library or a detail page.
 */
using System;
using System.Threading.Tasks;
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

public sealed partial class MediaPage : Microsoft.UI.Xaml.Controls.Page {
    private readonly MediaClientSession _session;
    private readonly GrpcClientService _grpc;

    public MediaPage() {
        this.InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        ApplyLocalization();

        Loc.I.LanguageChanged += OnLanguageChanged;
        MediaNav.TitleChanged += OnTitleChanged;
        MediaNav.Navigated += OnNavStateChanged;
        _session.PropertyChanged += OnSessionChanged;
        // The frame's own Navigated event and MediaNav.Navigated both refresh the back button, so
        // CanGoBack is re-read after either one fires.
        MediaFrame.Navigated += (_, _) => OnNavStateChanged(null, EventArgs.Empty);
        Unloaded += (_, _) => {
            Loc.I.LanguageChanged -= OnLanguageChanged;
            MediaNav.TitleChanged -= OnTitleChanged;
            MediaNav.Navigated -= OnNavStateChanged;
            _session.PropertyChanged -= OnSessionChanged;
            // The shared host is cleared only while it still points at this page's frame, so a
            // frame registered later by another page stays connected.
            if (ReferenceEquals(MediaNav.Host, MediaFrame)) MediaNav.Host = null;
        };
    }

    private void ApplyLocalization() {
        GateTitle.Text = Loc.T("Media_GateTitle");
        GateBody.Text = Loc.T("Media_GateBody");
        UpgradeText.Text = Loc.T("Media_GateUpgrade");
    }

    /// <summary>
    /// TryEnqueue runs the update on this page's dispatcher queue rather than on the thread that
    /// raised the event.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(ApplyLocalization);

    protected override async void OnNavigatedTo(NavigationEventArgs e) {
        base.OnNavigatedTo(e);
        MediaNav.Host = MediaFrame;
        // A cached Pro result skips the call, but an unknown or non-Pro result is checked again on
        // every visit, so an upgrade made elsewhere shows up on return.
        if (!ProFeatureGate.Shared.IsKnown || !ProFeatureGate.Shared.IsProEnabled) {
            await ProFeatureGate.Shared.RefreshAsync(_grpc);
        }
        ApplyState();
    }

    private void ApplyState() {
        // The checking ring is hidden once the gate result is in, whichever panel is then shown.
        CheckingRing.IsActive = false;
        CheckingRing.Visibility = Visibility.Collapsed;
        if (!ProFeatureGate.Shared.IsProEnabled) {
            GatePanel.Visibility = Visibility.Visible;
            ShellPanel.Visibility = Visibility.Collapsed;
            return;
        }
        GatePanel.Visibility = Visibility.Collapsed;
        ShellPanel.Visibility = Visibility.Visible;
        // Coming back to the page keeps whatever the frame was showing instead of resetting it to
        // the server home.
        if (MediaFrame.Content is not null) return;  // keep current page

        // With no default server, the frame starts on the add-server page instead.
        var def = _session.DefaultServer;
        if (def is not null) OpenHome(def);
        else MediaNav.Navigate(typeof(MediaAddServerPage), null);
    }

    private void OnSessionChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        // Only Revision changes trigger navigation; other property changes are ignored.
        if (e.PropertyName != nameof(MediaClientSession.Revision)) return;
        DispatcherQueue.TryEnqueue(() => {
            // While the upgrade gate is visible, the hidden shell frame is left alone.
            if (GatePanel.Visibility == Visibility.Visible) return;
            // Only leave the add-server page when a server actually exists.
            if (MediaFrame.Content is MediaAddServerPage && _session.DefaultServer is { } def) {
                // Clearing the back stack first stops Back from returning to the add-server page
                // once a server exists.
                MediaNav.ClearBackStack();
                OpenHome(def);
            } else if (MediaFrame.Content is not null && _session.Servers.Count == 0) {
                // All servers removed while browsing: fall back to the add-server page.
                MediaNav.ClearBackStack();
                MediaNav.Navigate(typeof(MediaAddServerPage), null);
            }
        });
    }

    private void OpenHome(MediaServer server) =>
        MediaNav.Navigate(typeof(MediaHomePage), new MediaServerArg(server));

    private void OnTitleChanged(object? sender, string title) =>
        DispatcherQueue.TryEnqueue(() => SectionBar.Title = title);

    private void OnNavStateChanged(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(() => SectionBar.CanGoBack = MediaFrame.CanGoBack);

    private void SectionBar_BackInvoked(object? sender, EventArgs e) => MediaNav.GoBack();

    /// <summary>
    /// When CurrentServer yields null, every action is ignored, including Settings, even though it
    /// needs no server.
    /// </summary>
    private void SectionBar_ActionInvoked(object? sender, MediaSectionAction action) {
        var server = CurrentServer();
        if (server is null) return;
        switch (action) {
            case MediaSectionAction.Home:
                MediaNav.Navigate(typeof(MediaHomePage), new MediaServerArg(server));
                break;
            case MediaSectionAction.Refresh:
                // Refresh passes only the server id, and MediaNav.RequestRefresh is left to
                // deliver it.
                MediaNav.RequestRefresh(server.Id);
                break;
            case MediaSectionAction.Search:
                MediaNav.Navigate(typeof(MediaSearchPage), new MediaServerArg(server));
                break;
            case MediaSectionAction.Favorites:
                MediaNav.Navigate(typeof(MediaFavoritesPage), new MediaServerArg(server));
                break;
            case MediaSectionAction.History:
                MediaNav.Navigate(typeof(MediaHistoryPage), new MediaServerArg(server));
                break;
            case MediaSectionAction.Settings:
                MediaNav.Navigate(typeof(MediaServersPage), null);
                break;
        }
    }

    /// <summary>
    /// Uses the server of the page in the frame when that page implements IMediaServerPage and
    /// reports one; otherwise it falls back to the session's default server.
    /// </summary>
    private MediaServer? CurrentServer() =>
        (MediaFrame.Content as IMediaServerPage)?.Server ?? _session.DefaultServer;

    private void Upgrade_Click(object sender, RoutedEventArgs e) {
        var state = App.Services.GetRequiredService<AppState>();
        // The tab is set before NavigateTo so it is already in place when Settings opens.
        state.SettingsInitialTab = "Account";
        state.NavigateTo("Settings");
    }
}

/// <summary>Routes a media item to the right page by kind.</summary>
public static class MediaRouter {
    public static async Task OpenItemAsync(MediaServer server, BaseItemDto item,
        MediaClientSession session, FolderTree? folderTree = null) {
        // A null BrowseRouteDecision means the item itself doesn't settle the route, so the
        // children are looked up on the server.
        var browse = item.BrowseRouteDecision ?? await ResolveAmbiguousFolderAsync(server, item, session);
        if (browse)
            MediaNav.Navigate(typeof(MediaLibraryPage), new MediaLibraryArg(server, item, folderTree));
        else
            MediaNav.Navigate(typeof(MediaDetailPage), new MediaItemArg(server, item));
    }

    // Lists up to two children: a single playable non-folder child opens
    // the Detail route, anything else browses. Any failure keeps the Detail route.
    private static async Task<bool> ResolveAmbiguousFolderAsync(MediaServer server, BaseItemDto item,
        MediaClientSession session) {
        var client = session.Client(server);
        // Without a client for this server, the Detail route is used.
        if (client is null) return false;
        try {
            // Start 0 and limit 2 are enough to tell exactly one child apart from more than one.
            var children = (await client.ItemsAsync(item.Id, null, false, "SortName", "Ascending", 0, 2,
                null, null, null, null, null, null, null, null, null, null, null, null, null, false)).Items ?? [];
            // For example, a single non-folder "Episode" child gives false (Detail), while zero
            // children, two children, or one folder child give true (browse).
            return children.Count != 1 || children[0].IsFolder == true
                   || children[0].Type is not ("Movie" or "Video" or "Episode");
        } catch { return false; }
    }
}
