namespace FenleNo.Core.Media.Live;

/// <summary>
/// One film's worth of shared knowledge: a domain brief rebuilt as captions accumulate
/// and a window of recent source-to-target consistency pairs. A discontinuity clears the
/// window of remembered pairs.
/// </summary>
public sealed class FilmContext
{
    // First build once this much source has accumulated (roughly ten minutes of speech),
    // or once this many lines have arrived. Each rebuild regrows the next threshold, and a
    // run has at most MaxBriefs builds; later builds deliberately sample the whole span so
    // far rather than only the newest text.
    private const int BriefMinCharacters = 2000;
    /// <summary>
    /// A rebuild is due at six times the previous trigger: a first build at 2000 characters comes
    /// again at 12000, then at 72000.
    /// </summary>
    private const int BriefMinLines = 60;
    private const int BriefRegrow = 6;
    private const int MaxBriefs = 3;
    // What one build examines at most: the opening alone misses the bulk of a run whose
    // domain takes time to surface.
    private const int BriefSampleMax = 40000;
    // Recent pairs a translation sees as context.
    private const int RecentPairs = 12;

    private readonly object _gate = new();
    private readonly List<string> _lines = new();
    private readonly List<(string Source, string Target)> _recent = new();

    private string? _brief;
    private int _characters;
    private int _charactersAtLastBrief;
    private int _linesAtLastBrief;
    private int _briefsBuilt;

    /// <summary>The brief currently in force (null until one is set).</summary>
    public string? Brief
    {
        get { lock (_gate) return _brief; }
        set { lock (_gate) _brief = value; }
    }

    /// <summary>
    /// Records the captions produced as the pipeline learns a run's domain. Once the very
    /// first build is due (or a rebuild after regrowth), returns the material it should be
    /// built from; null until then.
    /// </summary>
    public string? Collect(IReadOnlyList<string> texts)
    {
        lock (_gate)
        {
            foreach (string t in texts)
            {
                // Each caption becomes one line because the sample is newline-joined. Blank
                // captions are not recorded.
                string line = t.Replace('\n', ' ').Trim();
                if (line.Length == 0)
                    continue;
                _lines.Add(line);
                // The extra one counts the newline each line gains when the sample is joined, so
                // the total tracks the joined length.
                _characters += line.Length + 1;
            }

            // Captions are still recorded after the last build; only the return value is
            // suppressed.
            if (_briefsBuilt >= MaxBriefs)
                return null;
            int dueCharacters = _briefsBuilt == 0 ? BriefMinCharacters : _charactersAtLastBrief * BriefRegrow;
            int dueLines = _briefsBuilt == 0 ? BriefMinLines : _linesAtLastBrief * BriefRegrow;
            // Either threshold is enough on its own, so many short lines can trigger a build
            // before the character count does.
            if (_characters < dueCharacters && _lines.Count < dueLines)
                return null;

            _briefsBuilt++;
            _charactersAtLastBrief = _characters;
            _linesAtLastBrief = _lines.Count;
            return SampleAcross();
        }
    }

    /// <summary>
    /// At most BriefSampleMax characters, taken at an even stride across everything
    /// observed so far rather than the first lines alone.
    /// </summary>
    private string SampleAcross()
    {
        if (_characters <= BriefSampleMax)
            return string.Join('\n', _lines);
        // Once over the cap the stride is at least two: 100000 characters gives step 3, which
        // keeps every third line.
        int step = Math.Max(2, (int)Math.Ceiling(_characters / (double)BriefSampleMax));
        return string.Join('\n', _lines.Where((_, i) => i % step == 0));
    }

    /// <summary>
    /// Records one translation so later ones stay consistent with it. Deduplicates on the
    /// source text.
    /// </summary>
    public void Remember(IReadOnlyList<string> sources, IReadOnlyList<string> targets)
    {
        lock (_gate)
        {
            // Pairs are matched by index, and extra entries in the longer list are ignored.
            for (int i = 0; i < sources.Count && i < targets.Count; i++)
            {
                string source = sources[i].Replace('\n', ' ').Trim();
                string target = targets[i].Replace('\n', ' ').Trim();
                // A target identical to its source is skipped.
                if (source.Length == 0 || target.Length == 0 || source == target)
                    continue;
                // The first target seen for a source is kept and later ones are dropped.
                if (_recent.Any(r => r.Source == source))
                    continue;
                _recent.Add((source, target));
            }
            // Trimming after the whole batch removes the oldest pairs, so only the newest 12
            // remain.
            if (_recent.Count > RecentPairs)
                _recent.RemoveRange(0, _recent.Count - RecentPairs);
        }
    }

    /// <summary>The remembered pairs, oldest first.</summary>
    public IReadOnlyList<(string Source, string Target)> Recent()
    {
        // The list is copied so callers can enumerate it without holding the lock.
        lock (_gate)
            return _recent.ToList();
    }

    /// <summary>
    /// The stream stopped offering a single film's captions, so the remembered pairs are
    /// dropped.
    /// </summary>
    public void Discontinuity()
    {
        lock (_gate)
            _recent.Clear();
    }
}
