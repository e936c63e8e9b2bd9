/*
 * Loads an extra subtitle into the player, either from a local file through the system file picker
 * or from the cloud through the app's folder dialog. Both paths run the file through
 * AssSubtitleRepair.PrepareAsync and add it to the engine, with a language worked out from the
 * video and subtitle names. They then record it in SideloadedSubtitles under the video's cloud
 * path, where the last flag is true only for cloud picks. The cloud path first turns the picked
 * path into a stream URL, and afterwards renumbers tracks and rebuilds the subtitle list.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Subtitles;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using WinRT.Interop;

namespace FenleNo.Media;

public sealed partial class PlayerWindow
{
    public async Task PickSubtitleFileAsync()
    {
        FileOpenPicker picker = new();
        // In a desktop WinUI app the picker must be tied to the window handle before it is shown,
        // or it cannot open.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));

        foreach (string extension in new[] { ".srt", ".ass", ".ssa", ".vtt", ".sub", ".sup" })
        {
            picker.FileTypeFilter.Add(extension);
        }

        Windows.Storage.StorageFile? file = await picker.PickSingleFileAsync();
        // A null file means the user cancelled, so nothing is added.
        if (file is null)
        {
            return;
        }

        string video = Path.GetFileNameWithoutExtension(_source?.CloudPath ?? "");
        // The engine is read before the await, so the subtitle goes to the engine that was current
        // when the pick finished.
        PlayerEngine engine = _engine;
        string prepared = await AssSubtitleRepair.PrepareAsync(file.Path);
        engine.AddSubtitleFile(prepared, file.Name,
            SiblingSubtitles.LanguageOf(video, file.Name));
        SideloadedSubtitles.Remember(_source?.CloudPath ?? "", file.Name, file.Path, false);
        SideloadedSubtitles.NoteShowing(_source?.CloudPath ?? "", file.Name);
        NoteSubtitleChosen();
        NoteUserPickedSubtitle();
    }

    /// <summary>Lets the user pick a subtitle file from the cloud, starting in the video's own folder.</summary>
    public async Task PickSubtitleFromCloudAsync()
    {
        MediaSource? source = _source;

        string folder = "/";
        // Only a slash-rooted cloud path with no scheme picks the start folder, so "/Movies/a.mkv"
        // gives "/Movies"; media-client sources and URLs start at "/".
        if (source is { IsMediaClient: false, CloudPath: { Length: > 0 } media }
            && media.StartsWith('/') && !media.Contains("://"))
        {
            // On Windows GetDirectoryName returns backslashes, so "/Movies/a.mkv" gives "\Movies",
            // which is turned back into "/Movies".
            folder = Path.GetDirectoryName(media)?.Replace('\\', '/') ?? "/";
        }

        FolderPickerDialog picker = new(Content.XamlRoot, Loc.T("Media_SubtitleAddFromCloud"),
            string.IsNullOrEmpty(folder) ? "/" : folder, FolderPickerMode.Cloud,
            false, null, false, false, false, null,
            SubtitleFileExtensions);
        await picker.ShowAsync();
        if (picker.Result is not { Length: > 0 } path)
        {
            return;
        }

        DownloadUrlInfo info = await App.Services.GetRequiredService<GrpcClientService>()
            .GetDownloadUrlInfoAsync(path);
        // Without a URL template there is nothing to stream, so the pick is dropped without a
        // message.
        if (info is null || string.IsNullOrEmpty(info.UrlPathTemplate))
        {
            return;
        }

        string url = App.Services.GetRequiredService<MediaSourceResolver>()
            .ResolveStreamUrl(info.UrlPathTemplate);
        // The dialog's file name is used first, with the path's last segment as the fallback.
        string name = picker.ResultFileName ?? Path.GetFileName(path);

        string video = Path.GetFileNameWithoutExtension(source?.CloudPath ?? "");

        PlayerEngine engine = _engine;
        string prepared = await AssSubtitleRepair.PrepareAsync(url);
        engine.AddSubtitleFile(prepared, name, SiblingSubtitles.LanguageOf(video, name));
        SideloadedSubtitles.Remember(source?.CloudPath ?? "", name, path, true);
        SideloadedSubtitles.NoteShowing(source?.CloudPath ?? "", name);
        NoteSubtitleChosen();
        NoteUserPickedSubtitle();

        // The menu may already be open; renumber the tracks before the list is rebuilt.
        _engine.RefreshTracks();
        BuildSubtitleList();
        RefreshToolBadges();
    }
}
