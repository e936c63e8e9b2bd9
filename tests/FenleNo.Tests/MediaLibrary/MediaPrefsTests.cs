using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.MediaLibrary;

public class MediaPrefsTests
{
    // J70: after start-up a library's sort, view mode and filters are kept in the settings file for the next
    // start (entering the library again starts at its first page), and so is the filmography's sort.
    [Fact]
    public void ALibrarysViewIsKeptForTheNextStart()
    {
        App.InitializePreferences(new SettingsStore());
        var server = Guid.NewGuid().ToString("N");
        LibraryPrefsStore.Save(new LibraryViewPrefs
        {
            Sort = LibrarySort.Year, ViewMode = LibraryViewMode.List, LastPage = 2, Filters = { Genres = { "Drama" } },
        }, server, "lib");
        LibraryPrefsStore.ResetPaging(server, "lib");
        ActorPrefsStore.Save(new ActorFilmographyPrefs { Sort = LibrarySort.Title, Ascending = true });

        var kept = LibraryPrefsStore.Load(server, "lib")!;
        Assert.Equal((LibrarySort.Year, LibraryViewMode.List, 0, "Drama"), (kept.Sort, kept.ViewMode, kept.LastPage, kept.Filters.Genres.Single()));
        Assert.Equal(LibrarySort.Title, ActorPrefsStore.Load().Sort);
        Assert.NotEqual("", new SettingsStore().Get($"mediaclient.libprefs.{server}.lib"));
    }
}
