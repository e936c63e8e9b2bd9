using System.Text.Json.Serialization;

namespace FenleNo.Core.MediaClient;

/// <summary>One configured Emby/Jellyfin server, as kept in media-servers.json.</summary>
public sealed class MediaServer
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = "";
    public string BaseUrl { get; set; } = "";
    public MediaServerKind Kind { get; set; }
    public string UserId { get; set; } = "";
    public string? UserName { get; set; }
    /// <summary>The server's own id from System/Info/Public, when known.</summary>
    public string? ServerId { get; set; }
    /// <summary>The server's version when it was added.</summary>
    public string? Version { get; set; }
    public bool DirectStreamEnabled { get; set; }
    /// <summary>The direct-stream path mappings; null when there are none.</summary>
    public List<PathMappingRule>? PathMappings { get; set; }

    [JsonIgnore] public bool IsDirectStreamEnabled => DirectStreamEnabled;
    [JsonIgnore] public IReadOnlyList<PathMappingRule> PathMappingRules => PathMappings ?? [];

    /// <summary>Editor-session copy; the rules are copied too.</summary>
    public MediaServer Clone() => new()
    {
        Id = Id, Name = Name, BaseUrl = BaseUrl, Kind = Kind, UserId = UserId, UserName = UserName,
        ServerId = ServerId, Version = Version, DirectStreamEnabled = DirectStreamEnabled,
        PathMappings = PathMappings?.Select(r => r.Clone()).ToList(),
    };
}

/// <summary>A server answering the LAN discovery probe (UDP 7359).</summary>
public sealed class DiscoveredServer
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string Address { get; init; } = "";
}

/// <summary>Navigation parameter of the pages that show one server.</summary>
public sealed record MediaServerArg(MediaServer Server);

/// <summary>A page that shows one configured server (the frame's pages under MediaPage).</summary>
public interface IMediaServerPage
{
    MediaServer? Server { get; }
}

/// <summary>System/Info/Public.</summary>
public sealed class PublicSystemInfo
{
    public string? Id { get; set; }
    public string? ServerName { get; set; }
    public string? Version { get; set; }
    public string? ProductName { get; set; }
    public string? LocalAddress { get; set; }
}

public sealed class UserDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? ServerId { get; set; }
}

/// <summary>Users/AuthenticateByName and Users/AuthenticateWithQuickConnect.</summary>
public sealed class AuthenticationResult
{
    public UserDto? User { get; set; }
    public string? AccessToken { get; set; }
    public string? ServerId { get; set; }
}

/// <summary>QuickConnect/Initiate and QuickConnect/Connect.</summary>
public sealed class QuickConnectResult
{
    public bool Authenticated { get; set; }
    public string? Secret { get; set; }
    public string? Code { get; set; }
}

/// <summary>Emby Connect service/user/authenticate.</summary>
public sealed class EmbyConnectAuth
{
    public string? AccessToken { get; set; }
    public UserDto? User { get; set; }
}

/// <summary>One linked server in Emby Connect service/servers.</summary>
public sealed class EmbyConnectServer
{
    [JsonPropertyName("SystemId")] public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Url { get; set; }
    public string? LocalAddress { get; set; }
    public string? AccessKey { get; set; }
}

/// <summary>Connect/Exchange on the server.</summary>
public sealed class ConnectExchangeResult
{
    public string? LocalUserId { get; set; }
    public string? AccessToken { get; set; }
}

public sealed class UserItemDataDto
{
    public long PlaybackPositionTicks { get; set; }
    public int PlayCount { get; set; }
    public bool IsFavorite { get; set; }
    public bool Played { get; set; }
    public DateTime? LastPlayedDate { get; set; }
    public double? PlayedPercentage { get; set; }
    public int? UnplayedItemCount { get; set; }
}

public sealed class NameIdPair
{
    public string? Name { get; set; }
    public string? Id { get; set; }
}

/// <summary>A person credited on an item (BaseItemPerson).</summary>
public sealed class PersonInfo
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Role { get; set; }
    public string? Type { get; set; }
    public string? PrimaryImageTag { get; set; }
}

public sealed class MediaUrl
{
    public string? Name { get; set; }
    public string? Url { get; set; }
}

/// <summary>An item of the server's library (BaseItemDto of the public API).</summary>
public sealed class BaseItemDto
{
    public string Id { get; set; } = "";
    public string? Name { get; set; }
    public string? OriginalTitle { get; set; }
    public string? ServerId { get; set; }
    public string? Type { get; set; }
    public string? MediaType { get; set; }
    public string? CollectionType { get; set; }
    public bool? IsFolder { get; set; }
    public string? Path { get; set; }
    public string? Container { get; set; }
    public string? VideoType { get; set; }
    public string? Overview { get; set; }
    public List<string>? Taglines { get; set; }
    public List<string>? Genres { get; set; }
    public List<NameIdPair>? Studios { get; set; }
    public List<string>? Tags { get; set; }
    public List<string>? ProductionLocations { get; set; }
    public List<PersonInfo>? People { get; set; }
    public int? ProductionYear { get; set; }
    public DateTime? PremiereDate { get; set; }
    public DateTime? DateCreated { get; set; }
    public DateTime? EndDate { get; set; }
    public string? Status { get; set; }
    public string? OfficialRating { get; set; }
    public float? CommunityRating { get; set; }
    public float? CriticRating { get; set; }
    public long? RunTimeTicks { get; set; }
    public int? ChildCount { get; set; }
    public int? RecursiveItemCount { get; set; }
    public string? SeriesId { get; set; }
    public string? SeriesName { get; set; }
    public string? SeasonId { get; set; }
    public string? SeasonName { get; set; }
    public int? IndexNumber { get; set; }
    public int? ParentIndexNumber { get; set; }
    public Dictionary<string, string>? ImageTags { get; set; }
    public List<string>? BackdropImageTags { get; set; }
    public string? ParentBackdropItemId { get; set; }
    public List<string>? ParentBackdropImageTags { get; set; }
    public string? SeriesPrimaryImageTag { get; set; }
    public Dictionary<string, string>? ProviderIds { get; set; }
    public List<MediaUrl>? RemoteTrailers { get; set; }
    public int? LocalTrailerCount { get; set; }
    public int? PartCount { get; set; }
    public UserItemDataDto? UserData { get; set; }
    public List<MediaSourceInfo>? MediaSources { get; set; }
    public List<MediaStreamInfo>? MediaStreams { get; set; }

    [JsonIgnore] public string? PrimaryImageTag => ImageTag("Primary");
    [JsonIgnore] public string? ThumbImageTag => ImageTag("Thumb");
    [JsonIgnore] public string? LogoImageTag => ImageTag("Logo");
    [JsonIgnore] public string? BackdropImageTag => BackdropImageTags is { Count: > 0 } b ? b[0] : null;
    [JsonIgnore] public bool IsSeries => Type == "Series";
    [JsonIgnore] public bool IsEpisode => Type == "Episode";
    /// <summary>A Blu-ray/DVD/ISO item, which streams as a disc image.</summary>
    [JsonIgnore] public bool IsDiscVideo => VideoType is "BluRay" or "Dvd" or "Iso";

    /// <summary>The item's tags without empty ones, as shown on the detail page.</summary>
    [JsonIgnore] public List<string> DisplayTags => (Tags ?? []).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
    [JsonIgnore] public bool IsPlayed => UserData?.Played == true;
    /// <summary>The resume position in milliseconds, or null when there is none.</summary>
    [JsonIgnore]
    public int? ResumePositionMs => UserData?.PlaybackPositionTicks is > 0 and var ticks ? (int)(ticks / 10_000) : null;
    /// <summary>How far playback got (0..1), or null when it has not started.</summary>
    [JsonIgnore]
    public double? ResumeFraction => UserData?.PlaybackPositionTicks is > 0 and var ticks && RunTimeTicks is > 0
        ? Math.Clamp((double)ticks / RunTimeTicks.Value, 0, 1) : null;
    /// <summary>A series' or season's unplayed-episode count, shown as a badge.</summary>
    [JsonIgnore]
    public int? EpisodeCountBadge => Type is "Series" or "Season" ? UserData?.UnplayedItemCount : null;
    /// <summary>A plain file-system folder (not a series, season or box set).</summary>
    [JsonIgnore] public bool IsPlainFolder => Type is "Folder" or "CollectionFolder";
    [JsonIgnore] public bool IsFolderWithoutArtwork => IsFolder == true && PrimaryImageTag is null && ThumbImageTag is null;
    /// <summary>"1h 42m" / "42m" from the run time, or null without one.</summary>
    [JsonIgnore]
    public string? RuntimeText
    {
        get
        {
            if (RunTimeTicks is not > 0) return null;
            var span = TimeSpan.FromTicks(RunTimeTicks.Value);
            var minutes = (int)Math.Round(span.TotalMinutes);
            if (minutes < 1) return null;
            return minutes >= 60 ? $"{minutes / 60}h {minutes % 60}m" : $"{minutes}m";
        }
    }
    /// <summary>
    /// Whether opening the item browses it (true) or shows its detail (false); null for a plain
    /// folder, which the router decides by its children.
    /// </summary>
    [JsonIgnore]
    public bool? BrowseRouteDecision => Type switch
    {
        "Folder" => null,
        "CollectionFolder" or "UserView" or "BoxSet" or "Playlist" or "PhotoAlbum" => true,
        _ => IsFolder == true && Type is not ("Series" or "Season" or "MusicAlbum") ? true : false,
    };

    /// <summary>The item types a library view lists, from its collection type; null lists all.</summary>
    [JsonIgnore]
    public string? LibraryIncludeItemTypes => CollectionType switch
    {
        "movies" => "Movie",
        "tvshows" => "Series",
        "music" => "MusicAlbum",
        "musicvideos" => "MusicVideo",
        "homevideos" => "Video,Photo",
        "boxsets" => "BoxSet",
        _ => null,
    };

    private string? ImageTag(string type) => ImageTags != null && ImageTags.TryGetValue(type, out var t) ? t : null;
}

/// <summary>One version of an item (MediaSourceInfo).</summary>
public sealed class MediaSourceInfo
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Path { get; set; }
    public string? Protocol { get; set; }
    public string? Container { get; set; }
    public long? Size { get; set; }
    public int? Bitrate { get; set; }
    public long? RunTimeTicks { get; set; }
    public bool SupportsDirectStream { get; set; }
    public bool SupportsProbing { get; set; }
    public string? DirectStreamUrl { get; set; }
    public int? DefaultAudioStreamIndex { get; set; }
    public int? DefaultSubtitleStreamIndex { get; set; }
    public List<MediaStreamInfo>? MediaStreams { get; set; }

    /// <summary>The version's name in the version picker: its own name, else its container.</summary>
    [JsonIgnore]
    public string VersionLabel => !string.IsNullOrEmpty(Name) ? Name : Container?.Split(',')[0].ToUpperInvariant() ?? "";

    /// <summary>The extension the source streams with: the path's own, else the container's first.</summary>
    [JsonIgnore]
    public string? StreamExtension
    {
        get
        {
            var ext = System.IO.Path.GetExtension(Path ?? "").TrimStart('.').ToLowerInvariant();
            if (ext.Length > 0 && !ext.Contains('/') && !ext.Contains('\\')) return ext;
            var container = Container?.Split(',')[0].Trim().ToLowerInvariant();
            return string.IsNullOrEmpty(container) ? null : container;
        }
    }
}

/// <summary>One audio/video/subtitle stream of a media source (MediaStream).</summary>
public sealed class MediaStreamInfo
{
    public string? Type { get; set; }
    public int? Index { get; set; }
    public string? Codec { get; set; }
    public string? Language { get; set; }
    public string? Title { get; set; }
    public string? DisplayTitle { get; set; }
    public string? Profile { get; set; }
    public double? Level { get; set; }
    public bool IsDefault { get; set; }
    public bool IsForced { get; set; }
    public bool IsExternal { get; set; }
    public string? Path { get; set; }
    public string? DeliveryUrl { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public int? BitRate { get; set; }
    public int? BitDepth { get; set; }
    public int? Channels { get; set; }
    public string? ChannelLayout { get; set; }
    public int? SampleRate { get; set; }
    public float? RealFrameRate { get; set; }
    public float? AverageFrameRate { get; set; }
    public string? AspectRatio { get; set; }
    public string? PixelFormat { get; set; }
    public string? ColorPrimaries { get; set; }
    public string? VideoRange { get; set; }

    /// <summary>The track's name in the track pickers: the server's display title, else its
    /// title, language and codec.</summary>
    [JsonIgnore]
    public string TrackLabel
    {
        get
        {
            if (!string.IsNullOrEmpty(DisplayTitle)) return DisplayTitle;
            var parts = new[] { Title, Language, Codec?.ToUpperInvariant() }.Where(p => !string.IsNullOrEmpty(p)).ToList();
            return parts.Count > 0 ? string.Join(" · ", parts) : $"#{Index}";
        }
    }
}

/// <summary>Items/{id}/PlaybackInfo.</summary>
public sealed class PlaybackInfoResponse
{
    public List<MediaSourceInfo>? MediaSources { get; set; }
    public string? PlaySessionId { get; set; }
}

/// <summary>A page of items (QueryResult).</summary>
public sealed class ItemsResult
{
    public List<BaseItemDto>? Items { get; set; }
    public int? TotalRecordCount { get; set; }
}

/// <summary>Items/Filters: the values a library's filter dialog offers.</summary>
public sealed class ItemFilterOptions
{
    public List<string>? Genres { get; set; }
    public List<string>? Tags { get; set; }
    public List<string>? OfficialRatings { get; set; }
    public List<int>? Years { get; set; }
}

/// <summary>One library of Library/VirtualFolders, with its folder paths on the server.</summary>
public sealed class VirtualFolderInfo
{
    public string? Name { get; set; }
    public string? ItemId { get; set; }
    public string? CollectionType { get; set; }
    public List<string>? Locations { get; set; }
}

/// <summary>/FenleNo/Info of the server's FenleNo plugin.</summary>
public sealed class FenleNoPluginInfo
{
    public string? Version { get; set; }
    public bool IsHealthy { get; set; }
    public string? Error { get; set; }
}
