namespace FenleNo.Dialogs;

/// <summary>Where the AI wizard was opened from, and so what it edits.</summary>
public enum AiWizardMode
{
    /// <summary>
    /// Player and PlayerEdit both start from the player; the Edit modes change an existing setup
    /// rather than creating one.
    /// </summary>
    Player,
    Batch,
    QueueEdit,
    PlayerEdit,
}
