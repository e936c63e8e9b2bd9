/*
 * Registers a user and builds a folder with one file at its top and one in a subfolder. The folder
 * is walked with EnumerateFolder, and each entry without an error code is queued into
 * DownloadQueueService with one local destination. The test then polls until no download is
 * active. A second test shows that enumerating a missing folder throws RpcException while the
 * stream is read.
 */
using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesDownloadTests(BackendFixture backend)
{
    /// <summary>
    /// The Files page's folder download: every file under the folder (EnumerateFolder walks the
    /// subfolders) queued into the one destination.
    /// </summary>
    [Fact]
    public async Task DownloadingAFolderBringsEveryFileUnderItToTheDestination()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-download-1");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-download-1");
        ShellSession.Grpc.SetToken(token);
        var path = "/d" + Guid.NewGuid().ToString("N")[..8];
        // path[1..] drops the leading slash, because CreateFolderAsync takes a parent path and a
        // bare name.
        await ShellSession.Grpc.CreateFolderAsync("/", path[1..]);
        await ShellSession.Grpc.CreateFolderAsync(path, "sub");
        await ShellSession.Grpc.CreateAndWriteFileAsync(path, "a.txt", [1, 2]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(path + "/sub", "b.txt", [3]);
        var destination = Directory.CreateTempSubdirectory("fenleno-dl-").FullName;
        var downloads = new DownloadQueueService(ShellSession.Grpc, backend.Backend);

        await foreach (var entry in ShellSession.Grpc.EnumerateFolder(path))
            if (entry.ErrorCode == 0) await downloads.EnqueueAsync(entry.File, destination);
        // Polls up to 100 times at 100 ms, about 10 seconds, and stops early once HasActive is
        // false. The asserts run whether or not the queue finished.
        for (var waited = 0; downloads.HasActive && waited < 100; waited++) await Task.Delay(100);

        Assert.Equal(2, downloads.Items.Count);
        Assert.Equal([1, 2], File.ReadAllBytes(Path.Combine(destination, "a.txt")));
        // b.txt from sub lands beside a.txt, so the subfolder is not recreated under the
        // destination.
        Assert.Equal([3], File.ReadAllBytes(Path.Combine(destination, "b.txt")));
        Directory.Delete(destination, true);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task AFolderThatIsNotThereFailsItsEnumeration()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-download-2");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-download-2");
        ShellSession.Grpc.SetToken(token);

        // The exception comes from iterating the stream, so the loop body stays empty.
        await Assert.ThrowsAsync<Grpc.Core.RpcException>(async () =>
        {
            await foreach (var _ in ShellSession.Grpc.EnumerateFolder("/missing" + Guid.NewGuid().ToString("N")[..8])) { }
        });
        await ShellSession.Grpc.LogoutAsync();
    }
}
