#pragma warning disable 1591
#nullable disable
namespace FenleNo.FenleNo_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2607")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        private Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType type = null;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {
            case 0:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    xamlType.Activator = Activate_0_XamlControlsResources;
                    xamlType.StaticInitializer = StaticInitializer_0_XamlControlsResources;
                    xamlType.DictionaryAdd = MapAdd_0_XamlControlsResources;
                    xamlType.AddMemberName("UseCompactResources");
                    type = xamlType;
                }
                break;
            case 1:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 2:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 3:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 4:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_4_LocProxy;
                    xamlType.StaticInitializer = StaticInitializer_4_LocProxy;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 5:
                {   // FenleNo.Components.CDBadge
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_5_CDBadge;
                    xamlType.StaticInitializer = StaticInitializer_5_CDBadge;
                    xamlType.AddMemberName("Text");
                    xamlType.AddMemberName("Glyph");
                    xamlType.AddMemberName("BackgroundColor");
                    xamlType.AddMemberName("ForegroundColor");
                    xamlType.AddMemberName("Size");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 6:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 7:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 8:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 9:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_9_CDBadgeSize;
                    xamlType.AddEnumValue("Small", global::FenleNo.Components.CDBadgeSize.Small);
                    xamlType.AddEnumValue("Large", global::FenleNo.Components.CDBadgeSize.Large);
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 10:
                {   // System.Enum
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_10_Enum;
                    type = xamlType;
                }
                break;
            case 11:
                {   // System.ValueType
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_11_ValueType;
                    type = xamlType;
                }
                break;
            case 12:
                {   // FenleNo.Components.CDCloudTypeIcon
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_12_CDCloudTypeIcon;
                    xamlType.StaticInitializer = StaticInitializer_12_CDCloudTypeIcon;
                    xamlType.AddMemberName("Provider");
                    xamlType.AddMemberName("LogoSize");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 13:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 14:
                {   // FenleNo.Components.CDEmptyState
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_14_CDEmptyState;
                    xamlType.StaticInitializer = StaticInitializer_14_CDEmptyState;
                    xamlType.AddMemberName("Glyph");
                    xamlType.AddMemberName("Title");
                    xamlType.AddMemberName("Description");
                    xamlType.AddMemberName("ActionText");
                    xamlType.AddMemberName("ActionCommand");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 15:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    xamlType.StaticInitializer = StaticInitializer_15_ICommand;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 16:
                {   // FenleNo.Components.CDErrorState
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_16_CDErrorState;
                    xamlType.StaticInitializer = StaticInitializer_16_CDErrorState;
                    xamlType.AddMemberName("Message");
                    xamlType.AddMemberName("Details");
                    xamlType.AddMemberName("RetryCommand");
                    xamlType.AddMemberName("DismissCommand");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 17:
                {   // FenleNo.Components.CDFeatureTile
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_17_CDFeatureTile;
                    xamlType.StaticInitializer = StaticInitializer_17_CDFeatureTile;
                    xamlType.AddMemberName("Glyph");
                    xamlType.AddMemberName("Title");
                    xamlType.AddMemberName("Subtitle");
                    xamlType.AddMemberName("Accent");
                    xamlType.AddMemberName("Count");
                    xamlType.AddMemberName("Command");
                    xamlType.AddMemberName("CommandParameter");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 18:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 19:
                {   // Microsoft.UI.Xaml.Controls.ProgressRing
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlType.Activator = Activate_19_ProgressRing;
                    xamlType.StaticInitializer = StaticInitializer_19_ProgressRing;
                    xamlType.AddMemberName("IsActive");
                    xamlType.AddMemberName("IsIndeterminate");
                    xamlType.AddMemberName("Maximum");
                    xamlType.AddMemberName("Minimum");
                    xamlType.AddMemberName("TemplateSettings");
                    xamlType.AddMemberName("Value");
                    type = xamlType;
                }
                break;
            case 20:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 21:
                {   // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_21_ProgressRingTemplateSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 22:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 23:
                {   // FenleNo.Components.CDHeroStorageCard
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_23_CDHeroStorageCard;
                    xamlType.StaticInitializer = StaticInitializer_23_CDHeroStorageCard;
                    xamlType.AddMemberName("Title");
                    xamlType.AddMemberName("UsedLabel");
                    xamlType.AddMemberName("QuotaLabel");
                    xamlType.AddMemberName("ExtraSubtitle");
                    xamlType.AddMemberName("BadgeText");
                    xamlType.AddMemberName("BadgeIsLifetime");
                    xamlType.AddMemberName("Fraction");
                    xamlType.AddMemberName("IsLoading");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 24:
                {   // FenleNo.Components.CDListItem
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_24_CDListItem;
                    xamlType.StaticInitializer = StaticInitializer_24_CDListItem;
                    xamlType.AddMemberName("Glyph");
                    xamlType.AddMemberName("Title");
                    xamlType.AddMemberName("Subtitle");
                    xamlType.AddMemberName("TrailingContent");
                    xamlType.AddMemberName("Dense");
                    xamlType.AddMemberName("ShowDivider");
                    xamlType.AddMemberName("ShowChevron");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 25:
                {   // Microsoft.UI.Xaml.Controls.ProgressBar
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                    xamlType.Activator = Activate_25_ProgressBar;
                    xamlType.StaticInitializer = StaticInitializer_25_ProgressBar;
                    xamlType.AddMemberName("IsIndeterminate");
                    xamlType.AddMemberName("ShowError");
                    xamlType.AddMemberName("ShowPaused");
                    xamlType.AddMemberName("TemplateSettings");
                    type = xamlType;
                }
                break;
            case 26:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 27:
                {   // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_27_ProgressBarTemplateSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 28:
                {   // FenleNo.Components.CDLoadingState
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_28_CDLoadingState;
                    xamlType.StaticInitializer = StaticInitializer_28_CDLoadingState;
                    xamlType.AddMemberName("Message");
                    xamlType.AddMemberName("ShowProgress");
                    xamlType.AddMemberName("Progress");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 29:
                {   // FenleNo.Components.CDProviderLogo
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_29_CDProviderLogo;
                    xamlType.StaticInitializer = StaticInitializer_29_CDProviderLogo;
                    xamlType.AddMemberName("Provider");
                    xamlType.AddMemberName("LogoSize");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 30:
                {   // FenleNo.Components.CDQuotaBar
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_30_CDQuotaBar;
                    xamlType.StaticInitializer = StaticInitializer_30_CDQuotaBar;
                    xamlType.AddMemberName("Fraction");
                    xamlType.AddMemberName("BarHeight");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 31:
                {   // FenleNo.Components.CDStatCard
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_31_CDStatCard;
                    xamlType.StaticInitializer = StaticInitializer_31_CDStatCard;
                    xamlType.AddMemberName("Glyph");
                    xamlType.AddMemberName("Label");
                    xamlType.AddMemberName("Value");
                    xamlType.AddMemberName("Suffix");
                    xamlType.AddMemberName("Sub");
                    xamlType.AddMemberName("Accent");
                    xamlType.AddMemberName("Fraction");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 32:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.SetBoxedType(GetXamlTypeByName("Double"));
                    xamlType.BoxInstance = xamlType.BoxType<double>;
                    xamlType.StaticInitializer = StaticInitializer_32_Nullable;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 33:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_33_CloudStorageCard;
                    xamlType.StaticInitializer = StaticInitializer_33_CloudStorageCard;
                    xamlType.AddMemberName("Cloud");
                    xamlType.AddMemberName("Membership");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 34:
                {   // FenleNo.Core.MessageClient.CloudApi
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_34_CloudApi;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 35:
                {   // FenleNo.CloudMembership
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_35_CloudMembership;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 36:
                {   // FenleNo.Components.InspectorPreviewPane
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_36_InspectorPreviewPane;
                    xamlType.StaticInitializer = StaticInitializer_36_InspectorPreviewPane;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 37:
                {   // FenleNo.Components.SettingsValueRow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_37_SettingsValueRow;
                    xamlType.StaticInitializer = StaticInitializer_37_SettingsValueRow;
                    xamlType.AddMemberName("Label");
                    xamlType.AddMemberName("Value");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 38:
                {   // FenleNo.InspectorPanels.FileInspectorPane
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_38_FileInspectorPane;
                    xamlType.StaticInitializer = StaticInitializer_38_FileInspectorPane;
                    xamlType.AddMemberName("Selection");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 39:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    xamlType.StaticInitializer = StaticInitializer_39_IList;
                    xamlType.CollectionAdd = VectorAdd_39_IList;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 40:
                {   // FenleNo.Files.FileItem
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_40_FileItem;
                    xamlType.StaticInitializer = StaticInitializer_40_FileItem;
                    xamlType.AddMemberName("Id");
                    xamlType.AddMemberName("Name");
                    xamlType.AddMemberName("Path");
                    xamlType.AddMemberName("Size");
                    xamlType.AddMemberName("IsDirectory");
                    xamlType.AddMemberName("IsRoot");
                    xamlType.AddMemberName("IsCloudRoot");
                    xamlType.AddMemberName("IsCloudDirectory");
                    xamlType.AddMemberName("IsLocal");
                    xamlType.AddMemberName("LocalPath");
                    xamlType.AddMemberName("HasLocalPath");
                    xamlType.AddMemberName("CanSearch");
                    xamlType.AddMemberName("CanContentSearch");
                    xamlType.AddMemberName("CanOfflineDownload");
                    xamlType.AddMemberName("CanAddShareLink");
                    xamlType.AddMemberName("SupportOfflineDownloadManagement");
                    xamlType.AddMemberName("CanDeletePermanently");
                    xamlType.AddMemberName("CanCreateEncryptedFolder");
                    xamlType.AddMemberName("CanLock");
                    xamlType.AddMemberName("ReadOnly");
                    xamlType.AddMemberName("IsArchiveFolder");
                    xamlType.AddMemberName("ArchiveFormat");
                    xamlType.AddMemberName("ArchiveState");
                    xamlType.AddMemberName("IsInArchiveFolder");
                    xamlType.AddMemberName("ArchiveBadgeText");
                    xamlType.AddMemberName("ArchiveHasProblem");
                    xamlType.AddMemberName("HasArchiveBadge");
                    xamlType.AddMemberName("EncryptionType");
                    xamlType.AddMemberName("CreateTime");
                    xamlType.AddMemberName("ModifiedTime");
                    xamlType.AddMemberName("AccessTime");
                    xamlType.AddMemberName("ThumbnailUrl");
                    xamlType.AddMemberName("PreviewUrl");
                    xamlType.AddMemberName("DownloadUrl");
                    xamlType.AddMemberName("OriginalPath");
                    xamlType.AddMemberName("IsSearchResult");
                    xamlType.AddMemberName("IsSearchResultRow");
                    xamlType.AddMemberName("FileType");
                    xamlType.AddMemberName("HasDetailProperties");
                    xamlType.AddMemberName("DiskCacheEnabled");
                    xamlType.AddMemberName("CloudApi");
                    xamlType.AddMemberName("FileHashes");
                    xamlType.AddMemberName("IsEncrypted");
                    xamlType.AddMemberName("IsLocked");
                    xamlType.AddMemberName("CloudApiName");
                    xamlType.AddMemberName("CloudApiUserName");
                    xamlType.AddMemberName("IsRootLevelItem");
                    xamlType.AddMemberName("Extension");
                    xamlType.AddMemberName("Kind");
                    xamlType.AddMemberName("IsPlayable");
                    xamlType.AddMemberName("IsVideo");
                    xamlType.AddMemberName("IsCameraRaw");
                    xamlType.AddMemberName("ShowsPlayOverlay");
                    xamlType.AddMemberName("ShowsSize");
                    xamlType.AddMemberName("IsDiscImage");
                    xamlType.AddMemberName("KindSortKey");
                    xamlType.AddMemberName("TypeDisplay");
                    xamlType.AddMemberName("SizeDisplay");
                    xamlType.AddMemberName("SizeFormatted");
                    xamlType.AddMemberName("ModifiedDisplay");
                    xamlType.AddMemberName("ModifiedDateDisplay");
                    xamlType.AddMemberName("Icon");
                    xamlType.AddMemberName("IconBrush");
                    xamlType.AddMemberName("ProviderKey");
                    xamlType.AddMemberName("HasProviderLogo");
                    xamlType.AddMemberName("ProviderLogoSource");
                    xamlType.AddMemberName("ShowsFallbackIcon");
                    xamlType.AddMemberName("KindBadgeText");
                    xamlType.AddMemberName("KindBadgeBrush");
                    xamlType.AddMemberName("ShowKindBadge");
                    xamlType.AddMemberName("HasEncryptionBadge");
                    xamlType.AddMemberName("EncryptionGlyph");
                    xamlType.AddMemberName("EncryptionBrush");
                    xamlType.AddMemberName("PlayA11yName");
                    xamlType.AddMemberName("EncryptionName");
                    xamlType.AddMemberName("HasThumbnail");
                    xamlType.AddMemberName("GeneratedThumbnail");
                    xamlType.AddMemberName("NeedsGeneratedThumbnail");
                    xamlType.AddMemberName("ThumbnailImage");
                    xamlType.AddMemberName("PreviewSourceUrl");
                    xamlType.AddMemberName("PreviewImage");
                    xamlType.AddMemberName("HasPreviewImage");
                    xamlType.AddMemberName("IsPreviewLoading");
                    xamlType.AddMemberName("ShowsPreviewCard");
                    xamlType.AddMemberName("ShowsPendingIcon");
                    xamlType.AddMemberName("IsSelected");
                    xamlType.AddMemberName("ResumeFraction");
                    xamlType.AddMemberName("HasResumeProgress");
                    xamlType.AddMemberName("ResumeFractionValue");
                    xamlType.AddMemberName("IsBook");
                    xamlType.AddMemberName("ReadPercentText");
                    xamlType.AddMemberName("ReadPercentSuffix");
                    xamlType.AddMemberName("NameWithReadPercent");
                    xamlType.AddMemberName("AutomationName");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 41:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 42:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.SetBoxedType(GetXamlTypeByName("Int32"));
                    xamlType.BoxInstance = xamlType.BoxType<int>;
                    xamlType.StaticInitializer = StaticInitializer_42_Nullable;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 43:
                {   // FenleNo.Core.Models.FileEncryptionType
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_43_FileEncryptionType;
                    xamlType.AddEnumValue("None", global::FenleNo.Core.Models.FileEncryptionType.None);
                    xamlType.AddEnumValue("Encrypted", global::FenleNo.Core.Models.FileEncryptionType.Encrypted);
                    xamlType.AddEnumValue("Unlocked", global::FenleNo.Core.Models.FileEncryptionType.Unlocked);
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 44:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.SetBoxedType(GetXamlTypeByName("System.DateTime"));
                    xamlType.BoxInstance = xamlType.BoxType<global::System.DateTime>;
                    xamlType.StaticInitializer = StaticInitializer_44_Nullable;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 45:
                {   // System.DateTime
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_45_DateTime;
                    type = xamlType;
                }
                break;
            case 46:
                {   // FenleNo.Core.MessageClient.CloudApi+CloudApiInfo
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_46_CloudApiInfo;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 47:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_47_Dictionary;
                    xamlType.DictionaryAdd = MapAdd_47_Dictionary;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 48:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 49:
                {   // FenleNo.Core.Models.FileKind
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_49_FileKind;
                    xamlType.AddEnumValue("Folder", global::FenleNo.Core.Models.FileKind.Folder);
                    xamlType.AddEnumValue("Image", global::FenleNo.Core.Models.FileKind.Image);
                    xamlType.AddEnumValue("Video", global::FenleNo.Core.Models.FileKind.Video);
                    xamlType.AddEnumValue("Audio", global::FenleNo.Core.Models.FileKind.Audio);
                    xamlType.AddEnumValue("Pdf", global::FenleNo.Core.Models.FileKind.Pdf);
                    xamlType.AddEnumValue("Text", global::FenleNo.Core.Models.FileKind.Text);
                    xamlType.AddEnumValue("Book", global::FenleNo.Core.Models.FileKind.Book);
                    xamlType.AddEnumValue("Document", global::FenleNo.Core.Models.FileKind.Document);
                    xamlType.AddEnumValue("Archive", global::FenleNo.Core.Models.FileKind.Archive);
                    xamlType.AddEnumValue("Other", global::FenleNo.Core.Models.FileKind.Other);
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 50:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 51:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 52:
                {   // FenleNo.Components.MediaExpandableText
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_52_MediaExpandableText;
                    xamlType.StaticInitializer = StaticInitializer_52_MediaExpandableText;
                    xamlType.AddMemberName("Text");
                    xamlType.AddMemberName("CollapsedLines");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 53:
                {   // FenleNo.Media.Components.MediaGridToolbar
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_53_MediaGridToolbar;
                    xamlType.StaticInitializer = StaticInitializer_53_MediaGridToolbar;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 54:
                {   // FenleNo.Media.MediaItemsPresenter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_54_MediaItemsPresenter;
                    xamlType.StaticInitializer = StaticInitializer_54_MediaItemsPresenter;
                    xamlType.AddMemberName("ItemsSource");
                    xamlType.AddMemberName("ViewMode");
                    xamlType.AddMemberName("ListName");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 55:
                {   // FenleNo.Core.MediaClient.LibraryViewMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_55_LibraryViewMode;
                    xamlType.AddEnumValue("Poster", global::FenleNo.Core.MediaClient.LibraryViewMode.Poster);
                    xamlType.AddEnumValue("Thumbnail", global::FenleNo.Core.MediaClient.LibraryViewMode.Thumbnail);
                    xamlType.AddEnumValue("Banner", global::FenleNo.Core.MediaClient.LibraryViewMode.Banner);
                    xamlType.AddEnumValue("List", global::FenleNo.Core.MediaClient.LibraryViewMode.List);
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 56:
                {   // FenleNo.Media.Components.MediaPager
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_56_MediaPager;
                    xamlType.StaticInitializer = StaticInitializer_56_MediaPager;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 57:
                {   // FenleNo.Media.Components.MediaPathMappingEditor
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_57_MediaPathMappingEditor;
                    xamlType.StaticInitializer = StaticInitializer_57_MediaPathMappingEditor;
                    xamlType.AddMemberName("Rules");
                    xamlType.AddMemberName("PickFolderAsync");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 58:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_58_List;
                    xamlType.CollectionAdd = VectorAdd_58_List;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 59:
                {   // FenleNo.Media.PathMappingRule
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_59_PathMappingRule;
                    xamlType.StaticInitializer = StaticInitializer_59_PathMappingRule;
                    xamlType.AddMemberName("Id");
                    xamlType.AddMemberName("RemotePrefix");
                    xamlType.AddMemberName("LocalPrefix");
                    xamlType.AddMemberName("Enabled");
                    xamlType.AddMemberName("IsValid");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 60:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.MulticastDelegate"));
                    xamlType.StaticInitializer = StaticInitializer_60_Func;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 61:
                {   // System.MulticastDelegate
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Delegate"));
                    xamlType.StaticInitializer = StaticInitializer_61_MulticastDelegate;
                    type = xamlType;
                }
                break;
            case 62:
                {   // System.Delegate
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_62_Delegate;
                    type = xamlType;
                }
                break;
            case 63:
                {   // FenleNo.Media.Components.MediaRail
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_63_MediaRail;
                    xamlType.StaticInitializer = StaticInitializer_63_MediaRail;
                    xamlType.AddMemberName("ShowTitle");
                    xamlType.AddMemberName("ShowSeeAll");
                    xamlType.AddMemberName("Title");
                    xamlType.AddMemberName("ItemTemplate");
                    xamlType.AddMemberName("ItemsSource");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 64:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 65:
                {   // FenleNo.Media.Components.MediaRemoteImage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_65_MediaRemoteImage;
                    xamlType.StaticInitializer = StaticInitializer_65_MediaRemoteImage;
                    xamlType.AddMemberName("SourceUrl");
                    xamlType.AddMemberName("FallbackUrl");
                    xamlType.AddMemberName("PlaceholderBrush");
                    xamlType.AddMemberName("Fill");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 66:
                {   // FenleNo.Media.Components.MediaSectionBar
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_66_MediaSectionBar;
                    xamlType.StaticInitializer = StaticInitializer_66_MediaSectionBar;
                    xamlType.AddMemberName("Title");
                    xamlType.AddMemberName("CanGoBack");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 67:
                {   // FenleNo.Components.MillerColumnsView
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_67_MillerColumnsView;
                    xamlType.StaticInitializer = StaticInitializer_67_MillerColumnsView;
                    xamlType.AddMemberName("ResolveFolderForExpansion");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 68:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.MulticastDelegate"));
                    xamlType.StaticInitializer = StaticInitializer_68_Func;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 69:
                {   // FenleNo.Components.PathBar
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_69_PathBar;
                    xamlType.StaticInitializer = StaticInitializer_69_PathBar;
                    xamlType.AddMemberName("CurrentPath");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 70:
                {   // FenleNo.Components.PerformanceChart
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_70_PerformanceChart;
                    xamlType.StaticInitializer = StaticInitializer_70_PerformanceChart;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 71:
                {   // FenleNo.Components.SettingsCard
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_71_SettingsCard;
                    xamlType.StaticInitializer = StaticInitializer_71_SettingsCard;
                    xamlType.SetContentPropertyName("FenleNo.Components.SettingsCard.Body");
                    xamlType.AddMemberName("Body");
                    xamlType.AddMemberName("Title");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 72:
                {   // FenleNo.Components.SettingsRow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_72_SettingsRow;
                    xamlType.StaticInitializer = StaticInitializer_72_SettingsRow;
                    xamlType.SetContentPropertyName("FenleNo.Components.SettingsRow.Control");
                    xamlType.AddMemberName("Control");
                    xamlType.AddMemberName("Title");
                    xamlType.AddMemberName("Description");
                    xamlType.AddMemberName("HasDivider");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 73:
                {   // Microsoft.UI.Xaml.Controls.InfoBar
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlType.Activator = Activate_73_InfoBar;
                    xamlType.StaticInitializer = StaticInitializer_73_InfoBar;
                    xamlType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    xamlType.AddMemberName("Content");
                    xamlType.AddMemberName("Severity");
                    xamlType.AddMemberName("IsOpen");
                    xamlType.AddMemberName("IsClosable");
                    xamlType.AddMemberName("ActionButton");
                    xamlType.AddMemberName("CloseButtonCommand");
                    xamlType.AddMemberName("CloseButtonCommandParameter");
                    xamlType.AddMemberName("CloseButtonStyle");
                    xamlType.AddMemberName("ContentTemplate");
                    xamlType.AddMemberName("IconSource");
                    xamlType.AddMemberName("IsIconVisible");
                    xamlType.AddMemberName("Message");
                    xamlType.AddMemberName("TemplateSettings");
                    xamlType.AddMemberName("Title");
                    type = xamlType;
                }
                break;
            case 74:
                {   // Microsoft.UI.Xaml.Controls.InfoBarSeverity
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_74_InfoBarSeverity;
                    xamlType.AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    xamlType.AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    xamlType.AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    xamlType.AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                    type = xamlType;
                }
                break;
            case 75:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 76:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 77:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 78:
                {   // Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_78_InfoBarTemplateSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 79:
                {   // FenleNo.Components.UniformTilePanel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel"));
                    xamlType.Activator = Activate_79_UniformTilePanel;
                    xamlType.StaticInitializer = StaticInitializer_79_UniformTilePanel;
                    xamlType.AddMemberName("Columns");
                    xamlType.AddMemberName("Gap");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 80:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 81:
                {   // FenleNo.Dialogs.AddCloudDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_81_AddCloudDialog;
                    xamlType.AddMemberName("Succeeded");
                    xamlType.AddMemberName("PendingQrLogin");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 82:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 83:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 84:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.SetBoxedType(GetXamlTypeByName("System.ValueTuple`2<String, String>"));
                    xamlType.BoxInstance = xamlType.BoxType<global::System.ValueTuple<string, string>>;
                    xamlType.StaticInitializer = StaticInitializer_84_Nullable;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 85:
                {   // System.ValueTuple`2<string, string>
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_85_ValueTuple;
                    type = xamlType;
                }
                break;
            case 86:
                {   // Microsoft.UI.Xaml.Controls.RadioButtons
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlType.Activator = Activate_86_RadioButtons;
                    xamlType.StaticInitializer = StaticInitializer_86_RadioButtons;
                    xamlType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.RadioButtons.Items");
                    xamlType.AddMemberName("Items");
                    xamlType.AddMemberName("SelectedIndex");
                    xamlType.AddMemberName("Header");
                    xamlType.AddMemberName("MaxColumns");
                    xamlType.AddMemberName("HeaderTemplate");
                    xamlType.AddMemberName("ItemTemplate");
                    xamlType.AddMemberName("ItemsSource");
                    xamlType.AddMemberName("SelectedItem");
                    type = xamlType;
                }
                break;
            case 87:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    xamlType.StaticInitializer = StaticInitializer_87_IList;
                    xamlType.CollectionAdd = VectorAdd_87_IList;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 88:
                {   // Microsoft.UI.Xaml.Controls.NumberBox
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlType.Activator = Activate_88_NumberBox;
                    xamlType.StaticInitializer = StaticInitializer_88_NumberBox;
                    xamlType.AddMemberName("Header");
                    xamlType.AddMemberName("Value");
                    xamlType.AddMemberName("Minimum");
                    xamlType.AddMemberName("SmallChange");
                    xamlType.AddMemberName("LargeChange");
                    xamlType.AddMemberName("SpinButtonPlacementMode");
                    xamlType.AddMemberName("Maximum");
                    xamlType.AddMemberName("AcceptsExpression");
                    xamlType.AddMemberName("Description");
                    xamlType.AddMemberName("HeaderTemplate");
                    xamlType.AddMemberName("IsWrapEnabled");
                    xamlType.AddMemberName("NumberFormatter");
                    xamlType.AddMemberName("PlaceholderText");
                    xamlType.AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                    xamlType.AddMemberName("SelectionFlyout");
                    xamlType.AddMemberName("SelectionHighlightColor");
                    xamlType.AddMemberName("Text");
                    xamlType.AddMemberName("TextReadingOrder");
                    xamlType.AddMemberName("ValidationMode");
                    type = xamlType;
                }
                break;
            case 89:
                {   // Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_89_NumberBoxSpinButtonPlacementMode;
                    xamlType.AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
                    xamlType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
                    xamlType.AddEnumValue("Inline", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);
                    type = xamlType;
                }
                break;
            case 90:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    xamlType.StaticInitializer = StaticInitializer_90_INumberFormatter2;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 91:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 92:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 93:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 94:
                {   // Microsoft.UI.Xaml.Controls.NumberBoxValidationMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_94_NumberBoxValidationMode;
                    xamlType.AddEnumValue("InvalidInputOverwritten", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
                    xamlType.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);
                    type = xamlType;
                }
                break;
            case 95:
                {   // Microsoft.UI.Xaml.Controls.Expander
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlType.Activator = Activate_95_Expander;
                    xamlType.StaticInitializer = StaticInitializer_95_Expander;
                    xamlType.AddMemberName("IsExpanded");
                    xamlType.AddMemberName("Header");
                    xamlType.AddMemberName("ExpandDirection");
                    xamlType.AddMemberName("HeaderTemplate");
                    xamlType.AddMemberName("HeaderTemplateSelector");
                    xamlType.AddMemberName("TemplateSettings");
                    type = xamlType;
                }
                break;
            case 96:
                {   // Microsoft.UI.Xaml.Controls.ExpandDirection
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_96_ExpandDirection;
                    xamlType.AddEnumValue("Down", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
                    xamlType.AddEnumValue("Up", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Up);
                    type = xamlType;
                }
                break;
            case 97:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 98:
                {   // Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_98_ExpanderTemplateSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 99:
                {   // Microsoft.UI.Xaml.Controls.DropDownButton
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    xamlType.Activator = Activate_99_DropDownButton;
                    xamlType.StaticInitializer = StaticInitializer_99_DropDownButton;
                    type = xamlType;
                }
                break;
            case 100:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 101:
                {   // FenleNo.Components.HelpLink
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.HyperlinkButton"));
                    xamlType.Activator = Activate_101_HelpLink;
                    xamlType.StaticInitializer = StaticInitializer_101_HelpLink;
                    xamlType.AddMemberName("TitleKey");
                    xamlType.AddMemberName("Topic");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 102:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 103:
                {   // FenleNo.Core.Services.HelpTopic
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_103_HelpTopic;
                    xamlType.AddEnumValue("UserGuide", global::FenleNo.Core.Services.HelpTopic.UserGuide);
                    xamlType.AddEnumValue("AiTranslation", global::FenleNo.Core.Services.HelpTopic.AiTranslation);
                    xamlType.AddEnumValue("AiTranslationModels", global::FenleNo.Core.Services.HelpTopic.AiTranslationModels);
                    xamlType.AddEnumValue("AiTranslationFolders", global::FenleNo.Core.Services.HelpTopic.AiTranslationFolders);
                    xamlType.AddEnumValue("TwoWaySync", global::FenleNo.Core.Services.HelpTopic.TwoWaySync);
                    xamlType.AddEnumValue("Mounting", global::FenleNo.Core.Services.HelpTopic.Mounting);
                    xamlType.AddEnumValue("Backup", global::FenleNo.Core.Services.HelpTopic.Backup);
                    xamlType.AddEnumValue("EncryptedFolders", global::FenleNo.Core.Services.HelpTopic.EncryptedFolders);
                    xamlType.AddEnumValue("WebDav", global::FenleNo.Core.Services.HelpTopic.WebDav);
                    xamlType.AddEnumValue("ApiTokens", global::FenleNo.Core.Services.HelpTopic.ApiTokens);
                    xamlType.AddEnumValue("TwoFactor", global::FenleNo.Core.Services.HelpTopic.TwoFactor);
                    xamlType.AddEnumValue("ConnectFenleNo", global::FenleNo.Core.Services.HelpTopic.ConnectFenleNo);
                    xamlType.AddEnumValue("ProgressSync", global::FenleNo.Core.Services.HelpTopic.ProgressSync);
                    xamlType.AddEnumValue("ProgressSyncStorage", global::FenleNo.Core.Services.HelpTopic.ProgressSyncStorage);
                    xamlType.AddEnumValue("ArchiveFolders", global::FenleNo.Core.Services.HelpTopic.ArchiveFolders);
                    xamlType.AddEnumValue("ArchiveSolid", global::FenleNo.Core.Services.HelpTopic.ArchiveSolid);
                    xamlType.AddEnumValue("Accessibility", global::FenleNo.Core.Services.HelpTopic.Accessibility);
                    xamlType.AddEnumValue("CloudSync", global::FenleNo.Core.Services.HelpTopic.CloudSync);
                    xamlType.AddEnumValue("MediaServerPlugin", global::FenleNo.Core.Services.HelpTopic.MediaServerPlugin);
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 104:
                {   // FenleNo.Dialogs.AddEditBackupDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_104_AddEditBackupDialog;
                    xamlType.AddMemberName("ServerSupportsTwoWay");
                    xamlType.AddMemberName("ServerSupportsPathRules");
                    xamlType.AddMemberName("WantsPreview");
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 105:
                {   // FenleNo.MessageClients.BackupJob
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_105_BackupJob;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 106:
                {   // FenleNo.Dialogs.AddEditMountDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_106_AddEditMountDialog;
                    xamlType.AddMemberName("OriginalMountPath");
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 107:
                {   // FenleNo.MessageClients.MountPoint
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_107_MountPoint;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 108:
                {   // FenleNo.Dialogs.AiSubtitleWizardDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_108_AiSubtitleWizardDialog;
                    xamlType.AddMemberName("Recursive");
                    xamlType.AddMemberName("SkipWithSubtitles");
                    xamlType.AddMemberName("LowPriority");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 109:
                {   // FenleNo.Dialogs.ApiTokenDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_109_ApiTokenDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 110:
                {   // FenleNo.MessageClients.ApiToken
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_110_ApiToken;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 111:
                {   // FenleNo.Dialogs.BackupResourceLimitsDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_111_BackupResourceLimitsDialog;
                    xamlType.AddMemberName("ServerSupportsTwoWay");
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 112:
                {   // FenleNo.MessageClients.SystemSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_112_SystemSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 113:
                {   // FenleNo.Dialogs.CloudConfigDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_113_CloudConfigDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 114:
                {   // FenleNo.MessageClients.CloudAPIConfig
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_114_CloudAPIConfig;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 115:
                {   // FenleNo.Dialogs.CloudDetailDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_115_CloudDetailDialog;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 116:
                {   // FenleNo.Dialogs.ConfirmEmailDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_116_ConfirmEmailDialog;
                    xamlType.AddMemberName("SuccessMessage");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 117:
                {   // FenleNo.Dialogs.ConflictResolutionDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_117_ConflictResolutionDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.AddMemberName("Confirmed");
                    xamlType.AddMemberName("ApplyToAll");
                    xamlType.AddMemberName("Recursive");
                    xamlType.AddMemberName("PolicyValue");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 118:
                {   // FenleNo.Dialogs.ConflictChoice
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_118_ConflictChoice;
                    xamlType.AddEnumValue("Overwrite", global::FenleNo.Dialogs.ConflictChoice.Overwrite);
                    xamlType.AddEnumValue("Skip", global::FenleNo.Dialogs.ConflictChoice.Skip);
                    xamlType.AddEnumValue("Rename", global::FenleNo.Dialogs.ConflictChoice.Rename);
                    xamlType.AddEnumValue("OverwriteAll", global::FenleNo.Dialogs.ConflictChoice.OverwriteAll);
                    xamlType.AddEnumValue("SkipAll", global::FenleNo.Dialogs.ConflictChoice.SkipAll);
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 119:
                {   // FenleNo.Dialogs.CreateEncryptedFolderDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_119_CreateEncryptedFolderDialog;
                    xamlType.AddMemberName("ParentPath");
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 120:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_120_ValueTuple;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 121:
                {   // FenleNo.Dialogs.DavUserDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_121_DavUserDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.AddMemberName("Password");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 122:
                {   // FenleNo.MessageClients.DavUser
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_122_DavUser;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 123:
                {   // FenleNo.Dialogs.DeleteAccountDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_123_DeleteAccountDialog;
                    xamlType.AddMemberName("Deleted");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 124:
                {   // FenleNo.Dialogs.Disable2FAByEmailDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_124_Disable2FAByEmailDialog;
                    xamlType.AddMemberName("Email");
                    xamlType.AddMemberName("SuccessMessage");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 125:
                {   // FenleNo.Media.Components.ChipWrapPanel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel"));
                    xamlType.Activator = Activate_125_ChipWrapPanel;
                    xamlType.StaticInitializer = StaticInitializer_125_ChipWrapPanel;
                    xamlType.AddMemberName("Gap");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 126:
                {   // FenleNo.Dialogs.DiskCacheFolderDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_126_DiskCacheFolderDialog;
                    xamlType.AddMemberName("RemoveRequested");
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 127:
                {   // FenleNo.Core.MessageClient.DiskCacheFolderRule
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_127_DiskCacheFolderRule;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 128:
                {   // FenleNo.Dialogs.FolderPickerDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_128_FolderPickerDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.AddMemberName("Action");
                    xamlType.AddMemberName("ResultFileName");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 129:
                {   // FenleNo.Dialogs.FolderPickerAction
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_129_FolderPickerAction;
                    xamlType.AddEnumValue("Cancel", global::FenleNo.Dialogs.FolderPickerAction.Cancel);
                    xamlType.AddEnumValue("Select", global::FenleNo.Dialogs.FolderPickerAction.Select);
                    xamlType.AddEnumValue("Move", global::FenleNo.Dialogs.FolderPickerAction.Move);
                    xamlType.AddEnumValue("Copy", global::FenleNo.Dialogs.FolderPickerAction.Copy);
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 130:
                {   // FenleNo.Dialogs.ForgotPasswordDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_130_ForgotPasswordDialog;
                    xamlType.AddMemberName("SuccessMessage");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 131:
                {   // FenleNo.Dialogs.MediaFilterDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_131_MediaFilterDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 132:
                {   // FenleNo.Media.LibraryFilterState
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_132_LibraryFilterState;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 133:
                {   // FenleNo.Dialogs.MediaMetadataDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_133_MediaMetadataDialog;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 134:
                {   // FenleNo.Dialogs.MediaSelectionDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_134_MediaSelectionDialog;
                    xamlType.AddMemberName("SelectedIndex");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 135:
                {   // FenleNo.Dialogs.MediaServerEditDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_135_MediaServerEditDialog;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 136:
                {   // FenleNo.Dialogs.NewFolderDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_136_NewFolderDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 137:
                {   // FenleNo.Dialogs.OfflineDownloadDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_137_OfflineDownloadDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 138:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Array"));
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 139:
                {   // System.Array
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_139_Array;
                    type = xamlType;
                }
                break;
            case 140:
                {   // FenleNo.Dialogs.OfflineDownloadManagerDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_140_OfflineDownloadManagerDialog;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 141:
                {   // FenleNo.Dialogs.QrLoginDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_141_QrLoginDialog;
                    xamlType.AddMemberName("Succeeded");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 142:
                {   // FenleNo.Dialogs.RegisterDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_142_RegisterDialog;
                    xamlType.AddMemberName("Email");
                    xamlType.AddMemberName("SuccessMessage");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 143:
                {   // FenleNo.Dialogs.RenameDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_143_RenameDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 144:
                {   // FenleNo.Dialogs.SpeedTestDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_144_SpeedTestDialog;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 145:
                {   // FenleNo.Dialogs.UnlockEncryptedFolderDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_145_UnlockEncryptedFolderDialog;
                    xamlType.AddMemberName("Result");
                    xamlType.AddMemberName("DecryptedPath");
                    xamlType.AddMemberName("PermanentUnlock");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 146:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_146_ValueTuple;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 147:
                {   // FenleNo.Dialogs.UpdateAvailableDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_147_UpdateAvailableDialog;
                    xamlType.AddMemberName("InstallerStarted");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 148:
                {   // FenleNo.Dialogs.WebhookDialog
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlType.StaticInitializer = StaticInitializer_148_WebhookDialog;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 149:
                {   // FenleNo.Windows.BookReaderWindow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlType.StaticInitializer = StaticInitializer_149_BookReaderWindow;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 150:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 151:
                {   // FenleNo.Windows.PdfReaderWindow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlType.StaticInitializer = StaticInitializer_151_PdfReaderWindow;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 152:
                {   // FenleNo.Windows.TextReaderWindow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlType.StaticInitializer = StaticInitializer_152_TextReaderWindow;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 153:
                {   // MicaBackdrop
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Media.SystemBackdrop"));
                    xamlType.Activator = Activate_153_MicaBackdrop;
                    xamlType.StaticInitializer = StaticInitializer_153_MicaBackdrop;
                    xamlType.AddMemberName("Kind");
                    type = xamlType;
                }
                break;
            case 154:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 155:
                {   // Microsoft.UI.Composition.SystemBackdrops.MicaKind
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_155_MicaKind;
                    xamlType.AddEnumValue("Base", global::Microsoft.UI.Composition.SystemBackdrops.MicaKind.Base);
                    xamlType.AddEnumValue("BaseAlt", global::Microsoft.UI.Composition.SystemBackdrops.MicaKind.BaseAlt);
                    type = xamlType;
                }
                break;
            case 156:
                {   // FenleNo.Windows.MainWindow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlType.Activator = Activate_156_MainWindow;
                    xamlType.StaticInitializer = StaticInitializer_156_MainWindow;
                    xamlType.AddMemberName("RootFrame");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 157:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 158:
                {   // FenleNo.Windows.ImageStageSurface
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Grid"));
                    xamlType.Activator = Activate_158_ImageStageSurface;
                    xamlType.StaticInitializer = StaticInitializer_158_ImageStageSurface;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 159:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 160:
                {   // FenleNo.Windows.ImageViewerWindow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlType.StaticInitializer = StaticInitializer_160_ImageViewerWindow;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 161:
                {   // FenleNo.Windows.LyricsLineButton
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    xamlType.Activator = Activate_161_LyricsLineButton;
                    xamlType.StaticInitializer = StaticInitializer_161_LyricsLineButton;
                    xamlType.AddMemberName("Words");
                    xamlType.AddMemberName("TranslationText");
                    xamlType.AddMemberName("Dots");
                    xamlType.AddMemberName("LineIndex");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 162:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 163:
                {   // FenleNo.Windows.LyricsDots
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StackPanel"));
                    xamlType.Activator = Activate_163_LyricsDots;
                    xamlType.StaticInitializer = StaticInitializer_163_LyricsDots;
                    xamlType.AddMemberName("BreathScale");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 164:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 165:
                {   // FenleNo.Windows.LyricsCurrentLine
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    xamlType.Activator = Activate_165_LyricsCurrentLine;
                    xamlType.StaticInitializer = StaticInitializer_165_LyricsCurrentLine;
                    xamlType.AddMemberName("ShownWords");
                    xamlType.AddMemberName("ShownTranslation");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 166:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 167:
                {   // FenleNo.Windows.LyricsListHost
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Grid"));
                    xamlType.Activator = Activate_167_LyricsListHost;
                    xamlType.StaticInitializer = StaticInitializer_167_LyricsListHost;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 168:
                {   // Microsoft.UI.Xaml.Controls.ItemsRepeater
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    xamlType.Activator = Activate_168_ItemsRepeater;
                    xamlType.StaticInitializer = StaticInitializer_168_ItemsRepeater;
                    xamlType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    xamlType.AddMemberName("ItemTemplate");
                    xamlType.AddMemberName("Background");
                    xamlType.AddMemberName("HorizontalCacheLength");
                    xamlType.AddMemberName("ItemTransitionProvider");
                    xamlType.AddMemberName("ItemsSource");
                    xamlType.AddMemberName("ItemsSourceView");
                    xamlType.AddMemberName("Layout");
                    xamlType.AddMemberName("VerticalCacheLength");
                    type = xamlType;
                }
                break;
            case 169:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 170:
                {   // Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_170_ItemCollectionTransitionProvider;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 171:
                {   // Microsoft.UI.Xaml.Controls.ItemsSourceView
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_171_ItemsSourceView;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 172:
                {   // Microsoft.UI.Xaml.Controls.Layout
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_172_Layout;
                    xamlType.AddMemberName("IndexBasedLayoutOrientation");
                    type = xamlType;
                }
                break;
            case 173:
                {   // FenleNo.Windows.PlayerChrome
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlType.Activator = Activate_173_PlayerChrome;
                    xamlType.StaticInitializer = StaticInitializer_173_PlayerChrome;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 174:
                {   // FenleNo.Windows.PlayerWindow
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlType.StaticInitializer = StaticInitializer_174_PlayerWindow;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 175:
                {   // FenleNo.Views.AboutPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_175_AboutPage;
                    xamlType.StaticInitializer = StaticInitializer_175_AboutPage;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 176:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 177:
                {   // FenleNo.Views.ApiTokensPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_177_ApiTokensPage;
                    xamlType.StaticInitializer = StaticInitializer_177_ApiTokensPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 178:
                {   // FenleNo.Views.ApiTokensViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_178_ApiTokensViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 179:
                {   // CommunityToolkit.Mvvm.ComponentModel.ObservableObject
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_179_ObservableObject;
                    type = xamlType;
                }
                break;
            case 180:
                {   // FenleNo.Views.BackupsPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_180_BackupsPage;
                    xamlType.StaticInitializer = StaticInitializer_180_BackupsPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 181:
                {   // FenleNo.Views.BackupsViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_181_BackupsViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 182:
                {   // FenleNo.Components.AdaptiveCardGridLayout
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    xamlType.Activator = Activate_182_AdaptiveCardGridLayout;
                    xamlType.StaticInitializer = StaticInitializer_182_AdaptiveCardGridLayout;
                    xamlType.AddMemberName("MinItemWidth");
                    xamlType.AddMemberName("MaxItemWidth");
                    xamlType.AddMemberName("ColumnSpacing");
                    xamlType.AddMemberName("RowSpacing");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 183:
                {   // Microsoft.UI.Xaml.Controls.VirtualizingLayout
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    xamlType.Activator = Activate_183_VirtualizingLayout;
                    xamlType.StaticInitializer = StaticInitializer_183_VirtualizingLayout;
                    type = xamlType;
                }
                break;
            case 184:
                {   // Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_184_IndexBasedLayoutOrientation;
                    xamlType.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                    xamlType.AddEnumValue("TopToBottom", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                    xamlType.AddEnumValue("LeftToRight", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                    type = xamlType;
                }
                break;
            case 185:
                {   // FenleNo.Views.CloudAccountsPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_185_CloudAccountsPage;
                    xamlType.StaticInitializer = StaticInitializer_185_CloudAccountsPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 186:
                {   // FenleNo.Views.CloudAccountsViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_186_CloudAccountsViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 187:
                {   // FenleNo.Views.DashboardPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_187_DashboardPage;
                    xamlType.StaticInitializer = StaticInitializer_187_DashboardPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 188:
                {   // FenleNo.Views.DashboardViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_188_DashboardViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 189:
                {   // FenleNo.Views.DevicesPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_189_DevicesPage;
                    xamlType.StaticInitializer = StaticInitializer_189_DevicesPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 190:
                {   // FenleNo.Views.DevicesViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_190_DevicesViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 191:
                {   // FenleNo.Components.GalleryItemTemplateSelector
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.DataTemplateSelector"));
                    xamlType.Activator = Activate_191_GalleryItemTemplateSelector;
                    xamlType.StaticInitializer = StaticInitializer_191_GalleryItemTemplateSelector;
                    xamlType.AddMemberName("FileTemplate");
                    xamlType.AddMemberName("PageCardTemplate");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 192:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 193:
                {   // FenleNo.Components.WaterfallPanel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel"));
                    xamlType.Activator = Activate_193_WaterfallPanel;
                    xamlType.StaticInitializer = StaticInitializer_193_WaterfallPanel;
                    xamlType.AddMemberName("Spacing");
                    xamlType.AddMemberName("ColumnWidth");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 194:
                {   // FenleNo.Views.FilesPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_194_FilesPage;
                    xamlType.StaticInitializer = StaticInitializer_194_FilesPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 195:
                {   // FenleNo.Views.FilesViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_195_FilesViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 196:
                {   // FenleNo.Views.LoginPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_196_LoginPage;
                    xamlType.StaticInitializer = StaticInitializer_196_LoginPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 197:
                {   // FenleNo.Views.LoginViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_197_LoginViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 198:
                {   // FenleNo.Media.Views.MediaActorPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_198_MediaActorPage;
                    xamlType.StaticInitializer = StaticInitializer_198_MediaActorPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 199:
                {   // FenleNo.Media.MediaServer
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_199_MediaServer;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 200:
                {   // FenleNo.Media.Views.MediaAddServerPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_200_MediaAddServerPage;
                    xamlType.StaticInitializer = StaticInitializer_200_MediaAddServerPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 201:
                {   // FenleNo.Media.Views.MediaDetailPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_201_MediaDetailPage;
                    xamlType.StaticInitializer = StaticInitializer_201_MediaDetailPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 202:
                {   // FenleNo.Media.Views.MediaFavoritesListPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_202_MediaFavoritesListPage;
                    xamlType.StaticInitializer = StaticInitializer_202_MediaFavoritesListPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 203:
                {   // FenleNo.Media.Views.MediaFavoritesPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_203_MediaFavoritesPage;
                    xamlType.StaticInitializer = StaticInitializer_203_MediaFavoritesPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 204:
                {   // FenleNo.Media.Views.MediaFilteredLibraryPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_204_MediaFilteredLibraryPage;
                    xamlType.StaticInitializer = StaticInitializer_204_MediaFilteredLibraryPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 205:
                {   // FenleNo.Media.Views.MediaHistoryPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_205_MediaHistoryPage;
                    xamlType.StaticInitializer = StaticInitializer_205_MediaHistoryPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 206:
                {   // FenleNo.Media.Views.MediaHomePage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_206_MediaHomePage;
                    xamlType.StaticInitializer = StaticInitializer_206_MediaHomePage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 207:
                {   // FenleNo.Media.Views.MediaLibraryPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_207_MediaLibraryPage;
                    xamlType.StaticInitializer = StaticInitializer_207_MediaLibraryPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 208:
                {   // Microsoft.UI.Xaml.Media.RadialGradientBrush
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Media.XamlCompositionBrushBase"));
                    xamlType.Activator = Activate_208_RadialGradientBrush;
                    xamlType.StaticInitializer = StaticInitializer_208_RadialGradientBrush;
                    xamlType.SetContentPropertyName("Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientStops");
                    xamlType.AddMemberName("GradientStops");
                    xamlType.AddMemberName("Center");
                    xamlType.AddMemberName("GradientOrigin");
                    xamlType.AddMemberName("RadiusX");
                    xamlType.AddMemberName("RadiusY");
                    xamlType.AddMemberName("InterpolationSpace");
                    xamlType.AddMemberName("MappingMode");
                    xamlType.AddMemberName("SpreadMethod");
                    type = xamlType;
                }
                break;
            case 209:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 210:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    xamlType.StaticInitializer = StaticInitializer_210_IObservableVector;
                    xamlType.CollectionAdd = VectorAdd_210_IObservableVector;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 211:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 212:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 213:
                {   // Microsoft.UI.Composition.CompositionColorSpace
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_213_CompositionColorSpace;
                    xamlType.AddEnumValue("Auto", global::Microsoft.UI.Composition.CompositionColorSpace.Auto);
                    xamlType.AddEnumValue("Hsl", global::Microsoft.UI.Composition.CompositionColorSpace.Hsl);
                    xamlType.AddEnumValue("Rgb", global::Microsoft.UI.Composition.CompositionColorSpace.Rgb);
                    xamlType.AddEnumValue("HslLinear", global::Microsoft.UI.Composition.CompositionColorSpace.HslLinear);
                    xamlType.AddEnumValue("RgbLinear", global::Microsoft.UI.Composition.CompositionColorSpace.RgbLinear);
                    type = xamlType;
                }
                break;
            case 214:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 215:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 216:
                {   // FenleNo.Views.MediaPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_216_MediaPage;
                    xamlType.StaticInitializer = StaticInitializer_216_MediaPage;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 217:
                {   // FenleNo.Media.Views.MediaSearchPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_217_MediaSearchPage;
                    xamlType.StaticInitializer = StaticInitializer_217_MediaSearchPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 218:
                {   // FenleNo.Media.Views.MediaServersPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_218_MediaServersPage;
                    xamlType.StaticInitializer = StaticInitializer_218_MediaServersPage;
                    xamlType.AddMemberName("Server");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 219:
                {   // FenleNo.Views.MountsPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_219_MountsPage;
                    xamlType.StaticInitializer = StaticInitializer_219_MountsPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 220:
                {   // FenleNo.Views.MountsViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_220_MountsViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 221:
                {   // FenleNo.Views.PerformancePage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_221_PerformancePage;
                    xamlType.StaticInitializer = StaticInitializer_221_PerformancePage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 222:
                {   // FenleNo.Views.SystemStatusViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_222_SystemStatusViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 223:
                {   // FenleNo.Views.RecentFilesPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_223_RecentFilesPage;
                    xamlType.StaticInitializer = StaticInitializer_223_RecentFilesPage;
                    xamlType.AddMemberName("Store");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 224:
                {   // FenleNo.Views.RecentFilesStore
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.StaticInitializer = StaticInitializer_224_RecentFilesStore;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 225:
                {   // FenleNo.Views.SecurityPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_225_SecurityPage;
                    xamlType.StaticInitializer = StaticInitializer_225_SecurityPage;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 226:
                {   // FenleNo.Views.SettingsPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_226_SettingsPage;
                    xamlType.StaticInitializer = StaticInitializer_226_SettingsPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.AddMemberName("Audio");
                    xamlType.AddMemberName("Integration");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 227:
                {   // FenleNo.Views.SettingsViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_227_SettingsViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 228:
                {   // FenleNo.Views.AudioSettingsViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_228_AudioSettingsViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 229:
                {   // FenleNo.Views.SystemIntegrationViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_229_SystemIntegrationViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 230:
                {   // Microsoft.UI.Xaml.Controls.NavigationView
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlType.Activator = Activate_230_NavigationView;
                    xamlType.StaticInitializer = StaticInitializer_230_NavigationView;
                    xamlType.AddMemberName("PaneDisplayMode");
                    xamlType.AddMemberName("IsBackButtonVisible");
                    xamlType.AddMemberName("IsSettingsVisible");
                    xamlType.AddMemberName("OpenPaneLength");
                    xamlType.AddMemberName("MenuItems");
                    xamlType.AddMemberName("AlwaysShowHeader");
                    xamlType.AddMemberName("AutoSuggestBox");
                    xamlType.AddMemberName("CompactModeThresholdWidth");
                    xamlType.AddMemberName("CompactPaneLength");
                    xamlType.AddMemberName("ContentOverlay");
                    xamlType.AddMemberName("DisplayMode");
                    xamlType.AddMemberName("ExpandedModeThresholdWidth");
                    xamlType.AddMemberName("FooterMenuItems");
                    xamlType.AddMemberName("FooterMenuItemsSource");
                    xamlType.AddMemberName("Header");
                    xamlType.AddMemberName("HeaderTemplate");
                    xamlType.AddMemberName("IsBackEnabled");
                    xamlType.AddMemberName("IsPaneOpen");
                    xamlType.AddMemberName("IsPaneToggleButtonVisible");
                    xamlType.AddMemberName("IsPaneVisible");
                    xamlType.AddMemberName("IsTitleBarAutoPaddingEnabled");
                    xamlType.AddMemberName("MenuItemContainerStyle");
                    xamlType.AddMemberName("MenuItemContainerStyleSelector");
                    xamlType.AddMemberName("MenuItemTemplate");
                    xamlType.AddMemberName("MenuItemTemplateSelector");
                    xamlType.AddMemberName("MenuItemsSource");
                    xamlType.AddMemberName("OverflowLabelMode");
                    xamlType.AddMemberName("PaneCustomContent");
                    xamlType.AddMemberName("PaneFooter");
                    xamlType.AddMemberName("PaneHeader");
                    xamlType.AddMemberName("PaneTitle");
                    xamlType.AddMemberName("PaneToggleButtonStyle");
                    xamlType.AddMemberName("SelectedItem");
                    xamlType.AddMemberName("SelectionFollowsFocus");
                    xamlType.AddMemberName("SettingsItem");
                    xamlType.AddMemberName("ShoulderNavigationEnabled");
                    xamlType.AddMemberName("TemplateSettings");
                    type = xamlType;
                }
                break;
            case 231:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_231_NavigationViewPaneDisplayMode;
                    xamlType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                    xamlType.AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                    xamlType.AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                    xamlType.AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                    xamlType.AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                    type = xamlType;
                }
                break;
            case 232:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_232_NavigationViewBackButtonVisible;
                    xamlType.AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                    xamlType.AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                    xamlType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                    type = xamlType;
                }
                break;
            case 233:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 234:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 235:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_235_NavigationViewDisplayMode;
                    xamlType.AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                    xamlType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                    xamlType.AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                    type = xamlType;
                }
                break;
            case 236:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 237:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_237_NavigationViewOverflowLabelMode;
                    xamlType.AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                    xamlType.AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                    type = xamlType;
                }
                break;
            case 238:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_238_NavigationViewSelectionFollowsFocus;
                    xamlType.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                    xamlType.AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                    type = xamlType;
                }
                break;
            case 239:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_239_NavigationViewShoulderNavigationEnabled;
                    xamlType.AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                    xamlType.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                    xamlType.AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                    type = xamlType;
                }
                break;
            case 240:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_240_NavigationViewTemplateSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 241:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewItemHeader
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    xamlType.Activator = Activate_241_NavigationViewItemHeader;
                    xamlType.StaticInitializer = StaticInitializer_241_NavigationViewItemHeader;
                    type = xamlType;
                }
                break;
            case 242:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlType.StaticInitializer = StaticInitializer_242_NavigationViewItemBase;
                    xamlType.AddMemberName("IsSelected");
                    type = xamlType;
                }
                break;
            case 243:
                {   // Microsoft.UI.Xaml.Controls.NavigationViewItem
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    xamlType.Activator = Activate_243_NavigationViewItem;
                    xamlType.StaticInitializer = StaticInitializer_243_NavigationViewItem;
                    xamlType.AddMemberName("Icon");
                    xamlType.AddMemberName("InfoBadge");
                    xamlType.AddMemberName("CompactPaneLength");
                    xamlType.AddMemberName("HasUnrealizedChildren");
                    xamlType.AddMemberName("IsChildSelected");
                    xamlType.AddMemberName("IsExpanded");
                    xamlType.AddMemberName("MenuItems");
                    xamlType.AddMemberName("MenuItemsSource");
                    xamlType.AddMemberName("SelectsOnInvoked");
                    type = xamlType;
                }
                break;
            case 244:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 245:
                {   // Microsoft.UI.Xaml.Controls.InfoBadge
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlType.Activator = Activate_245_InfoBadge;
                    xamlType.StaticInitializer = StaticInitializer_245_InfoBadge;
                    xamlType.AddMemberName("IconSource");
                    xamlType.AddMemberName("TemplateSettings");
                    xamlType.AddMemberName("Value");
                    type = xamlType;
                }
                break;
            case 246:
                {   // Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_246_InfoBadgeTemplateSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 247:
                {   // FenleNo.Views.ShellPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_247_ShellPage;
                    xamlType.StaticInitializer = StaticInitializer_247_ShellPage;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 248:
                {   // Microsoft.UI.Xaml.Controls.TabView
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlType.Activator = Activate_248_TabView;
                    xamlType.StaticInitializer = StaticInitializer_248_TabView;
                    xamlType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.TabView.TabItems");
                    xamlType.AddMemberName("TabItems");
                    xamlType.AddMemberName("SelectedIndex");
                    xamlType.AddMemberName("TabWidthMode");
                    xamlType.AddMemberName("IsAddTabButtonVisible");
                    xamlType.AddMemberName("AddTabButtonCommand");
                    xamlType.AddMemberName("AddTabButtonCommandParameter");
                    xamlType.AddMemberName("AllowDropTabs");
                    xamlType.AddMemberName("CanDragTabs");
                    xamlType.AddMemberName("CanReorderTabs");
                    xamlType.AddMemberName("CanTearOutTabs");
                    xamlType.AddMemberName("CloseButtonOverlayMode");
                    xamlType.AddMemberName("SelectedItem");
                    xamlType.AddMemberName("TabItemTemplate");
                    xamlType.AddMemberName("TabItemTemplateSelector");
                    xamlType.AddMemberName("TabItemsSource");
                    xamlType.AddMemberName("TabStripFooter");
                    xamlType.AddMemberName("TabStripFooterTemplate");
                    xamlType.AddMemberName("TabStripHeader");
                    xamlType.AddMemberName("TabStripHeaderTemplate");
                    type = xamlType;
                }
                break;
            case 249:
                {   // Microsoft.UI.Xaml.Controls.TabViewWidthMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_249_TabViewWidthMode;
                    xamlType.AddEnumValue("Equal", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Equal);
                    xamlType.AddEnumValue("SizeToContent", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.SizeToContent);
                    xamlType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Compact);
                    type = xamlType;
                }
                break;
            case 250:
                {   // Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    xamlType.StaticInitializer = StaticInitializer_250_TabViewCloseButtonOverlayMode;
                    xamlType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Auto);
                    xamlType.AddEnumValue("OnPointerOver", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.OnPointerOver);
                    xamlType.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Always);
                    type = xamlType;
                }
                break;
            case 251:
                {   // Microsoft.UI.Xaml.Controls.TabViewItem
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                    xamlType.Activator = Activate_251_TabViewItem;
                    xamlType.StaticInitializer = StaticInitializer_251_TabViewItem;
                    xamlType.AddMemberName("Header");
                    xamlType.AddMemberName("IconSource");
                    xamlType.AddMemberName("HeaderTemplate");
                    xamlType.AddMemberName("IsClosable");
                    xamlType.AddMemberName("TabViewTemplateSettings");
                    type = xamlType;
                }
                break;
            case 252:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 253:
                {   // Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.StaticInitializer = StaticInitializer_253_TabViewItemTemplateSettings;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 254:
                {   // FenleNo.Views.SystemStatusPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_254_SystemStatusPage;
                    xamlType.StaticInitializer = StaticInitializer_254_SystemStatusPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 255:
                {   // FenleNo.Views.TransfersPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_255_TransfersPage;
                    xamlType.StaticInitializer = StaticInitializer_255_TransfersPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.AddMemberName("DownloadSpeedLabel");
                    xamlType.AddMemberName("UploadSpeedLabel");
                    xamlType.AddMemberName("ClearFiltersLabel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 256:
                {   // FenleNo.Views.TransfersViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_256_TransfersViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 257:
                {   // FenleNo.Views.WebDavPage
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    xamlType.Activator = Activate_257_WebDavPage;
                    xamlType.StaticInitializer = StaticInitializer_257_WebDavPage;
                    xamlType.AddMemberName("ViewModel");
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 258:
                {   // FenleNo.Views.WebDavViewModel
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    xamlType.StaticInitializer = StaticInitializer_258_WebDavViewModel;
                    xamlType.SetIsReturnTypeStub();
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 259:
                {   // FenleNo.Converters.BoolToVisibilityConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_259_BoolToVisibilityConverter;
                    xamlType.StaticInitializer = StaticInitializer_259_BoolToVisibilityConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 260:
                {   // FenleNo.Converters.InverseBoolToVisibilityConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_260_InverseBoolToVisibilityConverter;
                    xamlType.StaticInitializer = StaticInitializer_260_InverseBoolToVisibilityConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 261:
                {   // FenleNo.Converters.IntToBoolConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_261_IntToBoolConverter;
                    xamlType.StaticInitializer = StaticInitializer_261_IntToBoolConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 262:
                {   // FenleNo.Converters.NullToVisibilityConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_262_NullToVisibilityConverter;
                    xamlType.StaticInitializer = StaticInitializer_262_NullToVisibilityConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 263:
                {   // FenleNo.Converters.StringToVisibilityConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_263_StringToVisibilityConverter;
                    xamlType.StaticInitializer = StaticInitializer_263_StringToVisibilityConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 264:
                {   // FenleNo.Converters.BoolToColorConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_264_BoolToColorConverter;
                    xamlType.StaticInitializer = StaticInitializer_264_BoolToColorConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 265:
                {   // FenleNo.Converters.BoolToIconConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_265_BoolToIconConverter;
                    xamlType.StaticInitializer = StaticInitializer_265_BoolToIconConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 266:
                {   // FenleNo.Converters.BoolToMountedConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_266_BoolToMountedConverter;
                    xamlType.StaticInitializer = StaticInitializer_266_BoolToMountedConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 267:
                {   // FenleNo.Converters.DoubleFormatConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_267_DoubleFormatConverter;
                    xamlType.StaticInitializer = StaticInitializer_267_DoubleFormatConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 268:
                {   // FenleNo.Converters.CountToStringConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_268_CountToStringConverter;
                    xamlType.StaticInitializer = StaticInitializer_268_CountToStringConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 269:
                {   // FenleNo.Converters.BrushKeyConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_269_BrushKeyConverter;
                    xamlType.StaticInitializer = StaticInitializer_269_BrushKeyConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 270:
                {   // FenleNo.Converters.WashBrushConverter
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    xamlType.Activator = Activate_270_WashBrushConverter;
                    xamlType.StaticInitializer = StaticInitializer_270_WashBrushConverter;
                    xamlType.SetIsLocalType();
                    type = xamlType;
                }
                break;
            case 271:
                {   // Windows.UI.Color
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_271_Color;
                    xamlType.AddMemberName("A");
                    xamlType.AddMemberName("R");
                    xamlType.AddMemberName("G");
                    xamlType.AddMemberName("B");
                    type = xamlType;
                }
                break;
            case 272:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_272_Byte;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            case 273:
                {   // Microsoft.UI.Xaml.Thickness
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_273_Thickness;
                    xamlType.AddMemberName("Left");
                    xamlType.AddMemberName("Top");
                    xamlType.AddMemberName("Right");
                    xamlType.AddMemberName("Bottom");
                    type = xamlType;
                }
                break;
            case 274:
                {   // Microsoft.UI.Xaml.CornerRadius
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    xamlType.StaticInitializer = StaticInitializer_274_CornerRadius;
                    xamlType.AddMemberName("TopLeft");
                    xamlType.AddMemberName("TopRight");
                    xamlType.AddMemberName("BottomRight");
                    xamlType.AddMemberName("BottomLeft");
                    type = xamlType;
                }
                break;
            case 275:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    type = xamlType;
                }
                break;
            case 276:
                {   // Microsoft.UI.Xaml.Controls.TreeViewNode
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlType.Activator = Activate_276_TreeViewNode;
                    xamlType.StaticInitializer = StaticInitializer_276_TreeViewNode;
                    xamlType.AddMemberName("Children");
                    xamlType.AddMemberName("Content");
                    xamlType.AddMemberName("Depth");
                    xamlType.AddMemberName("HasChildren");
                    xamlType.AddMemberName("HasUnrealizedChildren");
                    xamlType.AddMemberName("IsExpanded");
                    xamlType.AddMemberName("Parent");
                    xamlType.SetIsBindable();
                    type = xamlType;
                }
                break;
            case 277:
                {
                    var xamlType = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    xamlType.StaticInitializer = StaticInitializer_277_IList;
                    xamlType.CollectionAdd = VectorAdd_277_IList;
                    xamlType.SetIsReturnTypeStub();
                    type = xamlType;
                }
                break;
            }
            return type;
        }
    }
}

#pragma warning restore 1591
