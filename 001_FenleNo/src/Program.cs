/*
 * Routes the process entry point. A sidecar flag is checked first and hands control to a separate
 * host before COM wrappers are set up. After that, a series of maintenance and diagnostic flags
 * each run one task and return an exit code. Otherwise the arguments are scanned for media files,
 * and single-instance registration decides whether this process starts the WinUI app or forwards
 * its activation to the instance that already holds the key. Redirected activations land in
 * OnRedirectedActivation, which prefers paths posted through ShellOpenHandoff and falls back to
 * re-splitting the forwarded command line.
 */
using System.Runtime.InteropServices;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using WinRT;
using Windows.ApplicationModel.Activation;

namespace FenleNo;

public static class Program
{
    /// <summary>
    /// Passed to AttachConsole to attach to the console of the launching process, so reports reach
    /// the terminal the command was typed in.
    /// </summary>
    private const int AttachParentProcess = -1;

    [DllImport("kernel32.dll")]
    private static extern bool AttachConsole(int processId);

    /// <summary>
    /// Splits a command line with the Windows quoting rules; the returned block must be released
    /// with LocalFree, which SplitCommandLine does in its finally.
    /// </summary>
    [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern IntPtr CommandLineToArgvW(string commandLine, out int count);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr memory);

    [STAThread]
    private static int Main(string[] args)
    {
        // Checked before ComWrappersSupport initialization, so the sidecar runs without it; a
        // missing value returns 2, the same code the usage errors below use.
        int sidecarArg = Array.IndexOf(args, "--bdj-sidecar");
        if (sidecarArg >= 0)
        {
            if (sidecarArg + 1 >= args.Length)
            {
                return 2;
            }

            return BdjSidecarHost.Run(args[sidecarArg + 1]);
        }

        ComWrappersSupport.InitializeComWrappers();
        // Flags are tested in this order and the first match wins, so passing both --asio-probe
        // and --audio-devices runs only the ASIO probe.
        if (Array.IndexOf(args, "--uninstall-cleanup") >= 0)
        {
            UninstallCleanup.Run();
            return 0;
        }

        if (Array.IndexOf(args, "--dsd-selftest") >= 0)
        {
            (string report, bool ok) = DsdSelfTest.RunConversionChecks();
            WriteToConsole(report);
            return ok ? 0 : 1;
        }
        int probeArg = Array.IndexOf(args, "--sacd-probe");
        if (probeArg >= 0)
        {
            if (probeArg + 1 >= args.Length)
            {
                WriteToConsole("Usage: FenleNo.exe --sacd-probe <iso path or URL>");
                return 2;
            }

            WriteToConsole(DsdSelfTest.ProbeSacd(args[probeArg + 1]));
            return 0;
        }

        int dopArg = Array.IndexOf(args, "--dop-probe");
        if (dopArg >= 0)
        {
            if (dopArg + 1 >= args.Length)
            {
                WriteToConsole("Usage: FenleNo.exe --dop-probe <dsf path or sacd:// url> [24|32] [--open-device]");
                return 2;
            }

            // Only the literal "24" directly after the path selects 24; a missing value, "32" or
            // "--open-device" in that position all give 32.
            int carrierBits = dopArg + 2 < args.Length && args[dopArg + 2] == "24" ? 24 : 32;
            bool openDevice = Array.IndexOf(args, "--open-device") >= 0;
            // Settings must be initialized before the shared device manager probes, since the
            // probe is run against an actual output device.
            if (openDevice)
            {
                AudioSettings.Initialize(new SettingsStore());
                AudioDeviceManager.Shared.EnsureProbed();
            }

            WriteToConsole(DsdSelfTest.ProbeDop(args[dopArg + 1], carrierBits, openDevice));
            return 0;
        }

        int blurayProbeArg = Array.IndexOf(args, "--bluray-probe");
        if (blurayProbeArg >= 0)
        {
            if (blurayProbeArg + 1 >= args.Length)
            {
                WriteToConsole("Usage: FenleNo.exe --bluray-probe <iso path, BDMV folder or URL> [--read] [--menus [seconds]] [--stream] [--files] [--menus-in-process]");
                return 2;
            }

            WriteToConsole(BlurayProbe.Run(
                args[blurayProbeArg + 1],
                Array.IndexOf(args, "--read") >= 0,
                MenuSeconds(args),
                Array.IndexOf(args, "--stream") >= 0,
                Array.IndexOf(args, "--menus-in-process") >= 0,
                Array.IndexOf(args, "--files") >= 0));
            return 0;
        }

        if (Array.IndexOf(args, "--asio-probe") >= 0)
        {
            WriteToConsole(AsioProbe.Run());
            return 0;
        }

        if (Array.IndexOf(args, "--audio-devices") >= 0)
        {
            AudioSettings.Initialize(new SettingsStore());
            WriteToConsole(DsdSelfTest.ProbeAudioDevices());
            return 0;
        }

        bool mediaSelfTest;
        App.MediaSelfTest = mediaSelfTest = Array.Exists(args, static a => a == "--media-selftest");
        if (mediaSelfTest)
        {
            int selfTestArg = Array.IndexOf(args, "--media-selftest");
            // A following argument not starting with '-' becomes the self-test path:
            // "--media-selftest C:\a.flac" sets it, "--media-selftest --autostart" leaves it
            // unset.
            if (selfTestArg >= 0 && selfTestArg + 1 < args.Length && !args[selfTestArg + 1].StartsWith('-'))
            {
                App.MediaSelfTestPath = args[selfTestArg + 1];
            }
        }

        App.LaunchedAtLogin = Array.IndexOf(args, "--autostart") >= 0;

        // Windows places launch targets after the executable. Capture only existing media paths, never an
        // executable, flag or option value some unrelated launch path happens to pass.
        if (!Array.Exists(args, static a => a.StartsWith('-') || a.StartsWith('/')))
        {
            // Reached only when no argument starts with '-' or '/', so any flag anywhere on the
            // command line means no files are queued for opening.
            App.PendingOpenPaths = OpenablePaths(args);
        }

        // The self-test uses its own key, so it registers independently of a normal running
        // instance.
        var keyInstance =
            AppInstance.FindOrRegisterForKey(mediaSelfTest ? "FenleNo.WinUI.MediaSelfTest" : "FenleNo.WinUI");

        if (!keyInstance.IsCurrent)
        {
            // Posted before redirecting, so the running instance finds them when its Activated
            // handler calls ShellOpenHandoff.Take.
            ShellOpenHandoff.Post(App.PendingOpenPaths);

            var activatedEventArgs = AppInstance.GetCurrent().GetActivatedEventArgs();
            // Wait blocks until forwarding completes, then this secondary process exits with 0
            // without starting the UI.
            keyInstance.RedirectActivationToAsync(activatedEventArgs).AsTask().Wait();

            return 0;
        }

        // Subscribed only in the instance that owns the key, before the UI loop starts.
        keyInstance.Activated += OnRedirectedActivation;

        Application.Start(p =>
        {
            // Installing a dispatcher-backed context makes awaits started on the UI thread resume
            // on it.
            var context = new DispatcherQueueSynchronizationContext(
                DispatcherQueue.GetForCurrentThread());

            SynchronizationContext.SetSynchronizationContext(context);

            new App();
        });

        return 0;
    }

    /// <summary>
    /// The number after --menus, or a default of 20 seconds; 0 without --menus.
    /// </summary>
    private static int MenuSeconds(string[] args)
    {
        int arg = Array.IndexOf(args, "--menus");
        if (arg < 0)
        {
            return 0;
        }

        // For example "--menus 900" gives 600, "--menus 0" gives 1, and "--menus --read" fails to
        // parse and gives 20.
        return arg + 1 < args.Length && int.TryParse(args[arg + 1], out int seconds)
            ? Math.Clamp(seconds, 1, 600)
            : 20;
    }

    private static void WriteToConsole(string text)
    {
        // The result is ignored; without a parent console the writes below go nowhere, but the log
        // file is still written.
        AttachConsole(AttachParentProcess);
        try
        {
            // Failures are swallowed so that missing console handles never stop the report from
            // being written.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
        }
        catch
        {
        }

        Console.WriteLine();
        Console.WriteLine(text);

        // Also leave a file behind: the GUI subsystem gives a console nothing to pipe into, and
        // reports get pasted more often than they are piped.
        try
        {
            string file = Path.Combine(Path.GetTempPath(), "fenleno-dsd-diagnostics.log");
            // UTF8Encoding(true) emits a byte order mark; every diagnostic flag overwrites this
            // same file on each run.
            File.WriteAllText(file, text, new System.Text.UTF8Encoding(true));
            Console.WriteLine("(also written to " + file + ")");
        }
        catch
        {
        }
    }

    /// <summary>
    /// A second launch that goes through redirection: a Windows shell double-click or a jump list arrives
    /// here in the running instance.
    /// </summary>
    private static void OnRedirectedActivation(object? sender, AppActivationArguments e)
    {
        // Paths posted by the forwarding process take precedence; the command line is parsed only
        // when none were posted.
        IReadOnlyList<string> paths = ShellOpenHandoff.Take();
        if (paths.Count == 0)
        {
            paths = OpenablePaths(RedirectedArguments(e));
        }

        if (paths.Count > 0)
        {
            App.OpenFiles(paths);
            return;
        }

        // With nothing to open, the main window is brought forward on the UI thread, falling back
        // to Activate if resolving the tray service or showing through it throws; nothing happens
        // while MainWindow is null.
        App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
        {
            try
            {
                App.Services.GetRequiredService<SystemTrayService>().ShowMainWindow();
            }
            catch
            {
                App.MainWindow?.Activate();
            }
        });
    }

    private static List<string> OpenablePaths(IEnumerable<string> args)
    {
        // Keeps, in order, arguments whose lowercased extension without its dot is in the catalog
        // and that exist as files, so "Song.FLAC" passes when "flac" is listed and the file
        // exists.
        return args.Where(argument =>
                       argument.Length > 0 &&
                       FileAssociationCatalog.AllExtensions.Contains(Path.GetExtension(argument).TrimStart('.').ToLowerInvariant()) &&
                       File.Exists(argument))
                   .ToList();
    }

    /// <summary>
    /// The command line of a redirected activation. Only a launch carries one.
    /// </summary>
    private static string[] RedirectedArguments(AppActivationArguments e)
    {
        // File, protocol and other non-launch activations carry no command line here and yield an
        // empty array.
        if (e.Kind != ExtendedActivationKind.Launch || e.Data is not ILaunchActivatedEventArgs launch)
        {
            return [];
        }

        return SplitCommandLine(launch.Arguments);
    }

    /// <summary>
    /// Windows does not hand over argc and argv outside of an executable that built them; turn the
    /// redirected command line back into the same shape.
    /// </summary>
    private static string[] SplitCommandLine(string commandLine)
    {
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            return [];
        }

        IntPtr argv = CommandLineToArgvW(commandLine, out int count);
        if (argv == IntPtr.Zero)
        {
            return [];
        }

        try
        {
            var result = new string[count];
            for (int i = 0; i < count; i++)
            {
                // Each entry is a pointer at offset i times pointer size; PtrToStringUni copies it
                // into a managed string before LocalFree releases the block, and a null entry
                // becomes an empty string.
                result[i] = Marshal.PtrToStringUni(Marshal.ReadIntPtr(argv, i * IntPtr.Size)) ?? "";
            }
            return result;
        }
        finally
        {
            LocalFree(argv);
        }
    }
}
