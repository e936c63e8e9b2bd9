/*
 * Enables account cloud sync after showing the user a comparison between local and cloud accounts.
 * When the dialog opens, and whenever Refresh is clicked, it fetches a preview and builds a
 * summary of counts and one row per account, each with a screen-reader name. When the cloud
 * already has data, it also shows a choice of sync direction. A warning appears whenever the
 * chosen direction would drop accounts or overwrite differing ones. Enable sends the chosen
 * direction with the CloudDataVersion of the preview the user saw; if the reply says the preview
 * is stale, the dialog reloads it so the user can decide again. The _busy flag and the
 * button-enabled states are shared by loading and submitting, so only one request runs at a time.
 */
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using FenleNoSrv.Protos;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;

namespace FenleNo.Dialogs;

/// <summary>
/// 启用账户云端同步。打开时先取一次比较预览，摘要和逐条账户
/// 都带读屏名称；提交时带着看到的 CloudDataVersion，
/// 预览过期时重新取一次预览让用户重新决定。
/// </summary>
public sealed class CloudSyncEnableDialog : ContentDialog {
    private readonly GrpcClientService _grpc;
    private readonly StackPanel _loading;
    private readonly StackPanel _previewPanel;
    private readonly InfoBar _warning;
    private readonly InfoBar _error;

    /// <summary>
    /// Null when the preview reports no cloud data; LocalFirst is then false.
    /// </summary>
    private RadioButtons? _strategy;
    /// <summary>
    /// The last loaded preview. It is null after a failed load, which makes the primary click
    /// return without doing anything.
    /// </summary>
    private CloudSyncPreview? _preview;
    private bool _busy;

    public string? ResultMessage { get; private set; }

    public CloudSyncEnableDialog(GrpcClientService grpc) {
        _grpc = grpc;
        Title = Loc.T("CloudSync_EnableTitle");
        PrimaryButtonText = Loc.T("CloudSync_Enable");
        SecondaryButtonText = Loc.T("Common_Refresh");
        CloseButtonText = Loc.T("Common_Cancel");
        DefaultButton = ContentDialogButton.Close;
        // Stays disabled until a preview has loaded, because submitting needs its
        // CloudDataVersion.
        IsPrimaryButtonEnabled = false;

        _loading = new StackPanel {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Visibility = Visibility.Collapsed
        };
        _loading.Children.Add(new ProgressRing { IsActive = true, Width = 18, Height = 18 });
        _loading.Children.Add(new TextBlock { Text = Loc.T("CloudSync_PreviewLoading") });

        _previewPanel = new StackPanel { Spacing = 10 };
        _warning = new InfoBar {
            Severity = InfoBarSeverity.Warning,
            IsOpen = false,
            IsClosable = false
        };
        _error = new InfoBar {
            Severity = InfoBarSeverity.Error,
            IsOpen = false,
            IsClosable = false
        };

        var content = new StackPanel { Spacing = 12, MinWidth = 460 };
        content.Children.Add(_loading);
        content.Children.Add(_previewPanel);
        content.Children.Add(_warning);
        content.Children.Add(_error);

        // The height cap makes a long account list scroll inside the dialog instead of growing it.
        Content = new ScrollViewer { Content = content, MaxHeight = 560 };

        Opened += async (_, _) => await LoadPreviewAsync(clearError: true);

        SecondaryButtonClick += async (_, args) => {
            // Refresh never closes the dialog; it only reloads the preview in place.
            args.Cancel = true;
            if (_busy) {
                return;
            }
            var deferral = args.GetDeferral();
            await LoadPreviewAsync(clearError: true);
            deferral.Complete();
        };

        PrimaryButtonClick += async (_, args) => {
            // Only the success branch below sets Cancel back to false before the deferral
            // completes, so the stale and error paths leave the dialog open.
            args.Cancel = true;
            if (_busy || _preview == null) {
                return;
            }
            var deferral = args.GetDeferral();
            _busy = true;
            PrimaryButtonText = Loc.T("CloudSync_Enabling");
            IsPrimaryButtonEnabled = false;
            IsSecondaryButtonEnabled = false;
            _error.IsOpen = false;

            var (result, stale, error) = await _grpc.EnableCloudSyncAsync(
                LocalFirst, _preview.CloudDataVersion);

            _busy = false;
            PrimaryButtonText = Loc.T("CloudSync_Enable");
            // The primary button is not re-enabled here. On success the dialog closes, on a stale
            // reply LoadPreviewAsync re-enables it once a new preview arrives, and the error
            // branch re-enables it itself.
            IsSecondaryButtonEnabled = true;

            if (result != null) {
                var message = string.Format(Loc.T("CloudSync_EnabledResult"),
                    result.AccountsAdded, result.AccountsUpdated, result.AccountsRemoved);
                if (!result.Uploaded) {
                    message += " " + Loc.T("CloudSync_UploadQueued");
                }
                ResultMessage = message;
                args.Cancel = false;                            // 关闭对话框
            } else if (stale) {
                // 预览已经不是云端现状，重新算一遍再确认
                ShowError(Loc.T("CloudSync_PreviewOutdated"));
                // clearError is false so the outdated-preview message stays visible while the
                // fresh preview loads.
                await LoadPreviewAsync(clearError: false);
            } else {
                IsPrimaryButtonEnabled = true;
                ShowError(Describe(error));
            }

            deferral.Complete();
        };
    }

    /// <summary>
    /// Index 1 is the local-first option, the second one added. The default index 0 and a missing
    /// strategy control both mean remote-first.
    /// </summary>
    private bool LocalFirst => _strategy?.SelectedIndex == 1;

    /// <summary>
    /// Disables both buttons and clears the old rows and warning before awaiting, so nothing from
    /// the previous preview can be submitted while the fetch runs. If the fetch fails, the primary
    /// button stays disabled until a later refresh succeeds.
    /// </summary>
    private async System.Threading.Tasks.Task LoadPreviewAsync(bool clearError) {
        _busy = true;
        IsPrimaryButtonEnabled = false;
        IsSecondaryButtonEnabled = false;
        if (clearError) {
            _error.IsOpen = false;
        }
        _loading.Visibility = Visibility.Visible;
        _previewPanel.Children.Clear();
        _warning.IsOpen = false;

        var (preview, error) = await _grpc.PreviewCloudSyncAsync();
        _busy = false;
        _loading.Visibility = Visibility.Collapsed;
        IsSecondaryButtonEnabled = true;

        // Assigned even when null, so a failed refresh discards the earlier preview instead of
        // letting it be submitted.
        _preview = preview;
        if (preview == null) {
            ShowError(Describe(error));
            return;
        }
        BuildPreview(preview);
        UpdateWarning();
        IsPrimaryButtonEnabled = true;
    }

    private void BuildPreview(CloudSyncPreview preview) {
        if (!preview.CloudHasData) {
            _previewPanel.Children.Add(new TextBlock {
                Text = Loc.T("CloudSync_NoCloudData"),
                TextWrapping = TextWrapping.Wrap
            });
        }

        _previewPanel.Children.Add(Heading(Loc.T("CloudSync_Summary")));

        var summary = new StackPanel { Spacing = 2 };
        summary.Children.Add(SummaryLine(CloudSyncAccountState.Same, preview.SameCount));
        summary.Children.Add(SummaryLine(CloudSyncAccountState.Differ, preview.DifferCount));
        summary.Children.Add(SummaryLine(CloudSyncAccountState.OnlyLocal, preview.OnlyLocalCount));
        summary.Children.Add(SummaryLine(CloudSyncAccountState.OnlyCloud, preview.OnlyCloudCount));
        _previewPanel.Children.Add(summary);

        // The account heading and list are added only when the preview contains at least one
        // account.
        if (preview.Accounts.Count > 0) {
            _previewPanel.Children.Add(Heading(Loc.T("CloudSync_Accounts")));
            var list = new StackPanel { Spacing = 8 };
            AutomationProperties.SetName(list, Loc.T("CloudSync_Accounts"));
            foreach (var account in preview.Accounts) {
                list.Children.Add(AccountRow(account));
            }
            _previewPanel.Children.Add(list);
        }

        // Reset on every rebuild so a preview without cloud data does not keep an old strategy
        // control, which would make LocalFirst return a stale choice.
        _strategy = null;
        if (preview.CloudHasData) {
            _strategy = new RadioButtons {
                Header = Loc.T("CloudSync_Strategy")
            };
            _strategy.Items.Add(StrategyOption(Loc.T("CloudSync_RemoteFirst"),
                Loc.T("CloudSync_RemoteFirstHint")));
            _strategy.Items.Add(StrategyOption(Loc.T("CloudSync_LocalFirst"),
                Loc.T("CloudSync_LocalFirstHint")));
            _strategy.SelectedIndex = 0;
            // Changing the direction changes which side's unique accounts get dropped, so the
            // warning is recomputed.
            _strategy.SelectionChanged += (_, _) => UpdateWarning();
            _previewPanel.Children.Add(_strategy);
        }
    }

    private void UpdateWarning() {
        var preview = _preview;
        if (preview == null || !preview.CloudHasData) {
            _warning.IsOpen = false;
            return;
        }

        // 按所选方向会丢掉一边的独有账户，或有内容不同的账户时才警告。
        uint dropped = LocalFirst ? preview.OnlyCloudCount : preview.OnlyLocalCount;
        // Example: remote-first with OnlyLocalCount 3 and DifferCount 0 gives dropped 3, so the
        // warning shows. Local-first with OnlyCloudCount 0 and DifferCount 0 hides it.
        if (dropped == 0 && preview.DifferCount == 0) {
            _warning.IsOpen = false;
            return;
        }

        // The warning text is chosen by direction and formatted with {0} as the dropped count and
        // {1} as the differing count.
        _warning.Message = string.Format(Loc.T(
            LocalFirst ? "CloudSync_LocalFirstWarning" : "CloudSync_RemoteFirstWarning"),
            dropped, preview.DifferCount);
        _warning.IsOpen = true;
    }

    private void ShowError(string message) {
        _error.Message = message;
        _error.IsOpen = true;
    }

    /// <summary>
    /// Also used by the disable dialog. It falls back to the generic unknown-error text when the
    /// mapped message is null or empty.
    /// </summary>
    internal static string Describe(string? error) {
        var text = GrpcErrorMessage.Describe(error);
        return string.IsNullOrEmpty(text) ? Loc.T("Common_UnknownError") : text;
    }

    /// <summary>
    /// Returns null when the key is missing or the resource is not a Brush; callers then keep the
    /// default foreground.
    /// </summary>
    internal static Brush? ThemeBrush(string key) {
        return Application.Current.Resources.TryGetValue(key, out var value)
            ? value as Brush
            : null;
    }

    private static TextBlock Heading(string text) {
        var block = new TextBlock { Text = text, FontWeight = FontWeights.SemiBold };
        // The level-3 heading lets screen-reader users jump between the summary and account
        // sections.
        AutomationProperties.SetHeadingLevel(block, AutomationHeadingLevel.Level3);
        return block;
    }

    private static string StateLabel(CloudSyncAccountState state) {
        // Differ and any value not listed here both get the "differ" label.
        return state switch {
            CloudSyncAccountState.Same => Loc.T("CloudSync_StateSame"),
            CloudSyncAccountState.OnlyLocal => Loc.T("CloudSync_StateOnlyLocal"),
            CloudSyncAccountState.OnlyCloud => Loc.T("CloudSync_StateOnlyCloud"),
            _ => Loc.T("CloudSync_StateDiffer"),
        };
    }

    private static UIElement SummaryLine(CloudSyncAccountState state, uint count) {
        var grid = new Grid { ColumnSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        grid.Children.Add(new TextBlock { Text = StateLabel(state) });
        var countBlock = new TextBlock { Text = count.ToString(), FontWeight = FontWeights.SemiBold };
        Grid.SetColumn(countBlock, 1);
        grid.Children.Add(countBlock);

        // The grid is announced as one item, such as "label: 5", instead of as two separate text
        // blocks.
        AutomationProperties.SetName(grid, StateLabel(state) + ": " + count);
        return grid;
    }

    private static UIElement AccountRow(CloudSyncAccountDiff account) {
        // 账户名、本机路径和云端路径各占一行，读屏时合起来读一条长句。
        var row = new StackPanel { Spacing = 2 };
        var spoken = new List<string>();

        // Each visible line is also recorded for the spoken name, so what is read aloud follows
        // the on-screen order.
        void Line(string text, bool secondary) {
            var block = new TextBlock {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                FontSize = secondary ? 12 : 14
            };
            if (secondary) {
                var brush = ThemeBrush("CDOnSurfaceVariantBrush");
                if (brush != null) {
                    block.Foreground = brush;
                }
            }
            row.Children.Add(block);
            spoken.Add(text);
        }

        Line(account.CloudName + " · " + account.UserName, false);
        // Empty paths are skipped both on screen and in the spoken name.
        if (account.LocalPath.Length > 0) {
            Line(string.Format(Loc.T("CloudSync_LocalPath"), account.LocalPath), true);
        }
        if (account.CloudPath.Length > 0) {
            Line(string.Format(Loc.T("CloudSync_CloudPath"), account.CloudPath), true);
        }
        Line(account.LocalDoNotSync
            ? StateLabel(account.State) + " · " + Loc.T("CloudSync_LocalOnly")
            : StateLabel(account.State), true);
        if (account.LocalDoNotSync) {
            // 本机标为不同步的账户单独给出提示。
            Line(Loc.T("CloudSync_LocalOnlyHint"), true);
        }

        // The whole row is announced as one entry, with its lines joined by commas.
        AutomationProperties.SetName(row, string.Join(", ", spoken));
        return row;
    }

    private static RadioButton StrategyOption(string title, string hint) {
        var content = new StackPanel { Spacing = 2 };
        content.Children.Add(new TextBlock { Text = title, TextWrapping = TextWrapping.Wrap });
        var hintBlock = new TextBlock { Text = hint, FontSize = 12, TextWrapping = TextWrapping.Wrap };
        var brush = ThemeBrush("CDOnSurfaceVariantBrush");
        if (brush != null) {
            hintBlock.Foreground = brush;
        }
        content.Children.Add(hintBlock);

        // The automation name is the title and the help text is the hint, so screen readers get
        // both without reading the nested panel.
        var option = new RadioButton { Content = content };
        AutomationProperties.SetName(option, title);
        AutomationProperties.SetHelpText(option, hint);
        return option;
    }
}
