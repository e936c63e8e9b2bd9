/*
 * Receiver for generated subtitles: Begin with the existing cues and a dual-language flag, Append
 * each cue, then End.
 */
using System.Collections.Immutable;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// 实时字幕的接收端：生成的每条字幕逐条送入。
/// </summary>
public interface ILiveCueSink
{
    void BeginGeneratedSubtitles(IReadOnlyList<SubtitleCue> existing, bool dualLanguage);

    void AppendGeneratedCue(SubtitleCue cue);

    void EndGeneratedSubtitles();
}
