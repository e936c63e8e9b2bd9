using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Services;
using FenleNo.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;

namespace FenleNo
{
    public partial class App
    {
        /// <summary>The media services: thumbnails, previews and the launcher.</summary>
        static partial void AddMediaServices(IServiceCollection services)
        {
            services.AddSingleton<RawPreviewService>();
            // It posts its results to the UI thread, whose queue the first resolution (from a page)
            // runs on.
            services.AddSingleton(sp => new VideoThumbnailService(
                sp.GetRequiredService<GrpcClientService>(), sp.GetRequiredService<BackendService>(),
                sp.GetRequiredService<RawPreviewService>(), DispatcherQueue.GetForCurrentThread()));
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
