#pragma warning disable 1591

namespace FenleNo.FenleNo_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    var otherProviders = new global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider provider;
                    provider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    otherProviders.Add(provider);
                    _otherProviders = otherProviders;
                }
                return _otherProviders;
            }
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = null;
            foreach (global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                xamlType = xmp.GetXamlType(typeName);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    foundXamlType = xamlType;
                }
            }
            return foundXamlType;
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = null;
            foreach (global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                xamlType = xmp.GetXamlType(type);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    foundXamlType = xamlType;
                }
            }
            return foundXamlType;
        }

        private object get_0_XamlControlsResources_UseCompactResources(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            return that.UseCompactResources;
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            that.UseCompactResources = (global::System.Boolean)Value;
        }
        private object get_1_CDBadge_Text(object instance)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            return that.Text;
        }
        private void set_1_CDBadge_Text(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            that.Text = (global::System.String)Value;
        }
        private object get_2_CDBadge_Glyph(object instance)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            return that.Glyph;
        }
        private void set_2_CDBadge_Glyph(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            that.Glyph = (global::System.String)Value;
        }
        private object get_3_CDBadge_BackgroundColor(object instance)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            return that.BackgroundColor;
        }
        private void set_3_CDBadge_BackgroundColor(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            that.BackgroundColor = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_4_CDBadge_ForegroundColor(object instance)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            return that.ForegroundColor;
        }
        private void set_4_CDBadge_ForegroundColor(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            that.ForegroundColor = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_5_CDBadge_Size(object instance)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            return that.Size;
        }
        private void set_5_CDBadge_Size(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDBadge)instance;
            that.Size = (global::FenleNo.Components.CDBadgeSize)Value;
        }
        private object get_6_CDCloudTypeIcon_Provider(object instance)
        {
            var that = (global::FenleNo.Components.CDCloudTypeIcon)instance;
            return that.Provider;
        }
        private void set_6_CDCloudTypeIcon_Provider(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDCloudTypeIcon)instance;
            that.Provider = (global::System.String)Value;
        }
        private object get_7_CDCloudTypeIcon_LogoSize(object instance)
        {
            var that = (global::FenleNo.Components.CDCloudTypeIcon)instance;
            return that.LogoSize;
        }
        private void set_7_CDCloudTypeIcon_LogoSize(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDCloudTypeIcon)instance;
            that.LogoSize = (global::System.Double)Value;
        }
        private object get_8_CDEmptyState_Glyph(object instance)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            return that.Glyph;
        }
        private void set_8_CDEmptyState_Glyph(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            that.Glyph = (global::System.String)Value;
        }
        private object get_9_CDEmptyState_Title(object instance)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            return that.Title;
        }
        private void set_9_CDEmptyState_Title(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            that.Title = (global::System.String)Value;
        }
        private object get_10_CDEmptyState_Description(object instance)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            return that.Description;
        }
        private void set_10_CDEmptyState_Description(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            that.Description = (global::System.String)Value;
        }
        private object get_11_CDEmptyState_ActionText(object instance)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            return that.ActionText;
        }
        private void set_11_CDEmptyState_ActionText(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            that.ActionText = (global::System.String)Value;
        }
        private object get_12_CDEmptyState_ActionCommand(object instance)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            return that.ActionCommand;
        }
        private void set_12_CDEmptyState_ActionCommand(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDEmptyState)instance;
            that.ActionCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_13_CDErrorState_Message(object instance)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            return that.Message;
        }
        private void set_13_CDErrorState_Message(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            that.Message = (global::System.String)Value;
        }
        private object get_14_CDErrorState_Details(object instance)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            return that.Details;
        }
        private void set_14_CDErrorState_Details(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            that.Details = (global::System.String)Value;
        }
        private object get_15_CDErrorState_RetryCommand(object instance)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            return that.RetryCommand;
        }
        private void set_15_CDErrorState_RetryCommand(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            that.RetryCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_16_CDErrorState_DismissCommand(object instance)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            return that.DismissCommand;
        }
        private void set_16_CDErrorState_DismissCommand(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDErrorState)instance;
            that.DismissCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_17_CDFeatureTile_Glyph(object instance)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            return that.Glyph;
        }
        private void set_17_CDFeatureTile_Glyph(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            that.Glyph = (global::System.String)Value;
        }
        private object get_18_CDFeatureTile_Title(object instance)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            return that.Title;
        }
        private void set_18_CDFeatureTile_Title(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            that.Title = (global::System.String)Value;
        }
        private object get_19_CDFeatureTile_Subtitle(object instance)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            return that.Subtitle;
        }
        private void set_19_CDFeatureTile_Subtitle(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            that.Subtitle = (global::System.String)Value;
        }
        private object get_20_CDFeatureTile_Accent(object instance)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            return that.Accent;
        }
        private void set_20_CDFeatureTile_Accent(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            that.Accent = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_21_CDFeatureTile_Count(object instance)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            return that.Count;
        }
        private void set_21_CDFeatureTile_Count(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            that.Count = (global::System.Int32)Value;
        }
        private object get_22_CDFeatureTile_Command(object instance)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            return that.Command;
        }
        private void set_22_CDFeatureTile_Command(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            that.Command = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_23_CDFeatureTile_CommandParameter(object instance)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            return that.CommandParameter;
        }
        private void set_23_CDFeatureTile_CommandParameter(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDFeatureTile)instance;
            that.CommandParameter = (global::System.Object)Value;
        }
        private object get_24_ProgressRing_IsActive(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.IsActive;
        }
        private void set_24_ProgressRing_IsActive(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.IsActive = (global::System.Boolean)Value;
        }
        private object get_25_ProgressRing_IsIndeterminate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.IsIndeterminate;
        }
        private void set_25_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.IsIndeterminate = (global::System.Boolean)Value;
        }
        private object get_26_ProgressRing_Maximum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Maximum;
        }
        private void set_26_ProgressRing_Maximum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Maximum = (global::System.Double)Value;
        }
        private object get_27_ProgressRing_Minimum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Minimum;
        }
        private void set_27_ProgressRing_Minimum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Minimum = (global::System.Double)Value;
        }
        private object get_28_ProgressRing_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.TemplateSettings;
        }
        private object get_29_ProgressRing_Value(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Value;
        }
        private void set_29_ProgressRing_Value(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Value = (global::System.Double)Value;
        }
        private object get_30_CDHeroStorageCard_Title(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.Title;
        }
        private void set_30_CDHeroStorageCard_Title(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.Title = (global::System.String)Value;
        }
        private object get_31_CDHeroStorageCard_UsedLabel(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.UsedLabel;
        }
        private void set_31_CDHeroStorageCard_UsedLabel(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.UsedLabel = (global::System.String)Value;
        }
        private object get_32_CDHeroStorageCard_QuotaLabel(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.QuotaLabel;
        }
        private void set_32_CDHeroStorageCard_QuotaLabel(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.QuotaLabel = (global::System.String)Value;
        }
        private object get_33_CDHeroStorageCard_ExtraSubtitle(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.ExtraSubtitle;
        }
        private void set_33_CDHeroStorageCard_ExtraSubtitle(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.ExtraSubtitle = (global::System.String)Value;
        }
        private object get_34_CDHeroStorageCard_BadgeText(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.BadgeText;
        }
        private void set_34_CDHeroStorageCard_BadgeText(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.BadgeText = (global::System.String)Value;
        }
        private object get_35_CDHeroStorageCard_BadgeIsLifetime(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.BadgeIsLifetime;
        }
        private void set_35_CDHeroStorageCard_BadgeIsLifetime(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.BadgeIsLifetime = (global::System.Boolean)Value;
        }
        private object get_36_CDHeroStorageCard_Fraction(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.Fraction;
        }
        private void set_36_CDHeroStorageCard_Fraction(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.Fraction = (global::System.Double)Value;
        }
        private object get_37_CDHeroStorageCard_IsLoading(object instance)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            return that.IsLoading;
        }
        private void set_37_CDHeroStorageCard_IsLoading(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDHeroStorageCard)instance;
            that.IsLoading = (global::System.Boolean)Value;
        }
        private object get_38_CDListItem_Glyph(object instance)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            return that.Glyph;
        }
        private void set_38_CDListItem_Glyph(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            that.Glyph = (global::System.String)Value;
        }
        private object get_39_CDListItem_Title(object instance)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            return that.Title;
        }
        private void set_39_CDListItem_Title(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            that.Title = (global::System.String)Value;
        }
        private object get_40_CDListItem_Subtitle(object instance)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            return that.Subtitle;
        }
        private void set_40_CDListItem_Subtitle(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            that.Subtitle = (global::System.String)Value;
        }
        private object get_41_CDListItem_TrailingContent(object instance)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            return that.TrailingContent;
        }
        private void set_41_CDListItem_TrailingContent(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            that.TrailingContent = (global::System.Object)Value;
        }
        private object get_42_CDListItem_Dense(object instance)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            return that.Dense;
        }
        private void set_42_CDListItem_Dense(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            that.Dense = (global::System.Boolean)Value;
        }
        private object get_43_CDListItem_ShowDivider(object instance)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            return that.ShowDivider;
        }
        private void set_43_CDListItem_ShowDivider(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            that.ShowDivider = (global::System.Boolean)Value;
        }
        private object get_44_CDListItem_ShowChevron(object instance)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            return that.ShowChevron;
        }
        private void set_44_CDListItem_ShowChevron(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDListItem)instance;
            that.ShowChevron = (global::System.Boolean)Value;
        }
        private object get_45_ProgressBar_IsIndeterminate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.IsIndeterminate;
        }
        private void set_45_ProgressBar_IsIndeterminate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.IsIndeterminate = (global::System.Boolean)Value;
        }
        private object get_46_ProgressBar_ShowError(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.ShowError;
        }
        private void set_46_ProgressBar_ShowError(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.ShowError = (global::System.Boolean)Value;
        }
        private object get_47_ProgressBar_ShowPaused(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.ShowPaused;
        }
        private void set_47_ProgressBar_ShowPaused(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.ShowPaused = (global::System.Boolean)Value;
        }
        private object get_48_ProgressBar_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.TemplateSettings;
        }
        private object get_49_CDLoadingState_Message(object instance)
        {
            var that = (global::FenleNo.Components.CDLoadingState)instance;
            return that.Message;
        }
        private void set_49_CDLoadingState_Message(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDLoadingState)instance;
            that.Message = (global::System.String)Value;
        }
        private object get_50_CDLoadingState_ShowProgress(object instance)
        {
            var that = (global::FenleNo.Components.CDLoadingState)instance;
            return that.ShowProgress;
        }
        private void set_50_CDLoadingState_ShowProgress(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDLoadingState)instance;
            that.ShowProgress = (global::System.Boolean)Value;
        }
        private object get_51_CDLoadingState_Progress(object instance)
        {
            var that = (global::FenleNo.Components.CDLoadingState)instance;
            return that.Progress;
        }
        private void set_51_CDLoadingState_Progress(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDLoadingState)instance;
            that.Progress = (global::System.Double)Value;
        }
        private object get_52_CDProviderLogo_Provider(object instance)
        {
            var that = (global::FenleNo.Components.CDProviderLogo)instance;
            return that.Provider;
        }
        private void set_52_CDProviderLogo_Provider(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDProviderLogo)instance;
            that.Provider = (global::System.String)Value;
        }
        private object get_53_CDProviderLogo_LogoSize(object instance)
        {
            var that = (global::FenleNo.Components.CDProviderLogo)instance;
            return that.LogoSize;
        }
        private void set_53_CDProviderLogo_LogoSize(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDProviderLogo)instance;
            that.LogoSize = (global::System.Double)Value;
        }
        private object get_54_CDQuotaBar_Fraction(object instance)
        {
            var that = (global::FenleNo.Components.CDQuotaBar)instance;
            return that.Fraction;
        }
        private void set_54_CDQuotaBar_Fraction(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDQuotaBar)instance;
            that.Fraction = (global::System.Double)Value;
        }
        private object get_55_CDQuotaBar_BarHeight(object instance)
        {
            var that = (global::FenleNo.Components.CDQuotaBar)instance;
            return that.BarHeight;
        }
        private void set_55_CDQuotaBar_BarHeight(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDQuotaBar)instance;
            that.BarHeight = (global::System.Double)Value;
        }
        private object get_56_CDStatCard_Glyph(object instance)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            return that.Glyph;
        }
        private void set_56_CDStatCard_Glyph(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            that.Glyph = (global::System.String)Value;
        }
        private object get_57_CDStatCard_Label(object instance)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            return that.Label;
        }
        private void set_57_CDStatCard_Label(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            that.Label = (global::System.String)Value;
        }
        private object get_58_CDStatCard_Value(object instance)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            return that.Value;
        }
        private void set_58_CDStatCard_Value(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            that.Value = (global::System.String)Value;
        }
        private object get_59_CDStatCard_Suffix(object instance)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            return that.Suffix;
        }
        private void set_59_CDStatCard_Suffix(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            that.Suffix = (global::System.String)Value;
        }
        private object get_60_CDStatCard_Sub(object instance)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            return that.Sub;
        }
        private void set_60_CDStatCard_Sub(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            that.Sub = (global::System.String)Value;
        }
        private object get_61_CDStatCard_Accent(object instance)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            return that.Accent;
        }
        private void set_61_CDStatCard_Accent(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            that.Accent = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_62_CDStatCard_Fraction(object instance)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            return that.Fraction;
        }
        private void set_62_CDStatCard_Fraction(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CDStatCard)instance;
            that.Fraction = (global::System.Nullable<global::System.Double>)Value;
        }
        private object get_63_CloudStorageCard_Cloud(object instance)
        {
            var that = (global::FenleNo.Components.CloudStorageCard)instance;
            return that.Cloud;
        }
        private void set_63_CloudStorageCard_Cloud(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CloudStorageCard)instance;
            that.Cloud = (global::FenleNo.Core.Models.CloudApi)Value;
        }
        private object get_64_CloudStorageCard_Membership(object instance)
        {
            var that = (global::FenleNo.Components.CloudStorageCard)instance;
            return that.Membership;
        }
        private void set_64_CloudStorageCard_Membership(object instance, object Value)
        {
            var that = (global::FenleNo.Components.CloudStorageCard)instance;
            that.Membership = (global::FenleNo.Core.Models.CloudMembership)Value;
        }
        private object get_65_SettingsValueRow_Label(object instance)
        {
            var that = (global::FenleNo.Components.SettingsValueRow)instance;
            return that.Label;
        }
        private void set_65_SettingsValueRow_Label(object instance, object Value)
        {
            var that = (global::FenleNo.Components.SettingsValueRow)instance;
            that.Label = (global::System.String)Value;
        }
        private object get_66_SettingsValueRow_Value(object instance)
        {
            var that = (global::FenleNo.Components.SettingsValueRow)instance;
            return that.Value;
        }
        private void set_66_SettingsValueRow_Value(object instance, object Value)
        {
            var that = (global::FenleNo.Components.SettingsValueRow)instance;
            that.Value = (global::System.String)Value;
        }
        private object get_67_FileInspectorPane_Selection(object instance)
        {
            var that = (global::FenleNo.Components.FileInspectorPane)instance;
            return that.Selection;
        }
        private void set_67_FileInspectorPane_Selection(object instance, object Value)
        {
            var that = (global::FenleNo.Components.FileInspectorPane)instance;
            that.Selection = (global::System.Collections.Generic.IList<global::FenleNo.Core.Models.FileItem>)Value;
        }
        private object get_68_FileItem_Id(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.Id;
        }
        private void set_68_FileItem_Id(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.Id = (global::System.String)Value;
        }
        private object get_69_FileItem_Name(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.Name;
        }
        private void set_69_FileItem_Name(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.Name = (global::System.String)Value;
        }
        private object get_70_FileItem_Path(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.Path;
        }
        private void set_70_FileItem_Path(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.Path = (global::System.String)Value;
        }
        private object get_71_FileItem_Size(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.Size;
        }
        private void set_71_FileItem_Size(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.Size = (global::System.Int64)Value;
        }
        private object get_72_FileItem_IsDirectory(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.IsDirectory;
        }
        private void set_72_FileItem_IsDirectory(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.IsDirectory = (global::System.Boolean)Value;
        }
        private object get_73_FileItem_IsRoot(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.IsRoot;
        }
        private void set_73_FileItem_IsRoot(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.IsRoot = (global::System.Boolean)Value;
        }
        private object get_74_FileItem_IsCloudRoot(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.IsCloudRoot;
        }
        private void set_74_FileItem_IsCloudRoot(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.IsCloudRoot = (global::System.Boolean)Value;
        }
        private object get_75_FileItem_IsCloudDirectory(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.IsCloudDirectory;
        }
        private void set_75_FileItem_IsCloudDirectory(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.IsCloudDirectory = (global::System.Boolean)Value;
        }
        private object get_76_FileItem_IsLocal(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.IsLocal;
        }
        private void set_76_FileItem_IsLocal(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.IsLocal = (global::System.Boolean)Value;
        }
        private object get_77_FileItem_LocalPath(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.LocalPath;
        }
        private void set_77_FileItem_LocalPath(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.LocalPath = (global::System.String)Value;
        }
        private object get_78_FileItem_HasLocalPath(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.HasLocalPath;
        }
        private object get_79_FileItem_CanSearch(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.CanSearch;
        }
        private void set_79_FileItem_CanSearch(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.CanSearch = (global::System.Boolean)Value;
        }
        private object get_80_FileItem_CanContentSearch(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.CanContentSearch;
        }
        private void set_80_FileItem_CanContentSearch(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.CanContentSearch = (global::System.Boolean)Value;
        }
        private object get_81_FileItem_CanOfflineDownload(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.CanOfflineDownload;
        }
        private void set_81_FileItem_CanOfflineDownload(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.CanOfflineDownload = (global::System.Boolean)Value;
        }
        private object get_82_FileItem_CanAddShareLink(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.CanAddShareLink;
        }
        private void set_82_FileItem_CanAddShareLink(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.CanAddShareLink = (global::System.Boolean)Value;
        }
        private object get_83_FileItem_SupportOfflineDownloadManagement(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.SupportOfflineDownloadManagement;
        }
        private void set_83_FileItem_SupportOfflineDownloadManagement(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.SupportOfflineDownloadManagement = (global::System.Boolean)Value;
        }
        private object get_84_FileItem_CanDeletePermanently(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.CanDeletePermanently;
        }
        private void set_84_FileItem_CanDeletePermanently(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.CanDeletePermanently = (global::System.Boolean)Value;
        }
        private object get_85_FileItem_CanCreateEncryptedFolder(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.CanCreateEncryptedFolder;
        }
        private void set_85_FileItem_CanCreateEncryptedFolder(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.CanCreateEncryptedFolder = (global::System.Boolean)Value;
        }
        private object get_86_FileItem_CanLock(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.CanLock;
        }
        private void set_86_FileItem_CanLock(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.CanLock = (global::System.Boolean)Value;
        }
        private object get_87_FileItem_ReadOnly(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.ReadOnly;
        }
        private void set_87_FileItem_ReadOnly(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.ReadOnly = (global::System.Boolean)Value;
        }
        private object get_88_FileItem_IsArchiveFolder(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.IsArchiveFolder;
        }
        private void set_88_FileItem_IsArchiveFolder(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.IsArchiveFolder = (global::System.Boolean)Value;
        }
        private object get_89_FileItem_ArchiveFormat(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.ArchiveFormat;
        }
        private void set_89_FileItem_ArchiveFormat(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.ArchiveFormat = (global::System.String)Value;
        }
        private object get_90_FileItem_ArchiveState(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.ArchiveState;
        }
        private void set_90_FileItem_ArchiveState(object instance, object Value)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            that.ArchiveState = (global::System.Nullable<global::System.Int32>)Value;
        }
        private object get_91_FileItem_IsInArchiveFolder(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.IsInArchiveFolder;
        }
        private object get_92_FileItem_ArchiveBadgeText(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.ArchiveBadgeText;
        }
        private object get_93_FileItem_ArchiveHasProblem(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.ArchiveHasProblem;
        }
        private object get_94_FileItem_HasArchiveBadge(object instance)
        {
            var that = (global::FenleNo.Core.Models.FileItem)instance;
            return that.HasArchiveBadge;
        }
    }
}

#pragma warning restore 1591
