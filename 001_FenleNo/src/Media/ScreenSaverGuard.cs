using System.Runtime.InteropServices;

namespace FenleNo.Media;

/// <summary>
/// Keeps the screen saver and display power-off away from a window while <see cref="Active"/>:
/// the window's own WM_SYSCOMMAND requests for them (SC_SCREENSAVE, SC_MONITORPOWER) are
/// answered without being carried out. It works beside <see cref="IdleSleepKeeper"/>, which only
/// asks the system to stay awake.
/// </summary>
internal sealed class ScreenSaverGuard : IDisposable
{
    private const uint WmSysCommand = 0x0112;
    private const int ScScreenSave = 0xF140;
    private const int ScMonitorPower = 0xF170;

    private static nuint _nextId = 1;

    private readonly nint _hwnd;
    private readonly nuint _id;
    private readonly SubclassProc _proc;
    private bool _installed;

    private ScreenSaverGuard(nint hwnd)
    {
        _hwnd = hwnd;
        _id = _nextId++;
        // Kept in a field so the delegate outlives the native subclass that calls it.
        _proc = WindowProc;
    }

    /// <summary>Whether the screen saver and display power-off are held off now.</summary>
    public bool Active { get; set; }

    /// <summary>Hooks the window; the guard does nothing where the window can't be subclassed.</summary>
    public static ScreenSaverGuard Install(nint hwnd)
    {
        var guard = new ScreenSaverGuard(hwnd);
        try { guard._installed = hwnd != 0 && SetWindowSubclass(hwnd, guard._proc, guard._id, 0); }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { }
        return guard;
    }

    public void Dispose()
    {
        if (!_installed) return;
        _installed = false;
        RemoveWindowSubclass(_hwnd, _proc, _id);
    }

    private nint WindowProc(nint hwnd, uint msg, nint wParam, nint lParam, nuint id, nuint data)
    {
        if (Active && msg == WmSysCommand && ((int)wParam & 0xFFF0) is ScScreenSave or ScMonitorPower)
            return 0;
        return DefSubclassProc(hwnd, msg, wParam, lParam);
    }

    private delegate nint SubclassProc(nint hwnd, uint msg, nint wParam, nint lParam, nuint id, nuint data);

    [DllImport("comctl32.dll")]
    private static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nuint data);

    [DllImport("comctl32.dll")]
    private static extern bool RemoveWindowSubclass(nint hwnd, SubclassProc proc, nuint id);

    [DllImport("comctl32.dll")]
    private static extern nint DefSubclassProc(nint hwnd, uint msg, nint wParam, nint lParam);
}
