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
