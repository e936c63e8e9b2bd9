using System.Globalization;
using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media;

/// <summary>What <see cref="DisplayMatch.Describe"/> reports of a window's display.</summary>
/// <param name="Mode">The current mode, e.g. "3840×2160 @ 60 Hz"; "" when unknown.</param>
/// <param name="Rates">The refresh rates offered at the current size, e.g. "24 / 50 / 60 Hz"; "" when unknown.</param>
public sealed record DisplayStatus(string Name, bool HdrSupported, bool HdrEnabled, string Mode, string Rates);

/// <summary>
/// Switches a display to the refresh rate and HDR state a fullscreen video wants, for the player
/// that asked, and gives the display back when that player lets go. A mode change makes the
/// displays (and the audio endpoints on their cables) drop out for a moment: until that has
/// passed the displays count as unsettled, and <see cref="DisplaysSettled"/> is raised after.
/// </summary>
public static class DisplayMatch
{
    private const int EnumCurrentSettings = -1;
    private const uint CdsFullscreen = 0x4;
    private const uint DmDisplayFrequency = 0x400000;
    private static readonly TimeSpan SettleTime = TimeSpan.FromSeconds(3);

    private sealed class Hold
    {
        public string Device = "";
        public int MatchedRate;
        public bool RateChanged;
        public DisplayTarget? HdrTurnedOn;
    }

    private static readonly object Gate = new();
    private static readonly Dictionary<object, Hold> Holds = new(ReferenceEqualityComparer.Instance);
    private static long _unsettledUntil;

    /// <summary>Raised once the displays have settled after a change made here.</summary>
    public static event Action? DisplaysSettled;

    /// <summary>True while a mode change made here has not had time to settle.</summary>
    public static bool DisplaysUnsettled() => DateTime.UtcNow.Ticks < Interlocked.Read(ref _unsettledUntil);

    /// <summary>
    /// Puts <paramref name="device"/> at the rate that shows <paramref name="fps"/> evenly (0: leave
    /// the rate) and turns Windows HDR on when <paramref name="hdr"/> and the display can; held for
    /// <paramref name="owner"/> until <see cref="Release"/>. False when nothing could be changed.
    /// </summary>
    public static bool Match(object owner, string device, double fps, bool hdr)
    {
        if (string.IsNullOrEmpty(device)) return false;
        lock (Gate)
        {
            if (!Holds.TryGetValue(owner, out var hold) || hold.Device != device)
            {
                ReleaseLocked(owner);
                hold = new Hold { Device = device };
                Holds[owner] = hold;
            }
            bool changed = false;
            if (fps > 0 && Current(device) is { } mode)
            {
                int rate = PickRate(fps, mode.Frequency, RatesAt(device, mode.Width, mode.Height));
                if (rate != mode.Frequency && SetRate(device, rate))
                {
                    MediaLog.Write($"[display] {device}: {mode.Frequency} Hz → {rate} Hz for {fps:0.###} fps");
                    hold.RateChanged = changed = true;
                }
                hold.MatchedRate = rate;
            }
            if (hdr && hold.HdrTurnedOn is null && DisplayHdr.FindForDevice(device) is { } target)
            {
                var (supported, enabled) = DisplayHdr.Query(target);
                if (supported && !enabled && DisplayHdr.Set(target, true))
                {
                    MediaLog.Write($"[display] {device}: HDR on");
                    hold.HdrTurnedOn = target;
                    changed = true;
                }
            }
            if (changed) MarkChanged();
            return changed || hold.MatchedRate > 0 || hold.HdrTurnedOn is not null;
        }
    }

    /// <summary>Gives back what <paramref name="owner"/> changed, unless another player holds the same display.</summary>
    public static void Release(object owner)
    {
        lock (Gate) ReleaseLocked(owner);
    }

    /// <summary>The display <paramref name="owner"/> matched no longer runs at the matched rate (the desktop reset it).</summary>
    public static bool LostRate(object owner)
    {
        lock (Gate)
        {
            return Holds.TryGetValue(owner, out var hold) && hold.MatchedRate > 0
                && Current(hold.Device) is { } mode && mode.Frequency != hold.MatchedRate;
        }
    }

    /// <summary>The name, HDR state, mode and offered rates of the display that holds the window.</summary>
    public static DisplayStatus Describe(nint hwnd)
    {
        string device;
        try { device = DisplayMode.DeviceForWindow(hwnd); }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { return new("", false, false, "", ""); }
        var hdr = DisplayHdr.FindForDevice(device) is { } target ? DisplayHdr.Query(target) : (false, false);
        if (Current(device) is not { } mode) return new(device, hdr.Item1, hdr.Item2, "", "");
        var rates = RatesAt(device, mode.Width, mode.Height);
        return new(device, hdr.Item1, hdr.Item2,
            $"{mode.Width}×{mode.Height} @ {mode.Frequency} Hz",
            rates.Count == 0 ? "" : string.Join(" / ", rates) + " Hz");
    }

    /// <summary>
    /// The offered rate that shows <paramref name="fps"/> evenly: the lowest whole multiple of it,
    /// reading the odd rates 23, 29, 59, 119 as their 1000/1001 NTSC values; <paramref name="current"/>
    /// when none does.
    /// </summary>
    public static int PickRate(double fps, int current, IReadOnlyCollection<int> offered)
    {
        int best = current;
        int bestMultiple = int.MaxValue;
        foreach (var rate in offered.Append(current))
        {
            double actual = rate % 2 == 1 && (rate + 1) % 6 == 0 ? (rate + 1) * 1000.0 / 1001 : rate;
            int multiple = (int)Math.Round(actual / fps);
            if (multiple < 1 || Math.Abs(actual - multiple * fps) > 0.01 * multiple) continue;
            if (multiple < bestMultiple || (multiple == bestMultiple && rate == current))
            {
                best = rate;
                bestMultiple = multiple;
            }
        }
        return best;
    }

    private static void ReleaseLocked(object owner)
    {
        if (!Holds.Remove(owner, out var hold)) return;
        if (Holds.Values.Any(h => h.Device == hold.Device)) return;
        bool changed = false;
        if (hold.RateChanged)
        {
            // A null mode puts back the mode saved in the registry, the one before our fullscreen change.
            changed |= ChangeDisplaySettingsExW(hold.Device, 0, 0, 0, 0) == 0;
            MediaLog.Write($"[display] {hold.Device}: rate given back");
        }
        if (hold.HdrTurnedOn is { } target)
        {
            changed |= DisplayHdr.Set(target, false);
            MediaLog.Write($"[display] {hold.Device}: HDR off");
        }
        if (changed) MarkChanged();
    }

    private static void MarkChanged()
    {
        var until = DateTime.UtcNow.Add(SettleTime).Ticks;
        Interlocked.Exchange(ref _unsettledUntil, until);
        _ = Task.Delay(SettleTime).ContinueWith(_ =>
        {
            if (!DisplaysUnsettled()) DisplaysSettled?.Invoke();
        }, TaskScheduler.Default);
    }

    private static (int Width, int Height, int Frequency)? Current(string device)
    {
        var mode = NewMode();
        try
        {
            return EnumDisplaySettingsW(device, EnumCurrentSettings, ref mode)
                ? ((int)mode.PelsWidth, (int)mode.PelsHeight, (int)mode.DisplayFrequency) : null;
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { return null; }
    }

    private static List<int> RatesAt(string device, int width, int height)
    {
        var rates = new SortedSet<int>();
        var mode = NewMode();
        try
        {
            for (int i = 0; EnumDisplaySettingsW(device, i, ref mode); i++)
            {
                if (mode.PelsWidth == width && mode.PelsHeight == height && mode.DisplayFrequency > 1)
                    rates.Add((int)mode.DisplayFrequency);
                mode = NewMode();
            }
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { }
        return [.. rates];
    }

    private static bool SetRate(string device, int rate)
    {
        var mode = NewMode();
        if (!EnumDisplaySettingsW(device, EnumCurrentSettings, ref mode)) return false;
        mode.DisplayFrequency = (uint)rate;
        mode.Fields = DmDisplayFrequency;
        // CDS_FULLSCREEN: a change for this session that is not saved to the registry.
        return ChangeDisplaySettingsExW(device, ref mode, 0, CdsFullscreen, 0) == 0;
    }

    private static DevMode NewMode() => new() { Size = (ushort)Marshal.SizeOf<DevMode>() };

    // DEVMODEW, display variant (220 bytes).
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        public ushort SpecVersion, DriverVersion, Size, DriverExtra;
        public uint Fields;
        public int PositionX, PositionY;
        public uint DisplayOrientation, DisplayFixedOutput;
        public short Color, Duplex, YResolution, TTOption, Collate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FormName;
        public ushort LogPixels;
        public uint BitsPerPel, PelsWidth, PelsHeight, DisplayFlags, DisplayFrequency;
        public uint IcmMethod, IcmIntent, MediaType, DitherType, Reserved1, Reserved2, PanningWidth, PanningHeight;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplaySettingsW(string device, int modeNumber, ref DevMode mode);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ChangeDisplaySettingsExW(string device, ref DevMode mode, nint hwnd, uint flags, nint param);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ChangeDisplaySettingsExW(string device, nint mode, nint hwnd, uint flags, nint param);
}
