using System.Diagnostics;
using Microsoft.UI.Xaml;

namespace FenleNo
{
    /// <summary>
    /// The WinUI application: holds the service container, the main window and the start-up
    /// options that Program.Main sets from the command line.
    /// </summary>
    public partial class App : Application
    {
        public static IServiceProvider Services { get; private set; }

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
