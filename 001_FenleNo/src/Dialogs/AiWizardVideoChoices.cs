using FenleNo.Core.Media.Live;

namespace FenleNo.Dialogs;

/// <summary>
/// Flattened parameter set for the AI wizard: the chosen video settings (spoken language, target
/// language, audio take-over, subtitle track).
/// </summary>
public sealed record AiWizardVideoChoices(string Spoken, string Target, LiveSourceMode SourceMode, long SubtitleTrackId);
