using FenleNo.Core.Models;
using FenleNoSrv.Protos;

namespace FenleNo.Dialogs
{
    // One row in the cloud folder/file pickers -- the parent ("up") row, a folder row, the Create Folder row,
    // or a file row. Kind is the discriminator.
    public sealed class FolderPickerRow
    {
        /// <summary>
        /// Kind decides which of the Is*Row flags below is true; exactly one of them holds.
        /// </summary>
        public FolderPickerRowKind Kind { get; init; }

        public bool IsParentRow => Kind == FolderPickerRowKind.Parent;

        public bool IsFolderRow => Kind == FolderPickerRowKind.Folder;

        public bool IsCreateRow => Kind == FolderPickerRowKind.Create;

        public bool IsFileRow => Kind == FolderPickerRowKind.File;

        public bool IsCloudRoot { get; init; }

        public bool IsReadOnly { get; init; }

        public bool IsLocked { get; init; }

        public bool IsUnlocked { get; init; }

        /// <summary>
        /// Empty is the default, so rows created without an account name report false.
        /// </summary>
        public bool HasAccountName => AccountName.Length > 0;

        public string Label { get; init; } = "";

        public string Path { get; init; } = "";

        public string AccountName { get; init; } = "";

        public string ProviderKey { get; init; } = "fenleno";

        /// <summary>
        /// Rows are selectable unless they are created with this set to false.
        /// </summary>
        public bool IsSelectable { get; init; } = true;

        public string AutomationName { get; init; } = "";
    }
}
