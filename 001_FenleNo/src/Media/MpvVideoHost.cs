/*
 * Creates a borderless popup owned by another window, never activated, and turns its raw
 * left-button, move and wheel messages into .NET events. The window class is registered with a
 * single static window procedure shared by every instance. That procedure finds the instance
 * through the static Hosts map, which the constructor fills and Dispose empties, and passes any
 * handle not in the map to default handling. Each instance tracks its own press point and drag and
 * double-click flags, so one press gives a click, a drag or neither.
 */
using System.Runtime.InteropServices;
using Windows.Foundation;

namespace FenleNo.Media;

/// <summary>
/// The native window mpv draws the video into (its <c>wid</c>): a borderless window owned by the
/// player, placed in screen coordinates under the player's chrome. It never takes activation; the
/// mouse over it is reported in its client pixels, the space mpv's OSD uses.
/// </summary>
internal sealed class MpvVideoHost : IDisposable
{
    private const string ClassName = "FenleNoMpvVideoHost";
    private const uint CsDblClks = 0x0008;
    private const uint WsPopup = 0x80000000, WsVisible = 0x10000000, WsClipChildren = 0x02000000;
    private const uint WsExToolWindow = 0x00000080, WsExNoActivate = 0x08000000;
    private const uint WmMouseMove = 0x0200, WmLButtonDown = 0x0201, WmLButtonUp = 0x0202, WmLButtonDblClk = 0x0203;
    private const uint WmMouseWheel = 0x020A, WmMouseActivate = 0x0021;
    private const int MaNoActivate = 3;
    private const int SmCxDrag = 68, SmCyDrag = 69;

    /// <summary>
    /// Kept in a static field so the delegate stays alive as long as the registered class calls
    /// through the function pointer taken from it.
    /// </summary>
    private static readonly WndProc Proc = WindowProc;
    private static readonly Dictionary<nint, MpvVideoHost> Hosts = new();
    /// <summary>
    /// Registration runs once per process. If it fails the flag stays false, and the next
    /// constructor tries again.
    /// </summary>
    private static bool _registered;

    private Point? _down;
    private bool _dragging;
    private bool _afterDoubleClick;

    public MpvVideoHost(nint owner, int x, int y, int width, int height)
    {
        var instance = GetModuleHandleW(null);
        if (!_registered)
        {
            var wc = new WndClassEx
            {
                Size = (uint)Marshal.SizeOf<WndClassEx>(),
                Style = CsDblClks,
                WndProc = Marshal.GetFunctionPointerForDelegate(Proc),
                Instance = instance,
                Cursor = LoadCursorW(0, 32512),   // IDC_ARROW
                Background = GetStockObject(4),   // BLACK_BRUSH
                ClassName = ClassName,
            };
            _registered = RegisterClassExW(ref wc) != 0;
        }
        // Width and height are raised to at least 1. The no-activate extended style keeps a click
        // from focusing this window instead of the player.
        Handle = CreateWindowExW(WsExToolWindow | WsExNoActivate, ClassName, "", WsPopup | WsVisible | WsClipChildren,
            x, y, Math.Max(1, width), Math.Max(1, height), owner, 0, instance, 0);
        // Messages sent while CreateWindowExW runs arrive before the handle is in Hosts, so they
        // get default handling.
        if (Handle != 0) Hosts[Handle] = this;
    }

    /// <summary>The window handle mpv is given as its <c>wid</c>.</summary>
    public nint Handle { get; private set; }

    public event EventHandler<Point>? PointerMoved;
    public event EventHandler<Point>? Clicked;
    public event EventHandler? DragStarted;
    public event EventHandler? DoubleClicked;
    /// <summary>Wheel turns in notches; positive away from the user.</summary>
    public event EventHandler<int>? WheelChanged;

    public void Dispose()
    {
        // A second Dispose, or one after a failed creation, finds Handle at 0 and does nothing.
        if (Handle == 0) return;
        Hosts.Remove(Handle);
        DestroyWindow(Handle);
        Handle = 0;
    }

    private static nint WindowProc(nint hwnd, uint msg, nint wParam, nint lParam)
    {
        if (!Hosts.TryGetValue(hwnd, out var host)) return DefWindowProcW(hwnd, msg, wParam, lParam);
        // The client coordinates are two signed 16-bit halves of lParam. The short casts keep
        // negative values, which arrive while capture holds and the pointer is left of or above
        // the window.
        var point = new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
        switch (msg)
        {
            case WmMouseActivate:
                return MaNoActivate;
            case WmMouseMove:
                // A drag begins once the pointer leaves the system drag rectangle around the press
                // point on either axis. _dragging then stays set until release, so DragStarted
                // fires once per press.
                if (host._down is { } down && !host._dragging
                    && (Math.Abs(point.X - down.X) > GetSystemMetrics(SmCxDrag) || Math.Abs(point.Y - down.Y) > GetSystemMetrics(SmCyDrag)))
                {
                    host._dragging = true;
                    host.DragStarted?.Invoke(host, EventArgs.Empty);
                }
                host.PointerMoved?.Invoke(host, point);
                return 0;
            case WmLButtonDown:
                host._down = point;
                host._dragging = false;
                // Capture keeps move and release messages coming after the pointer leaves the
                // window during a press.
                SetCapture(hwnd);
                return 0;
            case WmLButtonUp:
                ReleaseCapture();
                // The release that ends a double click is not a click of its own.
                bool click = host._down is not null && !host._dragging && !host._afterDoubleClick;
                host._down = null;
                host._dragging = false;
                host._afterDoubleClick = false;
                if (click) host.Clicked?.Invoke(host, point);
                return 0;
            case WmLButtonDblClk:
                host._afterDoubleClick = true;
                // Storing the point lets a move after the second press still start a drag, while
                // _afterDoubleClick keeps the release from counting as a click.
                host._down = point;
                host.DoubleClicked?.Invoke(host, EventArgs.Empty);
                return 0;
            case WmMouseWheel:
                // The signed wheel delta in the high word of wParam is divided by 120 per notch. A
                // delta of -240 gives -2, and a partial delta of 60 truncates to 0.
                host.WheelChanged?.Invoke(host, (short)((wParam >> 16) & 0xFFFF) / 120);
                return 0;
        }
        return DefWindowProcW(hwnd, msg, wParam, lParam);
    }

    private delegate nint WndProc(nint hwnd, uint msg, nint wParam, nint lParam);

    /// <summary>
    /// The fields follow the native class-description layout in order, with Unicode strings,
    /// because RegisterClassExW reads the struct by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WndClassEx
    {
        public uint Size;
        public uint Style;
        public nint WndProc;
        public int ClassExtra;
        public int WindowExtra;
        public nint Instance;
        public nint Icon;
        public nint Cursor;
        public nint Background;
        public string? MenuName;
        public string ClassName;
        public nint IconSmall;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern ushort RegisterClassExW(ref WndClassEx wc);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint CreateWindowExW(uint exStyle, string className, string windowName, uint style,
        int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);

    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(nint hwnd);

    [DllImport("user32.dll")]
    private static extern nint DefWindowProcW(nint hwnd, uint msg, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern nint SetCapture(nint hwnd);

    [DllImport("user32.dll")]
    private static extern bool ReleaseCapture();

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    [DllImport("user32.dll")]
    private static extern nint LoadCursorW(nint instance, nint name);

    [DllImport("gdi32.dll")]
    private static extern nint GetStockObject(int index);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandleW(string? name);
}
