namespace FenleNo.Core.Media.Live;

/// <summary>
/// Where translated live captions come from.
/// </summary>
public enum LiveTranslateChoiceKind
{
    /// <summary>
    /// OnDevice is the default value of this enum, so an unset choice means on-device translation.
    /// </summary>
    OnDevice,
    Chat,
    MTran,
}
