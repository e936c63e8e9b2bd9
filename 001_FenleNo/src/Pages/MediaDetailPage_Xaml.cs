/*
 * Switches the page between its loading, content and error displays and shows non-fatal failures.
 * LoadAsync drives SetState, while the action and playback code report through ShowFailure, which
 * leaves the page content in place.
 */
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;

namespace FenleNo.Pages;

// The page state — loading, content and error display — and the failure bar.
// Split from MediaDetailPage.xaml.cs.
public sealed partial class MediaDetailPage
{
    private void SetState(bool loading, bool content, string? error)
    {
        LoadingRing.IsActive = loading;
        LoadingRing.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        ContentScroller.Visibility = content ? Visibility.Visible : Visibility.Collapsed;
        ErrorText.Visibility = error == null ? Visibility.Collapsed : Visibility.Visible;
        // Text is replaced only when there is an error; otherwise the old text stays, hidden.
        if (error != null)
            ErrorText.Text = error;
    }

    private void ShowFailure(string message)
    {
        ErrorBar.Title = Loc.T("Media_PlaybackFailed");
        ErrorBar.Message = message;
        ErrorBar.IsOpen = true;
    }
}
