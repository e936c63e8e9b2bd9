using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNo.Core.MediaClient;

// LAN discovery for Emby/Jellyfin: UDP 7359, send a probe string, collect JSON replies.
public static class MediaServerDiscovery
{
    private const int Port = 7359;

    // Both the Emby probe and the Jellyfin probe are sent in one pass, since this client does not know
    // which server family a given machine runs.
    private static readonly string[] Probes = { "who is JellyfinServer?", "who is EmbyServer?" };

    public static Task<List<DiscoveredServer>> ScanAsync(TimeSpan? timeout = null, CancellationToken ct = default)
        => Task.Run(() => BlockingScan(timeout ?? TimeSpan.FromSeconds(1.5), ct), ct);

    // Replies are keyed by server ID, so repeated answers from one server collapse into one entry.
    private static List<DiscoveredServer> BlockingScan(TimeSpan timeout, CancellationToken ct)
    {
        var results = new Dictionary<string, DiscoveredServer>(StringComparer.OrdinalIgnoreCase);

        try
        {
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.EnableBroadcast = true;
            // The boolean form of this option sets the TTL value to 1, so probes do not travel
            // past the first router.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, 0)); // ephemeral reply port
            // Short receive timeout so the loop rechecks the deadline and cancellation about every
            // 250 ms.
            socket.ReceiveTimeout = 250;

            // Subnet-directed broadcast for every interface, because 255.255.255.255 is routed on the
            // default interface only and a VPN or a second NIC blinds it; the limited broadcast is kept
            // as the first target.
            foreach (var address in BroadcastTargets())
            {
                foreach (var probe in Probes)
                {
                    try
                    {
                        var bytes = Encoding.UTF8.GetBytes(probe);
                        socket.SendTo(bytes, new IPEndPoint(address, Port));
                    }
                    catch (SocketException) { /* unreachable target is not a scan failure */ }
                }
            }

            var buffer = new byte[4096];
            // Wall-clock deadline; the whole scan lasts about the timeout plus one receive tick.
            var deadline = DateTime.UtcNow + timeout;

            while (DateTime.UtcNow < deadline && !ct.IsCancellationRequested)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int received;
                try { received = socket.ReceiveFrom(buffer, ref remote); }
                catch (SocketException) { continue; } // timeout tick or unreachable ICMP echo

                if (received <= 0)
                    continue;

                var server = Parse(buffer, received);
                if (server is not null)
                    results[server.Id] = server; // later replies of the same server replace the entry
            }
        }
        catch (SocketException) { /* no usable network: nothing found */ }

        // Sorted by display name for a stable order in the UI.
        return results.Values.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    private static IEnumerable<IPAddress> BroadcastTargets()
    {
        yield return IPAddress.Broadcast;

        System.Net.NetworkInformation.NetworkInterface[] nics;
        // Interface enumeration failing still leaves the limited broadcast already yielded.
        try { nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces(); }
        catch { yield break; }

        foreach (var nic in nics)
        {
            if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up ||
                nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                continue;

            System.Net.NetworkInformation.IPInterfaceProperties props;
            try { props = nic.GetIPProperties(); }
            catch { continue; }

            foreach (var unicast in props.UnicastAddresses)
            {
                // Only IPv4 addresses with a mask can give a directed broadcast.
                if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask is null)
                    continue;

                var directed = DirectedBroadcast(unicast.Address, unicast.IPv4Mask);
                if (directed is not null)
                    yield return directed;
            }
        }
    }

    private static IPAddress? DirectedBroadcast(IPAddress address, IPAddress mask)
    {
        var a = address.GetAddressBytes();
        var m = mask.GetAddressBytes();
        if (a.Length != 4 || m.Length != 4)
            return null;

        var b = new byte[4];
        for (var i = 0; i < 4; i++)
            b[i] = (byte)(a[i] | ~m[i]);

        // A result equal to the address means no host bits, as with a /32 mask, so there is no
        // broadcast to add.
        return b.SequenceEqual(a) ? null : new IPAddress(b);
    }

    // {"Id", "Name", "Address"} in either case; a reply without an address cannot be contacted and
    // is not a server.
    private static DiscoveredServer? Parse(byte[] buffer, int length)
    {
        try
        {
            using var document = JsonDocument.Parse(buffer.AsMemory(0, length));
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
                return null;

            var address = String(root, "Address", "address");
            if (address is null)
                return null;

            return new DiscoveredServer
            {
                Id = String(root, "Id", "id") ?? address,
                Name = String(root, "Name", "name") ?? address,
                Address = address,
            };
        }
        catch (JsonException)
        {
            return null; // not one of ours
        }
    }

    /// <summary>
    /// First non-empty string value among the given names; other value kinds and empty strings are
    /// skipped.
    /// </summary>
    private static string? String(JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String)
            {
                var s = v.GetString();
                if (!string.IsNullOrEmpty(s))
                    return s;
            }
        }
        return null;
    }
}
