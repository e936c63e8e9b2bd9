/*
 * Declares the PDFium entry points that the PDF reader calls, plus thin wrappers that turn
 * PDFium's conventions into C# ones. Platform-width "unsigned long" results are narrowed to uint,
 * int success flags become bool, and pointer out-parameters become ref/out. `Available`
 * initialises the library lazily under `Gate` and caches the outcome for the process. `Utf16` and
 * `Ascii` take a caller's size-then-fill lambda and decode the bytes that `Read` collects from it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FenleNo.Core.Documents
{
    /// <summary>
    /// The PDFium calls StreamingPdfDocument makes (the library from the bblanchon.PDFium packages:
    /// pdfium.dll on Windows, libpdfium.so elsewhere). PDFium is not reentrant, so callers hold
    /// <see cref="Gate"/> around every call. C "unsigned long" is 32-bit on Windows and 64-bit on
    /// Linux, hence CULong in those signatures.
    /// </summary>
    internal static unsafe class Pdfium
    {
        /// <summary>
        /// One bare name serves both platforms because the .NET native library probe adds the
        /// platform's prefix and extension.
        /// </summary>
        private const string Lib = "pdfium";

        public const int FPDFBitmap_BGRA = 4;
        public const int FPDF_ANNOT = 0x01;
        public const uint PDFACTION_GOTO = 1;
        public const uint PDFACTION_URI = 3;

        /// <summary>The one process-wide gate every native call runs under.</summary>
        public static readonly Lock Gate = new();

        /// <summary>
        /// This stays null until the first ask. After that it holds the outcome, so a failed load
        /// is cached and never retried.
        /// </summary>
        private static bool? _available;

        /// <summary>Whether the library loads; it is initialised on the first ask.</summary>
        public static bool Available
        {
            get
            {
                // The check and the init share the gate, so two first callers cannot both run
                // FPDF_InitLibrary.
                using (Gate.EnterScope())
                {
                    if (_available is null)
                    {
                        try
                        {
                            Native_FPDF_InitLibrary();
                            _available = true;
                        }
                        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
                        {
                            // Only these three load failures mean "unavailable". Any other
                            // exception propagates and leaves the field null, so the next ask
                            // tries again.
                            _available = false;
                        }
                    }
                    return _available.Value;
                }
            }
        }

        /// <summary>
        /// The field order matches the C FS_RECTF (left, top, right, bottom). Sequential layout
        /// keeps it when the struct is filled through `out` by FPDFLink_GetAnnotRect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FS_RECTF
        {
            public float Left;
            public float Top;
            public float Right;
            public float Bottom;
        }

        /// <summary>FPDF_FILEACCESS: the file's length, a block reader and its context.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FileAccess
        {
            /// <summary>
            /// The field is platform width, so the offsets of the following fields match the C
            /// struct on both 32-bit and 64-bit unsigned long.
            /// </summary>
            public CULong FileLen;
            /// <summary>
            /// PDFium calls this reader with `Param` as its first argument and treats a zero return
            /// as a failed read.
            /// </summary>
            public delegate* unmanaged[Cdecl]<IntPtr, uint, byte*, uint, int> GetBlock;
            public IntPtr Param;
        }

        public static bool IsNull(IntPtr handle) => handle == IntPtr.Zero;

        [DllImport(Lib, EntryPoint = "FPDF_InitLibrary")] private static extern void Native_FPDF_InitLibrary();
        [DllImport(Lib)]
        public static extern IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.LPUTF8Str)] string path, IntPtr password);
        [DllImport(Lib)] public static extern IntPtr FPDF_LoadCustomDocument(FileAccess* access, IntPtr password);
        [DllImport(Lib)] public static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport(Lib)] public static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport(Lib)] public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
        [DllImport(Lib)] public static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Lib)] public static extern float FPDF_GetPageWidthF(IntPtr page);
        [DllImport(Lib)] public static extern float FPDF_GetPageHeightF(IntPtr page);
        [DllImport(Lib)] public static extern int FPDFPage_GetRotation(IntPtr page);
        /// <summary>
        /// The out order is C's (left, bottom, right, top), not FS_RECTF's. The public wrappers
        /// below only turn the nonzero result into true.
        /// </summary>
        [DllImport(Lib, EntryPoint = "FPDFPage_GetCropBox")] private static extern int Native_FPDFPage_GetCropBox(IntPtr page, out float left, out float bottom, out float right, out float top);
        [DllImport(Lib, EntryPoint = "FPDFPage_GetMediaBox")] private static extern int Native_FPDFPage_GetMediaBox(IntPtr page, out float left, out float bottom, out float right, out float top);
        [DllImport(Lib)] public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);
        [DllImport(Lib)] public static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport(Lib)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
        [DllImport(Lib)] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
        [DllImport(Lib)] public static extern IntPtr FPDFBookmark_GetFirstChild(IntPtr document, IntPtr bookmark);
        [DllImport(Lib)] public static extern IntPtr FPDFBookmark_GetNextSibling(IntPtr document, IntPtr bookmark);
        [DllImport(Lib, EntryPoint = "FPDFBookmark_GetTitle")] private static extern CULong Native_FPDFBookmark_GetTitle(IntPtr bookmark, IntPtr buffer, CULong length);
        [DllImport(Lib)] public static extern IntPtr FPDFBookmark_GetDest(IntPtr document, IntPtr bookmark);
        [DllImport(Lib)] public static extern IntPtr FPDFBookmark_GetAction(IntPtr bookmark);
        [DllImport(Lib, EntryPoint = "FPDFAction_GetType")] private static extern CULong Native_FPDFAction_GetType(IntPtr action);
        [DllImport(Lib)] public static extern IntPtr FPDFAction_GetDest(IntPtr document, IntPtr action);
        [DllImport(Lib, EntryPoint = "FPDFAction_GetURIPath")] private static extern CULong Native_FPDFAction_GetURIPath(IntPtr document, IntPtr action, IntPtr buffer, CULong length);
        [DllImport(Lib)] public static extern int FPDFDest_GetDestPageIndex(IntPtr document, IntPtr dest);
        /// <summary>
        /// The signature takes raw pointers so the wrapper can pass the addresses of its own
        /// locals.
        /// </summary>
        [DllImport(Lib, EntryPoint = "FPDFLink_Enumerate")] private static extern int Native_FPDFLink_Enumerate(IntPtr page, int* start, IntPtr* link);
        [DllImport(Lib, EntryPoint = "FPDFLink_GetAnnotRect")] private static extern int Native_FPDFLink_GetAnnotRect(IntPtr link, out FS_RECTF rect);
        [DllImport(Lib)] public static extern IntPtr FPDFLink_GetDest(IntPtr document, IntPtr link);
        [DllImport(Lib)] public static extern IntPtr FPDFLink_GetAction(IntPtr link);

        public static bool FPDFPage_GetCropBox(IntPtr page, out float left, out float bottom, out float right, out float top)
            => Native_FPDFPage_GetCropBox(page, out left, out bottom, out right, out top) != 0;

        public static bool FPDFPage_GetMediaBox(IntPtr page, out float left, out float bottom, out float right, out float top)
            => Native_FPDFPage_GetMediaBox(page, out left, out bottom, out right, out top) != 0;

        /// <summary>
        /// The wrapper narrows the native length to 32 bits. `Read` refuses anything over 1 MiB, so
        /// real titles fit.
        /// </summary>
        public static uint FPDFBookmark_GetTitle(IntPtr bookmark, IntPtr buffer, uint length)
            => (uint)Native_FPDFBookmark_GetTitle(bookmark, buffer, new CULong(length)).Value;

        public static uint FPDFAction_GetType(IntPtr action) => (uint)Native_FPDFAction_GetType(action).Value;

        public static uint FPDFAction_GetURIPath(IntPtr document, IntPtr action, IntPtr buffer, uint length)
            => (uint)Native_FPDFAction_GetURIPath(document, action, buffer, new CULong(length)).Value;

        /// <summary>
        /// `start` is a cursor that PDFium advances. Callers start at 0 and loop while this returns
        /// true, getting one link per call.
        /// </summary>
        public static bool FPDFLink_Enumerate(IntPtr page, ref int start, out IntPtr link)
        {
            // The values are copied into stack locals because a local's address is fixed, while a
            // `ref` parameter's address cannot be taken without pinning.
            int s = start;
            IntPtr l = IntPtr.Zero;
            var more = Native_FPDFLink_Enumerate(page, &s, &l) != 0;
            start = s;
            link = l;
            return more;
        }

        public static bool FPDFLink_GetAnnotRect(IntPtr link, out FS_RECTF rect) => Native_FPDFLink_GetAnnotRect(link, out rect) != 0;

        /// <summary>
        /// Reads a UTF-16LE string through PDFium's two-call pattern: the first call with no buffer
        /// gives the size in bytes (terminator included), the second fills the buffer.
        /// </summary>
        public static string Utf16(Func<IntPtr, uint, uint> read)
        {
            var bytes = Read(read);
            var text = Encoding.Unicode.GetString(bytes);
            // The terminator is decoded as a trailing '\0' and trimmed off. For example, "Intro"
            // arrives as 12 bytes (5 characters plus the terminator, 2 bytes each) and comes back
            // as "Intro".
            return text.TrimEnd('\0');
        }

        /// <summary>The same two-call pattern for a NUL-terminated 7-bit string.</summary>
        public static string Ascii(Func<IntPtr, uint, uint> read)
        {
            var bytes = Read(read);
            return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }

        private static byte[] Read(Func<IntPtr, uint, uint> read)
        {
            // The first call passes no buffer and a length of 0, and PDFium answers with the size
            // it needs.
            var size = read(IntPtr.Zero, 0);
            // 1 << 20 is 1,048,576 bytes. An empty answer or a larger one gives an empty array, so
            // the string helpers return "".
            if (size == 0 || size > 1 << 20)
            {
                return [];
            }
            var buffer = new byte[size];
            // The buffer is pinned so the GC cannot move it while native code writes into it.
            fixed (byte* p = buffer)
            {
                var got = read((IntPtr)p, size);
                // The slice is capped at the buffer size in case the second call reports more. A
                // second answer of 0 means the read failed and yields an empty array.
                return got == 0 ? [] : buffer[..(int)Math.Min(got, size)];
            }
        }
    }
}
