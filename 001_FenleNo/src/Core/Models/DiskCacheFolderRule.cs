using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using System.Collections.Generic;
using System.Linq;

namespace FenleNo.Core.Models;

/// <summary>
/// Main-side mirror of one disk-cache folder rule — the per-subtree cache switch + the
/// file-size range/extension filter. The Disk-cache editor edits a list of these.
/// </summary>
public sealed class DiskCacheFolderRule
{
    /// <summary>Full drive path the rule applies to.</summary>
    public string Path { get; set; } = "";

    /// <summary>Maximum cached-file size in bytes.</summary>
    public ulong MaxFileSize { get; set; }

    /// <summary>Minimum cached-file size in bytes.</summary>
    public ulong MinFileSize { get; set; }

    /// <summary>How <see cref="Extensions"/> participates in the match.</summary>
    public ExtensionFilterMode FilterMode { get; set; } = ExtensionFilterMode.FilterDisabled;

    /// <summary>Extensions consulted by <see cref="FilterMode"/>.</summary>
    public List<string> Extensions { get; set; } = [];

    /// <summary>Per-folder cache switch.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>"Enabled"/"Disabled" caption for the per-rule enable/disable toggle.</summary>
    public string StateLabel => Loc.T(Enabled ? "DiskCache_Enabled" : "DiskCache_Disabled");

    /// <summary>Checkmark when enabled, cross when disabled.</summary>
    public string StateGlyph => ((char)(Enabled ? 0xE73E : 0xE711)).ToString();

    /// <summary>Copy for the editor draft (extensions list copied too — the editor edits that copy).</summary>
    public DiskCacheFolderRule Clone() => new()
    {
        Path = Path,
        MaxFileSize = MaxFileSize,
        MinFileSize = MinFileSize,
        FilterMode = FilterMode,
        Extensions = Extensions.ToList(),
        Enabled = Enabled,
    };
}
