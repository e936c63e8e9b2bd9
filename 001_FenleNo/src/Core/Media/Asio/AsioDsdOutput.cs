using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Asio;

/// <summary>
/// Plays DSD through an ASIO driver that runs in its native DSD mode.
/// <para>
/// The byte-interleaved DSD stream is written into a ring. Each driver buffer switch takes up to
/// one buffer's worth of bytes out of the ring, splits them into the per-channel (planar) driver
/// buffers and pads whatever is missing with DSD silence. A paused or flushed output plays
/// silence.
/// </para>
/// </summary>
public sealed class AsioDsdOutput : IDisposable
{
    // DSD idle pattern: the byte written wherever there is no audio.
    private const byte SilenceByte = 0x69;

    /// <summary>
    /// _head and _tail only ever grow. A byte's ring index is its counter modulo _ring.Length, and
    /// tail - head is the number of bytes queued. Only Write advances _tail, and only Render
    /// advances _head.
    /// </summary>
    private readonly AsioDriver _driver;
    private readonly int _channels;
    private readonly Action<string>? _log;

    private byte[] _ring = Array.Empty<byte>();
    private long _head;
    private long _tail;

    // One callback's bytes, byte-interleaved: _bytesPerChannel bytes for every channel.
    private byte[] _staging = Array.Empty<byte>();
    private nint[][] _buffers = Array.Empty<nint[]>();
    private int _bytesPerChannel;

    private volatile bool _paused;
    private volatile bool _flushRequested;
    private volatile bool _endOfStream;
    private volatile bool _running;
    /// <summary>
    /// Set to 1 by Interlocked.Exchange so that Ended fires once per end of stream.
    /// SetEndOfStream(false) sets it back to 0.
    /// </summary>
    private int _endedRaised;

    private long _consumed;
    private int _underruns;

    /// <summary>
    /// Raised once when an end-of-stream output runs dry. Raised on a thread-pool thread, so a
    /// subscriber that needs to marshal does that itself.
    /// </summary>
    public event Action? Ended;

    public AsioDsdOutput(AsioDriver driver, int channels, Action<string>? log)
    {
        _driver = driver;
        _channels = channels;
        _log = log;
    }

    public long BytesConsumed => Interlocked.Read(ref _consumed);
    public int Underruns => _underruns;
    public bool IsPaused { get => _paused; set => _paused = value; }

    /// <summary>
    /// Creates every channel's buffer at the driver's preferred size, rounded down to whole
    /// bytes (8 DSD bits), and sizes the ring behind them.
    /// </summary>
    public bool Open()
    {
        var sizes = _driver.BufferSizes;
        if (sizes == null)
        {
            _log?.Invoke("[asio] getBufferSize failed");
            return false;
        }

        // Rounds down to a multiple of 8 bits. For example, a preferred size of 2050 becomes 2048
        // bits, which is 256 bytes per channel.
        int bits = sizes.Value.Preferred & -8;
        if (bits < 8)
        {
            _log?.Invoke($"[asio] unusable DSD buffer size {sizes.Value.Preferred}");
            return false;
        }

        if (!_driver.CreateBuffers(_channels, bits))
        {
            return false;
        }
        _bytesPerChannel = bits / 8;
        _buffers = _driver.ChannelBuffers;
        _staging = new byte[_bytesPerChannel * _channels];

        // A quarter of a second of the interleaved stream, and never less than four callbacks.
        int rate = (int)(_driver.CurrentSampleRate ?? 0);
        // For example, a rate of 2822400 with 2 channels gives 2822400 / 8 * 2 / 4 = 176400 bytes.
        // With 256 bytes per channel, four callbacks come to 2048 bytes, so the larger value of
        // 176400 is used. A missing rate counts as 0, which leaves only the four-callback minimum.
        int ringSize = Math.Max((rate / 8 * _channels) / 4, _staging.Length * 4);
        // Trims the ring to a whole number of callback blocks. For example, 176400 becomes 176128,
        // which is 344 × 512. Because a block holds the same number of bytes for every channel,
        // the ring length is also a multiple of the channel count.
        ringSize -= ringSize % _staging.Length;
        _ring = new byte[ringSize];
        // Counters restart at zero for every Open, so any queued bytes are dropped.
        _head = _tail = 0;

        _consumed = 0;
        _underruns = 0;
        _endOfStream = false;
        _endedRaised = 0;

        _driver.BufferSwitch = Render;
        _log?.Invoke(
            $"[asio] buffers: {bits} bits × 2 per channel ({_bytesPerChannel} bytes), " +
            $"ring {ringSize / 1024} KiB");
        return true;
    }

    public bool Start()
    {
        _running = _driver.Start();
        return _running;
    }

    public void Stop()
    {
        if (!_running)
        {
            return;
        }
        _running = false;
        _driver.Stop();
    }

    public int WriteAvailable
    {
        get
        {
            if (_ring.Length == 0)
            {
                return 0;
            }
            long head = Volatile.Read(ref _head);
            long tail = Volatile.Read(ref _tail);
            // Write never accepts more than the free room, so tail - head stays within
            // 0.._ring.Length.
            return _ring.Length - (int)(tail - head);
        }
    }

    public int BufferedBytes
    {
        get
        {
            long head = Volatile.Read(ref _head);
            long tail = Volatile.Read(ref _tail);
            return (int)(tail - head);
        }
    }

    /// <summary>
    /// Copies as much of <paramref name="data"/> as fits, never more than the room that is
    /// actually free when asked for: the render thread can only free space, so what is reported
    /// free here can only grow before the next call.
    /// </summary>
    public int Write(ReadOnlySpan<byte> data)
    {
        // While a flush is pending, no bytes are accepted. The callback that completes the flush
        // sets head to tail, which would drop anything written before it ran.
        if (_flushRequested || _ring.Length == 0)
        {
            return 0;
        }
        long tail = Volatile.Read(ref _tail);
        long head = Volatile.Read(ref _head);
        int accepted = Math.Min(_ring.Length - (int)(tail - head), data.Length);
        if (accepted <= 0)
        {
            return 0;
        }
        int start = (int)(tail % _ring.Length);
        int first = Math.Min(accepted, _ring.Length - start);
        data[..first].CopyTo(_ring.AsSpan(start));
        if (accepted > first)
        {
            data.Slice(first, accepted - first).CopyTo(_ring);
        }
        // The tail is published only after the copy, so Render never reads bytes that are not yet
        // written.
        Volatile.Write(ref _tail, tail + accepted);
        return accepted;
    }

    /// <summary>
    /// Marks the ring for emptying and lets the next callback complete it. A stopped output has
    /// no callbacks coming, so its ring is emptied here.
    /// </summary>
    public void RequestFlush()
    {
        _flushRequested = true;
        if (!_running)
        {
            // With the render thread stopped, this thread can move the head itself without racing
            // the callback.
            Volatile.Write(ref _head, Volatile.Read(ref _tail));
            _flushRequested = false;
        }
    }

    public bool FlushCompleted => !_flushRequested;

    public void SetEndOfStream(bool ended)
    {
        _endOfStream = ended;
        if (!ended)
        {
            // Allows Ended to be raised again for the next end of stream.
            Interlocked.Exchange(ref _endedRaised, 0);
        }
    }

    // Driver thread, from the buffer switch: fill the buffer half the driver named, then tell
    // the driver the output is ready.
    private void Render(int bufferIndex)
    {
        // Before Open or after Dispose there are no buffers, so this returns without filling
        // anything or signalling the driver.
        if (_buffers.Length == 0)
        {
            return;
        }

        if (_flushRequested)
        {
            // A flush drops everything buffered and plays silence for this callback.
            Volatile.Write(ref _head, Volatile.Read(ref _tail));
            _flushRequested = false;
            FillSilence(bufferIndex);
            _driver.SignalOutputReady();
            return;
        }

        if (_paused)
        {
            FillSilence(bufferIndex);
            _driver.SignalOutputReady();
            return;
        }

        long head = Volatile.Read(ref _head);
        long tail = Volatile.Read(ref _tail);
        int queued = (int)(tail - head);

        // Take at most one callback's bytes, and only whole frames (one byte per channel).
        int callbackBytes = _staging.Length;
        int take = Math.Min(queued, callbackBytes);
        // Rounds down to whole frames. For example, 5 queued bytes on 2 channels take 4, and the
        // odd byte waits for its partner.
        take -= take % _channels;
        if (take > 0)
        {
            int start = (int)(head % _ring.Length);
            int first = Math.Min(take, _ring.Length - start);
            _ring.AsSpan(start, first).CopyTo(_staging);
            if (take > first)
            {
                _ring.AsSpan(0, take - first).CopyTo(_staging.AsSpan(first));
            }
            // The head is moved only after copying out, so Write cannot overwrite bytes that are
            // still being read.
            Volatile.Write(ref _head, head + take);
            Interlocked.Add(ref _consumed, take);
        }

        // Split what was taken into the planar driver buffers; the rest is padded with silence.
        int words = take / _channels;
        // words is the number of bytes taken per channel. For example, taking 300 bytes on 2
        // channels gives 150.
        SplitPlanar(words, bufferIndex);

        // Not a full buffer of DSD: either the stream has ended or this is an underrun.
        if (take < callbackBytes)
        {
            if (_endOfStream)
            {
                // Ended and less than one frame left: raise Ended once, off the driver thread.
                if (Volatile.Read(ref _tail) - Volatile.Read(ref _head)
                        < _channels &&
                    Interlocked.Exchange(ref _endedRaised, 1) == 0)
                {
                    // Runs the handler on the thread pool so it cannot block or throw on the
                    // driver's callback thread.
                    ThreadPool.QueueUserWorkItem(static state =>
                        ((AsioDsdOutput)state!).Ended?.Invoke(), this);
                }
            }
            else if (take > 0 || queued > 0)
            {
                Interlocked.Increment(ref _underruns);
            }
        }

        _driver.SignalOutputReady();
    }

    // Writes the first wordsOut bytes of every channel's buffer from the byte-interleaved
    // staging block: staging byte w * channels + c is byte w of channel c. Every byte past them
    // is DSD silence.
    private unsafe void SplitPlanar(int wordsOut, int bufferIndex)
    {
        for (int channel = 0; channel < _channels; channel++)
        {
            byte* dest = (byte*)_buffers[channel][bufferIndex];
            var span = new Span<byte>(dest, _bytesPerChannel);
            for (int word = 0; word < wordsOut; word++)
            {
                // For example, with 2 channels, word 3 of channel 1 is staging byte 7.
                span[word] = _staging[word * _channels + channel];
            }
            if (wordsOut < _bytesPerChannel)
            {
                span[wordsOut..].Fill(SilenceByte);
            }
        }
    }

    private unsafe void FillSilence(int bufferIndex)
    {
        for (int channel = 0; channel < _channels; channel++)
        {
            byte* dest = (byte*)_buffers[channel][bufferIndex];
            new Span<byte>(dest, _bytesPerChannel).Fill(SilenceByte);
        }
    }

    public void Dispose()
    {
        Stop();
        // Detached so that a later buffer switch no longer reaches Render.
        _driver.BufferSwitch = null;
        _buffers = Array.Empty<nint[]>();
    }
}
