/*
 * TranscriptCueSplitter.Split cuts a transcript into one cue per sentence. The cues touch end to
 * start and run from the given start to the given end, and the longer sentence gets the longer
 * time. Short text stays a single cue, even with zero-length timing.
 */
using FenleNo.Core.Media.Live;
using Xunit;

namespace FenleNo.Tests.Player;

public class LiveCueSplitTests
{
    [Fact]
    public void LongTranscriptIsSharedOutBySentenceAndWidth()
    {
        var cues = TranscriptCueSplitter.Split(
            "We should leave before the storm arrives. It is already late.", 10, 14, 32);

        Assert.Equal(["We should leave before the storm arrives.", "It is already late."], cues.Select(c => c.Text));
        Assert.Equal(10, cues[0].Start);
        Assert.Equal(cues[0].End, cues[1].Start);
        Assert.Equal(14, cues[^1].End);
        Assert.True(cues[0].End - cues[0].Start > cues[1].End - cues[1].Start);
    }

    [Theory]
    [InlineData("Short line.", 1.0, 2.5)]
    [InlineData("Zero-length timing.", 5.0, 5.0)]
    public void ShortTextStaysOneCue(string text, double start, double end) =>
        Assert.Equal([new TranscriptCueSplitter.Cue(text, start, end)], TranscriptCueSplitter.Split(text, start, end));

    /// <summary>
    /// Whitespace alone yields an empty list, not an empty cue.
    /// </summary>
    [Fact]
    public void BlankTranscriptGivesNoCue() =>
        Assert.Empty(TranscriptCueSplitter.Split("   ", 0, 4));
}
