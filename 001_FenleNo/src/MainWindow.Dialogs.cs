using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo
{
    public sealed partial class MainWindow
    {
        private MainWindowDialogs? _dialogs;

        /// <summary>The window's dialogs shown one at a time (a window holds one open ContentDialog).</summary>
        public MainWindowDialogs Dialogs => _dialogs ??= new MainWindowDialogs(this);
    }

    /// <summary>Dialogs the window shows for its pages, with whether one of them is open.</summary>
    public sealed class MainWindowDialogs(Window window)
    {
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Asks for the password of a folder of the folder shown in Files and unlocks it. Unlocked
        /// false with an empty Path means cancelled; with a Path, that is the message to show.
        /// </summary>
        public async Task<(bool Unlocked, string Path)> ShowUnlockPasswordAsync(string folderName)
        {
            if (IsOpen || window.Content?.XamlRoot is not { } root) return (false, "");
            var parent = App.Services.GetRequiredService<AppState>().FilesVisiblePath.TrimEnd('/');
            var folder = new FileItem { Name = folderName, Path = parent + "/" + folderName, IsDirectory = true };
            IsOpen = true;
            try
            {
                var dialog = new UnlockEncryptedFolderDialog(root, folder);
                return await dialog.ShowAsync() == ContentDialogResult.Primary
                    ? (true, dialog.DecryptedPath.Length > 0 ? dialog.DecryptedPath : folder.Path)
                    : (false, "");
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.Runtime.InteropServices.COMException)
            {
                // Another ContentDialog is already open over this window.
                return (false, ex.Message);
            }
            finally
            {
                IsOpen = false;
            }
        }
    }
}
