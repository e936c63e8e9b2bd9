namespace FenleNo.Core.ProgressSync;

/// <summary>One field of an item: the value written at Stamp (µs) by Device; Extra carries
/// cell entries of newer builds.</summary>
public sealed record SyncField(long Stamp, string Device, object? Value, List<object>? Extra = null)
{
    public List<object> Extra { get; init; } = Extra ?? [];

    /// <summary>Newer stamp wins; on a tie the greater device id, then the greater value text.</summary>
    public bool Beats(SyncField other) =>
        Stamp != other.Stamp ? Stamp > other.Stamp
        : Device != other.Device ? string.CompareOrdinal(Device, other.Device) > 0
        : string.CompareOrdinal(SyncJson.Canonical(Value), SyncJson.Canonical(other.Value)) > 0;

    public SyncField WithStamp(long stamp) => this with { Stamp = stamp };
}

/// <summary>An item's attributes (kind, hash, size...) and its fields by name.</summary>
public sealed class SyncItem(JsonObject? attrs = null, OrderedDictionary<string, SyncField>? fields = null)
{
    public JsonObject Attrs { get; } = attrs ?? new JsonObject();
    public OrderedDictionary<string, SyncField> Fields { get; } = fields ?? new(StringComparer.Ordinal);

    public string? Kind => Attrs.GetString("kind");

    public SyncField? Newest()
    {
        SyncField? best = null;
        foreach (var f in Fields.Values) if (best == null || f.Beats(best)) best = f;
        return best;
    }

    public long NewestStamp() => Newest()?.Stamp ?? 0;

    public SyncItem Copy() => new(new JsonObject(Attrs), new OrderedDictionary<string, SyncField>(Fields, StringComparer.Ordinal));

    /// <summary>Local form: the attributes plus "f": {name: [stamp, device, value, extras...]}.</summary>
    public JsonObject ToTree()
    {
        var tree = new JsonObject(Attrs);
        var cells = new JsonObject();
        foreach (var (name, f) in Fields)
        {
            List<object> cell = [f.Stamp, f.Device, f.Value!];
            cell.AddRange(f.Extra);
            cells[name] = cell;
        }
        tree["f"] = cells;
        return tree;
    }

    public static SyncItem? FromTree(object? tree)
    {
        if (tree is not JsonObject o) return null;
        var item = new SyncItem();
        foreach (var (k, v) in o) if (k != "f") item.Attrs[k] = v;
        if (o.GetObject("f") is { } cells)
            foreach (var (name, cell) in cells)
                if (cell is List<object> { Count: >= 3 } t && t[0] is long stamp && t[1] is string device)
                    item.Fields[name] = new SyncField(stamp, device, t[2], t.Skip(3).ToList());
        return item;
    }
}

/// <summary>The device that wrote a sync file.</summary>
public sealed record SyncDeviceInfo(string Id, string Name, string Kind, string Os, string App)
{
    public JsonObject ToTree() => new() { ["id"] = Id, ["name"] = Name, ["kind"] = Kind, ["os"] = Os, ["app"] = App };

    /// <summary>Null when there is no usable id.</summary>
    public static SyncDeviceInfo? FromTree(object? tree) =>
        tree is JsonObject o && o.GetString("id") is { Length: > 0 } id
            ? new SyncDeviceInfo(id, o.GetString("name") ?? "", o.GetString("kind") ?? "", o.GetString("os") ?? "", o.GetString("app") ?? "")
            : null;
}

/// <summary>One parsed sync file: its writer, the device names it knows, its counters and items.</summary>
public sealed record SyncFile(
    SyncDeviceInfo Device,
    IReadOnlyDictionary<string, string> Names,
    long Seq,
    long Clock,
    long ClearBefore,
    IReadOnlyDictionary<string, SyncItem> Items);
