/*
 * Reads and writes the shared sync.json and keeps this device's merged view of it. Parse turns
 * text into a tree, and ParseTree checks that tree and builds a SyncFile from it. SyncState.Merge
 * folds that SyncFile into the local items, clamping incoming stamps to the file's modification
 * time, and ApplyClear then drops fields older than the clear mark. Write builds the outgoing tree
 * from a SyncState, pruning expired tombstones and capping the item count, and Encode renders it
 * one item per line. Stamps are microseconds, and a field cell is an array of stamp, device-table
 * index, value and extra entries, a layout Write and ParseTree must share.
 */
namespace FenleNo.Core.ProgressSync;

/// <summary>
/// Outcome of reading sync.json.
/// </summary>
public abstract record SyncParseResult
{
    public sealed record Ok(SyncFile File) : SyncParseResult;
    /// <summary>A format version newer than this build writes.</summary>
    public sealed record Newer(long Format) : SyncParseResult;
    /// <summary>Unreadable or malformed.</summary>
    public sealed record Invalid(string Reason) : SyncParseResult;
}

/// <summary>sync.json de/serialisation.</summary>
public static class SyncFormat
{
    /// <summary>
    /// Highest format this build understands; ParseTree reports any larger value as Newer rather
    /// than trying to read its layout.
    /// </summary>
    public const long Format = 1;
    public const int MaxItems = 10000;
    /// <summary>180 days.</summary>
    public const long TombstoneLifetimeMs = 180L * 24 * 3600 * 1000;

    /// <summary>
    /// Syntax errors from SyncJson become Invalid carrying the parser's message; all structural
    /// checks happen in ParseTree.
    /// </summary>
    public static SyncParseResult Parse(string text)
    {
        object tree;
        try { tree = SyncJson.Parse(text); }
        catch (SyncJson.ParseException e) { return new SyncParseResult.Invalid(e.Message); }
        return ParseTree(tree);
    }

    public static SyncParseResult ParseTree(object? tree)
    {
        if (tree is not JsonObject doc) return new SyncParseResult.Invalid("not an object");
        var format = doc.Get("format");
        if (format is not long fmt) return new SyncParseResult.Invalid("no format");
        // A format of 0 or below is malformed, while one above Format is returned as Newer so
        // callers can tell the two apart.
        if (fmt < 1) return new SyncParseResult.Invalid("bad format");
        if (fmt > Format) return new SyncParseResult.Newer(fmt);
        var device = SyncDeviceInfo.FromTree(doc.Get("device"));
        if (device == null) return new SyncParseResult.Invalid("no device id");
        // A missing devices list counts as empty, but a present value that is not a list rejects
        // the whole file.
        if ((doc.Get("devices") ?? new List<object>()) is not List<object> devList) return new SyncParseResult.Invalid("devices not a list");
        var devices = new List<string?>(devList.Count);
        var names = new Dictionary<string, string>(StringComparer.Ordinal);
        // Entries without a non-empty string id still add a null slot, so the positions of later
        // devices keep matching the indexes cells use.
        foreach (var e in devList)
        {
            var d = e as JsonObject;
            var id = d?.GetString("id") is { Length: > 0 } s ? s : null;
            devices.Add(id);
            // TryAdd keeps the first name when an id appears more than once.
            if (id != null && d!.GetString("name") is { } name) names.TryAdd(id, name);
        }
        if ((doc.Get("items") ?? new JsonObject()) is not JsonObject items) return new SyncParseResult.Invalid("items not an object");
        var parsedItems = new OrderedDictionary<string, SyncItem>(StringComparer.Ordinal);
        foreach (var (rawKey, value) in items)
        {
            // Keys that ItemKey maps to null are skipped, as are values that are not objects.
            var key = SyncNames.ItemKey(rawKey);
            if (key == null || value is not JsonObject v) continue;
            var item = new SyncItem();
            foreach (var (name, attr) in v)
                switch (name)
                {
                    // Known attributes of the wrong type are dropped instead of failing the file;
                    // for example a size of -1 is simply omitted.
                    case "kind" or "hash":
                        if (attr is string) item.Attrs[name] = attr;
                        break;
                    case "size":
                        if (attr is long l && l >= 0) item.Attrs[name] = attr;
                        break;
                    // The f member holds field cells and is read separately below, so it never
                    // becomes an attribute; Write adds it back.
                    case "f":
                        break;
                    default:
                        item.Attrs[name] = attr;  // unknown attributes round-trip
                        break;
                }
            if (v.GetObject("f") is { } cells)
                foreach (var (qual, cell) in cells)
                {
                    // Cells shorter than three entries, with a stamp of 0 or less, or with a
                    // device index outside the list are skipped; with three devices, a cell whose
                    // index is 3 is dropped.
                    if (cell is not List<object> t || t.Count < 3) continue;
                    if (t[0] is not long stamp || t[1] is not long devIdx || stamp <= 0 || devIdx < 0 || devIdx >= devices.Count) continue;
                    // A cell that points at a device slot with no usable id is discarded.
                    if (devices[(int)devIdx] is not { } devId) continue;
                    item.Fields[qual] = new SyncField(stamp, devId, t[2], t.Skip(3).ToList());
                }
            // When two raw keys map to the same key, the first item's attributes stay and fields
            // are merged per qualifier, keeping whichever Beats the other.
            if (!parsedItems.TryGetValue(key, out var existing)) parsedItems[key] = item;
            else
                foreach (var (qual, f) in item.Fields)
                    if (!existing.Fields.TryGetValue(qual, out var mine) || f.Beats(mine)) existing.Fields[qual] = f;
        }
        return new SyncParseResult.Ok(new SyncFile(device, names, Count("seq"), Count("clock"), Count("clearBefore"), parsedItems));

        // A missing or negative seq, clock or clearBefore reads as 0.
        long Count(string key) => doc.GetLong(key) is { } c && c >= 0 ? c : 0;
    }

    /// <summary>Serialise: tombstones whose deletion is older than the lifetime and fields
    /// older than clearBefore are dropped; above the size cap the stalest items go.</summary>
    public static JsonObject Write(SyncState state, SyncDeviceInfo me, IReadOnlyDictionary<string, string> names, long seq, long nowMs, int maxItems = MaxItems)
    {
        // Both terms are scaled from milliseconds to microseconds to match field stamps; a
        // tombstone older than this cutoff is no longer written.
        var cutoff = nowMs * 1000 - TombstoneLifetimeMs * 1000;
        var kept = new Dictionary<string, SyncItem>(StringComparer.Ordinal);
        foreach (var (key, item) in state.Items)
        {
            var fields = new OrderedDictionary<string, SyncField>(StringComparer.Ordinal);
            foreach (var (qual, f) in item.Fields)
                if (f.Stamp > 0 && f.Stamp >= state.ClearBefore && (f.Value != null || f.Stamp >= cutoff)) fields[qual] = f;
            // Items left with no fields are omitted entirely.
            if (fields.Count > 0) kept[key] = new SyncItem(new JsonObject(item.Attrs), fields);
        }
        // Over the cap, the items with the newest stamps win, ties broken by key; with maxItems 2
        // and newest stamps a=5, b=9, c=9, b and c are kept and written in key order.
        List<string> order = kept.Count > maxItems
            ? kept.Keys.OrderByDescending(k => kept[k].NewestStamp()).ThenBy(k => k, StringComparer.Ordinal).Take(maxItems).OrderBy(k => k, StringComparer.Ordinal).ToList()
            : [.. kept.Keys.OrderBy(k => k, StringComparer.Ordinal)];
        // device table: index 0 is always us
        var others = new SortedSet<string>(StringComparer.Ordinal);
        // Only devices referenced by surviving fields enter the table, sorted ordinally after our
        // own id so the output is deterministic.
        foreach (var key in order) foreach (var f in kept[key].Fields.Values) if (f.Device != me.Id) others.Add(f.Device);
        var devList = new List<string> { me.Id };
        devList.AddRange(others);
        var idx = new Dictionary<string, long>(StringComparer.Ordinal);
        for (var i = 0; i < devList.Count; i++) idx[devList[i]] = i;
        var itemsTree = new JsonObject();
        foreach (var key in order)
        {
            var item = kept[key];
            // Attributes are copied so adding f does not alter the items held in state.
            var attrs = new JsonObject(item.Attrs);
            var cells = new JsonObject();
            foreach (var qual in item.Fields.Keys.OrderBy(n => n, StringComparer.Ordinal))
            {
                var f = item.Fields[qual];
                // Same layout ParseTree reads: stamp, index into devList, value, then any extra
                // entries.
                List<object> cell = [f.Stamp, idx[f.Device], f.Value];
                cell.AddRange(f.Extra);
                cells[qual] = cell;
            }
            attrs["f"] = cells;
            itemsTree[key] = attrs;
        }
        // Our own entry takes its name from me; other devices use a known name or an empty string.
        return new JsonObject
        {
            ["format"] = Format,
            ["device"] = me.ToTree(),
            ["devices"] = devList.Select(id => (object)new JsonObject { ["id"] = id, ["name"] = id == me.Id ? me.Name : names.TryGetValue(id, out var n) ? n : "" }).ToList(),
            ["seq"] = seq,
            ["clock"] = state.Clock,
            ["clearBefore"] = state.ClearBefore,
            ["items"] = itemsTree,
        };
    }

    /// <summary>Deterministic JSON, one item per line.</summary>
    public static string Encode(JsonObject doc)
    {
        var b = new System.Text.StringBuilder();
        b.Append("{\n");
        // Top-level keys keep their insertion order, which Write fixes.
        var keys = doc.Keys.ToList();
        for (var i = 0; i < keys.Count; i++)
        {
            var key = keys[i];
            SyncJson.AppendString(b, key);
            b.Append(": ");
            var value = doc[key];
            // Only a non-empty items object gets one line per item; an empty one is written by
            // AppendValue like any other value.
            if (key == "items" && value is JsonObject items && items.Count > 0)
            {
                b.Append("{\n");
                var first = true;
                foreach (var (itemKey, item) in items)
                {
                    if (!first) b.Append(",\n");
                    first = false;
                    SyncJson.AppendString(b, itemKey);
                    b.Append(": ");
                    SyncJson.AppendValue(b, item, false);
                }
                b.Append("\n}");
            }
            else SyncJson.AppendValue(b, value, false);
            // Commas separate keys, with none after the last.
            if (i < keys.Count - 1) b.Append(',');
            b.Append('\n');
        }
        b.Append("}\n");
        return b.ToString();
    }
}

/// <summary>The device's memory of the shared file: its Lamport clock, its cleared-at
/// mark and its items.</summary>
public sealed class SyncState
{
    /// <summary>
    /// Greatest stamp issued or merged so far, in microseconds.
    /// </summary>
    public long Clock { get; set; }
    /// <summary>Greatest «Mark watched as unwatched» time (device µs); 0 = never.</summary>
    public long ClearBefore { get; set; }
    public OrderedDictionary<string, SyncItem> Items { get; } = new(StringComparer.Ordinal);

    /// <summary>A strictly increasing stamp for this copy.</summary>
    public long NextStamp(long nowMs)
    {
        // With nowMs 5 and Clock 0 this gives 5000; calling again in the same millisecond gives
        // 5001, so stamps rise even if the wall clock stalls or goes back.
        var stamp = Math.Max(nowMs * 1_000, Clock + 1);
        Clock = stamp;
        return stamp;
    }

    /// <summary>Fold in what another device wrote, stamps clamped to the file's mtime.
    /// Returns the keys whose fields changed.</summary>
    public HashSet<string> Merge(SyncFile file, long mtimeMs)
    {
        var dirty = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (key, other) in file.Items)
        {
            var clamped = new SyncItem(new JsonObject(other.Attrs));
            foreach (var (qual, field) in other.Fields)
            {
                // Incoming stamps are capped just under one second past mtime, so an mtime of 2000
                // ms caps them at 2,999,999 µs; Clock rises to cover every clamped stamp so later
                // local stamps exceed them.
                var stamp = Clamp(field.Stamp, mtimeMs);
                clamped.Fields[qual] = stamp == field.Stamp ? field : field.WithStamp(stamp);
                if (stamp > Clock) Clock = stamp;
            }
            if (!Items.TryGetValue(key, out var mine))
            {
                // An unseen key is added only if it brings at least one field.
                if (clamped.Fields.Count > 0) { Items[key] = clamped; dirty.Add(key); }
            }
            else
            {
                // Taken before the field loop, so it reflects the local newest field as it was
                // before the merge.
                var before = mine.Newest();
                var after = clamped.Newest();
                foreach (var (qual, f) in clamped.Fields)
                    if (!mine.Fields.TryGetValue(qual, out var m) || f.Beats(m)) { mine.Fields[qual] = f; dirty.Add(key); }
                // attributes follow the newest field
                var adopt = after == null ? false : before == null ? true
                    : after.Stamp != before.Stamp ? after.Stamp > before.Stamp
                    : after.Device != before.Device ? string.CompareOrdinal(after.Device, before.Device) > 0
                    : string.CompareOrdinal(SyncJson.Canonical(clamped.Attrs), SyncJson.Canonical(mine.Attrs)) > 0;
                // adopt prefers the greater newest stamp, then the ordinally greater device id,
                // then the greater canonical attribute text, so two copies merging the same data
                // pick the same attributes; replacing them does not add the key to dirty.
                if (adopt && SyncJson.Canonical(clamped.Attrs) != SyncJson.Canonical(mine.Attrs))
                {
                    // Attributes are replaced in place on the existing Attrs object.
                    mine.Attrs.Clear();
                    foreach (var (k, v) in clamped.Attrs) mine.Attrs[k] = v;
                }
            }
        }
        var clearClamped = Clamp(file.ClearBefore, mtimeMs);
        // ClearBefore only ever increases.
        if (clearClamped > ClearBefore) ClearBefore = clearClamped;
        // Lifting Clock to at least ClearBefore means NextStamp returns stamps above the clear
        // mark, which ApplyClear will not remove.
        Clock = Math.Max(Math.Max(Clock, Clamp(file.Clock, mtimeMs)), ClearBefore);
        return dirty;
    }

    /// <summary>Drop fields the device's own clear passed.</summary>
    public HashSet<string> ApplyClear()
    {
        var dirty = new HashSet<string>(StringComparer.Ordinal);
        // A ClearBefore of 0 means no clear has happened.
        if (ClearBefore <= 0) return dirty;
        // The keys are snapshotted because items are removed during the loop.
        foreach (var key in Items.Keys.ToList())
        {
            var item = Items[key];
            var doomed = item.Fields.Where(f => f.Value.Stamp < ClearBefore).Select(f => f.Key).ToList();
            if (doomed.Count > 0)
            {
                foreach (var qual in doomed) item.Fields.Remove(qual);
                dirty.Add(key);
            }
            // An item left without fields is removed even if nothing was removed from it here, and
            // in that case it is not reported as dirty.
            if (item.Fields.Count == 0) Items.Remove(key);
        }
        return dirty;
    }

    /// <summary>A stamp never exceeds the file's own time. +1s soft margin; mtime 0 or
    /// less disables the clamp.</summary>
    public static long Clamp(long stamp, long mtimeMs) => mtimeMs <= 0 ? stamp : Math.Min(stamp, (mtimeMs + 1_000) * 1_000 - 1);

    /// <summary>
    /// Local persistence form: no device table, format, pruning or item cap, unlike Write.
    /// </summary>
    public JsonObject ToTree()
    {
        var items = new JsonObject();
        foreach (var (key, item) in Items) items[key] = item.ToTree();
        return new()
        {
            ["clock"] = Clock,
            ["clearBefore"] = ClearBefore,
            ["items"] = items,
        };
    }

    /// <summary>
    /// A non-object tree yields an empty state, missing numbers read as 0, and items that
    /// SyncItem.FromTree rejects are dropped; keys are used as stored, without ItemKey.
    /// </summary>
    public static SyncState FromTree(object? tree)
    {
        var state = new SyncState();
        if (tree is not JsonObject doc) return state;
        state.Clock = doc.GetLong("clock") ?? 0;
        state.ClearBefore = doc.GetLong("clearBefore") ?? 0;
        if (doc.GetObject("items") is { } items)
            foreach (var (key, value) in items)
                if (SyncItem.FromTree(value) is { } item) state.Items[key] = item;
        return state;
    }
}
