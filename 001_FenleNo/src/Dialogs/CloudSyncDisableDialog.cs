/*
 * Disables account cloud sync through GrpcClientService.DisableCloudSyncAsync. The checkbox value
 * goes along as the request to also clear the cloud account list, and ticking it shows a warning
 * bar that cannot be dismissed. Clicking the primary button keeps the dialog open with a deferral
 * until the call returns. On success it sets ResultMessage and closes; on failure it shows the
 * error and stays open.
 */
using FenleNo.Core.Services;
using Microsoft.UI.Xaml.Controls;
using System;

namespace FenleNo.Dialogs;

/// <summary>
/// 停用账户云端同步。默认只在这台电脑停用；「同时清除云端上的账户列表」
/// 是额外选项，勾选后给一条不能关闭的警告再执行。
/// </summary>
public sealed class CloudSyncDisableDialog : ContentDialog {
    private readonly GrpcClientService _grpc;
    /// <summary>
    /// Its checked state is the clear-remote flag sent with the request, and an indeterminate
    /// (null) state counts as false.
    /// </summary>
    private readonly CheckBox _clearRemote = new();
    private readonly InfoBar _warning = new() {
        Message = Loc.T("CloudSync_ClearRemoteWarning"),
        Severity = InfoBarSeverity.Warning,
        IsOpen = false,
        IsClosable = false
    };
    private readonly InfoBar _error = new() {
        Severity = InfoBarSeverity.Error,
        IsOpen = false,
        IsClosable = false
    };

    /// <summary>
    /// Set while the request is in flight, so repeated primary clicks return early instead of
    /// sending a second request.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Set only on success, so it stays null when the user cancels or the call fails.
    /// </summary>
    public string? ResultMessage { get; private set; }

    public CloudSyncDisableDialog(GrpcClientService grpc) {
        _grpc = grpc;
        Title = Loc.T("CloudSync_DisableTitle");
        PrimaryButtonText = Loc.T("CloudSync_Disable");
        CloseButtonText = Loc.T("Common_Cancel");
        DefaultButton = ContentDialogButton.Close;

        _clearRemote.Content = Loc.T("CloudSync_ClearRemote");
        _clearRemote.Checked += (_, _) => _warning.IsOpen = true;
        _clearRemote.Unchecked += (_, _) => _warning.IsOpen = false;

        var content = new StackPanel { Spacing = 12, MinWidth = 420 };
        content.Children.Add(new TextBlock {
            Text = Loc.T("CloudSync_DisableText"),
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap
        });
        content.Children.Add(_clearRemote);
        content.Children.Add(_warning);
        content.Children.Add(_error);
        Content = content;

        PrimaryButtonClick += async (_, args) => {
            args.Cancel = true;                                 // 先保持打开，等结果
            if (_busy) {
                return;
            }
            // The deferral makes the dialog wait until Complete runs before it reads args.Cancel,
            // so setting Cancel to false after the await still closes it.
            var deferral = args.GetDeferral();
            _busy = true;
            PrimaryButtonText = Loc.T("CloudSync_Disabling");
            IsPrimaryButtonEnabled = false;
            _error.IsOpen = false;

            var (result, error) = await _grpc.DisableCloudSyncAsync(
                _clearRemote.IsChecked ?? false);

            _busy = false;
            PrimaryButtonText = Loc.T("CloudSync_Disable");
            IsPrimaryButtonEnabled = true;

            if (result != null) {
                // The cleared-cloud message wins over the pending-changes message when both flags
                // are true.
                ResultMessage = result.CloudDataCleared
                    ? Loc.T("CloudSync_DisabledCleared")
                    : result.PendingChangesSent
                        ? Loc.T("CloudSync_DisabledSent")
                        : Loc.T("CloudSync_Disabled");
                args.Cancel = false;                            // 关闭对话框
            } else {
                // Reuses the enable dialog's error text, which falls back to a generic
                // unknown-error string.
                _error.Message = CloudSyncEnableDialog.Describe(error);
                _error.IsOpen = true;
            }

            deferral.Complete();
        };
    }
}
