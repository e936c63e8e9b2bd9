using Windows.Storage.Pickers;
using WinRT.Interop;

namespace FenleNo.Dialogs;

/// <summary>The system file and folder pickers, owned by a window (unpackaged apps must name it).</summary>
public static class PickerService
{
    /// <summary>The files picked; empty when the picker was cancelled.</summary>
    public static async Task<IReadOnlyList<string>> PickFilesAsync(nint hwnd)
    {
        var picker = new FileOpenPicker();
        picker.FileTypeFilter.Add("*");
        InitializeWithWindow.Initialize(picker, hwnd);
        var files = await picker.PickMultipleFilesAsync();
        return files?.Select(f => f.Path).ToList() ?? [];
    }

    /// <summary>The folder picked; null when the picker was cancelled.</summary>
    public static async Task<string?> PickFolderAsync(nint hwnd)
    {
        var picker = new FolderPicker();
        picker.FileTypeFilter.Add("*");
        InitializeWithWindow.Initialize(picker, hwnd);
        return (await picker.PickSingleFolderAsync())?.Path;
    }
}
