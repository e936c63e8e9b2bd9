using System.Runtime.InteropServices;
using Whisper.net;
using Whisper.net.LibraryLoader;

namespace FenleNo.Core.Media.Live.Asr;

/// <summary>
/// whisper.cpp through Whisper.net and its native runtime: loading a ggml
/// model, transcribing 16 kHz mono windows, and letting the model go. A loaded
/// model is handed out as an opaque handle.
/// </summary>
public static class WhisperNative
{
    /// <summary>One transcribed segment, in seconds from the start of the window.</summary>
    public sealed record Segment(string Text, double StartSeconds, double EndSeconds, float NoSpeechProbability);

    private static readonly Lazy<bool> Available = new(() =>
    {
        try
        {
            // Loads the native library, or throws when none serves this machine.
            return !string.IsNullOrEmpty(WhisperFactory.GetRuntimeInfo());
        }
        catch (Exception)
        {
            return false;
        }
    });

    /// <summary>Whether a whisper.cpp runtime can be loaded in this process.</summary>
    public static bool IsAvailable => Available.Value;

    /// <summary>
    /// Loads the model at <paramref name="path"/>; <paramref name="gpuDevice"/> is a device index,
    /// empty for the first. Null when the model cannot be loaded.
    /// </summary>
    public static (nint Model, bool OnGpu)? Load(string? path, bool useGpu, string gpuDevice)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        try
        {
            var factory = WhisperFactory.FromPath(path, new WhisperFactoryOptions
            {
                UseGpu = useGpu,
                GpuDevice = int.TryParse(gpuDevice, out var device) ? device : 0,
            });
            var onGpu = useGpu && RuntimeOptions.LoadedLibrary is not (null or RuntimeLibrary.Cpu or RuntimeLibrary.CpuNoAvx);
            return (GCHandle.ToIntPtr(GCHandle.Alloc(new Model(factory))), onGpu);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static void Unload(nint model)
    {
        if (model == nint.Zero)
        {
            return;
        }
        var handle = GCHandle.FromIntPtr(model);
        (handle.Target as Model)?.Dispose();
        handle.Free();
    }

    /// <summary>
    /// Transcribes the first <paramref name="count"/> samples; <paramref name="language"/> null
    /// lets whisper detect it, and <paramref name="translate"/> asks for English.
    /// </summary>
    public static List<Segment> Transcribe(nint model, float[] samples, int count, string? language,
        bool translate, int threads)
    {
        var loaded = (Model)GCHandle.FromIntPtr(model).Target!;
        var processor = loaded.ProcessorFor(language ?? "auto", translate, threads);
        var window = count == samples.Length ? samples : samples[..count];
        var segments = new List<Segment>();
        foreach (var s in processor.ProcessAsync(window).ToBlockingEnumerable())
        {
            segments.Add(new Segment(s.Text, s.Start.TotalSeconds, s.End.TotalSeconds, s.NoSpeechProbability));
        }
        return segments;
    }

    // The factory and the processor last used with it, kept while the
    // language, task and thread count stay the same.
    private sealed class Model(WhisperFactory factory) : IDisposable
    {
        private WhisperProcessor? _processor;
        private (string Language, bool Translate, int Threads) _settings;

        public WhisperProcessor ProcessorFor(string language, bool translate, int threads)
        {
            var wanted = (language, translate, threads);
            if (_processor is not null && _settings == wanted)
            {
                return _processor;
            }
            _processor?.Dispose();
            var builder = factory.CreateBuilder().WithLanguage(language).WithThreads(threads);
            if (translate)
            {
                builder = builder.WithTranslate();
            }
            _processor = builder.Build();
            _settings = wanted;
            return _processor;
        }

        public void Dispose()
        {
            _processor?.Dispose();
            factory.Dispose();
        }
    }
}
