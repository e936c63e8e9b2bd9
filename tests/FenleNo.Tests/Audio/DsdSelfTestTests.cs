/*
 * Runs each diagnostic that the command-line probes print and looks in its text report for the
 * lines that mark success or a specific failure. The SACD and DoP probes work on temp files built
 * by SacdTests.BuildImage and DsdTests.BuildDsf, deleted in finally blocks. The ASIO and
 * audio-device probes are expected to find nothing to report on.
 */
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;
using Xunit;

namespace FenleNo.Tests.Audio;

/// <summary>The command-line modes --dsd-selftest, --sacd-probe, --dop-probe, --asio-probe and --audio-devices, through the methods Program calls.</summary>
public class DsdSelfTestTests
{
    [Fact]
    public void ConversionChecksPass()
    {
        var (report, passed) = DsdSelfTest.RunConversionChecks();
        Assert.True(passed, report);
        Assert.DoesNotContain("[FAIL]", report);
    }

    [Fact]
    public void SacdProbeReportsTheAreaTracksAndAudio()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, SacdTests.BuildImage());
            var report = DsdSelfTest.ProbeSacd(path);

            Assert.Contains("Album: Test Album / Test Artist", report);
            Assert.Contains("tracks       : 2", report);
            Assert.Contains("16 raw", report);
            Assert.Contains("verdict      : PLAYABLE", report);
            Assert.Contains("dsf header   : \"DSD \" 2ch 2822400 Hz bps=8", report);
            Assert.Contains("carries signal", report);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void SacdProbeOfATruncatedImageReportsTheFailure()
    {
        var path = Path.GetTempFileName();
        try
        {
            // Cutting the image to 500 sectors of 2048 bytes drops the master TOC at sector 510,
            // so opening fails and names that sector.
            File.WriteAllBytes(path, SacdTests.BuildImage()[..(500 * 2048)]);
            Assert.Contains("Could not open: the image ends before sector 510", DsdSelfTest.ProbeSacd(path));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void DopProbeServesTheDsfAsDopWords()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, DsdTests.BuildDsf(2).ToArray());
            // The engine's half of the probe needs libmpv; the stream it is handed is the DoP one.
            Assert.StartsWith("Opening " + DopProtocol.BuildUrl(path, 24), DsdSelfTest.ProbeDop(path, 24));

            // Opening the same DoP URL directly reads the stream: 68 header bytes, whose 16-bit
            // field at offset 34 must be the requested 24 bits, then 12 bytes of audio.
            using var dop = DopProtocol.Open(DopProtocol.BuildUrl(path, 24))!;
            var head = new byte[68 + 12];
            dop.ReadExactly(head);
            Assert.Equal(24, BitConverter.ToUInt16(head, 34));
            // With 3-byte little-endian stereo words starting at byte 68, bytes 70, 73 and 76 are
            // the top bytes of the first three words, where the markers sit: 0x05 for both
            // channels of the first frame, 0xFA for the next frame.
            Assert.Equal(new byte[] { 0x05, 0x05, 0xFA }, new[] { head[70], head[73], head[76] });
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void AsioProbeWithoutRegisteredDriversSaysSo()
    {
        // Off Windows there is no registry, so the probe takes its "nothing registered" branch.
        var report = AsioProbe.Run();
        Assert.Contains("No ASIO drivers are registered", report);
        Assert.Contains("is delivered as DoP", report);
    }

    [Fact]
    public void AudioDeviceProbeWithoutDevicesRoutesDsdToPcm()
    {
        var report = DsdSelfTest.ProbeAudioDevices();
        Assert.Contains("Output devices: 0", report);
        Assert.Contains("Active device: none", report);
        Assert.Contains("no output device to ask", report);
    }
}
