using System.Reflection;
using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using Xunit;

namespace FenleNo.Tests.Tasks;

[Collection("Backend")]
public class ProgressSyncTests(BackendFixture backend)
{
    // A paid account's position saved on one device goes up to the sync folder (read back through its
    // download address) and is read by the same account on another device.
    [Fact]
    public async Task APositionSavedOnOneDeviceIsReadOnAnother()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-sync-1");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-sync-1");
        ShellSession.Grpc.SetToken(token);
        ShellSession.State.IsLoggedIn = true;
        await backend.GrantPlanAsync(user);
        await ProFeatureGate.Shared.RefreshAsync(ShellSession.Grpc);
        var storage = "/sync" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", storage[1..]);
        var video = "/films" + Guid.NewGuid().ToString("N")[..8] + "/a.mkv";
        using var pushes = new CancellationTokenSource();
        try
        {
            await FeedUploadOutcomesAsync(storage, pushes.Token);
            var thisDevice = new GrpcProgressSyncBackend(ShellSession.Grpc, backend.Backend, ShellSession.State);
            await StartDeviceAsync(thisDevice);
            ProgressStore.BeginVideo(video, 0, 0);
            ProgressStore.SaveVideo(video, 120_000, 3_600_000);
            await ProgressSyncService.EnableAsync(storage);

            await StartDeviceAsync(OtherMachine.Of(thisDevice));
            await ProgressSyncService.EnableAsync(storage);

            Assert.Equal(120_000L, ProgressStore.Video(video)?.PositionMs);
        }
        finally
        {
            pushes.Cancel();
            ProgressSyncService.ResetForTests();
            // The gate is process-wide: closed again as a sign-out closes it.
            ProFeatureGate.Shared.Update(null);
            ShellSession.State.IsLoggedIn = false;
            await ShellSession.Grpc.LogoutAsync();
        }
    }

    /// <summary>A device with its own progress store, as the program starts it once signed in.</summary>
    private static async Task StartDeviceAsync(IProgressSyncBackend device)
    {
        ProgressSyncService.ResetForTests();
        ProgressStore.ResetForTests(Path.Combine(Path.GetTempPath(), "fenleno-tests-" + Guid.NewGuid().ToString("N")));
        await ProgressSyncService.StartForTestsAsync(device);
    }

    /// <summary>
    /// What MainWindow's push handler does with upload status changes (uploads wait for them), from once the
    /// stream listens: a folder made in <paramref name="folder"/> is reported on it.
    /// </summary>
    private static async Task FeedUploadOutcomesAsync(string folder, CancellationToken ct)
    {
        var listening = new TaskCompletionSource();
        _ = Task.Run(async () =>
        {
            try
            {
                await foreach (var msg in ShellSession.Grpc.SubscribePushMessagesAsync(ct))
                {
                    listening.TrySetResult();
                    if (msg.TransferTaskStatus is { } status)
                        CloudUploadWatcher.Record(status.UploadFileStatusChanges.Select(u => new UploadTask
                        {
                            DestinationPath = u.DestPath,
                            Status = (UploadStatus)(int)u.StatusEnum,
                        }));
                }
            }
            catch (Exception) when (ct.IsCancellationRequested) { }
        });
        for (var i = 0; !listening.Task.IsCompleted && i < 50; i++)
        {
            await ShellSession.Grpc.CreateFolderAsync(folder, "ping" + i);
            await Task.WhenAny(listening.Task, Task.Delay(100));
        }
    }

    /// <summary>The same account on another machine: the app's backend answering another machine id.</summary>
    public class OtherMachine : DispatchProxy
    {
        private IProgressSyncBackend _inner = null!;

        public static IProgressSyncBackend Of(IProgressSyncBackend inner)
        {
            var proxy = Create<IProgressSyncBackend, OtherMachine>();
            ((OtherMachine)(object)proxy)._inner = inner;
            return proxy;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == nameof(IProgressSyncBackend.MachineIdAsync)
                ? Task.FromResult("other-machine")
                : method.Invoke(_inner, args);
    }
}
