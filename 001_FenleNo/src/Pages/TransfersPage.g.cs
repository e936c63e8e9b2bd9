namespace FenleNo.Pages
{
    /// <summary>
    /// TransfersPage.
    /// </summary>
    public sealed partial class TransfersPage : global::Microsoft.UI.Xaml.Controls.Page, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class TransfersPage_obj95_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, 
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, 
            global::Microsoft.UI.Xaml.Markup.IComponentConnector, 
            global::FenleNo.Pages.TransfersPage.ITransfersPage_Bindings
        {
            private void Update_(global::FenleNo.Core.Models.CopyTask obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);

                if (obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_IsSelected(obj.IsSelected, phase);
                        Update_SelectActionText(obj.SelectActionText, phase);
                        Update_Key(obj.Key, phase);
                        Update_PauseActionText(obj.PauseActionText, phase);
                        Update_PauseGlyph(obj.PauseGlyph, phase);
                        Update_TimeText(obj.TimeText, phase);
                        Update_BreakdownText(obj.BreakdownText, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_HasBreakdown(obj.HasBreakdown, phase);
                    }
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Progress(obj.Progress, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_IsActive(obj.IsActive, phase);
                    }
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_SourcePath(obj.SourcePath, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_HasErrors(obj.HasErrors, phase);
                    }
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_ErrorSummary(obj.ErrorSummary, phase);
                        Update_AllErrorsText(obj.AllErrorsText, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_StatusBrushKey(obj.StatusBrushKey, phase);
                    }
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_StatusText(obj.StatusText, phase);
                        Update_FileCountText(obj.FileCountText, phase);
                        Update_ByteCountText(obj.ByteCountText, phase);
                        Update_DestPath(obj.DestPath, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_ModeBrushKey(obj.ModeBrushKey, phase);
                    }
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_ModeGlyph(obj.ModeGlyph, phase);
                        Update_ModeText(obj.ModeText, phase);
                    }
                }
            }

            private void Update_IsSelected(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj96, obj, null);
                }
            }
            private void Update_SelectActionText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj96, obj, null);
                }
            }
            private void Update_Key(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj97, obj, null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj98, obj, null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj99, obj, null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj104, obj, null);
                }
            }
            private void Update_PauseActionText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj97, obj, null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj97, obj, null);
                }
            }
            private void Update_PauseGlyph(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj100, obj, null);
                }
            }
            private void Update_TimeText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj101, obj, null);
                }
            }
            private void Update_BreakdownText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj102, obj, null);
                }
            }
            private void Update_HasBreakdown(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj102, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, (string)null));
                }
            }
            private void Update_Progress(double obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj103, obj);
                }
            }
            private void Update_IsActive(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj103, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, (string)null));
                }
            }
            private void Update_SourcePath(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj103, obj, null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj113, obj, null);
                }
            }
            private void Update_HasErrors(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj104, (global::Microsoft.UI.Xaml.Visibility)(object)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, (string)null));
                }
            }
            private void Update_ErrorSummary(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj105, obj, null);
                }
            }
            private void Update_AllErrorsText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj106, obj, null);
                }
            }
            private void Update_StatusBrushKey(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj107, (global::Microsoft.UI.Xaml.Media.Brush)(object)LookupConverter("WashBrushConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, (string)null), null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj108, (global::Microsoft.UI.Xaml.Media.Brush)(object)LookupConverter("BrushKeyConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, (string)null), null);
                }
            }
            private void Update_StatusText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj108, obj, null);
                }
            }
            private void Update_FileCountText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(obj109, obj, null);
                }
            }
            private void Update_ByteCountText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(obj110, obj, null);
                }
            }
            private void Update_DestPath(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj111, obj, null);
                }
            }
            private void Update_ModeBrushKey(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj112, (global::Microsoft.UI.Xaml.Media.Brush)(object)LookupConverter("WashBrushConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, (string)null), null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj114, (global::Microsoft.UI.Xaml.Media.Brush)(object)LookupConverter("BrushKeyConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, (string)null), null);

                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj115, (global::Microsoft.UI.Xaml.Media.Brush)(object)LookupConverter("BrushKeyConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, (string)null), null);
                }
            }
            private void Update_ModeGlyph(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj114, obj, null);
                }
            }
            private void Update_ModeText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::FenleNo.Pages.TransfersPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj115, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            private class TransfersPage_obj95_BindingsTracking
            {
                private global::System.WeakReference<TransfersPage_obj95_Bindings> weakRefToBindingObj;

                public TransfersPage_obj95_BindingsTracking(TransfersPage_obj95_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<TransfersPage_obj95_Bindings>(obj);
                }

                public TransfersPage_obj95_Bindings TryGetBindingObject()
                {
                    TransfersPage_obj95_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
                        if (bindingObj == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObj;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    TransfersPage_obj95_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        global::System.String propName = e.PropertyName;
                        global::FenleNo.Core.Models.CopyTask typedSender = sender as global::FenleNo.Core.Models.CopyTask;
                        if ((propName == null) || (propName == ""))
                        {
                            if (typedSender != null)
                            {
                                {
                                    bindings.Update_IsSelected(typedSender.IsSelected, DATA_CHANGED);
                                    bindings.Update_SelectActionText(typedSender.SelectActionText, DATA_CHANGED);
                                    bindings.Update_Key(typedSender.Key, DATA_CHANGED);
                                    bindings.Update_PauseActionText(typedSender.PauseActionText, DATA_CHANGED);
                                    bindings.Update_PauseGlyph(typedSender.PauseGlyph, DATA_CHANGED);
                                    bindings.Update_TimeText(typedSender.TimeText, DATA_CHANGED);
                                    bindings.Update_BreakdownText(typedSender.BreakdownText, DATA_CHANGED);
                                    bindings.Update_Progress(typedSender.Progress, DATA_CHANGED);
                                    bindings.Update_SourcePath(typedSender.SourcePath, DATA_CHANGED);
                                    bindings.Update_ErrorSummary(typedSender.ErrorSummary, DATA_CHANGED);
                                    bindings.Update_AllErrorsText(typedSender.AllErrorsText, DATA_CHANGED);
                                    bindings.Update_StatusText(typedSender.StatusText, DATA_CHANGED);
                                    bindings.Update_FileCountText(typedSender.FileCountText, DATA_CHANGED);
                                    bindings.Update_ByteCountText(typedSender.ByteCountText, DATA_CHANGED);
                                    bindings.Update_DestPath(typedSender.DestPath, DATA_CHANGED);
                                    bindings.Update_ModeGlyph(typedSender.ModeGlyph, DATA_CHANGED);
                                    bindings.Update_ModeText(typedSender.ModeText, DATA_CHANGED);
                                }
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "IsSelected":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_IsSelected(typedSender.IsSelected, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "SelectActionText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_SelectActionText(typedSender.SelectActionText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Key":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_Key(typedSender.Key, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "PauseActionText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_PauseActionText(typedSender.PauseActionText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "PauseGlyph":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_PauseGlyph(typedSender.PauseGlyph, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "TimeText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_TimeText(typedSender.TimeText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "BreakdownText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_BreakdownText(typedSender.BreakdownText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Progress":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_Progress(typedSender.Progress, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "SourcePath":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_SourcePath(typedSender.SourcePath, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ErrorSummary":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_ErrorSummary(typedSender.ErrorSummary, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "AllErrorsText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_AllErrorsText(typedSender.AllErrorsText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "StatusText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_StatusText(typedSender.StatusText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "FileCountText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_FileCountText(typedSender.FileCountText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ByteCountText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_ByteCountText(typedSender.ByteCountText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "DestPath":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_DestPath(typedSender.DestPath, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ModeGlyph":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_ModeGlyph(typedSender.ModeGlyph, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ModeText":
                                    {
                                        if (typedSender != null)
                                        {
                                            bindings.Update_ModeText(typedSender.ModeText, DATA_CHANGED);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_(global::FenleNo.Core.Models.CopyTask obj)
                {
                    TransfersPage_obj95_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                        }
                        if (obj != null)
                        {
                            {
                                bindings.dataRoot = obj;
                                ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// TransfersPage_obj1_Bindings. 
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.FenleNoVtableClasses.FenleNo_Pages_TransfersPage_TransfersPage_obj1_BindingsWinRTTypeDetails))]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        private partial class TransfersPage_obj1_Bindings :  global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::FenleNo.Pages.TransfersPage.ITransfersPage_Bindings
        {
            private global::FenleNo.Pages.TransfersPage dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;

            private global::Microsoft.UI.Xaml.Controls.TabView obj2;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj3;
            private global::FenleNo.Components.CDEmptyState obj4;

            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj5;
            private global::FenleNo.Components.CDEmptyState obj22;

            private global::Microsoft.UI.Xaml.Controls.ListView obj23;
            private global::Microsoft.UI.Xaml.Controls.Grid obj24;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj25;
            private global::Microsoft.UI.Xaml.Controls.DropDownButton obj26;
            private global::Microsoft.UI.Xaml.Controls.Button obj28;
            private global::Microsoft.UI.Xaml.Controls.Button obj29;
            private global::Microsoft.UI.Xaml.Controls.Button obj31;
            private global::Microsoft.UI.Xaml.Controls.Button obj32;
            private global::Microsoft.UI.Xaml.Controls.Button obj47;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj48;
            private global::Microsoft.UI.Xaml.Controls.Button obj49;
            private global::Microsoft.UI.Xaml.Controls.Button obj50;
            private global::Microsoft.UI.Xaml.Controls.Button obj51;
            private global::Microsoft.UI.Xaml.Controls.Button obj52;
            private global::Microsoft.UI.Xaml.Controls.Button obj53;
            private global::Microsoft.UI.Xaml.Controls.Button obj54;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj55;
            private global::Microsoft.UI.Xaml.Controls.DropDownButton obj56;
            private global::Microsoft.UI.Xaml.Controls.DropDownButton obj57;
            private global::Microsoft.UI.Xaml.Controls.Button obj58;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj59;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj62;
            private global::Microsoft.UI.Xaml.Controls.ProgressBar obj63;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj64;
            private global::FenleNo.Components.CDEmptyState obj65;

            private global::Microsoft.UI.Xaml.Controls.StackPanel obj66;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj67;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj68;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj80;
            private global::Microsoft.UI.Xaml.Controls.Button obj89;
            private global::Microsoft.UI.Xaml.Controls.Button obj90;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj91;
            private global::FenleNo.Components.CDEmptyState obj92;
            private global::Microsoft.UI.Xaml.Controls.ListView obj93;
            private global::Microsoft.UI.Xaml.Controls.Button obj116;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj117;
            private global::Microsoft.UI.Xaml.Controls.Button obj118;
            private global::Microsoft.UI.Xaml.Controls.Button obj119;
            private global::Microsoft.UI.Xaml.Controls.Button obj120;
            private global::Microsoft.UI.Xaml.Controls.Button obj121;
            private global::Microsoft.UI.Xaml.Controls.Button obj122;
            private global::Microsoft.UI.Xaml.Controls.Button obj123;
            private global::Microsoft.UI.Xaml.Controls.Button obj124;
            private global::Microsoft.UI.Xaml.Controls.Button obj125;
            private global::Microsoft.UI.Xaml.Controls.Button obj126;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj131;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj132;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj134;
            private global::Microsoft.UI.Xaml.Controls.ProgressBar obj135;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj136;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj138;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj139;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj141;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj142;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj144;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj145;
            private global::Microsoft.UI.Xaml.Controls.Button obj147;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj148;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj150;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj151;
            private TransfersPage_obj1_BindingsTracking bindingsTracking;

            public TransfersPage_obj1_Bindings()
            {
                this.bindingsTracking = new TransfersPage_obj1_BindingsTracking(this);
            }


        }
    }
}
