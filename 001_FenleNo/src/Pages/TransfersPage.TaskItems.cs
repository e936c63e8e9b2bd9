/*
 * Builds the row visuals for upload and download tasks in code rather than templates. Each visual
 * element is bound directly to a property of its task object through BindToTask. Page resources
 * are searched before application resources to resolve named converters. The upload row is a
 * four-column grid; the download row is a vertical stack whose panels show or hide themselves from
 * the task's flags.
 */
using FenleNo.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;

namespace FenleNo.Pages;

public sealed partial class TransfersPage : Page
{
    /// <summary>
    /// Returns a detached Border, so the caller decides where it goes; every value shown comes from
    /// the task through bindings, not copied once.
    /// </summary>
    private Border CreateUploadTaskItem(UploadTask task)
    {
        var selectCheckBox = new CheckBox();
        BindToTask(selectCheckBox, ToggleButton.IsCheckedProperty, task, nameof(UploadTask.IsSelected));
        // The automation name gives screen readers per-row text for a checkbox that has no visible
        // label.
        BindToTask(selectCheckBox, AutomationProperties.NameProperty, task, nameof(UploadTask.SelectActionText));

        var statusIcon = new FontIcon();
        BindToTask(statusIcon, FontIcon.GlyphProperty, task, nameof(UploadTask.StatusGlyph));
        // The icon colour follows the status brush key, so a row whose task fails turns to the error colour.
        BindToTask(statusIcon, IconElement.ForegroundProperty, task, nameof(UploadTask.StatusBrushKey), BindingMode.OneWay, "BrushKeyConverter");

        var pauseGlyph = new FontIcon();
        BindToTask(pauseGlyph, FontIcon.GlyphProperty, task, nameof(UploadTask.PauseGlyph));

        var pauseButton = new Button { Content = pauseGlyph };
        // Tag holds the task's Key and no click handler is attached here, so the key is the only
        // link from the button back to its task.
        BindToTask(pauseButton, FrameworkElement.TagProperty, task, nameof(UploadTask.Key));
        BindToTask(pauseButton, AutomationProperties.NameProperty, task, nameof(UploadTask.PauseActionText));
        BindToTask(pauseButton, ToolTipService.ToolTipProperty, task, nameof(UploadTask.PauseActionText));

        // Only Tag is bound, so this button starts with no content or accessible name of its own.
        var secondActionButton = new Button();
        BindToTask(secondActionButton, FrameworkElement.TagProperty, task, nameof(UploadTask.Key));

        var fileNameText = new TextBlock();
        BindToTask(fileNameText, TextBlock.TextProperty, task, nameof(UploadTask.FileName));

        var destinationText = new TextBlock();
        BindToTask(destinationText, TextBlock.TextProperty, task, nameof(UploadTask.DestinationPath));

        var progressBar = new ProgressBar();
        BindToTask(progressBar, RangeBase.ValueProperty, task, nameof(UploadTask.Progress));
        // Naming the bar after the file lets assistive tools tell one row's progress from
        // another's.
        BindToTask(progressBar, AutomationProperties.NameProperty, task, nameof(UploadTask.FileName));
        BindToTask(progressBar, UIElement.VisibilityProperty, task, nameof(UploadTask.ShowProgress), BindingMode.OneWay, "BoolToVisibilityConverter");

        var errorText = new TextBlock();
        BindToTask(errorText, TextBlock.TextProperty, task, nameof(UploadTask.ErrorMessage));
        BindToTask(errorText, UIElement.VisibilityProperty, task, nameof(UploadTask.HasError), BindingMode.OneWay, "BoolToVisibilityConverter");

        var summaryText = new TextBlock();
        BindToTask(summaryText, TextBlock.TextProperty, task, nameof(UploadTask.TransferSummary));

        var statusText = new TextBlock();
        BindToTask(statusText, TextBlock.TextProperty, task, nameof(UploadTask.StatusText));
        BindToTask(statusText, TextBlock.ForegroundProperty, task, nameof(UploadTask.StatusBrushKey), BindingMode.OneWay, "BrushKeyConverter");

        // The same StatusBrushKey drives the text colour and, through a different converter, the
        // badge background, so the two stay in step as the status changes.
        var statusBadge = new Border { Child = statusText };
        BindToTask(statusBadge, Border.BackgroundProperty, task, nameof(UploadTask.StatusBrushKey), BindingMode.OneWay, "WashBrushConverter");

        var actionsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { pauseButton, secondActionButton },
        };

        var detailsPanel = new StackPanel
        {
            Children = { fileNameText, destinationText, progressBar, errorText, summaryText, statusBadge },
        };

        // Children are added in a different order from the columns; placement comes only from the
        // SetColumn calls below, and without them all four would stack in column 0.
        var layout = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto },
            },
            Children = { selectCheckBox, statusIcon, actionsPanel, detailsPanel },
        };
        Grid.SetColumn(selectCheckBox, 0);
        Grid.SetColumn(statusIcon, 1);
        // Column 2 is the star column, so the details take the remaining width while the checkbox,
        // icon and actions keep their natural sizes.
        Grid.SetColumn(detailsPanel, 2);
        Grid.SetColumn(actionsPanel, 3);

        return new Border { Child = layout };
    }

    /// <summary>
    /// Unlike the upload row, this row has no selection or action controls; it only displays task
    /// state.
    /// </summary>
    private Border CreateDownloadTaskItem(DownloadTask task)
    {
        var fileNameText = new TextBlock();
        BindToTask(fileNameText, TextBlock.TextProperty, task, nameof(DownloadTask.FileName));

        var errorText = new TextBlock();
        BindToTask(errorText, TextBlock.TextProperty, task, nameof(DownloadTask.ErrorMessage));

        var processSummaryText = new TextBlock();
        BindToTask(processSummaryText, TextBlock.TextProperty, task, nameof(DownloadTask.ProcessSummary));

        var processesPanel = new StackPanel { Children = { processSummaryText } };
        // The visibility is bound on the wrapping panel rather than on the text, so the whole
        // block collapses when HasProcesses is false.
        BindToTask(processesPanel, UIElement.VisibilityProperty, task, nameof(DownloadTask.HasProcesses), BindingMode.OneWay, "BoolToVisibilityConverter");

        var errorPanel = new StackPanel { Children = { errorText } };
        BindToTask(errorPanel, UIElement.VisibilityProperty, task, nameof(DownloadTask.HasError), BindingMode.OneWay, "BoolToVisibilityConverter");

        var connectionText = new TextBlock();
        BindToTask(connectionText, TextBlock.TextProperty, task, nameof(DownloadTask.ConnectionLabel));

        // Size, buffer and speed sit in one line while each is still bound and updated on its
        // own (a Run's Text is no dependency property in WinUI 3, so it can't be bound).
        var fileSizeText = new TextBlock();
        BindToTask(fileSizeText, TextBlock.TextProperty, task, nameof(DownloadTask.FileSizeFormatted));

        var bufferText = new TextBlock();
        BindToTask(bufferText, TextBlock.TextProperty, task, nameof(DownloadTask.BufferLabel));

        var speedText = new TextBlock();
        BindToTask(speedText, TextBlock.TextProperty, task, nameof(DownloadTask.SpeedFormatted));

        var statsText = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { fileSizeText, bufferText, speedText },
        };

        var layout = new StackPanel
        {
            Children = { fileNameText, processesPanel, errorPanel, connectionText, statsText },
        };

        return new Border { Child = layout };
    }

    /// <summary>
    /// Source is set on the binding itself, so rows don't depend on any DataContext; a OneWay
    /// binding refreshes only when the task raises property-change notifications. The path is a
    /// plain string resolved at runtime, which is why callers pass nameof to keep it in step with
    /// the task's properties.
    /// </summary>
    private void BindToTask(DependencyObject target, DependencyProperty property, object task, string path,
        BindingMode mode = BindingMode.OneWay, string? converterKey = null)
    {
        var binding = new Binding
        {
            Source = task,
            Path = new PropertyPath(path),
            Mode = mode,
        };

        // A null key leaves the binding without a converter, so the property value must already
        // fit the target type.
        if (converterKey != null)
        {
            binding.Converter = LookupTemplateConverter(converterKey);
        }

        BindingOperations.SetBinding(target, property, binding);
    }

    /// <summary>
    /// Page-level resources win over application-wide ones with the same key; a resource that isn't
    /// an IValueConverter makes the cast throw InvalidCastException.
    /// </summary>
    private IValueConverter LookupTemplateConverter(string key)
    {
        return (IValueConverter)(Resources.ContainsKey(key)
            ? Resources[key]
            : Application.Current.Resources[key]);
    }
}
