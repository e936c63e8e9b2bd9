using FenleNo.Core.Media.Diagnostics;
using FenleNo.Media;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo
{
    public partial class App
    {
        /// <summary>The launcher that opens files in their viewer or player.</summary>
        static partial void AddMediaServices(IServiceCollection services)
        {
            services.AddSingleton<MediaLauncher>();
        }

        /// <summary>Opens local files in the viewer or player their kind calls for.</summary>
        static partial void OpenWithLauncher(IReadOnlyList<string> paths)
        {
            var launcher = Services.GetRequiredService<MediaLauncher>();
            _ = OpenEachAsync();

            async Task OpenEachAsync()
            {
                foreach (var path in paths)
                {
                    try
                    {
                        if (await launcher.OpenLocalAsync(path) is { } error)
                            DebugLog($"Open {path}: {error}");
                    }
                    catch (Exception ex) { LogException(ex); }
                }
            }
        }

        /// <summary>
        /// The media self-test (--media-selftest [path]): the media log collects to the self-test
        /// file, and the given file opens in the player so the whole pipeline writes its trace.
        /// </summary>
        static partial void RunMediaSelfTest()
        {
            MediaLog.Write($"[selftest] start, path: {MediaSelfTestPath ?? "(none)"}");
            if (string.IsNullOrEmpty(MediaSelfTestPath))
                return;
            _ = OpenAsync(MediaSelfTestPath);

            static async Task OpenAsync(string path)
            {
                try
                {
                    var error = await Services.GetRequiredService<MediaLauncher>().OpenLocalAsync(path);
                    MediaLog.Write(error is null ? "[selftest] opened " + path : "[selftest] open failed: " + error);
                }
                catch (Exception ex)
                {
                    MediaLog.Write("[selftest] open threw: " + ex);
                }
            }
        }
    }
}
