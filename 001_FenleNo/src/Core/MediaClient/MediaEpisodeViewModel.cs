using System.Globalization;
using FenleNo.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// One row in a series' season episode list: the episode's still, name, overview preview,
/// runtime/rating meta line, a played/progress marker, and the command that plays it.
/// </summary>
public sealed class MediaEpisodeViewModel
{
    public required BaseItemDto Episode { get; init; }

    /// <summary>The episode's item id.</summary>
    public string Id => Episode.Id;

    public string Title { get; private init; } = "";
    /// <summary>"45 min · ★ 8.1" style meta line (duration first, rating second), computed
    /// once up front.</summary>
    public string MetaLine { get; private init; } = "";
    /// <summary>
    /// False when the episode has neither a runtime nor a rating.
    /// </summary>
    public bool HasMetaLine => MetaLine.Length > 0;

    /// <summary>The episode's own <c>Overview</c> text.</summary>
    public string Overview { get; private init; } = "";

    /// <summary>True when the episode has an overview to preview.</summary>
    public bool HasOverview => Overview.Length > 0;

    public string? ImageUrl { get; private init; }

    public bool IsPlayed => Episode.UserData?.Played == true;

    /// <summary>
    /// Only a positive fraction counts; see From for how it is derived.
    /// </summary>
    public bool HasProgress => ProgressFraction > 0;
    public double ProgressFraction { get; private init; }

    /// <summary>True on the episode that is currently being shown.</summary>
    public bool IsCurrent { get; init; }

    public System.Windows.Input.ICommand? PlayCommand { get; init; }
    /// <summary>
    /// The localized format gets the title as its {0}, for example "E3 · Pilot".
    /// </summary>
    public string PlayLabel => string.Format(Loc.T("Media_DetailPlayEpisode"), Title);

    /// <summary>A screen-reader name for the whole card, composed from its title, meta
    /// line and state.</summary>
    public string AutomationName
    {
        get
        {
            var parts = new List<string> { Title };
            if (MetaLine.Length > 0) parts.Add(MetaLine);
            if (IsCurrent) parts.Add(Loc.T("Media_A11yCurrentEpisode"));
            // Played takes precedence, so a watched episode never also reports partial progress.
            if (IsPlayed) parts.Add(Loc.T("Media_A11yWatched"));
            else if (HasProgress)
                parts.Add(string.Format(Loc.T("Media_A11yProgress"), (int)Math.Round(ProgressFraction * 100)));
            return string.Join(", ", parts);
        }
    }

    public static MediaEpisodeViewModel From(
        BaseItemDto episode, EmbyJellyfinClient? client, bool isCurrent = false,
        System.Windows.Input.ICommand? playCommand = null)
    {
        var parts = new List<string>();
        if (episode.RuntimeText is { } r) parts.Add(r);
        // Uses the current culture, so 8.14 reads as "★ 8.1", or "★ 8,1" where the decimal
        // separator is a comma.
        if (episode.CommunityRating is { } rating) parts.Add(string.Format(CultureInfo.CurrentCulture, "★ {0:0.0}", rating));

        var progress = 0.0;
        // Both values must be positive, which also keeps the division below from dividing by zero.
        if (episode.ResumePositionMs is { } position and > 0
            && episode.RunTimeTicks is { } runTicks and > 0)
        {
            // RunTimeTicks are 100 ns units, so dividing by 10,000 gives milliseconds. For
            // example, 27,000,000,000 ticks is 2,700,000 ms (45 min), and a resume point of
            // 900,000 ms gives 0.33. A position past the end clamps to 1.
            progress = Math.Clamp(position / (runTicks / 10_000d), 0, 1);
        }

        // The title is "E3 · Pilot" when both parts exist and otherwise the name alone. A null
        // name gives "E3", or just "E" with no index, while an empty name yields an empty title.
        return new MediaEpisodeViewModel
        {
            Episode = episode,
            Title = episode.IndexNumber is { } n && episode.Name is { Length: > 0 } name
                ? $"E{n} · {name}"
                : episode.Name ?? ("E" + episode.IndexNumber),
            MetaLine = string.Join(" · ", parts),
            Overview = episode.Overview ?? "",
            ImageUrl = client?.ImageUrl(episode.Id, "Primary", episode.PrimaryImageTag, 480),
            PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(episode.Id),
            ProgressFraction = progress,
            IsCurrent = isCurrent,
            PlayCommand = playCommand,
        };
    }

    /// <summary>
    /// From always sets this, so the transparent default only applies to instances built some other
    /// way.
    /// </summary>
    public Brush PlaceholderBrush { get; private init; } = new SolidColorBrush(Colors.Transparent);
}
