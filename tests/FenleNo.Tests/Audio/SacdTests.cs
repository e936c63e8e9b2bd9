/*
 * Tests SacdImage parsing and sacd: playback against an image built in memory, filled byte by byte
 * at fixed offsets in 2048-byte sectors. DsdSelfTestTests reuses BuildImage for the SACD probe.
 * The audio sectors carry an alternating two-byte pattern, so a read through the DSD source can be
 * checked byte by byte.
 */
using System.Buffers.Binary;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Sacd;
using Xunit;

namespace FenleNo.Tests.Audio;

public class SacdTests
{
    private const int Sector = 2048;
    private const int AudioStart = 600, AudioSectors = 16, AudioPerSector = 2015;

    /// <summary>A stereo plain-DSD image: master TOC at 510, text at 511, area TOC at 540 with its track lists and track text, two 8-sector tracks.</summary>
    internal static byte[] BuildImage()
    {
        var img = new byte[(AudioStart + AudioSectors) * Sector];
        Span<byte> S(int lsn) => img.AsSpan(lsn * Sector, Sector);

        "SACDMTOC"u8.CopyTo(S(510));
        BinaryPrimitives.WriteUInt32BigEndian(S(510)[64..], 540);
        BinaryPrimitives.WriteUInt16BigEndian(S(510)[84..], 4);
        "SACDText"u8.CopyTo(S(511));
        BinaryPrimitives.WriteUInt16BigEndian(S(511)[16..], 64);
        BinaryPrimitives.WriteUInt16BigEndian(S(511)[18..], 96);
        "Test Album"u8.CopyTo(S(511)[64..]);
        "Test Artist"u8.CopyTo(S(511)[96..]);

        var toc = S(540);
        "TWOCHTOC"u8.CopyTo(toc);
        toc[21] = 2; toc[32] = 2;
        toc[64] = 0; toc[65] = 0; toc[66] = 12;
        toc[69] = 2;
        BinaryPrimitives.WriteUInt32BigEndian(toc[72..], AudioStart);
        BinaryPrimitives.WriteUInt32BigEndian(toc[76..], AudioStart + AudioSectors - 1);
        "SACDTTxt"u8.CopyTo(S(543));
        S(543)[11] = 64;
        S(543)[64] = 1; S(543)[68] = 1; S(543)[69] = 0x20;
        "Second"u8.CopyTo(S(543)[70..]);
        "SACDTRL1"u8.CopyTo(S(541));
        "SACDTRL2"u8.CopyTo(S(542));
        for (var t = 0; t < 2; t++)
        {
            // Track t starts at sector 600 + 8t and runs 8 sectors, so the second track starts at
            // 608, as the image test expects.
            BinaryPrimitives.WriteUInt32BigEndian(S(541)[(8 + 4 * t)..], (uint)(AudioStart + 8 * t));
            BinaryPrimitives.WriteUInt32BigEndian(S(541)[(8 + 1020 + 4 * t)..], 8);
            // The third byte of each entry holds the start in frames (0 and 6) and the length (6),
            // which the test reads as 6/75 s for track 2.
            S(542)[8 + 4 * t + 2] = (byte)(6 * t);
            S(542)[8 + 1020 + 4 * t + 2] = 6;
        }

        var at = 0;
        for (var s = 0; s < AudioSectors; s++)
        {
            var sec = S(AudioStart + s);
            sec[0] = 0x20;
            // Each audio sector opens with a three-byte header; the payload length 2015 is split
            // into its high bits in byte 1 (7) and its low byte in byte 2 (0xDF).
            sec[1] = 0x10 | (AudioPerSector >> 8);
            sec[2] = AudioPerSector & 0xFF;
            // The counter runs across sectors, so the alternation never restarts. Track 2 begins
            // after 8 × 2015 = 16120 bytes, an even count, so its first byte is 0x11.
            for (var i = 0; i < AudioPerSector; i++, at++) sec[3 + i] = (byte)(at % 2 == 0 ? 0x11 : 0x22);
        }
        return img;
    }

    [Fact]
    public void ImageReportsItsAreaAndTracks()
    {
        using var image = SacdImage.Open(new MemoryStream(BuildImage()));
        var area = Assert.Single(image.Areas);
        Assert.Equal(("Test Album", "Test Artist"), (image.AlbumTitle, image.AlbumArtist));
        Assert.Equal((SacdAreaKind.Stereo, 2, false), (area.Kind, area.Channels, area.IsCompressed));
        Assert.Equal(((uint)AudioStart, (uint)AudioSectors), (area.AudioStartLsn, area.AudioLengthLsn));
        Assert.Equal([1, 2], area.Tracks.Select(t => t.Index));
        Assert.Equal((uint)AudioStart + 8, area.Tracks[1].StartLsn);
        Assert.Equal(TimeSpan.FromSeconds(6 / 75.0), area.Tracks[1].Start);
        Assert.Equal((null, "Second"), (area.Tracks[0].Title, area.Tracks[1].Title));
        // The image holds only a stereo area, so asking for multichannel still selects it.
        Assert.Same(area, image.SelectArea(multichannel: true));
    }

    [Fact]
    public void TrackPlaysAsDsfThroughTheSacdUrl()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, BuildImage());
            using var source = DsdSourceOpener.Open(SacdProtocol.BuildUrl(path, multichannel: false, track: 2))!;
            Assert.Equal((2, DsdRate.Dsd64), (source.Channels, source.Rate));
            var dsd = new byte[64];
            Assert.Equal(64, source.Read(dsd));
            Assert.All(dsd.Where((_, i) => i % 2 == 0), b => Assert.Equal(0x11, b));
            Assert.All(dsd.Where((_, i) => i % 2 == 1), b => Assert.Equal(0x22, b));
        }
        finally { File.Delete(path); }
    }
}
