/*
 * Lets one process append file paths to a shared handoff file and another take and delete them,
 * both under a named mutex in the session-local namespace. Take drops the contents of a file last
 * written more than a minute ago, but still deletes it.
 */
namespace FenleNo.Core.Services;

/// <summary>
/// Hands shell open requests to the running instance through a file that a
/// named mutex guards.
/// </summary>
internal static class ShellOpenHandoff
{
    private const string FileName = "pending-open.txt";
    private const string MutexName = "Local\\FenleNo.WinUI.ShellOpen";
    static readonly TimeSpan Freshness = TimeSpan.FromMinutes(1);

    private static string HandoffFile => Path.Combine(BackendService.WorkingDirectory, FileName);

    public static void Post(IReadOnlyList<string> paths)
    {
        if (paths.Count == 0) return;
        try
        {
            Directory.CreateDirectory(BackendService.WorkingDirectory);
            using var _ = Lock();
            // Appends, so several posts before a Take accumulate.
            File.AppendAllLines(HandoffFile, paths);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    private static IDisposable Lock()
    {
        var mutex = new Mutex(false, MutexName);
        // The wait result is ignored, so after 2 s the caller proceeds without the mutex. An
        // abandoned mutex counts as acquired.
        try { mutex.WaitOne(TimeSpan.FromSeconds(2)); }
        catch (AbandonedMutexException) { }
        return new Release(mutex);
    }

    private sealed class Release(Mutex mutex) : IDisposable
    {
        public void Dispose()
        {
            // Releasing a mutex this thread does not own throws, as after a timed-out wait; that
            // exception is swallowed.
            try { mutex.ReleaseMutex(); } catch (ApplicationException) { }
            mutex.Dispose();
        }
    }

    /// <summary>Takes the pending rows and removes the file; a stale file yields nothing.</summary>
    public static IReadOnlyList<string> Take()
    {
        try
        {
            using var _ = Lock();
            if (!File.Exists(HandoffFile)) return [];
            var age = DateTime.UtcNow - File.GetLastWriteTimeUtc(HandoffFile);
            var lines = age > Freshness ? Array.Empty<string>() : File.ReadAllLines(HandoffFile);
            File.Delete(HandoffFile);
            // Blank lines are dropped.
            return lines.Where(line => line.Length > 0).ToList();
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            return [];
        }
    }
}
