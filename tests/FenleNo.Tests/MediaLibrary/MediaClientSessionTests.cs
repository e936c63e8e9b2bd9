using System.Text.Json;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Stubs.MediaServer;
using Xunit;

namespace FenleNo.Tests.MediaLibrary;

/// <summary>Servers added to the session as the add-server page does, and read back as the next start does.</summary>
public class MediaClientSessionTests
{
    private static StubLibrary Library() => new()
    {
        Users = { new StubUser { Id = "u1", Name = "anna", Password = "secret" } },
        Items = { new StubItem { Id = "lib", Name = "Movies", Type = "CollectionFolder", CollectionType = "movies" } },
    };

    // A wrong password is refused; the right one gives the token the session stores with the
    // server, and the next start finds the server (and, where DPAPI runs, its token) again.
    [Fact]
    public async Task AddedServerWithItsTokenIsFoundAgainByTheNextSession()
    {
        await using var stub = await StubMediaServer.StartAsync(Library());
        var client = EmbyJellyfinClient.Create(stub.BaseUrl, MediaServerKind.Unknown)!;
        await Assert.ThrowsAnyAsync<Exception>(() => client.AuthenticateAsync("anna", "wrong"));
        var auth = await client.AuthenticateAsync("anna", "secret");

        var session = new MediaClientSession(new SettingsStore());
        var server = new MediaServer { Name = "Stub", BaseUrl = stub.BaseUrl, Kind = client.Kind, UserId = auth.User!.Id! };
        session.Upsert(server, auth.AccessToken!);
        try
        {
            var next = new MediaClientSession(new SettingsStore());
            var found = next.Find(server.Id);
            Assert.NotNull(found);
            Assert.Equal(stub.BaseUrl, found.BaseUrl);
            // DPAPI (ProtectedData) is Windows-only; elsewhere the token store keeps nothing.
            if (OperatingSystem.IsWindows())
                Assert.Single(await next.Client(found).UserViewsAsync());
        }
        finally { session.Remove(server); }
    }

    // Removing the last visited server forgets it, so the next start falls back to the first server.
    [Fact]
    public void RemovingTheLastVisitedServerFallsBackToTheFirst()
    {
        var session = new MediaClientSession(new SettingsStore());
        var first = new MediaServer { Name = "A", BaseUrl = "http://127.0.0.1:1" };
        var second = new MediaServer { Name = "B", BaseUrl = "http://127.0.0.1:2" };
        session.Upsert(first, "");
        session.Upsert(second, "");
        try
        {
            session.RememberLastVisited(second);
            Assert.Same(second, session.DefaultServer);
            session.Remove(second);

            var next = new MediaClientSession(new SettingsStore());
            Assert.Null(next.LastVisitedServerId);
            Assert.Equal(first.Id, next.DefaultServer?.Id);
        }
        finally { session.Remove(first); }
    }

    // Emby Connect: the account answer gives the user and token, and each linked server in the
    // server list is known by its own SystemId (not Connect's record Id), with both its addresses and
    // the access key to exchange. Read as EmbyConnectClient reads them (case-insensitive names).
    [Fact]
    public void ConnectAnswersReadTheUserAndTheLinkedServers()
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        var auth = JsonSerializer.Deserialize<EmbyConnectAuth>(
            """{"AccessToken":"acct-token","User":{"Id":"c42","Name":"anna","Email":"a@example.invalid"}}""", options)!;
        var servers = JsonSerializer.Deserialize<List<EmbyConnectServer>>(
            """[{"Id":"907","systemId":"s1","name":"Home","url":"http://127.0.0.1:8096","localAddress":"http://127.0.0.1:8097","accessKey":"key-1"}]""", options)!;

        Assert.Equal(("acct-token", "c42"), (auth.AccessToken, auth.User?.Id));
        var server = Assert.Single(servers);
        Assert.Equal(("s1", "Home", "http://127.0.0.1:8096", "http://127.0.0.1:8097", "key-1"),
            (server.Id, server.Name, server.Url, server.LocalAddress, server.AccessKey));
    }
}
