/*
 * Builds a small Matroska file in memory with silent audio and a UTF-8 text track, runs the live
 * translation orchestrator over it as a local video, and compares the SRT written beside it with
 * the expected text. The second test adds a separate subtitle file and checks that it is read
 * instead of the video's track. The orchestrator works in the background, so each test polls
 * IsComplete and Failure, then removes the store's cache entry and the temporary folder.
 */
using System.Text;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Media.Live.Producers;
using Xunit;

namespace FenleNo.Tests.Player;

/// <summary>
/// With "use the video's subtitles": the probe finds the text track, the orchestrator reads
/// every cue of it through libmpv (Debian's libmpv2) and writes the subtitle file beside a local video.
/// </summary>
public class LiveSubtitleTrackTests
{
    /// <summary>
    /// Throws away every generated cue, because these tests look only at the subtitle file the
    /// orchestrator writes.
    /// </summary>
    private sealed class NoSink : ILiveCueSink
    {
        public void BeginGeneratedSubtitles(IReadOnlyList<SubtitleCue> existing, bool dualLanguage) { }
        public void AppendGeneratedCue(SubtitleCue cue) { }
        public void EndGeneratedSubtitles() { }
    }

    [Fact]
    public async Task Every_cue_of_a_local_videos_text_track_is_saved_beside_it()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var video = Path.Combine(folder, "Film.mkv");
        // Cues two seconds apart: further than mpv reads a local file ahead by itself.
        File.WriteAllBytes(video, Matroska(5000, (1000, 1500, "Hello there"), (3000, 1000, "Good bye")));

        // The probe must find the text track the builder put in; its id then goes into the
        // request's track id, source key and validation token.
        var probe = MediaProbe.Inspect(video);
        Assert.NotNull(probe);
        Assert.True(probe.TextSubtitleTrackId > 0);
        // The sink and the delegates return fixed values or nothing, so the sidecar file is the
        // only output the test can observe.
        using var orchestrator = new LiveTranslationOrchestrator(null, new NoSink(), () => 0, () => probe.Duration,
            (_, _, _, _) => Task.CompletedTask, (_, _, _) => Task.FromResult<byte[]?>(null));
        orchestrator.Start(new LiveTranslationRequest
        {
            TargetLanguage = "en", SourceLanguageHint = "en", SourceUrl = video, BaseName = "Film",
            CacheKey = video, ValidationToken = "5|sub:" + probe.TextSubtitleTrackId, LocalFolder = folder,
            WriteSidecarToSourceFolder = true, Duration = probe.Duration, InputKind = LiveInputKind.TextSubtitle,
            SubtitleTrackId = probe.TextSubtitleTrackId, SourceKey = "sub:" + probe.TextSubtitleTrackId, ChunkedTranslation = true,
        });
        // Polls every 50 ms for at most 200 rounds, about ten seconds, and stops early once the
        // work completes or a failure is recorded.
        for (int i = 0; i < 200 && !orchestrator.IsComplete && orchestrator.Failure is null; i++) await Task.Delay(50);

        // Failure is the assertion message, so a run that did not complete reports why it stopped.
        Assert.True(orchestrator.IsComplete, orchestrator.Failure);
        // Each cue ends at its start plus its length: 1000 + 1500 gives 00:00:02,500 and 3000 +
        // 1000 gives 00:00:04,000, in a file named from BaseName and TargetLanguage.
        Assert.Equal("1\n00:00:01,000 --> 00:00:02,500\nHello there\n\n2\n00:00:03,000 --> 00:00:04,000\nGood bye\n\n",
            File.ReadAllText(Path.Combine(folder, "Film.en.srt")));
        SidecarSubtitleStore.ClearCache(video, true);
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task A_chosen_subtitle_file_is_read_rather_than_the_videos_own_track()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var video = Path.Combine(folder, "Film.mkv");
        File.WriteAllBytes(video, Matroska(5000, (1000, 1500, "Hello there")));
        var external = Path.Combine(folder, "Film.ja.srt");
        File.WriteAllText(external, "1\n00:00:01,000 --> 00:00:02,500\nOutside line\n\n");
        using var orchestrator = new LiveTranslationOrchestrator(null, new NoSink(), () => 0, () => 5,
            (_, _, _, _) => Task.CompletedTask, (_, _, _) => Task.FromResult<byte[]?>(null));
        orchestrator.Start(new LiveTranslationRequest
        {
            TargetLanguage = "en", SourceLanguageHint = "en", SourceUrl = video, BaseName = "Film",
            CacheKey = video, ValidationToken = "5|extsub:Film.ja.srt", LocalFolder = folder,
            WriteSidecarToSourceFolder = true, Duration = 5, InputKind = LiveInputKind.TextSubtitle,
            ExternalSubtitleUrl = external, SourceKey = "extsub:Film.ja.srt", ChunkedTranslation = true,
        });
        for (int i = 0; i < 200 && !orchestrator.IsComplete && orchestrator.Failure is null; i++) await Task.Delay(50);

        Assert.True(orchestrator.IsComplete, orchestrator.Failure);
        // The video's own track says Hello there, so finding Outside line in the output shows that
        // the chosen file was read instead.
        Assert.Equal("1\n00:00:01,000 --> 00:00:02,500\nOutside line\n\n", File.ReadAllText(Path.Combine(folder, "Film.en.srt")));
        SidecarSubtitleStore.ClearCache(video, true);
        Directory.Delete(folder, true);
    }

    /// <summary>A Matroska file of the given length (ms): 8 kHz PCM silence and a UTF-8 text track.</summary>
    private static byte[] Matroska(double durationMs, params (short At, int Length, string Text)[] cues)
    {
        // Writes one element: the id without its leading zero bytes, then the body length as eight
        // big-endian bytes led by 0x01, then the body; id 0x4282 gives 42 82, and a three-byte
        // body gives size 01 00 00 00 00 00 00 03.
        static byte[] E(int id, params byte[][] body)
        {
            var data = body.SelectMany(b => b).ToArray();
            var head = id > 0xFFFFFF ? new[] { (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id }
                : id > 0xFFFF ? new[] { (byte)(id >> 16), (byte)(id >> 8), (byte)id }
                : id > 0xFF ? new[] { (byte)(id >> 8), (byte)id } : new[] { (byte)id };
            var size = BitConverter.GetBytes((ulong)data.Length | 1UL << 56);
            Array.Reverse(size);
            return [.. head, .. size, .. data];
        }
        // Four big-endian bytes, so only the low 32 bits of v are written.
        static byte[] U(long v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
        static byte[] F(float v) { var b = BitConverter.GetBytes(v); Array.Reverse(b); return b; }
        static byte[] S(string v) => Encoding.UTF8.GetBytes(v);
        // The track number goes in one byte with its top bit set, and the time goes in two
        // big-endian bytes, so a cue can start no later than 32767 ms.
        static byte[] Block(byte track, short at, byte flags, byte[] data) => [(byte)(0x80 | track), (byte)(at >> 8), (byte)at, flags, .. data];

        // Half a second of silence at a time, and each cue in its place among them.
        var blocks = Enumerable.Range(0, (int)durationMs / 500).Select(i => (At: i * 500, Data: E(0xA3, Block(1, (short)(i * 500), 0x80, new byte[4000]))))
            .Concat(cues.Select(c => (At: (int)c.At, Data: E(0xA0, E(0xA1, Block(2, c.At, 0, S(c.Text))), E(0x9B, U(c.Length))))))
            .OrderBy(b => b.At).Select(b => b.Data);
        // The two track entries carry the numbers 1 and 2 next to their codec strings, which match
        // the track bytes Block writes for audio and text.
        return
        [
            .. E(0x1A45DFA3, E(0x4282, S("matroska")), E(0x4287, U(4)), E(0x4285, U(2))),
            .. E(0x18538067,
                E(0x1549A966, E(0x2AD7B1, U(1_000_000)), E(0x4489, F((float)durationMs)), E(0x4D80, S("t")), E(0x5741, S("t"))),
                E(0x1654AE6B,
                    E(0xAE, E(0xD7, U(1)), E(0x73C5, U(1)), E(0x83, U(2)), E(0x86, S("A_PCM/INT/LIT")),
                        E(0xE1, E(0xB5, F(8000)), E(0x9F, U(1)), E(0x6264, U(8)))),
                    E(0xAE, E(0xD7, U(2)), E(0x73C5, U(2)), E(0x83, U(0x11)), E(0x86, S("S_TEXT/UTF8")))),
                E(0x1F43B675, [E(0xE7, U(0)), .. blocks])),
        ];
    }
}
