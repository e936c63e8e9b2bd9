using FenleNo.Core.Media;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Player;

public class SideloadedSubtitlesTests
{
    // A subtitle the user added from the cloud is kept for the video through the settings the
    // start-up hands over, so a restart of the engine or a later open attaches and shows it again.
    [Fact]
    public void A_subtitle_added_to_a_video_is_kept_in_the_settings()
    {
        var video = "/films/" + Guid.NewGuid().ToString("N") + ".mkv";
        App.InitializePreferences(new SettingsStore());
        SideloadedSubtitles.Remember(video, "Film.en.srt", "/films/Film.en.srt", true);
        SideloadedSubtitles.NoteShowing(video, "Film.en.srt");

        App.InitializePreferences(new SettingsStore());

        var entry = Assert.Single(SideloadedSubtitles.For(video));
        Assert.Equal(("Film.en.srt", "/films/Film.en.srt", true), (entry.Name, entry.Path, entry.IsCloud));
        Assert.Equal("Film.en.srt", SideloadedSubtitles.Showing(video));
        SideloadedSubtitles.Forget(video);
        Assert.Empty(SideloadedSubtitles.For(video));
    }

    [Fact]
    public void A_showing_name_reported_in_other_letter_case_keeps_the_selection()
    {
        var video = "/films/" + Guid.NewGuid().ToString("N") + ".mkv";
        App.InitializePreferences(new SettingsStore());
        SideloadedSubtitles.Remember(video, "Film.en.srt", "/films/Film.en.srt", true);
        SideloadedSubtitles.NoteShowing(video, "film.EN.srt");

        Assert.Equal("Film.en.srt", SideloadedSubtitles.Showing(video));
    }
}
