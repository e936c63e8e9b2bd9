/*
 * Shows the WebDAV server's settings and users through its view model, loading them again on each
 * navigation. Adding and editing a user go through a dialog, and a refused result is written into
 * the view model's status. Toggling and removing run the view model's commands on the user taken
 * from the sender's Tag.
 */
using FenleNo.Core.Models;
using FenleNo.Dialogs;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>The WebDAV server's settings and its users.</summary>
public sealed partial class WebDavPage : Page
{
    public WebDavViewModel ViewModel { get; } = new();

    public WebDavPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void AddUser_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new DavUserDialog(XamlRoot);
        // Only the primary button applies the dialog's result; any other close leaves the users
        // unchanged.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            ShowFailure(await ViewModel.AddUserAsync(dialog.Result));
    }

    /// <summary>The view model hands a refused add or edit back with the service's message.</summary>
    private void ShowFailure((bool ok, string msg) result)
    {
        if (result.ok) return;
        ViewModel.StatusMessage = result.msg;
        ViewModel.HasError = true;
    }

    private async void EditUser_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: DavUser user })
            return;
        var dialog = new DavUserDialog(XamlRoot, user);
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            ShowFailure(await ViewModel.UpdateUserAsync(dialog.Result, dialog.Password));
    }

    private async void UserEnabled_Toggled(object sender, RoutedEventArgs e)
    {
        // The command runs only when the switch differs from the user's stored state, so a Toggled
        // raised while IsOn already matches the user does nothing.
        if (sender is ToggleSwitch { Tag: DavUser user } toggle && toggle.IsOn != user.IsEnabled)
            await ViewModel.ToggleUserCommand.ExecuteAsync(user);
    }

    private async void RemoveUser_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: DavUser user })
            await ViewModel.RemoveUserCommand.ExecuteAsync(user);
    }
}
