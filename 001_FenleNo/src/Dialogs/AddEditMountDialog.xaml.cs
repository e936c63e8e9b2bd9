using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace FenleNo.Dialogs;

/// <summary>
/// Dialog for adding/editing a mount point: a "parent directory" field (drive letter, or a local
/// folder to mount beneath) combined with a "name" field, a source folder picker, a drive-type
/// selector (local/network) where the OS offers the choice, an auto-mount toggle, and a live preview
/// of the resulting mount point.
/// </summary>
public sealed partial class AddEditMountDialog : ContentDialog
{
    private readonly bool _hasDriveLetters;
    private readonly bool _canMountBoth;

    private readonly string _formTitle;
    private readonly string _primaryText;
    private readonly string _closeText;

    // Non-null while a folder picker is open; completes with the picked path (null if canceled).
    private TaskCompletionSource<string?>? _pickerResult;

    /// <summary>The mount path being replaced when editing an existing entry, otherwise empty.</summary>
    public string OriginalMountPath { get; } = "";

    /// <summary>Fields entered by the user; populated when ShowAsync returns ContentDialogResult.Primary.</summary>
    public MountPoint Result { get; } = new();

    public AddEditMountDialog(XamlRoot xamlRoot, bool hasDriveLetters, bool canMountBoth, MountPoint? existing = null)
    {
        InitializeComponent();
        this.XamlRoot = xamlRoot;
        // Inherit the app's effective theme explicitly.
        RequestedTheme = ThemeService.Effective;
        _hasDriveLetters = hasDriveLetters;
        _canMountBoth = canMountBoth;
        _formTitle = Loc.T(existing == null ? "Mounts_AddTitle" : "Mounts_EditTitle");
        Title = _formTitle;
        _primaryText = Loc.T(existing == null ? "Common_Add" : "Common_Save");
        _closeText = Loc.T("Common_Cancel");
        PrimaryButtonText = _primaryText;
        CloseButtonText = _closeText;

        if (existing != null)
        {
            OriginalMountPath = existing.MountPath;
            (string parent, string name) = SplitMountPoint(existing.MountPath, existing.Name);
            MountParentBox.Text = parent;
            NameBox.Text = name;
            SourceBox.Text = existing.SourcePath;
            AutoMountSwitch.IsOn = existing.AutoMount;
            ReadOnlySwitch.IsOn = existing.ReadOnly;
            Result.IsLocalMount = existing.IsLocalMount;
        }
        else
        {
            Result.IsLocalMount = false; // default to a network mount
        }

        // Setting SelectedIndex raises OnDriveTypeChanged, which writes the same value back into
        // Result.IsLocalMount.
        DriveTypeCombo.SelectedIndex = Result.IsLocalMount ? 0 : 1;
        ApplyDriveTypeVisibility();
        UpdatePreview();
        UpdateValidity();
    }

    /// <summary>
    /// Joins the parent directory and name into the final mount path. Returns the parent unchanged when
    /// either part is empty, or when the parent ends with a drive-letter colon.
    /// </summary>
    internal static string CalculateMountPoint(string parent, string name)
    {
        if (parent.Length == 0 || name.Length == 0)
        {
            return parent;
        }

        // A bare drive letter is the mount point itself, so the name is not appended. For example,
        // "D:" with "Docs" gives "D:".
        if (parent.EndsWith(':'))
        {
            return parent;
        }

        // Trailing separators are trimmed and "/" is always used as the joiner. For example,
        // "C:\Mounts\" with "Work" gives "C:\Mounts/Work".
        return parent.TrimEnd('/', '\\') + "/" + name;
    }

    internal static bool IsDriveLetterPath(string path)
    {
        string t = path.TrimEnd('/', '\\');
        return t.Length == 2 && t[1] == ':';
    }

    /// <summary>Splits an existing mount path back into (parent directory, name) for the two-field editor.</summary>
    internal static (string parent, string name) SplitMountPoint(string mountPath, string storedName)
    {
        if (IsDriveLetterPath(mountPath))
        {
            // A drive-letter mount has no name in its path, so the stored name is used, with
            // "FenleNo" when that is empty.
            return (mountPath.TrimEnd('/', '\\'), storedName.Length > 0 ? storedName : "FenleNo");
        }

        string normalized = mountPath.TrimEnd('/', '\\');
        int slash = normalized.LastIndexOfAny(['/', '\\']);
        if (slash < 0)
        {
            // A path with no separator is treated as a name with no parent, which leaves the form
            // invalid until a parent is entered.
            return ("", normalized);
        }

        string parent = normalized[..slash];
        if (IsDriveLetterPath(parent))
        {
            // The separator is kept so "C:/Foo" splits into "C:/" and "Foo". A bare "C:" parent
            // would make CalculateMountPoint drop the name and yield "C:" instead of "C:/Foo".
            parent += "/"; // keep a trailing separator after a drive letter
        }

        return (parent, normalized[(slash + 1)..]);
    }

    private string CurrentMountPoint() => CalculateMountPoint(MountParentBox.Text.Trim(), NameBox.Text.Trim());

    private void OnFormChanged(object sender, RoutedEventArgs e)
    {
        ApplyDriveTypeVisibility();
        UpdatePreview();
        UpdateValidity();
    }

    private void OnDriveTypeChanged(object sender, SelectionChangedEventArgs e)
    {
        // Index 0 is Local and index 1 is Network, matching the item order in the XAML.
        Result.IsLocalMount = DriveTypeCombo.SelectedIndex == 0;
    }

    /// <summary>
    /// The local/network switch is offered only when both mount types are possible on the OS and, where
    /// drive letters exist, the mount point is a drive letter (or not entered yet).
    /// </summary>
    private void ApplyDriveTypeVisibility()
    {
        bool canChoose = _canMountBoth;
        if (canChoose && _hasDriveLetters)
        {
            string mp = CurrentMountPoint();
            // The mount point ends with ':' only when the parent is a bare drive letter, since
            // CalculateMountPoint then returns the parent unchanged.
            canChoose = mp.Length == 0 || mp.EndsWith(':');
        }

        DriveTypeCombo.Visibility = canChoose ? Visibility.Visible : Visibility.Collapsed;

        // A folder mount must be local, so the combo is forced back to Local even while it is
        // hidden.
        if (!canChoose && _hasDriveLetters)
        {
            // A folder mount point is necessarily local.
            Result.IsLocalMount = true;
            DriveTypeCombo.SelectedIndex = 0;
        }
    }

    private void UpdatePreview()
    {
        string parent = MountParentBox.Text.Trim();
        string name = NameBox.Text.Trim();
        if (parent.Length == 0 || name.Length == 0)
        {
            PreviewRow.Visibility = Visibility.Collapsed;
            return;
        }

        PreviewText.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, Loc.T("Mounts_FinalMountPoint"), CalculateMountPoint(parent, name));
        PreviewRow.Visibility = Visibility.Visible;
    }

    private void UpdateValidity()
    {
        string source = SourceBox.Text.Trim();
        IsPrimaryButtonEnabled = MountParentBox.Text.Trim().Length > 0
            && NameBox.Text.Trim().Length > 0
            && source.Length > 0
            && source.StartsWith('/');
    }

    private async void OnBrowseSourceClick(object sender, RoutedEventArgs e)
    {
        string current = SourceBox.Text.Trim();
        // The picker starts at the cloud root unless the typed source is already an absolute cloud
        // path.
        string? chosen = await PickFolderInlineAsync(Loc.T("Mounts_SelectSourceDir"), current.StartsWith('/') ? current : "/", FolderPickerMode.Cloud, false);
        if (chosen is null)
        {
            return;
        }

        SourceBox.Text = chosen;
        if (NameBox.Text.Trim().Length == 0)
        {
            string normalized = chosen.TrimEnd('/', '\\');
            int slash = normalized.LastIndexOfAny(['/', '\\']);
            // A trailing separator is trimmed first, so "/Media/Photos/" suggests the name
            // "Photos".
            string name = slash < 0 ? normalized : normalized[(slash + 1)..];
            if (name.Length > 0)
            {
                NameBox.Text = name;
            }
        }

        OnFormChanged(sender, e);
    }

    private async void OnBrowseMountClick(object sender, RoutedEventArgs e)
    {
        string parent = MountParentBox.Text.Trim();
        // A drive-letter parent is not passed as the start folder, so the picker opens at its root
        // listing instead.
        string start = parent.Length > 0 && !IsDriveLetterPath(parent) ? parent : "";
        string? chosen = await PickFolderInlineAsync(
            Loc.T("Mounts_SelectMountPoint"),
            start,
            FolderPickerMode.Local,
            _hasDriveLetters,
            Loc.T("Mounts_PickDriveOrFolder"));
        if (chosen is null)
        {
            return;
        }

        MountParentBox.Text = chosen;
        // Any pick other than a bare drive letter is a folder mount, which can only be local.
        if (_hasDriveLetters && !chosen.EndsWith(':'))
        {
            Result.IsLocalMount = true;
            DriveTypeCombo.SelectedIndex = 0;
        }

        OnFormChanged(sender, e);
    }

    /// <summary>
    /// Swaps the dialog's form body for a folder picker hosted in it (see
    /// <see cref="FolderPickerDialog.DetachForHosting"/>) and completes with the picked path, or null
    /// when the user cancels. Only one inline picker at a time.
    /// </summary>
    private Task<string?> PickFolderInlineAsync(string title, string initial, FolderPickerMode mode, bool disableRoot, string? rootWarning = null)
    {
        // A second request while a picker is open completes at once with null, so the caller
        // treats it exactly like a cancel.
        if (_pickerResult is not null)
        {
            return Task.FromResult<string?>(null);
        }

        var picker = new FolderPickerDialog(XamlRoot, title, initial, mode, mode == FolderPickerMode.Cloud, null, false, disableRoot, false, rootWarning, null);
        var page = picker.DetachForHosting(OnInlinePickerDismissed);
        // Fit the picker into the dialog's form area.
        page.Height = 500;
        // A NaN width lets the page size itself to the stretched host instead of a fixed width.
        page.Width = double.NaN;
        page.HorizontalAlignment = HorizontalAlignment.Stretch;

        _pickerResult = new TaskCompletionSource<string?>();
        PickerHost.Child = page;
        FormRoot.Visibility = Visibility.Collapsed;
        PickerHost.Visibility = Visibility.Visible;
        Title = title;
        // Empty button texts hide the dialog's own buttons while the picker supplies its own.
        PrimaryButtonText = "";
        CloseButtonText = "";
        picker.BeginHosted();
        return _pickerResult.Task;
    }

    private void OnInlinePickerDismissed(string? path)
    {
        PickerHost.Child = null;
        PickerHost.Visibility = Visibility.Collapsed;
        FormRoot.Visibility = Visibility.Visible;
        Title = _formTitle;
        PrimaryButtonText = _primaryText;
        CloseButtonText = _closeText;
        // The primary button's enabled state is recomputed because the form fields may have
        // changed.
        UpdateValidity();
        TaskCompletionSource<string?>? pending = _pickerResult;
        _pickerResult = null;
        // _pickerResult is cleared before completing the task so that code resuming from the await
        // can open another picker without being turned away by the one-at-a-time guard.
        pending?.TrySetResult(path);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // This runs only on the primary button, so Result holds the entered fields only after a
        // Primary result.
        PrimaryButtonClick += (_, _) =>
        {
            Result.MountPath = CurrentMountPoint();
            Result.SourcePath = SourceBox.Text.Trim();
            Result.Name = NameBox.Text.Trim();
            Result.AutoMount = AutoMountSwitch.IsOn;
            Result.ReadOnly = ReadOnlySwitch.IsOn;
            // Permissions are always reset to empty here.
            Result.Permissions = "";
        };
    }
}
