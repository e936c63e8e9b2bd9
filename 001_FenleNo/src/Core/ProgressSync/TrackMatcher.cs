namespace FenleNo.Core.ProgressSync;

/// <summary>Decides which of a list of tracks is the same as a reference track.</summary>
/// <remarks>
/// Players number their tracks in different ways, so an index is never matched against an index.
/// An external track is matched by its file name before anything else.
/// </remarks>
public static class TrackMatcher
{
    /// <summary>Language spellings mapped to their two-letter tag.</summary>
    private static readonly Dictionary<string, string> Languages = BuildLanguages();

    /// <summary>Codec spellings mapped to one shared name.</summary>
    private static readonly Dictionary<string, string> Codecs = BuildCodecs();

    /// <summary>The track that is the reference's, or null.</summary>
    /// <remarks>Across systems identity comes from content, not position.</remarks>
    public static int? Match(TrackRef reference, IReadOnlyList<TrackRef> tracks)
    {
        // A reference with a file never falls through to pid, language or codec; no file-name
        // match means no match.
        if (reference.File is { } file)
        {
            // Two external tracks can share one codec, so only the file settles it.
            for (var i = 0; i < tracks.Count; i++)
                if (tracks[i].File is { } f && string.Equals(f, file, StringComparison.OrdinalIgnoreCase))
                    return i;
            return null;
        }

        // An external track at the same pid as the one needed is not the one it means.
        if (reference.Pid is { } pid)
            for (var i = 0; i < tracks.Count; i++)
                if (!tracks[i].IsExternal && tracks[i].Pid == pid)
                    return i;

        // Null, blank and undetermined tags all canonicalise to "", so two unknown languages
        // compare equal in the n check below.
        var lang = CanonicalLanguage(reference.Lang);

        // The same n together with the same language is taken before the codec.
        if (reference.N is { } n)
            for (var i = 0; i < tracks.Count; i++)
            {
                var track = tracks[i];
                // External tracks are skipped because their n is not numbered in the same sequence
                // as the internal ones.
                if (!track.IsExternal && track.N == n && CanonicalLanguage(track.Lang) == lang)
                    return i;
            }

        // The title decides between two tracks of one language that share a codec.
        var title = NormTitle(reference.Title);
        // An empty title would match every untitled track of the language, so it is not used as
        // evidence.
        if (title.Length > 0)
        {
            var named = Best(reference, tracks, t => CanonicalLanguage(t.Lang) == lang && NormTitle(t.Title) == title);
            if (named is not null)
                return named;
        }

        // Past this point only language selects, and an empty language would let any unlabelled
        // track through.
        if (lang.Length == 0)
            return null;

        // Codec narrows the language but is not required, since players spell codecs differently.
        var codec = CanonicalCodec(reference.Codec);
        if (codec.Length > 0)
        {
            var byCodec = Best(reference, tracks, t => CanonicalLanguage(t.Lang) == lang && CanonicalCodec(t.Codec) == codec);
            if (byCodec is not null)
                return byCodec;
        }

        // Reached when the codec is empty or no track of the language shares it; the tie-break key
        // still prefers internal tracks and a closer n.
        return Best(reference, tracks, t => CanonicalLanguage(t.Lang) == lang);
    }

    /// <summary>Best of the tracks the filter keeps, or null.</summary>
    private static int? Best(TrackRef reference, IReadOnlyList<TrackRef> tracks, Func<TrackRef, bool> filter)
    {
        int? best = null;
        // Null until the first track passes the filter, so an empty or fully filtered list returns
        // null.
        long[]? bestKey = null;
        for (var i = 0; i < tracks.Count; i++)
        {
            var track = tracks[i];
            if (!filter(track)) continue;

            // Internal tracks first, then a matching forced flag and channel count, then the closest n;
            // the index breaks ties.
            var key = new[]
            {
                track.IsExternal ? 1L : 0L,
                track.Forced == reference.Forced ? 0L : 1L,
                reference.Ch is { } rc && track.Ch != rc ? 1L : 0L,
                reference.N is { } rn && !track.IsExternal && track.N is { } tn
                    ? Math.Abs((long)tn - rn)
                    : 1L << 30,
                i,
            };
            // The index is the last key element, so two keys are never equal and the earliest
            // track wins among otherwise equal ones.
            if (bestKey is null || CompareKeys(key, bestKey) < 0)
            {
                bestKey = key;
                best = i;
            }
        }
        return best;
    }

    /// <summary>Lexicographic comparison of two equal-length keys.</summary>
    private static int CompareKeys(long[] a, long[] b)
    {
        // Both keys are built by Best with five elements, so the lengths always agree.
        for (var i = 0; i < a.Length; i++)
            if (a[i] != b[i]) return a[i].CompareTo(b[i]);
        return 0;
    }

    /// <summary>Lower-cased with the edges trimmed, which is all a title can agree on.</summary>
    private static string NormTitle(string? s) => s?.Trim().ToLowerInvariant() ?? "";

    /// <summary>The two-letter tag for a language, or the input lower-cased when it is not one of the known spellings.</summary>
    public static string CanonicalLanguage(string? tag)
    {
        if (tag is null) return "";
        var t = tag.Trim().ToLowerInvariant();

        // A region subtag ("en-US") says nothing about content.
        var dash = t.IndexOfAny(new[] { '-', '_' });
        // "pt_BR" becomes "pt" and "en-US" becomes "en" before the table lookup.
        if (dash >= 0) t = t[..dash];

        // Unknown tags pass through lower-cased, so "xx" still matches "XX" but not a three-letter
        // form of the same language.
        return Languages.TryGetValue(t, out var iso) ? iso : t;
    }

    /// <summary>The shared name for a codec, or the input lower-cased when it is not one of the known ones.</summary>
    public static string CanonicalCodec(string? name)
    {
        if (name is null) return "";
        var c = name.Trim().ToLowerInvariant();

        // Every PCM variant counts as one family.
        if (c.StartsWith("pcm", StringComparison.Ordinal)) return "pcm";

        // Unknown codecs pass through lower-cased, so two players that agree on a name outside the
        // table still match.
        return Codecs.TryGetValue(c, out var shared) ? shared : c;
    }

    /// <summary>The two-letter tag for every spelling the players use of each language.</summary>
    private static Dictionary<string, string> BuildLanguages()
    {
        // Keys are looked up only after lower-casing, so every spelling here must be lower case.
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        void Add(string to, params string[] from)
        {
            foreach (var f in from)
                map[f] = to;
        }

        // Undetermined maps to nothing at all, so it never counts as a language.
        Add("", "und", "mul", "zxx", "mis", "unk", "unknown");
        // Later Add calls overwrite earlier ones for a repeated spelling, so each spelling must
        // appear only once across the table.
        Add("zh", "chi", "zho", "cmn");
        Add("en", "eng");
        Add("ja", "jpn");
        Add("ko", "kor");
        Add("fr", "fre", "fra");
        Add("de", "ger", "deu");
        Add("es", "spa");
        Add("it", "ita");
        Add("pt", "por");
        Add("ru", "rus");
        Add("ar", "ara");
        Add("hi", "hin");
        Add("th", "tha");
        Add("vi", "vie");
        Add("id", "ind", "in");
        Add("ms", "may", "msa");
        Add("nl", "dut", "nld");
        Add("sv", "swe");
        Add("no", "nor", "nob", "nno", "nb", "nn");
        Add("da", "dan");
        Add("fi", "fin");
        Add("pl", "pol");
        Add("cs", "cze", "ces");
        Add("sk", "slo", "slk");
        Add("hu", "hun");
        Add("el", "gre", "ell");
        Add("tr", "tur");
        Add("he", "heb", "iw");
        Add("yi", "ji");
        Add("jv", "jw");
        Add("uk", "ukr");
        Add("ro", "rum", "ron");
        Add("bg", "bul");
        Add("hr", "hrv");
        Add("sr", "srp");
        Add("sl", "slv");
        Add("et", "est");
        Add("lv", "lav");
        Add("lt", "lit");
        Add("fa", "per", "fas");
        Add("ur", "urd");
        Add("bn", "ben");
        Add("ta", "tam");
        Add("te", "tel");
        Add("tl", "tgl");
        Add("ca", "cat");
        Add("eu", "baq", "eus");
        Add("gl", "glg");
        Add("is", "ice", "isl");
        Add("cy", "wel", "cym");
        Add("ga", "gle");
        Add("sq", "alb", "sqi");
        Add("mk", "mac", "mkd");
        Add("hy", "arm", "hye");
        Add("ka", "geo", "kat");
        Add("mn", "mon");
        Add("km", "khm");
        Add("lo", "lao");
        Add("my", "bur", "mya");
        Add("ne", "nep");
        Add("si", "sin");
        Add("ml", "mal");
        Add("kn", "kan");
        Add("mr", "mar");
        Add("gu", "guj");
        Add("pa", "pan");
        Add("af", "afr");
        Add("sw", "swa");
        Add("la", "lat");
        Add("eo", "epo");

        return map;
    }

    /// <summary>The one name each codec has, plus every spelling the players use for it.</summary>
    private static Dictionary<string, string> BuildCodecs()
    {
        // Keys must be lower case and trimmed, matching what CanonicalCodec produces before the
        // lookup.
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        void Add(string to, params string[] from)
        {
            foreach (var f in from)
                map[f] = to;
        }

        Add("aac", "aac", "mp4a", "audio/mp4a-latm", "audio/aac", "he-aac", "aac_latm");
        Add("ac3", "ac3", "ac-3", "audio/ac3", "a_ac3");
        Add("eac3", "eac3", "e-ac3", "e-ac-3", "ec-3", "ec3", "eac3-joc", "audio/eac3", "audio/eac3-joc", "a_eac3");
        Add("truehd", "truehd", "true-hd", "mlp", "audio/true-hd", "a_truehd");
        Add("dts", "dts", "dca", "dts-hd", "dtshd", "dts-hd ma", "dts-hd hr", "dtsx", "dts:x",
            "audio/vnd.dts", "audio/vnd.dts.hd", "audio/vnd.dts.uhd", "a_dts");
        Add("flac", "flac", "audio/flac", "a_flac");
        Add("opus", "opus", "audio/opus", "a_opus");
        Add("vorbis", "vorbis", "audio/vorbis", "a_vorbis");
        Add("mp3", "mp3", "mp3float", "audio/mpeg", "mpga", "a_mpeg/l3");
        // Bare "mpeg-1" and "mpeg-2" fold into mp2 here, so an mp3 track spelled that way is not
        // distinguished from mp2.
        Add("mp2", "mp2", "mpeg-1", "mpeg-2", "mp2float", "audio/mpeg-l2", "a_mpeg/l2");

        // A family, not a word size.
        Add("pcm", "lpcm", "audio/raw", "a_pcm/int/lit");

        Add("alac", "alac", "audio/alac", "a_alac");

        Add("srt", "subrip", "srt", "application/x-subrip", "text/x-subrip", "s_text/utf8");
        Add("ass", "ass", "ssa", "text/x-ssa", "s_text/ass", "s_text/ssa");
        Add("pgs", "hdmv_pgs_subtitle", "pgs", "pgssub", "application/pgs", "s_hdmv/pgs", "sup");
        Add("vobsub", "dvd_subtitle", "dvdsub", "vobsub", "application/vobsub", "s_vobsub");
        Add("vtt", "webvtt", "vtt", "text/vtt", "wvtt", "s_text/webvtt");
        Add("tx3g", "mov_text", "tx3g", "application/x-quicktime-tx3g");
        Add("dvbsub", "dvb_subtitle", "dvbsub", "application/dvbsubs", "s_dvbsub");

        return map;
    }
}
