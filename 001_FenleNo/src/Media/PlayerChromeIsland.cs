using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;

namespace FenleNo.Media;

/// <summary>
/// Holds the player's chrome above the video. mpv draws into its own window (<see cref="MpvVideoHost"/>),
/// which covers the player's XAML, so the chrome lives in a XAML island inside a second borderless window
/// owned by the player and kept above the video. The window is cut to the chrome's visible parts, so the
/// picture shows everywhere else.
/// </summary>
internal sealed class PlayerChromeIsland : IDisposable
{
    private readonly MpvVideoHost _window;
    private readonly DesktopWindowXamlSource _source;
    private (int X, int Y, int W, int H, nint Below) _placed;

    public PlayerChromeIsland(nint owner, UIElement content, int x, int y, int width, int height)
    {
        // The host window class serves here too: an owned popup that never takes activation.
        _window = new MpvVideoHost(owner, x, y, width, height);
        _source = new DesktopWindowXamlSource();
        _source.Initialize(Win32Interop.GetWindowIdFromWindow(_window.Handle));
        _source.Content = content;
        _source.SiteBridge.MoveAndResize(new Windows.Graphics.RectInt32(0, 0, Math.Max(1, width), Math.Max(1, height)));
        _source.SiteBridge.Show();
    }

    /// <summary>The island's own window; its top-left is the chrome's origin on screen.</summary>
    public nint Handle => _window.Handle;

    /// <summary>Places the island over the given screen rectangle and above <paramref name="below"/>.</summary>
    public void Place(int x, int y, int width, int height, nint below)
    {
        if (Handle == 0 || (x, y, width, height, below) == _placed) return;
        _placed = (x, y, width, height, below);
        SetWindowPos(Handle, 0, x, y, Math.Max(1, width), Math.Max(1, height), SwpNoActivate | SwpNoOwnerZOrder);
        // Windows owned by the same owner stack in creation order; a video host made after the
        // island would cover it, so the island goes back on top of it.
        if (below != 0) SetWindowPos(below, Handle, 0, 0, 0, 0, SwpNoActivate | SwpNoMove | SwpNoSize);
        _source.SiteBridge.MoveAndResize(new Windows.Graphics.RectInt32(0, 0, Math.Max(1, width), Math.Max(1, height)));
    }

    public void SetShown(bool shown)
    {
        if (Handle != 0) ShowWindow(Handle, shown ? SwShowNoActivate : SwHide);
    }

    /// <summary>Cuts the window to <paramref name="rects"/> (client pixels); an empty list hides all of it.</summary>
    public void SetRegion(IReadOnlyList<(int X, int Y, int W, int H)> rects)
    {
        if (Handle == 0) return;
        var region = CreateRectRgn(0, 0, 0, 0);
        foreach (var (x, y, w, h) in rects)
        {
            var part = CreateRectRgn(x, y, x + w, y + h);
            CombineRgn(region, region, part, RgnOr);
            DeleteObject(part);
        }
        // The system owns the region once it is set; it is not deleted here.
        SetWindowRgn(Handle, region, true);
    }

    public void Dispose()
    {
        _source.Dispose();
        _window.Dispose();
    }

    private const uint SwpNoSize = 0x0001, SwpNoMove = 0x0002, SwpNoActivate = 0x0010, SwpNoOwnerZOrder = 0x0200;
    private const int SwHide = 0, SwShowNoActivate = 4, RgnOr = 2;

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(nint hwnd, nint after, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint hwnd, int command);

    [DllImport("user32.dll")]
    private static extern int SetWindowRgn(nint hwnd, nint region, bool redraw);

    [DllImport("gdi32.dll")]
    private static extern nint CreateRectRgn(int left, int top, int right, int bottom);

    [DllImport("gdi32.dll")]
    private static extern int CombineRgn(nint destination, nint first, nint second, int mode);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(nint handle);
}
