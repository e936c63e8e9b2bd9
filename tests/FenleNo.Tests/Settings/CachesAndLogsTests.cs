/*
 * Sets a disk cache limit and an eviction strategy and reads both back through the cache stats. It
 * then adds a cache rule on a fresh folder, finds it in the rule list and removes it. A second
 * test lists the backend's log files and checks that each listed local path exists on this
 * machine. That check holds only when the backend runs on the same host as the tests.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNoSrv.Protos;
using Xunit;

namespace FenleNo.Tests.Settings;

/// <summary>
/// The disk cache's limit, eviction and folder rules and the log files, through the wrappers
/// SettingsViewModel calls (SaveDiskCacheMaxAsync, ApplyEvictionStrategyAsync, Save/RemoveDiskCacheFolderAsync,
/// LoadDiskCacheAsync, LoadLogFilesAsync); SettingsViewModel itself reads Loc when it is made.
/// </summary>
[Collection("Backend")]
public class CachesAndLogsTests(BackendFixture backend)
{
    [Fact]
    public async Task TheDiskCachesLimitEvictionAndAFolderRuleAreReadBackAndTheRuleRemoved()
    {
        ShellSession.Connect(backend);
        var grpc = ShellSession.Grpc;
        // Eight hex characters of a GUID give a folder name unlikely to clash, and the rule is
        // keyed by this folder's path.
        var folder = "d" + Guid.NewGuid().ToString("N")[..8];
        await grpc.CreateFolderAsync("/", folder);

        // 2UL << 30 is 2 GiB, and the stats must report it as MaxBytes with HasLimit true.
        Assert.True(await grpc.SetSystemSettingsAsync(new SystemSettings { FileBufferDiskCacheMaxBytes = 2UL << 30 }));
        Assert.True((await grpc.SetDiskCacheEvictionStrategyAsync(EvictionStrategy.LargestFirst)).success);
        var stats = (await grpc.GetFileBufferDiskCacheStatsAsync())!;
        Assert.Equal((2UL << 30, true, EvictionStrategy.LargestFirst), (stats.MaxBytes, stats.HasLimit, stats.EvictionStrategy));

        // 1 << 20 is 1 MiB. The size, the include mode and the single extension are each checked
        // as stored.
        var rule = new DiskCacheFolderRule { Path = "/" + folder, MaxFileSize = 1 << 20, FilterMode = ExtensionFilterMode.FilterInclude, Extensions = ["mkv"] };
        Assert.True((await grpc.SetFolderDiskCacheRuleAsync(rule)).success);
        var listed = Assert.Single(await grpc.ListDiskCacheFolderRulesAsync(), r => r.Path == rule.Path);
        Assert.Equal((rule.MaxFileSize, rule.FilterMode, "mkv"), (listed.MaxFileSize, listed.FilterMode, Assert.Single(listed.Extensions)));
        // Removal takes the path alone. Afterwards the rule must be gone from a fresh listing.
        Assert.True((await grpc.RemoveFolderDiskCacheAsync(rule.Path)).Success);
        Assert.DoesNotContain(await grpc.ListDiskCacheFolderRulesAsync(), r => r.Path == rule.Path);
    }

    [Fact]
    public async Task TheBackendsLogFilesOpenWhereTheyAreListed()
    {
        ShellSession.Connect(backend);

        var logs = await ShellSession.Grpc.ListLogFilesAsync();

        Assert.NotEmpty(logs);
        // The path is passed as the assert message, so a failure names the missing file.
        Assert.All(logs, log => Assert.True(File.Exists(log.LocalPath), log.LocalPath));
    }
}
