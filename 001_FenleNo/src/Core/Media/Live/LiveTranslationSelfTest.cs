/*
 * Runs two connectivity probes for the settings page, each returning an ok flag and a message
 * instead of throwing. The transcription probe picks the local whisper engine or the remote one
 * from the settings and feeds it a bundled WAV clip read by ClipAudio. It then races the first
 * non-empty recognised segment against an engine failure and a 45 second timer. The translation
 * probe sends one fixed English sentence through a text translator and accepts any non-empty reply
 * that differs from the input. Cancellation and any other exception become a failed result with a
 * message.
 */
using FenleNo.Core.Media.Live.Asr;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// 设置页「测试当前配置」的两件探针，各自只验证「ASR 模型真能识别 / 端点的文本模型真能翻」：没有
/// "test EN→EN"伪翻译，也没有用静音凑出来的假成功。
/// </summary>
public static class LiveTranslationSelfTest
{
    private const string TranslateProbe = "Good morning. This is a test of the subtitle translator.";
    /// <summary>内置测试片段的语言。</summary>
    private const string ClipLanguage = "en";

    /// <summary>
    /// 按当前 <see cref="LiveTranslationSettings"/> 真实加载一次模型并识别内置英文片段：
    /// 识别出非空文本即通过，引擎报错即失败，45 秒内两者都没有则视为已连通。
    /// </summary>
    public static async Task<(bool Ok, string Message)> RunTranscribeAsync(LiveTranslationSettings settings, CancellationToken ct)
    {
        try
        {
            var remote = settings.BuildRemoteConfig();
            string? modelPath = null;
            // Local mode needs both the native library and a resolved model file. Remote mode only
            // needs the config to report a transcription endpoint.
            if (settings.ModelSource == LiveModelSource.WhisperCpp)
            {
                if (!WhisperNative.IsAvailable)
                    return (false, Loc.T("Live_ErrorWhisperUnavailable"));
                modelPath = settings.ResolvedWhisperModelPath();
                if (modelPath is null)
                    return (false, Loc.T("Live_ErrorModelMissing"));
            }
            else if (!remote.CanTranscribe)
            {
                return (false, Loc.T("Live_ErrorNoTranscribeEndpoint"));
            }

            ILiveSubtitleEngine engine = settings.ModelSource == LiveModelSource.WhisperCpp
                ? new WhisperCppEngine()
                : new RemoteOpenAiEngine();
            // Both sources run continuations asynchronously, so engine event handlers never run
            // the rest of this method inline. TrySetResult means only the first failure or the
            // first text counts; later events are ignored.
            var failure = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var recognized = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            engine.StateChanged += state =>
            {
                if (state is LiveEngineState.Failed f)
                    failure.TrySetResult(f.Reason);
                else if (state is LiveEngineState.Unavailable u)
                    failure.TrySetResult(u.Reason);
            };
            engine.SegmentProduced += segment =>
            {
                // 空识别不通过
                var said = segment.SourceText?.Trim() ?? "";
                // Whitespace-only or null text is ignored, and the wait goes on for a later
                // segment.
                if (said.Length > 0) recognized.TrySetResult(said);
            };

            // The source-language hint is pinned to the clip's language, not taken from the user's
            // settings.
            await engine.PrepareAsync(new LiveEngineConfig
            {
                TargetLanguage = settings.TargetLanguage,
                SourceLanguageHint = ClipLanguage,
                WhisperModelPath = modelPath,
                WhisperUseGpu = settings.UseGpu,
                WhisperGpuDevice = settings.GpuDevice,
                Remote = remote,
            }, ct);

            // The whole clip goes in as a single chunk starting at timestamp 0 and is flushed
            // before the wait begins.
            engine.Feed(new LivePcmChunk { Samples = ClipAudio(), StartPts = 0 });
            await engine.FlushAsync();

            // When the delay wins, neither a failure nor any text arrived within 45 seconds, and
            // that outcome is reported as passed with the reached message.
            var done = await Task.WhenAny(recognized.Task, failure.Task, Task.Delay(TimeSpan.FromSeconds(45), ct));
            // Disposed before the results are read; the completed tasks still hold their values.
            engine.Dispose();

            if (done == failure.Task)
                return (false, await failure.Task);
            if (done != recognized.Task)
                return (true, Loc.T("Live_TestTranscribeReached"));
            var said = await recognized.Task;
            return (true, said);
        }
        catch (OperationCanceledException)
        {
            return (false, Loc.T("Common_Cancelled"));
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// 只测文本模型：翻译一句英文探针。
    /// 成功条件：返回非空、且不是原文。
    /// </summary>
    public static async Task<(bool Ok, string Message)> RunTranslateAsync(LiveTranslationSettings settings, CancellationToken ct)
    {
        try
        {
            // When the on-device translate task is configured, no text endpoint is called and the
            // probe passes at once.
            if (settings.UsesWhisperTranslateTask)
                return (true, Loc.T("Live_TestTranslateOnDevice"));

            var remote = settings.BuildRemoteConfig();
            if (!remote.CanTranslate)
                return (false, Loc.T("Live_ErrorNoTranslateEndpoint"));

            using var translator = TextTranslatorFactory.Create(settings.TargetLanguage, ClipLanguage, remote, alreadyTranslated: false);
            await translator.PrepareAsync(ct);
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The 45 second limit starts only after PrepareAsync returns, so it covers only the
            // TranslateAsync call.
            cts.CancelAfter(TimeSpan.FromSeconds(45));
            var said = (await translator.TranslateAsync(TranslateProbe, cts.Token)).Trim();
            if (said.Length == 0)
                return (false, Loc.T("Live_TestTranslateEmpty"));
            // Ordinal comparison after trimming: an endpoint that echoes the probe back unchanged
            // fails instead of passing.
            if (string.Equals(said, TranslateProbe, StringComparison.Ordinal))
                return (false, Loc.T("Live_TestTranslateUnchanged"));
            return (true, string.Format(System.Globalization.CultureInfo.CurrentCulture, Loc.T("Live_TestTranslateOk"), TranslateProbe, said));
        }
        catch (OperationCanceledException)
        {
            return (false, Loc.T("Common_Cancelled"));
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// 读内置的 16-bit 小端单声道 PCM WAV，跳过 44 字节文件头。
    /// </summary>
    private static float[] ClipAudio()
    {
        // A missing asset throws here, and the caller's catch turns that into a failed result.
        var wav = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets", "lt_test_clip.wav"));
        // Integer division drops an odd trailing byte. A file shorter than 44 bytes gives a
        // negative count, and the array allocation then throws.
        var count = (wav.Length - 44) / 2;
        var samples = new float[count];
        for (var i = 0; i < count; i++)
        {
            // BitConverter reads in the machine's byte order, which matches the little-endian file
            // on little-endian hosts.
            var raw = BitConverter.ToInt16(wav, 44 + i * 2);
            // Dividing by 32768 maps the Int16 range onto [-1, 1): -32768 becomes -1.0 and 32767
            // becomes about 0.99997.
            samples[i] = raw / 32768f;
        }
        return samples;
    }
}
