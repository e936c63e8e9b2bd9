using System.Text.Json;

namespace FenleNo.Core.Utilities;

/// <summary>
/// Makes the message a gRPC <c>RpcException</c> actually carries readable.
///
/// Some detail strings arrive not as plain text but as a raw JSON error body,
/// e.g. <c>{"error":"unauthorized","error_description":"Access token validation error."}</c>.
/// <see cref="Describe"/> pulls the human sentence out — preferring an OAuth2
/// style <c>error_description</c>, then <c>error</c>, then <c>message</c> —
/// and hands back any plain text unchanged.
/// </summary>
public static class GrpcErrorMessage
{
    /// <summary>
    /// Returns <paramref name="detail"/> with any embedded JSON error body
    /// reduced to its human sentence. Plain text (and a JSON value that carries
    /// no recognised sentence) is returned exactly as given.
    /// </summary>
    public static string Describe(string? detail)
    {
        var text = detail?.Trim() ?? "";
        // A null or whitespace-only detail comes back as an empty string, never null.
        if (text.Length == 0) return text;

        // The body may be the whole string or embedded — grab the outermost object.
        string raw = text;
        // Trimmed text starting with a brace is parsed whole; otherwise the span from the first
        // opening brace to the last closing brace is tried, so "Status: {...} retry" yields the
        // object.
        if (raw[0] != '{')
        {
            int start = text.IndexOf('{');
            int end   = text.LastIndexOf('}');
            // No brace pair in order means plain text, returned unchanged.
            if (start < 0 || end <= start) return text;
            raw = text[start..(end + 1)];
        }

        try
        {
            using var doc = JsonDocument.Parse(raw);
            // A JSON array or scalar carries no named fields, so the original text is kept.
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return text;
            foreach (string field in new[] { "error_description", "error", "message" })
            {
                if (doc.RootElement.TryGetProperty(field, out var el)
                    && el.ValueKind == JsonValueKind.String)
                {
                    string? value = el.GetString();
                    // An empty or non-string field is skipped, so
                    // {"error_description":"","error":"x"} gives "x".
                    if (!string.IsNullOrEmpty(value)) return value!;
                }
            }
        }
        catch (JsonException)
        {
            // Not valid JSON after all — fall through to the original text.
        }

        // Also reached when none of the three fields holds a sentence.
        return text;
    }
}
