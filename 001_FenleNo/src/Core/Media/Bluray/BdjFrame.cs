using System.Buffers.Binary;
using System.IO.Pipes;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Codes below 0x80 and codes from 0x81 up form separate groups, so a new value belongs in the
/// matching range.
/// </summary>
internal enum BdjFrame : byte
{
    Open = 0x01,
    Key = 0x02,
    MouseMove = 0x03,
    MouseClick = 0x04,
    SkipStill = 0x05,
    TopMenu = 0x06,
    Rate = 0x07,
    Stop = 0x08,
    SeekTime = 0x09,
    Ready = 0x81,
    Data = 0x82,
    Event = 0x83,
    Overlay = 0x84,
    Log = 0x85,
    Idle = 0x86,
    Ended = 0x87,
}

/// <summary>
/// The frames the player and its BD-J sidecar exchange over their pipe: a
/// <see cref="BdjFrame"/> byte, an int32 LE payload length, then the payload.
/// </summary>
internal static class BdjFrames
{
    private const int HeaderBytes = 5;

    /// <summary>Larger payloads are refused as a broken stream.</summary>
    private const int MaxPayload = 64 * 1024 * 1024;

    public static void Write(Stream stream, BdjFrame type, ReadOnlySpan<byte> payload)
    {
        Span<byte> header = stackalloc byte[HeaderBytes];
        header[0] = (byte)type;
        BinaryPrimitives.WriteInt32LittleEndian(header[1..], payload.Length);
        stream.Write(header);
        stream.Write(payload);
        stream.Flush();
    }

    /// <summary>The next frame, or null once the stream has ended or broken.</summary>
    public static (BdjFrame Type, byte[] Payload)? Read(Stream stream)
    {
        Span<byte> header = stackalloc byte[HeaderBytes];
        try
        {
            stream.ReadExactly(header);
            var length = BinaryPrimitives.ReadInt32LittleEndian(header[1..]);
            if (length < 0 || length > MaxPayload) return null;
            var payload = new byte[length];
            stream.ReadExactly(payload);
            return ((BdjFrame)header[0], payload);
        }
        catch (Exception ex) when (ex is EndOfStreamException or IOException or ObjectDisposedException)
        {
            return null;
        }
    }

    /// <summary>A pipe name for one sidecar, unique to this process and moment.</summary>
    public static string NewPipeName() =>
        $"fenleno-bdj-{Environment.ProcessId}-{Guid.NewGuid():N}";

    public static NamedPipeServerStream CreateServer(string name) =>
        new(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

    public static NamedPipeClientStream CreateClient(string name) =>
        new(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
}
