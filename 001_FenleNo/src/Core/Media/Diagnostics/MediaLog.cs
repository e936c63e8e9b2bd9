using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Diagnostics;

/// <summary>
/// The media player's diagnostic log — the one the user is asked for when playback misbehaves.
///
/// Collection happens when <c>CD_MEDIA_LOG</c> names a file, during the media self-test, or once
/// a marker file exists next to the executable or in the working directory. A user can be asked
/// to create the marker, and the log then appears where it can be found instead of
/// "somewhere in %TEMP%".
///
/// Anything written through <see cref="Write"/> is collected. When <see cref="Sink"/> is set, it
/// receives the text instead of the file.
/// </summary>
public static class MediaLog
{
    /// <summary>
    /// Present in the working directory or next to the executable ⇒ the log is collected to
    /// <see cref="DefaultLogFileName"/>. Text content is ignored, so the same file can carry
    /// instructions for whoever finds it.
    /// </summary>
    public const string MarkerFileName = "media-log.enabled";
    /// <summary>
    /// The file name is joined to the working directory, so the marker and the log it enables sit
    /// side by side there.
    /// </summary>
    public const string DefaultLogFileName = "media.log";

    /// <summary>True when <c>CD_MEDIA_LOG_MPV</c> is set.</summary>
    public static bool VerboseMpv { get; } =
        !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("CD_MEDIA_LOG_MPV"));

    /// <summary>
    /// Collection target from <c>CD_MEDIA_LOG</c>, else — under the media self-test — a temp
    /// file, else from the installation marker, else nothing. Resolved once and cached.
    /// </summary>
    private static string? Target
    {
        get
        {
            lock (Gate)
            {
                // Only the first resolution is kept, so environment, self-test and marker are read
                // once per process until SetMarker resets the cache.
                if (_resolved) return _target;
                _resolved = true;
                _target = Resolve();
                return _target;
            }
        }
    }

    /// <summary>
    /// One writer for the process: the lock keeps concurrent writes, the header and the
    /// roll-over from interleaving.
    /// </summary>
    private static readonly object Gate = new();
    private static readonly Encoding Utf8WithBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true);
    private static string? _target;
    private static bool _resolved;

    /// <summary>
    /// When set, collection goes through this instead of to a file.
    /// </summary>
    public static Action<string>? Sink { get; set; }

    /// <summary>
    /// Reading Target here can resolve and cache the destination, so asking whether logging is on
    /// has the same effect as the first write.
    /// </summary>
    public static bool IsEnabled => Sink != null || Target != null;

    /// <summary>Where the log goes without env overrides.</summary>
    public static string DefaultPath => Path.Combine(BackendService.WorkingDirectory, DefaultLogFileName);

    /// <summary>
    /// Create or delete the installation marker that enables collection. The cached resolution
    /// is reset, so the change takes effect with the next write.
    /// </summary>
    public static bool SetMarker(bool enabled)
    {
        try
        {
            var path = Path.Combine(BackendService.WorkingDirectory, MarkerFileName);
            if (enabled)
            {
                Directory.CreateDirectory(BackendService.WorkingDirectory);
                // An existing marker is left untouched, so any instructions a user wrote into it
                // survive being enabled again.
                if (!File.Exists(path)) File.WriteAllText(path, "");
            }
            else File.Delete(path);
            // The reset happens under the same lock as writes, so a write in progress finishes
            // against the old target before the next one resolves afresh.
            lock (Gate)
            {
                _resolved = false;
                _target = null;
                // Clearing this makes the next write start a fresh header block in the newly
                // resolved file.
                _headerWritten = false;
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The marker is looked for next to the executable as well as in the working directory.
    /// </summary>
    private static string? Resolve()
    {
        var env = Environment.GetEnvironmentVariable("CD_MEDIA_LOG");
        if (!string.IsNullOrWhiteSpace(env)) return env;
        // The self-test always collects, to a temp file.
        if (App.MediaSelfTest)
            return Path.Combine(Path.GetTempPath(), "fenleno-media-selftest.log");

        if (!MarkerPresent()) return null;
        return Path.Combine(BackendService.WorkingDirectory, DefaultLogFileName);
    }

    private static bool MarkerPresent()
    {
        try
        {
            // Next to the executable is checked first.
            if (File.Exists(Path.Combine(AppContext.BaseDirectory, MarkerFileName))) return true;
            return File.Exists(Path.Combine(BackendService.WorkingDirectory, MarkerFileName));
        }
        catch { return false; }
    }

    public static void Write(string text)
    {
        var sink = Sink;
        // The sink replaces the file entirely; its exceptions are swallowed for the same reason
        // file errors are.
        if (sink != null) { try { sink(text); } catch { } return; }

        var target = Target;
        if (target == null) return;
        try
        {
            lock (Gate)
            {
                var directory = Path.GetDirectoryName(target);
                // A bare file name in CD_MEDIA_LOG has no directory part, and the file then lands
                // in the current directory.
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                // Rolling before the header check means a roll-over in the middle of a session
                // leaves the new file without a header until SetMarker resets the flag.
                Roll(target);
                if (!_headerWritten)
                {
                    // The flag is set before appending, so a failed header write is not retried on
                    // every later line.
                    _headerWritten = true;
                    File.AppendAllText(target, Header(), Utf8WithBom);
                }
                File.AppendAllText(target, $"[{DateTime.Now:HH:mm:ss.fff}] {text}{Environment.NewLine}", Utf8WithBom);
            }
        }
        catch
        {
            // A diagnostic log must never break playback.
        }
    }

    private static bool _headerWritten;

    /// <summary>
    /// Version and build time pin down which code produced the log.
    /// </summary>
    private static string Header()
    {
        var version = typeof(MediaLog).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion ?? "unknown";
        // The leading line break separates this session from the tail of an earlier one in the
        // same file.
        return $"\r\n==== FenleNo media log — {DateTime.Now:yyyy-MM-dd HH:mm:ss} ====\r\n" +
               $"version   {version}\r\n" +
               $"built     {BuildStamp()}\r\n" +
               $"process   {RuntimeInformation.ProcessArchitecture}\r\n" +
               $"os        {Environment.OSVersion.VersionString}\r\n";
    }

    private static string BuildStamp()
    {
        try
        {
            // The executable's own timestamp: two logs carrying the same stamp are very likely
            // the same binary.
            var path = Environment.ProcessPath;
            return path != null ? File.GetLastWriteTime(path).ToString("yyyy-MM-dd HH:mm") : "unknown";
        }
        catch { return "unknown"; }
    }

    /// <summary>
    /// 32 * 1024 * 1024 = 33,554,432 bytes; the size is checked before the append, so a file can
    /// end slightly past this.
    /// </summary>
    private const long MaxBytes = 32 * 1024 * 1024;

    private static void Roll(string path)
    {
        // A single rename bounds the worst case at 64 MiB without keeping any rotation state.
        var info = new FileInfo(path);
        if (!info.Exists || info.Length < MaxBytes) return;
        var previous = path + ".1";
        // Deleting a missing file does not throw, so the first roll-over needs no existence check.
        File.Delete(previous);
        File.Move(path, previous);
    }
}
