using System;
using FenleNo;
using FenleNo.Components;
using FenleNo.Dialogs;
using FenleNo.Core.Services;
using FenleNo.Core.Models;
using Grpc.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using System.ComponentModel;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI;
using System.Collections.Generic;
using Windows.UI.Core;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.System;
using Windows.Storage.Streams;
using Windows.Storage.FileProperties;
using System.IO;
using System.Windows.Input;
using Windows.Media.Core;
using CommunityToolkit.Mvvm.Input;
using Windows.UI;
using DragEventArgs = Microsoft.UI.Xaml.DragEventArgs;
using DragStartingEventArgs = Microsoft.UI.Xaml.DragStartingEventArgs;
using DropCompletedEventArgs = Microsoft.UI.Xaml.DropCompletedEventArgs;
using System.IO.Compression;


namespace FenleNo.Pages;

public sealed partial class FilesPage : Page
{

    /// <summary>
    /// Extensions are compared without the leading dot and ignoring case, so "SRT" and "srt" both
    /// match but ".srt" does not.
    /// </summary>
    private static readonly HashSet<string> SubtitleExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "srt", "ass", "ssa", "vtt", "sub", "sbv"
    };

    /// <summary>
    /// Which folder the unlock prompt concerned and whether it ended unlocked.
    /// </summary>
    private readonly record struct UnlockOutcome(string Path, bool Unlocked);

    /// <summary>
    /// Marks the prompted folder as skipped and reports it as not unlocked.
    /// </summary>
    private UnlockOutcome SkipMarkingCancelled(ref UnlockPromptScope prompt)
    {
        // Recording the skip before returning lets the view model remember that the user declined,
        // so the same folder is not prompted for again; the outcome below carries the same path so
        // callers can match it to that record.
        ViewModel.SkipUnlock(prompt.folder.Path);
        // A skipped prompt always reports Unlocked as false, even when the folder was unlocked
        // earlier.
        return new UnlockOutcome(prompt.folder.Path, false);
    }

#if false // x:Bind output (GetBindingConnector, XamlBindingSetters, FilesPage_obj3/obj9_Bindings) for a FilesPage.xaml that does not exist: FilesPage.Layout.cs builds the tree in code
    /// <summary>
    /// Called by the XAML runtime once per element that carries x:Bind expressions; the connection
    /// id picks which bindings object serves that element, and any id not listed gets null.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int  connectionId, object  target)
    {
        global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
        switch(connectionId)
        {
        case 1:
            {
                global::Microsoft.UI.Xaml.Controls.Page element1 = (global::Microsoft.UI.Xaml.Controls.Page)target;
                // The page-level bindings use the page itself as data root, so their paths resolve
                // against FilesPage members rather than a DataContext.
                FilesPage_obj1_Bindings bindings = new FilesPage_obj1_Bindings();
                returnValue = bindings;
                bindings.SetDataRoot(this);
                bindings.SetConverterLookupRoot(this);
                // Kept on the page so page code can later call Update, Initialize or StopTracking
                // on the same instance the runtime connected.
                this.Bindings = bindings;
                ((global::Microsoft.UI.Xaml.FrameworkElement)element1).Loading += bindings.Loading;
            }
            break;
        case 3:
            {
                global::Microsoft.UI.Xaml.Controls.Button element3 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                FilesPage_obj3_Bindings bindings = new FilesPage_obj3_Bindings();
                returnValue = bindings;
                // Template elements take their data root from the DataContext they hold now; it
                // may still be null here, in which case SetDataRoot leaves the root unset until
                // DataContextChanged supplies one.
                bindings.SetDataRoot(((global::Microsoft.UI.Xaml.FrameworkElement)element3).DataContext);
                ((global::Microsoft.UI.Xaml.FrameworkElement)element3).DataContextChanged += bindings.DataContextChangedHandler;
				// Registering the bindings as the template extension lets list controls drive them
				// through ProcessBindings during container recycling instead of through
				// DataContextChanged.
				global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element3, bindings);
				global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element3, bindings);

            }
            break;
        case 9:
            {
                global::Microsoft.UI.Xaml.Controls.Border element9 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                FilesPage_obj9_Bindings bindings = new FilesPage_obj9_Bindings();
                returnValue = bindings;
                bindings.SetDataRoot(((global::Microsoft.UI.Xaml.FrameworkElement)element9).DataContext);
                // Converters and resources used in this template are looked up from the page, not
                // from the template element.
                bindings.SetConverterLookupRoot(this);
                ((global::Microsoft.UI.Xaml.FrameworkElement)element9).DataContextChanged += bindings.DataContextChangedHandler;
				global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element9, bindings);
				global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element9, bindings);

            }
            break;
        case 112:
            {
                global::Microsoft.UI.Xaml.Controls.Border element112 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                FilesPage_obj112_Bindings bindings = new FilesPage_obj112_Bindings();
                returnValue = bindings;
                bindings.SetDataRoot(((global::Microsoft.UI.Xaml.FrameworkElement)element112).DataContext);
                bindings.SetConverterLookupRoot(this);
                ((global::Microsoft.UI.Xaml.FrameworkElement)element112).DataContextChanged += bindings.DataContextChangedHandler;
				global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element112, bindings);
				global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element112, bindings);

            }
            break;
        case 127:
            {
                global::Microsoft.UI.Xaml.Controls.Border element127 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                FilesPage_obj127_Bindings bindings = new FilesPage_obj127_Bindings();
                returnValue = bindings;
                bindings.SetDataRoot(((global::Microsoft.UI.Xaml.FrameworkElement)element127).DataContext);
                bindings.SetConverterLookupRoot(this);
                ((global::Microsoft.UI.Xaml.FrameworkElement)element127).DataContextChanged += bindings.DataContextChangedHandler;
				global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element127, bindings);
				global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element127, bindings);

            }
            break;
        default:
            break;
        }
        return returnValue;
    }

	/// <summary>
	/// One static setter per target property keeps the null handling identical across every binding
	/// in the page.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
	#pragma warning disable 0169
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    private static class XamlBindingSetters
    {
		public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
		{
			obj.Visibility = value;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj, global::System.Nullable<bool> value, string targetNullValue)
		{
			// A bound null is replaced by the binding's TargetNullValue only when one was given;
			// otherwise null passes through to the property.
			if ((value == null) && (targetNullValue != null))
			{
				value = (bool)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(bool), targetNullValue);
			}
			obj.IsChecked = value;
		}
		public static void Set_FenleNo_Components_FileInspectorPane_Selection(global::FenleNo.Components.FileInspectorPane obj, global::System.Collections.Generic.IList<global::FenleNo.Core.Models.FileItem> value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (global::System.Collections.Generic.IList<global::FenleNo.Core.Models.FileItem>)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Collections.Generic.IList<global::FenleNo.Core.Models.FileItem>), targetNullValue);
			}
			obj.Selection = value;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			// Text properties never receive null: with no TargetNullValue a null source shows as
			// an empty string.
			obj.Text = value ?? string.Empty;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(global::Microsoft.UI.Xaml.Controls.ItemsControl obj, object value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (object)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
			}
			obj.ItemsSource = value;
		}
		public static void Set_FenleNo_Components_CDEmptyState_Glyph(global::FenleNo.Components.CDEmptyState obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.Glyph = value ?? string.Empty;
		}
		public static void Set_FenleNo_Components_CDEmptyState_Title(global::FenleNo.Components.CDEmptyState obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.Title = value ?? string.Empty;
		}
		public static void Set_FenleNo_Components_CDEmptyState_Description(global::FenleNo.Components.CDEmptyState obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.Description = value ?? string.Empty;
		}
		public static void Set_FenleNo_Components_CDErrorState_Message(global::FenleNo.Components.CDErrorState obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.Message = value ?? string.Empty;
		}
		public static void Set_FenleNo_Components_CDErrorState_RetryCommand(global::FenleNo.Components.CDErrorState obj, global::System.Windows.Input.ICommand value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (global::System.Windows.Input.ICommand)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Windows.Input.ICommand), targetNullValue);
			}
			obj.RetryCommand = value;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(global::Microsoft.UI.Xaml.Controls.Control obj, bool value)
		{
			obj.IsEnabled = value;
		}
		public static void Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(global::Microsoft.UI.Xaml.DependencyObject obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			// Unlike the text setters, this passes null on when no TargetNullValue is given, which
			// clears the automation name.
			global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(obj, value);
		}
		public static void Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(global::Microsoft.UI.Xaml.Controls.FontIcon obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.Glyph = value ?? string.Empty;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase obj, global::System.Windows.Input.ICommand value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (global::System.Windows.Input.ICommand)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Windows.Input.ICommand), targetNullValue);
			}
			obj.Command = value;
		}
		public static void Set_FenleNo_Components_PathBar_CurrentPath(global::FenleNo.Components.PathBar obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.CurrentPath = value ?? string.Empty;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(global::Microsoft.UI.Xaml.DependencyObject obj, object value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (object)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
			}
			global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(obj, value);
		}
		public static void Set_Microsoft_UI_Xaml_Controls_ToggleMenuFlyoutItem_IsChecked(global::Microsoft.UI.Xaml.Controls.ToggleMenuFlyoutItem obj, bool value)
		{
			obj.IsChecked = value;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_TextBox_Text(global::Microsoft.UI.Xaml.Controls.TextBox obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.Text = value ?? string.Empty;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(global::Microsoft.UI.Xaml.Controls.IconElement obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
			}
			obj.Foreground = value;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_Image_Source(global::Microsoft.UI.Xaml.Controls.Image obj, global::Microsoft.UI.Xaml.Media.ImageSource value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (global::Microsoft.UI.Xaml.Media.ImageSource)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.ImageSource), targetNullValue);
			}
			obj.Source = value;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(global::Microsoft.UI.Xaml.Controls.ProgressRing obj, bool value)
		{
			obj.IsActive = value;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, double value)
		{
			obj.Value = value;
		}
		public static void Set_FenleNo_Components_CDCloudTypeIcon_Provider(global::FenleNo.Components.CDCloudTypeIcon obj, string value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = targetNullValue;
			}
			obj.Provider = value ?? string.Empty;
		}
		public static void Set_Microsoft_UI_Xaml_Controls_Border_Background(global::Microsoft.UI.Xaml.Controls.Border obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
		{
			if ((value == null) && (targetNullValue != null))
			{
				value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
			}
			obj.Background = value;
		}
    };

/// <summary>
/// FilesPage_obj3_Bindings.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
private class FilesPage_obj3_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension,
    global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
    global::Microsoft.UI.Xaml.Markup.IComponentConnector,
    IFilesPage_Bindings
{
    // Fields for each XBind expression found.
    private global::FenleNo.Core.Models.GalleryPageCard dataRoot;
    /// <summary>
    /// Stays false until a first full or phase-0 update has run; Initialize uses it to avoid
    /// applying the bindings twice.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Bit 31 marks an update outside incremental list rendering; every Update_ method accepts it
    /// alongside its own phase bit.
    /// </summary>
    private const int NOT_PHASED = (1 << 31);
    private const int DATA_CHANGED = (1 << 30);

    // Is this binding update running as part of the datacontext changed handler.
	private bool removedDataContextHandler;

    // Fields for binding tracking of each element with bindings
    private global::System.WeakReference obj3;
    private global::Microsoft.UI.Xaml.Controls.FontIcon obj4;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj5;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj6;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj7;

    /// <summary>
    /// FilesPage_obj3_Bindings
    /// </summary>
    public FilesPage_obj3_Bindings()
    {
    }

    /// <summary>
    /// Connect
    /// </summary>
    public void Connect(int connectionId, object target)
    {

        switch(connectionId)
        {
            case 3:
                // Only the root Button is held weakly, so these bindings do not keep a recycled or
                // removed template root alive; the child elements are held strongly.
                this.obj3 = new global::System.WeakReference((global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.Button)target));
                break;
            case 4:
                this.obj4 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                break;
            case 5:
                this.obj5 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 6:
                this.obj6 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 7:
                this.obj7 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            default:
                break;
        }
    }

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
    {
        global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
        return returnValue;
    }

	/// <summary>
	/// DataContextChangedHandler
	/// </summary>
	public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
	{
		// A null new DataContext leaves the previous data root and displayed values in place
		// rather than clearing them.
		if (this.SetDataRoot(args.NewValue))
		{
                this.Update();
		}
	}
	/// <summary>
	/// ProcessBinding
	/// </summary>
	public bool ProcessBinding(uint phase)
	{
		// This template has no deferred phases, so there is never further work for a later phase.
		return false;
	}

	/// <summary>
	/// ProcessBindings
	/// </summary>
	public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
	{
		int nextPhase = -1;
		ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
		return nextPhase;
	}

	public void ResetTemplate()
	{
		this.Recycle();
	}


	/// <summary>
	/// ProcessBindings
	/// </summary>
	public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
	{
		nextPhase = -1;
		// Phase 0 is the first pass for a container; it rebinds the root to the item being shown.
		if (phase == 0)
		{
			nextPhase = -1;
			this.SetDataRoot(item);
            // Once a list control drives this template through phases, the DataContextChanged hook
            // is dropped so the same item is not applied twice by two paths. It is removed only
            // once, and only if the root Button is still alive.
            if (!removedDataContextHandler)
            {
                removedDataContextHandler = true;
                global::Microsoft.UI.Xaml.Controls.Button element3 = (global::Microsoft.UI.Xaml.Controls.Button)obj3.Target;
                if ( element3 != null )
                {
                    element3.DataContextChanged -= this.DataContextChangedHandler;
                }
            }

            this.initialized = true;
			}
			// The phase is turned into a single bit, so phase 0 becomes 1 and matches the (1 << 0)
			// checks below; phases above 0 match nothing here.
			this.Update_((global::FenleNo.Core.Models.GalleryPageCard) item, 1 << phase);

	}

	/// <summary>
	/// Recycle - not implemented
	/// </summary>
	public void Recycle()
	{
	}

	/// <summary>
	/// Initialize
	/// </summary>
	public void Initialize()
	{
		// Skips the full update when a phase-0 pass or an earlier Update has already filled the
		// elements.
		if (!this.initialized)
		{
        this.Update();
        }

	}

	/// <summary>
	/// Update
	/// </summary>
	public void Update()
	{
		this.Update_(this.dataRoot, NOT_PHASED);
		// Mark as initialized after all bindings have been applied
		this.initialized = true;
	}

	public void StopTracking()
	{
    }
	public void DisconnectUnloadedObject(int connectionId)
	{
		// This template has no x:Load or deferred elements, so any call here is unexpected and
		// fails loudly.
		throw new global::System.ArgumentException("No unloadable elements to disconnect.");
	}

	/// <summary>
	/// SetDataRoot
	/// </summary>
	public bool SetDataRoot(object newDataRoot)
	{
		if (newDataRoot != null)
		{
			// The cast throws if a DataContext of another type arrives, so the template must only
			// be used with GalleryPageCard items.
			this.dataRoot = (global::FenleNo.Core.Models.GalleryPageCard) newDataRoot;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Update_(global::FenleNo.Core.Models.GalleryPageCard obj, int phase)
	/// </summary>
	private void Update_(global::FenleNo.Core.Models.GalleryPageCard obj, int phase)
	{
		// A null card leaves every element showing whatever it showed before.
		if (obj != null)
		{

			// All card fields are bound together on the first phase or on a full update; a card
			// with, for example, Title "Photos" and Position "2" sets obj5 to "Photos" and obj7 to
			// "2" in one pass.
			if((phase & (NOT_PHASED | (1 << 0))) != 0)
			{
				this.Update_AutomationName(obj.AutomationName, phase);
				this.Update_Glyph(obj.Glyph, phase);
				this.Update_Title(obj.Title, phase);
				this.Update_Destination(obj.Destination, phase);
				this.Update_Position(obj.Position, phase);
			}
		}
	}
	private void Update_AutomationName(string obj, int phase)
	{
		if((phase & (NOT_PHASED | (1 << 0))) != 0)
		{
			// The root Button may already have been collected, since it is held through a
			// WeakReference; then only its automation name is skipped.
			if (this.obj3.Target as global::Microsoft.UI.Xaml.Controls.Button != null)
			{
				FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name((global::Microsoft.UI.Xaml.Controls.Button)this.obj3.Target, obj, null);
			}
		}
	}
	private void Update_Glyph(string obj, int phase)
	{
		if((phase & (NOT_PHASED | (1 << 0))) != 0)
		{
				FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(this.obj4, obj, null);
		}
	}
	private void Update_Title(string obj, int phase)
	{
		if((phase & (NOT_PHASED | (1 << 0))) != 0)
		{
				FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj5, (string) obj, null);
		}
	}
	private void Update_Destination(string obj, int phase)
	{
		if((phase & (NOT_PHASED | (1 << 0))) != 0)
		{
				FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj6, (string) obj, null);
		}
	}
	private void Update_Position(string obj, int phase)
	{
		if((phase & (NOT_PHASED | (1 << 0))) != 0)
		{
				FilesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj7, (string) obj, null);
		}
	}
}

/// <summary>
/// FilesPage_obj9_Bindings.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
private partial class FilesPage_obj9_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension,
    global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
    global::Microsoft.UI.Xaml.Markup.IComponentConnector,
    IFilesPage_Bindings
{
    // Fields for each XBind expression found.
    private global::FenleNo.Core.Models.FileItem dataRoot;
    /// <summary>
    /// Same phase and initialisation rules as the card template above, applied to FileItem rows.
    /// </summary>
    private bool initialized = false;
    private const int NOT_PHASED = (1 << 31);
    private const int DATA_CHANGED = (1 << 30);

    // Static fields for each resource in scope.
    private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
    // Values for each x:Bind marked as a custom function
    private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;

    // Is this binding update running as part of the datacontext changed handler.
    private bool removedDataContextHandler;

    // Fields for binding tracking of each element with bindings
    private global::System.WeakReference obj9;
    private global::Microsoft.UI.Xaml.Controls.FontIcon obj10;
    private global::Microsoft.UI.Xaml.Controls.Image obj11;
    private global::Microsoft.UI.Xaml.Controls.ProgressRing obj12;
    private global::Microsoft.UI.Xaml.Controls.Button obj13;
    private global::Microsoft.UI.Xaml.Controls.StackPanel obj14;
    private global::Microsoft.UI.Xaml.Controls.FontIcon obj15;
    private global::Microsoft.UI.Xaml.Controls.Button obj16;
    private global::Microsoft.UI.Xaml.Controls.Border obj17;
    private global::Microsoft.UI.Xaml.Controls.Border obj18;
    private global::Microsoft.UI.Xaml.Controls.FontIcon obj19;
    private global::Microsoft.UI.Xaml.Controls.Button obj20;
    private global::Microsoft.UI.Xaml.Controls.Border obj21;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj22;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj23;
    private global::Microsoft.UI.Xaml.Controls.ProgressBar obj24;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj25;
    private global::Microsoft.UI.Xaml.Controls.FontIcon obj26;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj27;
    private global::Microsoft.UI.Xaml.Controls.FontIcon obj28;
    private global::FenleNo.Components.CDCloudTypeIcon obj29;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj30;
    private global::Microsoft.UI.Xaml.Controls.TextBlock obj31;
    private global::Microsoft.UI.Xaml.Controls.ProgressBar obj32;

    // States for tracking bindings updates that are driven off explicit state.
    private FilesPage_obj9_BindingsTracking bindingsTracking;

    /// <summary>
    /// FilesPage_obj9_Bindings
    /// </summary>
    public FilesPage_obj9_Bindings()
    {
        // The tracking helper is created up front so property-change subscriptions on the item can
        // call back into these bindings.
        this.bindingsTracking = new FilesPage_obj9_BindingsTracking(this);
    }

    /// <summary>
    /// Connect
    /// </summary>
    public void Connect(int connectionId, object target)
    {

        switch(connectionId)
        {
            case 9:
                // As with the card template, only the root Border is held weakly; the named child
                // elements below are kept as strong references for the setters.
                this.obj9 = new global::System.WeakReference((global::Microsoft.UI.Xaml.Controls.Border)((global::Microsoft.UI.Xaml.Controls.Border)target));
                break;
            case 10:
                this.obj10 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                break;
            case 11:
                this.obj11 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                break;
            case 12:
                this.obj12 = (global::Microsoft.UI.Xaml.Controls.ProgressRing)target;
                break;
            case 13:
                this.obj13 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                break;
            case 14:
                this.obj14 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target;
                break;
            case 15:
                this.obj15 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                break;
            case 16:
                this.obj16 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                break;
            case 17:
                this.obj17 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                break;
            case 18:
                this.obj18 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                break;
            case 19:
                this.obj19 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                break;
            case 20:
                this.obj20 = (global::Microsoft.UI.Xaml.Controls.Button)target;
                break;
            case 21:
                this.obj21 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                break;
            case 22:
                this.obj22 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 23:
                this.obj23 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 24:
                this.obj24 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target;
                break;
            case 25:
                this.obj25 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 26:
                this.obj26 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                break;
            case 27:
                this.obj27 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 28:
                this.obj28 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                break;
            case 29:
                this.obj29 = (global::FenleNo.Components.CDCloudTypeIcon)target;
                break;
            case 30:
                this.obj30 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 31:
                this.obj31 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                break;
            case 32:
                this.obj32 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target;
                break;
            default:
                break;
        }
    }
}
#endif
}
