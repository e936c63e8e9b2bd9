using System.Buffers.Binary;

namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// A DSF file (Sony's DSD Stream File) read as sample-interleaved MSB-first DSD bytes.
/// Layout: "DSD " chunk (28 bytes), "fmt " chunk (52 bytes), "data" chunk whose payload holds,
/// per block group, one block of each channel in turn.
/// </summary>
public sealed class DsfDsdSource : IDsdSource
{
    private readonly Stream _stream;
    private readonly bool _ownsStream;
    private readonly long _dataStart;
    private readonly int _blockSize;
    private readonly bool _lsbFirst;
    private readonly long _bytesPerChannel;
    private byte[] _group = [];
    private int _groupAt;
    private long _position; // interleaved DSD bytes delivered

    private DsfDsdSource(Stream stream, bool ownsStream, int channels, DsdRate rate, long dataStart,
                         int blockSize, bool lsbFirst, long bytesPerChannel)
    {
        _stream = stream;
        _ownsStream = ownsStream;
        Channels = channels;
        Rate = rate;
        _dataStart = dataStart;
        _blockSize = blockSize;
        _lsbFirst = lsbFirst;
        _bytesPerChannel = bytesPerChannel;
    }

    public int Channels { get; }
    public DsdRate Rate { get; }
    public long TotalDsdBytes => _bytesPerChannel * Channels;

    /// <summary>Parses the headers; null when the stream is not a DSF this reader can play.</summary>
    public static DsfDsdSource? TryOpen(Stream stream, bool ownsStream)
    {
        try
        {
            // A forward-only stream (an SACD area served as DSF) is read from where it stands.
            if (stream.CanSeek) stream.Position = 0;
            Span<byte> head = stackalloc byte[92];
            stream.ReadExactly(head);
            if (!head[..4].SequenceEqual("DSD "u8) || !head[28..32].SequenceEqual("fmt "u8)) return Fail();
            var fmtSize = BinaryPrimitives.ReadInt64LittleEndian(head[32..]);
            var fmt = head[28..];
            var channels = BinaryPrimitives.ReadInt32LittleEndian(fmt[24..]);
            var rateHz = BinaryPrimitives.ReadInt32LittleEndian(fmt[28..]);
            var bits = BinaryPrimitives.ReadInt32LittleEndian(fmt[32..]);
            var samples = BinaryPrimitives.ReadInt64LittleEndian(fmt[36..]);
            var blockSize = BinaryPrimitives.ReadInt32LittleEndian(fmt[44..]);
            if (channels is < 1 or > 6 || blockSize <= 0 || bits is not (1 or 8)) return Fail();
            if (DsdFormat.FromBitRate(rateHz) is not { } rate) return Fail();

            // The data chunk follows fmt: 4-byte id and 8-byte size, then the payload. With the
            // usual 52-byte fmt chunk its header is the last 12 bytes already read.
            var dataAt = 28 + fmtSize;
            Span<byte> data = stackalloc byte[12];
            if (fmtSize == 52) head[80..].CopyTo(data);
            else
            {
                stream.Position = dataAt;
                stream.ReadExactly(data);
            }
            if (!data[..4].SequenceEqual("data"u8)) return Fail();
            return new DsfDsdSource(stream, ownsStream, channels, rate, dataAt + 12, blockSize, bits == 1, samples / 8);
        }
        catch (Exception ex) when (ex is IOException or EndOfStreamException or NotSupportedException)
        {
            return Fail();
        }

        DsfDsdSource? Fail()
        {
            if (ownsStream) stream.Dispose();
            return null;
        }
    }

    public int Read(Span<byte> destination)
    {
        var remaining = TotalDsdBytes - _position;
        var want = (int)Math.Min(destination.Length, remaining);
        var done = 0;
        while (done < want)
        {
            if (_groupAt >= _group.Length && !LoadGroup()) break;
            var n = Math.Min(want - done, _group.Length - _groupAt);
            _group.AsSpan(_groupAt, n).CopyTo(destination[done..]);
            _groupAt += n;
            done += n;
        }
        _position += done;
        return done;
    }

    private bool LoadGroup()
    {
        var groupBytes = _blockSize * Channels;
        var raw = new byte[groupBytes];
        var got = 0;
        while (got < groupBytes)
        {
            var n = _stream.Read(raw, got, groupBytes - got);
            if (n <= 0) break;
            got += n;
        }
        if (got < groupBytes) return false;
        _group = DsdByteNormalizer.PrepareForDac(raw, Channels, _blockSize, _lsbFirst);
        _groupAt = 0;
        return true;
    }

    public long SeekDsdBytes(long offset)
    {
        // Lands on a whole frame (one byte of every channel), within the payload.
        offset = Math.Clamp(offset / Channels * Channels, 0, TotalDsdBytes);
        // A forward-only stream stays where it is, except at the start where nothing is to move.
        if (!_stream.CanSeek)
            return offset == _position ? _position : throw new NotSupportedException("the DSD stream cannot seek");
        var groupBytes = (long)_blockSize * Channels;
        var group = offset / groupBytes;
        _stream.Position = _dataStart + group * groupBytes;
        _group = [];
        _groupAt = 0;
        _position = group * groupBytes;
        if (offset > _position && LoadGroup())
        {
            _groupAt = (int)(offset - _position);
            _position = offset;
        }
        return _position;
    }

    public void Dispose()
    {
        if (_ownsStream) _stream.Dispose();
    }
}
