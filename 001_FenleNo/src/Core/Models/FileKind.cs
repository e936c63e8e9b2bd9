namespace FenleNo.Core.Models;

/// <summary>What a file is, as the viewers and icons tell it apart.</summary>
public enum FileKind
{
    Folder,
    Image,
    Video,
    Audio,
    Pdf,
    Text,
    Book,
    Document,
    Archive,
    Other,
}
