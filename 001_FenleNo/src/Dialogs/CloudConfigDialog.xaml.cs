/*
 * Lets the user edit a cloud provider's CloudAPIConfig. The constructor shows the provider's
 * identity, takes numeric maxima from the config's limit fields with fallbacks, and loads the
 * current values. It also hides controls the provider does not support and builds an API proxy
 * section and a data proxy section into panels from the XAML. Result copies the controls back into
 * the same config instance and returns it, skipping hidden controls so their fields keep their
 * prior values. ProxyFields builds its controls in code and maps the combo box index straight to
 * ProxyType.
 */
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
namespace FenleNo.Dialogs;

public sealed partial class CloudConfigDialog : ContentDialog {
    private readonly CloudAPIConfig _config;
    private readonly ProxyFields _apiProxy;
    private readonly ProxyFields _dataProxy;

    public CloudConfigDialog(XamlRoot xamlRoot, CloudApi cloud, CloudAPIConfig config) {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = Loc.T("Cloud_Configuration");
        _config = config;

        Logo.Provider = cloud.ProviderKey;
        TitleText.Text = cloud.DisplayTitle;
        UserText.Text = cloud.UserName;
        UserText.Visibility = string.IsNullOrEmpty(cloud.UserName) ? Visibility.Collapsed : Visibility.Visible;

        // A limit that is absent or zero falls back to a fixed cap, for example 32 download
        // threads. Maxima are set before the values below, so loaded values meet the provider's
        // limits.
        MaxDownloadThreads.Maximum = config.HasMaxDownloadThreadsLimit && config.MaxDownloadThreadsLimit > 0
            ? config.MaxDownloadThreadsLimit : 32;
        BufferPoolSize.Maximum = config.HasMaxBufferPoolSizeMBLimit && config.MaxBufferPoolSizeMBLimit > 0
            ? config.MaxBufferPoolSizeMBLimit : 10240;
        MaxQps.Maximum = config.HasMaxQueriesPerSecondLimit && config.MaxQueriesPerSecondLimit > 0
            ? config.MaxQueriesPerSecondLimit : 100;

        MaxDownloadThreads.Value = config.MaxDownloadThreads;
        // When MaxUploadThreads is absent it shows 1 rather than the protobuf default of 0.
        MaxUploadThreads.Value = config.HasMaxUploadThreads ? config.MaxUploadThreads : 1;
        MinReadLength.Value = config.MinReadLengthKB;
        DefaultReadLength.Value = config.DefaultReadLengthKB;
        BufferPoolSize.Value = config.MaxBufferPoolSizeMB;
        MaxQps.Value = config.MaxQueriesPerSecond;
        ForceIpv4.IsOn = config.ForceIpv4;
        UseHttpDownload.IsOn = config.HasUseHttpDownload && config.UseHttpDownload;
        SupportDirectLink.IsOn = config.HasSupportDirectLink && config.SupportDirectLink;
        CustomUserAgent.Text = config.HasCustomUserAgent ? config.CustomUserAgent : "";

        // Hidden controls also act as flags in Result, where a hidden control's field is left
        // unchanged.
        MaxUploadThreads.Visibility = Vis(cloud.SupportsUploadThread);
        MaxQps.Visibility = Vis(cloud.SupportsQpsLimit);
        UseHttpDownload.Visibility = Vis(cloud.SupportsHttpDownload);

        _apiProxy = new ProxyFields(ApiProxyFields, config.ApiProxy, "CloudConfig_ApiProxy");
        _dataProxy = new ProxyFields(DataProxyFields, config.DataProxy, "CloudConfig_DataProxy");
    }

    private static Visibility Vis(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Updated settings; read after dialog confirmation.</summary>
    public CloudAPIConfig Result {
        get {
            // A cleared NumberBox reports NaN. Skipping it keeps the previous thread count instead
            // of casting NaN.
            if (!double.IsNaN(MaxDownloadThreads.Value))
                _config.MaxDownloadThreads = (uint)MaxDownloadThreads.Value;
            if (MaxUploadThreads.Visibility == Visibility.Visible)
                _config.MaxUploadThreads = (uint)MaxUploadThreads.Value;
            _config.MinReadLengthKB = (ulong)MinReadLength.Value;
            _config.DefaultReadLengthKB = (ulong)DefaultReadLength.Value;
            _config.MaxBufferPoolSizeMB = (ulong)BufferPoolSize.Value;
            if (MaxQps.Visibility == Visibility.Visible)
                _config.MaxQueriesPerSecond = MaxQps.Value;
            _config.ForceIpv4 = ForceIpv4.IsOn;
            // UseHttpDownload is written only when the provider supports it, matching the
            // visibility set in the constructor.
            if (UseHttpDownload.Visibility == Visibility.Visible)
                _config.UseHttpDownload = UseHttpDownload.IsOn;
            _config.SupportDirectLink = SupportDirectLink.IsOn;
            // A blank box stores an empty string.
            _config.CustomUserAgent = CustomUserAgent.Text.Trim();
            // Both proxies are always replaced with fresh ProxyInfo objects, even when the type is
            // System or None.
            _config.ApiProxy = _apiProxy.Build();
            _config.DataProxy = _dataProxy.Build();
            return _config;
        }
    }

    /// <summary>One proxy (api or data) section: type ComboBox + host/port
    /// rows.</summary>
    internal sealed class ProxyFields {
        private readonly ComboBox _type;
        private readonly TextBox _host;
        private readonly NumberBox _port;
        private readonly TextBox _user;
        private readonly PasswordBox _password;
        private readonly StackPanel _details;

        public ProxyFields(Panel container, ProxyInfo? existing, string labelKey) {
            _type = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            _host = new TextBox();
            // The port starts at 8080 within the valid TCP range 1–65535. A loaded nonzero port
            // replaces it.
            _port = new NumberBox { Minimum = 1, Maximum = 65535, Value = 8080 };
            _user = new TextBox();
            _password = new PasswordBox();
            _details = new StackPanel { Spacing = 10 };

            _type.Header = Loc.T("CloudConfig_ProxyType");
            // System / None / HTTP / SOCKS5 — the literal array order.
            foreach (var key in new[] { "CloudConfig_ProxySystem", "CloudConfig_ProxyNone",
                                        "CloudConfig_ProxyHttp", "CloudConfig_ProxySocks5" })
                _type.Items.Add(new ComboBoxItem { Content = Loc.T(key) });
            Automation(_type, Loc.T("CloudConfig_ProxyType"), labelKey);
            _host.Header = Loc.T("CloudConfig_ProxyHost");
            _port.Header = Loc.T("CloudConfig_ProxyPort");
            _port.SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact;
            _user.Header = Loc.T("CloudConfig_ProxyUsername");
            _password.Header = Loc.T("CloudConfig_ProxyPassword");
            Automation(_host, Loc.T("CloudConfig_ProxyHost"), labelKey);
            Automation(_port, Loc.T("CloudConfig_ProxyPort"), labelKey);
            Automation(_user, Loc.T("CloudConfig_ProxyUsername"), labelKey);
            Automation(_password, Loc.T("CloudConfig_ProxyPassword"), labelKey);

            _details.Children.Add(_host);
            _details.Children.Add(_port);
            _details.Children.Add(_user);
            _details.Children.Add(_password);

            container.Children.Add(_type);
            container.Children.Add(_details);

            // The enum value is used directly as the item index, so the item order above must
            // match ProxyType's numeric values. Without an existing proxy, item 0 is selected.
            _type.SelectedIndex = existing != null ? (int)existing.ProxyType : 0;
            if (existing != null) {
                _host.Text = existing.Host;
                // A stored port of 0 counts as unset and shows 8080.
                _port.Value = existing.Port == 0 ? 8080 : existing.Port;
                _user.Text = existing.HasUsername ? existing.Username : "";
                _password.Password = existing.HasPassword ? existing.Password : "";
            }
            // The handler is attached after the selection is loaded, so the explicit call below
            // applies the initial visibility.
            _type.SelectionChanged += (_, _) => UpdateDetailsVisibility();
            UpdateDetailsVisibility();
        }

        private static void Automation(FrameworkElement element, string field, string groupKey)
            => AutomationProperties.SetName(element, Loc.T(groupKey) + " — " + field);

        /// <summary>Details only show for manual proxying (HTTP/SOCKS5,
        /// indexes 2–3).</summary>
        private void UpdateDetailsVisibility()
            => _details.Visibility = _type.SelectedIndex >= 2 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Math.Max turns an empty selection (index -1) into 0. The port is truncated from double.
        /// Host and username are trimmed, but the password is kept as typed. Credentials are copied
        /// even when the details panel is hidden.
        /// </summary>
        public ProxyInfo Build() => new ProxyInfo {
            ProxyType = (ProxyType)Math.Max(0, _type.SelectedIndex),
            Host = _host.Text.Trim(),
            Port = (uint)_port.Value,
            Username = _user.Text.Trim(),
            Password = _password.Password,
        };
    }
}
