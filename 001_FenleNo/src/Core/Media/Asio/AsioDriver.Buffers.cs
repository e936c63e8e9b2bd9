using System.Runtime.InteropServices;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Asio;

/// <summary>Buffer creation: the output channels' double buffers and the ASIOCallbacks block.</summary>
public sealed partial class AsioDriver
{
    /// <summary>ASIOCallbacks: bufferSwitch, sampleRateDidChange, asioMessage, bufferSwitchTimeInfo.</summary>
    private unsafe nint* _callbacks;

    /// <summary>
    /// Creates double buffers of <paramref name="bufferSize"/> samples for the first
    /// <paramref name="channels"/> outputs and fills <see cref="ChannelBuffers"/>.
    /// </summary>
    public unsafe bool CreateBuffers(int channels, int bufferSize)
    {
        // Buffers from an earlier call are handed back to the driver before their memory goes.
        if (_bufferInfoCount > 0) AsioNative.DisposeBuffers(_asio);
        FreeBuffers();
        _bufferInfos = (AsioNative.BufferInfo*)NativeMemory.AllocZeroed((nuint)channels, (nuint)sizeof(AsioNative.BufferInfo));
        for (var i = 0; i < channels; i++)
            _bufferInfos[i] = new AsioNative.BufferInfo { IsInput = 0, ChannelNum = i };

        // The callbacks block must outlive the buffers; the driver keeps the pointer.
        _callbacks = (nint*)NativeMemory.Alloc(4, (nuint)sizeof(nint));
        _callbacks[0] = (nint)(delegate* unmanaged<int, int, void>)&OnBufferSwitch;
        _callbacks[1] = (nint)(delegate* unmanaged<double, void>)&OnSampleRateDidChange;
        _callbacks[2] = (nint)(delegate* unmanaged<int, int, void*, double*, int>)&OnAsioMessage;
        _callbacks[3] = (nint)(delegate* unmanaged<void*, int, int, void*>)&OnBufferSwitchTimeInfo;

        var rc = AsioNative.CreateBuffers(_asio, _bufferInfos, channels, bufferSize, _callbacks);
        if (rc != AseOk)
        {
            _log?.Invoke($"[asio] createBuffers({channels} × {bufferSize}) failed: {Describe(rc)}");
            FreeBuffers();
            return false;
        }

        _bufferInfoCount = channels;
        var buffers = new nint[channels][];
        for (var i = 0; i < channels; i++)
            buffers[i] = [_bufferInfos[i].Buffer0, _bufferInfos[i].Buffer1];
        ChannelBuffers = buffers;

        // A driver that implements outputReady answers ASE_OK to it once buffers exist.
        UsesOutputReady = AsioNative.OutputReady(_asio) == AseOk;
        return true;
    }
}
