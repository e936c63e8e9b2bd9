using FenleNo.Core.Media;

namespace FenleNo.Core.ProgressSync;

/// <summary>
/// Carries the cloud subtitle files sideloaded into a video, and the one showing, between
/// <see cref="SideloadedSubtitles"/> and the synced progress item, so another device opens the
/// video with the same files. Local files are not carried: their paths mean nothing elsewhere.
/// </summary>
public static class SideloadedSubtitlesSync
{
    private static bool _installed;

    /// <summary>Every change of a video's sideloaded set is written to its progress item.</summary>
    public static void Install()
    {
        if (_installed) return;
        _installed = true;
        SideloadedSubtitles.Changed += Push;
    }

    private static void Push(string video)
    {
        var cloud = SideloadedSubtitles.For(video).Where(e => e.IsCloud).ToList();
        var showing = SideloadedSubtitles.Showing(video) is { } name
            ? cloud.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase))?.Path
            : null;
        ProgressStore.SetSubtitleFiles(video, cloud.Select(e => e.Path).ToList(), showing);
    }

    /// <summary>Adds the synced files of <paramref name="video"/> that this device has not
    /// sideloaded yet, and takes over the synced selection.</summary>
    public static void MergeSynced(string video)
    {
        var (files, showing) = ProgressStore.SubtitleFiles(video);
        if (files.Count == 0) return;
        foreach (var file in files) SideloadedSubtitles.Remember(video, Path.GetFileName(file), file, isCloud: true);
        if (showing != null) SideloadedSubtitles.NoteShowing(video, Path.GetFileName(showing));
    }
}
