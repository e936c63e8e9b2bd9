// Stands in for the backend's backups (kept by StubFileSrv.Settings.cs): running one, its status and issues,
// previews of the differences between its source and its destinations, and testing its file rules. Source and
// destinations are folders of the drive. A run copies the source's files that pass the rules to each enabled
// destination: files the destination lacks, and files changed in the source since the last run (the sync index);
// a copy the destination already holds is otherwise kept. A file that can't be copied becomes a sync issue.
// Nothing watches for changes or runs on a schedule here: a run happens when asked.
using System.Text.RegularExpressions;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    /// <summary>Each backup's last run, by source path.</summary>
    public Dictionary<string, BackupRun> BackupRuns { get; } = [];
    public Dictionary<string, BackupSyncPreview> BackupPreviews { get; } = [];
}

internal sealed class BackupRun
{
    public string Status = "Idle";
    public string Message = "";
    public List<string> Errors = [];
    public List<BackupSyncIssue> Issues = [];
    public ulong LastIssueId;
    /// <summary>The sync index: each source file's size and write time as the last run copied it.</summary>
    public Dictionary<string, (long Size, DateTime Written)> Index = [];
}

internal sealed partial class StubFileSrv
{
    private static readonly char[] RuleSeparators = [',', ';', '\n', '\r', '|'];

    private static string[] Items(string value) =>
        value.Split(RuleSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private static bool Wildcard(string pattern, string name) =>
        Regex.IsMatch(name, "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);

    /// <summary>Whether a rule is about this kind of entry and matches it; null when its pattern doesn't parse.</summary>
    private static bool? Matches(FileBackupRule rule, string rel, bool isFolder, long size)
    {
        if (isFolder ? !rule.ApplyToFolder : rule.HasApplyToFile && !rule.ApplyToFile) return false;
        var name = rel[(rel.LastIndexOf('/') + 1)..];
        try
        {
            return rule.RuleCase switch
            {
                FileBackupRule.RuleOneofCase.Extensions => !isFolder && Items(rule.Extensions)
                    .Any(e => name.EndsWith("." + e.TrimStart('*', '.'), StringComparison.OrdinalIgnoreCase)),
                FileBackupRule.RuleOneofCase.FileNames => Items(rule.FileNames).Any(n => Wildcard(n, name)),
                FileBackupRule.RuleOneofCase.Regex => Regex.IsMatch(name, rule.Regex),
                FileBackupRule.RuleOneofCase.MinSize => !isFolder && (ulong)size >= rule.MinSize,
                FileBackupRule.RuleOneofCase.RelativePaths => Items(rule.RelativePaths).Select(p => p.Replace('\\', '/').Trim('/'))
                    .Any(p => rel == p || rel.StartsWith(p + "/")),
                FileBackupRule.RuleOneofCase.PathRegex => Regex.IsMatch(rel, rule.PathRegex),
                _ => false,
            };
        }
        catch (ArgumentException) { return null; }
    }

    /// <summary>
    /// The index of the rule that leaves an entry out, or -1 when it is backed up: an enabled blacklist rule that
    /// matches it, or for a file, enabled whitelist rules for files none of which matches it.
    /// </summary>
    private static int Excluding(IList<FileBackupRule> rules, string rel, bool isFolder, long size)
    {
        var whitelist = -1;
        for (var i = 0; i < rules.Count; i++)
        {
            var rule = rules[i];
            if (!rule.IsEnabled) continue;
            var match = Matches(rule, rel, isFolder, size) == true;
            if (rule.IsBlackList && match) return i;
            if (!rule.IsBlackList && !isFolder && (!rule.HasApplyToFile || rule.ApplyToFile))
            {
                if (match) return -1;
                whitelist = whitelist < 0 ? i : whitelist;
            }
        }
        return whitelist;
    }

    /// <summary>The files under a folder the rules let through, by path relative to it (key files left out).</summary>
    private static Dictionary<string, FileInfo> Walk(string local, IList<FileBackupRule> rules, ref int dirs)
    {
        var files = new Dictionary<string, FileInfo>(StringComparer.Ordinal);
        var pending = new Stack<string>([""]);
        while (pending.TryPop(out var rel))
        {
            dirs++;
            foreach (var entry in new DirectoryInfo(Path.Combine(local, rel)).EnumerateFileSystemInfos())
            {
                var path = rel.Length == 0 ? entry.Name : rel + "/" + entry.Name;
                if (entry is DirectoryInfo)
                {
                    if (Excluding(rules, path, true, 0) < 0) pending.Push(path);
                }
                else if (entry.Name != KeyFile && Excluding(rules, path, false, ((FileInfo)entry).Length) < 0)
                    files[path] = (FileInfo)entry;
            }
        }
        return files;
    }

    private Backup FindBackup(string sourcePath) =>
        state.Backups.FirstOrDefault(b => b.SourcePath == sourcePath) ?? throw NotFound(sourcePath);

    private BackupRun RunOf(string sourcePath) =>
        state.BackupRuns.TryGetValue(sourcePath, out var run) ? run : state.BackupRuns[sourcePath] = new BackupRun();

    /// <summary>Runs the backup now: copies what is new or changed to each enabled destination.</summary>
    public override Task<Empty> BackupRestartWalkingThrough(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var backup = FindBackup(request.Value);
            if (!backup.IsEnabled) throw new RpcException(new Status(StatusCode.FailedPrecondition, $"the backup of {request.Value} is turned off"));
            var run = RunOf(request.Value);
            var dirs = 0;
            var source = Walk(state.Drive.Local(Unlocked(backup.SourcePath)), backup.FileBackupRules, ref dirs);
            int copied = 0, kept = 0;
            run.Errors.Clear();
            foreach (var destination in backup.Destinations.Where(d => d.IsEnabled))
            {
                var root = state.Drive.Local(destination.DestinationPath);
                foreach (var (rel, file) in source)
                {
                    var target = Path.Combine(root, rel);
                    var changed = !run.Index.TryGetValue(rel, out var was) || was != (file.Length, file.LastWriteTimeUtc);
                    if (File.Exists(target) && !changed) { kept++; continue; }
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                        file.CopyTo(target, overwrite: true);
                        copied++;
                    }
                    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                    {
                        run.Errors.Add($"{rel}: {e.Message}");
                        run.Issues.Add(new BackupSyncIssue
                        {
                            Id = ++run.LastIssueId,
                            Kind = BackupSyncIssue.Types.Kind.ReplaceFailed,
                            RelativePath = rel,
                            Replica = destination.DestinationPath,
                            Detail = e.Message,
                            Time = Timestamp.FromDateTime(DateTime.UtcNow),
                            AffectedCount = 1,
                        });
                    }
                }
                destination.LastFinishTime = Timestamp.FromDateTime(DateTime.UtcNow);
                state.FileSystemChanged(destination.DestinationPath);
            }
            run.Index = source.ToDictionary(f => f.Key, f => (f.Value.Length, f.Value.LastWriteTimeUtc), StringComparer.Ordinal);
            run.Status = run.Errors.Count == 0 ? "Finished" : "Failed";
            run.Message = $"{copied} copied, {kept} kept, {run.Errors.Count} failed";
        }
        return Task.FromResult(None);
    }

    public override Task<BackupStatus> BackupGetStatus(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            FindBackup(request.Value);
            var run = RunOf(request.Value);
            var status = new BackupStatus
            {
                Status = run.Status,
                StatusMessage = run.Message,
                WatcherStatus = BackupStatus.Types.FileWatchStatus.WatcherOff,
            };
            status.Errors.Add(run.Errors);
            return Task.FromResult(status);
        }
    }

    // ---- two-way preview: what each side holds that the others don't ----

    public override Task<BackupSyncPreviewHandle> BackupStartTwoWaySyncPreview(BackupSyncPreviewStartRequest request, ServerCallContext context)
    {
        var backup = request.Proposed;
        var preview = new BackupSyncPreview { State = 1 };
        var dirs = 0;
        lock (state.Gate)
        {
            var source = Walk(state.Drive.Local(Unlocked(backup.SourcePath)), backup.FileBackupRules, ref dirs);
            var mirrors = backup.Destinations.Where(d => d.IsEnabled).Select(d =>
            {
                var local = state.Drive.Local(d.DestinationPath);
                return (d.DestinationPath, Files: Directory.Exists(local) ? Walk(local, backup.FileBackupRules, ref dirs) : []);
            }).ToList();
            void Sample(string rel, string replica, BackupSyncPreviewItem.Types.Kind kind)
            {
                if (preview.Samples.Count < request.SampleLimit)
                    preview.Samples.Add(new BackupSyncPreviewItem { RelativePath = rel, Replica = replica, Kind = kind });
            }
            var onlySource = source.Keys.Where(k => mirrors.All(m => !m.Files.ContainsKey(k))).ToList();
            onlySource.ForEach(k => Sample(k, "", BackupSyncPreviewItem.Types.Kind.OnlyHere));
            preview.Replicas.Add(new BackupSyncPreviewReplica { Path = backup.SourcePath, IsSource = true, OnlyHere = (ulong)onlySource.Count });
            foreach (var (path, files) in mirrors)
            {
                var replica = new BackupSyncPreviewReplica { Path = path };
                foreach (var (rel, file) in files)
                    if (!source.TryGetValue(rel, out var mine)) { replica.OnlyHere++; Sample(rel, path, BackupSyncPreviewItem.Types.Kind.OnlyHere); }
                    else if (mine.Length != file.Length || mine.LastWriteTimeUtc != file.LastWriteTimeUtc) { replica.Differ++; Sample(rel, path, BackupSyncPreviewItem.Types.Kind.Differ); }
                    else replica.Same++;
                foreach (var rel in source.Keys.Where(k => !files.ContainsKey(k)))
                {
                    replica.MissingHere++;
                    Sample(rel, path, BackupSyncPreviewItem.Types.Kind.MissingHere);
                }
                preview.Replicas.Add(replica);
            }
            preview.DirsListed = (uint)dirs;
            var id = Guid.NewGuid().ToString("N");
            state.BackupPreviews[id] = preview;
            return Task.FromResult(new BackupSyncPreviewHandle { PreviewId = id });
        }
    }

    public override Task<BackupSyncPreview> BackupGetTwoWaySyncPreview(BackupSyncPreviewHandle request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult((state.BackupPreviews.GetValueOrDefault(request.PreviewId) ?? throw NotFound("preview")).Clone());
    }

    /// <summary>A preview is worked out when started, so cancelling only forgets it.</summary>
    public override Task<Empty> BackupCancelTwoWaySyncPreview(BackupSyncPreviewHandle request, ServerCallContext context)
    {
        lock (state.Gate)
            if (!state.BackupPreviews.Remove(request.PreviewId)) throw NotFound("preview");
        return Task.FromResult(None);
    }

    // ---- sync issues and index ----

    public override Task<BackupSyncIssueList> BackupGetSyncIssues(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            FindBackup(request.Value);
            var result = new BackupSyncIssueList();
            result.Issues.Add(RunOf(request.Value).Issues.Select(i => i.Clone()));
            return Task.FromResult(result);
        }
    }

    /// <summary>Dismissing (action 0) settles a failed copy; the other actions are about held changes, which runs here never hold.</summary>
    public override Task<FileOperationResult> BackupResolveSyncIssue(BackupResolveSyncIssueRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            FindBackup(request.SourcePath);
            var issues = RunOf(request.SourcePath).Issues.Where(i => request.IssueIds.Contains(i.Id)).ToList();
            if (issues.Count != request.IssueIds.Count) return Task.FromResult(Fail("no such issue"));
            if (request.Action != 0) return Task.FromResult(Fail("this action does not apply to a failed copy"));
            foreach (var issue in issues)
            {
                issue.Resolved = true;
                issue.Resolution = "dismissed";
            }
            return Task.FromResult(Ok());
        }
    }

    /// <summary>Forgets the index, so the next run takes every file as changed, and the issues with it.</summary>
    public override Task<Empty> BackupResetSyncIndex(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            FindBackup(request.Value);
            state.BackupRuns[request.Value] = new BackupRun();
        }
        return Task.FromResult(None);
    }

    // ---- file rules ----

    public override Task<BackupTestFileRulesResult> BackupTestFileRules(BackupTestFileRulesRequest request, ServerCallContext context)
    {
        var source = Norm(request.SourcePath);
        var test = request.TestPath.Replace('\\', '/');
        var result = new BackupTestFileRulesResult { RuleIndex = -1 };
        if (test.StartsWith('/') && Norm(test) != source && !Norm(test).StartsWith(source + "/"))
        {
            result.Outcome = 4; // OutsideSource
            result.Message = $"{test} is not under {source}";
            return Task.FromResult(result);
        }
        var rel = (test.StartsWith('/') ? Norm(test)[source.Length..] : test).Trim('/');
        var local = Path.Combine(state.Drive.Local(source), rel);
        result.RelativePath = rel;
        result.FoundInSource = File.Exists(local) || Directory.Exists(local);
        result.IsFolder = request.IsFolder || Directory.Exists(local);
        var size = File.Exists(local) ? new FileInfo(local).Length : 0;
        var rules = request.FileBackupRules;
        foreach (var rule in rules)
            result.RuleVerdicts.Add(!rule.IsEnabled ? 0 : Matches(rule, rel, result.IsFolder, size) switch
            {
                null => 3, // Invalid
                true when rule.IsBlackList => 2, // Skips
                _ => 1, // Passes
            });
        var parts = rel.Split('/', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 1; i < parts.Length; i++)
        {
            var folder = string.Join('/', parts[..i]);
            if (Excluding(rules, folder, true, 0) is var index and >= 0)
            {
                (result.Outcome, result.RuleIndex, result.SkippedFolder) = (2, index, folder); // SkippedFolderAbove
                result.Message = $"the folder {folder} is left out by rule {index + 1}";
                return Task.FromResult(result);
            }
        }
        if (parts.Length > 0 && parts[^1] == KeyFile)
        {
            result.Outcome = 3; // SkippedSystemFile
            result.Message = "a folder key file is never backed up";
            return Task.FromResult(result);
        }
        result.RuleIndex = Excluding(rules, rel, result.IsFolder, size);
        result.Outcome = result.RuleIndex >= 0 ? 1 : 0; // SkippedByRule : BackedUp
        result.Message = result.RuleIndex >= 0 ? $"left out by rule {result.RuleIndex + 1}" : "backed up";
        return Task.FromResult(result);
    }
}
