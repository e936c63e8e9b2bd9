namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// The state of a Blu-ray menu: what is shown, whether a popup menu is
/// available, whether a still is active, and the current playlist and title.
/// </summary>
public sealed record BlurayMenuState(
    bool MenuVisible,
    bool PopupAvailable,
    bool StillActive,
    bool OverlayVisible,
    uint Playlist,
    uint Title);

/// <summary>
/// One piece of footage for a menu: the URL a <c>bdmenu://</c> open resolves
/// to, where it starts, and how to put it on screen.
/// </summary>
public sealed record BlurayMenuSegment(string Url, TimeSpan Position, bool Replace, bool Feature);

/// <summary>The playlist and streams chosen for the feature.</summary>
public sealed record BlurayFeatureStart(
    uint Playlist, TimeSpan Position, int AudioStream, int SubtitleStream, bool SubtitlesVisible, bool Mini = false);
