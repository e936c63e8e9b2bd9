using FenleNo.Core.Models;

namespace FenleNo.ViewModels;

/// <summary>The unlock prompt's part: which folders ask for their password, and the listing after an unlock.</summary>
public partial class FilesViewModel
{
    private readonly HashSet<string> _skippedUnlocks = new(StringComparer.Ordinal);

    /// <summary>The unlock dialog's "unlock permanently" choice, offered again at the next prompt.</summary>
    public bool PermanentUnlockPreference { get; set; }

    /// <summary>A locked encrypted folder asks for its password, unless the user declined it before.</summary>
    public bool ShouldPromptUnlock(FileItem folder) =>
        folder.IsDirectory && folder.IsLocked && !_skippedUnlocks.Contains(folder.Path);

    /// <summary>Remembers a declined prompt so the same folder is not prompted for again.</summary>
    public void SkipUnlock(string path) => _skippedUnlocks.Add(path);

    /// <summary>Relists the folder an unlock changed when it is the one shown ("" is the root).</summary>
    public async Task AfterUnlockAsync(string path)
    {
        if ((path.Length == 0 ? RootPath : path) == CurrentPath)
            await LoadCurrentFolderAsync();
    }
}
