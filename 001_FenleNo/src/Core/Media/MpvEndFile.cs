/*
 * Holds an end-file reason and error code, and classifies reasons 0 and 4.
 */
using FenleNo.Core.Native;

namespace FenleNo.Core.Media;

public readonly record struct MpvEndFile(int Reason, int Error)
{
    public bool PlayedThrough => Reason == 0;
    public bool Failed => Reason == 4;
    /// <summary>
    /// When the reason is not 4, this returns an empty string without calling the native lookup.
    /// </summary>
    public string ErrorText => Failed ? FenleNo.Core.Native.MpvNative.ErrorString(Error) : "";
}
