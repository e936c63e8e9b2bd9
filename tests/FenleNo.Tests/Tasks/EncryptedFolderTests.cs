/*
 * Walks an encrypted folder through FilesViewModel and the gRPC unlock call. Created without
 * remembering its password, it is listed as needing a prompt, and navigating into it sets
 * HasError. A wrong password is refused, and the right one returns the path to open. Relisted
 * afterwards, it no longer prompts.
 */
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Tasks;

[Collection("Backend")]
public class EncryptedFolderTests(BackendFixture backend)
{
    // A new encrypted folder is listed locked and can't be opened; a wrong password is refused,
    // the right one unlocks it and it opens.
    [Fact]
    public async Task AnEncryptedFolderOpensOnlyWithItsPassword()
    {
        ShellSession.Connect(backend);
        var root = "/enc" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root);

        Assert.True(await vm.CreateEncryptedFolderAsync("vault", "secret-1", "", rememberPassword: false));
        var vault = Assert.Single(vm.FilteredFiles);
        Assert.True(vm.ShouldPromptUnlock(vault));
        await vm.NavigateToPathAsync(vault.Path);
        Assert.True(vm.HasError);

        // Both attempts pass false for the third argument, the same value rememberPassword was
        // given at creation.
        var (wrong, _, _) = await ShellSession.Grpc.UnlockEncryptedFileWithPathAsync(vault.Path, "secret-2", false);
        Assert.False(wrong);
        var (ok, error, path) = await ShellSession.Grpc.UnlockEncryptedFileWithPathAsync(vault.Path, "secret-1", false);
        Assert.True(ok, error);
        // The path returned by the unlock call is the one opened, not vault.Path.
        await vm.NavigateToPathAsync(path);
        Assert.False(vm.HasError, vm.ErrorMessage);
        await vm.NavigateToPathAsync(root);
        // Relisting the root shows the same folder unlocked, so ShouldPromptUnlock is now false.
        Assert.False(vm.ShouldPromptUnlock(Assert.Single(vm.FilteredFiles)));
    }
}
