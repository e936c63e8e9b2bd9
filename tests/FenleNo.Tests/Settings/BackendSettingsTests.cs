/*
 * Checks the settings and webhook calls on GrpcClientService against a live backend. The first
 * test saves a full SystemSettings. It then sends several messages that each set only one or two
 * fields, and reads everything back to show that the fields left out were kept. The second test
 * adds a webhook config under a fresh name and shows that a second add under that name fails with
 * a message. It then removes the config.
 */
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNoSrv.Protos;
using Xunit;

namespace FenleNo.Tests.Settings;

/// <summary>
/// The Settings page's backend jobs through the GrpcClientService calls SettingsViewModel makes
/// (SaveAsync/LoadAsync, SaveWebhookAsync, RemoveWebhookCommand). SettingsViewModel itself can't be
/// made here: its constructor reads Loc, which needs the Windows resource runtime.
/// </summary>
[Collection("Backend")]
public class BackendSettingsTests(BackendFixture backend)
{
    [Fact]
    public async Task SettingsSavedAreReadBackAndAPartialSaveKeepsTheRest()
    {
        ShellSession.Connect(backend);
        // The saves go through this client, but the read-back at the end goes through
        // backend.Client instead.
        var grpc = ShellSession.Grpc;
        var saved = new SystemSettings
        {
            DirCacheTimeToLiveSecs = 90,
            MaxDownloadSpeedKBytesPerSecond = 1536,
            MaxPreProcessTasks = 3,
            UseTempFileForCrossCloudCopy = true,
            ProcessBlackList = new StringList { Values = { "indexer.exe" } },
            UploadIgnoredExtensions = new StringList { Values = { "tmp" } },
        };
        Assert.True(await grpc.SetSystemSettingsAsync(saved));

        // What SaveDiskCacheMaxAsync (0 is no limit) and the archive folder dialogs send alone.
        Assert.True(await grpc.SetSystemSettingsAsync(new SystemSettings { FileBufferDiskCacheMaxBytes = 1 << 30 }));
        Assert.True(await grpc.SetSystemSettingsAsync(new SystemSettings { FileBufferDiskCacheMaxBytes = 0 }));
        Assert.True(await grpc.SetSystemSettingsAsync(new SystemSettings { ArchiveFoldersEnabled = true }));
        // The read-back expects false and 5 from this one message, after the true sent just before
        // it.
        Assert.True(await grpc.SetSystemSettingsAsync(new SystemSettings { ArchiveFoldersEnabled = false, ArchiveCacheMaxBytes = 5 }));

        var read = await backend.Client.GetSystemSettingsAsync();
        Assert.Equal(saved.DirCacheTimeToLiveSecs, read!.DirCacheTimeToLiveSecs);
        Assert.Equal(saved.MaxDownloadSpeedKBytesPerSecond, read.MaxDownloadSpeedKBytesPerSecond);
        Assert.Equal(saved.MaxPreProcessTasks, read.MaxPreProcessTasks);
        Assert.True(read.UseTempFileForCrossCloudCopy);
        // StringList is a protobuf message, so Assert.Equal compares the values it holds, not the
        // references.
        Assert.Equal(saved.ProcessBlackList, read.ProcessBlackList);
        Assert.Equal(saved.UploadIgnoredExtensions, read.UploadIgnoredExtensions);
        // The tuple holds the three fields the partial saves touched: the disk cache limit back at
        // 0, archive folders off and the archive cache at 5.
        Assert.Equal((0UL, false, 5UL), (read.FileBufferDiskCacheMaxBytes, read.ArchiveFoldersEnabled, read.ArchiveCacheMaxBytes));
    }

    [Fact]
    public async Task AWebhookIsAddedRefusedUnderATakenNameAndRemoved()
    {
        ShellSession.Connect(backend);
        var grpc = ShellSession.Grpc;
        // The GUID keeps this config name from clashing with configs already on the backend.
        var name = $"hook{Guid.NewGuid():N}.toml";
        // The stored config is later compared with this template string exactly.
        var template = await grpc.GetWebhookConfigTemplateAsync();

        Assert.True((await grpc.AddWebhookConfigAsync(name, template)).success);
        // A refused save comes back with the message WebhookDialog shows.
        var (ok, message) = await grpc.AddWebhookConfigAsync(name, template);
        Assert.False(ok);
        Assert.NotEmpty(message);
        // The refused second add must not disturb the first: the listed config still has the
        // template as its content.
        Assert.Contains(await grpc.GetWebhookConfigsAsync(), w => w.FileName == name && w.Content == template);

        Assert.True((await grpc.RemoveWebhookConfigAsync(name)).success);
        Assert.DoesNotContain(await grpc.GetWebhookConfigsAsync(), w => w.FileName == name);
    }
}
