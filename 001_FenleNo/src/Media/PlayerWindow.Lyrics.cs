using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using WinRT;

namespace FenleNo.Media;

/// <summary>
/// Lyrics of the audio player: lyric files beside the song, or lyrics in its tags,
/// shown as a panel beside the cover art or as a single line.
/// </summary>
public sealed partial class PlayerWindow
{
    private void SetupLyrics()
    {
        // Line spacing scales with the font size; change both together.
        LyricsRepeater.Layout = new StackLayout { Spacing = LyricsLineSpacing(_lyricsFontSize) };
        // Seeked can fire off the UI thread, so the handler is marshalled through the dispatcher.
        _engine.Seeked += target => DispatcherQueue.TryEnqueue(() => OnLyricsSeeked(target));
        // handledEventsToo is true: the scroller marks wheel and press events handled itself, and
        // browsing must still begin.
        LyricsScroller.AddHandler(UIElement.PointerWheelChangedEvent, new PointerEventHandler((_, _) => BeginLyricsBrowsing()), true);
        LyricsScroller.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler(LyricsScroller_PointerPressed), true);
        LyricsLeadDots.EffectiveViewportChanged += LyricsItem_EffectiveViewportChanged;
        AudioStack.SizeChanged += (_, _) => LayoutHost();
        CoverArt.ImageOpened += (_, _) => RefreshLyricsBackdrop();
    }

    private void LyricsItem_EffectiveViewportChanged(FrameworkElement sender, EffectiveViewportChangedEventArgs args)
    {
        // Room left above and below lets the fade skip the edge where the list can scroll no
        // further.
        var above = LyricsScroller.VerticalOffset;
        var below = LyricsScroller.ExtentHeight - LyricsScroller.ViewportHeight - above;
        sender.Opacity = LyricsFade.For(args.EffectiveViewport, sender.ActualHeight, above, below);
    }

    private void ResetLyricsSession()
    {
        _lyricsFolders.Clear();
        _lyricsDocs.Clear();
        _lyricsCueSheets.Clear();
        _lyricsSong = null;
    }

    private void StopLyrics()
    {
        // Bumping the generation makes any lyrics load still in flight drop its result.
        _lyricsGeneration++;
        _lyricsClockTimer?.Stop();
        _lyricsClockTimer = null;
        _lyricsBrowseTimer?.Stop();
        _lyricsBrowseTimer = null;
        StopLyricsBreathing();
    }

    private void RefreshLyricsSong(bool engineLoaded = false)
    {
        if (_closed)
            return;

        if (engineLoaded)
            _lyricsLoadedPath = _source?.CloudPath;

        var song = CurrentLyricsSong();
        var previous = _lyricsSong;
        // Same key: only the song record and layout visibility are updated, with no reload and no
        // flicker.
        if (song is not null && previous is not null && song.Key == previous.Key)
        {
            _lyricsSong = song;
            var audio = _source?.IsAudioOnly ?? false;
            AudioLayout.Visibility = audio && !LyricsShowing ? Visibility.Visible : Visibility.Collapsed;
            return;
        }

        if (song is null && previous is null)
        {
            // Nothing to play, but lyrics or a held layout are still up: clear them.
            if (_lyricsDoc is not null || _lyricsHoldLayout)
            {
                ApplyLyrics(null, LyricsScope.File, null);
                return;
            }

            if (LyricsPanel.Visibility == Visibility.Visible
                || LyricsButton.Visibility == Visibility.Visible
                || LyricLine.Visibility == Visibility.Visible)
                RefreshLyricsMode();
            return;
        }

        _lyricsSong = song;
        // Every new song starts a new generation; awaits in LoadLyricsAsync compare against it.
        var generation = ++_lyricsGeneration;

        // Another track of the same audio file keeps the file's own lyrics
        // while the track's lyrics are looked up.
        var keep = song is { Pending: false }
            && previous is not null
            && _lyricsDoc is not null
            && _lyricsScope == LyricsScope.File
            && previous.File == song.File
            && previous.FileBase == song.FileBase;
        if (!keep)
        {
            // While lyrics are on screen the empty layout is held, so the panel does not collapse
            // and reopen between songs.
            var hold = song is not null && (LyricsShowing || LyricLine.Visibility == Visibility.Visible);
            ApplyLyrics(null, LyricsScope.File, null, hold);
        }

        // A pending song is only marked; the engine load calls back here with engineLoaded set,
        // and its tracks are resolved then.
        if (song is { Pending: false })
            _ = LoadLyricsAsync(song, generation);
    }

    /// <summary>
    /// The song whose lyrics belong on screen: the playing file, one track of a
    /// multi-track disc image, or the current track of a cue album. A song whose
    /// tracks are not known until the engine has loaded is pending. Null when no
    /// audio file is playing.
    /// </summary>
    private LyricsSong? CurrentLyricsSong()
    {
        var source = _source;
        // Video, media-client streams and disc playback get no lyrics.
        if (source is null || !source.IsAudioOnly || source.IsMediaClient || source.IsDisc)
            return null;

        var location = LyricsFolderOf(source);
        if (location is null)
            return null;

        var (folder, local, audioName) = location.Value;
        var path = source.CloudPath;

        if (source.Kind == MediaSourceKind.SacdIso)
        {
            var count = _engine.Playlist.Count;
            var position = _engine.PlaylistPosition;
            // Multi-track image: each position is its own song, keyed "path#position", with
            // file-scope lyrics disallowed.
            if (count > 1 && position >= 0)
            {
                var title = _engine.Playlist[position].Title;
                return new LyricsSong($"{path}#{position}", path, folder, local, audioName,
                    string.IsNullOrWhiteSpace(title) ? null : new LyricsSidecar.Track(title, position + 1),
                    false, 0, 0, false, false);
            }

            if (count == 0 && !EngineHasLoaded(path))
                return new LyricsSong("pending:" + path, path, folder, local, audioName, null, false, 0, 0, true, true);

            // A single-track image with a known count is treated as a whole file.
            return new LyricsSong(path, path, folder, local, audioName, null, true, 0, 0, false, false);
        }

        if (MediaSourceResolver.IsCueSheet(audioName))
        {
            var sheet = CueSheetFor(source);
            if (CueAlbumActive)
            {
                var (index, start, _) = CurrentCueTrack();
                var tracks = sheet?.Tracks;
                // CUE rows are used only when their count matches the engine's chapters; otherwise
                // indices could point at the wrong track.
                var track = tracks is not null && tracks.Count == _engine.Chapters.Count ? tracks[index] : null;
                var chapterTitle = _engine.Chapters[index].Title;
                // The engine's chapter title wins over the CUE row's.
                var title = !string.IsNullOrEmpty(chapterTitle) ? chapterTitle : track?.Title;

                string audio;
                if (track is not null && !string.IsNullOrEmpty(track.FileName))
                {
                    audio = CueFileName(track.FileName);
                }
                else
                {
                    var first = sheet?.FileNames.FirstOrDefault();
                    audio = !string.IsNullOrEmpty(first) ? CueFileName(first) : audioName;
                }

                // The start of the first track on the same audio file: tracks that
                // share a file share its file-level lyrics.
                var fileBase = 0.0;
                if (track is not null && tracks is not null)
                {
                    for (var i = 0; i < tracks.Count; i++)
                    {
                        if (string.Equals(tracks[i].FileName, track.FileName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: tracks 3 to 5 in "b.flac" give fileBase = chapter 3's
                            // start; the first track always gives 0.
                            fileBase = i == 0 ? 0 : _engine.Chapters[i].Start;
                            break;
                        }
                    }
                }

                // File is "path|audio", so two tracks count as the same file only when they share
                // both the sheet and the FILE entry.
                return new LyricsSong($"{path}#{index}", path + "|" + audio, folder, local, audio,
                    string.IsNullOrWhiteSpace(title) ? null : new LyricsSidecar.Track(title, track?.Number ?? index + 1),
                    true, start, fileBase, false, true);
            }

            if (!EngineHasLoaded(path))
                return new LyricsSong("pending:" + path, path, folder, local, audioName, null, false, 0, 0, true, true);

            var firstFile = sheet?.FileNames.FirstOrDefault();
            var name = !string.IsNullOrEmpty(firstFile) ? CueFileName(firstFile) : audioName;
            return new LyricsSong(path, path + "|" + name, folder, local, name, null, true, 0, 0, false, true);
        }

        // Any other audio file: the whole file is one song, with file scope and tags allowed.
        return new LyricsSong(path, path, folder, local, audioName, null, true, 0, 0, false, true);
    }

    private bool EngineHasLoaded(string file) => _engine.IsAlive && _lyricsLoadedPath == file;

    /// <summary>
    /// The folder of the playing file, whether it is local, and the file's name;
    /// null for a path without a folder or a file name.
    /// </summary>
    private static (string Folder, bool Local, string AudioName)? LyricsFolderOf(MediaSource source)
    {
        var path = source.CloudPath;
        if (string.IsNullOrEmpty(path))
            return null;

        if (IsWindowsPath(path))
        {
            // A root such as "C:\" has no directory name and yields null.
            var directory = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(directory))
                return null;
            return (directory, true, Path.GetFileName(path));
        }

        var slash = path.LastIndexOf('/');
        // A trailing slash means no file name; "/song.flac" gives the folder "/".
        if (slash < 0 || slash == path.Length - 1)
            return null;

        return (slash == 0 ? "/" : path[..slash], false, path[(slash + 1)..]);
    }

    private static bool IsWindowsPath(string path)
        => (path.Length >= 3 && char.IsAsciiLetter(path[0]) && path[1] == ':' && path[2] is '/' or '\\')
            || path.StartsWith(@"\\", StringComparison.Ordinal);

    /// <summary>The file name of a CUE <c>FILE</c> entry, without any folder.</summary>
    private static string CueFileName(string fileLine)
    {
        var slash = fileLine.LastIndexOfAny(new[] { '/', '\\' });
        return slash < 0 ? fileLine : fileLine[(slash + 1)..];
    }

    /// <summary>
    /// The CUE sheet of an album: the one the source carries, else for a local album
    /// the file read from disk once per session (up to 1 MiB). Null when there is none,
    /// it cannot be read, or the album is not local.
    /// </summary>
    private CueSheet? CueSheetFor(MediaSource source)
    {
        if (source.Sheet is { } embedded)
            return embedded;

        if (!IsWindowsPath(source.CloudPath))
            return null;

        if (_lyricsCueSheets.TryGetValue(source.CloudPath, out var cached))
            return cached;

        CueSheet? sheet = null;
        try
        {
            var info = new FileInfo(source.CloudPath);
            // Sheets over 1 MiB are skipped and cached as null, like unreadable ones.
            if (info.Exists && info.Length <= 1024 * 1024)
            {
                var raw = File.ReadAllBytes(info.FullName);
                var text = TextDecoding.Decode(raw, TextPreferences.DefaultEncoding)?.Text;
                if (text is not null)
                    sheet = CueSheet.Parse(text);
            }
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[lyrics] {source.CloudPath} could not be read: {ex.Message}");
        }

        // Failures are cached too, so a broken sheet is read only once per session.
        _lyricsCueSheets[source.CloudPath] = sheet;
        return sheet;
    }

    private async Task LoadLyricsAsync(LyricsSong song, int generation)
    {
        try
        {
            var found = await LyricsFolderAsync(song.Folder, song.Local).ConfigureAwait(true);
            // Each await may see a newer song; a stale result must not overwrite what is shown.
            if (generation != _lyricsGeneration || _closed)
                return;

            var match = LyricsSidecar.Find(song.AudioName, found.Keys, song.Track);
            if (match is { Scope: LyricsScope.File } && !song.AllowFileScope)
                // One track of a larger file: the file's own lyrics are not this
                // track's — use the track's own file, else none.
                match = null;
            LyricsDocument? doc = null;
            var docScope = LyricsScope.File;
            string? docLocation = null;
            if (match is not null && found.TryGetValue(match.FileName, out var sidecar))
            {
                doc = await LyricsDocumentAsync(sidecar, song.Local).ConfigureAwait(true);
                if (generation != _lyricsGeneration || _closed)
                    return;
                // A parsed but empty document counts as no document, so tag lyrics can still fill
                // in.
                if (doc is not null && !doc.IsEmpty)
                {
                    docScope = match.Scope;
                    docLocation = sidecar;
                }
                else
                {
                    doc = null;
                }
            }

            // No lyric file, or only an unsynced one: the audio file may carry
            // lyrics in its tags. A cue sheet has no tags of its own.
            if ((doc is null || !doc.Synced)
                && song.Tags
                && !MediaSourceResolver.IsCueSheet(song.AudioName))
            {
                var (embedded, embeddedLocation) = await EmbeddedLyricsAsync(song).ConfigureAwait(true);
                if (generation != _lyricsGeneration || _closed)
                    return;
                // Tag lyrics replace a sidecar only when there is no sidecar or the tags are
                // synced.
                if (embedded is not null && (doc is null || embedded.Synced))
                {
                    doc = embedded;
                    docScope = LyricsScope.File;
                    docLocation = embeddedLocation;
                }
            }

            if (doc is null)
            {
                ApplyLyrics(null, LyricsScope.File, null);
                return;
            }

            // The same document is already shown: keep the list and only move the
            // highlight.
            if (_lyricsDoc is not null && docLocation == _lyricsDocLocation)
            {
                _lyricsScope = docScope;
                _lyricsHoldLayout = false;
                UpdateLyricsActive(true, true);
                return;
            }

            ApplyLyrics(doc, docScope, docLocation);
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[lyrics] {song.Key}: {ex.Message}");
            // Only the current generation clears the view; a stale failure leaves it alone.
            if (generation == _lyricsGeneration && !_closed)
                ApplyLyrics(null, LyricsScope.File, null);
        }
    }

    private Task<Dictionary<string, string>> LyricsFolderAsync(string folder, bool local)
    {
        // Local and cloud folders are cached apart.
        var key = (local ? "local:" : "cloud:") + folder;
        // Faulted or cancelled listings are not reused, so a failed folder listing is retried.
        if (_lyricsFolders.TryGetValue(key, out var cached)
            && !cached.IsFaulted && !cached.IsCanceled)
            return cached;

        // Keyed by lyric file name, holding the file's location.
        var task = local ? Task.Run(() => ListLocalLyrics(folder)) : ListCloudLyricsAsync(folder);
        // The task itself is cached, so concurrent lookups of one folder share a single listing.
        _lyricsFolders[key] = task;
        return task;
    }

    private static Dictionary<string, string> ListLocalLyrics(string folder)
    {
        var names = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var path in Directory.EnumerateFiles(folder))
        {
            var name = Path.GetFileName(path);
            if (LyricsSidecar.IsLyricsFile(name))
                names[name] = path;
        }

        return names;
    }

    private async Task<Dictionary<string, string>> ListCloudLyricsAsync(string folder)
    {
        // Keyed by sibling name, holding the cloud path.
        var found = new Dictionary<string, string>(StringComparer.Ordinal);
        await foreach (var item in _grpc.GetSubFilesAsync(folder))
        {
            if (!item.IsDirectory && LyricsSidecar.IsLyricsFile(item.Name))
                found[item.Name] = item.Path;
        }

        return found;
    }

    private async Task<LyricsDocument?> LyricsDocumentAsync(string location, bool local)
    {
        if (_lyricsDocs.TryGetValue(location, out var cached))
            return cached;

        byte[]? bytes = local
            ? await ReadLocalLyricsAsync(location)
            : await DownloadLyricsAsync(location);
        if (bytes is null)
            return null;

        var preferred = TextPreferences.DefaultEncoding;
        var doc = await Task.Run(() => LyricsParser.Parse(bytes, preferred));
        // Null parse results are cached too, so an unparsable file is not downloaded again.
        RememberLyrics(location, doc);
        return doc;
    }

    private void RememberLyrics(string key, LyricsDocument? doc)
    {
        // When full, the cache is emptied wholesale rather than evicting single entries.
        if (_lyricsDocs.Count >= LyricsDocCacheSize)
            _lyricsDocs.Clear();
        _lyricsDocs[key] = doc;
    }

    /// <summary>
    /// Lyrics in the tags of the song's audio file (<see cref="EmbeddedLyrics"/>), read
    /// over a ranged reader. The document is cached under a key of its own; a failed
    /// read is not cached, so a later visit tries again.
    /// </summary>
    private async Task<(LyricsDocument? Document, string Key)> EmbeddedLyricsAsync(LyricsSong song)
    {
        var path = LyricsAudioPath(song);
        var key = (song.Local ? "tags:local:" : "tags:cloud:") + path;
        if (_lyricsDocs.TryGetValue(key, out var cached))
            return (cached, key);

        try
        {
            string? url = null;
            if (!song.Local)
            {
                var info = await _grpc.GetDownloadUrlInfoAsync(path);
                if (info is null || string.IsNullOrEmpty(info.UrlPathTemplate))
                    return (null, key);
                url = _resolver.ResolveStreamUrl(info.UrlPathTemplate);
            }

            // The parse runs off the UI thread.
            var preferred = TextPreferences.DefaultEncoding;
            // Disposing the reader inside the lambda closes it on the worker thread, after Failed
            // has been read.
            var (doc, failed) = await Task.Run(() =>
            {
                using RangedReader reader = url is not null
                    ? new HttpRangedReader(LyricsHttp, url)
                    : new FileRangedReader(path);
                return (EmbeddedLyrics.Find(reader, preferred)?.Document, reader.Failed);
            });
            // A transfer failure may be transient: it says nothing about the file,
            // and the next visit must get to try again.
            if (!failed)
                RememberLyrics(key, doc);
            return (doc, key);
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[lyrics] tags of {path}: {ex.Message}");
            return (null, key);
        }
    }

    /// <summary>The audio file's own path, whichever world the song is browsed in.</summary>
    private static string LyricsAudioPath(LyricsSong song)
        => song.Local ? Path.Combine(song.Folder, song.AudioName)
            // Cloud folders are server paths; the root already ends with "/".
            : song.Folder.EndsWith('/') ? song.Folder + song.AudioName
            : song.Folder + "/" + song.AudioName;

    private static async Task<byte[]?> ReadLocalLyricsAsync(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Length > 1024 * 1024)
            return null;

        return await File.ReadAllBytesAsync(path);
    }

    private async Task<byte[]?> DownloadLyricsAsync(string cloudPath)
    {
        var info = await _grpc.GetDownloadUrlInfoAsync(cloudPath);
        if (info is null || string.IsNullOrEmpty(info.UrlPathTemplate))
            return null;

        using var response = await LyricsHttp.GetAsync(
            _resolver.ResolveStreamUrl(info.UrlPathTemplate),
            HttpCompletionOption.ResponseHeadersRead);
        if (!response.IsSuccessStatusCode)
            return null;
        // ContentLength is null for chunked responses — those are read up to the
        // limit all the same.
        if (response.Content.Headers.ContentLength > 1024 * 1024)
            return null;

        await using var stream = await response.Content.ReadAsStreamAsync();
        using var buffer = new MemoryStream();
        var chunk = new byte[64 * 1024];
        int read;
        while ((read = await stream.ReadAsync(chunk)) > 0)
        {
            // Stop as soon as the running total would pass 1 MiB, without buffering the rest.
            if (buffer.Length + read > 1024 * 1024)
                return null;
            buffer.Write(chunk, 0, read);
        }

        return buffer.ToArray();
    }

    private void ApplyLyrics(LyricsDocument? doc, LyricsScope scope, string? location, bool hold = false)
    {
        _lyricsDoc = doc;
        _lyricsScope = scope;
        _lyricsDocLocation = doc is null ? null : location;
        // Holding only makes sense while there is nothing to show.
        _lyricsHoldLayout = doc is null && hold;
        _lyricsActive = LyricsActive.None;
        _lyricsGapProgress = 0;
        // The anchor and stopwatch timestamp let the highlight extrapolate the position between
        // engine updates.
        _lyricsAnchor = _engine.Position;
        _lyricsAnchorAt = System.Diagnostics.Stopwatch.GetTimestamp();
        EndLyricsBrowsing(false);
        RebuildLyricsList();
        RefreshLyricsMode();
    }

    private bool LyricsAvailable => _source?.IsAudioOnly == true && (_lyricsDoc is not null || _lyricsHoldLayout);
    /// <summary>
    /// Wide means at least the split width and landscape; otherwise the narrow toggle applies.
    /// </summary>
    private bool LyricsWide => RootGrid.ActualWidth >= LyricsSplitMinWidth && RootGrid.ActualWidth > RootGrid.ActualHeight;
    // The remembered view only exists in the wide player; a narrow window
    // keeps its toggle for the session.
    private bool LyricsViewWanted => LyricsWide ? FenleNo.Core.Services.PlayerPreferences.ShowLyrics : _narrowLyricsOn;
    private bool LyricsShowing => LyricsAvailable && LyricsViewWanted;

    internal void Lyrics_Click(object sender, RoutedEventArgs e) => ToggleLyrics();

    internal void LyricLine_Click(object sender, RoutedEventArgs e) => ToggleLyrics();

    private void ToggleLyrics()
    {
        if (!LyricsAvailable)
            return;

        // Only the wide view's choice is saved as a preference.
        if (LyricsWide)
            FenleNo.Core.Services.PlayerPreferences.ShowLyrics = !FenleNo.Core.Services.PlayerPreferences.ShowLyrics;
        else
            _narrowLyricsOn = !_narrowLyricsOn;
        RefreshLyricsMode();
        ShowOsd(Loc.T(LyricsViewWanted ? "Media_LyricsOn" : "Media_LyricsOff"));
    }
}
