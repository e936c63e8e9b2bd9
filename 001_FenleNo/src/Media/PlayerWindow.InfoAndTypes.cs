/*
 * Builds the rows of the media info panel, applies audio delay nudges, and defines small records
 * and helper objects for the player window. AddInfoRow appends a labeled row and a thin separator
 * to InfoPanelBody, so rows appear in the order they are added. The helper classes hold state for
 * callbacks: reopening a flyout once the overflow menu has closed, counting down a resume dialog,
 * matching an external subtitle by title, and releasing display matching when nothing still
 * requests it.
 */
using System;
using System.Globalization;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using FenleNo.Core.Media;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;

namespace FenleNo.Media;

/// <summary>
/// The in-app player.
/// </summary>
public sealed partial class PlayerWindow : Window
{
    /// <summary>
    /// The key is localized through Loc.T for the label, while the value is shown as given. When a
    /// tag is passed, the value and a small accent badge holding the tag share the second column.
    /// </summary>
    private void AddInfoRow(string key, string value, bool mono = false, string tag = null)
    {
        string label = Loc.T(key);
        TextBlock block = new()
        {
            Text = value,
            Style = (Style)Application.Current.Resources["MediaInfoValueStyle"],
        };
        if (mono)
        {
            // A fallback list of monospaced fonts, ending in a proportional font.
            block.FontFamily = new FontFamily("Consolas,Cascadia Mono,Segoe UI");
        }

        Grid row = new()
        {
            Padding = new Thickness(0, 5, 0, 5),
        };
        row.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = GridLength.Auto,
        });
        row.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star),
        });

        TextBlock keyBlock = new()
        {
            Text = label,
            Style = (Style)Application.Current.Resources["MediaInfoKeyStyle"],
        };
        Grid.SetColumn(keyBlock, 0);
        row.Children.Add(keyBlock);

        if (tag is null)
        {
            Grid.SetColumn(block, 1);
            row.Children.Add(block);
        }
        else
        {
            StackPanel value_panel = new()
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            value_panel.Children.Add(block);
            value_panel.Children.Add(new Border
            {
                Padding = new Thickness(5, 0, 5, 1),
                CornerRadius = new CornerRadius(4),
                VerticalAlignment = VerticalAlignment.Center,
                Background = (Brush)Application.Current.Resources["MediaToolAccentBrush"],
                Child = new TextBlock
                {
                    Text = tag,
                    FontSize = 9,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Colors.White),
                },
            });
            Grid.SetColumn(value_panel, 1);
            row.Children.Add(value_panel);
        }

        // The accessible name joins label, value and tag, so the badge is read aloud too. For
        // example, label "Size", value "10 MB" and tag "X" give "Size: 10 MB X".
        AutomationProperties.SetName(row, tag is null ? $"{label}: {value}" : $"{label}: {value} {tag}");
        InfoPanelBody.Children.Add(row);
        // Every row is followed by a 1-pixel white divider at alpha 20 of 255, which makes it
        // faint.
        InfoPanelBody.Children.Add(new Border
        {
            Height = 1,
            Background = new SolidColorBrush(ColorHelper.FromArgb(20, 255, 255, 255)),
        });
    }

    /// <summary>
    /// The engine applies ms as an adjustment to the current delay. The audio track list, sync
    /// panel and tool states are then rebuilt after the change.
    /// </summary>
    private void NudgeAudioDelay(int ms)
    {
        _engine.AdjustAudioDelay(ms);
        BuildAudioTrackList();
        BuildSyncPanel();
        RefreshToolStates();
    }

    internal static void SetOptionalText(TextBlock block, string? value)
    {
        // A null value becomes empty text, and a value that is empty or only whitespace hides the
        // block.
        block.Text = value ?? "";
        block.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    private sealed record LyricsSong(
        string Key,
        string File,
        string Folder,
        bool Local,
        string AudioName,
        LyricsSidecar.Track Track,
        bool AllowFileScope,
        double TrackStart,
        double FileBase,
        bool Pending = false,
        bool Tags = true);

    private sealed record ResumeRecord(double Seconds, ProgressStore.VideoState State);

    private sealed record ToolChrome(Border Badge, TextBlock Count, Border Bar);

    private sealed class OverflowReopen
    {
        public PlayerWindow owner;
        public FlyoutBase flyout;

        internal void OnOverflowClosed(object sender, object e)
        {
            // The handler is removed first so it runs only once for this request. ShowAt is queued
            // on the dispatcher so it runs after the close has finished rather than during it.
            owner.OverflowFlyout.Closed -= OnOverflowClosed;
            owner.DispatcherQueue.TryEnqueue(ShowFlyout);
        }

        internal void ShowFlyout()
        {
            flyout.ShowAt(owner.OverflowButton);
        }
    }

    private sealed class ResumeCountdown
    {
        public TextBlock countdown;
        public int remaining;
        public DispatcherTimer timer;
        public ContentDialog dialog;

        internal void UpdateText()
        {
            countdown.Text = string.Format(
                CultureInfo.CurrentCulture,
                Loc.T("Media_ResumeCountdown"),
                remaining);
        }

        internal void OnTick(object a, object b)
        {
            // The pre-decrement means the value shown drops before the check. With remaining at 3,
            // the first two ticks show 2 and 1, and the third tick stops the timer and hides the
            // dialog.
            if (--remaining > 0)
            {
                UpdateText();
                return;
            }

            timer.Stop();
            dialog.Hide();
        }
    }

    private sealed class ExternalSubtitleMatch
    {
        public string showing;

        internal bool Matches(SubtitleTrackInfo t)
        {
            // Only external tracks can match, and their title must equal showing, ignoring case.
            return t.IsExternal && string.Equals(t.Title, showing, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed partial class DisplayMatchRequest
    {
        public System.TimeSpan wait;
        public System.Threading.CancellationTokenSource pending;
        public bool wantHdr;
        public double wantFps;
        public PlayerWindow owner;
        public nint hwnd;
        public Microsoft.UI.Dispatching.DispatcherQueueHandler onSettled;

        /// <summary>
        /// Nothing is released while a match request is pending or while HDR or a positive frame
        /// rate is still wanted. Otherwise the held flag is cleared, the display match is released,
        /// and HDR passthrough is reset to whatever the display currently shows.
        /// </summary>
        internal void ReleaseIfIdle()
        {
            if (owner._displayMatchPending != null)
            {
                return;
            }

            if (owner._displayHdrWanted || owner._displayFpsWanted > 0d)
            {
                return;
            }

            owner._displayHdrHeld = false;
            DisplayMatch.Release(owner);
            owner._engine.SetHdrPassthrough(owner.DisplayShowsHdr(), false);
        }
    }
}
