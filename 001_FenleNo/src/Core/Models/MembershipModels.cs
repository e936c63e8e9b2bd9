using System.Text.Json;
using Microsoft.UI.Xaml.Media;
using FenleNo.Core.Services;

namespace FenleNo.Core.Models;

/// <summary>
/// A membership plan.
/// Represents one purchasable subscription tier.
/// </summary>
public sealed class FenleNoPlan
{
    public string  Id                  { get; init; } = "";
    public string  Name                { get; init; } = "";
    public string  Description         { get; init; } = "";
    public long    DurationSeconds     { get; init; }
    /// <summary>
    /// All price strings use InvariantCulture, so the decimal point is "." whatever the user's
    /// locale.
    /// </summary>
    public double  Price               { get; init; }
    /// <summary>
    /// The &gt; 0 test in DiscountPercent keeps the division off a zero original price. Example:
    /// Price 23.92 with OriginalPrice 29.90 gives 1 - 0.8 = 0.2, shown as 20.
    /// </summary>
    public double? OriginalPrice       { get; init; }
    public string  DurationDescription { get; init; } = "";
    public bool    PayableByBalance    { get; init; }
    public bool    IsActive            { get; init; }

    /// <summary>Plan role/permission entries</summary>
    public IReadOnlyList<PlanRole> PlanRoles { get; init; } = Array.Empty<PlanRole>();

    /// <summary>True when original price is present and higher than current price.</summary>
    public bool HasDiscount => OriginalPrice is not null && OriginalPrice.Value > Price;

    /// <summary>Discount percentage rounded, e.g. 20 for 20% off.</summary>
    public int DiscountPercent =>
        HasDiscount && OriginalPrice!.Value > 0
            ? (int)Math.Round((1.0 - Price / OriginalPrice!.Value) * 100.0)
            : 0;

    /// <summary>Formatted price string, e.g. "¥29.90".</summary>
    public string FormattedPrice => "¥" + Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Formatted original price string, empty if no original price.</summary>
    public string FormattedOriginalPrice =>
        OriginalPrice is not null
            ? "¥" + OriginalPrice.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
            : "";

    /// <summary>Formatted discount badge text, e.g. "20% OFF", empty if no discount.</summary>
    public string DiscountBadge =>
        HasDiscount ? $"{DiscountPercent}% OFF" : "";

    /// <summary>Screen-reader-friendly description for a Buy button, e.g.
    /// "Join — 每月会员, ¥29.90".</summary>
    public string BuyAccessibleName =>
        $"{Loc.T("Membership_Join")} — {Name}, {FormattedPrice}";

    /// <summary>
    /// The plan's features, ordered to match <see cref="AccountFeature.Ordered"/>.
    /// Only the roles the plan actually reports are included.
    /// </summary>
    public IReadOnlyList<PlanFeature> Features
    {
        // A new list is built on every read, and HasFeatures reads it again, so a binding to both
        // does the work twice.
        get
        {
            // Duplicate role names don't throw here: the indexer overwrites, so the last entry
            // with a given name wins.
            var reported = new Dictionary<string, PlanRole>(PlanRoles.Count);
            foreach (var role in PlanRoles)
                reported[role.Name] = role;

            var ordered = new List<PlanFeature>();
            // Rows follow the catalogue's order, not the plan's. A role missing from
            // AccountFeature.Ordered is dropped, and a catalogue name the plan doesn't report gets
            // no row.
            foreach (var roleName in AccountFeature.Ordered)
            {
                if (!reported.TryGetValue(roleName, out var role))
                    continue;

                // IsEnabled counts a null Value as granted, so a role reported with no value shows
                // as included.
                ordered.Add(new PlanFeature
                {
                    RoleName    = roleName,
                    IsIncluded  = role.IsEnabled,
                });
            }

            return ordered;
        }
    }

    /// <summary>True when the plan reports any feature at all.</summary>
    public bool HasFeatures => Features.Count > 0;
}

/// <summary>
/// A role/permission entry from a membership plan.
/// e.g. "普通用户最大可用空间" value=50 means normal users have max 50 GB.
/// </summary>
public sealed class PlanRole
{
    /// <summary>Role/permission name, e.g. "普通用户最大可用空间"</summary>
    public string Name { get; init; } = "";
    /// <summary>Numeric value associated with the role (boolean roles use 0 or 1)</summary>
    public int? Value { get; init; }
    /// <summary>Description / rule label, e.g. "缓存删除保持时间"</summary>
    public string Description { get; init; } = "";
    /// <summary>True if value > 0 or value is null (means feature is enabled / has quota)</summary>
    public bool IsEnabled => Value is null or > 0;
}

/// <summary>
/// One feature row of a plan as it is shown to the user: included or not included.
/// </summary>
public sealed class PlanFeature
{
    /// <summary>The catalogue's role name, e.g. <c>免广告</c>; <see cref="Name"/> falls back to it.</summary>
    public required string RoleName   { get; init; }
    /// <summary>True when the plan grants the feature.</summary>
    public required bool   IsIncluded { get; init; }

    /// <summary>The localised capability name to print, with the raw role name as a
    /// fallback so a role this build has no string for still renders.</summary>
    public string Name
    {
        get
        {
            // The key is "Role_" plus the raw role name, e.g. "Role_免广告".
            var key = $"Role_{RoleName}";
            var loc = Services.Loc.T(key);
            // A lookup that comes back equal to its own key is treated as missing, so the raw role
            // name is shown instead.
            return loc == key ? RoleName : loc;
        }
    }

    /// <summary>The CheckMark / Cancel font glyph.</summary>
    public string Glyph => IsIncluded ? "\uE73E" /* CheckMark */ : "\uEA39" /* Cancel */;

    /// <summary>Green for an included feature, red for one the plan does not carry.</summary>
    public Brush Brush =>
        (Brush)Microsoft.UI.Xaml.Application.Current.Resources[IsIncluded ? "CDAccentGreenBrush" : "CDAccentRedBrush"];

    /// <summary>
    /// Dims the label of a feature the plan lacks, alongside the red Cancel glyph.
    /// </summary>
    public Brush TextBrush =>
        (Brush)Microsoft.UI.Xaml.Application.Current.Resources[IsIncluded ? "CDOnSurfaceBrush" : "CDOnSurfaceVariantBrush"];

    /// <summary>One UIA name per row, e.g. "Ad blocking, Included".</summary>
    public string AccessibleName =>
        Name + ", " + Services.Loc.T(IsIncluded ? "Common_Included" : "Common_NotIncluded");
}

/// <summary>
/// Result of joining a membership plan.
/// </summary>
public sealed class JoinPlanResult
{
    public bool Success { get; init; }
    public double Balance { get; init; }
    public string PlanName { get; init; } = "";
    public string PlanDescription { get; init; } = "";
    /// <summary>Membership expiry time, null for lifetime or if unknown</summary>
    public DateTime? ExpireTime { get; init; }
    /// <summary>Payment info from server, if payment is required before activation</summary>
    public PaymentInfo? PaymentInfo { get; init; }
}

/// <summary>
/// Payment info returned when joining a plan that requires payment.
/// </summary>
public sealed class PaymentInfo
{
    /// <summary>Payment links keyed by payment method label, e.g. "微信" -> url.</summary>
    public IReadOnlyDictionary<string, string> PaymentMethods { get; init; }
        = new Dictionary<string, string>();
    /// <summary>User ID the payment belongs to</summary>
    public string UserId { get; init; } = "";
    /// <summary>PlanID for the payment</summary>
    public string PlanId { get; init; } = "";
    /// <summary>If coupon was used, the coupon code applied</summary>
    public string? CouponCode { get; init; }
    /// <summary>Machine ID for the payment flow</summary>
    public string? MachineId { get; init; }
    /// <summary>Check code for payment verification</summary>
    public string? CheckCode { get; init; }
}

/// <summary>
/// Result of submitting a coupon code against a plan.
/// </summary>
public sealed class CouponCodeResult
{
    public string CouponCode { get; init; } = "";
    public string CouponDescription { get; init; } = "";
    public bool IsPercentage { get; init; }
    /// <summary>
    /// This is a percentage when IsPercentage is set and a yuan amount otherwise. Math.Round uses
    /// banker's rounding: 19.6 prints "20% off", 12.5 prints "12% off", and 10 as an amount prints
    /// "¥10.00 off".
    /// </summary>
    public double CouponDiscountAmount { get; init; }

    /// <summary>Formatted discount string, e.g. "20% off" or "¥10.00 off".</summary>
    public string FormattedDiscount => IsPercentage
        ? $"{(int)Math.Round(CouponDiscountAmount)}% off"
        : "¥" + CouponDiscountAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " off";
}

/// <summary>
/// Result of checking an activation code without redeeming it.
/// </summary>
public sealed class CheckActivationCodeResult
{
    public string PlanId { get; init; } = "";
    public string PlanName { get; init; } = "";
    public string PlanDescription { get; init; } = "";
}

/// <summary>
/// A balance transaction log entry.
/// </summary>
public sealed class BalanceLog
{
    public double BalanceBefore { get; init; }
    public double BalanceAfter { get; init; }
    /// <summary>
    /// Zero counts as non-negative and prints "+¥0.00". A negative change keeps its minus after the
    /// currency sign, as in "¥-5.00".
    /// </summary>
    public double BalanceChange { get; init; }
    public int Operation { get; init; }
    public string OperationSource { get; init; } = "";
    public string OperationId { get; init; } = "";
    /// <summary>
    /// TimeFormatted prints this value as stored, with no time-zone conversion.
    /// </summary>
    public DateTime OperationTime { get; init; }

    /// <summary>Formatted with sign prefix, e.g. "+¥29.90" or "¥-5.00".</summary>
    public string FormattedChange => (BalanceChange >= 0 ? "+" : "")
        + "¥" + BalanceChange.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Formatted time, e.g. "2026-05-01 14:30".</summary>
    public string TimeFormatted => OperationTime.ToString("yyyy-MM-dd HH:mm");
}
