using System;

namespace FenleNo.Core.Media.Live;

// Pure types for the live-translation layer.

public static class LiveInputKindExtensions
{
    /// <summary>True for every kind except audio.</summary>
    public static bool IsSubtitle(this LiveInputKind kind) => kind != LiveInputKind.Audio;
}

/// <summary>One ASR working window of audio.</summary>
public sealed class LivePcmChunk
{
    /// <summary>Mono samples at 16 kHz.</summary>
    public required float[] Samples { get; init; }

    /// <summary>Presentation time of the first sample in this chunk, in seconds.</summary>
    public required double StartPts { get; init; }

    /// <summary>
    /// The 16000 matches the 16 kHz sample rate. For example, 48000 samples give 3.0 s.
    /// </summary>
    public double Duration => Samples.Length / 16000.0;

    /// <summary>
    /// For example, StartPts 10.5 with 48000 samples gives 13.5.
    /// </summary>
    public double EndPts => StartPts + Duration;
}

/// <summary>
/// A subtitle cue from the source track, in source-time seconds.
/// </summary>
public readonly record struct SourceSubtitleCue(double StartPts, double EndPts, string Text);

/// <summary>
/// The unit of work flowing through the translation pipeline. The source text is
/// present immediately; the translation is attached afterwards and may never arrive.
/// </summary>
public sealed class LiveSubtitleSegment
{
    public required double StartPts { get; init; }

    public required double EndPts { get; init; }

    /// <summary>Source-language text. Present immediately, does not depend on translation.</summary>
    public required string SourceText { get; init; }

    /// <summary>Target-language text. Empty until translation completes.</summary>
    public string TranslatedText { get; init; } = "";

    /// <summary>Whether this segment is final.</summary>
    public required bool IsFinal { get; init; }

    /// <summary>True when translation was attempted but returned nothing.</summary>
    public bool TranslationFailed { get; init; }

    /// <summary>Whatever to show right now: translation if available, source otherwise.</summary>
    public string DisplayText => string.IsNullOrWhiteSpace(TranslatedText) ? SourceText : TranslatedText;
}

/// <summary>
/// The engine's lifecycle state.
/// </summary>
public abstract record LiveEngineState
{
    /// <summary>Nothing is running.</summary>
    public sealed record Idle : LiveEngineState;

    /// <summary>Checking or loading assets.</summary>
    public sealed record Preparing : LiveEngineState;

    /// <summary>Fetching model weights before the engine can start.</summary>
    public sealed record DownloadingAssets(double Progress) : LiveEngineState;

    /// <summary>The engine is up and consuming the source.</summary>
    public sealed record Running : LiveEngineState;

    /// <summary>This source can provide no subtitles on this file.</summary>
    public sealed record Unavailable(string Reason) : LiveEngineState;

    /// <summary>
    /// Records compare by value, so a Failed with the same reason equals the previous one.
    /// </summary>
    public sealed record Failed(string Reason) : LiveEngineState;
}
