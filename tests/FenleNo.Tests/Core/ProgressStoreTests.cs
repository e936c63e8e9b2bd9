/*
 * Gives each test a fresh temp store and a random account. It checks that cloud sideloaded
 * subtitles pass through the progress item and return after local storage is wiped. It also checks
 * that a newer position merged from another device replaces the local one, and that an account
 * whose state file is locked while switching still shows its saved progress.
 */
using FenleNo.Core.Media;
using FenleNo.Core.ProgressSync;
using Xunit;

namespace FenleNo.Tests.Core;

public class ProgressStoreTests
{
    /// <summary>
    /// Calling Init on a new temp folder and then SwitchAccount to a new user leaves each test with
    /// empty state.
    /// </summary>
    private static void FreshAccount()
    {
        ProgressStore.Init(Path.Combine(Path.GetTempPath(), "fenleno-tests-" + Guid.NewGuid().ToString("N")));
        ProgressStore.SwitchAccount("user-" + Guid.NewGuid().ToString("N"));
    }

    [Fact]
    public void SideloadedCloudSubtitlesAreCarriedThroughTheProgressItem()
    {
        FreshAccount();
        var stored = new Dictionary<string, string>();
        // The storage is a dictionary, so clearing it below stands in for losing the local record.
        SideloadedSubtitles.UseStorage(k => stored.GetValueOrDefault(k, ""), (k, v) => stored[k] = v);
        SideloadedSubtitlesSync.Install();
        const string video = "/films/b.mkv";

        SideloadedSubtitles.Remember(video, "b.srt", "/subs/b.srt", isCloud: true);
        SideloadedSubtitles.Remember(video, "local.srt", @"C:\subs\local.srt", isCloud: false);
        // Only the cloud path reaches the progress store; the local Windows path stays out.
        Assert.Equal(["/subs/b.srt"], ProgressStore.SubtitleFiles(video).Files);

        stored.Clear();
        SideloadedSubtitlesSync.MergeSynced(video);
        Assert.Equal(["/subs/b.srt"], SideloadedSubtitles.For(video).Select(e => e.Path));
    }

    [Fact]
    public void ASavedPositionIsResumedAndANewerOneFromAnotherDeviceWins()
    {
        FreshAccount();
        const string path = "/films/a.mkv";

        ProgressStore.BeginVideo(path, 0, 0);
        ProgressStore.SaveVideo(path, 120_000, 3_600_000);
        Assert.Equal(120_000L, ProgressStore.Video(path)!.PositionMs);

        var other = new SyncState();
        var item = new SyncItem(new JsonObject { ["kind"] = "video" });
        // Stamped five seconds after now (NowMs times 1000, i.e. microseconds), so it is newer
        // than the 120000 ms save above and wins on merge.
        item.Fields["pos"] = new SyncField((ProgressStore.NowMs() + 5_000) * 1000, "bbbb", new JsonObject { ["ms"] = 600_000L, ["dur"] = 3_600_000L });
        other.Items[path] = item;
        var file = new SyncFile(new SyncDeviceInfo("bbbb", "Laptop", "pc", "windows", "1.0"), new Dictionary<string, string>(), 1, other.Clock, 0, other.Items);

        ProgressStore.MergeFiles([(file, ProgressStore.NowMs() + 10_000)]);

        Assert.Equal(600_000L, ProgressStore.Video(path)!.PositionMs);
    }

    [Fact]
    public void AStateFileLockedWhileTheAccountOpensKeepsItsProgress()
    {
        FreshAccount();
        var user = "user-" + Guid.NewGuid().ToString("N");
        ProgressStore.SwitchAccount(user);
        ProgressStore.BeginVideo("/films/c.mkv", 0, 0);
        ProgressStore.SaveVideo("/films/c.mkv", 90_000, 3_600_000);
        FreshAccount();

        var file = Path.Combine(ProgressStore.StoreDirectory, SyncNames.AccountFolder(user), "state.json");
        // FileShare.None holds the state file locked during the switch.
        using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
            ProgressStore.SwitchAccount(user);

        Assert.Equal(90_000L, ProgressStore.Video("/films/c.mkv")?.PositionMs);
    }
}
