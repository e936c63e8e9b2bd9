/*
 * Start, progress and stop callbacks for playback, each carrying the position in seconds and
 * optional audio and subtitle stream indexes.
 */
namespace FenleNo.Core.Media;

public interface IMediaPlaybackObserver
{
    void OnStarted(MediaSource source, double positionSeconds, int? audioStreamIndex, int? subtitleStreamIndex);

    void OnProgress(MediaSource source, double positionSeconds, bool paused, int? audioStreamIndex, int? subtitleStreamIndex);

    void OnStopped(MediaSource source, double positionSeconds, int? audioStreamIndex, int? subtitleStreamIndex);
}
