/*
 * Drives an ASIO driver's COM object by calling its vtable entries directly through unmanaged
 * function pointers, with no COM interop interface declared. CreateDriver sets up COM on the
 * calling thread and returns the raw object pointer, which every other method takes as its first
 * argument. Each wrapper reads a fixed slot index through Slot and calls it with the object as the
 * implicit first argument. Out values pass through stack locals whose addresses go to the driver
 * and are copied out afterwards. GetSamplePosition also reorders the two 32-bit halves through
 * Recombine.
 */
using System.Runtime.InteropServices;

namespace FenleNo.Core.Native;

/// <summary>ASIO driver access over raw COM.</summary>
internal static unsafe class AsioNative
{
    /// <summary>
    /// Status codes the driver calls return; AseSuccess is a second, non-zero success value, so not
    /// every non-zero result is a failure.
    /// </summary>
    internal const int AseOk = 0;
    internal const int AseSuccess = 0x3F4847A0;
    internal const int AseNotPresent = -1000;
    internal const int AseHwMalfunction = -999;
    internal const int AseInvalidParameter = -998;
    internal const int AseInvalidMode = -997;
    internal const int AseSpNotAdvancing = -996;
    internal const int AseNoClock = -995;
    internal const int AseNoMemory = -994;

    /// <summary>
    /// Values the driver reports in ChannelInfo.SampleType.
    /// </summary>
    internal const int SampleTypeInt16Lsb = 16;
    internal const int SampleTypeInt24Lsb = 17;
    internal const int SampleTypeInt32Lsb = 18;
    internal const int SampleTypeDsdInt8Lsb1 = 32;
    internal const int SampleTypeDsdInt8Msb1 = 33;
    internal const int SampleTypeDsdInt8Ner8 = 40;

    /// <summary>
    /// Selectors for Future; the IoFormat values below go in IoFormat.FormatType.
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

    /// <summary>
    /// The caller sets IsInput and ChannelNum for each entry before CreateBuffers, and the driver
    /// writes the two buffer addresses it alternates between.
    /// </summary>
    internal struct BufferInfo
    {
        public int IsInput;
        public int ChannelNum;
        public nint Buffer0;
        public nint Buffer1;
    }

    /// <summary>
    /// The caller sets Channel and IsInput before GetChannelInfo and the driver fills the rest; the
    /// inline 32-byte Name keeps the struct blittable so it can be passed by pointer.
    /// </summary>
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
    /// Sized to 512 bytes so the driver has a full block to write into, even though only FormatType
    /// is read here.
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

    /// <summary>
    /// In-process server only, created in a single-threaded apartment.
    /// </summary>
    private const uint ClsctxInprocServer = 1u;
    private const uint CoinitApartmentThreaded = 2u;

    /// <summary>Creates the driver object over raw COM.</summary>
    internal static nint CreateDriver(Guid clsid, out int hresult)
    {
        CoInitializeEx(nint.Zero, CoinitApartmentThreaded);
        // The class id is also passed as the interface id requested.
        hresult = CoCreateInstance(in clsid, nint.Zero, ClsctxInprocServer, in clsid, out var instance);
        // A negative HRESULT gives a zero pointer; the caller reads the reason from hresult.
        return hresult < 0 ? nint.Zero : instance;
    }

    /// <summary>Calls a slot on the object's vtable.</summary>
    private static void* Slot(nint asio, int index)
    {
        // A COM object's first pointer-sized field points at its vtable, so index counts
        // pointer-sized entries: slot 7 is at byte offset 56 on 64-bit.
        var vtable = *(void***)asio;
        return vtable[index];
    }

    // IASIO vtable, after IUnknown's QueryInterface (0), AddRef (1) and Release (2). ASIO's
    // "long" is 32 bits; the methods are thiscall (the x64 ABI ignores that distinction).
    internal static uint Release(nint asio)
        => ((delegate* unmanaged[Stdcall]<nint, uint>)Slot(asio, 2))(asio);

    internal static int Init(nint asio, nint systemHandle)
        => ((delegate* unmanaged[Thiscall]<nint, nint, int>)Slot(asio, 3))(asio, systemHandle);

    internal static void GetDriverName(nint asio, byte* name)
        => ((delegate* unmanaged[Thiscall]<nint, byte*, void>)Slot(asio, 4))(asio, name);

    internal static void GetErrorMessage(nint asio, byte* message)
        => ((delegate* unmanaged[Thiscall]<nint, byte*, void>)Slot(asio, 6))(asio, message);

    internal static int Start(nint asio)
        => ((delegate* unmanaged[Thiscall]<nint, int>)Slot(asio, 7))(asio);

    internal static int Stop(nint asio)
        => ((delegate* unmanaged[Thiscall]<nint, int>)Slot(asio, 8))(asio);

    internal static int GetChannels(nint asio, out int inputs, out int outputs)
    {
        int i, o;
        // The driver writes into these stack locals, which are copied into the out parameters
        // after it returns.
        var rc = ((delegate* unmanaged[Thiscall]<nint, int*, int*, int>)Slot(asio, 9))(asio, &i, &o);
        (inputs, outputs) = (i, o);
        return rc;
    }

    internal static int GetLatencies(nint asio, out int input, out int output)
    {
        int i, o;
        var rc = ((delegate* unmanaged[Thiscall]<nint, int*, int*, int>)Slot(asio, 10))(asio, &i, &o);
        (input, output) = (i, o);
        return rc;
    }

    internal static int GetBufferSize(nint asio, out int min, out int max, out int preferred, out int granularity)
    {
        int a, b, c, d;
        var rc = ((delegate* unmanaged[Thiscall]<nint, int*, int*, int*, int*, int>)Slot(asio, 11))(asio, &a, &b, &c, &d);
        (min, max, preferred, granularity) = (a, b, c, d);
        return rc;
    }

    internal static int CanSampleRate(nint asio, double rate)
        => ((delegate* unmanaged[Thiscall]<nint, double, int>)Slot(asio, 12))(asio, rate);

    internal static int GetSampleRate(nint asio, out double rate)
    {
        double r;
        var rc = ((delegate* unmanaged[Thiscall]<nint, double*, int>)Slot(asio, 13))(asio, &r);
        rate = r;
        return rc;
    }

    internal static int SetSampleRate(nint asio, double rate)
        => ((delegate* unmanaged[Thiscall]<nint, double, int>)Slot(asio, 14))(asio, rate);

    /// <summary>getSamplePosition: the sample count and the system time in nanoseconds.</summary>
    internal static int GetSamplePosition(nint asio, out long samples, out long timeStamp)
    {
        // Read as raw 64-bit values, then put into order by Recombine.
        ulong s, t;
        var rc = ((delegate* unmanaged[Thiscall]<nint, ulong*, ulong*, int>)Slot(asio, 17))(asio, &s, &t);
        (samples, timeStamp) = (Recombine(s), Recombine(t));
        return rc;
    }

    internal static int GetChannelInfo(nint asio, ref ChannelInfo info)
    {
        // Pins info so the pointer stays valid for the duration of the native call.
        fixed (ChannelInfo* p = &info)
            return ((delegate* unmanaged[Thiscall]<nint, ChannelInfo*, int>)Slot(asio, 18))(asio, p);
    }

    /// <summary>
    /// infos holds channels entries, and the driver fills Buffer0 and Buffer1 in each.
    /// </summary>
    internal static int CreateBuffers(nint asio, BufferInfo* infos, int channels, int bufferSize, void* callbacks)
        => ((delegate* unmanaged[Thiscall]<nint, BufferInfo*, int, int, void*, int>)Slot(asio, 19))(asio, infos, channels, bufferSize, callbacks);

    internal static int DisposeBuffers(nint asio)
        => ((delegate* unmanaged[Thiscall]<nint, int>)Slot(asio, 20))(asio);

    /// <summary>
    /// For the format selectors, parameter points at an IoFormat.
    /// </summary>
    internal static int Future(nint asio, int selector, void* parameter)
        => ((delegate* unmanaged[Thiscall]<nint, int, void*, int>)Slot(asio, 22))(asio, selector, parameter);

    internal static int OutputReady(nint asio)
        => ((delegate* unmanaged[Thiscall]<nint, int>)Slot(asio, 23))(asio);

    /// <summary>Turns a raw 64-bit read of an ASIO sample position into its value.</summary>
    /// <remarks>
    /// ASIO stores the high word first, so the two halves of a raw little-endian read are swapped.
    /// </remarks>
    private static long Recombine(ulong raw)
    {
        // Example: raw 0x0000000100000002 has low half 2 and high half 1, giving
        // 0x0000000200000001; unchecked makes a value with the top bit set come out negative
        // instead of throwing.
        return unchecked((long)((raw & 0xFFFFFFFFu) << 32 | raw >> 32));
    }
}
