using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Grpc.Core;
using Xunit;

namespace FenleNo.Tests.Backend;

[Collection("Backend")]
public class BackendTests(BackendFixture fx)
{
    private static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    // The start sequence gives the token the backend wrote, and the first call over it succeeds.
    [Fact]
    public async Task StartGivesTheWrittenTokenAndGetSystemInfoAnswers()
    {
        var written = File.ReadAllText(Path.Combine(BackendService.WorkingDirectory, "device_token.txt")).Trim();
        Assert.Equal(written, fx.Token);
        Assert.True(fx.Backend.IsRunning);
        Assert.NotNull(await fx.Client.GetSystemInfoAsync());
    }

    // A second start while a backend already serves the configured port reports the busy port and
    // starts nothing.
    [Fact]
    public async Task StartOnATakenPortReportsItBusy()
    {
        var ex = await Assert.ThrowsAsync<BackendPortBusyException>(() => new BackendService().StartAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal(fx.Backend.EffectiveHttpPort, ex.Port);
    }

    // A call without the device token, or with another, is refused.
    [Theory]
    [InlineData(null)]
    [InlineData("not-the-token")]
    public async Task CallWithoutTheTokenIsRefused(string? token)
    {
        using var grpc = new GrpcClientService();
        grpc.Connect($"http://localhost:{fx.Backend.EffectiveHttpPort}");
        grpc.SetToken(token);
        var ex = await Assert.ThrowsAsync<RpcException>(() => grpc.GetSystemInfoAsync());
        Assert.Equal(StatusCode.Unauthenticated, ex.StatusCode);
    }

    // A registered account signs in with its password and not with another; the backend then
    // reports it signed in.
    [Fact]
    public async Task SignInTakesTheRightPasswordOnly()
    {
        var user = NewName("user");
        Assert.True((await fx.Client.RegisterAsync(user, "secret-1")).Item1);

        var (wrongOk, wrongError) = await fx.Client.LoginAsync(user, "secret-2", false);
        Assert.False(wrongOk);
        Assert.NotEmpty(wrongError);

        Assert.True((await fx.Client.LoginAsync(user, "secret-1", false)).Success);
        var info = await fx.Client.GetSystemInfoAsync();
        Assert.True(info!.IsLoggedIn);
        Assert.Equal(user, info.UserName);
    }

    // Once 2FA is on, the password alone no longer signs in; a wrong code is refused, a code from
    // the authenticator or a recovery code passes.
    [Fact]
    public async Task TwoFactorAccountNeedsItsCode()
    {
        var user = NewName("tfa");
        await fx.Client.RegisterAsync(user, "secret-1");
        Assert.True((await fx.Client.LoginAsync(user, "secret-1", false)).Success);
        var setup = await fx.Client.Setup2FAAsync("secret-1");
        Assert.True(setup.Success);
        var enabled = await fx.Client.Enable2FAAsync(TotpNow(setup.Secret));
        Assert.True(enabled.Success);
        Assert.True(await fx.Client.Check2FAStatusAsync());
        await fx.Client.LogoutAsync();

        Assert.False((await fx.Client.LoginAsync(user, "secret-1", false)).Success);
        Assert.False((await fx.Client.LoginWith2FAAsync(user, "secret-1", "000000x")).Success);
        Assert.True((await fx.Client.LoginWith2FAAsync(user, "secret-1", enabled.RecoveryCodes[0])).Success);
        Assert.False((await fx.Client.LoginWith2FAAsync(user, "secret-1", enabled.RecoveryCodes[0])).Success);
        Assert.True((await fx.Client.LoginWith2FAAsync(user, "secret-1", TotpNow(setup.Secret))).Success);
    }

    // A password change needs the old password; afterwards only the new one signs in.
    [Fact]
    public async Task PasswordChangeNeedsTheOldPassword()
    {
        var user = NewName("pw");
        await fx.Client.RegisterAsync(user, "secret-1");
        await fx.Client.LoginAsync(user, "secret-1", false);

        Assert.False((await fx.Client.ChangePasswordAsync("not-it", "secret-2")).Success);
        Assert.True((await fx.Client.ChangePasswordAsync("secret-1", "secret-2")).Success);
        await fx.Client.LogoutAsync();
        Assert.False((await fx.Client.LoginAsync(user, "secret-1", false)).Success);
        Assert.True((await fx.Client.LoginAsync(user, "secret-2", false)).Success);
    }

    // A signed-in account without a plan leaves the Pro gate known and closed.
    [Fact]
    public async Task AccountWithoutAPlanKeepsTheProGateClosed()
    {
        var user = NewName("free");
        await fx.Client.RegisterAsync(user, "secret-1");
        await fx.Client.LoginAsync(user, "secret-1", false);

        var gate = new ProFeatureGate();
        await gate.RefreshAsync(fx.Client);
        Assert.True(gate.IsKnown);
        Assert.False(gate.IsProEnabled);
    }

    // A folder is created, a file uploaded into it through the upload queue is listed with
    // its size, and after a delete it is gone from the listing.
    [Fact]
    public async Task CreateUploadListAndDelete()
    {
        var folder = NewName("/up");
        Assert.True((await fx.Client.CreateFolderAsync("/", folder[1..])).Success);
        var local = Path.Combine(Path.GetTempPath(), NewName("upload") + ".bin");
        await File.WriteAllBytesAsync(local, RandomNumberGenerator.GetBytes(3 * 1024 * 1024 + 17));
        try
        {
            var uploads = new UploadQueueService(fx.Client) { SyncContext = null };
            await uploads.EnqueueFileAsync(local, folder);
            var item = Assert.Single(uploads.Items);
            for (int i = 0; i < 100 && item.IsActive; i++) await Task.Delay(50);
            Assert.Equal(TransferState.Completed, item.State);

            var listed = await List(folder);
            var file = Assert.Single(listed);
            Assert.Equal(Path.GetFileName(local), file.Name);
            Assert.Equal(new FileInfo(local).Length, file.Size);

            Assert.True((await fx.Client.DeleteFileAsync(folder + "/" + file.Name)).Success);
            Assert.Empty(await List(folder));
        }
        finally { File.Delete(local); }
    }

    // Moving or copying onto a name the folder already holds is reported as a conflict, and the
    // source stays where it was.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task MoveOrCopyOntoAnExistingNameIsAConflict(bool copy)
    {
        var a = NewName("a");
        var b = NewName("b");
        await fx.Client.CreateFolderAsync("/", a);
        await fx.Client.CreateFolderAsync("/", b);
        await fx.Client.WriteWholeFileAsync("/" + a, "same.txt", [1, 2, 3]);
        await fx.Client.WriteWholeFileAsync("/" + b, "same.txt", [4]);

        string[] source = [$"/{a}/same.txt"];
        var (ok, _, conflict) = copy
            ? await fx.Client.CopyFileAsync(source, "/" + b)
            : await fx.Client.MoveFileAsync(source, "/" + b);
        Assert.False(ok);
        Assert.True(conflict);
        Assert.Equal(3, Assert.Single(await List("/" + a)).Size);
    }

    // A file's bytes come back from the URL GetDownloadUrlPath gives, resolved for this run's
    // port, with a Range request answered by exactly that range.
    [Fact]
    public async Task DownloadUrlServesTheRangeAsked()
    {
        var bytes = RandomNumberGenerator.GetBytes(5000);
        await fx.Client.WriteWholeFileAsync("/", NewName("range") + ".bin", bytes);
        var name = (await List("/")).First(f => f.Name.StartsWith("range") && f.Size == bytes.Length).Name;

        var url = fx.Backend.ResolveHttpUrl(await fx.Client.GetDownloadUrlPathAsync("/" + name));
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Range = new RangeHeaderValue(1000, 1999);
        using var response = await http.SendAsync(request);

        Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
        Assert.Equal(bytes[1000..2000], await response.Content.ReadAsByteArrayAsync());
    }

    // The push stream reports a change in the file system with the folder that changed.
    [Fact]
    public async Task PushMessageReportsAFolderChange()
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var folder = NewName("pushed");
        var received = Task.Run(async () =>
        {
            await foreach (var msg in fx.Client.SubscribePushMessagesAsync(cts.Token))
                if (msg.MessageType == FenleNoPushMessage.Types.MessageType.FileSystemChanged)
                    return msg.FileSystemChange.Path;
            return null;
        });
        // Changes made before the subscription is in place are not replayed, so folders are made until one is reported.
        string? path = null;
        for (int i = 0; i < 20 && path == null; i++)
        {
            await fx.Client.CreateFolderAsync("/", folder + i);
            if (await Task.WhenAny(received, Task.Delay(200)) == received) path = await received;
        }
        cts.Cancel();
        Assert.Equal("/", path);
    }

    private async Task<List<FileItem>> List(string path)
    {
        var items = new List<FileItem>();
        await foreach (var f in fx.Client.GetSubFilesAsync(path)) items.Add(f);
        return items;
    }

    /// <summary>The authenticator's code (RFC 6238: HMAC-SHA1, 30 s, 6 digits) for a base32 secret.</summary>
    private static string TotpNow(string secret)
    {
        const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        var key = new List<byte>();
        for (int i = 0, bits = 0, acc = 0; i < secret.Length; i++)
        {
            acc = acc << 5 | alphabet.IndexOf(secret[i]);
            if ((bits += 5) >= 8) key.Add((byte)(acc >> (bits -= 8)));
        }
        var counter = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
        if (BitConverter.IsLittleEndian) Array.Reverse(counter);
        var h = HMACSHA1.HashData(key.ToArray(), counter);
        int o = h[^1] & 0xf;
        return (((h[o] & 0x7f) << 24 | h[o + 1] << 16 | h[o + 2] << 8 | h[o + 3]) % 1_000_000).ToString("D6");
    }
}
