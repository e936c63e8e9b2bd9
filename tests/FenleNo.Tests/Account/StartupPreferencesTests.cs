using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Account;

public class StartupPreferencesTests
{
    [Fact]
    public void WhatIsSetAfterStartUpIsReadBackAfterTheNextStartUp()
    {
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
    }
}
