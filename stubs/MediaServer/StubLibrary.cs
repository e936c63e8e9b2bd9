// Stands in for the library database of an Emby/Jellyfin server: the users, items and people the
// stand-in server (StubMediaServer) answers from, with their per-user state (favorites, played, position).
namespace FenleNo.Stubs.MediaServer;

public sealed class StubUser
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = "";
    public string Password { get; init; } = "";
}

public sealed class StubPerson
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = "";
    public byte[]? PrimaryImage { get; init; }
}

public sealed class StubItem
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = "";
    /// <summary>CollectionFolder, Movie, Series, Season, Episode, Folder, Video...</summary>
    public string Type { get; init; } = "Movie";
    public string? ParentId { get; init; }
    public string? CollectionType { get; init; }
    /// <summary>The file's path on the server, for playable items.</summary>
    public string? Path { get; init; }
    public string? Container { get; init; }
    public long? Size { get; init; }
    public int? ProductionYear { get; init; }
    public string? OfficialRating { get; init; }
    /// <summary>A season's or episode's number.</summary>
    public int? IndexNumber { get; init; }
    public long? RunTimeTicks { get; init; }
    public DateTime DateCreated { get; init; } = DateTime.UtcNow;
    public List<string> Genres { get; init; } = new();
    public List<string> Tags { get; init; } = new();
    public List<string> Studios { get; init; } = new();
    /// <summary>Ids of the credited people (<see cref="StubLibrary.People"/>).</summary>
    public List<string> PersonIds { get; init; } = new();
    /// <summary>Images by type ("Primary", "Backdrop"...).</summary>
    public Dictionary<string, byte[]> Images { get; init; } = new();
    /// <summary>Library folders: the server paths they scan.</summary>
    public List<string> Locations { get; init; } = new();
    /// <summary>For an extra ("Trailer", "ThemeSong" or "Part"): the item it belongs to. Extras stay out of
    /// listings and are served by their owner's routes.</summary>
    public string? ExtraOf { get; init; }
    public string? ExtraType { get; init; }
    /// <summary>The media bytes the stream routes serve.</summary>
    public byte[]? Content { get; init; }

    public bool IsFolder => Type is "CollectionFolder" or "Folder" or "Series" or "Season" or "BoxSet";
}

/// <summary>Per-user state of one item or person.</summary>
public sealed class StubUserData
{
    public bool IsFavorite { get; set; }
    public bool Played { get; set; }
    public int PlayCount { get; set; }
    public long PlaybackPositionTicks { get; set; }
    public DateTime? LastPlayedDate { get; set; }
}

public sealed class StubLibrary
{
    public string ServerId { get; init; } = Guid.NewGuid().ToString("N");
    public string ServerName { get; init; } = "Stub";
    /// <summary>"Jellyfin Server" or "Emby Server".</summary>
    public string ProductName { get; init; } = "Jellyfin Server";
    public string Version { get; init; } = "10.10.0";
    public List<StubUser> Users { get; init; } = new();
    public List<StubItem> Items { get; init; } = new();
    public List<StubPerson> People { get; init; } = new();
    /// <summary>Emby Connect access keys this server accepts at Connect/Exchange, to the local user id.</summary>
    public Dictionary<string, string> ConnectAccessKeys { get; init; } = new();
    /// <summary>The FenleNo server plugin's media folders (server prefix, FenleNo cloud path, mounted);
    /// null when the plugin is not installed.</summary>
    public List<(string ServerPrefix, string CloudPath, bool IsMounted)>? PluginMounts { get; init; }
    /// <summary>The cloud accounts the plugin's FenleNo holds (server path of the cloud folder, kind, user).</summary>
    public List<(string ServerPath, string CloudApiName, string UserName)> PluginClouds { get; init; } = new();
    /// <summary>Server paths the plugin was told are played directly.</summary>
    public HashSet<string> DirectPlayback { get; } = new();

    private readonly Dictionary<(string User, string Id), StubUserData> _userData = new();

    public StubUserData UserData(string userId, string id)
    {
        lock (_userData)
        {
            if (!_userData.TryGetValue((userId, id), out var data)) _userData[(userId, id)] = data = new StubUserData();
            return data;
        }
    }
}
