/*
 * Runs a Blu-ray menu session in a child copy of this executable and exchanges typed frames with
 * it over a named pipe. `TryStart` launches the child, connects, sends Open and blocks until a
 * Ready frame arrives. Only then does it start the reader thread, which turns Data, Event and Idle
 * frames into queued items for `Next` and raises overlays directly. Commands from any thread are
 * serialised under `_writeGate`. `_ended`, set by the reader or a broken pipe, makes sends stop
 * and lets `Next` report the end once the queue drains.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// A disc's menus driven by libbluray in a child process of this executable
/// (<c>--bdj-sidecar</c>, <see cref="BdjSidecarHost"/>), so the Java VM that
/// BD-J menus need, and any crash in it, stay out of the player's process.
/// Commands go down the pipe as frames; data, events and overlays come back.
/// </summary>
internal sealed class BdjSidecarEngine : IBlurayMenuEngine
{
    /// <summary>
    /// If the child does not connect in time, the wait throws, and the catch in TryStart stops the
    /// process.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// This bounds the whole handshake in ReadReady, including any log frames that precede Ready.
    /// </summary>
    private static readonly TimeSpan ReadyTimeout = TimeSpan.FromSeconds(30);

    // Bounded, so a player that stops pulling also stops the reader, and the
    // sidecar's writes block in turn.
    private readonly BlockingCollection<BlurayItem> _items = new(boundedCapacity: 64);
    private readonly Process _process;
    private readonly NamedPipeServerStream _pipe;
    /// <summary>
    /// One lock keeps frames from different threads from interleaving on the pipe. It also orders
    /// sends against the `_disposed` flag that Dispose sets.
    /// </summary>
    private readonly object _writeGate = new();
    private readonly Thread _reader;
    /// <summary>
    /// The reader thread and Send write this flag while Next reads it on the caller's thread, hence
    /// `volatile`.
    /// </summary>
    private volatile bool _ended;
    private bool _disposed;
    /// <summary>
    /// This is a reusable pixel buffer that ReadOverlay may replace through `ref`. Only the reader
    /// thread touches it.
    /// </summary>
    private uint[] _overlayScratch = [];

    public string Description => $"in the sidecar (pid {_process.Id})";
    public bool Starting => false;

    public event Action<BlurayOverlayMessage>? Overlay;

    private BdjSidecarEngine(Process process, NamedPipeServerStream pipe)
    {
        _process = process;
        _pipe = pipe;
        // The reader is created but not started here. TryStart starts it after the Ready
        // handshake, so it never consumes handshake frames.
        _reader = new Thread(ReadLoop) { IsBackground = true, Name = "bluray-sidecar-reader" };
    }

    /// <summary>
    /// Starts the sidecar on <paramref name="target"/> and waits until it has
    /// opened the disc and started its menus. Null when it could not start or
    /// reported a failure.
    /// </summary>
    public static BdjSidecarEngine? TryStart(string target, BlurayPlayerSettings settings, bool forceStream,
        BlurayFolder? folder)
    {
        // The sidecar is this same executable run with a switch. Without a known path there is
        // nothing to launch.
        var exe = Environment.ProcessPath;
        if (string.IsNullOrEmpty(exe))
        {
            return null;
        }

        var name = BdjFrames.NewPipeName();
        NamedPipeServerStream? pipe = null;
        Process? process = null;
        try
        {
            pipe = BdjFrames.CreateServer(name);
            process = Process.Start(new ProcessStartInfo(exe)
            {
                ArgumentList = { "--bdj-sidecar", name },
                UseShellExecute = false,
                CreateNoWindow = true,
            });
            // Process.Start returned no process, so only the pipe needs closing.
            if (process is null)
            {
                pipe.Dispose();
                return null;
            }

            using (var connect = new CancellationTokenSource(ConnectTimeout))
            {
                // This blocks the caller. On timeout it throws OperationCanceledException, which
                // the catch below handles.
                pipe.WaitForConnectionAsync(connect.Token).GetAwaiter().GetResult();
            }

            // When there is no folder, an empty string is sent in its place.
            BdjFrames.Write(pipe, BdjFrame.Open, BdjPayload.Open(target, settings.Language, settings.StorageRoot,
                forceStream, MediaLog.IsEnabled, folder?.Serialize() ?? ""));

            var ready = ReadReady(pipe);
            // The pattern matches both a null answer (timeout or closed pipe) and a Ready frame
            // that reports failure.
            if (ready is not { ok: true })
            {
                MediaLog.Write("[bluray] the sidecar did not start the disc: " + (ready?.reason ?? "no answer"));
                Stop(process, pipe);
                return null;
            }

            var engine = new BdjSidecarEngine(process, pipe);
            engine._reader.Start();
            return engine;
        }
        catch (Exception ex)
        {
            MediaLog.Write("[bluray] the sidecar could not be started: " + ex.Message);
            // If the process never started, only the pipe is disposed.
            if (process is not null && pipe is not null) Stop(process, pipe);
            else pipe?.Dispose();
            return null;
        }
    }

    // Log frames may come first; the first Ready answers. Null on a timeout or a closed pipe.
    private static (bool ok, bool hasMenus, bool usesBdj, bool bdjPlayable, string reason)? ReadReady(Stream pipe)
    {
        // BdjFrames.Read blocks, so it runs on a task that Wait can time out. A timed-out task
        // stays blocked until Stop disposes the pipe.
        var read = Task.Run(() =>
        {
            while (BdjFrames.Read(pipe) is { } frame)
            {
                if (frame.Type == BdjFrame.Ready) return BdjPayload.ReadReady(frame.Payload);
                if (frame.Type == BdjFrame.Log) MediaLog.Write(System.Text.Encoding.UTF8.GetString(frame.Payload));
            }
            return ((bool, bool, bool, bool, string)?)null;
        });
        // If the task faulted, Wait throws, and TryStart's catch logs the error and stops the
        // sidecar.
        return read.Wait(ReadyTimeout) ? read.Result : null;
    }

    private void ReadLoop()
    {
        try
        {
            while (BdjFrames.Read(_pipe) is { } frame)
            {
                switch (frame.Type)
                {
                    case BdjFrame.Data:
                        // The payload is an 8-byte little-endian value followed by the data. A
                        // payload of 8 + N bytes yields N bytes, sliced from the frame without
                        // copying.
                        _items.Add(new BlurayItem(BlurayItemKind.Data,
                            BinaryPrimitives.ReadInt64LittleEndian(frame.Payload), frame.Payload.AsMemory(8), 0, 0));
                        break;
                    case BdjFrame.Event:
                        // An event payload is 16 bytes: the 8-byte value, then two 32-bit fields
                        // at offsets 8 and 12.
                        _items.Add(new BlurayItem(BlurayItemKind.Event,
                            BinaryPrimitives.ReadInt64LittleEndian(frame.Payload), default,
                            BinaryPrimitives.ReadUInt32LittleEndian(frame.Payload.AsSpan(8)),
                            BinaryPrimitives.ReadUInt32LittleEndian(frame.Payload.AsSpan(12))));
                        break;
                    case BdjFrame.Overlay:
                        // Overlays bypass the bounded queue and are raised on this reader thread.
                        Overlay?.Invoke(BdjPayload.ReadOverlay(frame.Payload, ref _overlayScratch));
                        break;
                    case BdjFrame.Log:
                        MediaLog.Write(System.Text.Encoding.UTF8.GetString(frame.Payload));
                        break;
                    case BdjFrame.Idle:
                        // Idle becomes a queued None, which Next passes on in order with the data.
                        _items.Add(BlurayItem.None);
                        break;
                    case BdjFrame.Ended:
                        // Ended leaves the loop, and the finally marks the session over. Frame
                        // types not listed here are skipped.
                        return;
                }
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or ObjectDisposedException)
        {
            // Disposed while adding.
        }
        finally
        {
            // This is set in `finally`, so Send and Next see the end however the loop stopped.
            _ended = true;
        }
    }

    public BlurayItem Next()
    {
        // The wait is at most 20 ms, so callers poll instead of blocking indefinitely.
        if (_items.TryTake(out var item, 20))
        {
            return item;
        }
        // Ended is reported only once the reader has stopped and every queued item has been taken.
        // Until then the caller gets None and polls again.
        return _ended && _items.Count == 0 ? BlurayItem.Ended : BlurayItem.None;
    }

    public void SendKey(uint key) => Send(BdjFrame.Key, key);

    /// <summary>
    /// The casts keep the bit pattern of negative coordinates; -1 is sent as 0xFFFFFFFF.
    /// </summary>
    public void MoveMouse(int x, int y) => Send(BdjFrame.MouseMove, (uint)x, (uint)y);

    public void ClickMouse(int x, int y) => Send(BdjFrame.MouseClick, (uint)x, (uint)y);

    public void SkipStill() => Send(BdjFrame.SkipStill);

    public void CallTopMenu() => Send(BdjFrame.TopMenu);

    public void SeekTime(ulong tick)
    {
        Span<byte> payload = stackalloc byte[8];
        BinaryPrimitives.WriteUInt64LittleEndian(payload, tick);
        Send(BdjFrame.SeekTime, payload);
    }

    public void SetRate(bool playing) => Send(BdjFrame.Rate, playing ? 1u : 0u);

    private void Send(BdjFrame type, params uint[] values)
    {
        // Each value becomes 4 little-endian bytes. For example, MoveMouse(10, 20) sends 0A 00 00
        // 00 14 00 00 00.
        var payload = new byte[values.Length * 4];
        for (var i = 0; i < values.Length; i++)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(i * 4), values[i]);
        }
        Send(type, payload);
    }

    private void Send(BdjFrame type, ReadOnlySpan<byte> payload)
    {
        lock (_writeGate)
        {
            // After Dispose or the end of the session, commands are dropped without an error.
            if (_disposed || _ended) return;
            try
            {
                BdjFrames.Write(_pipe, type, payload);
            }
            catch (IOException ex)
            {
                MediaLog.Write("[bluray] the sidecar's pipe broke: " + ex.Message);
                // The write failure marks the session ended, so later sends are skipped and Next
                // reports Ended once the queue drains.
                _ended = true;
            }
        }
    }

    public void Dispose()
    {
        lock (_writeGate)
        {
            if (_disposed) return;
            // A Stop frame asks the sidecar to quit on its own. It is skipped if the pipe has
            // already ended, and a write error is ignored.
            try { if (!_ended) BdjFrames.Write(_pipe, BdjFrame.Stop, []); }
            catch (IOException) { }
            _disposed = true;
        }
        // This runs outside the lock, so a slow exit does not hold up other threads waiting on it.
        Stop(_process, _pipe);
        // Disposing the queue makes any pending Add in the reader throw ObjectDisposedException,
        // which ReadLoop catches.
        _items.Dispose();
    }

    private static void Stop(Process process, Stream pipe)
    {
        try
        {
            // The child gets 2000 ms to exit before it is killed along with any processes it
            // started.
            if (!process.WaitForExit(2000)) process.Kill(entireProcessTree: true);
        }
        catch (InvalidOperationException) { }
        pipe.Dispose();
        process.Dispose();
    }
}
