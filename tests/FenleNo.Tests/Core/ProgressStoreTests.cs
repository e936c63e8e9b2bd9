using FenleNo.Core.ProgressSync;
using Xunit;

namespace FenleNo.Tests.Core;

public class ProgressStoreTests
{
    [Fact]
    public void ASavedPositionIsResumedAndANewerOneFromAnotherDeviceWins()
    {
        ProgressStore.Init(Path.Combine(Path.GetTempPath(), "fenleno-tests-" + Guid.NewGuid().ToString("N")));
        ProgressStore.SwitchAccount("user-" + Guid.NewGuid().ToString("N"));
        const string path = "/films/a.mkv";

        ProgressStore.BeginVideo(path, 0, 0);
        ProgressStore.SaveVideo(path, 120_000, 3_600_000);
        Assert.Equal(120_000L, ProgressStore.Video(path)!.PositionMs);

        var other = new SyncState();
        var item = new SyncItem(new JsonObject { ["kind"] = "video" });
        item.Fields["pos"] = new SyncField((ProgressStore.NowMs() + 5_000) * 1000, "bbbb", new JsonObject { ["ms"] = 600_000L, ["dur"] = 3_600_000L });
        other.Items[path] = item;
        var file = new SyncFile(new SyncDeviceInfo("bbbb", "Laptop", "pc", "windows", "1.0"), new Dictionary<string, string>(), 1, other.Clock, 0, other.Items);

        ProgressStore.MergeFiles([(file, ProgressStore.NowMs() + 10_000)]);

        Assert.Equal(600_000L, ProgressStore.Video(path)!.PositionMs);
    }
}
