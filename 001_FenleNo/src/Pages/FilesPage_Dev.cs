/*
 * Binds the FileItem behind each instance of two FilesPage item templates to that template's
 * controls. Each binding object copies item properties into text, glyphs, brushes, visibility,
 * tooltips, automation names and a progress value. Items reach a binding object either through
 * ProcessBindings, which runs once per container phase, or through DataContextChangedHandler and
 * Update, which push every property with the NOT_PHASED bit. Each Update_ method calls its setter
 * only when the phase bits match its mask, so phase 0 and full updates set everything while the
 * DATA_CHANGED bit reaches only properties whose masks include it. A companion tracking object
 * holds a weak reference back to its binding object and subscribes to the current item's
 * PropertyChanged. It re-pushes the changed property, and converters are looked up in the root
 * element's resources, which are cached on first use.
 */
namespace FenleNo.Pages
{
    public sealed partial class FilesPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class FilesPage_obj112_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::FenleNo.Pages.FilesPage.IFilesPage_Bindings
        {
            /// <summary>
            /// Replaces the item this binding object reads from. It returns true only for a
            /// non-null value, so callers such as DataContextChangedHandler push values only when
            /// there is something to show. A null value leaves the previous dataRoot in place but
            /// still detaches its listener.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                // The old item's PropertyChanged subscription is removed before dataRoot is
                // overwritten. After the assignment the tracking object could no longer find the
                // old item to unsubscribe from it.
                bindingsTracking.ReleaseAllListeners();

                if(newDataRoot != null)
                {
                    // CastExtensions.As casts the incoming object to FileItem. It works both for
                    // plain .NET objects and for WinRT-projected ones.
                    dataRoot = global::WinRT.CastExtensions.As<global::FenleNo.Core.Models.FileItem>(newDataRoot);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Stores the element whose Resources are searched first by LookupConverter. It is kept
            /// only as a weak reference, so the binding object does not keep the page element
            /// alive. It must be called before the first converter lookup.
            /// </summary>
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// Resolves a converter by resource key for the visibility setters. On the first call
            /// it takes the Resources of the lookup root and caches the dictionary, then drops the
            /// weak reference, so later calls never touch the root element again.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement rootElement;
                    // TryGetTarget leaves rootElement null if the root has already been collected.
                    // The next line reads Resources from whatever it returns.
                    converterLookupRoot.TryGetTarget(out rootElement);
                    localResources = rootElement.Resources;
                    // The weak reference is cleared once the dictionary is cached. From here on
                    // localResources is the only link to the root's resources.
                    converterLookupRoot = null;
                }

                // A key found in the root's own resources wins. Otherwise the application-wide
                // dictionary is indexed directly, for example when BoolToVisibilityConverter is
                // defined only at application level.
                return localResources.ContainsKey(key)
                    ? (global::Microsoft.UI.Xaml.Data.IValueConverter)localResources[key]
                    : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key] ;
            }

            /// <summary>
            /// Pushes item properties into the controls of this template. The phase argument is a
            /// bit set: bit 0 means container phase 0, bit 30 a change notification, bit 31 an
            /// unphased full update. Each group below runs only if phase shares a bit with its
            /// mask. For example, phase 1 &lt;&lt; 31 passes every group, while a value of 2
            /// (container phase 1) passes none.
            /// </summary>
            private void Update_(global::FenleNo.Core.Models.FileItem obj, int phase)
            {
                // Listener bookkeeping runs before the null check. A null item therefore still
                // detaches the previous subscription even though no control values change.
                bindingsTracking.UpdateChildListeners_(obj);

                if (obj != null)
                {
                    // The mask is bits 0 and 31. These bindings are refreshed on phase 0 and on
                    // full updates, but not on a bare change notification.
                    if ((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_AutomationName(obj.AutomationName, phase);
                        Update_Name(obj.Name, phase);
                        Update_Icon(obj.Icon, phase);
                        Update_IconBrush(obj.IconBrush, phase);
                    }
                    // This mask adds bit 30, so ShowsFallbackIcon is also refreshed by
                    // PropertyChanged_ when it passes the change-notification bit.
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ShowsFallbackIcon(obj.ShowsFallbackIcon, phase);
                    }
                    if ((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_ProviderKey(obj.ProviderKey, phase);
                        Update_HasProviderLogo(obj.HasProviderLogo, phase);
                    }
                    // Thumbnail image and visibility both carry bit 30. A thumbnail that finishes
                    // loading later can be shown through a PropertyChanged notification without a
                    // full update.
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ThumbnailImage(obj.ThumbnailImage, phase);
                        Update_HasThumbnail(obj.HasThumbnail, phase);
                    }
                    if ((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_KindBadgeBrush(obj.KindBadgeBrush, phase);
                        Update_ShowKindBadge(obj.ShowKindBadge, phase);
                        Update_HasArchiveBadge(obj.HasArchiveBadge, phase);
                        Update_EncryptionGlyph(obj.EncryptionGlyph, phase);
                        Update_EncryptionBrush(obj.EncryptionBrush, phase);
                        Update_HasEncryptionBadge(obj.HasEncryptionBadge, phase);
                        Update_EncryptionName(obj.EncryptionName, phase);
                    }
                    // Resume progress also carries bit 30. The progress bar's value and visibility
                    // therefore follow PropertyChanged updates while the item is displayed.
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ResumeFractionValue(obj.ResumeFractionValue, phase);
                        Update_HasResumeProgress(obj.HasResumeProgress, phase);
                    }
                    if ((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_ArchiveBadgeText(obj.ArchiveBadgeText, phase);
                        Update_ArchiveHasProblem(obj.ArchiveHasProblem, phase);
                        Update_KindBadgeText(obj.KindBadgeText, phase);
                    }
                }
            }
            /// <summary>
            /// obj112 is read through its Target rather than used directly. The setter is skipped
            /// when that reference no longer yields a Border, for example after the element has
            /// been collected.
            /// </summary>
            private void Update_AutomationName(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    if (this.obj112.Target as global::Microsoft.UI.Xaml.Controls.Border != null)
                    {
                        global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj112.Target as global::Microsoft.UI.Xaml.Controls.Border, obj, null);
                    }
                }
            }
            /// <summary>
            /// One string feeds two controls: the item name becomes the tooltip of obj113 and the
            /// text of obj114.
            /// </summary>
            private void Update_Name(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj113, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj114, obj, null);
                
                }
            }
            /// <summary>
            /// The Icon string is applied as the FontIcon glyph of obj115. The next method sets the
            /// same control's foreground brush.
            /// </summary>
            private void Update_Icon(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj115, obj, null);
                }
            }
            private void Update_IconBrush(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj115, obj, null);
                }
            }
            /// <summary>
            /// The bool is turned into a Visibility through the converter found under
            /// BoolToVisibilityConverter, and the result is cast to Visibility. The converter is
            /// looked up again on every call, but after the first call the lookup reads only the
            /// cached dictionary.
            /// </summary>
            private void Update_ShowsFallbackIcon(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj115, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// Passes the provider key to the Provider property of the CDCloudTypeIcon in obj116.
            /// HasProviderLogo then sets that same control's visibility.
            /// </summary>
            private void Update_ProviderKey(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_FenleNo_Components_CDCloudTypeIcon_Provider(obj116, obj, null);
                }
            }
            private void Update_HasProviderLogo(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj116, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The BitmapImage becomes the Image source of obj117. Its visibility is set separately
            /// by Update_HasThumbnail from the HasThumbnail flag.
            /// </summary>
            private void Update_ThumbnailImage(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj117, obj, null);
                }
            }
            private void Update_HasThumbnail(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj117, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// Background brush and visibility of the kind badge both target the Border in obj118.
            /// Its caption text is set by Update_KindBadgeText on obj124.
            /// </summary>
            private void Update_KindBadgeBrush(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj118, obj, null);
                }
            }
            private void Update_ShowKindBadge(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj118, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_HasArchiveBadge(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj119, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// Glyph, foreground, visibility and automation name of the encryption icon all target
            /// the same FontIcon, obj120. These four updates together describe that one control.
            /// </summary>
            private void Update_EncryptionGlyph(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj120, obj, null);
                }
            }
            private void Update_EncryptionBrush(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj120, obj, null);
                }
            }
            private void Update_HasEncryptionBadge(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj120, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_EncryptionName(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj120, obj, null);
                }
            }
            /// <summary>
            /// The double goes straight into the RangeBase Value of obj121 without a converter. Its
            /// range is whatever the progress bar's Minimum and Maximum are.
            /// </summary>
            private void Update_ResumeFractionValue(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj121, obj);
                }
            }
            private void Update_HasResumeProgress(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj121, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ArchiveBadgeText(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj122, obj, null);
                }
            }
            /// <summary>
            /// This flag sets the visibility of obj123, a different element from the archive badge
            /// text in obj122.
            /// </summary>
            private void Update_ArchiveHasProblem(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj123, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_KindBadgeText(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj124, obj, null);
                }
            }

            /// <summary>
            /// Keeps the current FileItem's PropertyChanged subscription for one obj112 binding
            /// object. It turns property notifications into calls of the matching Update_ method
            /// with the change-notification bit.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            private class FilesPage_obj112_BindingsTracking
            {
                /// <summary>
                /// A weak reference lets the binding object be collected even while the item's
                /// event still points at this tracker.
                /// </summary>
                global::System.WeakReference<global::FenleNo.Pages.FilesPage.FilesPage_obj112_Bindings> weakRefToBindingObj;

                public FilesPage_obj112_BindingsTracking(global::FenleNo.Pages.FilesPage.FilesPage_obj112_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<global::FenleNo.Pages.FilesPage.FilesPage_obj112_Bindings>(obj);
                }

                /// <summary>
                /// Returns the binding object, or null once it has been collected. On the first
                /// failed lookup it clears the reference and releases listeners.
                /// </summary>
                public global::FenleNo.Pages.FilesPage.FilesPage_obj112_Bindings TryGetBindingObject()
                {
                    global::FenleNo.Pages.FilesPage.FilesPage_obj112_Bindings bindingObject = null;
                    if(weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            // ReleaseAllListeners calls back into this method, but
                            // weakRefToBindingObj is already null at that point. The nested call
                            // returns null at once and does not recurse further.
                            ReleaseAllListeners();
                        }
                    }

                    return bindingObject;
                }

                /// <summary>
                /// Detaching is done by moving the listener to no item. UpdateChildListeners_ with
                /// null unsubscribes from dataRoot and subscribes to nothing.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                }

                /// <summary>
                /// Handles PropertyChanged from the tracked FileItem. Each listed property is
                /// re-read from the sender and pushed with DATA_CHANGED, so only the bit-30 setters
                /// act. Notifications are ignored once the binding object is gone.
                /// </summary>
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::FenleNo.Pages.FilesPage.FilesPage_obj112_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        
                        // A null or empty property name means every property may have changed. All
                        // five properties that this tracker listens for are refreshed, and the
                        // other bindings keep their values until the next phase or full update.
                        if (global::System.String.IsNullOrEmpty(propName))
                        {
                            var newObj = sender as global::FenleNo.Core.Models.FileItem;
                            if (newObj != null)
                            {
                                bindings.Update_ShowsFallbackIcon(newObj.ShowsFallbackIcon, DATA_CHANGED);
                                bindings.Update_ThumbnailImage(newObj.ThumbnailImage, DATA_CHANGED);
                                bindings.Update_HasThumbnail(newObj.HasThumbnail, DATA_CHANGED);
                                bindings.Update_ResumeFractionValue(newObj.ResumeFractionValue, DATA_CHANGED);
                                bindings.Update_HasResumeProgress(newObj.HasResumeProgress, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            // Only these five names lead to an update. A notification for any
                            // other property, such as Name, falls through the switch without
                            // effect.
                            switch(propName)
                            {
                                case "ShowsFallbackIcon":
                                    {
                                        var newObj = sender as global::FenleNo.Core.Models.FileItem;
                                        if(newObj != null)
                                        {
                                        bindings.Update_ShowsFallbackIcon(newObj.ShowsFallbackIcon, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ThumbnailImage":
                                    {
                                        var newObj = sender as global::FenleNo.Core.Models.FileItem;
                                        if(newObj != null)
                                        {
                                        bindings.Update_ThumbnailImage(newObj.ThumbnailImage, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "HasThumbnail":
                                    {
                                        var newObj = sender as global::FenleNo.Core.Models.FileItem;
                                        if(newObj != null)
                                        {
                                        bindings.Update_HasThumbnail(newObj.HasThumbnail, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ResumeFractionValue":
                                    {
                                        var newObj = sender as global::FenleNo.Core.Models.FileItem;
                                        if(newObj != null)
                                        {
                                        bindings.Update_ResumeFractionValue(newObj.ResumeFractionValue, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "HasResumeProgress":
                                    {
                                        var newObj = sender as global::FenleNo.Core.Models.FileItem;
                                        if(newObj != null)
                                        {
                                        bindings.Update_HasResumeProgress(newObj.HasResumeProgress, DATA_CHANGED);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Moves the PropertyChanged subscription from dataRoot to obj and makes obj the
                /// new dataRoot. With a null obj it only unsubscribes, and dataRoot keeps the old
                /// item.
                /// </summary>
                public void UpdateChildListeners_(global::FenleNo.Core.Models.FileItem obj)
                {
                    global::FenleNo.Pages.FilesPage.FilesPage_obj112_Bindings bindings = TryGetBindingObject();
                    if(bindings != null)
                    {
                        // Unsubscribing runs before subscribing. If obj is the same item as
                        // dataRoot, it ends with exactly one handler attached rather than two.
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                        }

                        if (obj != null)
                        {
                            // Updating dataRoot here keeps the subscribed item and dataRoot the
                            // same object. The next unsubscribe then targets the item that
                            // actually holds the handler.
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }
            }
        }

        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.FenleNoVtableClasses.FenleNo_Pages_FilesPage_FilesPage_obj127_BindingsWinRTTypeDetails))]
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        private partial class FilesPage_obj127_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::FenleNo.Pages.FilesPage.IFilesPage_Bindings
        {
            // DataRoot

            private global::FenleNo.Core.Models.FileItem dataRoot;

            // Is Initialized

            private bool initialized = false;

            // State constants

            private const int NOT_PHASED = (1 << 31);

            /// <summary>
            /// Together with NOT_PHASED and bit 0, this gives the three bits tested by the Update_
            /// masks. Bit 30 marks a refresh that comes from a property notification.
            /// </summary>
            private const int DATA_CHANGED = (1 << 30);

            // Local resources

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;

            // ConverterLookupRoot

            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;

            // DataContextChanged handler removed

            private bool removedDataContextHandler = false;

            // Binding tracking fields

            private global::System.WeakReference obj127;
            /// <summary>
            /// obj128 to obj140 hold strong references to the template's controls, set in Connect.
            /// Only obj127 is held weakly.
            /// </summary>
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj128;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj129;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj130;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj131;
            private global::Microsoft.UI.Xaml.Controls.Button obj132;
            private global::Microsoft.UI.Xaml.Controls.Border obj133;
            private global::Microsoft.UI.Xaml.Controls.ProgressBar obj134;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj135;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj136;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj137;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj138;
            private global::FenleNo.Components.CDCloudTypeIcon obj139;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj140;

            /// <summary>
            /// The tracker keeps only a weak reference back to this object. This field keeps the
            /// tracker alive for as long as this binding object lives.
            /// </summary>
            private global::FenleNo.Pages.FilesPage.FilesPage_obj127_Bindings.FilesPage_obj127_BindingsTracking bindingsTracking;
            /// <summary>
            /// The tracker is created before any item is set, because SetDataRoot and Update_ call
            /// into it first thing.
            /// </summary>
            public FilesPage_obj127_Bindings()
            {
                bindingsTracking = new global::FenleNo.Pages.FilesPage.FilesPage_obj127_Bindings.FilesPage_obj127_BindingsTracking(this);
            }

            /// <summary>
            /// Receives each template element with the connection id it was registered under. The
            /// element is stored in the matching field, and ids outside 127 to 140 fall to the
            /// default branch and are ignored.
            /// </summary>
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                    default:
                        break;
                    case 127:
                        // The Border for id 127 is kept as a WeakReference. Every use goes through
                        // Target and is checked for null.
                        this.obj127 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target));
                        break;
                    case 128:
                        this.obj128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 129:
                        this.obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 130:
                        this.obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 131:
                        this.obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 132:
                        this.obj132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 133:
                        this.obj133 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 134:
                        this.obj134 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                        break;
                    case 135:
                        this.obj135 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 136:
                        this.obj136 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 137:
                        this.obj137 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 138:
                        this.obj138 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 139:
                        this.obj139 = global::WinRT.CastExtensions.As<global::FenleNo.Components.CDCloudTypeIcon>(target);
                        break;
                    case 140:
                        this.obj140 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                }
            }
            /// <summary>
            /// No element of this template has its own binding connector, so every connection id
            /// yields null.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
            {
                return null;
            }

            /// <summary>
            /// Used before container phases take over. A non-null new DataContext becomes dataRoot
            /// and triggers a full update, while a null one leaves the controls as they are.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if(SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }
            /// <summary>
            /// Adapts a container-content-changing event to the four-argument overload. It returns
            /// the next phase it wants, which is -1 here, so no further phase is requested.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }
            /// <summary>
            /// Resetting the template only detaches the item listener. Control values stay until
            /// the next item is bound.
            /// </summary>
            public void ResetTemplate()
            {
                Recycle();
            }
            /// <summary>
            /// Binds the item for a given container phase. Phase 0 sets the data root, and every
            /// phase then runs Update_ with the single bit 1 &lt;&lt; phase. nextPhase stays -1
            /// throughout.
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;

                    SetDataRoot(item);

                    // The first phase-0 call unhooks DataContextChangedHandler from the Border,
                    // once per binding object. From then on items come only through
                    // ProcessBindings, and a later DataContext change no longer triggers Update.
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // If the Border has already been collected, the handler cannot be removed.
                        // The flag is still set, so no later attempt is made.
                        var dataContextChangedTarget = obj127.Target as global::Microsoft.UI.Xaml.Controls.Border;
                        if (dataContextChangedTarget != null)
                        {
                        dataContextChangedTarget.DataContextChanged -= DataContextChangedHandler;
                        }
                    }
                    // Marks the bindings as filled, so a later Initialize call does not push a
                    // second full update.
                    initialized = true;
                }

                // Phase 0 gives 1 << 0 = 1 and passes every group in Update_. Phase 1 gives 2,
                // which matches no mask, so only the listener moves to the item.
                Update_(global::WinRT.CastExtensions.As<global::FenleNo.Core.Models.FileItem>(item), (1 << phase));
            }

            /// <summary>
            /// Detaches the PropertyChanged listener but keeps dataRoot. A later Update would
            /// reattach it and refill from the same item.
            /// </summary>
            public void Recycle()
            {
                bindingsTracking.ReleaseAllListeners();
            }

            // IFilesPage_Bindings

            public void Initialize()
            {
                // Fills the controls only if nothing has done so yet. A DataContextChanged update
                // or a phase-0 pass already sets initialized.
                if (!initialized)
                {
                    Update();
                }
            }
            
            /// <summary>
            /// Pushes every property of dataRoot with NOT_PHASED, which passes every mask. Through
            /// Update_ it also subscribes to dataRoot's PropertyChanged.
            /// </summary>
            public void Update()
            {
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }

            /// <summary>
            /// Clearing initialized means the next Initialize call pushes a full update again and
            /// resubscribes.
            /// </summary>
            public void StopTracking()
            {
                bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            /// <summary>
            /// This template has no elements that are loaded and unloaded on demand. Any connection
            /// id passed here raises ArgumentException.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Same contract as the obj112 version. The old listener goes first, a non-null item
            /// replaces dataRoot and returns true, and null returns false without touching
            /// dataRoot.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();

                if(newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::FenleNo.Core.Models.FileItem>(newDataRoot);
                    return true;
                }

                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// Caches the lookup root's Resources on the first call and then falls back to
            /// application resources for keys the page does not define.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement rootElement;
                    converterLookupRoot.TryGetTarget(out rootElement);
                    localResources = rootElement.Resources;
                    converterLookupRoot = null;
                }

                return localResources.ContainsKey(key)
                    ? (global::Microsoft.UI.Xaml.Data.IValueConverter)localResources[key]
                    : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key] ;
            }

            /// <summary>
            /// Pushes this row template's properties under the same phase masks as the obj112
            /// version. Here only the resume progress group also accepts the change-notification
            /// bit 30.
            /// </summary>
            private void Update_(global::FenleNo.Core.Models.FileItem obj, int phase)
            {
                bindingsTracking.UpdateChildListeners_(obj);

                if (obj != null)
                {
                    // Text fields, the search-result path, the name and the archive badge flag are
                    // set on phase 0 or on a full update only.
                    if ((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_AutomationName(obj.AutomationName, phase);
                        Update_TypeDisplay(obj.TypeDisplay, phase);
                        Update_SizeDisplay(obj.SizeDisplay, phase);
                        Update_ModifiedDisplay(obj.ModifiedDisplay, phase);
                        Update_Path(obj.Path, phase);
                        Update_IsSearchResultRow(obj.IsSearchResultRow, phase);
                        Update_Name(obj.Name, phase);
                        Update_HasArchiveBadge(obj.HasArchiveBadge, phase);
                    }
                    // Resume fraction and its visibility are the only bindings here that bit 30
                    // can refresh.
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ResumeFractionValue(obj.ResumeFractionValue, phase);
                        Update_HasResumeProgress(obj.HasResumeProgress, phase);
                    }
                    if ((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_ArchiveBadgeText(obj.ArchiveBadgeText, phase);
                        Update_ArchiveHasProblem(obj.ArchiveHasProblem, phase);
                        Update_Icon(obj.Icon, phase);
                        Update_IconBrush(obj.IconBrush, phase);
                        Update_HasProviderLogo(obj.HasProviderLogo, phase);
                        Update_ProviderKey(obj.ProviderKey, phase);
                        Update_EncryptionGlyph(obj.EncryptionGlyph, phase);
                        Update_EncryptionBrush(obj.EncryptionBrush, phase);
                        Update_HasEncryptionBadge(obj.HasEncryptionBadge, phase);
                        Update_EncryptionName(obj.EncryptionName, phase);
                    }
                }
            }
            private void Update_AutomationName(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    // obj127 is weak, so the automation name is set only while the Border can
                    // still be reached through Target.
                    if (this.obj127.Target as global::Microsoft.UI.Xaml.Controls.Border != null)
                    {
                        global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj127.Target as global::Microsoft.UI.Xaml.Controls.Border, obj, null);
                    }
                }
            }
            private void Update_TypeDisplay(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj128, obj, null);
                }
            }
            private void Update_SizeDisplay(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj129, obj, null);
                }
            }
            private void Update_ModifiedDisplay(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj130, obj, null);
                }
            }
            private void Update_Path(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj131, obj, null);
                }
            }
            /// <summary>
            /// IsSearchResultRow sets the visibility of obj131, the same TextBlock that Update_Path
            /// fills with the path text.
            /// </summary>
            private void Update_IsSearchResultRow(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj131, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The name becomes the tooltip of the Button in obj132 and the text of obj137.
            /// </summary>
            private void Update_Name(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj132, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj137, obj, null);
                
                }
            }
            /// <summary>
            /// In this template the archive badge flag sets the visibility of the Border in obj133,
            /// while the badge text goes to obj135.
            /// </summary>
            private void Update_HasArchiveBadge(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj133, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The double becomes the Value of the ProgressBar in obj134, and
            /// Update_HasResumeProgress sets that bar's visibility.
            /// </summary>
            private void Update_ResumeFractionValue(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj134, obj);
                }
            }
            private void Update_HasResumeProgress(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj134, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ArchiveBadgeText(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj135, obj, null);
                }
            }
            /// <summary>
            /// ArchiveHasProblem sets the visibility of the FontIcon in obj136.
            /// </summary>
            private void Update_ArchiveHasProblem(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj136, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Icon(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj138, obj, null);
                }
            }
            private void Update_IconBrush(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj138, obj, null);
                }
            }
            /// <summary>
            /// One flag drives two controls through two differently keyed converters. The FontIcon
            /// obj138 uses InverseBoolToVisibilityConverter and the CDCloudTypeIcon obj139 uses
            /// BoolToVisibilityConverter, so with converters that do what their keys say, only one
            /// of them is visible.
            /// </summary>
            private void Update_HasProviderLogo(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj138, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("InverseBoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj139, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The provider key goes to the same CDCloudTypeIcon whose visibility the previous
            /// method sets.
            /// </summary>
            private void Update_ProviderKey(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_FenleNo_Components_CDCloudTypeIcon_Provider(obj139, obj, null);
                }
            }
            /// <summary>
            /// The encryption glyph is applied to obj140, the FontIcon stored for connection id
            /// 140.
            /// </summary>
            private void Update_EncryptionGlyph(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj140, obj, null);
                }
            }
        }
    }
}
