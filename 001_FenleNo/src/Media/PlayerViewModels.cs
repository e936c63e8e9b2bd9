using Microsoft.UI.Xaml.Media;

namespace FenleNo.Media;

/// <summary>Label and color style of an audio badge.</summary>
public sealed record AudioBadge(string Text, AudioBadgeStyle Style);

/// <summary>One detected SACD audio area (stereo or multichannel), as shown
/// in the audio picker.</summary>
public sealed record SacdAreaOption(bool IsMultichannel, string Description, int Channels);
