/*
 * Builds the rows of a transfers list in code: download rows and queued-transfer rows are stacks
 * of controls bound one-way to named properties of each row's data context, while copy rows are a
 * fixed stack of unbound controls. Shared helpers supply the one-way bindings and a
 * boolean-to-visibility converter looked up from resources.
 */
using FenleNo.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Storage.Pickers;

namespace FenleNo.Pages;

public sealed partial class TransfersPage : Page
{
    public TransfersPage()
    {
        this.InitializeComponent();
        // InitializeComponent must run first, because CopyFileBtn and CopyFolderBtn are fields
        // that it assigns from the markup.
        SetupCopyButtonDrag(CopyFileBtn);
        SetupCopyButtonDrag(CopyFolderBtn);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter, including null or one whose HasOrigin is false, leaves the flyout
        // host untouched.
        if (e.Parameter is TransferPageNavigationParameter p && p.HasOrigin)
            TransfersMenuFlyoutHost.Init(p);
    }

    /// <summary>
    /// Checks the page's own resource dictionary first and falls back to the application's. The
    /// entry is cast each time the property is read, so a value that is not a converter throws an
    /// InvalidCastException.
    /// </summary>
    private IValueConverter BoolToVisibilityConverter =>
        (IValueConverter)(Resources.ContainsKey("BoolToVisibilityConverter")
            ? Resources["BoolToVisibilityConverter"]
            : Application.Current.Resources["BoolToVisibilityConverter"]);

    /// <summary>
    /// With no converter the source value reaches the target unchanged. With no Source set, the
    /// path resolves against the target's DataContext, which is the row item.
    /// </summary>
    private static Binding OneWay(string path, IValueConverter converter = null) =>
        new Binding { Path = new PropertyPath(path), Mode = BindingMode.OneWay, Converter = converter };

    // Row shown for a running download (DownloadTask).
    private static FrameworkElement CreateDownloadTaskView()
    {
        var panel = new StackPanel();
        // Creates one text line per path, stacked in array order, so showing another field means
        // adding its property name here.
        foreach (var path in new[] { "FileName", "ErrorMessage", "ProcessSummary", "ConnectionLabel", "FileSizeFormatted", "BufferLabel", "SpeedFormatted" })
        {
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, OneWay(path));
            panel.Children.Add(text);
        }
        return panel;
    }

    // Row shown for a queued transfer (TransferQueueItem).
    private FrameworkElement CreateTransferQueueItemView()
    {
        var converter = BoolToVisibilityConverter;

        var cancelButton = new Button();
        // OneTime reads Id once when the data context is applied, so the tag keeps that first id
        // even if the item later changes it.
        cancelButton.SetBinding(FrameworkElement.TagProperty, new Binding { Path = new PropertyPath("Id"), Mode = BindingMode.OneTime });
        cancelButton.SetBinding(UIElement.VisibilityProperty, OneWay("CanCancel", converter));
        cancelButton.SetBinding(AutomationProperties.NameProperty, OneWay("CancelAutomationName"));
        // The same text serves both the automation name and the tooltip.
        cancelButton.SetBinding(ToolTipService.ToolTipProperty, OneWay("CancelAutomationName"));

        var nameText = new TextBlock();
        nameText.SetBinding(TextBlock.TextProperty, OneWay("Name"));

        var detailText = new TextBlock();
        detailText.SetBinding(TextBlock.TextProperty, OneWay("DetailText"));

        var progressBar = new ProgressBar();
        progressBar.SetBinding(AutomationProperties.NameProperty, OneWay("Name"));
        progressBar.SetBinding(Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, OneWay("Progress"));
        // Shown or hidden through the converter, so ShowProgress, like CanCancel and HasError, is
        // expected to be a boolean.
        progressBar.SetBinding(UIElement.VisibilityProperty, OneWay("ShowProgress", converter));

        var destinationText = new TextBlock();
        destinationText.SetBinding(TextBlock.TextProperty, OneWay("DestinationText"));
        // The row displays DestinationText, and hovering shows the full LocalPath.
        destinationText.SetBinding(ToolTipService.ToolTipProperty, OneWay("LocalPath"));

        var errorText = new TextBlock();
        errorText.SetBinding(TextBlock.TextProperty, OneWay("Error"));
        errorText.SetBinding(UIElement.VisibilityProperty, OneWay("HasError", converter));

        var panel = new StackPanel();
        panel.Children.Add(cancelButton);
        panel.Children.Add(nameText);
        panel.Children.Add(detailText);
        panel.Children.Add(progressBar);
        panel.Children.Add(destinationText);
        panel.Children.Add(errorText);
        return new Border { Child = panel };
    }

    // Row shown for a copy job (CopyTask).
    private static FrameworkElement CreateCopyTaskView()
    {
        var summaryText = new TextBlock();
        // The summary block starts with two empty Run inlines, which hold no text until something
        // assigns them.
        summaryText.Inlines.Add(new Run());
        summaryText.Inlines.Add(new Run());

        var panel = new StackPanel();
        // None of these children is bound to the data context. They are stacked in this fixed
        // order and wrapped in a Border, as in the queued-transfer row.
        panel.Children.Add(new CheckBox());
        panel.Children.Add(new Button());
        panel.Children.Add(new Button());
        panel.Children.Add(new Button());
        panel.Children.Add(new FontIcon());
        panel.Children.Add(new TextBlock());
        panel.Children.Add(new TextBlock());
        panel.Children.Add(new ProgressBar());
        panel.Children.Add(new Expander());
        panel.Children.Add(new TextBlock());
        panel.Children.Add(new TextBlock());
        panel.Children.Add(new Border());
        panel.Children.Add(summaryText);
        panel.Children.Add(new TextBlock());
        panel.Children.Add(new Border());
        panel.Children.Add(new TextBlock());
        panel.Children.Add(new FontIcon());
        panel.Children.Add(new TextBlock());
        return new Border { Child = panel };
    }
}
