#pragma warning disable 1591
#nullable disable
// The parts of XamlTypeInfoProvider that the XAML compiler writes beside FenleNo_XamlTypeInfo*.g.cs and no file of the first
// commit holds: the lookups with their caches, the type tables (InitTypeTables), CreateXamlMember, and the StaticInitializer,
// VectorAdd and MapAdd methods that CreateXamlType names. The table order follows CreateXamlType's cases; the XamlSystemBaseType
// entries are the base and member types the cases and accessors name, in the order they first come up. Entries 192 and 275 are
// not fixed by anything the files hold (the accessors of members 95-337 and 433-447 are missing); they hold Image and FontFamily,
// element types the app's XAML uses. CreateXamlMember lists the members whose get_/set_ accessors the files hold.

namespace FenleNo.FenleNo_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider : global::FenleNo.FenleNo_XamlTypeInfo.IXamlTypeInfoLookup
    {
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }
                int typeIndex = LookupTypeIndexByType(type);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }
                var userXamlType = xamlType as global::Microsoft.UI.Xaml.Markup.XamlUserType;
                if (xamlType == null || (userXamlType != null && userXamlType.IsReturnTypeStub && !userXamlType.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType libXamlType = CheckOtherMetadataProvidersForType(type);
                    if (libXamlType != null)
                    {
                        if (libXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = libXamlType;
                        }
                    }
                }
                if (xamlType != null)
                {
                    _xamlTypeCacheByName[xamlType.FullName] = xamlType;
                    _xamlTypeCacheByType[xamlType.UnderlyingType] = xamlType;
                }
            }
            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }
                int typeIndex = LookupTypeIndexByName(typeName);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }
                var userXamlType = xamlType as global::Microsoft.UI.Xaml.Markup.XamlUserType;
                if (xamlType == null || (userXamlType != null && userXamlType.IsReturnTypeStub && !userXamlType.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType libXamlType = CheckOtherMetadataProvidersForName(typeName);
                    if (libXamlType != null)
                    {
                        if (libXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = libXamlType;
                        }
                    }
                }
                if (xamlType != null)
                {
                    _xamlTypeCacheByName[xamlType.FullName] = xamlType;
                    if (xamlType.UnderlyingType != null)
                    {
                        _xamlTypeCacheByType[xamlType.UnderlyingType] = xamlType;
                    }
                }
            }
            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }
            global::Microsoft.UI.Xaml.Markup.IXamlMember xamlMember;
            lock (_xamlMembers)
            {
                if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }
                xamlMember = CreateXamlMember(longMemberName);
                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }
            return xamlMember;
        }

        global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlType>
                _xamlTypeCacheByName = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlType>();

        global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType>
                _xamlTypeCacheByType = new global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType>();

        global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember>
                _xamlMembers = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember>();

        string[] _typeNameTable = null;
        global::System.Type[] _typeTable = null;
        global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;

        private void InitTypeTables()
        {
            _typeNameTable = new string[278];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2] = "Object";
            _typeNameTable[3] = "Boolean";
            _typeNameTable[4] = "FenleNo.Core.Services.LocProxy";
            _typeNameTable[5] = "FenleNo.Components.CDBadge";
            _typeNameTable[6] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[7] = "String";
            _typeNameTable[8] = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[9] = "FenleNo.Components.CDBadgeSize";
            _typeNameTable[10] = "System.Enum";
            _typeNameTable[11] = "System.ValueType";
            _typeNameTable[12] = "FenleNo.Components.CDCloudTypeIcon";
            _typeNameTable[13] = "Double";
            _typeNameTable[14] = "FenleNo.Components.CDEmptyState";
            _typeNameTable[15] = "System.Windows.Input.ICommand";
            _typeNameTable[16] = "FenleNo.Components.CDErrorState";
            _typeNameTable[17] = "FenleNo.Components.CDFeatureTile";
            _typeNameTable[18] = "Int32";
            _typeNameTable[19] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[20] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[21] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[22] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[23] = "FenleNo.Components.CDHeroStorageCard";
            _typeNameTable[24] = "FenleNo.Components.CDListItem";
            _typeNameTable[25] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[26] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[27] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[28] = "FenleNo.Components.CDLoadingState";
            _typeNameTable[29] = "FenleNo.Components.CDProviderLogo";
            _typeNameTable[30] = "FenleNo.Components.CDQuotaBar";
            _typeNameTable[31] = "FenleNo.Components.CDStatCard";
            _typeNameTable[32] = "System.Nullable`1<Double>";
            _typeNameTable[33] = "FenleNo.Components.CloudStorageCard";
            _typeNameTable[34] = "FenleNo.Core.Models.CloudApi";
            _typeNameTable[35] = "FenleNo.Core.Models.CloudMembership";
            _typeNameTable[36] = "FenleNo.Components.InspectorPreviewPane";
            _typeNameTable[37] = "FenleNo.Components.SettingsValueRow";
            _typeNameTable[38] = "FenleNo.Components.FileInspectorPane";
            _typeNameTable[39] = "System.Collections.Generic.IList`1<FenleNo.Core.Models.FileItem>";
            _typeNameTable[40] = "FenleNo.Core.Models.FileItem";
            _typeNameTable[41] = "Int64";
            _typeNameTable[42] = "System.Nullable`1<Int32>";
            _typeNameTable[43] = "FenleNo.Core.Models.FileEncryptionType";
            _typeNameTable[44] = "System.Nullable`1<System.DateTime>";
            _typeNameTable[45] = "System.DateTime";
            _typeNameTable[46] = "FenleNo.Core.Models.CloudApiInfo";
            _typeNameTable[47] = "System.Collections.Generic.Dictionary`2<UInt32, String>";
            _typeNameTable[48] = "UInt32";
            _typeNameTable[49] = "FenleNo.Core.Models.FileKind";
            _typeNameTable[50] = "Microsoft.UI.Xaml.Media.ImageSource";
            _typeNameTable[51] = "Microsoft.UI.Xaml.Media.Imaging.BitmapImage";
            _typeNameTable[52] = "FenleNo.Components.MediaExpandableText";
            _typeNameTable[53] = "FenleNo.Components.MediaGridToolbar";
            _typeNameTable[54] = "FenleNo.Components.MediaItemsPresenter";
            _typeNameTable[55] = "FenleNo.Core.MediaClient.LibraryViewMode";
            _typeNameTable[56] = "FenleNo.Components.MediaPager";
            _typeNameTable[57] = "FenleNo.Components.MediaPathMappingEditor";
            _typeNameTable[58] = "System.Collections.Generic.List`1<FenleNo.Core.MediaClient.PathMappingRule>";
            _typeNameTable[59] = "FenleNo.Core.MediaClient.PathMappingRule";
            _typeNameTable[60] = "System.Func`2<String, System.Threading.Tasks.Task`1<String>>";
            _typeNameTable[61] = "System.MulticastDelegate";
            _typeNameTable[62] = "System.Delegate";
            _typeNameTable[63] = "FenleNo.Components.MediaRail";
            _typeNameTable[64] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[65] = "FenleNo.Components.MediaRemoteImage";
            _typeNameTable[66] = "FenleNo.Components.MediaSectionBar";
            _typeNameTable[67] = "FenleNo.Components.MillerColumnsView";
            _typeNameTable[68] = "System.Func`2<FenleNo.Core.Models.FileItem, System.Threading.Tasks.Task`1<String>>";
            _typeNameTable[69] = "FenleNo.Components.PathBar";
            _typeNameTable[70] = "FenleNo.Components.PerformanceChart";
            _typeNameTable[71] = "FenleNo.Components.SettingsCard";
            _typeNameTable[72] = "FenleNo.Components.SettingsRow";
            _typeNameTable[73] = "Microsoft.UI.Xaml.Controls.InfoBar";
            _typeNameTable[74] = "Microsoft.UI.Xaml.Controls.InfoBarSeverity";
            _typeNameTable[75] = "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase";
            _typeNameTable[76] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[77] = "Microsoft.UI.Xaml.Controls.IconSource";
            _typeNameTable[78] = "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings";
            _typeNameTable[79] = "FenleNo.Components.UniformTilePanel";
            _typeNameTable[80] = "Microsoft.UI.Xaml.Controls.Panel";
            _typeNameTable[81] = "FenleNo.Dialogs.AddCloudDialog";
            _typeNameTable[82] = "Microsoft.UI.Xaml.Controls.ContentDialog";
            _typeNameTable[83] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[84] = "System.Nullable`1<System.ValueTuple`2<String, String>>";
            _typeNameTable[85] = "System.ValueTuple`2<String, String>";
            _typeNameTable[86] = "Microsoft.UI.Xaml.Controls.RadioButtons";
            _typeNameTable[87] = "System.Collections.Generic.IList`1<Object>";
            _typeNameTable[88] = "Microsoft.UI.Xaml.Controls.NumberBox";
            _typeNameTable[89] = "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode";
            _typeNameTable[90] = "Windows.Globalization.NumberFormatting.INumberFormatter2";
            _typeNameTable[91] = "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase";
            _typeNameTable[92] = "Microsoft.UI.Xaml.Media.SolidColorBrush";
            _typeNameTable[93] = "Microsoft.UI.Xaml.TextReadingOrder";
            _typeNameTable[94] = "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode";
            _typeNameTable[95] = "Microsoft.UI.Xaml.Controls.Expander";
            _typeNameTable[96] = "Microsoft.UI.Xaml.Controls.ExpandDirection";
            _typeNameTable[97] = "Microsoft.UI.Xaml.Controls.DataTemplateSelector";
            _typeNameTable[98] = "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings";
            _typeNameTable[99] = "Microsoft.UI.Xaml.Controls.DropDownButton";
            _typeNameTable[100] = "Microsoft.UI.Xaml.Controls.Button";
            _typeNameTable[101] = "FenleNo.Components.HelpLink";
            _typeNameTable[102] = "Microsoft.UI.Xaml.Controls.HyperlinkButton";
            _typeNameTable[103] = "FenleNo.Core.Services.HelpTopic";
            _typeNameTable[104] = "FenleNo.Dialogs.AddEditBackupDialog";
            _typeNameTable[105] = "FenleNo.Core.Models.BackupJob";
            _typeNameTable[106] = "FenleNo.Dialogs.AddEditMountDialog";
            _typeNameTable[107] = "FenleNo.Core.Models.MountPoint";
            _typeNameTable[108] = "FenleNo.Dialogs.AiSubtitleWizardDialog";
            _typeNameTable[109] = "FenleNo.Dialogs.ApiTokenDialog";
            _typeNameTable[110] = "FenleNo.Core.Models.ApiToken";
            _typeNameTable[111] = "FenleNo.Dialogs.BackupResourceLimitsDialog";
            _typeNameTable[112] = "FenleNoSrv.Protos.SystemSettings";
            _typeNameTable[113] = "FenleNo.Dialogs.CloudConfigDialog";
            _typeNameTable[114] = "FenleNoSrv.Protos.CloudAPIConfig";
            _typeNameTable[115] = "FenleNo.Dialogs.CloudDetailDialog";
            _typeNameTable[116] = "FenleNo.Dialogs.ConfirmEmailDialog";
            _typeNameTable[117] = "FenleNo.Dialogs.ConflictResolutionDialog";
            _typeNameTable[118] = "FenleNo.Dialogs.ConflictChoice";
            _typeNameTable[119] = "FenleNo.Dialogs.CreateEncryptedFolderDialog";
            _typeNameTable[120] = "System.ValueTuple`4<String, String, String, Boolean>";
            _typeNameTable[121] = "FenleNo.Dialogs.DavUserDialog";
            _typeNameTable[122] = "FenleNo.Core.Models.DavUser";
            _typeNameTable[123] = "FenleNo.Dialogs.DeleteAccountDialog";
            _typeNameTable[124] = "FenleNo.Dialogs.Disable2FAByEmailDialog";
            _typeNameTable[125] = "FenleNo.Components.ChipWrapPanel";
            _typeNameTable[126] = "FenleNo.Dialogs.DiskCacheFolderDialog";
            _typeNameTable[127] = "FenleNo.Core.Models.DiskCacheFolderRule";
            _typeNameTable[128] = "FenleNo.Dialogs.FolderPickerDialog";
            _typeNameTable[129] = "FenleNo.Dialogs.FolderPickerAction";
            _typeNameTable[130] = "FenleNo.Dialogs.ForgotPasswordDialog";
            _typeNameTable[131] = "FenleNo.Dialogs.MediaFilterDialog";
            _typeNameTable[132] = "FenleNo.Core.MediaClient.LibraryFilterState";
            _typeNameTable[133] = "FenleNo.Dialogs.MediaMetadataDialog";
            _typeNameTable[134] = "FenleNo.Dialogs.MediaSelectionDialog";
            _typeNameTable[135] = "FenleNo.Dialogs.MediaServerEditDialog";
            _typeNameTable[136] = "FenleNo.Dialogs.NewFolderDialog";
            _typeNameTable[137] = "FenleNo.Dialogs.OfflineDownloadDialog";
            _typeNameTable[138] = "String[]";
            _typeNameTable[139] = "System.Array";
            _typeNameTable[140] = "FenleNo.Dialogs.OfflineDownloadManagerDialog";
            _typeNameTable[141] = "FenleNo.Dialogs.QrLoginDialog";
            _typeNameTable[142] = "FenleNo.Dialogs.RegisterDialog";
            _typeNameTable[143] = "FenleNo.Dialogs.RenameDialog";
            _typeNameTable[144] = "FenleNo.Dialogs.SpeedTestDialog";
            _typeNameTable[145] = "FenleNo.Dialogs.UnlockEncryptedFolderDialog";
            _typeNameTable[146] = "System.ValueTuple`2<String, Boolean>";
            _typeNameTable[147] = "FenleNo.Dialogs.UpdateAvailableDialog";
            _typeNameTable[148] = "FenleNo.Dialogs.WebhookDialog";
            _typeNameTable[149] = "FenleNo.Documents.BookReaderWindow";
            _typeNameTable[150] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[151] = "FenleNo.Documents.PdfReaderWindow";
            _typeNameTable[152] = "FenleNo.Documents.TextReaderWindow";
            _typeNameTable[153] = "Microsoft.UI.Xaml.Media.MicaBackdrop";
            _typeNameTable[154] = "Microsoft.UI.Xaml.Media.SystemBackdrop";
            _typeNameTable[155] = "Microsoft.UI.Composition.SystemBackdrops.MicaKind";
            _typeNameTable[156] = "FenleNo.MainWindow";
            _typeNameTable[157] = "Microsoft.UI.Xaml.Controls.Frame";
            _typeNameTable[158] = "FenleNo.Media.ImageStageSurface";
            _typeNameTable[159] = "Microsoft.UI.Xaml.Controls.Grid";
            _typeNameTable[160] = "FenleNo.Media.ImageViewerWindow";
            _typeNameTable[161] = "FenleNo.Media.LyricsLineButton";
            _typeNameTable[162] = "Microsoft.UI.Xaml.Controls.TextBlock";
            _typeNameTable[163] = "FenleNo.Media.LyricsDots";
            _typeNameTable[164] = "Microsoft.UI.Xaml.Controls.StackPanel";
            _typeNameTable[165] = "FenleNo.Media.LyricsCurrentLine";
            _typeNameTable[166] = "Microsoft.UI.Xaml.Media.ScaleTransform";
            _typeNameTable[167] = "FenleNo.Media.LyricsListHost";
            _typeNameTable[168] = "Microsoft.UI.Xaml.Controls.ItemsRepeater";
            _typeNameTable[169] = "Microsoft.UI.Xaml.FrameworkElement";
            _typeNameTable[170] = "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider";
            _typeNameTable[171] = "Microsoft.UI.Xaml.Controls.ItemsSourceView";
            _typeNameTable[172] = "Microsoft.UI.Xaml.Controls.Layout";
            _typeNameTable[173] = "FenleNo.Media.PlayerChrome";
            _typeNameTable[174] = "FenleNo.Media.PlayerWindow";
            _typeNameTable[175] = "FenleNo.Pages.AboutPage";
            _typeNameTable[176] = "Microsoft.UI.Xaml.Controls.Page";
            _typeNameTable[177] = "FenleNo.Pages.ApiTokensPage";
            _typeNameTable[178] = "FenleNo.ViewModels.ApiTokensViewModel";
            _typeNameTable[179] = "CommunityToolkit.Mvvm.ComponentModel.ObservableObject";
            _typeNameTable[180] = "FenleNo.Pages.BackupsPage";
            _typeNameTable[181] = "FenleNo.ViewModels.BackupsViewModel";
            _typeNameTable[182] = "FenleNo.Pages.AdaptiveCardGridLayout";
            _typeNameTable[183] = "Microsoft.UI.Xaml.Controls.VirtualizingLayout";
            _typeNameTable[184] = "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation";
            _typeNameTable[185] = "FenleNo.Pages.CloudAccountsPage";
            _typeNameTable[186] = "FenleNo.ViewModels.CloudAccountsViewModel";
            _typeNameTable[187] = "FenleNo.Pages.DashboardPage";
            _typeNameTable[188] = "FenleNo.ViewModels.DashboardViewModel";
            _typeNameTable[189] = "FenleNo.Pages.DevicesPage";
            _typeNameTable[190] = "FenleNo.ViewModels.DevicesViewModel";
            _typeNameTable[191] = "FenleNo.Components.GalleryItemTemplateSelector";
            _typeNameTable[192] = "Microsoft.UI.Xaml.Controls.Image";
            _typeNameTable[193] = "FenleNo.Components.WaterfallPanel";
            _typeNameTable[194] = "FenleNo.Pages.FilesPage";
            _typeNameTable[195] = "FenleNo.ViewModels.FilesViewModel";
            _typeNameTable[196] = "FenleNo.Pages.LoginPage";
            _typeNameTable[197] = "FenleNo.ViewModels.LoginViewModel";
            _typeNameTable[198] = "FenleNo.Pages.MediaActorPage";
            _typeNameTable[199] = "FenleNo.Core.MediaClient.MediaServer";
            _typeNameTable[200] = "FenleNo.Pages.MediaAddServerPage";
            _typeNameTable[201] = "FenleNo.Pages.MediaDetailPage";
            _typeNameTable[202] = "FenleNo.Pages.MediaFavoritesListPage";
            _typeNameTable[203] = "FenleNo.Pages.MediaFavoritesPage";
            _typeNameTable[204] = "FenleNo.Pages.MediaFilteredLibraryPage";
            _typeNameTable[205] = "FenleNo.Pages.MediaHistoryPage";
            _typeNameTable[206] = "FenleNo.Pages.MediaHomePage";
            _typeNameTable[207] = "FenleNo.Pages.MediaLibraryPage";
            _typeNameTable[208] = "Microsoft.UI.Xaml.Media.RadialGradientBrush";
            _typeNameTable[209] = "Microsoft.UI.Xaml.Media.XamlCompositionBrushBase";
            _typeNameTable[210] = "Windows.Foundation.Collections.IObservableVector`1<Microsoft.UI.Xaml.Media.GradientStop>";
            _typeNameTable[211] = "Windows.Foundation.Point";
            _typeNameTable[212] = "Microsoft.UI.Xaml.Media.GradientStop";
            _typeNameTable[213] = "Microsoft.UI.Composition.CompositionColorSpace";
            _typeNameTable[214] = "Microsoft.UI.Xaml.Media.BrushMappingMode";
            _typeNameTable[215] = "Microsoft.UI.Xaml.Media.GradientSpreadMethod";
            _typeNameTable[216] = "FenleNo.Pages.MediaPage";
            _typeNameTable[217] = "FenleNo.Pages.MediaSearchPage";
            _typeNameTable[218] = "FenleNo.Pages.MediaServersPage";
            _typeNameTable[219] = "FenleNo.Pages.MountsPage";
            _typeNameTable[220] = "FenleNo.ViewModels.MountsViewModel";
            _typeNameTable[221] = "FenleNo.Pages.PerformancePage";
            _typeNameTable[222] = "FenleNo.ViewModels.SystemStatusViewModel";
            _typeNameTable[223] = "FenleNo.Pages.RecentFilesPage";
            _typeNameTable[224] = "FenleNo.Core.Services.RecentFilesStore";
            _typeNameTable[225] = "FenleNo.Pages.SecurityPage";
            _typeNameTable[226] = "FenleNo.Pages.SettingsPage";
            _typeNameTable[227] = "FenleNo.ViewModels.SettingsViewModel";
            _typeNameTable[228] = "FenleNo.ViewModels.AudioSettingsViewModel";
            _typeNameTable[229] = "FenleNo.ViewModels.SystemIntegrationViewModel";
            _typeNameTable[230] = "Microsoft.UI.Xaml.Controls.NavigationView";
            _typeNameTable[231] = "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode";
            _typeNameTable[232] = "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible";
            _typeNameTable[233] = "Microsoft.UI.Xaml.Controls.AutoSuggestBox";
            _typeNameTable[234] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[235] = "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode";
            _typeNameTable[236] = "Microsoft.UI.Xaml.Controls.StyleSelector";
            _typeNameTable[237] = "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode";
            _typeNameTable[238] = "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus";
            _typeNameTable[239] = "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled";
            _typeNameTable[240] = "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings";
            _typeNameTable[241] = "Microsoft.UI.Xaml.Controls.NavigationViewItemHeader";
            _typeNameTable[242] = "Microsoft.UI.Xaml.Controls.NavigationViewItemBase";
            _typeNameTable[243] = "Microsoft.UI.Xaml.Controls.NavigationViewItem";
            _typeNameTable[244] = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[245] = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[246] = "Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings";
            _typeNameTable[247] = "FenleNo.Pages.ShellPage";
            _typeNameTable[248] = "Microsoft.UI.Xaml.Controls.TabView";
            _typeNameTable[249] = "Microsoft.UI.Xaml.Controls.TabViewWidthMode";
            _typeNameTable[250] = "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode";
            _typeNameTable[251] = "Microsoft.UI.Xaml.Controls.TabViewItem";
            _typeNameTable[252] = "Microsoft.UI.Xaml.Controls.ListViewItem";
            _typeNameTable[253] = "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings";
            _typeNameTable[254] = "FenleNo.Pages.SystemStatusPage";
            _typeNameTable[255] = "FenleNo.Pages.TransfersPage";
            _typeNameTable[256] = "FenleNo.ViewModels.TransfersViewModel";
            _typeNameTable[257] = "FenleNo.Pages.WebDavPage";
            _typeNameTable[258] = "FenleNo.ViewModels.WebDavViewModel";
            _typeNameTable[259] = "FenleNo.Converters.BoolToVisibilityConverter";
            _typeNameTable[260] = "FenleNo.Converters.InverseBoolToVisibilityConverter";
            _typeNameTable[261] = "FenleNo.Converters.IntToBoolConverter";
            _typeNameTable[262] = "FenleNo.Converters.NullToVisibilityConverter";
            _typeNameTable[263] = "FenleNo.Converters.StringToVisibilityConverter";
            _typeNameTable[264] = "FenleNo.Converters.BoolToColorConverter";
            _typeNameTable[265] = "FenleNo.Converters.BoolToIconConverter";
            _typeNameTable[266] = "FenleNo.Converters.BoolToMountedConverter";
            _typeNameTable[267] = "FenleNo.Converters.DoubleFormatConverter";
            _typeNameTable[268] = "FenleNo.Converters.CountToStringConverter";
            _typeNameTable[269] = "FenleNo.Converters.BrushKeyConverter";
            _typeNameTable[270] = "FenleNo.Converters.WashBrushConverter";
            _typeNameTable[271] = "Windows.UI.Color";
            _typeNameTable[272] = "UInt8";
            _typeNameTable[273] = "Microsoft.UI.Xaml.Thickness";
            _typeNameTable[274] = "Microsoft.UI.Xaml.CornerRadius";
            _typeNameTable[275] = "Microsoft.UI.Xaml.Media.FontFamily";
            _typeNameTable[276] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[277] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new global::System.Type[278];
            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2] = typeof(object);
            _typeTable[3] = typeof(bool);
            _typeTable[4] = typeof(global::FenleNo.Core.Services.LocProxy);
            _typeTable[5] = typeof(global::FenleNo.Components.CDBadge);
            _typeTable[6] = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[7] = typeof(string);
            _typeTable[8] = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[9] = typeof(global::FenleNo.Components.CDBadgeSize);
            _typeTable[10] = typeof(global::System.Enum);
            _typeTable[11] = typeof(global::System.ValueType);
            _typeTable[12] = typeof(global::FenleNo.Components.CDCloudTypeIcon);
            _typeTable[13] = typeof(double);
            _typeTable[14] = typeof(global::FenleNo.Components.CDEmptyState);
            _typeTable[15] = typeof(global::System.Windows.Input.ICommand);
            _typeTable[16] = typeof(global::FenleNo.Components.CDErrorState);
            _typeTable[17] = typeof(global::FenleNo.Components.CDFeatureTile);
            _typeTable[18] = typeof(int);
            _typeTable[19] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[20] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[21] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[22] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[23] = typeof(global::FenleNo.Components.CDHeroStorageCard);
            _typeTable[24] = typeof(global::FenleNo.Components.CDListItem);
            _typeTable[25] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[26] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[27] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[28] = typeof(global::FenleNo.Components.CDLoadingState);
            _typeTable[29] = typeof(global::FenleNo.Components.CDProviderLogo);
            _typeTable[30] = typeof(global::FenleNo.Components.CDQuotaBar);
            _typeTable[31] = typeof(global::FenleNo.Components.CDStatCard);
            _typeTable[32] = typeof(global::System.Nullable<double>);
            _typeTable[33] = typeof(global::FenleNo.Components.CloudStorageCard);
            _typeTable[34] = typeof(global::FenleNo.Core.Models.CloudApi);
            _typeTable[35] = typeof(global::FenleNo.Core.Models.CloudMembership);
            _typeTable[36] = typeof(global::FenleNo.Components.InspectorPreviewPane);
            _typeTable[37] = typeof(global::FenleNo.Components.SettingsValueRow);
            _typeTable[38] = typeof(global::FenleNo.Components.FileInspectorPane);
            _typeTable[39] = typeof(global::System.Collections.Generic.IList<global::FenleNo.Core.Models.FileItem>);
            _typeTable[40] = typeof(global::FenleNo.Core.Models.FileItem);
            _typeTable[41] = typeof(long);
            _typeTable[42] = typeof(global::System.Nullable<int>);
            _typeTable[43] = typeof(global::FenleNo.Core.Models.FileEncryptionType);
            _typeTable[44] = typeof(global::System.Nullable<global::System.DateTime>);
            _typeTable[45] = typeof(global::System.DateTime);
            _typeTable[46] = typeof(global::FenleNo.Core.Models.CloudApiInfo);
            _typeTable[47] = typeof(global::System.Collections.Generic.Dictionary<uint, string>);
            _typeTable[48] = typeof(uint);
            _typeTable[49] = typeof(global::FenleNo.Core.Models.FileKind);
            _typeTable[50] = typeof(global::Microsoft.UI.Xaml.Media.ImageSource);
            _typeTable[51] = typeof(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage);
            _typeTable[52] = typeof(global::FenleNo.Components.MediaExpandableText);
            _typeTable[53] = typeof(global::FenleNo.Components.MediaGridToolbar);
            _typeTable[54] = typeof(global::FenleNo.Components.MediaItemsPresenter);
            _typeTable[55] = typeof(global::FenleNo.Core.MediaClient.LibraryViewMode);
            _typeTable[56] = typeof(global::FenleNo.Components.MediaPager);
            _typeTable[57] = typeof(global::FenleNo.Components.MediaPathMappingEditor);
            _typeTable[58] = typeof(global::System.Collections.Generic.List<global::FenleNo.Core.MediaClient.PathMappingRule>);
            _typeTable[59] = typeof(global::FenleNo.Core.MediaClient.PathMappingRule);
            _typeTable[60] = typeof(global::System.Func<global::System.String, global::System.Threading.Tasks.Task<global::System.String>>);
            _typeTable[61] = typeof(global::System.MulticastDelegate);
            _typeTable[62] = typeof(global::System.Delegate);
            _typeTable[63] = typeof(global::FenleNo.Components.MediaRail);
            _typeTable[64] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[65] = typeof(global::FenleNo.Components.MediaRemoteImage);
            _typeTable[66] = typeof(global::FenleNo.Components.MediaSectionBar);
            _typeTable[67] = typeof(global::FenleNo.Components.MillerColumnsView);
            _typeTable[68] = typeof(global::System.Func<global::FenleNo.Core.Models.FileItem, global::System.Threading.Tasks.Task<global::System.String>>);
            _typeTable[69] = typeof(global::FenleNo.Components.PathBar);
            _typeTable[70] = typeof(global::FenleNo.Components.PerformanceChart);
            _typeTable[71] = typeof(global::FenleNo.Components.SettingsCard);
            _typeTable[72] = typeof(global::FenleNo.Components.SettingsRow);
            _typeTable[73] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBar);
            _typeTable[74] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity);
            _typeTable[75] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase);
            _typeTable[76] = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[77] = typeof(global::Microsoft.UI.Xaml.Controls.IconSource);
            _typeTable[78] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings);
            _typeTable[79] = typeof(global::FenleNo.Components.UniformTilePanel);
            _typeTable[80] = typeof(global::Microsoft.UI.Xaml.Controls.Panel);
            _typeTable[81] = typeof(global::FenleNo.Dialogs.AddCloudDialog);
            _typeTable[82] = typeof(global::Microsoft.UI.Xaml.Controls.ContentDialog);
            _typeTable[83] = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[84] = typeof(global::System.Nullable<global::System.ValueTuple<global::System.String, global::System.String>>);
            _typeTable[85] = typeof(global::System.ValueTuple<global::System.String, global::System.String>);
            _typeTable[86] = typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            _typeTable[87] = typeof(global::System.Collections.Generic.IList<global::System.Object>);
            _typeTable[88] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBox);
            _typeTable[89] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode);
            _typeTable[90] = typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2);
            _typeTable[91] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase);
            _typeTable[92] = typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush);
            _typeTable[93] = typeof(global::Microsoft.UI.Xaml.TextReadingOrder);
            _typeTable[94] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode);
            _typeTable[95] = typeof(global::Microsoft.UI.Xaml.Controls.Expander);
            _typeTable[96] = typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection);
            _typeTable[97] = typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector);
            _typeTable[98] = typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings);
            _typeTable[99] = typeof(global::Microsoft.UI.Xaml.Controls.DropDownButton);
            _typeTable[100] = typeof(global::Microsoft.UI.Xaml.Controls.Button);
            _typeTable[101] = typeof(global::FenleNo.Components.HelpLink);
            _typeTable[102] = typeof(global::Microsoft.UI.Xaml.Controls.HyperlinkButton);
            _typeTable[103] = typeof(global::FenleNo.Core.Services.HelpTopic);
            _typeTable[104] = typeof(global::FenleNo.Dialogs.AddEditBackupDialog);
            _typeTable[105] = typeof(global::FenleNo.Core.Models.BackupJob);
            _typeTable[106] = typeof(global::FenleNo.Dialogs.AddEditMountDialog);
            _typeTable[107] = typeof(global::FenleNo.Core.Models.MountPoint);
            _typeTable[108] = typeof(global::FenleNo.Dialogs.AiSubtitleWizardDialog);
            _typeTable[109] = typeof(global::FenleNo.Dialogs.ApiTokenDialog);
            _typeTable[110] = typeof(global::FenleNo.Core.Models.ApiToken);
            _typeTable[111] = typeof(global::FenleNo.Dialogs.BackupResourceLimitsDialog);
            _typeTable[112] = typeof(global::FenleNoSrv.Protos.SystemSettings);
            _typeTable[113] = typeof(global::FenleNo.Dialogs.CloudConfigDialog);
            _typeTable[114] = typeof(global::FenleNoSrv.Protos.CloudAPIConfig);
            _typeTable[115] = typeof(global::FenleNo.Dialogs.CloudDetailDialog);
            _typeTable[116] = typeof(global::FenleNo.Dialogs.ConfirmEmailDialog);
            _typeTable[117] = typeof(global::FenleNo.Dialogs.ConflictResolutionDialog);
            _typeTable[118] = typeof(global::FenleNo.Dialogs.ConflictChoice);
            _typeTable[119] = typeof(global::FenleNo.Dialogs.CreateEncryptedFolderDialog);
            _typeTable[120] = typeof(global::System.ValueTuple<string, string, string, bool>);
            _typeTable[121] = typeof(global::FenleNo.Dialogs.DavUserDialog);
            _typeTable[122] = typeof(global::FenleNo.Core.Models.DavUser);
            _typeTable[123] = typeof(global::FenleNo.Dialogs.DeleteAccountDialog);
            _typeTable[124] = typeof(global::FenleNo.Dialogs.Disable2FAByEmailDialog);
            _typeTable[125] = typeof(global::FenleNo.Components.ChipWrapPanel);
            _typeTable[126] = typeof(global::FenleNo.Dialogs.DiskCacheFolderDialog);
            _typeTable[127] = typeof(global::FenleNo.Core.Models.DiskCacheFolderRule);
            _typeTable[128] = typeof(global::FenleNo.Dialogs.FolderPickerDialog);
            _typeTable[129] = typeof(global::FenleNo.Dialogs.FolderPickerAction);
            _typeTable[130] = typeof(global::FenleNo.Dialogs.ForgotPasswordDialog);
            _typeTable[131] = typeof(global::FenleNo.Dialogs.MediaFilterDialog);
            _typeTable[132] = typeof(global::FenleNo.Core.MediaClient.LibraryFilterState);
            _typeTable[133] = typeof(global::FenleNo.Dialogs.MediaMetadataDialog);
            _typeTable[134] = typeof(global::FenleNo.Dialogs.MediaSelectionDialog);
            _typeTable[135] = typeof(global::FenleNo.Dialogs.MediaServerEditDialog);
            _typeTable[136] = typeof(global::FenleNo.Dialogs.NewFolderDialog);
            _typeTable[137] = typeof(global::FenleNo.Dialogs.OfflineDownloadDialog);
            _typeTable[138] = typeof(string[]);
            _typeTable[139] = typeof(global::System.Array);
            _typeTable[140] = typeof(global::FenleNo.Dialogs.OfflineDownloadManagerDialog);
            _typeTable[141] = typeof(global::FenleNo.Dialogs.QrLoginDialog);
            _typeTable[142] = typeof(global::FenleNo.Dialogs.RegisterDialog);
            _typeTable[143] = typeof(global::FenleNo.Dialogs.RenameDialog);
            _typeTable[144] = typeof(global::FenleNo.Dialogs.SpeedTestDialog);
            _typeTable[145] = typeof(global::FenleNo.Dialogs.UnlockEncryptedFolderDialog);
            _typeTable[146] = typeof(global::System.ValueTuple<string, bool>);
            _typeTable[147] = typeof(global::FenleNo.Dialogs.UpdateAvailableDialog);
            _typeTable[148] = typeof(global::FenleNo.Dialogs.WebhookDialog);
            _typeTable[149] = typeof(global::FenleNo.Documents.BookReaderWindow);
            _typeTable[150] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[151] = typeof(global::FenleNo.Documents.PdfReaderWindow);
            _typeTable[152] = typeof(global::FenleNo.Documents.TextReaderWindow);
            _typeTable[153] = typeof(global::Microsoft.UI.Xaml.Media.MicaBackdrop);
            _typeTable[154] = typeof(global::Microsoft.UI.Xaml.Media.SystemBackdrop);
            _typeTable[155] = typeof(global::Microsoft.UI.Composition.SystemBackdrops.MicaKind);
            _typeTable[156] = typeof(global::FenleNo.MainWindow);
            _typeTable[157] = typeof(global::Microsoft.UI.Xaml.Controls.Frame);
            _typeTable[158] = typeof(global::FenleNo.Media.ImageStageSurface);
            _typeTable[159] = typeof(global::Microsoft.UI.Xaml.Controls.Grid);
            _typeTable[160] = typeof(global::FenleNo.Media.ImageViewerWindow);
            _typeTable[161] = typeof(global::FenleNo.Media.LyricsLineButton);
            _typeTable[162] = typeof(global::Microsoft.UI.Xaml.Controls.TextBlock);
            _typeTable[163] = typeof(global::FenleNo.Media.LyricsDots);
            _typeTable[164] = typeof(global::Microsoft.UI.Xaml.Controls.StackPanel);
            _typeTable[165] = typeof(global::FenleNo.Media.LyricsCurrentLine);
            _typeTable[166] = typeof(global::Microsoft.UI.Xaml.Media.ScaleTransform);
            _typeTable[167] = typeof(global::FenleNo.Media.LyricsListHost);
            _typeTable[168] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater);
            _typeTable[169] = typeof(global::Microsoft.UI.Xaml.FrameworkElement);
            _typeTable[170] = typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider);
            _typeTable[171] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView);
            _typeTable[172] = typeof(global::Microsoft.UI.Xaml.Controls.Layout);
            _typeTable[173] = typeof(global::FenleNo.Media.PlayerChrome);
            _typeTable[174] = typeof(global::FenleNo.Media.PlayerWindow);
            _typeTable[175] = typeof(global::FenleNo.Pages.AboutPage);
            _typeTable[176] = typeof(global::Microsoft.UI.Xaml.Controls.Page);
            _typeTable[177] = typeof(global::FenleNo.Pages.ApiTokensPage);
            _typeTable[178] = typeof(global::FenleNo.ViewModels.ApiTokensViewModel);
            _typeTable[179] = typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject);
            _typeTable[180] = typeof(global::FenleNo.Pages.BackupsPage);
            _typeTable[181] = typeof(global::FenleNo.ViewModels.BackupsViewModel);
            _typeTable[182] = typeof(global::FenleNo.Pages.AdaptiveCardGridLayout);
            _typeTable[183] = typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout);
            _typeTable[184] = typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation);
            _typeTable[185] = typeof(global::FenleNo.Pages.CloudAccountsPage);
            _typeTable[186] = typeof(global::FenleNo.ViewModels.CloudAccountsViewModel);
            _typeTable[187] = typeof(global::FenleNo.Pages.DashboardPage);
            _typeTable[188] = typeof(global::FenleNo.ViewModels.DashboardViewModel);
            _typeTable[189] = typeof(global::FenleNo.Pages.DevicesPage);
            _typeTable[190] = typeof(global::FenleNo.ViewModels.DevicesViewModel);
            _typeTable[191] = typeof(global::FenleNo.Components.GalleryItemTemplateSelector);
            _typeTable[192] = typeof(global::Microsoft.UI.Xaml.Controls.Image);
            _typeTable[193] = typeof(global::FenleNo.Components.WaterfallPanel);
            _typeTable[194] = typeof(global::FenleNo.Pages.FilesPage);
            _typeTable[195] = typeof(global::FenleNo.ViewModels.FilesViewModel);
            _typeTable[196] = typeof(global::FenleNo.Pages.LoginPage);
            _typeTable[197] = typeof(global::FenleNo.ViewModels.LoginViewModel);
            _typeTable[198] = typeof(global::FenleNo.Pages.MediaActorPage);
            _typeTable[199] = typeof(global::FenleNo.Core.MediaClient.MediaServer);
            _typeTable[200] = typeof(global::FenleNo.Pages.MediaAddServerPage);
            _typeTable[201] = typeof(global::FenleNo.Pages.MediaDetailPage);
            _typeTable[202] = typeof(global::FenleNo.Pages.MediaFavoritesListPage);
            _typeTable[203] = typeof(global::FenleNo.Pages.MediaFavoritesPage);
            _typeTable[204] = typeof(global::FenleNo.Pages.MediaFilteredLibraryPage);
            _typeTable[205] = typeof(global::FenleNo.Pages.MediaHistoryPage);
            _typeTable[206] = typeof(global::FenleNo.Pages.MediaHomePage);
            _typeTable[207] = typeof(global::FenleNo.Pages.MediaLibraryPage);
            _typeTable[208] = typeof(global::Microsoft.UI.Xaml.Media.RadialGradientBrush);
            _typeTable[209] = typeof(global::Microsoft.UI.Xaml.Media.XamlCompositionBrushBase);
            _typeTable[210] = typeof(global::Windows.Foundation.Collections.IObservableVector<global::Microsoft.UI.Xaml.Media.GradientStop>);
            _typeTable[211] = typeof(global::Windows.Foundation.Point);
            _typeTable[212] = typeof(global::Microsoft.UI.Xaml.Media.GradientStop);
            _typeTable[213] = typeof(global::Microsoft.UI.Composition.CompositionColorSpace);
            _typeTable[214] = typeof(global::Microsoft.UI.Xaml.Media.BrushMappingMode);
            _typeTable[215] = typeof(global::Microsoft.UI.Xaml.Media.GradientSpreadMethod);
            _typeTable[216] = typeof(global::FenleNo.Pages.MediaPage);
            _typeTable[217] = typeof(global::FenleNo.Pages.MediaSearchPage);
            _typeTable[218] = typeof(global::FenleNo.Pages.MediaServersPage);
            _typeTable[219] = typeof(global::FenleNo.Pages.MountsPage);
            _typeTable[220] = typeof(global::FenleNo.ViewModels.MountsViewModel);
            _typeTable[221] = typeof(global::FenleNo.Pages.PerformancePage);
            _typeTable[222] = typeof(global::FenleNo.ViewModels.SystemStatusViewModel);
            _typeTable[223] = typeof(global::FenleNo.Pages.RecentFilesPage);
            _typeTable[224] = typeof(global::FenleNo.Core.Services.RecentFilesStore);
            _typeTable[225] = typeof(global::FenleNo.Pages.SecurityPage);
            _typeTable[226] = typeof(global::FenleNo.Pages.SettingsPage);
            _typeTable[227] = typeof(global::FenleNo.ViewModels.SettingsViewModel);
            _typeTable[228] = typeof(global::FenleNo.ViewModels.AudioSettingsViewModel);
            _typeTable[229] = typeof(global::FenleNo.ViewModels.SystemIntegrationViewModel);
            _typeTable[230] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationView);
            _typeTable[231] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode);
            _typeTable[232] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible);
            _typeTable[233] = typeof(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox);
            _typeTable[234] = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[235] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode);
            _typeTable[236] = typeof(global::Microsoft.UI.Xaml.Controls.StyleSelector);
            _typeTable[237] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode);
            _typeTable[238] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus);
            _typeTable[239] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled);
            _typeTable[240] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings);
            _typeTable[241] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader);
            _typeTable[242] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase);
            _typeTable[243] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem);
            _typeTable[244] = typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[245] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[246] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings);
            _typeTable[247] = typeof(global::FenleNo.Pages.ShellPage);
            _typeTable[248] = typeof(global::Microsoft.UI.Xaml.Controls.TabView);
            _typeTable[249] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode);
            _typeTable[250] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode);
            _typeTable[251] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            _typeTable[252] = typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem);
            _typeTable[253] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings);
            _typeTable[254] = typeof(global::FenleNo.Pages.SystemStatusPage);
            _typeTable[255] = typeof(global::FenleNo.Pages.TransfersPage);
            _typeTable[256] = typeof(global::FenleNo.ViewModels.TransfersViewModel);
            _typeTable[257] = typeof(global::FenleNo.Pages.WebDavPage);
            _typeTable[258] = typeof(global::FenleNo.ViewModels.WebDavViewModel);
            _typeTable[259] = typeof(global::FenleNo.Converters.BoolToVisibilityConverter);
            _typeTable[260] = typeof(global::FenleNo.Converters.InverseBoolToVisibilityConverter);
            _typeTable[261] = typeof(global::FenleNo.Converters.IntToBoolConverter);
            _typeTable[262] = typeof(global::FenleNo.Converters.NullToVisibilityConverter);
            _typeTable[263] = typeof(global::FenleNo.Converters.StringToVisibilityConverter);
            _typeTable[264] = typeof(global::FenleNo.Converters.BoolToColorConverter);
            _typeTable[265] = typeof(global::FenleNo.Converters.BoolToIconConverter);
            _typeTable[266] = typeof(global::FenleNo.Converters.BoolToMountedConverter);
            _typeTable[267] = typeof(global::FenleNo.Converters.DoubleFormatConverter);
            _typeTable[268] = typeof(global::FenleNo.Converters.CountToStringConverter);
            _typeTable[269] = typeof(global::FenleNo.Converters.BrushKeyConverter);
            _typeTable[270] = typeof(global::FenleNo.Converters.WashBrushConverter);
            _typeTable[271] = typeof(global::Windows.UI.Color);
            _typeTable[272] = typeof(byte);
            _typeTable[273] = typeof(global::Microsoft.UI.Xaml.Thickness);
            _typeTable[274] = typeof(global::Microsoft.UI.Xaml.CornerRadius);
            _typeTable[275] = typeof(global::Microsoft.UI.Xaml.Media.FontFamily);
            _typeTable[276] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[277] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);
        }

        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
        {
            var collection = (global::System.Collections.Generic.IDictionary<object, object>)instance;
            var newKey = (object)key;
            var newItem = (object)item;
            collection.Add(newKey, newItem);
        }
        private void VectorAdd_39_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::FenleNo.Core.Models.FileItem>)instance;
            var newItem = (global::FenleNo.Core.Models.FileItem)item;
            collection.Add(newItem);
        }
        private void MapAdd_47_Dictionary(object instance, object key, object item)
        {
            var collection = (global::System.Collections.Generic.IDictionary<uint, string>)instance;
            var newKey = (uint)key;
            var newItem = (string)item;
            collection.Add(newKey, newItem);
        }
        private void VectorAdd_58_List(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::FenleNo.Core.MediaClient.PathMappingRule>)instance;
            var newItem = (global::FenleNo.Core.MediaClient.PathMappingRule)item;
            collection.Add(newItem);
        }
        private void VectorAdd_87_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::System.Object>)instance;
            var newItem = (global::System.Object)item;
            collection.Add(newItem);
        }
        private void VectorAdd_210_IObservableVector(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Media.GradientStop>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Media.GradientStop)item;
            collection.Add(newItem);
        }
        private void StaticInitializer_251_TabViewItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem).TypeHandle);
        }
        private void StaticInitializer_253_TabViewItemTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_254_SystemStatusPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.SystemStatusPage).TypeHandle);
        }
        private void StaticInitializer_255_TransfersPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.TransfersPage).TypeHandle);
        }
        private void StaticInitializer_256_TransfersViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.TransfersViewModel).TypeHandle);
        }
        private void StaticInitializer_257_WebDavPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Pages.WebDavPage).TypeHandle);
        }
        private void StaticInitializer_258_WebDavViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.ViewModels.WebDavViewModel).TypeHandle);
        }
        private void StaticInitializer_259_BoolToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.BoolToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_260_InverseBoolToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.InverseBoolToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_261_IntToBoolConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.IntToBoolConverter).TypeHandle);
        }
        private void StaticInitializer_262_NullToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.NullToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_263_StringToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.StringToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_264_BoolToColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.BoolToColorConverter).TypeHandle);
        }
        private void StaticInitializer_265_BoolToIconConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.BoolToIconConverter).TypeHandle);
        }
        private void StaticInitializer_266_BoolToMountedConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.BoolToMountedConverter).TypeHandle);
        }
        private void StaticInitializer_267_DoubleFormatConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.DoubleFormatConverter).TypeHandle);
        }
        private void StaticInitializer_268_CountToStringConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.CountToStringConverter).TypeHandle);
        }
        private void StaticInitializer_269_BrushKeyConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.BrushKeyConverter).TypeHandle);
        }
        private void StaticInitializer_270_WashBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenleNo.Converters.WashBrushConverter).TypeHandle);
        }
        private void StaticInitializer_271_Color()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        }
        private void StaticInitializer_272_Byte()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(byte).TypeHandle);
        }
        private void StaticInitializer_273_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }
        private void StaticInitializer_274_CornerRadius()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.CornerRadius).TypeHandle);
        }
        private void StaticInitializer_276_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }
        private void StaticInitializer_277_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }
        private void VectorAdd_277_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            collection.Add(newItem);
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::Microsoft.UI.Xaml.Markup.XamlMember xamlMember = null;
            switch (longMemberName)
            {
            case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "UseCompactResources", "Boolean");
                xamlMember.Getter = get_0_XamlControlsResources_UseCompactResources;
                xamlMember.Setter = set_0_XamlControlsResources_UseCompactResources;
                break;
            case "FenleNo.Components.CDBadge.Text":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Text", "String");
                xamlMember.Getter = get_1_CDBadge_Text;
                xamlMember.Setter = set_1_CDBadge_Text;
                break;
            case "FenleNo.Components.CDBadge.Glyph":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Glyph", "String");
                xamlMember.Getter = get_2_CDBadge_Glyph;
                xamlMember.Setter = set_2_CDBadge_Glyph;
                break;
            case "FenleNo.Components.CDBadge.BackgroundColor":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "BackgroundColor", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.Getter = get_3_CDBadge_BackgroundColor;
                xamlMember.Setter = set_3_CDBadge_BackgroundColor;
                break;
            case "FenleNo.Components.CDBadge.ForegroundColor":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ForegroundColor", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.Getter = get_4_CDBadge_ForegroundColor;
                xamlMember.Setter = set_4_CDBadge_ForegroundColor;
                break;
            case "FenleNo.Components.CDBadge.Size":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Size", "FenleNo.Components.CDBadgeSize");
                xamlMember.Getter = get_5_CDBadge_Size;
                xamlMember.Setter = set_5_CDBadge_Size;
                break;
            case "FenleNo.Components.CDCloudTypeIcon.Provider":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Provider", "String");
                xamlMember.Getter = get_6_CDCloudTypeIcon_Provider;
                xamlMember.Setter = set_6_CDCloudTypeIcon_Provider;
                break;
            case "FenleNo.Components.CDCloudTypeIcon.LogoSize":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "LogoSize", "Double");
                xamlMember.Getter = get_7_CDCloudTypeIcon_LogoSize;
                xamlMember.Setter = set_7_CDCloudTypeIcon_LogoSize;
                break;
            case "FenleNo.Components.CDEmptyState.Glyph":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Glyph", "String");
                xamlMember.Getter = get_8_CDEmptyState_Glyph;
                xamlMember.Setter = set_8_CDEmptyState_Glyph;
                break;
            case "FenleNo.Components.CDEmptyState.Title":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Title", "String");
                xamlMember.Getter = get_9_CDEmptyState_Title;
                xamlMember.Setter = set_9_CDEmptyState_Title;
                break;
            case "FenleNo.Components.CDEmptyState.Description":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Description", "String");
                xamlMember.Getter = get_10_CDEmptyState_Description;
                xamlMember.Setter = set_10_CDEmptyState_Description;
                break;
            case "FenleNo.Components.CDEmptyState.ActionText":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ActionText", "String");
                xamlMember.Getter = get_11_CDEmptyState_ActionText;
                xamlMember.Setter = set_11_CDEmptyState_ActionText;
                break;
            case "FenleNo.Components.CDEmptyState.ActionCommand":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ActionCommand", "System.Windows.Input.ICommand");
                xamlMember.Getter = get_12_CDEmptyState_ActionCommand;
                xamlMember.Setter = set_12_CDEmptyState_ActionCommand;
                break;
            case "FenleNo.Components.CDErrorState.Message":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Message", "String");
                xamlMember.Getter = get_13_CDErrorState_Message;
                xamlMember.Setter = set_13_CDErrorState_Message;
                break;
            case "FenleNo.Components.CDErrorState.Details":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Details", "String");
                xamlMember.Getter = get_14_CDErrorState_Details;
                xamlMember.Setter = set_14_CDErrorState_Details;
                break;
            case "FenleNo.Components.CDErrorState.RetryCommand":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "RetryCommand", "System.Windows.Input.ICommand");
                xamlMember.Getter = get_15_CDErrorState_RetryCommand;
                xamlMember.Setter = set_15_CDErrorState_RetryCommand;
                break;
            case "FenleNo.Components.CDErrorState.DismissCommand":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "DismissCommand", "System.Windows.Input.ICommand");
                xamlMember.Getter = get_16_CDErrorState_DismissCommand;
                xamlMember.Setter = set_16_CDErrorState_DismissCommand;
                break;
            case "FenleNo.Components.CDFeatureTile.Glyph":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Glyph", "String");
                xamlMember.Getter = get_17_CDFeatureTile_Glyph;
                xamlMember.Setter = set_17_CDFeatureTile_Glyph;
                break;
            case "FenleNo.Components.CDFeatureTile.Title":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Title", "String");
                xamlMember.Getter = get_18_CDFeatureTile_Title;
                xamlMember.Setter = set_18_CDFeatureTile_Title;
                break;
            case "FenleNo.Components.CDFeatureTile.Subtitle":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Subtitle", "String");
                xamlMember.Getter = get_19_CDFeatureTile_Subtitle;
                xamlMember.Setter = set_19_CDFeatureTile_Subtitle;
                break;
            case "FenleNo.Components.CDFeatureTile.Accent":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Accent", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.Getter = get_20_CDFeatureTile_Accent;
                xamlMember.Setter = set_20_CDFeatureTile_Accent;
                break;
            case "FenleNo.Components.CDFeatureTile.Count":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Count", "Int32");
                xamlMember.Getter = get_21_CDFeatureTile_Count;
                xamlMember.Setter = set_21_CDFeatureTile_Count;
                break;
            case "FenleNo.Components.CDFeatureTile.Command":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Command", "System.Windows.Input.ICommand");
                xamlMember.Getter = get_22_CDFeatureTile_Command;
                xamlMember.Setter = set_22_CDFeatureTile_Command;
                break;
            case "FenleNo.Components.CDFeatureTile.CommandParameter":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CommandParameter", "Object");
                xamlMember.Getter = get_23_CDFeatureTile_CommandParameter;
                xamlMember.Setter = set_23_CDFeatureTile_CommandParameter;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsActive", "Boolean");
                xamlMember.Getter = get_24_ProgressRing_IsActive;
                xamlMember.Setter = set_24_ProgressRing_IsActive;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsIndeterminate", "Boolean");
                xamlMember.Getter = get_25_ProgressRing_IsIndeterminate;
                xamlMember.Setter = set_25_ProgressRing_IsIndeterminate;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Maximum", "Double");
                xamlMember.Getter = get_26_ProgressRing_Maximum;
                xamlMember.Setter = set_26_ProgressRing_Maximum;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Minimum", "Double");
                xamlMember.Getter = get_27_ProgressRing_Minimum;
                xamlMember.Setter = set_27_ProgressRing_Minimum;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                xamlMember.Getter = get_28_ProgressRing_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "Double");
                xamlMember.Getter = get_29_ProgressRing_Value;
                xamlMember.Setter = set_29_ProgressRing_Value;
                break;
            case "FenleNo.Components.CDHeroStorageCard.Title":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Title", "String");
                xamlMember.Getter = get_30_CDHeroStorageCard_Title;
                xamlMember.Setter = set_30_CDHeroStorageCard_Title;
                break;
            case "FenleNo.Components.CDHeroStorageCard.UsedLabel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "UsedLabel", "String");
                xamlMember.Getter = get_31_CDHeroStorageCard_UsedLabel;
                xamlMember.Setter = set_31_CDHeroStorageCard_UsedLabel;
                break;
            case "FenleNo.Components.CDHeroStorageCard.QuotaLabel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "QuotaLabel", "String");
                xamlMember.Getter = get_32_CDHeroStorageCard_QuotaLabel;
                xamlMember.Setter = set_32_CDHeroStorageCard_QuotaLabel;
                break;
            case "FenleNo.Components.CDHeroStorageCard.ExtraSubtitle":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ExtraSubtitle", "String");
                xamlMember.Getter = get_33_CDHeroStorageCard_ExtraSubtitle;
                xamlMember.Setter = set_33_CDHeroStorageCard_ExtraSubtitle;
                break;
            case "FenleNo.Components.CDHeroStorageCard.BadgeText":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "BadgeText", "String");
                xamlMember.Getter = get_34_CDHeroStorageCard_BadgeText;
                xamlMember.Setter = set_34_CDHeroStorageCard_BadgeText;
                break;
            case "FenleNo.Components.CDHeroStorageCard.BadgeIsLifetime":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "BadgeIsLifetime", "Boolean");
                xamlMember.Getter = get_35_CDHeroStorageCard_BadgeIsLifetime;
                xamlMember.Setter = set_35_CDHeroStorageCard_BadgeIsLifetime;
                break;
            case "FenleNo.Components.CDHeroStorageCard.Fraction":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Fraction", "Double");
                xamlMember.Getter = get_36_CDHeroStorageCard_Fraction;
                xamlMember.Setter = set_36_CDHeroStorageCard_Fraction;
                break;
            case "FenleNo.Components.CDHeroStorageCard.IsLoading":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsLoading", "Boolean");
                xamlMember.Getter = get_37_CDHeroStorageCard_IsLoading;
                xamlMember.Setter = set_37_CDHeroStorageCard_IsLoading;
                break;
            case "FenleNo.Components.CDListItem.Glyph":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Glyph", "String");
                xamlMember.Getter = get_38_CDListItem_Glyph;
                xamlMember.Setter = set_38_CDListItem_Glyph;
                break;
            case "FenleNo.Components.CDListItem.Title":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Title", "String");
                xamlMember.Getter = get_39_CDListItem_Title;
                xamlMember.Setter = set_39_CDListItem_Title;
                break;
            case "FenleNo.Components.CDListItem.Subtitle":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Subtitle", "String");
                xamlMember.Getter = get_40_CDListItem_Subtitle;
                xamlMember.Setter = set_40_CDListItem_Subtitle;
                break;
            case "FenleNo.Components.CDListItem.TrailingContent":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TrailingContent", "Object");
                xamlMember.Getter = get_41_CDListItem_TrailingContent;
                xamlMember.Setter = set_41_CDListItem_TrailingContent;
                break;
            case "FenleNo.Components.CDListItem.Dense":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Dense", "Boolean");
                xamlMember.Getter = get_42_CDListItem_Dense;
                xamlMember.Setter = set_42_CDListItem_Dense;
                break;
            case "FenleNo.Components.CDListItem.ShowDivider":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowDivider", "Boolean");
                xamlMember.Getter = get_43_CDListItem_ShowDivider;
                xamlMember.Setter = set_43_CDListItem_ShowDivider;
                break;
            case "FenleNo.Components.CDListItem.ShowChevron":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowChevron", "Boolean");
                xamlMember.Getter = get_44_CDListItem_ShowChevron;
                xamlMember.Setter = set_44_CDListItem_ShowChevron;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsIndeterminate", "Boolean");
                xamlMember.Getter = get_45_ProgressBar_IsIndeterminate;
                xamlMember.Setter = set_45_ProgressBar_IsIndeterminate;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowError", "Boolean");
                xamlMember.Getter = get_46_ProgressBar_ShowError;
                xamlMember.Setter = set_46_ProgressBar_ShowError;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowPaused", "Boolean");
                xamlMember.Getter = get_47_ProgressBar_ShowPaused;
                xamlMember.Setter = set_47_ProgressBar_ShowPaused;
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                xamlMember.Getter = get_48_ProgressBar_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Components.CDLoadingState.Message":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Message", "String");
                xamlMember.Getter = get_49_CDLoadingState_Message;
                xamlMember.Setter = set_49_CDLoadingState_Message;
                break;
            case "FenleNo.Components.CDLoadingState.ShowProgress":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowProgress", "Boolean");
                xamlMember.Getter = get_50_CDLoadingState_ShowProgress;
                xamlMember.Setter = set_50_CDLoadingState_ShowProgress;
                break;
            case "FenleNo.Components.CDLoadingState.Progress":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Progress", "Double");
                xamlMember.Getter = get_51_CDLoadingState_Progress;
                xamlMember.Setter = set_51_CDLoadingState_Progress;
                break;
            case "FenleNo.Components.CDProviderLogo.Provider":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Provider", "String");
                xamlMember.Getter = get_52_CDProviderLogo_Provider;
                xamlMember.Setter = set_52_CDProviderLogo_Provider;
                break;
            case "FenleNo.Components.CDProviderLogo.LogoSize":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "LogoSize", "Double");
                xamlMember.Getter = get_53_CDProviderLogo_LogoSize;
                xamlMember.Setter = set_53_CDProviderLogo_LogoSize;
                break;
            case "FenleNo.Components.CDQuotaBar.Fraction":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Fraction", "Double");
                xamlMember.Getter = get_54_CDQuotaBar_Fraction;
                xamlMember.Setter = set_54_CDQuotaBar_Fraction;
                break;
            case "FenleNo.Components.CDQuotaBar.BarHeight":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "BarHeight", "Double");
                xamlMember.Getter = get_55_CDQuotaBar_BarHeight;
                xamlMember.Setter = set_55_CDQuotaBar_BarHeight;
                break;
            case "FenleNo.Components.CDStatCard.Glyph":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Glyph", "String");
                xamlMember.Getter = get_56_CDStatCard_Glyph;
                xamlMember.Setter = set_56_CDStatCard_Glyph;
                break;
            case "FenleNo.Components.CDStatCard.Label":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Label", "String");
                xamlMember.Getter = get_57_CDStatCard_Label;
                xamlMember.Setter = set_57_CDStatCard_Label;
                break;
            case "FenleNo.Components.CDStatCard.Value":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "String");
                xamlMember.Getter = get_58_CDStatCard_Value;
                xamlMember.Setter = set_58_CDStatCard_Value;
                break;
            case "FenleNo.Components.CDStatCard.Suffix":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Suffix", "String");
                xamlMember.Getter = get_59_CDStatCard_Suffix;
                xamlMember.Setter = set_59_CDStatCard_Suffix;
                break;
            case "FenleNo.Components.CDStatCard.Sub":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Sub", "String");
                xamlMember.Getter = get_60_CDStatCard_Sub;
                xamlMember.Setter = set_60_CDStatCard_Sub;
                break;
            case "FenleNo.Components.CDStatCard.Accent":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Accent", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.Getter = get_61_CDStatCard_Accent;
                xamlMember.Setter = set_61_CDStatCard_Accent;
                break;
            case "FenleNo.Components.CDStatCard.Fraction":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Fraction", "System.Nullable`1<Double>");
                xamlMember.Getter = get_62_CDStatCard_Fraction;
                xamlMember.Setter = set_62_CDStatCard_Fraction;
                break;
            case "FenleNo.Components.CloudStorageCard.Cloud":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Cloud", "FenleNo.Core.Models.CloudApi");
                xamlMember.Getter = get_63_CloudStorageCard_Cloud;
                xamlMember.Setter = set_63_CloudStorageCard_Cloud;
                break;
            case "FenleNo.Components.CloudStorageCard.Membership":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Membership", "FenleNo.Core.Models.CloudMembership");
                xamlMember.Getter = get_64_CloudStorageCard_Membership;
                xamlMember.Setter = set_64_CloudStorageCard_Membership;
                break;
            case "FenleNo.Components.SettingsValueRow.Label":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Label", "String");
                xamlMember.Getter = get_65_SettingsValueRow_Label;
                xamlMember.Setter = set_65_SettingsValueRow_Label;
                break;
            case "FenleNo.Components.SettingsValueRow.Value":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "String");
                xamlMember.Getter = get_66_SettingsValueRow_Value;
                xamlMember.Setter = set_66_SettingsValueRow_Value;
                break;
            case "FenleNo.Components.FileInspectorPane.Selection":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Selection", "System.Collections.Generic.IList`1<FenleNo.Core.Models.FileItem>");
                xamlMember.Getter = get_67_FileInspectorPane_Selection;
                xamlMember.Setter = set_67_FileInspectorPane_Selection;
                break;
            case "FenleNo.Core.Models.FileItem.Id":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Id", "String");
                xamlMember.Getter = get_68_FileItem_Id;
                xamlMember.Setter = set_68_FileItem_Id;
                break;
            case "FenleNo.Core.Models.FileItem.Name":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Name", "String");
                xamlMember.Getter = get_69_FileItem_Name;
                xamlMember.Setter = set_69_FileItem_Name;
                break;
            case "FenleNo.Core.Models.FileItem.Path":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Path", "String");
                xamlMember.Getter = get_70_FileItem_Path;
                xamlMember.Setter = set_70_FileItem_Path;
                break;
            case "FenleNo.Core.Models.FileItem.Size":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Size", "Int64");
                xamlMember.Getter = get_71_FileItem_Size;
                xamlMember.Setter = set_71_FileItem_Size;
                break;
            case "FenleNo.Core.Models.FileItem.IsDirectory":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsDirectory", "Boolean");
                xamlMember.Getter = get_72_FileItem_IsDirectory;
                xamlMember.Setter = set_72_FileItem_IsDirectory;
                break;
            case "FenleNo.Core.Models.FileItem.IsRoot":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsRoot", "Boolean");
                xamlMember.Getter = get_73_FileItem_IsRoot;
                xamlMember.Setter = set_73_FileItem_IsRoot;
                break;
            case "FenleNo.Core.Models.FileItem.IsCloudRoot":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsCloudRoot", "Boolean");
                xamlMember.Getter = get_74_FileItem_IsCloudRoot;
                xamlMember.Setter = set_74_FileItem_IsCloudRoot;
                break;
            case "FenleNo.Core.Models.FileItem.IsCloudDirectory":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsCloudDirectory", "Boolean");
                xamlMember.Getter = get_75_FileItem_IsCloudDirectory;
                xamlMember.Setter = set_75_FileItem_IsCloudDirectory;
                break;
            case "FenleNo.Core.Models.FileItem.IsLocal":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsLocal", "Boolean");
                xamlMember.Getter = get_76_FileItem_IsLocal;
                xamlMember.Setter = set_76_FileItem_IsLocal;
                break;
            case "FenleNo.Core.Models.FileItem.LocalPath":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "LocalPath", "String");
                xamlMember.Getter = get_77_FileItem_LocalPath;
                xamlMember.Setter = set_77_FileItem_LocalPath;
                break;
            case "FenleNo.Core.Models.FileItem.HasLocalPath":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HasLocalPath", "Boolean");
                xamlMember.Getter = get_78_FileItem_HasLocalPath;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Core.Models.FileItem.CanSearch":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanSearch", "Boolean");
                xamlMember.Getter = get_79_FileItem_CanSearch;
                xamlMember.Setter = set_79_FileItem_CanSearch;
                break;
            case "FenleNo.Core.Models.FileItem.CanContentSearch":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanContentSearch", "Boolean");
                xamlMember.Getter = get_80_FileItem_CanContentSearch;
                xamlMember.Setter = set_80_FileItem_CanContentSearch;
                break;
            case "FenleNo.Core.Models.FileItem.CanOfflineDownload":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanOfflineDownload", "Boolean");
                xamlMember.Getter = get_81_FileItem_CanOfflineDownload;
                xamlMember.Setter = set_81_FileItem_CanOfflineDownload;
                break;
            case "FenleNo.Core.Models.FileItem.CanAddShareLink":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanAddShareLink", "Boolean");
                xamlMember.Getter = get_82_FileItem_CanAddShareLink;
                xamlMember.Setter = set_82_FileItem_CanAddShareLink;
                break;
            case "FenleNo.Core.Models.FileItem.SupportOfflineDownloadManagement":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SupportOfflineDownloadManagement", "Boolean");
                xamlMember.Getter = get_83_FileItem_SupportOfflineDownloadManagement;
                xamlMember.Setter = set_83_FileItem_SupportOfflineDownloadManagement;
                break;
            case "FenleNo.Core.Models.FileItem.CanDeletePermanently":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanDeletePermanently", "Boolean");
                xamlMember.Getter = get_84_FileItem_CanDeletePermanently;
                xamlMember.Setter = set_84_FileItem_CanDeletePermanently;
                break;
            case "FenleNo.Core.Models.FileItem.CanCreateEncryptedFolder":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanCreateEncryptedFolder", "Boolean");
                xamlMember.Getter = get_85_FileItem_CanCreateEncryptedFolder;
                xamlMember.Setter = set_85_FileItem_CanCreateEncryptedFolder;
                break;
            case "FenleNo.Core.Models.FileItem.CanLock":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanLock", "Boolean");
                xamlMember.Getter = get_86_FileItem_CanLock;
                xamlMember.Setter = set_86_FileItem_CanLock;
                break;
            case "FenleNo.Core.Models.FileItem.ReadOnly":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ReadOnly", "Boolean");
                xamlMember.Getter = get_87_FileItem_ReadOnly;
                xamlMember.Setter = set_87_FileItem_ReadOnly;
                break;
            case "FenleNo.Core.Models.FileItem.IsArchiveFolder":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsArchiveFolder", "Boolean");
                xamlMember.Getter = get_88_FileItem_IsArchiveFolder;
                xamlMember.Setter = set_88_FileItem_IsArchiveFolder;
                break;
            case "FenleNo.Core.Models.FileItem.ArchiveFormat":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ArchiveFormat", "String");
                xamlMember.Getter = get_89_FileItem_ArchiveFormat;
                xamlMember.Setter = set_89_FileItem_ArchiveFormat;
                break;
            case "FenleNo.Core.Models.FileItem.ArchiveState":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ArchiveState", "System.Nullable`1<Int32>");
                xamlMember.Getter = get_90_FileItem_ArchiveState;
                xamlMember.Setter = set_90_FileItem_ArchiveState;
                break;
            case "FenleNo.Core.Models.FileItem.IsInArchiveFolder":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsInArchiveFolder", "Boolean");
                xamlMember.Getter = get_91_FileItem_IsInArchiveFolder;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Core.Models.FileItem.ArchiveBadgeText":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ArchiveBadgeText", "String");
                xamlMember.Getter = get_92_FileItem_ArchiveBadgeText;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Core.Models.FileItem.ArchiveHasProblem":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ArchiveHasProblem", "Boolean");
                xamlMember.Getter = get_93_FileItem_ArchiveHasProblem;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Core.Models.FileItem.HasArchiveBadge":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HasArchiveBadge", "Boolean");
                xamlMember.Getter = get_94_FileItem_HasArchiveBadge;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Media.RadialGradientBrush.InterpolationSpace":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "InterpolationSpace", "Microsoft.UI.Composition.CompositionColorSpace");
                xamlMember.Getter = get_338_RadialGradientBrush_InterpolationSpace;
                xamlMember.Setter = set_338_RadialGradientBrush_InterpolationSpace;
                break;
            case "Microsoft.UI.Xaml.Media.RadialGradientBrush.MappingMode":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MappingMode", "Microsoft.UI.Xaml.Media.BrushMappingMode");
                xamlMember.Getter = get_339_RadialGradientBrush_MappingMode;
                xamlMember.Setter = set_339_RadialGradientBrush_MappingMode;
                break;
            case "Microsoft.UI.Xaml.Media.RadialGradientBrush.SpreadMethod":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SpreadMethod", "Microsoft.UI.Xaml.Media.GradientSpreadMethod");
                xamlMember.Getter = get_340_RadialGradientBrush_SpreadMethod;
                xamlMember.Setter = set_340_RadialGradientBrush_SpreadMethod;
                break;
            case "FenleNo.Pages.MediaSearchPage.Server":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Server", "FenleNo.Core.MediaClient.MediaServer");
                xamlMember.Getter = get_341_MediaSearchPage_Server;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.MediaServersPage.Server":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Server", "FenleNo.Core.MediaClient.MediaServer");
                xamlMember.Getter = get_342_MediaServersPage_Server;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.MountsPage.ViewModel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "FenleNo.ViewModels.MountsViewModel");
                xamlMember.Getter = get_343_MountsPage_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.PerformancePage.ViewModel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "FenleNo.ViewModels.SystemStatusViewModel");
                xamlMember.Getter = get_344_PerformancePage_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.RecentFilesPage.Store":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Store", "FenleNo.Core.Services.RecentFilesStore");
                xamlMember.Getter = get_345_RecentFilesPage_Store;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.SettingsPage.ViewModel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "FenleNo.ViewModels.SettingsViewModel");
                xamlMember.Getter = get_346_SettingsPage_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.SettingsPage.Audio":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Audio", "FenleNo.ViewModels.AudioSettingsViewModel");
                xamlMember.Getter = get_347_SettingsPage_Audio;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.SettingsPage.Integration":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Integration", "FenleNo.ViewModels.SystemIntegrationViewModel");
                xamlMember.Getter = get_348_SettingsPage_Integration;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneDisplayMode":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneDisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode");
                xamlMember.Getter = get_349_NavigationView_PaneDisplayMode;
                xamlMember.Setter = set_349_NavigationView_PaneDisplayMode;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisible":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsBackButtonVisible", "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible");
                xamlMember.Getter = get_350_NavigationView_IsBackButtonVisible;
                xamlMember.Setter = set_350_NavigationView_IsBackButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsSettingsVisible":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsSettingsVisible", "Boolean");
                xamlMember.Getter = get_351_NavigationView_IsSettingsVisible;
                xamlMember.Setter = set_351_NavigationView_IsSettingsVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.OpenPaneLength":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "OpenPaneLength", "Double");
                xamlMember.Getter = get_352_NavigationView_OpenPaneLength;
                xamlMember.Setter = set_352_NavigationView_OpenPaneLength;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItems":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                xamlMember.Getter = get_353_NavigationView_MenuItems;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AlwaysShowHeader", "Boolean");
                xamlMember.Getter = get_354_NavigationView_AlwaysShowHeader;
                xamlMember.Setter = set_354_NavigationView_AlwaysShowHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.AutoSuggestBox":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AutoSuggestBox", "Microsoft.UI.Xaml.Controls.AutoSuggestBox");
                xamlMember.Getter = get_355_NavigationView_AutoSuggestBox;
                xamlMember.Setter = set_355_NavigationView_AutoSuggestBox;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.CompactModeThresholdWidth":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CompactModeThresholdWidth", "Double");
                xamlMember.Getter = get_356_NavigationView_CompactModeThresholdWidth;
                xamlMember.Setter = set_356_NavigationView_CompactModeThresholdWidth;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.CompactPaneLength":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CompactPaneLength", "Double");
                xamlMember.Getter = get_357_NavigationView_CompactPaneLength;
                xamlMember.Setter = set_357_NavigationView_CompactPaneLength;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.ContentOverlay":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ContentOverlay", "Microsoft.UI.Xaml.UIElement");
                xamlMember.Getter = get_358_NavigationView_ContentOverlay;
                xamlMember.Setter = set_358_NavigationView_ContentOverlay;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.DisplayMode":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "DisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
                xamlMember.Getter = get_359_NavigationView_DisplayMode;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.ExpandedModeThresholdWidth":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ExpandedModeThresholdWidth", "Double");
                xamlMember.Getter = get_360_NavigationView_ExpandedModeThresholdWidth;
                xamlMember.Setter = set_360_NavigationView_ExpandedModeThresholdWidth;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItems":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "FooterMenuItems", "System.Collections.Generic.IList`1<Object>");
                xamlMember.Getter = get_361_NavigationView_FooterMenuItems;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItemsSource":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "FooterMenuItemsSource", "Object");
                xamlMember.Getter = get_362_NavigationView_FooterMenuItemsSource;
                xamlMember.Setter = set_362_NavigationView_FooterMenuItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.Header":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "Object");
                xamlMember.Getter = get_363_NavigationView_Header;
                xamlMember.Setter = set_363_NavigationView_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.HeaderTemplate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_364_NavigationView_HeaderTemplate;
                xamlMember.Setter = set_364_NavigationView_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackEnabled":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsBackEnabled", "Boolean");
                xamlMember.Getter = get_365_NavigationView_IsBackEnabled;
                xamlMember.Setter = set_365_NavigationView_IsBackEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneOpen":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsPaneOpen", "Boolean");
                xamlMember.Getter = get_366_NavigationView_IsPaneOpen;
                xamlMember.Setter = set_366_NavigationView_IsPaneOpen;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisible":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsPaneToggleButtonVisible", "Boolean");
                xamlMember.Getter = get_367_NavigationView_IsPaneToggleButtonVisible;
                xamlMember.Setter = set_367_NavigationView_IsPaneToggleButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsPaneVisible", "Boolean");
                xamlMember.Getter = get_368_NavigationView_IsPaneVisible;
                xamlMember.Setter = set_368_NavigationView_IsPaneVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.IsTitleBarAutoPaddingEnabled":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsTitleBarAutoPaddingEnabled", "Boolean");
                xamlMember.Getter = get_369_NavigationView_IsTitleBarAutoPaddingEnabled;
                xamlMember.Setter = set_369_NavigationView_IsTitleBarAutoPaddingEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyle":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemContainerStyle", "Microsoft.UI.Xaml.Style");
                xamlMember.Getter = get_370_NavigationView_MenuItemContainerStyle;
                xamlMember.Setter = set_370_NavigationView_MenuItemContainerStyle;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyleSelector":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
                xamlMember.Getter = get_371_NavigationView_MenuItemContainerStyleSelector;
                xamlMember.Setter = set_371_NavigationView_MenuItemContainerStyleSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_372_NavigationView_MenuItemTemplate;
                xamlMember.Setter = set_372_NavigationView_MenuItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplateSelector":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                xamlMember.Getter = get_373_NavigationView_MenuItemTemplateSelector;
                xamlMember.Setter = set_373_NavigationView_MenuItemTemplateSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemsSource", "Object");
                xamlMember.Getter = get_374_NavigationView_MenuItemsSource;
                xamlMember.Setter = set_374_NavigationView_MenuItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.OverflowLabelMode":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "OverflowLabelMode", "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode");
                xamlMember.Getter = get_375_NavigationView_OverflowLabelMode;
                xamlMember.Setter = set_375_NavigationView_OverflowLabelMode;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneCustomContent":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneCustomContent", "Microsoft.UI.Xaml.UIElement");
                xamlMember.Getter = get_376_NavigationView_PaneCustomContent;
                xamlMember.Setter = set_376_NavigationView_PaneCustomContent;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneFooter":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneFooter", "Microsoft.UI.Xaml.UIElement");
                xamlMember.Getter = get_377_NavigationView_PaneFooter;
                xamlMember.Setter = set_377_NavigationView_PaneFooter;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneHeader":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneHeader", "Microsoft.UI.Xaml.UIElement");
                xamlMember.Getter = get_378_NavigationView_PaneHeader;
                xamlMember.Setter = set_378_NavigationView_PaneHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneTitle", "String");
                xamlMember.Getter = get_379_NavigationView_PaneTitle;
                xamlMember.Setter = set_379_NavigationView_PaneTitle;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneToggleButtonStyle", "Microsoft.UI.Xaml.Style");
                xamlMember.Getter = get_380_NavigationView_PaneToggleButtonStyle;
                xamlMember.Setter = set_380_NavigationView_PaneToggleButtonStyle;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.SelectedItem":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectedItem", "Object");
                xamlMember.Getter = get_381_NavigationView_SelectedItem;
                xamlMember.Setter = set_381_NavigationView_SelectedItem;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.SelectionFollowsFocus":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectionFollowsFocus", "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus");
                xamlMember.Getter = get_382_NavigationView_SelectionFollowsFocus;
                xamlMember.Setter = set_382_NavigationView_SelectionFollowsFocus;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.SettingsItem":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SettingsItem", "Object");
                xamlMember.Getter = get_383_NavigationView_SettingsItem;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.ShoulderNavigationEnabled":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShoulderNavigationEnabled", "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled");
                xamlMember.Getter = get_384_NavigationView_ShoulderNavigationEnabled;
                xamlMember.Setter = set_384_NavigationView_ShoulderNavigationEnabled;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationView.TemplateSettings":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
                xamlMember.Getter = get_385_NavigationView_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase.IsSelected":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsSelected", "Boolean");
                xamlMember.Getter = get_386_NavigationViewItemBase_IsSelected;
                xamlMember.Setter = set_386_NavigationViewItemBase_IsSelected;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.Icon":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Icon", "Microsoft.UI.Xaml.Controls.IconElement");
                xamlMember.Getter = get_387_NavigationViewItem_Icon;
                xamlMember.Setter = set_387_NavigationViewItem_Icon;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.InfoBadge":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "InfoBadge", "Microsoft.UI.Xaml.Controls.InfoBadge");
                xamlMember.Getter = get_388_NavigationViewItem_InfoBadge;
                xamlMember.Setter = set_388_NavigationViewItem_InfoBadge;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.CompactPaneLength":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CompactPaneLength", "Double");
                xamlMember.Getter = get_389_NavigationViewItem_CompactPaneLength;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.HasUnrealizedChildren":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HasUnrealizedChildren", "Boolean");
                xamlMember.Getter = get_390_NavigationViewItem_HasUnrealizedChildren;
                xamlMember.Setter = set_390_NavigationViewItem_HasUnrealizedChildren;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsChildSelected":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsChildSelected", "Boolean");
                xamlMember.Getter = get_391_NavigationViewItem_IsChildSelected;
                xamlMember.Setter = set_391_NavigationViewItem_IsChildSelected;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsExpanded":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsExpanded", "Boolean");
                xamlMember.Getter = get_392_NavigationViewItem_IsExpanded;
                xamlMember.Setter = set_392_NavigationViewItem_IsExpanded;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItems":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                xamlMember.Getter = get_393_NavigationViewItem_MenuItems;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItemsSource":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemsSource", "Object");
                xamlMember.Getter = get_394_NavigationViewItem_MenuItemsSource;
                xamlMember.Setter = set_394_NavigationViewItem_MenuItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.NavigationViewItem.SelectsOnInvoked":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectsOnInvoked", "Boolean");
                xamlMember.Getter = get_395_NavigationViewItem_SelectsOnInvoked;
                xamlMember.Setter = set_395_NavigationViewItem_SelectsOnInvoked;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBadge.IconSource":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                xamlMember.Getter = get_396_InfoBadge_IconSource;
                xamlMember.Setter = set_396_InfoBadge_IconSource;
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBadge.TemplateSettings":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings");
                xamlMember.Getter = get_397_InfoBadge_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.InfoBadge.Value":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "Int32");
                xamlMember.Getter = get_398_InfoBadge_Value;
                xamlMember.Setter = set_398_InfoBadge_Value;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItems":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabItems", "System.Collections.Generic.IList`1<Object>");
                xamlMember.Getter = get_399_TabView_TabItems;
                xamlMember.SetIsReadOnly();
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.SelectedIndex":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectedIndex", "Int32");
                xamlMember.Getter = get_400_TabView_SelectedIndex;
                xamlMember.Setter = set_400_TabView_SelectedIndex;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabWidthMode":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabWidthMode", "Microsoft.UI.Xaml.Controls.TabViewWidthMode");
                xamlMember.Getter = get_401_TabView_TabWidthMode;
                xamlMember.Setter = set_401_TabView_TabWidthMode;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.IsAddTabButtonVisible":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsAddTabButtonVisible", "Boolean");
                xamlMember.Getter = get_402_TabView_IsAddTabButtonVisible;
                xamlMember.Setter = set_402_TabView_IsAddTabButtonVisible;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommand":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AddTabButtonCommand", "System.Windows.Input.ICommand");
                xamlMember.Getter = get_403_TabView_AddTabButtonCommand;
                xamlMember.Setter = set_403_TabView_AddTabButtonCommand;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommandParameter":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AddTabButtonCommandParameter", "Object");
                xamlMember.Getter = get_404_TabView_AddTabButtonCommandParameter;
                xamlMember.Setter = set_404_TabView_AddTabButtonCommandParameter;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.AllowDropTabs":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AllowDropTabs", "Boolean");
                xamlMember.Getter = get_405_TabView_AllowDropTabs;
                xamlMember.Setter = set_405_TabView_AllowDropTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanDragTabs":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanDragTabs", "Boolean");
                xamlMember.Getter = get_406_TabView_CanDragTabs;
                xamlMember.Setter = set_406_TabView_CanDragTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanReorderTabs":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanReorderTabs", "Boolean");
                xamlMember.Getter = get_407_TabView_CanReorderTabs;
                xamlMember.Setter = set_407_TabView_CanReorderTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CanTearOutTabs":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanTearOutTabs", "Boolean");
                xamlMember.Getter = get_408_TabView_CanTearOutTabs;
                xamlMember.Setter = set_408_TabView_CanTearOutTabs;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.CloseButtonOverlayMode":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CloseButtonOverlayMode", "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode");
                xamlMember.Getter = get_409_TabView_CloseButtonOverlayMode;
                xamlMember.Setter = set_409_TabView_CloseButtonOverlayMode;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.SelectedItem":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectedItem", "Object");
                xamlMember.Getter = get_410_TabView_SelectedItem;
                xamlMember.Setter = set_410_TabView_SelectedItem;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_411_TabView_TabItemTemplate;
                xamlMember.Setter = set_411_TabView_TabItemTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplateSelector":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                xamlMember.Getter = get_412_TabView_TabItemTemplateSelector;
                xamlMember.Setter = set_412_TabView_TabItemTemplateSelector;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabItemsSource":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabItemsSource", "Object");
                xamlMember.Getter = get_413_TabView_TabItemsSource;
                xamlMember.Setter = set_413_TabView_TabItemsSource;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooter":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabStripFooter", "Object");
                xamlMember.Getter = get_414_TabView_TabStripFooter;
                xamlMember.Setter = set_414_TabView_TabStripFooter;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooterTemplate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabStripFooterTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_415_TabView_TabStripFooterTemplate;
                xamlMember.Setter = set_415_TabView_TabStripFooterTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeader":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabStripHeader", "Object");
                xamlMember.Getter = get_416_TabView_TabStripHeader;
                xamlMember.Setter = set_416_TabView_TabStripHeader;
                break;
            case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeaderTemplate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabStripHeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_417_TabView_TabStripHeaderTemplate;
                xamlMember.Setter = set_417_TabView_TabStripHeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.Header":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "Object");
                xamlMember.Getter = get_418_TabViewItem_Header;
                xamlMember.Setter = set_418_TabViewItem_Header;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.IconSource":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                xamlMember.Getter = get_419_TabViewItem_IconSource;
                xamlMember.Setter = set_419_TabViewItem_IconSource;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.HeaderTemplate":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_420_TabViewItem_HeaderTemplate;
                xamlMember.Setter = set_420_TabViewItem_HeaderTemplate;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.IsClosable":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsClosable", "Boolean");
                xamlMember.Getter = get_421_TabViewItem_IsClosable;
                xamlMember.Setter = set_421_TabViewItem_IsClosable;
                break;
            case "Microsoft.UI.Xaml.Controls.TabViewItem.TabViewTemplateSettings":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TabViewTemplateSettings", "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings");
                xamlMember.Getter = get_422_TabViewItem_TabViewTemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.SystemStatusPage.ViewModel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "FenleNo.ViewModels.SystemStatusViewModel");
                xamlMember.Getter = get_423_SystemStatusPage_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.TransfersPage.ViewModel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "FenleNo.ViewModels.TransfersViewModel");
                xamlMember.Getter = get_424_TransfersPage_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.TransfersPage.DownloadSpeedLabel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "DownloadSpeedLabel", "String");
                xamlMember.Getter = get_425_TransfersPage_DownloadSpeedLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.TransfersPage.UploadSpeedLabel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "UploadSpeedLabel", "String");
                xamlMember.Getter = get_426_TransfersPage_UploadSpeedLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.TransfersPage.ClearFiltersLabel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ClearFiltersLabel", "String");
                xamlMember.Getter = get_427_TransfersPage_ClearFiltersLabel;
                xamlMember.SetIsReadOnly();
                break;
            case "FenleNo.Pages.WebDavPage.ViewModel":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "FenleNo.ViewModels.WebDavViewModel");
                xamlMember.Getter = get_428_WebDavPage_ViewModel;
                xamlMember.SetIsReadOnly();
                break;
            case "Windows.UI.Color.A":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "A", "UInt8");
                xamlMember.Getter = get_429_Color_A;
                xamlMember.Setter = set_429_Color_A;
                break;
            case "Windows.UI.Color.R":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "R", "UInt8");
                xamlMember.Getter = get_430_Color_R;
                xamlMember.Setter = set_430_Color_R;
                break;
            case "Windows.UI.Color.G":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "G", "UInt8");
                xamlMember.Getter = get_431_Color_G;
                xamlMember.Setter = set_431_Color_G;
                break;
            case "Windows.UI.Color.B":
                xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "B", "UInt8");
                xamlMember.Getter = get_432_Color_B;
                xamlMember.Setter = set_432_Color_B;
                break;
            }
            return xamlMember;
        }
    }
}

#pragma warning restore 1591