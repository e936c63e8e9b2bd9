/*
 * Maps a GDI display name to its display-configuration target and reads or switches that target's
 * advanced-color (HDR) state through user32. FindForDevice lists the active paths, asks each
 * path's source for its GDI name and, on a match, returns that path's target adapter and id. Query
 * and Set then address the target with a device-info header built from the matched values. When a
 * user32 entry point is missing or a call returns nonzero, these three methods return null or
 * false. The structs mirror the native layouts, so their field order and sizes must stay as they
 * are.
 */
using System.Runtime.InteropServices;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media;

/// <summary>A display's output as the Windows display configuration names it: adapter and target.</summary>
public readonly record struct DisplayTarget(uint AdapterLow, int AdapterHigh, uint TargetId);

/// <summary>
/// Windows HDR ("advanced color") of a display, read and switched through the display
/// configuration API.
/// </summary>
public static class DisplayHdr
{
    private const uint QdcOnlyActivePaths = 2;
    /// <summary>
    /// These are DISPLAYCONFIG_DEVICE_INFO_TYPE request kinds, placed in Header.Type.
    /// </summary>
    private const int GetSourceName = 1;
    private const int GetAdvancedColorInfo = 9;
    private const int SetAdvancedColorState = 10;

    /// <summary>The output of the display that holds most of the window; null when unknown.</summary>
    public static DisplayTarget? FindForWindow(nint hwnd) => FindForDevice(DisplayMode.DeviceForWindow(hwnd));

    /// <summary>The output that shows the desktop display <paramref name="device"/> ("\\.\DISPLAY1").</summary>
    public static DisplayTarget? FindForDevice(string device)
    {
        if (string.IsNullOrEmpty(device)) return null;
        try
        {
            // The sizes come first, then QueryDisplayConfig fills the arrays and rewrites both
            // counts to the number actually written, which the loop uses. If the topology changes
            // between the two calls, the query returns nonzero and this method returns null.
            if (GetDisplayConfigBufferSizes(QdcOnlyActivePaths, out var pathCount, out var modeCount) != 0) return null;
            var paths = new PathInfo[pathCount];
            var modes = new ModeInfo[modeCount];
            if (QueryDisplayConfig(QdcOnlyActivePaths, ref pathCount, paths, ref modeCount, modes, 0) != 0) return null;
            for (int i = 0; i < pathCount; i++)
            {
                // The request names the path's source half. Size must be the marshalled size of
                // the whole request.
                var name = new SourceDeviceName
                {
                    Header = new Header
                    {
                        Type = GetSourceName, Size = (uint)Marshal.SizeOf<SourceDeviceName>(),
                        AdapterLow = paths[i].SourceAdapterLow, AdapterHigh = paths[i].SourceAdapterHigh, Id = paths[i].SourceId,
                    },
                };
                // The comparison ignores case, and the first matching path wins when several paths
                // share a source.
                if (DisplayConfigGetDeviceInfo(ref name) == 0
                    && string.Equals(name.ViewGdiDeviceName, device, StringComparison.OrdinalIgnoreCase))
                {
                    // The target half is returned, because advanced-color requests address a
                    // target rather than a source.
                    return new DisplayTarget(paths[i].TargetAdapterLow, paths[i].TargetAdapterHigh, paths[i].TargetId);
                }
            }
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { }
        return null;
    }

    /// <summary>Whether the display can show HDR, and whether Windows has it on.</summary>
    public static (bool Supported, bool Enabled) Query(DisplayTarget target)
    {
        var info = new AdvancedColorInfo { Header = HeaderFor<AdvancedColorInfo>(GetAdvancedColorInfo, target) };
        try
        {
            if (DisplayConfigGetDeviceInfo(ref info) != 0) return (false, false);
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { return (false, false); }
        // Bit 0 means supported and bit 1 means enabled. For example, Value 3 gives (true, true)
        // and Value 1 gives (true, false).
        return ((info.Value & 1) != 0, (info.Value & 2) != 0);
    }

    /// <summary>Turns Windows HDR on or off for the display; false when refused.</summary>
    public static bool Set(DisplayTarget target, bool enabled)
    {
        // Value 1 turns HDR on and 0 turns it off.
        var state = new AdvancedColorState { Header = HeaderFor<AdvancedColorState>(SetAdvancedColorState, target), Value = enabled ? 1u : 0u };
        try { return DisplayConfigSetDeviceInfo(ref state) == 0; }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { return false; }
    }

    /// <summary>
    /// Size is taken from the whole request type T, so one helper serves both Query and Set.
    /// </summary>
    private static Header HeaderFor<T>(int type, DisplayTarget target) => new()
    {
        Type = type, Size = (uint)Marshal.SizeOf<T>(),
        AdapterLow = target.AdapterLow, AdapterHigh = target.AdapterHigh, Id = target.TargetId,
    };

    // DISPLAYCONFIG_PATH_INFO (72 bytes): the source and target halves with their adapters.
    [StructLayout(LayoutKind.Sequential)]
    private struct PathInfo
    {
        public uint SourceAdapterLow; public int SourceAdapterHigh; public uint SourceId; public uint SourceModeIndex; public uint SourceFlags;
        public uint TargetAdapterLow; public int TargetAdapterHigh; public uint TargetId; public uint TargetModeIndex;
        public int OutputTechnology; public int Rotation; public int Scaling;
        public uint RefreshNumerator; public uint RefreshDenominator;
        public int ScanLineOrdering; public int TargetAvailable; public uint TargetFlags;
        public uint Flags;
    }

    // DISPLAYCONFIG_MODE_INFO (64 bytes); only its size matters here.
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    private struct ModeInfo
    {
        /// <summary>
        /// This field only gives the struct a body. Size = 64 makes each array element take the
        /// full native record.
        /// </summary>
        public int InfoType;
    }

    // DISPLAYCONFIG_DEVICE_INFO_HEADER
    [StructLayout(LayoutKind.Sequential)]
    private struct Header
    {
        /// <summary>
        /// AdapterLow and AdapterHigh together form the adapter LUID.
        /// </summary>
        public int Type; public uint Size; public uint AdapterLow; public int AdapterHigh; public uint Id;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SourceDeviceName
    {
        public Header Header;
        /// <summary>
        /// This is an inline buffer of 32 UTF-16 characters, matching the native CCHDEVICENAME
        /// array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string ViewGdiDeviceName;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct AdvancedColorInfo
    {
        /// <summary>
        /// Only Value is read in this class.
        /// </summary>
        public Header Header; public uint Value; public int ColorEncoding; public uint BitsPerColorChannel;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct AdvancedColorState
    {
        public Header Header; public uint Value;
    }

    [DllImport("user32.dll")]
    private static extern int GetDisplayConfigBufferSizes(uint flags, out uint pathCount, out uint modeCount);

    [DllImport("user32.dll")]
    private static extern int QueryDisplayConfig(uint flags, ref uint pathCount, [Out] PathInfo[] paths,
        ref uint modeCount, [Out] ModeInfo[] modes, nint topologyId);

    /// <summary>
    /// Each overload passes a different request struct by reference, so the native side sees the
    /// layout that matches Header.Type.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int DisplayConfigGetDeviceInfo(ref SourceDeviceName request);

    [DllImport("user32.dll")]
    private static extern int DisplayConfigGetDeviceInfo(ref AdvancedColorInfo request);

    [DllImport("user32.dll")]
    private static extern int DisplayConfigSetDeviceInfo(ref AdvancedColorState request);
}
