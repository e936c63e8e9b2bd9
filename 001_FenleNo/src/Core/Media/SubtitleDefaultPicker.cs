namespace FenleNo.Core.Media;

/// <summary>
/// Resolving a <see cref="DefaultSubtitleChoice"/> against a track list. Pure,
/// so the selection rules are testable without a player.
/// Null return means turn subtitles off.
/// </summary>
public static class SubtitleDefaultPicker
{
    /// <summary>
    /// Returns an index into tracks. The delegates may be called more than once per track.
    /// </summary>
    public static int? Pick<T>(
        IReadOnlyList<T> tracks,
        DefaultSubtitleChoice choice,
        Func<T, bool> isExternal,
        Func<T, bool> isDefault,
        Func<T, string?> language,
        Func<T, string?> title)
    {
        // An empty list turns subtitles off whatever the mode.
        if (tracks.Count == 0 || choice.Key == DefaultSubtitleChoice.None.Key)
        {
            return null;
        }
        // With at least one track this never returns null, since every track is either external or
        // embedded.
        if (choice.Key == DefaultSubtitleChoice.FirstTrack.Key)
        {
            // · Sidecars first, then a flagged embedded default, then the first
            //   embedded track.
            return IndexOf(tracks, isExternal)
                ?? IndexOf(tracks, t => !isExternal(t) && isDefault(t))
                ?? IndexOf(tracks, t => !isExternal(t));
        }
        if (choice.Key == DefaultSubtitleChoice.DefaultFlag.Key)
        {
            // There is no fallback: if no track is flagged, subtitles stay off.
            return IndexOf(tracks, isDefault);
        }
        var wanted = choice.Key == DefaultSubtitleChoice.UiLanguage.Key
                     ? SubtitleLanguageTag.UiLanguage
                     : choice.LanguageCode;
        if (string.IsNullOrEmpty(wanted))
        {
            return null;
        }
        // · Match by normalized BCP 47 tag, sidecars first at each stage — a
        //   sidecar in the language beats an embedded edition, and a track whose
        //   tag is garbage matches nothing instead of throwing.
        var order = Enumerable.Range(0, tracks.Count)
                              .OrderByDescending(i => isExternal(tracks[i])).ToList();
        // OrderByDescending is stable, so [embedded 0, sidecar 1, embedded 2, sidecar 3] is tried
        // as 1, 3, 0, 2.
        foreach (var i in order)
        {
            if (SubtitleLanguageTag.Matches(language(tracks[i]), wanted))
            {
                return i;
            }
        }
        // · Last resort: the title names the language the tags could not.
        foreach (var i in order)
        {
            // This runs only after every tag has failed, so a tagged embedded track beats a
            // sidecar whose title names the language.
            if (SubtitleLanguageTag.TitleNames(wanted, title(tracks[i])))
            {
                return i;
            }
        }
        return null;
    }

    private static int? IndexOf<T>(IReadOnlyList<T> tracks, Func<T, bool> match)
    {
        for (var i = 0; i < tracks.Count; i++)
        {
            if (match(tracks[i]))
            {
                return i;
            }
        }
        return null;
    }
}
