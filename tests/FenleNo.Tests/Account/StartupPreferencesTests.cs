/*
 * Checks that preferences spread over several static settings classes survive a restart. A first
 * InitializePreferences binds them to a SettingsStore, and Set writes non-default values into it.
 * A second InitializePreferences with a fresh store must then read those same values back. The
 * finally block writes the defaults again, because these statics are shared by every test in the
 * process.
 */
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Account;

public class StartupPreferencesTests
{
    [Fact]
    public void WhatIsSetAfterStartUpIsReadBackAfterTheNextStartUp()
    {
        // Binding a store first is what makes the writes in Set land in it.
        App.InitializePreferences(new SettingsStore());
        Set(remember: false, previews: false, BlurayPlayMode.Movie, exclusive: true, recent: false);
        try
        {
            App.InitializePreferences(new SettingsStore());

            Assert.False(PlayerPreferences.RememberPlaybackPosition);
            Assert.False(GallerySettings.GenerateVideoPreviews);
            Assert.Equal(BlurayPlayMode.Movie, BlurayPlaySettings.PlayMode);
            Assert.True(AudioSettings.ExclusiveMode);
            Assert.False(RecentFilesPreferences.Enabled);
            Assert.False(NotificationPreferences.ShowTransferActivityBadge);
            Assert.Equal("gbk", TextPreferences.DefaultEncoding);
            // The media library's stores keep the first store they are handed (another test may have
            // started up first), so they are only checked to hold one.
            LibraryPrefsStore.Save(new LibraryViewPrefs { LastPage = 3 }, "startup", "library");
            Assert.Equal(3, LibraryPrefsStore.Load("startup", "library")?.LastPage);
        }
        finally
        {
            // The defaults back, for the tests that follow in this process.
            Set(remember: true, previews: true, BlurayPlayMode.Ask, exclusive: false, recent: true);
        }
    }

    private static void Set(bool remember, bool previews, BlurayPlayMode mode, bool exclusive, bool recent)
    {
        PlayerPreferences.RememberPlaybackPosition = remember;
        GallerySettings.GenerateVideoPreviews = previews;
        BlurayPlaySettings.PlayMode = mode;
        AudioSettings.ExclusiveMode = exclusive;
        RecentFilesPreferences.Enabled = recent;
        // The recent flag drives three settings at once: false hides the transfer badge and
        // selects "gbk", true shows the badge and selects "auto".
        NotificationPreferences.ShowTransferActivityBadge = recent;
        TextPreferences.DefaultEncoding = recent ? "auto" : "gbk";
    }
}
