#pragma warning disable 0612, 0618
#nullable enable
namespace FenleNo.FenleNo_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_90_INumberFormatter2()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2).TypeHandle); 
        }
        private void StaticInitializer_94_NumberBoxValidationMode()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode).TypeHandle); 
        }
        private void StaticInitializer_95_Expander()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Expander).TypeHandle); 
        }
        private void StaticInitializer_96_ExpandDirection()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection).TypeHandle); 
        }
        private void StaticInitializer_98_ExpanderTemplateSettings()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings).TypeHandle); 
        }
        private void StaticInitializer_99_DropDownButton()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.DropDownButton).TypeHandle); 
        }
        private void StaticInitializer_101_HelpLink()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.HelpLink).TypeHandle); 
        }
        private void StaticInitializer_103_HelpTopic()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Services.HelpTopic).TypeHandle); 
        }
        private void StaticInitializer_104_AddEditBackupDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.AddEditBackupDialog).TypeHandle); 
        }
        private void StaticInitializer_105_BackupJob()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.BackupJob).TypeHandle); 
        }
        private void StaticInitializer_106_AddEditMountDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.AddEditMountDialog).TypeHandle); 
        }
        private void StaticInitializer_107_MountPoint()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.MountPoint).TypeHandle); 
        }
        private void StaticInitializer_108_AiSubtitleWizardDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.AiSubtitleWizardDialog).TypeHandle); 
        }
        private void StaticInitializer_109_ApiTokenDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.ApiTokenDialog).TypeHandle); 
        }
        private void StaticInitializer_110_ApiToken()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.ApiToken).TypeHandle); 
        }
        private void StaticInitializer_111_BackupResourceLimitsDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.BackupResourceLimitsDialog).TypeHandle); 
        }
        private void StaticInitializer_112_SystemSettings()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNoSrv.Protos.SystemSettings).TypeHandle); 
        }
        private void StaticInitializer_113_CloudConfigDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.CloudConfigDialog).TypeHandle); 
        }
        private void StaticInitializer_114_CloudAPIConfig()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNoSrv.Protos.CloudAPIConfig).TypeHandle); 
        }
        private void StaticInitializer_115_CloudDetailDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.CloudDetailDialog).TypeHandle); 
        }
        private void StaticInitializer_116_ConfirmEmailDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.ConfirmEmailDialog).TypeHandle); 
        }
        private void StaticInitializer_117_ConflictResolutionDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.ConflictResolutionDialog).TypeHandle); 
        }
        private void StaticInitializer_118_ConflictChoice()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.ConflictChoice).TypeHandle); 
        }
        private void StaticInitializer_119_CreateEncryptedFolderDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.CreateEncryptedFolderDialog).TypeHandle); 
        }
        private void StaticInitializer_120_ValueTuple()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueTuple<string, string, string, bool>).TypeHandle); 
        }
        private void StaticInitializer_121_DavUserDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.DavUserDialog).TypeHandle); 
        }
        private void StaticInitializer_122_DavUser()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.DavUser).TypeHandle); 
        }
        private void StaticInitializer_123_DeleteAccountDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.DeleteAccountDialog).TypeHandle); 
        }
        private void StaticInitializer_124_Disable2FAByEmailDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.Disable2FAByEmailDialog).TypeHandle); 
        }
        private void StaticInitializer_125_ChipWrapPanel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.ChipWrapPanel).TypeHandle); 
        }
        private void StaticInitializer_126_DiskCacheFolderDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.DiskCacheFolderDialog).TypeHandle); 
        }
        private void StaticInitializer_127_DiskCacheFolderRule()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Models.DiskCacheFolderRule).TypeHandle); 
        }
        private void StaticInitializer_128_FolderPickerDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.FolderPickerDialog).TypeHandle); 
        }
        private void StaticInitializer_129_FolderPickerAction()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.FolderPickerAction).TypeHandle); 
        }
        private void StaticInitializer_130_ForgotPasswordDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.ForgotPasswordDialog).TypeHandle); 
        }
        private void StaticInitializer_131_MediaFilterDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.MediaFilterDialog).TypeHandle); 
        }
        private void StaticInitializer_132_LibraryFilterState()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.MediaClient.LibraryFilterState).TypeHandle); 
        }
        private void StaticInitializer_133_MediaMetadataDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.MediaMetadataDialog).TypeHandle); 
        }
        private void StaticInitializer_134_MediaSelectionDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.MediaSelectionDialog).TypeHandle); 
        }
        private void StaticInitializer_135_MediaServerEditDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.MediaServerEditDialog).TypeHandle); 
        }
        private void StaticInitializer_136_NewFolderDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.NewFolderDialog).TypeHandle); 
        }
        private void StaticInitializer_137_OfflineDownloadDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.OfflineDownloadDialog).TypeHandle); 
        }
        private void StaticInitializer_139_Array()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Array).TypeHandle); 
        }
        private void StaticInitializer_140_OfflineDownloadManagerDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.OfflineDownloadManagerDialog).TypeHandle); 
        }
        private void StaticInitializer_141_QrLoginDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.QrLoginDialog).TypeHandle); 
        }
        private void StaticInitializer_142_RegisterDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.RegisterDialog).TypeHandle); 
        }
        private void StaticInitializer_143_RenameDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.RenameDialog).TypeHandle); 
        }
        private void StaticInitializer_144_SpeedTestDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.SpeedTestDialog).TypeHandle); 
        }
        private void StaticInitializer_145_UnlockEncryptedFolderDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.UnlockEncryptedFolderDialog).TypeHandle); 
        }
        private void StaticInitializer_146_ValueTuple()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueTuple<string, bool>).TypeHandle); 
        }
        private void StaticInitializer_147_UpdateAvailableDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.UpdateAvailableDialog).TypeHandle); 
        }
        private void StaticInitializer_148_WebhookDialog()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Dialogs.WebhookDialog).TypeHandle); 
        }
        private void StaticInitializer_149_BookReaderWindow()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Documents.BookReaderWindow).TypeHandle); 
        }
        private void StaticInitializer_151_PdfReaderWindow()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Documents.PdfReaderWindow).TypeHandle); 
        }
        private void StaticInitializer_152_TextReaderWindow()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Documents.TextReaderWindow).TypeHandle); 
        }
        private void StaticInitializer_153_MicaBackdrop()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.MicaBackdrop).TypeHandle); 
        }
        private void StaticInitializer_155_MicaKind()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.SystemBackdrops.MicaKind).TypeHandle); 
        }
        private void StaticInitializer_156_MainWindow()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.MainWindow).TypeHandle); 
        }
        private void StaticInitializer_158_ImageStageSurface()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.ImageStageSurface).TypeHandle); 
        }
        private void StaticInitializer_160_ImageViewerWindow()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.ImageViewerWindow).TypeHandle); 
        }
        private void StaticInitializer_161_LyricsLineButton()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.LyricsLineButton).TypeHandle); 
        }
        private void StaticInitializer_163_LyricsDots()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.LyricsDots).TypeHandle); 
        }
        private void StaticInitializer_165_LyricsCurrentLine()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.LyricsCurrentLine).TypeHandle); 
        }
        private void StaticInitializer_167_LyricsListHost()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.LyricsListHost).TypeHandle); 
        }
        private void StaticInitializer_168_ItemsRepeater()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater).TypeHandle); 
        }
        private void StaticInitializer_170_ItemCollectionTransitionProvider()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider).TypeHandle); 
        }
        private void StaticInitializer_171_ItemsSourceView()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView).TypeHandle); 
        }
        private void StaticInitializer_172_Layout()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Layout).TypeHandle); 
        }
        private void StaticInitializer_173_PlayerChrome()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.PlayerChrome).TypeHandle); 
        }
        private void StaticInitializer_174_PlayerWindow()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Media.PlayerWindow).TypeHandle); 
        }
        private void StaticInitializer_175_AboutPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.AboutPage).TypeHandle); 
        }
        private void StaticInitializer_177_ApiTokensPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.ApiTokensPage).TypeHandle); 
        }
        private void StaticInitializer_178_ApiTokensViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.ApiTokensViewModel).TypeHandle); 
        }
        private void StaticInitializer_179_ObservableObject()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject).TypeHandle); 
        }
        private void StaticInitializer_180_BackupsPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.BackupsPage).TypeHandle); 
        }
        private void StaticInitializer_181_BackupsViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.BackupsViewModel).TypeHandle); 
        }
        private void StaticInitializer_182_AdaptiveCardGridLayout()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.AdaptiveCardGridLayout).TypeHandle); 
        }
        private void StaticInitializer_183_VirtualizingLayout()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout).TypeHandle); 
        }
        private void StaticInitializer_184_IndexBasedLayoutOrientation()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation).TypeHandle); 
        }
        private void StaticInitializer_185_CloudAccountsPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.CloudAccountsPage).TypeHandle); 
        }
        private void StaticInitializer_186_CloudAccountsViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.CloudAccountsViewModel).TypeHandle); 
        }
        private void StaticInitializer_187_DashboardPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.DashboardPage).TypeHandle); 
        }
        private void StaticInitializer_188_DashboardViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.DashboardViewModel).TypeHandle); 
        }
        private void StaticInitializer_189_DevicesPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.DevicesPage).TypeHandle); 
        }
        private void StaticInitializer_190_DevicesViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.DevicesViewModel).TypeHandle); 
        }
        private void StaticInitializer_191_GalleryItemTemplateSelector()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.GalleryItemTemplateSelector).TypeHandle); 
        }
        private void StaticInitializer_193_WaterfallPanel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Components.WaterfallPanel).TypeHandle); 
        }
        private void StaticInitializer_194_FilesPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.FilesPage).TypeHandle); 
        }
        private void StaticInitializer_195_FilesViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.FilesViewModel).TypeHandle); 
        }
        private void StaticInitializer_196_LoginPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.LoginPage).TypeHandle); 
        }
        private void StaticInitializer_197_LoginViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.LoginViewModel).TypeHandle); 
        }
        private void StaticInitializer_198_MediaActorPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaActorPage).TypeHandle); 
        }
        private void StaticInitializer_199_MediaServer()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.MediaClient.MediaServer).TypeHandle); 
        }
        private void StaticInitializer_200_MediaAddServerPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaAddServerPage).TypeHandle); 
        }
        private void StaticInitializer_201_MediaDetailPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaDetailPage).TypeHandle); 
        }
        private void StaticInitializer_202_MediaFavoritesListPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaFavoritesListPage).TypeHandle); 
        }
        private void StaticInitializer_203_MediaFavoritesPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaFavoritesPage).TypeHandle); 
        }
        private void StaticInitializer_204_MediaFilteredLibraryPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaFilteredLibraryPage).TypeHandle); 
        }
        private void StaticInitializer_205_MediaHistoryPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaHistoryPage).TypeHandle); 
        }
        private void StaticInitializer_206_MediaHomePage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaHomePage).TypeHandle); 
        }
        private void StaticInitializer_207_MediaLibraryPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaLibraryPage).TypeHandle); 
        }
        private void StaticInitializer_208_RadialGradientBrush()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.RadialGradientBrush).TypeHandle); 
        }
        private void StaticInitializer_210_IObservableVector()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Foundation.Collections.IObservableVector<global::Microsoft.UI.Xaml.Media.GradientStop>).TypeHandle); 
        }
        private void StaticInitializer_213_CompositionColorSpace()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.CompositionColorSpace).TypeHandle); 
        }
        private void StaticInitializer_216_MediaPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaPage).TypeHandle); 
        }
        private void StaticInitializer_217_MediaSearchPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaSearchPage).TypeHandle); 
        }
        private void StaticInitializer_218_MediaServersPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MediaServersPage).TypeHandle); 
        }
        private void StaticInitializer_219_MountsPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.MountsPage).TypeHandle); 
        }
        private void StaticInitializer_220_MountsViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.MountsViewModel).TypeHandle); 
        }
        private void StaticInitializer_221_PerformancePage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.PerformancePage).TypeHandle); 
        }
        private void StaticInitializer_222_SystemStatusViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.SystemStatusViewModel).TypeHandle); 
        }
        private void StaticInitializer_223_RecentFilesPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.RecentFilesPage).TypeHandle); 
        }
        private void StaticInitializer_224_RecentFilesStore()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Core.Services.RecentFilesStore).TypeHandle); 
        }
        private void StaticInitializer_225_SecurityPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.SecurityPage).TypeHandle); 
        }
        private void StaticInitializer_226_SettingsPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.SettingsPage).TypeHandle); 
        }
        private void StaticInitializer_227_SettingsViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.SettingsViewModel).TypeHandle); 
        }
        private void StaticInitializer_228_AudioSettingsViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.AudioSettingsViewModel).TypeHandle); 
        }
        private void StaticInitializer_229_SystemIntegrationViewModel()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.SystemIntegrationViewModel).TypeHandle); 
        }
        private void StaticInitializer_230_NavigationView()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationView).TypeHandle); 
        }
        private void StaticInitializer_231_NavigationViewPaneDisplayMode()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode).TypeHandle); 
        }
        private void StaticInitializer_232_NavigationViewBackButtonVisible()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible).TypeHandle); 
        }
        private void StaticInitializer_235_NavigationViewDisplayMode()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode).TypeHandle); 
        }
        private void StaticInitializer_237_NavigationViewOverflowLabelMode()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode).TypeHandle); 
        }
        private void StaticInitializer_238_NavigationViewSelectionFollowsFocus()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus).TypeHandle); 
        }
        private void StaticInitializer_239_NavigationViewShoulderNavigationEnabled()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled).TypeHandle); 
        }
        private void StaticInitializer_240_NavigationViewTemplateSettings()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings).TypeHandle); 
        }
        private void StaticInitializer_241_NavigationViewItemHeader()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader).TypeHandle); 
        }
        private void StaticInitializer_242_NavigationViewItemBase()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase).TypeHandle); 
        }
        private void StaticInitializer_243_NavigationViewItem()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem).TypeHandle); 
        }
        private void StaticInitializer_245_InfoBadge()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge).TypeHandle); 
        }
        private void StaticInitializer_246_InfoBadgeTemplateSettings()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings).TypeHandle); 
        }
        private void StaticInitializer_247_ShellPage()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.ShellPage).TypeHandle); 
        }
        private void StaticInitializer_248_TabView()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabView).TypeHandle); 
        }
        private void StaticInitializer_249_TabViewWidthMode()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode).TypeHandle); 
        }
        private void StaticInitializer_250_TabViewCloseButtonOverlayMode()
        {
             global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode).TypeHandle); 
        }
    }
}
#pragma warning restore 0612, 0618
