using System.Runtime.InteropServices;

namespace FenleNo.Core.Native;

/// <summary>ASIO driver access over raw COM.</summary>
internal static unsafe class AsioNative
{
    internal const int AseOk = 0;
    /// <summary>
    /// Some calls return this value for success instead of AseOk, so callers compare against both.
    /// </summary>
    internal const int AseSuccess = 0x3F4847A0;
    internal const int AseNotPresent = -1000;
    internal const int AseHwMalfunction = -999;
    internal const int AseInvalidParameter = -998;
    internal const int AseInvalidMode = -997;
    internal const int AseSpNotAdvancing = -996;
    internal const int AseNoClock = -995;
    internal const int AseNoMemory = -994;

    internal const int SampleTypeInt16Lsb = 16;
    internal const int SampleTypeInt24Lsb = 17;
    internal const int SampleTypeInt32Lsb = 18;
    internal const int SampleTypeDsdInt8Lsb1 = 32;
    internal const int SampleTypeDsdInt8Msb1 = 33;
    internal const int SampleTypeDsdInt8Ner8 = 40;

    /// <summary>
    /// Selectors are passed to the driver's future call; SetIoFormat switches between IoFormatPcm
    /// and IoFormatDsd.
    /// </summary>
    internal const int SelectorSetIoFormat = 0x23111961;
    internal const int SelectorGetIoFormat = 0x23111983;
    internal const int SelectorCanDoIoFormat = 0x23112004;
    internal const int IoFormatInvalid = -1;
    internal const int IoFormatPcm = 0;
    internal const int IoFormatDsd = 1;

    internal const int MessageSelectorSupported = 1;
    internal const int MessageEngineVersion = 2;
    internal const int MessageResetRequest = 3;
    internal const int MessageBufferSizeChange = 4;
    internal const int MessageResyncRequest = 5;
    internal const int MessageLatenciesChanged = 6;
    internal const int MessageSupportsTimeInfo = 7;

    internal struct BufferInfo
    {
        public int IsInput;
        public int ChannelNum;
        public nint Buffer0;
        public nint Buffer1;
    }

    internal struct ChannelInfo
    {
        public int Channel;
        public int IsInput;
        public int IsActive;
        public int ChannelGroup;
        public int SampleType;
        public unsafe fixed byte Name[32];
    }

    /// <summary>
    /// Size is fixed at 512 bytes so the driver can write its full structure beyond FormatType
    /// without overrunning it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 512)]
    internal struct IoFormat
    {
        public int FormatType;
    }

    /// <summary>The window handle passed to the driver's <c>Init</c>.</summary>
    [DllImport("user32.dll")]
    internal static extern nint GetDesktopWindow();

    [DllImport("ole32.dll")]
    private static extern int CoCreateInstance(
        in Guid clsid, nint outer, uint context, in Guid iid, out nint instance);

    [DllImport("ole32.dll")]
    private static extern int CoInitializeEx(nint reserved, uint model);

    private const uint ClsctxInprocServer = 1u;
    private const uint CoinitApartmentThreaded = 2u;

    /// <summary>Creates the driver object over raw COM.</summary>
    internal static nint CreateDriver(Guid clsid, out int hresult)
    {
        // The result is ignored, so a thread already initialised in another model still goes on to
        // create the driver.
        CoInitializeEx(nint.Zero, CoinitApartmentThreaded);
        // The class id is also passed as the interface id; the returned pointer is used directly
        // as the driver's vtable owner.
        hresult = CoCreateInstance(in clsid, nint.Zero, ClsctxInprocServer, in clsid, out var instance);
        return hresult < 0 ? nint.Zero : instance;
    }

    /// <summary>Calls a slot on the object's vtable.</summary>
    private static void* Slot(nint asio, int index)
    {
        // The first field of a COM object is its vtable pointer; index counts slots from the start
        // of that table.
        var vtable = *(void***)asio;
        return vtable[index];
    }

    /// <summary>Turns a raw 64-bit read of an ASIO sample position into its value.</summary>
    /// <remarks>
    /// ASIO stores the high word first, so the two halves of a raw little-endian read are swapped.
    /// </remarks>
    private static long Recombine(ulong raw)
    {
        // For raw 0x00000005_00000001 the result is 0x00000001_00000005: low word moved high and
        // high word moved low.
        return unchecked((long)((raw & 0xFFFFFFFFu) << 32 | raw >> 32));
    }
}
