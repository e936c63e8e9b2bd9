/*
 * Builds request URLs under a normalized base address, sends them through one shared HttpClient
 * with the client's sign-in headers, and decodes the JSON answers into the API's item and playback
 * types. A client starts from Create, optionally with a saved token and user id. Otherwise
 * AuthenticateAsync, or the Quick Connect calls, store both through Adopt. Paths that embed the
 * user through User throw NotConnected until a user id is known, while calls that pass UserId as a
 * query parameter simply drop it when it is null. Stream, subtitle and image URLs are only built,
 * never fetched, and carry the token in an api_key query parameter instead of a header.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// HTTP client of the Emby/Jellyfin public API for one server and signed-in user. Every call sends
/// the X-Emby-Authorization header (client, device, version and, once signed in, the token) and the
/// token as X-Emby-Token. Failures throw <see cref="MediaClientException"/>.
/// </summary>
public sealed class EmbyJellyfinClient
{
    /// <summary>
    /// Shared by every client instance. A timeout surfaces as a cancellation that the caller did
    /// not ask for, so SendAsync wraps it into a MediaClientException instead of rethrowing it.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Matches JSON property names to the DTO properties regardless of their casing.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    /// <summary>The fields list asks for what the pages show beyond the default item fields.</summary>
    private const string ItemFields =
        "Overview,Genres,Studios,Tags,People,Path,MediaSources,ProviderIds,RemoteTrailers,DateCreated,ProductionLocations,Taglines,OriginalTitle";

    /// <summary>
    /// Always absolute, http or https, ending in "/" and without query or fragment, since the
    /// constructor is private and Create only passes a NormalizedUrl result; Url appends relative
    /// paths straight onto this text.
    /// </summary>
    public Uri BaseUrl { get; }
    /// <summary>
    /// Set at construction and changed only by FetchPublicInfoAsync, which replaces Unknown with
    /// the detected kind; QuickConnectEnabledAsync depends on it being Jellyfin.
    /// </summary>
    public MediaServerKind Kind { get; private set; }
    /// <summary>
    /// Null or empty means the authorization header carries no Token part and no X-Emby-Token is
    /// sent; a null token also drops api_key from built URLs, because Url skips pairs whose value
    /// is null.
    /// </summary>
    public string? Token { get; private set; }
    /// <summary>
    /// Paths built through User throw NotConnected while this is null; query parameters built from
    /// it are simply left out instead.
    /// </summary>
    public string? UserId { get; private set; }

    /// <summary>
    /// Private, so every instance goes through Create and its address check.
    /// </summary>
    private EmbyJellyfinClient(Uri baseUrl, MediaServerKind kind, string? token, string? userId)
    {
        BaseUrl = baseUrl;
        Kind = kind;
        Token = token;
        UserId = userId;
    }

    /// <summary>A client for the address, or null when it is no http(s) URL.</summary>
    public static EmbyJellyfinClient? Create(string address, MediaServerKind kind, string? token = null, string? userId = null)
        => NormalizedUrl(address) is { } url ? new EmbyJellyfinClient(url, kind, token, userId) : null;

    /// <summary>
    /// The address as an absolute http(s) URL ending in "/" ("http://" is added when no scheme is
    /// given), or null.
    /// </summary>
    public static Uri? NormalizedUrl(string? address)
    {
        var text = (address ?? "").Trim();
        if (text.Length == 0) return null;
        if (!text.Contains("://")) text = "http://" + text;
        if (!Uri.TryCreate(text, UriKind.Absolute, out var uri)) return null;
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return null;
        // The trailing slash keeps appended paths under a base path: "/emby" plus "Users/..."
        // would otherwise read "/embyUsers/...".
        var path = uri.AbsolutePath.TrimEnd('/') + "/";
        // Query and fragment are cleared so an appended path never lands after a "?" or "#".
        return new UriBuilder(uri) { Path = path, Query = "", Fragment = "" }.Uri;
    }

    // ---------- server and sign-in ----------

    /// <summary>System/Info/Public; an Unknown kind is detected from the product name.</summary>
    public async Task<PublicSystemInfo> FetchPublicInfoAsync(CancellationToken ct = default)
    {
        var info = await SendAsync<PublicSystemInfo>(HttpMethod.Get, "System/Info/Public", null, null, ct);
        // A missing product name is passed as an empty string to detection.
        if (Kind == MediaServerKind.Unknown) Kind = MediaServerKindExtensions.Detect(info.ProductName ?? "");
        return info;
    }

    /// <summary>Whether the server offers Quick Connect (Jellyfin only); false on any failure.</summary>
    public async Task<bool> QuickConnectEnabledAsync(CancellationToken ct = default)
    {
        if (Kind != MediaServerKind.Jellyfin) return false;
        // A cancellation the caller asked for still propagates; any other failure, HTTP status,
        // decoding error or timeout, reads as not enabled.
        try { return await SendAsync<bool>(HttpMethod.Get, "QuickConnect/Enabled", null, null, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch { return false; }
    }

    /// <summary>
    /// Posts Username and Pw as a JSON body, then hands the answer to Adopt so later calls run as
    /// that user.
    /// </summary>
    public async Task<AuthenticationResult> AuthenticateAsync(string userName, string password, CancellationToken ct = default)
        => Adopt(await SendAsync<AuthenticationResult>(HttpMethod.Post, "Users/AuthenticateByName", null,
            new Dictionary<string, string> { ["Username"] = userName, ["Pw"] = password }, ct));

    /// <summary>
    /// These three calls form the Quick Connect sign-in: initiate, poll QuickConnectApprovedAsync
    /// with the secret until it reports authenticated, then exchange the secret for a token.
    /// </summary>
    public Task<QuickConnectResult> QuickConnectInitiateAsync(CancellationToken ct = default)
        => SendAsync<QuickConnectResult>(HttpMethod.Post, "QuickConnect/Initiate", null, null, ct);

    public async Task<bool> QuickConnectApprovedAsync(string secret, CancellationToken ct = default)
        => (await SendAsync<QuickConnectResult>(HttpMethod.Get, "QuickConnect/Connect", Q(("Secret", secret)), null, ct)).Authenticated;

    public async Task<AuthenticationResult> AuthenticateWithQuickConnectAsync(string secret, CancellationToken ct = default)
        => Adopt(await SendAsync<AuthenticationResult>(HttpMethod.Post, "Users/AuthenticateWithQuickConnect", null,
            new Dictionary<string, string> { ["Secret"] = secret }, ct));

    // A successful sign-in makes this client act as the signed-in user.
    private AuthenticationResult Adopt(AuthenticationResult auth)
    {
        // Empty or missing values leave the current token and user id in place rather than
        // clearing them.
        if (!string.IsNullOrEmpty(auth.AccessToken)) Token = auth.AccessToken;
        if (!string.IsNullOrEmpty(auth.User?.Id)) UserId = auth.User!.Id;
        return auth;
    }

    // ---------- browsing ----------

    public async Task<List<BaseItemDto>> UserViewsAsync(CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, $"Users/{User}/Views", null, null, ct)).Items ?? new();

    /// <summary>
    /// Item ids are escaped so any reserved character stays within one path segment.
    /// </summary>
    public Task<BaseItemDto> ItemDetailAsync(string itemId, CancellationToken ct = default)
        => SendAsync<BaseItemDto>(HttpMethod.Get, $"Users/{User}/Items/{Esc(itemId)}", null, null, ct);

    /// <summary>Users/{id}/Items with the library page's query; a null user means this client's user.</summary>
    public Task<ItemsResult> ItemsAsync(
        string? parentId = null, string? includeItemTypes = null, bool recursive = false,
        string? sortBy = null, string? sortOrder = null, int? startIndex = null, int? limit = null,
        string? filters = null, IEnumerable<int>? years = null, IEnumerable<string>? genres = null,
        IEnumerable<string>? studios = null, IEnumerable<string>? tags = null, IEnumerable<string>? ratings = null,
        IEnumerable<string>? videoTypes = null, bool? hasSubtitles = null, bool? isHd = null, bool? is4K = null,
        string? userId = null, string? personIds = null, string? searchTerm = null, bool? isFolder = null,
        CancellationToken ct = default)
    {
        // Every null value is dropped by Url, so only the filters given are sent; Recursive is
        // sent only when true, leaving the server's default otherwise. Years and video types are
        // comma-joined, while genres, studios, tags and ratings use Join's "|" separator.
        var query = Q(
            ("ParentId", parentId), ("IncludeItemTypes", includeItemTypes),
            ("Recursive", recursive ? "true" : null), ("SortBy", sortBy), ("SortOrder", sortOrder),
            ("StartIndex", startIndex?.ToString(CultureInfo.InvariantCulture)),
            ("Limit", limit?.ToString(CultureInfo.InvariantCulture)), ("Filters", filters),
            ("Years", Join(years?.Select(y => y.ToString(CultureInfo.InvariantCulture)), ",")),
            ("Genres", Join(genres)), ("Studios", Join(studios)), ("Tags", Join(tags)),
            ("OfficialRatings", Join(ratings)), ("VideoTypes", Join(videoTypes, ",")),
            ("HasSubtitles", Bool(hasSubtitles)), ("IsHD", Bool(isHd)), ("Is4K", Bool(is4K)),
            ("PersonIds", personIds), ("SearchTerm", searchTerm), ("IsFolder", Bool(isFolder)),
            ("Fields", ItemFields), ("EnableTotalRecordCount", "true"));
        // An explicit userId bypasses User, so this call works without a signed-in user id when
        // one is passed.
        return SendAsync<ItemsResult>(HttpMethod.Get, $"Users/{(userId != null ? Esc(userId) : User)}/Items", query, null, ct);
    }

    /// <summary>The same items again with their user data (played state, favorite, progress).</summary>
    public async Task<List<BaseItemDto>> WithUserDataAsync(List<BaseItemDto> items, CancellationToken ct = default)
    {
        // No request is made for an empty list or when every item already has user data.
        if (items.Count == 0 || items.All(i => i.UserData != null)) return items;
        // One request fetches all the items by id at once, with user data enabled.
        var query = Q(("Ids", string.Join(",", items.Select(i => i.Id))), ("Fields", ItemFields), ("EnableUserData", "true"));
        var fetched = (await SendAsync<ItemsResult>(HttpMethod.Get, $"Users/{User}/Items", query, null, ct)).Items ?? new();
        var byId = fetched.Where(i => i.UserData != null).ToDictionary(i => i.Id, i => i.UserData);
        // Items are filled in place and the same list is returned; items the answer lacks keep
        // their null user data.
        foreach (var item in items)
            if (item.UserData == null && byId.TryGetValue(item.Id, out var data)) item.UserData = data;
        return items;
    }

    /// <summary>Items/Filters under a library: genres, tags, ratings and years, each cut to the limit.</summary>
    public async Task<ItemFilterOptions> ItemFiltersAsync(string parentId, string? includeItemTypes, int limit = 100, CancellationToken ct = default)
    {
        // UserId goes in the query, so a missing user id drops the parameter instead of throwing.
        var options = await SendAsync<ItemFilterOptions>(HttpMethod.Get, "Items/Filters",
            Q(("UserId", UserId), ("ParentId", parentId), ("IncludeItemTypes", includeItemTypes)), null, ct);
        // Each list is trimmed on the client after the full answer arrives; a list the server left
        // out stays null.
        options.Genres = options.Genres?.Take(limit).ToList();
        options.Tags = options.Tags?.Take(limit).ToList();
        options.OfficialRatings = options.OfficialRatings?.Take(limit).ToList();
        options.Years = options.Years?.Take(limit).ToList();
        return options;
    }

    /// <summary>
    /// Only video items are asked for, so resumable audio is not listed.
    /// </summary>
    public async Task<List<BaseItemDto>> ResumeItemsAsync(int limit, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, $"Users/{User}/Items/Resume",
            Q(("Limit", N(limit)), ("MediaTypes", "Video"), ("Fields", ItemFields)), null, ct)).Items ?? new();

    /// <summary>
    /// Passing a seriesId narrows next-up to that series; without one the server answers for all of
    /// the user's shows.
    /// </summary>
    public async Task<List<BaseItemDto>> NextUpAsync(int limit, string? seriesId = null, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, "Shows/NextUp",
            Q(("UserId", UserId), ("Limit", N(limit)), ("SeriesId", seriesId), ("Fields", ItemFields)), null, ct)).Items ?? new();

    /// <summary>
    /// This endpoint answers with a bare JSON array, so it decodes as a list rather than an
    /// ItemsResult.
    /// </summary>
    public Task<List<BaseItemDto>> LatestItemsAsync(string parentId, int limit, CancellationToken ct = default)
        => SendAsync<List<BaseItemDto>>(HttpMethod.Get, $"Users/{User}/Items/Latest",
            Q(("ParentId", parentId), ("Limit", N(limit)), ("Fields", ItemFields)), null, ct);

    public async Task<List<BaseItemDto>> SeasonsAsync(string seriesId, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, $"Shows/{Esc(seriesId)}/Seasons",
            Q(("UserId", UserId), ("Fields", ItemFields)), null, ct)).Items ?? new();

    /// <summary>
    /// The limit uses the invariant culture so the number never takes locale formatting.
    /// </summary>
    public async Task<List<BaseItemDto>> EpisodesAsync(string seriesId, string? seasonId = null, string? startItemId = null,
        int? limit = null, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, $"Shows/{Esc(seriesId)}/Episodes",
            Q(("UserId", UserId), ("SeasonId", seasonId), ("StartItemId", startItemId),
              ("Limit", limit?.ToString(CultureInfo.InvariantCulture)), ("Fields", ItemFields)), null, ct)).Items ?? new();

    /// <summary>The series' most recently resumed episode, or null.</summary>
    public async Task<BaseItemDto?> LastResumedEpisodeAsync(string seriesId, CancellationToken ct = default)
        => ((await SendAsync<ItemsResult>(HttpMethod.Get, $"Users/{User}/Items/Resume",
            Q(("ParentId", seriesId), ("Limit", "1"), ("Fields", ItemFields)), null, ct)).Items ?? new()).FirstOrDefault();

    /// <summary>
    /// Also decoded as a bare array, unlike the Items-wrapped answers around it.
    /// </summary>
    public Task<List<BaseItemDto>> LocalTrailersAsync(string itemId, CancellationToken ct = default)
        => SendAsync<List<BaseItemDto>>(HttpMethod.Get, $"Users/{User}/Items/{Esc(itemId)}/LocalTrailers", null, null, ct);

    public async Task<List<BaseItemDto>> AdditionalPartsAsync(string itemId, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, $"Videos/{Esc(itemId)}/AdditionalParts",
            Q(("UserId", UserId)), null, ct)).Items ?? new();

    public async Task<List<BaseItemDto>> ThemeSongsAsync(string itemId, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, $"Items/{Esc(itemId)}/ThemeSongs",
            Q(("UserId", UserId), ("InheritFromParent", "true")), null, ct)).Items ?? new();

    /// <summary>The playable (non-folder) items under a folder, in order.</summary>
    public async Task<List<BaseItemDto>> PlayableChildrenAsync(string parentId, int limit, CancellationToken ct = default)
        => (await ItemsAsync(parentId, recursive: true, sortBy: "SortName", sortOrder: "Ascending",
            limit: limit, isFolder: false, ct: ct)).Items ?? new();

    /// <summary>
    /// No limit is passed, so the server decides how many of the person's items come back.
    /// </summary>
    public async Task<List<BaseItemDto>> PersonItemsAsync(string personId, string? sortBy, string? sortOrder, CancellationToken ct = default)
        => (await ItemsAsync(includeItemTypes: "Movie,Series,Episode", recursive: true, sortBy: sortBy,
            sortOrder: sortOrder, personIds: personId, ct: ct)).Items ?? new();

    // ---------- search, favorites, history ----------

    public async Task<List<BaseItemDto>> SearchAsync(string term, int limit, CancellationToken ct = default)
        => (await ItemsAsync(includeItemTypes: "Movie,Series,Episode,BoxSet,MusicAlbum,Audio", recursive: true,
            limit: limit, searchTerm: term, ct: ct)).Items ?? new();

    public async Task<List<BaseItemDto>> SearchPeopleAsync(string term, int limit, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, "Persons",
            Q(("UserId", UserId), ("SearchTerm", term), ("Limit", N(limit))), null, ct)).Items ?? new();

    /// <summary>The user's favorite items, of one type or (null) of the usual ones.</summary>
    public async Task<List<BaseItemDto>> FavoritesAsync(string? type, int limit, CancellationToken ct = default)
        => (await ItemsAsync(includeItemTypes: type ?? "Movie,Series,Episode,BoxSet,MusicAlbum,Audio", recursive: true,
            sortBy: "SortName", sortOrder: "Ascending", limit: limit, filters: "IsFavorite", ct: ct)).Items ?? new();

    /// <summary>
    /// Sends the favorite filter both as a Filters value and as IsFavorite=true.
    /// </summary>
    public async Task<List<BaseItemDto>> FavoritePeopleAsync(int limit, CancellationToken ct = default)
        => (await SendAsync<ItemsResult>(HttpMethod.Get, "Persons",
            Q(("UserId", UserId), ("Filters", "IsFavorite"), ("IsFavorite", "true"), ("Limit", N(limit))), null, ct)).Items ?? new();

    /// <summary>Played items, last played first.</summary>
    public async Task<List<BaseItemDto>> HistoryAsync(int limit, CancellationToken ct = default)
        => (await ItemsAsync(includeItemTypes: "Movie,Episode,Video", recursive: true, sortBy: "DatePlayed",
            sortOrder: "Descending", limit: limit, filters: "IsPlayed", ct: ct)).Items ?? new();

    /// <summary>
    /// POST marks the item and DELETE unmarks it; the answer must still be a non-empty JSON body,
    /// since only object-typed calls accept an empty one.
    /// </summary>
    public Task SetFavoriteAsync(string itemId, bool favorite, CancellationToken ct = default)
        => SendAsync<UserItemDataDto>(favorite ? HttpMethod.Post : HttpMethod.Delete,
            $"Users/{User}/FavoriteItems/{Esc(itemId)}", null, null, ct);

    public Task SetPlayedAsync(string itemId, bool played, CancellationToken ct = default)
        => SendAsync<UserItemDataDto>(played ? HttpMethod.Post : HttpMethod.Delete,
            $"Users/{User}/PlayedItems/{Esc(itemId)}", null, null, ct);

    /// <summary>
    /// Typed as object so an empty success reply is accepted.
    /// </summary>
    public Task DeleteItemAsync(string itemId, CancellationToken ct = default)
        => SendAsync<object>(HttpMethod.Delete, $"Items/{Esc(itemId)}", null, null, ct);

    // ---------- library paths (direct-stream mapping) ----------

    /// <summary>Every folder path of every library (Library/VirtualFolders).</summary>
    public async Task<List<string>> LibraryPathsAsync(CancellationToken ct = default)
        => (await SendAsync<List<VirtualFolderInfo>>(HttpMethod.Get, "Library/VirtualFolders", null, null, ct))
            .SelectMany(f => f.Locations ?? new()).Where(p => p.Length > 0).Distinct().ToList();

    /// <summary>The server-side file paths of up to <paramref name="count"/> videos.</summary>
    public async Task<List<string>> SampleItemPathsAsync(int count, CancellationToken ct = default)
        => ((await ItemsAsync(includeItemTypes: "Movie,Episode,Video", recursive: true, limit: count, ct: ct)).Items ?? new())
            .Select(i => i.Path).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList();

    // ---------- playback ----------

    public Task<PlaybackInfoResponse> PlaybackInfoAsync(string itemId, CancellationToken ct = default)
        => SendAsync<PlaybackInfoResponse>(HttpMethod.Post, $"Items/{Esc(itemId)}/PlaybackInfo",
            Q(("UserId", UserId)), new Dictionary<string, string>(), ct);

    /// <summary>
    /// The item's sources that PlaybackInfo can probe without opening a .strm pointer, or null when
    /// every source is a .strm pointer (or the item lists none).
    /// </summary>
    public List<MediaSourceInfo>? ProbeFreeSources(BaseItemDto item)
    {
        var sources = item.MediaSources;
        // A null or empty source list counts as no probe-free sources.
        if (sources is not { Count: > 0 }) return null;
        // The extension is compared exactly, so only the lowercase "strm" is filtered out.
        var free = sources.Where(s => s.StreamExtension != "strm").ToList();
        return free.Count > 0 ? free : null;
    }

    /// <summary>PlaybackInfo, except for an item whose sources are all .strm pointers: those keep the
    /// item's own sources, since a probe would open the pointer file as media.</summary>
    public async Task<PlaybackInfoResponse> PlaybackInfoSkippingStrmProbeAsync(BaseItemDto item, CancellationToken ct = default)
    {
        // Trace: two sources, both "strm", return the item's own sources without a request; one
        // "strm" and one "mkv" go to PlaybackInfo, as does an item listing no sources.
        if (item.MediaSources is { Count: > 0 } && ProbeFreeSources(item) is null)
            return new PlaybackInfoResponse { MediaSources = item.MediaSources };
        return await PlaybackInfoAsync(item.Id, ct);
    }

    public string? DirectStreamUrl(string itemId, string? mediaSourceId, string? extension, string? playSessionId)
    {
        if (string.IsNullOrEmpty(itemId)) return null;
        // Trace: extension "mkv" gives "stream.mkv"; a null or empty extension gives plain
        // "stream".
        var ext = string.IsNullOrEmpty(extension) ? "" : "." + extension;
        // Static=true asks for the file as stored; null session or source ids are omitted.
        return Url($"Videos/{Esc(itemId)}/stream{ext}", Q(("Static", "true"), ("MediaSourceId", mediaSourceId),
            ("PlaySessionId", playSessionId), ("api_key", Token)));
    }

    public string? DirectAudioStreamUrl(string itemId, string format)
        => string.IsNullOrEmpty(itemId) ? null
            : Url($"Audio/{Esc(itemId)}/stream.{format}", Q(("Static", "true"), ("api_key", Token)));

    /// <summary>
    /// A missing codec falls back to the "srt" format in the stream's file name.
    /// </summary>
    public string? SubtitleStreamUrl(string itemId, string mediaSourceId, int index, string? codec)
        => string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(mediaSourceId) ? null
            : Url($"Videos/{Esc(itemId)}/{Esc(mediaSourceId)}/Subtitles/{index}/Stream.{(string.IsNullOrEmpty(codec) ? "srt" : codec)}",
                Q(("api_key", Token)));

    /// <summary>Items/{id}/Images/{type}: the tag makes the URL cacheable, the width bounds the size.</summary>
    public string ImageUrl(string itemId, string imageType, string? tag, int maxWidth)
        => Url($"Items/{Esc(itemId)}/Images/{imageType}",
            Q(("maxWidth", N(maxWidth)), ("tag", tag), ("quality", "90")));

    /// <summary>
    /// Start and stop always report not paused; only the progress call passes the paused state
    /// through.
    /// </summary>
    public Task ReportPlaybackStartAsync(string itemId, long positionTicks, string? mediaSourceId, string? playSessionId,
        int? audioStreamIndex, int subtitleStreamIndex, CancellationToken ct = default)
        => Report("Sessions/Playing", itemId, positionTicks, false, mediaSourceId, playSessionId, audioStreamIndex, subtitleStreamIndex, ct);

    public Task ReportPlaybackProgressAsync(string itemId, long positionTicks, bool paused, string? mediaSourceId,
        string? playSessionId, int? audioStreamIndex, int subtitleStreamIndex, CancellationToken ct = default)
        => Report("Sessions/Playing/Progress", itemId, positionTicks, paused, mediaSourceId, playSessionId, audioStreamIndex, subtitleStreamIndex, ct);

    public Task ReportPlaybackStoppedAsync(string itemId, long positionTicks, string? mediaSourceId, string? playSessionId,
        int? audioStreamIndex, int subtitleStreamIndex, CancellationToken ct = default)
        => Report("Sessions/Playing/Stopped", itemId, positionTicks, false, mediaSourceId, playSessionId, audioStreamIndex, subtitleStreamIndex, ct);

    /// <summary>
    /// The dictionary is serialized as the JSON body, with null indexes and ids written as JSON
    /// null; the object type lets the empty replies these endpoints give succeed.
    /// </summary>
    private Task Report(string path, string itemId, long positionTicks, bool paused, string? mediaSourceId,
        string? playSessionId, int? audioStreamIndex, int subtitleStreamIndex, CancellationToken ct)
        => SendAsync<object>(HttpMethod.Post, path, null, new Dictionary<string, object?>
        {
            ["ItemId"] = itemId, ["PositionTicks"] = positionTicks, ["IsPaused"] = paused,
            ["MediaSourceId"] = mediaSourceId, ["PlaySessionId"] = playSessionId,
            ["AudioStreamIndex"] = audioStreamIndex, ["SubtitleStreamIndex"] = subtitleStreamIndex,
        }, ct);

    // ---------- FenleNo plugin ----------

    /// <summary>A request to the server's FenleNo plugin (/FenleNo/*), query pairs as given.</summary>
    public Task<T> PluginRequestAsync<T>(string path, HttpMethod? method, (string, string)[]? query, CancellationToken ct = default)
        => SendAsync<T>(method ?? HttpMethod.Get, path.TrimStart('/'),
            query?.Select(p => (p.Item1, (string?)p.Item2)).ToArray(), method == HttpMethod.Post ? new Dictionary<string, string>() : null, ct);

    // ---------- transport ----------

    private string User => Esc(UserId ?? throw MediaClientException.NotConnected());

    private string AuthorizationHeader
    {
        get
        {
            // Client, device, device id and version come from MediaClientFeature; the Token part
            // is added only after a token is known.
            var header = $"MediaBrowser Client=\"{MediaClientFeature.ClientName}\", Device=\"{MediaClientFeature.DeviceName}\", " +
                         $"DeviceId=\"{MediaClientFeature.DeviceId}\", Version=\"{MediaClientFeature.AppVersion}\"";
            return string.IsNullOrEmpty(Token) ? header : header + $", Token=\"{Token}\"";
        }
    }

    private string Url(string path, (string, string?)[]? query)
    {
        // The path is appended unescaped, so callers must escape each segment themselves, as they
        // do with Esc.
        var builder = new StringBuilder(BaseUrl.ToString()).Append(path);
        // Pairs with null values are dropped before numbering, so the first kept pair always gets
        // the "?".
        var pairs = (query ?? []).Where(p => p.Item2 != null).ToList();
        for (var i = 0; i < pairs.Count; i++)
            builder.Append(i == 0 ? '?' : '&').Append(Uri.EscapeDataString(pairs[i].Item1)).Append('=').Append(Uri.EscapeDataString(pairs[i].Item2!));
        return builder.ToString();
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string path, (string, string?)[]? query, object? body, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, Url(path, query));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // Added without validation so the header value's quotes and commas are sent as written
        // rather than parsed.
        request.Headers.TryAddWithoutValidation("X-Emby-Authorization", AuthorizationHeader);
        if (!string.IsNullOrEmpty(Token)) request.Headers.TryAddWithoutValidation("X-Emby-Token", Token);
        // The body is serialized with its runtime type, so a dictionary passed as object keeps all
        // its entries.
        if (body != null) request.Content = JsonContent.Create(body, body.GetType());

        HttpResponseMessage response;
        // Network failures become a MediaClientException carrying the exception's message; only
        // cancellation that the caller requested passes through as-is.
        try { response = await Http.SendAsync(request, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex) { throw new MediaClientException(ex.Message); }

        using (response)
        {
            // A failing status throws before any of the body is read.
            if (!response.IsSuccessStatusCode) throw MediaClientException.Http(response.StatusCode);
            var data = await response.Content.ReadAsByteArrayAsync(ct);
            // A body-less answer (204) is fine for calls that return nothing of use.
            if (data.Length == 0) return typeof(T) == typeof(object) ? default! : throw MediaClientException.Decoding();
            try
            {
                // A literal JSON null decodes to null and is treated like an empty body: a
                // decoding error unless the call is typed as object.
                var decoded = JsonSerializer.Deserialize<T>(data, Json);
                return decoded ?? (typeof(T) == typeof(object) ? default! : throw MediaClientException.Decoding());
            }
            catch (JsonException) { throw MediaClientException.Decoding(); }
        }
    }

    /// <summary>
    /// Only turns a params list of pairs into the array Url takes.
    /// </summary>
    private static (string, string?)[] Q(params (string, string?)[] pairs) => pairs;
    private static string Esc(string value) => Uri.EscapeDataString(value);
    /// <summary>
    /// The invariant culture keeps numbers free of locale group separators in queries.
    /// </summary>
    private static string N(int value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// A null flag yields null, so the parameter is left out instead of being sent as false.
    /// </summary>
    private static string? Bool(bool? value) => value is { } b ? (b ? "true" : "false") : null;
    // Names that may hold commas (genres, studios, tags, ratings) are "|"-separated in the API.
    private static string? Join(IEnumerable<string>? values, string separator = "|")
        => values == null ? null : string.Join(separator, values);
}
