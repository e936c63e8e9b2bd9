namespace FenleNo.Core.Media.Live;

/// <summary>Placeholder translator that returns text unchanged.</summary>
public sealed class IdentityTranslator : TextTranslatorBase
{
    /// <summary>
    /// Reported as the backend name.
    /// </summary>
    private readonly string _reason;

    /// <param name="reason">Short tag identifying why this stub is in use; reported as the backend name.</param>
    public IdentityTranslator(string reason) => _reason = reason;

    /// <inheritdoc />
    public override Task<string> TranslateAsync(string text, CancellationToken ct) => Task.FromResult(text);

    /// <inheritdoc />
    public override string BackendName => _reason;
}
