using FenleNo.Core.Media;
using FenleNo.Core.Media.Live;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Pages;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo
{
    public partial class App
    {
        /// <summary>The engine's gRPC client, as the search dialog takes it.</summary>
        public static GrpcClientService CloudService => Services.GetRequiredService<GrpcClientService>();

        /// <summary>The services that stand on the engine's gRPC client.</summary>
        static partial void AddEngineServices(IServiceCollection services)
        {
            services.AddSingleton<GrpcClientService>();
            services.AddSingleton<UploadQueueService>();
            services.AddSingleton<DownloadQueueService>();
            services.AddSingleton<RecentFilesStore>();
            // No provider's authorize address or client id stands in the sources, so none is given.
            services.AddSingleton(sp => new OAuthLoopbackService(
                sp.GetRequiredService<GrpcClientService>(), Array.Empty<OAuthProvider>()));
            services.AddSingleton<PreviewImageLoader>();
            services.AddSingleton<LoginViewModel>();
            services.AddSingleton<FilesViewModel>();
            services.AddSingleton<TransfersViewModel>();
            services.AddSingleton<MountsViewModel>();
            services.AddSingleton<DevicesViewModel>();
            services.AddSingleton<DashboardViewModel>();
            services.AddSingleton<MediaClientSession>();
            services.AddSingleton<MediaSourceResolver>();
            services.AddSingleton<RawPreviewService>();
            // Thumbnails are posted to the UI thread, whose queue the first resolution (from a page)
            // runs on.
            services.AddSingleton(sp => new VideoThumbnailService(
                sp.GetRequiredService<GrpcClientService>(), sp.GetRequiredService<BackendService>(),
                sp.GetRequiredService<RawPreviewService>(), DispatcherQueue.GetForCurrentThread()));
            services.AddSingleton<LiveTranslationSettings>();
            // The AI subtitle queue posts its progress to the UI thread, whose queue the first
            // resolution (from a page) runs on.
            services.AddSingleton(sp => new SubtitleGenerationManager(
                sp.GetRequiredService<GrpcClientService>(), sp.GetRequiredService<MediaSourceResolver>(),
                sp.GetRequiredService<LiveTranslationSettings>(), DispatcherQueue.GetForCurrentThread()));
        }

        /// <summary>
        /// Asks before signing out; on yes the engine signs out and the main window goes back to the
        /// login page. A refused sign-out is shown and changes nothing.
        /// </summary>
        public static async Task ConfirmAndSignOutAsync()
        {
            if (MainWindow is not FenleNo.MainWindow window || window.Content.XamlRoot is not { } root)
                return;

            var confirm = new ContentDialog
            {
                XamlRoot = root,
                RequestedTheme = ThemeService.Effective,
                Title = Loc.T("Settings_SignOut"),
                Content = Loc.T("Settings_SignOutConfirm"),
                PrimaryButtonText = Loc.T("Settings_SignOut"),
                CloseButtonText = Loc.T("Common_Cancel"),
                DefaultButton = ContentDialogButton.Close,
            };
            if (await confirm.ShowAsync() != ContentDialogResult.Primary)
                return;

            var error = await SignOutAsync(
                Services.GetRequiredService<GrpcClientService>(),
                Services.GetRequiredService<AppState>(),
                Services.GetRequiredService<BackendService>());
            if (error is not null)
            {
                await new ContentDialog
                {
                    XamlRoot = root,
                    RequestedTheme = ThemeService.Effective,
                    Title = Loc.T("Settings_SignOut"),
                    Content = error,
                    CloseButtonText = Loc.T("Common_OK"),
                }.ShowAsync();
                return;
            }
            // The account's players and viewers go with it.
            Services.GetRequiredService<FenleNo.Media.MediaLauncher>().CloseAll();
            window.RootFrame.Navigate(typeof(LoginPage));
        }

        /// <summary>
        /// Signs the engine out, then ends the session here: the push stream stops, the shared state
        /// is reset and the client goes back to the engine's own device token. Returns null on
        /// success, else the engine's message (and nothing is changed).
        /// </summary>
        internal static async Task<string?> SignOutAsync(GrpcClientService grpc, AppState state, BackendService backend)
        {
            var (ok, error) = await grpc.LogoutAsync();
            if (!ok)
                return string.IsNullOrEmpty(error) ? Loc.T("Common_UnknownError") : error;

            state.StopPushMessages();
            state.NotifyLoggedOut();
            grpc.SetToken(backend.DeviceToken);
            return null;
        }
    }
}
