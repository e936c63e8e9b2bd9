/*
 * Pushes FilesViewModel state into named page controls by hand rather than through XAML bindings.
 * BindViewModel swaps the PropertyChanged subscription and assigns the shared collections and
 * commands once. It then replays every name in OneWayViewModelProperties through
 * ApplyViewModelProperty, so the page starts in step with the view model. Later change events are
 * filtered to the currently bound instance and moved onto the UI thread. A named event goes to one
 * switch case, a null or empty name triggers a full replay, and names the switch lacks fall
 * through to ApplyNavigationState. Every Boolean-to-Visibility conversion goes through the
 * BoolToVisibilityConverter resource.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Streams;
using FenleNo.ViewModels;
using FenleNo.Core.Models;
using FenleNo.Core.Services;

namespace FenleNo.Pages
{
    public sealed partial class FilesPage : Page
    {
        /// <summary>
        /// These are the names ApplyAllViewModelProperties replays on binding and on an
        /// all-properties notification. A property that has a switch case but is missing here is
        /// only applied when the view model raises its name individually, so a freshly bound page
        /// shows the control's XAML default until then. The last seven entries,
        /// CurrentFolderCanSearch through CanGoUp, have no case in the switch and reach
        /// ApplyNavigationState.
        /// </summary>
        private static readonly string[] OneWayViewModelProperties =
        {
            nameof(FilesViewModel.ShowInspector),
            nameof(FilesViewModel.StatusText),
            nameof(FilesViewModel.AvailableText),
            nameof(FilesViewModel.IsServerSearchMode),
            nameof(FilesViewModel.IsListMode),
            nameof(FilesViewModel.IsGridMode),
            nameof(FilesViewModel.IsGalleryMode),
            nameof(FilesViewModel.IsColumnMode),
            nameof(FilesViewModel.IsBusy),
            nameof(FilesViewModel.EmptyGlyph),
            nameof(FilesViewModel.EmptyTitle),
            nameof(FilesViewModel.EmptyDescription),
            nameof(FilesViewModel.IsEmpty),
            nameof(FilesViewModel.ErrorMessage),
            nameof(FilesViewModel.HasError),
            nameof(FilesViewModel.HasSuccessMessage),
            nameof(FilesViewModel.SuccessMessage),
            nameof(FilesViewModel.HasGalleryPagination),
            nameof(FilesViewModel.HasSelection),
            nameof(FilesViewModel.HasPrevGalleryPage),
            nameof(FilesViewModel.HasNextGalleryPage),
            nameof(FilesViewModel.GalleryPageLabel),
            nameof(FilesViewModel.NameColumnA11y),
            nameof(FilesViewModel.TypeColumnA11y),
            nameof(FilesViewModel.SizeColumnA11y),
            nameof(FilesViewModel.ModifiedColumnA11y),
            nameof(FilesViewModel.DateSortGlyph),
            nameof(FilesViewModel.SizeSortGlyph),
            nameof(FilesViewModel.TypeSortGlyph),
            nameof(FilesViewModel.NameSortGlyph),
            nameof(FilesViewModel.SearchBannerText),
            nameof(FilesViewModel.CurrentPath),
            nameof(FilesViewModel.SummaryText),
            nameof(FilesViewModel.SortLabel),
            nameof(FilesViewModel.IsSortName),
            nameof(FilesViewModel.IsSortDate),
            nameof(FilesViewModel.IsSortSize),
            nameof(FilesViewModel.IsSortType),
            nameof(FilesViewModel.IsSortAscending),
            nameof(FilesViewModel.IsSortDescending),
            nameof(FilesViewModel.FilterText),
            nameof(FilesViewModel.StickyFilter),
            nameof(FilesViewModel.HasFilterText),
            nameof(FilesViewModel.StickyFilterName),
            nameof(FilesViewModel.IsFilterAll),
            nameof(FilesViewModel.IsFilterImages),
            nameof(FilesViewModel.IsFilterVideos),
            nameof(FilesViewModel.IsFilterAudio),
            nameof(FilesViewModel.IsFilterDocuments),
            nameof(FilesViewModel.IsFilterArchives),
            nameof(FilesViewModel.IsSelectionMode),
            nameof(FilesViewModel.CanDownloadSelection),
            nameof(FilesViewModel.HasSingleSelection),
            nameof(FilesViewModel.SelectionCountText),
            nameof(FilesViewModel.CanSelectAll),
            nameof(FilesViewModel.CanUseAddMenu),
            nameof(FilesViewModel.CurrentFolderCanSearch),
            nameof(FilesViewModel.AtRootVisibility),
            nameof(FilesViewModel.NotAtRootVisibility),
            nameof(FilesViewModel.HasCloudContext),
            nameof(FilesViewModel.CanGoBack),
            nameof(FilesViewModel.CanGoForward),
            nameof(FilesViewModel.CanGoUp),
        };

        /// <summary>
        /// The view model whose PropertyChanged this page currently handles.
        /// OnViewModelPropertyChanged compares each sender against it, so events from an earlier
        /// instance are ignored.
        /// </summary>
        private FilesViewModel? _boundViewModel;
        /// <summary>
        /// Set on the first LookupConverter call to the page's own Resources dictionary; the
        /// application dictionary is consulted only for keys absent here.
        /// </summary>
        private ResourceDictionary? _converterResources;

        /// <summary>
        /// Receives every name the switch does not handle, such as CanGoUp or HasCloudContext. Its
        /// body stands in FilesPage.Layout.cs, beside the buttons it enables; other names are ignored.
        /// </summary>
        partial void ApplyNavigationState(FilesViewModel viewModel, string propertyName);

        /// <summary>
        /// Can be called again with a new view model or with null; each call first detaches the
        /// previous one.
        /// </summary>
        private void BindViewModel(FilesViewModel? viewModel)
        {
            // Detaching before reassigning stops a replaced view model from raising into this
            // page, and drops the reference its event holds to the page through this handler.
            if (_boundViewModel != null)
            {
                _boundViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            _boundViewModel = viewModel;
            // With null the page is only unsubscribed; the collections, commands and control
            // values assigned from the last view model stay as they were.
            if (viewModel == null)
            {
                return;
            }

            viewModel.PropertyChanged += OnViewModelPropertyChanged;

            // Collections and commands are bound once; everything else follows the view model.
            Inspector.Selection = viewModel.InspectorSelection;
            // FileList and FileGrid share one FilteredFiles instance. None of these collection or
            // command names are in OneWayViewModelProperties or have a switch case, so a replaced
            // instance is only picked up by another BindViewModel call.
            FileList.ItemsSource = viewModel.FilteredFiles;
            FileGrid.ItemsSource = viewModel.FilteredFiles;
            ErrorState.RetryCommand = viewModel.RefreshCommand;
            GalleryList.ItemsSource = viewModel.GalleryPageItems;
            ClearSearchButton.Command = viewModel.ClearServerSearchCommand;

            // Runs after subscribing, so the controls start from the view model's current values
            // rather than their XAML defaults.
            ApplyAllViewModelProperties(viewModel);
        }

        /// <summary>
        /// For example, a background thread raises "HasSelection": the sender check passes, the
        /// call is queued, it runs again on the UI thread, and the switch updates the six selection
        /// controls.
        /// </summary>
        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Events from a view model that is no longer bound, or from a sender of another type,
            // stop here.
            if (sender is not FilesViewModel viewModel || !ReferenceEquals(viewModel, _boundViewModel))
            {
                return;
            }

            // Page controls may only be touched on the thread that owns them, so the event is
            // re-posted to the page's DispatcherQueue.
            if (!DispatcherQueue.HasThreadAccess)
            {
                // Re-entering the whole method, rather than calling ApplyViewModelProperty
                // directly, repeats the bound-instance check on the UI thread. An event queued
                // just before BindViewModel switched instances is then dropped when it runs.
                DispatcherQueue.TryEnqueue(() => OnViewModelPropertyChanged(sender, e));
                return;
            }

            // A null or empty PropertyName is the INotifyPropertyChanged signal that any or all
            // properties changed, so every listed name is replayed.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                ApplyAllViewModelProperties(viewModel);
            }
            else
            {
                ApplyViewModelProperty(viewModel, e.PropertyName);
            }
        }

        /// <summary>
        /// Applies names in array order; listed names without a case reach ApplyNavigationState
        /// through the switch default.
        /// </summary>
        private void ApplyAllViewModelProperties(FilesViewModel viewModel)
        {
            foreach (var propertyName in OneWayViewModelProperties)
            {
                ApplyViewModelProperty(viewModel, propertyName);
            }
        }

        /// <summary>
        /// Each case reads the named property afresh and writes one or more controls. Text targets
        /// get null replaced by an empty string. EmptyGlyph, EmptyTitle, EmptyDescription,
        /// ErrorMessage, CurrentPath and the tooltip values are passed through as they are, null
        /// included.
        /// </summary>
        private void ApplyViewModelProperty(FilesViewModel viewModel, string propertyName)
        {
            switch (propertyName)
            {
                case nameof(FilesViewModel.ShowInspector):
                    Inspector.Visibility = ToVisibility(viewModel.ShowInspector);
                    InspectorToggle.IsChecked = viewModel.ShowInspector;
                    break;
                case nameof(FilesViewModel.StatusText):
                    StatusTextBlock.Text = viewModel.StatusText ?? string.Empty;
                    break;
                case nameof(FilesViewModel.AvailableText):
                    AvailableTextBlock.Text = viewModel.AvailableText ?? string.Empty;
                    break;
                case nameof(FilesViewModel.IsServerSearchMode):
                    ServerSearchIndicator.Visibility = ToVisibility(viewModel.IsServerSearchMode);
                    SearchLocationColumnHeader.Visibility = ToVisibility(viewModel.IsServerSearchMode);
                    break;
                // The four mode flags are applied independently. Raising only IsGridMode shows
                // FileGrid but leaves FileList visible until IsListMode is raised too, so a mode
                // switch needs notifications for both the old and the new mode.
                case nameof(FilesViewModel.IsListMode):
                    ColumnHeader.Visibility = ToVisibility(viewModel.IsListMode);
                    FileList.Visibility = ToVisibility(viewModel.IsListMode);
                    ListModeChip.IsChecked = viewModel.IsListMode;
                    break;
                case nameof(FilesViewModel.IsGridMode):
                    FileGrid.Visibility = ToVisibility(viewModel.IsGridMode);
                    GridModeChip.IsChecked = viewModel.IsGridMode;
                    break;
                case nameof(FilesViewModel.IsGalleryMode):
                    GalleryScroller.Visibility = ToVisibility(viewModel.IsGalleryMode);
                    GallerySizeGroup.Visibility = ToVisibility(viewModel.IsGalleryMode);
                    GalleryModeChip.IsChecked = viewModel.IsGalleryMode;
                    break;
                case nameof(FilesViewModel.IsColumnMode):
                    Columns.Visibility = ToVisibility(viewModel.IsColumnMode);
                    ColumnModeChip.IsChecked = viewModel.IsColumnMode;
                    break;
                case nameof(FilesViewModel.IsBusy):
                    BusyIndicator.Visibility = ToVisibility(viewModel.IsBusy);
                    break;
                case nameof(FilesViewModel.EmptyGlyph):
                    EmptyState.Glyph = viewModel.EmptyGlyph;
                    break;
                case nameof(FilesViewModel.EmptyTitle):
                    EmptyState.Title = viewModel.EmptyTitle;
                    break;
                case nameof(FilesViewModel.EmptyDescription):
                    EmptyState.Description = viewModel.EmptyDescription;
                    break;
                case nameof(FilesViewModel.IsEmpty):
                    EmptyState.Visibility = ToVisibility(viewModel.IsEmpty);
                    break;
                case nameof(FilesViewModel.ErrorMessage):
                    ErrorState.Message = viewModel.ErrorMessage;
                    break;
                case nameof(FilesViewModel.HasError):
                    ErrorState.Visibility = ToVisibility(viewModel.HasError);
                    break;
                case nameof(FilesViewModel.HasSuccessMessage):
                    SuccessBanner.Visibility = ToVisibility(viewModel.HasSuccessMessage);
                    break;
                case nameof(FilesViewModel.SuccessMessage):
                    SuccessMessageText.Text = viewModel.SuccessMessage ?? string.Empty;
                    break;
                case nameof(FilesViewModel.HasGalleryPagination):
                    GalleryPagination.Visibility = ToVisibility(viewModel.HasGalleryPagination);
                    break;
                // One flag drives six controls: the selection toolbar, separator and actions menu
                // are shown or collapsed, and the delete, move and clear buttons are enabled or
                // disabled together.
                case nameof(FilesViewModel.HasSelection):
                    SelectionToolbar.Visibility = ToVisibility(viewModel.HasSelection);
                    SelectionSeparator.Visibility = ToVisibility(viewModel.HasSelection);
                    SelectionActionsMenu.Visibility = ToVisibility(viewModel.HasSelection);
                    DeleteSelectionButton.IsEnabled = viewModel.HasSelection;
                    MoveSelectionButton.IsEnabled = viewModel.HasSelection;
                    ClearSelectionButton.IsEnabled = viewModel.HasSelection;
                    break;
                case nameof(FilesViewModel.HasPrevGalleryPage):
                    PrevGalleryPageButton.IsEnabled = viewModel.HasPrevGalleryPage;
                    break;
                case nameof(FilesViewModel.HasNextGalleryPage):
                    NextGalleryPageButton.IsEnabled = viewModel.HasNextGalleryPage;
                    break;
                case nameof(FilesViewModel.GalleryPageLabel):
                    GalleryPageLabelText.Text = viewModel.GalleryPageLabel ?? string.Empty;
                    break;
                case nameof(FilesViewModel.NameColumnA11y):
                    AutomationProperties.SetName(NameColumnHeader, viewModel.NameColumnA11y ?? string.Empty);
                    break;
                case nameof(FilesViewModel.TypeColumnA11y):
                    AutomationProperties.SetName(TypeColumnHeader, viewModel.TypeColumnA11y ?? string.Empty);
                    break;
                case nameof(FilesViewModel.SizeColumnA11y):
                    AutomationProperties.SetName(SizeColumnHeader, viewModel.SizeColumnA11y ?? string.Empty);
                    break;
                case nameof(FilesViewModel.ModifiedColumnA11y):
                    AutomationProperties.SetName(ModifiedColumnHeader, viewModel.ModifiedColumnA11y ?? string.Empty);
                    break;
                case nameof(FilesViewModel.DateSortGlyph):
                    DateSortIcon.Glyph = viewModel.DateSortGlyph ?? string.Empty;
                    break;
                case nameof(FilesViewModel.SizeSortGlyph):
                    SizeSortIcon.Glyph = viewModel.SizeSortGlyph ?? string.Empty;
                    break;
                case nameof(FilesViewModel.TypeSortGlyph):
                    TypeSortIcon.Glyph = viewModel.TypeSortGlyph ?? string.Empty;
                    break;
                case nameof(FilesViewModel.NameSortGlyph):
                    NameSortIcon.Glyph = viewModel.NameSortGlyph ?? string.Empty;
                    break;
                case nameof(FilesViewModel.SearchBannerText):
                    SearchBannerTextBlock.Text = viewModel.SearchBannerText ?? string.Empty;
                    break;
                case nameof(FilesViewModel.CurrentPath):
                    Breadcrumbs.CurrentPath = viewModel.CurrentPath;
                    break;
                case nameof(FilesViewModel.SummaryText):
                    SummaryTextBlock.Text = viewModel.SummaryText ?? string.Empty;
                    break;
                // One label feeds the sort button's accessible name, its tooltip and its visible
                // text. Only the tooltip receives the raw value; the name and text get an empty
                // string for null.
                case nameof(FilesViewModel.SortLabel):
                    AutomationProperties.SetName(SortButton, viewModel.SortLabel ?? string.Empty);
                    ToolTipService.SetToolTip(SortButton, viewModel.SortLabel);
                    SortLabelText.Text = viewModel.SortLabel ?? string.Empty;
                    break;
                case nameof(FilesViewModel.IsSortName):
                    SortByNameItem.IsChecked = viewModel.IsSortName;
                    break;
                case nameof(FilesViewModel.IsSortDate):
                    SortByDateItem.IsChecked = viewModel.IsSortDate;
                    break;
                case nameof(FilesViewModel.IsSortSize):
                    SortBySizeItem.IsChecked = viewModel.IsSortSize;
                    break;
                case nameof(FilesViewModel.IsSortType):
                    SortByTypeItem.IsChecked = viewModel.IsSortType;
                    break;
                case nameof(FilesViewModel.IsSortAscending):
                    SortAscendingItem.IsChecked = viewModel.IsSortAscending;
                    break;
                case nameof(FilesViewModel.IsSortDescending):
                    SortDescendingItem.IsChecked = viewModel.IsSortDescending;
                    break;
                case nameof(FilesViewModel.FilterText):
                    FilterBox.Text = viewModel.FilterText ?? string.Empty;
                    break;
                case nameof(FilesViewModel.StickyFilter):
                    StickyFilterToggle.IsChecked = viewModel.StickyFilter;
                    break;
                // The sticky toggle and clear button only appear while filter text is present;
                // StickyFilter itself only sets the toggle's checked state.
                case nameof(FilesViewModel.HasFilterText):
                    StickyFilterToggle.Visibility = ToVisibility(viewModel.HasFilterText);
                    ClearFilterButton.Visibility = ToVisibility(viewModel.HasFilterText);
                    break;
                case nameof(FilesViewModel.StickyFilterName):
                    AutomationProperties.SetName(StickyFilterToggle, viewModel.StickyFilterName ?? string.Empty);
                    ToolTipService.SetToolTip(StickyFilterToggle, viewModel.StickyFilterName);
                    break;
                case nameof(FilesViewModel.IsFilterAll):
                    FilterAllToggle.IsChecked = viewModel.IsFilterAll;
                    break;
                case nameof(FilesViewModel.IsFilterImages):
                    FilterImagesToggle.IsChecked = viewModel.IsFilterImages;
                    break;
                case nameof(FilesViewModel.IsFilterVideos):
                    FilterVideosToggle.IsChecked = viewModel.IsFilterVideos;
                    break;
                case nameof(FilesViewModel.IsFilterAudio):
                    FilterAudioToggle.IsChecked = viewModel.IsFilterAudio;
                    break;
                case nameof(FilesViewModel.IsFilterDocuments):
                    FilterDocumentsToggle.IsChecked = viewModel.IsFilterDocuments;
                    break;
                case nameof(FilesViewModel.IsFilterArchives):
                    FilterArchivesToggle.IsChecked = viewModel.IsFilterArchives;
                    break;
                // Selection mode checks its toggle and shows the mode bar; this is separate from
                // HasSelection, which governs the toolbar and the action buttons.
                case nameof(FilesViewModel.IsSelectionMode):
                    SelectionModeToggle.IsChecked = viewModel.IsSelectionMode;
                    SelectionModeBar.Visibility = ToVisibility(viewModel.IsSelectionMode);
                    break;
                case nameof(FilesViewModel.CanDownloadSelection):
                    DownloadSelectionButton.IsEnabled = viewModel.CanDownloadSelection;
                    break;
                case nameof(FilesViewModel.HasSingleSelection):
                    RenameSelectionButton.IsEnabled = viewModel.HasSingleSelection;
                    break;
                case nameof(FilesViewModel.SelectionCountText):
                    SelectionCountTextBlock.Text = viewModel.SelectionCountText ?? string.Empty;
                    break;
                case nameof(FilesViewModel.CanSelectAll):
                    SelectAllButton.IsEnabled = viewModel.CanSelectAll;
                    break;
                case nameof(FilesViewModel.CanUseAddMenu):
                    AddButton.IsEnabled = viewModel.CanUseAddMenu;
                    break;
                // Names with no case here are forwarded unchanged. These include the navigation
                // and root-visibility entries of OneWayViewModelProperties and any other property
                // the view model raises.
                default:
                    ApplyNavigationState(viewModel, propertyName);
                    break;
            }
        }

        /// <summary>
        /// Resolves BoolToVisibilityConverter on every call instead of mapping true to Visible
        /// directly, so the resource under that key decides the mapping. Converter parameter and
        /// language are passed as null. The result is unboxed to Visibility, which throws if the
        /// converter returns anything else.
        /// </summary>
        private Visibility ToVisibility(bool value)
        {
            return (Visibility)LookupConverter("BoolToVisibilityConverter")
                .Convert(value, typeof(Visibility), null, null);
        }

        /// <summary>
        /// Page resources take precedence over application resources for the same key. A resource
        /// of another type under the key makes the IValueConverter cast throw InvalidCastException.
        /// </summary>
        private IValueConverter LookupConverter(string key)
        {
            // ??= stores the Resources reference once; later lookups use this cached dictionary.
            _converterResources ??= Resources;
            return (IValueConverter)(_converterResources.ContainsKey(key)
                ? _converterResources[key]
                : Application.Current.Resources[key]);
        }
    }
}
