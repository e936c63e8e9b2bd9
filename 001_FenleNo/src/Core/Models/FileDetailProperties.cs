/*
 * Plain data holders with no logic: folder statistics for a path, offline quota counts, one page
 * of offline file listings, the details needed to fetch a download, and account details of a
 * connected cloud API.
 */
using System.Collections.Generic;

namespace FenleNo.Core.Models;

public class FileDetailProperties
{
    public string OriginalPath { get; set; } = "";
    public long TotalFileCount { get; set; }
    public long TotalFolderCount { get; set; }
    public long TotalSize { get; set; }
    public bool IsFaved { get; set; }
    public bool IsShared { get; set; }
}

public class OfflineQuota
{
    public long Total { get; set; }
    public long Used { get; set; }
    public long Remaining { get; set; }
}

public class OfflineFilePage
{
    public uint PageNo { get; set; }
    public uint PageRowCount { get; set; }
    public uint PageCount { get; set; }
    public uint TotalCount { get; set; }
    /// <summary>
    /// Starts as an empty list, so a page with no files can be iterated without a null check.
    /// </summary>
    public List<OfflineFile> Files { get; set; } = [];
}

public class DownloadUrlInfo
{
    public string UrlPathTemplate { get; set; } = "";
    public long? ExpiresInSeconds { get; set; }
    public string DirectUrl { get; set; } = "";
    public string UserAgent { get; set; } = "";
    /// <summary>
    /// Empty by default; extra request headers go here, beside UserAgent.
    /// </summary>
    public Dictionary<string, string> AdditionalHeaders { get; set; } = [];
}

public sealed class CloudApiInfo
{
    public string Name { get; set; } = "";
    public string UserName { get; set; } = "";
    public string NickName { get; set; } = "";
    public bool IsLocked { get; set; }
    public bool ReadOnly { get; set; }
}
