/*
 * Builds and parses the byte payloads exchanged with the BD-J supervisor: an Open request, a Ready
 * reply and overlay frames. Strings travel as a little-endian uint16 byte count followed by UTF-8
 * bytes. WriteString writes them and ReadString reads them back, so each Read method must walk the
 * fields in exactly the order its writer emits them. The readers tolerate truncated payloads by
 * returning empty strings, false flags or a Flush overlay instead of throwing.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;

namespace FenleNo.Core.Media.Bluray;

/// <summary>Encoding of the BD-J supervisor protocol (docs/bdj-supervisor.md) and overlay-pipe frames.</summary>
internal static class BdjPayload
{
    /// <summary>plane | op | x,y,w,h int16 LE — prepended to a Draw message's uint32 pixel frame.</summary>
    public const int OverlayHeaderBytes = 1 + 1 + 8;

    /// <summary>
    /// Layout is three length-prefixed strings (target, language, storage root), two flag bytes,
    /// then the folder with an int32 length prefix rather than a uint16 one. For target "ab",
    /// language "en", root "/r" and folder "d" the array is 2+2+2+2+2+2+2+4+1 = 19 bytes.
    /// </summary>
    public static byte[] Open(string target, string language, string storageRoot, bool forceStream, bool verbose,
        string discFolder)
    {
        var t = Encoding.UTF8.GetBytes(target);
        var lang = Encoding.UTF8.GetBytes(language);
        var root = Encoding.UTF8.GetBytes(storageRoot);
        var folder = Encoding.UTF8.GetBytes(discFolder);
        var payload = new byte[2 + t.Length + 2 + lang.Length + 2 + root.Length + 2 + 4 + folder.Length];
        int at = 0;
        WriteString(payload, ref at, t);
        WriteString(payload, ref at, lang);
        WriteString(payload, ref at, root);
        // One byte per flag, 1 or 0; ReadOpen treats any non-zero byte as true.
        payload[at] = forceStream ? (byte)1 : (byte)0; payload[at + 1] = verbose ? (byte)1 : (byte)0;
        at += 2;
        // The disc's upload folder name: /download?path= can only reach paths under the provider's
        // upload root, so the personality's base must be that root + this leaf.
        BinaryPrimitives.WriteInt32LittleEndian(payload.AsSpan(at), folder.Length);
        folder.CopyTo(payload.AsSpan(at + 4));
        return payload;
    }

    public static (string target, string language, string storageRoot, bool forceStream, bool verbose,
        string discFolder) ReadOpen(ReadOnlySpan<byte> payload)
    {
        int at = 0;
        var target = ReadString(payload, ref at);
        var language = ReadString(payload, ref at);
        var root = ReadString(payload, ref at);
        // Each flag is checked against the length on its own, so a payload that ends right after
        // the strings yields false for both.
        var force = at < payload.Length && payload[at] != 0;
        var verbose = at + 1 < payload.Length && payload[at + 1] != 0;
        at += 2;
        var folder = "";
        // The folder stays empty unless the int32 prefix is present, positive, and its bytes fit
        // inside the payload.
        if (at + 4 <= payload.Length)
        {
            var n = BinaryPrimitives.ReadInt32LittleEndian(payload[at..]);
            if (n > 0 && at + 4 + n <= payload.Length)
            {
                folder = Encoding.UTF8.GetString(payload.Slice(at + 4, n));
            }
        }
        return (target, language, root, force, verbose, folder);
    }

    /// <summary>
    /// Four flag bytes at offsets 0 to 3, then the reason as a length-prefixed string starting at
    /// offset 4.
    /// </summary>
    public static byte[] Ready(bool ok, bool hasMenus, bool usesBdj, bool bdjPlayable, string reason)
    {
        var reasonUtf8 = Encoding.UTF8.GetBytes(reason);
        var payload = new byte[4 + 2 + reasonUtf8.Length];
        payload[0] = ok ? (byte)1 : (byte)0;
        payload[1] = hasMenus ? (byte)1 : (byte)0;
        payload[2] = usesBdj ? (byte)1 : (byte)0;
        payload[3] = bdjPlayable ? (byte)1 : (byte)0;
        int at = 4;
        WriteString(payload, ref at, reasonUtf8);
        return payload;
    }

    public static (bool ok, bool hasMenus, bool usesBdj, bool bdjPlayable, string reason) ReadReady(ReadOnlySpan<byte> payload)
    {
        // A payload too short to hold the four flags is reported as not ok with an empty reason.
        if (payload.Length < 4)
        {
            return (false, false, false, false, "");
        }
        int at = 4;
        var reason = ReadString(payload, ref at);
        return (payload[0] != 0, payload[1] != 0, payload[2] != 0, payload[3] != 0, reason);
    }

    /// <summary>
    /// Fills the first OverlayHeaderBytes (10) bytes of target, and the caller appends the pixels
    /// after them; X and Y are signed, W and H unsigned.
    /// </summary>
    public static void WriteOverlayHeader(Span<byte> target, in BlurayOverlayMessage message)
    {
        target[0] = message.Plane;
        target[1] = (byte)message.Op;
        BinaryPrimitives.WriteInt16LittleEndian(target[2..], message.X);
        BinaryPrimitives.WriteInt16LittleEndian(target[4..], message.Y);
        BinaryPrimitives.WriteUInt16LittleEndian(target[6..], message.W);
        BinaryPrimitives.WriteUInt16LittleEndian(target[8..], message.H);
    }

    /// <summary>Reads a frame written by <see cref="WriteOverlayHeader"/> followed by pixels.</summary>
    public static BlurayOverlayMessage ReadOverlay(ReadOnlySpan<byte> payload, ref uint[] scratch)
    {
        if (payload.Length < OverlayHeaderBytes)
        {
            // A truncated header becomes a Flush with no pixels rather than an error.
            return new BlurayOverlayMessage(0, BlurayOverlayOp.Flush, 0, 0, 0, 0, null);
        }
        var plane = payload[0];
        var op = (BlurayOverlayOp)payload[1];
        var x = BinaryPrimitives.ReadInt16LittleEndian(payload[2..]);
        var y = BinaryPrimitives.ReadInt16LittleEndian(payload[4..]);
        var w = BinaryPrimitives.ReadUInt16LittleEndian(payload[6..]);
        var h = BinaryPrimitives.ReadUInt16LittleEndian(payload[8..]);
        uint[]? pixels = null;
        if (op == BlurayOverlayOp.Draw)
        {
            // The pixel count is width times height, capped by how many whole 4-byte words follow
            // the header; a 4x2 Draw carrying only 20 pixel bytes gives min(8, 5) = 5.
            var count = Math.Min(w * h, (payload.Length - OverlayHeaderBytes) / 4);
            // scratch is reused across calls and only ever grown, so the returned array can be
            // longer than count and can hold values from earlier frames past it.
            if (scratch.Length < count)
            {
                scratch = new uint[count];
            }
            // Reinterprets the bytes as uint in the machine's byte order; the slice length works
            // out to count * 4.
            MemoryMarshal.Cast<byte, uint>(payload.Slice(OverlayHeaderBytes, OverlayHeaderBytes + count * 4 - OverlayHeaderBytes))
                .CopyTo(scratch);
            pixels = scratch;
        }
        return new BlurayOverlayMessage(plane, op, x, y, w, h, pixels);
    }

    /// <summary>
    /// Writes a uint16 little-endian byte count, then the bytes, and moves at past both.
    /// </summary>
    private static void WriteString(Span<byte> target, ref int at, ReadOnlySpan<byte> utf8)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(target[at..], (ushort)utf8.Length);
        utf8.CopyTo(target[(at + 2)..]);
        at += 2 + utf8.Length;
    }

    private static string ReadString(ReadOnlySpan<byte> payload, ref int at)
    {
        // A missing prefix yields an empty string without moving at.
        if (at + 2 > payload.Length)
        {
            return "";
        }
        var length = BinaryPrimitives.ReadUInt16LittleEndian(payload[at..]);
        at += 2;
        // If the body would overrun the payload, at has already moved past the prefix but not past
        // the body.
        if (at + length > payload.Length)
        {
            return "";
        }
        var text = Encoding.UTF8.GetString(payload.Slice(at, length));
        at += length;
        return text;
    }
}
