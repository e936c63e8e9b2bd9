namespace FenleNo.Core.Media.Asio;

/// <summary>
/// The machine an ASIO driver DLL is built for.
/// <para>
/// An ASIO driver is a win32 DLL loaded INTO the host process, so it must be built for the same
/// architecture as the host — a 32-bit app cannot load a 64-bit driver and there is no bridge.
/// When a host is denied a driver for this reason it says so rather than claiming the device has
/// no driver installed, which the user could spend a day disproving.
/// </para>
/// </summary>
public enum AsioDllMachine
{
    Unknown,
    X86,
    X64,
    Arm64,
}

/// <summary>Reads the target architecture out of a PE image's headers — no native calls.</summary>
public static class AsioPortableExecutable
{
    /// <summary>
    /// The machine a PE image targets, reading only its DOS and COFF headers.
    /// <para>
    /// PE layout: 0x3C points at the "PE\0\0" signature, and the Machine field is the first
    /// COFF field after it.
    /// </para>
    /// </summary>
    public static AsioDllMachine SniffMachine(Stream stream)
    {
        Span<byte> buf = stackalloc byte[4];
        try
        {
            // Seeking needs a seekable stream. A stream that cannot seek throws, and the catch
            // below turns that into Unknown.
            stream.Position = 0;
            // A PE image starts with the DOS signature "MZ".
            if (stream.Read(buf[..2]) != 2 || buf[0] != (byte)'M' || buf[1] != (byte)'Z')
            {
                return AsioDllMachine.Unknown;
            }

            // e_lfanew, at 0x3C, is the file offset of the PE signature.
            stream.Position = 0x3C;
            if (stream.Read(buf) != 4)
            {
                return AsioDllMachine.Unknown;
            }
            int peOffset = BitConverter.ToInt32(buf);
            // The signature (4 bytes) and the Machine field (2 bytes) must fit before the end of
            // the stream, so the offset is at most Length - 6.
            if (peOffset <= 0 || peOffset > stream.Length - 6)
            {
                return AsioDllMachine.Unknown;
            }

            stream.Position = peOffset;
            if (stream.Read(buf) != 4)
            {
                return AsioDllMachine.Unknown;
            }
            if (buf[0] != (byte)'P' || buf[1] != (byte)'E' || buf[2] != 0 || buf[3] != 0)
            {
                return AsioDllMachine.Unknown;
            }

            // The stream is now just past the signature, so these two bytes are the COFF Machine
            // field.
            if (stream.Read(buf[..2]) != 2)
            {
                return AsioDllMachine.Unknown;
            }
            // These are the PE machine codes for i386, AMD64 and ARM64. Any other machine is
            // reported as Unknown.
            return BitConverter.ToUInt16(buf) switch
            {
                0x014C => AsioDllMachine.X86,
                0x8664 => AsioDllMachine.X64,
                0xAA64 => AsioDllMachine.Arm64,
                _ => AsioDllMachine.Unknown,
            };
        }
        catch
        {
            // A driver DLL we cannot read is treated as "we don't know", never a crash.
            return AsioDllMachine.Unknown;
        }
    }
}
