using System.ComponentModel;
using FenleNo.Core.Models;

namespace FenleNo.Core.Services;

/// <summary>
/// Whether the signed-in account may use the app's Pro features. The answer comes from the
/// account status the callers pass: the plan's "enable_app_pro_features" role, granted when it is
/// present with no value or a value above 0. Until a status has been seen the gate is not known;
/// a known gate is open only for an account that holds the role.
/// </summary>
public sealed partial class ProFeatureGate : INotifyPropertyChanged
{
    public const string ProRole = "enable_app_pro_features";

    public static ProFeatureGate Shared { get; } = new();

    private readonly object _lock = new();

    public bool IsKnown { get; private set; }

    public bool IsProEnabled { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>A null status (signed out, or the read failed) closes the gate; once a status has
    /// been seen the gate stays known, so a failed read never turns a known unpaid account into an
    /// unknown one that callers let through.</summary>
    public void Update(AccountStatus? status)
    {
        var known = IsKnown || status != null;
        var pro = status != null && Grants(status);
        lock (_lock)
        {
            if (known == IsKnown && pro == IsProEnabled) return;
            IsKnown = known;
            IsProEnabled = pro;
        }
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKnown)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsProEnabled)));
    }

    private static bool Grants(AccountStatus status) =>
        status.RoleValues.TryGetValue(ProRole, out var value) ? value is null or > 0 : false;
}
