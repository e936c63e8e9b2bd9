using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using System;
using Windows.Media.AppBroadcasting;
using WinRT;

namespace FenleNo.Pages
{
    public sealed partial class FilesPage : Page
    {
        // Badge shown on a file item to mark its encryption; bound to the item's encryption properties.
        private FontIcon CreateEncryptionBadge()
        {
            var badge = new FontIcon();

            badge.SetBinding(IconElement.ForegroundProperty, new Binding
            {
                Path = new PropertyPath("EncryptionBrush")
            });

            // Hides the badge for unencrypted items; the brush and name still bind but stay
            // unseen.
            badge.SetBinding(UIElement.VisibilityProperty, new Binding
            {
                Path = new PropertyPath("HasEncryptionBadge"),
                Converter = LookupConverter("BoolToVisibilityConverter")
            });

            // Screen readers get the encryption type by name, not just by colour.
            badge.SetBinding(AutomationProperties.NameProperty, new Binding
            {
                Path = new PropertyPath("EncryptionName")
            });

            return badge;
        }

#if false // duplicate: LookupConverter stands in FilesPage.ViewModelBinding.cs (the view-model binder's, which keeps the page's dictionary)
        private IValueConverter LookupConverter(string key)
        {
            // Page resources override application resources with the same key; a value that is not
            // an IValueConverter fails the cast.
            return (IValueConverter)(Resources.ContainsKey(key)
                ? Resources[key]
                : Application.Current.Resources[key]);
        }
#endif
    }
}
