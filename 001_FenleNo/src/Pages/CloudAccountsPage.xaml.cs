/*
 * Shows the cloud accounts as cards in a list, plus one storage card that sums the space of all
 * clouds. The view model loads on navigation and again after the add dialog closes. The totals are
 * redrawn whenever TotalStorageText changes. Memberships are held separately in MembershipsByCloud
 * and reach the cards in two ways: when a container is realized, and for cards already shown, when
 * MembershipsChanged fires. The card events open the detail, configuration and remove dialogs, or
 * go to the Files page through AppState.
 */
using System.ComponentModel;
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>
/// The cloud storage accounts ("Clouds"): each as a card with its space and membership, the
/// space of all together; add, details, open in Files, per-cloud configuration, remove.
/// </summary>
public sealed partial class CloudAccountsPage : Page
{
    private readonly GrpcClientService _grpc = App.Services.GetRequiredService<GrpcClientService>();

    public CloudAccountsViewModel ViewModel { get; } = new();

    public CloudAccountsPage()
    {
        InitializeComponent();
        // Only a change to TotalStorageText redraws the storage card, so the available and used
        // figures are read at that moment.
        ViewModel.PropertyChanged += OnViewModelChanged;
        ViewModel.MembershipsChanged += (_, _) => ShowMemberships();
        // Fills the storage card once from the view model's initial values, before the first load
        // has finished.
        ShowTotals();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CloudAccountsViewModel.TotalStorageText))
            ShowTotals();
    }

    private void ShowTotals()
    {
        StorageCard.Value = ViewModel.TotalStorageText;
        // Free space is clamped at zero, so 100 available and 120 used shows 0 rather than a
        // negative size.
        StorageCard.Sub = string.Format(Loc.T("Cloud_Free"),
            ByteFormatter.Format(Math.Max(0, ViewModel.TotalStorageAvailable - ViewModel.TotalStorageUsed)));
        // No bar until some cloud has reported its capacity.
        StorageCard.Fraction = ViewModel.TotalStorageAvailable > 0 ? ViewModel.TotalUsageFraction : null;
    }

    /// <summary>Memberships arrive after the list; the cards already shown get theirs here.</summary>
    private void ShowMemberships()
    {
        foreach (var cloud in ViewModel.CloudApis)
        {
            // ContainerFromItem gives null for items without a realized container; those cards get
            // their membership from ContainerContentChanging instead.
            if (CloudList.ContainerFromItem(cloud) is ListViewItem { ContentTemplateRoot: CloudStorageCard card })
                card.Membership = MembershipOf(cloud);
        }
    }

    private void CloudList_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // Runs each time a container is realized or recycled, so a reused card is always given the
        // membership of its new item, or null if none is known yet.
        if (args.ItemContainer.ContentTemplateRoot is CloudStorageCard card && args.Item is CloudApi cloud)
            card.Membership = MembershipOf(cloud);
    }

    /// <summary>
    /// Looks up by cloud Id; a cloud with no entry yet gets null.
    /// </summary>
    private CloudMembership? MembershipOf(CloudApi cloud)
        => ViewModel.MembershipsByCloud.TryGetValue(cloud.Id, out var membership) ? membership : null;

    private async void Add_Click(object sender, RoutedEventArgs e)
    {
        // A handle of 0 is passed when App.MainWindow is null.
        var windowHandle = App.MainWindow is { } w ? WinRT.Interop.WindowNative.GetWindowHandle(w) : 0;
        var dialog = new AddCloudDialog(XamlRoot, windowHandle);
        await dialog.ShowAsync();

        // A QR sign-in runs in its own dialog once the form has closed.
        if (dialog.PendingQrLogin is { } qr)
            await new QrLoginDialog(XamlRoot, qr.Key, qr.Name).ShowAsync();

        // Reloads whatever the dialog's result, since the add dialog's outcome is not checked
        // here.
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void Card_DetailRequested(object? sender, CloudApi cloud)
        => await new CloudDetailDialog(XamlRoot, cloud, MembershipOf(cloud)).ShowAsync();

    /// <summary>The cloud's root opens on the Files page.</summary>
    private void Card_OpenRequested(object? sender, CloudApi cloud)
    {
        var appState = App.Services.GetRequiredService<AppState>();
        // A cloud without a Path opens Files at "".
        appState.FilesInitialPath = cloud.Path ?? "";
        appState.NavigateTo("Files");
    }

    /// <summary>The cloud's threads, read sizes, QPS and proxies, as the service holds them.</summary>
    private async void Card_ConfigureRequested(object? sender, CloudApi cloud)
    {
        var config = await _grpc.GetCloudApiConfigAsync(cloud.CloudName, cloud.UserName);
        if (config == null)
        {
            ViewModel.StatusMessage = Loc.T("Common_UnknownError");
            return;
        }
        var dialog = new CloudConfigDialog(XamlRoot, cloud, config)
        {
            PrimaryButtonText = Loc.T("Common_Save"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Primary,
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;
        // On failure, the service's error text becomes the status message; on success nothing is
        // reported.
        var (ok, error) = await _grpc.SetCloudApiConfigAsync(cloud.CloudName, cloud.UserName, dialog.Result);
        if (!ok)
            ViewModel.StatusMessage = error;
    }

    private async void Card_RemoveRequested(object? sender, CloudApi cloud)
    {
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
        // Close is the default button, so Enter cancels; a confirmed remove is always
        // non-permanent.
        if (await confirm.ShowAsync() == ContentDialogResult.Primary)
            await ViewModel.RemoveAsync(cloud, permanent: false);
    }
}
