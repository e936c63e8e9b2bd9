using System.Net.Http;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Sacd;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;

namespace FenleNo.Core.Media;

/// <summary>
/// Turns a drive file into something the player can open. It tries these in order:
///
///   1. the file is already on disk, because the shell handed us a path;
///   2. a Blu-ray folder, a playlist or a disc image is resolved on its own terms;
///   3. otherwise the player streams the file from the local backend.
/// </summary>
public sealed class MediaSourceResolver
{
    private static readonly HashSet<string> DiscImageExtensions = MediaSource.DiscImageExtensions;

    private static readonly HttpClient PlaylistHttp = new() { Timeout = TimeSpan.FromSeconds(30) };

    private readonly GrpcClientService _grpc;
    private readonly BackendService _backend;

    // Playlists and cue sheets larger than this are not read.
    private const int PlaylistSizeLimit = 8 * 1024 * 1024;

    public MediaSourceResolver(GrpcClientService grpc, BackendService backend)
    {
        _grpc = grpc;
        _backend = backend;
    }

    /// <param name="siblings">
    /// The folder the file sits in, in the browser's order. <see cref="Build"/>
    /// keeps only the files of the same family as the one opened. <c>null</c>
    /// leaves the opened file on its own.
    /// </param>
    public async Task<(MediaSource? Source, string? Error)> ResolveAsync(
        FileItem file, IReadOnlyList<FileItem>? siblings = null, CancellationToken ct = default)
    {
        if (file.IsDirectory)
        {
            return (null, Loc.T("Media_ErrorNotPlayable"));
        }

        // 1. Already local — the shell handed us a path.
        if (file.HasLocalPath)
        {
            // A Blu-ray file handed over locally is mapped back to its cloud path so the whole
            // disc folder can be listed through the backend.
            if (BlurayFolder.RootOf(file.LocalPath!) is not null)
            {
                // A file inside a Blu-ray folder that lies under a mount plays the
                // whole folder, fetched through the backend.
                var mounted = await ResolveCloudPathAsync(file.LocalPath!, ct);
                // The cloud path is checked again because a local folder that looks like a disc
                // may map to one that does not.
                if (mounted is not null && BlurayFolder.RootOf(mounted) is { } mountedRoot)
                {
                    var info = await _grpc.GetDownloadUrlInfoAsync(mounted, ct);
                    var streamUrl = info is { UrlPathTemplate.Length: > 0 }
                        ? ResolveUrl(info.UrlPathTemplate) : null;
                    MediaLog.Write($"[bluray] {file.LocalPath} is on a mount; playing {mountedRoot} by download");
                    return await ResolveDiscFolderAsync(file, mountedRoot, mounted, streamUrl, siblings, ct);
                }
            }

            // Off every mount, or not part of a disc: play the local file itself.
            var localDiscPath = LocalPlaybackTarget(file.LocalPath!);
            // The title is the disc folder's name only when playback moved up from the file to its
            // folder.
            var openedFolder = localDiscPath == file.LocalPath ? null : NameOf(localDiscPath, file.Name);
            return (Build(file, localDiscPath, ClassifyLocalFile(file.LocalPath!), true, siblings, null, openedFolder), null);
        }

        // 2. Not local — fetch a download URL.
        var info2 = await _grpc.GetDownloadUrlInfoAsync(file.Path, ct);
        var streamUrl2 = info2 is { UrlPathTemplate.Length: > 0 }
            ? ResolveUrl(info2.UrlPathTemplate) : null;

        if (BlurayFolder.RootOf(file.Path) is { } remoteRoot)
        {
            return await ResolveDiscFolderAsync(file, remoteRoot, file.Path, streamUrl2, siblings, ct);
        }

        if (M3uPlaylist.IsPlaylistFile(file.Name))
        {
            return await ResolvePlaylistAsync(file, streamUrl2, ct);
        }

        // Only the disc images need a decision before the player gets them.
        var kind = await ClassifyAsync(file, streamUrl2, ct);
        switch (kind)
        {
            case MediaSourceKind.SacdIso:
            {
                // A mounted copy is preferred over the stream.
                var mountedSacd = await ResolveLocalPathAsync(file.Path, ct);
                // The mounted copy is tried before the stream, so the probe and the player both
                // read from disk when they can.
                var source = mountedSacd ?? streamUrl2;
                if (source is null)
                {
                    return (null, Loc.T("Media_ErrorNoUrl"));
                }
                // Confirm the disc is one we can play before handing it over.
                var rejection = await Task.Run(() => DescribeSacd(source), ct);
                if (rejection is not null)
                {
                    return (null, rejection);
                }
                return (Build(file, source, kind, mountedSacd is not null, siblings), null);
            }

            case MediaSourceKind.BlurayDisc:
            {
                var mounted = await ResolveLocalPathAsync(file.Path, ct);
                var source = mounted ?? streamUrl2;
                return source is null
                    ? (null, Loc.T("Media_ErrorNoUrl"))
                    : (Build(file, source, kind, mounted is not null, siblings), null);
            }

            case MediaSourceKind.DvdDisc:
            {
                // No reliable remote read into a UDF volume, so a DVD only plays
                // once its image is mounted.
                var mounted = await ResolveLocalPathAsync(file.Path, ct);
                // Without a mount a DVD fails with its own message rather than the general one for
                // a missing URL.
                return mounted is null
                    ? (null, Loc.T("Media_ErrorDvdNeedsMount"))
                    : (Build(file, mounted, kind, true, siblings), null);
            }
        }

        // Images, audio and video all need a stream from here on; the disc kinds have already
        // returned.
        if (streamUrl2 is null)
        {
            return (null, Loc.T("Media_ErrorNoUrl"));
        }

        // A cue sheet is read here, so the tracks it names can be played.
        if (IsCueSheet(file.Name))
        {
            return await ResolveCueSheetAsync(file, streamUrl2, kind, siblings, ct);
        }

        return (Build(file, streamUrl2, kind, false, siblings), null);
    }

    /// <summary>
    /// Reads the .cue itself and resolves its FILE lines against the folder:
    /// a file per track plays as a playlist, one whole file plays with the
    /// siblings it came with, and otherwise the sheet is handed to the player
    /// with the stream. Without siblings the folder is listed here.
    /// </summary>
    private async Task<(MediaSource? Source, string? Error)> ResolveCueSheetAsync(
        FileItem file, string streamUrl, MediaSourceKind kind,
        IReadOnlyList<FileItem>? siblings, CancellationToken ct)
    {
        CueSheet? sheet = null;
        try
        {
            using var response = await PlaylistHttp.GetAsync(
                streamUrl, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();

            var length = response.Content.Headers.ContentLength;
            // A missing Content-Length compares as false here, so a sheet of unknown size is never
            // read and plays bare, unlike a playlist, which is read when its size is unknown.
            if (length <= PlaylistSizeLimit)
            {
                var text = TextDecoding.Decode(await response.Content.ReadAsByteArrayAsync(ct))?.Text;
                if (text is not null) sheet = CueSheet.Parse(text);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[cue] {file.Path} could not be read here: {ex.Message}");
        }

        // An unreadable or oversized sheet still plays, handed straight to the player.
        if (sheet is null) return Bare();

        var folder = siblings;
        if (folder is null)
        {
            var listed = new List<FileItem>();
            try
            {
                await foreach (var e in _grpc.GetSubFilesAsync(M3uPlaylistPaths.FolderOf(file.Path), ct))
                {
                    listed.Add(e);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                MediaLog.Write($"[cue] folder of {file.Path} could not be listed: {ex.Message}");
                return Bare(sheet);
            }
            folder = listed;
        }

        var resolution = sheet.Resolve(folder);

        // The sheet's FILE lines already match as written, so the player reads them itself.
        if (resolution.AsWritten)
        {
            return Bare(sheet);
        }

        // A file per track: play them in order, titled from the sheet.
        if (resolution.PerTrack is { } tracks)
        {
            MediaLog.Write($"[cue] {file.Path} names {string.Join(", ", sheet.FileNames)}; the folder holds a file per track, playing {tracks.Count} files");

            // The first track is resolved with the track list as its siblings, so the queue is
            // exactly the files the sheet names.
            var (source, error) = await ResolveAsync(tracks[0], tracks, ct);
            if (source is null) return (null, error);

            // Titles are paired with the sheet's tracks by index, which assumes the per-track list
            // lines up one to one with sheet.Tracks.
            source.PlaylistTitles = tracks
                .Select((f, i) => CueSheet.TrackTitle(sheet.Tracks[i], f))
                .ToList();
            source.PlaylistName = sheet.Title is { Length: > 0 } title
                ? title : System.IO.Path.GetFileNameWithoutExtension(file.Name);
            return (source, null);
        }

        // One file for the whole disc: play that file.
        if (resolution.Whole is { } whole)
        {
            MediaLog.Write($"[cue] {file.Path} names {string.Join(", ", sheet.FileNames)}; playing {whole.Name} whole");
            // The sheet's own siblings are passed on, so the whole file queues with the folder it
            // was opened from.
            return await ResolveAsync(whole, siblings, ct);
        }

        MediaLog.Write($"[cue] {file.Path} names {string.Join(", ", sheet.FileNames)}; nothing in the folder matches");
        return Bare(sheet);

        (MediaSource? Source, string? Error) Bare(CueSheet? read = null)
        {
            // Slashes are unescaped in the URL so the player can resolve the FILE lines relative
            // to the sheet's folder.
            var source = Build(file, WithBrowsableFolders(streamUrl), kind, false, siblings);
            source.Sheet = read;
            return (source, null);
        }
    }

    /// <summary>
    /// An .m3u/.m3u8 opened on its own: its entries are matched against the
    /// folder listings and played as a queue.
    /// </summary>
    private async Task<(MediaSource? Source, string? Error)> ResolvePlaylistAsync(
        FileItem file, string? streamUrl, CancellationToken ct)
    {
        if (streamUrl is null)
        {
            return (null, Loc.T("Media_ErrorNoUrl"));
        }

        byte[] body;
        try
        {
            using var response = await PlaylistHttp.GetAsync(
                streamUrl, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();

            // Only a declared length over the limit is refused; a response without Content-Length
            // is read whole.
            if (response.Content.Headers.ContentLength is > PlaylistSizeLimit)
            {
                return (null, Loc.T("Media_ErrorPlaylistUnreadable"));
            }
            body = await response.Content.ReadAsByteArrayAsync(ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[playlist] {file.Path} could not be read: {ex.Message}");
            return (null, Loc.T("Media_ErrorPlaylistUnreadable"));
        }

        // .m3u8 is UTF-8 by specification; for .m3u the encoding is detected.
        var hint = file.Name.EndsWith(".m3u8", StringComparison.OrdinalIgnoreCase) ? "utf8" : null;
        var text = TextDecoding.Decode(body, hint)?.Text;
        var playlist = text is null ? null : M3uPlaylist.Parse(text);
        if (playlist is null)
        {
            return (null, Loc.T("Media_ErrorPlaylistUnreadable"));
        }

        var (entries, titles, missing) = await ResolvePlaylistEntriesAsync(playlist, file.Path, ct);
        if (entries.Count == 0)
        {
            MediaLog.Write($"[playlist] none of the {playlist.Entries.Count} entries in {file.Path} were found");
            return (null, Loc.T("Media_ErrorPlaylistEmpty"));
        }
        if (missing > 0)
        {
            MediaLog.Write($"[playlist] {missing} of {playlist.Entries.Count} entries in {file.Path} were not found");
        }

        // The entries hold no playlist files, so the queue is the entries themselves.
        var (source, error) = await ResolveAsync(entries[0], entries, ct);
        if (source is null)
        {
            return (null, error);
        }

        source.PlaylistTitles = titles;
        source.PlaylistName = playlist.Title is { Length: > 0 } title
            ? title : System.IO.Path.GetFileNameWithoutExtension(file.Name);
        return (source, null);
    }

    /// <summary>
    /// One folder listing per distinct folder the matching has to look in,
    /// never per entry. The playlist's own folder is always listed, since
    /// entries fall back to a name lookup there.
    /// </summary>
    private async Task<(List<FileItem> Entries, List<string> Titles, int Missing)> ResolvePlaylistEntriesAsync(
        M3uPlaylist playlist, string playlistPath, CancellationToken ct)
    {
        var home = M3uPlaylistPaths.FolderOf(playlistPath);
        var candidates = playlist.Entries
            .Select(entry => M3uPlaylistPaths.CandidatePath(entry.Location, home))
            .ToList();

        // The playlist's own folder is always added, because MatchPlaylistEntry falls back to it
        // for every entry.
        var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { home };
        foreach (var candidate in candidates)
        {
            if (candidate is not null) folders.Add(M3uPlaylistPaths.FolderOf(candidate));
        }

        var listings = new Dictionary<string, Dictionary<string, FileItem>>(
            StringComparer.OrdinalIgnoreCase);
        foreach (var folder in folders)
        {
            var byName = new Dictionary<string, FileItem>(StringComparer.OrdinalIgnoreCase);
            try
            {
                await foreach (var e in _grpc.GetSubFilesAsync(folder, ct))
                {
                    // Later entries with the same name, ignoring case, replace earlier ones.
                    if (!e.IsDirectory) byName[e.Name] = e;
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Entries in a folder that cannot be listed count as missing below.
                MediaLog.Write($"[playlist] {folder} could not be listed: {ex.Message}");
                continue;
            }

            // A folder that failed is left out of listings, so its entries fail the lookup and
            // count as missing.
            listings[folder] = byName;
        }

        var entries = new List<FileItem>();
        var titles = new List<string>();
        var missing = 0;
        for (var i = 0; i < playlist.Entries.Count; i++)
        {
            var entry = playlist.Entries[i];
            var file = MatchPlaylistEntry(candidates[i], entry.Location, home, listings);
            // Nested playlists are dropped so a playlist can never queue another playlist, or
            // itself.
            if (file is null || M3uPlaylist.IsPlaylistFile(file.Name))
            {
                // A nested playlist is skipped for the same reason the
                // siblings list drops it in Build.
                missing++;
                continue;
            }

            entries.Add(file);
            titles.Add(DescribePlaylistEntry(entry, file));
        }
        return (entries, titles, missing);
    }

    /// <summary>
    /// The entry's own path first, then its bare name in the playlist's folder.
    /// Names are compared case-insensitively.
    /// </summary>
    private static FileItem? MatchPlaylistEntry(
        string? candidate, string location, string home,
        Dictionary<string, Dictionary<string, FileItem>> listings)
    {
        if (candidate is not null &&
            listings.TryGetValue(M3uPlaylistPaths.FolderOf(candidate), out var byName))
        {
            var file = LookupPlaylistName(M3uPlaylistPaths.NameOf(candidate), byName);
            if (file is not null) return file;
        }

        var basename = M3uPlaylistPaths.NameOf(location);
        // An empty name is never looked up, so an entry with no name counts as missing.
        if (basename.Length == 0 || !listings.TryGetValue(home, out var homeListing))
        {
            return null;
        }
        return LookupPlaylistName(basename, homeListing);
    }

    private static FileItem? LookupPlaylistName(string name, Dictionary<string, FileItem> folder)
    {
        if (folder.TryGetValue(name, out var file)) return file;
        // Tries the percent-decoded name as well, for entries written as URLs, such as
        // "My%20Song.mp3".
        var unescaped = Uri.UnescapeDataString(name);
        return unescaped != name && folder.TryGetValue(unescaped, out file) ? file : null;
    }

    /// <summary>
    /// A display string for the queue's row. The title falls back to the
    /// file's own name, and an artist goes in front.
    /// </summary>
    private static string DescribePlaylistEntry(M3uEntry entry, FileItem file)
    {
        var title = entry.Title is { Length: > 0 } t ? t : System.IO.Path.GetFileNameWithoutExtension(file.Name);
        return entry.Artist is { Length: > 0 } artist ? $"{artist} - {title}" : title;
    }

    /// <summary>
    /// Limits on listing a Blu-ray folder recursively.
    /// </summary>
    private const int MaxDiscFolderEntries = 50_000;
    private const int MaxDiscFolderDepth = 6;

    private async Task<(MediaSource? Source, string? Error)> ResolveDiscFolderAsync(
        FileItem file, string root, string samplePath, string? sampleUrl,
        IReadOnlyList<FileItem>? siblings, CancellationToken ct)
    {
        // The folder's name is the title.
        var title = NameOf(root, file.Name);

        // Nothing to fetch the sample through.
        if (sampleUrl is null)
        {
            return (null, Loc.T("Media_ErrorNoUrl"));
        }

        var entries = await ListDiscFolderAsync(root, ct);
        BlurayFolder? discFolder = null;
        if (entries is not null)
        {
            discFolder = BlurayFolder.Create(root, samplePath, sampleUrl, entries);
        }

        if (discFolder is null)
        {
            return (null, Loc.T("Media_ErrorBlurayFolderUnreadable"));
        }

        return (Build(file, root, MediaSourceKind.BlurayDisc, false, siblings, discFolder, title), null);
    }

    private async Task<List<BlurayFolderEntry>?> ListDiscFolderAsync(string root, CancellationToken ct)
    {
        var entries = new List<BlurayFolderEntry>();
        var pending = new Queue<(string Path, int Depth)>();
        // Breadth-first from the root; the empty relative path stands for the root itself.
        pending.Enqueue(("", 0));
        var rootTrimmed = root.TrimEnd('/');

        try
        {
            while (pending.Count > 0)
            {
                var (relative, depth) = pending.Dequeue();
                var dir = relative.Length == 0 ? root : $"{rootTrimmed}/{relative}";

                await foreach (var e in _grpc.GetSubFilesAsync(dir, ct))
                {
                    // Once the cap is reached the partial list is returned and not discarded.
                    if (entries.Count >= MaxDiscFolderEntries)
                    {
                        MediaLog.Write($"[bluray] {root} holds more than {MaxDiscFolderEntries} names; " +
                                       $"the rest were not listed and anything in them will read as missing");
                        return entries;
                    }

                    var name = relative.Length == 0 ? e.Name : $"{relative}/{e.Name}";
                    if (!e.IsDirectory)
                    {
                        entries.Add(new BlurayFolderEntry(name, e.Size));
                    }
                    else
                    {
                        // Directories are listed too, with no size.
                        entries.Add(new BlurayFolderEntry(name, -1));
                        // Folders at depth 6 are recorded but not entered, so the root and five
                        // levels below it are listed.
                        if (depth + 1 < MaxDiscFolderDepth)
                        {
                            pending.Enqueue((name, depth + 1));
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[bluray] {root} could not be listed: {ex.Message}");
            return null;
        }

        MediaLog.Write($"[bluray] {root} lists {entries.Count} names");
        // An empty listing is treated the same as a listing that failed.
        return entries.Count == 0 ? null : entries;
    }

    /// <summary>Last segment of a drive path, or <c>fallback</c> if there is none.</summary>
    private static string NameOf(string path, string fallback)
    {
        var trimmed = path.Replace('\\', '/').TrimEnd('/');
        var slash = trimmed.LastIndexOf('/');
        var name = slash < 0 ? trimmed : trimmed[(slash + 1)..];
        return name.Length > 0 ? name : fallback;
    }

    public static bool IsCueSheet(string name) =>
        name.EndsWith(".cue", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Where the reader can open a document: a local path when the shell handed
    /// one over or a mount holds the file, otherwise a stream URL.
    /// </summary>
    public async Task<(string? Url, string? Path, string? Error)> ResolveDocumentAsync(
        FileItem file, CancellationToken ct = default)
    {
        if (file.IsDirectory)
        {
            return (null, null, Loc.T("Reader_ErrorNotReadable"));
        }

        if (file.HasLocalPath)
        {
            return (null, file.LocalPath, null);
        }

        if (await ResolveLocalPathAsync(file.Path, ct) is { } mounted)
        {
            return (null, mounted, null);
        }

        var info = await _grpc.GetDownloadUrlInfoAsync(file.Path, ct);
        return info is { UrlPathTemplate.Length: > 0 }
            ? (ResolveUrl(info.UrlPathTemplate), null, null)
            : (null, null, Loc.T("Reader_ErrorNoUrl"));
    }

    private MediaSource Build(
        FileItem file, string url, MediaSourceKind kind, bool local,
        IReadOnlyList<FileItem>? siblings, BlurayFolder? discFolder = null,
        string? title = null)
    {
        var family = (siblings ?? Array.Empty<FileItem>())
            .Where(f => !f.IsDirectory && SameFamily(f, kind))
            // Audio a cue sheet describes and playlists themselves are not queued.
            .Where(f => !IsDescribedByCueSheet(f, siblings))
            .Where(f => !M3uPlaylist.IsPlaylistFile(f.Name))
            .ToList();

        // A file that is not in the list goes at its head.
        var index = family.FindIndex(f => f.Path == file.Path);
        if (index < 0)
        {
            family.Insert(0, file);
            index = 0;
        }

        return new MediaSource
        {
            Url = url,
            Title = title ?? file.Name,
            Kind = kind,
            CloudPath = file.Path,
            IsLocalPath = local,
            OpenedFromShell = file.HasLocalPath,
            DiscFolder = discFolder,
            Siblings = family,
            SiblingIndex = index,
        };
    }

    /// <summary>
    /// True for an audio file beside a .cue of the same name: the cue sheet
    /// is the queue for it, not a track beside it.
    /// </summary>
    private static bool IsDescribedByCueSheet(FileItem candidate, IReadOnlyList<FileItem>? siblings)
    {
        // A cue sheet is never hidden by this rule; only audio files are.
        if (siblings is null || candidate.Kind != FileKind.Audio || IsCueSheet(candidate.Name))
        {
            return false;
        }

        var stem = System.IO.Path.GetFileNameWithoutExtension(candidate.Name);
        // An empty stem, as in ".flac", never matches, so a name that is only an extension is
        // kept.
        return stem.Length > 0 && siblings.Any(s => IsCueSheet(s.Name) &&
            string.Equals(System.IO.Path.GetFileNameWithoutExtension(s.Name), stem,
                StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Images queue with images; everything else queues with video and audio.
    /// </summary>
    private static bool SameFamily(FileItem candidate, MediaSourceKind kind) => kind switch
    {
        MediaSourceKind.Image => candidate.Kind == FileKind.Image,
        _ => candidate.Kind is FileKind.Video or FileKind.Audio,
    };

    /// <summary>
    /// The kind of a local file: a Blu-ray folder by its path, a disc image by
    /// <see cref="DiscProbe.IdentifyLocal"/>, everything else by its extension.
    /// </summary>
    public static MediaSourceKind ClassifyLocalFile(string path)
    {
        if (BlurayFolder.RootOf(path) is not null)
        {
            return MediaSourceKind.BlurayDisc;
        }
        var extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
        if (DiscImageExtensions.Contains(extension))
        {
            return DiscProbe.IdentifyLocal(path);
        }
        return FileItem.ClassifyExtension(extension) switch
        {
            FileKind.Image => MediaSourceKind.Image,
            FileKind.Audio => MediaSourceKind.Audio,
            _ => MediaSourceKind.Video,
        };
    }

    /// <summary>
    /// The path that actually plays for a path the shell handed over: for a
    /// file inside a Blu-ray folder, the folder two levels above it; for every
    /// other path, the path itself.
    /// </summary>
    public static string LocalPlaybackTarget(string path) =>
        BlurayFolder.RootOf(path) is not null &&
        Path.GetDirectoryName(Path.GetDirectoryName(path)) is { Length: > 0 } root
            ? root
            : path;

    /// <summary>
    /// Disc images are identified by probing their content, locally when a
    /// mount holds them and over the stream otherwise; every other file goes
    /// by its kind.
    /// </summary>
    private async Task<MediaSourceKind> ClassifyAsync(FileItem file, string? streamUrl, CancellationToken ct)
    {
        if (!DiscImageExtensions.Contains(file.Extension))
        {
            return file.Kind switch
            {
                FileKind.Image => MediaSourceKind.Image,
                FileKind.Audio => MediaSourceKind.Audio,
                _ => MediaSourceKind.Video,
            };
        }

        var local = await ResolveLocalPathAsync(file.Path, ct);
        if (local is not null)
        {
            // Disk I/O kept off the async context: it resumes on a thread
            // holding the UI SynchronizationContext.
            return await Task.Run(() => DiscProbe.IdentifyLocal(local), ct);
        }

        if (streamUrl is not null)
        {
            return await Task.Run(() => DiscProbe.IdentifyStreamed(streamUrl), ct);
        }

        // With no mount and no stream the image cannot be probed, so it falls back to video.
        return MediaSourceKind.Video;
    }

    /// <summary>
    /// Maps a cloud path to where it lives on disk, through the mount
    /// registry. The longest source-prefix wins, so a mount of
    /// <c>/Folk Music/Dance</c> beats one of <c>/Folk Music</c> for
    /// <c>/Folk Music/Dance/x.mp3</c>.
    /// </summary>
    internal async Task<string?> ResolveLocalPathAsync(string cloudPath, CancellationToken ct)
    {
        List<MountPoint> mounts;
        try
        {
            mounts = await _grpc.GetMountPointsAsync(ct);
        }
        catch
        {
            return null;
        }

        // Longest source first, so the most specific mount is tried before its parents.
        foreach (var mount in mounts.Where(m => m.IsMounted && !string.IsNullOrEmpty(m.MountPath))
                                    .OrderByDescending(m => (m.SourcePath ?? "").Length))
        {
            var source = Normalize(mount.SourcePath);
            var path = Normalize(cloudPath);
            if (!path.StartsWith(source, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // With a root mount the whole path is the relative part, since cutting one character
            // would drop its leading slash.
            var relative = source == "/" ? path : path[source.Length..];
            // Must break on a segment boundary — "/Folk" is not within "/Folks".
            if (relative.Length > 0 && relative[0] != '/')
            {
                continue;
            }

            // Example: mount path "D:\Music\", source "/Folk Music", cloud path "/Folk
            // Music/Dance/x.mp3" gives "D:\Music\Dance\x.mp3".
            var local = mount.MountPath.TrimEnd('\\', '/') + relative.Replace('/', '\\');
            // A mount that covers the path but does not hold the file falls through to the next,
            // shorter source.
            if (File.Exists(local) || Directory.Exists(local))
            {
                return local;
            }
        }

        return null;
    }

    /// <summary>
    /// The reverse of <see cref="ResolveLocalPathAsync"/>: a local path,
    /// converted to its cloud counterpart through the mounts. Null when no
    /// mount covers it. The longest mount path wins.
    /// </summary>
    internal async Task<string?> ResolveCloudPathAsync(string localPath, CancellationToken ct)
    {
        List<MountPoint> mounts;
        try
        {
            mounts = await _grpc.GetMountPointsAsync(ct);
        }
        catch
        {
            return null;
        }

        var local = localPath.Replace('\\', '/').TrimEnd('/');
        foreach (var mount in mounts.Where(m => m.IsMounted && !string.IsNullOrEmpty(m.MountPath))
                                    .OrderByDescending(m => m.MountPath.Length))
        {
            var mountPath = mount.MountPath.Replace('\\', '/').TrimEnd('/');
            if (mountPath.Length == 0 ||
                !local.StartsWith(mountPath, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Example: local "D:/Music/Dance/x.mp3", mount "D:/Music" and source "/Folk Music"
            // give "/Folk Music/Dance/x.mp3".
            var relative = local[mountPath.Length..];
            // A boundary, not a prefix — "/Folk" is not within "/Folks".
            if (relative.Length > 0 && relative[0] != '/')
            {
                continue;
            }

            var source = Normalize(mount.SourcePath);
            // "/" is the root — joining straight on would have written "//x".
            if (source == "/")
            {
                return relative.Length == 0 ? "/" : relative;
            }
            // An empty remainder means the mount folder itself, which maps to the source path.
            return relative.Length == 0 ? source : source + relative;
        }

        return null;
    }

    /// <summary>
    /// Null when the SACD image can be played; otherwise the error to show:
    /// the image could not be read, or every area is compressed and no DST
    /// decoder is available.
    /// </summary>
    private static string? DescribeSacd(string path)
    {
        SacdImage image;
        try
        {
            // Any value starting with "http" is read with range requests; a server without range
            // support counts as an unreadable image.
            image = path.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? SacdImage.Open(HttpRangeStream.TryOpen(path) ?? throw new IOException("no range support"))
                : SacdImage.Open(path);
        }
        catch
        {
            return Loc.T("Media_ErrorSacdUnreadable");
        }

        using (image)
        {
            // The image is playable when at least one area is uncompressed, or when a DST decoder
            // is present for the compressed areas.
            return image.Areas.Any(a => !a.IsCompressed) || DstDecoder.IsAvailable
                ? null
                : Loc.T("Media_ErrorSacdCompressed");
        }
    }

    private static string Normalize(string? path) =>
        "/" + (path ?? "").Replace('\\', '/').Trim('/');

    /// <summary>
    /// A stream URL for a backend download template.
    /// </summary>
    public string ResolveStreamUrl(string template) => ResolveUrl(template);

    /// <summary>
    /// The subtitle files beside a video that match its name under the
    /// current automatic-loading rule. Empty when automatic subtitle loading
    /// is off (<see cref="SubtitleAutoLoad.Off"/>).
    /// </summary>
    public async Task<IReadOnlyList<SiblingSubtitle>> FindSiblingSubtitlesAsync(
        string videoPath, bool local = false, CancellationToken ct = default)
    {
        var found = new List<SiblingSubtitle>();
        var videoName = System.IO.Path.GetFileNameWithoutExtension(videoPath);
        if (videoName.Length == 0)
        {
            return found;
        }

        var rule = PlayerPreferences.SubtitleAutoLoad;
        if (rule == SubtitleAutoLoad.Off)
        {
            return found;
        }

        if (local)
        {
            // A local video's folder is listed straight from disk.
            return FindLocalSiblingSubtitles(videoPath, videoName, rule);
        }

        var directory = GetParentPath(videoPath);
        if (directory is null)
        {
            return found;
        }

        try
        {
            await foreach (var entry in _grpc.GetSubFilesAsync(directory, ct))
            {
                // Each matching subtitle costs a separate URL request; a subtitle without a
                // template is skipped quietly.
                if (entry.IsDirectory || !SiblingSubtitles.Matches(videoName, entry.Name, rule))
                {
                    continue;
                }

                var info = await _grpc.GetDownloadUrlInfoAsync(entry.Path, ct);
                if (info is { UrlPathTemplate.Length: > 0 })
                {
                    found.Add(new SiblingSubtitle(
                        ResolveStreamUrl(info.UrlPathTemplate),
                        SiblingSubtitles.Describe(videoName, entry.Name),
                        SiblingSubtitles.IsSameName(videoName, entry.Name),
                        SiblingSubtitles.LanguageOf(videoName, entry.Name),
                        entry.Path));
                }
            }
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }

        return found;
    }

    private static IReadOnlyList<SiblingSubtitle> FindLocalSiblingSubtitles(
        string videoPath, string videoName, SubtitleAutoLoad rule)
    {
        var found = new List<SiblingSubtitle>();
        var directory = Path.GetDirectoryName(videoPath);
        if (string.IsNullOrEmpty(directory))
        {
            return found;
        }

        try
        {
            foreach (var path in Directory.EnumerateFiles(directory))
            {
                var name = Path.GetFileName(path);
                if (SiblingSubtitles.Matches(videoName, name, rule))
                {
                    found.Add(new SiblingSubtitle(
                        path,
                        SiblingSubtitles.Describe(videoName, name),
                        SiblingSubtitles.IsSameName(videoName, name),
                        SiblingSubtitles.LanguageOf(videoName, name),
                        path));
                }
            }
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }

        return found;
    }

    /// <summary>
    /// The folder's own artwork, by convention — see <see cref="SiblingArtwork"/>.
    /// Null when the folder holds none, and for a file with no parent folder.
    /// </summary>
    /// <param name="local">
    /// True when <paramref name="audioPath"/> is a local path: the folder is then
    /// listed straight from disk rather than through the backend.
    /// </param>
    public async Task<string?> FindSiblingArtworkAsync(
        string? audioPath, bool local = false, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(audioPath))
        {
            return null;
        }

        if (local)
        {
            var directory = Path.GetDirectoryName(audioPath);
            if (string.IsNullOrEmpty(directory))
            {
                return null;
            }
            try
            {
                var bestName = SiblingArtwork.Best(
                    Directory.EnumerateFiles(directory).Select(Path.GetFileName!),
                    Path.GetFileName(audioPath));
                return bestName is null ? null : Path.Combine(directory, bestName);
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                return null;
            }
        }

        var folder = GetParentPath(audioPath);
        if (folder is null)
        {
            return null;
        }

        try
        {
            // Names are compared exactly here, case included, unlike the playlist lookup.
            var pathsByName = new Dictionary<string, string>();
            await foreach (var entry in _grpc.GetSubFilesAsync(folder, ct))
            {
                if (!entry.IsDirectory)
                {
                    pathsByName[entry.Name] = entry.Path;
                }
            }

            // For a path with no slash, LastIndexOf returns -1, so the whole path is used as the
            // name.
            var audioName = audioPath[(audioPath.LastIndexOf('/') + 1)..];
            var best = SiblingArtwork.Best(pathsByName.Keys, audioName);
            if (best is null)
            {
                return null;
            }

            var info = await _grpc.GetDownloadUrlInfoAsync(pathsByName[best], ct);
            return info is { UrlPathTemplate.Length: > 0 }
                ? ResolveUrl(info.UrlPathTemplate) : null;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            return null;
        }
    }

    /// <summary>
    /// Null at the root already — <c>/file.jpg</c> has no folder above it.
    /// </summary>
    private static string? GetParentPath(string path)
    {
        var slash = path.LastIndexOf('/');
        // Example: "/a/b.mkv" gives "/a", while "/b.mkv" and "b.mkv" give null.
        return slash > 0 ? path[..slash] : null;
    }

    /// <summary>
    /// Fills the <c>{SCHEME}</c> and <c>{HOST}</c> placeholders of a backend
    /// template with the local backend's plain-HTTP address; a template that is
    /// only a path is made absolute against that address.
    /// </summary>
    private string ResolveUrl(string template)
    {
        // Always plain HTTP on the loopback address, at the backend's current port.
        var host = $"127.0.0.1:{_backend.EffectiveHttpPort}";
        var url = template.Replace("{SCHEME}", "http").Replace("{HOST}", host);
        return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
               url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? url
            : "http://" + host + url;
    }

    /// <summary>
    /// Unescapes <c>%2F</c> in the path part of the URL, so the player sees the
    /// folder separators; the query string is left as it was.
    /// </summary>
    private static string WithBrowsableFolders(string url)
    {
        var query = url.IndexOf('?');
        var path = query < 0 ? url : url[..query];
        var qs = query < 0 ? "" : url[query..];
        // Example: "/f/a%2Fb.cue?t=1" becomes "/f/a/b.cue?t=1".
        path = path.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase);
        return path + qs;
    }
}
