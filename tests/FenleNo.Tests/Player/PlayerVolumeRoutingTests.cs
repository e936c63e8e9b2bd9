using FenleNo.Core.Media.Audio;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Player;

public class PlayerVolumeRoutingTests
{
    // A picture keeps its volume in mpv; audio follows the setting (DAC: mpv held at full
    // scale); native output with the app's own volume can't be turned at all.
    [Theory]
    [InlineData(true, VolumeControlMode.Dac, true, VolumeRouting.Software, 0.4)]
    [InlineData(false, VolumeControlMode.App, true, VolumeRouting.Software, 0.4)]
    [InlineData(false, VolumeControlMode.Dac, true, VolumeRouting.Hardware, 1.0)]
    [InlineData(false, VolumeControlMode.App, false, VolumeRouting.DisabledBitPerfect, null)]
    public void Routing_decides_what_mpv_is_given(bool picture, VolumeControlMode mode, bool softwarePath,
        VolumeRouting expected, double? mpvVolume)
    {
        AudioSettings.Initialize(new SettingsStore());
        var saved = AudioSettings.VolumeControlMode;
        AudioSettings.VolumeControlMode = mode;
        try
        {
            double? applied = null;
            var controller = new PlayerVolumeController(level => applied = level) { SoftwarePathAvailable = softwarePath };
            controller.ApplyOnLoad(picture);
            applied = null;

            controller.Set(0.4, saveSoftware: false);

            Assert.Equal(expected, controller.Routing);
            Assert.Equal(mpvVolume, applied);
        }
        finally
        {
            AudioSettings.VolumeControlMode = saved;
        }
    }
}
