/*
 * Creates a source tree with a file at its top, one in docs and one in cache. It adds an enabled
 * backup job to a destination under the same root, with a blacklist rule on the relative path
 * cache, and runs it once through RunNowCommand. It then lists the destination with FilesViewModel
 * to check what was copied.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Tasks;

[Collection("Backend")]
public class BackupRunTests(BackendFixture backend)
{
    // "run now" on a backup copies its source's files to its destination, except a path its rules leave out.
    [Fact]
    public async Task RunningABackupCopiesItsFilesButNotAnExcludedPath()
    {
        ShellSession.Connect(backend);
        var root = "/b" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        await ShellSession.Grpc.CreateFolderAsync(root, "src");
        await ShellSession.Grpc.CreateFolderAsync(root + "/src", "docs");
        await ShellSession.Grpc.CreateFolderAsync(root + "/src", "cache");
        await ShellSession.Grpc.CreateAndWriteFileAsync(root + "/src", "a.txt", [1]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(root + "/src/docs", "b.txt", [2, 2]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(root + "/src/cache", "c.tmp", [3]);
        var vm = new BackupsViewModel();
        // IsBlackList true makes the RelativePaths rule exclude cache, and dst is not created
        // beforehand, so listing it below also shows that the run created it.
        var (added, message) = await vm.AddBackupAsync(new BackupJob
        {
            SourcePath = root + "/src",
            IsEnabled = true,
            Destinations = [new BackupJobDestination { Path = root + "/dst" }],
            FileRules = [new BackupFileRule { Kind = BackupRuleKind.RelativePaths, Value = "cache", IsBlackList = true }],
        });
        Assert.True(added, message);

        // The job is picked by its SourcePath, since Backups may also hold jobs added by other
        // tests on the shared backend.
        await vm.RunNowCommand.ExecuteAsync(vm.Backups.Single(b => b.SourcePath == root + "/src"));

        // An empty StatusMessage is taken as the run ending without an error.
        Assert.Empty(vm.StatusMessage);
        var files = new FilesViewModel();
        await files.NavigateToPathAsync(root + "/dst");
        Assert.Equal(["a.txt", "docs"], files.FilteredFiles.Select(f => f.Name).Order(StringComparer.Ordinal));
        await files.NavigateToPathAsync(root + "/dst/docs");
        // Size 2 matches the two bytes written to b.txt, so the content was copied and not just
        // the name.
        Assert.Equal(2, Assert.Single(files.FilteredFiles).Size);
    }
}
