/*
 * Lists the configured media servers as cards, each built from a `MediaServerCardViewModel` that
 * wraps one server with display values for its current badge, direct-stream chip and ring.
 * `Rebuild` makes a fresh card list from the session's servers and marks the one whose id matches
 * the default server. It runs at construction and again whenever the session reports a change to
 * `Revision` or `LastVisitedServerId`. Card buttons find their server from the sender's `Tag` id,
 * then open it as the last visited server, edit it in a dialog, or remove it after confirmation.
 */
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.Extensions.DependencyInjection;
using WinRT.Interop;

namespace FenleNo.Pages;

/// <summary>The media card bound to a server: its three derived buttons + current-server badge.</summary>
public sealed class MediaServerCardViewModel
{
    /// <summary>
    /// Init-only, like `IsCurrent`, so a card never changes after creation, and the page replaces
    /// whole cards instead of updating them.
    /// </summary>
    public required MediaServer Model { get; init; }
    public string Id => Model.Id;
    public string Name => Model.Name;
    public string BaseUrl => Model.BaseUrl;
    public string KindLabel => Model.Kind.DisplayName();
    /// <summary>
    /// A null user name shows as an empty string.
    /// </summary>
    public string UserName => Model.UserName ?? "";
    public bool IsCurrent { get; init; }
    public Visibility DirectVisibility => Model.IsDirectStreamEnabled ? Visibility.Visible : Visibility.Collapsed;
    public Visibility CurrentVisibility => IsCurrent ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// The current card gets the brand brush and a 2-pixel ring, the others the line brush and a
    /// 1-pixel ring.
    /// </summary>
    public Microsoft.UI.Xaml.Media.Brush RingBrush => (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources[IsCurrent ? "MediaCBrandBrush" : "MediaCLineBrush"];
    public Thickness RingThickness => new(IsCurrent ? 2 : 1);
    public string DirectLabel => Loc.T("Media_DirectStreamChip");
    public string CurrentLabel => Loc.T("Media_ServerCurrent");
    public string OpenLabel => Loc.T("Media_ServerOpen");
    public string EditLabel => Loc.T("Media_ServerEdit");
    public string RemoveLabel => Loc.T("Media_ServerRemove");
}

/// <summary>
/// The configured servers as cards: open one (it becomes the current server), edit its
/// direct-stream settings, remove it, or add another.
/// </summary>
public sealed partial class MediaServersPage : Microsoft.UI.Xaml.Controls.Page, IMediaServerPage
{
    private readonly MediaClientSession _session;

    /// <summary>The current server, so the section bar's actions keep acting on it here.</summary>
    public MediaServer? Server => _session.DefaultServer;

    public MediaServersPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        AddButton.Content = Loc.T("Media_AddTitle");
        // The handler is removed on `Unloaded`; the initial `Rebuild` fills the list before any
        // change event arrives.
        _session.PropertyChanged += OnSessionChanged;
        Unloaded += (_, _) => _session.PropertyChanged -= OnSessionChanged;
        Rebuild();
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        MediaNav.SetTitle(Loc.T("Media_SectionSettings"));
    }

    private void OnSessionChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two properties affect the cards, and other changes are ignored; the rebuild
        // is enqueued so it runs on this page's dispatcher.
        if (e.PropertyName is nameof(MediaClientSession.Revision) or nameof(MediaClientSession.LastVisitedServerId))
            DispatcherQueue.TryEnqueue(Rebuild);
    }

    // Cards are rebuilt whole, since each is fixed when built.
    private void Rebuild()
    {
        // Null when there is no default server, and then no card is marked current.
        var current = _session.DefaultServer?.Id;
        // A new list replaces the whole `ItemsSource`, since the cards cannot be updated in place.
        ServerList.ItemsSource = _session.Servers
            .Select(s => new MediaServerCardViewModel { Model = s, IsCurrent = s.Id == current })
            .ToList();
    }

    private MediaServer? ServerOf(object sender) =>
        (sender as FrameworkElement)?.Tag is string id ? _session.Find(id) : null;

    private void Add_Click(object sender, RoutedEventArgs e) => MediaNav.Navigate(typeof(MediaAddServerPage), null);

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        if (ServerOf(sender) is not { } server) return;
        // The server is recorded as last visited before the page navigates to its home page.
        _session.RememberLastVisited(server);
        MediaNav.Navigate(typeof(MediaHomePage), new MediaServerArg(server));
    }

    private async void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (ServerOf(sender) is not { } server) return;
        await new MediaServerEditDialog(XamlRoot, server, _session).ShowAsync();
    }

    private async void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (ServerOf(sender) is not { } server) return;
        var confirm = new Microsoft.UI.Xaml.Controls.ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = server.Name,
            Content = Loc.T("Media_ServerRemove"),
            PrimaryButtonText = Loc.T("Common_Yes"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Close,
        };
        // Only the primary button removes the server; cancelling or dismissing the dialog leaves
        // it.
        if (await confirm.ShowAsync() == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary)
            _session.Remove(server);
    }
}
