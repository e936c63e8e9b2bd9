using System.Collections.ObjectModel;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// The app-lifetime model of the configured Emby/Jellyfin servers. One instance serves the
/// whole window, so a server added, changed, or removed anywhere is seen by every surface
/// that observes <see cref="ObservableObject.PropertyChanged"/>.
/// </summary>
public sealed partial class MediaClientSession : ObservableObject
{
    /// <summary>
    /// Settings key for the last visited server id; an empty string means none is stored.
    /// </summary>
    private const string LastServerKey = "mediaclient.lastServerId";

    private readonly SettingsStore _settings;

    /// <summary>The configured servers, in insertion order.</summary>
    public ObservableCollection<MediaServer> Servers { get; } = new();

    /// <summary>
    /// Bumped after <see cref="Upsert"/>/<see cref="Remove"/> persist a mutation, so render
    /// surfaces can rebuild from <see cref="Servers"/>.
    /// </summary>
    [ObservableProperty] private int _revision;

    /// <summary>The last server the user visited (id), or null when there is none stored.</summary>
    [ObservableProperty] private string? _lastVisitedServerId;

    public MediaClientSession(SettingsStore settings)
    {
        _settings = settings;
        // _store is a field initializer, which runs before this constructor body even though it is
        // declared below.
        foreach (var server in _store.LoadServers()) Servers.Add(server);
        var stored = settings.Get(LastServerKey, "");
        // An empty stored value maps to null.
        LastVisitedServerId = stored.Length > 0 ? stored : null;
    }

    /// <summary>
    /// The server a caller that has no specific one in mind should act on:
    /// <see cref="LastVisitedServerId"/>'s entry when it still resolves, otherwise the first
    /// configured server, or null when there are none.
    /// </summary>
    public MediaServer? DefaultServer
    {
        get
        {
            if (LastVisitedServerId is { Length: > 0 } id)
            {
                // A stored id whose server has since been removed falls through to the first
                // server.
                var match = Servers.FirstOrDefault(s => s.Id == id);
                if (match is not null) return match;
            }
            return Servers.FirstOrDefault();
        }
    }

    /// <summary>The configured server with the given id, or null.</summary>
    public MediaServer? Find(string serverId) => Servers.FirstOrDefault(s => s.Id == serverId);

    /// <summary>Record and persist the server the user just opened.</summary>
    public void RememberLastVisited(MediaServer server)
    {
        _settings.Set(LastServerKey, server.Id);
        // The id is written to settings on every call, even when it has not changed.
        if (LastVisitedServerId != server.Id) LastVisitedServerId = server.Id;
    }

    /// <summary>Insert or replace a server (by id) and persist it. A non-empty token is
    /// stored through the server store.</summary>
    public void Upsert(MediaServer server, string token)
    {
        // Only the first entry with this id is replaced, and it keeps its place in the list.
        var existing = -1;
        for (var i = 0; i < Servers.Count; i++)
            if (Servers[i].Id == server.Id) { existing = i; break; }
        if (existing >= 0) Servers[existing] = server;
        else Servers.Add(server);
        // The list is saved before the token, and both are saved before Revision changes.
        _store.SaveServers(Servers);
        // A null or empty token leaves any token already stored for this id in place.
        if (!string.IsNullOrEmpty(token)) _store.SetToken(server.Id, token);
        Revision++;
    }

    /// <summary>Remove a server and everything keyed on it.</summary>
    public void Remove(MediaServer server)
    {
        // Walks backwards so RemoveAt does not skip entries, and removes every entry with this id.
        for (var i = Servers.Count - 1; i >= 0; i--)
            if (Servers[i].Id == server.Id) Servers.RemoveAt(i);
        _store.SaveServers(Servers);
        _store.RemoveToken(server.Id);
        // Clears the stored key too, so the removed server is not picked again at the next
        // startup.
        if (LastVisitedServerId == server.Id)
        {
            _settings.Set(LastServerKey, "");
            LastVisitedServerId = null;
        }
        Revision++;
    }

    /// <summary>The stored access token for a configured server, or null when it has none.</summary>
    public string? Token(MediaServer server) => _store.Token(server.Id);

    /// <summary>
    /// A client for a configured server.
    /// </summary>
    public EmbyJellyfinClient Client(MediaServer server) =>
        EmbyJellyfinClient.Create(server.BaseUrl, server.Kind, _store.Token(server.Id), server.UserId);

    /// <summary>The server-list and token store.</summary>
    private readonly MediaServerStore _store = new();
}
