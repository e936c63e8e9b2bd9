using System;
using Windows.Media.Playback;

namespace FenleNo.Media;

/// <summary>
/// Plays a media item's theme song behind its detail page. One theme plays at a time, app-wide:
/// the detail page starts it, and leaving the page or opening the player stops it.
/// </summary>
public sealed class MediaThemeAudioPlayer
{
    public static MediaThemeAudioPlayer Instance { get; } = new();

    private MediaPlayer? _player;
    private string? _songId;

    private MediaThemeAudioPlayer() { }

    /// <summary>Plays the song at <paramref name="url"/>, looping; the song already playing carries on.</summary>
    public void Play(string songId, string url)
    {
        if (_player != null && _songId == songId) return;
        Stop();
        _songId = songId;
        _player = new MediaPlayer
        {
            Source = Windows.Media.Core.MediaSource.CreateFromUri(new Uri(url)),
            IsLoopingEnabled = true,
        };
        _player.Play();
    }

    public void Stop()
    {
        var player = _player;
        _player = null;
        _songId = null;
        if (player == null) return;
        player.Pause();
        player.Dispose();
    }
}
