/*
 * Checks how TextDecoding picks an encoding. A byte order mark decides first, and a UTF-8 tail cut
 * mid-character is trimmed. BOM-less UTF-16 and Shift-JIS are told apart by detection, and a
 * caller-forced encoding is kept but flagged as sanitized when bytes don't fit.
 */
using System.Text;
using FenleNo.Core.Utilities;
using Xunit;

namespace FenleNo.Tests.Core;

public class TextDecodingTests
{
    [Fact]
    public void ByteOrderMarkWinsOverDetection()
    {
        byte[] data = [0xFF, 0xFE, .. Encoding.Unicode.GetBytes("héllo")];
        var result = TextDecoding.Decode(data);
        // The decoded text may keep the U+FEFF mark, so it is stripped before comparing.
        Assert.Equal("héllo", result?.Text.TrimStart('\uFEFF'));
    }

    [Fact]
    public void Utf8CutMidCharacterIsTrimmedAtTheBoundary()
    {
        byte[] whole = Encoding.UTF8.GetBytes("abc中");
        // Dropping the last byte of the three-byte character leaves a partial sequence. The
        // expected result is "abc" with Sanitized false, not a replacement character.
        var result = TextDecoding.Decode(whole.AsSpan(0, whole.Length - 1));
        Assert.Equal(new TextDecoding.Result("abc", "utf8", false), result);
    }

    [Fact]
    public void MostlyAsciiUtf16WithoutBomIsNotTakenForUtf8()
    {
        string text = "Chapter one: a plain line of text.";
        var result = TextDecoding.Decode(Encoding.Unicode.GetBytes(text));
        Assert.Equal(new TextDecoding.Result(text, "utf16le", false), result);
    }

    [Fact]
    public void ShiftJisKanaTextIsRecognisedByScore()
    {
        // Code page 932 is only available through GetEncoding after a code pages provider is
        // registered.
        TextDecoding.EnsureProvider();
        string text = "これは日本語のテキストです。ひらがなとカタカナを含みます。";
        var result = TextDecoding.Decode(Encoding.GetEncoding(932).GetBytes(text));
        Assert.Equal(new TextDecoding.Result(text, "shiftjis", false), result);
    }

    [Fact]
    public void UserChosenEncodingIsHonouredEvenWhenSanitized()
    {
        // 0xFF can never occur in UTF-8, so decoding must substitute, yet the forced key is still
        // reported.
        var result = TextDecoding.Decode(new byte[] { 0x41, 0xFF, 0x42 }, "utf8");
        Assert.Equal("utf8", result?.EncodingKey);
        Assert.True(result?.Sanitized);
    }
}
