namespace FenleNo.Core.Models;

/// <summary>The service's session state: whether a user is signed in, and who.</summary>
public sealed class SystemInfo
{
    public bool IsLoggedIn { get; set; }
    public string UserName { get; set; } = "";
    /// <summary>Null when the service did not send one.</summary>
    public string? FullUserName { get; set; }
}

/// <summary>The signed-in account: plans, balance, roles and bound devices.</summary>
public sealed class AccountStatus
{
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
    public bool IsEmailConfirmed { get; set; }
    public string Plan { get; set; } = "";
    public string PlanDescription { get; set; } = "";
    /// <summary>Null for a lifetime plan or when unknown.</summary>
    public DateTime? PlanExpiry { get; set; }
    public string PlanId { get; set; } = "";
    public string SecondPlan { get; set; } = "";
    public string SecondPlanDescription { get; set; } = "";
    public DateTime? SecondPlanExpiry { get; set; }
    public string SecondPlanId { get; set; } = "";
    public bool IsTrustedDevice { get; set; }
    public bool UserNameIsDeviceId { get; set; }
    /// <summary>In yuan, as plan prices and the balance log are.</summary>
    public double Balance { get; set; }
    public List<string> Roles { get; set; } = [];
    /// <summary>Role name to its value; null when the role carries no value.</summary>
    public Dictionary<string, int?> RoleValues { get; set; } = [];
    public List<BoundDevice> BoundDevices { get; set; } = [];
    public string? PartnerReferralCode { get; set; }

    /// <summary>A plan is held and it has no end time.</summary>
    public bool IsLifetimePlan => PlanId.Length > 0 && PlanExpiry is null;

    /// <summary>The account was made by a trusted device, so email and password are set together.</summary>
    public bool IsTrustedDeviceFlow => IsTrustedDevice;
}

/// <summary>A device bound to the account.</summary>
public sealed class BoundDevice
{
    public string DeviceId { get; set; } = "";
    public string ManufacturerId { get; set; } = "";
    public string PartnerName { get; set; } = "";
    public string Status { get; set; } = "";
    public string CreateTime { get; set; } = "";
}

/// <summary>Counts of the running transfers, per kind.</summary>
public sealed class TransferCounts
{
    public int DownloadCount { get; set; }
    public int UploadCount { get; set; }
    public int CopyCount { get; set; }
    public int TotalActive => DownloadCount + UploadCount + CopyCount;
}

/// <summary>The service's running figures: load, memory, speeds and table sizes.</summary>
public sealed class RunInfo
{
    public double CpuUsage { get; set; }
    public long MemoryUsageKb { get; set; }
    public long TotalMemoryKb { get; set; }
    public long UptimeSeconds { get; set; }
    public long DownloadSpeed { get; set; }
    public long UploadSpeed { get; set; }
    public int FileHandleCount { get; set; }
    public int DirCacheCount { get; set; }
    public int DbDirCacheCount { get; set; }
    public int TempFileCount { get; set; }
    public double MemoryUsagePercent => TotalMemoryKb > 0 ? MemoryUsageKb * 100.0 / TotalMemoryKb : 0;
}

/// <summary>What deleting the account would release, sent with the confirmation email.</summary>
public sealed class DeleteAccountPreflight
{
    public string Email { get; set; } = "";
    /// <summary>In cents.</summary>
    public long Balance { get; set; }
    public bool HasActiveSubscription { get; set; }
    public int BoundDeviceCount { get; set; }
    public int ExpiresInMinutes { get; set; }
    /// <summary>A remaining balance is lost with the account.</summary>
    public bool RequiresBalanceForfeit => Balance > 0;
    public string BalanceFormatted => "¥" + (Balance / 100d).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>A signed-in session of the account.</summary>
public sealed class AccountSession
{
    public string Id { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public string DeviceName { get; set; } = "";
    public string DeviceOsType { get; set; } = "";
    public long CreatedAt { get; set; }
    public long LastUsedAt { get; set; }
    public string LastIpAddress { get; set; } = "";
}
