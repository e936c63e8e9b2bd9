/*
 * Covers when FilesViewModel asks for a folder's password. The theory shows ShouldPromptUnlock is
 * true only for a directory whose EncryptionType is Encrypted, and that SkipUnlock silences it for
 * that path. The fact creates a folder with its password remembered, locks it again through the
 * gRPC client and relists with AfterUnlockAsync, after which it prompts again.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesUnlockTests(BackendFixture backend)
{
    [Theory]
    [InlineData(true, FileEncryptionType.Encrypted, true)]
    [InlineData(true, FileEncryptionType.Unlocked, false)]
    [InlineData(true, FileEncryptionType.PlainText, false)]
    [InlineData(false, FileEncryptionType.Encrypted, false)]
    public void OnlyALockedFolderAsksForItsPasswordUntilDeclined(bool isDirectory, FileEncryptionType type, bool prompts)
    {
        ShellSession.Connect(backend);
        var vm = new FilesViewModel();
        // The item is built by hand rather than listed from the backend, so the theory tests
        // ShouldPromptUnlock on these fields alone.
        var item = new FileItem { Name = "x", Path = "/x", IsDirectory = isDirectory, EncryptionType = type };

        Assert.Equal(prompts, vm.ShouldPromptUnlock(item));
        // SkipUnlock is keyed by path, and after it even the Encrypted directory case stops
        // prompting, which is the "until declined" part of the test name.
        vm.SkipUnlock(item.Path);
        Assert.False(vm.ShouldPromptUnlock(item));
    }

    /// <summary>
    /// A folder made with its password remembered opens unlocked; the inspector's Lock locks it
    /// again, and relisted (FolderLocked) it asks for its password.
    /// </summary>
    [Fact]
    public async Task AFolderLockedAgainAsksForItsPassword()
    {
        ShellSession.Connect(backend);
        var root = "/k" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root);
        Assert.True(await vm.CreateEncryptedFolderAsync("vault", "secret-1", "", rememberPassword: true));
        var vault = Assert.Single(vm.FilteredFiles);
        Assert.False(vm.ShouldPromptUnlock(vault));

        // The lock is made straight through the gRPC client, and AfterUnlockAsync on CurrentPath
        // relists the folder so that the locked state reaches FilteredFiles.
        var (locked, error) = await ShellSession.Grpc.LockEncryptedFileAsync(vault.Path);
        Assert.True(locked, error);
        await vm.AfterUnlockAsync(vm.CurrentPath);

        Assert.True(vm.ShouldPromptUnlock(Assert.Single(vm.FilteredFiles)));
    }
}
