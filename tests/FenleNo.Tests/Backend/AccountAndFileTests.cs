using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using FenleNoSrv.Protos;
using Google.Protobuf;
using Grpc.Core;
using Xunit;

namespace FenleNo.Tests.Backend;

[Collection("Backend")]
public class AccountAndFileTests(BackendFixture fx)
{
    private Metadata Auth => new() { { "authorization", "Bearer " + fx.Token } };
    private static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    // J16/J17: a registered account signs in with its password and not with another; the backend then
    // reports it signed in.
    [Fact]
    public async Task SignInTakesTheRightPasswordOnly()
    {
        var user = NewName("user");
        Assert.True((await fx.Grpc.RegisterAsync(new UserRegisterRequest { UserName = user, Password = "secret-1" })).Success);

        var wrong = await fx.Grpc.LoginAsync(new UserLoginRequest { UserName = user, Password = "secret-2" });
        Assert.False(wrong.Success);
        Assert.True((await fx.Grpc.LoginAsync(new UserLoginRequest { UserName = user, Password = "secret-1" })).Success);

        var info = await fx.Grpc.GetSystemInfoAsync(new(), Auth);
        Assert.True(info.IsLogin);
        Assert.Equal(user, info.UserName);
    }

    // J16/J21: once 2FA is on, the password alone no longer signs in; a wrong code is refused, a recovery code
    // or the authenticator's current code passes.
    [Fact]
    public async Task TwoFactorAccountNeedsItsCode()
    {
        var user = NewName("tfa");
        await fx.Grpc.RegisterAsync(new UserRegisterRequest { UserName = user, Password = "secret-1" });
        await fx.Grpc.LoginAsync(new UserLoginRequest { UserName = user, Password = "secret-1" });
        var setup = await fx.Grpc.Setup2FAAsync(new Setup2FARequest { Password = "secret-1" }, Auth);
        var enabled = await fx.Grpc.Enable2FAAsync(new TwoFactorAuthCodeRequest { TotpCode = TotpNow(setup.Secret) }, Auth);
        Assert.True((await fx.Grpc.Check2FAStatusAsync(new(), Auth)).TwoFactorEnabled);
        await fx.Grpc.LogoutAsync(new UserLogoutRequest(), Auth);

        Assert.False((await fx.Grpc.LoginAsync(new UserLoginRequest { UserName = user, Password = "secret-1" })).Success);
        LoginWith2FARequest With(string code) => new() { UserName = user, Password = "secret-1", TotpCode = code };
        Assert.False((await fx.Grpc.LoginWith2FAAsync(With("000000x"))).Success);
        Assert.True((await fx.Grpc.LoginWith2FAAsync(With(enabled.RecoveryCodes[0]))).Success);
        Assert.False((await fx.Grpc.LoginWith2FAAsync(With(enabled.RecoveryCodes[0]))).Success);
        Assert.True((await fx.Grpc.LoginWith2FAAsync(With(TotpNow(setup.Secret)))).Success);
    }

    // J35/J38/J33/J37: a folder is created, a file uploaded into it is listed with its size, and after a
    // delete it is gone from the listing.
    [Fact]
    public async Task CreateUploadListAndDelete()
    {
        var folder = NewName("up");
        Assert.True((await fx.Grpc.CreateFolderAsync(new CreateFolderRequest { ParentPath = "/", FolderName = folder }, Auth)).Result.Success);
        var bytes = RandomNumberGenerator.GetBytes(300_000);
        await Upload("/" + folder, "a.bin", bytes);

        var file = Assert.Single(await List("/" + folder));
        Assert.Equal(("a.bin", bytes.Length), (file.Name, file.Size));

        Assert.True((await fx.Grpc.DeleteFileAsync(new FileRequest { Path = $"/{folder}/a.bin" }, Auth)).Success);
        Assert.Empty(await List("/" + folder));
    }

    // J39/J60/J64: a file's bytes come back from the URL GetDownloadUrlPath gives, resolved for this run's
    // port, with a Range request answered by exactly that range.
    [Fact]
    public async Task DownloadUrlServesTheRangeAsked()
    {
        var bytes = RandomNumberGenerator.GetBytes(5000);
        var name = NewName("range") + ".bin";
        await Upload("/", name, bytes);

        var template = (await fx.Grpc.GetDownloadUrlPathAsync(new GetDownloadUrlPathRequest { Path = "/" + name }, Auth)).DownloadUrlPath;
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, fx.Backend.ResolveHttpUrl(template));
        request.Headers.Range = new RangeHeaderValue(1000, 1999);
        using var response = await http.SendAsync(request);

        Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
        Assert.Equal(bytes[1000..2000], await response.Content.ReadAsByteArrayAsync());
    }

    // J13: the push stream reports a change in the file system with the folder that changed.
    [Fact]
    public async Task PushMessageReportsAFolderChange()
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        using var call = fx.Grpc.PushMessage(new(), Auth, cancellationToken: cts.Token);
        var received = call.ResponseStream.MoveNext(cts.Token);
        // A change made before the subscription is in place is not replayed, so changes are made until one comes.
        var folder = NewName("pushed");
        for (int i = 0; i < 20 && !received.IsCompleted; i++)
        {
            await fx.Grpc.CreateFolderAsync(new CreateFolderRequest { ParentPath = "/", FolderName = folder + i }, Auth);
            await Task.WhenAny(received, Task.Delay(200));
        }
        Assert.True(await received);
        Assert.Equal(FenleNoPushMessage.Types.MessageType.FileSystemChanged, call.ResponseStream.Current.MessageType);
        Assert.Equal("/", call.ResponseStream.Current.FileSystemChange.Path);
    }

    private async Task Upload(string folder, string name, byte[] bytes)
    {
        var handle = (await fx.Grpc.CreateFileAsync(new CreateFileRequest { ParentPath = folder, FileName = name }, Auth)).FileHandle;
        using (var write = fx.Grpc.WriteToFileStream(Auth))
        {
            await write.RequestStream.WriteAsync(new WriteFileRequest
            {
                FileHandle = handle, StartPos = 0, Length = (ulong)bytes.Length, Buffer = ByteString.CopyFrom(bytes),
            });
            await write.RequestStream.CompleteAsync();
            Assert.Equal((ulong)bytes.Length, (await write.ResponseAsync).BytesWritten);
        }
        Assert.True((await fx.Grpc.CloseFileAsync(new CloseFileRequest { FileHandle = handle }, Auth)).Success);
    }

    private async Task<List<FenleNoFile>> List(string path)
    {
        using var call = fx.Grpc.GetSubFiles(new ListSubFileRequest { Path = path }, Auth);
        var files = new List<FenleNoFile>();
        await foreach (var reply in call.ResponseStream.ReadAllAsync()) files.AddRange(reply.SubFiles);
        return files;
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
