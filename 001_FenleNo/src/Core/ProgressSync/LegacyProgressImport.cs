/*
 * Reads the old flat settings pairs and writes them into an account's sync state. Resume entries
 * become a video "pos" field, plus track choices kept in the account's local map. Side-subtitle
 * entries become a "subFiles" field. Pdf last-page entries, joined with their scroll position by
 * path, become a pdf "pos" field. Every field gets the same stamp, derived from one month before
 * now. PendingChanges rises once per call, even when nothing was imported.
 */
using System.Globalization;

namespace FenleNo.Core.ProgressSync;

/// <summary>
/// One-shot translation of the previous version's per-device local state into the sync log: the
/// video where-left-off, the track choices, the side-subtitle choices and the pdf page
/// where-left-off. Imported stamped one month old, into the device's own slot, so existing
/// users keep their library history. Empty settings values are skipped, not imported.
/// </summary>
public static class LegacyProgressImport
{
    /// <summary>
    /// Thirty days in milliseconds, 2,592,000,000.
    /// </summary>
    private const long UndatedAgeMs = 30L * 24 * 3600 * 1000;
    public const string LegacyTracks = "wtracks";

    public static void Import(ProgressStore.Account acct, string deviceId, IEnumerable<KeyValuePair<string, string>> settings, string subtitleOff)
    {
        long undated = ProgressStore.NowMs() - UndatedAgeMs;
        // Materialized once so the three passes below don't re-enumerate the settings.
        var s = settings.Where(kv => kv.Value.Length > 0).ToList();

        foreach (var (id, v) in s.Where(kv => kv.Key.StartsWith("player.resume:", StringComparison.Ordinal)))
        {
            string key = SyncNames.ItemKey(id["player.resume:".Length..]);
            if (key is null) continue;
            // Index 0 is the position in seconds, 1 the audio track, 2 the subtitle track and the
            // optional 3 the duration; a short or unparsable value skips the whole entry, tracks
            // included.
            var parts = v.Split('\x1f');
            if (parts.Length < 3 || !TryDouble(parts[0], out double posS)) continue;
            double durS = parts.Length >= 4 && TryDouble(parts[3], out double d) ? d : 0;
            // Example: 90.4 s of 1800 s stores ms 90400 and dur 1800000; under 15 s or without a
            // duration, no position is written, but tracks still are.
            if (posS >= 15 && durS > 0)
                ImportPut(key, "video", "pos", new JsonObject { ["ms"] = (long)Math.Round(posS * 1000), ["dur"] = (long)Math.Round(durS * 1000) });
            var tr = new JsonObject();
            if (parts[1].Length > 0) tr["a"] = parts[1];
            if (parts[2].Length > 0) tr["s"] = parts[2] == subtitleOff ? "off" : parts[2];
            if (tr.Count > 0) ImportTracks(key, LegacyTracks, tr);
            // Tracks go to the local map, so this makes sure the item itself exists.
            if (!acct.State.Items.ContainsKey(key)) acct.State.Items[key] = new SyncItem(new JsonObject { ["kind"] = "video" }, null);
        }

        // Side-subtitle companion state, device-local like the resume.
        foreach (var (id, v) in s.Where(kv => kv.Key.StartsWith("player.sidesubs:", StringComparison.Ordinal)))
        {
            string key = SyncNames.ItemKey(id["player.sidesubs:".Length..]);
            if (key is null) continue;
            var parts = v.Split('\x1e');
            string showingName = parts[0];
            // Each record's f[0] is matched against the showing name and f[1] is stored; only
            // records whose f[2] is "1" count.
            var chosen = parts.Skip(1).Select(p => p.Split('\x1f')).Where(f => f.Length >= 3 && f[2] == "1").ToList();
            if (chosen.Count == 0) continue;
            // Stays null when no chosen record carries the showing name.
            string? showing = chosen.FirstOrDefault(f => f[0] == showingName)?[1];
            ImportPut(key, "video", "subFiles", new JsonObject { ["files"] = chosen.Select(f => (object)f[1]).ToList(), ["showing"] = showing });
        }

        var books = s.Where(kv => kv.Key.StartsWith("pdf_viewer.scroll_position:", StringComparison.Ordinal))
            .ToDictionary(kv => kv.Key["pdf_viewer.scroll_position:".Length..], kv => kv.Value, StringComparer.Ordinal);
        foreach (var (id, v) in s.Where(kv => kv.Key.StartsWith("pdf_viewer.last_page:", StringComparison.Ordinal)))
        {
            string path = id["pdf_viewer.last_page:".Length..], key = SyncNames.ItemKey(path);
            if (key is null || !int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int page)) continue;
            // The fraction is used only when the offset's integer part equals the page; e.g. page
            // 12 with offset 12.34567 gives 0.3457, capped at 0.999.
            double? frac = books.TryGetValue(path, out var bv) && TryDouble(bv, out double offset) && offset >= 0 && (int)offset == page
                ? Math.Round(Math.Min(offset - page, 0.999) * 10000) / 10000 : null;
            // A page of zero or less is kept only with a fraction, and is then stored as 0.
            if (page <= 0 && frac is null) continue;
            var pv = new JsonObject { ["page"] = (long)Math.Max(0, page) };
            if (frac is not null) pv["frac"] = frac;
            ImportPut(key, "pdf", "pos", pv);
        }
        acct.PendingChanges++;

        // Raises the account clock to the stamp when the clock is behind, never lowers it.
        long ImportStamp() { long ts = Math.Max(undated * 1000, 1); if (ts > acct.State.Clock) acct.State.Clock = ts; return ts; }

        void ImportPut(string key, string kind, string name, object value)
        {
            if (!acct.State.Items.TryGetValue(key, out var item)) { item = new SyncItem(null, null); acct.State.Items[key] = item; }
            // An existing kind is left as it is.
            if (item.Attrs.Get("kind") is null) item.Attrs["kind"] = kind;
            item.Fields[name] = new SyncField(ImportStamp(), deviceId, value, null);
        }

        void ImportTracks(string key, string name, object value)
        {
            // Keeps the track choices under LegacyTracks in the local map, not as synced fields.
            if (!acct.Local.TryGetValue(key, out var obj)) { obj = new JsonObject(); acct.Local[key] = obj; }
            obj[name] = value;
        }
    }

    private static bool TryDouble(string s, out double d) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
}
