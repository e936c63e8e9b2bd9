using System;
using System.Runtime.InteropServices;

namespace FenleNo.Core.Documents
{
    public sealed partial class StreamingPdfDocument
    {
        /// <summary>
        /// Opens the document through PDFium's custom loader, its reads answered by ReadBlock from
        /// the cache. Null when PDFium cannot open it or it has no pages.
        /// </summary>
        private static unsafe StreamingPdfDocument? OpenOverCache(PdfBlockCache cache)
        {
            var handle = GCHandle.Alloc(cache);
            var access = (Pdfium.FileAccess*)Marshal.AllocHGlobal(sizeof(Pdfium.FileAccess));
            access->FileLen = new CULong((nuint)cache.Length);
            access->GetBlock = &ReadBlock;
            access->Param = GCHandle.ToIntPtr(handle);
            // The cache frees the struct when it is collected, which the handle holds off until
            // Dispose has closed the document.
            cache.Access = (IntPtr)access;
            using (Pdfium.Gate.EnterScope())
            {
                var document = Pdfium.FPDF_LoadCustomDocument(access, IntPtr.Zero);
                var pageCount = Pdfium.IsNull(document) ? 0 : Pdfium.FPDF_GetPageCount(document);
                if (pageCount > 0)
                {
                    return new StreamingPdfDocument(document, pageCount, cache, handle);
                }
                if (!Pdfium.IsNull(document))
                {
                    Pdfium.FPDF_CloseDocument(document);
                }
            }
            handle.Free();
            return null;
        }
    }
}
