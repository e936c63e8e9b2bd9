/*
 * Reports whether Windows says a screen reader is running, by asking SystemParametersInfo for the
 * screen-reader flag and answering false when user32 cannot be loaded.
 */
using System.Runtime.InteropServices;

namespace FenleNo.Documents;

/// <summary>Whether a screen reader is running (Windows' SPI_GETSCREENREADER flag).</summary>
internal static partial class ScreenReader
{
    private const uint SPI_GETSCREENREADER = 0x0046;

    public static bool IsOn
    {
        get
        {
            try
            {
                int on = 0;
                // The flag counts only when the call succeeds and writes a nonzero value; a failed
                // call gives false.
                return SystemParametersInfo(SPI_GETSCREENREADER, 0, ref on, 0) && on != 0;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
    }

    [LibraryImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SystemParametersInfo(uint action, uint param, ref int value, uint winIni);
}
