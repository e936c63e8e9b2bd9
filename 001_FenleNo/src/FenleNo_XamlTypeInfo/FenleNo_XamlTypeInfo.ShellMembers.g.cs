#pragma warning disable 1591
#nullable disable

namespace FenleNo.FenleNo_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private object get_338_RadialGradientBrush_InterpolationSpace(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).InterpolationSpace;
        }
        private void set_338_RadialGradientBrush_InterpolationSpace(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).InterpolationSpace = (global::Microsoft.UI.Composition.CompositionColorSpace) Value;
        }
        private object get_339_RadialGradientBrush_MappingMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).MappingMode;
        }
        private void set_339_RadialGradientBrush_MappingMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).MappingMode = (global::Microsoft.UI.Xaml.Media.BrushMappingMode) Value;
        }
        private object get_340_RadialGradientBrush_SpreadMethod(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).SpreadMethod;
        }
        private void set_340_RadialGradientBrush_SpreadMethod(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).SpreadMethod = (global::Microsoft.UI.Xaml.Media.GradientSpreadMethod) Value;
        }
        private object get_341_MediaSearchPage_Server(object instance)
        {
            return ((global::FenleNo.Pages.MediaSearchPage)instance).Server;
        }
        private object get_342_MediaServersPage_Server(object instance)
        {
            return ((global::FenleNo.Pages.MediaServersPage)instance).Server;
        }
        private object get_343_MountsPage_ViewModel(object instance)
        {
            return ((global::FenleNo.Pages.MountsPage)instance).ViewModel;
        }
        private object get_344_PerformancePage_ViewModel(object instance)
        {
            return ((global::FenleNo.Pages.PerformancePage)instance).ViewModel;
        }
        private object get_345_RecentFilesPage_Store(object instance)
        {
            return ((global::FenleNo.Pages.RecentFilesPage)instance).Store;
        }
        private object get_346_SettingsPage_ViewModel(object instance)
        {
            return ((global::FenleNo.Pages.SettingsPage)instance).ViewModel;
        }
        private object get_347_SettingsPage_Audio(object instance)
        {
            return ((global::FenleNo.Pages.SettingsPage)instance).Audio;
        }
        private object get_348_SettingsPage_Integration(object instance)
        {
            return ((global::FenleNo.Pages.SettingsPage)instance).Integration;
        }
        private object get_349_NavigationView_PaneDisplayMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode;
        }
        private void set_349_NavigationView_PaneDisplayMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode) Value;
        }
        private object get_350_NavigationView_IsBackButtonVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible;
        }
        private void set_350_NavigationView_IsBackButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible = (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible) Value;
        }
        private object get_351_NavigationView_IsSettingsVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible;
        }
        private void set_351_NavigationView_IsSettingsVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible = (bool) Value;
        }
        private object get_352_NavigationView_OpenPaneLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength;
        }
        private void set_352_NavigationView_OpenPaneLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength = (double) Value;
        }
        private object get_353_NavigationView_MenuItems(object instance)
        {
            return (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItems;
        }
        private object get_354_NavigationView_AlwaysShowHeader(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader;
        }
        private void set_354_NavigationView_AlwaysShowHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader = (bool) Value;
        }
        private object get_355_NavigationView_AutoSuggestBox(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox;
        }
        private void set_355_NavigationView_AutoSuggestBox(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox = (global::Microsoft.UI.Xaml.Controls.AutoSuggestBox) Value;
        }
        private object get_356_NavigationView_CompactModeThresholdWidth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth;
        }
        private void set_356_NavigationView_CompactModeThresholdWidth(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth = (double) Value;
        }
        private object get_357_NavigationView_CompactPaneLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength;
        }
        private void set_357_NavigationView_CompactPaneLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength = (double) Value;
        }
        private object get_358_NavigationView_ContentOverlay(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay;
        }
        private void set_358_NavigationView_ContentOverlay(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay = (global::Microsoft.UI.Xaml.UIElement) Value;
        }
        private object get_359_NavigationView_DisplayMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).DisplayMode;
        }
        private object get_360_NavigationView_ExpandedModeThresholdWidth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth;
        }
        private void set_360_NavigationView_ExpandedModeThresholdWidth(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth = (double) Value;
        }
        private object get_361_NavigationView_FooterMenuItems(object instance)
        {
            return (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItems;
        }
        private object get_362_NavigationView_FooterMenuItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource;
        }
        private void set_362_NavigationView_FooterMenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource = Value;
        }
        private object get_363_NavigationView_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header;
        }
        private void set_363_NavigationView_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header = Value;
        }
        private object get_364_NavigationView_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate;
        }
        private void set_364_NavigationView_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }
        private object get_365_NavigationView_IsBackEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled;
        }
        private void set_365_NavigationView_IsBackEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled = (bool) Value;
        }
        private object get_366_NavigationView_IsPaneOpen(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen;
        }
        private void set_366_NavigationView_IsPaneOpen(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen = (bool) Value;
        }
        private object get_367_NavigationView_IsPaneToggleButtonVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible;
        }
        private void set_367_NavigationView_IsPaneToggleButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible = (bool) Value;
        }
        private object get_368_NavigationView_IsPaneVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible;
        }
        private void set_368_NavigationView_IsPaneVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible = (bool) Value;
        }
        private object get_369_NavigationView_IsTitleBarAutoPaddingEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled;
        }
        private void set_369_NavigationView_IsTitleBarAutoPaddingEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled = (bool) Value;
        }
        private object get_370_NavigationView_MenuItemContainerStyle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle;
        }
        private void set_370_NavigationView_MenuItemContainerStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle = (global::Microsoft.UI.Xaml.Style) Value;
        }
        private object get_371_NavigationView_MenuItemContainerStyleSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector;
        }
        private void set_371_NavigationView_MenuItemContainerStyleSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector) Value;
        }
        private object get_372_NavigationView_MenuItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate;
        }
        private void set_372_NavigationView_MenuItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }
        private object get_373_NavigationView_MenuItemTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector;
        }
        private void set_373_NavigationView_MenuItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector) Value;
        }
        private object get_374_NavigationView_MenuItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource;
        }
        private void set_374_NavigationView_MenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource = Value;
        }
        private object get_375_NavigationView_OverflowLabelMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode;
        }
        private void set_375_NavigationView_OverflowLabelMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode) Value;
        }
        private object get_376_NavigationView_PaneCustomContent(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent;
        }
        private void set_376_NavigationView_PaneCustomContent(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent = (global::Microsoft.UI.Xaml.UIElement) Value;
        }
        private object get_377_NavigationView_PaneFooter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter;
        }
        private void set_377_NavigationView_PaneFooter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter = (global::Microsoft.UI.Xaml.UIElement) Value;
        }
        private object get_378_NavigationView_PaneHeader(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader;
        }
        private void set_378_NavigationView_PaneHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader = (global::Microsoft.UI.Xaml.UIElement) Value;
        }
        private object get_379_NavigationView_PaneTitle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneTitle;
        }
        private void set_379_NavigationView_PaneTitle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneTitle = (string) Value;
        }
        private object get_380_NavigationView_PaneToggleButtonStyle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneToggleButtonStyle;
        }
        private void set_380_NavigationView_PaneToggleButtonStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneToggleButtonStyle = (global::Microsoft.UI.Xaml.Style) Value;
        }
        private object get_381_NavigationView_SelectedItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectedItem;
        }
        private void set_381_NavigationView_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectedItem = Value;
        }
        private object get_382_NavigationView_SelectionFollowsFocus(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectionFollowsFocus;
        }
        private void set_382_NavigationView_SelectionFollowsFocus(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SelectionFollowsFocus = (global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus) Value;
        }
        private object get_383_NavigationView_SettingsItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).SettingsItem;
        }
        private object get_384_NavigationView_ShoulderNavigationEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ShoulderNavigationEnabled;
        }
        private void set_384_NavigationView_ShoulderNavigationEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ShoulderNavigationEnabled = (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled) Value;
        }
        private object get_385_NavigationView_TemplateSettings(object instance)
        {
            return (global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).TemplateSettings;
        }
        private object get_386_NavigationViewItemBase_IsSelected(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected;
        }
        private void set_386_NavigationViewItemBase_IsSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected = (bool) Value;
        }
        private object get_387_NavigationViewItem_Icon(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon;
        }
        private void set_387_NavigationViewItem_Icon(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon = (global::Microsoft.UI.Xaml.Controls.IconElement) Value;
        }
        private object get_388_NavigationViewItem_InfoBadge(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge;
        }
        private void set_388_NavigationViewItem_InfoBadge(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge = (global::Microsoft.UI.Xaml.Controls.InfoBadge) Value;
        }
        private object get_389_NavigationViewItem_CompactPaneLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).CompactPaneLength;
        }
        private object get_390_NavigationViewItem_HasUnrealizedChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren;
        }
        private void set_390_NavigationViewItem_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren = (bool) Value;
        }
        private object get_391_NavigationViewItem_IsChildSelected(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected;
        }
        private void set_391_NavigationViewItem_IsChildSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected = (bool) Value;
        }
        private object get_392_NavigationViewItem_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded;
        }
        private void set_392_NavigationViewItem_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded = (bool) Value;
        }
        private object get_393_NavigationViewItem_MenuItems(object instance)
        {
            return (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItems;
        }
        private object get_394_NavigationViewItem_MenuItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource;
        }
        private void set_394_NavigationViewItem_MenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource = Value;
        }
        private object get_395_NavigationViewItem_SelectsOnInvoked(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked;
        }
        private void set_395_NavigationViewItem_SelectsOnInvoked(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked = (bool) Value;
        }
        private object get_396_InfoBadge_IconSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).IconSource;
        }
        private void set_396_InfoBadge_IconSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource) Value;
        }
        private object get_397_InfoBadge_TemplateSettings(object instance)
        {
            return (global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings)((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).TemplateSettings;
        }
        private object get_398_InfoBadge_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).Value;
        }
        private void set_398_InfoBadge_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).Value = (int) Value;
        }
        private object get_399_TabView_TabItems(object instance)
        {
            return (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItems;
        }
        private object get_400_TabView_SelectedIndex(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedIndex;
        }
        private void set_400_TabView_SelectedIndex(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedIndex = (int) Value;
        }
        private object get_401_TabView_TabWidthMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode;
        }
        private void set_401_TabView_TabWidthMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode = (global::Microsoft.UI.Xaml.Controls.TabViewWidthMode) Value;
        }
        private object get_402_TabView_IsAddTabButtonVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible;
        }
        private void set_402_TabView_IsAddTabButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible = (bool) Value;
        }
        private object get_403_TabView_AddTabButtonCommand(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommand;
        }
        private void set_403_TabView_AddTabButtonCommand(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommand = (global::System.Windows.Input.ICommand) Value;
        }
        private object get_404_TabView_AddTabButtonCommandParameter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommandParameter;
        }
        private void set_404_TabView_AddTabButtonCommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommandParameter = Value;
        }
        private object get_405_TabView_AllowDropTabs(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AllowDropTabs;
        }
        private void set_405_TabView_AllowDropTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AllowDropTabs = (bool) Value;
        }
        private object get_406_TabView_CanDragTabs(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs;
        }
        private void set_406_TabView_CanDragTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs = (bool) Value;
        }
        private object get_407_TabView_CanReorderTabs(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs;
        }
        private void set_407_TabView_CanReorderTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs = (bool) Value;
        }
        private object get_408_TabView_CanTearOutTabs(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanTearOutTabs;
        }
        private void set_408_TabView_CanTearOutTabs(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanTearOutTabs = (bool) Value;
        }
        private object get_409_TabView_CloseButtonOverlayMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode;
        }
        private void set_409_TabView_CloseButtonOverlayMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode = (global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode) Value;
        }
        private object get_410_TabView_SelectedItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedItem;
        }
        private void set_410_TabView_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).SelectedItem = Value;
        }
        private object get_411_TabView_TabItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplate;
        }
        private void set_411_TabView_TabItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }
        private object get_412_TabView_TabItemTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplateSelector;
        }
        private void set_412_TabView_TabItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector) Value;
        }
        private object get_413_TabView_TabItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemsSource;
        }
        private void set_413_TabView_TabItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItemsSource = Value;
        }
        private object get_414_TabView_TabStripFooter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooter;
        }
        private void set_414_TabView_TabStripFooter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooter = Value;
        }
        private object get_415_TabView_TabStripFooterTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooterTemplate;
        }
        private void set_415_TabView_TabStripFooterTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooterTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }
        private object get_416_TabView_TabStripHeader(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader;
        }
        private void set_416_TabView_TabStripHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader = Value;
        }
        private object get_417_TabView_TabStripHeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeaderTemplate;
        }
        private void set_417_TabView_TabStripHeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }
        private object get_418_TabViewItem_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).Header;
        }
        private void set_418_TabViewItem_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).Header = Value;
        }
        private object get_419_TabViewItem_IconSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IconSource;
        }
        private void set_419_TabViewItem_IconSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource) Value;
        }
        private object get_420_TabViewItem_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).HeaderTemplate;
        }
        private void set_420_TabViewItem_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }
        private object get_421_TabViewItem_IsClosable(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IsClosable;
        }
        private void set_421_TabViewItem_IsClosable(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IsClosable = (bool) Value;
        }
        private object get_422_TabViewItem_TabViewTemplateSettings(object instance)
        {
            return (global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings)((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).TabViewTemplateSettings;
        }
        private object get_423_SystemStatusPage_ViewModel(object instance)
        {
            return ((global::FenleNo.Pages.SystemStatusPage)instance).ViewModel;
        }
        private object get_424_TransfersPage_ViewModel(object instance)
        {
            return ((global::FenleNo.Pages.TransfersPage)instance).ViewModel;
        }
        private object get_425_TransfersPage_DownloadSpeedLabel(object instance)
        {
            return ((global::FenleNo.Pages.TransfersPage)instance).DownloadSpeedLabel;
        }
        private object get_426_TransfersPage_UploadSpeedLabel(object instance)
        {
            return ((global::FenleNo.Pages.TransfersPage)instance).UploadSpeedLabel;
        }
        private object get_427_TransfersPage_ClearFiltersLabel(object instance)
        {
            return ((global::FenleNo.Pages.TransfersPage)instance).ClearFiltersLabel;
        }
        private object get_428_WebDavPage_ViewModel(object instance)
        {
            return ((global::FenleNo.Pages.WebDavPage)instance).ViewModel;
        }
        private object get_429_Color_A(object instance)
        {
            return ((global::Windows.UI.Color)instance).A;
        }
        private void set_429_Color_A(object instance, object Value)
        {
            var typedInstance = (global::Windows.UI.Color)instance;
            typedInstance.A = (byte) Value;
        }
        private object get_430_Color_R(object instance)
        {
            return ((global::Windows.UI.Color)instance).R;
        }
        private void set_430_Color_R(object instance, object Value)
        {
            var typedInstance = (global::Windows.UI.Color)instance;
            typedInstance.R = (byte) Value;
        }
        private object get_431_Color_G(object instance)
        {
            return ((global::Windows.UI.Color)instance).G;
        }
        private void set_431_Color_G(object instance, object Value)
        {
            var typedInstance = (global::Windows.UI.Color)instance;
            typedInstance.G = (byte) Value;
        }
        private object get_432_Color_B(object instance)
        {
            return ((global::Windows.UI.Color)instance).B;
        }
        private void set_432_Color_B(object instance, object Value)
        {
            var typedInstance = (global::Windows.UI.Color)instance;
            typedInstance.B = (byte) Value;
        }
    }
}
