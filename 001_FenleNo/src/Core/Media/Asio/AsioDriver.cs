using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Asio;

/// <summary>
/// An ASIO driver instance.
///
/// The callbacks carry no context pointer, so only one driver is live per
/// process, and that is enforced.
/// </summary>
public sealed partial class AsioDriver : IDisposable
{
    // ASIO error codes.
    private const int AseOk = 0;
    /// <summary>
    /// A second success code, distinct from AseOk. CanDoDsd and SetIoFormat count either code as
    /// success; the other calls accept only AseOk.
    /// </summary>
    private const int AseSuccess = 0x3F4847A0;
    private const int AseNotPresent = -1000;
    private const int AseHWMalfunction = -999;
    private const int AseInvalidParameter = -998;
    private const int AseInvalidMode = -997;
    private const int AseSPNotAdvancing = -996;
    private const int AseNoClock = -995;
    private const int AseNoMemory = -994;

    // ASIOFuture selectors and IO format types.
    private const int FutureSetIoFormat = 0x23111961;
    private const int FutureCanDoIoFormat = 0x23112004;
    private const int IoFormatPcm = 0;
    private const int IoFormatDsd = 1;

    // asioMessage selectors.
    private const int MessageSelectorSupported = 1;
    private const int MessageEngineVersion = 2;
    private const int MessageResetRequest = 3;
    private const int MessageSupportsTimeInfo = 7;

    private const int ErrorMessageBufferSize = 256;
    private const int ChannelNameCapacity = 32;

    // Shared by the unmanaged callback thunks, which carry no context pointer.
    private static readonly object LiveGate = new();
    /// <summary>
    /// The live instance that the static thunks forward to. It is set by TryLoad and Adopt and
    /// cleared by Dispose, always under LiveGate.
    /// </summary>
    private static AsioDriver? _live;

    private readonly Action<string>? _log;
    private nint _asio;
    private unsafe AsioNative.BufferInfo* _bufferInfos;
    private int _bufferInfoCount;

    /// <summary>Host buffer pointers per channel; empty once the buffers are freed.</summary>
    public nint[][] ChannelBuffers { get; private set; } = Array.Empty<nint[]>();

    /// <summary>Fires on the driver's audio thread, at hardware buffer cadence.</summary>
    public Action<int>? BufferSwitch;

    /// <summary>Raised on the thread pool when the driver sends a reset request.</summary>
    public Action? ResetRequested;

    private AsioDriver(nint asio, Action<string>? log)
    {
        _asio = asio;
        _log = log;
    }

    /// <summary>
    /// Loads and instantiates a driver by CLSID. Returns null when the entry has
    /// no CLSID, another driver is already live, or creation fails.
    /// </summary>
    public static AsioDriver? TryLoad(AsioDriverEntry entry, Action<string>? log)
    {
        if (entry.Clsid is not { } clsid)
            return null;

        // The check of _live and its assignment happen under one lock, so two concurrent loads
        // cannot both create a driver.
        lock (LiveGate)
        {
            if (_live is not null)
            {
                log?.Invoke($"[asio] cannot load {entry.Name}: another ASIO driver is active");
                return null;
            }

            // Creation runs inside the lock, and _live is set only when a handle comes back, so a
            // failed creation leaves no driver live.
            var handle = AsioNative.CreateDriver(clsid, out var hr);
            if (handle == nint.Zero)
            {
                log?.Invoke($"[asio] {entry.Name}: CoCreateInstance failed 0x{hr:X8}");
                return null;
            }

            return _live = new AsioDriver(handle, log);
        }
    }

    /// <summary>Wraps an ASIO driver this process did not create itself.
    ///
    /// Returns null and takes nothing when this process already holds a driver.</summary>
    public static AsioDriver? Adopt(nint asio, Action<string>? log)
    {
        lock (LiveGate)
        {
            // When a driver is already live, the caller keeps ownership of the handle, and nothing
            // here will release it.
            return _live is not null ? null : _live = new AsioDriver(asio, log);
        }
    }

    /// <summary>ASIO_init.</summary>
    public bool Init(nint windowHandle) =>
        AsioNative.Init(_asio, windowHandle) != 0;

    public unsafe string? DriverName
    {
        get
        {
            // The name is cut at 64 bytes if the driver writes no terminator within them.
            var buffer = stackalloc byte[64];
            AsioNative.GetDriverName(_asio, buffer);
            return ReadCString(buffer, 64);
        }
    }

    public unsafe string? ErrorMessage
    {
        get
        {
            var buffer = stackalloc byte[ErrorMessageBufferSize];
            AsioNative.GetErrorMessage(_asio, buffer);
            return ReadCString(buffer, ErrorMessageBufferSize);
        }
    }

    /// <summary>
    /// True when the driver accepts the DSD IO format.
    /// </summary>
    public unsafe bool CanDoDsd()
    {
        var format = new AsioNative.IoFormat { FormatType = IoFormatDsd };
        var rc = AsioNative.Future(_asio, FutureCanDoIoFormat, &format);
        // Either success code counts, since drivers report acceptance of a future selector with
        // either one.
        return rc == AseOk || rc == AseSuccess;
    }

    /// <summary>Switches the driver between the DSD and the PCM IO format.</summary>
    public unsafe bool SetIoFormat(bool dsd)
    {
        var format = new AsioNative.IoFormat
        {
            FormatType = dsd ? IoFormatDsd : IoFormatPcm
        };
        var rc = AsioNative.Future(_asio, FutureSetIoFormat, &format);
        return rc == AseOk || rc == AseSuccess;
    }

    /// <summary>ASIOSampleRate is an IEEE 64-bit double in ASIO's own ABI.</summary>
    public bool CanSampleRate(double rate) => AsioNative.CanSampleRate(_asio, rate) == AseOk;
    public bool SetSampleRate(double rate) => AsioNative.SetSampleRate(_asio, rate) == AseOk;

    public double? CurrentSampleRate =>
        AsioNative.GetSampleRate(_asio, out var rate) == AseOk ? rate : null;

    public (int Inputs, int Outputs)? Channels =>
        AsioNative.GetChannels(_asio, out var inputs, out var outputs) == AseOk
            ? (inputs, outputs)
            : null;

    public (int Min, int Max, int Preferred, int Granularity)? BufferSizes =>
        AsioNative.GetBufferSize(_asio, out var min, out var max, out var preferred, out var granularity) == AseOk
            ? (min, max, preferred, granularity)
            : null;

    public (int Input, int Output)? Latencies =>
        AsioNative.GetLatencies(_asio, out var input, out var output) == AseOk
            ? (input, output)
            : null;

    public unsafe AsioChannelDescription? DescribeOutputChannel(int index)
    {
        var info = new AsioNative.ChannelInfo { Channel = index, IsInput = 0 };
        if (AsioNative.GetChannelInfo(_asio, ref info) != AseOk)
            return null;
        // Only the first 32 bytes of the channel name are read, with or without a terminator.
        return new AsioChannelDescription(index, info.SampleType, ReadCString(info.Name, ChannelNameCapacity));
    }

    /// <summary>The driver's current sample position.</summary>
    public long? SamplePosition =>
        AsioNative.GetSamplePosition(_asio, out var block, out var time) == AseOk
            ? block
            : null;

    /// <summary>When set, SignalOutputReady is forwarded to the driver.</summary>
    public bool UsesOutputReady { get; private set; }

    public bool Start() => Guarded(AsioNative.Start, "start");
    public bool Stop() => Guarded(AsioNative.Stop, "stop");

    /// <summary>Tells the driver the buffers rendered in response to the last
    /// BufferSwitch are ready. Only forwarded when UsesOutputReady is set.</summary>
    public void SignalOutputReady()
    {
        // When the flag is false, the call is a no-op.
        if (UsesOutputReady)
            AsioNative.OutputReady(_asio);
    }

    /// <summary>
    /// Logs failures under the given name, and returns true only for AseOk.
    /// </summary>
    private bool Guarded(Func<nint, int> call, string name)
    {
        var rc = call(_asio);
        if (rc != AseOk)
            _log?.Invoke($"[asio] {name} failed: {Describe(rc)}");
        return rc == AseOk;
    }

    // Unmanaged thunks: the ASIO callback set, resolved back to the live instance.

    [UnmanagedCallersOnly]
    private static void OnBufferSwitch(int bufferIndex, int directProcess)
    {
        // Reads _live without the lock. After Dispose clears _live or BufferSwitch, a late
        // callback does nothing.
        _live?.BufferSwitch?.Invoke(bufferIndex);
    }

    [UnmanagedCallersOnly]
    private static void OnSampleRateDidChange(double rate) { }

    [UnmanagedCallersOnly]
    private static unsafe int OnAsioMessage(int selector, int value, void* message, double* opt)
    {
        switch (selector)
        {
            case MessageSelectorSupported:
                // Answers the selector-supported query: 1 only for the three selectors handled
                // below.
                return value switch
                {
                    MessageEngineVersion
                        or MessageResetRequest
                        or MessageSupportsTimeInfo => 1,
                    _ => 0
                };

            // The host implements ASIO 2.
            case MessageEngineVersion:
                return 2;

            case MessageResetRequest:
                // A local copy, so a Dispose that clears _live between the null check and the
                // queueing cannot cause a null reference.
                var driver = _live;
                if (driver is null)
                    return 0;
                // The handler runs on the thread pool, not on the driver's callback thread. The
                // driver is passed as state, so the static lambda captures nothing.
                ThreadPool.QueueUserWorkItem(static target =>
                {
                    (target as AsioDriver)?.ResetRequested?.Invoke();
                }, driver);
                // Returning 1 tells the driver that the reset request was accepted.
                return 1;

            case MessageSupportsTimeInfo:
                return 1;
        }

        return 0;
    }

    [UnmanagedCallersOnly]
    private static unsafe void* OnBufferSwitchTimeInfo(void* time, int bufferIndex, int directProcess)
    {
        _live?.BufferSwitch?.Invoke(bufferIndex);
        // The time-info pointer is handed back to the driver unchanged.
        return time;
    }

    /// <summary>
    /// Each pointer is nulled after it is freed, so a repeated call frees nothing twice.
    /// </summary>
    private unsafe void FreeBuffers()
    {
        if (_bufferInfos != null)
        {
            NativeMemory.Free(_bufferInfos);
            _bufferInfos = null;
            _bufferInfoCount = 0;
        }

        if (_callbacks != null)
        {
            NativeMemory.Free(_callbacks);
            _callbacks = null;
        }

        ChannelBuffers = Array.Empty<nint[]>();
    }

    public void Dispose()
    {
        lock (LiveGate)
        {
            // A zero handle marks the driver as already disposed, so a second Dispose returns
            // here.
            if (_asio == nint.Zero)
                return;

            // Detach the callbacks before Stop/Release, so a late callback from the
            // driver's own thread is a no-op.
            BufferSwitch = null;
            ResetRequested = null;

            // Any exception is logged, not rethrown, so the handle still gets zeroed and _live
            // still gets cleared below.
            try
            {
                AsioNative.Stop(_asio);
                // The driver's buffers are disposed only when any were created.
                if (_bufferInfoCount > 0)
                    AsioNative.DisposeBuffers(_asio);
                AsioNative.Release(_asio);
            }
            catch (Exception ex)
            {
                _log?.Invoke($"[asio] release failed: {ex.Message}");
            }

            _asio = nint.Zero;
            FreeBuffers();

            // _live is cleared only when it refers to this instance, so it never detaches another
            // instance.
            if (ReferenceEquals(_live, this))
                _live = null;
        }
    }

    private static unsafe string? ReadCString(byte* buffer, int capacity)
    {
        var length = 0;
        // The scan stops at capacity. A buffer with no NUL is read in full: 64 bytes give a
        // 64-character name, with no read past the end.
        while (length < capacity && buffer[length] != 0)
            length++;
        return System.Text.Encoding.UTF8.GetString(buffer, length);
    }

    /// <summary>
    /// Unknown codes fall back to their numeric value, for example "ASIO error -1".
    /// </summary>
    internal static string Describe(int asioError) => asioError switch
    {
        AseOk => "ASE_OK",
        AseSuccess => "ASE_SUCCESS",
        AseNotPresent => "ASE_NotPresent",
        AseHWMalfunction => "ASE_HWMalfunction",
        AseInvalidParameter => "ASE_InvalidParameter",
        AseInvalidMode => "ASE_InvalidMode",
        AseSPNotAdvancing => "ASE_SPNotAdvancing",
        AseNoClock => "ASE_NoClock",
        AseNoMemory => "ASE_NoMemory",
        _ => $"ASIO error {asioError}",
    };
}
