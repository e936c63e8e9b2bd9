using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.Pages
{
    public sealed partial class DevicesPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        public FenleNo.ViewModels.DevicesViewModel ViewModel { get; } = ((global::FenleNo.ViewModels.DevicesViewModel)App.Services.GetRequiredService<global::FenleNo.ViewModels.DevicesViewModel>());


        public DevicesPage()
        {
            this.InitializeComponent();
        }
        protected override async void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            await ViewModel.LoadCommand.ExecuteAsync(null);
        }
        private async void Kickout_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (sender is global::Microsoft.UI.Xaml.Controls.Button btn && btn.Tag is string eui)
            {
                await ViewModel.KickoutAsync(eui);
            }
        }
    }
}
