using System;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNo.Core.Media.Live.Asr;

/// <summary>
/// The contract every live subtitle engine obeys, so that the engines are interchangeable and the GUI never names
/// a concrete one.
/// </summary>
public interface ILiveSubtitleEngine : IDisposable
{
    /// <summary>
    /// Engine state is an event DELIBERATELY separate from the subtitle stream: when the connection drops the GUI can
    /// show it, without the gap being mistaken for silence in the audio.
    /// </summary>
    event Action<LiveEngineState>? StateChanged;

    /// <summary>
    /// Segments carry the transcript itself; state changes come through StateChanged, not as empty
    /// segments.
    /// </summary>
    event Action<LiveSubtitleSegment>? SegmentProduced;

    /// <summary>The media time the engine has transcribed UP TO, which may be well short of what it has been fed.</summary>
    event Action<double>? ProcessedTo;

    /// <summary>What needs telling the person, so that subtitles never stop without an indication why.</summary>
    event Action<string>? Problem;

    /// <summary>
    /// Gets the engine ready. Heavy and may be awaited while playback continues: <see cref="Feed"/> is safe to call
    /// before this completes, but nothing is transcribed earlier.
    /// </summary>
    Task PrepareAsync(LiveEngineConfig config, CancellationToken ct);

    /// <summary>Accepts source PCM. Non-blocking; the engine owns its own queue and back-pressure policy.</summary>
    void Feed(LivePcmChunk chunk);

    /// <summary>Flushes everything buffered and waits for it to be reported back.</summary>
    Task FlushAsync();

    /// <summary>
    /// Prepares for one continuous jump sequence. Whether the queued audio still belongs to the new play time is the
    /// ENGINE's call - only it knows when its queue drained.
    /// </summary>
    Task PrepareForTimelineJumpAsync();

    /// <summary>Stops the engine. The next <see cref="Feed"/> starts from scratch.</summary>
    void Stop();

    /// <summary>How much is buffered ahead of the transcript. Zero for an engine that does not report it.</summary>
    double PendingSeconds => 0;
}
