namespace FenleNo.Core.Models;

/// <summary>Whether a file lies in an encrypted folder, and whether that folder is unlocked.</summary>
public enum FileEncryptionType
{
    PlainText = 0,
    Encrypted = 1,
    Unlocked = 2,
    /// <summary>The name the XAML type info knows for a file outside any encrypted folder.</summary>
    None = PlainText,
}
