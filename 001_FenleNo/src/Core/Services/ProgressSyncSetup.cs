/*
 * Wires up progress sync. InitializeStore sets how legacy progress is imported, points the store
 * at the backend's working directory and installs subtitle sync. Start builds a backend from the
 * DI container, then refreshes the Pro gate before starting the sync service. A static flag limits
 * the event subscriptions to the first Start call, while every call still builds a new backend and
 * starts the service again.
 */
using System.Reflection;
using FenleNo.Core.ProgressSync;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.Core.Services;

/// <summary>
/// 进度同步的装配：启动后台服务，Pro 状态或登录状态变化时通知服务。
/// </summary>
public static class ProgressSyncSetup
{
    /// <summary>
    /// Set on the first Start call so the Pro and login handlers are never attached twice.
    /// </summary>
    private static bool _observing;

    /// <summary>设置旧进度的导入方式并初始化进度存储。</summary>
    public static void InitializeStore(SettingsStore settings)
    {
        // The lambda captures settings and takes a new snapshot each time an import runs, not at
        // setup time.
        ProgressStore.LegacyImport = (account, deviceId) =>
            LegacyProgressImport.Import(account, deviceId, settings.Snapshot(), "\0off");
        ProgressStore.Init(BackendService.WorkingDirectory);
        SideloadedSubtitlesSync.Install();
    }

    /// <summary>登录后调用一次。</summary>
    public static void Start()
    {
        var sp = App.Services;
        var grpc = sp.GetRequiredService<GrpcClientService>();
        var appState = sp.GetRequiredService<AppState>();
        var backend = new GrpcProgressSyncBackend(grpc, sp.GetRequiredService<BackendService>(), appState);
        if (!_observing)
        {
            _observing = true;
            ProFeatureGate.Shared.PropertyChanged += (_, _) => ProgressSyncService.OnProStatusChanged();
            appState.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(AppState.IsLoggedIn)) ProgressSyncService.OnAccountChanged();
            };
        }
        // The task is discarded, so an exception in StartAsync never reaches the caller of Start.
        _ = StartAsync(grpc, backend); // fire-and-forget
    }

    private static async Task StartAsync(GrpcClientService grpc, GrpcProgressSyncBackend backend)
    {
        // The gate is refreshed before the service starts, so the service sees the current Pro
        // state from the start.
        await ProFeatureGate.Shared.RefreshAsync(grpc);
        ProgressSyncService.Start(backend, AppVersion(), Environment.MachineName);
    }

    /// <summary>
    /// Returns an empty string when the entry assembly or its informational version attribute is
    /// missing.
    /// </summary>
    private static string AppVersion() =>
        Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
}
