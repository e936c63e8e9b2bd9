namespace FenleNo.Core.Models;

/// <summary>Which permissions a token was given: a preset or a custom set.</summary>
public enum TokenPreset
{
    ReadOnly,
    ReadWrite,
    Admin,
    Custom,
}

/// <summary>An API token of the service.</summary>
public sealed class ApiToken
{
    public string Token { get; set; } = "";
    public string Name { get; set; } = "";
    public string RootDir { get; set; } = "";
    /// <summary>Seconds; null or 0 means it never expires.</summary>
    public ulong? ExpiresIn { get; set; }
    public bool NeverExpires => ExpiresIn is null or 0;
    public bool EnableGrpcLog { get; set; }
    public bool EnableStreamFileLog { get; set; }
    public ApiTokenPermissions Permissions { get; set; } = new();
    public TokenPreset Preset { get; set; }
}

/// <summary>One permission flag of the token settings screen: its label resource, and how to read
/// and set it.</summary>
public sealed record ApiPermissionItem(string LabelKey, Func<ApiTokenPermissions, bool> Get, Action<ApiTokenPermissions, bool> Set);

/// <summary>A titled run of permission items.</summary>
public sealed record ApiPermissionSection(string TitleKey, IReadOnlyList<ApiPermissionItem> Items);

/// <summary>A titled, described group of sections.</summary>
public sealed record ApiPermissionGroup(string TitleKey, string DescriptionKey, IReadOnlyList<ApiPermissionSection> Sections);
