/*
 * Holds two fixed preset tables: one of chat-completion endpoints used for text translation, and
 * one of speech-transcription endpoints. Each preset pairs a display name and an endpoint with the
 * model ids offered for it. The model lookups match the endpoint string exactly. When no preset
 * matches, they fall back to every model in that table with duplicates removed, so an unlisted
 * endpoint still gets suggestions. Transcription presets are resolved by provider name first and
 * by endpoint second, which lets the one transcription entry with an empty endpoint be found by
 * name.
 */
namespace FenleNo.Core.Media.Live;

/// <summary>
/// 云端"模型提供商"预设：端点 + 该提供商在 API 里的真实模型 id。
/// 本地模式（Ollama / LM Studio）以空 Key 即可使用。
/// </summary>
public sealed record LiveProviderPreset(string Name, string Endpoint, IReadOnlyList<string> Models);

/// <summary>
/// 内置的提供商与模型表，设置页据此给出合理默认。
/// </summary>
public static class LiveTranslationPresets
{
    /// <summary>
    /// Provider name for anything outside the tables. No preset carries this name, so a name lookup
    /// with it finds nothing and ResolveTranscribe falls through to the endpoint match.
    /// </summary>
    public const string CustomProvider = "Custom";

    /// <summary>
    /// Table order matters, because each lookup takes the first entry whose endpoint or name
    /// matches. If two entries shared an endpoint, only the earlier one would ever be returned. The
    /// localhost entries are the local modes that work with an empty key.
    /// </summary>
    public static readonly IReadOnlyList<LiveProviderPreset> Chat =
    [
        new LiveProviderPreset("OpenAI", "https://api.openai.com/v1/chat/completions",
            new[] { "gpt-5.6-luna", "gpt-5.6-terra", "gpt-5.6-sol", "gpt-4o-mini" }),
        new LiveProviderPreset("DeepSeek", "https://api.deepseek.com/v1/chat/completions",
            new[] { "deepseek-v4-flash", "deepseek-v4-pro" }),
        new LiveProviderPreset("Google Gemini", "https://generativelanguage.googleapis.com/v1beta/openai/chat/completions",
            new[] { "gemini-3.7-flash", "gemini-3.5-flash-lite", "gemini-3.6-flash", "gemini-2.5-flash" }),
        new LiveProviderPreset("xAI (Grok)", "https://api.x.ai/v1/chat/completions",
            new[] { "grok-4.6", "grok-4.5" }),
        new LiveProviderPreset("Groq", "https://api.groq.com/openai/v1/chat/completions",
            new[] { "openai/gpt-oss-20b", "openai/gpt-oss-120b", "qwen/qwen3.6-27b" }),
        new LiveProviderPreset("OpenRouter", "https://openrouter.ai/api/v1/chat/completions",
            new[] { "google/gemini-3.7-flash", "deepseek/deepseek-v4-flash", "z-ai/glm-5.3-flash", "qwen/qwen3.8-flash" }),
        new LiveProviderPreset("Mistral", "https://api.mistral.ai/v1/chat/completions",
            new[] { "mistral-small-latest", "mistral-medium-latest", "mistral-large-latest" }),
        new LiveProviderPreset("SiliconFlow", "https://api.siliconflow.cn/v1/chat/completions",
            new[] { "deepseek-ai/DeepSeek-V4-Flash", "Qwen/Qwen3.5-35B-A3B", "deepseek-ai/DeepSeek-V4-Pro" }),
        new LiveProviderPreset("Anthropic (Claude)", "https://api.anthropic.com/v1/chat/completions",
            new[] { "claude-haiku-4-5", "claude-sonnet-5", "claude-opus-5" }),
        new LiveProviderPreset("Qwen (Intl)", "https://dashscope-intl.aliyuncs.com/compatible-mode/v1/chat/completions",
            new[] { "qwen3.8-flash", "qwen-flash", "qwen-plus", "qwen3.8-max" }),
        new LiveProviderPreset("Qwen (China)", "https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions",
            new[] { "qwen3.8-flash", "qwen-flash", "qwen-plus", "qwen3.8-max" }),
        new LiveProviderPreset("Zhipu (BigModel)", "https://open.bigmodel.cn/api/paas/v4/chat/completions",
            new[] { "glm-4.7-flash", "glm-5.3-flash", "glm-4.7-flashx", "glm-5.3" }),
        new LiveProviderPreset("Ollama (local)", "http://localhost:11434/v1/chat/completions",
            new[] { "qwen3.8", "gemma3", "glm-5.3-flash", "llama3.2" }),
        new LiveProviderPreset("LM Studio (local)", "http://localhost:1234/v1/chat/completions",
            new[] { "local-model" }),
    ];

    /// <summary>
    /// 转写模型与文本模型是两套能力，不能混填。
    /// </summary>
    public static readonly IReadOnlyList<LiveProviderPreset> Transcribe =
    [
        new LiveProviderPreset("OpenAI Whisper", "https://api.openai.com/v1/audio/transcriptions",
            new[] { "whisper-1", "gpt-transcribe", "gpt-4o-transcribe", "gpt-4o-mini-transcribe" }),
        new LiveProviderPreset("Groq", "https://api.groq.com/openai/v1/audio/transcriptions",
            new[] { "whisper-large-v3-turbo", "whisper-large-v3" }),
        // 端点留空：由用户填写本地 base URL
        new LiveProviderPreset("Speaches (local)", "",
            new[] { "Systran/faster-whisper-base", "deepdml/faster-whisper-large-v3-turbo-ct2", "Systran/faster-whisper-large-v3",
                        "Systran/faster-whisper-small", "Systran/faster-whisper-tiny" }),
        new LiveProviderPreset("Qwen3-ASR (Intl)", "https://dashscope-intl.aliyuncs.com/compatible-mode/v1/chat/completions",
            new[] { "qwen3-asr-flash", "qwen-audio-3.0-asr-flash" }),
        new LiveProviderPreset("Qwen3-ASR (China)", "https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions",
            new[] { "qwen-audio-3.0-asr-flash", "qwen-audio-3.1-asr-flash", "qwen3-asr-flash" }),
        new LiveProviderPreset("Zhipu (BigModel)", "https://open.bigmodel.cn/api/paas/v4/audio/transcriptions",
            new[] { "glm-asr-2512" }),
    ];

    /// <summary>
    /// The endpoint must match exactly: a trailing slash or different casing counts as no match.
    /// With no match, the result is every chat model in table order, keeping each id's first
    /// occurrence, so ids listed by two presets appear once.
    /// </summary>
    public static IReadOnlyList<string> ChatModelsFor(string endpoint) =>
        Chat.FirstOrDefault(p => p.Endpoint == endpoint)?.Models
            ?? Chat.SelectMany(p => p.Models).Distinct().ToList();

    /// <summary>
    /// Same lookup over the transcription table. An empty endpoint matches the local entry whose
    /// endpoint is left empty and returns only its models rather than the union.
    /// </summary>
    public static IReadOnlyList<string> TranscribeModelsFor(string endpoint) =>
        Transcribe.FirstOrDefault(p => p.Endpoint == endpoint)?.Models
            ?? Transcribe.SelectMany(p => p.Models).Distinct().ToList();

    /// <summary>先按提供商名，再按端点。</summary>
    public static LiveProviderPreset? ResolveTranscribe(string providerName, string endpoint) =>
        Transcribe.FirstOrDefault(p => p.Name == providerName)
            ?? Transcribe.FirstOrDefault(p => p.Endpoint == endpoint);
}
