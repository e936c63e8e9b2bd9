/*
 * Drives the transfers page, where four cards choose which queue is shown and menus set the upload
 * filters, page size and polling period. The constructor wires a dispatcher timer and the view
 * model's events, builds the menus and draws the cards. OnNavigatedTo then attaches the view
 * model, starts polling and loads data, and the Unloaded handler undoes the attach. View-model
 * property changes are routed to three redraw paths: the cards, the page buttons and the menu
 * check marks. Callbacks from the subtitle queue, interval changes, language changes and selection
 * restores are queued onto the page's DispatcherQueue before they touch any control. The two list
 * views copy their selection into key sets on the view model, and a guard flag stops programmatic
 * selection from being written back.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using FenleNo.Core.Services;
using FenleNo.Core.Models;
using FenleNo.ViewModels;

namespace FenleNo.Pages;

/// <summary>
/// 传输页：顶部四张状态切换卡片（复制 / 下载 / 上传 / 字幕翻译），选中哪张下面就显示哪条队列。
/// </summary>
public sealed partial class TransfersPage : Page
{
    /// <summary>
    /// Resolved from App.Services when the page is built; the page never creates it itself.
    /// </summary>
    public TransfersViewModel ViewModel { get; } = App.Services.GetRequiredService<TransfersViewModel>();

    /// <summary>
    /// Null when DispatcherQueue was unavailable at construction; every use is null-checked, so the
    /// page then simply never polls.
    /// </summary>
    private readonly DispatcherQueueTimer? _refreshTimer;
    /// <summary>
    /// Last drawn (SelectedTab, copy, download, upload, subtitle idle flags). It starts null, so
    /// the first RefreshCards always paints the brushes, and later calls repaint them only when
    /// this tuple changes.
    /// </summary>
    private (int, bool, bool, bool, bool)? _cardLook;
    /// <summary>
    /// Key of the page buttons last drawn, such as "1,2,3|2". It starts null, so the first
    /// RebuildPageNumbers always builds the buttons.
    /// </summary>
    private string? _pageNumbersKey;

    /// <summary>同步 ListView 选中项到 ViewModel 时抑制 SelectionChanged 回写。</summary>
    private bool _syncingSelection;

    public TransfersPage()
    {
        InitializeComponent();
        _refreshTimer = DispatcherQueue?.CreateTimer();
        if (_refreshTimer != null)
        {
            // 轮询自动刷新；周期 <= 0 视为关闭。
            _refreshTimer.Tick += async (_, _) => await ViewModel.RefreshInBackgroundAsync();
            // Sets the period and starts the timer when the period is positive, so polling can
            // begin before any navigation.
            ApplyRefreshInterval();
        }
        // The interval change is queued to the dispatcher, so the timer and menu are changed on
        // the UI thread.
        ViewModel.RefreshIntervalChanged += (_, _) =>
            DispatcherQueue?.TryEnqueue(ApplyRefreshInterval);
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        // The restore is queued, so it runs after the work already waiting on the dispatcher.
        ViewModel.SelectionRestoreNeeded += (_, _) =>
            DispatcherQueue?.TryEnqueue(PushSelectionToLists);
        ViewModel.Subtitles.PropertyChanged += OnSubtitleQueueChanged;
        RefreshSubtitleToolbar();
        BuildRefreshIntervalMenu();
        BuildStatusFilterMenu();
        BuildOperatorFilterMenu();
        BuildPageSizeMenu();
        Loc.I.LanguageChanged += OnLanguageChanged;
        // Only the language and subtitle handlers are removed here; the view model is detached,
        // and OnNavigatedTo attaches it again.
        Unloaded += (_, _) =>
        {
            Loc.I.LanguageChanged -= OnLanguageChanged;
            ViewModel.Subtitles.PropertyChanged -= OnSubtitleQueueChanged;
            ViewModel.Detach();
        };
        // Gives the cards and page buttons their first content before any data has loaded.
        RefreshCards();
        RebuildPageNumbers();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The view model is shared; a page left earlier detached it on unload.
        ViewModel.Attach();
        // Runs once before the load, so a tab is shown at once, and again after the load so the
        // choice can use the loaded queues.
        ViewModel.ResolveInitialTab();
        RefreshSubtitleToolbar();
        // Starts the timer with whatever Interval it holds, while ApplyRefreshInterval starts and
        // stops it when the setting changes.
        _refreshTimer?.Start();
        await ViewModel.LoadCommand.ExecuteAsync(null);
        ViewModel.ResolveInitialTab();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        // Polling stops whenever the page is left.
        _refreshTimer?.Stop();
    }

    /// <summary>
    /// The page-size menu is not rebuilt because its labels are plain numbers.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        DispatcherQueue?.TryEnqueue(() =>
        {
            ViewModel.RefreshLocalizedText();
            BuildRefreshIntervalMenu();
            BuildStatusFilterMenu();
            BuildOperatorFilterMenu();
            RefreshCards();
            RefreshSubtitleToolbar();
        });
    }

    /// <summary>
    /// Counts are re-notified before the toolbar is redrawn, so the toolbar reads current values.
    /// </summary>
    private void OnSubtitleQueueChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        => DispatcherQueue?.TryEnqueue(() =>
        {
            ViewModel.NotifySubtitleCounts();
            RefreshSubtitleToolbar();
        });

    /// <summary>
    /// There are three separate switches because one property name can need several redraws. An
    /// empty or null name means every property changed, so it triggers all three.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(TransfersViewModel.SelectedTab):
            case nameof(TransfersViewModel.CopyStateText):
            case nameof(TransfersViewModel.DownloadStateText):
            case nameof(TransfersViewModel.UploadStateText):
            case nameof(TransfersViewModel.SubtitleStateText):
            case "":
            case null:
                RefreshCards();
                break;
        }
        switch (e.PropertyName)
        {
            case nameof(TransfersViewModel.UploadPageWindow):
            case nameof(TransfersViewModel.UploadPage):
            case "":
            case null:
                RebuildPageNumbers();
                break;
        }
        switch (e.PropertyName)
        {
            case nameof(TransfersViewModel.UploadStatusFilter):
            case nameof(TransfersViewModel.UploadOperatorFilter):
            case nameof(TransfersViewModel.UploadItemsPerPage):
            case "":
            case null:
                MarkMenuSelections();
                break;
        }
    }

    /// <summary>
    /// Each label formats the localized template with the current view-model value.
    /// </summary>
    public string DownloadSpeedLabel => string.Format(Loc.T("Transfer_DownloadSpeedLabel"), ViewModel.DownloadSpeed);
    public string UploadSpeedLabel => string.Format(Loc.T("Transfer_UploadSpeedLabel"), ViewModel.UploadSpeed);
    public string ClearFiltersLabel => string.Format(Loc.T("Transfer_ActiveFiltersCount"), ViewModel.UploadActiveFilterCount);

    // ---------- 四张状态卡片 ----------

    private void RefreshCards()
    {
        // The brushes depend only on these five values, so they are compared as one tuple.
        var look = (ViewModel.SelectedTab, ViewModel.CopyIsIdle, ViewModel.DownloadIsIdle, ViewModel.UploadIsIdle, ViewModel.SubtitleIsIdle);
        var changed = _cardLook != look;
        _cardLook = look;

        var accent = (SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["CDBrandBrush"];
        var secondaryText = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDOnSurfaceVariantBrush"];
        var surface = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDSurfaceVariantBrush"];

        // Brushes are set only when the look changes. Labels below are set on every call because
        // counts and language change without changing the look.
        if (changed)
        {
            ApplySelection(CopyCard, TransfersViewModel.CopyTab);
            ApplySelection(DownloadCard, TransfersViewModel.DownloadTab);
            ApplySelection(UploadCard, TransfersViewModel.UploadTab);
            ApplySelection(SubtitleCard, TransfersViewModel.SubtitleTab);
            // An idle queue uses the secondary text brush; a busy one uses its own accent brush.
            CopyCardState.Foreground = ViewModel.CopyIsIdle ? secondaryText : (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDAccentBlueBrush"];
            DownloadCardState.Foreground = ViewModel.DownloadIsIdle ? secondaryText : (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDAccentGreenBrush"];
            UploadCardState.Foreground = ViewModel.UploadIsIdle ? secondaryText : (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDAccentOrangeBrush"];
            SubtitleCardState.Foreground = ViewModel.SubtitleIsIdle ? secondaryText : (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDAccentPurpleBrush"];
        }
        // 名称+数量随语言/数据刷新。
        ApplyLabel(CopyCard, "Transfer_CopyTasks", ViewModel.CopyCount, TransfersViewModel.CopyTab);
        ApplyLabel(DownloadCard, "Transfer_Downloads", ViewModel.DownloadCount, TransfersViewModel.DownloadTab);
        ApplyLabel(UploadCard, "Transfer_Uploads", ViewModel.UploadCount, TransfersViewModel.UploadTab);
        ApplyLabel(SubtitleCard, "Transfer_AiSubtitles", ViewModel.SubtitleCount, TransfersViewModel.SubtitleTab);

        // The selected card takes the surface fill and an accent border.
        void ApplySelection(Button card, int tab)
        {
            var on = ViewModel.SelectedTab == tab;
            // An unselected card gets a new transparent brush and the secondary brush as its
            // border.
            card.Background = on ? surface : new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            card.BorderBrush = on ? accent : secondaryText;
        }

        // The card's first line is its queue name and count; screen readers hear it with the
        // selected state.
        void ApplyLabel(Button card, string key, int count, int tab)
        {
            var label = $"{Loc.T(key)} ({count})";
            // The text is changed only when the content is a Panel whose first child is a
            // TextBlock; otherwise only the automation name is set.
            if (card.Content is Panel { Children: [TextBlock name, ..] })
                name.Text = label;
            // If the localized name is "Uploads" and count is 3, the label is "Uploads (3)", and
            // the selected card reads "Uploads (3), " plus the localized selected word.
            AutomationProperties.SetName(card, ViewModel.SelectedTab == tab ? label + ", " + Loc.T("Common_Selected") : label);
        }
    }

    private void Card_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // The card's string Tag is the argument to SelectTabCommand; a card without a string Tag
        // does nothing.
        if (sender is Button b && b.Tag is string tag)
            ViewModel.SelectTabCommand.Execute(tag);
    }

    private void ApplyRefreshInterval()
    {
        if (_refreshTimer is null) return;
        var seconds = ViewModel.RefreshInterval;
        // A zero or negative period stops polling and leaves the timer's old Interval in place.
        if (seconds <= 0)
        {
            _refreshTimer.Stop();
            return;
        }
        // A setting of 30 gives a 30-second tick.
        _refreshTimer.Interval = TimeSpan.FromSeconds(seconds);
        _refreshTimer.Start();
        MarkMenuSelections();
    }

    private void BuildRefreshIntervalMenu()
    {
        RefreshIntervalMenu.Items.Clear();
        foreach (var seconds in TransfersViewModel.RefreshIntervalOptions)
        {
            var label = TransfersViewModel.RefreshIntervalLabel(seconds);
            // The Tag is the boxed seconds value, which MarkSelectedMenu compares with the current
            // setting.
            var item = new ToggleMenuFlyoutItem { Text = label, Tag = seconds };
            AutomationProperties.SetName(item, label);
            // Each lambda captures its own loop value, since a foreach variable is fresh on each
            // pass.
            item.Click += (_, _) => ViewModel.RefreshInterval = seconds;
            RefreshIntervalMenu.Items.Add(item);
        }
        MarkMenuSelections();
    }

    private void BuildStatusFilterMenu()
    {
        StatusFilterMenu.Items.Clear();
        // The "All" item is tagged null, so it is checked when the filter is null.
        AddFilterItem(StatusFilterMenu, Loc.T("Common_All"), null,
            () => ViewModel.SetStatusFilterAsync(null));
        foreach (var status in Enum.GetValues<UploadStatus>())
        {
            // The tag is the enum cast to int, the same conversion MarkMenuSelections applies to
            // the current filter, so the two compare equal.
            AddFilterItem(StatusFilterMenu, UploadStatusInfo.DisplayName(status), (int)status,
                () => ViewModel.SetStatusFilterAsync(status));
        }
        MarkMenuSelections();
    }

    private void BuildOperatorFilterMenu()
    {
        OperatorFilterMenu.Items.Clear();
        AddFilterItem(OperatorFilterMenu, Loc.T("Common_All"), null,
            () => ViewModel.SetOperatorFilterAsync(null));
        foreach (var op in Enum.GetValues<UploadOperatorType>())
        {
            AddFilterItem(OperatorFilterMenu, UploadStatusInfo.DisplayName(op), (int)op,
                () => ViewModel.SetOperatorFilterAsync(op));
        }
        MarkMenuSelections();
    }

    private void BuildPageSizeMenu()
    {
        PageSizeMenu.Items.Clear();
        foreach (var size in TransfersViewModel.PageSizeOptions)
        {
            // The size is both the label and the tag, so the checked item matches
            // UploadItemsPerPage.
            AddFilterItem(PageSizeMenu, size.ToString(), size,
                () => ViewModel.SetPageSizeCommand.ExecuteAsync(size));
        }
        MarkMenuSelections();
    }

    /// <summary>添加一个带 <see cref="AutomationProperties.Name"/> 的 ToggleMenuFlyoutItem（无障碍下拉选项）。</summary>
    private static void AddFilterItem(MenuFlyout menu, string label, int? tag, Action onClick)
    {
        // A null tag stays null, and a value is boxed as int.
        var item = new ToggleMenuFlyoutItem { Text = label, Tag = tag };
        AutomationProperties.SetName(item, label);
        item.Click += (_, _) => onClick();
        menu.Items.Add(item);
    }

    private void MarkMenuSelections()
    {
        MarkSelectedMenu(RefreshIntervalMenu, ViewModel.RefreshInterval);
        // Enum filters are turned into int? here so they can match the int tags; a null filter
        // matches the "All" item.
        MarkSelectedMenu(StatusFilterMenu, ViewModel.UploadStatusFilter is { } s ? (int?)s : null);
        MarkSelectedMenu(OperatorFilterMenu, ViewModel.UploadOperatorFilter is { } o ? (int?)o : null);
        MarkSelectedMenu(PageSizeMenu, ViewModel.UploadItemsPerPage);
    }

    /// <summary>Checks the menu item whose tag equals the value and unchecks the others.</summary>
    private static void MarkSelectedMenu(MenuFlyout menu, int? value)
    {
        // object.Equals treats two nulls as equal and compares boxed ints by value, so exactly the
        // items whose tag equals the value are checked.
        foreach (var item in menu.Items.OfType<ToggleMenuFlyoutItem>())
            item.IsChecked = Equals(item.Tag, value);
    }

    /// <summary>用户在筛选框按下回车时立即应用筛选。</summary>
    private async void UploadFilterBox_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // Only Enter applies the filter; marking it handled keeps the key from being processed
        // further up.
        if (e.Key != Windows.System.VirtualKey.Enter) return;
        e.Handled = true;
        await ViewModel.ApplyUploadFilterAsync();
    }

    /// <summary>
    /// 渲染页码：仅在窗口 / 当前页变化时重建，避免轮询刷新时闪烁。
    /// </summary>
    private void RebuildPageNumbers()
    {
        // Window [1,2,3] with page 2 gives "1,2,3|2". Polling that leaves both unchanged returns
        // early, and the buttons are not recreated.
        var key = string.Join(",", ViewModel.UploadPageWindow) + "|" + ViewModel.UploadPage;
        if (key == _pageNumbersKey)
        {
            return;
        }
        _pageNumbersKey = key;
        PageNumbers.Children.Clear();

        var accent = (SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["CDBrandBrush"];
        foreach (var page in ViewModel.UploadPageWindow)
        {
            var isSelected = page == ViewModel.UploadPage;
            var btn = new Button
            {
                Content = page.ToString(),
                MinWidth = 36,
                Padding = new Thickness(4),
                FontWeight = isSelected ? Microsoft.UI.Text.FontWeights.Bold : Microsoft.UI.Text.FontWeights.Normal,
            };
            if (isSelected)
            {
                // A new brush is built from the accent colour at 18% opacity, so the shared
                // resource brush is not changed.
                btn.Background = new SolidColorBrush(accent.Color) { Opacity = 0.18 };
                btn.Foreground = accent;
            }
            var name = string.Format(Loc.T("Transfer_GoToPage"), page);
            if (isSelected) name += ", " + Loc.T("Common_Selected");
            AutomationProperties.SetName(btn, name);
            ToolTipService.SetToolTip(btn, name);
            // Each button captures its own page number for GoToPageCommand.
            btn.Click += async (_, _) => await ViewModel.GoToPageCommand.ExecuteAsync(page);
            PageNumbers.Children.Add(btn);
        }
    }

    /// <summary>上传队列列表选中项。</summary>
    private void UploadList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        MirrorSelection(e);
        if (_syncingSelection) return;
        // The key set is cleared and filled from the list's whole current selection, not from this
        // event's added and removed items.
        ViewModel.SelectedUploadKeys.Clear();
        foreach (var item in UploadList.SelectedItems.OfType<UploadTask>())
            ViewModel.SelectedUploadKeys.Add(item.Key);
        // Runs only after the key set holds the full selection.
        ViewModel.NotifyUploadSelectionChanged();
    }

    /// <summary>复制队列列表选中项。</summary>
    private void CopyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        MirrorSelection(e);
        if (_syncingSelection) return;
        ViewModel.SelectedCopyTaskKeys.Clear();
        // Same rebuild as the upload list, keyed by each CopyTask's Key.
        foreach (var item in CopyList.SelectedItems.OfType<CopyTask>())
            ViewModel.SelectedCopyTaskKeys.Add(item.Key);
        ViewModel.NotifyCopySelectionChanged();
    }

    /// <summary>把 ListView 的 SelectedItems 镜像到对应项的 IsSelected（供批量操作按项收集）。
    /// 必须在抑制判断之前执行，否则程序性重置选中（如切回列表）时 IsSelected 会过期。</summary>
    private static void MirrorSelection(SelectionChangedEventArgs e)
    {
        // Items that are neither UploadTask nor CopyTask are ignored. Removals are applied before
        // additions.
        foreach (var o in e.RemovedItems)
        {
            if (o is UploadTask r) r.IsSelected = false;
            else if (o is CopyTask cr) cr.IsSelected = false;
        }
        foreach (var o in e.AddedItems)
        {
            if (o is UploadTask a) a.IsSelected = true;
            else if (o is CopyTask ca) ca.IsSelected = true;
        }
    }
}
