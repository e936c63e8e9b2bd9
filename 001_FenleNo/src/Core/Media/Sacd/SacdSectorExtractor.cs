namespace FenleNo.Core.Media.Sacd;

/// <summary>
/// Pulls the DSD audio out of SACD audio sectors. Each sector opens with a header byte
/// (packet count in bits 7-5, frame-info count in bits 4-2, DST flag in bit 0), then two bytes
/// per packet (frame start, data type in bits 5-3, 11-bit length), then the frame infos
/// (3 bytes each, 4 with DST), then the packets. Plain DSD audio packets hold channel-interleaved
/// MSB-first bytes; the channel phase carries over from sector to sector and call to call, so
/// only whole frames are returned and the rest is kept for the next call.
/// </summary>
public sealed class SacdSectorExtractor(int channels) : IDisposable
{
    private const int DataTypeAudio = 2;

    private readonly List<byte> _carry = [];

    public int Channels { get; } = channels;
    public long DstSectorsSeen { get; private set; }
    public long RawSectorsSeen { get; private set; }
    public bool SawCompressedAudio => DstSectorsSeen > 0;
    public long FramesDecoded { get; private set; }
    public long FramesFailed { get; private set; }
    public string LastDecodeError { get; private set; } = "";

    /// <summary>True once DST audio arrived and no decoder could take it.</summary>
    public bool DecoderUnavailable { get; private set; }

    /// <summary>Extracts whole sample frames from a run of 2048-byte sectors.</summary>
    public byte[] Extract(ReadOnlySpan<byte> sectors)
    {
        for (var at = 0; at + SacdImage.SectorSize <= sectors.Length; at += SacdImage.SectorSize)
            ExtractSector(sectors.Slice(at, SacdImage.SectorSize));

        var whole = _carry.Count / Channels * Channels;
        var output = _carry.GetRange(0, whole).ToArray();
        _carry.RemoveRange(0, whole);
        return output;
    }

    private void ExtractSector(ReadOnlySpan<byte> sector)
    {
        var head = sector[0];
        var packets = head >> 5;
        var frameInfos = (head >> 2) & 7;
        var dst = (head & 1) != 0;
        var pos = 1 + 2 * packets + frameInfos * (dst ? 4 : 3);
        if (dst)
        {
            DstSectorsSeen++;
            // Compressed frames need the DST decoder; without one nothing here is audio.
            if (!DstDecoder.IsAvailable) DecoderUnavailable = true;
            else
            {
                FramesFailed += frameInfos;
                LastDecodeError = "DST frames are not decoded by this build";
            }
            return;
        }

        RawSectorsSeen++;
        for (var p = 0; p < packets; p++)
        {
            var info = sector.Slice(1 + 2 * p, 2);
            var type = (info[0] >> 3) & 7;
            var length = ((info[0] & 7) << 8) | info[1];
            if (pos + length > sector.Length) return;
            if (type == DataTypeAudio)
                foreach (var b in sector.Slice(pos, length)) _carry.Add(b);
            pos += length;
        }
    }

    public void Dispose() => _carry.Clear();
}
