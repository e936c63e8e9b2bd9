/*
 * These tests open PDFs built by TestPdf.Of through StreamingPdfDocument. They open them locally
 * from a temporary file, and remotely through a loopback HttpListener that answers only byte-range
 * requests. The checks cover page count, per-page aspect, the outline, link rectangles as page
 * fractions, and the size of a rendered page. A looping outline must be listed once, and a
 * truncated file must open as null instead of throwing.
 */
using System.Text;
using FenleNo.Core.Documents;
using Xunit;

namespace FenleNo.Tests.Viewers;

public class StreamingPdfDocumentTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"doc-{Guid.NewGuid():N}.pdf");

    public void Dispose() => File.Delete(_path);

    /// <summary>
    /// Two pages (the second in landscape), an outline entry pointing at page 2 and a URI link on
    /// page 1, with a correct cross-reference table.
    /// </summary>
    private static byte[] TwoPagePdf()
    {
        // In order these are objects 1 to 7: the catalog, the page tree, page 1, page 2, the
        // outline root, its single entry pointing at object 4, and the link annotation on page 1.
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R /Outlines 5 0 R >>",
            "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 400] /Annots [7 0 R] >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 400 200] >>",
            "<< /Type /Outlines /First 6 0 R /Last 6 0 R /Count 1 >>",
            "<< /Title (Chapter Two) /Parent 5 0 R /Dest [4 0 R /Fit] >>",
            "<< /Type /Annot /Subtype /Link /Rect [20 340 100 380] /Border [0 0 0] /A << /S /URI /URI (https://example.org/) >> >>",
        ];
        return TestPdf.Of(objects);
    }

    [Fact]
    public async Task LocalPdfReportsPagesOutlineAndLinks()
    {
        File.WriteAllBytes(_path, TwoPagePdf());
        using var document = await StreamingPdfDocument.OpenLocalAsync(_path);

        Assert.NotNull(document);
        Assert.Equal(2, document.PageCount);
        // The aspect is width over height: 200/400 gives 0.5 for the portrait page and 400/200
        // gives 2.0 for the landscape one.
        Assert.Equal(0.5, document.PageAspect(0), 3);
        Assert.Equal(2.0, document.PageAspect(1), 3);
        // The entry's destination is object 4, which is page index 1.
        Assert.Equal([new PdfBookmarkInfo("Chapter Two", 1, 0)], document.Outline());
        // The link fractions are 20/200 = 0.1 for left, (400−380)/400 = 0.05 for top, 100/200 =
        // 0.5 for right and (400−340)/400 = 0.15 for bottom.
        var link = Assert.Single(document.PageLinks(0));
        Assert.Equal("https://example.org/", link.Uri);
        // PDF space has y up: the rect [20 340 100 380] on a 200x400 page is near the top left.
        Assert.Equal((0.1, 0.05, 0.5, 0.15), (Math.Round(link.Left, 6), Math.Round(link.Top, 6), Math.Round(link.Right, 6), Math.Round(link.Bottom, 6)));
        // The landscape page, 400 by 200, comes back 80 wide and 40 high with 4 bytes per pixel.
        var page = await document.RenderPageAsync(1, 80);
        Assert.Equal((80, 40, 80 * 40 * 4), (page!.Width, page.Height, page.Pixels.Length));
    }

    /// <summary>A corrupt outline entry that names itself as its first child and next sibling is listed once.</summary>
    [Fact]
    public async Task SelfReferencingBookmarkIsListedOnce()
    {
        // Object 5 names itself as its own First, Last and Next, so a walk that does not stop at a
        // visited entry would never end.
        File.WriteAllBytes(_path, TestPdf.Of(
            "<< /Type /Catalog /Pages 2 0 R /Outlines 4 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>",
            "<< /Type /Outlines /First 5 0 R /Last 5 0 R /Count 1 >>",
            "<< /Title (Loop) /Parent 4 0 R /First 5 0 R /Last 5 0 R /Next 5 0 R /Dest [3 0 R /Fit] >>"));
        using var document = await StreamingPdfDocument.OpenLocalAsync(_path);

        Assert.Equal([new PdfBookmarkInfo("Loop", 0, 0)], document!.Outline());
    }

    [Fact]
    public async Task RemotePdfOpensThroughRangeReads()
    {
        var pdf = TwoPagePdf();
        // The listener answers every request with a 206 slice, so the document can open only
        // through range reads.
        using var server = new System.Net.HttpListener();
        var port = FreeLoopbackPort();
        server.Prefixes.Add($"http://localhost:{port}/");
        server.Start();
        var serving = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                // Answers "bytes=a-b" with 206 and that slice, as the backend does.
                var range = context.Request.Headers["Range"]!["bytes=".Length..].Split('-');
                var start = int.Parse(range[0]);
                // The end is clamped to the last byte, so a range reaching past the file returns
                // what remains and a correct Content-Range.
                var end = Math.Min(int.Parse(range[1]), pdf.Length - 1);
                context.Response.StatusCode = 206;
                context.Response.Headers["Content-Range"] = $"bytes {start}-{end}/{pdf.Length}";
                context.Response.ContentLength64 = end - start + 1;
                await context.Response.OutputStream.WriteAsync(pdf.AsMemory(start, end - start + 1));
                context.Response.Close();
            }
        });

        var opened = await StreamingPdfDocument.OpenRemoteAsync($"http://localhost:{port}/doc.pdf");
        using var document = opened.Document;

        // The two-page file is small, so it must not be reported as too large.
        Assert.False(opened.TooLarge);
        Assert.Equal(2, document?.PageCount);
        server.Stop();
    }

    private static int FreeLoopbackPort()
    {
        // Binding to port 0 lets the system pick a free port, and the listener is stopped so
        // HttpListener can bind the same port.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task MalformedPdfDoesNotOpen()
    {
        // A header and a cut-off catalog with no cross-reference table or trailer.
        File.WriteAllBytes(_path, Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj\n<< /Type /Cat"));
        Assert.Null(await StreamingPdfDocument.OpenLocalAsync(_path));
    }
}
