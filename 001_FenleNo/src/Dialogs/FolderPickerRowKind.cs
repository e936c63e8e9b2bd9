namespace FenleNo.Dialogs;

/// <summary>The kind of a <see cref="FolderPickerRow"/>: the "up" row, a folder, the Create Folder row or a file.</summary>
public enum FolderPickerRowKind
{
    Folder,
    Parent,
    Create,
    File,
}
