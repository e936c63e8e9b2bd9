/*
 * Runs in a child process as the client end of a named pipe. It connects, waits for one Open
 * frame, opens the disc, starts an in-process menu engine and answers with a Ready frame that says
 * whether play can go on. After that two loops share the pipe: a background thread reads command
 * frames and applies them to the engine, while the calling thread pulls items from the engine and
 * writes them out as Data, Event, Idle or Ended frames. Overlay and log frames are written from
 * callbacks, so every write goes through one lock, and a shared stop flag ends both loops.
 */
using System.Buffers.Binary;
using System.Text;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// The child side of <see cref="BdjSidecarEngine"/>: started as
/// <c>FenleNo.exe --bdj-sidecar &lt;pipe&gt;</c>, it opens the disc the player
/// names, runs its menus with libbluray (and its Java VM for BD-J), and relays
/// data, events and overlays back until it is told to stop or the pipe closes.
/// </summary>
internal static class BdjSidecarHost
{
    /// <summary>
    /// When the player's pipe server has not accepted within this time, Run gives up with exit code
    /// 2.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

    /// <returns>0 after a clean stop, 1 when the disc could not be played, 2 when the player could not be reached.</returns>
    public static int Run(string pipeName)
    {
        using var pipe = BdjFrames.CreateClient(pipeName);
        try
        {
            pipe.Connect((int)ConnectTimeout.TotalMilliseconds);
        }
        catch (Exception ex) when (ex is TimeoutException or IOException)
        {
            return 2;
        }

        // Frames can be written from this thread, from the overlay event and from the log sink.
        // The lock keeps each frame's bytes together on the pipe.
        var writeGate = new object();
        void Send(BdjFrame type, ReadOnlySpan<byte> payload)
        {
            lock (writeGate) BdjFrames.Write(pipe, type, payload);
        }

        // The first frame must be Open. Any other type, or a null from Read, ends the run with 2
        // before anything is sent.
        if (BdjFrames.Read(pipe) is not { Type: BdjFrame.Open } open)
        {
            return 2;
        }
        var (target, language, storageRoot, forceStream, verbose, discFolder) = BdjPayload.ReadOpen(open.Payload);
        if (verbose)
        {
            // Write failures are swallowed so that a vanished player does not throw inside
            // whatever code is logging.
            MediaLog.Sink = text => { try { Send(BdjFrame.Log, Encoding.UTF8.GetBytes(text)); } catch (IOException) { } };
        }

        var folder = discFolder.Length > 0 ? BlurayFolder.Parse(discFolder) : null;
        using var disc = BlurayDisc.Open(target, forceStream, withTitles: false, folder);
        if (disc is null)
        {
            // Even on failure the player gets a Ready frame with a reason, so it is not left
            // waiting. Every flag is false because no summary exists yet.
            Send(BdjFrame.Ready, BdjPayload.Ready(false, false, false, false, "the disc could not be opened"));
            return 1;
        }

        var summary = disc.Summary;
        using var engine = InProcessMenuEngine.TryStart(disc, new BlurayPlayerSettings(language, storageRoot, summary.Has3D));
        if (engine is null)
        {
            Send(BdjFrame.Ready, BdjPayload.Ready(false, summary.HasMenus, summary.UsesBdj, summary.BdjPlayable,
                "libbluray refused to play the disc"));
            return 1;
        }

        // Overlays are forwarded from here on. SendOverlay drops any write failure.
        engine.Overlay += message => SendOverlay(Send, message);
        Send(BdjFrame.Ready, BdjPayload.Ready(true, summary.HasMenus, summary.UsesBdj, summary.BdjPlayable, ""));

        // The command thread sets this on Stop or a closed pipe, and the main loop sets it on
        // Ended. Each loop checks it before its next step.
        var stop = false;
        // IsBackground lets the process end even while this thread is still blocked in Read.
        var commands = new Thread(() =>
        {
            while (!stop && BdjFrames.Read(pipe) is { } frame)
            {
                if (!Apply(engine, frame.Type, frame.Payload)) break;
            }
            stop = true;
        }) { IsBackground = true, Name = "bluray-sidecar-commands" };
        commands.Start();

        // Holds an 8-byte time, a 4-byte event and a 4-byte param. It is reused for every Event
        // frame.
        Span<byte> eventPayload = stackalloc byte[16];
        try
        {
            while (!stop)
            {
                var item = engine.Next();
                switch (item.Kind)
                {
                    case BlurayItemKind.Data:
                        // The payload is the 8-byte little-endian Time90k followed by the data.
                        // For example, 6144 data bytes make a 6152-byte payload.
                        var data = new byte[8 + item.Data.Length];
                        BinaryPrimitives.WriteInt64LittleEndian(data, item.Time90k);
                        item.Data.Span.CopyTo(data.AsSpan(8));
                        Send(BdjFrame.Data, data);
                        break;
                    case BlurayItemKind.Event:
                        BinaryPrimitives.WriteInt64LittleEndian(eventPayload, item.Time90k);
                        BinaryPrimitives.WriteUInt32LittleEndian(eventPayload[8..], item.Event);
                        BinaryPrimitives.WriteUInt32LittleEndian(eventPayload[12..], item.Param);
                        Send(BdjFrame.Event, eventPayload);
                        break;
                    case BlurayItemKind.None:
                        // No item yet: an empty Idle frame is sent and Next is called again.
                        Send(BdjFrame.Idle, []);
                        break;
                    case BlurayItemKind.Ended:
                        Send(BdjFrame.Ended, []);
                        stop = true;
                        break;
                }
            }
        }
        catch (IOException)
        {
            // The player went away.
        }
        finally
        {
            // Cleared on the way out so that later logging no longer writes to the pipe.
            MediaLog.Sink = null;
        }
        // Returns 0 after Ended, after Stop, and when a write fails because the player is gone.
        return 0;
    }

    /// <summary>Carries out one command from the player; false for Stop.</summary>
    private static bool Apply(IBlurayMenuEngine engine, BdjFrame type, byte[] payload)
    {
        // At(i) reads the i-th little-endian 32-bit word, or gives 0 when the payload is too
        // short. A 4-byte MouseMove payload therefore gives y = 0.
        uint At(int index) => payload.Length >= (index + 1) * 4
            ? BinaryPrimitives.ReadUInt32LittleEndian(payload.AsSpan(index * 4)) : 0;

        switch (type)
        {
            case BdjFrame.Key: engine.SendKey(At(0)); break;
            case BdjFrame.MouseMove: engine.MoveMouse((int)At(0), (int)At(1)); break;
            case BdjFrame.MouseClick: engine.ClickMouse((int)At(0), (int)At(1)); break;
            case BdjFrame.SkipStill: engine.SkipStill(); break;
            case BdjFrame.TopMenu: engine.CallTopMenu(); break;
            // Any nonzero word counts as true.
            case BdjFrame.Rate: engine.SetRate(At(0) != 0); break;
            case BdjFrame.SeekTime:
                // A payload shorter than 8 bytes is ignored.
                if (payload.Length >= 8) engine.SeekTime(BinaryPrimitives.ReadUInt64LittleEndian(payload));
                break;
            // Returning false breaks the command loop, which then sets stop. Unknown frame types
            // are ignored and return true.
            case BdjFrame.Stop: return false;
        }
        return true;
    }

    /// <summary>
    /// This named delegate lets the local Send be passed in, because Action cannot take a
    /// ReadOnlySpan argument.
    /// </summary>
    private delegate void Sender(BdjFrame type, ReadOnlySpan<byte> payload);

    private static void SendOverlay(Sender send, in BlurayOverlayMessage message)
    {
        // Only a Draw with pixels carries a pixel block. For example, 100×50 gives 5000 pixels,
        // which is 20000 bytes after the header.
        var pixels = message.Op == BlurayOverlayOp.Draw && message.Pixels is { } p ? message.W * message.H : 0;
        var payload = new byte[BdjPayload.OverlayHeaderBytes + pixels * 4];
        BdjPayload.WriteOverlayHeader(payload, message);
        if (pixels > 0)
        {
            System.Runtime.InteropServices.MemoryMarshal.AsBytes(message.Pixels.AsSpan(0, pixels))
                .CopyTo(payload.AsSpan(BdjPayload.OverlayHeaderBytes));
        }
        // A lost overlay is dropped here. The main loop notices the broken pipe on its own next
        // write.
        try { send(BdjFrame.Overlay, payload); }
        catch (IOException) { }
    }
}
