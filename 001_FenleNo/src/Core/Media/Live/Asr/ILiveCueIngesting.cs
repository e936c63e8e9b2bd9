/*
 * Accepts source subtitle cues one at a time through Ingest.
 */
namespace FenleNo.Core.Media.Live.Asr;

public interface ILiveCueIngesting
{
    void Ingest(SourceSubtitleCue cue);
}
