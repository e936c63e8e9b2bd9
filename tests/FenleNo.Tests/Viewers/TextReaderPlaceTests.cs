using System.Text;
using FenleNo.Core.ProgressSync;
using Xunit;

namespace FenleNo.Tests.Viewers;

// The text reader's place: a byte offset in the file's own bytes plus the line's words,
// turned back into a character when the file is opened again.
public class TextReaderPlaceTests
{
    // A place saved as a byte offset in a BOM'd UTF-8 file opens on the same character.
    [Fact]
    public void SavedByteOffsetOpensOnTheSameCharacter()
    {
        var text = "第一行\n第二行 second line\n";
        var bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text)).ToArray();
        var bom = TextPositions.BomLength(bytes, new UTF8Encoding(false));
        var at = text.IndexOf('第', 1);

        var saved = TextPositions.ByteOffsetOf(text, at, Encoding.UTF8, bom);

        Assert.Equal(3 + 3 * 3 + 1, saved);
        Assert.Equal(at, TextPositions.CharOffsetOf(bytes, saved, Encoding.UTF8, bom));
        // An offset inside a character falls back to the character before it.
        Assert.Equal(at, TextPositions.CharOffsetOf(bytes, saved + 2, Encoding.UTF8, bom));
    }

    // Where the saved offset no longer starts the saved line (text was added above), the line
    // is found by its words nearest the offset; an exact offset is trusted when the text there
    // starts like the line; a line that is gone, or words too few to tell, open at the start
    // of the offset's line.
    [Theory]
    [InlineData("chapter two begins here", "new\nintro\nchapter two begins here\nend", 1, false, 10)]
    [InlineData("chapter two begins here", "intro\nx chapter two begiNS\nend", 8, true, 8)]
    [InlineData("chapter two begins here", "intro\nx chapter two begiNS\nend", 8, false, 6)]
    [InlineData("two", "one\nxx two", 6, false, 4)]
    public void LineIsFoundByItsWords(string snippet, string text, int near, bool exact, int expected)
    {
        Assert.Equal(expected, TextPositions.Locate(snippet, near, exact, text));
    }

    // The reading surface counts a CRLF as one position; the file's text counts two characters.
    [Fact]
    public void CrLfIsOnePositionOnTheSurface()
    {
        var text = "ab\r\ncd\r\n";

        Assert.Equal(5, RichTextPositions.IndexAfter(text, 4));
        Assert.Equal(4, RichTextPositions.PositionsBefore(text, 5));
        Assert.Equal(3, RichTextPositions.PositionsBefore(text, 3));
    }
}
