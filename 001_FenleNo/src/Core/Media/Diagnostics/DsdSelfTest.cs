using System.Text;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Sacd;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Diagnostics;

/// <summary>Offline checks for the DSD and SACD transform paths</summary>
public static class DsdSelfTest
{
    // RIFF/WAVE header written ahead of DoP audio
    private const int WaveHeaderSize = 68;

    /// <summary>Run every conversion check. Returns the report and whether all passed</summary>
    public static (string Report, bool Passed) RunConversionChecks()
    {
        // Every Check below folds its result into this flag, so a single failure anywhere makes
        // the whole run report failure.
        var report = new StringBuilder();
        var passed = true;
        report.AppendLine("DSD conversion checks");
        // bit reversal is the easiest step to get backwards
        var every = true;
        // Applying the reversal twice must return the input for all 256 byte values. A reversal
        // that swapped the wrong bit pairs could still pass the two spot checks that follow.
        for (var v = 0; v < 256; v++)
            if (DsdByteNormalizer.ReverseBits(DsdByteNormalizer.ReverseBits((byte)v)) != v) every = false;
        Check("bit reversal is an involution", every);
        Check("bit reversal maps 0x01 to 0x80", DsdByteNormalizer.ReverseBits(0x01) == 0x80);
        Check("bit reversal leaves 0xFF alone", DsdByteNormalizer.ReverseBits(0xFF) == 0xFF);

        // two 4 KiB channel blocks, the way a DSF payload arrives
        var block = new byte[8192];
        // The first 4096 bytes belong to channel 0 and the next 4096 to channel 1, as in one DSF
        // block group. After interleaving, the output should alternate 0xAA, 0x55, 0xAA, 0x55.
        for (var i = 0; i < 4096; i++)
        {
            block[i] = 0xAA;
            block[4096 + i] = 0x55;
        }
        var sampled = DsdByteNormalizer.BlockToSampleInterleaved(block, 2, 4096);
        Check("block to sample interleave keeps length", sampled.Length == block.Length, $"{sampled.Length} bytes");
        Check("block to sample interleave alternates channels",
            sampled[0] == 0xAA && sampled[1] == 0x55 && sampled[2] == 0xAA && sampled[3] == 0x55);

        // DSF needs both steps
        var dsfPrepared = DsdByteNormalizer.PrepareForDac(block, 2, 4096, true);
        // After interleaving, byte 0 is 0xAA (10101010). Reversed, that is 0x55, and 0x55 reverses
        // to 0xAA. The expected values therefore prove that both steps ran.
        Check("DSF preparation deinterleaves and reverses in one pass",
            dsfPrepared[0] == 0x55 && dsfPrepared[1] == 0xAA);

        // framing. First byte goes in the upper position, second in the lower.
        var encoder = new DopEncoder(2);
        // Eight bytes across two channels is four DSD bytes per channel. Each DoP frame consumes
        // two bytes per channel, so this input makes two frames of 2 × 4 bytes, which is the 16
        // bytes checked below.
        var input = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 }; // one 4-byte run per channel
        var output = new byte[encoder.OutputSize32(input.Length)];
        var written = encoder.Encode32(input, output, false);
        Check("DoP output is four bytes per channel per frame", written == 16, $"{written} bytes");
        // Byte 3 of each 4-byte word is the marker. Bytes 3 and 7 are the markers for channels 0
        // and 1 in the first frame, and bytes 11 and 15 are the markers in the second frame.
        Check("first frame carries marker A", output[3] == 0x05 && output[7] == 0x05);
        Check("second frame carries marker B", output[11] == 0xFA && output[15] == 0xFA);
        // The input is read sample-interleaved, so channel 0 takes 0x12 and then 0x56. 0x12 lands
        // in byte 2 (high) and 0x56 in byte 1 (low) of the little-endian word.
        Check("DoP packs the earlier byte in the high position", output[2] == 0x12 && output[1] == 0x56,
            $"high=0x{output[2]:X2} low=0x{output[1]:X2}");
        Check("DoP leaves the low byte of a 32-bit sample clear", output[0] == 0x00);

        // Without this reset, the encoder would resume on marker B after the two frames above, and
        // byte 3 of the next output would not be 0x05.
        encoder.Reset();
        var restarted = new byte[encoder.OutputSize32(input.Length)];
        encoder.Encode32(input, restarted, false);
        Check("reset restarts the marker phase", restarted[3] == 0x05);

        var silence = new byte[8];
        // One channel and two groups give 2 × 4 bytes. Bytes 1 and 2 are the data positions
        // checked for the idle pattern; byte 3 is the marker, as in Encode32.
        DopEncoder.EncodeSilence32(silence, channels: 1, groups: 2);
        Check("DoP silence uses the idle pattern", silence[1] == 0x69 && silence[2] == 0x69);

        // planar split: alternating bytes into two halves
        var stereo = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        var planar = new Memory<byte>[] { new byte[4], new byte[4] };
        // The return value is bytes per channel: eight interleaved bytes over two planes gives 4.
        var splitWritten = NativeDsdPacker.ToPlanar(stereo, planar);
        Check("planar split yields half the bytes per channel", splitWritten == 4);
        Check("planar split takes every other byte",
            planar[0].Span[0] == 1 && planar[0].Span[1] == 3 && planar[1].Span[0] == 2 && planar[1].Span[1] == 4);

        // U32BE packing, which is how native ASIO DSD carries its samples
        var plain = new byte[8];
        // With msbFirst false, the four bytes of channel 0 (1, 3, 5, 7) fill the first word in
        // arrival order, with no bit reversal.
        NativeDsdPacker.ToU32(stereo, plain, channels: 2, msbFirst: false);
        Check("U32BE packs four bytes of one channel per word",
            plain[0] == 1 && plain[1] == 3 && plain[2] == 5 && plain[3] == 7,
            string.Join(' ', plain.Select(b => b.ToString("X2"))));

        // decimation. DSD at 64fs down to 176.4kHz is an exact 16:1.
        var decimator = new DsdToPcmDecoder(2_822_400, 176_400, channels: 2, pcmBits: 24);
        // With two channels, the chunks passed to Decode must be a multiple of 4 bytes.
        Check("decimation alignment is channels times bytes per sample", decimator.InputChunkAlignment == 4, $"{decimator.InputChunkAlignment}");

        // all-ones input is DC at positive full scale, so the first output carries
        // filter warm-up. Feed it one, discard it, and look at the next.
        var ones = new byte[decimator.InputChunkAlignment * 512];
        Array.Fill(ones, (byte)0xFF);
        // This first call only primes the filter state. Its output is discarded, so the check sees
        // a settled response.
        decimator.Decode(ones, dstuffPadded: false, discardWarmUp: true);
        var loud = decimator.Decode(ones, false, true);
        // These are three little-endian bytes. Casting the top byte through sbyte sign-extends it,
        // so a negative sample reads as negative instead of as a large positive value. Positive
        // full scale is 8388607, and 8,000,000 is about 95% of that.
        var sample24 = loud[0] | (loud[1] << 8) | ((sbyte)loud[2] << 16);
        Check("all-ones DSD decodes near positive full scale", sample24 > 8_000_000, $"{sample24} of 8388607");
        // 2822400 / 176400 = 16, while neither 48000 nor 192000 divides it evenly.
        Check("rate recommendation picks an exact divisor",
            DsdToPcmDecoder.RecommendPcmRate(2_822_400, new[] { 48_000, 176_400, 192_000 }) == 176_400);

        // Channel extraction across sector batches: the channel phase has to carry
        // forward from one batch to the next.
        var (sixOk, sixDetail) = CheckChannelAlignment(channels: 6, audioBytesPerSector: 2015); // 2015 is not divisible by 6
        // For the 6-channel case, 8 sectors × 2015 bytes = 16120, and 16120 mod 6 = 4. The second
        // batch therefore starts on channel 4, and an extractor that reset its phase per batch
        // would be caught.
        Check("6-channel extraction keeps channel order across batches", sixOk, sixDetail);
        var (twoOk, twoDetail) = CheckChannelAlignment(channels: 2, audioBytesPerSector: 2015); // 2015 is not divisible by 2
        // For the 2-channel case, 16120 mod 2 = 0, so the second batch starts on channel 0. An odd
        // per-sector length still moves the phase inside each batch.
        Check("2-channel extraction keeps channel order across batches", twoOk, twoDetail);

        // DoP packed one way and unpacked with the other reconstructs a different
        // bitstream.
        foreach (var channels in new[] { 2, 6 })
        {
            var (roundTripOk, roundTripDetail) = CheckDopRoundTrip(channels);
            Check($"{channels}-channel DoP round-trip preserves every DSD byte", roundTripOk, roundTripDetail);
        }

        // Seeking has to land on a frame boundary and restart the markers.
        var (seekOk, seekDetail) = CheckDopSeek();
        Check("seeking a DoP stream lands on a frame and restarts the markers", seekOk, seekDetail);
        var (phaseOk, phaseDetail) = CheckDopEndsInPhase();
        Check("a DoP stream ends on the second marker, so the next starts in phase", phaseOk, phaseDetail);

        report.AppendLine();
        report.AppendLine($"DST decoder available: {DstDecoder.IsAvailable}");
        report.AppendLine(passed ? "All checks passed." : "SOME CHECKS FAILED.");
        return (report.ToString(), passed);

        void Check(string name, bool ok, string detail = "")
        {
            // Uses AND, so a pass can never clear an earlier failure.
            passed &= ok;
            report.AppendLine($"  [{(ok ? "PASS" : "FAIL")}] {name}{(detail.Length > 0 ? " — " + detail : "")}");
        }
    }

    /// <summary>A minimal DSF with a known payload, and the sample-interleaved bytes it should carry</summary>
    private static (MemoryStream Stream, byte[] Expected) BuildDsf(int channels, int blocks)
    {
        // The payload is laid out as a DSF would be: for each block, one 4096-byte run per
        // channel. The expected array holds the same bytes sample-interleaved, which is what
        // DopWaveStream should deliver. Each value mixes channel, index and block, so a byte moved
        // to the wrong channel or block no longer matches.
        var expected = new byte[blocks * 4096 * channels];
        var payload = new byte[expected.Length];
        for (var b = 0; b < blocks; b++)
            for (var i = 0; i < 4096; i++)
                for (var ch = 0; ch < channels; ch++)
                {
                    var value = (byte)((ch * 37 + i * 5 + b * 11) & 0xFF);
                    payload[(b * channels + ch) * 4096 + i] = value;
                    expected[(b * 4096 + i) * channels + ch] = value;
                }

        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        // The DSD chunk is 28 bytes, fmt is 52 and the data chunk header is 12, for a 92-byte
        // header. The total-size field is 92 plus the payload, and the data chunk size is 12 plus
        // the payload.
        w.Write("DSD "u8); w.Write(28L); w.Write(92L + payload.Length); w.Write(0L);
        w.Write("fmt "u8); w.Write(52L); w.Write(1); w.Write(0);
        w.Write(channels == 2 ? 2 : 7); w.Write(channels); w.Write(2_822_400);
        // The sample count per channel is bits, not bytes: blocks × 4096 bytes × 8. A
        // bits-per-sample value of 8 marks the data as MSB-first.
        w.Write(8); w.Write((long)blocks * 4096 * 8); w.Write(4096); w.Write(0);
        w.Write("data"u8); w.Write(12L + payload.Length);
        w.Write(payload);
        w.Flush();
        stream.Position = 0;
        return (stream, expected);
    }

    private static (bool Ok, string Detail) CheckDopRoundTrip(int channels)
    {
        var (stream, expected) = BuildDsf(channels, 3);
        var source = DsfDsdSource.TryOpen(stream, ownsStream: true);
        if (source is null) return (false, "the synthetic DSF did not parse");
        if (source.Channels != channels) return (false, $"parsed {source.Channels} channels");
        // Dsd64 is what the source reports for this 2822400 Hz file. Any other rate means the
        // header was misread.
        if (source.Rate != DsdRate.Dsd64) return (false, "parsed as " + DsdFormat.DisplayName(source.Rate));

        using var raw = new DopWaveStream(source, 32);
        // DoP carries 16 DSD bits per channel per PCM frame, so 2822400 / 16 = 176400 Hz.
        if (raw.SampleRate != 176_400) return (false, $"{raw.SampleRate} Hz, expected 176400");

        var output = new MemoryStream();
        var chunk = new byte[65536];
        int n;
        while ((n = raw.Read(chunk, 0, chunk.Length)) > 0) output.Write(chunk, 0, n);
        var bytes = output.ToArray();
        if (bytes.Length < WaveHeaderSize) return (false, "no output");

        if (!"RIFF"u8.SequenceEqual(bytes.AsSpan(0, 4))) return (false, "not a RIFF stream");
        if (!"WAVE"u8.SequenceEqual(bytes.AsSpan(8, 4))) return (false, "not a WAVE stream");
        // The data chunk id sits at offset 60 and its size at 64, so audio starts at
        // WaveHeaderSize (68).
        if (!"data"u8.SequenceEqual(bytes.AsSpan(60, 4))) return (false, "data chunk not where expected");

        var audio = bytes.AsSpan(WaveHeaderSize);
        var frames = audio.Length / (4 * channels);
        var recovered = new byte[frames * 2 * channels];
        for (var f = 0; f < frames; f++)
        {
            // Frames alternate between the two markers, and no frame may have the low byte set
            var expectedMarker = (f & 1) == 0 ? (byte)0x05 : (byte)0xFA;
            for (var ch = 0; ch < channels; ch++)
            {
                var at = (f * channels + ch) * 4;
                if (audio[at] != 0) return (false, $"low byte set at frame {f}");
                if (audio[at + 3] != expectedMarker) return (false, $"marker out of phase at frame {f}");
                // Byte 2 of a word holds the earlier DSD byte of that channel and byte 1 the later
                // one. The earlier bytes of all channels therefore come first within each
                // recovered frame, matching the sample-interleaved expected array.
                recovered[f * 2 * channels + ch] = audio[at + 2];
                recovered[f * 2 * channels + channels + ch] = audio[at + 1];
            }
        }

        var compare = Math.Min(recovered.Length, expected.Length);
        for (var i = 0; i < compare; i++)
        {
            if (recovered[i] != expected[i])
                return (false, $"byte {i} became 0x{recovered[i]:X2}, expected 0x{expected[i]:X2}");
        }
        // Failure is returned if the output held fewer bytes than the payload, even when every
        // byte compared matched.
        return (compare == expected.Length, $"{compare} of {expected.Length} bytes checked");
    }

    private static (bool Ok, string Detail) CheckDopSeek()
    {
        var (stream, _) = BuildDsf(2, 4);
        var source = DsfDsdSource.TryOpen(stream, ownsStream: true);
        if (source is null) return (false, "the synthetic DSF did not parse");

        using var raw = new DopWaveStream(source, 32);
        // 40071 is deliberately not on a frame: 40071 − 68 is not a multiple of 8, which is 2
        // channels × 4 bytes.
        var landed = raw.Seek(40_071, SeekOrigin.Begin);
        // Whole frames only — anywhere else the next byte arrives as if it were the
        // low byte of a sample.
        if ((landed - WaveHeaderSize) % 8 != 0)
            return (false, $"landed at {landed}, which is mid-frame");
        if (landed <= WaveHeaderSize) return (false, "the seek did not move");

        // And the markers have to be in phase from there. A frame starts on an even
        // index, so the first one after a seek must carry marker A.
        var after = new byte[32];
        // 32 bytes is four stereo frames, so bytes 3 and 7 are the markers of the first frame
        // after the seek.
        if (raw.Read(after, 0, after.Length) < after.Length) return (false, "no audio after the seek");
        if (after[3] != 0x05 || after[7] != 0x05)
            return (false, "the first frame after a seek did not carry marker A");
        return (true, $"resumed at byte {landed}");
    }

    /// <summary>Describe every output device, the settings in force and how stereo DSD would be routed</summary>
    public static string ProbeAudioDevices()
    {
        var sb = new StringBuilder();
        var manager = AudioDeviceManager.Shared;
        manager.Refresh();
        var devices = manager.Devices;
        sb.AppendLine($"Output devices: {devices.Count}");
        foreach (var d in devices)
        {
            sb.AppendLine();
            sb.AppendLine($"  {d.Name}{(d.IsDefault ? "  (default)" : "")}");
            if (!string.IsNullOrEmpty(d.Adapter)) sb.AppendLine($"    adapter:  {d.Adapter}");
            sb.AppendLine($"    id:       {d.Id}");
            sb.AppendLine($"    engine:   {d.EngineDeviceName}");
            sb.AppendLine($"    kind:     {d.Kind}");
            sb.AppendLine($"    rates:    {string.Join(", ", d.SupportedSampleRates)}");
            sb.AppendLine($"    depth:    up to {d.MaxBitDepth}-bit");
            sb.AppendLine($"    channels: {d.ChannelCount}");
            sb.AppendLine($"    latency:  {d.LatencyDisplay}");
            sb.AppendLine($"    DoP:      {(d.SupportsDop ? d.DopRatesDisplay : "not supported")}");
            sb.AppendLine($"    hw vol:   {(d.HasHardwareVolume ? "yes" : "no")}");
            sb.AppendLine($"    volume:   {DeviceVolume.Describe(d.Id)}");
            // This attempts a dB write against the live device so the round trip can be reported.
            sb.AppendLine($"    dB write: {DeviceVolume.VerifyRoundTrip(d.Id)}");
        }
        sb.AppendLine();
        sb.AppendLine(ListMpvAudioDevices());
        var active = manager.Current;
        sb.AppendLine();
        sb.AppendLine($"Active device: {active?.Name ?? "none"}");
        sb.AppendLine($"Settings: mode={AudioSettings.DsdOutputMode}, " +
                      $"exclusive={AudioSettings.ExclusiveMode}, " +
                      $"volume={AudioSettings.VolumeControlMode}, " +
                      $"DoP version={AudioSettings.GetDopVersion(active?.Id)}");

        sb.AppendLine();
        sb.AppendLine("Routing for stereo DSD:");
        foreach (var rate in new[] { DsdRate.Dsd64, DsdRate.Dsd128, DsdRate.Dsd256, DsdRate.Dsd512, DsdRate.Dsd1024 })
        {
            // The active device may be null. The routing is still resolved and shown with no
            // device.
            var plan = AudioOutputPlan.Resolve(AudioSourceProfile.Dsd(rate, 2), active);
            sb.AppendLine($"  {DsdFormat.DisplayName(rate),-8} → {plan.Mode,-6} " +
                          $"@ {plan.SampleRate,8} Hz   {plan.Reason}");
        }
        return sb.ToString();
    }

    private static (bool Ok, string Detail) CheckDopEndsInPhase()
    {
        var (stream, _) = BuildDsf(2, 3);
        var source = DsfDsdSource.TryOpen(stream, ownsStream: true);
        if (source is null) return (false, "the synthetic DSF did not parse");

        using var raw = new DopWaveStream(source, 32);
        var output = new MemoryStream();
        var chunk = new byte[65536];
        int n;
        while ((n = raw.Read(chunk, 0, chunk.Length)) > 0) output.Write(chunk, 0, n);
        var bytes = output.ToArray();

        var frameBytes = 4 * source.Channels;
        var audio = bytes.Length - WaveHeaderSize;
        if (audio <= 0) return (false, "no output");
        if (audio % frameBytes != 0) return (false, $"{audio} bytes is not whole frames");

        // An odd count means the next stream would begin on marker B and every channel
        // would end up with the markers swapped — the same trap as reordering channels.
        var frames = audio / frameBytes;
        // Three 4096-byte blocks per channel give 12288 bytes, which is 6144 frames. An even count
        // means the last frame carries marker B.
        if (frames % 2 != 0) return (false, $"{frames} frames is odd");
        // The last byte of the stream is the marker of the final channel in the final frame.
        var last = bytes[bytes.Length - 1];
        return last == 0xFA
            ? (true, $"{frames} frames, ending on marker B")
            : (false, $"ended on 0x{last:X2}, expected 0x{(byte)0xFA:X2}");
    }

    /// <summary>Open the decoder without sound, and optionally with WASAPI exclusive, and
    /// report what the device will be asked for. This is the check that catches a device
    /// refusing the format at open time, which an offline decode never sees.</summary>
    public static string ProbeDop(string path, int containerBits = 32, bool openDevice = false)
    {
        var sb = new StringBuilder();
        var url = DopProtocol.BuildUrl(path, containerBits);
        sb.AppendLine($"Opening {url}");

        // Kept outside the try so the finally block can destroy a handle created before any later
        // step threw.
        var mpv = nint.Zero;
        try
        {
            mpv = MpvNative.mpv_create();
            if (mpv == nint.Zero) return sb.Append("engine unavailable").ToString();

            // Without a device, a null output with the engine paused is enough to learn the
            // decoded format. Only the device path needs to play.
            MpvNative.mpv_set_option_string(mpv, "ao", openDevice ? "wasapi" : "null");
            MpvNative.mpv_set_option_string(mpv, "vo", "null");
            MpvNative.mpv_set_option_string(mpv, "terminal", "no");
            MpvNative.mpv_set_option_string(mpv, "pause", openDevice ? "no" : "yes");
            // Paused with nothing draining it, the engine still ends a stream it has buffered whole
            // and drops its parameters with it; keep-open holds the file, ended or not.
            MpvNative.mpv_set_option_string(mpv, "keep-open", "yes");

            if (openDevice)
            {
                MpvNative.mpv_set_option_string(mpv, "audio-exclusive", "yes");
                // The device is opened muted, since only the negotiated format matters here.
                MpvNative.mpv_set_option_string(mpv, "mute", "yes");
                MpvNative.mpv_set_option_string(mpv, "audio-channels", "auto");

                // mpv's names are endpoint IDs, not Windows display names
                var pinned = AudioSettings.OutputDeviceId;
                if (!string.IsNullOrEmpty(pinned))
                {
                    var found = AudioDeviceManager.Shared.Devices.FirstOrDefault(d => d.Id == pinned);
                    // A pinned ID that no longer matches a device is skipped, and the engine picks
                    // its own default.
                    if (found is not null) MpvNative.mpv_set_option_string(mpv, "audio-device", found.EngineDeviceName);
                }
            }

            DopProtocol.Register(mpv);
            if (MpvNative.mpv_initialize(mpv) < 0) return sb.Append("engine failed to initialise").ToString();

            MpvNative.Command(mpv, "loadfile", url, "replace");

            // The stream opens asynchronously, so wait until the source parameters are known
            string? sourceRate = null;
            // Polls every 100 ms for up to about 10 seconds.
            for (var i = 0; i < 100 && sourceRate is null; i++)
            {
                Thread.Sleep(100);
                sourceRate = MpvNative.GetPropertyString(mpv, "audio-params/samplerate");
            }
            if (sourceRate is null) return sb.Append("the engine did not open the stream").ToString();

            foreach (var name in new[] { "audio-codec-name", "audio-params/samplerate", "audio-params/format",
                                         "audio-params/channel-count", "duration", "file-format" })
            {
                sb.AppendLine($"  {name,-26} {MpvNative.GetPropertyString(mpv, name) ?? "—"}");
            }

            // A demuxer conversion here would be silent and destroy the stream, so this
            // is the line that matters
            var codec = MpvNative.GetPropertyString(mpv, "audio-codec-name") ?? "";
            var format = MpvNative.GetPropertyString(mpv, "audio-params/format") ?? "";
            // A 24-bit container still shows up as s32 after decoding, left-justified. That is why
            // both container sizes are compared against s32.
            var expectedCodec = containerBits == 24 ? "pcm_s24le" : "pcm_s32le";
            sb.AppendLine();
            sb.AppendLine(codec == expectedCodec && format == "s32"
                ? $"OK — {codec} carried as {format}, left-justified, so the DoP word " +
                  "reaches the DAC in the top three bytes."
                : $"WARNING — expected {expectedCodec} carried as s32, got {codec} as {format}. " +
                  "A conversion here would destroy the DoP markers.");

            if (!openDevice) return sb.ToString();

            // This is the question DoP turns on: whether the device took the rate as is
            string? outRate = null;
            // This has its own wait of up to about 5 seconds, because the output can open after
            // the source parameters are already known.
            for (var i = 0; i < 50 && outRate is null; i++)
            {
                Thread.Sleep(100);
                outRate = MpvNative.GetPropertyString(mpv, "audio-out-params/samplerate");
            }
            sb.AppendLine();
            if (outRate is null)
            {
                sb.AppendLine("The device did not accept the stream — the output never opened.");
                return sb.ToString();
            }

            var outFormat = MpvNative.GetPropertyString(mpv, "audio-out-params/format") ?? "";
            var outChannels = MpvNative.GetPropertyString(mpv, "audio-out-params/channel-count") ?? "";
            sb.AppendLine($"Device accepted: {outRate} Hz, {outFormat}, {outChannels} channels");
            var wanted = MpvNative.GetPropertyString(mpv, "audio-params/samplerate");
            // The rates are compared as the strings the engine reports. A missing source rate
            // counts as a mismatch.
            sb.AppendLine(outRate == wanted
                ? "OK — the device is running at the DoP rate, so nothing was resampled."
                : $"WARNING — the device is running at {outRate} Hz against a source at {wanted} Hz. " +
                  "Resampling destroys DoP.");
            return sb.ToString();
        }
        catch (Exception ex) { return sb.Append(ex.Message).ToString(); }
        finally { if (mpv != nint.Zero) MpvNative.TerminateDestroy(mpv); }
    }

    private static string ListMpvAudioDevices()
    {
        // The names mpv reports are what audio-device expects, and nothing else accepts
        var mpv = nint.Zero;
        try
        {
            mpv = MpvNative.mpv_create();
            if (mpv == nint.Zero) return "Engine device names: engine unavailable";
            MpvNative.mpv_set_option_string(mpv, "ao", "null");
            MpvNative.mpv_set_option_string(mpv, "terminal", "no");
            if (MpvNative.mpv_initialize(mpv) < 0) return "Engine device names: engine failed to initialise";
            var list = MpvNative.GetPropertyString(mpv, "audio-device-list");
            // The list is returned as the engine's raw property string, not parsed.
            return "Engine device names:\n  " + (list ?? "(none reported)");
        }
        catch (Exception ex)
        {
            return "Engine device names: " + ex.Message;
        }
        finally
        {
            if (mpv != nint.Zero) MpvNative.TerminateDestroy(mpv);
        }
    }

    private static (bool Ok, string Detail) CheckChannelAlignment(int channels, int audioBytesPerSector)
    {
        // Every audio byte carries its channel in its value, so any break in the
        // rotation is visible from the outside rather than having to be inferred.
        var marks = new byte[channels];
        // The values 17, 34, 51 and so on are distinct for up to 15 channels. No two channels can
        // be confused.
        for (var c = 0; c < channels; c++) marks[c] = (byte)(17 * (c + 1));

        const int sectorCount = 8;
        var batch = new byte[sectorCount * 2048];
        var expected = new List<byte>();

        // The second batch starts at the byte the first batch left off on
        byte[] BuildBatch(int startFrameByte)
        {
            // The same buffer is reused for both batches, so it is cleared first. The expected
            // list keeps growing across both calls.
            Array.Clear(batch);
            var at = startFrameByte;
            for (var s = 0; s < sectorCount; s++)
            {
                var sector = s * 2048;
                // Each 2048-byte sector starts with a 3-byte header. The audio length is split
                // across the low 3 bits of byte 1 and all of byte 2, which gives an 11-bit length.
                // 2015 fits, because 2015 + 3 ≤ 2048.
                batch[sector] = 0x20;
                batch[sector + 1] = (byte)(0x10 | ((audioBytesPerSector >> 8) & 0x07));
                batch[sector + 2] = (byte)audioBytesPerSector;
                for (var i = 0; i < audioBytesPerSector; i++)
                {
                    var c = (at + i) % channels;
                    batch[sector + 3 + i] = marks[c];
                    expected.Add(marks[c]);
                }
                // This carries the channel phase into the next sector, since the per-sector length
                // need not be a multiple of the channel count.
                at = (at + audioBytesPerSector) % channels;
            }
            return batch;
        }

        // The first call establishes the rotation exactly as the stream does at
        // track start. The second has to continue it.
        using var extractor = new SacdSectorExtractor(channels);
        var first = extractor.Extract(BuildBatch(0));
        // The start phase of the second batch must equal the phase the first batch ended on, which
        // is 8 sectors of audio mod channels.
        var continuation = extractor.Extract(BuildBatch(8 * audioBytesPerSector % channels));

        var got = first.Concat(continuation).ToArray();
        if (got.Length == 0) return (false, "no audio extracted");

        // Any mismatch is a rotation fault.
        var compare = expected;
        for (var i = 0; i < got.Length; i++)
        {
            // The extractor may hold back a partial frame, so got can be shorter than expected.
            // Only the extracted prefix is compared, and the rest is reported as carried.
            if (got[i] != compare[i]) return (false, $"channel order breaks at byte {i}: expected 0x{compare[i]:X2}, got 0x{got[i]:X2}");
        }
        return (true, $"{got.Length} bytes verified, {compare.Count - got.Length} carried");
    }

    /// <summary>Open an image and extract a sample of audio from each area,
    /// reporting whether the DST path produces sound</summary>
    public static string ProbeSacd(string path, int batches = 16)
    {
        var report = new StringBuilder();
        report.AppendLine($"SACD probe: {path}");
        report.AppendLine($"DST decoder available: {DstDecoder.IsAvailable}");

        SacdImage image;
        try
        {
            // Any path starting with http is treated as a URL and needs range requests. A null
            // from TryOpen becomes an IOException so it is reported like any other open failure.
            image = path.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? SacdImage.Open(HttpRangeStream.TryOpen(path)
                    ?? throw new IOException("the server does not support range requests"))
                : SacdImage.Open(path);
        }
        catch (Exception ex)
        {
            report.AppendLine($"  Could not open: {ex.Message}");
            return report.ToString();
        }

        using (image)
        {
            report.AppendLine($"  Album: {image.AlbumTitle ?? "(none)"} / {image.AlbumArtist ?? "(none)"}");
            foreach (var area in image.Areas)
            {
                report.AppendLine();
                report.AppendLine($"  Area: {area.Describe()}");
                report.AppendLine($"    frame format : {area.FrameFormat} " +
                                  $"({(area.IsCompressed ? "DST" : "raw DSD")} per the TOC)");
                report.AppendLine($"    audio        : LSN {area.AudioStartLsn}, {area.AudioLengthLsn} sectors");
                report.AppendLine($"    duration     : {area.Duration:hh\\:mm\\:ss}");
                report.AppendLine($"    tracks       : {area.Tracks.Count}");
                foreach (var t in area.Tracks.Take(4))
                    report.AppendLine($"      {t.Index,2}. LSN {t.StartLsn}+{t.LengthLsn}  {t.Start:hh\\:mm\\:ss} for {t.Duration:hh\\:mm\\:ss}");
                if (area.Tracks.Count > 4) report.AppendLine($"      … {area.Tracks.Count - 4} more");

                report.Append(ProbeArea(image, area, batches));
                // This reopens the image separately for each area, selecting multichannel or
                // stereo by the area's kind.
                report.Append(ProbeDsfStream(path, area.Kind == SacdAreaKind.Multichannel));
            }
        }
        return report.ToString();
    }

    /// <summary>Reopen the image and read its DSF header and payload the way
    /// playback will. If the header is wrong or the decoder is not delivering,
    /// the stream plays as silence.</summary>
    private static string ProbeDsfStream(string path, bool multichannel)
    {
        var report = new StringBuilder();
        try
        {
            // FileShare.ReadWrite lets the probe open an image that another reader already holds.
            Stream? input = path.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? HttpRangeStream.TryOpen(path)
                : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (input is null)
            {
                report.AppendLine("    dsf stream   : could not reopen the image");
                return report.ToString();
            }

            var image = SacdImage.Open(input);
            var area = image.SelectArea(multichannel);
            if (area is null)
            {
                // Disposed here only because no stream was created to take it over.
                image.Dispose();
                report.AppendLine("    dsf stream   : no area to open");
                return report.ToString();
            }

            using var stream = new SacdDsfStream(image, area, null);

            var header = new byte[92];
            // The 92 bytes match the DSF header layout written by BuildDsf: channel count at 52,
            // rate at 56, bits per sample at 60, samples per channel at 64.
            stream.ReadExactly(header);
            var magic = Encoding.ASCII.GetString(header, 0, 4);
            var fChannels = BitConverter.ToUInt32(header, 52);
            var fRate = BitConverter.ToUInt32(header, 56);
            var fBits = BitConverter.ToUInt32(header, 60);
            var fSamples = BitConverter.ToUInt64(header, 64);
            report.AppendLine($"    dsf header   : \"{magic}\" {fChannels}ch {fRate} Hz " +
                              $"bps={fBits} ({(fBits == 8 ? "MSB-first" : "LSB-first")}) " +
                              $"{fSamples:N0} samples/ch");

            var payload = new byte[1024 * 1024];
            var read = 0;
            // Read may return fewer bytes than asked, so this loops until 1 MiB arrives or the
            // stream ends.
            while (read < payload.Length)
            {
                var got = stream.Read(payload.AsSpan(read));
                if (got <= 0) break;
                read += got;
            }
            report.AppendLine($"    dsf audio    : {read:N0} bytes read of {payload.Length:N0} requested");
            if (stream.DecoderUnavailable) report.AppendLine("    dsf audio    : STOPPED — the DST decoder could not be loaded");

            // DSD silence is the idle pattern 0x69. A stream made of those and nothing
            // else decodes to silence, which sounds exactly like a bug.
            var idle = payload.Take(read).Count(b => b == 0x69);
            // The result is 0% when nothing was read. SILENT is reported only when every byte read
            // was the idle pattern.
            report.AppendLine($"    dsf content  : {(read > 0 ? 100.0 * idle / read : 0.0):F1}% idle pattern " +
                              $"({(idle == read && read > 0 ? "SILENT — suspect" : "carries signal")})");
        }
        catch (Exception ex)
        {
            report.AppendLine($"    dsf stream   : FAILED — {ex.Message}");
        }
        return report.ToString();
    }

    private static string ProbeArea(SacdImage image, SacdArea area, int batches)
    {
        var sb = new StringBuilder();
        using var extractor = new SacdSectorExtractor(area.Channels);
        var buffer = new byte[65536];
        var lsn = area.AudioStartLsn;
        var end = area.AudioStartLsn + area.AudioLengthLsn;
        long extracted = 0;
        var emptyBatches = 0;

        // Stops after the requested number of batches or at the end of the audio area, whichever
        // comes first.
        for (var b = 0; b < batches && lsn < end; b++)
        {
            // At most 32 sectors × 2048 = 65536 bytes, the buffer size. The cast to int happens
            // after Math.Min, so a large remaining span cannot overflow it.
            var sectors = (int)Math.Min(32u, end - lsn);
            var read = image.ReadSectors(lsn, buffer.AsSpan(0, sectors * 2048));
            if (read <= 0) break;
            // The position advances by whole sectors actually read. A short read moves forward
            // only that far.
            lsn += (uint)(read / 2048);

            try
            {
                var got = extractor.Extract(buffer.AsSpan(0, read));
                extracted += got.Length;
                // A batch can yield nothing while the extractor is still accumulating a frame. An
                // occasional empty batch is therefore expected.
                if (got.Length == 0) emptyBatches++;
            }
            catch (Exception ex)
            {
                sb.AppendLine($"    extract      : FAILED — {ex.Message}");
                return sb.ToString();
            }
        }

        var consumed = lsn - area.AudioStartLsn;
        sb.AppendLine($"    extracted    : {extracted:N0} bytes of DSD from {consumed} sectors");
        sb.AppendLine($"    sectors      : {extractor.DstSectorsSeen} DST, {extractor.RawSectorsSeen} raw");
        if (extractor.SawCompressedAudio)
        {
            sb.AppendLine($"    DST frames   : {extractor.FramesDecoded} decoded, {extractor.FramesFailed} failed");
            if (extractor.LastDecodeError.Length > 0)
                sb.AppendLine($"    last error   : {extractor.LastDecodeError}");
        }
        if (extractor.DecoderUnavailable)
            sb.AppendLine("    decoder      : MISSING — sacddst.dll did not load");
        if (emptyBatches > 0)
            sb.AppendLine($"    empty batches: {emptyBatches} (normal for a few; every batch means trouble)");

        // DSD64 carries 352800 bytes per second per channel
        var seconds = (double)extracted / (352_800 * area.Channels);
        sb.AppendLine($"    that is      : {seconds:F2} s of audio");
        sb.AppendLine($"    verdict      : {(extracted > 0 ? "PLAYABLE" : "NO AUDIO EXTRACTED")}");
        return sb.ToString();
    }
}
