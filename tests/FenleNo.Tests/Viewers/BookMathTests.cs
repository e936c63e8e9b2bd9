using FenleNo.Books.Proto;
using FenleNo.Documents;
using Xunit;

namespace FenleNo.Tests.Viewers;

public class BookMathTests
{
    // Section 1 of a 1000-byte book starts at 400. Its chunk opens at byte 100 with an empty run
    // (an anchor) before "héllo  wörld", whose source spells the "ö" as "&ouml;": the map pins
    // character 9 (the "r") to source byte 15 of the run; then a second paragraph.
    private static Chunk Sample()
    {
        var first = new Block { Byte = 100 };
        first.Runs.Add(new Run { Byte = 100 });
        var text = new Run { Text = "héllo  wörld", Byte = 100 };
        text.Map.Add([9, 15]);
        first.Runs.Add(text);
        var second = new Block { Byte = 140 };
        second.Runs.Add(new Run { Text = "Next", Byte = 140 });
        var chunk = new Chunk { Sec = 1, First = 100 };
        chunk.Blocks.Add([first, second]);
        return chunk;
    }

    [Theory]
    [InlineData(0, 100)]
    [InlineData(2, 103)]   // "hé" is three UTF-8 bytes
    [InlineData(9, 115)]   // the mapped point
    [InlineData(11, 117)]  // "rl" after it
    [InlineData(99, 118)]  // past the end clamps to the run's end
    public void PlaceInRunMapsToSourceByte(int k, int expected)
    {
        Assert.Equal((ulong)expected, BookMath.ByteOf(Sample(), 0, 1, k));
    }

    [Fact]
    public void PlaceOutsideRunsFallsBackToBlockStart()
    {
        Assert.Equal(140UL, BookMath.ByteOf(Sample(), 5, -1, 0));
    }

    [Fact]
    public void NextRealSkipsEmptyRuns()
    {
        Assert.Equal((0, 1, 0), BookMath.NextReal(Sample(), 0, 0));
    }

    [Fact]
    public void FractionIsTheBookWidePositionRounded()
    {
        var book = new Book { Length = 3000 };
        book.Sections.Add([new Section { Start = 0 }, new Section { Start = 400 }]);
        Assert.Equal(0.1667, BookMath.Fraction(book, 1, 100));
        Assert.Equal(0, BookMath.Fraction(book, 2, 100));
    }

    [Fact]
    public void TextFromCollapsesWhitespaceAcrossBlocks()
    {
        Assert.Equal("llo wörld Next", BookMath.TextFrom(Sample(), 0, 1, 2));
        Assert.Equal("héllo", BookMath.TextFrom(Sample(), 0, 1, 0, max: 5));
    }

    // Block 0 shows run 0 ("hello", flow offsets 10-15) and then its terminator at 15.
    [Fact]
    public void OffsetOfRunPlaceIsNotTheBlockEnd()
    {
        var flow = new BookFlow { FirstBlock = 0, EndBlock = 1 };
        flow.Segments.Add(new BookSegment { Element = null!, Block = 0, Run = 0, Length = 5, Start = 10, End = 15 });
        flow.Segments.Add(new BookSegment { Element = null!, Block = 0, Run = -1, Start = 15, End = 16 });
        Assert.Equal(13, flow.OffsetOf(0, 0, 3));
    }
}
