using FenleNo.Core.Models;

namespace FenleNo.Pages;

public sealed partial class FilesPage
{
    /// <summary>
    /// The folder an unlock prompt is shown for (SkipMarkingCancelled reads it).
    /// </summary>
    private struct UnlockPromptScope
    {
        public FileItem folder;

        public UnlockPromptScope(FileItem folder) => this.folder = folder;
    }
}
