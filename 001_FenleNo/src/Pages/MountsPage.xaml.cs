/*
 * Code-behind for a page that lists mount points. When the page is navigated to, it runs the view
 * model's load command and then shows a banner if WinFsp is not reported as installed. Each row
 * button carries its mount path in Tag, and the handlers look up the matching entry in
 * ViewModel.MountPoints, doing nothing if no entry matches. Edit and delete are refused with a
 * notice while the mount is active. Otherwise a dialog collects the user's choice, and the view
 * model changes the mount only when the primary button is chosen.
 */
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

public sealed partial class MountsPage : Page
{
    /// <summary>
    /// Resolved from the app's service container when the page is constructed; GetRequiredService
    /// throws if the view model is not registered.
    /// </summary>
    public MountsViewModel ViewModel { get; } = App.Services.GetRequiredService<MountsViewModel>();

    public MountsPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Awaited so the WinFsp banner is updated only after loading has completed.
        await ViewModel.LoadCommand.ExecuteAsync(null);
        UpdateWinFspBanner();
    }

    private void UpdateWinFspBanner()
    {
        WinFspBanner.Visibility = WinFspService.IsInstalled
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private async void AddMount_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AddEditMountDialog(
            Content.XamlRoot,
            ViewModel.HasDriveLetters,
            ViewModel.CanMountBoth,
            null);

        var result = await dialog.ShowAsync();

        if (result == ContentDialogResult.Primary)
        {
            await ViewModel.AddMountAsync(dialog.Result);
        }
    }

    private async void EditMount_Click(object sender, RoutedEventArgs e)
    {
        // Tag must hold the mount path as a string; any other sender or Tag value ends the handler
        // silently.
        if (sender is not FrameworkElement { Tag: string mountPath }) return;

        var mount = ViewModel.MountPoints.FirstOrDefault(m => m.MountPath == mountPath);
        if (mount == null) return;

        if (mount.IsMounted)
        {
            await ShowNoticeAsync(Loc.T("Mounts_CannotEditActive"));
            return;
        }

        var dialog = new AddEditMountDialog(
            Content.XamlRoot,
            ViewModel.HasDriveLetters,
            ViewModel.CanMountBoth,
            mount);

        var result = await dialog.ShowAsync();

        if (result == ContentDialogResult.Primary)
        {
            // The edited result is applied against the dialog's OriginalMountPath rather than the
            // path read from Tag.
            await ViewModel.UpdateMountAsync(dialog.OriginalMountPath, dialog.Result);
        }
    }

    private async void DeleteMount_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: string mountPath }) return;

        var mount = ViewModel.MountPoints.FirstOrDefault(m => m.MountPath == mountPath);
        if (mount == null) return;

        if (mount.IsMounted)
        {
            await ShowNoticeAsync(Loc.T("Mounts_CannotDeleteActive"));
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("Mounts_DeleteConfirmation"),
            Content = Loc.T("Mounts_DeleteMessage"),
            PrimaryButtonText = Loc.T("Common_Delete"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Close
        };

        var result = await dialog.ShowAsync();

        // Cancel, Escape or any other non-primary result leaves the mount untouched.
        if (result != ContentDialogResult.Primary) return;

        await ViewModel.RemoveMountAsync(mount);
    }

    private async void ToggleMount_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: string mountPath }) return;

        var mount = ViewModel.MountPoints.FirstOrDefault(m => m.MountPath == mountPath);
        if (mount == null) return;

        // IsMounted decides which command runs, so the same button both mounts and unmounts.
        if (mount.IsMounted)
        {
            await ViewModel.UnmountCommand.ExecuteAsync(mount);
        }
        else
        {
            await ViewModel.MountCommand.ExecuteAsync(mount);
        }
    }

    private async void InstallWinFsp_Click(object sender, RoutedEventArgs e)
    {
        await WinFspService.OpenDownloadPageAsync();
    }

    private void CheckWinFsp_Click(object sender, RoutedEventArgs e)
    {
        // Re-reads IsInstalled so the banner can disappear after installation without leaving the
        // page.
        UpdateWinFspBanner();
    }

    /// <summary>
    /// Informational dialog with only a Close button, shown on this page's XamlRoot in the current
    /// effective theme.
    /// </summary>
    private async Task ShowNoticeAsync(string message)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("Mounts_Title"),
            Content = message,
            CloseButtonText = Loc.T("Common_Close")
        };
        await dialog.ShowAsync();
    }
}
