namespace FenleNo.Core.Services;

/// <summary>Helpers for reading TIFF-structured bytes in either byte order.</summary>
internal static class RawBytes
{
    /// <summary>Byte width of one element of a TIFF field type, or null for an unknown type.</summary>
    public static int? TypeSize(ushort type)
    {
        // Type codes follow the TIFF field types; 8-byte types are the rational and double pairs.
        switch (type)
        {
            case 1:
            case 2:
            case 6:
            case 7:
                return 1;
            case 3:
            case 8:
                return 2;
            case 4:
            case 9:
            case 11:
            case 13:
                return 4;
            case 5:
            case 10:
            case 12:
                return 8;
            default:
                return null;
        }
    }

    /// <summary>Reads an unsigned 16-bit value; 0 when out of range.</summary>
    public static int Rd16(byte[] b, int i, bool le)
    {
        // Out-of-range reads give 0 instead of throwing, so a truncated or corrupt file parses as
        // zeros.
        if (i < 0 || i + 2 > b.Length) return 0;
        if (!le) return b[i] << 8 | b[i + 1];
        return b[i] | b[i + 1] << 8;
    }

    /// <summary>Reads an unsigned 32-bit value; 0 when out of range.</summary>
    public static long Rd32(byte[] b, int i, bool le)
    {
        if (i < 0 || i + 4 > b.Length) return 0L;
        // The cast to uint keeps a set top bit from coming out as a negative long.
        return (uint)(le
            ? b[i] | b[i + 1] << 8 | b[i + 2] << 16 | b[i + 3] << 24
            : b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
    }
}
