using Windows.ApplicationModel.DataTransfer;

namespace FenleNo.Core.Services;

/// <summary>Small shell actions on a file's link: put it on the clipboard, open it in the browser.</summary>
public static class FileActionHelper
{
    public static void CopyToClipboard(string text)
    {
        var data = new DataPackage();
        data.SetText(text);
        Clipboard.SetContent(data);
    }

    public static async Task OpenInBrowserAsync(string url)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            await Windows.System.Launcher.LaunchUriAsync(uri);
    }
}
