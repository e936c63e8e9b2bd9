/*
 * These tests run BookClient on small CBZ, EPUB and PDF files that they write into their own
 * temporary folder, and open each one by local path with a null URL. Each test opens its book
 * first and only then asks for chunks, the table of contents, resources, the cover or a PDF page.
 * It then checks the layout, metadata, block structure and bytes that come back. Png and Zip build
 * the inputs byte by byte, so every expected value in the asserts can be traced to the data the
 * test wrote.
 */
using System.IO.Compression;
using System.Text;
using FenleNo.Books.Proto;
using FenleNo.Core.Documents;
using Xunit;

namespace FenleNo.Tests.Viewers;

/// <summary>
/// The reader's own BookClient on small files the tests write, opened by local path as
/// BookReaderWindow.OpenBookAsync sends it (no url), against the cloudapi stand-in's book engine.
/// </summary>
public class BookClientTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a fresh uniquely named folder, so archives written by one test never
    /// meet another test's files.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("books-").FullName;

    /// <summary>
    /// The delete is recursive because every archive and text file a test writes lives inside the
    /// folder, and xUnit calls this after each test.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>A PNG's signature and IHDR chunk, which is all the engine reads, then a marker.</summary>
    private static byte[] Png(int width, int height, byte marker) =>
        [0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
         0, 0, 0, (byte)width, 0, 0, 0, (byte)height, 8, 6, 0, 0, 0, marker];

    /// <summary>
    /// Entries are written in the order passed, not sorted, so a test can put them in an order that
    /// differs from name order.
    /// </summary>
    private string Zip(string name, params (string Name, byte[] Data)[] entries)
    {
        var path = Path.Combine(_dir, name);
        // The `using` disposes the archive when the method returns, which writes the central
        // directory before any reader gets the path.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (entryName, data) in entries)
        {
            // The entry stream is closed at the end of each iteration, because a ZipArchive in
            // Create mode allows only one open entry stream at a time.
            using var stream = zip.CreateEntry(entryName).Open();
            stream.Write(data);
        }
        return path;
    }

    /// <summary>
    /// Encoding.UTF8.GetBytes writes no byte-order mark, so the mimetype entry and the XML start
    /// with their first real character.
    /// </summary>
    private static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);

    [Fact]
    public async Task CbzOpensOnePagePerImageInNameOrderAndServesItsImage()
    {
        var first = Png(3, 2, 1);
        // p2.png goes into the archive before p1.png, so the p1, p2 order asserted below can only
        // come from sorting by name.
        var path = Zip("comic.cbz", ("p2.png", Png(5, 5, 2)), ("p1.png", first));
        using var client = new BookClient();

        // The size passed is the archive's length on disk.
        var book = await client.OpenAsync(path, null, "comic.cbz", new FileInfo(path).Length);
        var chunk = await client.ChunkAsync(0, 0);
        // A comic page chunk is expected to hold exactly one block, an image whose Id is then used
        // to fetch the page's bytes.
        var image = Assert.Single(chunk.Blocks).Image;
        var resource = await client.ResourceAsync(image.Id);

        Assert.Equal(Layout.Cbz, book.Layout);
        Assert.Equal(["p1.png", "p2.png"], book.Sections.Select(s => s.Href));
        // The size 3 by 2 comes from p1's header and not from p2's 5 by 5, so the first section
        // really is p1.
        Assert.Equal((3u, 2u), (image.Width, image.Height));
        // The resource is the exact bytes written, marker included, and not a re-encoded image.
        Assert.Equal(first, resource.Data.ToByteArray());
        Assert.Equal("image/png", resource.Mime);
    }

    [Fact]
    public async Task EpubOpensWithItsMetadataContentsCoverAndFirstParagraph()
    {
        // Only c1 and c2 are in the spine, so the nav document and the cover are manifest items
        // but not sections, which gives the two sections asserted below.
        const string opf = """
            <package xmlns="http://www.idpf.org/2007/opf" version="3.0">
              <metadata xmlns:dc="http://purl.org/dc/elements/1.1/">
                <dc:title>A Small Book</dc:title><dc:creator>Ann Writer</dc:creator><dc:language>en</dc:language>
              </metadata>
              <manifest>
                <item id="nav" href="nav.xhtml" media-type="application/xhtml+xml" properties="nav"/>
                <item id="c1" href="text/one.xhtml" media-type="application/xhtml+xml"/>
                <item id="c2" href="text/two.xhtml" media-type="application/xhtml+xml"/>
                <item id="cover" href="img/cover.png" media-type="image/png" properties="cover-image"/>
              </manifest>
              <spine><itemref idref="c1"/><itemref idref="c2"/></spine>
            </package>
            """;
        // The second link carries a #later fragment, so the expected place points inside section 1
        // rather than at its start.
        const string nav = """
            <html xmlns="http://www.w3.org/1999/xhtml" xmlns:epub="http://www.idpf.org/2007/ops"><body>
              <nav epub:type="toc"><ol>
                <li><a href="text/one.xhtml">One</a></li>
                <li><a href="text/two.xhtml#later">Two</a></li>
              </ol></nav>
            </body></html>
            """;
        // The line break and indentation inside the paragraph must collapse to a single space, and
        // the <b> splits the paragraph into three runs with the bold one second.
        const string one = """
            <html xmlns="http://www.w3.org/1999/xhtml"><head><title>x</title></head><body>
              <h1>Chapter One</h1>
              <p>It was a <b>dark</b>
                 night.</p>
            </body></html>
            """;
        const string two = """<html xmlns="http://www.w3.org/1999/xhtml"><body><p>Start.</p><p id="later">Later.</p></body></html>""";
        var cover = Png(4, 6, 9);
        // container.xml names OEBPS/content.opf, so every href in the package and nav resolves
        // relative to OEBPS/.
        var path = Zip("small.epub",
            ("mimetype", Utf8("application/epub+zip")),
            ("META-INF/container.xml", Utf8("""<container><rootfiles><rootfile full-path="OEBPS/content.opf"/></rootfiles></container>""")),
            ("OEBPS/content.opf", Utf8(opf)), ("OEBPS/nav.xhtml", Utf8(nav)),
            ("OEBPS/text/one.xhtml", Utf8(one)), ("OEBPS/text/two.xhtml", Utf8(two)), ("OEBPS/img/cover.png", cover));
        using var client = new BookClient();

        var book = await client.OpenAsync(path, null, "small.epub", new FileInfo(path).Length);
        var toc = await client.TocAsync();
        var chunk = await client.ChunkAsync(0, 0);

        Assert.Equal(Layout.Reflowable, book.Layout);
        Assert.Equal(("A Small Book", "Ann Writer", "en"), (book.Metadata.Title, book.Metadata.Authors.Single(), book.Metadata.Language));
        Assert.Equal(2, book.Sections.Count);
        // Each entry becomes (title, section, byte): "One" is the start of section 0, and "Two" is
        // byte 7 of section 1, the place of the #later anchor.
        Assert.Equal([("One", 0u, 0ul), ("Two", 1u, 7ul)], toc.Toc_.Select(t => (t.Title, t.Place.Sec, t.Place.Byte)));
        Assert.Equal([BlockKind.Heading, BlockKind.Paragraph], chunk.Blocks.Select(b => b.Kind));
        var paragraph = chunk.Blocks[1];
        // The runs "It was a ", "dark" and " night." join to this text only if the whitespace was
        // collapsed.
        Assert.Equal("It was a dark night.", string.Concat(paragraph.Runs.Select(r => r.Text)));
        // The bold run's style is the table's bold entry.
        Assert.Equal(700u, chunk.RunStyles[(int)paragraph.Runs[1].Style].Weight);
        // The cover is found through the manifest item marked cover-image, and its bytes come back
        // unchanged.
        Assert.Equal(cover, (await client.CoverAsync()).Data.ToByteArray());
    }

    [Fact]
    public async Task TextFileNamedEpubIsRefusedAsCorrupt()
    {
        var path = Path.Combine(_dir, "notes.epub");
        // A file named .epub that is not a zip archive at all.
        File.WriteAllText(path, "just some text, no zip");
        using var client = new BookClient();

        // The 22 passed as the size is the length of the text written above.
        var error = await Assert.ThrowsAsync<BookException>(() => client.OpenAsync(path, null, "notes.epub", 22));

        Assert.Equal(ErrorKind.BookCorrupt, error.Kind);
    }

    /// <summary>The book engine's part of PdfTextLoader: open as a PDF, then one page's own text.</summary>
    [Fact]
    public async Task PdfPageTextComesBackWithItsBox()
    {
        // The content stream selects font F1 at 20 pt, moves to (20, 60) and shows "Hello PDF".
        const string content = "BT /F1 20 Tf 20 60 Td (Hello PDF) Tj ET";
        // TestPdf.Of numbers these objects from 1, so the page's /Contents 4 0 R is the stream and
        // /F1 5 0 R is the Helvetica font.
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        ];
        var path = Path.Combine(_dir, "page.pdf");
        File.WriteAllBytes(path, TestPdf.Of(objects));
        using var client = new BookClient();

        var info = await client.OpenPdfAsync(path, null, "page.pdf");
        var page = await client.PdfPageAsync(0);
        var text = ReaderPageText.From(page, false);

        Assert.Equal(1u, info.Pages);
        // The page has a real text layer, so it must not be flagged for OCR.
        Assert.False(page.NeedsOcr);
        var line = Assert.Single(Assert.Single(text.Blocks).Lines);
        Assert.Equal("Hello PDF", line.Text);
        // The text starts 20 pt in on a 200 pt wide page, its 20 pt glyphs standing on a baseline 60 pt
        // up a 100 pt page: the box's top is measured from the page's top, as a fraction.
        Assert.InRange(line.Rect.X, 0.09, 0.12);
        Assert.InRange(line.Rect.Y, 0.2, 0.45);
    }
}
