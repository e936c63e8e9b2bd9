namespace FenleNo.Dialogs;

/// <summary>What the folder picker lists: cloud folders through the backend, or folders on this PC.</summary>
public enum FolderPickerMode
{
    Cloud,
    Local,
}
