/*
 * Checks RecentFilesStore: recording a file again moves it to the top instead of adding a
 * duplicate, and folders are skipped. The list also keeps only the twenty newest, newest first,
 * and turning RecentFilesPreferences.Enabled off empties it.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Core;

public class RecentFilesStoreTests
{
    /// <summary>
    /// Builds a non-directory item whose name is the last segment of the path.
    /// </summary>
    private static FileItem File(string path) => new() { Path = path, Name = path[(path.LastIndexOf('/') + 1)..] };

    [Fact]
    public void AReopenedFileMovesToTheTopAndFoldersAreNotRecorded()
    {
        var store = new RecentFilesStore();

        store.Record(File("/a/one.pdf"));
        store.Record(File("/a/two.mkv"));
        store.Record(new FileItem { Path = "/a/sub", Name = "sub", IsDirectory = true });
        store.Record(File("/a/one.pdf"));

        Assert.Equal(["/a/one.pdf", "/a/two.mkv"], store.Entries.Select(e => e.Display.Path));
        Assert.Equal("/a", store.Entries[0].ParentPath);
    }

    [Fact]
    public void TheListKeepsTheNewestTwenty()
    {
        var store = new RecentFilesStore();

        for (var i = 0; i < 25; i++) store.Record(File($"/f{i}.txt"));

        Assert.Equal(20, store.Entries.Count);
        Assert.Equal("/f24.txt", store.Entries[0].Display.Path);
        // Of f0 through f24, the five oldest (f0 to f4) drop out, leaving f24 first and f5 last.
        Assert.Equal("/f5.txt", store.Entries[^1].Display.Path);
    }

    [Fact]
    public void TurningThePreferenceOffClearsTheList()
    {
        var store = new RecentFilesStore();
        store.Record(File("/x.epub"));

        RecentFilesPreferences.Enabled = false;
        RecentFilesPreferences.Enabled = true;

        Assert.Empty(store.Entries);
    }
}
