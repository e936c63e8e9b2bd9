using FenleNo.Core.Models;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.ViewModels;

/// <summary>The search dialog's part: showing it over the main window and opening the result picked.</summary>
public partial class FilesViewModel
{
    /// <summary>Shows a dialog over the main window when it has no root of its own.</summary>
    public async Task ShowDialogAsync(ContentDialog dialog)
    {
        dialog.XamlRoot ??= App.MainWindow?.Content?.XamlRoot;
        await dialog.ShowAsync();
    }

    /// <summary>A folder found opens; a file found opens its folder with the file selected and brought into view.</summary>
    public async Task OpenSearchResultAsync(FileItem item)
    {
        if (item.IsDirectory)
        {
            await NavigateToPathAsync(item.Path);
            return;
        }
        PendingRevealName = item.Name;
        await NavigateToPathAsync(ParentOf(item.Path));
    }

    /// <summary>The root lists the clouds (added from the Clouds page); files and folders go inside one.</summary>
    public bool CanModifyCurrentFolder => CanGoUp;

    /// <summary>The file's direct link at its cloud, for sharing; null when the cloud gives none.</summary>
    public async Task<string?> CreateDownloadLinkAsync(FileItem file)
    {
        var info = await _grpc.GetDownloadUrlInfoAsync(file.Path, getDirectUrl: true);
        return string.IsNullOrEmpty(info?.DirectUrl) ? null : info.DirectUrl;
    }
}
