using FenleNo.Books.Proto;
using Google.Protobuf;
using Xunit;

namespace FenleNo.Tests.Viewers;

public class BookProtoTests
{
    // Response, RunStyle and Image are the kept C#; their descriptors come from book.proto by
    // position, so a shifted message order shows up here.
    [Fact]
    public void KeptMessagesMatchTheirPlaceInBookProto()
    {
        Assert.Equal(
            ["fenleno.books.Response", "fenleno.books.RunStyle", "fenleno.books.Image"],
            [Response.Descriptor.FullName, RunStyle.Descriptor.FullName, Image.Descriptor.FullName]);
    }

    [Fact]
    public void ChunkResponseRoundTripsThroughTheWire()
    {
        var chunk = new Chunk { Sec = 2, First = 100 };
        chunk.RunStyles.Add(new RunStyle { Weight = 700, Baseline = Baseline.Sup });
        var block = new Block { Kind = BlockKind.Figure, Image = new Image { Id = "img1", Width = 640 } };
        block.Runs.Add(new Run { Text = "x", Style = 0 });
        chunk.Blocks.Add(block);

        var parsed = Response.Parser.ParseFrom(new Response { Chunk = chunk }.ToByteArray());

        Assert.Equal(Response.KindOneofCase.Chunk, parsed.KindCase);
        Assert.Equal(chunk, parsed.Chunk);
        // The JSON form reads the kept classes through book.proto's descriptors.
        var json = JsonFormatter.Default.Format(parsed);
        Assert.Contains("\"runStyles\": [ { \"weight\": 700, \"baseline\": \"BASELINE_SUP\" } ]", json);
        Assert.Contains("\"image\": { \"id\": \"img1\", \"width\": 640 }", json);
    }
}
