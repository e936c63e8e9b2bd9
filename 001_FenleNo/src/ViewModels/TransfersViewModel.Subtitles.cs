using FenleNo.Core.Media.Live;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

public partial class TransfersViewModel
{
    /// <summary>The AI subtitle queue (batch generation for videos and folders).</summary>
    public SubtitleGenerationManager Subtitles => App.Services.GetRequiredService<SubtitleGenerationManager>();

    /// <summary>The subtitle card counts the jobs still running.</summary>
    partial void CountSubtitles(ref int count) => count = Subtitles.ActiveCount;

    /// <summary>The page calls this as the queue's jobs start and end, so the subtitle card and tab follow.</summary>
    public void NotifySubtitleCounts()
    {
        foreach (var name in new[] { nameof(SubtitleCount), nameof(SubtitleIsIdle), nameof(SubtitleStateText), nameof(SubtitleCountText) })
            OnPropertyChanged(name);
    }
}
