using FenleNo.Core.Media;
using Xunit;

namespace FenleNo.Tests.Player;

public class DisplayRatePickTests
{
    // The lowest rate that shows every frame the same number of times; 23/59 are the NTSC rates,
    // so 23.976 fps takes 23 Hz and 24 fps takes 24 Hz; no even rate leaves the display as it is.
    [Theory]
    [InlineData(24.0, 60, new[] { 23, 24, 48, 59, 60 }, 24)]
    [InlineData(23.976, 60, new[] { 23, 24, 48, 59, 60 }, 23)]
    [InlineData(25.0, 60, new[] { 50, 60, 100 }, 50)]
    [InlineData(29.97, 60, new[] { 24, 59, 60 }, 59)]
    [InlineData(24.0, 60, new[] { 60, 75 }, 60)]
    public void Picks_the_lowest_even_multiple(double fps, int current, int[] offered, int expected)
    {
        Assert.Equal(expected, DisplayMatch.PickRate(fps, current, offered));
    }
}
