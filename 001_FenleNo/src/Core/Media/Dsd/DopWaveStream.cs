/*
 * Serves a DSD source as a read-only, seekable WAVE file: a 68-byte header built once, followed by
 * DoP frames encoded on demand. Read copies header bytes first, then drains a pending buffer that
 * Produce refills with up to 8192 whole frames read from the source. Position, the pending buffer,
 * the source position and the encoder's marker phase must stay in step. Seek therefore drops the
 * pending buffer, puts the source on an even frame and resets the encoder to marker A. Disposing
 * the stream disposes the source.
 */
using System.Buffers.Binary;

namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// A DSD source presented as a seekable WAVE stream of DoP frames (WAVE_FORMAT_EXTENSIBLE PCM,
/// 24- or 32-bit). The audio always holds an even number of frames, so it ends on marker B and
/// whatever plays next starts in phase.
/// </summary>
public sealed class DopWaveStream : Stream
{
    /// <summary>
    /// The header is 12 bytes of RIFF header, 8 of fmt chunk header, a 40-byte fmt body and 8 of
    /// data chunk header.
    /// </summary>
    private const int HeaderSize = 68;

    private readonly IDsdSource _source;
    private readonly DopEncoder _encoder;
    private readonly int _wordBytes;
    private readonly byte[] _header;
    private readonly long _frames;
    private long _position;
    /// <summary>
    /// Encoded bytes not yet returned by Read; _pendingAt is the next unread index in it.
    /// </summary>
    private byte[] _pending = [];
    private int _pendingAt;

    public DopWaveStream(IDsdSource source, int containerBits)
    {
        _source = source;
        _encoder = new DopEncoder(source.Channels);
        // Any value other than 24 gives 32-bit words.
        _wordBytes = containerBits == 24 ? 3 : 4;
        SampleRate = DsdFormat.DopRate(source.Rate);
        // Each frame takes two DSD bytes per channel, rounded up, and one frame is then added if
        // the count is odd. For example, 10 stereo bytes make 5 per channel, then 3 frames, then
        // 4. Produce pads the shortfall with idle DSD.
        var frames = (source.TotalDsdBytes / source.Channels + 1) / 2;
        _frames = frames + (frames & 1);
        _header = BuildHeader();
    }

    public int SampleRate { get; }
    /// <summary>
    /// For example, stereo in 32-bit words makes 8-byte frames.
    /// </summary>
    private int FrameBytes => _wordBytes * _source.Channels;
    private long AudioBytes => _frames * FrameBytes;

    private byte[] BuildHeader()
    {
        var h = new byte[HeaderSize];
        var s = h.AsSpan();
        var channels = _source.Channels;
        "RIFF"u8.CopyTo(s);
        // The RIFF size is the file length minus 8, capped at uint.MaxValue for very long streams.
        // The data size below is capped the same way.
        BinaryPrimitives.WriteUInt32LittleEndian(s[4..], (uint)Math.Min(uint.MaxValue, HeaderSize - 8 + AudioBytes));
        "WAVE"u8.CopyTo(s[8..]);
        "fmt "u8.CopyTo(s[12..]);
        // The 40-byte fmt body is the 16 basic bytes, a 2-byte cbSize and the 22-byte extension.
        BinaryPrimitives.WriteUInt32LittleEndian(s[16..], 40);
        BinaryPrimitives.WriteUInt16LittleEndian(s[20..], 0xFFFE);            // WAVE_FORMAT_EXTENSIBLE
        BinaryPrimitives.WriteUInt16LittleEndian(s[22..], (ushort)channels);
        BinaryPrimitives.WriteUInt32LittleEndian(s[24..], (uint)SampleRate);
        // Byte rate is the sample rate times the frame size. For example, 176400 Hz stereo in
        // 32-bit words gives 1,411,200.
        BinaryPrimitives.WriteUInt32LittleEndian(s[28..], (uint)(SampleRate * FrameBytes));
        BinaryPrimitives.WriteUInt16LittleEndian(s[32..], (ushort)FrameBytes);
        BinaryPrimitives.WriteUInt16LittleEndian(s[34..], (ushort)(_wordBytes * 8));
        BinaryPrimitives.WriteUInt16LittleEndian(s[36..], 22);
        // Valid bits fill the container: 24 valid in 32 is read by the engine's WAVE demuxer as
        // 24-bit float, which would destroy the DoP words.
        BinaryPrimitives.WriteUInt16LittleEndian(s[38..], (ushort)(_wordBytes * 8));
        // These are standard speaker bits: 2 channels give front left and front right, and 6 give
        // 5.1. Other counts give 0, which names no layout.
        BinaryPrimitives.WriteUInt32LittleEndian(s[40..], ChannelMask(channels));
        // KSDATAFORMAT_SUBTYPE_PCM 00000001-0000-0010-8000-00aa00389b71
        new Guid("00000001-0000-0010-8000-00aa00389b71").TryWriteBytes(s[44..]);
        "data"u8.CopyTo(s[60..]);
        BinaryPrimitives.WriteUInt32LittleEndian(s[64..], (uint)Math.Min(uint.MaxValue, AudioBytes));
        return h;
    }

    private static uint ChannelMask(int channels) => channels switch
    {
        1 => 0x4,
        2 => 0x3,
        3 => 0x7,
        4 => 0x33,
        5 => 0x37,
        6 => 0x3F,
        _ => 0,
    };

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => false;
    public override long Length => HeaderSize + AudioBytes;

    public override long Position
    {
        get => _position;
        // The setter goes through Seek, so Position can land below the value set. For example,
        // stereo 32-bit at 88 gives frame 2 and lands at 84.
        set => Seek(value, SeekOrigin.Begin);
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer)
    {
        var done = 0;
        while (done < buffer.Length && _position < Length)
        {
            // Header bytes come from _header without touching the source.
            if (_position < HeaderSize)
            {
                var n = (int)Math.Min(buffer.Length - done, HeaderSize - _position);
                _header.AsSpan((int)_position, n).CopyTo(buffer[done..]);
                done += n;
                _position += n;
                continue;
            }
            // The refill is sized to the rest of the request in frames, with at least one frame so
            // that a request smaller than a frame still moves forward.
            if (_pendingAt >= _pending.Length) Produce(Math.Max(1, (buffer.Length - done) / FrameBytes));
            var m = Math.Min(buffer.Length - done, _pending.Length - _pendingAt);
            // Nothing left to encode: Produce made an empty buffer at the last frame, so Read
            // returns a short count.
            if (m <= 0) break;
            _pending.AsSpan(_pendingAt, m).CopyTo(buffer[done..]);
            _pendingAt += m;
            done += m;
            _position += m;
        }
        return done;
    }

    /// <summary>Encodes the next whole frames; a source that runs short is padded with idle DSD.</summary>
    private void Produce(long wanted)
    {
        // Position is on a frame start whenever the pending buffer is empty, because the buffer
        // holds whole frames and Seek lands on frame starts.
        var frameIndex = (_position - HeaderSize) / FrameBytes;
        // The cap at the remaining frames keeps the output inside the even frame count the header
        // promises.
        var frames = (int)Math.Min(Math.Min(wanted, 8192), _frames - frameIndex);
        var dsd = new byte[frames * 2 * _source.Channels];
        var got = 0;
        while (got < dsd.Length)
        {
            var n = _source.Read(dsd.AsSpan(got));
            // Short reads are repeated; zero or less means the source has ended.
            if (n <= 0) break;
            got += n;
        }
        // Unfilled bytes become idle DSD, which is silence. This covers a source that ends early
        // and the extra frame that makes the count even.
        dsd.AsSpan(got).Fill(DopEncoder.Idle);
        _pending = new byte[frames * FrameBytes];
        // lsbFirst is false, so source bytes are used without bit reversal.
        if (_wordBytes == 4) _encoder.Encode32(dsd, _pending, false);
        else _encoder.Encode24(dsd, _pending, false);
        _pendingAt = 0;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        var target = origin switch
        {
            SeekOrigin.Current => _position + offset,
            SeekOrigin.End => Length + offset,
            _ => offset,
        };
        target = Math.Clamp(target, 0, Length);
        // Pending bytes belong to the old position, so they are discarded.
        _pending = [];
        _pendingAt = 0;
        // A target inside the header rewinds the source to its start and restarts on marker A.
        // Read then returns the rest of the header, followed by frame 0.
        if (target <= HeaderSize)
        {
            _source.SeekDsdBytes(0);
            _encoder.Reset();
            _position = target;
            return _position;
        }
        // Whole frames only, and an even frame so the marker phase restarts on A.
        var frame = (target - HeaderSize) / FrameBytes & ~1L;
        // The source reports where it actually landed, and that is rounded down to an even frame.
        // For example, stereo asked for 48 bytes but landing at 44 gives frame 11, rounded to 10,
        // so the source is moved to 40.
        var landed = _source.SeekDsdBytes(frame * 2 * _source.Channels);
        frame = landed / (2 * _source.Channels) & ~1L;
        if (landed != frame * 2 * _source.Channels) _source.SeekDsdBytes(frame * 2 * _source.Channels);
        _encoder.Reset();
        _position = HeaderSize + frame * FrameBytes;
        return _position;
    }

    public override void Flush() { }
    public override void SetLength(long value) => throw new NotSupportedException();
    /// <summary>
    /// The stream is read-only, so writing and SetLength are not supported.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        // The stream owns the source and disposes it together with itself.
        if (disposing) _source.Dispose();
        base.Dispose(disposing);
    }
}
