/*
 * Tests the progress-sync format and state rules. Each test builds a state whose items hold a
 * single "pos" field, then writes, encodes and parses it back, or merges it, clears it or imports
 * into it. The assertions pin down round-trip fidelity, the item cap, how unreadable files differ
 * from newer ones, newest-wins merging with stamp clamping, tie-breaking by device, clearing by
 * mark and import of legacy resume settings.
 */
using FenleNo.Core.ProgressSync;
using Xunit;

namespace FenleNo.Tests.Core;

public class SyncFormatTests
{
    /// <summary>
    /// The writing device; its id "aaaa" is what a parsed file reports as its device id.
    /// </summary>
    private static readonly SyncDeviceInfo Me = new("aaaa", "Desk", "pc", "windows", "1.0");

    /// <summary>
    /// Each tuple becomes one item of kind "video" with one "pos" field. A repeated key replaces
    /// the earlier item because the indexer assigns.
    /// </summary>
    private static SyncState StateWith(params (string Key, long Stamp, string Device, long Ms)[] fields)
    {
        var state = new SyncState();
        foreach (var (key, stamp, device, ms) in fields)
        {
            var item = new SyncItem(new JsonObject { ["kind"] = "video" });
            item.Fields["pos"] = new SyncField(stamp, device, new JsonObject { ["ms"] = ms });
            state.Items[key] = item;
        }
        return state;
    }

    private static SyncFile RoundTrip(SyncState state, int maxItems = SyncFormat.MaxItems)
    {
        // The sequence number 7 passed here is what the round-trip test reads back as the file's
        // Seq.
        var text = SyncFormat.Encode(SyncFormat.Write(state, Me, new Dictionary<string, string>(), 7, 1_000_000, maxItems));
        // Fails the test unless parsing gives the Ok case, then hands back its file.
        return Assert.IsType<SyncParseResult.Ok>(SyncFormat.Parse(text)).File;
    }

    [Fact]
    public void WrittenFileParsesBackToTheSameFields()
    {
        var file = RoundTrip(StateWith(("/v/a.mkv", 500_000_000, "bbbb", 42_000)));

        var field = file.Items["/v/a.mkv"].Fields["pos"];
        Assert.Equal((500_000_000L, "bbbb", 42_000L), (field.Stamp, field.Device, ((JsonObject)field.Value!).GetLong("ms")));
        Assert.Equal(("aaaa", 7L), (file.Device.Id, file.Seq));
        Assert.Equal("video", file.Items["/v/a.mkv"].Kind);
    }

    [Fact]
    public void AboveTheCapTheNewestItemsAreKeptInKeyOrder()
    {
        // With stamps 300, 100 and 200 and a cap of 2, "/a" (stamp 100, the oldest) is dropped.
        // The survivors come out sorted by key, not in insertion or stamp order.
        var file = RoundTrip(StateWith(("/c", 300, "aaaa", 1), ("/a", 100, "aaaa", 1), ("/b", 200, "aaaa", 1)), maxItems: 2);

        Assert.Equal(["/b", "/c"], file.Items.Keys);
    }

    /// <summary>
    /// Only format 2 counts as newer. Format 1, truncated JSON and a non-object are all treated as
    /// invalid.
    /// </summary>
    [Theory]
    [InlineData("{\"format\":2}", typeof(SyncParseResult.Newer))]
    [InlineData("{\"format\":1}", typeof(SyncParseResult.Invalid))]
    [InlineData("{\"format\":", typeof(SyncParseResult.Invalid))]
    [InlineData("[1,2]", typeof(SyncParseResult.Invalid))]
    public void UnreadableOrNewerFilesAreToldApart(string text, Type expected)
    {
        Assert.IsType(expected, SyncFormat.Parse(text));
    }

    [Fact]
    public void MergeKeepsTheNewerFieldAndClampsStampsToTheFileTime()
    {
        var mine = StateWith(("/a", 2_000_000, "aaaa", 10), ("/b", 2_000_000, "aaaa", 10));
        var theirs = RoundTrip(StateWith(("/a", 1_000_000, "bbbb", 20), ("/b", 9_000_000_000, "bbbb", 30)));

        // Merges theirs into mine in place and returns the keys whose fields were replaced.
        var dirty = mine.Merge(theirs, mtimeMs: 3_000);

        // "/a": mine at stamp 2_000_000 beats theirs at 1_000_000, so the local ms of 10 stays.
        Assert.Equal(10L, ((JsonObject)mine.Items["/a"].Fields["pos"].Value!).GetLong("ms"));
        Assert.Equal(30L, ((JsonObject)mine.Items["/b"].Fields["pos"].Value!).GetLong("ms"));
        // Theirs had 9_000_000_000, far past the file time. Stamps are in microseconds, so 3_000
        // ms clamps to 3_999_999, one below 4_000_000, the end of that second.
        Assert.Equal(3_999_999L, mine.Items["/b"].Fields["pos"].Stamp);
        // Only "/b" took the incoming field, so only it is reported dirty.
        Assert.Equal(["/b"], dirty);
    }

    [Fact]
    public void EqualStampsAreSettledByTheDeviceId()
    {
        // Same stamp 5. The test expects the field from device "bbbb" to win over "aaaa", in
        // either order of the call.
        var a = new SyncField(5, "aaaa", 1L);
        var b = new SyncField(5, "bbbb", 2L);

        Assert.True(b.Beats(a));
        Assert.False(a.Beats(b));
    }

    [Fact]
    public void AClearDropsOnlyFieldsOlderThanItsMark()
    {
        var state = StateWith(("/old", 100, "aaaa", 1), ("/new", 300, "aaaa", 1));
        // "/old" at stamp 100 is below the mark 200 and goes; "/new" at 300 stays. The item itself
        // vanishes once its only field is dropped.
        state.ClearBefore = 200;

        state.ApplyClear();

        Assert.Equal(["/new"], state.Items.Keys);
    }

    [Fact]
    public void LegacyResumeIsImportedBackDatedIntoTheDeviceSlot()
    {
        var acct = new ProgressStore.Account("k", "f");
        var settings = new Dictionary<string, string>
        {
            ["player.resume:/v/film.mkv/"] = "120\x1f" + "1\x1f" + "off-id\x1f" + "3600",
            ["player.resume:/v/short.mkv"] = "5\x1f\x1f\x1f" + "3600",
        };

        LegacyProgressImport.Import(acct, "aaaa", settings, "off-id");

        // The trailing slash in the settings key is gone from the item key.
        var pos = acct.State.Items["/v/film.mkv"].Fields["pos"];
        // The stored 120 and 3600 come back as 120_000 and 3_600_000, so seconds are scaled to
        // milliseconds.
        Assert.Equal(("aaaa", 120_000L, 3_600_000L), (pos.Device, ((JsonObject)pos.Value!).GetLong("ms"), ((JsonObject)pos.Value!).GetLong("dur")));
        // Microsecond stamp: the imported field must be older than 29 days before now, so any
        // current edit beats it.
        Assert.True(pos.Stamp < ProgressStore.NowMs() * 1000 - 29L * 24 * 3600 * 1_000_000);
        // The short entry still gets an item, but no "pos" field.
        Assert.Empty(acct.State.Items["/v/short.mkv"].Fields);
        // The entry's id matched the "off-id" passed to Import, and the test expects that to
        // become a local "wtracks" value of "off".
        Assert.Equal("off", ((JsonObject)acct.Local["/v/film.mkv"]["wtracks"]!).GetString("s"));
    }
}
