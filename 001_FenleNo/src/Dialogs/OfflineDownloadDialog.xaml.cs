/*
 * Collects one or more URLs or magnet links for an offline download into the given cloud folder
 * and exposes the cleaned list through Result when the primary button is clicked. Validate enables
 * that button only while the text box holds non-whitespace text. On opening, the dialog focuses
 * the box and then fetches the folder's offline quota over gRPC. The quota panel is shown only
 * when that call returns data.
 */
using System;
using System.Linq;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.Dialogs;

/// <summary>
/// "Add download task" dialog: the user supplies the URL(s) / magnet link(s)
/// and the cloud-side destination folder. Validation is client-side (shape
/// only).
/// </summary>
public sealed partial class OfflineDownloadDialog : ContentDialog
{
    /// <summary>
    /// Splitting on CR and LF separately leaves an empty piece inside each "\r\n" pair, which
    /// RemoveEmptyEntries then drops.
    /// </summary>
    private static readonly char[] LineSeparators = ['\r', '\n'];
    private readonly GrpcClientService _grpc;
    private readonly string _cloudPath;

    /// <summary>The list of URLs/magnets to add, normalized.</summary>
    public string[] Result { get; private set; } = [];

    /// <param name="xamlRoot">Window XamlRoot.</param>
    /// <param name="cloudPath">Cloud-side destination folder (already resolved).</param>
    public OfflineDownloadDialog(XamlRoot xamlRoot, string cloudPath)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _cloudPath = cloudPath;
        _grpc = App.Services.GetRequiredService<GrpcClientService>();

        Title = Loc.T("Offline_DownloadTitle");
        PrimaryButtonText = Loc.T("Common_Add");
        CloseButtonText = Loc.T("Common_Cancel");

        // An empty path is shown as the root "/".
        DestinationText.Text = string.IsNullOrEmpty(cloudPath) ? "/" : cloudPath;
        // Result stays an empty array unless the primary button is clicked.
        PrimaryButtonClick += (_, _) => Result = SplitUrls(UrlsBox.Text);
        Opened += async (_, _) =>
        {
            UrlsBox.Focus(FocusState.Programmatic);
            // Focus is set before the await, so the user can type while the quota loads.
            await LoadQuotaAsync();
        };
    }

    private void Validate(object sender, RoutedEventArgs e)
    {
        IsPrimaryButtonEnabled = UrlsBox.Text.Trim().Length > 0;
    }

    /// <summary>One URL/magnet per line; trims and drops empty lines,
    /// preserving the typed order.</summary>
    private static string[] SplitUrls(string text) => text
        .Split(LineSeparators, StringSplitOptions.RemoveEmptyEntries)
        .Select(line => line.Trim())
        .Where(line => line.Length > 0)
        .ToArray();

    private async System.Threading.Tasks.Task LoadQuotaAsync()
    {
        try
        {
            var quota = await _grpc.GetOfflineQuotaInfoAsync(_cloudPath);
            if (quota is null)
            {
                // A null quota returns without making the panel visible.
                return;
            }
            // Total is floored at 1 so Maximum is never zero. For example, Total 0 and Used 3 give
            // Maximum 1 and Value 1, while the text still reads "3/0".
            double total = Math.Max(quota.Total, 1L);
            QuotaBar.Maximum = total;
            QuotaBar.Value = Math.Clamp(quota.Used, 0d, total);
            QuotaText.Text = $"{quota.Used}/{quota.Total}";
            QuotaRemainingText.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Loc.T("Offline_QuotaRemaining"),
                quota.Remaining);
            QuotaPanel.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so the dialog stays usable without quota data.
            App.LogException(ex);
        }
    }
}
