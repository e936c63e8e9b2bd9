// Stands in for an Emby/Jellyfin server's HTTP API (none can be had here): Kestrel on 127.0.0.1 answers
// the public routes the app's EmbyJellyfinClient calls (System/Info/Public, Users/AuthenticateByName,
// Quick Connect, Connect/Exchange, Users/{id}/Views|Items|FavoriteItems|PlayedItems, Persons, Shows/NextUp,
// Shows/{id}/Seasons|Episodes, Items/Filters, an item's trailers, parts and theme songs, Items/{id}/Images|
// PlaybackInfo, Videos|Audio/{id}/stream, Library/VirtualFolders, Sessions/Playing*, and the FenleNo plugin's
// FenleNo/Info|PathMappings|Clouds|Resolve|PlaybackDirect|NotifyFolderChanged when the library installs it)
// from the StubLibrary it is given, keeping favorites, played state, positions and issued tokens as real state.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace FenleNo.Stubs.MediaServer;

public sealed class StubMediaServer : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly StubLibrary _lib;
    private readonly Dictionary<string, string> _tokens = new();            // access token -> user id
    private readonly Dictionary<string, QuickConnectRequest> _quick = new(); // secret -> request

    private sealed class QuickConnectRequest
    {
        public string Code = "";
        public string? UserId;
    }

    /// <summary>http://127.0.0.1:port/</summary>
    public string BaseUrl { get; private set; } = "";

    private StubMediaServer(WebApplication app, StubLibrary lib)
    {
        _app = app;
        _lib = lib;
    }

    /// <summary>Starts a server over <paramref name="library"/> on loopback; port 0 takes a free one.</summary>
    public static async Task<StubMediaServer> StartAsync(StubLibrary library, int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(k => k.Listen(System.Net.IPAddress.Loopback, port));
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var server = new StubMediaServer(app, library);
        server.Map(app);
        await app.StartAsync();
        var address = app.Urls.First();
        server.BaseUrl = address.TrimEnd('/') + "/";
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    private void Map(WebApplication app)
    {
        app.MapGet("/System/Info/Public", () => Results.Json(new
        {
            Id = _lib.ServerId, _lib.ServerName, _lib.Version, _lib.ProductName, LocalAddress = BaseUrl.TrimEnd('/'),
        }));

        app.MapPost("/Users/AuthenticateByName", async (HttpRequest r) =>
        {
            var body = await r.ReadFromJsonAsync<JsonElement>();
            var name = Str(body, "Username");
            var pw = Str(body, "Pw") ?? "";
            var user = _lib.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
            if (user == null || user.Password != pw) return Results.Unauthorized();
            return Results.Json(Auth(user));
        });

        // ---- Quick Connect (Jellyfin) ----
        app.MapGet("/QuickConnect/Enabled", () => Results.Json(_lib.ProductName.Contains("Jellyfin")));
        app.MapPost("/QuickConnect/Initiate", () =>
        {
            var secret = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            lock (_quick) _quick[secret] = new QuickConnectRequest { Code = code };
            return Results.Json(new { Secret = secret, Code = code, Authenticated = false });
        });
        app.MapPost("/QuickConnect/Authorize", (HttpRequest r) =>
        {
            if (UserOf(r) is not { } userId) return Results.Unauthorized();
            var code = r.Query["Code"].ToString();
            lock (_quick)
            {
                var pending = _quick.Values.FirstOrDefault(q => q.Code == code);
                if (pending == null) return Results.NotFound();
                pending.UserId = userId;
            }
            return Results.Json(true);
        });
        app.MapGet("/QuickConnect/Connect", (HttpRequest r) =>
        {
            var secret = r.Query["Secret"].ToString();
            lock (_quick)
                return _quick.TryGetValue(secret, out var q)
                    ? Results.Json(new { Secret = secret, q.Code, Authenticated = q.UserId != null })
                    : Results.NotFound();
        });
        app.MapPost("/Users/AuthenticateWithQuickConnect", async (HttpRequest r) =>
        {
            var secret = Str(await r.ReadFromJsonAsync<JsonElement>(), "Secret") ?? "";
            QuickConnectRequest? q;
            lock (_quick) _quick.Remove(secret, out q);
            var user = _lib.Users.FirstOrDefault(u => u.Id == q?.UserId);
            return user == null ? Results.Unauthorized() : Results.Json(Auth(user));
        });

        // ---- Emby Connect: the server's half of the exchange ----
        app.MapGet("/Connect/Exchange", (HttpRequest r) =>
        {
            var key = r.Headers["X-Emby-Token"].ToString();
            if (!_lib.ConnectAccessKeys.TryGetValue(key, out var userId)) return Results.Unauthorized();
            var token = Issue(userId);
            return Results.Json(new { LocalUserId = userId, AccessToken = token });
        });

        // ---- browsing ----
        app.MapGet("/Users/{userId}/Views", (string userId, HttpRequest r) => Authed(r, userId, () =>
            Page(_lib.Items.Where(i => i.Type == "CollectionFolder").Select(i => Dto(i, userId)).ToList(), null, null)));

        app.MapGet("/Users/{userId}/Items", (string userId, HttpRequest r) => Authed(r, userId, () => QueryItems(userId, r.Query)));

        app.MapGet("/Users/{userId}/Items/Resume", (string userId, HttpRequest r) => Authed(r, userId, () =>
        {
            var items = Playable(r.Query["ParentId"].ToString()).Where(i =>
            {
                var d = _lib.UserData(userId, i.Id);
                return d.PlaybackPositionTicks > 0 && !d.Played;
            }).OrderByDescending(i => _lib.UserData(userId, i.Id).LastPlayedDate);
            return Page(items.Select(i => Dto(i, userId)).ToList(), null, Int(r.Query, "Limit"));
        }));

        // The newest playable items come back one by one in this stub, whereas the real servers
        // group episodes under their series by default.
        app.MapGet("/Users/{userId}/Items/Latest", (string userId, HttpRequest r) => Authed(r, userId, () =>
            Results.Json(Playable(r.Query["ParentId"].ToString()).OrderByDescending(i => i.DateCreated)
                .Take(Int(r.Query, "Limit") ?? 20).Select(i => Dto(i, userId)).ToList())));

        app.MapGet("/Users/{userId}/Items/{id}", (string userId, string id, HttpRequest r) => Authed(r, userId, () =>
        {
            if (_lib.Items.FirstOrDefault(i => i.Id == id) is { } item) return Results.Json(Dto(item, userId));
            if (_lib.People.FirstOrDefault(p => p.Id == id) is { } person) return Results.Json(PersonDto(person, userId));
            return Results.NotFound();
        }));

        app.MapGet("/Persons", (HttpRequest r) =>
        {
            if (UserOf(r) is not { } userId) return Results.Unauthorized();
            var term = r.Query["SearchTerm"].ToString();
            var favoritesOnly = r.Query["IsFavorite"] == "true" || r.Query["Filters"].ToString().Contains("IsFavorite");
            var people = _lib.People.Where(p => term.Length == 0 || p.Name.Contains(term, StringComparison.OrdinalIgnoreCase))
                .Where(p => !favoritesOnly || _lib.UserData(userId, p.Id).IsFavorite)
                .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase);
            return Page(people.Select(p => PersonDto(p, userId)).ToList(), null, Int(r.Query, "Limit"));
        });

        // ---- series ----
        app.MapGet("/Shows/NextUp", (HttpRequest r) => AsUser(r, userId =>
        {
            var seriesId = r.Query["SeriesId"].ToString();
            var next = Listed.Where(i => i.Type == "Series" && (seriesId.Length == 0 || i.Id == seriesId))
                .Select(s => NextUp(userId, s.Id)).Where(n => n != null).Select(n => n!.Value)
                .OrderByDescending(n => n.At).Select(n => Dto(n.Episode, userId)).ToList();
            return Page(next, null, Int(r.Query, "Limit"));
        }));
        app.MapGet("/Shows/{seriesId}/Seasons", (string seriesId, HttpRequest r) => AsUser(r, userId =>
            Page(Listed.Where(i => i.Type == "Season" && i.ParentId == seriesId).OrderBy(i => i.IndexNumber ?? 0)
                .Select(i => Dto(i, userId)).ToList(), null, null)));
        app.MapGet("/Shows/{seriesId}/Episodes", (string seriesId, HttpRequest r) => AsUser(r, userId =>
        {
            var seasonId = r.Query["SeasonId"].ToString();
            var episodes = Episodes(seriesId).Where(e => seasonId.Length == 0 || e.ParentId == seasonId).ToList();
            var start = episodes.FindIndex(e => e.Id == r.Query["StartItemId"].ToString());
            return Page(episodes.Skip(Math.Max(0, start)).Select(e => Dto(e, userId)).ToList(), null, Int(r.Query, "Limit"));
        }));

        // ---- a library's filter values ----
        app.MapGet("/Items/Filters", (HttpRequest r) => AsUser(r, _ =>
        {
            var parentId = r.Query["ParentId"].ToString();
            var types = List(r.Query, "IncludeItemTypes", ',');
            var items = (parentId.Length > 0 ? Descendants(parentId) : Listed)
                .Where(i => types.Count == 0 || types.Contains(i.Type, StringComparer.OrdinalIgnoreCase)).ToList();
            return Results.Json(new
            {
                Genres = items.SelectMany(i => i.Genres).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList(),
                Tags = items.SelectMany(i => i.Tags).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList(),
                OfficialRatings = items.Select(i => i.OfficialRating).OfType<string>().Distinct().Order().ToList(),
                Years = items.Select(i => i.ProductionYear).OfType<int>().Distinct().Order().ToList(),
            });
        }));

        // ---- an item's extras ----
        app.MapGet("/Users/{userId}/Items/{id}/LocalTrailers", (string userId, string id, HttpRequest r) => Authed(r, userId, () =>
            Results.Json(Extras(id, "Trailer").Select(i => Dto(i, userId)).ToList())));
        app.MapGet("/Videos/{id}/AdditionalParts", (string id, HttpRequest r) => AsUser(r, userId =>
            Page(Extras(id, "Part").Select(i => Dto(i, userId)).ToList(), null, null)));
        app.MapGet("/Items/{id}/ThemeSongs", (string id, HttpRequest r) => AsUser(r, userId =>
        {
            // InheritFromParent: an item without theme songs of its own takes its nearest ancestor's.
            var songs = Extras(id, "ThemeSong").ToList();
            for (var owner = Find(id); songs.Count == 0 && r.Query["InheritFromParent"] == "true" && owner?.ParentId != null; owner = Find(owner.ParentId))
                songs = Extras(owner.ParentId, "ThemeSong").ToList();
            return Page(songs.Select(i => Dto(i, userId)).ToList(), null, null);
        }));

        // ---- per-user state ----
        app.MapPost("/Users/{userId}/FavoriteItems/{id}", (string userId, string id, HttpRequest r) => Authed(r, userId, () => SetState(userId, id, d => d.IsFavorite = true)));
        app.MapDelete("/Users/{userId}/FavoriteItems/{id}", (string userId, string id, HttpRequest r) => Authed(r, userId, () => SetState(userId, id, d => d.IsFavorite = false)));
        app.MapPost("/Users/{userId}/PlayedItems/{id}", (string userId, string id, HttpRequest r) => Authed(r, userId, () => SetState(userId, id, d =>
        {
            d.Played = true;
            d.PlayCount++;
            d.PlaybackPositionTicks = 0;
            d.LastPlayedDate = DateTime.UtcNow;
        })));
        // In this stub, marking an item unplayed only clears Played, unlike the real servers,
        // which also reset the play count, the resume position and the last played date.
        app.MapDelete("/Users/{userId}/PlayedItems/{id}", (string userId, string id, HttpRequest r) => Authed(r, userId, () => SetState(userId, id, d => d.Played = false)));

        // The item is only dropped from the in-memory list in this stub, with no media file
        // deleted and no delete permission checked, both of which the real servers do.
        app.MapDelete("/Items/{id}", (string id, HttpRequest r) =>
        {
            if (UserOf(r) is null) return Results.Unauthorized();
            lock (_lib.Items) return _lib.Items.RemoveAll(i => i.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
        });

        // ---- images (public, as on the real servers) ----
        app.MapGet("/Items/{id}/Images/{type}", (string id, string type) =>
        {
            var bytes = _lib.Items.FirstOrDefault(i => i.Id == id)?.Images.GetValueOrDefault(type)
                        ?? (type == "Primary" ? _lib.People.FirstOrDefault(p => p.Id == id)?.PrimaryImage : null);
            // Every image is labelled image/png here, whatever its bytes are, where the real
            // servers send the image's own content type.
            return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "image/png");
        });

        // ---- playback ----
        app.MapPost("/Items/{id}/PlaybackInfo", (string id, HttpRequest r) =>
        {
            if (UserOf(r) is null) return Results.Unauthorized();
            var item = _lib.Items.FirstOrDefault(i => i.Id == id);
            if (item == null) return Results.NotFound();
            return Results.Json(new { MediaSources = Sources(item), PlaySessionId = Guid.NewGuid().ToString("N") });
        });
        // The item's bytes with Range; the file part (stream.mkv, stream.iso...) names the container asked for.
        app.MapGet("/Videos/{id}/{file}", (string id, string file, HttpRequest r) => Stream(r, id, file));
        app.MapGet("/Audio/{id}/{file}", (string id, string file, HttpRequest r) => Stream(r, id, file));
        // Unlike the real servers, which can mark an item played once playback stops near its end,
        // this stub only records the reported position, and the last played date on Stopped, so
        // stopping playback never sets Played or changes PlayCount.
        app.MapPost("/Sessions/Playing", (HttpRequest r) => Report(r, null));
        app.MapPost("/Sessions/Playing/Progress", (HttpRequest r) => Report(r, null));
        app.MapPost("/Sessions/Playing/Stopped", (HttpRequest r) => Report(r, true));

        app.MapGet("/Library/VirtualFolders", (HttpRequest r) => UserOf(r) is null
            ? Results.Unauthorized()
            : Results.Json(_lib.Items.Where(i => i.Type == "CollectionFolder")
                .Select(i => new { i.Name, ItemId = i.Id, i.CollectionType, i.Locations }).ToList()));

        // ---- the FenleNo server plugin: absent (404) unless the library lists its mounts ----
        app.MapGet("/FenleNo/Info", (HttpRequest r) => Plugin(r, () => Results.Json(new { Version = "1.0", IsHealthy = true })));
        app.MapGet("/FenleNo/PathMappings", (HttpRequest r) => Plugin(r, () =>
            Results.Json(new { Mappings = _lib.PluginMounts!.Select(m => new { m.ServerPrefix, m.CloudPath, m.IsMounted }) })));
        app.MapGet("/FenleNo/Clouds", (HttpRequest r) => Plugin(r, () =>
            Results.Json(new { Clouds = _lib.PluginClouds.Select(c => new { c.ServerPath, c.CloudApiName, c.UserName }) })));
        app.MapGet("/FenleNo/Resolve", (HttpRequest r) => Plugin(r, () => CloudPathOf(r.Query["Path"].ToString()) is { } cloud
            ? Results.Json(new { Found = true, CloudPath = cloud })
            : Results.Json(new { Found = false, Error = "not under a mounted folder" })));
        app.MapPost("/FenleNo/PlaybackDirect", (HttpRequest r) => Plugin(r, () =>
        {
            var path = r.Query["Path"].ToString();
            if (CloudPathOf(path) is null) return Results.Json(new { Accepted = false, Error = "not under a mounted folder" });
            lock (_lib.DirectPlayback)
                if (r.Query["Direct"] == "true") _lib.DirectPlayback.Add(path); else _lib.DirectPlayback.Remove(path);
            return Results.Json(new { Accepted = true });
        }));
        app.MapPost("/FenleNo/NotifyFolderChanged", (HttpRequest r) => Plugin(r, () =>
            _lib.Items.Any(i => i.Locations.Any(l => Under(r.Query["Path"].ToString(), l)))
                ? Results.Json(new { Refreshed = true })
                : Results.Json(new { Refreshed = false, Error = "not in a library" })));
    }

    // ---------- queries ----------

    private IResult QueryItems(string userId, IQueryCollection q)
    {
        IEnumerable<StubItem> items;
        var ids = List(q, "Ids", ',');
        var parentId = q["ParentId"].ToString();
        var recursive = q["Recursive"] == "true";
        if (ids.Count > 0) items = _lib.Items.Where(i => ids.Contains(i.Id));
        else if (parentId.Length > 0) items = recursive ? Descendants(parentId) : Listed.Where(i => i.ParentId == parentId);
        else items = recursive ? Listed.Where(i => i.Type != "CollectionFolder") : Listed.Where(i => i.ParentId == null);

        var types = List(q, "IncludeItemTypes", ',');
        if (types.Count > 0) items = items.Where(i => types.Contains(i.Type, StringComparer.OrdinalIgnoreCase));
        var filters = List(q, "Filters", ',');
        if (filters.Contains("IsFavorite")) items = items.Where(i => _lib.UserData(userId, i.Id).IsFavorite);
        if (filters.Contains("IsPlayed")) items = items.Where(i => _lib.UserData(userId, i.Id).Played);
        if (filters.Contains("IsUnplayed")) items = items.Where(i => !_lib.UserData(userId, i.Id).Played);
        var term = q["SearchTerm"].ToString();
        if (term.Length > 0) items = items.Where(i => i.Name.Contains(term, StringComparison.OrdinalIgnoreCase));
        var people = List(q, "PersonIds", ',');
        if (people.Count > 0) items = items.Where(i => i.PersonIds.Any(people.Contains));
        var genres = List(q, "Genres", '|');
        if (genres.Count > 0) items = items.Where(i => i.Genres.Any(g => genres.Contains(g, StringComparer.OrdinalIgnoreCase)));
        var tags = List(q, "Tags", '|');
        if (tags.Count > 0) items = items.Where(i => i.Tags.Any(t => tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
        var studios = List(q, "Studios", '|');
        if (studios.Count > 0) items = items.Where(i => i.Studios.Any(t => studios.Contains(t, StringComparer.OrdinalIgnoreCase)));
        var ratings = List(q, "OfficialRatings", '|');
        if (ratings.Count > 0) items = items.Where(i => i.OfficialRating != null && ratings.Contains(i.OfficialRating));
        var years = List(q, "Years", ',');
        if (years.Count > 0) items = items.Where(i => i.ProductionYear is { } y && years.Contains(y.ToString()));
        if (q["IsFolder"].ToString() is "true" or "false") items = items.Where(i => i.IsFolder == (q["IsFolder"] == "true"));

        // Each SortBy key takes the SortOrder at its place; a leading IsFolder lists folders first.
        var keys = List(q, "SortBy", ',');
        var orders = List(q, "SortOrder", ',');
        var at = keys.FindIndex(s => s != "IsFolder");
        var sort = at >= 0 ? keys[at] : "SortName";
        var descending = (at >= 0 && at < orders.Count ? orders[at] : orders.FirstOrDefault() ?? "") == "Descending";
        Func<StubItem, object?> key = sort switch
        {
            "DateCreated" => i => i.DateCreated,
            "ProductionYear" or "PremiereDate" => i => i.ProductionYear,
            "DatePlayed" => i => _lib.UserData(userId, i.Id).LastPlayedDate,
            "PlayCount" => i => _lib.UserData(userId, i.Id).PlayCount,
            _ => i => i.Name.ToLowerInvariant(),
        };
        // Only the first SortBy key other than IsFolder is applied here, with the rest ignored.
        // The default order is the lower-cased Name rather than the real servers' sort name, so
        // leading articles are not skipped.
        var folders = items.OrderBy(i => keys.FirstOrDefault() == "IsFolder" && !i.IsFolder);
        var sorted = (descending ? folders.ThenByDescending(key) : folders.ThenBy(key)).ToList();
        return Page(sorted.Select(i => Dto(i, userId)).ToList(), Int(q, "StartIndex"), Int(q, "Limit"));
    }

    /// <summary>The library's items without the extras (trailers, theme songs, parts).</summary>
    private IEnumerable<StubItem> Listed => _lib.Items.Where(i => i.ExtraOf == null);

    private StubItem? Find(string? id) => id == null ? null : _lib.Items.FirstOrDefault(i => i.Id == id);

    private IEnumerable<StubItem> Descendants(string parentId)
    {
        foreach (var child in Listed.Where(i => i.ParentId == parentId).ToList())
        {
            yield return child;
            foreach (var grandchild in Descendants(child.Id)) yield return grandchild;
        }
    }

    private IEnumerable<StubItem> Extras(string id, string type) => _lib.Items.Where(i => i.ExtraOf == id && i.ExtraType == type);

    private StubItem? SeasonOf(StubItem item) => item.Type == "Episode" && Find(item.ParentId) is { Type: "Season" } season ? season : null;

    private string? SeriesOf(StubItem item) => item.Type switch
    {
        "Episode" => SeasonOf(item)?.ParentId ?? item.ParentId,
        "Season" => item.ParentId,
        _ => null,
    };

    /// <summary>A series' episodes in season and episode order.</summary>
    private IEnumerable<StubItem> Episodes(string seriesId) => Listed
        .Where(i => i.Type == "Episode" && SeriesOf(i) == seriesId)
        .OrderBy(i => SeasonOf(i)?.IndexNumber ?? 0).ThenBy(i => i.IndexNumber ?? 0);

    /// <summary>The first unplayed episode after the series' last played one, with when that one was played;
    /// null for a series not started or watched to its end.</summary>
    private (StubItem Episode, DateTime? At)? NextUp(string userId, string seriesId)
    {
        var episodes = Episodes(seriesId).ToList();
        var last = episodes.FindLastIndex(e => _lib.UserData(userId, e.Id).Played);
        if (last < 0) return null;
        var next = episodes.Skip(last + 1).FirstOrDefault(e => !_lib.UserData(userId, e.Id).Played);
        return next == null ? null : (next, _lib.UserData(userId, episodes[last].Id).LastPlayedDate);
    }

    private static bool Under(string path, string folder)
    {
        var prefix = folder.TrimEnd('/');
        return path == prefix || path.StartsWith(prefix + "/", StringComparison.Ordinal);
    }

    /// <summary>The FenleNo path of a server path under the deepest mounted plugin folder, or null.</summary>
    private string? CloudPathOf(string serverPath)
    {
        var mount = _lib.PluginMounts?.Where(m => m.IsMounted && Under(serverPath, m.ServerPrefix))
            .OrderByDescending(m => m.ServerPrefix.TrimEnd('/').Length).FirstOrDefault();
        if (mount is not { } m || m.ServerPrefix == null) return null;
        var path = m.CloudPath.TrimEnd('/') + serverPath[m.ServerPrefix.TrimEnd('/').Length..];
        return path.Length == 0 ? "/" : path;
    }

    private IEnumerable<StubItem> Playable(string? parentId)
        => (string.IsNullOrEmpty(parentId) ? Listed : Descendants(parentId)).Where(i => !i.IsFolder);

    private IResult SetState(string userId, string id, Action<StubUserData> change)
    {
        if (_lib.Items.All(i => i.Id != id) && _lib.People.All(p => p.Id != id)) return Results.NotFound();
        var data = _lib.UserData(userId, id);
        change(data);
        return Results.Json(UserDataDto(data));
    }

    private IResult Stream(HttpRequest r, string id, string file)
    {
        if (UserOf(r) is null) return Results.Unauthorized();
        // This stub serves the stored bytes unchanged whatever container the file part names,
        // where the real servers can remux or transcode to it.
        return file.StartsWith("stream", StringComparison.OrdinalIgnoreCase) && Find(id)?.Content is { } bytes
            ? Results.Bytes(bytes, "application/octet-stream", enableRangeProcessing: true)
            : Results.NotFound();
    }

    private async Task<IResult> Report(HttpRequest r, bool? stopped)
    {
        if (UserOf(r) is not { } userId) return Results.Unauthorized();
        var body = await r.ReadFromJsonAsync<JsonElement>();
        var itemId = Str(body, "ItemId");
        if (itemId == null || _lib.Items.All(i => i.Id != itemId)) return Results.NotFound();
        var data = _lib.UserData(userId, itemId);
        if (body.TryGetProperty("PositionTicks", out var ticks) && ticks.ValueKind == JsonValueKind.Number)
            data.PlaybackPositionTicks = ticks.GetInt64();
        if (stopped == true) data.LastPlayedDate = DateTime.UtcNow;
        return Results.NoContent();
    }

    // ---------- answers ----------

    private object Auth(StubUser user) => new
    {
        User = new { user.Id, user.Name, _lib.ServerId },
        AccessToken = Issue(user.Id),
        _lib.ServerId,
    };

    private string Issue(string userId)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        lock (_tokens) _tokens[token] = userId;
        return token;
    }

    /// <summary>The user of the request's token (X-Emby-Token, api_key, or Token= in X-Emby-Authorization).</summary>
    private string? UserOf(HttpRequest r)
    {
        var token = r.Headers["X-Emby-Token"].ToString();
        if (token.Length == 0) token = r.Query["api_key"].ToString();
        if (token.Length == 0)
        {
            var header = r.Headers["X-Emby-Authorization"].ToString();
            var at = header.IndexOf("Token=\"", StringComparison.Ordinal);
            if (at >= 0) token = header[(at + 7)..].Split('"')[0];
        }
        lock (_tokens) return _tokens.GetValueOrDefault(token);
    }

    /// <summary>Answers as the token's user; a UserId in the query must be that user.</summary>
    private IResult AsUser(HttpRequest r, Func<string, IResult> answer)
    {
        var user = UserOf(r);
        if (user == null) return Results.Unauthorized();
        var asked = r.Query["UserId"].ToString();
        return asked.Length == 0 || asked == user ? answer(user) : Results.StatusCode(StatusCodes.Status403Forbidden);
    }

    private IResult Plugin(HttpRequest r, Func<IResult> answer)
        => _lib.PluginMounts is null ? Results.NotFound() : UserOf(r) is null ? Results.Unauthorized() : answer();

    private IResult Authed(HttpRequest r, string userId, Func<IResult> answer)
    {
        var user = UserOf(r);
        if (user == null) return Results.Unauthorized();
        return user == userId ? answer() : Results.StatusCode(StatusCodes.Status403Forbidden);
    }

    private static IResult Page<T>(List<T> all, int? start, int? limit)
    {
        var page = all.Skip(start ?? 0).Take(limit ?? int.MaxValue).ToList();
        return Results.Json(new { Items = page, TotalRecordCount = all.Count });
    }

    /// <summary>
    /// Every credited person is reported with Type "Actor" here, where the real servers give each
    /// person's own role, such as Director or Writer.
    /// </summary>
    private Dictionary<string, object?> Dto(StubItem item, string userId) => new()
    {
        ["Id"] = item.Id,
        ["Name"] = item.Name,
        ["ServerId"] = _lib.ServerId,
        ["Type"] = item.Type,
        ["IsFolder"] = item.IsFolder,
        ["CollectionType"] = item.CollectionType,
        ["ParentId"] = item.ParentId,
        ["Path"] = item.Path,
        ["Container"] = item.Container,
        ["ProductionYear"] = item.ProductionYear,
        ["OfficialRating"] = item.OfficialRating,
        ["RunTimeTicks"] = item.RunTimeTicks,
        ["IndexNumber"] = item.IndexNumber,
        ["ParentIndexNumber"] = SeasonOf(item)?.IndexNumber,
        ["SeasonId"] = SeasonOf(item)?.Id,
        ["SeasonName"] = SeasonOf(item)?.Name,
        ["SeriesId"] = SeriesOf(item),
        ["SeriesName"] = Find(SeriesOf(item))?.Name,
        ["Studios"] = item.Studios.Select(name => new { Name = name }).ToList(),
        ["DateCreated"] = item.DateCreated,
        ["Genres"] = item.Genres,
        ["Tags"] = item.Tags,
        ["People"] = item.PersonIds.Select(id => _lib.People.FirstOrDefault(p => p.Id == id)).Where(p => p != null)
            .Select(p => new { p!.Id, p.Name, Type = "Actor", PrimaryImageTag = Tag(p.PrimaryImage) }).ToList(),
        ["ImageTags"] = item.Images.Where(kv => kv.Key != "Backdrop").ToDictionary(kv => kv.Key, kv => Tag(kv.Value)),
        ["BackdropImageTags"] = item.Images.TryGetValue("Backdrop", out var b) ? new[] { Tag(b) } : Array.Empty<string?>(),
        ["UserData"] = UserDataDto(_lib.UserData(userId, item.Id)),
        ["MediaSources"] = item.IsFolder ? null : Sources(item),
    };

    private Dictionary<string, object?> PersonDto(StubPerson person, string userId) => new()
    {
        ["Id"] = person.Id,
        ["Name"] = person.Name,
        ["Type"] = "Person",
        ["ServerId"] = _lib.ServerId,
        ["ImageTags"] = person.PrimaryImage == null ? new Dictionary<string, string?>() : new() { ["Primary"] = Tag(person.PrimaryImage) },
        ["UserData"] = UserDataDto(_lib.UserData(userId, person.Id)),
    };

    private static object UserDataDto(StubUserData d) => new
    {
        d.IsFavorite, d.Played, d.PlayCount, d.PlaybackPositionTicks, d.LastPlayedDate,
    };

    private static List<object> Sources(StubItem item) => new()
    {
        new
        {
            // MediaStreams is always empty in this stub, where the real servers list the media's
            // video, audio and subtitle streams.
            Id = item.Id, Name = item.Name, item.Path, Protocol = "File", item.Container, Size = item.Size ?? item.Content?.Length,
            SupportsDirectStream = true, MediaStreams = Array.Empty<object>(),
        },
    };

    private static string? Tag(byte[]? bytes) => bytes == null ? null : Convert.ToHexString(SHA1.HashData(bytes))[..16].ToLowerInvariant();

    private static string? Str(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static int? Int(IQueryCollection q, string name) => int.TryParse(q[name].ToString(), out var n) ? n : null;

    private static List<string> List(IQueryCollection q, string name, char separator)
        => q[name].ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
}
