using System.Buffers.Binary;
using System.Text;

namespace FenleNo.Core.Media.Sacd;

/// <summary>
/// An SACD image (2048-byte sectors, Scarlet Book): the master TOC at LSN 510, master text at
/// 511, and per area a TOC ("TWOCHTOC"/"MULCHTOC") followed by its track lists.
/// </summary>
public sealed class SacdImage : IDisposable
{
    public const int SectorSize = 2048;
    private const uint MasterTocLsn = 510;

    private readonly Stream _stream;
    private readonly object _gate = new();

    private SacdImage(Stream stream)
    {
        _stream = stream;
        var master = ReadSector(MasterTocLsn);
        if (!master.AsSpan(0, 8).SequenceEqual("SACDMTOC"u8))
            throw new InvalidDataException("no SACD master TOC at sector 510");

        var text = ReadSectorOrNull(MasterTocLsn + 1);
        if (text is not null && text.AsSpan(0, 8).SequenceEqual("SACDText"u8))
        {
            AlbumTitle = TextAt(text, BinaryPrimitives.ReadUInt16BigEndian(text.AsSpan(16)));
            AlbumArtist = TextAt(text, BinaryPrimitives.ReadUInt16BigEndian(text.AsSpan(18)));
        }

        var areas = new List<SacdArea>();
        // area_1_toc_1_start (stereo) at 64, area_2_toc_1_start (multichannel) at 72,
        // area_1/2_toc_size at 84/86.
        for (var a = 0; a < 2; a++)
        {
            var start = BinaryPrimitives.ReadUInt32BigEndian(master.AsSpan(64 + 8 * a));
            var length = BinaryPrimitives.ReadUInt16BigEndian(master.AsSpan(84 + 2 * a));
            if (start == 0) continue;
            areas.Add(ReadArea(start, Math.Max((ushort)1, length), a == 0 ? SacdAreaKind.Stereo : SacdAreaKind.Multichannel));
        }
        Areas = areas;
    }

    public string? AlbumTitle { get; }
    public string? AlbumArtist { get; }
    public IReadOnlyList<SacdArea> Areas { get; }

    public static SacdImage Open(string path)
        => Open(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

    /// <summary>Reads the TOCs; the image owns the stream from here on.</summary>
    public static SacdImage Open(Stream stream)
    {
        try { return new SacdImage(stream); }
        catch { stream.Dispose(); throw; }
    }

    /// <summary>The multichannel or stereo area as asked, else the other one, else null.</summary>
    public SacdArea? SelectArea(bool multichannel)
    {
        var wanted = multichannel ? SacdAreaKind.Multichannel : SacdAreaKind.Stereo;
        return Areas.FirstOrDefault(a => a.Kind == wanted) ?? Areas.FirstOrDefault();
    }

    /// <summary>Reads whole sectors from <paramref name="lsn"/>; returns the bytes read (whole sectors).</summary>
    public int ReadSectors(uint lsn, Span<byte> destination)
    {
        lock (_gate)
        {
            _stream.Position = (long)lsn * SectorSize;
            var want = destination.Length / SectorSize * SectorSize;
            var got = 0;
            while (got < want)
            {
                var n = _stream.Read(destination[got..want]);
                if (n <= 0) break;
                got += n;
            }
            return got / SectorSize * SectorSize;
        }
    }

    private byte[] ReadSector(uint lsn)
        => ReadSectorOrNull(lsn) ?? throw new InvalidDataException($"the image ends before sector {lsn}");

    private byte[]? ReadSectorOrNull(uint lsn)
    {
        var buffer = new byte[SectorSize];
        return ReadSectors(lsn, buffer) == SectorSize ? buffer : null;
    }

    private SacdArea ReadArea(uint tocLsn, int tocLength, SacdAreaKind kind)
    {
        var toc = ReadSector(tocLsn);
        var id = kind == SacdAreaKind.Stereo ? "TWOCHTOC"u8 : "MULCHTOC"u8;
        if (!toc.AsSpan(0, 8).SequenceEqual(id))
            throw new InvalidDataException($"no {Encoding.ASCII.GetString(id)} at sector {tocLsn}");

        var frameFormat = toc[21] & 0x0F;
        var channels = toc[32];
        var total = Time(toc, 64);
        var trackOffset = toc[68];
        var trackCount = toc[69];
        var audioStart = BinaryPrimitives.ReadUInt32BigEndian(toc.AsSpan(72));
        var audioEnd = BinaryPrimitives.ReadUInt32BigEndian(toc.AsSpan(76));

        byte[]? list1 = null, list2 = null, text = null;
        for (var s = 1; s < tocLength; s++)
        {
            var sector = ReadSectorOrNull(tocLsn + (uint)s);
            if (sector is null) break;
            if (sector.AsSpan(0, 8).SequenceEqual("SACDTRL1"u8)) list1 = sector;
            else if (sector.AsSpan(0, 8).SequenceEqual("SACDTRL2"u8)) list2 = sector;
            else if (text is null && sector.AsSpan(0, 8).SequenceEqual("SACDTTxt"u8)) text = sector;
        }

        var tracks = new List<SacdTrack>();
        if (list1 is not null)
        {
            for (var t = 0; t < Math.Min((int)trackCount, 255); t++)
            {
                var startLsn = BinaryPrimitives.ReadUInt32BigEndian(list1.AsSpan(8 + 4 * t));
                var lengthLsn = BinaryPrimitives.ReadUInt32BigEndian(list1.AsSpan(8 + 1020 + 4 * t));
                var start = list2 is null ? TimeSpan.Zero : Time(list2, 8 + 4 * t);
                var duration = list2 is null ? TimeSpan.Zero : Time(list2, 8 + 1020 + 4 * t);
                tracks.Add(new SacdTrack(trackOffset + t + 1, startLsn, lengthLsn, start, duration, TrackTitle(text, t)));
            }
        }

        return new SacdArea
        {
            Kind = kind,
            Channels = channels,
            FrameFormat = frameFormat,
            AudioStartLsn = audioStart,
            AudioLengthLsn = audioEnd >= audioStart ? audioEnd - audioStart + 1 : 0,
            Duration = total,
            Tracks = tracks,
        };
    }

    /// <summary>
    /// A track's title from the first SACDTTxt sector: a position per track at 8 + 2 × track,
    /// pointing at an entry count, three reserved bytes, then entries of a type byte (1 = title),
    /// a separator byte and a NUL-terminated string.
    /// </summary>
    private static string? TrackTitle(byte[]? text, int track)
    {
        if (text is null || 10 + 2 * track > text.Length) return null;
        int pos = BinaryPrimitives.ReadUInt16BigEndian(text.AsSpan(8 + 2 * track));
        if (pos == 0 || pos + 4 > text.Length) return null;
        var entries = text[pos];
        var p = pos + 4;
        for (var e = 0; e < entries && p + 2 < text.Length; e++)
        {
            var type = text[p];
            p += 2;
            if (type == 1) return TextAt(text, p);
            while (p < text.Length && text[p] != 0) p++;
            while (p < text.Length && text[p] == 0) p++;
        }
        return null;
    }

    /// <summary>A Scarlet Book time code: minutes, seconds, frames of 1/75 s.</summary>
    private static TimeSpan Time(byte[] data, int at)
        => TimeSpan.FromSeconds(data[at] * 60 + data[at + 1] + data[at + 2] / 75.0);

    private static string? TextAt(byte[] sector, int offset)
    {
        if (offset <= 0 || offset >= sector.Length) return null;
        var end = Array.IndexOf(sector, (byte)0, offset);
        if (end < 0) end = sector.Length;
        var text = Encoding.Latin1.GetString(sector, offset, end - offset).Trim();
        return text.Length > 0 ? text : null;
    }

    public void Dispose() => _stream.Dispose();
}
