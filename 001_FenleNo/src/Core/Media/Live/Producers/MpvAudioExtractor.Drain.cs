namespace FenleNo.Core.Media.Live.Producers;

internal sealed partial class MpvAudioExtractor
{
    // At most one second of audio per chunk handed on.
    const int ChunkFrames = 16000;

    /// <summary>
    /// Hands on what mpv has written to the PCM file since the last call, as
    /// 16 kHz mono chunks: at most <paramref name="maxSamples"/> frames, folded
    /// to mono by <paramref name="fold"/> (dialogue mode) or by averaging. A
    /// frame cut by the end of what is written waits in <paramref name="partial"/>.
    /// </summary>
    void Drain(FileStream? stream, List<byte> partial, int channels, DialogueChannelFold? fold,
        ref long written, long maxSamples)
    {
        if (stream is null || maxSamples <= 0 || channels <= 0) return;

        var frameBytes = 2 * channels;
        var buffer = new byte[ChunkFrames * frameBytes];
        while (maxSamples > 0 && !Cancelled)
        {
            var wantFrames = (int)Math.Min(ChunkFrames, maxSamples);
            // The bytes of a cut frame from last time come first.
            var have = partial.Count;
            partial.CopyTo(buffer);
            var toRead = wantFrames * frameBytes - have;
            int read;
            try { read = toRead > 0 ? stream.Read(buffer, have, toRead) : 0; }
            catch (IOException) { return; }
            var total = have + read;
            var frames = total / frameBytes;

            partial.Clear();
            for (var i = frames * frameBytes; i < total; i++) partial.Add(buffer[i]);
            if (frames == 0) return;

            var interleaved = new float[frames * channels];
            for (var i = 0; i < interleaved.Length; i++)
            {
                interleaved[i] = (short)(buffer[2 * i] | (buffer[2 * i + 1] << 8)) / 32768f;
            }

            var mono = new float[frames];
            if (fold is not null && channels == DialogueChannelFold.Channels)
            {
                fold.Fold(interleaved, mono);
            }
            else
            {
                for (var f = 0; f < frames; f++)
                {
                    var sum = 0f;
                    for (var c = 0; c < channels; c++) sum += interleaved[f * channels + c];
                    mono[f] = sum / channels;
                }
            }

            _onChunk(new LivePcmChunk { Samples = mono, StartPts = _startTime + written / 16000.0 });
            written += frames;
            maxSamples -= frames;
            // A short read means everything written so far has been taken.
            if (read < toRead) return;
        }
    }
}
