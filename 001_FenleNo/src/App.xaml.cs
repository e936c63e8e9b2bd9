using System.Diagnostics;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo
{
    /// <summary>What <see cref="App.EnsurePageAsync"/> is asked to bring forward.</summary>
    public enum PageKind
    {
        /// <summary>The signed-in shell, where the account's settings live.</summary>
        Credentials,
    }

    /// <summary>
    /// The WinUI application: holds the service container, the main window and the start-up
    /// options that Program.Main sets from the command line.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The container every page, dialog and view model resolves its services from.</summary>
        public static IServiceProvider Services { get; private set; } = ConfigureServices();

        public static Window? MainWindow { get; private set; }

        /// <summary>The window that has the user's attention: the main window unless another was activated last.</summary>
        public static Window? CurrentWindow { get; set; }

        public static List<string> PendingOpenPaths { get; set; } = [];

        public static bool MediaSelfTest { get; set; }

        public static string? MediaSelfTestPath { get; set; }

        public static bool LaunchedAtLogin { get; set; }

        private static readonly object LogGate = new();

        private static string LogPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenleNo.WinUI", "app.log");

        public App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registers each service the code resolves through <see cref="Services"/>, as one shared
        /// instance built with the constructor it has.
        /// </summary>
        internal static IServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();
            services.AddSingleton<SettingsStore>();
            services.AddSingleton<AppState>();
            services.AddSingleton<ThemeService>();
            services.AddSingleton<BackendService>();
            services.AddSingleton<SystemTrayService>();
            services.AddSingleton<NavigationService>();
            services.AddSingleton<AppSettingsService>();
            services.AddSingleton<AppUpdateService>();
            AddEngineServices(services);
            AddMediaServices(services);
            return services.BuildServiceProvider();
        }

        static partial void AddEngineServices(IServiceCollection services);

        static partial void AddMediaServices(IServiceCollection services);

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            // Every Loc.T call needs the shared instance, so it is made before the first window.
            Loc.Initialize(Services.GetRequiredService<SettingsStore>());
            InitializePreferences(Services.GetRequiredService<SettingsStore>());

            var window = new FenleNo.MainWindow();
            MainWindow = window;
            CurrentWindow = window;

            // A start at sign-in goes straight to the tray unless the user turned that off; when the
            // tray icon can't be made the window shows after all.
            bool startHidden = LaunchedAtLogin && Services.GetRequiredService<SettingsStore>().GetBool("startHiddenAtLogin", true);
            if (!startHidden || !Services.GetRequiredService<SystemTrayService>().HideToTray())
                window.Activate();

            if (MediaSelfTest)
                RunMediaSelfTest();

            if (PendingOpenPaths.Count > 0)
            {
                var paths = PendingOpenPaths;
                PendingOpenPaths = [];
                OpenFiles(paths);
            }
        }

        /// <summary>
        /// Hands the settings store to the static preference classes; until then their setters keep
        /// nothing and their getters give the defaults.
        /// </summary>
        internal static void InitializePreferences(SettingsStore settings)
        {
            PlayerPreferences.Initialize(settings);
            GallerySettings.Initialize(settings);
            BlurayPlaySettings.Initialize(settings);
            AudioSettings.Initialize(settings);
            RecentFilesPreferences.Initialize(settings);
            NotificationPreferences.Initialize(settings);
            TextPreferences.Initialize(settings);
            MediaClientPrefs.Initialize(settings);
            ActorPrefsStore.Initialize(settings);
            LibraryPrefsStore.Initialize(settings);
            MediaClientFeature.Initialize(settings);
            ProgressSyncSetup.InitializeStore(settings);
            Core.Media.SideloadedSubtitles.UseStorage(key => settings.Get(key), settings.Set);
        }

        /// <summary>
        /// Opens files handed over by the shell (first launch or a redirected second one) on the UI
        /// thread.
        /// </summary>
        public static void OpenFiles(IReadOnlyList<string> paths)
        {
            if (MainWindow is null)
            {
                // Before the window exists the paths wait for OnLaunched.
                PendingOpenPaths = [.. paths];
                return;
            }
            // Each file opens in its own viewer or player window; the main window stays as it is.
            MainWindow.DispatcherQueue.TryEnqueue(() => OpenWithLauncher(paths));
        }

        static partial void OpenWithLauncher(IReadOnlyList<string> paths);

        static partial void RunMediaSelfTest();

        /// <summary>
        /// Brings the main window forward and returns the page its frame shows, once that page is in
        /// place.
        /// </summary>
        public static async Task<Page?> EnsurePageAsync(PageKind kind)
        {
            if (MainWindow is not FenleNo.MainWindow window)
                return null;

            try { Services.GetRequiredService<SystemTrayService>().ShowMainWindow(); }
            catch (Exception ex) { LogException(ex); }

            // Credentials live behind the sign-in: the shell is the page that holds them.
            for (int i = 0; i < 20 && kind == PageKind.Credentials && window.RootFrame.Content is not Page; i++)
                await Task.Delay(50);
            return window.RootFrame.Content as Page;
        }

        /// <summary>
        /// Ends the app: stops the push stream and the local engine, takes the tray icon away and
        /// exits.
        /// </summary>
        public static async Task ShutdownApp()
        {
            try
            {
                Services.GetRequiredService<AppState>().StopPushMessages();
                await Services.GetRequiredService<BackendService>().StopAsync(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex) { LogException(ex); }
            finally
            {
                Services.GetRequiredService<SystemTrayService>().Dispose();
                Current.Exit();
            }
        }

        public static void LogException(Exception exception) => DebugLog(exception.ToString());

        public static void DebugLog(string message)
        {
            Debug.WriteLine(message);
            try
            {
                lock (LogGate)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                    File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
