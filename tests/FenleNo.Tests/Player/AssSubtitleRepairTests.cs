/*
 * Builds an ASS script that embeds a broken TrueType font and checks that
 * AssSubtitleRepair.PrepareAsync hands back a repaired copy, linked both ways to the source. A
 * script with no embedded font, ASS or SRT, comes back as the same path. Each test instance writes
 * into its own temporary folder, and Dispose removes it.
 */
using System.Buffers.Binary;
using System.Text;
using FenleNo.Core.Media.Subtitles;
using Xunit;

namespace FenleNo.Tests.Player;

public class AssSubtitleRepairTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ass-repair-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    // A two-table sfnt: 'name', and a 'prep' whose 'fpgm' and 'cvt ' are missing.
    private static byte[] BrokenFont()
    {
        // The size is the 12-byte sfnt header, two 16-byte table records and 8 bytes holding the
        // two 4-byte tables.
        var font = new byte[12 + 2 * 16 + 8];
        BinaryPrimitives.WriteUInt32BigEndian(font, 0x00010000);
        BinaryPrimitives.WriteUInt16BigEndian(font.AsSpan(4), 2);
        string[] tags = ["name", "prep"];
        for (var i = 0; i < 2; i++)
        {
            var at = 12 + i * 16;
            Encoding.ASCII.GetBytes(tags[i]).CopyTo(font, at);
            // This sets each record's offset and length: 'name' at 44 and 'prep' at 48, both 4
            // bytes long. Checksums stay zero.
            BinaryPrimitives.WriteUInt32BigEndian(font.AsSpan(at + 8), (uint)(44 + i * 4));
            BinaryPrimitives.WriteUInt32BigEndian(font.AsSpan(at + 12), 4);
        }
        return font;
    }

    private string WriteScript(string name, byte[]? font)
    {
        var text = new StringBuilder("[Script Info]\nScriptType: v4.00+\n\n[Events]\nDialogue: 0,0:00:01.00,0:00:02.00,Default,,0,0,0,,Hi\n");
        if (font is not null)
        {
            // The font rides in a [Fonts] section under the fontname demo_0.ttf, as the text lines
            // that EncodeLines produces.
            text.Append("\n[Fonts]\nfontname: demo_0.ttf\n");
            foreach (var line in AssFontSanitizer.EncodeLines(font)) text.Append(Encoding.ASCII.GetString(line)).Append('\n');
        }
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, text.ToString());
        return path;
    }

    [Fact]
    public async Task ScriptWithABrokenFontPlaysFromARepairedCopy()
    {
        // A GUID name gives each run its own source path, which Resolve, Original and
        // FontsDirectory all take.
        var source = WriteScript($"{Guid.NewGuid():N}.chs.ass", BrokenFont());

        var prepared = await AssSubtitleRepair.PrepareAsync(source);

        Assert.NotEqual(source, prepared);
        Assert.Equal(prepared, AssSubtitleRepair.Resolve(source));
        Assert.Equal(AssSubtitleRepair.Original(source), AssSubtitleRepair.Original(prepared));
        var font = Assert.Single(AssFontSanitizer.ExtractFonts(File.ReadAllBytes(prepared)));
        Assert.False(AssFontSanitizer.NeedsRepair(font.Data));
        Assert.NotNull(AssSubtitleRepair.FontsDirectory(source));
    }

    [Theory]
    [InlineData(".ass")]
    [InlineData(".srt")]
    public async Task ScriptWithNothingToRepairPlaysAsItIs(string extension)
    {
        var source = WriteScript(Guid.NewGuid().ToString("N") + extension, null);
        Assert.Equal(source, await AssSubtitleRepair.PrepareAsync(source));
        Assert.Null(AssSubtitleRepair.FontsDirectory(source));
    }
}
