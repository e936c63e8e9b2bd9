using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components
{
    /// <summary>
    /// The ordered path-mapping list under a server card. A media server reports file paths in its own namespace; each row translates
    /// the server's prefix into the matching path in the cloud directory shown to the user (for example /mnt/remote → /115open). The host
    /// loads the saved rules and reads the current set back when it saves — the list is edited in place, not written back as the user types.
    /// </summary>
    public sealed partial class MediaPathMappingEditor : UserControl
    {
        private readonly ObservableCollection<PathMappingRowViewModel> _rows = new();
        private readonly GrpcClientService _grpc;
        private EmbyJellyfinClient? _client;
        private bool _testInFlight;

        /// <summary>Folder picker supplied by the host page; when unset, the app's own cloud folder dialog is used.</summary>
        public Func<string, Task<string?>>? PickFolderAsync { get; set; }

        public MediaPathMappingEditor()
        {
            InitializeComponent();
            _grpc = App.Services.GetRequiredService<GrpcClientService>();
            Rows.ItemsSource = _rows;

            ApplyLocalization();
            Loc.I.LanguageChanged += OnLanguageChanged;
            // Unsubscribing on Unload keeps the shared localization object from holding this
            // control alive after it leaves the page.
            Unloaded += (_, _) => Loc.I.LanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
            => DispatcherQueue.TryEnqueue(ApplyLocalization);

        private void ApplyLocalization()
        {
            SectionLabel.Text = Loc.T("Media_MappingSection");
            AddText.Text = Loc.T("Media_MappingAdd");
            HelpText.Text = Loc.T("Media_MappingHelp");
            AutoConfigText.Text = Loc.T("Media_MappingAutoConfig");
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(AutoConfigButton, Loc.T("Media_MappingAutoConfig"));
            ToolTipService.SetToolTip(AutoConfigButton, Loc.T("Media_MappingAutoConfigHelp"));
        }

        private async void AutoConfig_Click(object sender, RoutedEventArgs e) => await RunAutoConfigAsync(silent: false);

        /// <summary>
        /// Reads the path mappings already configured in the server's plugin and replaces this editor's rules with them. A silent run
        /// reports no errors and says nothing when the plugin is not installed. Returns whether any rule was added or updated, so the
        /// host can treat the save bar as dirty.
        /// </summary>
        public async Task<bool> RunAutoConfigAsync(bool silent)
        {
            // A second call while one is running returns false at once rather than queueing, so a
            // silent run started by the host during a manual one reports no change.
            if (_autoConfigInFlight) return false;
            if (_client is null)
            {
                if (!silent) ShowAutoConfigStatus(Loc.T("Media_ErrorNotConnected"), AutoConfigTone.Bad);
                return false;
            }

            _autoConfigInFlight = true;
            SetAutoConfigBusy(true);
            // A manual run clears the previous message first so a stale result is not shown beside
            // the spinner; a silent run leaves whatever the user last saw.
            if (!silent) HideAutoConfigStatus();
            try
            {
                // The current valid rules are passed in so the plugin result can be reconciled
                // against them; on a Configured outcome the rows are then replaced wholesale,
                // which drops any invalid or half-typed rows the user had.
                var outcome = await FenleNoPluginClient.AutoConfigureAsync(_client, Rules, _grpc);
                if (outcome is PluginAutoConfig.Configured configured)
                {
                    _rows.Clear();
                    foreach (var rule in configured.Rules) _rows.Add(new PathMappingRowViewModel(rule));
                }

                // Only Added or Updated count as a change; a Configured outcome with both zero
                // still replaces the rows, but the host is told nothing changed, so the save bar
                // stays clean.
                var changed = outcome is PluginAutoConfig.Configured { Added: > 0 } or PluginAutoConfig.Configured { Updated: > 0 };

                // A silent run stays quiet only when the plugin is not installed.
                if (!silent || outcome is not PluginAutoConfig.NotInstalled)
                {
                    var (text, tone) = Describe(outcome);
                    ShowAutoConfigStatus(text, tone);
                }
                return changed;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                // A silent run only logs, so a background failure never surfaces an error line the
                // user did not ask for.
                if (!silent) ShowAutoConfigStatus(ex.Message, AutoConfigTone.Bad);
                return false;
            }
            finally
            {
                // Runs on every path, including a thrown exception, so the button is re-enabled
                // and the in-flight flag cleared; skipping either would leave auto-configuration
                // locked for the life of the control.
                SetAutoConfigBusy(false);
                _autoConfigInFlight = false;
            }
        }

        /// <summary>
        /// Translates an automatic-configuration outcome into one line of text and its tone, so the same wording serves a manual run and a
        /// silent one.
        /// </summary>
        private static (string text, AutoConfigTone tone) Describe(PluginAutoConfig outcome) => outcome switch
        {
            PluginAutoConfig.Configured { Added: 0, Updated: 0 }
                => (Loc.T("Media_MappingAutoUnchanged"), AutoConfigTone.Good),
            PluginAutoConfig.Configured { AccountsUnmatched: > 0 } c
                => (string.Format(Loc.T("Media_MappingAutoPartial"), c.Added + c.Updated, c.AccountsUnmatched), AutoConfigTone.Warn),
            PluginAutoConfig.Configured c
                => (string.Format(Loc.T("Media_MappingAutoConfigured"), c.Added + c.Updated), AutoConfigTone.Good),
            PluginAutoConfig.NotInstalled
                => (Loc.T("Media_MappingAutoNoPlugin"), AutoConfigTone.Warn),
            PluginAutoConfig.Unhealthy u
                => (string.IsNullOrEmpty(u.Message)
                        ? Loc.T("Media_MappingAutoUnhealthy")
                        : string.Format(Loc.T("Media_MappingAutoUnhealthyDetail"), u.Message),
                    AutoConfigTone.Bad),
            PluginAutoConfig.NoMounts
                => (Loc.T("Media_MappingAutoNoMounts"), AutoConfigTone.Warn),
            PluginAutoConfig.NoLocalAccounts n
                => (string.Format(Loc.T("Media_MappingAutoNoLocalAccounts"), n.ServerAccounts), AutoConfigTone.Warn),
            PluginAutoConfig.LibrariesOutsideMounts l
                => (string.Format(Loc.T("Media_MappingAutoOutsideMounts"), l.LibraryPath, l.MountPrefix), AutoConfigTone.Bad),
            PluginAutoConfig.Failure f => (f.Message, AutoConfigTone.Bad),
            _ => (Loc.T("Media_ErrorUnknown"), AutoConfigTone.Bad),
        };

        private enum AutoConfigTone { Good, Warn, Bad }

        private bool _autoConfigInFlight;

        private void SetAutoConfigBusy(bool busy)
        {
            AutoConfigButton.IsEnabled = !busy;
            AutoConfigRing.IsActive = busy;
            AutoConfigRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            AutoConfigIcon.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ShowAutoConfigStatus(string text, AutoConfigTone tone)
        {
            AutoConfigStatusText.Text = text;
            // The brush keys must exist in application resources; a missing key throws here.
            var brush = (Brush)Application.Current.Resources[tone switch
            {
                AutoConfigTone.Good => "MediaCSuccessBrush",
                AutoConfigTone.Warn => "MediaCWarnBrush",
                _ => "MediaCDangerBrush",
            }];
            AutoConfigStatusIcon.Foreground = brush;
            AutoConfigStatusText.Foreground = brush;
            AutoConfigStatusIcon.Glyph = tone switch
            {
                AutoConfigTone.Good => "\uEC61",
                AutoConfigTone.Warn => "\uE7BA",
                _ => "\uE783",
            };
            AutoConfigStatus.Visibility = Visibility.Visible;
        }

        private void HideAutoConfigStatus()
        {
            AutoConfigStatusText.Text = "";
            AutoConfigStatus.Visibility = Visibility.Collapsed;
        }

        /// <summary>Rows reconciled to <paramref name="rules"/>; <paramref name="client"/> is what the probes and the tests run against.</summary>
        public void Load(IEnumerable<PathMappingRule> rules, EmbyJellyfinClient client)
        {
            _client = client;
            // Replaces all rows, discarding edits not yet saved; the client is stored first so
            // tests and auto-configuration run against the new server.
            _rows.Clear();
            foreach (var rule in rules) _rows.Add(new PathMappingRowViewModel(rule));
        }

        /// <summary>The rows that currently describe a valid rule, in display order.</summary>
        public List<PathMappingRule> Rules =>
            _rows.Select(r => r.ToRule()).Where(r => r.IsValid).ToList();

        /// <summary>
        /// A new row starts from an empty rule, so it stays out of Rules until both prefixes make
        /// it valid.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e) =>
            _rows.Add(new PathMappingRowViewModel(new PathMappingRule()));

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Buttons carry the row Id in Tag; a missing or non-string tag, or an Id already
            // removed, is ignored.
            if (sender is Button { Tag: string id })
            {
                var row = _rows.FirstOrDefault(r => r.Id == id);
                if (row != null) _rows.Remove(row);
            }
        }

        private async void Browse_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: string id }) return;
            var row = _rows.FirstOrDefault(r => r.Id == id);
            if (row is null) return;

            try
            {
                // Start where the row already points when it can, and at "/" for a brand-new row.
                var start = row.LocalPrefix.Length > 0 ? row.LocalPrefix : "/";
                var picked = PickFolderAsync is not null
                    ? await PickFolderAsync(start)
                    : await PickWithAppDialogAsync(start);
                // A cancelled picker yields null or empty and leaves the current prefix unchanged.
                if (!string.IsNullOrEmpty(picked)) row.LocalPrefix = picked;
            }
            catch (Exception ex) { App.LogException(ex); }
        }

        /// <summary>
        /// Falls back to the app's own cloud folder picker when the host page did not register <see cref="PickFolderAsync"/>.
        /// </summary>
        private async System.Threading.Tasks.Task<string?> PickWithAppDialogAsync(string startPath)
        {
            var dialog = new Dialogs.FolderPickerDialog(XamlRoot, Loc.T("Media_MappingBrowse"), startPath, Dialogs.FolderPickerMode.Cloud);
            await dialog.ShowAsync();
            return dialog.Result;
        }

        private async void Test_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: string id }) return;
            var row = _rows.FirstOrDefault(r => r.Id == id);
            if (row is null) return;

            // One run at a time, and only against a live client.
            if (_testInFlight) return;
            if (_client is null)
            {
                row.StatusKind = MappingTester.OutcomeKind.Failure;
                row.StatusText = Loc.T("Media_ErrorNotConnected");
                return;
            }

            _testInFlight = true;
            row.IsTesting = true;
            // Cleared before the probe so the old verdict does not sit next to the running
            // spinner.
            row.StatusText = "";
            try
            {
                // Tests the row as typed, even if ToRule yields an invalid rule; the tester then
                // reports InvalidRule instead of the row being skipped.
                var result = await MappingTester.TestAsync(row.ToRule(), _client, _grpc);
                row.StatusKind = result.Kind;
                row.StatusText = Describe(result);
            }
            catch (Exception ex)
            {
                row.StatusKind = MappingTester.OutcomeKind.Failure;
                row.StatusText = ex.Message;
            }
            finally
            {
                // Reset in finally so a thrown probe still stops the spinner and frees the shared
                // test flag.
                row.IsTesting = false;
                _testInFlight = false;
            }
        }

        /// <summary>Turns a probe outcome into the one line shown under the row.</summary>
        private static string Describe(MappingTester.Outcome outcome) => outcome.Kind switch
        {
            MappingTester.OutcomeKind.Verified => string.Format(Loc.T("Media_MappingVerified"), outcome.RemotePath, outcome.LocalPath),
            MappingTester.OutcomeKind.LocalMissing => string.Format(Loc.T("Media_MappingLocalMissing"), outcome.LocalPath),
            MappingTester.OutcomeKind.NoMatchingRemote when !string.IsNullOrEmpty(outcome.Sample)
                => string.Format(Loc.T("Media_MappingNoMatchSample"), outcome.Sample),
            MappingTester.OutcomeKind.NoMatchingRemote => Loc.T("Media_MappingNoMatch"),
            MappingTester.OutcomeKind.ServerEmpty => Loc.T("Media_MappingServerEmpty"),
            MappingTester.OutcomeKind.LocalUnavailable => Loc.T("Media_MappingLocalUnavailable"),
            MappingTester.OutcomeKind.InvalidRule => Loc.T("Media_MappingInvalidRule"),
            _ => outcome.Message ?? Loc.T("Media_ErrorUnknown"),
        };

    }
}
