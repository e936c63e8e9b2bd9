using System;
using FenleNo.ViewModels;
using FenleNo.Core.Media.Live;
using Microsoft.UI.Text;
using Microsoft.Extensions.DependencyInjection;
using FenleNo.Core;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage;
using Windows.System;

namespace FenleNo.Pages;

/// <summary>
/// Unified "Transfers" page showing subtitles, uploads, downloads and copy
/// tasks in one view.
/// </summary>
public sealed partial class TransfersPage : Page
{
    /// <summary>
    /// Generic "are you sure?" dialog used by the action buttons.
    /// Returns true if the user hit the primary button. Auto-refresh is
    /// suspended while the dialog is open.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> ConfirmAsync(string messageKey, string confirmKey = "Transfer_Resume")
    {
        // Refresh is paused before the dialog is built, so the list stays still while the user
        // decides.
        ViewModel.SuppressAutoRefresh = true;
        try
        {
            var dialog = new ContentDialog
            {
                XamlRoot = this.Content.XamlRoot,
                RequestedTheme = ThemeService.Effective,
                Title = Loc.T("Transfer_Title"),
                Content = Loc.T(messageKey),
                PrimaryButtonText = Loc.T(confirmKey),
                CloseButtonText = Loc.T("Common_Keep"),
                DefaultButton = ContentDialogButton.Close,
            };
            // Only the primary button confirms. Closing or dismissing the dialog returns false,
            // and Enter hits Close because it is the default button.
            return await dialog.ShowAsync() == ContentDialogResult.Primary;
        }
        finally
        {
            // This runs in finally so auto-refresh resumes even when ShowAsync throws.
            ViewModel.SuppressAutoRefresh = false;
        }
    }

    /// <summary>
    /// Opens the AI subtitle settings in queue-edit mode and restarts the
    /// active subtitle jobs once the settings are saved.
    /// </summary>
    private async void OnAiSubtitleSettingsClick(object sender, RoutedEventArgs e)
    {
        var settings = App.Services.GetRequiredService<LiveTranslationSettings>();
        // This entry point passes an empty seed list, with no videos.
        var seeds = Array.Empty<(long TelegramMessageId, string VideoName)>();
        var dlg = new AiSubtitleWizardDialog(settings, seeds, AiWizardMode.QueueEdit, null)
        {
            XamlRoot = this.Content.XamlRoot,
        };
        if (await dlg.ShowAsync() != ContentDialogResult.Primary)
            return;
        // Settings are saved only after a primary result. Active jobs restart only after the save.
        dlg.Persist();
        ViewModel.Subtitles.RestartActive();
    }
}
