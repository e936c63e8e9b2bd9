/*
 * Builds a three-entry zip in memory and uploads it under a fresh folder for an account granted a
 * plan. It then probes the zip, turns on ArchiveFoldersEnabled in system settings and opens the
 * zip as an archive folder. FilesViewModel must list that folder beside the zip flagged
 * IsArchiveFolder, and inside it show only the top-level entries: pics and readme.txt.
 */
using System.IO.Compression;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using FenleNoSrv.Protos;
using Xunit;

namespace FenleNo.Tests.Tasks;

[Collection("Backend")]
public class ArchiveFolderTests(BackendFixture backend)
{
    // A zip probed and opened as a folder (as the open dialog does, by a paid account) shows beside it
    // as an archive folder that lists the archive's entries.
    [Fact]
    public async Task AZipOpenedAsAFolderListsItsEntries()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-archive-1");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-archive-1");
        ShellSession.Grpc.SetToken(token);
        // The new account is granted a plan before the archive calls below.
        await backend.GrantPlanAsync(user);
        var root = "/z" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, and ToArray is
        // taken only after the using block, once ZipArchive has finished writing.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var name in new[] { "readme.txt", "pics/a.jpg", "pics/b.jpg" })
                using (var entry = archive.CreateEntry(name).Open()) entry.Write([1, 2]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(root, "album.zip", zip.ToArray());

        Assert.True((await ShellSession.Grpc.ProbeArchiveAsync(root + "/album.zip")).Supported);
        var settings = (await ShellSession.Grpc.GetSystemSettingsAsync())!;
        // The settings are read, changed and written back whole, so the other system settings keep
        // their values.
        settings.ArchiveFoldersEnabled = true;
        Assert.True(await ShellSession.Grpc.SetSystemSettingsAsync(settings));
        var folder = await ShellSession.Grpc.OpenArchiveFolderAsync(new OpenArchiveFolderRequest { ArchivePath = root + "/album.zip" });

        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root);
        Assert.True(Assert.Single(vm.FilteredFiles, f => f.Path == folder.FolderPath).IsArchiveFolder);
        await vm.NavigateToPathAsync(folder.FolderPath);
        // Ordinal ordering makes the check independent of the order entries are listed in; the two
        // jpgs sit under pics, not at the top.
        Assert.Equal(["pics", "readme.txt"], vm.FilteredFiles.Select(f => f.Name).Order(StringComparer.Ordinal));
        await ShellSession.Grpc.LogoutAsync();
    }
}
