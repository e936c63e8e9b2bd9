using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Documents;
using Microsoft.UI.Xaml;

namespace FenleNo.Media;

/// <summary>
/// Detects media content and opens it — images in their own viewer, PDFs, text and books in their
/// readers, anything else in the mpv player window.
/// </summary>
public sealed class MediaLauncher
{
    private readonly MediaSourceResolver _resolver;
    private readonly GrpcClientService _grpc;
    private readonly SettingsStore _settings;
    private readonly ThemeService _theme;
    private readonly LiveTranslationSettings _liveSettings;

    /// <summary>Raised when the player window closes, carrying the file last opened in it.</summary>
    public event System.EventHandler<FileItem>? PlayerClosed;

    private ImageViewerWindow? _viewer;
    private PlayerWindow? _player;
    private PdfReaderWindow? _pdfReader;
    private TextReaderWindow? _textReader;
    private BookReaderWindow? _bookReader;
    private FileItem? _playerOpenedOn;

    /// <summary>Ceiling on the sibling files queued from a local folder.</summary>
    private const int SiblingLimit = 500;

    public MediaLauncher(
        MediaSourceResolver resolver,
        GrpcClientService grpc,
        SettingsStore settings,
        ThemeService theme,
        LiveTranslationSettings liveSettings)
    {
        _resolver = resolver;
        _grpc = grpc;
        _settings = settings;
        _theme = theme;
        _liveSettings = liveSettings;
    }

    /// <summary>
    /// Text, book and PDF count alongside media; disc images pass whatever kind their extension
    /// gives.
    /// </summary>
    public static bool CanOpen(FileItem file)
        => !file.IsDirectory
            && (file.Kind is FileKind.Video or FileKind.Audio or FileKind.Image or FileKind.Pdf
            || file.Kind is FileKind.Text or FileKind.Book
            || IsDiscImage(file));

    /// <summary>Disc images and Blu-ray folders are played by mpv, whatever their extension's
    /// classification.</summary>
    private static bool IsDiscImage(FileItem file)
        => file.Extension is "iso" or "img" or "nrg" or "mdf"
           || Core.Media.Bluray.BlurayFolder.RootOf(file.Path) != null;

    /// <summary>Returns an error message to show the user, or null on success.</summary>
    public async Task<string?> OpenAsync(FileItem file, System.Collections.Generic.IReadOnlyList<FileItem> siblings)
    {
        if (file.IsDirectory)
        {
            return Loc.T("Media_ErrorNotPlayable");
        }

        if (file.Kind == FileKind.Image)
        {
            OpenViewer(file, siblings);
            return null;
        }

        if (file.Kind == FileKind.Pdf)
        {
            OpenPdfReader(file);
            return null;
        }

        if (file.Kind == FileKind.Text)
        {
            OpenTextReader(file);
            return null;
        }

        if (file.Kind == FileKind.Book)
        {
            OpenBookReader(file);
            return null;
        }

        // Reached only by kinds with no reader, so this rejects anything other than video, audio
        // or a disc image.
        if (!CanOpen(file))
        {
            return Loc.T("Media_ErrorNotPlayable");
        }

        // The player is never created when mpv is not available.
        if (!MpvCapabilities.IsAvailable)
        {
            return Loc.T("Media_ErrorMpvMissing");
        }

        return await OpenPlayerAsync(file, siblings);
    }

    /// <summary>
    /// Opens a file already on this machine, with the files of the same kind in its folder as siblings.
    /// </summary>
    public async Task<string?> OpenLocalAsync(string path)
    {
        if (!File.Exists(path))
        {
            return string.Format(Loc.T("Media_ErrorFileMissing"), path);
        }

        var file = LocalItem(path);
        if (!CanOpen(file))
        {
            return Loc.T("Media_ErrorNotPlayable");
        }

        return await OpenAsync(file, LocalSiblings(file));
    }

    private static FileItem LocalItem(string path)
    {
        // Path gets forward slashes while LocalPath keeps the OS path exactly as given.
        var item = new FileItem { Name = Path.GetFileName(path), Path = path.Replace('\\', '/'), LocalPath = path };
        try
        {
            var info = new FileInfo(path);
            item.Size = info.Length;
            // Size and time are filled in only when FileInfo succeeds; otherwise they keep their
            // defaults.
            item.ModifiedTime = info.LastWriteTime;
        }
        catch
        {
            // Unreadable metadata — the file still plays.
        }

        return item;
    }

    private static System.Collections.Generic.IReadOnlyList<FileItem> LocalSiblings(FileItem file)
    {
        // A disc image would otherwise queue every media file in its folder behind it. Keep it standalone.
        if (IsDiscImage(file))
        {
            return new[] { file };
        }

        var folder = Path.GetDirectoryName(file.LocalPath);
        if (string.IsNullOrEmpty(folder))
        {
            return new[] { file };
        }

        try
        {
            // Same kind only, ordered by name without regard to case, capped at SiblingLimit
            // (500). The opened file is included, since it shares its own kind and folder.
            return Directory.EnumerateFiles(folder)
                .Where(path => FileItem.ClassifyExtension(Path.GetExtension(path)) == file.Kind)
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .Take(SiblingLimit)
                .Select(LocalItem)
                .ToList();
        }
        catch
        {
            // Unreadable folder — single-file queue.
            return new[] { file };
        }
    }

    private void OpenViewer(FileItem file, System.Collections.Generic.IReadOnlyList<FileItem> siblings)
    {
        // A single viewer is reused: later opens reactivate it and swap in the new file and
        // siblings.
        if (_viewer == null)
        {
            _viewer = new ImageViewerWindow(_grpc, _settings);
            // Clearing the field on Closed lets the next open build a new window instead of using
            // a closed one.
            _viewer.Closed += (_, _) => _viewer = null;
            _viewer.Activate();
        }
        else
        {
            _viewer.Activate();
        }

        _viewer.Open(file, siblings);
    }

    private void OpenPdfReader(FileItem file)
    {
        if (_pdfReader == null)
        {
            _pdfReader = new PdfReaderWindow(_resolver, _settings);
            _pdfReader.Closed += (_, _) => _pdfReader = null;
        }

        _pdfReader.Activate();
        _pdfReader.Open(file);
    }

    private void OpenBookReader(FileItem file)
    {
        if (_bookReader == null)
        {
            _bookReader = new BookReaderWindow(_resolver, _settings, _theme);
            _bookReader.Closed += (_, _) => _bookReader = null;
        }

        _bookReader.Activate();
        _bookReader.Open(file);
    }

    private void OpenTextReader(FileItem file)
    {
        if (_textReader == null)
        {
            _textReader = new TextReaderWindow(_resolver, _settings, _theme);
            _textReader.Closed += (_, _) => _textReader = null;
        }

        _textReader.Activate();
        _textReader.Open(file);
    }

    /// <summary>Opens a machine-local text file in the reader.</summary>
    public void OpenLocalText(string localPath)
    {
        if (_textReader == null)
        {
            _textReader = new TextReaderWindow(_resolver, _settings, _theme);
            _textReader.Closed += (_, _) => _textReader = null;
        }

        _textReader.Activate();
        _textReader.OpenResolved(localPath);
    }

    /// <summary>
    /// Plays already-resolved sources. With more than one source, they play as a queue starting at
    /// <paramref name="startIndex"/>.
    /// </summary>
    public string? OpenResolved(System.Collections.Generic.IReadOnlyList<MediaSource> sources, int startIndex = 0)
    {
        if (sources.Count == 0)
        {
            return Loc.T("Media_ErrorNotPlayable");
        }

        if (!MpvCapabilities.IsAvailable)
        {
            return Loc.T("Media_ErrorMpvMissing");
        }

        var player = EnsurePlayer();
        try
        {
            // A single source plays on its own; startIndex is used only for a queue.
            if (sources.Count > 1)
            {
                player.StartResolvedQueue(sources, startIndex);
            }
            else
            {
                player.StartResolved(sources[0]);
            }

            return null;
        }
        catch (System.Exception ex)
        {
            App.LogException(ex);
            return ex.Message;
        }
    }

    private PlayerWindow EnsurePlayer()
    {
        // Theme music must not play under media the user opens in the player.
        MediaThemeAudioPlayer.Instance.Stop();
        if (_player == null)
        {
            _player = new PlayerWindow(_resolver, _grpc, _liveSettings);
            // The handler is wired only once per window, and it reports the file last opened with
            // OpenPlayerAsync, clearing that before raising the event so the report fires once.
            _player.Closed += (_, _) =>
            {
                _player = null;
                var opened = _playerOpenedOn;
                _playerOpenedOn = null;
                if (opened != null)
                {
                    PlayerClosed?.Invoke(this, opened);
                }
            };
        }

        _player.Activate();
        return _player;
    }

    private async Task<string?> OpenPlayerAsync(FileItem file, System.Collections.Generic.IReadOnlyList<FileItem> siblings)
    {
        var player = EnsurePlayer();
        // Set after EnsurePlayer, so a close raised from here reports this file; OpenResolved
        // never sets it, so resolved-only sessions raise no PlayerClosed.
        _playerOpenedOn = file;
        try
        {
            await player.OpenAsync(file, siblings);
            return null;
        }
        catch (System.Exception ex)
        {
            App.LogException(ex);
            return ex.Message;
        }
    }

    /// <summary>Closes any open media windows and stops theme music.</summary>
    public void CloseAll()
    {
        MediaThemeAudioPlayer.Instance.Stop();
        _viewer?.Close();
        _player?.Close();
        _pdfReader?.Close();
        _textReader?.Close();
        _bookReader?.Close();
        // The fields are cleared here as well, so no closed window stays referenced even if its
        // Closed handler has not yet run.
        _viewer = null;
        _player = null;
        _pdfReader = null;
        _textReader = null;
        _bookReader = null;
    }
}
