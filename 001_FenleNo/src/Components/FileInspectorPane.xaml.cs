/*
 * Shows details for the bound selection: an empty state, a summary of count, total size and kinds
 * for several items, or, for one item, a summary drawn at once followed by backend fetches for
 * space, folder statistics, memberships, disk-cache rules and image metadata. Property changes,
 * in-place collection changes, loading and visibility changes all flow into OnSelectionChanged,
 * which either renders the multi view or calls RetargetAsync. RetargetAsync replaces the shared
 * cancellation source in _load, renders the static block, waits out a debounce for a new path,
 * then runs LoadAllAsync. Each loader drops its reply once its token is cancelled or _targetPath
 * names another path. Optional item properties are read by name through Facts, and commands either
 * call the backend directly or raise events for the host.
 */
using System.Collections.Specialized;
using System.Globalization;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;

namespace FenleNo.Components;

/// <summary>
/// Details pane for the current selection. The static summary renders at once;
/// secondary sections fill in when their fetches complete.
/// </summary>
public sealed partial class FileInspectorPane : UserControl
{
    /// <summary>
    /// Backs Selection; when the value changes, the static callback casts the owner and runs
    /// OnSelectionChanged, which then also watches the new collection for in-place edits.
    /// </summary>
    public static readonly DependencyProperty SelectionProperty =
        DependencyProperty.Register(nameof(Selection), typeof(IList<FileItem>), typeof(FileInspectorPane),
            new PropertyMetadata(null, static (d, _) => ((FileInspectorPane)d).OnSelectionChanged()));

    /// <summary>The retarget debounce, in milliseconds.</summary>
    private const int RetargetDebounceMs = 400;

    /// <summary>
    /// The single item being shown, set by RetargetAsync and cleared when it gets null;
    /// RenderMultiSelection leaves it as it was, which is why CurrentItems checks the selection
    /// count first.
    /// </summary>
    private FileItem? _target;
    /// <summary>
    /// Path of the shown item, or "" when none is shown; RetargetAsync compares it to decide
    /// whether to debounce, and every loader compares its own path to it before drawing a reply or
    /// stopping a ring.
    /// </summary>
    private string _targetPath = "";
    /// <summary>
    /// Cancelled on every retarget and when the pane deactivates, so a stale
    /// fetch never draws into the next file's pane.
    /// </summary>
    private CancellationTokenSource? _load;

    /// <summary>
    /// The selection collection currently observed for in-place changes.
    /// </summary>
    private INotifyCollectionChanged? _observedSelection;

    /// <summary>
    /// Timer that hides the copy caption; kept so a second copy can stop the first timer before
    /// starting its own.
    /// </summary>
    private DispatcherTimer? _copyFeedback;
    /// <summary>
    /// Mirrors whether Visibility is Visible; RetargetAsync starts no fetch while it is false, and
    /// OnVisibilityChanged uses it to act only on real transitions.
    /// </summary>
    private bool _isVisible;
    /// <summary>
    /// When true, sizes show exact byte counts instead of the formatted size; read by RenderSizeRow
    /// and RenderStats.
    /// </summary>
    private bool _showRawBytes;

    /// <summary>
    /// True when an enabled own rule or an enabled ancestor rule governs the folder; set by
    /// LoadDiskCacheAsync and reset by ClearFetchedState.
    /// </summary>
    private bool _hasDiskCacheRule;
    /// <summary>
    /// The rule whose path equals the folder's path ignoring case, enabled or not;
    /// OnConfigureDiskCacheClick edits this one, or a new disabled rule for the path when it is
    /// null.
    /// </summary>
    private DiskCacheFolderRule? _diskCacheOwnRule;
    /// <summary>
    /// Path of the nearest enabled ancestor rule, filled only when the folder has no rule of its
    /// own; non-empty makes RenderDiskCacheStatus show the inherited line.
    /// </summary>
    private string _diskCacheInheritedFrom = "";
    /// <summary>
    /// The statistics last drawn, kept so the raw-bytes toggle can redraw the total size and Go to
    /// original can read OriginalPath.
    /// </summary>
    private FileDetailProperties? _stats;
    /// <summary>
    /// Only wires events here; the first render happens in OnLoaded, once the pane knows whether it
    /// is visible.
    /// </summary>
    public FileInspectorPane()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // Observing Visibility covers every deactivation path without the
        // call sites knowing a pane exists.
        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) => OnVisibilityChanged());
    }

    /// <summary>
    /// Bound list of selected items; null and an empty list both show the empty state.
    /// </summary>
    public IList<FileItem>? Selection
    {
        get => (IList<FileItem>?)GetValue(SelectionProperty);
        set => SetValue(SelectionProperty, value);
    }

    /// <summary>Close button; panel lifecycle owned by the host.</summary>
    public event EventHandler? CloseRequested;
    /// <summary>
    /// The explicit first primary action: the item's available primary command
    /// (View for files, Open for folders).
    /// </summary>
    public event EventHandler<FileItem>? OpenRequested;
    /// <summary>The rename command for one unlocked item.</summary>
    public event EventHandler<FileItem>? RenameRequested;
    /// <summary>
    /// The folder-like action for recognised archives.
    /// </summary>
    public event EventHandler<FileItem>? OpenAsFolderRequested;
    /// <summary>The toolbar Move/Copy command with the current selection.</summary>
    public event EventHandler<IReadOnlyList<FileItem>>? MoveCopyRequested;
    /// <summary>The toolbar Delete command with the current selection.</summary>
    public event EventHandler<IReadOnlyList<FileItem>>? DeleteRequested;
    /// <summary>
    /// Carries a path for the host to open: the statistics' original path or the parent folder of a
    /// search result's original path; both handlers raise CloseRequested right after.
    /// </summary>
    public event EventHandler<string>? NavigateToPathRequested;
    /// <summary>Raised after a successful unlock so the host can re-read the item.</summary>
    public event EventHandler? FolderUnlocked;
    /// <summary>Raised after a successful lock so the host can re-read the item.</summary>
    public event EventHandler? FolderLocked;

    /// <summary>
    /// Sets the pane's accessible name, builds the multi-selection background, records visibility
    /// before rendering so a hidden pane starts no fetch, then renders the current selection.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        AutomationProperties.SetName(this, Loc.T("FileProperties_Title"));
        BuildMultiSelectionHero();
        _isVisible = Visibility == Visibility.Visible;
        OnSelectionChanged();
    }

    /// <summary>
    /// Stops in-flight fetches and drops the collection subscription; a later Loaded subscribes
    /// again through OnSelectionChanged.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _isVisible = false;
        _load?.Cancel();
        DetachSelectionObserver();
    }

    /// <summary>
    /// Panel deactivation: same end state as an unload.
    /// </summary>
    private void OnVisibilityChanged()
    {
        bool visible = Visibility == Visibility.Visible;
        // Repeated notifications with an unchanged value do nothing, so only real show and hide
        // transitions cancel or reload.
        if (visible == _isVisible)
            return;
        _isVisible = visible;
        // Hiding cancels the current run; showing again retargets the same path, which skips the
        // debounce and starts the fetches at once.
        if (!visible)
            _load?.Cancel();
        else
            OnSelectionChanged();
    }

    /// <summary>
    /// Example: three items cancel any single-item load and draw the multi view; one item retargets
    /// to it; null or zero items retarget to null, which shows the empty root.
    /// </summary>
    private void OnSelectionChanged()
    {
        // Subscription is updated before branching, so switching to another collection moves the
        // handler even when the multi view returns early.
        AttachSelectionObserver();
        var selection = Selection;
        int count = selection?.Count ?? 0;
        if (count > 1)
        {
            _load?.Cancel();
            RenderMultiSelection(selection!);
            return;
        }
        // The task is not awaited; older runs are stopped through the cancellation source that
        // RetargetAsync replaces.
        _ = RetargetAsync(count == 1 ? selection![0] : null);
    }

    // Subscribes to the bound collection itself so a host that mutates one
    // list in place still reaches OnSelectionChanged.
    private void AttachSelectionObserver()
    {
        // A list that does not raise collection changes gives null here, which still detaches the
        // previously observed collection.
        var observable = Selection as INotifyCollectionChanged;
        // Same instance as before, including null twice, means nothing to do; this keeps the
        // handler from being added twice.
        if (ReferenceEquals(observable, _observedSelection))
            return;
        DetachSelectionObserver();
        _observedSelection = observable;
        if (_observedSelection is not null)
            _observedSelection.CollectionChanged += OnSelectionCollectionChanged;
    }

    private void DetachSelectionObserver()
    {
        if (_observedSelection is null)
            return;
        _observedSelection.CollectionChanged -= OnSelectionCollectionChanged;
        _observedSelection = null;
    }

    /// <summary>
    /// Any in-place change, such as an add, remove or reset, re-evaluates the whole selection from
    /// scratch.
    /// </summary>
    private void OnSelectionCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        => OnSelectionChanged();

    /// <summary>
    /// The debounce is skipped when the path is unchanged so a refresh
    /// re-renders without delay.
    /// </summary>
    private async Task RetargetAsync(FileItem? next)
    {
        // Cancelling first tells any earlier run's delay or fetch to stop; the new source becomes
        // the one OnRefreshStatsClick also borrows.
        _load?.Cancel();
        var cts = new CancellationTokenSource();
        _load = cts;
        var ct = cts.Token;
        // With no item the empty root is shown; earlier loaders see their cancelled tokens and
        // stop drawing.
        if (next is null)
        {
            _target = null;
            _targetPath = "";
            ShowRoot(EmptyRoot);
            return;
        }
        // Path identifies the target, not instance identity.
        bool sameTarget = _targetPath == next.Path;
        _target = next;
        _targetPath = next.Path;
        ShowRoot(SingleRoot);
        // Instant block right away — debounce only suppresses fetching,
        // never the summary itself.
        RenderStatic(next);
        // The preview gets the item immediately, alongside the static summary.
        PreviewPane.SetFile(next);
        ApplySections(next);
        // Scrolls back to the top; the last argument turns off animation so the jump is immediate.
        Scroller.ChangeView(null, 0, null, true);
        if (!sameTarget)
        {
            try
            {
                // A cancelled delay throws TaskCanceledException, which ends this run silently
                // because a newer run owns the pane.
                await Task.Delay(RetargetDebounceMs, ct);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // Covers a cancellation that lands after the delay finished but before this code
            // resumed.
            if (ct.IsCancellationRequested)
                return;
            // Blank secondary blocks only after the debounce survives — a
            // canceled arrow-key burst never flashes empty rings.
            ClearFetchedState();
            // Re-applied after clearing so sections that depend on rows or rings, such as image
            // info and memberships, drop out until their data arrives.
            ApplySections(next);
        }
        // A hidden pane keeps the static block but fetches nothing; becoming visible later calls
        // OnSelectionChanged, which loads the same path without delay.
        if (!_isVisible)
            return;
        await LoadAllAsync(next, ct);
    }

    /// <summary>
    /// Makes exactly one of the three roots visible when given one of them; the other two collapse.
    /// </summary>
    private void ShowRoot(UIElement root)
    {
        EmptyRoot.Visibility = root == EmptyRoot ? Visibility.Visible : Visibility.Collapsed;
        SingleRoot.Visibility = root == SingleRoot ? Visibility.Visible : Visibility.Collapsed;
        MultiRoot.Visibility = root == MultiRoot ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Resets every secondary block to its pre-fetch state.</summary>
    private void ClearFetchedState()
    {
        _stats = null;
        _hasDiskCacheRule = false;
        _diskCacheOwnRule = null;
        _diskCacheInheritedFrom = "";
        // Passing null to both renderers makes SetRow show a dash in every value row and zeroes
        // the space bar.
        RenderSpace(null);
        RenderStats(null);
        MembershipRows.Children.Clear();
        ExifRows.Children.Clear();
        HideCaption(EncryptionError);
        HideCaption(CacheError);
        HideCaption(DiskCacheError);
        HideCaption(CopyFeedback);
        DiskCacheInheritedText.Visibility = Visibility.Collapsed;
        // Clearing the password and disabling Unlock keeps a typed password from carrying over to
        // the next item.
        PasswordInput.Password = "";
        UnlockButton.IsEnabled = false;
    }

    /// <summary>
    /// Starts each secondary fetch whose section applies to the item.
    /// </summary>
    private async Task LoadAllAsync(FileItem item, CancellationToken ct)
    {
        var fetches = new List<Task>();
        if (item.IsCloudRoot && !Facts.IsLocal(item))
            fetches.Add(LoadSpaceAsync(item.Path, ct));
        if (item.IsDirectory && item.HasDetailProperties && !item.IsCloudRoot)
            fetches.Add(LoadStatsAsync(item.Path, ct));
        if (item.IsCloudRoot)
            fetches.Add(LoadMembershipsAsync(item.Path, ct));
        if (item.IsDirectory && !Facts.IsLocal(item) && Facts.CloudName(item).Length > 0)
            fetches.Add(LoadDiskCacheAsync(item.Path, ct));
        // Raw files are not in the displayable set, so they fall to the else branch and read
        // metadata through the raw preview service instead of a download.
        if (!item.IsDirectory && IsDisplayableImage(item.Name))
            fetches.Add(LoadExifAsync(item.Path, ct));
        else if (item.IsCameraRaw)
            fetches.Add(LoadRawExifAsync(item, ct));
        // Each loader catches and logs its own exceptions, so awaiting them together does not
        // throw for a failed fetch.
        if (fetches.Count > 0)
            await Task.WhenAll(fetches);
    }

    /// <summary>
    /// Rebuilds the section host from a per-kind order filtered by IsSectionVisible; loaders call
    /// it again whenever a ring or row count changes a section's visibility.
    /// </summary>
    private void ApplySections(FileItem item)
    {
        var kind = KindOf(item);
        // Image-specific sections lead for images.
        List<StackPanel> ordered = kind switch
        {
            FileKind.Folder => [InformationSection, SpaceSection, CacheSection, DiskCacheSection, StatsSection, EncryptionSection, MembershipSection],
            FileKind.Image => [ImageInfoSection, InformationSection, EncryptionSection, MembershipSection],
            _ => [InformationSection, EncryptionSection, MembershipSection],
        };
        // The section panels are reused; clearing detaches them first, since an element can have
        // only one parent.
        SectionHost.Children.Clear();
        foreach (var section in ordered.Where(s => IsSectionVisible(s, item)))
            SectionHost.Children.Add(section);
    }

    /// <summary>
    /// Information always shows; image info falls to the last line, and any panel not listed there
    /// is excluded.
    /// </summary>
    private bool IsSectionVisible(StackPanel section, FileItem item)
    {
        bool local = Facts.IsLocal(item);
        if (ReferenceEquals(section, InformationSection)) return true;
        if (ReferenceEquals(section, SpaceSection)) return item.IsCloudRoot && !local;
        if (ReferenceEquals(section, CacheSection)) return item.IsDirectory && !local;
        if (ReferenceEquals(section, DiskCacheSection)) return item.IsDirectory && !local && Facts.CloudName(item).Length > 0;
        if (ReferenceEquals(section, StatsSection)) return item.IsDirectory && item.HasDetailProperties && !item.IsCloudRoot;
        if (ReferenceEquals(section, EncryptionSection)) return Facts.Encryption(item) != EncryptionState.None;
        // Memberships show while the ring is active, so the loading row is visible, and stay only
        // if rows arrived; a load that returns none collapses the section.
        if (ReferenceEquals(section, MembershipSection)) return item.IsCloudRoot && (MembershipRing.IsActive || MembershipRows.Children.Count > 0);
        return ReferenceEquals(section, ImageInfoSection) && ExifRows.Children.Count > 0;
    }

    /// <summary>
    /// Everything known without a fetch — type, size, dates, location, cloud
    /// identity, hashes.
    /// </summary>
    private void RenderStatic(FileItem item)
    {
        var kind = KindOf(item);
        var typeName = Loc.T(TypeKeyOf(kind));

        ItemName.Text = item.Name;
        // Files get the type name and formatted size joined by a middle dot; folders get only the
        // folder type name.
        ItemSubtitle.Text = item.IsDirectory
            ? Loc.T("FileInfo_TypeFolder")
            : $"{typeName} · {ByteFormatter.Format(item.Size)}";
        LayoutQuickActions(item, kind);
        SetRow(TypeRow, "FileInfo_Type", TypeValue, item.IsDirectory ? Loc.T("FileInfo_TypeFolder") : typeName);
        // Example: "photo.JPG" gives "JPG", "backup.tar.gz" gives "gz" shown as "GZ", and a name
        // without a dot gives "" and hides the row.
        string ext = Path.GetExtension(item.Name).TrimStart('.');
        ExtensionRow.Visibility = !item.IsDirectory && ext.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        SetRow(ExtensionRow, "FileInfo_Extension", ExtensionValue, ext.ToUpperInvariant());
        // Folders show no Size row — their total is the Statistics section's job.
        SizeRow.Visibility = item.IsDirectory ? Visibility.Collapsed : Visibility.Visible;
        RenderSizeRow(item);
        // Format returns null for a missing date, which SetRow shows as a dash.
        SetRow(ModifiedRow, "FileInfo_Modified", ModifiedValue, Format(Facts.Modified(item)));
        SetRow(CreatedRow, "FileInfo_Created", CreatedValue, Format(Facts.Created(item)));
        var accessed = Facts.Accessed(item);
        // Unlike Modified and Created, a missing access date hides the row instead of showing a
        // dash.
        AccessedRow.Visibility = accessed.HasValue ? Visibility.Visible : Visibility.Collapsed;
        SetRow(AccessedRow, "FileInfo_Accessed", AccessedValue, Format(accessed));
        SetRow(PathRow, "FileInfo_Path", PathValue, item.Path);
        // Only search results get the button that jumps to the item's containing folder.
        GoToLocationButton.Visibility = item.IsSearchResult ? Visibility.Visible : Visibility.Collapsed;
        string cloud = Facts.CloudName(item);
        // Cloud rows show only when a cloud name is found through either the flat or the nested
        // property.
        CloudBlock.Visibility = cloud.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        SetRow(ServiceRow, "FileInfo_Service", ServiceValue, cloud);
        SetRow(AccountRow, "FileInfo_Account", AccountValue, Facts.CloudUserName(item));
        RenderHashes(item);
        RenderEncryption(item);
        // Uses the rule fields as they stand at this moment; LoadDiskCacheAsync calls it again
        // once the rules arrive.
        RenderDiskCacheStatus(item);
    }

    // The toggle switches between exact byte counts and the formatted size.
    private void RenderSizeRow(FileItem item)
        => SetRow(SizeRow, "FileInfo_Size", SizeValue,
            _showRawBytes ? ByteFormatter.ExactBytes(item.Size) : ByteFormatter.Format(item.Size));

    /// <summary>
    /// Media get Play, folders Open and other files View. Recognised archives
    /// also expose an explicit "Open as folder" slot.
    /// </summary>
    private void LayoutQuickActions(FileItem item, FileKind kind)
    {
        // Video and audio take the play slot; otherwise folders take open and files take view,
        // with the accessible name doubling as tooltip.
        bool isMedia = kind is FileKind.Video or FileKind.Audio;
        (PrimaryActionIcon.Glyph, var primaryNameKey) = isMedia
            ? ("\uE768", "FileBrowser_Play")
            : item.IsDirectory
                ? ("\uE8B7", "FileBrowser_Open")
                : ("\uE890", "FileBrowser_View");
        AutomationProperties.SetName(PrimaryActionButton, Loc.T(primaryNameKey));
        ToolTipService.SetToolTip(PrimaryActionButton, Loc.T(primaryNameKey));
        // Read-only items hide Rename and Delete; Move/Copy and the primary action always show.
        bool isWritable = !Facts.IsReadOnly(item);
        (Button button, bool visible)[] items =
        [
            (PrimaryActionButton, true),
            (RenameActionButton, isWritable),
            (MoveCopyActionButton, true),
            (OpenAsFolderActionButton, ArchiveFolderHelper.CanOpenAsFolder(item)),
            (DeleteActionButton, isWritable),
        ];
        // Columns are rebuilt on each render with one star column per visible button, so visible
        // buttons share the width equally. Example: a read-only file that is not an archive gets
        // two columns, primary at 0 and Move/Copy at 1.
        QuickActions.ColumnDefinitions.Clear();
        int visibleIndex = 0;
        foreach (var (button, visible) in items)
        {
            button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
                continue;
            QuickActions.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star),
            });
            Grid.SetColumn(button, visibleIndex++);
        }
    }

    private void RenderHashes(FileItem item)
    {
        HashRows.Children.Clear();
        var hashes = Facts.Hashes(item);
        HashesBlock.Visibility = hashes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Rows are sorted by numeric hash type; each copy handler captures its own value because
        // the foreach variable is fresh per iteration.
        foreach (var (type, value) in hashes.OrderBy(h => h.Key))
        {
            // Fixed-width type label, trimmed monospace value, copy button.
            var row = new Grid
            {
                ColumnSpacing = 8,
            };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            string typeName = HashTypeName(type);
            var label = new TextBlock
            {
                Text = typeName,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = ThemeBrush("CDOnSurfaceVariantBrush"),
            };
            // Label and value are hidden from automation; the row carries a combined "type: value"
            // name instead.
            AutomationProperties.SetAccessibilityView(label, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            var valueText = new TextBlock
            {
                Text = value,
                FontSize = 12,
                FontFamily = new FontFamily("Consolas"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = ThemeBrush("CDOnSurfaceBrush"),
            };
            AutomationProperties.SetAccessibilityView(valueText, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            Grid.SetColumn(valueText, 1);
            var copy = IconButton("\uE8C8", Loc.T("FileInfo_CopyHash"));
            copy.Click += (_, _) => CopyToClipboard(value, "FileProperties_HashCopied");
            Grid.SetColumn(copy, 2);
            row.Children.Add(label);
            row.Children.Add(valueText);
            row.Children.Add(copy);
            AutomationProperties.SetName(row, $"{typeName}: {value}");
            HashRows.Children.Add(row);
        }
    }

    /// <summary>
    /// Only the Unlocked state picks the unlocked icon, green brush, status text and Lock button;
    /// any other state shows the locked look and the unlock block.
    /// </summary>
    private void RenderEncryption(FileItem item)
    {
        var state = Facts.Encryption(item);
        bool unlocked = state == EncryptionState.Unlocked;
        EncryptionHeaderIcon.Glyph = unlocked ? "\uE785" : "\uE72E";
        EncryptionHeaderIcon.Foreground = ThemeBrush(unlocked ? "CDAccentGreenBrush" : "CDAccentOrangeBrush");
        EncryptionStatusIcon.Glyph = unlocked ? "\uE785" : "\uE72E";
        EncryptionStatusIcon.Foreground = ThemeBrush(unlocked ? "CDAccentGreenBrush" : "CDAccentOrangeBrush");
        EncryptionStatusText.Text = Loc.T(unlocked ? "FileProperties_Unlocked" : "FileProperties_Encrypted");
        UnlockBlock.Visibility = unlocked ? Visibility.Collapsed : Visibility.Visible;
        LockButton.Visibility = unlocked ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RenderDiskCacheStatus(FileItem item)
    {
        // Active when a governing rule was found, otherwise the item's own flag.
        bool active = _hasDiskCacheRule || (Facts.DiskCacheEnabled(item) ?? false);
        DiskCacheStatusIcon.Glyph = active ? "\uEC61" : "\uE738";
        DiskCacheStatusIcon.Foreground = ThemeBrush(active ? "CDAccentGreenBrush" : "CDOnSurfaceVariantBrush");
        DiskCacheStatusText.Text = Loc.T(active ? "DiskCache_Enabled" : "DiskCache_NotConfigured");
        bool showInherited = active && _diskCacheInheritedFrom.Length > 0;
        DiskCacheInheritedText.Text = showInherited
            ? string.Format(Loc.T("DiskCache_InheritedFrom"), _diskCacheInheritedFrom)
            : "";
        DiskCacheInheritedText.Visibility = showInherited ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// A reply is dropped when the pane has moved on to another path.
    /// </summary>
    private async Task LoadSpaceAsync(string path, CancellationToken ct)
    {
        SpaceRing.IsActive = true;
        try
        {
            var info = await Grpc.GetSpaceInfoAsync(path, ct);
            if (ct.IsCancellationRequested || path != _targetPath)
                return;
            RenderSpace(info);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            if (path == _targetPath)
                SpaceRing.IsActive = false;
        }
    }

    private void RenderSpace(SpaceInfo? info)
    {
        // Example: 30 used of 120 total gives 0.25, drawn green; null info or a total of zero
        // gives 0.
        double fraction = info is { TotalSpace: > 0 } ? (double)info.UsedSpace / info.TotalSpace : 0;
        SpaceBar.Fraction = fraction;
        UsedSwatch.Background = ThemeBrush(UsageBrushKey(fraction));
        SetRow(UsedRow, "FileProperties_UsedSpace", UsedValue, info is null ? null : ByteFormatter.Format(info.UsedSpace));
        SetRow(FreeRow, "FileProperties_FreeSpace", FreeValue, info is null ? null : ByteFormatter.Format(info.FreeSpace));
        SetRow(TotalRow, "FileProperties_TotalSpace", TotalValue, info is null ? null : ByteFormatter.Format(info.TotalSpace));
        AutomationProperties.SetName(SpaceBar, info is null
            ? Loc.T("FileProperties_SpaceUsage")
            : $"{ByteFormatter.Format(info.UsedSpace)} / {ByteFormatter.Format(info.TotalSpace)}");
    }

    /// <summary>
    /// The refresh button gives way to the ring while loading and returns in finally, but only if
    /// the pane is still on this path.
    /// </summary>
    private async Task LoadStatsAsync(string path, CancellationToken ct)
    {
        StatsRefreshButton.Visibility = Visibility.Collapsed;
        StatsRing.Visibility = Visibility.Visible;
        StatsRing.IsActive = true;
        try
        {
            var stats = await Grpc.GetFileDetailPropertiesAsync(path, ct);
            if (ct.IsCancellationRequested || path != _targetPath)
                return;
            RenderStats(stats);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            if (path == _targetPath)
            {
                StatsRing.IsActive = false;
                StatsRing.Visibility = Visibility.Collapsed;
                StatsRefreshButton.Visibility = Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Counts use invariant culture digits; the original-path block shows only when the path is
    /// non-empty and differs from the shown item's path.
    /// </summary>
    private void RenderStats(FileDetailProperties? stats)
    {
        _stats = stats;
        SetRow(FilesRow, "FileProperties_TotalFiles", FilesValue, stats?.TotalFileCount.ToString(CultureInfo.InvariantCulture));
        SetRow(FoldersRow, "FileProperties_TotalFolders", FoldersValue, stats?.TotalFolderCount.ToString(CultureInfo.InvariantCulture));
        SetRow(TotalSizeRow, "FileProperties_TotalSize", TotalSizeValue,
            stats is null ? null : _showRawBytes ? ByteFormatter.ExactBytes(stats.TotalSize) : ByteFormatter.Format(stats.TotalSize));
        string original = stats?.OriginalPath ?? "";
        bool showOriginal = original.Length > 0 && original != _targetPath;
        OriginalBlock.Visibility = showOriginal ? Visibility.Visible : Visibility.Collapsed;
        OriginalPathText.Text = original;
    }

    /// <summary>
    /// Sections are re-applied both when loading starts and when it ends, because membership
    /// visibility depends on the ring state and the row count.
    /// </summary>
    private async Task LoadMembershipsAsync(string path, CancellationToken ct)
    {
        MembershipRing.IsActive = true;
        MembershipLoading.Visibility = Visibility.Visible;
        // The section shows its loading row immediately, then collapses again
        // when the ring completes with nothing.
        if (_target is { } current)
            ApplySections(current);
        try
        {
            var memberships = await Grpc.GetCloudMembershipsAsync(path, ct);
            if (ct.IsCancellationRequested || path != _targetPath)
                return;
            RenderMemberships(memberships);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            if (path == _targetPath)
            {
                MembershipRing.IsActive = false;
                MembershipLoading.Visibility = Visibility.Collapsed;
                if (_target is { } current2)
                    ApplySections(current2);
            }
        }
    }

    /// <summary>
    /// Each row shows identity, the level in parentheses when present and an expiry line, red once
    /// expired; the automation name joins identity and expiry text.
    /// </summary>
    private void RenderMemberships(IReadOnlyList<CloudMembership> memberships)
    {
        MembershipRows.Children.Clear();
        foreach (var membership in memberships)
        {
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var icon = new FontIcon
            {
                Glyph = "\uE77B",
                FontSize = 18,
                Foreground = ThemeBrush("CDAccentBlueBrush"),
                VerticalAlignment = VerticalAlignment.Top,
            };
            AutomationProperties.SetAccessibilityView(icon, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            var text = new StackPanel { Spacing = 2 };
            Grid.SetColumn(text, 1);
            var nameRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            nameRow.Children.Add(new TextBlock
            {
                Text = membership.Identity,
                FontSize = 13,
                Foreground = ThemeBrush("CDOnSurfaceBrush"),
            });
            if (!string.IsNullOrEmpty(membership.Level))
            {
                nameRow.Children.Add(new TextBlock
                {
                    Text = $"({membership.Level})",
                    FontSize = 13,
                    Foreground = ThemeBrush("CDOnSurfaceVariantBrush"),
                });
            }
            text.Children.Add(nameRow);
            string tooltip = membership.Identity;
            if (membership.ExpireTime is { } expire)
            {
                string expiresText = $"{Loc.T("FileProperties_Expires")}: {Format(expire)}";
                text.Children.Add(new TextBlock
                {
                    Text = expiresText,
                    FontSize = 12,
                    Foreground = ThemeBrush(membership.IsExpired ? "CDAccentRedBrush" : "CDOnSurfaceVariantBrush"),
                });
                tooltip = $"{tooltip}, {expiresText}";
            }
            row.Children.Add(icon);
            row.Children.Add(text);
            AutomationProperties.SetName(row, tooltip);
            MembershipRows.Children.Add(row);
        }
    }

    /// <summary>
    /// Fetches the full rule list, then picks the folder's own rule or the longest enabled
    /// ancestor. Example: enabled rules "/a" and "/a/b/" for folder "/a/b/c" both match as prefixes
    /// "/a/" and "/a/b/", and the longer one wins; "/ab" does not match "/a" because the prefix
    /// carries the trailing slash.
    /// </summary>
    private async Task LoadDiskCacheAsync(string path, CancellationToken ct)
    {
        try
        {
            var rules = await Grpc.ListDiskCacheFolderRulesAsync(ct);
            if (ct.IsCancellationRequested || path != _targetPath)
                return;
            // Matching ignores case; if several rules share the path, the first in the list wins.
            _diskCacheOwnRule = rules.FirstOrDefault(r => string.Equals(r.Path, path, StringComparison.OrdinalIgnoreCase));
            _hasDiskCacheRule = _diskCacheOwnRule is { Enabled: true };
            // An own rule, even a disabled one, stops the ancestor search, so a disabled own rule
            // leaves the folder not active.
            if (_diskCacheOwnRule is null)
            {
                var inherited = rules
                    .Where(r => r.Enabled && path.StartsWith(r.Path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(r => r.Path.Length)
                    .FirstOrDefault();
                _diskCacheInheritedFrom = inherited?.Path ?? "";
                _hasDiskCacheRule = inherited is not null;
            }
            else
            {
                _diskCacheInheritedFrom = "";
            }
            if (_target is { } current)
                RenderDiskCacheStatus(current);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    /// <summary>
    /// Reads the metadata from the first 512 KB of the downloaded image.
    /// Failure is non-blocking.
    /// </summary>
    private async Task LoadExifAsync(string path, CancellationToken ct)
    {
        ExifRing.IsActive = true;
        try
        {
            string url = await Grpc.GetDownloadUrlPathAsync(path, ct);
            if (ct.IsCancellationRequested || path != _targetPath)
                return;
            var app = App.Services.GetRequiredService<BackendService>();
            string absolute = app.ResolveHttpUrl(url);
            var rows = await ExifReader.FetchAsync(absolute, ExifReader.HeadBytes, ct);
            if (ct.IsCancellationRequested || path != _targetPath)
                return;
            RenderExif(rows);
            if (_target is { } current)
                ApplySections(current);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            if (path == _targetPath)
                ExifRing.IsActive = false;
        }
    }

    /// <summary>
    /// The path is captured before the await so the later checks compare against the item this run
    /// began with; null metadata ends the run with no rows.
    /// </summary>
    private async Task LoadRawExifAsync(FileItem item, CancellationToken ct)
    {
        string path = item.Path;
        ExifRing.IsActive = true;
        try
        {
            var raw = App.Services.GetRequiredService<RawPreviewService>();
            byte[]? data = await raw.MetadataAsync(item, ct);
            if (data is null || ct.IsCancellationRequested || path != _targetPath)
                return;
            var rows = await ExifReader.ReadAsync(data, true);
            if (ct.IsCancellationRequested || path != _targetPath)
                return;
            RenderExif(rows);
            if (_target is { } current)
                ApplySections(current);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            if (path == _targetPath)
                ExifRing.IsActive = false;
        }
    }

    /// <summary>Values wrap to at most two lines.</summary>
    private void RenderExif(IReadOnlyList<ExifRow> rows)
    {
        ExifRows.Children.Clear();
        foreach (var row in rows)
        {
            var block = new Grid { ColumnSpacing = 8 };
            block.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            block.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            block.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var icon = new FontIcon
            {
                Glyph = ExifIconCatalog.Glyph(row.Field),
                FontSize = 12,
                Width = 18,
                Foreground = ExifIconCatalog.Brush(row.Field),
            };
            AutomationProperties.SetAccessibilityView(icon, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            var label = new TextBlock { Text = row.Label, FontSize = 13, Foreground = ThemeBrush("CDOnSurfaceVariantBrush") };
            AutomationProperties.SetAccessibilityView(label, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            var value = new TextBlock
            {
                Text = row.Value,
                FontSize = 13,
                MaxLines = 2,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Right,
                Foreground = ThemeBrush("CDOnSurfaceBrush"),
            };
            AutomationProperties.SetAccessibilityView(value, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            Grid.SetColumn(label, 1);
            Grid.SetColumn(value, 2);
            block.Children.Add(icon);
            block.Children.Add(label);
            block.Children.Add(value);
            AutomationProperties.SetName(block, $"{row.Label}: {row.Value}");
            ExifRows.Children.Add(block);
        }
    }

    /// <summary>Brand-tinted diagonal gradient behind the multi-selection header.</summary>
    private void BuildMultiSelectionHero()
    {
        // Same brand colour at two alpha levels, stronger at the top-left stop than at the
        // bottom-right one.
        var brand = (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["CDBrandColor"];
        MultiHero.Background = new LinearGradientBrush
        {
            StartPoint = new Windows.Foundation.Point(0, 0),
            EndPoint = new Windows.Foundation.Point(1, 1),
            GradientStops =
            {
                new GradientStop { Offset = 0, Color = Windows.UI.Color.FromArgb(0x1F, brand.R, brand.G, brand.B) },
                new GradientStop { Offset = 1, Color = Windows.UI.Color.FromArgb(0x0A, brand.R, brand.G, brand.B) },
            },
        };
    }

    /// <summary>
    /// Example: two JPEG files and a folder give kinds Image and Folder, so the kinds and types
    /// rows both read mixed; total size sums each item's Size as given.
    /// </summary>
    private void RenderMultiSelection(IList<FileItem> items)
    {
        ShowRoot(MultiRoot);
        var kinds = items.Select(KindOf).Distinct().ToList();
        string kindText = kinds.Count == 1 ? Loc.T(TypeKeyOf(kinds[0])) : Loc.T("MultiSelect_Mixed");
        long totalSize = items.Sum(i => i.Size);
        MultiTitle.Text = string.Format(Loc.T("MultiSelect_TitleCount"), items.Count);
        MultiKinds.Text = kindText;
        MultiItemsRow.Label = Loc.T("MultiSelect_Items");
        MultiItemsRow.Value = items.Count.ToString(CultureInfo.CurrentCulture);
        MultiSizeRow.Label = Loc.T("MultiSelect_TotalSize");
        MultiSizeRow.Value = ByteFormatter.Format(totalSize);
        MultiTypesRow.Label = Loc.T("MultiSelect_Types");
        MultiTypesRow.Value = kindText;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);

    private void OnOpenClick(object sender, RoutedEventArgs e)
    {
        if (_target is { } item)
            OpenRequested?.Invoke(this, item);
    }

    private void OnRenameClick(object sender, RoutedEventArgs e)
    {
        if (_target is { } item)
            RenameRequested?.Invoke(this, item);
    }

    private void OnOpenAsFolderClick(object sender, RoutedEventArgs e)
    {
        if (_target is { } item)
            OpenAsFolderRequested?.Invoke(this, item);
    }

    private void OnMoveCopyClick(object sender, RoutedEventArgs e)
        => MoveCopyRequested?.Invoke(this, CurrentItems());

    private void OnDeleteClick(object sender, RoutedEventArgs e)
        => DeleteRequested?.Invoke(this, CurrentItems());

    /// <summary>
    /// Several selected items are copied into a new array; otherwise the single target, or an empty
    /// array when nothing is shown.
    /// </summary>
    private IReadOnlyList<FileItem> CurrentItems()
    {
        if (Selection is { Count: > 1 } multiple)
            return [.. multiple];
        return _target is null ? Array.Empty<FileItem>() : [_target];
    }

    /// <summary>
    /// Flipping the flag redraws both the file size row and the folder total size, which read the
    /// same flag.
    /// </summary>
    private void OnToggleRawBytesClick(object sender, RoutedEventArgs e)
    {
        _showRawBytes = !_showRawBytes;
        if (_target is { } item)
            RenderSizeRow(item);
        RenderStats(_stats);
    }

    private void OnCopyPathClick(object sender, RoutedEventArgs e)
    {
        if (_target is { } item)
            CopyToClipboard(item.Path, "FileProperties_PathCopied");
    }

    // Shared by the path row and each hash row; the feedback hides after 2 s.
    private void CopyToClipboard(string text, string feedbackKey)
    {
        var package = new DataPackage();
        package.SetText(text);
        Clipboard.SetContent(package);
        CopyFeedback.Text = Loc.T(feedbackKey);
        CopyFeedback.Visibility = Visibility.Visible;
        _copyFeedback?.Stop();
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            HideCaption(CopyFeedback);
        };
        _copyFeedback = timer;
        timer.Start();
    }

    private void OnRefreshStatsClick(object sender, RoutedEventArgs e)
    {
        // Reuses the current run's token, so a later retarget also cancels a manual refresh;
        // LoadStatsAsync's path checks drop a stale reply.
        if (_target is { } item && _load is { } cts)
            _ = LoadStatsAsync(item.Path, cts.Token);
    }

    private void OnGoToOriginalClick(object sender, RoutedEventArgs e)
    {
        // Nothing happens without a non-empty original path; otherwise the host navigates there
        // and is then asked to close the pane.
        string original = _stats?.OriginalPath ?? "";
        if (original.Length == 0)
            return;
        NavigateToPathRequested?.Invoke(this, original);
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Navigates to the parent folder of a search result's original path.
    /// </summary>
    private async void OnGoToLocationClick(object sender, RoutedEventArgs e)
    {
        if (_target is not { IsSearchResult: true } item)
            return;
        string originalPath = await Grpc.GetOriginalPathAsync(item.Path);
        if (originalPath.Length == 0)
            return;
        // Example: "C:\x\y\file.txt" becomes "C:/x/y/file.txt" with parent "C:/x/y"; "/file" has
        // its slash at index 0, so the parent is ""; an empty original path does nothing.
        string normalized = originalPath.Replace('\\', '/').TrimEnd('/');
        int lastSlash = normalized.LastIndexOf('/');
        string parentPath = lastSlash > 0 ? normalized[..lastSlash] : "";
        NavigateToPathRequested?.Invoke(this, parentPath);
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private async void OnExpireCacheClick(object sender, RoutedEventArgs e)
    {
        if (_target is not { } item)
            return;
        // Close is the default button, so only an explicit choice of the primary button expires
        // the cache; a failure is logged and shown in the cache caption.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("FileProperties_CacheManagement"),
            Content = Loc.T("FileProperties_ExpireCacheConfirm"),
            PrimaryButtonText = Loc.T("FileProperties_ExpireCache"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Close,
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;
        HideCaption(CacheError);
        try
        {
            await Grpc.ForceExpireDirCacheAsync(item.Path);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            ShowCaption(CacheError, Loc.T("FileProperties_CacheUpdateFailed"));
            return;
        }
    }

    /// <summary>
    /// Edits or removes the folder's disk-cache rule through the rule dialog,
    /// then re-reads the rules.
    /// </summary>
    private async void OnConfigureDiskCacheClick(object sender, RoutedEventArgs e)
    {
        if (_target is not { } item)
            return;
        // Always the folder's own rule, never a nearest ancestor's — saving
        // it makes a previously inherited folder its own rule.
        var rule = _diskCacheOwnRule ?? new DiskCacheFolderRule
        {
            Path = item.Path,
            Enabled = false,
        };
        HideCaption(DiskCacheError);
        // The dialog edits the rule passed in; dialog.Result is the edited rule sent when Save is
        // chosen.
        var dialog = new DiskCacheFolderDialog(XamlRoot, rule);
        var result = await dialog.ShowAsync();
        // The dialog's remove button sets RemoveRequested and hides it, so a removal closes with no
        // button result. Any other close but Save changes nothing and skips the reload.
        if (dialog.RemoveRequested)
        {
            var (ok, error) = await Grpc.RemoveFolderDiskCacheAsync(item.Path);
            if (!ok)
            {
                ShowCaption(DiskCacheError, error);
                return;
            }
        }
        else if (result == ContentDialogResult.Primary)
        {
            var (ok, error) = await Grpc.SetFolderDiskCacheRuleAsync(dialog.Result);
            if (!ok)
            {
                ShowCaption(DiskCacheError, error);
                return;
            }
        }
        else
        {
            return;
        }
        // Re-derive the status from the refreshed rules — a removed own rule
        // must re-expose its governing ancestor.
        await LoadDiskCacheAsync(item.Path, CancellationToken.None);
    }

    /// <summary>
    /// Unlock is enabled only with a non-empty password and while no unlock is running.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e)
        => UnlockButton.IsEnabled = PasswordInput.Password.Length > 0 && !UnlockRing.IsActive;

    /// <summary>
    /// Enter unlocks only when the Unlock button is currently enabled.
    /// </summary>
    private void OnPasswordKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key != Windows.System.VirtualKey.Enter || !UnlockButton.IsEnabled)
            return;
        e.Handled = true;
        OnUnlockClick(sender, e);
    }

    /// <summary>
    /// An empty password shows a caption instead of calling the backend; the permanent checkbox is
    /// passed along. On success the password is cleared and the host is told to re-read, and the
    /// finally block restores the button, disabled again since the password is now empty.
    /// </summary>
    private async void OnUnlockClick(object sender, RoutedEventArgs e)
    {
        if (_target is not { } item)
            return;
        string password = PasswordInput.Password;
        if (password.Length == 0)
        {
            ShowCaption(EncryptionError, Loc.T("FileProperties_PasswordRequired"));
            return;
        }
        HideCaption(EncryptionError);
        SetUnlockBusy(true);
        try
        {
            var (success, error) = await Grpc.UnlockEncryptedFileAsync(item.Path, password, PermanentUnlockCheck.IsChecked == true);
            if (!success)
            {
                ShowCaption(EncryptionError, error);
                return;
            }
            // Clear the password once it has been used.
            PasswordInput.Password = "";
            FolderUnlocked?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            SetUnlockBusy(false);
        }
    }

    /// <summary>
    /// The Lock button is disabled during the call to block repeat clicks and re-enabled in
    /// finally, whether the call succeeded or not.
    /// </summary>
    private async void OnLockClick(object sender, RoutedEventArgs e)
    {
        if (_target is not { } item)
            return;
        HideCaption(EncryptionError);
        LockButton.IsEnabled = false;
        try
        {
            var (success, error) = await Grpc.LockEncryptedFileAsync(item.Path);
            if (!success)
            {
                ShowCaption(EncryptionError, error);
                return;
            }
            FolderLocked?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            LockButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Ring and label swap places inside the Unlock button while busy.
    /// </summary>
    private void SetUnlockBusy(bool busy)
    {
        UnlockRing.IsActive = busy;
        UnlockRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        UnlockButtonLabel.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
        UnlockButton.IsEnabled = !busy && PasswordInput.Password.Length > 0;
    }

    /// <summary>
    /// Resolved from the service container on each access rather than stored.
    /// </summary>
    private static GrpcClientService Grpc => App.Services.GetRequiredService<GrpcClientService>();

    // --- shape helpers ---

    private static Brush ThemeBrush(string key) => (Brush)Application.Current.Resources[key];

    /// <summary>
    /// Null or empty text shows a dash; the row's automation name is "label: value" so the whole
    /// row is read as one item.
    /// </summary>
    private static void SetRow(Grid row, string labelKey, TextBlock value, string? text)
    {
        value.Text = string.IsNullOrEmpty(text) ? "—" : text;
        AutomationProperties.SetName(row, $"{Loc.T(labelKey)}: {value.Text}");
    }

    /// <summary>
    /// Empty error text falls back to the generic error string, so a visible caption is never
    /// blank.
    /// </summary>
    private static void ShowCaption(TextBlock caption, string? text)
    {
        caption.Text = string.IsNullOrEmpty(text) ? Loc.T("Common_Error") : text;
        caption.Visibility = Visibility.Visible;
    }

    private static void HideCaption(TextBlock caption)
    {
        caption.Text = "";
        caption.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Borderless transparent button with a small icon; the icon is hidden from automation and the
    /// name serves as both accessible name and tooltip.
    /// </summary>
    private static Button IconButton(string glyph, string name)
    {
        var button = new Button
        {
            Content = new FontIcon { Glyph = glyph, FontSize = 12, Foreground = ThemeBrush("CDOnSurfaceVariantBrush") },
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4),
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetAccessibilityView((FontIcon)button.Content, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        AutomationProperties.SetName(button, name);
        ToolTipService.SetToolTip(button, name);
        return button;
    }

    /// <summary>
    /// UTC values are converted to local time, other kinds are used as they are; the weekday is
    /// stripped from the long date pattern, e.g. "dddd, MMMM d, yyyy" becomes "MMMM d, yyyy", and
    /// the short time is appended after a space.
    /// </summary>
    private static string? Format(DateTime? value)
    {
        if (value is not { } date)
            return null;
        var culture = CultureInfo.CurrentCulture;
        var local = date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
        string datePart = culture.DateTimeFormat.LongDatePattern.Replace("dddd, ", "").Replace(", dddd", "").Replace("dddd", "").Trim();
        return local.ToString(datePart, culture) + " " + local.ToString(culture.DateTimeFormat.ShortTimePattern, culture);
    }

    /// <summary>
    /// Usage colour thresholds: below 60%, 80%, 95%, and above.
    /// </summary>
    private static string UsageBrushKey(double fraction) => fraction switch
    {
        < 0.60 => "CDAccentGreenBrush",
        < 0.80 => "CDAccentAmberBrush",
        < 0.95 => "CDAccentOrangeBrush",
        _ => "CDAccentRedBrush",
    };

    /// <summary>
    /// Types 1 to 3 have names; any other type shows as "Hash" plus its number, e.g. 7 gives
    /// "Hash7".
    /// </summary>
    private static string HashTypeName(uint type) => type switch
    {
        1 => "MD5",
        2 => "SHA1",
        3 => "PikPak SHA1",
        _ => $"Hash{type}",
    };

    /// <summary>
    /// The first matching set wins, so order matters; matching ignores case. Example: "scan.PDF"
    /// gives Pdf, "notes" with no extension gives Other, and raw files give Image through the image
    /// set.
    /// </summary>
    private static FileKind KindOf(FileItem item)
    {
        if (item.IsDirectory)
            return FileKind.Folder;
        string ext = Path.GetExtension(item.Name).TrimStart('.');
        if (ext.Length == 0)
            return FileKind.Other;
        if (ImageExtensions.Contains(ext))
            return FileKind.Image;
        if (VideoExtensions.Contains(ext))
            return FileKind.Video;
        if (AudioExtensions.Contains(ext))
            return FileKind.Audio;
        if (ext.Equals("pdf", StringComparison.OrdinalIgnoreCase))
            return FileKind.Pdf;
        if (TextExtensions.Contains(ext))
            return FileKind.Text;
        if (FileItem.BookExtensions.Contains(ext))
            return FileKind.Book;
        if (DocumentExtensions.Contains(ext))
            return FileKind.Document;
        if (ArchiveExtensions.Contains(ext))
            return FileKind.Archive;
        return FileKind.Other;
    }

    /// <summary>
    /// Example: FileKind.Image gives the key "FileType_Image", so enum member names double as
    /// resource keys.
    /// </summary>
    private static string TypeKeyOf(FileKind kind) => "FileType_" + kind;

    private static bool IsDisplayableImage(string name)
        => DisplayableImageExtensions.Contains(Path.GetExtension(name).TrimStart('.'));

    /// <summary>
    /// Includes the raw extensions, so raw files count as images for kind, section order and type
    /// name.
    /// </summary>
    private static readonly HashSet<string> ImageExtensions = new(
        new[] { "jpg", "jpeg", "png", "gif", "bmp", "webp", "heic", "heif", "tiff", "tif", "svg", "ico", "psd", "ai", "eps" }
            .Concat(FileItem.CameraRawExtensions),
        StringComparer.OrdinalIgnoreCase);
    /// <summary>Image formats whose metadata is read from the downloaded file.</summary>
    private static readonly HashSet<string> DisplayableImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "jpg", "jpeg", "png", "gif", "bmp", "webp", "heic", "heif", "tiff", "tif",
    };

    private static readonly HashSet<string> VideoExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "mp4", "mov", "avi", "mkv", "wmv", "flv", "webm", "m4v", "3gp", "ts", "m2ts", "mts",
        "vob", "mpg", "mpeg", "rm", "rmvb", "asf", "ogv", "divx", "f4v",
    };

    private static readonly HashSet<string> AudioExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "mp3", "wav", "aac", "flac", "m4a", "ogg", "wma", "aiff", "ape", "opus", "mid", "midi",
        "ra", "ac3", "dts", "dsf", "dff",
    };

    private static readonly HashSet<string> TextExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "txt", "md", "markdown", "rtf", "log", "ini", "cfg", "conf", "yaml", "yml", "toml",
        "csv", "tsv", "nfo",
    };

    private static readonly HashSet<string> DocumentExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "doc", "docx", "xls", "xlsx", "ppt", "pptx", "odt", "ods", "odp", "pages", "numbers", "key",
    };

    private static readonly HashSet<string> ArchiveExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "zip", "rar", "7z", "tar", "gz", "bz2", "xz", "lz", "lzma", "z", "cab", "dmg", "pkg",
        "deb", "rpm", "iso",
    };

    /// <summary>
    /// Member names build resource keys through TypeKeyOf, so renaming a member changes which
    /// string is looked up.
    /// </summary>
    private enum FileKind
    {
        Folder,
        Image,
        Video,
        Audio,
        Pdf,
        Text,
        Book,
        Document,
        Archive,
        Other,
    }

    /// <summary>
    /// Reads optional item properties by name; each getter returns <c>null</c>
    /// (or a default) on absent or mismatched data, never raising.
    /// </summary>
    private static class Facts
    {
        /// <summary>
        /// Keyed by property name and shared by all items; a missing property is stored as null so
        /// it is looked up only once.
        /// </summary>
        private static readonly Dictionary<string, System.Reflection.PropertyInfo?> Cache = new();

        /// <summary>
        /// The first name is tried before the second; a value that is not a DateTime gives null.
        /// </summary>
        public static DateTime? Modified(FileItem item) => AsDate(Read(item, "ModifiedTime", "ModifiedDate"));

        public static DateTime? Created(FileItem item) => AsDate(Read(item, "CreateTime", "CreateDate"));

        public static DateTime? Accessed(FileItem item) => AsDate(Read(item, "AccessTime", "AccessDate"));

        /// <summary>
        /// An absent or non-boolean property counts as not local.
        /// </summary>
        public static bool IsLocal(FileItem item) => AsBool(Read(item, "IsLocal")) ?? false;

        public static bool IsReadOnly(FileItem item) => AsBool(Read(item, "ReadOnly", "IsReadOnly")) ?? false;

        public static bool? DiskCacheEnabled(FileItem item) => AsBool(Read(item, "DiskCacheEnabled"));

        /// <summary>
        /// The flat property wins over the nested one; empty strings count as absent, so the result
        /// falls back to "".
        /// </summary>
        public static string CloudName(FileItem item)
            => AsText(Read(item, "CloudApiName")) ?? Nested(item, "CloudApi", "Name") ?? "";

        public static string CloudUserName(FileItem item)
            => AsText(Read(item, "CloudApiUserName")) ?? Nested(item, "CloudApi", "UserName") ?? "";

        /// <summary>
        /// Trusts <c>EncryptionType</c> when present and falls back to the
        /// <c>IsEncrypted</c>/<c>IsLocked</c> pair otherwise.
        /// </summary>
        public static EncryptionState Encryption(FileItem item)
        {
            object? raw = Read(item, "EncryptionType");
            if (raw is not null)
            {
                try
                {
                    // Numbers map by the enum's order: 0 None, 1 Encrypted, 2 Unlocked.
                    return (EncryptionState)Convert.ToInt32(raw, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // Malformed property value — fall through to the paired booleans.
                }
            }

            // Without a usable type, IsEncrypted must be true to count; IsLocked explicitly false
            // means unlocked, while true or absent means encrypted.
            if (AsBool(Read(item, "IsEncrypted")) != true)
                return EncryptionState.None;
            return AsBool(Read(item, "IsLocked")) == false ? EncryptionState.Unlocked : EncryptionState.Encrypted;
        }

        /// <summary>
        /// The item's <c>FileHashes</c> dictionary as (type, value) pairs.
        /// </summary>
        public static List<KeyValuePair<uint, string>> Hashes(FileItem item)
        {
            // Entries with a non-string or empty value are skipped; keys are converted to unsigned
            // integers for HashTypeName and sorting.
            var list = new List<KeyValuePair<uint, string>>();
            if (Read(item, "FileHashes") is System.Collections.IDictionary hashes)
            {
                foreach (System.Collections.DictionaryEntry entry in hashes)
                {
                    if (entry.Value is string value && value.Length > 0)
                    {
                        try
                        {
                            list.Add(new KeyValuePair<uint, string>(Convert.ToUInt32(entry.Key, CultureInfo.InvariantCulture), value));
                        }
                        catch (Exception)
                        {
                            // Malformed hash key — skip the entry rather than fail the section.
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Names are tried in order and the first non-null value wins; a property that exists but
        /// holds null falls through to the next name.
        /// </summary>
        private static object? Read(FileItem item, params string[] names)
        {
            foreach (var name in names)
            {
                if (!Cache.TryGetValue(name, out var info))
                {
                    info = typeof(FileItem).GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    Cache[name] = info;
                }
                object? value = info?.GetValue(item);
                if (value is not null)
                    return value;
            }
            return null;
        }

        /// <summary>
        /// The member is looked up on the container's runtime type on every call, without the
        /// cache.
        /// </summary>
        private static string? Nested(FileItem item, string objectName, string memberName)
        {
            object? container = Read(item, objectName);
            if (container is null)
                return null;
            var member = container.GetType().GetProperty(
                memberName,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            return AsText(member?.GetValue(container));
        }

        /// <summary>
        /// Only a boxed DateTime passes; any other type, such as a DateTimeOffset, gives null.
        /// </summary>
        private static DateTime? AsDate(object? value) => value as DateTime?;

        private static bool? AsBool(object? value) => value as bool?;

        /// <summary>
        /// Empty strings count as absent so callers can chain fallbacks with ??.
        /// </summary>
        private static string? AsText(object? value) => value is string text && text.Length > 0 ? text : null;
    }

    /// <summary>
    /// Order matters: Encryption casts integers onto these members by position.
    /// </summary>
    private enum EncryptionState
    {
        None,
        Encrypted,
        Unlocked,
    }
}
