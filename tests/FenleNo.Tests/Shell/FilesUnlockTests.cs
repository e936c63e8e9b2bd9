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
        var item = new FileItem { Name = "x", Path = "/x", IsDirectory = isDirectory, EncryptionType = type };

        Assert.Equal(prompts, vm.ShouldPromptUnlock(item));
        vm.SkipUnlock(item.Path);
        Assert.False(vm.ShouldPromptUnlock(item));
    }
}
