/*
 * Runs two tests. In the first, copying a three-byte file on the Files page yields a completed
 * copy task in TransfersViewModel that can be restarted and then removed by its key. In the
 * second, a subtitle-generation task paused right after being enqueued is still Queued two seconds
 * later.
 */
using FenleNo.Core.Media;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Backups;

/// <summary>The transfers page's copy tasks through TransfersViewModel, after a copy on the Files page.</summary>
[Collection("Backend")]
public class CopyTasksTests(BackendFixture backend)
{
    [Fact]
    public async Task AFinishedCopyIsListedWithItsEndRestartedAndRemoved()
    {
        ShellSession.Connect(backend);
        // Eight hex characters from a new GUID keep runs apart; path[1..] drops the leading slash
        // because CreateFolderAsync takes a parent and a bare name.
        var path = "/c" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", path[1..]);
        await ShellSession.Grpc.CreateFolderAsync(path, "dest");
        await ShellSession.Grpc.CreateAndWriteFileAsync(path, "a.txt", [1, 2, 3]);
        var files = new FilesViewModel();
        await files.NavigateToPathAsync(path);
        Assert.True((await files.TransferAsync(files.FilteredFiles.Where(f => f.Name == "a.txt").ToList(), path + "/dest", move: false)).Success);
        var transfers = new TransfersViewModel();

        await transfers.LoadAsync();
        var task = Assert.Single(transfers.CopyTasks, t => t.SourcePath == path + "/a.txt");
        // 3L matches the three bytes written into a.txt above.
        Assert.Equal((CopyTaskStatus.Completed, 3L), (task.Status, task.ProcessedBytes));
        // A finished task's time is its run, not the time since it started.
        Assert.NotNull(task.EndTime);
        await transfers.RestartCopyTaskCommand.ExecuteAsync(task);
        // After the restart there is still exactly one task for this source, so restarting does
        // not list a second copy.
        Assert.Single(transfers.CopyTasks, t => t.SourcePath == path + "/a.txt");

        transfers.SelectedCopyTaskKeys.Add(task.Key);
        await transfers.RemoveSelectedCopyTasksAsync();
        Assert.DoesNotContain(transfers.CopyTasks, t => t.SourcePath == path + "/a.txt");
    }

    [Fact]
    public async Task ASubtitleTaskPausedWhileItResolvesStaysQueued()
    {
        ShellSession.Connect(backend);
        var manager = new SubtitleGenerationManager(ShellSession.Grpc, new MediaSourceResolver(ShellSession.Grpc, backend.Backend),
            new LiveTranslationSettings(new SettingsStore()), null!);
        manager.Enqueue([new("/s" + Guid.NewGuid().ToString("N")[..8] + "/a.mkv", "a.mkv", 1, false)], false, false);
        manager.Pause();

        // The two-second wait gives the task time to begin resolving its media; a paused manager
        // must still report it as Queued.
        await Task.Delay(2000);
        Assert.Equal(SubtitleTaskStatus.Queued, Assert.Single(manager.Tasks).Status);
        // CancelAll stops the queued work before the test ends.
        manager.CancelAll();
    }
}
