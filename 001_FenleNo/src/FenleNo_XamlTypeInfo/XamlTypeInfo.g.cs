#pragma warning disable 1591

namespace FenleNo.FenleNo_XamlTypeInfo
{
#if false // the same two attributes stand on this partial class in FenleNo_XamlTypeInfo.g.cs, which keeps them
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2607")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
#endif
    internal partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i = 0; i < _typeNameTable.Length; i++)
            {
                if (string.CompareOrdinal(_typeNameTable[i], typeName) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i = 0; i < _typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }
        private object Activate_0_XamlControlsResources() { return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); }
        private object Activate_4_LocProxy() { return new global::FenleNo.Core.Services.LocProxy(); }
        private object Activate_5_CDBadge() { return new global::FenleNo.Components.CDBadge(); }
        private object Activate_12_CDCloudTypeIcon() { return new global::FenleNo.Components.CDCloudTypeIcon(); }
        private object Activate_14_CDEmptyState() { return new global::FenleNo.Components.CDEmptyState(); }
        private object Activate_16_CDErrorState() { return new global::FenleNo.Components.CDErrorState(); }
        private object Activate_17_CDFeatureTile() { return new global::FenleNo.Components.CDFeatureTile(); }
        private object Activate_19_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }
        private object Activate_23_CDHeroStorageCard() { return new global::FenleNo.Components.CDHeroStorageCard(); }
        private object Activate_24_CDListItem() { return new global::FenleNo.Components.CDListItem(); }
        private object Activate_25_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar(); }
        private object Activate_28_CDLoadingState() { return new global::FenleNo.Components.CDLoadingState(); }
        private object Activate_29_CDProviderLogo() { return new global::FenleNo.Components.CDProviderLogo(); }
        private object Activate_30_CDQuotaBar() { return new global::FenleNo.Components.CDQuotaBar(); }
        private object Activate_31_CDStatCard() { return new global::FenleNo.Components.CDStatCard(); }
        private object Activate_33_CloudStorageCard() { return new global::FenleNo.Components.CloudStorageCard(); }
        private object Activate_34_CloudApi() { return new global::FenleNo.Core.Models.CloudApi(); }
        private object Activate_35_CloudMembership() { return new global::FenleNo.Core.Models.CloudMembership(); }
        private object Activate_36_InspectorPreviewPane() { return new global::FenleNo.Components.InspectorPreviewPane(); }
        private object Activate_37_SettingsValueRow() { return new global::FenleNo.Components.SettingsValueRow(); }
        private object Activate_38_FileInspectorPane() { return new global::FenleNo.Components.FileInspectorPane(); }
        private object Activate_40_FileItem() { return new global::FenleNo.Core.Models.FileItem(); }
        private object Activate_46_CloudApiInfo() { return new global::FenleNo.Core.Models.CloudApiInfo(); }
        private object Activate_47_Dictionary() { return new global::System.Collections.Generic.Dictionary<uint, string>(); }
        private object Activate_52_MediaExpandableText() { return new global::FenleNo.Components.MediaExpandableText(); }
        private object Activate_53_MediaGridToolbar() { return new global::FenleNo.Components.MediaGridToolbar(); }
        private object Activate_54_MediaItemsPresenter() { return new global::FenleNo.Components.MediaItemsPresenter(); }
        private object Activate_56_MediaPager() { return new global::FenleNo.Components.MediaPager(); }
        private object Activate_57_MediaPathMappingEditor() { return new global::FenleNo.Components.MediaPathMappingEditor(); }
        private object Activate_58_List() { return new global::System.Collections.Generic.List<global::FenleNo.Core.MediaClient.PathMappingRule>(); }
        private object Activate_59_PathMappingRule() { return new global::FenleNo.Core.MediaClient.PathMappingRule(); }
        private object Activate_63_MediaRail() { return new global::FenleNo.Components.MediaRail(); }
        private object Activate_65_MediaRemoteImage() { return new global::FenleNo.Components.MediaRemoteImage(); }
        private object Activate_66_MediaSectionBar() { return new global::FenleNo.Components.MediaSectionBar(); }
        private object Activate_67_MillerColumnsView() { return new global::FenleNo.Components.MillerColumnsView(); }
        private object Activate_69_PathBar() { return new global::FenleNo.Components.PathBar(); }
        private object Activate_70_PerformanceChart() { return new global::FenleNo.Components.PerformanceChart(); }
        private object Activate_71_SettingsCard() { return new global::FenleNo.Components.SettingsCard(); }
        private object Activate_72_SettingsRow() { return new global::FenleNo.Components.SettingsRow(); }
        private object Activate_73_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar(); }
        private object Activate_78_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings(); }
        private object Activate_79_UniformTilePanel() { return new global::FenleNo.Components.UniformTilePanel(); }
        private object Activate_86_RadioButtons() { return new global::Microsoft.UI.Xaml.Controls.RadioButtons(); }
        private object Activate_88_NumberBox() { return new global::Microsoft.UI.Xaml.Controls.NumberBox(); }
        private object Activate_95_Expander() { return new global::Microsoft.UI.Xaml.Controls.Expander(); }
        private object Activate_99_DropDownButton() { return new global::Microsoft.UI.Xaml.Controls.DropDownButton(); }
        private object Activate_101_HelpLink() { return new global::FenleNo.Components.HelpLink(); }
        private object Activate_105_BackupJob() { return new global::FenleNo.Core.Models.BackupJob(); }
        private object Activate_107_MountPoint() { return new global::FenleNo.Core.Models.MountPoint(); }
        private object Activate_110_ApiToken() { return new global::FenleNo.Core.Models.ApiToken(); }
        private object Activate_112_SystemSettings() { return new global::FenleNoSrv.Protos.SystemSettings(); }
        private object Activate_114_CloudAPIConfig() { return new global::FenleNoSrv.Protos.CloudAPIConfig(); }
        private object Activate_122_DavUser() { return new global::FenleNo.Core.Models.DavUser(); }
        private object Activate_125_ChipWrapPanel() { return new global::FenleNo.Components.ChipWrapPanel(); }
        private object Activate_127_DiskCacheFolderRule() { return new global::FenleNo.Core.Models.DiskCacheFolderRule(); }
        private object Activate_132_LibraryFilterState() { return new global::FenleNo.Core.MediaClient.LibraryFilterState(); }
        private object Activate_153_MicaBackdrop() { return new global::Microsoft.UI.Xaml.Media.MicaBackdrop(); }
        private object Activate_156_MainWindow() { return new global::FenleNo.MainWindow(); }
        private object Activate_158_ImageStageSurface() { return new global::FenleNo.Media.ImageStageSurface(); }
        private object Activate_161_LyricsLineButton() { return new global::FenleNo.Media.LyricsLineButton(); }
        private object Activate_163_LyricsDots() { return new global::FenleNo.Media.LyricsDots(); }
        private object Activate_165_LyricsCurrentLine() { return new global::FenleNo.Media.LyricsCurrentLine(); }
        private object Activate_167_LyricsListHost() { return new global::FenleNo.Media.LyricsListHost(); }
        private object Activate_168_ItemsRepeater() { return new global::Microsoft.UI.Xaml.Controls.ItemsRepeater(); }
        private object Activate_170_ItemCollectionTransitionProvider() { return new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider(); }
        private object Activate_173_PlayerChrome() { return new global::FenleNo.Media.PlayerChrome(); }
        private object Activate_175_AboutPage() { return new global::FenleNo.Pages.AboutPage(); }
        private object Activate_177_ApiTokensPage() { return new global::FenleNo.Pages.ApiTokensPage(); }
        private object Activate_178_ApiTokensViewModel() { return new global::FenleNo.ViewModels.ApiTokensViewModel(); }
        private object Activate_180_BackupsPage() { return new global::FenleNo.Pages.BackupsPage(); }
        private object Activate_181_BackupsViewModel() { return new global::FenleNo.ViewModels.BackupsViewModel(); }
        private object Activate_182_AdaptiveCardGridLayout() { return new global::FenleNo.Pages.AdaptiveCardGridLayout(); }
        private object Activate_183_VirtualizingLayout() { return new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout(); }
        private object Activate_185_CloudAccountsPage() { return new global::FenleNo.Pages.CloudAccountsPage(); }
        private object Activate_186_CloudAccountsViewModel() { return new global::FenleNo.ViewModels.CloudAccountsViewModel(); }
        private object Activate_187_DashboardPage() { return new global::FenleNo.Pages.DashboardPage(); }
        private object Activate_188_DashboardViewModel() { return new global::FenleNo.ViewModels.DashboardViewModel(); }
        private object Activate_189_DevicesPage() { return new global::FenleNo.Pages.DevicesPage(); }
        private object Activate_190_DevicesViewModel() { return new global::FenleNo.ViewModels.DevicesViewModel(); }
        private object Activate_191_GalleryItemTemplateSelector() { return new global::FenleNo.Components.GalleryItemTemplateSelector(); }
        private object Activate_193_WaterfallPanel() { return new global::FenleNo.Components.WaterfallPanel(); }
        private object Activate_194_FilesPage() { return new global::FenleNo.Pages.FilesPage(); }
        private object Activate_195_FilesViewModel() { return new global::FenleNo.ViewModels.FilesViewModel(); }
        private object Activate_196_LoginPage() { return new global::FenleNo.Pages.LoginPage(); }
        private object Activate_197_LoginViewModel() { return new global::FenleNo.ViewModels.LoginViewModel(); }
        private object Activate_198_MediaActorPage() { return new global::FenleNo.Pages.MediaActorPage(); }
        private object Activate_199_MediaServer() { return new global::FenleNo.Core.MediaClient.MediaServer(); }
        private object Activate_200_MediaAddServerPage() { return new global::FenleNo.Pages.MediaAddServerPage(); }
        private object Activate_201_MediaDetailPage() { return new global::FenleNo.Pages.MediaDetailPage(); }
        private object Activate_202_MediaFavoritesListPage() { return new global::FenleNo.Pages.MediaFavoritesListPage(); }
        private object Activate_203_MediaFavoritesPage() { return new global::FenleNo.Pages.MediaFavoritesPage(); }
        private object Activate_204_MediaFilteredLibraryPage() { return new global::FenleNo.Pages.MediaFilteredLibraryPage(); }
        private object Activate_205_MediaHistoryPage() { return new global::FenleNo.Pages.MediaHistoryPage(); }
        private object Activate_206_MediaHomePage() { return new global::FenleNo.Pages.MediaHomePage(); }
        private object Activate_207_MediaLibraryPage() { return new global::FenleNo.Pages.MediaLibraryPage(); }
        private object Activate_208_RadialGradientBrush() { return new global::Microsoft.UI.Xaml.Media.RadialGradientBrush(); }
        private object Activate_216_MediaPage() { return new global::FenleNo.Pages.MediaPage(); }
        private object Activate_217_MediaSearchPage() { return new global::FenleNo.Pages.MediaSearchPage(); }
        private object Activate_218_MediaServersPage() { return new global::FenleNo.Pages.MediaServersPage(); }
        private object Activate_219_MountsPage() { return new global::FenleNo.Pages.MountsPage(); }
        private object Activate_220_MountsViewModel() { return new global::FenleNo.ViewModels.MountsViewModel(); }
        private object Activate_221_PerformancePage() { return new global::FenleNo.Pages.PerformancePage(); }
        private object Activate_222_SystemStatusViewModel() { return new global::FenleNo.ViewModels.SystemStatusViewModel(); }
        private object Activate_223_RecentFilesPage() { return new global::FenleNo.Pages.RecentFilesPage(); }
        private object Activate_224_RecentFilesStore() { return new global::FenleNo.Core.Services.RecentFilesStore(); }
        private object Activate_225_SecurityPage() { return new global::FenleNo.Pages.SecurityPage(); }
        private object Activate_226_SettingsPage() { return new global::FenleNo.Pages.SettingsPage(); }
        private object Activate_227_SettingsViewModel() { return new global::FenleNo.ViewModels.SettingsViewModel(); }
        private object Activate_228_AudioSettingsViewModel() { return new global::FenleNo.ViewModels.AudioSettingsViewModel(); }
        private object Activate_229_SystemIntegrationViewModel() { return new global::FenleNo.ViewModels.SystemIntegrationViewModel(); }
        private object Activate_230_NavigationView() { return new global::Microsoft.UI.Xaml.Controls.NavigationView(); }
        private object Activate_240_NavigationViewTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings(); }
        private object Activate_241_NavigationViewItemHeader() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader(); }
        private object Activate_243_NavigationViewItem() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewItem(); }
        private object Activate_245_InfoBadge() { return new global::Microsoft.UI.Xaml.Controls.InfoBadge(); }
        private object Activate_246_InfoBadgeTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings(); }
        private object Activate_247_ShellPage() { return new global::FenleNo.Pages.ShellPage(); }
        private object Activate_248_TabView() { return new global::Microsoft.UI.Xaml.Controls.TabView(); }
        private object Activate_251_TabViewItem() { return new global::Microsoft.UI.Xaml.Controls.TabViewItem(); }
        private object Activate_253_TabViewItemTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings(); }
        private object Activate_254_SystemStatusPage() { return new global::FenleNo.Pages.SystemStatusPage(); }
        private object Activate_255_TransfersPage() { return new global::FenleNo.Pages.TransfersPage(); }
        private object Activate_256_TransfersViewModel() { return new global::FenleNo.ViewModels.TransfersViewModel(); }
        private object Activate_257_WebDavPage() { return new global::FenleNo.Pages.WebDavPage(); }
        private object Activate_258_WebDavViewModel() { return new global::FenleNo.ViewModels.WebDavViewModel(); }
        private object Activate_259_BoolToVisibilityConverter() { return new global::FenleNo.Converters.BoolToVisibilityConverter(); }
        private object Activate_260_InverseBoolToVisibilityConverter() { return new global::FenleNo.Converters.InverseBoolToVisibilityConverter(); }
        private object Activate_261_IntToBoolConverter() { return new global::FenleNo.Converters.IntToBoolConverter(); }
        private object Activate_262_NullToVisibilityConverter() { return new global::FenleNo.Converters.NullToVisibilityConverter(); }
        private object Activate_263_StringToVisibilityConverter() { return new global::FenleNo.Converters.StringToVisibilityConverter(); }
        private object Activate_264_BoolToColorConverter() { return new global::FenleNo.Converters.BoolToColorConverter(); }
        private object Activate_265_BoolToIconConverter() { return new global::FenleNo.Converters.BoolToIconConverter(); }
        private object Activate_266_BoolToMountedConverter() { return new global::FenleNo.Converters.BoolToMountedConverter(); }
        private object Activate_267_DoubleFormatConverter() { return new global::FenleNo.Converters.DoubleFormatConverter(); }
        private object Activate_268_CountToStringConverter() { return new global::FenleNo.Converters.CountToStringConverter(); }
        private object Activate_269_BrushKeyConverter() { return new global::FenleNo.Converters.BrushKeyConverter(); }
        private object Activate_270_WashBrushConverter() { return new global::FenleNo.Converters.WashBrushConverter(); }
        private object Activate_276_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode(); }
        private void StaticInitializer_0_XamlControlsResources()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        }
        private void StaticInitializer_4_LocProxy()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Services.LocProxy).TypeHandle);
        }
        private void StaticInitializer_5_CDBadge()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDBadge).TypeHandle);
        }
        private void StaticInitializer_9_CDBadgeSize()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDBadgeSize).TypeHandle);
        }
        private void StaticInitializer_10_Enum()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        }
        private void StaticInitializer_11_ValueType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }
        private void StaticInitializer_12_CDCloudTypeIcon()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDCloudTypeIcon).TypeHandle);
        }
        private void StaticInitializer_14_CDEmptyState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDEmptyState).TypeHandle);
        }
        private void StaticInitializer_15_ICommand()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle);
        }
        private void StaticInitializer_16_CDErrorState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDErrorState).TypeHandle);
        }
        private void StaticInitializer_17_CDFeatureTile()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDFeatureTile).TypeHandle);
        }
        private void StaticInitializer_19_ProgressRing()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        }
        private void StaticInitializer_21_ProgressRingTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_23_CDHeroStorageCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDHeroStorageCard).TypeHandle);
        }
        private void StaticInitializer_24_CDListItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDListItem).TypeHandle);
        }
        private void StaticInitializer_25_ProgressBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        }
        private void StaticInitializer_27_ProgressBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_28_CDLoadingState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDLoadingState).TypeHandle);
        }
        private void StaticInitializer_29_CDProviderLogo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDProviderLogo).TypeHandle);
        }
        private void StaticInitializer_30_CDQuotaBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDQuotaBar).TypeHandle);
        }
        private void StaticInitializer_31_CDStatCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CDStatCard).TypeHandle);
        }
        private void StaticInitializer_32_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<double>).TypeHandle);
        }
        private void StaticInitializer_33_CloudStorageCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.CloudStorageCard).TypeHandle);
        }
        private void StaticInitializer_34_CloudApi()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.CloudApi).TypeHandle);
        }
        private void StaticInitializer_35_CloudMembership()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.CloudMembership).TypeHandle);
        }
        private void StaticInitializer_36_InspectorPreviewPane()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.InspectorPreviewPane).TypeHandle);
        }
        private void StaticInitializer_37_SettingsValueRow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.SettingsValueRow).TypeHandle);
        }
        private void StaticInitializer_38_FileInspectorPane()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.FileInspectorPane).TypeHandle);
        }
        private void StaticInitializer_39_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::FenleNo.Core.Models.FileItem>).TypeHandle);
        }
        private void StaticInitializer_40_FileItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.FileItem).TypeHandle);
        }
        private void StaticInitializer_42_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<int>).TypeHandle);
        }
        private void StaticInitializer_43_FileEncryptionType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.FileEncryptionType).TypeHandle);
        }
        private void StaticInitializer_44_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::System.DateTime>).TypeHandle);
        }
        private void StaticInitializer_45_DateTime()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.DateTime).TypeHandle);
        }
        private void StaticInitializer_46_CloudApiInfo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.CloudApiInfo).TypeHandle);
        }
        private void StaticInitializer_47_Dictionary()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.Dictionary<uint, string>).TypeHandle);
        }
        private void StaticInitializer_49_FileKind()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.FileKind).TypeHandle);
        }
        private void StaticInitializer_52_MediaExpandableText()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaExpandableText).TypeHandle);
        }
        private void StaticInitializer_53_MediaGridToolbar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaGridToolbar).TypeHandle);
        }
        private void StaticInitializer_54_MediaItemsPresenter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaItemsPresenter).TypeHandle);
        }
        private void StaticInitializer_55_LibraryViewMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.MediaClient.LibraryViewMode).TypeHandle);
        }
        private void StaticInitializer_56_MediaPager()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaPager).TypeHandle);
        }
        private void StaticInitializer_57_MediaPathMappingEditor()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaPathMappingEditor).TypeHandle);
        }
        private void StaticInitializer_58_List()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.List<global::FenleNo.Core.MediaClient.PathMappingRule>).TypeHandle);
        }
        private void StaticInitializer_59_PathMappingRule()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.MediaClient.PathMappingRule).TypeHandle);
        }
        private void StaticInitializer_60_Func()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Func<global::System.String, global::System.Threading.Tasks.Task<global::System.String>>).TypeHandle);
        }
        private void StaticInitializer_61_MulticastDelegate()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.MulticastDelegate).TypeHandle);
        }
        private void StaticInitializer_62_Delegate()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Delegate).TypeHandle);
        }
        private void StaticInitializer_63_MediaRail()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaRail).TypeHandle);
        }
        private void StaticInitializer_65_MediaRemoteImage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaRemoteImage).TypeHandle);
        }
        private void StaticInitializer_66_MediaSectionBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MediaSectionBar).TypeHandle);
        }
        private void StaticInitializer_67_MillerColumnsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.MillerColumnsView).TypeHandle);
        }
        private void StaticInitializer_68_Func()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Func<global::FenleNo.Core.Models.FileItem, global::System.Threading.Tasks.Task<global::System.String>>).TypeHandle);
        }
        private void StaticInitializer_69_PathBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.PathBar).TypeHandle);
        }
        private void StaticInitializer_70_PerformanceChart()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.PerformanceChart).TypeHandle);
        }
        private void StaticInitializer_71_SettingsCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.SettingsCard).TypeHandle);
        }
        private void StaticInitializer_72_SettingsRow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.SettingsRow).TypeHandle);
        }
        private void StaticInitializer_73_InfoBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle);
        }
        private void StaticInitializer_74_InfoBarSeverity()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle);
        }
        private void StaticInitializer_78_InfoBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_79_UniformTilePanel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.UniformTilePanel).TypeHandle);
        }
        private void StaticInitializer_81_AddCloudDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.AddCloudDialog).TypeHandle);
        }
        private void StaticInitializer_84_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::System.ValueTuple<global::System.String, global::System.String>>).TypeHandle);
        }
        private void StaticInitializer_85_ValueTuple()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueTuple<global::System.String, global::System.String>).TypeHandle);
        }
        private void StaticInitializer_86_RadioButtons()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons).TypeHandle);
        }
        private void StaticInitializer_87_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::System.Object>).TypeHandle);
        }
        private void StaticInitializer_88_NumberBox()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBox).TypeHandle);
        }
        private void StaticInitializer_89_NumberBoxSpinButtonPlacementMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode).TypeHandle);
        }
    }
}
#pragma warning restore 1591
