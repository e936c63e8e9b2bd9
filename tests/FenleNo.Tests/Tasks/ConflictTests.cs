using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Tasks;

[Collection("Backend")]
public class ConflictTests(BackendFixture backend)
{
    // A move onto a name the folder holds comes back as a conflict; retried with the policy the
    // conflict dialog sends (0 Overwrite, 1 Rename), it replaces the file or lands beside it.
    [Theory]
    [InlineData(0, new[] { "same.txt" })]
    [InlineData(1, new[] { "same (1).txt", "same.txt" })]
    public async Task AConflictingMoveIsSettledByThePolicyChosen(int policy, string[] names)
    {
        ShellSession.Connect(backend);
        var root = "/c" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        await ShellSession.Grpc.CreateFolderAsync(root, "dest");
        await ShellSession.Grpc.CreateAndWriteFileAsync(root, "same.txt", [1, 2, 3]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(root + "/dest", "same.txt", [4]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root);
        var files = vm.FilteredFiles.Where(f => f.Name == "same.txt").ToList();

        var (_, _, conflict) = await vm.TransferAsync(files, root + "/dest", move: true);
        Assert.True(conflict);
        var (success, error, _) = await vm.TransferAsync(files, root + "/dest", move: true, policyOverride: policy);

        Assert.True(success, error);
        await vm.NavigateToPathAsync(root + "/dest");
        Assert.Equal(names, vm.FilteredFiles.Select(f => f.Name).Order(StringComparer.Ordinal));
        Assert.Equal(3, vm.FilteredFiles.Max(f => f.Size));
    }
}
