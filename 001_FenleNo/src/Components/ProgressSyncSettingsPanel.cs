/*
 * Builds the progress-sync settings page from the service's current status, clearing and
 * recreating every child on each Rebuild instead of updating controls in place. Rebuild runs on
 * load, from OnShown, whenever the static StatusChanged event fires (posted to this control's
 * dispatcher queue), and around every command. Each command first asks for confirmation in a
 * ContentDialog, then passes its service call to Run. Run sets _busy and rebuilds, shows any
 * exception in a dialog, then clears _busy and rebuilds again. The _building flag stops nested
 * rebuilds, and the main switch ignores Toggled events that arrive while it is set.
 */
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

using static FenleNo.Core.ProgressSync.ProgressStore;

namespace FenleNo.Components;

/// <summary>Settings → Progress sync.</summary>
public sealed class ProgressSyncSettingsPanel : UserControl
{
    /// <summary>
    /// The only content container; Rebuild clears and refills it, so nothing else should hold
    /// references to its children across rebuilds.
    /// </summary>
    private readonly StackPanel _root = new() { Spacing = 16 };
    /// <summary>
    /// True while Run awaits a service call; SwitchRow reads it to disable the main switch, and Run
    /// rebuilds on both edges so the change shows.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True for the whole of Rebuild; a nested Rebuild returns at once, and the main switch's
    /// Toggled handler ignores events while it is set.
    /// </summary>
    private bool _building;

    /// <summary>Walk to the plans view.</summary>
    public Action? OpenPlans { get; set; }

    public ProgressSyncSettingsPanel()
    {
        Content = _root;

        // The handler is attached on Loaded and removed on Unloaded, so the static event does not
        // keep this panel alive once it leaves the tree; each reload attaches it again and
        // rebuilds.
        Loaded += (_, _) =>
        {
            ProgressSyncService.StatusChanged += OnStatusChanged;
            Rebuild();
        };
        Unloaded += (_, _) => ProgressSyncService.StatusChanged -= OnStatusChanged;
    }

    /// <summary>Called each time the page is shown — the list of devices is
    /// on the cloud and may have changed since the page was last open, so
    /// look first instead of showing yesterday's answer.</summary>
    public void OnShown()
    {
        Rebuild();
        // Rebuild shows the cached status at once; the search task is discarded, so the page does
        // not wait for it and its exceptions are not observed here.
        _ = ProgressSyncService.SearchNowAsync();
    }

    /// <summary>
    /// The status argument is ignored because Rebuild reads Current; TryEnqueue runs Rebuild on
    /// this control's UI thread whatever thread raised the event.
    /// </summary>
    private void OnStatusChanged(ProgressSyncService.Status _) =>
        DispatcherQueue.TryEnqueue(Rebuild);

    /// <summary>
    /// Pro is assumed allowed until the gate knows the entitlement: IsKnown false gives true, and
    /// IsKnown true with IsProEnabled false is the only case that gives false.
    /// </summary>
    private static bool ProAllowed =>
        !ProFeatureGate.Shared.IsKnown || ProFeatureGate.Shared.IsProEnabled;

    // ── Building ────────────────────────────────────────────────────────

    private void Rebuild()
    {
        if (_building) return;
        _building = true;
        try
        {
            var s = ProgressSyncService.Current;
            // Every control is recreated, so focus and any unsaved control state are lost; lasting
            // state has to live in the service or in the panel's fields.
            _root.Children.Clear();

            // Invitations come first.
            if (s.Invitation is { } invitation && ProAllowed)
                _root.Children.Add(InvitationCard(invitation));

            var panel = new StackPanel();
            panel.Children.Add(SwitchRow(s));
            // When sync is on, the NeedsPro phase replaces the status and storage rows with a
            // single upgrade row that calls OpenPlans.
            if (s.Enabled)
            {
                if (s.Phase == ProgressSyncService.Phase.NeedsPro)
                {
                    panel.Children.Add(Row(Loc.T("Progress_NeedsPro"), "",
                        ActionButton(Loc.T("Progress_Upgrade"),
                            () => OpenPlans?.Invoke()), bottom: true));
                }
                else
                {
                    panel.Children.Add(StatusRow(s));
                    // The storage root is shown without its leading slashes, so "/Apps/Sync" reads
                    // as "Apps/Sync" and a null root as an empty string.
                    panel.Children.Add(Row(Loc.T("Progress_Storage"),
                        string.Format(Loc.T("Progress_StorageValue"), s.StorageRoot?.TrimStart('/') ?? ""),
                        ActionButton(Loc.T("Progress_Change"),
                            () => _ = ChooseStorageAsync()), bottom: false));
                }
            }
            panel.Children.Add(new HelpLink { TitleKey = "Help_ProgressSync",
                                              Topic = HelpTopic.ProgressSync,
                                              Margin = new Thickness(0, 8, 0, 0) });
            _root.Children.Add(new SettingsCard { Title = Loc.T("Progress_Title"), Body = panel });

            // The recreated-folder notice needs sync to be on, and its OK button calls
            // AcknowledgeFolderRecreated; the missing-folder notice below shows even when sync is
            // off and has no button.
            if (s.Enabled && s.FolderRecreated)
                _root.Children.Add(Notice(Loc.T("Progress_FolderRecreated"), Loc.T("Common_OK"),
                                          ProgressSyncService.AcknowledgeFolderRecreated));

            if (s.FolderMissing)
                _root.Children.Add(Notice(Loc.T("Progress_FolderMissing"), null, null));

            // The sync-options, devices and clear sections appear only when sync is on and the
            // phase is not NeedsPro.
            if (s.Enabled && s.Phase != ProgressSyncService.Phase.NeedsPro)
            {
                var what = new StackPanel();
                what.Children.Add(Toggle(Loc.T("Progress_Videos"), Loc.T("Progress_VideosHint"),
                    s.SyncVideos, ProgressSyncService.SetSyncVideos, bottom: true));
                what.Children.Add(Toggle(Loc.T("Progress_Documents"), Loc.T("Progress_DocumentsHint"),
                    s.SyncDocuments, ProgressSyncService.SetSyncDocuments, bottom: false));
                _root.Children.Add(new SettingsCard { Title = Loc.T("Progress_What"), Body = what });

                _root.Children.Add(new SettingsCard { Title = Loc.T("Progress_Devices"), Body = DeviceList(s) });

                var clear = new Button { Content = Loc.T("Progress_Clear") };
                // Failures from the clear command are caught and shown by Run inside
                // ClearEverywhereAsync.
                clear.Click += async (_, _) => await ClearEverywhereAsync();
                _root.Children.Add(clear);
            }

            _root.Children.Add(new TextBlock { Text = Loc.T("Progress_Footnote"), TextWrapping = TextWrapping.Wrap,
                                               Opacity = 0.7, FontSize = 12 });
        }
        finally { _building = false; }
    }

    // ── Rows ────────────────────────────────────────────────────────────

    private Microsoft.UI.Xaml.UIElement SwitchRow(ProgressSyncService.Status status)
    {
        // The switch is disabled while Run is busy, which stops a second toggle from starting
        // another command before the first finishes.
        var toggle = new ToggleSwitch { IsOn = status.Enabled, IsEnabled = !_busy };
        if (Application.Current.Resources.TryGetValue("SettingsSwitchStyle", out var s) && s is Style switchStyle)
            toggle.Style = switchStyle;
        toggle.Toggled += async (_, _) =>
        {
            // Toggled also fires when IsOn is set in code, so only a change that differs from the
            // service state runs a command. If the user cancels a dialog the service state is
            // unchanged, and the Rebuild below puts the switch back to match it.
            if (_building || toggle.IsOn == ProgressSyncService.Current.Enabled) return;
            if (toggle.IsOn) await TurnOnAsync();
            else await TurnOffAsync();
            Rebuild();
        };
        // The title gains the Pro badge only when the gate knows the account lacks Pro; the row
        // draws a divider only when sync is on, since further rows follow only then.
        return Row(ProAllowed ? Loc.T("Progress_Title")
                              : Loc.T("Progress_Title") + " · " + Loc.T("Progress_ProBadge"),
            Loc.T("Progress_SwitchHint"), toggle, bottom: status.Enabled);
    }

    private Microsoft.UI.Xaml.UIElement StatusRow(ProgressSyncService.Status status)
    {
        var text = new TextBlock { Text = StatusText(status), TextWrapping = TextWrapping.Wrap,
                                   VerticalAlignment = VerticalAlignment.Center };
        // Polite live setting asks screen readers to announce this text when it changes, without
        // interrupting current speech.
        AutomationProperties.SetLiveSetting(text, AutomationLiveSetting.Polite);

        var sync = ActionButton(Loc.T("Progress_SyncNow"),
            ProgressSyncService.SyncNow);
        // Sync now is disabled only during the Syncing phase; every other phase, including errors,
        // leaves it usable.
        sync.IsEnabled = status.Phase != ProgressSyncService.Phase.Syncing;

        var grid = new Grid { ColumnSpacing = 12, Padding = new Thickness(0, 10, 0, 10) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(text);
        Grid.SetColumn(sync, 1);
        grid.Children.Add(sync);
        return grid;
    }

    private static string StatusText(ProgressSyncService.Status status)
    {
        // TrimStart removes every leading slash, not just the first, and a null root becomes an
        // empty string.
        var storage = status.StorageRoot?.TrimStart('/') ?? "";
        switch (status.Phase)
        {
            case ProgressSyncService.Phase.Syncing:
                return Loc.T("Progress_StatusSyncing");
            case ProgressSyncService.Phase.Offline:
                return Loc.T("Progress_StatusOffline");
            // An Error phase whose Error is null does not match here and falls through to the
            // default branch, showing the last sync time instead.
            case ProgressSyncService.Phase.Error when status.Error is { } e:
                // For RateLimited, RetryAtMs is read as Unix milliseconds, converted to local time
                // and formatted with the current culture's short time pattern "t".
                return e.Kind switch
                {
                    ProgressSyncService.ErrorKind.SignIn     => string.Format(Loc.T("Progress_ErrorSignIn"), storage),
                    ProgressSyncService.ErrorKind.Full       => string.Format(Loc.T("Progress_ErrorFull"), storage),
                    ProgressSyncService.ErrorKind.RateLimited =>
                        string.Format(Loc.T("Progress_ErrorRate"), storage,
                            DateTimeOffset.FromUnixTimeMilliseconds(e.RetryAtMs).ToLocalTime()
                                .ToString("t", System.Globalization.CultureInfo.CurrentCulture)),
                    _                                        => string.Format(Loc.T("Progress_ErrorOther"), e.Message),
                };
            default:
                // A LastSyncMs of zero or less counts as never synced.
                return status.LastSyncMs > 0
                    ? string.Format(Loc.T("Progress_StatusSynced"), Ago(status.LastSyncMs))
                    : Loc.T("Progress_StatusNever");
        }
    }

    private static string Ago(long atMs)
    {
        // The elapsed time is clamped at zero, so a timestamp later than now reads as just now.
        // For example, 45 seconds shows as now, and 90 minutes gives TotalHours 1.5, which is not
        // below 1, so it shows hours ago with (int)1.5 = 1.
        var span = TimeSpan.FromMilliseconds(Math.Max(0, NowMs() - atMs));
        if (span.TotalMinutes < 1) return Loc.T("Files_Time_Now");
        if (span.TotalHours < 1) return string.Format(Loc.T("Files_Time_MinutesAgo"), (int)span.TotalMinutes);
        if (span.TotalDays < 1) return string.Format(Loc.T("Files_Time_HoursAgo"), (int)span.TotalHours);
        return string.Format(Loc.T("Files_Time_DaysAgo"), (int)span.TotalDays);
    }

    private Microsoft.UI.Xaml.UIElement DeviceList(ProgressSyncService.Status status)
    {
        var list = new StackPanel();
        // A null device list is treated as empty, so the card shows no rows.
        var devices = status.Devices ?? Array.Empty<ProgressSyncService.SyncDevice>();
        var now = NowMs();
        for (int i = 0; i < devices.Count; i++)
        {
            var d = devices[i];
            // A second device with the same name gains four characters of its
            // identifier.
            var collides = devices.Count(o => o.Name == d.Name) > 1;
            var name = d.Name.Length > 0 ? d.Name : Loc.T("Progress_AnotherDevice");
            if (collides && d.Id.Length >= 4) name += " · " + d.Id[..4];
            if (d.IsThisDevice) name += " (" + Loc.T("Progress_ThisDevice") + ")";

            var parts = new List<string>();
            if (KindName(d.Kind) is { Length: > 0 } kind) parts.Add(kind);
            if (d.LastSyncMs > 0) parts.Add(string.Format(Loc.T("Progress_LastSync"), Ago(d.LastSyncMs)));

            // Only one health note shows per device, in this order: newer version, then
            // unreadable, then not seen. Unreadable needs more than 3 days, which is 259,200,000
            // ms. Not seen needs more than 182 days, which is 15,724,800,000 ms.
            if (d.NewerVersion) parts.Add(Loc.T("Progress_Newer"));
            else if (d.UnreadableSinceMs > 0 && now - d.UnreadableSinceMs > ProgressSyncService.UnreadableNoticeMs)
                parts.Add(Loc.T("Progress_Unreadable"));
            else if (d.LastSyncMs > 0 && now - d.LastSyncMs > ProgressSyncService.StaleDeviceMs)
                parts.Add(Loc.T("Progress_NotSeen"));

            // This device gets Rename and every other device gets Remove. The Remove button's
            // accessible name includes the device name, so screen readers can tell the otherwise
            // identical buttons apart.
            Button button;
            if (d.IsThisDevice)
                button = ActionButton(Loc.T("Progress_Rename"), () => _ = RenameAsync(d.Name));
            else
            {
                button = ActionButton(Loc.T("Progress_Remove"), () => _ = RemoveDeviceAsync(d));
                AutomationProperties.SetName(button, string.Format(Loc.T("Progress_RemoveA11y"), name));
            }

            // Every row but the last draws a divider.
            list.Children.Add(Row(name, string.Join(" · ", parts), button, bottom: i < devices.Count - 1));
        }
        return list;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "Phone" returns an empty string, and the caller
    /// then leaves the kind out of the description.
    /// </summary>
    private static string KindName(string kind) => kind switch
    {
        "phone" => Loc.T("Progress_KindPhone"),
        "tablet" => Loc.T("Progress_KindTablet"),
        "tv" => Loc.T("Progress_KindTv"),
        "computer" => Loc.T("Progress_KindComputer"),
        "vr" => Loc.T("Progress_KindVr"),
        // Anything else reads as a device rather than failing.
        _ => "",
    };

    private Microsoft.UI.Xaml.UIElement InvitationCard(ProgressSyncService.Invitation invitation)
    {
        // The format receives the storage root without leading slashes as the first argument and
        // the device count as the second; IsMove chooses the move wording for both the message and
        // the button.
        var message = string.Format(Loc.T(invitation.IsMove ? "Progress_InviteMove" : "Progress_Invite"),
            invitation.StorageRoot.TrimStart('/'), invitation.DeviceCount);
        var body = new StackPanel { Spacing = 10 };
        body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // Uses the accent button style when the application resources define it and otherwise
        // keeps the default button look.
        Button Accent(string label)
        {
            var b = new Button { Content = label };
            if (Application.Current.Resources.TryGetValue("AccentButtonStyle", out var sv) && sv is Style accentStyle)
                b.Style = accentStyle;
            return b;
        }
        var on = Accent(Loc.T(invitation.IsMove ? "Progress_Move" : "Progress_TurnOn"));
        // Accepting enables sync with the invitation's own root directly, without opening the
        // storage chooser; errors are handled by Run inside EnableAsync.
        on.Click += async (_, _) => await EnableAsync(invitation.StorageRoot);
        var not = new Button { Content = Loc.T("Progress_NotNow") };
        not.Click += (_, _) => ProgressSyncService.SnoozeInvitation();
        row.Children.Add(on); row.Children.Add(not);
        body.Children.Add(row);

        // Border and background come from theme resources when present; a missing resource leaves
        // that property at its default.
        var card = new Border { Child = body, Padding = new Thickness(16), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1) };
        if (Application.Current.Resources.TryGetValue("CardStrokeColorDefaultBrush", out var sb) && sb is Brush strokeBrush)
            card.BorderBrush = strokeBrush;
        if (Application.Current.Resources.TryGetValue("CardBackgroundFillColorDefaultBrush", out var fb) && fb is Brush bgBrush)
            card.Background = bgBrush;
        // The card's accessible name is the full message, so screen readers read the invitation
        // text when the card gets focus.
        AutomationProperties.SetName(card, message);
        return card;
    }

    /// <summary>
    /// The bar cannot be closed by the user; it gets an action button only when both a label and a
    /// callback are given, so the missing-folder notice, which passes nulls, has none.
    /// </summary>
    private static InfoBar Notice(string message, string? action, Action? apply)
    {
        var bar = new InfoBar { IsOpen = true, IsClosable = false, Message = message, Severity = InfoBarSeverity.Informational };
        if (action is not null && apply is not null)
        {
            var button = new Button { Content = action }; button.Click += (_, _) => apply();
            bar.ActionButton = button;
        }
        return bar;
    }

    /// <summary>
    /// The bottom flag sets HasDivider, so it means "draw a divider under this row", not "this is
    /// the last row".
    /// </summary>
    private static SettingsRow Row(string title, string description, object control, bool bottom)
        => new() { Title = title, Description = description, Control = control, HasDivider = bottom };

    private static SettingsRow Toggle(string title, string description, bool on,
        Action<bool> set, bool bottom)
    {
        var toggle = new ToggleSwitch { IsOn = on };
        if (Application.Current.Resources.TryGetValue("SettingsSwitchStyle", out var sv) && sv is Style switchStyle)
            toggle.Style = switchStyle;
        // The setter runs only when the new value differs from the value the row was built with;
        // it is called directly, not through Run.
        toggle.Toggled += (_, _) => { if (toggle.IsOn != on) set(toggle.IsOn); };
        return Row(title, description, toggle, bottom);
    }

    private static Button ActionButton(string text, Action action)
    {
        var b = new Button { Content = text, VerticalAlignment = VerticalAlignment.Center };
        // The action runs synchronously on click. Async commands are passed as lambdas that
        // discard their task, and each of those commands sends its service call through Run.
        b.Click += (_, _) => action();
        return b;
    }

    // ── Commands ────────────────────────────────────────────────────────

    /// <summary>Free accounts are taken to the plans page; everyone else
    /// chooses where the progress is stored.</summary>
    private async Task TurnOnAsync()
    {
        // Without Pro the user is sent to the plans page instead; the service state is unchanged,
        // so the caller's Rebuild turns the switch back off.
        if (!ProAllowed) { OpenPlans?.Invoke(); return; }
        await ChooseStorageAsync();
    }

    /// <summary>Turning off asks whether the stored file should be deleted
    /// too.</summary>
    private async Task TurnOffAsync()
    {
        var delete = new CheckBox
        {
            Content = string.Format(Loc.T("Progress_OffDelete"),
                ProgressSyncService.Current.StorageRoot?.TrimStart('/') ?? ""),
        };
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(new TextBlock { Text = Loc.T("Progress_OffBody"), TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(delete);
        // Only the primary button proceeds. The checkbox is read after the dialog closes, and an
        // unchecked or indeterminate box means the stored file is kept.
        if (await Dialog(Loc.T("Progress_OffTitle"), panel, Loc.T("Progress_TurnOff")).ShowAsync()
            != ContentDialogResult.Primary) return;
        await Run(() => ProgressSyncService.DisableAsync(delete.IsChecked ?? false));
    }

    private async Task ChooseStorageAsync()
    {
        var list = new StackPanel { Spacing = 6 };
        var loading = new ProgressRing { IsActive = true, Width = 24, Height = 24,
                                          HorizontalAlignment = HorizontalAlignment.Left };
        AutomationProperties.SetName(loading, Loc.T("Progress_Loading"));
        list.Children.Add(loading);

        var body = new StackPanel { Spacing = 12 };
        body.Children.Add(new ScrollViewer { Content = list, MaxHeight = 360 });
        body.Children.Add(new HelpLink { TitleKey = "Help_ProgressSyncStorage", Topic = HelpTopic.ProgressSyncStorage });
        body.Children.Add(new TextBlock { Text = Loc.T("Progress_ChooseNote"), TextWrapping = TextWrapping.Wrap,
                                          Opacity = 0.8 });

        string? chosen = null;
        var dialog = Dialog(Loc.T("Progress_ChooseTitle"), body, Loc.T("Progress_TurnOn"));
        // The primary button stays disabled until a storage option is picked.
        dialog.IsPrimaryButtonEnabled = false;

        // Choices load after the dialog opens, so the dialog appears at once with a spinner;
        // clearing the list then replaces the spinner with the results.
        dialog.Opened += async (_, _) =>
        {
            IReadOnlyList<ProgressSyncService.StorageChoice> choices;
            choices = await ProgressSyncService.StorageChoicesAsync();
            list.Children.Clear();
            // With no choices the message replaces the list and the primary button stays disabled,
            // leaving only Cancel.
            if (choices.Count == 0)
            {
                list.Children.Add(new TextBlock { Text = Loc.T("Progress_NoStorage"), TextWrapping = TextWrapping.Wrap });
                return;
            }
            foreach (var c in choices)
            {
                var warnings = new List<string>();
                if (c.HasFolder) warnings.Add(Loc.T("Progress_HasFolder"));
                if (c.OnAllDevices) warnings.Add(Loc.T("Progress_OnAllDevices"));
                if (c.KeepsDeletedCopies)
                    warnings.Add(string.Format(Loc.T("Progress_KeepsCopies"), c.Label));

                var linePanel = new StackPanel { Spacing = 2 };
                linePanel.Children.Add(new TextBlock { Text = c.Label, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
                if (warnings.Count > 0)
                    linePanel.Children.Add(new TextBlock { Text = string.Join(" · ", warnings),
                                                           TextWrapping = TextWrapping.Wrap,
                                                           FontSize = 12, Opacity = 0.8 });

                // The shared GroupName makes the radio buttons mutually exclusive; the chosen root
                // is captured by the Checked handler, not read back from Tag.
                var radio = new RadioButton { Content = linePanel,
                                              GroupName = "ProgressSyncStorage", Tag = c.Root };
                AutomationProperties.SetName(radio, warnings.Count > 0
                    ? c.Label + ". " + string.Join(". ", warnings) : c.Label);
                // Each newly checked option overwrites chosen, so the last one picked is the one
                // enabled.
                radio.Checked += (_, _) => { chosen = c.Root; dialog.IsPrimaryButtonEnabled = true; };
                list.Children.Add(radio);
            }
        };

        // Returns when the dialog is cancelled or, as a further check, when nothing was chosen.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || chosen is null) return;
        await EnableAsync(chosen);
    }

    private async Task EnableAsync(string root) =>
        await Run(() => ProgressSyncService.EnableAsync(root));

    private async Task RenameAsync(string current)
    {
        var box = new TextBox { Text = current, Header = Loc.T("Progress_RenameHint") };
        AutomationProperties.SetName(box, Loc.T("Progress_Rename"));
        // Empty or whitespace-only names are rejected, but the text is passed to the service
        // untrimmed.
        if (await Dialog(Loc.T("Progress_Rename"), box, Loc.T("Progress_Save")).ShowAsync()
            != ContentDialogResult.Primary || box.Text.Trim().Length == 0) return;
        await Run(() => ProgressSyncService.RenameDeviceAsync(box.Text));
    }

    private async Task RemoveDeviceAsync(ProgressSyncService.SyncDevice device)
    {
        // Uses the same fallback label as the device list, so an unnamed device is named the same
        // way in the list and in this dialog.
        var name = device.Name.Length > 0 ? device.Name : Loc.T("Progress_AnotherDevice");
        if (await Dialog(string.Format(Loc.T("Progress_RemoveTitle"), name),
                new TextBlock { Text = Loc.T("Progress_RemoveBody"), TextWrapping = TextWrapping.Wrap },
                Loc.T("Progress_Remove")).ShowAsync() != ContentDialogResult.Primary) return;
        // Removal is by Id, not by name, so devices that share a name are removed separately.
        await Run(() => ProgressSyncService.RemoveDeviceAsync(device.Id));
    }

    private async Task ClearEverywhereAsync()
    {
        if (await Dialog(Loc.T("Progress_ClearTitle"),
                new TextBlock { Text = Loc.T("Progress_ClearBody"), TextWrapping = TextWrapping.Wrap },
                Loc.T("Progress_ClearConfirm")).ShowAsync() != ContentDialogResult.Primary) return;
        await Run(ProgressSyncService.ClearEverywhereAsync);
    }

    /// <summary>
    /// Every dialog is attached to this control's XamlRoot, which WinUI needs to show a
    /// ContentDialog, and it uses the app's effective theme. Cancel is the close button and the
    /// primary button is the default.
    /// </summary>
    private ContentDialog Dialog(string title, UIElement content, string primary)
    {
        return new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = title,
            Content = content,
            PrimaryButtonText = primary,
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Primary,
        };
    }

    /// <summary>
    /// Wraps a service call: it marks the panel busy and rebuilds so the switch is disabled, then
    /// awaits the call. Any exception is logged and shown in a dialog instead of propagating, and
    /// the finally block clears busy and rebuilds so the page matches the result.
    /// </summary>
    private async Task Run(Func<Task> action)
    {
        _busy = true;
        Rebuild();
        try { await action(); }
        catch (Exception ex)
        {
            App.LogException(ex);
            var dialog = Dialog(Loc.T("Progress_Title"),
                new TextBlock { Text = string.Format(Loc.T("Progress_ErrorOther"), ex.Message), TextWrapping = TextWrapping.Wrap },
                Loc.T("Common_OK"));
            // An empty close-button text hides Cancel, so the error dialog offers only OK.
            dialog.CloseButtonText = "";
            await dialog.ShowAsync();
        }
        finally { _busy = false; Rebuild(); }
    }
}
