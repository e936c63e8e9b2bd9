/*
 * Shows the given recovery codes in a modal dialog: a warning, a read-only monospace box with one
 * code per line, and a count. The primary button copies every code to the clipboard and leaves the
 * dialog open.
 */
using FenleNo.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;

namespace FenleNo.Dialogs;

/// <summary>
/// 2FA 恢复码展示 + 一键复制
/// </summary>
public static class RecoveryCodesDialog
{
    public static async Task ShowAsync(Microsoft.UI.Xaml.XamlRoot root, IReadOnlyList<string> codes)
    {
        // The same joined text feeds the box and the copy handler, so the clipboard matches what
        // is shown. For example, ["a","b"] becomes "a", newline, "b".
        var text = string.Join(Environment.NewLine, codes);
        var tb = new TextBox { AcceptsReturn = true, IsReadOnly = true, Height = 240, FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Consolas") };
        tb.Text = text;
        AutomationProperties.SetName(tb, Loc.T("Security_2FA_RecoveryCodesTitle"));

        var panel = new StackPanel { Spacing = 10, MinWidth = 340 };
        panel.Children.Add(new TextBlock { Text = Loc.T("Security_2FA_RecoveryCodesWarning"), TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, Opacity = 0.8 });
        panel.Children.Add(tb);
        // The localized format string gets the count as {0}. An empty list shows 0 and an empty
        // box.
        panel.Children.Add(new TextBlock { Text = string.Format(Loc.T("Security_2FA_RecoveryCodesCount"), codes.Count), FontSize = 12, Opacity = 0.7 });

        var dlg = new ContentDialog
        {
            XamlRoot = root,
            Title = Loc.T("Security_2FA_RecoveryCodesTitle"),
            Content = panel,
            PrimaryButtonText = Loc.T("Security_2FA_CopyCodes"),
            CloseButtonText = Loc.T("Common_Close"),
            DefaultButton = ContentDialogButton.Close
        };

        // 主按钮作为「复制」— 不关闭 dialog,复制完继续展示
        dlg.PrimaryButtonClick += (_, args) =>
        {
            // Cancelling the click keeps the dialog open, so only the Close button dismisses it.
            args.Cancel = true;
            var pkg = new Windows.ApplicationModel.DataTransfer.DataPackage();
            pkg.SetText(text);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(pkg);
        };

        // Completes when the dialog closes. The button result is ignored.
        await dlg.ShowAsync();
    }
}
