/*
 * Builds the action row and runs what its buttons call. BuildActions clears and rebuilds every
 * button from current state, so it is rerun after loads, language changes and each toggle, with
 * DescribePrimaryAction choosing the leading button and an optional secondary. Play buttons go
 * through BeginPlayAsync, which owns _playPreparing, _playCts and the preparing overlay. Toggles
 * flip their field first, rebuild, then call the server and roll back on failure. ApplyResume and
 * ShowResume draw the resume strip from _detail or, on a series, _nextUpEpisode.
 */
using FenleNo.Core.MediaClient;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.Media;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Pages;

// The actions row and what its buttons call: the one resume-aware play decision,
// favourite/played toggles, metadata and delete, and the resume read-back.
// Split from MediaDetailPage.xaml.cs.
public sealed partial class MediaDetailPage
{
    private void BuildActions()
    {
        ActionRow.Children.Clear();
        var primary = DescribePrimaryAction();
        ActionRow.Children.Add(ActionButton(primary.Label, primary.Glyph, primary.Invoke, isPrimary: true));
        if (primary.Secondary is { } secondary)
            ActionRow.Children.Add(ActionButton(secondary.Label, secondary.Glyph, secondary.Invoke));
        // Play all is added only when the primary is not already play-all; a multi-part movie with
        // a saved position shows Resume, Restart and Play all.
        if (_parts.Count > 0 && !_detail.IsSeries && !primary.IsPlayAll)
            ActionRow.Children.Add(ActionButton(Loc.T("Media_DetailPlayAll"), "\uE8B2", () => BeginPlayAsync(PlayAllAsync)));
        if (HasTrailer)
            ActionRow.Children.Add(ActionButton(Loc.T("Media_DetailTrailer"), "\uE8B2", () => BeginPlayAsync(PlayTrailerAsync)));
        // Label, glyph and accent all follow _isPlayed, which the toggle flips before calling the
        // server.
        ActionRow.Children.Add(ActionButton(Loc.T(_isPlayed ? "Media_DetailWatched" : "Media_DetailMarkWatched"),
            _isPlayed ? "\uEC61" : "\uE73E", TogglePlayedAsync, accent: _isPlayed ? "MediaCSuccessBrush" : null));
        ActionRow.Children.Add(ActionButton(Loc.T(_isFavorite ? "Media_DetailFavorited" : "Media_DetailFavorite"),
            _isFavorite ? "\uE735" : "\uE734", ToggleFavoriteAsync, accent: _isFavorite ? "MediaCWarnBrush" : null));
        ActionRow.Children.Add(ActionButton(Loc.T("Media_DetailMetadata"), "\uE946", ShowMetadataAsync));
        ActionRow.Children.Add(ActionButton(Loc.T("Media_DetailDelete"), "\uE74D", ConfirmDeleteAsync, accent: "MediaCDangerBrush"));
    }

    private bool HasTrailer => _trailers.Count > 0 || (_detail.RemoteTrailers?.Count ?? 0) > 0;

    // ---------- playback (prepare-then-play) ----------

    /// <summary>Runs a play starter behind the preparing overlay: ignores re-entry,
    /// treats cancellation as benign, shows any other failure and always takes the
    /// overlay down.</summary>
    private async Task BeginPlayAsync(Func<CancellationToken, Task> work)
    {
        // A tap while a play is being prepared returns at once, without touching the current token
        // or overlay.
        if (_playPreparing) return;
        _playPreparing = true;
        _playCts = new CancellationTokenSource();
        ShowPreparing(true);
        try
        {
            // The starter receives the token that the overlay's Cancel button cancels.
            await work(_playCts.Token);
        }
        catch (OperationCanceledException) { }   // the user's own Cancel
        catch (Exception ex)
        {
            ShowFailure(ex.Message);
        }
        finally
        {
            // Cleared in finally so a failed or cancelled start does not leave the guard set or
            // the overlay up.
            _playCts?.Dispose();
            _playCts = null;
            _playPreparing = false;
            ShowPreparing(false);
        }
    }

    private void ShowPreparing(bool preparing)
    {
        PreparingTitle.Text = _detail.Name ?? "";
        // The overlay shows the backdrop only while preparing.
        PreparingBackdrop.SourceUrl = preparing ? BackdropUrl(_detail) : null;
        PreparingOverlay.Visibility = preparing ? Visibility.Visible : Visibility.Collapsed;
        PreparingRing.IsActive = preparing;
        AutomationProperties.SetName(PreparingOverlay, string.Format(Loc.T("Media_DetailStartingFor"), _detail.Name ?? ""));
        // Focus moves to Cancel so a keyboard user can back out of a slow start.
        if (preparing) PreparingCancel.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// A no-op when nothing is being prepared.
    /// </summary>
    private void PreparingCancel_Click(object sender, RoutedEventArgs e) => _playCts?.Cancel();

    /// <summary>The strongest action for the watcher's current position: resume
    /// when there is a saved point, otherwise start the natural route — a film,
    /// a show's next episode, or the whole set of a multi-part movie.</summary>
    private ActionDescriptor DescribePrimaryAction()
    {
        // Checked in order: a film's saved point, a series' next-up saved point, a series, a
        // multi-part movie, then a plain play.
        if (!_detail.IsSeries && (_detail.ResumePositionMs ?? 0) > 0)
        {
            return new ActionDescriptor(Loc.T("Media_DetailResume"), "\uE768",
                () => BeginPlayAsync(ct => PlayAsync(resume: true, ct)),
                Secondary: new ActionDescriptor(Loc.T("Media_DetailRestart"), "\uE72C",
                    () => BeginPlayAsync(ct => PlayAsync(resume: false, ct))));
        }
        if (_detail.IsSeries && _nextUpEpisode is { ResumePositionMs: > 0 })
        {
            return new ActionDescriptor(Loc.T("Media_DetailResume"), "\uE768",
                () => BeginPlayAsync(ct => PlaySeriesAsync(resume: true, ct)),
                Secondary: new ActionDescriptor(Loc.T("Media_DetailPlayFromStart"), "\uE72C",
                    () => BeginPlayAsync(ct => PlaySeriesAsync(resume: false, ct))));
        }
        // Example: a series whose next-up episode has no saved point gets Play with resume true,
        // starting the queue at that next-up episode.
        if (_detail.IsSeries)
            return new ActionDescriptor(Loc.T("Media_ActionPlay"), "\uE768",
                () => BeginPlayAsync(ct => PlaySeriesAsync(resume: _nextUpEpisode != null, ct)));
        if (_parts.Count > 0)
            return new ActionDescriptor(Loc.T("Media_DetailPlayAll"), "\uE8B2", () => BeginPlayAsync(PlayAllAsync), IsPlayAll: true);
        return new ActionDescriptor(Loc.T("Media_ActionPlay"), "\uE768", () => BeginPlayAsync(ct => PlayAsync(resume: false, ct)));
    }

    // Buttons are wrapping chips, so the action list may grow without clipping.
    private Button ActionButton(string label, string glyph, Func<Task> invoke, bool isPrimary = false, string? accent = null)
    {
        var icon = new FontIcon { Glyph = glyph, FontSize = 14 };
        if (accent != null)
            icon.Foreground = (Brush)Application.Current.Resources[accent];
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        content.Children.Add(icon);
        content.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
        var button = new Button
        {
            Content = content,
            Style = (Style)Application.Current.Resources[isPrimary ? "MediaCPrimaryButtonStyle" : "MediaCDarkButtonStyle"]
        };
        AutomationProperties.SetName(button, label);
        // The button is disabled while its own action runs, so repeated clicks do not stack; any
        // error lands on the failure bar.
        button.Click += async (_, _) =>
        {
            button.IsEnabled = false;
            try { await invoke(); }
            catch (Exception ex) { ShowFailure(ex.Message); }
            finally { button.IsEnabled = true; }
        };
        return button;
    }

    private async Task ToggleFavoriteAsync()
    {
        if (_client is not { } client) return;
        var wanted = !_isFavorite;
        // The new state is shown before the server answers and reversed if the call throws.
        _isFavorite = wanted;
        BuildActions();
        // Sent for _item, the item that was opened, not the resolved child.
        try { await client.SetFavoriteAsync(_item.Id, wanted); }
        catch (Exception ex) { _isFavorite = !wanted; BuildActions(); ShowFailure(ex.Message); }
    }

    private async Task TogglePlayedAsync()
    {
        if (_client is not { } client) return;
        var wanted = !_isPlayed;
        _isPlayed = wanted;
        BuildActions();
        try { await client.SetPlayedAsync(_item.Id, wanted); }
        catch (Exception ex) { _isPlayed = !wanted; BuildActions(); ShowFailure(ex.Message); }
    }

    private async Task ShowMetadataAsync()
    {
        var dialog = new MediaMetadataDialog(XamlRoot, _detail);
        await dialog.ShowAsync();
    }

    // Confirm, delete the item on its server, then leave the page.
    private async Task ConfirmDeleteAsync()
    {
        // Needs a client and a server, and returns while a delete is already running.
        if (_client is not { } client || Server is not { } server || _deleteInFlight) return;
        // Close is the default button, so pressing Enter dismisses without deleting.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = Loc.T("Media_DetailDeleteTitle"),
            Content = string.Format(Loc.T("Media_DetailDeleteMessage"), _detail.Name ?? ""),
            PrimaryButtonText = Loc.T("Media_DetailDeleteConfirm"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Close
        };
        // Anything but the primary button leaves the item untouched.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        _deleteInFlight = true;
        try
        {
            await client.DeleteItemAsync(_item.Id);
            // Other pages are told of the deletion before the page navigates back.
            MediaNav.NotifyItemDeleted(server.Id, _item.Id);
            MediaNav.GoBack();
        }
        catch (Exception ex)
        {
            ShowFailure(ex.Message);
        }
        finally
        {
            _deleteInFlight = false;
        }
    }

    /// <summary>
    /// A resolved playable item, its chosen source and the PlaybackInfo session id that goes with
    /// it.
    /// </summary>
    private sealed record PlayTarget(BaseItemDto Item, MediaSourceInfo? Source, string? PlaySessionId);
    /// <summary>
    /// One action-row button: label, glyph, what it runs, an optional paired button, and whether it
    /// plays all parts.
    /// </summary>
    private sealed record ActionDescriptor(string Label, string Glyph, Func<Task> Invoke, ActionDescriptor? Secondary = null, bool IsPlayAll = false);
    /// <summary>
    /// What ResolveSourcesAsync returns: the item that actually plays, its sources and the session
    /// id.
    /// </summary>
    private sealed record SourceSet(BaseItemDto? Item, List<MediaSourceInfo> Sources, string? PlaySessionId);

    // A film shows its own saved position; a series shows its next-up episode.
    private void ApplyResume()
    {
        ResumePanel.Visibility = Visibility.Collapsed;
        ResumeContext.Visibility = Visibility.Collapsed;
        if (!_detail.IsSeries)
        {
            // Both values must be positive before a progress ratio is drawn.
            if ((_detail.ResumePositionMs ?? 0) <= 0 || _detail.RunTimeTicks is not > 0) return;
            ShowResume(_detail.ResumePositionMs!.Value, _detail.RunTimeTicks!.Value, null);
            return;
        }
        if (_nextUpEpisode is not { } episode) return;
        // Example: season 2, episode 5 named "Pilot" gives "S2:E5 - Pilot"; only an episode number
        // gives "E5 - Pilot"; no numbers gives just the name.
        var label = episode.ParentIndexNumber is { } season && episode.IndexNumber is { } number
            ? $"S{season}:E{number}"
            : episode.IndexNumber is { } lone ? $"E{lone}" : "";
        var name = episode.Name ?? "";
        var caption = label.Length == 0 ? name : name.Length == 0 ? label : label + " - " + name;
        if ((episode.ResumePositionMs ?? 0) > 0 && episode.RunTimeTicks is > 0)
        {
            ShowResume(episode.ResumePositionMs!.Value, episode.RunTimeTicks!.Value, caption);
            return;
        }
        // With no saved point the strip shows only the episode caption, with the bar and remaining
        // time hidden.
        if (caption.Length > 0)
        {
            ResumeContext.Text = caption;
            ResumeContext.Visibility = Visibility.Visible;
            ResumeBar.Visibility = Visibility.Collapsed;
            ResumeRemaining.Visibility = Visibility.Collapsed;
            ResumePanel.Visibility = Visibility.Visible;
        }
    }

    private void ShowResume(int positionMs, long totalTicks, string? label)
    {
        // Ticks are 100 ns, so 10,000 make a millisecond. Example: 1,800,000 ms into
        // 72,000,000,000 ticks (7,200,000 ms) gives progress 0.25, 90 minutes left shown as "1h
        // 30m", and 25 for the accessible name.
        var totalMs = totalTicks / 10_000d;
        var progress = Math.Clamp(positionMs / totalMs, 0, 1);
        ResumeBar.Visibility = Visibility.Visible;   // the caption-only read-back hides it
        ResumeBar.Value = progress;
        // Max keeps a position past the runtime from showing negative time.
        var remainingMinutes = Math.Max(0, (int)((totalMs - positionMs) / 60_000.0));
        var hours = remainingMinutes / 60;
        var minutes = remainingMinutes % 60;
        ResumeRemaining.Text = string.Format(Loc.T("Media_DetailRemaining"), hours > 0 ? $"{hours}h {minutes}m" : $"{minutes}m");
        ResumeRemaining.Visibility = Visibility.Visible;
        if (label is { Length: > 0 })
        {
            ResumeContext.Text = label;
            ResumeContext.Visibility = Visibility.Visible;
        }
        AutomationProperties.SetName(ResumeBar, string.Format(Loc.T("Media_A11yProgress"), (int)Math.Round(progress * 100)));
        ResumePanel.Visibility = Visibility.Visible;
    }
}
