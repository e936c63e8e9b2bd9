using System.Security.Cryptography;
using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenleNo.Tests.Shell;

/// <summary>
/// Joins the app's own container to the stand-in backend as MainWindow does (Connect, then the
/// device token), and makes accounts the way the register dialog does.
/// </summary>
internal static class ShellSession
{
    public static GrpcClientService Grpc => App.Services.GetRequiredService<GrpcClientService>();

    public static AppState State => App.Services.GetRequiredService<AppState>();

    public static void Connect(BackendFixture backend)
    {
        Grpc.Connect($"http://localhost:{backend.Backend.EffectiveHttpPort}");
        Grpc.SetToken(backend.Token);
        State.IsLoggedIn = false;
    }

    /// <summary>A new account with a unique name; returns the name.</summary>
    public static async Task<string> RegisterAsync(string password)
    {
        var name = $"user{Guid.NewGuid():N}@example.com";
        var (ok, error) = await Grpc.RegisterAsync(name, password);
        Assert.True(ok, error);
        return name;
    }

    /// <summary>The current RFC 6238 code (SHA-1, 6 digits, 30 s) of a base32 secret.</summary>
    public static string TotpCode(string secret)
    {
        const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        var key = new List<byte>();
        for (int i = 0, bits = 0, acc = 0; i < secret.Length; i++)
        {
            acc = acc << 5 | alphabet.IndexOf(secret[i]);
            bits += 5;
            if (bits >= 8) { key.Add((byte)(acc >> (bits - 8))); bits -= 8; }
        }
        var counter = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
        if (BitConverter.IsLittleEndian) Array.Reverse(counter);
        var h = HMACSHA1.HashData(key.ToArray(), counter);
        int o = h[^1] & 0xf;
        int bin = (h[o] & 0x7f) << 24 | h[o + 1] << 16 | h[o + 2] << 8 | h[o + 3];
        return (bin % 1_000_000).ToString("D6");
    }
}
