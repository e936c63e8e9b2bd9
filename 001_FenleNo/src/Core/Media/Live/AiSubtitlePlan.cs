namespace FenleNo.Core.Media.Live;

/// <summary>字幕来源：自动判断 / 只做听写 / 只做字幕识别。</summary>
public enum LiveSourceMode
{
    /// <summary>按输入类型自动判断：音轨做听写、字幕流做字幕识别（文本或图像字幕 OCR）。</summary>
    Auto,

    /// <summary>永远只听音轨识别，忽略现成字幕流。</summary>
    Audio,

    /// <summary>只做字幕识别，不走听写；按字幕格式分发给引擎。</summary>
    Subtitle,
}

/// <summary>翻译端点的 API 格式。</summary>
public enum LiveTranslateProvider
{
    /// <summary>OpenAI 兼容格式（含 omlx / vLLM / ollama / openai.com）。</summary>
    OpenAiCompat,

    /// <summary>MTranServer 翻译接口。</summary>
    MTranServer,
}

/// <summary>在 <see cref="LiveModelSource.WhisperCpp"/> 和 <see cref="LiveModelSource.Remote"/> 之间切换听写来源。</summary>
public enum LiveModelSource
{
    /// <summary>本地 whisper.cpp。</summary>
    WhisperCpp,

    /// <summary>任一个 OpenAI 兼容的 HTTP 端点（omlx、vLLM、ollama、openai.com）。</summary>
    Remote,
}

/// <summary>字幕输出格式。</summary>
public enum LiveOutputFormat
{
    /// <summary>SubRip：兼容度最高。</summary>
    Srt,

    /// <summary>Advanced SubStation Alpha。</summary>
    Ass,
}

/// <summary>源字幕渠道的输入形态。</summary>
public enum LiveInputKind
{
    /// <summary>
    /// Audio input is transcribed, which matches the LiveSourceMode.Auto rule; it is also the zero
    /// value of this enum.
    /// </summary>
    Audio,

    /// <summary>文本字幕 — 直接翻译。</summary>
    TextSubtitle,

    /// <summary>位图字幕 — 走 OCR。</summary>
    BitmapSubtitle,
}
