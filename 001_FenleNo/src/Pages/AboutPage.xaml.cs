/*
 * Builds the About page, which shows version, product and OS details, an optional app-update card
 * and expandable open-source license lists. The constructor resolves the gRPC and update services
 * from the app container and fills the version and OS rows from the local process. It then sets up
 * the update card, builds the license list and subscribes to language and update-state events,
 * removing those handlers when the page unloads. When the page is navigated to, it asks the
 * runtime over gRPC for product and API details and may replace the local OS string. Handlers for
 * service events queue their UI work onto the page's dispatcher.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using System;
using System.Reflection;
using WinRT;

namespace FenleNo.Pages
{
    public sealed partial class AboutPage : Page
    {
        /// <summary>
        /// Used only when the page is navigated to, to read runtime details; the page shows local
        /// values if that call returns null.
        /// </summary>
        private readonly GrpcClientService _grpc;
        private readonly AppUpdateService _updates;
        /// <summary>
        /// True only while code sets the toggle itself, so Prerelease_Toggled does not write that
        /// value back to the update service.
        /// </summary>
        private bool _syncingPrereleaseToggle;

        /// <summary>
        /// Fixed targets for the website, contact and EULA buttons, opened by the system launcher.
        /// </summary>
        private static readonly Uri OfficialWebsite = new("https://www.product.example");
        private static readonly Uri ContactEmail = new("mailto:support@product.example");
        private static readonly Uri Eula = new("https://www.product.example/eula.html");

        public AboutPage()
        {
            InitializeComponent();
            _grpc = App.Services.GetRequiredService<GrpcClientService>();
            _updates = App.Services.GetRequiredService<AppUpdateService>();

            // These rows are filled before any remote call, so the page shows something even if
            // the runtime never answers.
            VersionRow.Value = RunningVersionString();
            OperatingSystemRow.Value = System.Environment.OSVersion.VersionString;

            SetUpUpdates();
            BuildLicenses();
            // Both services outlive the page, so the Unloaded handler below removes these
            // subscriptions; otherwise they would keep a discarded page alive and keep updating
            // it.
            Loc.I.LanguageChanged += OnLanguageChanged;
            _updates.StateChanged += OnUpdateStateChanged;
            Unloaded += (_, _) =>
            {
                Loc.I.LanguageChanged -= OnLanguageChanged;
                _updates.StateChanged -= OnUpdateStateChanged;
            };
        }

        /// <summary>
        /// Licence section titles and the last-checked text are localized when they are built, so a
        /// language change rebuilds them. TryEnqueue runs the work on the page's UI thread
        /// whichever thread raised the event.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
            => DispatcherQueue.TryEnqueue(() =>
            {
                BuildLicenses();
                ShowLastChecked();
            });

        // The process's own version, shown directly rather than fetched from
        // the runtime. The informational version carries any pre-release
        // suffix; the one fallback is for a build that stripped it.
        private static string RunningVersionString()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var version = assembly
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion;
            if (!string.IsNullOrEmpty(version))
            {
                // Drops build metadata after '+', so "1.2.0-beta.1+abc" becomes "1.2.0-beta.1" and
                // the pre-release suffix is kept.
                int metadata = version.IndexOf('+');
                return metadata < 0 ? version : version[..metadata];
            }
            // Falls back to the assembly's numeric version, and to an em dash when that is missing
            // too.
            return assembly.GetName().Version?.ToString() ?? "—";
        }

        protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A null reply leaves the values set in the constructor.
            var info = await _grpc.GetRuntimeInfoAsync();
            if (info is null) return;

            ProductNameRow.Value = info.ProductName;
            CloudApiVersionRow.Value = info.CloudApiVersion;
            // The remote OS string replaces the local one only when it is non-empty.
            if (!string.IsNullOrEmpty(info.OsInfo))
                OperatingSystemRow.Value = info.OsInfo;
        }

        // The Updates card, the pre-release toggle and the live "new version"
        // indication appear only when the app is eligible for updates.
        private void SetUpUpdates()
        {
            if (!AppUpdateService.IsEligible) return;

            UpdatesCard.Visibility = Visibility.Visible;

            // Setting IsOn raises Toggled, so the guard flag is raised around the assignment to
            // stop the handler writing back.
            _syncingPrereleaseToggle = true;
            PrereleaseToggle.IsOn = _updates.IncludePrereleases;
            _syncingPrereleaseToggle = false;

            // An update found before this page opened is shown at once.
            if (_updates.AvailableUpdate is not null) ShowUpdateAvailable();
            ShowLastChecked();
        }

        // The background check can finish while this page is open.
        private void OnUpdateStateChanged(object? sender, EventArgs e)
            => DispatcherQueue.TryEnqueue(() =>
            {
                // The spinner follows the service's phase. The "new version" status is shown only
                // once a check is no longer running.
                SetChecking(_updates.Phase == AppUpdatePhase.Checking);
                if (_updates.Phase != AppUpdatePhase.Checking
                    && _updates.AvailableUpdate is not null)
                    ShowUpdateAvailable();
                ShowLastChecked();
            });

        private void Prerelease_Toggled(object sender, RoutedEventArgs e)
        {
            // Returns early when the change came from SetUpUpdates syncing the toggle rather than
            // from the user.
            if (_syncingPrereleaseToggle) return;
            _updates.IncludePrereleases = PrereleaseToggle.IsOn;
        }

        private async void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // SetChecking(true) disables the button, so no second check can start until this one
            // returns.
            SetChecking(true);
            var result = await _updates.CheckInteractiveAsync();
            SetChecking(false);
            ShowLastChecked();

            // Any result not listed here leaves the current status line as it is.
            switch (result)
            {
                case AppUpdateCheckResult.UpdateAvailable:
                    ShowUpdateAvailable();
                    await ShowUpdateDialogAsync();
                    break;
                case AppUpdateCheckResult.UpToDate:
                    ShowStatus("\uE73E", "CDAccentGreenBrush",
                        string.Format(Loc.T("Update_UpToDate"), RunningVersionString()),
                        showView: false);
                    break;
                case AppUpdateCheckResult.CheckFailed:
                    ShowStatus("\uE783", "CDAccentRedBrush",
                        Loc.T("Update_CheckFailed"), showView: false);
                    break;
            }
        }

        private void ShowUpdateAvailable()
        {
            var release = _updates.AvailableUpdate;
            // Returns without changing the UI when no update is held.
            if (release is null) return;
            ShowStatus("\uE896", "CDAccentGreenBrush",
                string.Format(Loc.T("Update_NewVersion"), release.Version.Display),
                showView: true);
        }

        private void ShowStatus(string glyph, string brushKey, string text, bool showView)
        {
            UpdateStatusIcon.Glyph = glyph;
            UpdateStatusIcon.Foreground = (Brush)Application.Current.Resources[brushKey];
            UpdateStatusText.Text = text;
            UpdateStatusText.Foreground = (Brush)Application.Current.Resources[brushKey];
            // The "view" link appears only when there is a release to show in the dialog.
            ViewUpdateLink.Visibility = showView ? Visibility.Visible : Visibility.Collapsed;
            UpdateStatus.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the time in local time using the "g" short date-and-time pattern of the current
        /// culture, and an empty string if no check has been done.
        /// </summary>
        private void ShowLastChecked()
            => LastCheckedText.Text = _updates.LastChecked is { } t
                ? string.Format(Loc.T("Update_LastChecked"), t.LocalDateTime.ToString("g"))
                : "";

        private void SetChecking(bool checking)
        {
            CheckRing.IsActive = checking;
            CheckRing.Visibility = checking ? Visibility.Visible : Visibility.Collapsed;
            CheckButton.IsEnabled = !checking;
        }

        private async void ViewUpdate_Click(object sender, RoutedEventArgs e)
            => await ShowUpdateDialogAsync();

        private async System.Threading.Tasks.Task ShowUpdateDialogAsync()
        {
            // Needs both a XamlRoot to host the dialog and a pending release. After the dialog
            // closes, the status line is hidden if the service no longer holds an update.
            if (XamlRoot is null || _updates.AvailableUpdate is null) return;
            await UpdateAvailableDialog.ShowAsync(XamlRoot);
            if (_updates.AvailableUpdate is null)
                UpdateStatus.Visibility = Visibility.Collapsed;
        }

        // --- Open-source licenses ---

        private void BuildLicenses()
        {
            // Clearing first stops a rebuild after a language change from adding a second copy of
            // every section.
            LicenseSections.Children.Clear();
            foreach (var section in OpenSourceLicenses.Sections)
                LicenseSections.Children.Add(BuildSection(section));
        }

        private Expander BuildSection(LicenseSection section)
        {
            var entries = new StackPanel { Spacing = 2 };
            foreach (var entry in section.Entries)
                entries.Children.Add(BuildRow(entry));

            // The same localized title serves as both the visible header and the automation name,
            // so screen readers read what is shown.
            var title = Loc.T(section.TitleKey);
            var expander = new Expander
            {
                Header = title,
                Content = entries,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                IsExpanded = false,
            };
            AutomationProperties.SetName(expander, title);
            return expander;
        }

        private static UIElement BuildRow(LicenseEntry entry)
        {
            // The separator appears only when there is a version, e.g. "2.1 · MIT"; an empty
            // version gives just "MIT".
            var versionAndLicense = entry.Version.Length == 0
                ? entry.License
                : $"{entry.Version} · {entry.License}";
            // Both row kinds use this name as their single spoken label.
            var accessibleName = $"{entry.Name}, {versionAndLicense}";

            // Text column shared by both row kinds.
            var text = new StackPanel
            {
                Spacing = 1,
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new TextBlock
                    {
                        Text = entry.Name,
                        FontSize = 13,
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = (Brush)Application.Current.Resources["CDOnSurfaceBrush"],
                    },
                    new TextBlock
                    {
                        Text = versionAndLicense,
                        FontSize = 11,
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"],
                    },
                },
            };

            // No homepage: plain, non-clickable text rather than a dead link.
            if (entry.Url is null)
            {
                // Uses the same padding as the link rows, so plain and clickable entries line up.
                var plain = new Grid
                {
                    Padding = new Thickness(11, 5, 11, 5),
                    Children = { text },
                };
                AutomationProperties.SetName(plain, accessibleName);
                // The Content view keeps the plain row reachable by screen readers even though it
                // is not interactive.
                AutomationProperties.SetAccessibilityView(plain, AccessibilityView.Content);
                return plain;
            }

            var content = new Grid
            {
                ColumnSpacing = 12,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };
            content.Children.Add(text);

            var glyph = new FontIcon
            {
                Glyph = "\uE71B",
                FontSize = 12,
                Foreground = (Brush)Application.Current.Resources["CDOnSurfaceMutedBrush"],
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The icon is decorative; the Raw view hides it from assistive technology, and the
            // link's own name carries the meaning.
            AutomationProperties.SetAccessibilityView(glyph, AccessibilityView.Raw);
            // Column 1 is auto-sized for the icon, and the star column gives the rest of the width
            // to the text.
            Grid.SetColumn(glyph, 1);
            content.Children.Add(glyph);

            // The URL is parsed once when the row is built and captured by the click handler
            // below.
            var uri = new Uri(entry.Url);
            var link = new HyperlinkButton
            {
                Content = content,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(11, 5, 11, 5),
            };
            AutomationProperties.SetName(link, accessibleName);
            // The help text tells assistive technology what activating the row does, beyond the
            // name and licence.
            AutomationProperties.SetHelpText(link, Loc.T("Licenses_OpenHomepage"));
            // Raw URL shown on hover before the click.
            ToolTipService.SetToolTip(link, entry.Url);
            // Opens the homepage with the system's default handler for that URI.
            link.Click += async (_, _) => await Windows.System.Launcher.LaunchUriAsync(uri);
            return link;
        }

        private async void Website_Click(object sender, RoutedEventArgs e)
            => await Windows.System.Launcher.LaunchUriAsync(OfficialWebsite);

        /// <summary>
        /// A mailto URI, so the launcher opens the default mail client rather than a browser.
        /// </summary>
        private async void Contact_Click(object sender, RoutedEventArgs e)
            => await Windows.System.Launcher.LaunchUriAsync(ContactEmail);

        private async void Eula_Click(object sender, RoutedEventArgs e)
            => await Windows.System.Launcher.LaunchUriAsync(Eula);
    }
}
