/*
 * Sends BdjFrames over a named pipe and through a memory stream. It checks that frames arrive in
 * write order with their payloads intact, and that both the end of the stream and a cut frame read
 * as null.
 */
using FenleNo.Core.Media.Bluray;
using Xunit;

namespace FenleNo.Tests.Player;

public class BdjSidecarFramesTests
{
    [Fact]
    public void OpenAndCommandsCrossThePipeInOrder()
    {
        var name = BdjFrames.NewPipeName();
        using var server = BdjFrames.CreateServer(name);
        using var client = BdjFrames.CreateClient(name);
        // Accepting starts before the client connects, and each side waits at most 5 s.
        var accept = server.WaitForConnectionAsync();
        client.Connect(5000);
        accept.Wait(5000);

        BdjFrames.Write(server, BdjFrame.Open, BdjPayload.Open("/discs/film.iso", "chi", "/store", true, false, "folder\n"));
        BdjFrames.Write(server, BdjFrame.Key, BitConverter.GetBytes(0x80000001u));
        // Disposing the server ends the pipe, so the client's third Read meets the end and returns
        // null.
        server.Dispose();

        var open = BdjFrames.Read(client);
        var key = BdjFrames.Read(client);

        Assert.Equal(BdjFrame.Open, open?.Type);
        Assert.Equal(("/discs/film.iso", "chi", "/store", true, false, "folder\n"), BdjPayload.ReadOpen(open!.Value.Payload));
        Assert.Equal(BdjFrame.Key, key?.Type);
        Assert.Equal(0x80000001u, BitConverter.ToUInt32(key!.Value.Payload));
        Assert.Null(BdjFrames.Read(client));
    }

    [Fact]
    public void CutFrameReadsAsTheEnd()
    {
        using var stream = new MemoryStream();
        BdjFrames.Write(stream, BdjFrame.Data, new byte[16]);
        // Dropping the last byte leaves the frame one byte short.
        stream.SetLength(stream.Length - 1);
        stream.Position = 0;
        Assert.Null(BdjFrames.Read(stream));
    }
}
