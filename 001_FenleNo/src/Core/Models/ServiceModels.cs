namespace FenleNo.Core.Models;

/// <summary>A cloud account attached to the service, with the space figures the pages add.</summary>
public sealed class CloudApi
{
    /// <summary>"{CloudName}|{UserName}".</summary>
    public string Id { get; set; } = "";
    /// <summary>The service's API name, e.g. "Cloud115API".</summary>
    public string CloudName { get; set; } = "";
    public string UserName { get; set; } = "";
    public string NickName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public bool IsLocked { get; set; }
    public bool IsConnected { get; set; }
    public bool HasEventListener { get; set; }
    public bool SupportsUploadThread { get; set; }
    public bool SupportsQpsLimit { get; set; }
    public bool SupportsHttpDownload { get; set; }
    public bool HasPromotions { get; set; }
    public string PromotionTitle { get; set; } = "";
    public bool IsReadOnly { get; set; }
    /// <summary>Empty when no path is on record.</summary>
    public string? Path { get; set; } = "";
    public long TotalSpace { get; set; }
    public long UsedSpace { get; set; }

    /// <summary>The API name without its "API" suffix.</summary>
    public string ShortName => CloudName.EndsWith("API", StringComparison.OrdinalIgnoreCase) ? CloudName[..^3] : CloudName;
    /// <summary>The provider key the logos and brand colours use.</summary>
    public string ProviderKey => ShortName.ToLowerInvariant();
    public string DisplayTitle => string.IsNullOrEmpty(NickName) ? ShortName : NickName;
    public bool HasSpaceInfo => TotalSpace > 0;
    /// <summary>Used share of the total, 0 to 1.</summary>
    public double UsagePercentage => TotalSpace > 0 ? Math.Clamp((double)UsedSpace / TotalSpace, 0, 1) : 0;
    /// <summary>More used than the provider grants.</summary>
    public bool IsOverQuota => TotalSpace > 0 && UsedSpace > TotalSpace;
    public string QuotaText => $"{ByteFormatter.Format(UsedSpace)} / {ByteFormatter.Format(TotalSpace)}";
}

/// <summary>A membership the cloud account holds with its provider.</summary>
public sealed class CloudMembership
{
    public string Identity { get; set; } = "";
    public string Level { get; set; } = "";
    public DateTime? ExpireTime { get; set; }
    public bool IsExpired => ExpireTime is { } t && t < DateTime.UtcNow;
    public string Label => string.IsNullOrEmpty(Level) ? Identity : $"{Identity} ({Level})";
}

/// <summary>A drive or folder the service mounts.</summary>
public sealed class MountPoint
{
    public string MountPointId { get; set; } = "";
    public string Name { get; set; } = "";
    public string SourcePath { get; set; } = "";
    public string MountPath { get; set; } = "";
    public bool IsMounted { get; set; }
    public bool AutoMount { get; set; }
    public bool ReadOnly { get; set; }
    public bool IsLocalMount { get; set; }
    public string Permissions { get; set; } = "";
    public string ErrorMessage { get; set; } = "";
    /// <summary>The mounts page shows the row's error line only when there is one.</summary>
    public bool HasError => ErrorMessage.Length > 0;
}

/// <summary>A folder backed up to its destinations, with its rules and state.</summary>
public sealed class BackupJob
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string SourcePath { get; set; } = "";
    public List<BackupJobDestination> Destinations { get; set; } = [];
    public bool IsEnabled { get; set; }
    public string Status { get; set; } = "";
    public bool WatchForChanges { get; set; }
    /// <summary>Only sent when the job is added.</summary>
    public bool DontStartScanAfterAdd { get; set; }
    public long WalkIntervalSeconds { get; set; }
    public bool SyncDeletedFiles { get; set; }
    public bool ForceScanOnStart { get; set; }
    public bool IsScheduleEnabled { get; set; }
    public int ReplaceRule { get; set; }
    public int DeleteRule { get; set; }
    public int CompletionRule { get; set; }
    public int SyncMode { get; set; }
    public int ConflictPolicy { get; set; }
    public string ConflictCopyTag { get; set; } = "";
    public bool SyncDeletionsTwoWay { get; set; }
    public bool TwoWayHardDelete { get; set; }
    public int HistoryRetentionDays { get; set; }
    public int MassDeleteGuardPercent { get; set; } = 20;
    public int BootstrapExtrasPolicy { get; set; }
    public bool SyncOwnerMarker { get; set; } = true;
    public bool DeepScanEnabled { get; set; } = true;
    public int DeepScanEveryPasses { get; set; } = 8;
    public int DeepScanMaxHours { get; set; } = 24;
    public int OpenSyncIssues { get; set; }
    public int HeldDeletionGuards { get; set; }
    public bool TwoWayBootstrapped { get; set; }
    public List<BackupReplicaInfo> Replicas { get; set; } = [];
    public List<BackupFileRule> FileRules { get; set; } = [];
    public List<BackupSchedule> Schedules { get; set; } = [];
}

/// <summary>A time of day, on the chosen days (none: every day), when a backup runs.</summary>
public sealed class BackupSchedule
{
    public bool IsEnabled { get; set; } = true;
    public uint Hour { get; set; }
    public uint Minute { get; set; }
    public uint Second { get; set; }
    /// <summary>Days of the week, 0 = Sunday.</summary>
    public List<int> Days { get; set; } = [];
}

/// <summary>One include/exclude rule of a backup.</summary>
public sealed class BackupFileRule
{
    public BackupRuleKind Kind { get; set; }
    public string Value { get; set; } = "";
    public bool IsEnabled { get; set; } = true;
    public bool IsBlackList { get; set; }
    public bool ApplyToFolder { get; set; }
    public bool ApplyToFile { get; set; } = true;
}

/// <summary>A backup's running state.</summary>
public sealed class BackupStatusInfo
{
    public string Status { get; set; } = "";
    public string StatusMessage { get; set; } = "";
    public string WatcherStatus { get; set; } = "";
    public int ErrorCount { get; set; }
}

/// <summary>A WebDAV user of the service.</summary>
public sealed class DavUser
{
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
    public string RootPath { get; set; } = "/";
    public bool ReadOnly { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsGuest { get; set; }
}

/// <summary>The service's WebDAV server settings.</summary>
public sealed class DavServerConfig
{
    public bool IsEnabled { get; set; }
    public string ServerPath { get; set; } = "/dav";
    public bool EnableFenleNoAccount { get; set; }
    public string FenleNoAccountRootPath { get; set; } = "/";
    public bool FenleNoAccountReadOnly { get; set; }
    public bool EnableAnonymousAccess { get; set; }
    public string AnonymousRootPath { get; set; } = "/";
    public bool AnonymousReadOnly { get; set; }
    public bool EnableAccessLog { get; set; }
    public List<string> LanAddresses { get; set; } = [];
    public int HttpPort { get; set; }
    public int HttpsPort { get; set; }
    public bool HttpsEnabled { get; set; }
    public bool RunningInContainer { get; set; }
}

/// <summary>A folder merge the service runs.</summary>
public sealed class MergeTask
{
    public string SourcePath { get; set; } = "";
    public string DestPath { get; set; } = "";
    public string Status { get; set; } = "";
    public long MergedFiles { get; set; }
    public long MergedFolders { get; set; }
    public string ErrorMessage { get; set; } = "";
    public bool IsMove { get; set; }
}

/// <summary>A device signed in to the account right now.</summary>
public sealed class OnlineDevice
{
    public string DeviceId { get; set; } = "";
    public string DeviceName { get; set; } = "";
    public string Platform { get; set; } = "";
    public string IpAddress { get; set; } = "";
}

/// <summary>A file the service holds open.</summary>
public sealed class OpenFileHandle
{
    public string Path { get; set; } = "";
    public int HandleId { get; set; }
}

/// <summary>The service's product and version.</summary>
public sealed class RuntimeInfo
{
    public string ProductName { get; set; } = "";
    public string ProductVersion { get; set; } = "";
    public string CloudApiVersion { get; set; } = "";
    public string OsInfo { get; set; } = "";
}

/// <summary>One webhook notification file.</summary>
public sealed class WebhookConfig
{
    public string FileName { get; set; } = "";
    public string Content { get; set; } = "";
    public bool IsValid { get; set; }
}

/// <summary>The service's file-buffer disk cache: its size, limit and eviction rule.</summary>
public sealed class DiskCacheStats
{
    public ulong TotalBytes { get; set; }
    public ulong EntryCount { get; set; }
    /// <summary>0 means no limit.</summary>
    public ulong MaxBytes { get; set; }
    public ulong SegmentCount { get; set; }
    public string RootDir { get; set; } = "";
    public bool Enabled { get; set; }
    public FenleNoSrv.Protos.EvictionStrategy EvictionStrategy { get; set; }

    public bool HasLimit => MaxBytes > 0;
    public string SizeFormatted => HasLimit
        ? $"{ByteFormatter.Format(TotalBytes)} / {ByteFormatter.Format(MaxBytes)}"
        : ByteFormatter.Format(TotalBytes);
    /// <summary>0 to 100; 0 without a limit.</summary>
    public double UsagePercent => HasLimit ? Math.Min(100, TotalBytes * 100.0 / MaxBytes) : 0;
}
