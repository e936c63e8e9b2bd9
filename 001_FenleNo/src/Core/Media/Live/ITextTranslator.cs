/*
 * A text translation backend. PrepareAsync readies it, TranslateAsync and TranslateBatchAsync
 * translate one string or many under a cancellation token, and ResetFilmContext clears the session
 * context. Timeout, BackendName and UsesFilmContext describe the backend.
 */
namespace FenleNo.Core.Media.Live;

/// <summary>文本翻译器。</summary>
public interface ITextTranslator : IDisposable
{
    Task PrepareAsync(CancellationToken ct);

    Task<string> TranslateAsync(string text, CancellationToken ct);

    /// <summary>批量翻译。</summary>
    Task<IReadOnlyList<string>> TranslateBatchAsync(IReadOnlyList<string> texts, CancellationToken ct);

    /// <summary>切换影片时清空会话上下文。</summary>
    void ResetFilmContext();

    /// <summary>每次翻译请求等待响应的时间上限。</summary>
    TimeSpan Timeout { get; }

    /// <summary>后端名称。</summary>
    string BackendName { get; }

    /// <summary><c>false</c> for line-by-line MTran Server backends.</summary>
    bool UsesFilmContext { get; }
}
