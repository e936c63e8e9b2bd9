/*
 * Holds the settings page's state and applies the user's changes. It covers settings stored on the
 * server, account and subscription data, local preferences, cache panels, webhooks and log files.
 * Server settings arrive through GetSystemSettingsAsync, are copied into observable properties by
 * MapFromProto, and go back only when SaveAsync runs, which builds a message with MapToProto.
 * Local preferences work the other way: each generated change hook writes straight to its
 * preference store, unless the _loadingLocal flag is set because the view model is filling its own
 * fields. Account, vacuum and disk-cache values feed computed display properties, and a few hooks
 * raise change notifications for those properties again by hand. The disk-cache editors use the
 * _loadingDiskCache, _diskCacheLoaded and _convertingDiskCacheUnit flags, so that reloading from
 * the server does not send the same values straight back.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using FenleNoSrv.Protos;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;

namespace FenleNo.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    /// <summary>
    /// Resolved from App.Services in the constructor, so that container must already hold these
    /// services when the page creates this view model.
    /// </summary>
    private readonly GrpcClientService _grpc;
    private readonly ThemeService _theme;
    private readonly SettingsStore _store;

    /// <summary>
    /// Set by LoadAsync and SaveAsync around their calls; its change hook also refreshes
    /// HasNoWebhooks, so the empty-list placeholder stays hidden while loading.
    /// </summary>
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private string _deviceName = "";
    [ObservableProperty] private double _dirCacheTimeToLiveSecs;
    [ObservableProperty] private bool _dirCachePersistence;
    [ObservableProperty] private string _tempFileLocation = "";
    [ObservableProperty] private bool _requireSignedDownloadUrls;
    [ObservableProperty] private string _newBlacklistProcess = "";
    [ObservableProperty] private double _maxDownloadSpeedKBps;
    [ObservableProperty] private double _maxUploadSpeedKBps;
    [ObservableProperty] private double _maxPreProcessTasks;
    [ObservableProperty] private double _maxProcessTasks;
    [ObservableProperty] private double _uploadDelaySecs;
    [ObservableProperty] private bool _useTempFileForCrossCloudCopy;
    [ObservableProperty] private string _newIgnoredExtension = "";
    /// <summary>
    /// Unit selectors for the speed limits: 0 means KB/s and 1 means MB/s. The stored limit is
    /// always the KB/s property.
    /// </summary>
    [ObservableProperty] private int _downloadSpeedUnitIndex;
    [ObservableProperty] private int _uploadSpeedUnitIndex;
    /// <summary>
    /// Display numbers shown next to the unit selectors; editing one converts it back into the
    /// matching KB/s property.
    /// </summary>
    [ObservableProperty] private double _downloadSpeedValue;
    [ObservableProperty] private double _uploadSpeedValue;
    /// <summary>
    /// True while SetSpeedDisplay writes a display value, so the value-changed hooks do not turn a
    /// rounded display number back into KB/s.
    /// </summary>
    private bool _syncingSpeeds;
    [ObservableProperty] private LogLevel _fileLogLevel;
    [ObservableProperty] private LogLevel _terminalLogLevel;
    [ObservableProperty] private LogLevel _backupLogLevel;
    [ObservableProperty] private AccountStatus? _account;
    [ObservableProperty] private bool _startWithWindows;
    [ObservableProperty] private bool _startHiddenAtLogin;
    [ObservableProperty] private bool _minimizeToTray;
    /// <summary>
    /// Values of device name, dir-cache persistence and signed-URL requirement as last loaded or
    /// saved; BuildSaveMessage and MapToProto send these three only when they differ.
    /// </summary>
    private string _loadedDeviceName = "";
    private bool _loadedDirCachePersistence;
    private bool _loadedRequireSignedDownloadUrls;
    [ObservableProperty] private int _themeIndex;
    [ObservableProperty] private int _languageIndex;
    [ObservableProperty] private bool _showTransferActivityBadge;
    [ObservableProperty] private bool _showUpdateAvailableIndicator;
    [ObservableProperty] private bool _keepRecentLogsBuffer;
    [ObservableProperty] private bool _rememberRecentFiles;
    [ObservableProperty] private string _cacheSizeFormatted = "";
    [ObservableProperty] private bool _isClearingCache;
    [ObservableProperty] private int _galleryPageSizeIndex;
    [ObservableProperty] private bool _generateVideoPreviews;
    [ObservableProperty] private int _previewCacheSizeIndex;
    [ObservableProperty] private string _previewCacheUsage = "";
    [ObservableProperty] private bool _isClearingPreviews;
    [ObservableProperty] private bool _rememberPlaybackPosition;
    [ObservableProperty] private bool _keepTrackAcrossPlaylist;
    [ObservableProperty] private bool _hardwareDecoding;
    [ObservableProperty] private bool _deinterlace;
    [ObservableProperty] private bool _dolbyVisionEnhancementLayer;
    [ObservableProperty] private bool _matchDisplayHdr;
    [ObservableProperty] private bool _matchDisplayRate;
    [ObservableProperty] private bool _seekPreviewThumbnails;
    [ObservableProperty] private int _defaultSubtitleIndex;
    [ObservableProperty] private int _subtitleAutoLoadIndex;
    [ObservableProperty] private bool _subtitleBelowVideo;
    [ObservableProperty] private double _globalAudioDelayMs;
    [ObservableProperty] private string _displayHdrStatus = "";
    [ObservableProperty] private string _displayRateStatus = "";
    [ObservableProperty] private int _blurayMenuModeIndex;
    [ObservableProperty] private int _seekThumbnailCacheIndex;
    [ObservableProperty] private int _seekThumbnailIntervalIndex;
    [ObservableProperty] private string _seekThumbnailUsage = "";
    [ObservableProperty] private bool _canClearSeekThumbnails;
    /// <summary>
    /// True while InitializeLocalPreferences or LoadGalleryPreferences copies stored preferences
    /// into properties, so the change hooks skip writing those same values back.
    /// </summary>
    private bool _loadingLocal;
    [ObservableProperty] private string _dirCacheDbSizeFormatted = "";
    [ObservableProperty] private VacuumProgress? _vacuumProgress;
    [ObservableProperty] private DiskCacheStats? _diskCacheStats;
    [ObservableProperty] private bool _isPurgingDiskCache;
    [ObservableProperty] private bool _isRefreshingDiskCache;
    [ObservableProperty] private string _diskCacheLocation = "";
    [ObservableProperty] private double _diskCacheMaxValue;
    [ObservableProperty] private int _diskCacheMaxUnitIndex;
    /// <summary>
    /// Disk-cache limit in bytes as last loaded or saved; switching units converts from this value,
    /// so repeated unit changes do not build up rounding error.
    /// </summary>
    private ulong _diskCacheMaxBytes;
    /// <summary>
    /// Blocks SaveDiskCacheMaxAsync while a unit switch rewrites DiskCacheMaxValue.
    /// </summary>
    private bool _convertingDiskCacheUnit;
    [ObservableProperty] private int _evictionStrategyIndex;
    /// <summary>
    /// True during LoadDiskCacheAsync so the unit and eviction-strategy hooks ignore values coming
    /// from the server.
    /// </summary>
    private bool _loadingDiskCache;
    /// <summary>
    /// Stays false until the first LoadDiskCacheAsync completes; until then the disk-cache save
    /// paths and hooks do nothing.
    /// </summary>
    private bool _diskCacheLoaded;
    [ObservableProperty] private bool _mediaLogEnabled;
    [ObservableProperty] private bool _isLoadingLogFiles;

    /// <summary>
    /// Subscribes to both editable lists here, so every add, remove or clear re-raises the matching
    /// "list is empty" placeholder property.
    /// </summary>
    public SettingsViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _theme = App.Services.GetRequiredService<ThemeService>();
        _store = App.Services.GetRequiredService<SettingsStore>();
        Membership = new MembershipViewModel();
        ProcessBlackList.CollectionChanged += OnProcessBlackListCollectionChanged;
        UploadIgnoredExtensions.CollectionChanged += OnUploadIgnoredExtensionsCollectionChanged;

        // The stored start-up, theme and language choices are shown as they are; the fields are
        // set directly so the change hooks don't write them back.
        _startWithWindows = LaunchAtLogin.IsEnabled;
        _startHiddenAtLogin = _store.GetBool("startHiddenAtLogin", true);
        _minimizeToTray = _store.GetBool("minimizeToTray", true);
        _themeIndex = _theme.Current switch
        {
            ElementTheme.Light => 1,
            ElementTheme.Dark => 2,
            _ => 0
        };
        _languageIndex = Loc.I.Language switch
        {
            "en-US" => 1,
            "zh-Hans" => 2,
            _ => 0
        };
        // Runs after the backing fields are set, so that the local-preference and gallery
        // properties get their stored values too.
        InitializeLocalPreferences();
    }

    // -------- 账户 / 订阅(Settings 页的「账户」分区) --------

    /// <summary>套餐/权益/余额/绑定共享的 VM(Settings 与 Account 页共用,见 <see cref="MembershipViewModel"/>)。</summary>
    public MembershipViewModel Membership { get; }

    /// <summary>有 2FA 状态时才可见。</summary>
    public Visibility TwoFactorVisibility =>
        Is2FAEnabled == null ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// A null status counts as disabled here, but TwoFactorVisibility hides the whole section in
    /// that case anyway.
    /// </summary>
    public string TwoFactorStatusText =>
        Loc.T(Is2FAEnabled == true ? "Security_2FA_CurrentlyEnabled" : "Security_2FA_CurrentlyDisabled");

    public string TwoFactorActionText =>
        Loc.T(Is2FAEnabled == true ? "Security_2FA_Disable" : "Security_2FA_Enable");

    /// <summary>恢复码仅在「已开启」时有意义。</summary>
    public Visibility RecoveryCodesVisibility =>
        Is2FAEnabled == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Tri-state: null means the status has not been fetched yet, true or false is the server's
    /// answer. The hook below re-raises the four computed 2FA properties.
    /// </summary>
    [ObservableProperty] private bool? _is2FAEnabled;
    partial void OnIs2FAEnabledChanged(bool? value)
    {
        OnPropertyChanged(nameof(TwoFactorVisibility));
        OnPropertyChanged(nameof(TwoFactorStatusText));
        OnPropertyChanged(nameof(TwoFactorActionText));
        OnPropertyChanged(nameof(RecoveryCodesVisibility));
    }

    /// <summary>已绑定设备列表(随账户状态刷新)。</summary>
    public ObservableCollection<BoundDevice> BoundDevices { get; } = new();

    /// <summary>"解绑"按钮可见性:有已绑定设备时显示。</summary>
    public Visibility UnbindVisibility =>
        BoundDevices.Count <= 0 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>套餐价格描述可见性:账户带有描述时显示。</summary>
    public Visibility PlanDescriptionVisibility =>
        string.IsNullOrEmpty(Account?.PlanDescription) ? Visibility.Collapsed : Visibility.Visible;

    // -------- 账户 / 订阅属性(从 Account 派生) --------

    public bool IsTrustedDeviceFlow => Account?.IsTrustedDeviceFlow ?? false;

    /// <summary>
    /// Negation of IsTrustedDeviceFlow; RefreshAccountDerived notifies it together with that flag.
    /// </summary>
    public bool CanChangePasswordAlone => !IsTrustedDeviceFlow;

    public string ChangeEmailButtonText =>
        Loc.T(IsTrustedDeviceFlow ? "Account_ChangeEmailAndPassword" : "Account_ChangeEmail");

    public Visibility TrustedDeviceNoteVisibility =>
        IsTrustedDeviceFlow ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Assigning the result triggers OnIs2FAEnabledChanged, which refreshes the visibility and text
    /// bindings.
    /// </summary>
    public async Task Load2FAStatusAsync()
    {
        Is2FAEnabled = await _grpc.Check2FAStatusAsync();
    }

    /// <summary>
    /// Fetches a fresh status and routes it through ApplyAccount, so the derived properties and the
    /// Pro gate both update.
    /// </summary>
    public async Task ReloadAccountAsync()
    {
        var a = await _grpc.GetAccountStatusAsync();
        ApplyAccount(a);
    }

    /// <summary>把一份账户状态写进本 VM 并广播 Pro 能力(刷新全局 <c>ProFeatureGate</c>)。</summary>
    public void ApplyAccount(AccountStatus account)
    {
        // The setter runs OnAccountChanged, which rebuilds Features, BoundDevices and every
        // derived property before the gate is updated.
        Account = account;
        ProFeatureGate.Shared.Update(Account);     // 广播 Pro 能力,全应用的 Pro 入口随之刷新
    }

    /// <summary>
    /// Rebuilds the list from scratch; with no account it stays empty and the unbind button
    /// collapses.
    /// </summary>
    private void RefreshBoundDevices()
    {
        BoundDevices.Clear();
        var a = Account;
        if (a != null)
            foreach (var d in a.BoundDevices)
                BoundDevices.Add(d);
        OnPropertyChanged(nameof(UnbindVisibility));
        OnPropertyChanged(nameof(PlanDescriptionVisibility));
    }

    /// <summary>已加入黑名单的进程名列表(区分大小写)。与 <c>NewBlacklistProcess</c>
    /// 配合实现「输入框 + 加号按钮」的追加式交互。</summary>
    public ObservableCollection<string> ProcessBlackList { get; } = new();

    /// <summary>"进程名黑名单列表为空"占位提示的可见性。</summary>
    public bool HasNoBlacklistedProcesses => ProcessBlackList.Count == 0;

    /// <summary>上传时忽略的文件后缀列表(小写、不带前导 '.')。</summary>
    public ObservableCollection<string> UploadIgnoredExtensions { get; } = new();

    /// <summary>"上传忽略后缀列表为空"占位提示的可见性。</summary>
    public bool HasNoIgnoredExtensions => UploadIgnoredExtensions.Count == 0;

    /// <summary>
    /// Collection hooks that re-raise the empty-placeholder properties, which cannot notify
    /// themselves because they are computed.
    /// </summary>
    private void OnProcessBlackListCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        OnPropertyChanged(nameof(HasNoBlacklistedProcesses));

    private void OnUploadIgnoredExtensionsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        OnPropertyChanged(nameof(HasNoIgnoredExtensions));

    // -------- 速度单位换算 --------
    // 存储值始终是 KB/s,界面用「数值 + 单位」一对属性双向关联:单位变化时按比例换算数值,
    // 数值变化时换算回 KB/s。_syncingSpeeds 防止来回换算回环。
    private static double UnitScale(int index) => index == 1 ? 1024.0 : 1.0; // 0 = KB/s, 1 = MB/s

    /// <summary>把一份存储值(KB/s)切换到目标单位时,把「显示数值」重新换算一遍。</summary>
    private void SetSpeedDisplay(double kbps, int unitIndex, Action<double> assign)
    {
        // Sets the guard so the assignment below does not feed back through
        // OnDownloadSpeedValueChanged or OnUploadSpeedValueChanged. For example, 1000 KB/s in MB/s
        // shows 0.98; without the guard the stored limit would become 0.98 × 1024 = 1003.52.
        _syncingSpeeds = true;
        assign(Math.Round(kbps / UnitScale(unitIndex), 2));
        _syncingSpeeds = false;
    }

    private void ApplySpeedDisplays()
    {
        // 加载时按存储值选一个单位:>= 1024 KB/s 视为 MB/s,否则用 KB/s。
        DownloadSpeedUnitIndex = MaxDownloadSpeedKBps >= 1024 ? 1 : 0;
        UploadSpeedUnitIndex = MaxUploadSpeedKBps >= 1024 ? 1 : 0;
        // Called explicitly because the unit hooks fire only when the index actually changes; a
        // reload that keeps the same unit still needs its display number recomputed.
        SetSpeedDisplay(MaxDownloadSpeedKBps, DownloadSpeedUnitIndex, v => DownloadSpeedValue = v);
        SetSpeedDisplay(MaxUploadSpeedKBps, UploadSpeedUnitIndex, v => UploadSpeedValue = v);
    }

    /// <summary>
    /// A unit switch converts only the display value: 2048 KB/s shows 2 in MB/s or 2048 in KB/s,
    /// and the stored limit does not change.
    /// </summary>
    partial void OnDownloadSpeedUnitIndexChanged(int value) =>
        SetSpeedDisplay(MaxDownloadSpeedKBps, value, v => DownloadSpeedValue = v);

    partial void OnUploadSpeedUnitIndexChanged(int value) =>
        SetSpeedDisplay(MaxUploadSpeedKBps, value, v => UploadSpeedValue = v);

    /// <summary>
    /// Converts the typed number back to KB/s with the current unit, so 1.5 in MB/s stores 1536
    /// KB/s.
    /// </summary>
    partial void OnDownloadSpeedValueChanged(double value)
    {
        if (_syncingSpeeds) return;
        MaxDownloadSpeedKBps = value * UnitScale(DownloadSpeedUnitIndex);
    }

    partial void OnUploadSpeedValueChanged(double value)
    {
        if (_syncingSpeeds) return;
        MaxUploadSpeedKBps = value * UnitScale(UploadSpeedUnitIndex);
    }

    // -------- 日志等级 --------
    // 下拉框的 SelectedIndex 与 LogLevel 枚举数值一一对应;-1 表示未选择,忽略。

    public int FileLogLevelIndex
    {
        // The combo box index is the numeric value of the LogLevel enum, in both directions.
        get => (int)FileLogLevel;
        set => SetLevel(value, l => FileLogLevel = l);
    }

    public int TerminalLogLevelIndex
    {
        get => (int)TerminalLogLevel;
        set => SetLevel(value, l => TerminalLogLevel = l);
    }

    public int BackupLogLevelIndex
    {
        get => (int)BackupLogLevel;
        set => SetLevel(value, l => BackupLogLevel = l);
    }

    /// <summary>
    /// Non-negative indexes are cast straight to LogLevel without checking against the enum's
    /// defined values.
    /// </summary>
    private static void SetLevel(int index, Action<LogLevel> assign)
    {
        // SelectedIndex == -1 是清空选择,无意义,忽略。
        if (index < 0) return;
        assign((LogLevel)index);
    }

    /// <summary>
    /// Setting a level from code, as MapFromProto does, also refreshes the bound index property.
    /// </summary>
    partial void OnFileLogLevelChanged(LogLevel value) => OnPropertyChanged(nameof(FileLogLevelIndex));
    partial void OnTerminalLogLevelChanged(LogLevel value) => OnPropertyChanged(nameof(TerminalLogLevelIndex));
    partial void OnBackupLogLevelChanged(LogLevel value) => OnPropertyChanged(nameof(BackupLogLevelIndex));

    /// <summary>webhook 配置列表:
    ///   add  → 调 AddWebhookConfig RPC
    ///   edit → 调 ChangeWebhookConfig RPC
    /// 成功后重新加载列表,结果 (Ok, Error) 交给页面决定是否关闭弹窗。</summary>
    public ObservableCollection<WebhookConfig> Webhooks { get; } = new();

    /// <summary>新建 webhook 时显示的初始模板,由 GetWebhookConfigTemplate RPC 获取。</summary>
    public string WebhookTemplate { get; private set; } = "";

    /// <summary>"列表为空"占位提示的可见性。
    /// IsBusy 加载中时让提示暂不显示(避免 spinner + 假占位并发弹跳)。</summary>
    public bool HasNoWebhooks => !IsBusy && Webhooks.Count == 0;

    /// <summary>
    /// HasNoWebhooks depends on IsBusy, so it has to be raised again whenever IsBusy changes.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(HasNoWebhooks));

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    public async Task LoadAsync()
    {
        // The try/finally clears IsBusy even when an RPC throws. The account is still fetched when
        // the settings call returns null.
        IsBusy = true;
        try
        {
            var s = await _grpc.GetSystemSettingsAsync();
            if (s != null)
                MapFromProto(s);

            // 账户状态走独立的 GetAccountStatus RPC,不在 SystemSettings 里。
            Account = await _grpc.GetAccountStatusAsync();
            ProFeatureGate.Shared.Update(Account);     // 广播 Pro 能力,全应用的 Pro 入口随之刷新

            // webhook 列表与 SystemSettings 一起加载。
            await LoadWebhooksAsync();
        }
        finally { IsBusy = false; }
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    public async Task SaveAsync()
    {
        IsBusy = true;
        StatusMessage = "";
        try
        {
            // BuildSaveMessage leaves out the device name, persistence flag and signed-URL flag
            // when they match the last loaded values.
            var ok = await _grpc.SetSystemSettingsAsync(BuildSaveMessage());
            if (ok)
            {
                // On success, the baselines move to the values just saved, so the next save does
                // not send them again unless they change once more.
                _loadedDeviceName = DeviceName;
                _loadedDirCachePersistence = DirCachePersistence;
                _loadedRequireSignedDownloadUrls = RequireSignedDownloadUrls;
            }
            StatusMessage = Loc.T(ok ? "Settings_Saved" : "Settings_SaveFailed");
        }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Static command; the confirmation and sign-out both happen in App.ConfirmAndSignOutAsync.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private static async Task SignOutAsync() => await App.ConfirmAndSignOutAsync();

    // -------- 重本地化 --------

    /// <summary>强制让整个 Settings 页的所有绑定重算(动态文本、本地化字符串)。
    /// OnPropertyChanged(string.Empty) 是 INotifyPropertyChanged 标准做法,绑定端
    /// 会整体刷新。SettingsPage 在语言切换时收到一次即可。</summary>
    public void RefreshLocalizedText()
    {
        OnPropertyChanged(string.Empty);
    }

    // -------- 进程黑名单的编辑交互 --------
    // 输入框绑定 NewBlacklistProcess + AddBlacklistProcessCommand;
    // 名单项右侧 X 触发 RemoveBlacklistProcessCommand(name)。VM 这一层只负责保持
    // ProcessBlackList 干净(trim + 去重 + 大小写敏感)。
    [RelayCommand]
    private void AddBlacklistProcess()
    {
        // The input box is cleared even when the name is rejected below.
        var name = NewBlacklistProcess.Trim();
        NewBlacklistProcess = "";   // 清空输入框
        // Collection Contains uses ordinal string comparison, so "Notepad" and "notepad" are
        // stored as two entries, while a second "notepad" is dropped.
        if (name.Length == 0 || ProcessBlackList.Contains(name)) return;
        ProcessBlackList.Add(name);
    }

    [RelayCommand]
    private void RemoveBlacklistProcess(string? name)
    {
        // Null or empty arguments from the item template are ignored; removing a name that is not
        // in the list changes nothing.
        if (name is { Length: > 0 }) ProcessBlackList.Remove(name);
    }

    // -------- 上传忽略后缀列表的编辑交互 --------
    // 命令跟进程黑名单对称。加入时 trim + 去掉前导 '.' + 小写化,
    // 让列表里看到的就是真正会用的值。
    [RelayCommand]
    private void AddIgnoredExtension()
    {
        // " ..TXT " becomes "txt": TrimStart removes every leading dot, not just one.
        var ext = NewIgnoredExtension.Trim().TrimStart('.').ToLowerInvariant();
        NewIgnoredExtension = "";   // 清空输入框
        if (ext.Length == 0 || UploadIgnoredExtensions.Contains(ext)) return;
        UploadIgnoredExtensions.Add(ext);
    }

    [RelayCommand]
    private void RemoveIgnoredExtension(string? ext)
    {
        // Removes by exact value; entries are already normalised when added, so the item's own
        // text matches.
        if (ext is { Length: > 0 }) UploadIgnoredExtensions.Remove(ext);
    }

    // -------- Webhook 列表 / 增删改 --------

    /// <summary>加载 webhook 列表 + 模板。Load() + Add/Edit 成功后调用,保持列表与后端一致。</summary>
    public async Task LoadWebhooksAsync()
    {
        // The template is fetched once per view model and kept; later calls only refresh the list.
        if (string.IsNullOrEmpty(WebhookTemplate))
            WebhookTemplate = await _grpc.GetWebhookConfigTemplateAsync();
        var list = await _grpc.GetWebhookConfigsAsync();
        // The list is replaced outright, so entries removed elsewhere disappear, and the
        // placeholder is raised again afterwards.
        Webhooks.Clear();
        foreach (var c in list) Webhooks.Add(c);
        OnPropertyChanged(nameof(HasNoWebhooks));
    }

    [RelayCommand]
    private async Task RefreshWebhooksAsync() => await LoadWebhooksAsync();

    // Add / Edit 弹窗里的按钮回调走这些方法;VM 返回 (Ok, Error) 让页面自己决定关弹窗行为
    // (成功直接关,失败保持打开让用户看到错误)。
    public async Task<(bool Ok, string Error)> SaveWebhookAsync(WebhookConfig config, bool isEdit)
    {
        // isEdit picks the RPC, and both take the config's file name as its key together with the
        // edited content.
        var (ok, error) = isEdit
            ? await _grpc.ChangeWebhookConfigAsync(config.FileName, config.Content)
            : await _grpc.AddWebhookConfigAsync(config.FileName, config.Content);
        // The list reloads only on success; on failure the caller keeps the dialog open with the
        // returned error.
        if (ok) await LoadWebhooksAsync();
        return (ok, error);
    }

    [RelayCommand]
    private async Task RemoveWebhookAsync(WebhookConfig? config)
    {
        if (config is null) return;
        // Failure leaves the list as it is and shows the server's error in the status line.
        var (ok, err) = await _grpc.RemoveWebhookConfigAsync(config.FileName);
        if (ok) await LoadWebhooksAsync();
        else StatusMessage = err;
    }

    private void MapFromProto(FenleNoSrv.Protos.SystemSettings s)
    {
        // Each Has* check means a field the server left out keeps its current UI value instead of
        // being reset to a default.
        if (s.HasDeviceName) DeviceName = s.DeviceName;
        // The baseline is taken after the optional assignment, so it always equals what the page
        // now shows.
        _loadedDeviceName = DeviceName;

        if (s.HasDirCacheTimeToLiveSecs) DirCacheTimeToLiveSecs = s.DirCacheTimeToLiveSecs;
        if (s.HasDirCachePersistence) DirCachePersistence = s.DirCachePersistence;
        _loadedDirCachePersistence = DirCachePersistence;

        if (s.HasTempFileLocation) TempFileLocation = s.TempFileLocation;
        if (s.HasRequireSignedDownloadUrls) RequireSignedDownloadUrls = s.RequireSignedDownloadUrls;
        _loadedRequireSignedDownloadUrls = RequireSignedDownloadUrls;

        // 进程黑名单:整体替换为后端下发的列表。
        ProcessBlackList.Clear();
        // The list was cleared above, so an absent or empty server list leaves the UI list empty.
        if (s.ProcessBlackList?.Values is { Count: > 0 })
            foreach (var name in s.ProcessBlackList.Values)
                ProcessBlackList.Add(name);

        // Raw KB/s values; ApplySpeedDisplays below picks the units and display numbers from them.
        if (s.HasMaxDownloadSpeedKBytesPerSecond) MaxDownloadSpeedKBps = s.MaxDownloadSpeedKBytesPerSecond;
        if (s.HasMaxUploadSpeedKBytesPerSecond) MaxUploadSpeedKBps = s.MaxUploadSpeedKBytesPerSecond;
        if (s.HasMaxPreProcessTasks) MaxPreProcessTasks = s.MaxPreProcessTasks;
        if (s.HasMaxProcessTasks) MaxProcessTasks = s.MaxProcessTasks;
        if (s.HasUploadDelaySecs) UploadDelaySecs = s.UploadDelaySecs;
        if (s.HasUseTempFileForCrossCloudCopy) UseTempFileForCrossCloudCopy = s.UseTempFileForCrossCloudCopy;

        // 后端值变化后重新初始化限速的显示数值与单位。
        ApplySpeedDisplays();

        // Same replace-all handling as the process blacklist: cleared first, then filled from the
        // server.
        UploadIgnoredExtensions.Clear();
        if (s.UploadIgnoredExtensions?.Values is { Count: > 0 })
            foreach (var ext in s.UploadIgnoredExtensions.Values)
                UploadIgnoredExtensions.Add(ext);

        // Each assignment runs its change hook, which refreshes the matching combo-box index
        // property.
        if (s.HasFileLogLevel) FileLogLevel = s.FileLogLevel;
        if (s.HasTerminalLogLevel) TerminalLogLevel = s.TerminalLogLevel;
        if (s.HasBackupLogLevel) BackupLogLevel = s.BackupLogLevel;
    }

    /// <summary>构造保存用的 SystemSettings:设备名、目录缓存持久化、签名下载链接只在
    /// 与加载时不同才写入,其余字段直接写当前 UI 值。</summary>
    private SystemSettings BuildSaveMessage()
    {
        var p = new SystemSettings();
        // The only field set before MapToProto; it is sent only when it differs from the loaded
        // baseline.
        if (DeviceName != _loadedDeviceName) p.DeviceName = DeviceName;
        MapToProto(p);
        return p;
    }

    private void MapToProto(SystemSettings s)
    {
        // The double from the number box is truncated when cast, so 30.7 seconds is sent as 30.
        s.DirCacheTimeToLiveSecs = (ulong)DirCacheTimeToLiveSecs;
        if (DirCachePersistence != _loadedDirCachePersistence) s.DirCachePersistence = DirCachePersistence;
        // trim 结果为空视作"未指定",不写入。
        var trimmed = TempFileLocation.Trim();
        // A blank or whitespace-only path is left out of the message.
        if (trimmed is { Length: > 0 }) s.TempFileLocation = trimmed;
        if (RequireSignedDownloadUrls != _loadedRequireSignedDownloadUrls) s.RequireSignedDownloadUrls = RequireSignedDownloadUrls;

        // 进程黑名单:整体写回当前列表快照。
        s.ProcessBlackList = new FenleNoSrv.Protos.StringList { Values = { ProcessBlackList } };

        // Sent as KB/s doubles, so a limit typed in MB/s can be fractional once converted, for
        // example 0.3 MB/s becomes 307.2.
        s.MaxDownloadSpeedKBytesPerSecond = MaxDownloadSpeedKBps;
        s.MaxUploadSpeedKBytesPerSecond = MaxUploadSpeedKBps;
        // Task counts and delay are truncated to whole numbers by the ulong casts.
        s.MaxPreProcessTasks = (ulong)MaxPreProcessTasks;
        s.MaxProcessTasks = (ulong)MaxProcessTasks;
        s.UploadDelaySecs = (ulong)UploadDelaySecs;
        s.UseTempFileForCrossCloudCopy = UseTempFileForCrossCloudCopy;

        // 上传忽略后缀:整体写回当前列表快照,与进程黑名单同策略。
        s.UploadIgnoredExtensions = new FenleNoSrv.Protos.StringList { Values = { UploadIgnoredExtensions } };

        // 日志等级
        s.FileLogLevel = FileLogLevel;
        s.TerminalLogLevel = TerminalLogLevel;
        s.BackupLogLevel = BackupLogLevel;
    }

    // -------- 账户 / 订阅属性 --------
    // 这些派生属性都从 Account 计算;每次 Account 被重新赋值都会经 RefreshAccountDerived 重算。

    /// <summary>账户能力列表(由 AccountFeature.From 按账户的 RoleValues 解码)。</summary>
    public ObservableCollection<AccountFeature> Features { get; } = new();

    /// <summary>
    /// Computed from Features; RefreshAccountDerived raises it after rebuilding the collection.
    /// </summary>
    public bool HasFeatures => Features.Count > 0;

    /// <summary>头像占位文字:用户名首字符(大写),取不到时为 "?"。</summary>
    public string AccountInitial =>
        Account?.UserName is { Length: > 0 } name ? name.Substring(0, 1).ToUpperInvariant() : "?";

    /// <summary>终身版显示皇冠代替头像首字母。</summary>
    public Visibility AvatarCrownVisibility =>
        Account?.IsLifetimePlan ?? false ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>普通账号显示首字母头像。</summary>
    public Visibility AvatarInitialVisibility =>
        Account?.IsLifetimePlan ?? false ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>没有套餐名时映射为本地化的"无订阅"标签,避免出现空标签。</summary>
    public string PlanDisplay =>
        Account?.Plan is { Length: > 0 } plan ? plan : Loc.T("Account_NoSubscription");

    /// <summary>后端返回的是元,这里转成"¥12.34"便于侧边栏直接展示;
    /// 账户未加载时返回空串,避免在余额行出现一个格式化后的 ¥0.00(会误导成确实没有余额)。</summary>
    public string BalanceDisplay
    {
        get
        {
            // Read once into a local so that the null check and the formatting use the same
            // account object.
            var a = Account;
            if (a == null) return "";
            // Amounts are in yuan, as plan prices are, so 12.34 becomes "¥12.34". The invariant
            // culture fixes '.' as the decimal separator whatever the UI language.
            return "¥" + a.Balance.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Pro 能力启用时显示。</summary>
    public Visibility ProVisibility =>
        ProFeatureGate.Shared.IsProEnabled ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>账户状态被整体刷新后,Features 与各派生属性再算一遍。</summary>
    private void RefreshAccountDerived()
    {
        // Rebuilds Features from the account's role values; with no account, the list stays empty
        // and HasFeatures is false.
        Features.Clear();
        var a = Account;
        if (a != null)
            foreach (var f in AccountFeature.From(a.RoleValues))
                Features.Add(f);
        OnPropertyChanged(nameof(HasFeatures));
        OnPropertyChanged(nameof(AccountInitial));
        OnPropertyChanged(nameof(AvatarCrownVisibility));
        OnPropertyChanged(nameof(AvatarInitialVisibility));
        OnPropertyChanged(nameof(PlanDisplay));
        OnPropertyChanged(nameof(BalanceDisplay));
        OnPropertyChanged(nameof(ProVisibility));
        OnPropertyChanged(nameof(IsTrustedDeviceFlow));
        OnPropertyChanged(nameof(CanChangePasswordAlone));
        OnPropertyChanged(nameof(ChangeEmailButtonText));
        OnPropertyChanged(nameof(TrustedDeviceNoteVisibility));
        // Bound devices and their visibility properties are refreshed last, from the same account.
        RefreshBoundDevices();
    }

    /// <summary>
    /// The generated setter calls this hook only when the new value differs from the old one.
    /// </summary>
    partial void OnAccountChanged(AccountStatus? value) => RefreshAccountDerived();

    /// <summary>
    /// Recomputes account-derived text, such as the "no subscription" label, and passes the call on
    /// to the shared membership view model.
    /// </summary>
    public void Relocalize() { RefreshAccountDerived(); Membership.Relocalize(); }

    // -------- 启动 / 主题 / 语言 --------

    partial void OnStartWithWindowsChanged(bool value) => LaunchAtLogin.SetEnabled(value);

    /// <summary>
    /// Stores under the same keys the constructor reads, where a missing entry defaults to true.
    /// </summary>
    partial void OnStartHiddenAtLoginChanged(bool value) => _store.Set("startHiddenAtLogin", value);

    partial void OnMinimizeToTrayChanged(bool value) => _store.Set("minimizeToTray", value);

    /// <summary>
    /// Reverses the mapping in the constructor: 1 is Light, 2 is Dark, and every other index is
    /// Default.
    /// </summary>
    partial void OnThemeIndexChanged(int value) =>
        _theme.Apply(value switch
        {
            1 => ElementTheme.Light,
            2 => ElementTheme.Dark,
            _ => ElementTheme.Default
        }, true);

    /// <summary>
    /// Index 0, and any unexpected index, passes "system" instead of a culture name.
    /// </summary>
    partial void OnLanguageIndexChanged(int value) =>
        Loc.I.SetLanguage(value switch
        {
            1 => "en-US",
            2 => "zh-Hans",
            _ => "system"
        });

    // -------- 本地偏好(通知 / 最近文件) --------

    partial void OnShowTransferActivityBadgeChanged(bool value)
    {
        // Each local-preference hook writes through right away, except while _loadingLocal shows
        // the value came from that same store.
        if (_loadingLocal) return;
        NotificationPreferences.ShowTransferActivityBadge = value;
    }

    partial void OnShowUpdateAvailableIndicatorChanged(bool value)
    {
        if (_loadingLocal) return;
        NotificationPreferences.ShowUpdateAvailableIndicator = value;
    }

    partial void OnKeepRecentLogsBufferChanged(bool value)
    {
        if (_loadingLocal) return;
        NotificationPreferences.KeepRecentLogsBuffer = value;
    }

    partial void OnRememberRecentFilesChanged(bool value)
    {
        if (_loadingLocal) return;
        RecentFilesPreferences.Enabled = value;
    }

    // -------- 缓存(统一「缓存管理」面板) --------

    /// <summary>各项缓存当前占用(由 RefreshCacheSizeAsync 填充)。</summary>
    public ObservableCollection<CacheComponent> CacheComponents { get; } = new();

    /// <summary>本机各类缓存的测量与清理统一走 AppCacheInventory。</summary>
    public async Task RefreshCacheSizeAsync()
    {
        // GetService may return null here; whatever MeasureAsync does with it decides which
        // components appear.
        var components = await AppCacheInventory.MeasureAsync(App.Services.GetService<VideoThumbnailService>());
        CacheComponents.Clear();
        foreach (var c in components) CacheComponents.Add(c);
        // The headline figure is the sum of the component sizes, so it always matches the rows
        // listed below it.
        CacheSizeFormatted = ByteFormatter.Format(components.Sum(c => c.Size));
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task ClearCacheAsync()
    {
        // The flag is reset in finally, so the button comes back even if clearing or measuring
        // throws.
        IsClearingCache = true;
        try
        {
            await AppCacheInventory.ClearAsync();
            await RefreshCacheSizeAsync();
        }
        finally
        {
            IsClearingCache = false;
        }
    }

    // -------- 图库 / 视频预览 --------

    /// <summary>"清理预览缓存"按钮的启用状态(清理中时禁用,避免重复点击)。</summary>
    public bool CanClearPreviews => !IsClearingPreviews;

    public async Task RefreshPreviewCacheUsageAsync()
    {
        // With no thumbnail service registered, usage shows as a formatted 0 bytes. The size query
        // runs on the thread pool.
        var svc = App.Services.GetService<VideoThumbnailService>();
        var bytes = svc == null ? 0L : await Task.Run(svc.CacheSizeBytes);
        PreviewCacheUsage = ByteFormatter.Format(bytes);
    }

    [RelayCommand]
    private async Task ClearPreviewCacheAsync()
    {
        // CanClearPreviews is computed and IsClearingPreviews has no hook, so it is raised by hand
        // before and after the work.
        IsClearingPreviews = true;
        OnPropertyChanged(nameof(CanClearPreviews));
        try
        {
            var svc = App.Services.GetService<VideoThumbnailService>();
            if (svc != null) await Task.Run(svc.ClearCache);
            await RefreshPreviewCacheUsageAsync();
            // 统一缓存面板也一并刷新,数字保持一致
            await RefreshCacheSizeAsync();
        }
        finally
        {
            IsClearingPreviews = false;
            OnPropertyChanged(nameof(CanClearPreviews));
        }
    }

    [RelayCommand]
    private void ResetGalleryDefaults()
    {
        // After defaults are reset, LoadGalleryPreferences re-reads them under _loadingLocal, so
        // the combo boxes follow without writing anything back.
        GallerySettings.ResetToDefaults();
        // 页大小走 FilesViewModel,这里一并复位为 100
        App.Services.GetService<FilesViewModel>()?.GalleryPageSize = GallerySettings.DefaultPageSize;
        LoadGalleryPreferences();
    }

    partial void OnGalleryPageSizeIndexChanged(int value)
    {
        // Out-of-range indexes, including -1 from a cleared selection, are ignored; otherwise the
        // index selects from FilesViewModel.GalleryPageSizeOptions.
        if (_loadingLocal || value < 0 || value >= FilesViewModel.GalleryPageSizeOptions.Length) return;
        var files = App.Services.GetService<FilesViewModel>();
        if (files != null) files.GalleryPageSize = FilesViewModel.GalleryPageSizeOptions[value];
    }

    partial void OnGenerateVideoPreviewsChanged(bool value)
    {
        if (_loadingLocal) return;
        GallerySettings.GenerateVideoPreviews = value;
    }

    partial void OnPreviewCacheSizeIndexChanged(int value)
    {
        // Same bounds rule as the page size: the index selects a byte limit from
        // GallerySettings.CacheSizeOptions.
        if (_loadingLocal || value < 0 || value >= GallerySettings.CacheSizeOptions.Length) return;
        GallerySettings.PreviewCacheMaxBytes = GallerySettings.CacheSizeOptions[value];
    }

    // -------- 播放器偏好(与主窗口的播放器读写同一份偏好) --------

    /// <summary>字幕优先顺序选项(下标即存储值)。</summary>
    public IReadOnlyList<DefaultSubtitleChoice> DefaultSubtitleChoices { get; } = new[]
    {
        DefaultSubtitleChoice.None,
        DefaultSubtitleChoice.FirstTrack,
        DefaultSubtitleChoice.DefaultFlag,
        DefaultSubtitleChoice.UiLanguage
    }.Concat(FenleNo.Core.Media.Live.LiveLanguages.All.Select(DefaultSubtitleChoice.Language)).ToArray();

    /// <summary>字幕选项标签;语言部分用 LiveLanguages 的本地化名,每次读取时重新生成。</summary>
    public IReadOnlyList<string> DefaultSubtitleLabels => new List<string>
    {
        Loc.T("Player_DefaultSubtitleNone"),
        Loc.T("Player_DefaultSubtitleFirst"),
        Loc.T("Player_DefaultSubtitleDefaultFlag"),
        Loc.T("Player_DefaultSubtitleUiLanguage")
    }.Concat(FenleNo.Core.Media.Live.LiveLanguages.All.Select(FenleNo.Core.Media.Live.LiveLanguages.DisplayName)).ToArray();

    /// <summary>刷新主窗口所在显示器的 HDR 与刷新率状态文本。</summary>
    public void RefreshDisplayHdrStatus()
    {
        // Without a main window, a zero handle is passed to DisplayMatch.Describe.
        var hwnd = App.MainWindow == null ? IntPtr.Zero : WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
        var st = DisplayMatch.Describe(hwnd);
        // Three states: unsupported, supported and on, or supported but off.
        var hdr = !st.HdrSupported ? Loc.T("Player_DisplayHdrUnsupported")
            : st.HdrEnabled ? Loc.T("Player_DisplayHdrOn") : Loc.T("Player_DisplayHdrReady");
        // A blank display name leaves only the HDR text; otherwise the text is the name, a dash,
        // then the HDR text.
        DisplayHdrStatus = string.IsNullOrWhiteSpace(st.Name) ? hdr : st.Name + " — " + hdr;
        // An empty rate list gives the "unknown" text; otherwise the current mode is followed by
        // the available rates.
        DisplayRateStatus = st.Rates.Length == 0
            ? Loc.T("Player_DisplayRatesUnknown")
            : $"{st.Mode} · {Loc.T("Player_DisplayRatesAvailable")} {st.Rates}";
    }

    /// <summary>当前播放器构建是否支持杜比视界增强层重建。</summary>
    public bool CanReconstructEnhancementLayer => MpvCapabilities.SupportsEnhancementLayer;

    public async Task RefreshSeekThumbnailUsageAsync()
    {
        // Measuring runs on the thread pool; a size of 0 shows the empty-cache text and turns off
        // the clear button.
        var size = await Task.Run(FenleNo.Core.Services.SeekThumbnailService.MeasureCache);
        SeekThumbnailUsage = size > 0
            ? ByteFormatter.Format(size)
            : Loc.T("Player_ThumbnailsCacheEmpty");
        CanClearSeekThumbnails = size > 0;
    }

    [RelayCommand]
    private async Task ClearSeekThumbnailsAsync()
    {
        // Usage is measured again after clearing, which also updates CanClearSeekThumbnails.
        await Task.Run(FenleNo.Core.Services.SeekThumbnailService.ClearCache);
        await RefreshSeekThumbnailUsageAsync();
    }

    /// <summary>
    /// This hook and the player hooks below write directly to PlayerPreferences, which is the store
    /// the player itself reads.
    /// </summary>
    partial void OnRememberPlaybackPositionChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.RememberPlaybackPosition = value;
    }

    partial void OnKeepTrackAcrossPlaylistChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.KeepTrackAcrossPlaylist = value;
    }

    partial void OnHardwareDecodingChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.HardwareDecoding = value;
    }

    partial void OnDeinterlaceChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.Deinterlace = value;
    }

    partial void OnDolbyVisionEnhancementLayerChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.DolbyVisionEnhancementLayer = value;
    }

    partial void OnMatchDisplayHdrChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.MatchDisplayHdr = value;
    }

    partial void OnMatchDisplayRateChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.MatchDisplayRate = value;
    }

    partial void OnSeekPreviewThumbnailsChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.SeekPreviewThumbnails = value;
    }

    partial void OnDefaultSubtitleIndexChanged(int value)
    {
        if (_loadingLocal) return;
        // The index doubles as the position in DefaultSubtitleChoices, which follows
        // DefaultSubtitleLabels: the fixed modes, then one entry per language.
        if (value < 0 || value >= DefaultSubtitleChoices.Count) return;
        // Index 4 and above are languages, in the order of LiveLanguages.All.
        PlayerPreferences.DefaultSubtitle = DefaultSubtitleChoices[value];
    }

    partial void OnSubtitleAutoLoadIndexChanged(int value)
    {
        if (_loadingLocal) return;
        // The index is clamped to the four SubtitleAutoLoad positions, so a cleared selection (-1)
        // stores 0 and 7 stores 3.
        PlayerPreferences.SubtitleAutoLoad = (SubtitleAutoLoad)Math.Clamp(value, 0, 3);
    }

    partial void OnSubtitleBelowVideoChanged(bool value)
    {
        if (_loadingLocal) return;
        PlayerPreferences.SubtitleBelowVideo = value;
    }

    partial void OnGlobalAudioDelayMsChanged(double value)
    {
        if (_loadingLocal) return;
        // Math.Round uses banker's rounding by default, so 12.5 ms is stored as 12 and 13.5 ms as
        // 14.
        PlayerPreferences.GlobalAudioDelayMs = (int)Math.Round(value);
    }

    partial void OnBlurayMenuModeIndexChanged(int value)
    {
        // -1 is ignored; 1 and 2 pick the disc menu or the movie, and every other index stores
        // Ask.
        if (_loadingLocal || value < 0) return;
        BlurayPlaySettings.PlayMode = value switch
        {
            1 => BlurayPlayMode.DiscMenu,
            2 => BlurayPlayMode.Movie,
            _ => BlurayPlayMode.Ask
        };
    }

    partial void OnSeekThumbnailCacheIndexChanged(int value)
    {
        // The index is checked against the option array before use, so a cleared or stale
        // selection changes nothing.
        if (_loadingLocal || value < 0 || value >= PlayerPreferences.CacheSizeOptions.Length) return;
        PlayerPreferences.SeekThumbnailCacheMaxBytes = PlayerPreferences.CacheSizeOptions[value];
    }

    partial void OnSeekThumbnailIntervalIndexChanged(int value)
    {
        if (_loadingLocal || value < 0 || value >= PlayerPreferences.SeekThumbnailIntervalOptions.Length) return;
        PlayerPreferences.SeekThumbnailIntervalSeconds = PlayerPreferences.SeekThumbnailIntervalOptions[value];
    }

    partial void OnMediaLogEnabledChanged(bool value)
    {
        if (_loadingLocal) return;
        // The marker is set to match the toggle, and one line is logged when logging turns on.
        MediaLog.SetMarker(value);
        if (value) MediaLog.Write("[log] enabled from settings");
    }

    private void InitializeLocalPreferences()
    {
        // The flag stays set for the whole block, so each assignment below only updates the UI.
        // finally clears it even if a read throws.
        _loadingLocal = true;
        try
        {
            ShowTransferActivityBadge = NotificationPreferences.ShowTransferActivityBadge;
            ShowUpdateAvailableIndicator = NotificationPreferences.ShowUpdateAvailableIndicator;
            KeepRecentLogsBuffer = NotificationPreferences.KeepRecentLogsBuffer;
            RememberRecentFiles = RecentFilesPreferences.Enabled;
            // 播放器偏好(与播放器读写同一份 PlayerPreferences,改了即时生效)
            RememberPlaybackPosition = PlayerPreferences.RememberPlaybackPosition;
            KeepTrackAcrossPlaylist = PlayerPreferences.KeepTrackAcrossPlaylist;
            // A stored choice that is not in the list gives IndexOf -1, which becomes 0, the first
            // fixed option.
            DefaultSubtitleIndex = Math.Max(0,
                DefaultSubtitleChoices.ToList().IndexOf(PlayerPreferences.DefaultSubtitle));
            SubtitleAutoLoadIndex = (int)PlayerPreferences.SubtitleAutoLoad;
            SubtitleBelowVideo = PlayerPreferences.SubtitleBelowVideo;
            HardwareDecoding = PlayerPreferences.HardwareDecoding;
            Deinterlace = PlayerPreferences.Deinterlace;
            DolbyVisionEnhancementLayer = PlayerPreferences.DolbyVisionEnhancementLayer;
            MatchDisplayHdr = PlayerPreferences.MatchDisplayHdr;
            MatchDisplayRate = PlayerPreferences.MatchDisplayRate;
            MediaLogEnabled = MediaLog.IsEnabled;
            SeekPreviewThumbnails = PlayerPreferences.SeekPreviewThumbnails;
            GlobalAudioDelayMs = PlayerPreferences.GlobalAudioDelayMs;
            // The stored byte limit may fall between ladder steps; NearestIndex selects the
            // closest option.
            SeekThumbnailCacheIndex = NearestIndex(PlayerPreferences.CacheSizeOptions,
                PlayerPreferences.SeekThumbnailCacheMaxBytes);
            SeekThumbnailIntervalIndex = Math.Max(0,
                Array.IndexOf(PlayerPreferences.SeekThumbnailIntervalOptions,
                    PlayerPreferences.SeekThumbnailIntervalSeconds));
            BlurayMenuModeIndex = BlurayPlaySettings.PlayMode switch
            {
                BlurayPlayMode.DiscMenu => 1,
                BlurayPlayMode.Movie => 2,
                _ => 0
            };
        }
        finally { _loadingLocal = false; }
        // Called after the finally block because LoadGalleryPreferences sets and clears
        // _loadingLocal itself; inside the try, it would clear the flag too early.
        RefreshDisplayHdrStatus();
        LoadGalleryPreferences();
    }

    private void LoadGalleryPreferences()
    {
        // Also called after ResetGalleryDefaults, so it raises the loading flag on its own.
        _loadingLocal = true;
        try
        {
            var files = App.Services.GetService<FilesViewModel>();
            var pageSize = files?.GalleryPageSize ?? GallerySettings.DefaultPageSize;
            // A page size that is not among the options falls back to the first option.
            GalleryPageSizeIndex = Math.Max(0, Array.IndexOf(FilesViewModel.GalleryPageSizeOptions, pageSize));
            GenerateVideoPreviews = GallerySettings.GenerateVideoPreviews;
            PreviewCacheSizeIndex = NearestIndex(GallerySettings.CacheSizeOptions,
                GallerySettings.PreviewCacheMaxBytes);
        }
        finally { _loadingLocal = false; }
    }

    /// <summary>
    /// Returns the position of the closest value, with ties going to the earlier index. With a
    /// ladder of 256, 512 and 1024 MB and a value of 700 MB, index 1 wins with a distance of 188.
    /// An empty ladder returns 0.
    /// </summary>
    private static int NearestIndex(long[] ladder, long value)
    {
        var best = 0;
        for (var i = 1; i < ladder.Length; i++)
            if (Math.Abs(ladder[i] - value) < Math.Abs(ladder[best] - value)) best = i;
        return best;
    }

    
    /// <summary>vacuum 进度的派生显示(可见性 / 状态文案 / 释放文案),
    /// 绑定端不再各自写 Visibility/文本转换。</summary>
    public Visibility VacuumProgressVisibility => VacuumProgress != null ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Computed labels; the hook below raises all four whenever a new progress object is assigned.
    /// </summary>
    public Visibility VacuumSavedVisibility => VacuumProgress?.HasSaving ?? false ? Visibility.Visible : Visibility.Collapsed;
    public string VacuumStatusLabel => VacuumProgress?.StatusLabel ?? "";
    public string VacuumSavedLabel => VacuumProgress?.SavedFormatted ?? "";
    partial void OnVacuumProgressChanged(VacuumProgress? value)
    {
        OnPropertyChanged(nameof(VacuumProgressVisibility));
        OnPropertyChanged(nameof(VacuumSavedVisibility));
        OnPropertyChanged(nameof(VacuumStatusLabel));
        OnPropertyChanged(nameof(VacuumSavedLabel));
    }

    /// <summary>vacuum 任务进行中时禁用「立即压缩」按钮。</summary>
    public bool CanVacuum => !IsVacuuming;
    /// <summary>
    /// Keeps the "vacuum now" button in step with IsVacuuming, however that flag is set.
    /// </summary>
    partial void OnIsVacuumingChanged(bool value) => OnPropertyChanged(nameof(CanVacuum));

    // -------- 目录缓存数据库 --------
    // 对应 GetDirCacheDbSize / VacuumDirCacheDb / GetVacuumProgress 三条 RPC。
    //   - LoadDirCacheDbSizeAsync:查询数据库体积;后端报告压缩进行中时回填 IsVacuuming。
    //   - StartVacuumAsync:"立即压缩"按钮的命令,成功启动后轮询到任务结束。
    //   - CheckVacuumProgressAsync:每秒查询一次进度推给视图,任务不再运行即退出
    //     并刷新最终体积。
    [ObservableProperty] private bool _hasDirCacheDbSize;
    [ObservableProperty] private bool _isVacuuming;

    /// <summary>
    /// Only ever sets IsVacuuming to true; clearing it is left to the progress loop and
    /// RefreshCacheInfoAsync.
    /// </summary>
    public async Task LoadDirCacheDbSizeAsync()
    {
        var (size, vacuumInProgress) = await _grpc.GetDirCacheDbSizeAsync();
        DirCacheDbSizeFormatted = ByteFormatter.Format((long)size);
        HasDirCacheDbSize = size > 0;
        if (vacuumInProgress) IsVacuuming = true;
    }

    [RelayCommand]
    private async Task StartVacuumAsync()
    {
        // Set before the RPC, so the button is disabled while the request is pending.
        IsVacuuming = true;
        var (ok, err) = await _grpc.VacuumDirCacheAsync();
        if (!ok)
        {
            IsVacuuming = false;
            StatusMessage = err;
            return;
        }
        await CheckVacuumProgressAsync();
    }

    [RelayCommand]
    private async Task CheckVacuumProgressAsync()
    {
        // Polls once a second until there is no progress or the task has stopped running. Each
        // pass publishes the latest progress to the view.
        while (true)
        {
            var p = await _grpc.GetVacuumProgressAsync();
            VacuumProgress = p;
            if (p is null || !p.IsRunning)
            {
                IsVacuuming = false;
                // An error is shown only for a failed status that carries a non-empty message.
                if (p is { Status: VacuumStatus.VacuumFailed, ErrorMessage.Length: > 0 })
                    StatusMessage = p.ErrorMessage;
                // Once the task ends, the database size is reloaded so the freed space shows.
                await LoadDirCacheDbSizeAsync();
                return;
            }
            // Set again on every pass, so polling started without StartVacuumAsync still disables
            // the button.
            IsVacuuming = true;
            await Task.Delay(1000);
        }
    }

    [RelayCommand]
    private async Task ExpireAllCacheAsync()
    {
        // 对根路径 "/" 调用 ForceExpireDirCache,让全部目录缓存立即过期。
        await _grpc.ForceExpireDirCacheAsync("/");
        // The completion message is set after the call returns, whatever the RPC reported.
        StatusMessage = Loc.T("Settings_ExpireAllCacheDone");
    }

    [RelayCommand]
    private async Task RefreshCacheInfoAsync()
    {
        await LoadDirCacheDbSizeAsync();
        // 顺带刷新 vacuum 状态,不依赖点击"立即压缩"或单独的后台轮询。
        var progress = await _grpc.GetVacuumProgressAsync();
        VacuumProgress = progress;
        // A null progress counts as not running.
        IsVacuuming = progress is { IsRunning: true };
    }

    // -------- ReadCache (统一磁盘缓存) --------

    public string DiskCacheSummary
    {
        get
        {
            var stats = DiskCacheStats;
            // A missing stats object or a disabled cache shows the "disabled" text instead of a
            // size.
            if (stats == null || !stats.Enabled) return Loc.T("Settings_DiskCacheDisabled");
            return stats.SizeFormatted;
        }
    }

    public string DiskCacheTotalSize => DiskCacheStats?.SizeFormatted ?? "";

    /// <summary>
    /// The counts format in the current culture; before stats load they read "0".
    /// </summary>
    public string DiskCacheEntryCount => DiskCacheStats?.EntryCount.ToString() ?? "0";

    public string DiskCacheSegmentCount => DiskCacheStats?.SegmentCount.ToString() ?? "0";

    /// <summary>设了容量上限时显示占用进度,否则只显示总大小。</summary>
    public Visibility DiskCacheUsageVisibility =>
        DiskCacheStats is { HasLimit: true } ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Opposite of DiskCacheUsageVisibility, so exactly one of the two is visible at a time.
    /// </summary>
    public Visibility DiskCacheTotalVisibility =>
        DiskCacheStats is { HasLimit: true } ? Visibility.Collapsed : Visibility.Visible;

    public double DiskCacheUsagePercent => DiskCacheStats?.UsagePercent ?? 0d;

    public string DiskCacheUsageLabel
    {
        get
        {
            var stats = DiskCacheStats;
            if (stats == null || !stats.HasLimit) return "";
            // For example: size, a slash, the formatted limit, and the percentage with no
            // decimals, so 37.6 shows as 38%.
            return $"{stats.SizeFormatted} / {ByteFormatter.Format((long)stats.MaxBytes)} ({stats.UsagePercent:0}%)";
        }
    }

    // 容量上限的单位:0 = KB, 1 = MB, 2 = GB
    private static double DiskCacheUnitFactor(int unitIndex) => unitIndex switch
    {
        0 => 1024.0,
        2 => 1024.0 * 1024 * 1024,
        _ => 1024.0 * 1024
    };

    /// <summary>把字节数拆成「数值 + 单位」:整 GB 用 GB,≥ 1 MB 用 MB,否则用 KB;0 显示为 0 MB。</summary>
    private static (double Value, int UnitIndex) SplitDiskCacheBytes(ulong bytes)
    {
        const ulong gib = 1024UL * 1024 * 1024;
        const ulong mib = 1024UL * 1024;
        // Examples: 2 GiB gives (2, GB); 1.5 GiB is not a whole number of GiB and gives (1536,
        // MB); 512 KiB gives (512, KB); 0 gives (0, MB).
        if (bytes == 0) return (0, 1);
        if (bytes >= gib && bytes % gib == 0) return (bytes / (double)gib, 2);
        if (bytes >= mib) return (bytes / (double)mib, 1);
        return (bytes / 1024.0, 0);
    }

    /// <summary>按目录设置的磁盘缓存规则。</summary>
    public ObservableCollection<DiskCacheFolderRule> DiskCacheFolders { get; } = new();

    public bool HasNoDiskCacheFolders => DiskCacheFolders.Count == 0;

    public async Task LoadDiskCacheAsync()
    {
        // While this flag is set, the unit and strategy hooks ignore the values assigned below.
        _loadingDiskCache = true;
        try
        {
            DiskCacheStats = await _grpc.GetFileBufferDiskCacheStatsAsync();
            var stats = DiskCacheStats;
            if (stats != null)
            {
                DiskCacheLocation = stats.RootDir;
                _diskCacheMaxBytes = stats.MaxBytes;
                var (value, unitIndex) = SplitDiskCacheBytes(stats.MaxBytes);
                DiskCacheMaxValue = Math.Round(value, 2);
                DiskCacheMaxUnitIndex = unitIndex;
                // A strategy name not listed in EvictionStrategyNames.All selects index 0.
                EvictionStrategyIndex = Math.Max(0, Array.IndexOf(EvictionStrategyNames.All, stats.EvictionStrategy));
            }
            // Raised even when the stats are null, so the summary switches to the disabled text.
            RaiseDiskCacheDependents();

            var rules = await _grpc.ListDiskCacheFolderRulesAsync();
            DiskCacheFolders.Clear();
            foreach (var rule in rules) DiskCacheFolders.Add(rule);
            OnPropertyChanged(nameof(HasNoDiskCacheFolders));
            // Set only after stats and folder rules are both loaded, which unlocks the save paths.
            _diskCacheLoaded = true;
        }
        finally { _loadingDiskCache = false; }
    }

    private void RaiseDiskCacheDependents()
    {
        OnPropertyChanged(nameof(DiskCacheSummary));
        OnPropertyChanged(nameof(DiskCacheTotalSize));
        OnPropertyChanged(nameof(DiskCacheEntryCount));
        OnPropertyChanged(nameof(DiskCacheSegmentCount));
        OnPropertyChanged(nameof(DiskCacheUsageVisibility));
        OnPropertyChanged(nameof(DiskCacheTotalVisibility));
        OnPropertyChanged(nameof(DiskCacheUsagePercent));
        OnPropertyChanged(nameof(DiskCacheUsageLabel));
    }

    public async Task SaveDiskCacheMaxAsync(double maxValue)
    {
        // Also returns while a unit switch is rewriting the value, so a converted display number
        // is not saved as a new limit.
        if (!_diskCacheLoaded || _loadingDiskCache || _convertingDiskCacheUnit) return;
        DiskCacheMaxValue = maxValue;
        // Negative input is clamped to 0 before the cast: 1.5 with GB selected gives 1610612736
        // bytes.
        var bytes = (ulong)Math.Max(0d, maxValue * DiskCacheUnitFactor(DiskCacheMaxUnitIndex));
        _diskCacheMaxBytes = bytes;
        var ok = await _grpc.SetSystemSettingsAsync(new SystemSettings { FileBufferDiskCacheMaxBytes = bytes });
        StatusMessage = Loc.T(ok ? "Settings_Saved" : "Settings_SaveFailed");
        // The reload splits the server's value again, so 1.5 GB reappears as 1536 MB.
        await LoadDiskCacheAsync();
    }

    public async Task SaveDiskCacheLocationAsync()
    {
        if (!_diskCacheLoaded || _loadingDiskCache) return;
        var location = DiskCacheLocation.Trim();
        // A blank entry, or one matching the current root directory, puts back the server's
        // directory and sends nothing.
        if (location.Length == 0 || location == (DiskCacheStats?.RootDir ?? ""))
        {
            // 空值或未改动:恢复为当前生效的目录
            DiskCacheLocation = DiskCacheStats?.RootDir ?? DiskCacheLocation;
            return;
        }
        var ok = await _grpc.SetSystemSettingsAsync(new SystemSettings { FileBufferDiskCacheLocation = location });
        StatusMessage = Loc.T(ok ? "Settings_Saved" : "Settings_SaveFailed");
        await LoadDiskCacheAsync();
    }

    private async Task ApplyEvictionStrategyAsync(EvictionStrategy strategy)
    {
        // On failure the error is shown and nothing is reloaded, so the combo box keeps the
        // rejected choice.
        var (ok, err) = await _grpc.SetDiskCacheEvictionStrategyAsync(strategy);
        if (!ok) StatusMessage = err;
        else await LoadDiskCacheAsync();
    }

    [RelayCommand]
    private async Task RefreshDiskCacheAsync()
    {
        IsRefreshingDiskCache = true;
        try
        {
            await LoadDiskCacheAsync();
        }
        finally
        {
            IsRefreshingDiskCache = false;
        }
    }

    [RelayCommand]
    private async Task PurgeDiskCacheAsync()
    {
        IsPurgingDiskCache = true;
        try
        {
            // The cache is reloaded even after a failed purge, so the numbers shown match the
            // server.
            var (ok, err) = await _grpc.PurgeFileBufferDiskCacheAsync();
            if (!ok) StatusMessage = err;
            await LoadDiskCacheAsync();
        }
        finally
        {
            IsPurgingDiskCache = false;
        }
    }

    public async Task SaveDiskCacheFolderAsync(DiskCacheFolderRule rule)
    {
        // Folder-rule edits and removals report any error, then reload the stats and rules either
        // way.
        var (ok, err) = await _grpc.SetFolderDiskCacheRuleAsync(rule);
        if (!ok) StatusMessage = err;
        await LoadDiskCacheAsync();
    }

    public async Task RemoveDiskCacheFolderAsync(string path)
    {
        var (ok, err) = await _grpc.RemoveFolderDiskCacheAsync(path);
        if (!ok) StatusMessage = err;
        await LoadDiskCacheAsync();
    }

    partial void OnDiskCacheMaxUnitIndexChanged(int value)
    {
        // Only indexes 0 to 2 are converted; before the first load and during reloads, the hook
        // does nothing.
        if (!_diskCacheLoaded || _loadingDiskCache || value < 0 || value > 2) return;
        // 切换单位时只重新换算显示数值,实际字节数不变
        _convertingDiskCacheUnit = true;
        try
        {
            // Converts from the stored bytes: 1610612736 bytes gives 1.5 in GB or 1572864 in KB.
            DiskCacheMaxValue = Math.Round(_diskCacheMaxBytes / DiskCacheUnitFactor(value), 2);
        }
        finally
        {
            _convertingDiskCacheUnit = false;
        }
    }

    partial void OnEvictionStrategyIndexChanged(int value)
    {
        if (!_diskCacheLoaded || _loadingDiskCache || value < 0 || value >= EvictionStrategyNames.All.Length) return;
        // The call is not awaited; its failure path shows the error in the status line.
        _ = ApplyEvictionStrategyAsync(EvictionStrategyNames.All[value]);
    }

    // -------- 日志 --------

    public string MediaLogPath => MediaLog.DefaultPath;

    public ObservableCollection<LogFileInfo> LogFiles { get; } = new();
    /// <summary>
    /// Depends on the loading flag, which has no generated hook, so LoadLogFilesAsync raises this
    /// property by hand.
    /// </summary>
    public bool HasNoLogFiles => !IsLoadingLogFiles && LogFiles.Count == 0;

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    public async Task LoadLogFilesAsync()
    {
        // The placeholder is hidden while loading and re-evaluated in finally once the list has
        // been replaced.
        IsLoadingLogFiles = true;
        OnPropertyChanged(nameof(HasNoLogFiles));
        try
        {
            var list = await _grpc.ListLogFilesAsync();
            LogFiles.Clear();
            foreach (var it in list) LogFiles.Add(it);
        }
        finally
        {
            IsLoadingLogFiles = false;
            OnPropertyChanged(nameof(HasNoLogFiles));
        }
    }
}
