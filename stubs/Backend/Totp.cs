// Stands in for the accounts server's two-factor codes: RFC 6238 TOTP (HMAC-SHA1, 30 s, 6 digits) over a
// base32 secret it issues, as authenticator apps compute them, and one-time recovery codes.
using System.Security.Cryptography;

namespace FenleNo.Stubs.Backend;

internal static class Totp
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    public static string NewSecret()
    {
        var bytes = RandomNumberGenerator.GetBytes(20);
        var chars = new char[32];
        for (int i = 0; i < 32; i++)
        {
            int bit = i * 5, b = bit / 8, off = bit % 8;
            int v = (bytes[b] << 8 | (b + 1 < bytes.Length ? bytes[b + 1] : 0)) >> (11 - off) & 31;
            chars[i] = Alphabet[v];
        }
        return new string(chars);
    }

    public static string Code(string secret, long step)
    {
        var key = new byte[secret.Length * 5 / 8];
        for (int i = 0, bits = 0, acc = 0, k = 0; i < secret.Length; i++)
        {
            acc = acc << 5 | Alphabet.IndexOf(secret[i]);
            bits += 5;
            if (bits >= 8) { key[k++] = (byte)(acc >> (bits - 8)); bits -= 8; }
        }
        var counter = BitConverter.GetBytes(step);
        if (BitConverter.IsLittleEndian) Array.Reverse(counter);
        var h = HMACSHA1.HashData(key, counter);
        int o = h[^1] & 0xf;
        int bin = (h[o] & 0x7f) << 24 | h[o + 1] << 16 | h[o + 2] << 8 | h[o + 3];
        return (bin % 1_000_000).ToString("D6");
    }

    /// <summary>A code of the step before, this or the next 30 s step.</summary>
    public static bool Verify(string secret, string code)
    {
        var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
        for (long s = step - 1; s <= step + 1; s++)
            if (Code(secret, s) == code) return true;
        return false;
    }

    public static List<string> RecoveryCodes() =>
        [.. Enumerable.Range(0, 8).Select(_ => Convert.ToHexString(RandomNumberGenerator.GetBytes(5)).ToLowerInvariant())];
}
