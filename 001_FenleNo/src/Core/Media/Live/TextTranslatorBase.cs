using System.Text.Json;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// Base for text translators. Adds a one-line-at-a-time <see cref="TranslateBatchAsync"/> that
/// translates the lines in order and falls back to the source text for a line that fails.
/// </summary>
/// <remarks>
/// Override <see cref="TranslateAsync"/> alone to inherit the batch; override
/// <see cref="TranslateBatchAsync"/> when the provider supports a native batch call.
/// </remarks>
public abstract class TextTranslatorBase : ITextTranslator
{
    /// <inheritdoc />
    public abstract Task<string> TranslateAsync(string text, CancellationToken ct);

    /// <inheritdoc />
    public abstract string BackendName { get; }

    /// <inheritdoc />
    public virtual Task PrepareAsync(CancellationToken ct) => Task.CompletedTask;

    /// <inheritdoc />
    public virtual TimeSpan Timeout => TimeSpan.FromSeconds(20);

    /// <inheritdoc />
    public virtual void ResetFilmContext()
    {
    }

    /// <inheritdoc />
    public virtual bool UsesFilmContext => false;

    /// <summary>Translates each line in turn via <see cref="TranslateAsync"/>, falling back to source per line.</summary>
    public virtual async Task<IReadOnlyList<string>?> TranslateBatchAsync(IReadOnlyList<string> texts, CancellationToken ct)
    {
        var output = new List<string>(texts.Count);
        int failures = 0;
        foreach (string text in texts)
        {
            string line;
            try
            {
                line = await TranslateAsync(text, ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Cancellation requested by the caller propagates; a cancellation from elsewhere,
                // such as a timeout, is treated as a line failure.
                throw;
            }
            catch (Exception ex)
            {
                // Only the first failure in a batch is logged so one outage does not flood the
                // log.
                if (failures++ == 0)
                {
                    MediaLog.Write($"[live] translate line failed: {ex.Message}");
                }

                // A failed line keeps its source text so output stays aligned with input by index.
                line = text;
            }

            output.Add(line);
        }

        // Every line failed: null leaves the span pending for a later retry instead of
        // caching and displaying the source text.
        if (failures == texts.Count && texts.Count > 0)
        {
            MediaLog.Write($"[live] all {texts.Count} lines failed — leaving the span for a retry");
            return null;
        }

        if (failures > 0)
        {
            MediaLog.Write($"[live] {failures} of {texts.Count} lines fell back to the source text");
        }

        return output;
    }

    /// <inheritdoc />
    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
