/*
 * Runs a dialog that creates or edits an API token's name, root path, expiry, preset and a tree of
 * permission checkboxes. The constructor builds the checkbox tree from ApiTokenPermissions.Groups,
 * loads any existing token, then clears _applying so that handlers start reacting. Item boxes,
 * section and group headers and the preset combo all write into the one _permissions object. After
 * each change, RefreshTriStates recomputes the header states and switches the preset to Custom
 * when the checks stop matching it. Result is filled from the controls only when the primary
 * button is clicked.
 */
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Generic;
using System.Linq;

namespace FenleNo.Dialogs;

public sealed partial class ApiTokenDialog : ContentDialog
{
    /// <summary>
    /// Indexed by ExpiryCombo position: null means never expires, then 1, 7, 30, 90 and 365 days in
    /// seconds, since 86,400 seconds make one day.
    /// </summary>
    private static readonly ulong?[] ExpirySeconds = [null, 86_400UL, 604_800UL, 2_592_000UL, 7_776_000UL, 31_536_000UL];

    /// <summary>
    /// Stays empty until the primary button is clicked, so callers should read it only after that.
    /// </summary>
    public ApiToken Result { get; } = new();

    private readonly ApiToken? _existing;
    private readonly ApiTokenPermissions _permissions;
    /// <summary>
    /// Keyed by the model objects, so a handler holding an item, section or group can find its
    /// checkbox without walking the visual tree.
    /// </summary>
    private readonly Dictionary<ApiPermissionItem, CheckBox> _itemBoxes = new();
    private readonly Dictionary<ApiPermissionSection, CheckBox> _sectionBoxes = new();
    private readonly Dictionary<ApiPermissionGroup, CheckBox> _groupBoxes = new();
    /// <summary>
    /// Starts true so that selection or check events raised while the constructor sets up controls
    /// do not run handler logic against half-built state.
    /// </summary>
    private bool _applying = true;

    public ApiTokenDialog(XamlRoot xamlRoot, ApiToken? existing = null)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _existing = existing;
        // New tokens start from the read-only preset.
        _permissions = existing?.Permissions.Clone() ?? ApiTokenPermissions.ReadOnly();
        Title = Loc.T(existing == null ? "ApiTokens_Create" : "ApiTokens_Edit");
        PrimaryButtonText = Loc.T(existing == null ? "Common_Add" : "Common_Save");
        CloseButtonText = Loc.T("Common_Cancel");

        BuildPermissionsUi();

        if (existing != null)
        {
            NameBox.Text = existing.Name;
            RootPathBox.Text = existing.RootDir;
            ExpiryCombo.SelectedIndex = existing.NeverExpires ? 0 : IndexForSeconds(existing.ExpiresIn!.Value);
        }
        _applying = true;
        // Set while _applying is true, so PresetCombo_SelectionChanged does not overwrite the
        // loaded permissions with the preset's defaults.
        PresetCombo.SelectedIndex = existing?.Preset switch
        {
            TokenPreset.ReadWrite => 1,
            TokenPreset.Admin => 2,
            TokenPreset.Custom => 3,
            _ => 0
        };
        _applying = false;
        // Syncs the header checkboxes and may drop the preset to Custom if an existing token's
        // permissions differ from its stored preset.
        RefreshTriStates();
        UpdateValidity();
    }

    private void Validate(object sender, RoutedEventArgs e) => UpdateValidity();

    private void UpdateValidity()
    {
        // Checks the untrimmed text, so " /data" is rejected even though Result would store it
        // trimmed.
        var rootOk = !string.IsNullOrWhiteSpace(RootPathBox.Text) && RootPathBox.Text.StartsWith('/');
        IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(NameBox.Text) && rootOk;
    }

    private static int IndexForSeconds(ulong seconds)
    {
        var days = seconds / 86_400UL;
        // Rounds down to the nearest offered duration, e.g. 10 days gives index 2 (7 days), and
        // anything under 7 days, including under one day, gives index 1.
        return days >= 365 ? 5 : days >= 90 ? 4 : days >= 30 ? 3 : days >= 7 ? 2 : 1;
    }

    private void BrowseRootPath_Click(object sender, RoutedEventArgs e)
    {
        // Opens at "/" when the root box is blank.
        var picker = new FolderPickerDialog(
            XamlRoot,
            Loc.T("ApiTokens_RootPath"),
            string.IsNullOrWhiteSpace(RootPathBox.Text) ? "/" : RootPathBox.Text.Trim());

        // Shows the picker inside this dialog instead of as a second dialog, and OnRootPathPicked
        // restores the main layout when it finishes.
        var hosted = picker.DetachForHosting(OnRootPathPicked);
        hosted.HorizontalAlignment = HorizontalAlignment.Stretch;
        hosted.VerticalAlignment = VerticalAlignment.Stretch;
        hosted.Width = double.NaN;
        hosted.Height = double.NaN;
        PickerHost.Child = hosted;

        MainLayer.Visibility = Visibility.Collapsed;
        PickerHost.Visibility = Visibility.Visible;

        IsPrimaryButtonEnabled = false;
        // An empty close button text hides the Cancel button while the picker is shown, so the
        // dialog cannot be dismissed mid-pick.
        CloseButtonText = "";

        picker.BeginHosted();
    }

    private void OnRootPathPicked(string? path)
    {
        PickerHost.Visibility = Visibility.Collapsed;
        PickerHost.Child = null;
        MainLayer.Visibility = Visibility.Visible;
        CloseButtonText = Loc.T("Common_Cancel");

        // A null or empty result means the pick was abandoned, so the earlier root path is kept.
        if (!string.IsNullOrEmpty(path))
            RootPathBox.Text = path;

        UpdateValidity();
    }

    private void PresetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The null check covers selection events raised before the constructor has assigned
        // _permissions.
        if (_applying || _permissions == null) return;
        var preset = PresetCombo.SelectedIndex switch
        {
            1 => ApiTokenPermissions.ReadWrite(),
            2 => ApiTokenPermissions.FullAccess(),
            3 => null,
            _ => ApiTokenPermissions.ReadOnly()
        };
        // Choosing Custom leaves the current checks as they are.
        if (preset == null) return;
        // Suppresses ItemBox_CheckedChanged for every box set below, so one RefreshTriStates runs
        // at the end instead of one per item.
        _applying = true;
        foreach (var item in ApiTokenPermissions.AllItems)
        {
            var v = item.Get(preset);
            item.Set(_permissions, v);
            _itemBoxes[item].IsChecked = v;
        }
        _applying = false;
        RefreshTriStates();
    }

    private void BuildPermissionsUi()
    {
        foreach (var group in ApiTokenPermissions.Groups)
        {
            var groupRow = new StackPanel { Spacing = 6 };
            var groupHeader = new CheckBox
            {
                IsThreeState = true,
                Content = new TextBlock { Text = Loc.T(group.TitleKey), FontWeight = FontWeights.SemiBold },
                Tag = group
            };
            groupHeader.Click += GroupHeader_Click;
            AutomationProperties.SetName(groupHeader, Loc.T(group.TitleKey));
            _groupBoxes[group] = groupHeader;
            groupRow.Children.Add(groupHeader);
            groupRow.Children.Add(new TextBlock
            {
                Text = Loc.T(group.DescriptionKey),
                Style = (Style)Application.Current.Resources["SecondaryTextStyle"],
                FontSize = 12,
                Margin = new Thickness(28, 0, 0, 4)
            });

            foreach (var section in group.Sections)
            {
                var block = new StackPanel { Spacing = 4, Margin = new Thickness(20, 0, 0, 0) };
                var header = new CheckBox
                {
                    IsThreeState = true,
                    Content = Loc.T(section.TitleKey),
                    Tag = section
                };
                header.Click += SectionHeader_Click;
                AutomationProperties.SetName(header, Loc.T(section.TitleKey));
                _sectionBoxes[section] = header;
                block.Children.Add(header);

                var chips = new ChipWrapPanel { Gap = 4, Margin = new Thickness(20, 0, 0, 0) };
                foreach (var item in section.Items)
                {
                    // IsChecked is set here before the Checked and Unchecked handlers are
                    // attached, so building the tree raises no handler logic.
                    var box = new CheckBox
                    {
                        Content = Loc.T(item.LabelKey),
                        IsChecked = item.Get(_permissions),
                        Tag = item,
                        Margin = new Thickness(0, 0, 12, 0)
                    };
                    box.Checked += ItemBox_CheckedChanged;
                    box.Unchecked += ItemBox_CheckedChanged;
                    _itemBoxes[item] = box;
                    chips.Children.Add(box);
                }
                block.Children.Add(chips);
                groupRow.Children.Add(block);
            }
            PermissionGroupsHost.Children.Add(groupRow);
        }
    }

    private void ItemBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
        if (_applying) return;
        if (sender is not CheckBox box || box.Tag is not ApiPermissionItem item) return;
        // A null (indeterminate) state counts as unchecked.
        item.Set(_permissions, box.IsChecked == true);
        RefreshTriStates();
    }

    private void SectionHeader_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox header || header.Tag is not ApiPermissionSection section) return;
        // The header's own click state is ignored: if every item is on, all are turned off;
        // otherwise all are turned on, e.g. 2 of 3 on becomes 3 of 3.
        var newState = !section.Items.All(i => i.Get(_permissions));
        _applying = true;
        foreach (var item in section.Items)
        {
            item.Set(_permissions, newState);
            _itemBoxes[item].IsChecked = newState;
        }
        _applying = false;
        // Replaces whatever state the three-state click left on the header with the state computed
        // from the items.
        RefreshTriStates();
    }

    private void GroupHeader_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox header || header.Tag is not ApiPermissionGroup group) return;
        // Uses the same rule as SectionHeader_Click, applied across every section in the group.
        var allItems = group.Sections.SelectMany(s => s.Items).ToList();
        var newState = !allItems.All(i => i.Get(_permissions));
        _applying = true;
        foreach (var item in allItems)
        {
            item.Set(_permissions, newState);
            _itemBoxes[item].IsChecked = newState;
        }
        _applying = false;
        RefreshTriStates();
    }

    private void RefreshTriStates()
    {
        foreach (var group in ApiTokenPermissions.Groups)
        {
            foreach (var section in group.Sections)
                _sectionBoxes[section].IsChecked = TriState(section.Items);
            _groupBoxes[group].IsChecked = TriState(group.Sections.SelectMany(s => s.Items));
        }
        // Handlers that set _applying skip the preset check.
        if (_applying) return;
        var matches = PresetCombo.SelectedIndex switch
        {
            0 => _permissions.Equals(ApiTokenPermissions.ReadOnly()),
            1 => _permissions.Equals(ApiTokenPermissions.ReadWrite()),
            2 => _permissions.Equals(ApiTokenPermissions.FullAccess()),
            _ => true
        };
        if (!matches)
        {
            _applying = true;
            // Set under _applying so that PresetCombo_SelectionChanged does not react to this
            // automatic switch.
            PresetCombo.SelectedIndex = 3;
            _applying = false;
        }
    }

    private bool? TriState(IEnumerable<ApiPermissionItem> items)
    {
        // Reuses the sequence when it is already a list, so it is not enumerated twice.
        var list = items as IList<ApiPermissionItem> ?? items.ToList();
        var count = list.Count(i => i.Get(_permissions));
        // An empty list also yields false, since its count is zero.
        if (count == 0) return false;
        if (count == list.Count) return true;
        return null;
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        PrimaryButtonClick += (_, _) =>
        {
            // An edited token keeps its existing token value, while a new one gets an empty
            // string.
            Result.Token = _existing?.Token ?? "";
            Result.Name = NameBox.Text.Trim();
            Result.RootDir = RootPathBox.Text.Trim();
            // Result receives the same permissions object the checkboxes have been editing.
            Result.Permissions = _permissions;
            Result.Preset = PresetCombo.SelectedIndex switch
            {
                1 => TokenPreset.ReadWrite,
                2 => TokenPreset.Admin,
                3 => TokenPreset.Custom,
                _ => TokenPreset.ReadOnly
            };
            // A never-expiring choice is stored as 0.
            Result.ExpiresIn = ExpirySeconds[ExpiryCombo.SelectedIndex] ?? 0;
        };
    }
}
