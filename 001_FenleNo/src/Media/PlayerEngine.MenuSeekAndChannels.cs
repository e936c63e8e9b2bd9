using System;
using System.IO.MemoryMappedFiles;
using CommunityToolkit.Mvvm.ComponentModel;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Native;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppLifecycle;

namespace FenleNo.Media;

public sealed partial class PlayerEngine : ObservableObject, IDisposable
{
    /// <summary>
    /// Blank, whitespace and "und" all become null, so callers test one case for no language.
    /// </summary>
    internal static string? NullIfUndetermined(string? language) =>
        string.IsNullOrWhiteSpace(language) || language == "und" ? null : language;

    private static readonly TimeSpan AudioRecoveryDelay = TimeSpan.FromSeconds(2);

    private static readonly TimeSpan AudioRecoveryRetryDelay = TimeSpan.FromSeconds(5);

    private static readonly TimeSpan RenderPassWatchPeriod = TimeSpan.FromSeconds(2);

    // The channel-count listening window: a few seconds into playback, during which
    // each audio channel's level is sampled to learn which channels carry sound (music) and
    // which are silent, resolving "matrix-encoded" PCM down to its real channel count.
    private static readonly TimeSpan ChannelListenWindow = TimeSpan.FromSeconds(5);

    // Once a menu seek has finished, replay the last seek that was held back while it ran.
    partial void OnIsSeekingChanged(bool value)
    {
        // Only a transition to false ends a menu seek; a seek starting, or ending when no menu
        // seek was flagged, leaves any held target alone.
        if (value || !_menuSeekInFlight)
            return;

        // Clear the flag before replaying, since SeekMenuFeature may start a new menu seek that
        // sets it again.
        _menuSeekInFlight = false;
        if (_pendingMenuSeek is not double target)
            return;

        // Null the held target first so the replay runs once and a seek it holds back can be
        // stored fresh.
        _pendingMenuSeek = null;
        SeekMenuFeature(target);
    }

    // What one channel carried during the listening window. Three outcomes, because
    // "the metering lavfi is not loaded" and "the channel holds nothing" must not be the same
    // answer, or a track the filter can't hear would be scaled to zero channels and the file
    // would go silent on a receiver that plays it fine.
    private enum ChannelContent { Sound, Silence, NotSound }
}
