using FenleNo.Books.Proto;
using FenleNo.Core.Documents;
using Xunit;

namespace FenleNo.Tests.Backend;

public class BookServiceTests
{
    // J65: where the native library has no book engine, opening a book fails with the reply's error kind,
    // which the reader turns into its "unsupported" message.
    [Fact]
    public async Task OpenWithoutABookEngineFailsAsUnsupported()
    {
        using var client = new BookClient();
        var ex = await Assert.ThrowsAsync<BookException>(() => client.OpenAsync("/b.epub", "", "b.epub", 10));
        Assert.Equal(ErrorKind.KindUnsupported, ex.Kind);
    }
}
