/*
 * Persists the media-server list and per-server access tokens as two JSON files in the backend
 * working directory. Each public method holds one lock, so a read-modify-write such as SetToken
 * cannot interleave with another call on the same instance. Tokens are keyed by server ID and
 * stored as Base64 of DPAPI-protected UTF-8, encrypted for the current Windows user. Read failures
 * come back as empty results or null, and write failures are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

// Servers live in an array file under the working directory; tokens are DPAPI-protected per server
// and sit in their own file.
public sealed class MediaServerStore
{
    // Serialized read-modify-write over the two files.
    private readonly object _gate = new();

    private static readonly string ServersPath =
        Path.Combine(BackendService.WorkingDirectory, "media-servers.json");
    private static readonly string TokensPath =
        Path.Combine(BackendService.WorkingDirectory, "media-server-tokens.json");

    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public List<MediaServer> LoadServers()
    {
        lock (_gate)
        {
            try
            {
                if (!File.Exists(ServersPath))
                    return new();

                // A missing file, an unreadable file, invalid JSON and a JSON null all yield an
                // empty list.
                return JsonSerializer.Deserialize<List<MediaServer>>(File.ReadAllText(ServersPath)) ?? new();
            }
            catch
            {
                return new();
            }
        }
    }

    public void SaveServers(IEnumerable<MediaServer> servers)
    {
        lock (_gate)
        {
            try
            {
                Directory.CreateDirectory(BackendService.WorkingDirectory);
                File.WriteAllText(ServersPath, JsonSerializer.Serialize(servers.ToList(), Options));

                // Drop the cached probe on every write of the server list.
                FenleNoPluginClient.InvalidateProbe();
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Returns null when the server has no entry, or when the stored value cannot be Base64-decoded
    /// or decrypted, for example after the file was written under another user account.
    /// </summary>
    public string? Token(string serverId)
    {
        lock (_gate)
        {
            if (!LoadTokens().TryGetValue(serverId, out var protectedBase64))
                return null;

            try
            {
                var plain = ProtectedData.Unprotect(Convert.FromBase64String(protectedBase64), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch
            {
                return null;
            }
        }
    }

    public void SetToken(string serverId, string? token)
    {
        lock (_gate)
        {
            var tokens = LoadTokens();
            // A null or empty token removes the entry instead of storing an encrypted empty
            // string; RemoveToken relies on this.
            if (string.IsNullOrEmpty(token))
            {
                tokens.Remove(serverId);
            }
            else
            {
                // If encryption fails, the method returns before SaveTokens, so the file keeps its
                // previous contents for this server.
                try
                {
                    var plain = Encoding.UTF8.GetBytes(token);
                    var protectedBytes = ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);
                    tokens[serverId] = Convert.ToBase64String(protectedBytes);
                }
                catch (Exception ex) { App.LogException(ex); return; }
            }
            SaveTokens(tokens);
        }
    }

    public void RemoveToken(string serverId) => SetToken(serverId, null);

    /// <summary>
    /// This method takes no lock itself; it is called only from Token and SetToken, which already
    /// hold _gate.
    /// </summary>
    private static Dictionary<string, string> LoadTokens()
    {
        try
        {
            if (!File.Exists(TokensPath))
                return new();

            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(TokensPath)) ?? new();
        }
        catch
        {
            return new();
        }
    }

    private static void SaveTokens(Dictionary<string, string> tokens)
    {
        try
        {
            Directory.CreateDirectory(BackendService.WorkingDirectory);
            File.WriteAllText(TokensPath, JsonSerializer.Serialize(tokens, Options));
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }
}
