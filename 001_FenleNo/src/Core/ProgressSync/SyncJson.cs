/*
 * Converts the sync files' JSON to and from plain object trees. Parse reads text with JsonDocument
 * and FromElement rebuilds it recursively: objects become JsonObject with ordinal keys, arrays
 * become List<object>, integers become long. Write and Canonical both go through AppendValue.
 * Canonical sorts keys so that equal trees give equal text, which SyncField.Beats compares to
 * break ties. The typed getters return null when a key is missing or holds another type.
 */
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace FenleNo.Core.ProgressSync;

/// <summary>A JSON object of the sync files: insertion-ordered, values are plain objects
/// (JsonObject, List&lt;object&gt;, string, long, double, bool or null).</summary>
public sealed class JsonObject : OrderedDictionary<string, object?>
{
    public JsonObject() : base(StringComparer.Ordinal) { }

    /// <summary>
    /// Copying through the indexer means that for a repeated key the later value overwrites the
    /// earlier one and keeps the earlier one's position.
    /// </summary>
    public JsonObject(IEnumerable<KeyValuePair<string, object?>>? other) : base(StringComparer.Ordinal)
    {
        if (other != null) foreach (var (k, v) in other) this[k] = v;
    }

    public object? Get(string key) => TryGetValue(key, out var v) ? v : null;
    public string? GetString(string key) => Get(key) as string;
    public bool? GetBool(string key) => Get(key) as bool?;
    public JsonObject? GetObject(string key) => Get(key) as JsonObject;
    public List<object>? GetList(string key) => Get(key) as List<object>;

    /// <summary>
    /// Int is accepted alongside long because trees built in code can hold ints, while parsed trees
    /// hold long. A double gives null, even one with no fraction.
    /// </summary>
    public long? GetLong(string key) => Get(key) switch
    {
        long l => l,
        int i => i,
        _ => null,
    };

    /// <summary>
    /// Long and int are widened to double, so a parsed 3 reads as 3.0 here.
    /// </summary>
    public double? GetDouble(string key) => Get(key) switch
    {
        double d => d,
        long l => l,
        int i => i,
        _ => null,
    };
}

/// <summary>Reads and writes the sync files' JSON as plain object trees.</summary>
public static class SyncJson
{
    /// <summary>
    /// JsonException is rewrapped so callers only need to catch this one type.
    /// </summary>
    public sealed class ParseException(string message) : Exception(message);

    /// <summary>Integers read as long, other numbers as double.</summary>
    public static object? Parse(string text)
    {
        try
        {
            // The document can be disposed on return because FromElement has already copied every
            // value into plain objects.
            using var doc = JsonDocument.Parse(text);
            return FromElement(doc.RootElement);
        }
        catch (JsonException e) { throw new ParseException(e.Message); }
    }

    /// <summary>
    /// A number that fits a long becomes long and anything else becomes double, so 42 gives 42L and
    /// 1.5 gives 1.5.
    /// </summary>
    private static object? FromElement(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.Object => new JsonObject(e.EnumerateObject().Select(p => new KeyValuePair<string, object?>(p.Name, FromElement(p.Value)))),
        JsonValueKind.Array => e.EnumerateArray().Select(FromElement).ToList()!,
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Number => e.TryGetInt64(out var l) ? (object)l : e.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null,
    };

    public static string Write(object? value)
    {
        var b = new StringBuilder();
        AppendValue(b, value, false);
        return b.ToString();
    }

    /// <summary>The same text for equal trees: object keys sorted ordinally.</summary>
    public static string Canonical(object? value)
    {
        var b = new StringBuilder();
        AppendValue(b, value, true);
        return b.ToString();
    }

    public static void AppendValue(StringBuilder b, object? value, bool sortKeys)
    {
        switch (value)
        {
            case null: b.Append("null"); break;
            case string s: AppendString(b, s); break;
            case bool v: b.Append(v ? "true" : "false"); break;
            // JSON has no NaN or Infinity, so those values are written as null. "R" keeps finite
            // values round-trippable.
            case double d: b.Append(double.IsFinite(d) ? d.ToString("R", CultureInfo.InvariantCulture) : "null"); break;
            case float f: AppendValue(b, (double)f, sortKeys); break;
            // This case must stay ahead of IEnumerable because a dictionary is also enumerable,
            // and the string case above must too, because a string is one as well.
            case IDictionary<string, object?> o:
                {
                    b.Append('{');
                    var first = true;
                    // sortKeys is passed down to nested values, so Canonical sorts keys at every
                    // level.
                    var keys = sortKeys ? o.Keys.OrderBy(k => k, StringComparer.Ordinal) : (IEnumerable<string>)o.Keys;
                    foreach (var k in keys)
                    {
                        if (!first) b.Append(',');
                        first = false;
                        AppendString(b, k);
                        b.Append(':');
                        AppendValue(b, o[k], sortKeys);
                    }
                    b.Append('}');
                    break;
                }
            case IEnumerable list:
                {
                    b.Append('[');
                    var first = true;
                    foreach (var e in list)
                    {
                        if (!first) b.Append(',');
                        first = false;
                        AppendValue(b, e, sortKeys);
                    }
                    b.Append(']');
                    break;
                }
            // Integer types are written as bare digits in the invariant culture. Other
            // IConvertible values, such as decimal, fall through to the string default.
            case IConvertible c when value is sbyte or byte or short or ushort or int or uint or long or ulong:
                b.Append(c.ToString(CultureInfo.InvariantCulture));
                break;
            default: AppendString(b, Convert.ToString(value, CultureInfo.InvariantCulture) ?? ""); break;
        }
    }

    public static void AppendString(StringBuilder b, string s)
    {
        b.Append('"');
        foreach (var ch in s)
            switch (ch)
            {
                case '"': b.Append("\\\""); break;
                case '\\': b.Append("\\\\"); break;
                case '\n': b.Append("\\n"); break;
                case '\r': b.Append("\\r"); break;
                case '\t': b.Append("\\t"); break;
                default:
                    if (ch < 0x20) b.Append("\\u").Append(((int)ch).ToString("x4", CultureInfo.InvariantCulture));
                    else b.Append(ch);
                    break;
            }
        b.Append('"');
    }
}
