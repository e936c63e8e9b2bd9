using System.Text.Json;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// Machine-translation path against a self-hosted MTranServer endpoint (POST /translate).
/// </summary>
public sealed class MTranServerTranslator : TextTranslatorBase
{
    private readonly RemoteEndpointConfig _config;
    private readonly string _from;
    private readonly string _to;

    /// <summary>
    /// Builds a translator against <paramref name="config"/>'s endpoint, resolving display-name hints into
    /// MTranServer codes. An unresolvable target is passed through as given; an unresolvable source falls back to server-side detection.
    /// </summary>
    public MTranServerTranslator(RemoteEndpointConfig config, string targetLanguage, string sourceHint)
    {
        _config = config;
        _to = LiveLanguages.MTranCode(targetLanguage) ?? targetLanguage;
        _from = LiveLanguages.MTranCode(sourceHint) ?? "auto";
    }

    /// <inheritdoc />
    public override string BackendName => "MTranServer";

    /// <inheritdoc />
    public override async Task<string> TranslateAsync(string text, CancellationToken ct)
    {
        string source = text.Trim();
        // Whitespace-only text or a config that cannot translate is returned as given, untrimmed.
        if (source.Length == 0 || !_config.CanTranslate)
        {
            return text;
        }

        // Same known source and target language: nothing to translate.
        if (_from != "auto" && string.Equals(_from, _to, StringComparison.OrdinalIgnoreCase))
        {
            return text;
        }

        string url = EndpointUrl();
        var payload = RemoteHttp.ToJson(new { from = _from, to = _to, text = source, html = false });

        // Retried with a 0.6s backoff so a caption line that fails once does not go untranslated.
        using JsonDocument response = JsonDocument.Parse(await RemoteHttp.SendAsync("mtran",
            () =>
            {
                // The request is rebuilt per attempt because an HttpRequestMessage cannot be sent
                // twice.
                var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json") };
                if (_config.TranslateApiKey.Length > 0)
                {
                    // The key is sent as a Bearer token only when one is configured.
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _config.TranslateApiKey);
                }

                return request;
            }, ct, 4, 0.6, 30.0, false));

        // A missing, null or whitespace result throws, so the batch counts the line as failed and
        // falls back to the source text.
        if (response.RootElement.TryGetProperty("result", out JsonElement result) &&
            ((result.GetString() ?? "").Trim() is { Length: > 0 } translated))
        {
            return translated;
        }

        throw new LiveTranslationException("mtran: empty result");
    }

    /// <summary>Builds the translate endpoint from <c>TranslateUrl</c>: it accepts a base URL or the full path.</summary>
    private string EndpointUrl()
    {
        string url = _config.TranslateUrl.Trim();
        if (url.EndsWith("/translate", StringComparison.OrdinalIgnoreCase))
        {
            return url;
        }

        return url.EndsWith('/') ? url + "translate" : url + "/translate";
    }
}
