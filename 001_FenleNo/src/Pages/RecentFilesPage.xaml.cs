using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Pages;

/// <summary>Files opened in this session; a click reveals the file in its folder on the Files page.</summary>
public sealed partial class RecentFilesPage : Page
{
    public RecentFilesStore Store { get; } = App.Services.GetRequiredService<RecentFilesStore>();

    public RecentFilesPage()
    {
        InitializeComponent();
    }

    private void Entry_Click(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not RecentFileEntry entry) return;
        // The path and name are set before NavigateTo, so the Files page finds them when it opens.
        var appState = App.Services.GetRequiredService<AppState>();
        appState.FilesInitialPath = entry.ParentPath;
        appState.FilesRevealName = entry.Name;
        appState.NavigateTo("Files");
    }
}
