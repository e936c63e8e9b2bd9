using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace FenleNo.Media;

/// <summary>
/// The window frame shared by the viewer and player windows: default and minimum size, the title
/// bar's colours for a theme, and fullscreen on and off. Sizes are in device-independent pixels.
/// </summary>
internal sealed class MediaWindowChrome
{
    private readonly Window _window;

    public MediaWindowChrome(Window window)
    {
        _window = window;
        Hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
        AppWindow = window.AppWindow;
    }

    public nint Hwnd { get; }

    public AppWindow? AppWindow { get; }

    public bool IsFullscreen => AppWindow?.Presenter.Kind == AppWindowPresenterKind.FullScreen;

    private double Scale => (_window.Content?.XamlRoot?.RasterizationScale) ?? 1.0;

    public void ApplyDefaultSize(int width, int height)
        => AppWindow?.Resize(new SizeInt32((int)(width * Scale), (int)(height * Scale)));

    public void ApplyMinimumSize(int width, int height)
    {
        if (AppWindow?.Presenter is OverlappedPresenter presenter)
        {
            presenter.PreferredMinimumWidth = (int)(width * Scale);
            presenter.PreferredMinimumHeight = (int)(height * Scale);
        }
    }

    /// <summary>Title bar buttons and background to match a light or dark window.</summary>
    public void ApplyTitleBarTheme(ElementTheme theme)
    {
        if (AppWindow?.TitleBar is not { } bar) return;
        var dark = theme == ElementTheme.Dark;
        bar.PreferredTheme = dark ? TitleBarTheme.Dark : TitleBarTheme.Light;
        bar.ButtonForegroundColor = dark ? Colors.White : Colors.Black;
        bar.ButtonBackgroundColor = Colors.Transparent;
    }

    /// <summary>Switches fullscreen on or off and returns whether it is now on.</summary>
    public bool ToggleFullscreen()
    {
        if (AppWindow is null) return false;
        AppWindow.SetPresenter(IsFullscreen ? AppWindowPresenterKind.Overlapped : AppWindowPresenterKind.FullScreen);
        return IsFullscreen;
    }
}
