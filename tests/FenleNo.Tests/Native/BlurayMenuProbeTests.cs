using System.Buffers.Binary;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using Xunit;

namespace FenleNo.Tests.Native;

/// <summary>--bluray-probe with --menus through libbluray (Debian's libbluray2), as Program.Main calls it.</summary>
public class BlurayMenuProbeTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("bdmv-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// An HDMV disc: First Play runs movie object 0 (PlayPL 0), the top menu object 1 (PlayPL 1), title 1
    /// object 0; playlist 0 is ten minutes and playlist 1 half a minute of clip 00000, null packets.
    /// </summary>
    private static void WriteDisc(string root)
    {
        var bdmv = Path.Combine(root, "BDMV");
        foreach (var dir in new[] { "PLAYLIST", "CLIPINF", "STREAM" }) Directory.CreateDirectory(Path.Combine(bdmv, dir));

        // index.bdmv: header, 34-byte AppInfo at 40, the indexes at 78.
        byte[] Hdmv(int type, int playback, int obj) => [(byte)(type << 6), 0, 0, 0, (byte)(playback << 6), 0, (byte)(obj >> 8), (byte)obj, 0, 0, 0, 0];
        File.WriteAllBytes(Path.Combine(bdmv, "index.bdmv"),
            [.. "INDX0200"u8, .. Be(78), .. Be(0), .. new byte[24], .. Be(34), .. new byte[34],
             .. Be(38), .. Hdmv(1, 1, 0), .. Hdmv(1, 1, 1), 0, 1, .. Hdmv(1, 0, 0)]);

        // MovieObject.bdmv: two objects of one command each, PlayPL with an immediate playlist number.
        byte[] PlayPl(int playlist) => [0, 0, 0, 1, 0x22, 0x80, 0, 0, .. Be(playlist), .. Be(0)];
        File.WriteAllBytes(Path.Combine(bdmv, "MovieObject.bdmv"),
            [.. "MOBJ0200"u8, .. Be(0), .. new byte[28], .. Be(38), .. Be(0), 0, 2, .. PlayPl(0), .. PlayPl(1)]);

        // The clip: 64 aligned units of 32 source packets, each a null TS packet behind its 4-byte header.
        const int packets = 64 * 32;
        var stream = new byte[packets * 192];
        for (var p = 0; p < packets; p++)
        {
            var at = p * 192;
            stream.AsSpan(at + 4, 188).Fill(0xFF);
            stream[at + 4] = 0x47; stream[at + 5] = 0x1F; stream[at + 6] = 0xFF; stream[at + 7] = 0x10;
        }
        File.WriteAllBytes(Path.Combine(bdmv, "STREAM", "00000.m2ts"), stream);

        // 00000.clpi: ClipInfo at 40, then sequence, program, an EP map of one point (packet 0 at time 0),
        // which bd_tell_time walks without a check, and no clip marks.
        File.WriteAllBytes(Path.Combine(bdmv, "CLIPINF", "00000.clpi"),
            [.. "HDMV0200"u8, .. Be(190), .. Be(216), .. Be(230), .. Be(266), .. Be(0), .. new byte[12],
             .. Be(146), 0, 0, 1, 1, .. Be(0), .. Be(48_000_000), .. Be(packets), .. new byte[128], 0, 0,
             .. Be(22), 0, 1, .. Be(0), 1, 0, 0x10, 0x01, .. Be(0), .. Be(0), .. Be(45_000 * 600),
             .. Be(10), 0, 1, .. Be(0), 0x01, 0x00, 0, 0,
             .. Be(32), 0, 1, 0, 1, 0x10, 0x11, 0, 0x04, 0, 0x04, 0, 0x01, .. Be(14), .. Be(12), .. new byte[8], 0x80, 0, 0, 0,
             .. Be(0)]);

        // Two playlists of one play item (no streams) and one entry mark each.
        foreach (var (name, seconds) in new[] { ("00000", 600), ("00001", 30) })
        {
            File.WriteAllBytes(Path.Combine(bdmv, "PLAYLIST", name + ".mpls"),
                [.. "MPLS0200"u8, .. Be(58), .. Be(118), .. Be(0), .. new byte[20],
                 .. Be(14), 0, 1, 0, 0, .. new byte[8], 0, 0,
                 .. Be(56), 0, 0, 0, 1, 0, 0,
                 0, 48, .. "00000M2TS"u8, 0, 1, 0, .. Be(0), .. Be(45_000 * seconds), .. new byte[8], 0, 0, 0, 0,
                 0, 14, .. new byte[14],
                 .. Be(16), 0, 1, 0, 1, 0, 0, .. Be(0), 0xFF, 0xFF, .. Be(0)]);
        }
    }

    private static byte[] Be(int value)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(bytes, value);
        return bytes;
    }

    [Fact]
    public void MenusRunInProcessOnAnHdmvFolder()
    {
        WriteDisc(_root);

        var report = BlurayProbe.Run(_root, readSample: false, menuSeconds: 2, forceStream: false, inProcess: true);

        Assert.Contains("[ 0] playlist 00000  00:10:00    1 chapters   <- main", report);
        Assert.Contains("menus    : yes  (HDMV)", report);
        Assert.Contains("verdict   : navigation is running", report);
    }

    [Fact]
    public void A_translucent_menu_pixel_keeps_its_colour()
    {
        var compositor = new BlurayOverlayCompositor();
        uint[]? shown = null;
        compositor.FrameReady += frame => shown = frame.Pixels;
        compositor.Apply(new BlurayOverlayMessage(1, BlurayOverlayOp.Init, 0, 0, 1, 1, []));
        compositor.Apply(new BlurayOverlayMessage(1, BlurayOverlayOp.Draw, 0, 0, 1, 1, [0x80FF8040]));
        compositor.Apply(new BlurayOverlayMessage(1, BlurayOverlayOp.Flush, 0, 0, 0, 0, []));

        // Straight alpha, as the presenter expects: the colour is not scaled by the alpha here.
        Assert.Equal(0x80FF8040u, shown![0]);
    }
}
