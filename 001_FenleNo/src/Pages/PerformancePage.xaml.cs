using FenleNo.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Pages;

/// <summary>
/// The last two minutes of CPU, memory and transfer speed, sampled every second while the page
/// is shown.
/// </summary>
public sealed partial class PerformancePage : Page
{
    public SystemStatusViewModel ViewModel { get; } = new();

    public PerformancePage()
    {
        InitializeComponent();
        ViewModel.History.CollectionChanged += (_, _) => Chart.Redraw([.. ViewModel.History]);
        // The page sits in a Settings tab whose frame is never navigated away from, so sampling
        // follows the page onto and off the screen.
        Loaded += (_, _) =>
        {
            // Nothing was sampled while the page was off screen; a fresh window keeps the chart
            // from drawing across the gap.
            ViewModel.ClearHistory();
            _ = ViewModel.StartPollingCommand.ExecuteAsync(null);
        };
        Unloaded += (_, _) => ViewModel.StopPolling();
    }
}
