using FenleNo.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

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
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        _ = ViewModel.StartPollingCommand.ExecuteAsync(null);
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        ViewModel.StopPolling();
    }
}
