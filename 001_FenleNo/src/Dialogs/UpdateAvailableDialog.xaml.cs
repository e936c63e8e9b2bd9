/*
 * Shows the update offer and runs the install from inside the dialog. The static ShowAsync builds
 * the dialog, waits for it to close, and shuts the app down only when InstallerStarted was set.
 * The install button keeps the dialog open while AppUpdateService downloads and verifies, and the
 * service's StateChanged events drive the progress bar and status text. Skip cancels any download
 * and marks the version skipped, and Later simply closes.
 */
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;

namespace FenleNo.Dialogs;

/// <summary>
/// Prompts to install the available version by downloading and verifying it
/// in-app. The download runs while the dialog is visible; a successful
/// verification starts the installer and the app then shuts down.
/// </summary>
public sealed partial class UpdateAvailableDialog : ContentDialog
{
    private readonly AppUpdateService _updates;
    private bool _installing;

    public UpdateAvailableDialog(XamlRoot xamlRoot)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _updates = App.Services.GetRequiredService<AppUpdateService>();

        Title = Loc.T("Update_Title");
        PrimaryButtonText = Loc.T("Update_DownloadAndInstall");
        SecondaryButtonText = Loc.T("Update_SkipVersion");
        CloseButtonText = Loc.T("Update_Later");

        var release = _updates.AvailableUpdate;
        VersionText.Text = string.Format(Loc.T("Update_NewVersion"), release?.Version.Display ?? "");
        CurrentVersionText.Text = string.Format(Loc.T("Update_CurrentVersion"), AppVersion.Current.Display);
        if (release is { Notes.Length: > 0 })
        {
            NotesText.Text = release.Notes.Trim();
            NotesCard.Visibility = Visibility.Visible;
        }

        PrimaryButtonClick += OnInstall;
        SecondaryButtonClick += OnSkip;

        _updates.StateChanged += OnUpdateStateChanged;
        // Unsubscribing on Closed stops the service from updating this dialog's controls after it
        // has closed.
        Closed += (_, _) => _updates.StateChanged -= OnUpdateStateChanged;
    }

    /// <summary>True when verification succeeded and the installer was launched.</summary>
    public bool InstallerStarted { get; private set; }

    /// <summary>
    /// Only the Downloading and Verifying phases change the display here; success or failure is
    /// handled by OnInstall once the await returns.
    /// </summary>
    private void OnUpdateStateChanged(object? sender, EventArgs e)
    {
        if (_updates.Phase == AppUpdatePhase.Downloading)
        {
            DownloadProgress.IsIndeterminate = false;
            // Progress is a 0 to 1 fraction and the bar runs to 100; 0.375 shows as 37 percent
            // after rounding.
            DownloadProgress.Value = _updates.Progress * 100;
            StatusText.Text = string.Format(Loc.T("Update_DownloadingPercent"),
                (int)Math.Round(_updates.Progress * 100));
        }
        else if (_updates.Phase == AppUpdatePhase.Verifying)
        {
            DownloadProgress.IsIndeterminate = true;
            StatusText.Text = Loc.T("Update_Verifying");
        }
    }

    private async void OnInstall(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancel is set first so that every early return keeps the dialog open, and only a started
        // installer clears it; _installing ignores repeat clicks while the work is awaited.
        args.Cancel = true;
        if (_installing) return;

        // The deferral makes the dialog wait for this async handler to finish before it reads
        // args.Cancel.
        var deferral = args.GetDeferral();
        _installing = true;
        SetBusy(true);
        try
        {
            // When a previous attempt already reached Ready, for example because the installer
            // failed to start, the download and verification are not repeated.
            if (_updates.Phase != AppUpdatePhase.Ready)
            {
                await _updates.DownloadAndVerifyAsync();
                if (_updates.Phase != AppUpdatePhase.Ready)
                {
                    ShowError(_updates.Error);
                    return;
                }
            }

            if (_updates.StartInstaller())
            {
                InstallerStarted = true;
                args.Cancel = false; // close this dialog; FenleNo shuts down
            }
            else
            {
                ShowError(_updates.Error);
                // The relabel reflects that, while the phase is still Ready, the next click goes
                // straight to StartInstaller.
                PrimaryButtonText = Loc.T("Update_InstallNow");
            }
        }
        finally
        {
            // The finally block re-enables the buttons after both success and failure, and any
            // exception from completing the deferral is logged rather than escaping the async void
            // handler.
            _installing = false;
            SetBusy(false);
            try { deferral.Complete(); }
            catch (Exception ex) { App.LogException(ex); }
        }
    }

    /// <summary>
    /// Cancel is left false here, so the dialog closes after the version is skipped.
    /// </summary>
    private void OnSkip(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        _updates.CancelDownload();
        _updates.SkipAvailableVersion();
    }

    private void ShowError(string? message)
    {
        ErrorText.Text = string.IsNullOrEmpty(message) ? Loc.T("Update_ErrorGeneric") : message;
        ErrorPanel.Visibility = Visibility.Visible;
        // The progress panel is hidden so that the error replaces it; SetBusy(false) in the
        // finally block hides it as well.
        ProgressPanel.Visibility = Visibility.Collapsed;
    }

    private void SetBusy(bool busy)
    {
        ProgressPanel.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        if (busy)
        {
            ErrorPanel.Visibility = Visibility.Collapsed;
            DownloadProgress.IsIndeterminate = true;
            StatusText.Text = Loc.T("Update_Starting");
        }
        IsPrimaryButtonEnabled = !busy;
        IsSecondaryButtonEnabled = !busy;
    }

    /// <summary>Shows the dialog and shuts the app down once the installer was started.</summary>
    public static async Task ShowAsync(XamlRoot xamlRoot)
    {
        var dialog = new UpdateAvailableDialog(xamlRoot);
        await dialog.ShowAsync();
        if (dialog.InstallerStarted)
            await App.ShutdownApp();
    }
}
