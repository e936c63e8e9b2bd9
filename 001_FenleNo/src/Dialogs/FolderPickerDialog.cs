/*
 * Lets the user browse the cloud tree or the local file system, both listed through the gRPC
 * client service, and pick a destination folder, or a file when extensions are given, reporting
 * the choice through Result, ResultFileName and Action. Opening the dialog, or BeginHosted once
 * its body is detached into another host, restores the saved-last-path settings and starts the
 * first load. Every later move goes through NavigateTo, which rebuilds the breadcrumbs,
 * revalidates the action buttons and reloads. Loaded rows are cached in _folders and _files, and
 * ApplyFilter rebuilds the bound _rows collection from them. Locked encrypted folders open a
 * password overlay that unlocks through the service before navigating in, and every exit goes
 * through Dismiss.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace FenleNo.Dialogs;

/// <summary>
/// Outcome of the picker; Action stays at Cancel until a file row or a commit button records a
/// different choice.
/// </summary>
public enum FolderPickerAction
{
    Cancel,
    Select,
    Move,
    Copy,
}

/// <summary>
/// "选择文件夹" Dialog。
/// 包含主面板和加密文件夹解锁面板（PasswordBox）。
/// </summary>
public sealed partial class FolderPickerDialog : ContentDialog
{
    private readonly GrpcClientService _grpc;
    private readonly SettingsStore _settings;
    private readonly FolderPickerMode _mode;
    private readonly string _initialPath;
    private readonly bool _showCreateFolderButton;
    private readonly IReadOnlyList<string> _sourcePaths;
    private readonly bool _showDualButtons;
    private readonly bool _disableRoot;
    private readonly bool _blockReadOnlyDest;
    private readonly string? _rootWarning;
    /// <summary>
    /// Set by NavigateTo from the row being entered; InvalidReason only consults it when the picker
    /// is a write destination.
    /// </summary>
    private bool _currentFolderReadOnly;
    private bool _isLoading;
    /// <summary>
    /// Set by Commit; any later UpdateActions then disables every action button and Cancel.
    /// </summary>
    private bool _isSelecting;
    /// <summary>
    /// Belongs to the newest LoadAsync; replacing and cancelling it stops an older load from
    /// publishing its rows over the newer listing.
    /// </summary>
    private CancellationTokenSource? _loadCts;
    /// <summary>
    /// Bound to FolderList; only ApplyFilter refills it, so the list always shows a filtered view
    /// of _folders and _files.
    /// </summary>
    private readonly ObservableCollection<FolderPickerRow> _rows = new();

    /// <summary>
    /// Unfiltered, sorted results of the last completed load, kept so typing in the filter never
    /// needs a reload.
    /// </summary>
    private List<FolderPickerRow> _folders = new();
    /// <summary>
    /// An empty string is the root in both modes; SelectedPath reports the cloud root as "/".
    /// </summary>
    private string _currentPath = "";
    private string _filterText = "";

    /// <summary>
    /// Cloud and local modes use separate keys, so each remembers its own toggle state and last
    /// folder.
    /// </summary>
    private const string CloudSaveLastKey = "folder_selector_save_last";
    private const string CloudLastPathKey = "folder_selector_last_path";
    private const string LocalSaveLastKey = "local_folder_selector_save_last";
    private const string LocalLastPathKey = "local_folder_selector_last_path";
    private string _lastSavedPath = "";
    /// <summary>
    /// Null means the picker chooses folders. Otherwise it holds extensions without a dot, compared
    /// case-insensitively.
    /// </summary>
    private readonly HashSet<string>? _pickFileExtensions;
    private List<FolderPickerRow> _files = new();
    /// <summary>
    /// The locked folder row whose password overlay is open, or null when the overlay is closed.
    /// </summary>
    private FolderPickerRow? _unlockTarget;
    private bool _unlockInProgress;

    public FolderPickerDialog(
        XamlRoot xamlRoot,
        string title,
        string initialPath = "/",
        FolderPickerMode mode = FolderPickerMode.Cloud,
        bool? showCreateFolderButton = null,
        IReadOnlyList<string>? sourcePaths = null,
        bool showDualButtons = false,
        bool disableRoot = false,
        bool blockReadOnlyDest = false,
        string? rootWarning = null,
        IReadOnlyCollection<string>? pickFileExtensions = null)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = title;
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _settings = App.Services.GetRequiredService<SettingsStore>();
        _mode = mode;
        _initialPath = initialPath;
        // The create-folder row is offered unless the caller explicitly passes false.
        _showCreateFolderButton = showCreateFolderButton ?? true;
        _sourcePaths = sourcePaths ?? Array.Empty<string>();
        _showDualButtons = showDualButtons;
        _disableRoot = disableRoot;
        _blockReadOnlyDest = blockReadOnlyDest;
        _rootWarning = rootWarning;
        _pickFileExtensions = pickFileExtensions == null
            ? null
            : new HashSet<string>(pickFileExtensions, StringComparer.OrdinalIgnoreCase);
        FolderList.ItemsSource = _rows;
        // The save-last row is only shown in cloud mode, yet Begin and Commit still read the
        // toggle in both modes through the mode-specific keys.
        SaveLastRow.Visibility = mode == FolderPickerMode.Cloud
            ? Visibility.Visible
            : Visibility.Collapsed;
        MoveButton.Visibility = showDualButtons ? Visibility.Visible : Visibility.Collapsed;
        CopyButton.Visibility = showDualButtons ? Visibility.Visible : Visibility.Collapsed;
        // Select is hidden in dual-button mode and in file mode, where clicking a file row commits
        // instead.
        SelectButton.Visibility = showDualButtons || IsFilePicker
            ? Visibility.Collapsed
            : Visibility.Visible;

        Opened += OnOpened;
        // Closing the dialog cancels any listing still in flight.
        Closed += delegate { _loadCts?.Cancel(); };
    }

    public string Result { get; private set; }
    public FolderPickerAction Action { get; private set; } = FolderPickerAction.Cancel;
    public string ResultFileName { get; private set; }

    private bool IsFilePicker => _pickFileExtensions != null;

    /// <summary>
    /// Read-only folders are rejected only when items are being moved or copied in, meaning source
    /// paths were given, or when the caller asked to block them.
    /// </summary>
    private bool IsWriteDestination => _sourcePaths.Count > 0 || _blockReadOnlyDest;

    private void OnOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        Begin();
    }

    private bool IsCloud => _mode == FolderPickerMode.Cloud;

    /// <summary>
    /// In local mode the root stays an empty string, and UpdateActions keeps the commit buttons
    /// disabled there.
    /// </summary>
    private string SelectedPath =>
        IsCloud && _currentPath.Length == 0
            ? "/"
            : _currentPath;

    private Action<string>? _hostedDismiss;

    /// <summary>
    /// Hands the picker body to another host. From then on Dismiss calls onDismissed with Result
    /// instead of hiding the dialog, and the host starts loading with BeginHosted.
    /// </summary>
    public FrameworkElement DetachForHosting(Action<string> onDismissed)
    {
        _hostedDismiss = onDismissed;
        var body = PickerBody;
        Content = null;
        return body;
    }

    public void BeginHosted() => Begin();

    private void Begin()
    {
        SaveLastToggle.IsOn = _settings.GetBool(IsCloud ? CloudSaveLastKey : LocalSaveLastKey);
        _lastSavedPath = _settings.Get(IsCloud ? CloudLastPathKey : LocalLastPathKey);
        GoToLastSavedButton.Visibility = _lastSavedPath.Length > 0
            ? Visibility.Visible
            : Visibility.Collapsed;

        // An empty or "/" initial path leaves _currentPath empty, which is the root of either
        // mode.
        if (_initialPath.Length > 0 && _initialPath != "/")
        {
            _currentPath = _initialPath;
        }

        RebuildBreadcrumbs();
        UpdateActions();
        _ = LoadAsync();
    }
    /// <summary>
    /// Each call cancels the previous load. The check after the try catches a load that finished
    /// enumerating just as it was superseded, so stale rows never replace newer ones. Other errors
    /// are logged, and whatever was collected is still shown.
    /// </summary>
    private async Task LoadAsync()
    {
        _loadCts?.Cancel();
        var cts = new CancellationTokenSource();
        _loadCts = cts;
        SetLoading(true);

        var folders = new List<FolderPickerRow>();
        var files = new List<FolderPickerRow>();
        try
        {
            if (IsCloud)
            {
                // Directories become folder rows. Other entries are kept only if Wanted accepts
                // their extension, so a folder picker lists no files.
                await foreach (var file in _grpc.GetSubFilesAsync(_currentPath, cts.Token))
                {
                    if (file.IsDirectory)
                        folders.Add(RowForFile(file));
                    else if (Wanted(file.Name))
                        files.Add(NewFileRow(file.Name, file.Path));
                }
            }
            else
            {
                // Local mode lists folders only, each labelled by the last segment of its path.
                await foreach (var path in _grpc.LocalGetSubFilesAsync(_currentPath, cts.Token))
                    folders.Add(NewFolderRow(LocalDisplayName(path), path));
            }
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex) { App.LogException(ex); }
        if (cts.IsCancellationRequested) return;

        // Both lists are sorted by label, ignoring case. ApplyFilter then places every folder
        // ahead of every file.
        folders.Sort((a, b) => string.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase));
        files.Sort((a, b) => string.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase));
        _folders = folders;
        _files = files;
        SetLoading(false);
        ApplyFilter();
    }

    /// <summary>
    /// Example: "Report.PDF" gives ".PDF", trimmed to "PDF", which matches an entry "pdf" because
    /// the set ignores case.
    /// </summary>
    private bool Wanted(string name) =>
        _pickFileExtensions != null
        && _pickFileExtensions.Contains(Path.GetExtension(name).TrimStart('.'));

    private static FolderPickerRow NewFileRow(string name, string path) =>
        new()
        {
            Kind = FolderPickerRowKind.File,
            Label = name,
            Path = path,
            AutomationName = name,
        };

    /// <summary>
    /// Example: "C:\Data\Photos\" trims to "C:\Data\Photos" and yields "Photos". A path made only
    /// of separators yields "/", and one with no separator is returned as it is.
    /// </summary>
    private static string LocalDisplayName(string path)
    {
        var trimmed = path.TrimEnd('/', '\\');
        if (trimmed.Length == 0)
        {
            return "/";
        }
        var index = trimmed.LastIndexOfAny(new[] { '/', '\\' });
        return index < 0 ? trimmed : trimmed[(index + 1)..];
    }

    private FolderPickerRow NewFolderRow(string name, string path) =>
        new()
        {
            Kind = FolderPickerRowKind.Folder,
            Label = name,
            Path = path,
            AutomationName = name,
        };

    private FolderPickerRow RowForFile(FileItem file)
    {
        // The encrypted or unlocked state is only appended to the accessible name; the visible
        // label stays the plain file name.
        var locked = file.IsEncrypted && file.IsLocked;
        var unlocked = file.IsEncrypted && !file.IsLocked;
        var name = file.Name;
        if (locked)
        {
            name += ", " + Loc.T("Files_EncryptedFolder");
        }
        else if (unlocked)
        {
            name += ", " + Loc.T("Files_UnlockedFolder");
        }
        return new FolderPickerRow
        {
            Kind = FolderPickerRowKind.Folder,
            Label = file.Name,
            Path = file.Path,
            IsCloudRoot = file.IsCloudRoot,
            ProviderKey = file.IsCloudRoot
                ? CloudProviderInfo.KeyForCloudApiName(file.Name)
                : "fenleno",
            IsReadOnly = false,
            IsLocked = locked,
            IsUnlocked = unlocked,
            IsSelectable = true,
            AutomationName = name,
        };
    }

    /// <summary>
    /// Showing the spinner hides the empty state. Hiding it leaves the empty state for ApplyFilter
    /// to decide.
    /// </summary>
    private void SetLoading(bool loading)
    {
        _isLoading = loading;
        LoadingRing.IsActive = loading;
        LoadingRing.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        if (loading)
        {
            EmptyState.Visibility = Visibility.Collapsed;
        }
    }

    private void OnFilterChanged(object sender, TextChangedEventArgs e)
    {
        // Every edit, including ClearFilter setting the text to empty, refilters the cached rows
        // in place.
        _filterText = FilterBox.Text;
        ClearFilterButton.Visibility = _filterText.Length > 0
            ? Visibility.Visible
            : Visibility.Collapsed;
        ApplyFilter();
    }

    private void OnClearFilterClick(object sender, RoutedEventArgs e) => ClearFilter();

    /// <summary>
    /// Navigating away from a filtered listing must not strand the user in an
    /// empty folder that looks like there is nothing there.
    /// </summary>
    private void ClearFilter()
    {
        if (FilterBox.Text.Length > 0)
        {
            FilterBox.Text = "";
        }
    }

    /// <summary>
    /// Rows appear in this order: the parent row when not at the root, matching folders, matching
    /// files, then an optional create row. Matching is a current-culture, case-insensitive
    /// substring test.
    /// </summary>
    private void ApplyFilter()
    {
        var visibleFolders = _filterText.Length == 0
            ? _folders
            : _folders.Where(f => f.Label.Contains(_filterText, StringComparison.CurrentCultureIgnoreCase)).ToList();

        _rows.Clear();
        if (_currentPath.Length > 0)
        {
            _rows.Add(new FolderPickerRow
            {
                Kind = FolderPickerRowKind.Parent,
                Label = Loc.T("Files_ParentFolder"),
                AutomationName = Loc.T("Files_ParentFolder"),
            });
        }
        foreach (var folder in visibleFolders)
        {
            _rows.Add(folder);
        }
        var visibleFiles = _filterText.Length == 0
            ? _files
            : _files.Where(f => f.Label.Contains(_filterText, StringComparison.CurrentCultureIgnoreCase)).ToList();
        foreach (var file in visibleFiles)
        {
            _rows.Add(file);
        }

        // A create row is offered only when creation is allowed, the picker is not picking files,
        // a filter is typed, the current folder can hold folders (any cloud folder, or any local
        // folder but the root), and no visible folder already has that exact name. Example: typing
        // "docs" beside an existing "Docs" offers no create row.
        if (_showCreateFolderButton && !IsFilePicker
            && _filterText.Length > 0
            && (IsCloud || _currentPath.Length > 0)
            && !visibleFolders.Any(f => string.Equals(f.Label, _filterText, StringComparison.CurrentCultureIgnoreCase)))
        {
            var label = string.Format(Loc.T("Files_CreateFolderNamed"), _filterText);
            _rows.Add(new FolderPickerRow
            {
                Kind = FolderPickerRowKind.Create,
                Label = label,
                AutomationName = label,
            });
        }

        // The empty state appears only for an unfiltered, fully loaded listing, so a filter with
        // no matches does not claim the folder is empty.
        EmptyState.Visibility = visibleFolders.Count == 0 && visibleFiles.Count == 0
                                && _filterText.Length == 0 && !_isLoading
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// The read-only flag defaults to false, so breadcrumb, parent, last-saved and create
    /// navigation all clear it. The load is not awaited; a newer navigation cancels it.
    /// </summary>
    private void NavigateTo(string path, bool destinationReadOnly = false)
    {
        _currentPath = path;
        _currentFolderReadOnly = destinationReadOnly;
        RebuildBreadcrumbs();
        UpdateActions();
        _ = LoadAsync();
    }

    /// <summary>
    /// Example in cloud mode: "/a/b/c" splits into a, b, c and returns "/a/b". "/a" returns "", the
    /// root. In local mode a null from Path.GetDirectoryName at a drive root also becomes "".
    /// </summary>
    private string ParentOf(string path)
    {
        if (!IsCloud)
        {
            return Path.GetDirectoryName(path) ?? "";
        }
        var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length <= 1 ? "" : "/" + string.Join('/', parts[..^1]);
    }

    /// <summary>
    /// Example in cloud mode: at the root, "x" becomes "/x"; inside "/a" it becomes "/a/x".
    /// </summary>
    private string ChildPath(string name)
    {
        if (!IsCloud)
        {
            return Path.Combine(_currentPath, name);
        }
        return _currentPath.Length == 0 ? "/" + name : _currentPath + "/" + name;
    }

    /// <summary>
    /// The root crumb always comes first, with an empty path. Cloud example: "/a/b" adds (a, "/a")
    /// and (b, "/a/b"). Local paths are walked upward with Path.GetDirectoryName, then reversed.
    /// When a segment's file name is empty, as at a drive root, the crumb uses the whole path as
    /// its label.
    /// </summary>
    private List<(string Label, string Path)> Crumbs()
    {
        var crumbs = new List<(string Label, string Path)> { (Loc.T("FolderTree_Root"), "") };
        if (_currentPath.Length == 0)
        {
            return crumbs;
        }
        if (IsCloud)
        {
            var built = "";
            foreach (var part in _currentPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                built += "/" + part;
                crumbs.Add((part, built));
            }
            return crumbs;
        }
        var parts = new List<string>();
        var cursor = _currentPath;
        while (!string.IsNullOrEmpty(cursor))
        {
            parts.Add(cursor);
            cursor = Path.GetDirectoryName(cursor) ?? "";
        }
        parts.Reverse();
        foreach (var part in parts)
        {
            var label = Path.GetFileName(part.TrimEnd(Path.DirectorySeparatorChar));
            crumbs.Add((string.IsNullOrEmpty(label) ? part : label, part));
        }
        return crumbs;
    }

    private void RebuildBreadcrumbs()
    {
        BreadcrumbBar.Children.Clear();
        var crumbs = Crumbs();
        var transparentBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        for (var index = 0; index < crumbs.Count; index++)
        {
            if (index > 0)
            {
                // Chevrons separate crumbs and are hidden from screen readers through the Raw
                // view, so only the crumb buttons are announced.
                var chevron = new FontIcon
                {
                    Glyph = "\uE76C",
                    FontSize = 10,
                    Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"],
                    VerticalAlignment = VerticalAlignment.Center,
                };
                AutomationProperties.SetAccessibilityView(chevron, AccessibilityView.Raw);
                BreadcrumbBar.Children.Add(chevron);
            }
            var (label, path) = crumbs[index];
            var crumbButton = new Button
            {
                Content = new TextBlock
                {
                    Text = label,
                    FontSize = 12,
                    FontWeight = index == crumbs.Count - 1 ? Microsoft.UI.Text.FontWeights.SemiBold : Microsoft.UI.Text.FontWeights.Normal,
                },
                Background = transparentBrush,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(6, 2, 6, 2),
                Foreground = (Brush)Application.Current.Resources["CDOnSurfaceBrush"],
            };
            AutomationProperties.SetName(crumbButton, label);
            var target = path;
            crumbButton.Click += delegate
            {
                // The filter is cleared before navigating so the new folder is not shown filtered
                // by text typed for the old one.
                ClearFilter();
                NavigateTo(target);
            };
            BreadcrumbBar.Children.Add(crumbButton);
        }
    }

    /// <summary>
    /// Containers are recycled, so both IsEnabled and Opacity are set for every row. Unselectable
    /// rows are disabled and drawn at 45% opacity.
    /// </summary>
    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        if (args.ItemContainer is not SelectorItem container ||
            args.Item is not FolderPickerRow row)
        {
            return;
        }
        container.IsEnabled = row.IsSelectable;
        container.Opacity = row.IsSelectable ? 1 : 0.45;
    }

    private void OnRowClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not FolderPickerRow row || !row.IsSelectable)
        {
            return;
        }
        // ClearFilter empties the box, and through OnFilterChanged also _filterText, so the typed
        // name is captured first for the create row.
        var typedFilter = _filterText;
        ClearFilter();
        switch (row.Kind)
        {
            case FolderPickerRowKind.Parent:
                NavigateTo(ParentOf(_currentPath));
                break;
            case FolderPickerRowKind.Create:
                _ = CreateFolderAsync(typedFilter);
                break;
            case FolderPickerRowKind.File:
                // A file row commits at once, without touching the saved last path.
                Result = row.Path;
                ResultFileName = row.Label;
                Action = FolderPickerAction.Select;
                Dismiss();
                break;
            default:
                // Locked encrypted folders open the password overlay instead of navigating.
                if (row.IsLocked)
                {
                    ShowUnlock(row);
                    return;
                }
                NavigateTo(row.Path, row.IsReadOnly);
                break;
        }
    }

    /// <summary>
    /// Cloud folders are created through the service and then entered. Local ones are created with
    /// Directory.CreateDirectory. If that throws, the error is logged and the current folder is
    /// reloaded instead.
    /// </summary>
    private async Task CreateFolderAsync(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (IsCloud)
        {
            await _grpc.CreateFolderAsync(_currentPath, name);
            NavigateTo(ChildPath(name));
            return;
        }
        var newPath = ChildPath(name);
        try
        {
            Directory.CreateDirectory(newPath);
            NavigateTo(newPath);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            await LoadAsync();
        }
    }

    private void OnSaveLastToggled(object sender, RoutedEventArgs e)
    {
        _settings.Set(IsCloud ? CloudSaveLastKey : LocalSaveLastKey, SaveLastToggle.IsOn);
    }

    /// <summary>
    /// Begin hides this button when no path was saved.
    /// </summary>
    private void OnGoToLastSavedClick(object sender, RoutedEventArgs e)
    {
        ClearFilter();
        NavigateTo(_lastSavedPath);
    }

    /// <summary>
    /// Checks run in order and the first failure wins. The root check covers both "/" and the empty
    /// local root. Null means the selection is acceptable.
    /// </summary>
    private MoveDestinationValidator.Reason? InvalidReason()
    {
        var selected = SelectedPath;
        if (_disableRoot && (selected == "/" || selected.Length == 0))
        {
            return MoveDestinationValidator.Reason.RootDisallowed;
        }
        if (IsWriteDestination && _currentFolderReadOnly)
        {
            return MoveDestinationValidator.Reason.ReadOnlyDestination;
        }
        if (_sourcePaths.Count > 0)
        {
            return MoveDestinationValidator.Validate(_sourcePaths, selected, _disableRoot);
        }
        return null;
    }

    private void UpdateActions()
    {
        SelectedPathText.Text = SelectedPath;
        var reason = InvalidReason();
        // A caller-supplied root warning replaces the default localized text, but only for the
        // root case.
        WarningText.Text = reason switch
        {
            MoveDestinationValidator.Reason.RootDisallowed when !string.IsNullOrEmpty(_rootWarning)
                => _rootWarning!,
            _ => reason != null ? MoveDestinationValidator.LocalizedWarning(reason.Value) : "",
        };
        WarningRow.Visibility = reason == null ? Visibility.Collapsed : Visibility.Visible;
        // The local root cannot be committed. Move, Copy and Select share one enabled state
        // whether or not they are visible.
        var available = (IsCloud || _currentPath.Length > 0) && !_isSelecting;
        var valid = available && reason == null;
        MoveButton.IsEnabled = valid;
        CopyButton.IsEnabled = valid;
        SelectButton.IsEnabled = valid;
        CancelButton.IsEnabled = !_isSelecting;
    }

    /// <summary>
    /// When hosted there is no dialog to hide, so the pending load is cancelled here before the
    /// callback receives Result.
    /// </summary>
    private void Dismiss()
    {
        if (_hostedDismiss is { } dismiss)
        {
            _loadCts?.Cancel();
            dismiss(Result);
        }
        else
        {
            Hide();
        }
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        Dismiss();
    }

    private void OnMoveClick(object sender, RoutedEventArgs e) => Commit(FolderPickerAction.Move);

    private void OnCopyClick(object sender, RoutedEventArgs e) => Commit(FolderPickerAction.Copy);

    private void OnSelectClick(object sender, RoutedEventArgs e) => Commit(FolderPickerAction.Select);

    /// <summary>
    /// The last path is saved only while the toggle is on, and it is written before Result and
    /// Action are set and the picker is dismissed.
    /// </summary>
    private void Commit(FolderPickerAction action)
    {
        _isSelecting = true;
        var selected = SelectedPath;
        if (SaveLastToggle.IsOn)
        {
            _settings.Set(IsCloud ? CloudLastPathKey : LocalLastPathKey, selected);
        }
        Action = action;
        Result = selected;
        Dismiss();
    }

    private void OnDialogKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Escape closes the unlock overlay first, and closes the picker only when the overlay is
        // not showing.
        if (e.Key == VirtualKey.Escape)
        {
            if (UnlockOverlay.Visibility == Visibility.Visible)
            {
                CloseUnlock();
            }
            else
            {
                Dismiss();
            }
            e.Handled = true;
        }
        else if (e.Key == VirtualKey.Enter && !IsFilePicker
                 && UnlockOverlay.Visibility != Visibility.Visible)
        {
            // Enter commits as Copy in dual-button mode and as Select otherwise, but only when
            // that button is enabled, so Enter follows the same validation as clicking.
            if (!(_showDualButtons ? CopyButton : SelectButton).IsEnabled)
            {
                return;
            }
            Commit(_showDualButtons ? FolderPickerAction.Copy : FolderPickerAction.Select);
            e.Handled = true;
        }
    }

    private void ShowUnlock(FolderPickerRow row)
    {
        _unlockTarget = row;
        UnlockFolderName.Text = row.Label;
        UnlockPasswordBox.Password = "";
        UnlockError.Text = "";
        UnlockError.Visibility = Visibility.Collapsed;
        UnlockButton.IsEnabled = false;
        // The body is disabled so the list cannot be used behind the overlay. The unlock button
        // stays disabled until a password is typed.
        BodyRoot.IsEnabled = false;
        UnlockOverlay.Visibility = Visibility.Visible;
        UnlockPasswordBox.Focus(FocusState.Programmatic);
    }

    private void CloseUnlock()
    {
        // While an unlock request is running, Escape and Cancel are ignored, so the overlay cannot
        // close under a pending request.
        if (_unlockInProgress)
        {
            return;
        }
        _unlockTarget = null;
        UnlockOverlay.Visibility = Visibility.Collapsed;
        BodyRoot.IsEnabled = true;
        // Focus returns to the filter box so keyboard use continues in the list.
        FilterBox.Focus(FocusState.Programmatic);
    }

    private void OnUnlockCancelClick(object sender, RoutedEventArgs e)
    {
        CloseUnlock();
    }

    private void OnUnlockPasswordChanged(object sender, RoutedEventArgs e)
    {
        UnlockButton.IsEnabled = UnlockPasswordBox.Password.Length > 0 && !_unlockInProgress;
    }

    private void OnUnlockPasswordKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Enter)
        {
            return;
        }
        e.Handled = true;
        _ = UnlockAsync();
    }

    private void OnUnlockClick(object sender, RoutedEventArgs e) => _ = UnlockAsync();

    private async Task UnlockAsync()
    {
        var folder = _unlockTarget;
        // The guard stops Enter and the button from sending the same unlock twice.
        if (folder == null || _unlockInProgress)
        {
            return;
        }
        var password = UnlockPasswordBox.Password;
        if (password.Length == 0)
        {
            return;
        }
        SetUnlockBusy(true);

        var (ok, err, decrypted) = await _grpc.UnlockEncryptedFileWithPathAsync(folder.Path, password, true);
        if (ok)
        {
            // The parent directory's cache is expired so the folder's new state shows up. Example:
            // "/a/b" gives "/a", and "/b" gives "/", because its only slash is at index 0. A
            // failure here is only logged.
            var lastSlash = folder.Path.LastIndexOf('/');
            var parentDir = lastSlash > 0 ? folder.Path[..lastSlash] : "/";
            try { await _grpc.ForceExpireDirCacheAsync(parentDir); } catch (Exception exCache) { App.LogException(exCache); }
            SetUnlockBusy(false);
            // Navigates to the path returned by the service when it is non-empty, otherwise to the
            // folder itself. Navigation happens only in cloud mode.
            var navigateTo = decrypted.Length > 0 ? decrypted : folder.Path;
            CloseUnlock();
            if (IsCloud)
            {
                NavigateTo(navigateTo);
            }
            return;
        }

        // On failure the service's error is shown when it has text, and the password box is
        // cleared and refocused for another try.
        SetUnlockBusy(false);
        UnlockError.Text = err;
        UnlockError.Visibility = string.IsNullOrEmpty(err) ? Visibility.Collapsed : Visibility.Visible;
        UnlockPasswordBox.Password = "";
        UnlockPasswordBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// One switch for every control the overlay depends on. The unlock button comes back enabled
    /// only if a password is still entered.
    /// </summary>
    private void SetUnlockBusy(bool busy)
    {
        _unlockInProgress = busy;
        UnlockProgress.IsActive = busy;
        UnlockProgress.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        UnlockButtonLabel.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
        UnlockButton.IsEnabled = !busy && UnlockPasswordBox.Password.Length > 0;
        UnlockCancelButton.IsEnabled = !busy;
        UnlockPasswordBox.IsEnabled = !busy;
    }
}
