/*
 * Collects type/data pairs, then on the first read of Pointer lays them out in one unmanaged block
 * as 16-byte entries followed by a zeroed terminator. Values added through AddInt, AddInt2,
 * AddSize and AddString are copied into memory the object owns and frees on Dispose. Pointers
 * passed straight to Add are not owned. The block is built once, so entries added after Pointer is
 * read are left out.
 */
using System.Runtime.InteropServices;

namespace FenleNo.Core.Media.Live.Producers;

/// <summary>
/// Builds an mpv_render_param array (type+pointer pairs, ending with type 0)
/// in unmanaged memory for the software renderer API.
/// </summary>
internal sealed class MpvRenderParams : IDisposable
{
    public const int ApiType = 1;
    public const int SkipRendering = 13; // MPV_RENDER_PARAM_SKIP_RENDERING -> int flag
    public const int SwSize = 17;        // int[2]
    public const int SwFormat = 18;      // NUL-terminated string
    public const int SwStride = 19;      // size_t
    public const int SwPointer = 20;     // void*
    public const ulong UpdateFrame = 1;  // MPV_RENDER_UPDATE_FRAME

    /// <summary>
    /// Each entry holds the type at offset 0 and the data pointer at offset 8.
    /// </summary>
    private const int EntrySize = 16;    // mpv_render_param: int type + padding + void*
    private readonly List<(int type, nint data)> _entries = new();
    private readonly List<nint> _owned = new();
    private nint _block;

    /// <summary>Pointer to the (entries + terminator) array; valid until Dispose.</summary>
    public nint Pointer
    {
        get
        {
            if (_block != nint.Zero) return _block;

            // Three entries give 16 * 4 = 64 bytes, and the last 16 bytes form the terminator.
            int bytes = EntrySize * (_entries.Count + 1);
            _block = Marshal.AllocCoTaskMem(bytes);
            // Zero-filling first leaves the padding after each type and the whole terminator entry
            // at zero.
            for (int off = 0; off < bytes; off += sizeof(long))
                Marshal.WriteInt64(_block, off, 0);
            for (int i = 0; i < _entries.Count; i++)
            {
                Marshal.WriteInt32(_block, i * EntrySize, _entries[i].type);
                Marshal.WriteIntPtr(_block, i * EntrySize + 8, _entries[i].data);
            }
            // final entry stays {0, null} = terminator
            return _block;
        }
    }

    public void Add(int type, nint data) => _entries.Add((type, data));

    public void AddInt(int type, int value)
    {
        nint p = Own(Marshal.AllocCoTaskMem(4));
        Marshal.WriteInt32(p, value);
        Add(type, p);
    }

    public void AddInt2(int type, int a, int b)
    {
        nint p = Own(Marshal.AllocCoTaskMem(8));
        Marshal.WriteInt32(p, 0, a);
        Marshal.WriteInt32(p, 4, b);
        Add(type, p);
    }

    public void AddSize(int type, long value)
    {
        nint p = Own(Marshal.AllocCoTaskMem(8));
        Marshal.WriteInt64(p, value);
        Add(type, p);
    }

    public void AddString(int type, string value) => Add(type, Own(Marshal.StringToCoTaskMemUTF8(value)));

    private nint Own(nint p)
    {
        _owned.Add(p);
        return p;
    }

    public void Dispose()
    {
        // Both the array block and every copied value are freed. Pointers given to Add are left to
        // their owners.
        if (_block != nint.Zero) Marshal.FreeCoTaskMem(_block);
        _block = nint.Zero;
        foreach (var p in _owned) Marshal.FreeCoTaskMem(p);
        _owned.Clear();
    }
}
