/*
 * Checks the name rules for files found beside media: how widely each auto-load level matches
 * subtitles, the language taken from a name's last tag, the title shown for a subtitle, and which
 * picture is chosen as album art.
 */
using FenleNo.Core.Media;
using Xunit;

namespace FenleNo.Tests.Player;

public class SiblingSubtitlesTests
{
    /// <summary>
    /// Off matches nothing, and Exact needs the whole base name followed by a dot, ignoring case;
    /// "1080p2" and the shortened "Movie.2020" fail it. Fuzzy accepts the shortened name, and only
    /// All takes an unrelated name. A video extension never matches.
    /// </summary>
    [Theory]
    [InlineData("Movie.2020.1080p.srt", SubtitleAutoLoad.Exact, true)]
    [InlineData("movie.2020.1080p.chs.ass", SubtitleAutoLoad.Exact, true)]
    [InlineData("Movie.2020.1080p2.srt", SubtitleAutoLoad.Exact, false)]
    [InlineData("Movie.2020.1080p.srt", SubtitleAutoLoad.Off, false)]
    [InlineData("Movie.2020.1080p.mkv", SubtitleAutoLoad.All, false)]
    [InlineData("Movie.2020.eng.srt", SubtitleAutoLoad.Exact, false)]
    [InlineData("Movie.2020.eng.srt", SubtitleAutoLoad.Fuzzy, true)]
    [InlineData("Other Film.srt", SubtitleAutoLoad.Fuzzy, false)]
    [InlineData("Other Film.srt", SubtitleAutoLoad.All, true)]
    public void LoadRuleWidensByLevel(string subtitle, SubtitleAutoLoad rule, bool expected) =>
        Assert.Equal(expected, SiblingSubtitles.Matches("Movie.2020.1080p", subtitle, rule));

    /// <summary>
    /// "chs" and "简体" both map to zh-Hans, "eng" stays as it is, and no tag or an unknown word
    /// gives null.
    /// </summary>
    [Theory]
    [InlineData("Movie.chs.ass", "zh-Hans")]
    [InlineData("Movie.简体.srt", "zh-Hans")]
    [InlineData("Movie.eng.srt", "eng")]
    [InlineData("Movie.srt", null)]
    [InlineData("Movie.final.srt", null)]
    public void LanguageComesFromTheLastTag(string subtitle, string? expected) =>
        Assert.Equal(expected, SiblingSubtitles.LanguageOf("Movie", subtitle));

    [Fact]
    public void TitleIsWhatTheNameAddsToTheVideo()
    {
        // Describe removes the base name and its dot, and keeps the whole name when the video's
        // name is absent.
        Assert.Equal("chs.ass", SiblingSubtitles.Describe("Movie", "Movie.chs.ass"));
        Assert.Equal("Other.srt", SiblingSubtitles.Describe("Movie", "Other.srt"));
    }
}

public class SiblingArtworkTests
{
    /// <summary>
    /// cover.png beats back.jpg and Folder.JPG, and a picture named after the track beats
    /// cover.jpg; cover.txt is no picture, so the last case finds nothing.
    /// </summary>
    [Theory]
    [InlineData(new[] { "back.jpg", "Folder.JPG", "cover.png" }, "01 Intro.flac", "cover.png")]
    [InlineData(new[] { "cover.jpg", "01 Intro.png" }, "01 Intro.flac", "01 Intro.png")]
    [InlineData(new[] { "scan1.jpg", "cover.txt" }, "01 Intro.flac", null)]
    public void ConventionalNameWinsByRank(string[] names, string audio, string? expected) =>
        Assert.Equal(expected, SiblingArtwork.Best(names, audio));
}
