using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>
/// The signed-in shell: a navigation pane whose section tags map to the pages shown in its
/// content frame. Sections are opened from the pane or through AppState.NavigateTo.
/// </summary>
public sealed partial class ShellPage : Page
{
    private static readonly Dictionary<string, Type> Sections = new()
    {
        ["Dashboard"] = typeof(DashboardPage),
        ["Files"] = typeof(FilesPage),
        ["Clouds"] = typeof(CloudAccountsPage),
        ["Mounts"] = typeof(MountsPage),
        ["Backups"] = typeof(BackupsPage),
        ["Transfers"] = typeof(TransfersPage),
        ["WebDav"] = typeof(WebDavPage),
        ["ApiTokens"] = typeof(ApiTokensPage),
        ["Media"] = typeof(MediaPage),
        ["Settings"] = typeof(SettingsPage),
    };

    private readonly AppState _appState = App.Services.GetRequiredService<AppState>();

    // Set while the pane's selection follows a navigation made in code, so the selection handler
    // does not navigate a second time.
    private bool _syncingSelection;

    public ShellPage()
    {
        InitializeComponent();
        App.Services.GetRequiredService<NavigationService>().Frame = ContentFrame;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The section last asked for (Dashboard at first) opens with the shell.
        NavigateTo(Sections.ContainsKey(_appState.SelectedNavItem) ? _appState.SelectedNavItem : "Dashboard");
    }

    /// <summary>Shows the page of a section tag; an unknown tag is ignored.</summary>
    public void NavigateTo(string tag)
    {
        if (!Sections.TryGetValue(tag, out var page))
            return;

        _syncingSelection = true;
        try
        {
            NavView.SelectedItem = NavView.MenuItems.Concat(NavView.FooterMenuItems)
                .OfType<NavigationViewItem>()
                .FirstOrDefault(i => i.Tag as string == tag);
        }
        finally { _syncingSelection = false; }

        _appState.SelectedNavItem = tag;
        // A section asked for again while shown is opened afresh, so one-shot hints
        // (FilesInitialPath, SettingsInitialTab...) set before the request are read.
        ContentFrame.Navigate(page);
    }

    private void NavView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (_syncingSelection || args.SelectedItemContainer?.Tag is not string tag)
            return;
        NavigateTo(tag);
    }
}
