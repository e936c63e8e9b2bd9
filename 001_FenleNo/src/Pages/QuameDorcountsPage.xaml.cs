using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>The cloud storage accounts ("Clouds"): list with space, add, details, remove.</summary>
public sealed partial class QuameDorcountsPage : Page
{
    public QuameDorcountsViewModel ViewModel { get; } = new();

    public QuameDorcountsPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void Add_Click(object sender, RoutedEventArgs e)
    {
        var window = App.MainWindow is { } w ? WinRT.Interop.WindowNative.GetWindowHandle(w) : 0;
        var dialog = new AddCloudDialog(XamlRoot, window);
        await dialog.ShowAsync();

        // A QR sign-in runs in its own dialog once the form has closed.
        if (dialog.PendingQrLogin is { } qr)
            await new QrLoginDialog(XamlRoot, qr.Key, qr.Name).ShowAsync();

        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void Details_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: CloudApi cloud })
            return;
        ViewModel.MembershipsByCloud.TryGetValue(cloud.Id, out var membership);
        await new CloudDetailDialog(XamlRoot, cloud, membership).ShowAsync();
    }

    private async void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: CloudApi cloud })
            return;
        var confirm = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = cloud.DisplayName,
            Content = Loc.T("Common_Confirm"),
            PrimaryButtonText = Loc.T("Common_Remove"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Close,
        };
        if (await confirm.ShowAsync() == ContentDialogResult.Primary)
            await ViewModel.RemoveAsync(cloud, permanent: false);
    }
}
