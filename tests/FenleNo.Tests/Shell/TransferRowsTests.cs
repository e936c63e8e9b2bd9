using FenleNo.Core.Models;
using Xunit;

namespace FenleNo.Tests.Shell;

public class TransferRowsTests
{
    [Theory]
    [InlineData(250, 1000, 25.0)]
    [InlineData(0, 0, 0.0)]
    public void ADownloadRowShowsTheCachedShareOfItsFile(long buffered, long size, double percent)
    {
        var row = new DownloadTask { FileSize = size, BufferUsed = buffered };

        Assert.Equal(percent, row.Progress);
    }
}
