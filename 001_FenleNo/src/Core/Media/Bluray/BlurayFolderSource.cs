using System.Buffers;
using System.Runtime.InteropServices;
using System.Text;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Serves a <see cref="BlurayFolder"/> to libbluray through its file and
/// directory callbacks. These are callbacks into C, so a managed exception
/// must never escape: each one catches and answers with a failure code.
///
/// The number the native structures carry is the value of a GCHandle to the
/// managed reader, read back unchanged when libbluray calls in. Writing is
/// refused.
/// </summary>
internal sealed class BlurayFolderSource : IDisposable
{
    public BlurayFolderSource(BlurayFolder folder)
    {
        _folder = folder;

        // The first argument is not used.
        OpenDir = (_, path) => OpenDirectory(Marshal.PtrToStringUTF8(path));
        // Unlike the static callbacks below, these delegates belong to this instance. The source
        // must stay reachable for as long as libbluray can still open files through them. A null
        // native path arrives as null.
        OpenFile = (_, path) => OpenFileAt(Marshal.PtrToStringUTF8(path));
    }

    private readonly BlurayFolder _folder;
    private readonly object _gate = new();

    public BlurayFolder Folder => _folder;

    /// <summary>
    /// The two callbacks handed to libbluray to open a directory or a file
    /// of the disc folder.
    /// </summary>
    public BlurayNative.OpenDirFn OpenDir { get; }
    public BlurayNative.OpenFileFn OpenFile { get; }

    /// <summary>
    /// Everything that still holds a reader, kept so a disc torn down with a
    /// file open can give them back rather than leak them.
    /// </summary>
    private readonly List<Handle> _handles = new();

    private bool _disposed;

    private nint OpenFileAt(string? relative)
    {
        if (relative is null) return IntPtr.Zero;

        var entry = _folder.Find(relative);
        // Both a missing path and a folder fail the open.
        if (entry is not { IsDirectory: false }) return IntPtr.Zero;

        Stream stream;
        try
        {
            var url = _folder.UrlFor(entry.Value.Path);

            // Anything starting "http", including https, is read over the network with the listed
            // size. Otherwise the address is a disk path from a local folder.
            stream = url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? HttpRangeStream.Open(url, entry.Value.Size)
                : new FileStream(url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 64 * 1024);
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[bluray] {entry.Value.Path} could not be opened: {ex.Message}");
            return IntPtr.Zero;
        }

        var handle = new FileHandle(stream);
        // Behind reads the token from the structure's first pointer-sized slot, so Internal must
        // be the field at that offset.
        return Publish(handle, new BlurayNative.BD_FILE_H
        {
            Internal = handle.Token,
            Close = FileClosePointer,
            Seek = FileSeekPointer,
            Tell = FileTellPointer,
            Eof = FileEofPointer,
            Read = FileReadPointer,
            Write = FileWritePointer,
        });
    }

    private nint OpenDirectory(string? relative)
    {
        if (relative is null) return IntPtr.Zero;

        // "" on its own is how the root is named, and it is in the folder.
        var children = _folder.Children(relative);
        if (children is null) return IntPtr.Zero;

        // A copy, so walking one directory handle never depends on the folder's shared list.
        var handle = new DirectoryHandle(children.ToArray());
        return Publish(handle, new BlurayNative.BD_DIR_H
        {
            Internal = handle.Token,
            Close = DirectoryClosePointer,
            Read = DirectoryReadPointer,
        });
    }

    /// <summary>
    /// Allocates the native structure the caller is handed, and binds the
    /// handle to both the structure and to this instance, or refuses once the
    /// source has been disposed. Returns IntPtr.Zero on the refused path.
    /// </summary>
    private nint Publish<T>(Handle handle, T layout) where T : struct
    {
        var native = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        Marshal.StructureToPtr(layout, native, fDeleteOld: false);
        handle.Native = native;
        // Owner is set before the handle is published, so a close arriving at any later point can
        // remove it from the list.
        handle.Owner = this;

        lock (_gate)
        {
            if (_disposed)
            {
                // Refusing still frees the structure, the GCHandle and the stream.
                handle.Release();
                return IntPtr.Zero;
            }
            _handles.Add(handle);
        }
        return native;
    }

    private void Forget(Handle handle)
    {
        // Removing a handle that Dispose already cleared does nothing.
        lock (_gate) _handles.Remove(handle);
    }

    /// <summary>
    /// Ends every handle this disc still holds and refuses any that arrive
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
        List<Handle> outstanding;
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            outstanding = _handles.ToList();
            _handles.Clear();
        }

        // Released outside the lock. Release is idempotent, so a close from libbluray racing with
        // this frees once.
        foreach (var handle in outstanding) handle.Release();
    }

    // The managed handle behind a native structure, found through the
    // GCHandle value stored at its start; null when there is none.
    private static T? Behind<T>(nint structure) where T : Handle
    {
        if (structure == IntPtr.Zero) return null;
        var token = Marshal.ReadIntPtr(structure);
        if (token == IntPtr.Zero) return null;
        // The "as" cast also yields null when a directory structure reaches a file callback, or
        // the reverse.
        try { return GCHandle.FromIntPtr(token).Target as T; }
        catch { return null; }
    }

    // The delegates are held in static fields, because these are what the C
    // runtime calls for the rest of the process; a local held only during
    // setup is collectable before the disc has opened.

    private static readonly BlurayNative.FileCloseFn FileCloseCallback = CloseFile;
    private static readonly BlurayNative.FileSeekFn FileSeekCallback = SeekFile;
    private static readonly BlurayNative.FileTellFn FileTellCallback = TellFile;
    private static readonly BlurayNative.FileEofFn FileEofCallback = FileAtEnd;
    private static readonly BlurayNative.FileReadFn FileReadCallback = ReadFile;
    private static readonly BlurayNative.FileWriteFn FileWriteCallback = WriteFile;
    private static readonly BlurayNative.DirCloseFn DirectoryCloseCallback = CloseDirectory;
    private static readonly BlurayNative.DirReadFn DirectoryReadCallback = ReadDirectory;

    private static readonly nint FileClosePointer = Marshal.GetFunctionPointerForDelegate(FileCloseCallback);
    private static readonly nint FileSeekPointer = Marshal.GetFunctionPointerForDelegate(FileSeekCallback);
    private static readonly nint FileTellPointer = Marshal.GetFunctionPointerForDelegate(FileTellCallback);
    private static readonly nint FileEofPointer = Marshal.GetFunctionPointerForDelegate(FileEofCallback);
    private static readonly nint FileReadPointer = Marshal.GetFunctionPointerForDelegate(FileReadCallback);
    private static readonly nint FileWritePointer = Marshal.GetFunctionPointerForDelegate(FileWriteCallback);
    private static readonly nint DirectoryClosePointer = Marshal.GetFunctionPointerForDelegate(DirectoryCloseCallback);
    private static readonly nint DirectoryReadPointer = Marshal.GetFunctionPointerForDelegate(DirectoryReadCallback);

    /// <summary>
    /// The C whence values for set, current and end.
    /// </summary>
    private const int SeekSet = 0, SeekCurrent = 1, SeekEnd = 2;

    private static void CloseFile(nint file)
    {
        var handle = Behind<FileHandle>(file);
        if (handle is null) return;
        handle.Owner?.Forget(handle);
        handle.Release();
    }

    private static long SeekFile(nint file, long offset, int origin)
    {
        var handle = Behind<FileHandle>(file);
        if (handle is null) return -1;

        try
        {
            lock (handle.Gate)
            {
                return origin switch
                {
                    SeekSet => handle.Reader.Seek(offset, SeekOrigin.Begin),
                    SeekCurrent => handle.Reader.Seek(offset, SeekOrigin.Current),
                    SeekEnd => handle.Reader.Seek(offset, SeekOrigin.End),
                    _ => -1,
                };
            }
        }
        catch { return -1; }
    }

    private static long TellFile(nint file)
    {
        var handle = Behind<FileHandle>(file);
        if (handle is null) return -1;
        try { lock (handle.Gate) return handle.Reader.Position; }
        catch { return -1; }
    }

    private static int FileAtEnd(nint file)
    {
        var handle = Behind<FileHandle>(file);
        if (handle is null) return -1;
        // Length can throw on a stream that does not know it, which answers -1.
        try { lock (handle.Gate) return handle.Reader.Position >= handle.Reader.Length ? 1 : 0; }
        catch { return -1; }
    }

    private static long ReadFile(nint file, nint buffer, long size)
    {
        var handle = Behind<FileHandle>(file);
        if (handle is null) return -1;
        if (size <= 0 || buffer == IntPtr.Zero) return 0;

        // The read is copied through a pooled buffer of at most 1 MiB.
        var wanted = (int)Math.Min(size, int.MaxValue);
        var chunk = ArrayPool<byte>.Shared.Rent(Math.Min(wanted, 1 << 20));
        try
        {
            var copied = 0;
            // One lock per file keeps seek, tell and read from different libbluray threads from
            // interleaving on one stream.
            lock (handle.Gate)
            {
                while (copied < wanted)
                {
                    var n = handle.Reader.Read(chunk, 0, Math.Min(chunk.Length, wanted - copied));
                    if (n <= 0) break;
                    Marshal.Copy(chunk, 0, buffer + copied, n);
                    copied += n;
                }
            }
            return copied;
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[bluray] a disc-folder read failed: {ex.Message}");
            // Bytes already copied before a failure are not reported; the whole call answers -1.
            return -1;
        }
        finally { ArrayPool<byte>.Shared.Return(chunk); }
    }

    private static long WriteFile(nint file, nint buffer, long size) => -1;

    private static void CloseDirectory(nint directory)
    {
        var handle = Behind<DirectoryHandle>(directory);
        if (handle is null) return;
        handle.Owner?.Forget(handle);
        handle.Release();
    }

    private static int ReadDirectory(nint directory, nint entry)
    {
        var handle = Behind<DirectoryHandle>(directory);
        if (handle is null) return -1;
        if (entry == IntPtr.Zero) return -1;

        try
        {
            // Next advances past skipped names too, so each name is offered at most once.
            while (handle.Next < handle.Names.Length)
            {
                var bytes = Encoding.UTF8.GetBytes(handle.Names[handle.Next++]);
                // Names of 256 UTF-8 bytes or more are skipped rather than truncated; a written
                // name plus its zero takes at most 256 bytes.
                if (bytes.Length >= 256) continue;

                Marshal.Copy(bytes, 0, entry, bytes.Length);
                Marshal.WriteByte(entry, bytes.Length, 0);
                return 0;
            }
            // 0 means a name was written, 1 the end of the listing, and -1 an error.
            return 1;
        }
        catch { return -1; }
    }

    private abstract class Handle
    {
        private GCHandle _self;
        private int _released;

        /// <summary>
        /// A normal GCHandle keeps the handle alive while only libbluray holds its token, until
        /// Release frees it.
        /// </summary>
        protected Handle() => _self = GCHandle.Alloc(this);

        public nint Token => GCHandle.ToIntPtr(_self);

        /// <summary>
        /// The structure handed to libbluray, freed when the handle is released.
        /// </summary>
        public nint Native { get; set; }

        public BlurayFolderSource? Owner { get; set; }

        public void Release()
        {
            // Only the first of several concurrent releases does the work.
            if (Interlocked.Exchange(ref _released, 1) == 1) return;

            Close();
            if (Native != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Native);
                Native = IntPtr.Zero;
            }
            if (_self.IsAllocated) _self.Free();
        }

        protected abstract void Close();
    }

    private sealed class FileHandle : Handle
    {
        public readonly object Gate = new();
        public Stream Reader;
        public FileHandle(Stream reader) => Reader = reader;

        protected override void Close()
        {
            try { Reader.Dispose(); } catch { }
        }
    }

    private sealed class DirectoryHandle : Handle
    {
        public readonly string[] Names;
        public int Next;
        public DirectoryHandle(string[] names) => Names = names;

        protected override void Close() { }
    }
}
