using System;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components;

/// <summary>
/// One editable path-mapping row. Backed by a stable <see cref="Id"/> so WinUI container recycling
/// cannot attach one row's draft text to another rule; ToRule() exports the current edit
/// with normalised prefixes.
/// </summary>
public sealed partial class PathMappingRowViewModel : ObservableObject
{
    [ObservableProperty] private string _remotePrefix;
    [ObservableProperty] private string _localPrefix;
    [ObservableProperty] private bool _enabled;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(TestingVisibility), nameof(IdleVisibility), nameof(CanTest))] private bool _isTesting;
    /// <summary>
    /// An empty status text hides the status line; a non-empty one shows it.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(StatusVisibility), nameof(StatusGlyph), nameof(StatusBrush))] private string _statusText = "";
    /// <summary>
    /// A null kind, meaning no test has reported yet, falls to the warning glyph and brush.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(StatusGlyph), nameof(StatusBrush))] private MappingTester.OutcomeKind? _statusKind;

    /// <summary>The row's stable identity. WinUI item templates may reuse controls between bindings, so
    /// the text boxes must not be trusted as the canonical per-row state store.</summary>
    public string Id { get; }

    public PathMappingRowViewModel(PathMappingRule rule)
    {
        // Id comes from the rule and never changes, so row state stays tied to the rule even when
        // containers are reused.
        Id = rule.Id;
        _remotePrefix = rule.RemotePrefix;
        _localPrefix = rule.LocalPrefix;
        _enabled = rule.Enabled;
    }

    /// <summary>
    /// Prefixes are normalised only on export; the edit fields keep the user's raw text.
    /// </summary>
    public PathMappingRule ToRule() => new()
    {
        Id = Id,
        RemotePrefix = PathMappingRule.Normalize(RemotePrefix),
        LocalPrefix = PathMappingRule.Normalize(LocalPrefix),
        Enabled = Enabled,
    };

    // Localised labels for the row's controls.
    public string RemoteLabel => Loc.T("Media_MappingRemotePrefix");
    public string LocalLabel => Loc.T("Media_MappingLocalPrefix");
    public string EnabledLabel => Loc.T("Media_MappingEnabled");
    public string BrowseLabel => Loc.T("Media_MappingBrowse");
    public string TestLabel => Loc.T("Media_MappingTest");
    public string RemoveLabel => Loc.T("Common_Remove");

    /// <summary>
    /// A row can be tested while no test is in flight and its rule is valid.
    /// </summary>
    public bool CanTest => !IsTesting && ToRule().IsValid;

    /// <summary>The Test button's idle/busy swap, exposed as two opposite visibilities of the same slot.</summary>
    public Visibility TestingVisibility => IsTesting ? Visibility.Visible : Visibility.Collapsed;

    public Visibility IdleVisibility => IsTesting ? Visibility.Collapsed : Visibility.Visible;

    public Visibility StatusVisibility => StatusText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The status line's glyph and brush follow <see cref="StatusKind"/>, not the text: a localised
    /// status line cannot be told apart by matching text. Until a test has reported, the warning
    /// style is used.
    /// </summary>
    public string StatusGlyph => StatusKind switch
    {
        MappingTester.OutcomeKind.Verified => "\uEC61",
        MappingTester.OutcomeKind.LocalMissing or MappingTester.OutcomeKind.Failure => "\uE783",
        _ => "\uE7BA",
    };

    public Brush StatusBrush
    {
        get
        {
            ResourceDictionary res = Application.Current.Resources;
            string key = StatusKind switch
            {
                MappingTester.OutcomeKind.Verified => "MediaCSuccessBrush",
                MappingTester.OutcomeKind.LocalMissing or MappingTester.OutcomeKind.Failure => "MediaCDangerBrush",
                _ => "MediaCWarnBrush",
            };
            // The cast assumes each key resolves to a Brush in the app resources.
            return (Brush)res[key];
        }
    }

    /// <summary>
    /// CanTest depends on both prefixes, so any edit to either one must raise its change
    /// notification.
    /// </summary>
    partial void OnRemotePrefixChanged(string value) => OnPropertyChanged(nameof(CanTest));

    partial void OnLocalPrefixChanged(string value) => OnPropertyChanged(nameof(CanTest));
}
