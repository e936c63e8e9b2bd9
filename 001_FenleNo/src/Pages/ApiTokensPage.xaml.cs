/*
 * Page that lists, creates, edits and removes API tokens through its view model, fetching the list
 * on each navigation. Add and Edit collect input in ApiTokenDialog and pass its Result on only
 * when the primary button is chosen. Add then shows the created token's secret in a read-only text
 * box.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>The service's API tokens: list, add (showing the new secret once), edit, remove.</summary>
public sealed partial class ApiTokensPage : Page
{
    public ApiTokensViewModel ViewModel { get; } = new();

    public ApiTokensPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Runs on every visit to the page, so the list is fetched again each time it is shown.
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void Add_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ApiTokenDialog(XamlRoot);
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;

        // A null result from CreateAsync skips the secret dialog entirely.
        if (await ViewModel.CreateAsync(dialog.Result) is { } token)
        {
            // The secret is shown once, right after creation.
            await new ContentDialog
            {
                XamlRoot = XamlRoot,
                RequestedTheme = ThemeService.Effective,
                Title = token.Name,
                Content = new TextBox { Text = token.Token, IsReadOnly = true },
                CloseButtonText = Loc.T("Common_Close"),
            }.ShowAsync();
        }
    }

    private async void Edit_Click(object sender, RoutedEventArgs e)
    {
        // Edit needs the whole ApiToken in the clicked element's Tag; any other sender is ignored.
        if (sender is not FrameworkElement { Tag: ApiToken existing })
            return;
        var dialog = new ApiTokenDialog(XamlRoot, existing);
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            await ViewModel.ModifyAsync(dialog.Result);
    }

    private async void Remove_Click(object sender, RoutedEventArgs e)
    {
        // Remove expects only the token string in Tag, not an ApiToken.
        if (sender is FrameworkElement { Tag: string token })
            await ViewModel.RemoveAsync(token);
    }
}
