/*
 * Shows the offline download tasks for one cloud path in a dialog, with a quota bar, and lets the
 * user retry, remove or bulk-clear tasks. Each time the dialog opens it calls LoadAsync, which
 * fetches the task list and the quota together through the gRPC service; Render then rebuilds one
 * Grid row per entry in _files. Classify turns each task's raw status string into an OfflineState,
 * and that state picks the icon, colour, text and progress bar of the row and whether it gets a
 * retry button. Bulk clears go through an in-dialog confirm overlay: AskClear stores the scope in
 * _pendingClear, and ConfirmDelete_Click reads it after the user confirms. After a successful
 * operation the dialog either reloads from the server or removes the entry from _files and
 * re-renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Dialogs;

/// <summary>
/// 离线下载任务管理器。
/// </summary>
public sealed partial class OfflineDownloadManagerDialog : ContentDialog
{
    /// <summary>
    /// Resolved from App.Services in the constructor; every server call in the dialog goes through
    /// it.
    /// </summary>
    private readonly GrpcClientService _grpc;
    private readonly string _cloudPath;
    /// <summary>
    /// LoadFilesAsync replaces this list as a whole, RemoveAsync removes single entries in place,
    /// and Render and the bulk clears read it. Failed loads assign an empty list instead of null.
    /// </summary>
    private List<OfflineFile> _files = new();
    /// <summary>
    /// Set by AskClear and read only by ConfirmDelete_Click, so it holds the scope of the clear
    /// button pressed last.
    /// </summary>
    private ClearScope _pendingClear = ClearScope.All;
    /// <summary>
    /// Stops LoadAsync from overlapping itself, and tells UpdateListState to show the loading
    /// placeholder instead of the empty one.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// Unknown covers empty or null statuses, numbers outside 0..3 and text that matches no keyword
    /// in Classify.
    /// </summary>
    private enum OfflineState
    {
        Pending,
        Downloading,
        Finished,
        Error,
        Unknown,
    }

    private enum ClearScope
    {
        All,
        Finished,
        Error,
    }

    public OfflineDownloadManagerDialog(XamlRoot xamlRoot, string cloudPath)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _cloudPath = cloudPath;
        _grpc = App.Services.GetRequiredService<GrpcClientService>();

        Title = Loc.T("Offline_ManagerTitle");
        CloseButtonText = Loc.T("Common_Cancel");

        Opened += async (_, _) => await LoadAsync();
    }

    // ===== 加载 =====

    private async Task LoadAsync()
    {
        // A call made while a load is running returns at once and is not queued, so a refresh
        // pressed during a load is dropped.
        if (_isLoading) return;
        _isLoading = true;

        ErrorBar.IsOpen = false;
        // Runs with _isLoading already true, so an empty list shows the loading state while rows
        // from an earlier load stay visible.
        UpdateListState();
        // Both loaders catch their own exceptions, so one failing does not stop the other and
        // _isLoading is reset afterwards.
        await Task.WhenAll(LoadFilesAsync(), LoadQuotaAsync());
        _isLoading = false;
        Render();
    }

    private async Task LoadFilesAsync()
    {
        try
        {
            _files = await _grpc.ListOfflineFilesByPathAsync(_cloudPath);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            // Emptying the list makes the empty state appear next to the error bar.
            _files = new List<OfflineFile>();
            ShowError(ex.Message);
        }
    }

    private async Task LoadQuotaAsync()
    {
        try
        {
            var quota = await _grpc.GetOfflineQuotaInfoAsync(_cloudPath);
            // A null quota hides the panel instead of showing zeros.
            if (quota == null)
            {
                SetQuotaVisible(false);
                return;
            }

            // Total is floored at 1 so the bar never gets a zero maximum, and Used is clamped to
            // the bar range. For example, Total 0 and Used 0 give Maximum 1, Value 0 and the text
            // "0/0". Used 150 with Total 100 fills the bar while the text still reads "150/100".
            double max = Math.Max(quota.Total, 1);
            QuotaBar.Maximum = max;
            QuotaBar.Value = Math.Clamp(quota.Used, 0, max);
            QuotaText.Text = $"{quota.Used}/{quota.Total}";
            SetQuotaVisible(true);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            SetQuotaVisible(false);
        }
    }

    private void SetQuotaVisible(bool visible)
    {
        var visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        QuotaPanel.Visibility = visibility;
        QuotaDivider.Visibility = visibility;
    }

    // ===== 渲染 =====

    private void Render()
    {
        // Rows are rebuilt from scratch, so each button handler captures the OfflineFile object
        // currently held in _files.
        RowList.Children.Clear();
        foreach (var file in _files) RowList.Children.Add(BuildRow(file));
        UpdateListState();
    }

    private void UpdateListState()
    {
        // Exactly one of three views is shown: the loading state when a load runs with nothing to
        // show, the empty state when loading finished with no files, or the scroller otherwise.
        var isLoadingEmpty = _isLoading && _files.Count == 0;
        var isEmpty = !_isLoading && _files.Count == 0;

        LoadingState.Visibility = isLoadingEmpty ? Visibility.Visible : Visibility.Collapsed;
        EmptyState.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
        ListScroller.Visibility = isLoadingEmpty || isEmpty ? Visibility.Collapsed : Visibility.Visible;
    }

    private FrameworkElement BuildRow(OfflineFile file)
    {
        // Classified once per row; the result is reused for the icon, the brushes, the status text
        // and the optional controls.
        var status = Classify(file.Status);

        var row = new Grid
        {
            ColumnSpacing = 12,
            Padding = new Thickness(0, 4, 0, 4),
        };
        // The columns hold the icon, the stretching name and metadata, the progress bar, retry and
        // remove. Auto columns with no child take no width, so the remove button stays at the
        // right edge in every row.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // 状态图标
        var icon = new FontIcon
        {
            Glyph = StatusGlyph(status),
            FontSize = 20,
            Width = 24,
            Foreground = StatusBrush(status),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Hidden from the automation tree because the status text next to it carries the same
        // information.
        AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
        row.Children.Add(icon);

        // 名称 + 状态文本
        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock
        {
            Text = file.Name,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxLines = 1,
            Foreground = ThemeBrush("CDOnSurfaceBrush"),
        });
        var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        meta.Children.Add(new TextBlock
        {
            Text = ByteFormatter.Format(file.Size),
            FontSize = 12,
            Foreground = ThemeBrush("CDOnSurfaceVariantBrush"),
        });
        meta.Children.Add(new TextBlock
        {
            Text = StatusText(status, file.Progress),
            FontSize = 12,
            Foreground = StatusBrush(status),
        });
        text.Children.Add(meta);
        Grid.SetColumn(text, 1);
        row.Children.Add(text);

        // 进度条（仅下载中）
        if (status == OfflineState.Downloading)
        {
            // Values up to 1 count as fractions. For example, 0.42 becomes 42, and 1 becomes 100,
            // while 1.5 stays 1.5 percent. The automation name gets the truncated integer.
            var percent = Percent(file.Progress);
            var progress = new ProgressBar
            {
                Width = 80,
                Maximum = 100,
                Value = percent,
                VerticalAlignment = VerticalAlignment.Center,
            };
            AutomationProperties.SetName(progress, string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Loc.T("Offline_ProgressAutomationName"),
                (int)percent));
            Grid.SetColumn(progress, 2);
            row.Children.Add(progress);
        }

        // 重试按钮（仅错误任务）
        if (status == OfflineState.Error)
        {
            var retry = IconButton("\uE72C", "Offline_Retry", file.Name, ThemeBrush("CDOnSurfaceBrush"));
            // On success RestartAsync reloads the whole list, because the task's state has changed
            // on the server.
            retry.Click += async (_, _) => await RestartAsync(file);
            Grid.SetColumn(retry, 3);
            row.Children.Add(retry);
        }

        // 移除按钮
        var remove = IconButton("\uE711", "Offline_Remove", file.Name, ThemeBrush("CDOnSurfaceVariantBrush"));
        remove.Click += async (_, _) => await RemoveAsync(file);
        Grid.SetColumn(remove, 4);
        row.Children.Add(remove);

        return row;
    }

    /// <summary>
    /// helpText is the file name, which tells apart the otherwise identical buttons on each row for
    /// assistive technology. The localized label is used as both the automation name and the
    /// tooltip.
    /// </summary>
    private static Button IconButton(string glyph, string labelKey, string helpText, Brush foreground)
    {
        var label = Loc.T(labelKey);
        var button = new Button
        {
            Content = new FontIcon { Glyph = glyph, FontSize = 12, Foreground = foreground },
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(8, 4, 8, 4),
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(button, label);
        AutomationProperties.SetHelpText(button, helpText);
        ToolTipService.SetToolTip(button, label);
        return button;
    }

    // ===== 操作 =====

    private async Task RemoveAsync(OfflineFile file)
    {
        // deleteFiles is false, so only the task entry is removed. On success the local list is
        // patched without a server reload.
        var (success, error) = await _grpc.RemoveOfflineFilesAsync(
            _cloudPath, new[] { file.InfoHash }, deleteFiles: false);
        if (!success)
        {
            ShowError(error);
            return;
        }

        // Removes by reference; this works because the row captured the same object that _files
        // holds.
        _files.Remove(file);
        Render();
    }

    private async Task RestartAsync(OfflineFile file)
    {
        var (success, error) = await _grpc.RestartOfflineTaskAsync(
            _cloudPath, file.InfoHash);
        if (success)
        {
            await LoadAsync();
        }
        else
        {
            ShowError(error);
        }
    }

    private async void Refresh_Click(object sender, RoutedEventArgs e) => await LoadAsync();

    private void ClearCompleted_Click(object sender, RoutedEventArgs e) => AskClear(ClearScope.Finished);

    private void ClearErrors_Click(object sender, RoutedEventArgs e) => AskClear(ClearScope.Error);

    private void ClearAll_Click(object sender, RoutedEventArgs e) => AskClear(ClearScope.All);

    /// <summary>
    /// Sends nothing to the server. It stores the scope, shows the matching confirmation text and
    /// moves focus to the Cancel button of the overlay.
    /// </summary>
    private void AskClear(ClearScope scope)
    {
        _pendingClear = scope;
        ConfirmMessage.Text = Loc.T(scope switch
        {
            ClearScope.Finished => "Offline_ClearConfirmFinished",
            ClearScope.Error => "Offline_ClearConfirmError",
            _ => "Offline_ClearConfirmAll",
        });
        ConfirmOverlay.Visibility = Visibility.Visible;
        ConfirmCancelButton.Focus(FocusState.Programmatic);
    }

    private void ConfirmCancel_Click(object sender, RoutedEventArgs e) => HideConfirm();

    private void ConfirmOverlay_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // Only Escape closes the overlay and is marked handled; other keys keep routing.
        if (e.Key != Windows.System.VirtualKey.Escape) return;
        HideConfirm();
        e.Handled = true;
    }

    private void HideConfirm()
    {
        ConfirmOverlay.Visibility = Visibility.Collapsed;
        // After the overlay closes, focus moves to ClearButton.
        ClearButton.Focus(FocusState.Programmatic);
    }

    private async void ConfirmDelete_Click(object sender, RoutedEventArgs e)
    {
        // The overlay is closed before the server call is awaited.
        HideConfirm();
        // Clear-all is sent as a server-side filter with default for the second argument, not as a
        // list of hashes.
        if (_pendingClear == ClearScope.All)
        {
            var (success, error) = await _grpc.ClearOfflineFilesAsync(
                _cloudPath, default, FenleNoSrv.Protos.ClearOfflineFileRequest.Types.Filter.All);
            if (success) await LoadAsync();
            else ShowError(error);
            return;
        }

        // The Finished and Error scopes are resolved locally: only tasks in _files whose
        // classified state matches are sent, by InfoHash. Pending and Unknown tasks are never
        // included.
        var wanted = _pendingClear == ClearScope.Finished
            ? OfflineState.Finished
            : OfflineState.Error;
        var hashes = _files.Where(f => Classify(f.Status) == wanted)
                           .Select(f => f.InfoHash)
                           .ToList();
        // With no matching tasks, no request is sent and no reload happens.
        if (hashes.Count == 0) return;

        var (ok, message) = await _grpc.RemoveOfflineFilesAsync(_cloudPath, hashes, deleteFiles: false);
        if (ok) await LoadAsync();
        else ShowError(message);
    }

    // ===== 状态与样式 =====

    /// <summary>把不同的状态表示统一归类。数字是 0..3 的任务状态，文本是兜底。</summary>
    private static OfflineState Classify(string? raw)
    {
        // Null or empty statuses are Unknown.
        if (string.IsNullOrEmpty(raw)) return OfflineState.Unknown;

        // Numbers are parsed with the invariant culture and map directly, so "2" is Finished and
        // "7" is Unknown. NumberStyles.Integer also accepts surrounding whitespace and a sign.
        if (int.TryParse(raw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var n))
        {
            return n switch
            {
                0 => OfflineState.Pending,
                1 => OfflineState.Downloading,
                2 => OfflineState.Finished,
                3 => OfflineState.Error,
                _ => OfflineState.Unknown,
            };
        }

        // The text fallback is a case-insensitive substring match checked in a fixed order, and
        // the first hit wins. For example, "download_failed" is Downloading, because DOWNLOAD is
        // tested before FAIL.
        var s = raw.ToUpperInvariant();
        if (s.Contains("DOWNLOAD", StringComparison.Ordinal)) return OfflineState.Downloading;
        if (s.Contains("FINISH", StringComparison.Ordinal) || s.Contains("COMPLETE", StringComparison.Ordinal)) return OfflineState.Finished;
        if (s.Contains("ERROR", StringComparison.Ordinal) || s.Contains("FAIL", StringComparison.Ordinal)) return OfflineState.Error;
        if (s.Contains("INIT", StringComparison.Ordinal) || s.Contains("PEND", StringComparison.Ordinal) || s.Contains("WAIT", StringComparison.Ordinal)) return OfflineState.Pending;
        return OfflineState.Unknown;
    }

    private static string StatusGlyph(OfflineState status) => status switch
    {
        OfflineState.Pending => "\uE823",
        OfflineState.Downloading => "\uE896",
        OfflineState.Finished => "\uE930",
        OfflineState.Error => "\uE7BA",
        _ => "\uE897",
    };

    /// <summary>状态色复用已有的强调色 token。</summary>
    private static Brush StatusBrush(OfflineState status) => status switch
    {
        OfflineState.Downloading => ThemeBrush("CDAccentBlueBrush"),
        OfflineState.Finished => ThemeBrush("CDAccentGreenBrush"),
        OfflineState.Error => ThemeBrush("CDAccentRedBrush"),
        _ => ThemeBrush("CDOnSurfaceVariantBrush"),
    };

    /// <summary>
    /// Downloading shows a truncated percentage, so 0.999 becomes 99.9 and is shown as "99%". The
    /// other states use localized labels.
    /// </summary>
    private static string StatusText(OfflineState status, double progress)
    {
        return status switch
        {
            OfflineState.Downloading => string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}%", (int)Percent(progress)),
            OfflineState.Pending => Loc.T("Offline_StatusPending"),
            OfflineState.Finished => Loc.T("Offline_StatusCompleted"),
            OfflineState.Error => Loc.T("Offline_StatusError"),
            _ => Loc.T("Offline_StatusUnknown"),
        };
    }

    /// <summary>进度值可能是 0..1 或 0..100，归一化到 0..100。</summary>
    private static double Percent(double progress) =>
        Math.Clamp(progress <= 1 ? progress * 100 : progress, 0, 100);

    /// <summary>
    /// Looks the key up in the application resources on each call and casts the result to Brush.
    /// </summary>
    private static Brush ThemeBrush(string key) => (Brush)Application.Current.Resources[key];

    private void ShowError(string? message)
    {
        // A null or empty message falls back to the generic load-failed text.
        ErrorBar.Message = string.IsNullOrEmpty(message) ? Loc.T("Offline_LoadFailed") : message;
        ErrorBar.IsOpen = true;
    }
}
