/*
 * Declares P/Invoke bindings to the native libbluray library, plus C# mirrors of the structures it
 * returns or passes to callbacks. IsAvailable probes once, lazily, whether the library can be
 * loaded; any extern here called without the library throws DllNotFoundException on first use.
 * Pointers the library returns (disc info, title info, overlays) are read by casting them to the
 * sequential structs below, so each struct's field order and types must stay identical to its C
 * counterpart. The delegate types let managed code supply disc I/O, overlay drawing and log output
 * to the library as Cdecl callbacks.
 */
using System.Runtime.InteropServices;

namespace FenleNo.Core.Native;

/// <summary>
/// The parts of libbluray's C API (bluray.h, overlay.h, filesystem.h,
/// log_control.h) that the Blu-ray player calls, with the structures it reads.
/// </summary>
internal static unsafe class BlurayNative
{
    private const string Lib = "libbluray";

    /// <summary>
    /// Lazy runs the probe at most once per process and caches the result. The loaded handle is
    /// thrown away; only whether loading succeeded is kept.
    /// </summary>
    private static readonly Lazy<bool> Loaded = new(() =>
        NativeLibrary.TryLoad(Lib, typeof(BlurayNative).Assembly, null, out _));

    /// <summary>True when the library can be loaded in this process.</summary>
    public static bool IsAvailable => Loaded.Value;

    /// <summary>The library's version as "major.minor.micro".</summary>
    public static string Version
    {
        get
        {
            // Calls the library directly, so reading Version without first checking IsAvailable
            // throws when libbluray is missing.
            bd_get_version(out var major, out var minor, out var micro);
            return $"{major}.{minor}.{micro}";
        }
    }

    // bd_event_e
    public enum BdEvent : uint
    {
        /// <summary>
        /// These numbers must equal the C enum's, because values from BD_EVENT.Event are cast to
        /// this type; the uint base matches that field.
        /// </summary>
        None = 0,
        Error = 1,
        ReadError = 2,
        Encrypted = 3,
        Angle = 4,
        Title = 5,
        Playlist = 6,
        PlayItem = 7,
        Chapter = 8,
        PlayMark = 9,
        EndOfTitle = 10,
        AudioStream = 11,
        IgStream = 12,
        PgTextstStream = 13,
        PipPgTextstStream = 14,
        SecondaryAudioStream = 15,
        SecondaryVideoStream = 16,
        PgTextst = 17,
        PipPgTextst = 18,
        SecondaryAudio = 19,
        SecondaryVideo = 20,
        SecondaryVideoSize = 21,
        PlaylistStop = 22,
        Discontinuity = 23,
        Seek = 24,
        Still = 25,
        StillTime = 26,
        SoundEffect = 27,
        Idle = 28,
        Popup = 29,
        Menu = 30,
        StereoscopicStatus = 31,
        KeyInterestTable = 32,
        UoMaskChanged = 33,
    }

    // bd_overlay_cmd_e
    public enum OverlayCmd : byte
    {
        /// <summary>
        /// Byte-based so that the byte in BD_OVERLAY.Cmd can be cast to it directly.
        /// </summary>
        Init = 0,
        Close = 1,
        Clear = 2,
        Draw = 3,
        Wipe = 4,
        Hide = 5,
        Flush = 6,
    }

    // bd_argb_overlay_cmd_e
    public enum ArgbOverlayCmd : byte
    {
        /// <summary>
        /// Has only four commands; each number equals OverlayCmd's for the same name, so the gaps
        /// between the values are intentional.
        /// </summary>
        Init = 0,
        Close = 1,
        Draw = 3,
        Flush = 6,
    }

    /// <summary>
    /// Filled by bd_read_ext. Event is read as a BdEvent, and what Param means depends on that
    /// event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BD_EVENT
    {
        public uint Event;
        public uint Param;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BLURAY_STREAM_INFO
    {
        public byte CodingType;
        public byte Format;
        public byte Rate;
        public byte CharCode;
        public fixed byte Lang[4];
        public ushort Pid;
        public byte Aspect;
        public byte SubpathId;

        /// <summary>The ISO 639-2 code, such as "eng"; empty when unset.</summary>
        public string Language
        {
            get
            {
                var chars = new char[3];
                var n = 0;
                // Stops at the first zero byte or after three bytes, so the fourth byte is never
                // read. Each byte becomes one char, so the bytes of "eng" followed by 0 give
                // "eng", and a leading 0 gives "".
                for (var i = 0; i < 3 && Lang[i] != 0; i++) chars[n++] = (char)Lang[i];
                return new string(chars, 0, n);
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BLURAY_CLIP_INFO
    {
        /// <summary>
        /// Each stream pointer below addresses an array whose length is the matching count field,
        /// so AudioStreams holds AudioStreamCount entries.
        /// </summary>
        public uint PktCount;
        public byte StillMode;
        public ushort StillTime;
        public byte VideoStreamCount;
        public byte AudioStreamCount;
        public byte PgStreamCount;
        public byte IgStreamCount;
        public byte SecAudioStreamCount;
        public byte SecVideoStreamCount;
        public BLURAY_STREAM_INFO* VideoStreams;
        public BLURAY_STREAM_INFO* AudioStreams;
        public BLURAY_STREAM_INFO* PgStreams;
        public BLURAY_STREAM_INFO* IgStreams;
        public BLURAY_STREAM_INFO* SecAudioStreams;
        public BLURAY_STREAM_INFO* SecVideoStreams;
        public ulong StartTime;
        public ulong InTime;
        public ulong OutTime;
        public fixed byte ClipId[6];
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BLURAY_TITLE_CHAPTER
    {
        public uint Idx;
        public ulong Start;
        public ulong Duration;
        public ulong Offset;
        public uint ClipRef;
    }

    /// <summary>
    /// Read from the pointer that bd_get_title_info or bd_get_playlist_info returns, and valid
    /// until that pointer goes to bd_free_title_info. Clips holds ClipCount entries and Chapters
    /// holds ChapterCount entries; Marks stays untyped, so mark entries are not read through this
    /// struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BLURAY_TITLE_INFO
    {
        public uint Idx;
        public uint Playlist;
        public ulong Duration;
        public uint ClipCount;
        public byte AngleCount;
        public uint ChapterCount;
        public uint MarkCount;
        public BLURAY_CLIP_INFO* Clips;
        public BLURAY_TITLE_CHAPTER* Chapters;
        public IntPtr Marks;
        public byte MvcBaseViewRFlag;
    }

    /// <summary>
    /// Read from the pointer bd_get_disc_info returns. The fixed byte arrays keep the C array sizes
    /// so that every later field stays at its offset. Titles, FirstPlay and TopMenu stay untyped,
    /// so their contents are not read through this struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BLURAY_DISC_INFO
    {
        public byte BlurayDetected;
        public byte* DiscName;
        public byte* UdfVolumeId;
        public fixed byte DiscId[20];
        public byte NoMenuSupport;
        public byte FirstPlaySupported;
        public byte TopMenuSupported;
        public uint NumTitles;
        public IntPtr Titles;
        public IntPtr FirstPlay;
        public IntPtr TopMenu;
        public uint NumHdmvTitles;
        public uint NumBdjTitles;
        public uint NumUnsupportedTitles;
        public byte BdjDetected;
        public byte BdjSupported;
        public byte LibjvmDetected;
        public byte BdjHandled;
        public fixed byte BdjOrgId[9];
        public fixed byte BdjDiscId[33];
        public byte VideoFormat;
        public byte FrameRate;
        public byte ContentExist3D;
        public byte InitialOutputModePreference;
        public fixed byte ProviderData[32];
        public byte AacsDetected;
        public byte LibaacsDetected;
        public byte AacsHandled;
        public int AacsErrorCode;
        public int AacsMkbv;
        public byte BdplusDetected;
        public byte LibbdplusDetected;
        public byte BdplusHandled;
        public byte BdplusGen;
        public uint BdplusDate;
        public byte InitialDynamicRangeType;
    }

    /// <summary>
    /// The layout that BD_OVERLAY.Palette points to; a run's Color value indexes into it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BD_PG_PALETTE_ENTRY
    {
        public byte Y;
        public byte Cr;
        public byte Cb;
        public byte T;
    }

    /// <summary>
    /// One run of an RLE image: Len pixels of the palette entry Color.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BD_PG_RLE_ELEM
    {
        public ushort Len;
        public ushort Color;
    }

    /// <summary>
    /// Reaches managed code as the overlay pointer of an OverlayProcFn. Cmd holds an OverlayCmd
    /// value, X, Y, W and H give the area, and Palette and Img stay raw pointers into library
    /// memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BD_OVERLAY
    {
        public long Pts;
        public byte Plane;
        public byte Cmd;
        public byte PaletteUpdateFlag;
        public ushort X;
        public ushort Y;
        public ushort W;
        public ushort H;
        public IntPtr Palette;
        public IntPtr Img;
    }

    /// <summary>
    /// The ARGB counterpart of BD_OVERLAY: Argb points to the pixel data, and Stride gives the step
    /// from one row to the next.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BD_ARGB_OVERLAY
    {
        public long Pts;
        public byte Plane;
        public byte Cmd;
        public ushort X;
        public ushort Y;
        public ushort W;
        public ushort H;
        public ushort Stride;
        public IntPtr Argb;
    }

    /// <summary>struct bd_file_s: a handle and its function pointers.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BD_FILE_H
    {
        /// <summary>
        /// One IntPtr per function pointer, in the C struct's order, so the layout stays
        /// pointer-sized in both 32-bit and 64-bit processes.
        /// </summary>
        public IntPtr Internal;
        public IntPtr Close;
        public IntPtr Seek;
        public IntPtr Tell;
        public IntPtr Eof;
        public IntPtr Read;
        public IntPtr Write;
    }

    /// <summary>struct bd_dir_s: a handle and its function pointers.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BD_DIR_H
    {
        public IntPtr Internal;
        public IntPtr Close;
        public IntPtr Read;
    }

    /// <summary>
    /// Any delegate handed to the library must stay referenced for as long as the library may call
    /// it, because the marshaled function pointer alone does not keep the delegate from being
    /// collected.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ReadBlocksFn(IntPtr handle, IntPtr buffer, int lba, int numBlocks);

    /// <summary>
    /// relativePath is a native string pointer, so the callback must read it itself. The returned
    /// value is a pointer to a BD_DIR_H that the library will call through.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr OpenDirFn(IntPtr handle, IntPtr relativePath);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr OpenFileFn(IntPtr handle, IntPtr relativePath);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FileCloseFn(IntPtr file);

    /// <summary>
    /// origin takes the C fseek origin values.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long FileSeekFn(IntPtr file, long offset, int origin);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long FileTellFn(IntPtr file);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FileEofFn(IntPtr file);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long FileReadFn(IntPtr file, IntPtr buffer, long size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long FileWriteFn(IntPtr file, IntPtr buffer, long size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DirCloseFn(IntPtr dir);

    /// <summary>Writes one BD_DIRENT (char d_name[256]); 0 = entry, 1 = end, -1 = error.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DirReadFn(IntPtr dir, IntPtr entry);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OverlayProcFn(IntPtr handle, IntPtr overlay);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ArgbOverlayProcFn(IntPtr handle, IntPtr overlay);

    /// <summary>
    /// message is a native C string pointer, so the handler must convert it itself.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DebugHandlerFn(IntPtr message);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_get_version(out int major, out int minor, out int micro);

    /// <summary>
    /// Returns the handle that every other call here takes as bd; bd_close releases it.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr bd_init();

    /// <summary>
    /// Both paths are marshaled as UTF-8, and a null keyfilePath goes to the library as a null
    /// pointer.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_open_disc(IntPtr bd,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string devicePath,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? keyfilePath);

    /// <summary>
    /// The library reads the disc through func, so func must stay alive until bd_close.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_open_stream(IntPtr bd, IntPtr readBlocksHandle, ReadBlocksFn func);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_open_files(IntPtr bd, IntPtr handle, OpenDirFn dirOpen, OpenFileFn fileOpen);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_close(IntPtr bd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr bd_get_disc_info(IntPtr bd);

    /// <summary>
    /// Returns how many titles pass flags and minTitleLength; bd_get_title_info then takes an index
    /// from 0 to one below that count.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint bd_get_titles(IntPtr bd, byte flags, uint minTitleLength);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_get_main_title(IntPtr bd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr bd_get_title_info(IntPtr bd, uint titleIdx, uint angle);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr bd_get_playlist_info(IntPtr bd, uint playlist, uint angle);

    /// <summary>
    /// Frees what bd_get_title_info and bd_get_playlist_info return, including the clip and chapter
    /// arrays reached through it.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_free_title_info(IntPtr titleInfo);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_select_title(IntPtr bd, uint title);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_select_playlist(IntPtr bd, uint playlist);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_select_stream(IntPtr bd, uint streamType, uint streamId, uint enableFlag);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern long bd_get_title_size(IntPtr bd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern long bd_tell(IntPtr bd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern long bd_tell_time(IntPtr bd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern long bd_seek(IntPtr bd, ulong pos);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern long bd_seek_time(IntPtr bd, ulong tick);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_read(IntPtr bd, IntPtr buffer, int length);

    /// <summary>
    /// Works like bd_read, but also hands back one pending event in evt.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_read_ext(IntPtr bd, IntPtr buffer, int length, out BD_EVENT evt);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_read_skip_still(IntPtr bd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_set_player_setting(IntPtr bd, uint idx, uint value);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_set_player_setting_str(IntPtr bd, uint idx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_play(IntPtr bd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_menu_call(IntPtr bd, long pts);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_user_input(IntPtr bd, long pts, uint key);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_mouse_select(IntPtr bd, long pts, ushort x, ushort y);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int bd_set_rate(IntPtr bd, uint rate);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_stop_bdj(IntPtr bd);

    /// <summary>
    /// Passing null for func unregisters the callback. handle is passed back to the callback on
    /// every call, and a registered delegate must outlive its registration.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_register_overlay_proc(IntPtr bd, IntPtr handle, OverlayProcFn? func);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_register_argb_overlay_proc(IntPtr bd, IntPtr handle,
        ArgbOverlayProcFn? func, IntPtr buffer);

    /// <summary>
    /// Takes one handler for the whole process rather than per disc, so the delegate must stay
    /// referenced for as long as it is set.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_set_debug_handler(DebugHandlerFn? handler);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void bd_set_debug_mask(uint mask);
}
