/*
 * Keeps the controls of two item templates on the files page in step with FileItem objects. Each
 * bindings class gets its template's elements through Connect and takes its data item either from
 * container phasing (ProcessBindings) or from the root border's DataContextChanged. It pushes item
 * properties into element properties through shared setter helpers, turning booleans into
 * Visibility with converters found first in the root element's resources and then in application
 * resources. A nested tracker subscribes to the current item's PropertyChanged and re-pushes only
 * the properties that can change after first display. Every update carries an int bit mask:
 * NOT_PHASED for a full update, 1 << phase for container phasing, and DATA_CHANGED for change
 * notifications.
 */
#pragma warning disable 1591

namespace FenleNo.Pages
{
    partial class FilesPage : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class FilesPage_obj9_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::FenleNo.Pages.FilesPage.IFilesPage_Bindings
        {
            /// <summary>
            /// Returns null for every connection id, so no element of this template supplies a
            /// nested connector of its own.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }

            /// <summary>
            /// Used only while the root border is still subscribed to DataContextChanged. A null
            /// new context makes SetDataRoot return false, so no update runs and the controls keep
            /// the previous item's values.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }
            // IDataTemplateExtension
            public bool ProcessBinding(uint phase)
            {
                // The uint-only overload always throws; list phasing must go through the
                // ContainerContentChangingEventArgs overload, which carries the item, index and
                // phase.
                throw new global::System.NotSupportedException();
            }

            // IDataTemplateExtension
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                // The delegated overload always leaves nextPhase at -1, so the list never
                // schedules a later phase callback for this template and every bound value goes
                // out in the phase-0 pass.
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)(args.Phase), out nextPhase);
                return nextPhase;
            }

            // IDataTemplateExtension
            public void ResetTemplate()
            {
                // Recycling only drops the PropertyChanged subscription on the current item;
                // dataRoot and the control values stay as they are until the next phase-0 call
                // replaces them.
                Recycle();
            }

            // IDataTemplateComponent
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                // Phase 0 is the first callback for a newly assigned item. It rebinds dataRoot,
                // and because the container now drives updates, the DataContextChanged route is
                // unhooked. The removedDataContextHandler flag limits that unhooking to the first
                // phase-0 call on this instance.
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);
                    if(!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // The root border is reached through a weak reference and may already be
                        // gone. In that case there is nothing to unhook, and the flag stays set
                        // anyway.
                        global::Microsoft.UI.Xaml.Controls.Border element123 = obj9.Target as global::Microsoft.UI.Xaml.Controls.Border;
                        if(element123 != null)
                        {
                            element123.DataContextChanged -= DataContextChangedHandler;
                        }
                    }

                    // Setting initialized makes a later Initialize call skip its full update,
                    // since this pass already pushes every value.
                    this.initialized = true;
                }

                // The phase becomes a single bit: phase 0 gives mask 1, which meets the 0x1 bit in
                // every test in Update_, so the first pass fills all bound properties. Phase 2
                // would give 4, which meets no 0x1 test. The item is cast here rather than read
                // from dataRoot, because SetDataRoot only runs on phase 0.
                this.Update_(global::WinRT.CastExtensions.As<global::FenleNo.Core.Models.FileItem>(item), (1 << phase));
            }

            // IDataTemplateComponent
            public void Recycle()
            {
                // The tracker unsubscribes from whatever item dataRoot holds at this moment.
                this.bindingsTracking.ReleaseAllListeners();
            }

            // IComponentConnector
            public void Initialize()
            {
                // The full update runs only when neither phasing nor an earlier Update has set
                // initialized. After StopTracking it runs again.
                if (!this.initialized)
                {
                    Update();
                }
            }

            // IFilesPage_Bindings
            public void Update()
            {
                // Every mask tested in Update_ includes NOT_PHASED, so this pushes all properties,
                // both the runtime-changing ones and those set once. With a null dataRoot, Update_
                // only releases listeners and sets nothing, yet initialized still becomes true.
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }
            // IFilesPage_Bindings
            public void StopTracking()
            {
                // After this, changes on the current item no longer reach the controls. Clearing
                // initialized lets the next Initialize push a full update again.
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
            // IFilesPage_Bindings
            public void DisconnectUnloadedObject(int connectionId)
            {
                // This template has no deferred-load elements, so every disconnect request is
                // rejected with an argument error, whatever id is passed.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            // IFilesPage_Bindings
            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                // Listeners are released before dataRoot is replaced, because the release
                // unsubscribes from the stored dataRoot. Releasing after the assignment would
                // leave the old item's PropertyChanged attached. A null value keeps the old
                // dataRoot even though its listener is already gone, and the false result tells
                // DataContextChangedHandler to skip Update.
                this.bindingsTracking.ReleaseAllListeners();
                if(newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::FenleNo.Core.Models.FileItem>(newDataRoot);
                    return true;
                }
                return false;
            }

            // IFilesPage_Bindings
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                // Holding the element only weakly keeps this bindings object from keeping the page
                // element alive. This must be called before the first LookupConverter call, which
                // reads the reference.
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            // IFilesPage_Bindings
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                // The element's resource dictionary is resolved on the first lookup only and then
                // cached. The weak reference is dropped afterwards because later lookups never
                // read it.
                if(this.localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement element;
                    this.converterLookupRoot.TryGetTarget(out element);
                    this.localResources = element.Resources;
                    this.converterLookupRoot = null;
                }
                // Local resources shadow application ones. For "BoolToVisibilityConverter", the
                // element's dictionary wins if it has that key; otherwise
                // Application.Current.Resources is indexed. A resource that is not an
                // IValueConverter comes back as null. Every caller immediately calls Convert and
                // casts the result to Visibility, so each key used must resolve to a converter
                // that returns a Visibility.
                return (this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]) as global::Microsoft.UI.Xaml.Data.IValueConverter;
            }

            // Update
            private void Update_(global::FenleNo.Core.Models.FileItem obj, int phase)
            {
                // The tracker moves its PropertyChanged subscription from the old dataRoot to obj
                // and stores obj as the new dataRoot. A null obj only unsubscribes, and the null
                // check below then leaves every control as it was.
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    // Each block tests the mask here, and each Update_X method repeats the same
                    // test. Two groups appear. Properties tested with NOT_PHASED | 0x1 are set
                    // only by a full update or the phase-0 pass. Properties that also accept
                    // DATA_CHANGED are the ones the tracker re-pushes, passing DATA_CHANGED alone,
                    // when the item raises PropertyChanged.
                    if((phase & (NOT_PHASED | 0x1)) != 0)
                    {
                        this.Update_AutomationName(obj.AutomationName, phase);
                    }
                    if((phase & (NOT_PHASED | 0x1)) != 0)
                    {
                        this.Update_Icon(obj.Icon, phase);
                        this.Update_IconBrush(obj.IconBrush, phase);
                    }
                    if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                    {
                        this.Update_ShowsPendingIcon(obj.ShowsPendingIcon, phase);
                    }
                    if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                    {
                        this.Update_PreviewImage(obj.PreviewImage, phase);
                        this.Update_HasPreviewImage(obj.HasPreviewImage, phase);
                    }
                    if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                    {
                        this.Update_IsPreviewLoading(obj.IsPreviewLoading, phase);
                    }
                    if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                    {
                        this.Update_ShowsPreviewCard(obj.ShowsPreviewCard, phase);
                    }
                    if((phase & (NOT_PHASED | 0x1)) != 0)
                    {
                        this.Update_Name(obj.Name, phase);
                        this.Update_EncryptionGlyph(obj.EncryptionGlyph, phase);
                        this.Update_EncryptionBrush(obj.EncryptionBrush, phase);
                        this.Update_HasEncryptionBadge(obj.HasEncryptionBadge, phase);
                        this.Update_EncryptionName(obj.EncryptionName, phase);
                    }
                    if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                    {
                        this.Update_ShowsPlayOverlay(obj.ShowsPlayOverlay, phase);
                    }
                    if((phase & (NOT_PHASED | 0x1)) != 0)
                    {
                        this.Update_PlayA11yName(obj.PlayA11yName, phase);
                    }
                    if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                    {
                        this.Update_IsSelected(obj.IsSelected, phase);
                    }
                    if((phase & (NOT_PHASED | 0x1)) != 0)
                    {
                        this.Update_HasArchiveBadge(obj.HasArchiveBadge, phase);
                        this.Update_SizeDisplay(obj.SizeDisplay, phase);
                        this.Update_ShowsSize(obj.ShowsSize, phase);
                        this.Update_ModifiedDateDisplay(obj.ModifiedDateDisplay, phase);
                    }
                    if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                    {
                        this.Update_ResumeFractionValue(obj.ResumeFractionValue, phase);
                        this.Update_HasResumeProgress(obj.HasResumeProgress, phase);
                    }
                    if((phase & (NOT_PHASED | 0x1)) != 0)
                    {
                        this.Update_ArchiveBadgeText(obj.ArchiveBadgeText, phase);
                        this.Update_ArchiveHasProblem(obj.ArchiveHasProblem, phase);
                        this.Update_HasProviderLogo(obj.HasProviderLogo, phase);
                        this.Update_ProviderKey(obj.ProviderKey, phase);
                    }
                }
            }
            /// <summary>
            /// Writes the accessible name onto the template's root border. The root is held weakly,
            /// so if it has been collected the name is skipped rather than failing.
            /// </summary>
            private void Update_AutomationName(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    if(obj9.Target as global::Microsoft.UI.Xaml.Controls.Border != null)
                    {
                        global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name((global::Microsoft.UI.Xaml.Controls.Border) obj9.Target, obj, null);
                    }
                }
            }
            /// <summary>
            /// The same glyph goes to two font icons, obj10 and obj28. Which one shows is decided
            /// separately: obj10 by ShowsPendingIcon and obj28 by HasProviderLogo.
            /// </summary>
            private void Update_Icon(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj10, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj28, obj, null);
                }
            }
            /// <summary>
            /// The brush goes to the same two icons as the glyph, so both icons stay consistent
            /// whichever one is visible.
            /// </summary>
            private void Update_IconBrush(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj10, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj28, obj, null);
                }
            }
            /// <summary>
            /// The boolean goes through the converter keyed BoolToVisibilityConverter, and the
            /// result is cast to Visibility. If that resource is missing or returns something else,
            /// this setter throws.
            /// </summary>
            private void Update_ShowsPendingIcon(global::System.Boolean obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj10, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The image source belongs to the runtime group because previews can arrive after the
            /// item is first shown. Whatever BitmapImage the item holds, including null, is passed
            /// as is to the setter.
            /// </summary>
            private void Update_PreviewImage(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj11, obj, null);
                }
            }
            /// <summary>
            /// Sets the visibility of the same obj11 element whose source PreviewImage sets. Both
            /// are re-pushed together when a notification names no property.
            /// </summary>
            private void Update_HasPreviewImage(global::System.Boolean obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj11, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// One flag drives two properties of the ring obj12: IsActive directly and Visibility
            /// through the converter, so its activity and visibility change together.
            /// </summary>
            private void Update_IsPreviewLoading(global::System.Boolean obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj12, obj);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj12, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The same flag reaches obj13 through BoolToVisibilityConverter and obj14 through
            /// InverseBoolToVisibilityConverter, so one value switches both elements through
            /// different converter keys.
            /// </summary>
            private void Update_ShowsPreviewCard(global::System.Boolean obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj13, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj14, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("InverseBoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// Name feeds six targets: the tooltip and automation name on obj13 and obj20, and the
            /// text of obj27 and obj30. It is in the once-only group, so a rename raised through
            /// PropertyChanged does not reach these controls until a full update or a new phase-0
            /// pass.
            /// </summary>
            private void Update_Name(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj13, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj13, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj20, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj20, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj27, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj30, obj, null);
                }
            }
            /// <summary>
            /// The glyph, brush, visibility and automation name of obj15 each come from a separate
            /// item property, and all are in the once-only group.
            /// </summary>
            private void Update_EncryptionGlyph(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj15, obj, null);
                }
            }
            private void Update_EncryptionBrush(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj15, obj, null);
                }
            }
            /// <summary>
            /// Only this flag hides obj15; its glyph, brush and name are still set while it is
            /// hidden.
            /// </summary>
            private void Update_HasEncryptionBadge(global::System.Boolean obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj15, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_EncryptionName(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj15, obj, null);
                }
            }
            /// <summary>
            /// The play overlay's visibility is re-pushed on its own notification, but its
            /// accessible name and tooltip from PlayA11yName are not.
            /// </summary>
            private void Update_ShowsPlayOverlay(global::System.Boolean obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj16, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// One string supplies both the automation name and the tooltip of obj16.
            /// </summary>
            private void Update_PlayA11yName(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj16, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj16, obj, null);
                }
            }
            /// <summary>
            /// IsSelected drives three separate elements, obj17, obj18 and obj19, through the same
            /// converter key, so all three always receive the same Visibility.
            /// </summary>
            private void Update_IsSelected(global::System.Boolean obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj17, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj18, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj19, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The archive badge obj21 only gets its visibility on a full update or the phase-0
            /// pass. A later change to HasArchiveBadge is not tracked.
            /// </summary>
            private void Update_HasArchiveBadge(global::System.Boolean obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj21, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The size text goes to both obj22 and obj31. ShowsSize below shows or hides the same
            /// two elements with one flag.
            /// </summary>
            private void Update_SizeDisplay(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj22, obj, null);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj31, obj, null);
                }
            }
            private void Update_ShowsSize(global::System.Boolean obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj22, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj31, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The modified-date text reaches only obj23 and is set once per item.
            /// </summary>
            private void Update_ModifiedDateDisplay(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj23, obj, null);
                }
            }
            /// <summary>
            /// The double is passed as is to RangeBase.Value on obj24 and obj32. It is re-pushed
            /// whenever the item raises ResumeFractionValue.
            /// </summary>
            private void Update_ResumeFractionValue(global::System.Double obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj24, obj);

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj32, obj);
                }
            }
            /// <summary>
            /// Sets the visibility of the same two elements that receive the resume value, and is
            /// re-pushed on its own notification.
            /// </summary>
            private void Update_HasResumeProgress(global::System.Boolean obj, int phase)
            {
                if((phase & ((NOT_PHASED | 0x1) | DATA_CHANGED)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj24, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj32, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The archive label text goes to obj25. Like ArchiveHasProblem, it is set only on a
            /// full update or the phase-0 pass.
            /// </summary>
            private void Update_ArchiveBadgeText(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj25, obj, null);
                }
            }
            private void Update_ArchiveHasProblem(global::System.Boolean obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj26, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// One flag switches between two icon elements: obj28, the font icon that also gets
            /// Icon and IconBrush, through InverseBoolToVisibilityConverter, and obj29 through
            /// BoolToVisibilityConverter.
            /// </summary>
            private void Update_HasProviderLogo(global::System.Boolean obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj28, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("InverseBoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));

                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj29, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            /// <summary>
            /// The provider key string reaches obj29's Provider property even while obj29 is
            /// hidden.
            /// </summary>
            private void Update_ProviderKey(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | 0x1)) != 0)
                {
                    global::FenleNo.Pages.FilesPage.XamlBindingSetters.Set_FenleNo_Components_CDCloudTypeIcon_Provider(obj29, obj, null);
                }
            }

            /// <summary>
            /// Owns the PropertyChanged subscription on the current item and relays notifications
            /// to the bindings object. The item's event references the tracker, but the tracker
            /// reaches the bindings only through a weak reference, so a long-lived item does not
            /// keep the bindings and their controls alive.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private class FilesPage_obj9_BindingsTracking
            {
                private global::System.WeakReference<FilesPage_obj9_Bindings> weakRefToBindingObj; 

                public FilesPage_obj9_BindingsTracking(FilesPage_obj9_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<FilesPage_obj9_Bindings>(obj);
                }

                /// <summary>
                /// Returns the live bindings object or null. Once the bindings object has been
                /// collected, the reference is cleared so later calls return null at once, and
                /// listeners are released.
                /// </summary>
                public FilesPage_obj9_Bindings TryGetBindingObject()
                {
                    FilesPage_obj9_Bindings bindingObject = null;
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

                /// <summary>
                /// Releasing works as a move of the subscription to a null item: the stored
                /// dataRoot is unsubscribed and nothing new is subscribed.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                }

                /// <summary>
                /// Attached to dataRoot's PropertyChanged. It re-reads each value from the sender
                /// rather than from dataRoot, and passes DATA_CHANGED alone so that only setters
                /// accepting that bit act. A sender that is not a FileItem changes nothing.
                /// </summary>
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    FilesPage_obj9_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        global::FenleNo.Core.Models.FileItem dataSource = sender as global::FenleNo.Core.Models.FileItem;

                        // A null or empty property name means any property may have changed. The
                        // nine runtime properties are re-pushed, while once-only ones such as Name
                        // keep their current values.
                        if (string.IsNullOrEmpty(propName))
                        {
                            if(dataSource != null)
                            {
                                bindings.Update_ShowsPendingIcon(dataSource.ShowsPendingIcon, DATA_CHANGED);
                                bindings.Update_PreviewImage(dataSource.PreviewImage, DATA_CHANGED);
                                bindings.Update_HasPreviewImage(dataSource.HasPreviewImage, DATA_CHANGED);
                                bindings.Update_IsPreviewLoading(dataSource.IsPreviewLoading, DATA_CHANGED);
                                bindings.Update_ShowsPreviewCard(dataSource.ShowsPreviewCard, DATA_CHANGED);
                                bindings.Update_ShowsPlayOverlay(dataSource.ShowsPlayOverlay, DATA_CHANGED);
                                bindings.Update_IsSelected(dataSource.IsSelected, DATA_CHANGED);
                                bindings.Update_ResumeFractionValue(dataSource.ResumeFractionValue, DATA_CHANGED);
                                bindings.Update_HasResumeProgress(dataSource.HasResumeProgress, DATA_CHANGED);
                            }
                            return;
                        }

                        // Any other name, for example Name, Icon or SizeDisplay, matches no case
                        // and leaves the controls unchanged.
                        switch (propName)
                        {
                            case "ShowsPendingIcon":
                                if(dataSource != null)
                                {
                                    bindings.Update_ShowsPendingIcon(dataSource.ShowsPendingIcon, DATA_CHANGED);
                                }
                                break;
                            case "PreviewImage":
                                if(dataSource != null)
                                {
                                    bindings.Update_PreviewImage(dataSource.PreviewImage, DATA_CHANGED);
                                }
                                break;
                            case "HasPreviewImage":
                                if(dataSource != null)
                                {
                                    bindings.Update_HasPreviewImage(dataSource.HasPreviewImage, DATA_CHANGED);
                                }
                                break;
                            case "IsPreviewLoading":
                                if(dataSource != null)
                                {
                                    bindings.Update_IsPreviewLoading(dataSource.IsPreviewLoading, DATA_CHANGED);
                                }
                                break;
                            case "ShowsPreviewCard":
                                if(dataSource != null)
                                {
                                    bindings.Update_ShowsPreviewCard(dataSource.ShowsPreviewCard, DATA_CHANGED);
                                }
                                break;
                            case "ShowsPlayOverlay":
                                if(dataSource != null)
                                {
                                    bindings.Update_ShowsPlayOverlay(dataSource.ShowsPlayOverlay, DATA_CHANGED);
                                }
                                break;
                            case "IsSelected":
                                if(dataSource != null)
                                {
                                    bindings.Update_IsSelected(dataSource.IsSelected, DATA_CHANGED);
                                }
                                break;
                            case "ResumeFractionValue":
                                if(dataSource != null)
                                {
                                    bindings.Update_ResumeFractionValue(dataSource.ResumeFractionValue, DATA_CHANGED);
                                }
                                break;
                            case "HasResumeProgress":
                                if(dataSource != null)
                                {
                                    bindings.Update_HasResumeProgress(dataSource.HasResumeProgress, DATA_CHANGED);
                                }
                                break;
                        }
                    }
                }
                /// <summary>
                /// Moves the single subscription: it unsubscribes from the stored dataRoot first,
                /// then subscribes to obj and records it. Example: moving from item A to item B
                /// leaves A without this handler and B with it. If the bindings object has been
                /// collected, nothing changes.
                /// </summary>
                public void UpdateChildListeners_(global::FenleNo.Core.Models.FileItem obj)
                {
                    FilesPage_obj9_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        // Unsubscribing before subscribing keeps one handler per item when the
                        // same item is set again by repeated updates.
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                        }
                        // A null obj leaves the old item stored in dataRoot even though it is no
                        // longer subscribed.
                        if (obj != null)
                        {
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.FenleNoVtableClasses.FenleNo_Pages_FilesPage_FilesPage_obj112_BindingsWinRTTypeDetails))]
        private partial class FilesPage_obj112_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::FenleNo.Pages.FilesPage.IFilesPage_Bindings
        {
            /// <summary>
            /// The item currently shown. SetDataRoot sets it, and so does the tracker when it moves
            /// its subscription.
            /// </summary>
            private global::FenleNo.Core.Models.FileItem dataRoot;
            /// <summary>
            /// True once a full update or a phase-0 pass has pushed values. Initialize checks it,
            /// and StopTracking clears it.
            /// </summary>
            private bool initialized;
            /// <summary>
            /// 1 &lt;&lt; 31 is int.MinValue as an int, but the &amp; tests only look at bit
            /// patterns, so it still works as a flag. It and DATA_CHANGED (bit 30) sit above the
            /// phase bits 1 &lt;&lt; phase for phases below 30, so the three kinds of call never
            /// share a bit.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            /// <summary>
            /// Cache of the root element's resources, filled on the first converter lookup.
            /// </summary>
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            /// <summary>
            /// Weak handle to the element whose resources are searched first. It is set to null
            /// once the cache is filled.
            /// </summary>
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            /// <summary>
            /// Ensures DataContextChanged is unhooked from the root only once, on the first phase-0
            /// pass.
            /// </summary>
            private bool removedDataContextHandler;

            /// <summary>
            /// Only the root border is held weakly and checked through Target before use; the child
            /// elements below are held strongly for the life of this object.
            /// </summary>
            private global::System.WeakReference obj112;
            private global::Microsoft.UI.Xaml.Controls.Button obj113;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj114;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj115;
            private global::FenleNo.Components.CDCloudTypeIcon obj116;
            private global::Microsoft.UI.Xaml.Controls.Image obj117;
            private global::Microsoft.UI.Xaml.Controls.Border obj118;
            private global::Microsoft.UI.Xaml.Controls.Border obj119;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj120;
            private global::Microsoft.UI.Xaml.Controls.ProgressBar obj121;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj122;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj123;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj124;

            /// <summary>
            /// Tracker that owns the item subscription; it is created once and reused across items.
            /// </summary>
            private FilesPage_obj112_BindingsTracking bindingsTracking;


            public FilesPage_obj112_Bindings()
            {
                // The tracker gets only a weak back reference, so an item holding the tracker
                // through its event does not hold this object.
                bindingsTracking = new FilesPage_obj112_BindingsTracking(this);
            }

            /// <summary>
            /// Called for each connected element with its id. Ids 112 to 124 fill the fields above,
            /// and any other id is ignored without error.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    case 112:
                        this.obj112 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target));
                        break;
                    case 113:
                        this.obj113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 114:
                        this.obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 115:
                        this.obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 116:
                        this.obj116 = global::WinRT.CastExtensions.As<global::FenleNo.Components.CDCloudTypeIcon>(target);
                        break;
                    case 117:
                        this.obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        break;
                    case 118:
                        this.obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 119:
                        this.obj119 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 120:
                        this.obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 121:
                        this.obj121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                        break;
                    case 122:
                        this.obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 123:
                        this.obj123 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 124:
                        this.obj124 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// No element in this template has its own nested connector, so null is returned for
            /// every id.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }

            /// <summary>
            /// Like the phasing path, this rebinds and fully updates only for a non-null data
            /// context.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }
            // IDataTemplateExtension
            public bool ProcessBinding(uint phase)
            {
                // Only the event-args overload is supported; this one always throws.
                throw new global::System.NotSupportedException();
            }

            // IDataTemplateExtension
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                // The delegated overload sets nextPhase to -1 in every case, so no further phase
                // callbacks are requested.
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)(args.Phase), out nextPhase);
                return nextPhase;
            }

            // IDataTemplateExtension
            public void ResetTemplate()
            {
                // Resetting releases the item subscription; bound values stay until the next item
                // arrives.
                Recycle();
            }

            // IDataTemplateComponent
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                // On phase 0 the item becomes dataRoot, the root's DataContextChanged handler is
                // removed once, and the object is marked initialized.
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);
                    if(!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // The root border is held weakly; if it is gone, the handler is not
                        // removed, but the flag still blocks further attempts.
                        global::Microsoft.UI.Xaml.Controls.Border element138 = obj112.Target as global::Microsoft.UI.Xaml.Controls.Border;
                        if(element138 != null)
                        {
                            element138.DataContextChanged -= DataContextChangedHandler;
                        }
                    }

                    this.initialized = true;
                }

                // Phase 0 becomes mask 1, the bit the once-only and runtime groups both accept on
                // the first pass.
                this.Update_(global::WinRT.CastExtensions.As<global::FenleNo.Core.Models.FileItem>(item), (1 << phase));
            }

            // IDataTemplateComponent
            public void Recycle()
            {
                // Recycling drops only the item subscription.
                this.bindingsTracking.ReleaseAllListeners();
            }

            // IComponentConnector
            public void Initialize()
            {
                // Skips the full update when phasing or an earlier Update already set initialized.
                if (!this.initialized)
                {
                    Update();
                }
            }

            // IFilesPage_Bindings
            public void Update()
            {
                // NOT_PHASED marks this as a full update covering every bound property of the
                // current dataRoot.
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }
            // IFilesPage_Bindings
            public void StopTracking()
            {
                // Stops change relaying and clears initialized, so the next Initialize repeats the
                // full update.
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
            // IFilesPage_Bindings
            public void DisconnectUnloadedObject(int connectionId)
            {
                // There are no deferred-load elements here, so every id is rejected.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
        }
    }
}
