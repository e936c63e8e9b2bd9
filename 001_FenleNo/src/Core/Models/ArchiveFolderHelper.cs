using System;
using System.Linq;
using FenleNo.Core.Services;

namespace FenleNo.Core.Models;

/// <summary>
/// Client-side helpers for ArchiveFolderAPI items. These helpers classify
/// paths / names of archive files and of archives opened as folders.
/// </summary>
public static class ArchiveFolderHelper
{
    /// <summary>Canonical CloudApiName of the ArchiveFolderAPI plugin.</summary>
    public const string ApiName = "ArchiveFolderAPI";

    /// <summary>Last path segment of a (trailing-slash-tolerant) cloud path.</summary>
    public static string FolderName(string path)
    {
        // Trailing slashes are dropped first so that "/a/b/" gives "b" and not an empty name.
        var trimmed = path.TrimEnd('/');
        // When there is no '/', LastIndexOf returns -1, so i becomes 0 and the whole trimmed
        // string is returned. An empty or all-slash path gives an empty string.
        var i = trimmed.LastIndexOf('/') + 1;
        return trimmed[i..];
    }

    /// <summary>
    /// True for a non-virtual directory of the ArchiveFolderAPI that is a
    /// direct child of its mount root, recognised by path depth and
    /// CloudApiName alone.
    /// </summary>
    public static bool IsArchiveFoldersContainer(FileItem file)
    {
        // Only real directories of this API qualify. Archives already opened as folders are
        // excluded.
        if (!file.IsDirectory || file.IsArchiveFolder || file.CloudApiName != ApiName)
            return false;
        // After trimming slashes, a single segment means a direct child of the mount root. For
        // example, "/x/" gives "x", which is true, while "/x/y" and "/" give false.
        var rel = file.Path.Trim('/');
        return rel.Length > 0 && !rel.Contains('/');
    }

    /// <summary>
    /// True when a file's name ends with one of the known archive extensions.
    /// </summary>
    public static bool LooksLikeArchive(string name) =>
        Extensions.Any(e => name.EndsWith(e, StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether "Open as a folder" makes sense for this file at all.</summary>
    public static bool CanOpenAsFolder(FileItem file) =>
        !file.IsDirectory && LooksLikeArchive(file.Name) && !file.IsInArchiveFolder;
    
    /// <summary>Localized label for an ArchiveState value.</summary>
    public static string StateText(int state) => state switch
        {
            0 => Loc.T("Archive_State_Loading"),
            1 => Loc.T("Archive_State_Ready"),
            2 => Loc.T("Archive_State_Indexing"),
            3 => Loc.T("Archive_State_NotReady"),
            4 => Loc.T("Archive_State_Missing"),
            5 => Loc.T("Archive_State_NeedsPassword"),
            6 => Loc.T("Archive_State_Unsupported"),
            7 => Loc.T("Archive_State_NoPlan"),
            9 => Loc.T("Archive_State_Unloaded"),
            _ => Loc.T("Archive_State_Error"),
        };

    /// <summary>
    /// Matched by suffix and ignoring case, so "A.ZIP" counts as an archive. For multi-volume sets,
    /// only the first volume's extension is listed.
    /// </summary>
    private static readonly string[] Extensions =
    [
        // Optical
        ".iso", ".img", ".udf",
        // Containers a user may reasonably open as a folder
        ".zip", ".cbz", ".epub", ".jar", ".apk",
        ".7z",
        ".rar", ".cbr",
        ".tar", ".tgz", ".gz",
        // Multiple Volume
        ".001", ".z01",
        ".cb7",
    ];
}
