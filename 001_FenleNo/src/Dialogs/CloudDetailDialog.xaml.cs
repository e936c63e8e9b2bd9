/*
 * Fills a read-only details dialog for one cloud mount from a CloudApi and an optional membership.
 * The constructor sets the header, then appends badges to the Badges panel and label/value rows to
 * the Rows panel, so what appears on screen follows the order of the calls. Text comes from Loc.T
 * keys, and colours come from brush keys in the application resources.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.Services;

namespace FenleNo.Dialogs
{
    /// <summary>
    /// 挂载点详情弹窗：品牌图标 / 标识（在线·只读·锁定）/ 空间配额 /
    /// 账户、昵称、根路径、会员、促销、多线程·QPS·HTTP 下载·事件监听。
    /// </summary>
    public sealed partial class CloudDetailDialog : ContentDialog
    {
        public CloudDetailDialog(XamlRoot xamlRoot, CloudApi cloud, CloudMembership? membership)
        {
            InitializeComponent();
            // A ContentDialog needs a XamlRoot before it is shown, so the caller passes the root
            // of the window it should open over.
            XamlRoot = xamlRoot;
            RequestedTheme = ThemeService.Effective;

            Title = Loc.T("Cloud_Details");
            Logo.Provider = cloud.ProviderKey;
            TitleText.Text = cloud.DisplayTitle;
            ProviderText.Text = CloudProviderInfo.DisplayName(cloud.ProviderKey);

            // 标识
            AddBadge(cloud.IsConnected ? "Cloud_Online" : "Cloud_Offline", cloud.IsConnected ? "CDAccentGreenBrush" : "CDAccentAmberBrush");
            // Read-only and locked badges come after the online/offline badge, so they always
            // appear in that order.
            if (cloud.IsReadOnly) AddBadge("Cloud_ReadOnly", "CDAccentAmberBrush");
            if (cloud.IsLocked) AddBadge("Cloud_Locked", "CDAccentAmberBrush");

            // 空间配额
            if (cloud.HasSpaceInfo)
            {
                // The quota section is shown only when space info exists; otherwise it keeps the
                // visibility set in the markup.
                QuotaSection.Visibility = Visibility.Visible;
                QuotaBar.Fraction = cloud.UsagePercentage;
                QuotaText.Text = cloud.QuotaText;
            }

            // 信息行
            AddRow("Cloud_AccountUser", cloud.UserName);
            if (!string.IsNullOrEmpty(cloud.NickName)) AddRow("Cloud_NickName", cloud.NickName);
            // A null or empty root path shows a dash so the row is never blank.
            AddRow("Cloud_RootPath", string.IsNullOrEmpty(cloud.Path) ? "—" : cloud.Path);
            if (membership != null) AddRow("Cloud_Membership", membership.Label);
            // The promotion row needs both the flag and a non-empty title; a flag with no title
            // adds nothing.
            if (cloud.HasPromotions && !string.IsNullOrEmpty(cloud.PromotionTitle)) AddRow("Cloud_Promotion", cloud.PromotionTitle);
            AddRow("Cloud_MultiThreadUpload", YesNo(cloud.SupportsUploadThread));
            AddRow("Cloud_QpsLimit", YesNo(cloud.SupportsQpsLimit));
            AddRow("Cloud_HttpDownload", YesNo(cloud.SupportsHttpDownload));
            AddRow("Cloud_EventListener", YesNo(cloud.HasEventListener));
        }

        /// <summary>
        /// Turns a capability flag into localized Yes/No text for the last four rows.
        /// </summary>
        private static string YesNo(bool value) => Loc.T(value ? "Common_Yes" : "Common_No");

        private void AddBadge(string key, string brushKey)
        {
            Badges.Children.Add(new CDBadge
            {
                Text = Loc.T(key),
                BackgroundColor = (Brush)Application.Current.Resources[brushKey],
                ForegroundColor = new SolidColorBrush(Colors.White),
            });
        }

        private void AddRow(string labelKey, string value)
        {
            var grid = new Grid();
            // The label column is only as wide as its text, and the value gets the rest of the
            // width. Long values such as paths wrap there instead of crowding the label.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var label = new TextBlock
            {
                Text = Loc.T(labelKey),
                FontSize = 12,
                Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"],
            };
            var val = new TextBlock
            {
                Text = value,
                FontSize = 12,
                FontWeight = Microsoft.UI.Text.FontWeights.Medium,
                Foreground = (Brush)Application.Current.Resources["CDOnSurfaceBrush"],
                TextAlignment = TextAlignment.Right,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
                Margin = new Thickness(12, 0, 0, 0),
            };
            // Only the value needs a column set; the label stays in column 0 by default.
            Grid.SetColumn(val, 1);

            grid.Children.Add(label);
            grid.Children.Add(val);
            Rows.Children.Add(grid);
        }
    }
}
