using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.IO;
using System.Linq;

namespace FenleNo.Core.Models;

/// <summary>One log file as listed by the backend — name + size + mtime.</summary>
public sealed class LogFileInfo
{
    public string FileName { get; init; } = "";
    public ulong SizeBytes { get; init; }
    public DateTime? LastModified { get; init; }

    /// <summary>
    /// The ulong size is cast to long before formatting.
    /// </summary>
    public string SizeFormatted => ByteFormatter.Format((long)SizeBytes);
    /// <summary>
    /// Null when the backend gave no time; the empty result makes Detail drop the separator and
    /// date.
    /// </summary>
    public string ModifiedFormatted => LastModified?.ToString("g") ?? "";

    /// <summary>"12 MB · 2026/07/10 09:30" style second line shown under each file row.</summary>
    public string Detail => ModifiedFormatted.Length > 0 ? $"{SizeFormatted} · {ModifiedFormatted}" : SizeFormatted;

    /// <summary>
    /// The file's on-disk location under the backend's working directory. Composed on access so it
    /// always reflects the CURRENT <see cref="BackendService.WorkingDirectory"/>.
    /// </summary>
    public string LocalPath
    {
        get
        {
            // Leading slashes are trimmed first, because Path.Combine drops the working directory
            // when the second part is rooted. For example "/app.log" would otherwise resolve to
            // the drive root.
            return Path.Combine(BackendService.WorkingDirectory, FileName.TrimStart('/', '\\'));
        }
    }
}

/// <summary>
/// One effective account role as compared side by side on the Account page (Account ↔ Features):
/// the configured value of a limit, or a has-feature flag shown as a tick/cross. Unlimited numeric
/// limits (0) show "Unlimited"; byte limits (`file_encryption_max_size_kb`) are humanized.
/// </summary>
public sealed class AccountFeature
{
    /// <summary>
    /// Raw backend role key; it is also the suffix of the Role_ and RoleDesc_ localization keys.
    /// </summary>
    public required string RoleName { get; init; }

    public string Name
    {
        get
        {
            var key = "Role_" + RoleName;
            // A translation equal to the key means no entry exists, so the raw role name is shown
            // instead.
            var s = Loc.T(key);
            return s == key ? RoleName : s;
        }
    }

    public string Description
    {
        get
        {
            var key = "RoleDesc_" + RoleName;
            var s = Loc.T(key);
            // No translation gives an empty description, which collapses the description line and
            // leaves it out of AccessibleName.
            return s == key ? "" : s;
        }
    }

    public Visibility DescriptionVisibility => Description.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The configured value (limits) — empty for has-feature flags.</summary>
    public required string Value { get; init; }

    /// <summary>True when this tier grants the role.</summary>
    public required bool IsGranted { get; init; }

    /// <summary>True for limits (show <see cref="Value"/>), false for has-feature flags (show <see cref="TickGlyph"/>).</summary>
    public required bool HasValueText { get; init; }

    public Visibility ValueVisibility => HasValueText ? Visibility.Visible : Visibility.Collapsed;
    public Visibility TickVisibility => HasValueText ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Checkmark when granted, X when not — used for the has-feature flags.</summary>
    public string TickGlyph => ((char)(IsGranted ? 0xE73E : 0xEA39)).ToString();

    /// <summary>Green check / red X to match the platform's existing semantic colour tokens.</summary>
    public Brush TickBrush => (Brush)Microsoft.UI.Xaml.Application.Current.Resources[IsGranted ? "CDAccentGreenBrush" : "CDAccentRedBrush"];

    /// <summary>
    /// Screen readers get the limit text, or Yes/No for flags, followed by the description when
    /// there is one.
    /// </summary>
    public string AccessibleName => (HasValueText
        ? Name + ", " + Value
        : Name + ", " + Loc.T(IsGranted ? "Common_Yes" : "Common_No")) + (Description.Length > 0 ? ", " + Description : "");

    /// <summary>Fixed render order — limits first, then has-feature flags.</summary>
    public static readonly string[] Ordered =
    [
        "max_cloud_apis", "max_local_mounts", "max_backups",
        "enable_fast_transfer", "enable_file_notify", "enable_process_blacklist",
        "enable_global_rate_limit", "enable_dir_cache_persistence", "enable_file_encryption",
        "enable_dav_user_management", "enable_direct_link", "enable_archive_folders",
        "enable_app_pro_features",
    ];

    /// <summary>Builds the localized, ordered feature list from a role→value map.</summary>
    public static System.Collections.Generic.IEnumerable<AccountFeature> From(System.Collections.Generic.Dictionary<string, int?> roleValues)
    {
        // Iterating Ordered rather than the map fixes the row order and ignores any role not
        // listed there.
        foreach (var key in Ordered)
        {
            // Roles missing from the map produce no row.
            if (!roleValues.TryGetValue(key, out var raw))
            {
                continue;
            }

            switch (key)
            {
                case "max_cloud_apis":
                case "max_local_mounts":
                case "max_backups":
                    yield return new AccountFeature
                    {
                        RoleName = key,
                        Value = raw is null or 0 ? Loc.T("Common_Unlimited") : raw.Value.ToString(),
                        IsGranted = true,
                        HasValueText = true,
                    };

                    break;

                // Only a null or positive value shows the size cap; 0 or below falls to the
                // default branch and renders a cross.
                case "enable_file_encryption" when raw is null or > 0:
                    // A missing cap leaves cap null, which shows as unlimited.
                    roleValues.TryGetValue("file_encryption_max_size_kb", out var cap);
                    yield return new AccountFeature
                    {
                        RoleName = key,
                        Value = cap is null or 0 ? Loc.T("Common_Unlimited") : FormatKb(cap.Value),
                        IsGranted = true,
                        HasValueText = true,
                    };

                    break;

                default:
                    yield return new AccountFeature
                    {
                        RoleName = key,
                        Value = "",
                        IsGranted = raw is null or > 0,
                        HasValueText = false,
                    };

                    break;
            }
        }
    }

    /// <summary>
    /// KB count formatted 1024-based with the unit words KB/MB/GB, used for the file-encryption size cap.
    /// </summary>
    private static string FormatKb(int kb) => kb >= 1024 * 1024 ? $"{kb / (1024 * 1024)} GB" : kb >= 1024 ? $"{kb / 1024} MB" : $"{kb} KB";
}

/// <summary>
/// Localized eviction-strategy labels for pickers, in a fixed order.
/// </summary>
public static class EvictionStrategyNames
{
    /// <summary>
    /// Labels() is built from this array, so a picker's selected index maps back to the strategy
    /// through All[index].
    /// </summary>
    public static readonly FenleNoSrv.Protos.EvictionStrategy[] All =
    [
        FenleNoSrv.Protos.EvictionStrategy.Lru,
        FenleNoSrv.Protos.EvictionStrategy.LargestFirst,
        FenleNoSrv.Protos.EvictionStrategy.SmallestFirst,
    ];

    /// <summary>
    /// Any value not matched here, including unknown enum numbers, is labelled as LRU.
    /// </summary>
    public static string Label(FenleNoSrv.Protos.EvictionStrategy strategy) => strategy switch
    {
        FenleNoSrv.Protos.EvictionStrategy.LargestFirst => Loc.T("DiskCache_EvictionLargestFirst"),
        FenleNoSrv.Protos.EvictionStrategy.SmallestFirst => Loc.T("DiskCache_EvictionSmallestFirst"),
        _ => Loc.T("DiskCache_EvictionLru"),
    };

    public static System.Collections.Generic.IEnumerable<string> Labels() => All.Select(Label);
}

/// <summary>
/// Localized extension-filter-mode labels for pickers, in a fixed order.
/// </summary>
public static class ExtensionFilterNames
{
    /// <summary>
    /// Labels() follows this order, so the picker index maps back to the mode through All[index].
    /// </summary>
    public static readonly ExtensionFilterMode[] All =
    [
        ExtensionFilterMode.FilterDisabled,
        ExtensionFilterMode.FilterInclude,
        ExtensionFilterMode.FilterExclude,
    ];

    /// <summary>
    /// Unmatched values are labelled as filter disabled.
    /// </summary>
    public static string Label(ExtensionFilterMode mode) => mode switch
    {
        ExtensionFilterMode.FilterInclude => Loc.T("DiskCache_FilterInclude"),
        ExtensionFilterMode.FilterExclude => Loc.T("DiskCache_FilterExclude"),
        _ => Loc.T("DiskCache_FilterDisabled"),
    };

    public static System.Collections.Generic.IEnumerable<string> Labels() => All.Select(Label);
}
