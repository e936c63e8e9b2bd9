/*
 * Audio output device categories by connection type, with an Unknown fallback.
 */
namespace FenleNo.Core.Media.Audio;

public enum AudioDeviceKind
{
    Usb,
    BuiltIn,
    Bluetooth,
    Hdmi,
    SpdIf,
    Network,
    Unknown,
}
