/*
 * Implements the live cue sink with empty methods, so any generated subtitles handed to it are
 * accepted and dropped without being shown.
 */
namespace FenleNo.Core.Media.Live;

/// <summary>不显示任何内容的字幕接收端，供无界面的生成作业使用。</summary>
public sealed class HeadlessCueSink : ILiveCueSink
{
    public void BeginGeneratedSubtitles(IReadOnlyList<SubtitleCue> existing, bool dualLanguage)
    {
    }

    public void AppendGeneratedCue(SubtitleCue cue)
    {
    }

    public void EndGeneratedSubtitles()
    {
    }
}
