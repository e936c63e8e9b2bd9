using FenleNo.Core;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Helpers;
using FenleNo.Models;
using FenleNo.Services;
using FenleNo.ViewModels;
using Microsoft.UI.Content;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.ApplicationModel.Resources;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Web;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI.Popups;

#pragma warning disable CS8809

namespace FenleNo.Pages;

public sealed partial class FilesPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    private partial class FilesPage_obj1_Bindings :
        global::Microsoft.UI.Xaml.Markup.IComponentConnector,
        IFilesPage_Bindings
    {
        private void Update_ViewModel_CurrentFolderCanSearch(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj196, obj);
            }
        }
        private void Update_ViewModel_AtRootVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj197, obj);
            }
        }
        private void Update_ViewModel_NotAtRootVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj198, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj199, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj200, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj201, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj202, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj203, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj204, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj205, obj);
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj206, obj);
            }
        }
        private void Update_ViewModel_HasCloudContext(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj206, obj);
            }
        }
        private void Update_ViewModel_CanGoBack(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj207, obj);
            }
        }
        private void Update_ViewModel_CanGoForward(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj208, obj);
            }
        }
        private void Update_ViewModel_CanGoUp(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj209, obj);
            }
        }
        private void UpdateTwoWay_163_Text()
        {
            if (initialized && dataRoot != null && dataRoot.ViewModel != null)
            {
                dataRoot.ViewModel.FilterText = obj163.Text;
            }
        }
        private void UpdateTwoWay_164_IsChecked()
        {
            if (initialized && dataRoot != null && dataRoot.ViewModel != null)
            {
                dataRoot.ViewModel.StickyFilter = obj164.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_179_IsChecked()
        {
            if (initialized && dataRoot != null && dataRoot.ViewModel != null)
            {
                dataRoot.ViewModel.IsSelectionMode = obj179.IsChecked.Value;
            }
        }
        private void UpdateTwoWay_180_IsChecked()
        {
            if (initialized && dataRoot != null && dataRoot.ViewModel != null)
            {
                dataRoot.ViewModel.ShowInspector = obj180.IsChecked.Value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private class FilesPage_obj1_BindingsTracking
        {
            private global::System.WeakReference<FilesPage_obj1_Bindings> weakRefToBindingObj;

            private global::FenleNo.ViewModels.FilesViewModel cache_ViewModel;

            public FilesPage_obj1_BindingsTracking(FilesPage_obj1_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<FilesPage_obj1_Bindings>(obj);
            }
            public FilesPage_obj1_Bindings TryGetBindingObject()
            {
                FilesPage_obj1_Bindings bindingObject = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObject);
                    if (bindingObject == null)
                    {
                        weakRefToBindingObj = null;
                        ReleaseAllListeners();
                    }
                }
                return bindingObject;
            }
            public void ReleaseAllListeners()
            {
                UpdateChildListeners_ViewModel(null);
            }
            public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                global::FenleNo.Pages.FilesPage.FilesPage_obj1_Bindings bindingObj107 = TryGetBindingObject();
                if (bindingObj107 != null)
                {
                    string propName = e.PropertyName;
                    global::FenleNo.ViewModels.FilesViewModel typedSender = sender as global::FenleNo.ViewModels.FilesViewModel;
                    if (string.IsNullOrEmpty(propName)) 
                    {
                        if (typedSender != null)
                        {
                            bindingObj107.Update_ViewModel_ShowInspector(typedSender.ShowInspector, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_StatusText(typedSender.StatusText, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_AvailableText(typedSender.AvailableText, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsServerSearchMode(typedSender.IsServerSearchMode, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsListMode(typedSender.IsListMode, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsGridMode(typedSender.IsGridMode, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsGalleryMode(typedSender.IsGalleryMode, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsColumnMode(typedSender.IsColumnMode, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsBusy(typedSender.IsBusy, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_EmptyGlyph(typedSender.EmptyGlyph, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_EmptyTitle(typedSender.EmptyTitle, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_EmptyDescription(typedSender.EmptyDescription, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsEmpty(typedSender.IsEmpty, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_ErrorMessage(typedSender.ErrorMessage, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasError(typedSender.HasError, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasSuccessMessage(typedSender.HasSuccessMessage, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_SuccessMessage(typedSender.SuccessMessage, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasGalleryPagination(typedSender.HasGalleryPagination, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasSelection(typedSender.HasSelection, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasPrevGalleryPage(typedSender.HasPrevGalleryPage, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasNextGalleryPage(typedSender.HasNextGalleryPage, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_GalleryPageLabel(typedSender.GalleryPageLabel, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_NameColumnA11y(typedSender.NameColumnA11y, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_TypeColumnA11y(typedSender.TypeColumnA11y, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_SizeColumnA11y(typedSender.SizeColumnA11y, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_ModifiedColumnA11y(typedSender.ModifiedColumnA11y, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_DateSortGlyph(typedSender.DateSortGlyph, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_SizeSortGlyph(typedSender.SizeSortGlyph, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_TypeSortGlyph(typedSender.TypeSortGlyph, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_NameSortGlyph(typedSender.NameSortGlyph, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_SearchBannerText(typedSender.SearchBannerText, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CurrentPath(typedSender.CurrentPath, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_SummaryText(typedSender.SummaryText, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_SortLabel(typedSender.SortLabel, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsSortName(typedSender.IsSortName, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsSortDate(typedSender.IsSortDate, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsSortSize(typedSender.IsSortSize, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsSortType(typedSender.IsSortType, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsSortAscending(typedSender.IsSortAscending, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsSortDescending(typedSender.IsSortDescending, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_FilterText(typedSender.FilterText, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_StickyFilter(typedSender.StickyFilter, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasFilterText(typedSender.HasFilterText, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_StickyFilterName(typedSender.StickyFilterName, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsFilterAll(typedSender.IsFilterAll, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsFilterImages(typedSender.IsFilterImages, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsFilterVideos(typedSender.IsFilterVideos, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsFilterAudio(typedSender.IsFilterAudio, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsFilterDocuments(typedSender.IsFilterDocuments, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsFilterArchives(typedSender.IsFilterArchives, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_IsSelectionMode(typedSender.IsSelectionMode, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CanDownloadSelection(typedSender.CanDownloadSelection, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasSingleSelection(typedSender.HasSingleSelection, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_SelectionCountText(typedSender.SelectionCountText, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CanSelectAll(typedSender.CanSelectAll, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CanUseAddMenu(typedSender.CanUseAddMenu, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CurrentFolderCanSearch(typedSender.CurrentFolderCanSearch, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_AtRootVisibility(typedSender.AtRootVisibility, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_NotAtRootVisibility(typedSender.NotAtRootVisibility, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_HasCloudContext(typedSender.HasCloudContext, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CanGoBack(typedSender.CanGoBack, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CanGoForward(typedSender.CanGoForward, DATA_CHANGED);
                            bindingObj107.Update_ViewModel_CanGoUp(typedSender.CanGoUp, DATA_CHANGED);
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "ShowInspector":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_ShowInspector(typedSender.ShowInspector, DATA_CHANGED);
                            }
                            break;
                            case "StatusText":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_StatusText(typedSender.StatusText, DATA_CHANGED);
                            }
                            break;
                            case "AvailableText":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_AvailableText(typedSender.AvailableText, DATA_CHANGED);
                            }
                            break;
                            case "IsServerSearchMode":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsServerSearchMode(typedSender.IsServerSearchMode, DATA_CHANGED);
                            }
                            break;
                            case "IsListMode":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsListMode(typedSender.IsListMode, DATA_CHANGED);
                            }
                            break;
                            case "IsGridMode":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsGridMode(typedSender.IsGridMode, DATA_CHANGED);
                            }
                            break;
                            case "IsGalleryMode":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsGalleryMode(typedSender.IsGalleryMode, DATA_CHANGED);
                            }
                            break;
                            case "IsColumnMode":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsColumnMode(typedSender.IsColumnMode, DATA_CHANGED);
                            }
                            break;
                            case "IsBusy":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsBusy(typedSender.IsBusy, DATA_CHANGED);
                            }
                            break;
                            case "EmptyGlyph":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_EmptyGlyph(typedSender.EmptyGlyph, DATA_CHANGED);
                            }
                            break;
                            case "EmptyTitle":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_EmptyTitle(typedSender.EmptyTitle, DATA_CHANGED);
                            }
                            break;
                            case "EmptyDescription":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_EmptyDescription(typedSender.EmptyDescription, DATA_CHANGED);
                            }
                            break;
                            case "IsEmpty":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsEmpty(typedSender.IsEmpty, DATA_CHANGED);
                            }
                            break;
                            case "ErrorMessage":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_ErrorMessage(typedSender.ErrorMessage, DATA_CHANGED);
                            }
                            break;
                            case "HasError":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasError(typedSender.HasError, DATA_CHANGED);
                            }
                            break;
                            case "HasSuccessMessage":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasSuccessMessage(typedSender.HasSuccessMessage, DATA_CHANGED);
                            }
                            break;
                            case "SuccessMessage":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_SuccessMessage(typedSender.SuccessMessage, DATA_CHANGED);
                            }
                            break;
                            case "HasGalleryPagination":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasGalleryPagination(typedSender.HasGalleryPagination, DATA_CHANGED);
                            }
                            break;
                            case "HasSelection":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasSelection(typedSender.HasSelection, DATA_CHANGED);
                            }
                            break;
                            case "HasPrevGalleryPage":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasPrevGalleryPage(typedSender.HasPrevGalleryPage, DATA_CHANGED);
                            }
                            break;
                            case "HasNextGalleryPage":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasNextGalleryPage(typedSender.HasNextGalleryPage, DATA_CHANGED);
                            }
                            break;
                            case "GalleryPageLabel":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_GalleryPageLabel(typedSender.GalleryPageLabel, DATA_CHANGED);
                            }
                            break;
                            case "NameColumnA11y":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_NameColumnA11y(typedSender.NameColumnA11y, DATA_CHANGED);
                            }
                            break;
                            case "TypeColumnA11y":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_TypeColumnA11y(typedSender.TypeColumnA11y, DATA_CHANGED);
                            }
                            break;
                            case "SizeColumnA11y":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_SizeColumnA11y(typedSender.SizeColumnA11y, DATA_CHANGED);
                            }
                            break;
                            case "ModifiedColumnA11y":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_ModifiedColumnA11y(typedSender.ModifiedColumnA11y, DATA_CHANGED);
                            }
                            break;
                            case "DateSortGlyph":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_DateSortGlyph(typedSender.DateSortGlyph, DATA_CHANGED);
                            }
                            break;
                            case "SizeSortGlyph":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_SizeSortGlyph(typedSender.SizeSortGlyph, DATA_CHANGED);
                            }
                            break;
                            case "TypeSortGlyph":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_TypeSortGlyph(typedSender.TypeSortGlyph, DATA_CHANGED);
                            }
                            break;
                            case "NameSortGlyph":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_NameSortGlyph(typedSender.NameSortGlyph, DATA_CHANGED);
                            }
                            break;
                            case "SearchBannerText":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_SearchBannerText(typedSender.SearchBannerText, DATA_CHANGED);
                            }
                            break;
                            case "CurrentPath":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CurrentPath(typedSender.CurrentPath, DATA_CHANGED);
                            }
                            break;
                            case "SummaryText":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_SummaryText(typedSender.SummaryText, DATA_CHANGED);
                            }
                            break;
                            case "SortLabel":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_SortLabel(typedSender.SortLabel, DATA_CHANGED);
                            }
                            break;
                            case "IsSortName":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsSortName(typedSender.IsSortName, DATA_CHANGED);
                            }
                            break;
                            case "IsSortDate":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsSortDate(typedSender.IsSortDate, DATA_CHANGED);
                            }
                            break;
                            case "IsSortSize":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsSortSize(typedSender.IsSortSize, DATA_CHANGED);
                            }
                            break;
                            case "IsSortType":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsSortType(typedSender.IsSortType, DATA_CHANGED);
                            }
                            break;
                            case "IsSortAscending":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsSortAscending(typedSender.IsSortAscending, DATA_CHANGED);
                            }
                            break;
                            case "IsSortDescending":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsSortDescending(typedSender.IsSortDescending, DATA_CHANGED);
                            }
                            break;
                            case "FilterText":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_FilterText(typedSender.FilterText, DATA_CHANGED);
                            }
                            break;
                            case "StickyFilter":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_StickyFilter(typedSender.StickyFilter, DATA_CHANGED);
                            }
                            break;
                            case "HasFilterText":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasFilterText(typedSender.HasFilterText, DATA_CHANGED);
                            }
                            break;
                            case "StickyFilterName":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_StickyFilterName(typedSender.StickyFilterName, DATA_CHANGED);
                            }
                            break;
                            case "IsFilterAll":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsFilterAll(typedSender.IsFilterAll, DATA_CHANGED);
                            }
                            break;
                            case "IsFilterImages":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsFilterImages(typedSender.IsFilterImages, DATA_CHANGED);
                            }
                            break;
                            case "IsFilterVideos":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsFilterVideos(typedSender.IsFilterVideos, DATA_CHANGED);
                            }
                            break;
                            case "IsFilterAudio":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsFilterAudio(typedSender.IsFilterAudio, DATA_CHANGED);
                            }
                            break;
                            case "IsFilterDocuments":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsFilterDocuments(typedSender.IsFilterDocuments, DATA_CHANGED);
                            }
                            break;
                            case "IsFilterArchives":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsFilterArchives(typedSender.IsFilterArchives, DATA_CHANGED);
                            }
                            break;
                            case "IsSelectionMode":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_IsSelectionMode(typedSender.IsSelectionMode, DATA_CHANGED);
                            }
                            break;
                            case "CanDownloadSelection":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CanDownloadSelection(typedSender.CanDownloadSelection, DATA_CHANGED);
                            }
                            break;
                            case "HasSingleSelection":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasSingleSelection(typedSender.HasSingleSelection, DATA_CHANGED);
                            }
                            break;
                            case "SelectionCountText":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_SelectionCountText(typedSender.SelectionCountText, DATA_CHANGED);
                            }
                            break;
                            case "CanSelectAll":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CanSelectAll(typedSender.CanSelectAll, DATA_CHANGED);
                            }
                            break;
                            case "CanUseAddMenu":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CanUseAddMenu(typedSender.CanUseAddMenu, DATA_CHANGED);
                            }
                            break;
                            case "CurrentFolderCanSearch":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CurrentFolderCanSearch(typedSender.CurrentFolderCanSearch, DATA_CHANGED);
                            }
                            break;
                            case "AtRootVisibility":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_AtRootVisibility(typedSender.AtRootVisibility, DATA_CHANGED);
                            }
                            break;
                            case "NotAtRootVisibility":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_NotAtRootVisibility(typedSender.NotAtRootVisibility, DATA_CHANGED);
                            }
                            break;
                            case "HasCloudContext":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_HasCloudContext(typedSender.HasCloudContext, DATA_CHANGED);
                            }
                            break;
                            case "CanGoBack":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CanGoBack(typedSender.CanGoBack, DATA_CHANGED);
                            }
                            break;
                            case "CanGoForward":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CanGoForward(typedSender.CanGoForward, DATA_CHANGED);
                            }
                            break;
                            case "CanGoUp":
                            if (typedSender != null)
                            {
                                bindingObj107.Update_ViewModel_CanGoUp(typedSender.CanGoUp, DATA_CHANGED);
                            }
                            break;
                        }
                    }
                }
            }
            public void UpdateChildListeners_ViewModel(global::FenleNo.ViewModels.FilesViewModel obj)
            {
                if (obj != cache_ViewModel)
                {
                    if (cache_ViewModel != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                        cache_ViewModel = null;
                    }
                    if (obj != null)
                    {
                        cache_ViewModel = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                    }
                }
            }
            public void RegisterTwoWayListener_163(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) => 
                {
                    global::FenleNo.Pages.FilesPage.FilesPage_obj1_Bindings bindingObj107 = TryGetBindingObject();
                    if (bindingObj107 != null)
                    {
                        bindingObj107.UpdateTwoWay_163_Text();
                    }
                }
                );
            }
            public void RegisterTwoWayListener_164(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) => 
                {
                    global::FenleNo.Pages.FilesPage.FilesPage_obj1_Bindings bindingObj107 = TryGetBindingObject();
                    if (bindingObj107 != null)
                    {
                        bindingObj107.UpdateTwoWay_164_IsChecked();
                    }
                }
                );
            }
            public void RegisterTwoWayListener_179(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) => 
                {
                    global::FenleNo.Pages.FilesPage.FilesPage_obj1_Bindings bindingObj107 = TryGetBindingObject();
                    if (bindingObj107 != null)
                    {
                        bindingObj107.UpdateTwoWay_179_IsChecked();
                    }
                }
                );
            }
            public void RegisterTwoWayListener_180(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) => 
                {
                    global::FenleNo.Pages.FilesPage.FilesPage_obj1_Bindings bindingObj107 = TryGetBindingObject();
                    if (bindingObj107 != null)
                    {
                        bindingObj107.UpdateTwoWay_180_IsChecked();
                    }
                }
                );
            }
        }
    }
}
