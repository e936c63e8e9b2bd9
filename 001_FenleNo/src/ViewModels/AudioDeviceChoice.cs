using FenleNo.Core.Services;

namespace FenleNo.ViewModels;

/// <summary>
/// One entry of the output-device list: a device (its id, name and a capability line) or, with a
/// null id, the system default device.
/// </summary>
public sealed record AudioDeviceChoice(string? Id, string Name, string Capabilities, bool IsDefault)
{
    /// <summary>Follows whatever device Windows uses.</summary>
    public static AudioDeviceChoice SystemDefault => new(null, Loc.T("Audio_SystemDefault"), "", false);

    public override string ToString() => Name;
}
