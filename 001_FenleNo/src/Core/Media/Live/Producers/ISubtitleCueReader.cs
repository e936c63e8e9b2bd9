/*
 * A small lifecycle contract for subtitle cue readers: Start and Stop.
 */
using System.Text.Json;

namespace FenleNo.Core.Media.Live.Producers;

internal interface ISubtitleCueReader
{
    void Start();
    void Stop();
}
