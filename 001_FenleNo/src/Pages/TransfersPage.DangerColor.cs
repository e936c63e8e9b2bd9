using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace FenleNo.Pages
{
    public sealed partial class TransfersPage : Page
    {
        /// <summary>The theme's danger colour, for the confirmation's warning icon.</summary>
        private static Windows.UI.Color GetDangerColor()
            => ((SolidColorBrush)Application.Current.Resources["DangerTextBrush"]).Color;
    }
}
