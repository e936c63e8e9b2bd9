using System.Collections.ObjectModel;
using FenleNo.Core.Models;

namespace FenleNo.Core.Services;

/// <summary>One opened file as the Dashboard's recent list shows it.</summary>
public sealed class RecentFileEntry(FileItem display)
{
    public FileItem Display { get; } = display;
    public string Name => Display.Name;

    /// <summary>The folder holding the file, "/" at the root.</summary>
    public string ParentPath
    {
        get
        {
            var path = Display.Path.TrimEnd('/');
            var cut = path.LastIndexOf('/');
            return cut <= 0 ? "/" : path[..cut];
        }
    }
}

/// <summary>
/// Files opened in this session, newest first. Nothing is recorded while the recent-files
/// preference is off, and turning it off clears the list.
/// </summary>
public sealed class RecentFilesStore
{
    private const int MaxEntries = 20;

    public ObservableCollection<RecentFileEntry> Entries { get; } = [];

    public RecentFilesStore()
    {
        RecentFilesPreferences.Changed += enabled => { if (!enabled) Entries.Clear(); };
    }

    public void Record(FileItem file)
    {
        if (!RecentFilesPreferences.Enabled || file.IsDirectory) return;
        for (var i = Entries.Count - 1; i >= 0; i--)
            if (Entries[i].Display.Path == file.Path) Entries.RemoveAt(i);
        Entries.Insert(0, new RecentFileEntry(file));
        while (Entries.Count > MaxEntries) Entries.RemoveAt(Entries.Count - 1);
    }
}
