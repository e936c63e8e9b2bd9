using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading;
using FenleNo.Core.Models;

namespace FenleNo.Core.Services
{
    /// <summary>
    /// AppState is the central observable state shared across the entire application.
    /// Services write to it; ViewModels subscribe to its property changes.
    /// This decouples ViewModels from each other and from individual services.
    /// </summary>
    public partial class AppState : ObservableObject
    {
        /// <summary>True while FenleNo is still starting up (downloading binary, etc.)</summary>
        [ObservableProperty]
        bool _isInitializing = true;

        /// <summary>Human-readable description of the current startup step shown in the splash screen.</summary>
        [ObservableProperty]
        string _initializationMessage = "Starting FenleNo…";

        /// <summary>Non-null when startup has failed — the splash screen shows this error.</summary>
        [ObservableProperty]
        string? _initializationError;

        /// <summary>True once the user has successfully logged in and the full UI should be shown.</summary>
        [ObservableProperty]
        bool _isLoggedIn;

        /// <summary>The logged-in account. Null before login completes.</summary>
        [ObservableProperty]
        AccountStatus? _currentUser;

        /// <summary>
        /// System information (platform, desktop app path) required for sign-in.
        /// Fetched once at login time via the remote.SystemInfo RPC.
        /// </summary>
        [ObservableProperty]
        SystemInfo? _systemInfo;

        /// <summary>
        /// The long-lived device token obtained from remote.Login.
        /// Used by remote.PushMessages (server-push stream) and in every subsequent
        /// AccountLogin request to avoid repeated interactive sign-ins.
        /// </summary>
        [ObservableProperty]
        string _deviceToken = "";

        /// <summary>Raised when the user logs out or the session ends.</summary>
        public event EventHandler? LoggedOut;

        /// <summary>Raised when files have changed; the argument is the affected path ("" = unspecified).</summary>
        public event EventHandler<string>? FileSystemChanged;

        /// <summary>
        /// Call this when the user successfully logs out; resets device auth state.
        /// Also cancels any live PushMessages stream.
        /// </summary>
        public void NotifyLoggedOut()
        {
            // Setting IsLoggedIn first means its change handlers run while DeviceToken and
            // CurrentUser still hold the old session's values.
            IsLoggedIn = false;
            DeviceToken = "";
            CurrentUser = null;
            // A fresh instance replaces the old one rather than resetting its fields, so
            // subscribers get a property-change notification for TransferCounts.
            TransferCounts = new TransferCounts();
            // Cancels but keeps the reference, unlike StopPushMessages. Because the property
            // setters above run first, their change handlers see the logged-out state while the
            // stream may still be live.
            _pushMessageCts?.Cancel();
            // Raised last, so LoggedOut handlers see IsLoggedIn false, an empty DeviceToken, a
            // null CurrentUser and zeroed TransferCounts.
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Notify subscribers that files have changed at the given path.</summary>
        public void NotifyFileSystemChanged(string path = "")
        {
            // Passes the path through unchanged; an empty string means the affected path is
            // unspecified, so handlers must not treat it as a real location.
            FileSystemChanged?.Invoke(this, path);
        }

        // ── Push-message stream lifecycle ─────────────────────────────────────

        private CancellationTokenSource? _pushMessageCts;

        /// <summary>
        /// Cancels any previously running PushMessages task and registers a new
        /// cancellation source so the lifecycle is managed from one place.
        /// </summary>
        public void StartPushMessages(CancellationTokenSource cts)
        {
            // Cancels the previous source before replacing it, so a second StartPushMessages never
            // leaves an earlier stream running unreferenced. The old source is cancelled but not
            // disposed here.
            _pushMessageCts?.Cancel();
            _pushMessageCts = cts;
        }

        /// <summary>
        /// Returns true when a valid, non-cancelled push-messages stream is running.
        /// Used by MainViewModel to avoid spawning a duplicate stream on re-login.
        /// </summary>
        public bool PushMessagesRunning =>
            _pushMessageCts is { IsCancellationRequested: false };

        /// <summary>
        /// Cancels the active PushMessages task (if any) and clears the CTS reference.
        /// Called on logout and logoff to immediately stop push-message processing
        /// before the provider is torn down.
        /// </summary>
        public void StopPushMessages()
        {
            // Clearing the reference after cancelling makes PushMessagesRunning false and turns a
            // later NotifyLoggedOut cancel into a no-op. A source cancelled through
            // NotifyLoggedOut alone stays referenced, and PushMessagesRunning still reports false
            // for it.
            _pushMessageCts?.Cancel();
            _pushMessageCts = null;
        }

        // ── Cross-page navigation ─────────────────────────────────────────────

        /// <summary>
        /// The currently selected navigation item tag (e.g. "Dashboard", "Files").
        /// MainViewModel writes to this whenever the selection changes.
        /// </summary>
        [ObservableProperty]
        string _selectedNavItem = "Dashboard";

        /// <summary>
        /// Raised when a page wants to navigate elsewhere
        /// (e.g. Dashboard asks MainViewModel to open Files).
        /// </summary>
        public event EventHandler<string>? NavigationRequested;

        /// <summary>Request navigation to a page by its tag name.</summary>
        public void NavigateTo(string page)
        {
            // The property is set before the event fires, so NavigationRequested handlers already
            // read the new SelectedNavItem. If the page equals the current value, no
            // property-change notification is raised, but the event still fires.
            SelectedNavItem = page;
            NavigationRequested?.Invoke(this, page);
        }

        /// <summary>
        /// Real-time transfer counts derived from the live TransferTaskList stream.
        /// Live counts from ScanListKey/TransferList/TransferTaskList streams.
        /// </summary>
        [ObservableProperty]
        TransferCounts _transferCounts = new();

        /// <summary>
        /// One-shot pending navigation hint: which tab the Transfers page should open to on next load.
        /// Set by DashboardViewModel before calling NavigateTo("Transfers").
        /// Read and cleared by TransfersViewModel.LoadAsync.
        ///   "" = default tab (Download); "Upload"; "Complete"
        /// </summary>
        [ObservableProperty]
        string _transfersInitialTab = "";

        /// <summary>
        /// One-shot: device to load when Files page opens. "" = My Devices; deviceId = switch to Sync tab.
        /// </summary>
        [ObservableProperty]
        string _filesInitialPath = "";

        /// <summary>
        /// Currently displayed Files device id ("" = My Devices).
        /// </summary>
        public string FilesVisiblePath { get; set; } = "";

        /// <summary>
        /// String property with an empty default, following the same pattern as the one-shot Files
        /// navigation hints around it.
        /// </summary>
        [ObservableProperty]
        string _filesRevealName = "";

        /// <summary>
        /// One-shot pending navigation hint for the Settings page tab.
        /// Set by MainViewModel before navigating to Settings page.
        ///   "": General tab; "Transfers": Transfers tab
        /// </summary>
        [ObservableProperty]
        string _settingsInitialTab = "";

        // ── Dashboard stats ───────────────────────────────────────────────────

        /// <summary>
        /// Number of API calls the Windows app has dispatched to the local client.
        /// Exposed via process.Stats.
        /// </summary>
        [ObservableProperty]
        int _cloudApiCount = 0;

        /// <summary>
        /// Client stats for the dashboard. Sourced from three streams merged together:
        ///   • remote.Stats           → SystemVolume / UseStorage
        ///   • remote.AccountStatus   → PremiumStatus / PremiumExpired
        ///   • process.Stats          → CloudApiCount (above) + DiffSearched
        /// </summary>
        [ObservableProperty]
        RunInfo? _runInfo;

        /// <summary>
        /// True while a live PushMessages stream is active (client is awake and reachable).
        /// Used by the splash screen to distinguish "binary launching / screen locked"
        /// from a genuine connectivity failure when the reconnect countdown expires.
        /// </summary>
        [ObservableProperty]
        bool _isConnected;
    }
}
