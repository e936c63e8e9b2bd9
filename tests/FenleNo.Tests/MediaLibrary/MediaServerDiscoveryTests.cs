using System.Net;
using System.Net.Sockets;
using System.Text;
using FenleNo.Core.MediaClient;
using Xunit;

namespace FenleNo.Tests.MediaLibrary;

public class MediaServerDiscoveryTests
{
    // The LAN scan's broadcast probe reaches a responder on port 7359, whose answers the test
    // supplies; duplicates collapse by id, answers without an address or not JSON are dropped.
    [Fact]
    public async Task ScanKeepsAddressedAnswersOncePerServerSortedByName()
    {
        using var responder = new UdpClient();
        responder.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        responder.Client.Bind(new IPEndPoint(IPAddress.Any, 7359));
        string[] answers =
        [
            """{"Id":"b1","Name":"Zeta","Address":"http://127.0.0.1:8096"}""",
            """{"id":"a1","name":"alpha","address":"http://127.0.0.1:8920"}""",
            """{"Id":"b1","Name":"Zeta","Address":"http://127.0.0.1:8097"}""",
            """{"Id":"c1","Name":"No address"}""",
            "not json",
        ];
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        var answering = Task.Run(async () =>
        {
            // Answers only the first probe, so each answer arrives once.
            var probe = await responder.ReceiveAsync(cts.Token);
            foreach (var answer in answers)
                await responder.SendAsync(Encoding.UTF8.GetBytes(answer), probe.RemoteEndPoint, cts.Token);
        });

        var found = await MediaServerDiscovery.ScanAsync(TimeSpan.FromSeconds(1));
        await answering;

        Assert.Equal(["alpha", "Zeta"], found.Select(s => s.Name));
        Assert.Equal("http://127.0.0.1:8097", found.Single(s => s.Id == "b1").Address);
    }
}
