/*
 * Checks which subtitle track is chosen by default. Pick returns an index into the tracks or null
 * for none, and reads each track's properties through the selectors passed to
 * SubtitleDefaultPicker.
 */
using FenleNo.Core.Media;
using Xunit;

namespace FenleNo.Tests.Player;

public class SubtitleTrackChoiceTests
{
    private sealed record Track(bool External, bool Default, string? Lang, string? Title);

    private static int? Pick(DefaultSubtitleChoice choice, params Track[] tracks) =>
        SubtitleDefaultPicker.Pick(tracks, choice, t => t.External, t => t.Default, t => t.Lang, t => t.Title);

    /// <summary>
    /// Index 1 is the external track, chosen even though track 0 carries the default flag.
    /// </summary>
    [Fact]
    public void FirstTrackPrefersASidecar() =>
        Assert.Equal(1, Pick(DefaultSubtitleChoice.FirstTrack,
            new Track(false, true, "en", null), new Track(true, false, null, null)));

    [Fact]
    public void DefaultFlagWithoutAFlaggedTrackTurnsSubtitlesOff() =>
        Assert.Null(Pick(DefaultSubtitleChoice.DefaultFlag, new Track(false, false, "en", null)));

    /// <summary>
    /// The tracks are zh-CN, chs (external) and zh-TW. zh-Hant matches only zh-TW at index 2, while
    /// zh-Hans and plain zh both take the sidecar at index 1 ahead of zh-CN, and ja finds nothing.
    /// </summary>
    [Theory]
    [InlineData("zh-Hant", 2)]
    [InlineData("zh-Hans", 1)]
    [InlineData("zh", 1)]
    [InlineData("ja", null)]
    public void LanguageMatchesByTagAndScriptSidecarsFirst(string wanted, int? expected) =>
        Assert.Equal(expected, Pick(DefaultSubtitleChoice.Language(wanted),
            new Track(false, false, "zh-CN", null), new Track(true, false, "chs", null), new Track(false, false, "zh-TW", null)));

    [Fact]
    public void TitleNamesTheLanguageWhenNoTagDoes() =>
        Assert.Equal(1, Pick(DefaultSubtitleChoice.Language("zh-Hant"),
            new Track(false, false, "und", "English"), new Track(false, false, null, "繁體中文")));

    [Fact]
    public void GarbageTagsMatchNothing() =>
        Assert.False(SubtitleLanguageTag.Matches("--", "en"));
}
