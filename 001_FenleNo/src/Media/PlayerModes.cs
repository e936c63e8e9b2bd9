namespace FenleNo.Media;

/// <summary>How the picture fills the window. Fit is the default a reset returns to.</summary>
public enum VideoDisplayMode
{
    /// <summary>The whole picture, letterboxed as needed.</summary>
    Fit,

    /// <summary>Cropped to fill the window, keeping the aspect (mpv panscan).</summary>
    Fill,

    /// <summary>Stretched to the window, aspect ignored.</summary>
    Stretch,
}

/// <summary>Which Dolby Vision layers are rendered; Unknown until a title has chosen.</summary>
public enum DolbyVisionRendering
{
    Unknown,

    /// <summary>Base, enhancement layer and metadata.</summary>
    Full,

    /// <summary>Dolby Vision without the profile 7 enhancement layer.</summary>
    WithoutEnhancementLayer,

    /// <summary>The HDR10 base layer alone.</summary>
    BaseLayer,
}

/// <summary>The color treatment of an audio badge.</summary>
public enum AudioBadgeStyle
{
    Codec,
    Lossless,
    HiRes,
    Dsd,
    Channels,
    Output,
}
