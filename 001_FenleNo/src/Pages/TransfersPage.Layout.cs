/*
 * Builds the transfers page's whole visual tree in code rather than markup, and binds every
 * element by path to the page's ViewModel property. The constructor calls BuildLayout, which puts
 * the tabs, the summary row and the status bar into one grid. Each Build method assembles one
 * region from small elements made by CreateButton and CreateText. Both helpers, like the direct
 * SetBinding calls, get their bindings from Bind, which prefixes "ViewModel." and looks up
 * converters by resource key through LookupConverter.
 */
using FenleNo.Components;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using FenleNo.Core.Models;
using FenleNo.Core.Services;

namespace FenleNo.Pages;

public sealed partial class TransfersPage : Page
{
    /// <summary>
    /// Resource keys, not converter instances; LookupConverter resolves them when each binding is
    /// built.
    /// </summary>
    private const string BoolToVisibility = "BoolToVisibilityConverter";
    private const string InverseBoolToVisibility = "InverseBoolToVisibilityConverter";

    /// <summary>
    /// InitializeComponent runs first so the page's markup resources exist before LookupConverter
    /// searches them; assigning Content afterwards replaces any content that markup defined.
    /// </summary>
    public TransfersPage()
    {
        InitializeComponent();
        Content = BuildLayout();
    }

    /// <summary>
    /// The order in which tabs are added fixes the index that the two-way SelectedTab binding reads
    /// and writes: 0 is uploads, 1 is downloads and 2 is copy. Setting SelectedTab to 2 in the view
    /// model therefore shows the copy tab.
    /// </summary>
    private UIElement BuildLayout()
    {
        var tabs = new TabView();
        tabs.SetBinding(TabView.SelectedIndexProperty, Bind("SelectedTab", BindingMode.TwoWay));
        tabs.TabItems.Add(new TabViewItem { Content = BuildUploadsTab() });
        tabs.TabItems.Add(new TabViewItem { Content = BuildDownloadsTab() });
        tabs.TabItems.Add(new TabViewItem { Content = BuildCopyTab() });

        var summary = BuildSummary();
        var statusBar = BuildStatusBar();

        var root = new Grid();
        // The star row takes all height left after the two auto rows, so the summary and status
        // bar keep their natural height and the tabs stretch. The tabs stay in row 0 because no
        // row is set for them.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.Children.Add(tabs);
        Grid.SetRow(summary, 1);
        root.Children.Add(summary);
        Grid.SetRow(statusBar, 2);
        root.Children.Add(statusBar);
        return root;
    }

    /// <summary>
    /// The action row holds two groups that swap on HasUploadSelection. The first three buttons
    /// show only while uploads are selected, and the last three use the inverse converter key so
    /// they show only when nothing is selected.
    /// </summary>
    private UIElement BuildUploadsTab()
    {
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        actions.Children.Add(CreateButton(null, "HasUploadSelection", BoolToVisibility));
        actions.Children.Add(CreateButton("ResumeSelectedUploadsCommand", "HasUploadSelection", BoolToVisibility));
        actions.Children.Add(CreateButton(null, "HasUploadSelection", BoolToVisibility));
        actions.Children.Add(CreateButton("PauseAllUploadsCommand", "HasUploadSelection", InverseBoolToVisibility));
        actions.Children.Add(CreateButton("ResumeAllUploadsCommand", "HasUploadSelection", InverseBoolToVisibility));
        actions.Children.Add(CreateButton(null, "HasUploadSelection", InverseBoolToVisibility));

        var filterBox = new TextBox();
        filterBox.SetBinding(TextBox.TextProperty, Bind("UploadFilter", BindingMode.TwoWay));

        var statusFilter = new DropDownButton();
        statusFilter.SetBinding(ContentControl.ContentProperty, Bind("UploadStatusFilterText"));

        var operatorFilter = new DropDownButton();
        operatorFilter.SetBinding(ContentControl.ContentProperty, Bind("UploadOperatorFilterText"));

        var clearFilters = CreateButton("ClearFiltersCommand", "UploadHasActiveFilters", BoolToVisibility);
        clearFilters.SetBinding(AutomationProperties.NameProperty, Bind("ClearFiltersLabel"));
        clearFilters.SetBinding(ToolTipService.ToolTipProperty, Bind("ClearFiltersLabel"));

        var filters = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        filters.Children.Add(filterBox);
        filters.Children.Add(statusFilter);
        filters.Children.Add(operatorFilter);
        filters.Children.Add(clearFilters);
        filters.Children.Add(CreateText("UploadFilterCountText"));

        // The progress bar and the byte summary share the HasUploadProgress flag, so they appear
        // and disappear together.
        var progress = new ProgressBar();
        progress.SetBinding(RangeBase.ValueProperty, Bind("UploadOverallProgress"));
        progress.SetBinding(UIElement.VisibilityProperty, Bind("HasUploadProgress", BindingMode.OneWay, BoolToVisibility));

        var bytesSummary = CreateText("UploadBytesSummary");
        bytesSummary.SetBinding(UIElement.VisibilityProperty, Bind("HasUploadProgress", BindingMode.OneWay, BoolToVisibility));

        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(actions);
        panel.Children.Add(filters);
        panel.Children.Add(CreateText("UploadHeaderText"));
        panel.Children.Add(progress);
        panel.Children.Add(bytesSummary);
        return panel;
    }

    /// <summary>
    /// Three regions stack in order: the empty state, the downloads list and the local downloads.
    /// Each has its own flag, so the empty state can show while the local section is also visible.
    /// </summary>
    private UIElement BuildDownloadsTab()
    {
        var emptyState = new CDEmptyState();
        emptyState.SetBinding(UIElement.VisibilityProperty, Bind("ShowDownloadsEmptyState", BindingMode.OneWay, BoolToVisibility));

        var localDownloadsList = new ItemsControl();
        // OneTime reads LocalDownloads.Items once when the binding is set up, so assigning a new
        // collection to that property later is not picked up; only changes made inside the same
        // collection can reach the list.
        localDownloadsList.SetBinding(ItemsControl.ItemsSourceProperty, Bind("LocalDownloads.Items", BindingMode.OneTime));

        var cancelActive = new Button();
        // These buttons have no command binding here. Their enabled state follows HasActive and
        // HasFinished, so with no finished downloads the clear button stays visible but disabled.
        cancelActive.SetBinding(Control.IsEnabledProperty, Bind("LocalDownloads.HasActive"));

        var clearFinished = new Button();
        clearFinished.SetBinding(Control.IsEnabledProperty, Bind("LocalDownloads.HasFinished"));

        var localActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        localActions.Children.Add(cancelActive);
        localActions.Children.Add(clearFinished);
        localActions.Children.Add(CreateText("LocalDownloads.ActiveSummary"));

        var localDownloads = new StackPanel { Spacing = 8 };
        // The inverse converter hides the whole local section, including its action row, while
        // LocalDownloads.IsEmpty is true.
        localDownloads.SetBinding(UIElement.VisibilityProperty, Bind("LocalDownloads.IsEmpty", BindingMode.OneWay, InverseBoolToVisibility));
        localDownloads.Children.Add(localDownloadsList);
        localDownloads.Children.Add(localActions);

        var downloadsList = new ItemsControl();
        downloadsList.SetBinding(ItemsControl.ItemsSourceProperty, Bind("Downloads", BindingMode.OneTime));

        var downloads = new StackPanel { Spacing = 8 };
        downloads.SetBinding(UIElement.VisibilityProperty, Bind("HasNoDownloads", BindingMode.OneWay, InverseBoolToVisibility));
        downloads.Children.Add(downloadsList);

        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(emptyState);
        panel.Children.Add(downloads);
        panel.Children.Add(localDownloads);
        return panel;
    }

    /// <summary>
    /// Like the uploads tab, the copy actions split into a selection group and an all-tasks group
    /// that swap on HasCopySelection. Some buttons add an enabled flag on top of the visibility
    /// flag.
    /// </summary>
    private UIElement BuildCopyTab()
    {
        var emptyState = new CDEmptyState();
        emptyState.SetBinding(UIElement.VisibilityProperty, Bind("HasNoCopyTasks", BindingMode.OneWay, BoolToVisibility));

        var copyList = new ListView();
        copyList.SetBinding(ItemsControl.ItemsSourceProperty, Bind("CopyTasks", BindingMode.OneTime));

        // The select-all button's caption and accessible name come from the same CopySelectAllText
        // path, so screen readers announce the current toggle text.
        var selectAll = CreateButton("ToggleSelectAllCopyTasksCommand");
        selectAll.SetBinding(ContentControl.ContentProperty, Bind("CopySelectAllText"));
        selectAll.SetBinding(AutomationProperties.NameProperty, Bind("CopySelectAllText"));

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        actions.Children.Add(selectAll);
        actions.Children.Add(CreateText("CopySelectionText"));
        actions.Children.Add(CreateButton(null, "HasCopySelection", BoolToVisibility));
        // The button is visible as soon as any copy task is selected, but it is enabled only while
        // HasSelectedRunningCopyTasks is true. If the selected tasks are all paused, pause is
        // disabled and the resume button on the next line is enabled.
        actions.Children.Add(CreateButton("PauseSelectedCopyTasksCommand", "HasCopySelection", BoolToVisibility, "HasSelectedRunningCopyTasks"));
        actions.Children.Add(CreateButton("ResumeSelectedCopyTasksCommand", "HasCopySelection", BoolToVisibility, "HasSelectedPausedCopyTasks"));
        actions.Children.Add(CreateButton("RestartSelectedCopyTasksCommand", "HasCopySelection", BoolToVisibility));
        actions.Children.Add(CreateButton(null, "HasCopySelection", InverseBoolToVisibility));
        actions.Children.Add(CreateButton("PauseAllCopyTasksCommand", "HasCopySelection", InverseBoolToVisibility));
        actions.Children.Add(CreateButton("ResumeAllCopyTasksCommand", "HasCopySelection", InverseBoolToVisibility));
        actions.Children.Add(CreateButton("RestartAllCopyTasksCommand", "HasCopySelection", InverseBoolToVisibility));
        // Clear completed sits in the all-tasks group, so it shows only with no selection, and it
        // is enabled only when HasCompletedCopyTasks is true.
        actions.Children.Add(CreateButton("ClearCompletedCopyTasksCommand", "HasCopySelection", InverseBoolToVisibility, "HasCompletedCopyTasks"));

        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(emptyState);
        panel.Children.Add(copyList);
        panel.Children.Add(actions);
        return panel;
    }

    /// <summary>
    /// The upload column binds one flag through the two converter keys, so the progress bar and the
    /// state text take turns in the same slot. This repeats the uploads tab's progress bindings, so
    /// both stay in step.
    /// </summary>
    private UIElement BuildSummary()
    {
        var uploadProgress = new ProgressBar();
        uploadProgress.SetBinding(RangeBase.ValueProperty, Bind("UploadOverallProgress"));
        uploadProgress.SetBinding(UIElement.VisibilityProperty, Bind("HasUploadProgress", BindingMode.OneWay, BoolToVisibility));

        var uploadState = CreateText("UploadStateText");
        uploadState.SetBinding(UIElement.VisibilityProperty, Bind("HasUploadProgress", BindingMode.OneWay, InverseBoolToVisibility));

        var subtitles = new StackPanel();
        subtitles.Children.Add(CreateText("SubtitleCountText"));
        subtitles.Children.Add(CreateText("SubtitleStateText"));

        var uploads = new StackPanel();
        uploads.Children.Add(CreateText("UploadCountText"));
        uploads.Children.Add(uploadProgress);
        uploads.Children.Add(uploadState);

        var downloads = new StackPanel();
        downloads.Children.Add(CreateText("DownloadCountText"));
        downloads.Children.Add(CreateText("DownloadStateText"));

        var copies = new StackPanel();
        copies.Children.Add(CreateText("CopyCountText"));
        copies.Children.Add(CreateText("CopyStateText"));

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
        panel.Children.Add(subtitles);
        panel.Children.Add(uploads);
        panel.Children.Add(downloads);
        panel.Children.Add(copies);
        return panel;
    }

    /// <summary>
    /// The speed containers carry the accessible names while their text children show the values.
    /// The children are added after the containers are placed in speeds, which works because the
    /// containers are the same objects either way.
    /// </summary>
    private UIElement BuildStatusBar()
    {
        var downloadSpeed = new StackPanel { Orientation = Orientation.Horizontal };
        downloadSpeed.SetBinding(AutomationProperties.NameProperty, Bind("DownloadSpeedLabel"));

        var uploadSpeed = new StackPanel { Orientation = Orientation.Horizontal };
        uploadSpeed.SetBinding(AutomationProperties.NameProperty, Bind("UploadSpeedLabel"));

        var speeds = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        speeds.Children.Add(downloadSpeed);
        speeds.Children.Add(uploadSpeed);

        uploadSpeed.Children.Add(CreateText("UploadSpeed"));
        downloadSpeed.Children.Add(CreateText("DownloadSpeed"));

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        panel.Children.Add(speeds);
        panel.Children.Add(CreateButton("LoadCommand"));
        panel.Children.Add(CreateText("RefreshIntervalText"));
        return panel;
    }

    /// <summary>
    /// Each optional argument adds its binding only when it is non-null, so CreateButton(null)
    /// returns a plain button with no bindings. The command is bound OneTime, so it is read once
    /// when the binding is set up, while the visibility and enabled states follow changes.
    /// </summary>
    private Button CreateButton(string commandPath, string visibilityPath = null, string visibilityConverter = null, string isEnabledPath = null)
    {
        var button = new Button();
        if (commandPath != null)
        {
            button.SetBinding(ButtonBase.CommandProperty, Bind(commandPath, BindingMode.OneTime));
        }
        if (visibilityPath != null)
        {
            button.SetBinding(UIElement.VisibilityProperty, Bind(visibilityPath, BindingMode.OneWay, visibilityConverter));
        }
        if (isEnabledPath != null)
        {
            button.SetBinding(Control.IsEnabledProperty, Bind(isEnabledPath));
        }
        return button;
    }

    private TextBlock CreateText(string textPath)
    {
        var text = new TextBlock();
        text.SetBinding(TextBlock.TextProperty, Bind(textPath));
        return text;
    }

    /// <summary>
    /// All paths resolve against this page's ViewModel property because Source is the page itself.
    /// For example, "LocalDownloads.HasActive" becomes "ViewModel.LocalDownloads.HasActive". A null
    /// converterKey leaves Converter unset, so the raw value is passed through.
    /// </summary>
    private Binding Bind(string path, BindingMode mode = BindingMode.OneWay, string converterKey = null)
    {
        var binding = new Binding
        {
            Path = new PropertyPath("ViewModel." + path),
            Source = this,
            Mode = mode
        };
        if (converterKey != null)
        {
            binding.Converter = LookupConverter(converterKey);
        }
        return binding;
    }

    /// <summary>
    /// Page resources are searched first, so a converter defined on the page takes precedence over
    /// an application-wide one with the same key. Both paths cast directly, so a resource that is
    /// not an IValueConverter throws an InvalidCastException.
    /// </summary>
    private IValueConverter LookupConverter(string key)
    {
        if (Resources.TryGetValue(key, out var converter))
        {
            return (IValueConverter)converter;
        }
        return (IValueConverter)Application.Current.Resources[key];
    }
}
