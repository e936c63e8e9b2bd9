/*
 * Collects a WebDAV user's name, root path, read-only and enabled flags and password, either to
 * add a user or to edit an existing one. The constructor fills the fields and computes validity.
 * Each input change, and each return from the folder picker, reruns UpdateValidity, which gates
 * the primary button. Browsing swaps the form for a folder picker hosted inside the same dialog,
 * then swaps back when the picker reports a path. The fields are copied into Result and Password
 * only when the primary button is clicked.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Dialogs;

/// <summary>WebDAV 用戶新增/編輯對話框</summary>
public sealed partial class DavUserDialog : ContentDialog
{
    /// <summary>
    /// Set once from whether an existing user was passed in; it drops the password requirement and
    /// never changes after construction.
    /// </summary>
    private readonly bool _isEdit;

    /// <summary>回傳的用戶資料</summary>
    public DavUser Result { get; } = new();

    public DavUserDialog(XamlRoot xamlRoot, DavUser? existing = null)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = FenleNo.Core.Services.ThemeService.Effective;

        _isEdit = existing != null;
        Title = Loc.T(_isEdit ? "WebDav_EditUser" : "WebDav_AddUser");
        PrimaryButtonText = Loc.T(_isEdit ? "Common_Save" : "Common_Add");
        CloseButtonText = Loc.T("Common_Cancel");

        if (existing != null)
        {
            UserNameBox.Text = existing.UserName;
            // When editing, the user name is shown but locked, and the placeholder tells the user
            // that an empty password keeps the current one.
            UserNameBox.IsEnabled = false;
            RootPathBox.Text = existing.RootPath;
            ReadOnlySwitch.IsOn = existing.ReadOnly;
            EnabledSwitch.IsOn = existing.IsEnabled;
            PasswordBox.PlaceholderText = Loc.T("WebDav_PasswordUnchanged");
        }

        UpdateValidity();
    }

    /// <summary>使用者填的明文密碼,留空時為 null 表示保持不變</summary>
    public string? Password { get; private set; }

    private void Validate(object sender, RoutedEventArgs e) => UpdateValidity();

    private void BrowseRootPath_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FolderPickerDialog(
            XamlRoot,
            Loc.T("WebDav_RootPath"),
            RootPathBox.Text.Trim() is { Length: > 0 } p ? p : "/",
            FolderPickerMode.Cloud);

        var content = picker.DetachForHosting(OnRootPathPicked);
        content.HorizontalAlignment = HorizontalAlignment.Stretch;
        content.VerticalAlignment = VerticalAlignment.Stretch;
        content.Width = double.NaN;
        content.Height = double.NaN;
        PickerHost.Child = content;

        MainLayer.Visibility = Visibility.Collapsed;
        PickerHost.Visibility = Visibility.Visible;
        // While the picker covers the form, the primary button is disabled and the empty close
        // text hides Cancel; OnRootPathPicked restores both.
        IsPrimaryButtonEnabled = false;
        CloseButtonText = "";

        picker.BeginHosted();
    }

    private void OnRootPathPicked(string? path)
    {
        PickerHost.Visibility = Visibility.Collapsed;
        PickerHost.Child = null;
        MainLayer.Visibility = Visibility.Visible;
        CloseButtonText = Loc.T("Common_Cancel");
        // A null or empty path, as from a dismissed picker, keeps the previous root path.
        if (!string.IsNullOrEmpty(path))
        {
            RootPathBox.Text = path;
        }
        UpdateValidity();
    }

    private void UpdateValidity()
    {
        var userNameOk = !string.IsNullOrWhiteSpace(UserNameBox.Text);
        // A password is required only when adding. The root must be non-blank and begin with '/':
        // "data" fails and "/data" passes, and because the text is checked untrimmed, " /data"
        // fails too.
        var passwordOk = _isEdit || !string.IsNullOrEmpty(PasswordBox.Password);
        var rootOk = !string.IsNullOrWhiteSpace(RootPathBox.Text) &&
                     RootPathBox.Text.StartsWith('/');
        IsPrimaryButtonEnabled = userNameOk && passwordOk && rootOk;

        // The error bar appears only for a typed path that lacks the leading slash; an empty path
        // just disables the button, with no message.
        ErrorBar.IsOpen = !rootOk && !string.IsNullOrWhiteSpace(RootPathBox.Text);
        if (ErrorBar.IsOpen)
        {
            ErrorBar.Message = Loc.T("WebDav_RootPathMustStartWithSlash");
        }
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        PrimaryButtonClick += (_, _) =>
        {
            Result.UserName = UserNameBox.Text.Trim();
            Result.RootPath = RootPathBox.Text.Trim();
            Result.ReadOnly = ReadOnlySwitch.IsOn;
            Result.IsEnabled = EnabledSwitch.IsOn;
            Result.Password = PasswordBox.Password;
            Password = string.IsNullOrEmpty(PasswordBox.Password) ? null : PasswordBox.Password;
        };
    }
}
