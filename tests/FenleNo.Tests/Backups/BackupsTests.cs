/*
 * Drives BackupsViewModel against the shared backend fixture. The first test adds a job, edits the
 * listed instance and checks that a fresh view model loads those edits. The second test adds the
 * same job twice and checks that the refusal shows up as the returned message and as
 * StatusMessage, with the list left unchanged. Each test calls ShellSession.Connect before
 * building a view model, which takes no arguments.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Backups;

/// <summary>The backups page's add and edit (AddEditBackupDialog's result) through BackupsViewModel.</summary>
[Collection("Backend")]
public class BackupsTests(BackendFixture backend)
{
    [Fact]
    public async Task ABackupAddedAndThenEditedKeepsItsChanges()
    {
        ShellSession.Connect(backend);
        var vm = new BackupsViewModel();
        // The GUID suffix makes the source path unique, so Assert.Single below finds only this
        // run's job.
        var source = $"/photos-{Guid.NewGuid():N}";
        var (added, error) = await vm.AddBackupAsync(new BackupJob
        {
            SourcePath = source,
            IsEnabled = true,
            Destinations = [new BackupJobDestination { Path = "/backup/a" }],
        });
        Assert.True(added, error);

        // The dialog edits the listed job in place and hands it back.
        var job = Assert.Single(vm.Backups, b => b.SourcePath == source);
        // The edit is made on the object already in vm.Backups, and that same object is what
        // UpdateBackupAsync receives.
        job.Destinations[0].Path = "/backup/b";
        job.WatchForChanges = true;
        job.FileRules.Add(new BackupFileRule { Kind = BackupRuleKind.RelativePaths, Value = "cache", IsBlackList = true });
        var (updated, updateError) = await vm.UpdateBackupAsync(job);
        Assert.True(updated, updateError);

        // A second view model loaded from the service shows the edit was stored, not just kept in
        // the first model's list.
        var reloaded = new BackupsViewModel();
        await reloaded.LoadAsync();
        var kept = Assert.Single(reloaded.Backups, b => b.SourcePath == source);
        Assert.Equal("/backup/b", Assert.Single(kept.Destinations).Path);
        Assert.True(kept.WatchForChanges);
        var rule = Assert.Single(kept.FileRules);
        Assert.Equal((BackupRuleKind.RelativePaths, "cache", true), (rule.Kind, rule.Value, rule.IsBlackList));
    }

    [Fact]
    public async Task AnAddTheServiceRefusesShowsItsMessageAndLeavesTheList()
    {
        ShellSession.Connect(backend);
        var vm = new BackupsViewModel();
        var job = new BackupJob { SourcePath = $"/music-{Guid.NewGuid():N}", Destinations = [new() { Path = "/backup/m" }] };
        Assert.True((await vm.AddBackupAsync(job)).Success);
        var count = vm.Backups.Count;

        var (ok, message) = await vm.AddBackupAsync(job);

        Assert.False(ok);
        Assert.NotEmpty(message);
        Assert.Equal(message, vm.StatusMessage);
        Assert.Equal(count, vm.Backups.Count);
    }
}
