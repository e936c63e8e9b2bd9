/*
 * Lists the server's playback history, up to 60 items fetched in one request, and reloads it when
 * a refresh notification for the same server arrives. Each LoadAsync cancels the previous request
 * and shows the loading ring. It then refills the list and shows either the scroller or the empty
 * text. Invoking an item opens it through MediaRouter.
 */
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Collections.ObjectModel;

namespace FenleNo.Pages;

/// <summary>
/// 服务器播放历史。
/// </summary>
public sealed partial class MediaHistoryPage : Page, IMediaServerPage
{
    public MediaServer? Server { get; private set; }

    private readonly MediaClientSession _session;
    private readonly ObservableCollection<MediaItemViewModel> _items = [];

    private EmbyJellyfinClient? _client;
    private System.Threading.CancellationTokenSource? _cts;

    public MediaHistoryPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        Items.ItemsSource = _items;
        EmptyText.Text = Loc.T("Media_HistoryEmpty");
        // 播放结束等导致历史变化的情形，详情页设脏后此页回来会重拉。
        MediaNav.RefreshRequested += OnRefreshRequested;
        // Detaches from the shared refresh notification and cancels any load in flight when the
        // page leaves the tree.
        Unloaded += (_, _) =>
        {
            MediaNav.RefreshRequested -= OnRefreshRequested;
            _cts?.Cancel();
        };
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is not MediaServerArg arg) return;
        Server = arg.Server;
        MediaNav.SetTitle(Loc.T("Media_SectionHistory"));
        Items.ListName = Loc.T("Media_SectionHistory");
        // If the session has no client for this server, LoadAsync returns immediately and the page
        // stays blank.
        _client = _session.Client(Server);
        await LoadAsync();
    }

    private void OnRefreshRequested(object? sender, string serverId)
    {
        if (Server is null || !MediaNav.RefreshApplies(serverId, Server.Id)) return;
        DispatcherQueue.TryEnqueue(async () => await LoadAsync());
    }

    private async Task LoadAsync()
    {
        var client = _client;
        if (client is null) return;
        // Cancelling the earlier source lets an older request exit at the cancellation check
        // instead of replacing newer results.
        _cts?.Cancel();
        _cts = new System.Threading.CancellationTokenSource();
        var ct = _cts.Token;
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        ContentScroller.Visibility = Visibility.Collapsed;
        EmptyText.Visibility = Visibility.Collapsed;
        try
        {
            // On any failure other than cancellation, the exception is logged, and both the
            // scroller and the empty text stay hidden.
            var history = await MediaHomePage.SafeAsync(() => client.HistoryAsync(60, ct));
            if (ct.IsCancellationRequested) return;
            _items.Clear();
            foreach (var it in history) _items.Add(MediaItemViewModel.From(it, client));
            ContentScroller.Visibility = _items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            EmptyText.Visibility = _items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex) { App.LogException(ex); }
        finally
        {
            // The ring is hidden on every exit path, including cancellation.
            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private async void Items_ItemInvoked(object? sender, MediaItemViewModel item)
    {
        // Items invoked before a server is set are ignored.
        if (Server is not { } server) return;
        await MediaRouter.OpenItemAsync(server, item.Item, _session);
    }
}
