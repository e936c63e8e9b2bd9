using System;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using WinRT;

namespace FenleNo.Media;

/// <summary>
/// Tracks of a CUE album (one <c>.cue</c> over a single audio file): the seek bar, track
/// stepping, the playlist and the title follow the chapter playing right now.
/// </summary>
public sealed partial class PlayerWindow
{
    /// <summary>
    /// Within a cue album, the seek bar spans the current track: position and
    /// length shrink to the chapter's own bounds, and the offset is the
    /// chapter's start. Everywhere else the file-wide position and duration.
    /// </summary>
    private (double At, double Length, double Offset) TransportWindow()
    {
        // Outside a cue album the offset is zero, so callers can add it to a scrubber value and
        // get the file-wide position unchanged.
        if (!CueAlbumActive)
            return (_engine.Position, _engine.Duration, 0);
        // Both differences are clamped at zero, so a position reported just before the chapter
        // start never shows a negative time.
        var (_, chapterStart, chapterEnd) = CurrentCueTrack();
        return (Math.Max(0, _engine.Position - chapterStart), Math.Max(0, chapterEnd - chapterStart), chapterStart);
    }

    /// <summary>
    /// Steps <paramref name="delta"/> tracks inside a cue album and lands just
    /// past the target track's start. A step back first restarts the current
    /// track unless it is within its first three seconds. A step before the
    /// first track lands on the first one; a step past the last returns false.
    /// Returns false outside a cue album, where plain seeking applies.
    /// </summary>
    private bool TryStepCueTrack(int delta)
    {
        if (!CueAlbumActive)
            return false;

        var chapters = _engine.Chapters;
        var (current, currentStart, _) = CurrentCueTrack();
        // Three seconds in, "previous" means "restart this track"; earlier than that it really
        // moves back a track.
        if (delta < 0 && _engine.Position - currentStart > 3)
        {
            _engine.SeekTo(currentStart); // Restart this track first.
            return true;
        }

        // A large negative delta is clamped to the first track, but an overshoot past the end is
        // refused so the caller can fall back to its own handling.
        var target = current + delta;
        if (target < 0)
            target = 0;
        if (target >= chapters.Count)
            return false;

        // The 0.05 s nudge lands inside the target chapter, so the current-track lookup resolves
        // to it and not to the chapter ending at the same instant.
        _engine.SeekTo(chapters[target].Start + 0.05);
        SyncScrubber();
        // Seeking alone does not update the title, playlist or lyrics; this call does, once the
        // index really changed.
        RefreshCueTrackIfChanged();
        return true;
    }

    /// <summary>
    /// In a cue album, refreshes the track's metadata, the subtitle line, the
    /// playlist and the lyrics once the position has moved into another chapter.
    /// Outside it, forgets the shown track.
    /// </summary>
    private void RefreshCueTrackIfChanged()
    {
        if (!CueAlbumActive)
        {
            // Resetting to -1 makes the first refresh inside a later cue album always count as a
            // change.
            _shownCueTrack = -1;
            return;
        }

        var index = CurrentCueTrack().Index;
        if (index == _shownCueTrack)
            return;

        // Record the index before the refreshes, since they read the current track and may call
        // back here.
        _shownCueTrack = index;
        UpdateAudioMetadata();
        RefreshSubtitleLine();
        BuildPlaylist();
        RefreshLyricsSong();
    }

    /// <summary>
    /// A cue album's playlist entries are its chapters, titled by their own
    /// CUE rows or else by their start time, with the current one marked.
    /// Clicking one seeks just past the chapter's start.
    /// </summary>
    private void BuildCueTrackList()
    {
        var (current, _, _) = CurrentCueTrack();
        for (var i = 0; i < _engine.Chapters.Count; i++)
        {
            var chapter = _engine.Chapters[i];
            // Captured per item so each click seeks to its own chapter, 0.05 s past the start for
            // the same reason as track stepping.
            var target = chapter.Start + 0.05;
            var label = string.IsNullOrEmpty(chapter.Title)
                ? $"{i + 1}. {PlayerEngine.FormatTime(chapter.Start)}"
                : $"{i + 1}. {chapter.Title}";
            PlaylistItems.Children.Add(MenuItem(label, () =>
            {
                _engine.SeekTo(target);
                SyncScrubber();
                RefreshCueTrackIfChanged();
            }, i == current));
        }
    }

    /// <summary>
    /// The current track's own title in a cue album; null otherwise (and for an
    /// untitled chapter).
    /// </summary>
    private string? CueTrackTitle()
    {
        if (!CueAlbumActive)
            return null;

        // An empty chapter title gives null, so callers fall back to the file's own metadata.
        var title = _engine.Chapters[CurrentCueTrack().Index].Title;
        return !string.IsNullOrEmpty(title) ? title : null;
    }

    /// <summary>
    /// The current track's one-based number and the album's track count.
    /// </summary>
    private (int Index, int Total) CueTrackCounter()
        => (CurrentCueTrack().Index + 1, _engine.Chapters.Count);
}
