/*
 * Covers the sidecar subtitle cache. A finished cached translation replays through
 * LiveTranslationOrchestrator into the sink and into an SRT beside the video. Load refuses a cache
 * saved under another token, and PeekSettings reads the languages and source back out of the
 * token.
 */
using FenleNo.Core.Media.Live;
using Xunit;

namespace FenleNo.Tests.Player;

public class LiveSidecarTests
{
    private sealed class RecordingSink : ILiveCueSink
    {
        public List<SubtitleCue> Shown { get; } = [];
        public void BeginGeneratedSubtitles(IReadOnlyList<SubtitleCue> existing, bool dualLanguage) => Shown.AddRange(existing);
        public void AppendGeneratedCue(SubtitleCue cue) => Shown.Add(cue);
        public void EndGeneratedSubtitles() { }
    }

    /// <summary>
    /// The default token matches the one Cache saves. The request asks for 0.4 s of latency
    /// compensation under the cache's timing key and writes the sidecar into the given folder.
    /// </summary>
    private static LiveTranslationRequest Request(string key, string folder, string token = "60|1|src=ja|dst=en|v1|fmt=srt|dual=False|audio:1") => new()
    {
        TargetLanguage = "en",
        SourceUrl = Path.Combine(folder, "Film.mkv"),
        BaseName = "Film",
        CacheKey = key,
        ValidationToken = token,
        LocalFolder = folder,
        WriteSidecarToSourceFolder = true,
        Duration = 60,
        AsrTimingKey = "ondevice:whisper:base",
        AsrCueLatencyCompensation = 0.4,
    };

    private static void Cache(string key, bool complete) => SidecarSubtitleStore.Save(key, new SidecarSubtitleStore.CacheEntry
    {
        Token = "60|1|src=ja|dst=en|v1|fmt=srt|dual=False|audio:1",
        Cues = [new SubtitleCue(1.5, 3.25, "Hello there", ""), new SubtitleCue(4, 5, "Bye", "")],
        Covered = [[0, 60]],
        Complete = complete,
        TimingKey = "ondevice:whisper:base",
        TimingOffset = 0.2,
    });

    [Fact]
    public async Task A_cached_caption_replays_and_is_saved_next_to_the_video()
    {
        // A fresh key per test keeps entries apart, and each test ends by clearing its entry.
        var key = "/Movies/" + Guid.NewGuid().ToString("N") + ".mkv";
        var folder = Directory.CreateTempSubdirectory().FullName;
        Cache(key, complete: true);
        var sink = new RecordingSink();
        // The delegates return fixed values or finished tasks and do no work of their own.
        using var orchestrator = new LiveTranslationOrchestrator(null, sink, () => 0, () => 60,
            (_, _, _, _) => Task.CompletedTask, (_, _, _) => Task.FromResult<byte[]?>(null));

        orchestrator.Start(Request(key, folder));
        // Polls up to 100 times at 20 ms, about 2 s, for completion.
        for (int i = 0; i < 100 && !orchestrator.IsComplete; i++) await Task.Delay(20);

        Assert.True(orchestrator.IsComplete);
        // Both cached cues reach the sink. The sidecar is named from BaseName and TargetLanguage
        // as Film.en.srt, with 1.5 s written as 00:00:01,300 and 5 s as 00:00:04,800.
        Assert.Equal(2, sink.Shown.Count);
        // Cached under a 0.2 s offset, replayed under 0.4 s: every cue 0.2 s earlier.
        Assert.Equal("1\n00:00:01,300 --> 00:00:03,050\nHello there\n\n2\n00:00:03,800 --> 00:00:04,800\nBye\n\n",
            File.ReadAllText(Path.Combine(folder, "Film.en.srt")));
        SidecarSubtitleStore.ClearCache(key, true);
    }

    [Fact]
    public void A_cache_made_with_other_options_is_not_used()
    {
        var key = "/Movies/" + Guid.NewGuid().ToString("N") + ".mkv";
        Cache(key, complete: true);
        // The token differs only in dst=fr, and that alone makes Load return null. The same token
        // with the same timing key loads.
        Assert.Null(SidecarSubtitleStore.Load(key, "60|1|src=ja|dst=fr|v1|fmt=srt|dual=False|audio:1", "ondevice:whisper:base", 0.4));
        Assert.NotNull(SidecarSubtitleStore.Load(key, "60|1|src=ja|dst=en|v1|fmt=srt|dual=False|audio:1", "ondevice:whisper:base", 0.4));
        SidecarSubtitleStore.ClearCache(key, true);
        Assert.False(SidecarSubtitleStore.HasCachedResult(key));
    }

    [Theory]
    [InlineData("audio:1", LiveSourceMode.Audio, -1L)]
    [InlineData("sub:3", LiveSourceMode.Subtitle, 3L)]
    [InlineData("extsub:Film.ja.srt", LiveSourceMode.Subtitle, -1L)]
    public void The_kept_options_come_back_from_the_token(string sourceKey, LiveSourceMode mode, long index)
    {
        var key = "/Movies/" + Guid.NewGuid().ToString("N") + ".mkv";
        SidecarSubtitleStore.Save(key, new SidecarSubtitleStore.CacheEntry
        {
            Token = "60|1|src=ja|dst=en|v1|fmt=srt|dual=False|" + sourceKey,
            Cues = [new SubtitleCue(1, 2, "x", "")],
        });

        // The last token field gives the mode and index: audio:1 gives Audio with -1, sub:3 gives
        // Subtitle with 3, and an extsub name gives Subtitle with -1.
        var kept = SidecarSubtitleStore.PeekSettings(key);

        Assert.Equal(new SidecarSubtitleStore.KeptSettings("ja", "en", mode, index, true), kept);
        SidecarSubtitleStore.ClearCache(key, true);
    }
}
