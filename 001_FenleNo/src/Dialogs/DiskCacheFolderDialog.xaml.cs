/*
 * Edits a disk-cache folder rule inside a content dialog. The constructor loads a clone of the
 * incoming rule into the controls, showing sizes in megabytes. Result later rebuilds a new rule
 * from those controls. Visibility helpers keep the size boxes and the extensions section in step
 * with their checkboxes and the filter mode. Extension text entered with Enter, the add button or
 * Save goes through one parser into an observable list shown by the list view. Save is blocked
 * while an extension-based mode has an empty list, and the remove button sets a flag before
 * hiding.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Windows.System;

namespace FenleNo.Dialogs
{
    // Per-folder disk-cache rule editor, driven by DiskCacheFolderDialog.xaml.
    //
    // Returns a DiskCacheFolderRule. A delete button asks the dialog to close with RemoveRequested true so the page
    // knows to drop the rule; otherwise Result reflects the edited rule.
    //
    // Saving first folds any pending extension text into the list; if the chosen filter mode needs extensions and
    // none are left, the dialog stays open and shows the warning.
    public sealed partial class DiskCacheFolderDialog : ContentDialog
    {
        /// <summary>
        /// Bytes per megabyte (1,048,576), used both ways: 5,242,880 bytes shows as 5.0, and 5.0
        /// saves back as 5,242,880.
        /// </summary>
        private const double Mb = 1024 * 1024;

        /// <summary>
        /// Result reads only Path from this copy, and every other field comes from the controls.
        /// </summary>
        private readonly DiskCacheFolderRule _rule;
        /// <summary>
        /// Working extension list bound to ExtensionsList. Entries added through AddExtension are
        /// lowercase, have no leading dot and are unique, but the rule's own entries are copied in
        /// as they stand.
        /// </summary>
        private readonly ObservableCollection<string> _extensions = new();

        public bool RemoveRequested { get; private set; }

        public DiskCacheFolderDialog(Microsoft.UI.Xaml.XamlRoot xamlRoot, DiskCacheFolderRule rule)
        {
            this.InitializeComponent();
            this.XamlRoot = xamlRoot;
            this.RequestedTheme = ThemeService.Effective;
            this.Title = Loc.T("DiskCache_Configure");

            _rule = rule.Clone();
            PathText.Text = _rule.Path;
            EnabledToggle.IsOn = _rule.Enabled;
            // A stored size of 0 means no limit, so its checkbox starts unchecked and its box
            // holds 0.
            MinSizeCheck.IsChecked = _rule.MinFileSize != 0;
            MinSizeBox.Value = _rule.MinFileSize / Mb;
            MaxSizeCheck.IsChecked = _rule.MaxFileSize != 0;
            MaxSizeBox.Value = _rule.MaxFileSize / Mb;
            ApplySizeVisibility();

            foreach (var label in ExtensionFilterNames.Labels())
                FilterModeBox.Items.Add(new ComboBoxItem { Content = label });
            // A mode missing from ExtensionFilterNames.All gives IndexOf -1, which Math.Max turns
            // into 0, so the first entry is selected.
            FilterModeBox.SelectedIndex = Math.Max(0, Array.IndexOf(ExtensionFilterNames.All, _rule.FilterMode));

            foreach (var extension in _rule.Extensions)
                _extensions.Add(extension);
            ExtensionsList.ItemsSource = _extensions;
            ApplyFilterVisibility();
        }
        
        /// <summary>
        /// This is rebuilt on every read from the current controls. An unchecked size becomes 0,
        /// and the FilterDisabled mode drops any extensions still in the list.
        /// </summary>
        public DiskCacheFolderRule Result
        {
            get
            {
                return new DiskCacheFolderRule
                {
                    Path = _rule.Path,
                    Enabled = EnabledToggle.IsOn,
                    MinFileSize = MinSizeCheck.IsChecked == true ? ToBytes(MinSizeBox.Value) : 0,
                    MaxFileSize = MaxSizeCheck.IsChecked == true ? ToBytes(MaxSizeBox.Value) : 0,
                    FilterMode = SelectedFilterMode,
                    Extensions = SelectedFilterMode == ExtensionFilterMode.FilterDisabled ? new List<string>() : _extensions.ToList(),
                };
            }
        }

        /// <summary>
        /// An out-of-range index, such as -1 with nothing selected, is read as FilterDisabled, so nothing ever
        /// indexes past the array.
        /// </summary>
        private ExtensionFilterMode SelectedFilterMode =>
            FilterModeBox.SelectedIndex >= 0 && FilterModeBox.SelectedIndex < ExtensionFilterNames.All.Length
                ? ExtensionFilterNames.All[FilterModeBox.SelectedIndex]
                : ExtensionFilterMode.FilterDisabled;

        /// <summary>
        /// A cleared box (NaN), zero or a negative value gives 0, which Result reads as no limit.
        /// Otherwise the cast drops fractional bytes, so 1.5 becomes 1,572,864.
        /// </summary>
        private static ulong ToBytes(double megabytes) => double.IsNaN(megabytes) || megabytes <= 0 ? 0UL : (ulong)(megabytes * Mb);

        private void MinSize_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ApplySizeVisibility();

        private void MaxSize_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ApplySizeVisibility();

        private void ApplySizeVisibility()
        {
            MinSizeBox.Visibility = MinSizeCheck.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            MaxSizeBox.Visibility = MaxSizeCheck.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void FilterMode_Changed(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilterVisibility();
            // The warning belongs to the earlier mode's empty-list check, so it is hidden until
            // the next save attempt.
            ExtensionsWarning.Visibility = Visibility.Collapsed;
        }

        private void ApplyFilterVisibility() => ExtensionsBody.Visibility = SelectedFilterMode == ExtensionFilterMode.FilterDisabled ? Visibility.Collapsed : Visibility.Visible;

        private void OnSaveClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Typed text that was never added still counts toward the check below.
            AddExtension();
            // Returning with args.Cancel left false lets the dialog close normally.
            if (SelectedFilterMode == ExtensionFilterMode.FilterDisabled || _extensions.Count > 0) return;
            args.Cancel = true;
            ExtensionsWarning.Visibility = Visibility.Visible;
            ExtensionBox.Focus(FocusState.Programmatic);
        }

        private void Extension_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Any other key falls through to ordinary text entry.
            if (e.Key != VirtualKey.Enter) return;
            AddExtension();
            e.Handled = true;
        }

        /// <summary>
        /// Whitespace-only text keeps the add button disabled.
        /// </summary>
        private void Extension_TextChanged(object sender, TextChangedEventArgs e) => AddExtensionButton.IsEnabled = ExtensionBox.Text.Trim().Length > 0;

        private void AddExtension_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => AddExtension();

        private void AddExtension()
        {
            // Several extensions can be entered at once, so ".MP4; txt" yields "mp4" and "txt".
            var entries = ExtensionBox.Text.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // The box is cleared even when every entry turns out to be a duplicate.
            ExtensionBox.Text = string.Empty;
            foreach (var entry in entries)
            {
                var extension = entry.TrimStart('.').ToLowerInvariant();
                // A lone "." trims to empty and is skipped, as is an extension already in the
                // list.
                if (extension.Length == 0 || _extensions.Contains(extension)) continue;
                _extensions.Add(extension);
                ExtensionsWarning.Visibility = Visibility.Collapsed;
            }
        }

        private void RemoveExtension_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The row's Tag carries the extension text. A sender without a string Tag removes
            // nothing.
            if (sender is FrameworkElement button && button.Tag is string extension) _extensions.Remove(extension);
        }

        private void RemoveRule_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The flag is set before Hide so it is already true when the dialog closes without
            // going through OnSaveClick.
            RemoveRequested = true;
            this.Hide();
        }
    }
}
