/*
 * Checks that playback, Blu-ray, gallery and audio preferences persist. Each static preference
 * class is initialized with a new SettingsStore and given values. A second new SettingsStore is
 * then handed in, and the values are read back through it. Because the classes are static, each
 * test snapshots the current values first and puts them back in finally. That restore writes
 * through whichever store was initialized last.
 */
using FenleNo.Core.Media;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Settings;

/// <summary>
/// The Settings page's playback, gallery and audio choices go (through SettingsViewModel and
/// AudioSettingsViewModel) into these preference classes; handed a store as start-up does, what
/// they write is read back through a new store. The values are put back after each test.
/// </summary>
public class PreferenceTests
{
    [Fact]
    public void PlaybackAndGalleryChoicesAreReadBackThroughANewStore()
    {
        // Initialize runs before the snapshot, so the values saved for restoring are read through
        // this store.
        Use(new SettingsStore());
        var (hw, autoLoad, delay, subtitle, bluray, previews) = (PlayerPreferences.HardwareDecoding,
            PlayerPreferences.SubtitleAutoLoad, PlayerPreferences.GlobalAudioDelayMs, PlayerPreferences.DefaultSubtitle,
            BlurayPlaySettings.PlayMode, GallerySettings.PreviewCacheMaxBytes);
        try
        {
            // Inverting the current value makes sure the setting changes, whatever was stored
            // before.
            PlayerPreferences.HardwareDecoding = !hw;
            PlayerPreferences.SubtitleAutoLoad = SubtitleAutoLoad.All;
            PlayerPreferences.GlobalAudioDelayMs = 120;
            PlayerPreferences.DefaultSubtitle = DefaultSubtitleChoice.Language("ja");
            BlurayPlaySettings.PlayMode = BlurayPlayMode.Movie;
            GallerySettings.PreviewCacheMaxBytes = GallerySettings.CacheSizeOptions[3];

            // A fresh store does the read-back. The asserts pass only if the first store's writes
            // landed where a new store finds them.
            Use(new SettingsStore());
            Assert.Equal(!hw, PlayerPreferences.HardwareDecoding);
            Assert.Equal(SubtitleAutoLoad.All, PlayerPreferences.SubtitleAutoLoad);
            Assert.Equal(120, PlayerPreferences.GlobalAudioDelayMs);
            // The default subtitle choice is compared through its LanguageCode.
            Assert.Equal("ja", PlayerPreferences.DefaultSubtitle.LanguageCode);
            Assert.Equal(BlurayPlayMode.Movie, BlurayPlaySettings.PlayMode);
            Assert.Equal(GallerySettings.CacheSizeOptions[3], GallerySettings.PreviewCacheMaxBytes);
        }
        finally
        {
            (PlayerPreferences.HardwareDecoding, PlayerPreferences.SubtitleAutoLoad, PlayerPreferences.GlobalAudioDelayMs,
                PlayerPreferences.DefaultSubtitle, BlurayPlaySettings.PlayMode, GallerySettings.PreviewCacheMaxBytes)
                = (hw, autoLoad, delay, subtitle, bluray, previews);
        }

        // Initializes the three classes this test touches with one store. It is used both for the
        // setup and for the read-back.
        static void Use(SettingsStore store)
        {
            PlayerPreferences.Initialize(store);
            BlurayPlaySettings.Initialize(store);
            GallerySettings.Initialize(store);
        }
    }

    [Fact]
    public void AudioChoicesAreReadBackThroughANewStore()
    {
        // AudioSettings is initialized on its own, since the first test's Use does not touch it.
        AudioSettings.Initialize(new SettingsStore());
        var (device, exclusive, dsd, rate, passthrough) = (AudioSettings.OutputDeviceId, AudioSettings.ExclusiveMode,
            AudioSettings.DsdOutputMode, AudioSettings.TargetSampleRate, AudioSettings.PassthroughMode);
        try
        {
            AudioSettings.OutputDeviceId = "usb-dac";
            AudioSettings.ExclusiveMode = !exclusive;
            AudioSettings.DsdOutputMode = DsdOutputMode.Dop;
            // SetDopVersion keys the version by a device id, separately from OutputDeviceId.
            AudioSettings.SetDopVersion("usb-dac", DopVersion.V1_0);
            AudioSettings.TargetSampleRate = 96000;
            AudioSettings.PassthroughMode = PassthroughMode.Off;

            // Re-initializing from a new store means every value below is read back from storage.
            AudioSettings.Initialize(new SettingsStore());
            Assert.Equal("usb-dac", AudioSettings.OutputDeviceId);
            Assert.Equal(!exclusive, AudioSettings.ExclusiveMode);
            Assert.Equal(DsdOutputMode.Dop, AudioSettings.DsdOutputMode);
            // The DoP version is the device's own: another device keeps the default.
            Assert.Equal(DopVersion.V1_0, AudioSettings.GetDopVersion("usb-dac"));
            Assert.Equal(DopVersion.V1_1, AudioSettings.GetDopVersion("hdmi"));
            Assert.Equal(96000, AudioSettings.TargetSampleRate);
            Assert.Equal(PassthroughMode.Off, AudioSettings.PassthroughMode);
        }
        finally
        {
            (AudioSettings.OutputDeviceId, AudioSettings.ExclusiveMode, AudioSettings.DsdOutputMode,
                AudioSettings.TargetSampleRate, AudioSettings.PassthroughMode) = (device, exclusive, dsd, rate, passthrough);
        }
    }
}
