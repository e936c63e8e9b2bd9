/*
 * Sends the client's requests to the FenleNo file server over the generated gRPC client `Client`
 * and turns the replies into tuples, lists or app model objects. The requests cover email
 * confirmation, archive folders, backup jobs, two-way sync previews and issues, storage logins,
 * SMB discovery and OAuth state. Every call gets its call options from `AuthOptions`, which takes
 * a number (30, 60 or 120 here) and the caller's cancellation token. Failures are handled in three
 * ways, depending on the method: some catch only `RpcException` and return `(false, detail)`, some
 * catch everything and return null, empty or false, and the archive and discovery methods let
 * exceptions reach the caller. `BuildBackup` and `BuildRule` translate the app's `BackupJob` model
 * into the wire `Backup` message, which add, update and two-way preview all share.
 */
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using StringValue = FenleNoSrv.Protos.StringValue;

namespace FenleNo.Core.Services;

/// <summary>
/// gRPC client service — wraps FenleNoFileSrv calls.
/// </summary>
public partial class GrpcClientService : IDisposable
{
	/// <summary>
	/// Confirms the account's email address on the FenleNo server.
	/// </summary>
	public async Task<(bool Success, string Error)> ConfirmEmailAsync(string confirmCode, CancellationToken ct = default)
	{
		// Only `RpcException` is caught, so any other exception, such as one from cancellation
		// outside the gRPC layer, still reaches the caller.
		try
		{
			await Client.ConfirmEmailAsync(
				new ConfirmEmailRequest { ConfirmCode = confirmCode },
				AuthOptions(30, ct));
			// Success is reported with an empty error string, not null, a pattern the other
			// tuple-returning methods follow as well.
			return (true, "");
		}
		catch (RpcException ex)
		{
			// The server's status detail text becomes the error message the caller shows or logs.
			return (false, ex.Status.Detail);
		}
	}

	// ── Archives ──────────────────────────────────────────────────

	/// <summary>
	/// Tests whether a path is an openable archive (zip/rar/chd/…).
	/// </summary>
	public async Task<ArchiveProbe> ProbeArchiveAsync(string path, CancellationToken ct = default)
		=> await Client.ProbeArchiveAsync(
			new FileRequest { Path = path }, AuthOptions(120, ct));

	/// <summary>
	/// Opens an archive file as a browsable folder.
	/// </summary>
	public async Task<ArchiveFolder> OpenArchiveFolderAsync(OpenArchiveFolderRequest request,
		CancellationToken ct = default)
		=> await Client.OpenArchiveFolderAsync(request, AuthOptions(120, ct));

	/// <summary>
	/// All archive folders currently open on the server.
	/// </summary>
	public async Task<List<ArchiveFolder>> GetArchiveFoldersAsync(CancellationToken ct = default)
	{
		// There is no try/catch here, so an `RpcException` propagates to the caller, as it does in
		// all the archive methods.
		var list = await Client.GetArchiveFoldersAsync(new Empty(), AuthOptions(30, ct));
		// Copies the repeated protobuf field into a plain `List` the caller can modify.
		return list.Folders.ToList();
	}

	/// <summary>
	/// Updates an open archive folder's configuration.
	/// </summary>
	public async Task<ArchiveFolder> UpdateArchiveFolderAsync(
		UpdateArchiveFolderRequest request, CancellationToken ct = default)
		=> await Client.UpdateArchiveFolderAsync(request, AuthOptions(30, ct));

	/// <summary>
	/// Reloads an archive folder from its source file.
	/// </summary>
	public async Task<ArchiveFolder> LoadArchiveFolderAsync(string folderPath,
		CancellationToken ct = default)
		=> await Client.LoadArchiveFolderAsync(new FileRequest { Path = folderPath }, AuthOptions(60, ct));

	/// <summary>
	/// Closes an open archive folder (keeps its config).
	/// </summary>
	public async Task UnloadArchiveFolderAsync(string folderPath, CancellationToken ct = default)
		=> await Client.UnloadArchiveFolderAsync(
			new FileRequest { Path = folderPath }, AuthOptions(30, ct));

	/// <summary>
	/// Closes an archive folder and removes its configuration.
	/// </summary>
	public async Task RemoveArchiveFolderAsync(string folderPath, CancellationToken ct = default)
		=> await Client.RemoveArchiveFolderAsync(
			new FileRequest { Path = folderPath }, AuthOptions(30, ct));

	// ── Backup ────────────────────────────────────────────────────

	/// <summary>
	/// Adds a backup job on the server (BackupAdd).
	/// </summary>
	public async Task<(bool Success, string Error)> BackupAddAsync(
		FenleNo.Core.Models.BackupJob job, CancellationToken ct = default)
	{
		try
		{
			// `isAdd: true` is what makes `BuildBackup` copy `DontStartScanAfterAdd`; the update
			// call below leaves that flag unset.
			await Client.BackupAddAsync(BuildBackup(job, isAdd: true), AuthOptions(30, ct));
			return (true, "");
		}
		catch (RpcException ex)
		{
			return (false, ex.Status.Detail);
		}
	}

	/// <summary>
	/// Updates an existing backup job (BackupUpdate).
	/// </summary>
	public async Task<(bool Success, string Error)> BackupUpdateAsync(
		FenleNo.Core.Models.BackupJob job, CancellationToken ct = default)
	{
		try
		{
			await Client.BackupUpdateAsync(BuildBackup(job), AuthOptions(30, ct));
			return (true, "");
		}
		catch (RpcException ex)
		{
			return (false, ex.Status.Detail);
		}
	}

	/// <summary>
	/// Scan the backup right now instead of waiting for the next interval.
	/// </summary>
	public async Task<(bool Success, string Error)> BackupRestartWalkingThroughAsync(
		string sourcePath, CancellationToken ct = default)
	{
		try
		{
			// This `StringValue` is the alias for the server's own proto type, not the Google
			// well-known wrapper with the same name.
			await Client.BackupRestartWalkingThroughAsync(
				new StringValue { Value = sourcePath }, AuthOptions(30, ct));
			return (true, "");
		}
		catch (RpcException ex)
		{
			return (false, ex.Status.Detail);
		}
	}

	/// <summary>
	/// Current status of a backup job.
	/// </summary>
	public async Task<FenleNo.Core.Models.BackupStatusInfo> BackupGetStatusAsync(
		string sourcePath, CancellationToken ct = default)
	{
		// The bare catch turns any failure, including cancellation, into a null return, so callers
		// must null-check the result.
		try
		{
			var s = await Client.BackupGetStatusAsync(
				new StringValue { Value = sourcePath }, AuthOptions(30, ct));
			// Enum values are sent as their `ToString` names, and only the number of errors is
			// kept, not the errors themselves.
			return new FenleNo.Core.Models.BackupStatusInfo
			{
				Status = s.Status.ToString(),
				StatusMessage = s.StatusMessage,
				WatcherStatus = s.WatcherStatus.ToString(),
				ErrorCount = s.Errors.Count,
			};
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Builds the wire message for add, update and preview from one model, so all three send
	/// identical settings; `isAdd` adds only the post-add scan flag.
	/// </summary>
	private static Backup BuildBackup(FenleNo.Core.Models.BackupJob job, bool isAdd = false)
	{
		var b = new Backup
		{
			SourcePath = job.SourcePath,
			IsEnabled = job.IsEnabled,
			FileSystemWatchEnabled = job.WatchForChanges,
			WalkingThroughIntervalSecs = job.WalkIntervalSeconds,
			SyncDeleteFromDest = job.SyncDeletedFiles,
			ForceWalkingThroughOnStart = job.ForceScanOnStart,
			IsTimeSchedulesEnabled = job.IsScheduleEnabled,
			FileReplaceRule = (FileReplaceRule)job.ReplaceRule,
			FileDeleteRule = (FileDeleteRule)job.DeleteRule,
			FileCompletionRule = (FileCompletionRule)job.CompletionRule,
		};
		// For updates and non-add previews, this flag stays at its protobuf default.
		if (isAdd) b.DontStartScanAfterAdd = job.DontStartScanAfterAdd;
		// Two-way backup — proto3 optional fields; an empty tag clears it.
		b.SyncMode = (BackupSyncMode)job.SyncMode;
		// `ConflictPolicy` is cast the same way; a model value with no matching proto member is
		// still sent as its raw number.
		b.ConflictPolicy = (BackupConflictPolicy)job.ConflictPolicy;
		// Trimming before the length check means a tag of "  copy " is sent as "copy", while "   "
		// clears the optional field instead of sending whitespace.
		var tag = job.ConflictCopyTag.Trim();
		if (tag.Length > 0) b.ConflictCopyTag = tag;
		else b.ClearConflictCopyTag();
		// The two-way deletion flags are copied as they are, with no dependency on `SyncMode`.
		b.SyncDeletionsTwoWay = job.SyncDeletionsTwoWay;
		b.TwoWayHardDelete = job.TwoWayHardDelete;
		// A negative value is raised to 0 before the uint cast; otherwise -1 would wrap to
		// 4294967295 in an unchecked cast.
		b.HistoryRetentionDays = (uint)Math.Max(0, job.HistoryRetentionDays);
		// The percentage is clamped into 0–100; for example, 150 becomes 100 and -3 becomes 0.
		b.MassDeleteGuardPercent = (uint)Math.Clamp(job.MassDeleteGuardPercent, 0, 100);
		// Behaviors — sent unconditionally.
		b.BootstrapExtrasPolicy = (BackupBootstrapExtrasPolicy)job.BootstrapExtrasPolicy;
		// The owner marker is sent as the model holds it, with no trimming.
		b.SyncOwnerMarker = job.SyncOwnerMarker;
		b.DeepScanEnabled = job.DeepScanEnabled;
		// The same floor of zero as the retention days keeps the uint cast from wrapping.
		b.DeepScanEveryPasses = (uint)Math.Max(0, job.DeepScanEveryPasses);
		// Hours get the same treatment: -2 is sent as 0.
		b.DeepScanMaxHours = (uint)Math.Max(0, job.DeepScanMaxHours);
		// Each model schedule becomes one `TimeSchedule`, kept in the same order.
		foreach (var s in job.Schedules)
		{
			var ts = new TimeSchedule
			{
				IsEnabled = s.IsEnabled,
				Hour = s.Hour,
				Minute = s.Minute,
				Second = s.Second,
			};
			// An empty day list leaves `DaysOfWeek` unset rather than sending an empty set.
			if (s.Days.Count > 0)
			{
				var d = new DaysOfWeek();
				d.DaysOfWeek_.AddRange(s.Days);
				ts.DaysOfWeek = d;
			}
			// Disabled schedules are sent too, carrying their `IsEnabled` flag.
			b.TimeSchedules.Add(ts);
		}
		// Ask for the structured path-rules field.
		b.ClientKnowsPathRules = true;
		// Rules for which `BuildRule` returns null, such as a size rule with an unparsable value,
		// are silently left out of the request.
		foreach (var r in job.FileRules)
		{
			var rule = BuildRule(r);
			if (rule != null) b.FileBackupRules.Add(rule);
		}
		// Every destination is sent, enabled or not.
		foreach (var d in job.Destinations)
		{
			var dst = new BackupDestination
			{
				DestinationPath = d.Path,
				IsEnabled = d.IsEnabled,
			};
			// `Timestamp.FromDateTime` accepts only UTC `DateTime` values, so the value is
			// converted first; a destination with no finish time leaves the field unset.
			if (d.LastFinishTime is { } t)
				dst.LastFinishTime = Timestamp.FromDateTime(t.ToUniversalTime());
			b.Destinations.Add(dst);
		}
		return b;
	}

	/// <summary>
	/// Maps one model rule to the wire rule, putting `Value` into the field that matches its
	/// `Kind`; it returns null when a size value can't be parsed.
	/// </summary>
	private static FileBackupRule BuildRule(FenleNo.Core.Models.BackupFileRule r)
	{
		// The two path-based kinds are told apart here, because they force the folder and file
		// targets on whatever the model says.
		bool pathKind = r.Kind is FenleNo.Core.Models.BackupRuleKind.RelativePaths
			or FenleNo.Core.Models.BackupRuleKind.PathRegex;
		var rule = new FileBackupRule
		{
			IsEnabled = r.IsEnabled,
			IsBlackList = r.IsBlackList,
			// Path rules always target files and folders.
			ApplyToFolder = pathKind || r.ApplyToFolder,
			ApplyToFile = pathKind || r.ApplyToFile,
		};
		// Exactly one value field is filled per rule, chosen by `Kind`.
		switch (r.Kind)
		{
			case FenleNo.Core.Models.BackupRuleKind.Extensions: rule.Extensions = r.Value; break;
			case FenleNo.Core.Models.BackupRuleKind.FileNames: rule.FileNames = r.Value; break;
			// Regex values are sent untrimmed, unlike `PathRegex` below.
			case FenleNo.Core.Models.BackupRuleKind.Regex: rule.Regex = r.Value; break;
			// Path rules travel as separate fields.
			case FenleNo.Core.Models.BackupRuleKind.RelativePaths: rule.RelativePaths = r.Value; break;
			// Only `PathRegex` is trimmed, so leading or trailing spaces in the pattern are
			// dropped.
			case FenleNo.Core.Models.BackupRuleKind.PathRegex: rule.PathRegex = r.Value.Trim(); break;
			// Any other kind is treated as a size rule whose value must parse as an unsigned
			// integer.
			default:
				// "1024" gives 1024, but "10MB", "-1" or an empty string fail, and the rule is
				// dropped by the caller.
				if (!ulong.TryParse(r.Value, out ulong size)) return null;
				rule.MinSize = size;
				break;
		}
		return rule;
	}

	/// <summary>
	/// Which optional backup features the server advertises
	/// (two-way backup, path-filter rules).
	/// </summary>
	public async Task<(bool TwoWayBackup, bool PathFilterRules)> GetBackupFeaturesAsync(CancellationToken ct = default)
	{
		// Both flags come from one `GetSystemInfo` call.
		try
		{
			var info = await Client.GetSystemInfoAsync(new Empty(), AuthOptions(30, ct));
			return (info.SupportsTwoWayBackup, info.SupportsPathFilterRules);
		}
		catch
		{
			// Any failure reads as "neither feature supported", so an unreachable server and an
			// older server look the same.
			return (false, false);
		}
	}

	// ── Two-way backup ────────────────────────────────────────────

	/// <summary>
	/// Whether the server advertises two-way backup support.
	/// </summary>
	public async Task<bool> SupportsTwoWayBackupAsync(CancellationToken ct = default)
	{
		// Asks for the same system info as `GetBackupFeaturesAsync` but returns only the two-way
		// flag.
		try
		{
			var info = await Client.GetSystemInfoAsync(new Empty(), AuthOptions(30, ct));
			return info.SupportsTwoWayBackup;
		}
		catch
		{
			// Any failure reads as "not supported".
			return false;
		}
	}

	/// <summary>
	/// Starts an async "what would this two-way configuration do"
	/// preview for a proposed configuration (nothing is saved).
	/// </summary>
	public async Task<(bool Success, string Error)> BackupStartTwoWayPreviewAsync(
		FenleNo.Core.Models.BackupJob job, bool isAdd, CancellationToken ct = default)
	{
		try
		{
			// The proposed job goes through `BuildBackup`, so the preview covers exactly the
			// settings an add or update would send; the server is asked for at most 20 sample
			// paths.
			var h = await Client.BackupStartTwoWaySyncPreviewAsync(
				new BackupSyncPreviewStartRequest
				{
					Proposed = BuildBackup(job, isAdd),
					SampleLimit = 20,
				},
				AuthOptions(30, ct));
			// On success, the second tuple element holds the preview id, not an error; callers
			// pass it to the poll and cancel methods.
			return (true, h.PreviewId);
		}
		catch (RpcException ex)
		{
			return (false, ex.Status.Detail);
		}
	}

	/// <summary>
	/// Poll one preview.
	/// </summary>
	public async Task<FenleNo.Core.Models.BackupSyncPreviewInfo> BackupGetTwoWayPreviewAsync(
		string previewId, CancellationToken ct = default)
	{
		try
		{
			// Each call is one poll, so the caller repeats it with the id until the returned
			// `State` shows the preview has finished.
			var p = await Client.BackupGetTwoWaySyncPreviewAsync(
				new BackupSyncPreviewHandle { PreviewId = previewId },
				AuthOptions(30, ct));
			// Unsigned counters are cast to int for the model.
			return new FenleNo.Core.Models.BackupSyncPreviewInfo
			{
				State = p.State,
				DirsListed = (int)p.DirsListed,
				WouldHold = p.WouldHold,
				HoldReason = p.HoldReason,
				DeletionMirroringChanges = p.DeletionMirroringChanges,
				DeletionMirroringDetail = p.DeletionMirroringDetail,
				Error = p.Error,
				Replicas = p.Replicas.Select(r => new FenleNo.Core.Models.BackupSyncPreviewReplicaInfo
				{
					Path = r.Path,
					IsSource = r.IsSource,
					OnlyHere = r.OnlyHere,
					MissingHere = r.MissingHere,
					Differ = r.Differ,
					Same = r.Same,
					WouldDelete = r.WouldDelete,
					Unverified = r.Unverified,
					RefusalReason = r.HasRefusalReason ? r.RefusalReason : null,
				}).ToList(),
				Samples = p.Samples.Select(s => (s.RelativePath, s.Replica)).ToList(),
			};
		}
		catch
		{
			// Any failure, including a missing or expired preview id, returns null.
			return null;
		}
	}

	/// <summary>
	/// Cancel an in-flight preview; failures are swallowed.
	/// </summary>
	public async Task BackupCancelTwoWayPreviewAsync(string previewId, CancellationToken ct = default)
	{
		// Cancellation problems are ignored, so the caller gets no signal if the preview kept
		// running.
		try
		{
			await Client.BackupCancelTwoWaySyncPreviewAsync(
				new BackupSyncPreviewHandle { PreviewId = previewId }, AuthOptions(30, ct));
		}
		catch { /* cancel is best effort */ }
	}

	/// <summary>
	/// Unresolved two-way sync issues (conflicts / holds) for a backup.
	/// </summary>
	public async Task<List<FenleNo.Core.Models.BackupSyncIssueInfo>> BackupGetSyncIssuesAsync(
		string sourcePath, CancellationToken ct = default)
	{
		try
		{
			// Fetches every issue for the backup; resolved ones are filtered out here rather than
			// on the server.
			var list = await Client.BackupGetSyncIssuesAsync(
				new StringValue { Value = sourcePath }, AuthOptions(30, ct));
			// Because resolved issues are excluded, `Resolved` is always false in the returned
			// list; a missing `Time` becomes null rather than a default date.
			return list.Issues.Where(i => !i.Resolved).Select(i => new FenleNo.Core.Models.BackupSyncIssueInfo
			{
				Id = i.Id,
				Kind = (int)i.Kind,
				RelativePath = i.RelativePath,
				Replica = i.Replica,
				Detail = i.Detail,
				Time = i.Time?.ToDateTime(),
				Resolved = i.Resolved,
				AffectedCount = (int)i.AffectedCount,
				ConflictCopyPath = i.HasConflictCopyPath ? i.ConflictCopyPath : null,
				AffectedPaths = i.AffectedPaths.ToList(),
				DeleteRule = (int)i.DeleteRule,
			}).ToList();
		}
		catch
		{
			// Failures return an empty list, which looks the same as "no open issues".
			return new List<FenleNo.Core.Models.BackupSyncIssueInfo>();
		}
	}

	/// <summary>
	/// Resolve one issue with the given action.
	/// </summary>
	public async Task<(bool Success, string Error)> BackupResolveSyncIssueAsync(
		string sourcePath, ulong issueId, int action, bool confirmed,
		CancellationToken ct = default)
	{
		try
		{
			// The int `action` is cast straight to the proto enum, so it must use the server's
			// numbering.
			var req = new BackupResolveSyncIssueRequest
			{
				SourcePath = sourcePath,
				Action = (BackupResolveSyncIssueRequest.Types.Action)action,
				Confirmed = confirmed,
			};
			// The request field holds a list of ids, but this method always sends exactly one.
			req.IssueIds.Add(issueId);
			var r = await Client.BackupResolveSyncIssueAsync(req, AuthOptions(30, ct));
			// A call that reaches the server but is refused returns the server's message; a
			// transport failure returns the status detail.
			return r.Success ? (true, "") : (false, r.ErrorMessage);
		}
		catch (RpcException ex)
		{
			return (false, ex.Status.Detail);
		}
	}

	/// <summary>
	/// Wipe one backup job's persisted sync index.
	/// </summary>
	public async Task<(bool Success, string Error)> BackupResetSyncIndexAsync(
		string sourcePath, CancellationToken ct = default)
	{
		try
		{
			// Takes only the source path; nothing on the client side is cleared.
			await Client.BackupResetSyncIndexAsync(
				new StringValue { Value = sourcePath }, AuthOptions(30, ct));
			return (true, "");
		}
		catch (RpcException ex)
		{
			return (false, ex.Status.Detail);
		}
	}

	// ── Login APIs ─────────────────────────────────────────────────

	/// <summary>
	/// Login with WebDAV credentials.
	/// </summary>
	public async Task<(bool Success, string Error)> LoginWebDavAsync(string serverUrl, string userName, string password, bool doNotSyncToCloud, CancellationToken ct = default)
	{
		// Passing a lambda lets `LoginAsync` start the call inside its try block, so an
		// `RpcException` raised when the call starts is caught as well.
		return await LoginAsync(() => Client.APILoginWebDavAsync(
			new LoginWebDavRequest
			{
				ServerUrl = serverUrl,
				UserName = userName,
				Password = password,
				DoNotSyncToCloud = doNotSyncToCloud,
			}, AuthOptions(60, ct)));
	}

	/// <summary>
	/// Login with a FenleNo remote server.
	/// </summary>
	public async Task<(bool Success, string Error)> LoginRemoteFenleNoAsync(string grpcUrl, string token, bool insecureTls, bool doNotSyncToCloud, CancellationToken ct = default)
	{
		return await LoginAsync(() => Client.APILoginFenleNoAsync(
			new LoginFenleNoRequest
			{
				GrpcUrl = grpcUrl,
				Token = token,
				InsecureTls = insecureTls,
				DoNotSyncToCloud = doNotSyncToCloud,
			}, AuthOptions(60, ct)));
	}

	/// <summary>
	/// Login with S3 credentials.
	/// </summary>
	public async Task<(bool Success, string Error)> LoginS3Async(string accessKeyId, string secretAccessKey, string region, string bucket, string endpoint, bool pathStyle, uint signatureVersion, bool doNotSyncToCloud, CancellationToken ct = default)
	{
		// Required fields are always assigned; the optional endpoint is added below only when
		// present.
		var request = new LoginS3Request
		{
			AccessKeyId = accessKeyId,
			SecretAccessKey = secretAccessKey,
			Region = region,
			Bucket = bucket,
			PathStyle = pathStyle,
			SignatureVersion = signatureVersion,
			DoNotSyncToCloud = doNotSyncToCloud,
		};
		// A null or empty endpoint leaves the field unset instead of sending an empty string.
		if (!string.IsNullOrEmpty(endpoint))
		{
			request.Endpoint = endpoint;
		}
		return await LoginAsync(() => Client.APILoginS3Async(request, AuthOptions(60, ct)));
	}

	/// <summary>
	/// Login with SFTP credentials.
	/// </summary>
	public async Task<(bool Success, string Error)> LoginSftpAsync(string host, uint port, string userName, string password, string privateKey, string passphrase, string rootPath, bool doNotSyncToCloud, CancellationToken ct = default)
	{
		// `PrivateKey`, `Passphrase` and `RootPath` are added below only when non-empty, so an
		// SFTP login can use a password alone.
		var request = new LoginSftpRequest
		{
			Host = host,
			Port = port,
			UserName = userName,
			Password = password,
			DoNotSyncToCloud = doNotSyncToCloud,
		};
		if (!string.IsNullOrEmpty(privateKey))
		{
			request.PrivateKey = privateKey;
		}
		if (!string.IsNullOrEmpty(passphrase))
		{
			request.Passphrase = passphrase;
		}
		if (!string.IsNullOrEmpty(rootPath))
		{
			request.RootPath = rootPath;
		}
		return await LoginAsync(() => Client.APILoginSftpAsync(request, AuthOptions(60, ct)));
	}

	/// <summary>
	/// Login with FTP credentials.
	/// </summary>
	public async Task<(bool Success, string Error)> LoginFtpAsync(string host, uint port, string userName, string password, bool useTls, string rootPath, bool doNotSyncToCloud, CancellationToken ct = default)
	{
		// `RootPath` is the only optional FTP field.
		var request = new LoginFtpRequest
		{
			Host = host,
			Port = port,
			UserName = userName,
			Password = password,
			UseTls = useTls,
			DoNotSyncToCloud = doNotSyncToCloud,
		};
		if (!string.IsNullOrEmpty(rootPath))
		{
			request.RootPath = rootPath;
		}
		return await LoginAsync(() => Client.APILoginFtpAsync(request, AuthOptions(60, ct)));
	}

	/// <summary>
	/// Login with SMB credentials.
	/// </summary>
	public async Task<(bool Success, string Error)> LoginSmbAsync(string server, string share, uint port, string userName, string password, string workgroup, string rootPath, bool doNotSyncToCloud, CancellationToken ct = default)
	{
		// `Workgroup` and `RootPath` are optional and are set only when non-empty.
		var request = new LoginSmbRequest
		{
			Server = server,
			Share = share,
			Port = port,
			UserName = userName,
			Password = password,
			DoNotSyncToCloud = doNotSyncToCloud,
		};
		if (!string.IsNullOrEmpty(workgroup))
		{
			request.Workgroup = workgroup;
		}
		if (!string.IsNullOrEmpty(rootPath))
		{
			request.RootPath = rootPath;
		}
		return await LoginAsync(() => Client.APILoginSmbAsync(request, AuthOptions(60, ct)));
	}

	/// <summary>
	/// Add a folder on the local disk to FenleNo.
	/// </summary>
	public async Task<(bool Success, string Error)> AddLocalFolderAsync(string localFolderPath, CancellationToken ct = default)
	{
		// Adding a local folder returns the same login result type, so it reuses `LoginAsync` and
		// its error mapping.
		return await LoginAsync(() => Client.APIAddLocalFolderAsync(
			new AddLocalFolderRequest { LocalFolderPath = localFolderPath }, AuthOptions(60, ct)));
	}

	/// <summary>
	/// Discover SMB servers on the local network.
	/// </summary>
	public async Task<List<(string Name, string Address)>> DiscoverSmbServersAsync(CancellationToken ct = default)
	{
		// Not wrapped in try/catch, so RPC errors reach the caller.
		var result = await Client.DiscoverSmbServersAsync(new Empty(), AuthOptions(30, ct));
		return result.Servers.Select(s => (s.Name, s.Address)).ToList();
	}

	/// <summary>
	/// Discover shares on an SMB server.
	/// </summary>
	public async Task<List<string>> DiscoverSmbSharesAsync(string server, uint port, string userName, string password, string workgroup, CancellationToken ct = default)
	{
		// `Workgroup` follows the same only-when-non-empty rule used by `LoginSmbAsync`.
		var request = new DiscoverSmbSharesRequest
		{
			Server = server,
			Port = port,
			UserName = userName,
			Password = password,
		};
		if (!string.IsNullOrEmpty(workgroup))
		{
			request.Workgroup = workgroup;
		}
		// Like server discovery, this call lets exceptions propagate.
		var result = await Client.DiscoverSmbSharesAsync(request, AuthOptions(30, ct));
		return result.ShareNames.ToList();
	}

	/// <summary>
	/// Shared by all the login and add-folder methods: it runs the supplied call and maps the
	/// server's result or an `RpcException` to `(Success, Error)`.
	/// </summary>
	private static async Task<(bool Success, string Error)> LoginAsync(Func<AsyncUnaryCall<APILoginResult>> call)
	{
		try
		{
			var result = await call();
			// The server's `Success` and `ErrorMessage` are passed through unchanged, so a
			// successful result may still carry message text.
			return (result.Success, result.ErrorMessage);
		}
		catch (RpcException ex)
		{
			return (false, ex.Status.Detail);
		}
	}

	// ── OAuth ──────────────────────────────────────────────────────

	/// <summary>
	/// Create an OAuth state for browser-based login.
	/// </summary>
	public async Task<(bool Success, string State, string Error)> CreateOAuthStateAsync(
		string oauthType, string returnUrl, string codeVerifier, CancellationToken ct = default)
	{
		// The request is built inside the try block together with the call.
		try
		{
			var request = new CreateOAuthStateRequest
			{
				OauthType = oauthType,
				ReturnUrl = returnUrl,
			};
			// The code verifier is optional and is sent only when non-empty.
			if (!string.IsNullOrEmpty(codeVerifier))
			{
				request.CodeVerifier = codeVerifier;
			}
			var result = await Client.CreateOAuthStateAsync(request, AuthOptions(30, ct));
			return (result.Success, result.State, result.ErrorMessage);
		}
		catch (RpcException ex)
		{
			// On an RPC failure, the state is an empty string and the status detail is returned as
			// the error.
			return (false, "", ex.Status.Detail);
		}
	}
}
