/*
 * Hosts the app's main window: it starts the local backend, connects the gRPC client with the
 * returned token, and sends the root frame to either the login page or the shell page. Startup
 * runs as a retry loop, and each failure offers a Retry/Exit dialog. Once the user is signed in,
 * through startup or a later login, the window starts the push-message subscription, the progress
 * sync loops and the subtitle queue. It also draws a custom title bar that follows DPI, theme and
 * caption insets, and it keeps the window size, stored in DIPs, at or above a minimum.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using FenleNo.Pages;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;
using Windows.Graphics;
using Windows.UI;

namespace FenleNo
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 call used by DpiScale to read the window's current DPI.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(System.IntPtr hWnd);
        /// <summary>
        /// Both services are resolved once from the app container and shared by every method below.
        /// </summary>
        private readonly AppState _appState;
        private readonly GrpcClientService _grpc;
        /// <summary>
        /// Title bar sizes below are in DIPs, not physical pixels; 32 is the lowest height the
        /// title bar may have.
        /// </summary>
        private const double MinTitleBarHeight = 32;
        /// <summary>
        /// Used as the trailing reserved width only when the title bar reports no caption insets at
        /// all.
        /// </summary>
        private const double FallbackCaptionButtonsWidth = 138.0;
        /// <summary>
        /// Default and minimum window sizes in DIPs; ToPixels converts them before any AppWindow
        /// call.
        /// </summary>
        private const int DefaultWindowWidth = 1400;
        private const int DefaultWindowHeight = 900;
        private const int MinWindowWidth = 1280;
        private const int MinWindowHeight = 600;

        /// <summary>
        /// Holds LoginPage or ShellPage, depending on the login state found at startup.
        /// </summary>
        public Frame RootFrame => _rootFrameCtrl;

        /// <summary>Opens the shell's Settings section.</summary>
        public void NavigateToSettings() => _appState.NavigateTo("Settings");

        public MainWindow()
        {
            // Must run first so the named XAML elements used below exist.
            InitializeComponent();

            _appState = App.Services.GetRequiredService<AppState>();
            _grpc = App.Services.GetRequiredService<GrpcClientService>();

            SetUpTitleBar();
            // Attach the user's preferred theme to the visual tree.
            App.Services.GetRequiredService<ThemeService>().Attach(RootGrid);
            ApplyWindowIconAndSize();

            // Page requests from AppState are forwarded only while the shell page is showing.
            _appState.NavigationRequested += OnNavigationRequested;
            // Covers a login made after startup. The work is queued on the dispatcher because
            // PropertyChanged may be raised off the UI thread.
            _appState.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(AppState.IsLoggedIn) && _appState.IsLoggedIn)
                {
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        // The PushMessagesRunning check keeps a second subscription from starting
                        // when ShowMainShell has already started one.
                        if (!_appState.PushMessagesRunning)
                            StartPushMessages();
                        // Start the progress sync loops.
                        ProgressSyncSetup.Start();
                        ResumeSubtitleQueue();
                    });
                }
            };

            // Hide instead of close — keep the window alive for tray restore
            AppWindow.Closing += (sender, e) =>
            {
                // Cancelling the close keeps the window object alive, so it can be shown again
                // from the tray.
                e.Cancel = true;
                // If the tray icon failed to create, fall back to a normal shutdown instead of
                // leaving the app with no visible window.
                bool minimizeToTray = App.Services.GetRequiredService<SettingsStore>().GetBool("minimizeToTray", true);
                // Short-circuit: the tray is not asked at all when the setting is off, and a false
                // result from HideToTray also leads to shutdown.
                bool hidden = minimizeToTray && App.Services.GetRequiredService<SystemTrayService>().HideToTray();
                if (!hidden)
                    App.ShutdownApp();
            };

            // Not awaited, so the constructor returns while startup continues; InitializeAsync
            // catches its own exceptions inside the loop.
            InitializeAsync();
        }

        /// <summary>
        /// Repeats the whole start, connect and status check until it succeeds or the user picks
        /// Exit in the failure dialog.
        /// </summary>
        private async Task InitializeAsync()
        {
            var backend = App.Services.GetRequiredService<BackendService>();
            while (true)
            {
                try
                {
                    // Start the backend
                    InitMessage.Text = Loc.T("Common_StartingEngine");
                    // Waits up to 60 seconds. The returned token authenticates later gRPC calls.
                    var token = await backend.StartAsync(TimeSpan.FromSeconds(60));

                    // Connect gRPC
                    _grpc.Connect($"http://localhost:{backend.EffectiveHttpPort}");
                    // The token is set before the first call so that GetSystemInfoAsync is
                    // authenticated.
                    _grpc.SetToken(token);
                    _appState.DeviceToken = token;

                    // Check login status
                    InitMessage.Text = Loc.T("Common_CheckingStatus");
                    // No cancellation token is passed here.
                    var info = await _grpc.GetSystemInfoAsync(default);
                    _appState.SystemInfo = info;

                    // When the backend reports a signed-in session, setting IsLoggedIn also
                    // triggers the PropertyChanged handler, which is guarded against a duplicate
                    // subscription.
                    if (info.IsLoggedIn)
                    {
                        _appState.IsLoggedIn = true;
                        ShowMainShell();
                    }
                    else
                    {
                        ShowLogin();
                    }

                    // The overlay is hidden only after a page has been chosen, so it stays visible
                    // for the whole retry loop.
                    InitOverlay.Visibility = Visibility.Collapsed;
                    // Update checks begin only after a successful startup.
                    App.Services.GetRequiredService<AppUpdateService>().Start();
                    return;
                }
                catch (BackendPortBusyException ex)
                {
                    // A false result (Exit) shuts the app down; a true result (Retry) lets the
                    // while loop run again.
                    if (!await ShowStartupRetryDialogAsync(
                        Loc.T("Startup_PortBusyTitle"),
                        string.Format(Loc.T("Startup_PortBusyMessage"), ex.Port)))
                    {
                        await App.ShutdownApp();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    if (!await ShowStartupRetryDialogAsync(Loc.T("Startup_FailedTitle"), DescribeStartupFailure(ex)))
                    {
                        await App.ShutdownApp();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the window content the caption area and keeps the layout and colors of the custom
        /// title bar in step with activation, theme and size.
        /// </summary>
        private void SetUpTitleBar()
        {
            ExtendsContentIntoTitleBar = true;
            SetTitleBar(AppTitleBar);
            Activated += (sender, args) =>
            {
                // Every state other than Deactivated counts as active, so title text opacity is
                // 1.0 when active and 0.5 when not.
                bool active = args.WindowActivationState != WindowActivationState.Deactivated;
                AppTitleText.Opacity = active ? 1.0 : 0.5;
                ForegroundGate.SetActive(active);
                if (active)
                    App.Services.GetRequiredService<AppUpdateService>().CheckOnForeground();
                if (active)
                    ProgressSyncService.OnAppForeground();
            };

            // Colors are applied once now and again on every theme change, because caption buttons
            // do not follow the XAML theme on their own.
            ApplyCaptionButtonColors();
            Media.MediaPalette.Apply(RootGrid.ActualTheme);
            RootGrid.ActualThemeChanged += (sender, args) =>
            {
                ApplyCaptionButtonColors();
                Media.MediaPalette.Apply(RootGrid.ActualTheme);
            };
            // Resizing can change the caption insets, so the reserved columns are recomputed.
            AppWindow.Changed += (sender, args) =>
            {
                if (args.DidSizeChange)
                    UpdateTitleBarLayout();
            };
            // XamlRoot exists only after Loaded; its Changed event covers scale changes, which
            // alter the DIP conversion.
            AppTitleBar.Loaded += (sender, args) =>
            {
                if (AppTitleBar.XamlRoot is { } xamlRoot)
                    xamlRoot.Changed += (root, changedArgs) => UpdateTitleBarLayout();
                UpdateTitleBarLayout();
            };
            // This early call may find zero insets and use the 138-DIP fallback until a later
            // event gives real values.
            UpdateTitleBarLayout();
        }

        private void ApplyCaptionButtonColors()
        {
            var titleBar = AppWindow.TitleBar;
            bool isLight = RootGrid.ActualTheme == ElementTheme.Light;

            var foreground = isLight ? Color.FromArgb(255, 26, 26, 26) : Color.FromArgb(255, 255, 255, 255);
            var inactiveForeground = isLight ? Color.FromArgb(255, 110, 110, 110) : Color.FromArgb(255, 155, 155, 155);
            // The hover and pressed backgrounds are translucent black on light themes and
            // translucent white on dark ones: alpha 24 is about 9% and alpha 48 about 19%.
            byte hoverTint = isLight ? (byte)0 : (byte)255;

            titleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
            titleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
            titleBar.ButtonForegroundColor = foreground;
            titleBar.ButtonInactiveForegroundColor = inactiveForeground;
            titleBar.ButtonHoverForegroundColor = foreground;
            titleBar.ButtonHoverBackgroundColor = Color.FromArgb(24, hoverTint, hoverTint, hoverTint);
            titleBar.ButtonPressedForegroundColor = foreground;
            titleBar.ButtonPressedBackgroundColor = Color.FromArgb(48, hoverTint, hoverTint, hoverTint);
        }

        /// <summary>
        /// Insets and height come from AppWindow in physical pixels and are divided by DpiScale to
        /// get DIPs. Example: RightInset 276 at 192 DPI (scale 2.0) gives a 138-DIP trailing
        /// column.
        /// </summary>
        private void UpdateTitleBarLayout()
        {
            var titleBar = AppWindow.TitleBar;
            double dpiScale = DpiScale;
            double captionInsetStart = titleBar.LeftInset > 0 ? titleBar.LeftInset / dpiScale : 0;
            double captionInsetEnd = titleBar.RightInset > 0 ? titleBar.RightInset / dpiScale : 0;

            // Without reported insets, fall back to the standard caption button width.
            if (captionInsetStart <= 0 && captionInsetEnd <= 0)
            {
                captionInsetEnd = FallbackCaptionButtonsWidth;
            }

            // LeftInset and RightInset describe screen sides; in right-to-left layout the leading
            // column sits on the right, so the two are swapped.
            bool rtl = AppTitleBar.FlowDirection == FlowDirection.RightToLeft;
            // Reserve a logical span on each side equal to the caption-button insets, with placeholder
            // columns in the Grid providing drag space and keeping interactive controls clear.
            LeadingInsetColumn.Width = new GridLength(rtl ? captionInsetEnd : captionInsetStart);
            TrailingInsetColumn.Width = new GridLength(rtl ? captionInsetStart : captionInsetEnd);

            double windowCaptionHeight = titleBar.Height > 0 ? titleBar.Height / dpiScale : 0;
            // Example: a 48-pixel caption at 150% scale is 32 DIPs, and the result is never below
            // 32.
            AppTitleBar.Height = Math.Max(windowCaptionHeight, MinTitleBarHeight);
        }

        private void ApplyWindowIconAndSize()
        {
            SettingsStore store = App.Services.GetRequiredService<SettingsStore>();
            // A missing or unreadable icon file is ignored and the window opens without it.
            try { AppWindow.SetIcon("Assets\\FenleNo.ico"); } catch { }

            // Stored sizes are clamped to the minimum, so a stored width of 1000 opens at 1280.
            int width = Math.Max(store.GetInt("window.width", DefaultWindowWidth), MinWindowWidth);
            int height = Math.Max(store.GetInt("window.height", DefaultWindowHeight), MinWindowHeight);
            // Resize takes physical pixels: 1400 DIPs at 150% scale becomes 2100 pixels.
            AppWindow.Resize(new SizeInt32(ToPixels(width), ToPixels(height)));

            AppWindow.Changed += (sender, args) =>
            {
                // Only size changes matter here; moves and other changes are ignored.
                if (!args.DidSizeChange) return;
                var size = AppWindow.Size;
                int minWidth = ToPixels(MinWindowWidth);
                int minHeight = ToPixels(MinWindowHeight);
                if (size.Width < minWidth || size.Height < minHeight)
                {
                    // Only the dimension that is too small is grown. This resize raises Changed
                    // again, and that later event, now within bounds, persists the size.
                    AppWindow.Resize(new SizeInt32(Math.Max(size.Width, minWidth), Math.Max(size.Height, minHeight)));
                    return;
                }
                // Sizes are stored in DIPs, so a saved size does not grow or shrink when the next
                // session runs at another DPI.
                store.Set("window.width", ToDips(size.Width));
                store.Set("window.height", ToDips(size.Height));
            };
        }

        /// <summary>
        /// Read fresh on each access, so a move to a monitor with another DPI is picked up. 96 DPI
        /// is scale 1.0, and a 0 result falls back to 1.0.
        /// </summary>
        private double DpiScale
        {
            get
            {
                uint dpi = GetDpiForWindow(WindowNative.GetWindowHandle(this));
                return dpi > 0 ? dpi / 96.0 : 1.0;
            }
        }

        /// <summary>
        /// Both conversions round to the nearest integer, so a round trip can drift by about one
        /// unit.
        /// </summary>
        private int ToPixels(int dips) => (int)Math.Round(dips * DpiScale);
        private int ToDips(int pixels) => (int)Math.Round(pixels / DpiScale);

        // When the backend fails to start, turn it into guidance the user can act on:
        // flag a damaged install up front and name the executable's location on disk.
        private static string DescribeStartupFailure(Exception ex)
        {
            // The innermost exception is used because the loader error is often wrapped by the
            // backend start.
            Exception root = ex.GetBaseException();
            // These four exception types mean a file is missing or cannot be loaded, so the
            // message puts the damaged-install text first.
            bool damagedInstall = root is System.IO.FileNotFoundException
                || root is System.IO.FileLoadException
                || root is BadImageFormatException
                || root is DllNotFoundException;

            string message = damagedInstall
                ? Loc.T("Startup_DamagedInstall") + Environment.NewLine + Environment.NewLine + root.Message
                : root.Message;

            // ProcessPath can be null or empty, in which case the location line is left out.
            string exePath = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(exePath))
                message += Environment.NewLine + Environment.NewLine + string.Format(Loc.T("Startup_FailedFrom"), exePath);

            return message;
        }

        // Returns a task that stays incomplete while the dialog is open, so InitializeAsync
        // stays suspended (window fully interactive) until the user picks a button.
        private async Task<bool> ShowStartupRetryDialogAsync(string title, string message)
        {
            // Let the window own XamlRoot before showing the dialog. Show the window too
            // because startup failures can happen while it is hidden.
            for (int i = 0; i < 10 && Content.XamlRoot == null; i++)
                await Task.Delay(50);

            // Startup failures can happen while the window is hidden. A failure to show the window
            // is only logged, so the dialog is still attempted.
            try { App.Services.GetRequiredService<SystemTrayService>().ShowMainWindow(); }
            catch (Exception ex) { App.LogException(ex); }

            // The code above waits at most 10 × 50 ms, and the dialog uses whatever XamlRoot
            // exists after that.
            ContentDialog dialog = new()
            {
                XamlRoot = Content.XamlRoot,
                RequestedTheme = ThemeService.Effective,
                Title = title,
                Content = message,
                PrimaryButtonText = Loc.T("Common_Retry"),
                CloseButtonText = Loc.T("Common_Exit"),
                DefaultButton = ContentDialogButton.Primary
            };
            // Only the Retry button returns true; Exit or dismissing the dialog returns false.
            return await dialog.ShowAsync() == ContentDialogResult.Primary;
        }

        private void ShowLogin()
        {
            RootFrame.Navigate(typeof(LoginPage));
        }

        /// <summary>
        /// Runs the same three start steps as the login handler in the constructor, for sessions
        /// already signed in at startup.
        /// </summary>
        private void ShowMainShell()
        {
            RootFrame.Navigate(typeof(ShellPage));
            if (!_appState.PushMessagesRunning)
                StartPushMessages();
            ProgressSyncSetup.Start();
            ResumeSubtitleQueue();
        }

        /// <summary>The AI subtitle queue left from the last session goes on once the backend is signed in.</summary>
        private static void ResumeSubtitleQueue() =>
            App.Services.GetRequiredService<Core.Media.Live.SubtitleGenerationManager>().ResumeIfNeeded();

        /// <summary>
        /// Each call creates a new cancellation source and passes it to AppState, and that source
        /// also governs the seed request and the read loop below.
        /// </summary>
        private void StartPushMessages()
        {
            var cts = new CancellationTokenSource();
            _appState.StartPushMessages(cts);

            // Sync initial transfer counts (so tray icon reflects current state)
            _ = SeedTransferCountsAsync(cts.Token);

            // Messages are read on a background thread, and each one is passed to the UI thread
            // because handling it changes AppState.
            _ = Task.Run(async () =>
            {
                try
                {
                    await foreach (var msg in _grpc.SubscribePushMessagesAsync(cts.Token))
                    {
                        DispatcherQueue.TryEnqueue(() => HandlePushMessage(msg));
                    }
                }
                catch (OperationCanceledException) { }
                catch
                {
                    // Connection died, reconnect after delay
                    await Task.Delay(5000, cts.Token);
                    // After any failure other than cancellation, the loop waits 5 seconds on the
                    // same token and then restarts through the dispatcher with a new token source.
                    DispatcherQueue.TryEnqueue(StartPushMessages);
                }
            }, cts.Token);
        }

        /// <summary>
        /// Runs on the UI thread, and message types not listed in the switch are ignored.
        /// </summary>
        private void HandlePushMessage(FenleNoSrv.Protos.FenleNoPushMessage msg)
        {
            switch (msg.MessageType)
            {
                case FenleNoSrv.Protos.FenleNoPushMessage.Types.MessageType.FileSystemChanged:
                    // A missing change payload is reported as an empty path.
                    _appState.NotifyFileSystemChanged(msg.FileSystemChange?.Path ?? "");
                    break;
                // All three count messages carry the same status payload, so each one replaces all
                // three counts at once.
                case FenleNoSrv.Protos.FenleNoPushMessage.Types.MessageType.DownloaderCount:
                case FenleNoSrv.Protos.FenleNoPushMessage.Types.MessageType.UploaderCount:
                case FenleNoSrv.Protos.FenleNoPushMessage.Types.MessageType.CopyTaskCount:
                    var status = msg.TransferTaskStatus;
                    if (status != null)
                    {
                        // A new TransferCounts object is assigned instead of changing fields, so
                        // AppState sees a property change. The UploadTask mapping below casts the
                        // enums through int, so it relies on the proto and model enums sharing
                        // numeric values.
                        _appState.TransferCounts = new TransferCounts
                        {
                            DownloadCount = (int)status.DownloadCount,
                            UploadCount = (int)status.UploadCount,
                            CopyCount = (int)status.CopyTaskCount
                        };
                        // Feed upload status transitions into the cloud-upload tracker.
                        if (status.UploadFileStatusChanges.Count > 0)
                            CloudUploadWatcher.Record(status.UploadFileStatusChanges.Select(u => new UploadTask
                            {
                                Key = u.Key,
                                DestinationPath = u.DestPath,
                                FileSize = (long)u.Size,
                                UploadedBytes = (long)u.TransferedBytes,
                                Status = (UploadStatus)(int)u.StatusEnum,
                                OperatorType = (UploadOperatorType)(int)u.OperatorType,
                                ErrorMessage = string.IsNullOrEmpty(u.ErrorMessage) ? null : u.ErrorMessage
                            }));
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the counts right after subscribing, so the tray is correct before the first push
        /// arrives. A failure is only logged, and later pushes overwrite the counts.
        /// </summary>
        private async Task SeedTransferCountsAsync(CancellationToken ct)
        {
            try
            {
                var counts = await _grpc.GetAllTasksCountAsync(ct);
                DispatcherQueue.TryEnqueue(() => _appState.TransferCounts = counts);
            }
            catch (Exception ex) { App.LogException(ex); }
        }

        /// <summary>
        /// Requests made while the login page is in the frame are dropped.
        /// </summary>
        private void OnNavigationRequested(object sender, string page)
        {
            if (RootFrame.Content is ShellPage shell)
            {
                shell.NavigateTo(page);
            }
        }
    }
}
