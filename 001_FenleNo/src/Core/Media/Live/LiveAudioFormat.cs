/*
 * Holds the fixed 16000 Hz sample rate used for live audio.
 */
namespace FenleNo.Core.Media.Live;

public static class LiveAudioFormat
{
    public const int SampleRate = 16000;
}
