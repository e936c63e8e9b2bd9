/*
 * These tests upload a small comic archive or PDF into a fresh drive folder through the backend
 * fixture's client. They resolve it with MediaSourceResolver and open the URL it returns:
 * BookClient with a null local path for the archive, and StreamingPdfDocument.OpenRemoteAsync for
 * the PDF. UploadAndResolveAsync asserts there is no error and no local path before either reader
 * runs.
 */
using System.IO.Compression;
using FenleNo.Core.Documents;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using Xunit;

namespace FenleNo.Tests.Viewers;

/// <summary>
/// For a file in the drive: the readers ask MediaSourceResolver.ResolveDocumentAsync where
/// to read it (no mount holds it, so the backend's stream URL) and open that URL, the book engine
/// fetching it whole and the PDF document by range reads.
/// </summary>
[Collection("Backend")]
public class DriveDocumentsTests(BackendFixture fx)
{
    [Fact]
    public async Task A_comic_in_the_drive_opens_from_its_stream_url()
    {
        using var zip = new MemoryStream();
        // The true argument leaves the MemoryStream open, so disposing the archive writes the
        // zip's central directory and zip.ToArray still works afterwards.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var page = archive.CreateEntry("p1.png").Open())
            page.Write([0x89, .. "PNG"u8, 13, 10, 26, 10, 0, 0, 0, 13, .. "IHDR"u8, 0, 0, 0, 7, 0, 0, 0, 9, 8, 6, 0, 0, 0]);
        var url = await UploadAndResolveAsync("Comic.cbz", zip.ToArray());
        using var client = new BookClient();

        // zip.Length is passed as the size, the same byte count that was uploaded.
        var book = await client.OpenAsync(null, url, "Comic.cbz", zip.Length);
        var image = Assert.Single((await client.ChunkAsync(0, 0)).Blocks).Image;

        Assert.Equal(["p1.png"], book.Sections.Select(s => s.Href));
        Assert.Equal((7u, 9u), (image.Width, image.Height));
    }

    [Fact]
    public async Task A_pdf_in_the_drive_opens_by_range_reads_of_its_stream_url()
    {
        var url = await UploadAndResolveAsync("Manual.pdf", TestPdf.Of(
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] >>"));

        var opened = await StreamingPdfDocument.OpenRemoteAsync(url);
        using var document = opened.Document;

        Assert.Equal(1, document?.PageCount);
        // The MediaBox is 300 by 200, and width over height gives 1.5.
        Assert.Equal(1.5, document!.PageAspect(0), 3);
    }

    private async Task<string> UploadAndResolveAsync(string name, byte[] data)
    {
        // A random folder name keeps repeated runs against the same backend from colliding.
        var folder = "docs" + Guid.NewGuid().ToString("N")[..8];
        Assert.True((await fx.Client.CreateFolderAsync("/", folder)).Success);
        await fx.Client.WriteWholeFileAsync("/" + folder, name, data);
        var file = new FileItem { Name = name, Path = $"/{folder}/{name}", Size = data.Length };

        var (url, path, error) = await new MediaSourceResolver(fx.Client, fx.Backend).ResolveDocumentAsync(file);

        Assert.Null(error);
        Assert.Null(path);
        return url!;
    }
}
