/*
 * Wraps the backend's file RPCs: path lookups, metadata, rename and delete, download URLs, disk
 * cache, encrypted folders, offline downloads and file creation. There are two error styles. Read
 * methods catch every exception and return null, "" or an empty collection, so a failed call looks
 * like "nothing found". Change methods catch only RpcException and return (false, status detail);
 * other exceptions still reach the caller. RevealPathAsync combines FindFileByPathAsync,
 * ForceExpireDirCacheAsync and a forced GetSubFiles listing to make a path visible.
 * GetDownloadUrlPathAsync and UnlockEncryptedFileAsync are thin views over their richer
 * counterparts.
 */
using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Core.Services;

public partial class GrpcClientService
{
    /// <summary>
    /// Sends an empty ParentPath with the full path. Any exception, cancellation included, returns
    /// null, so null means either "not found" or "call failed".
    /// </summary>
    public async Task<FileItem?> FindFileByPathAsync(string path, CancellationToken ct = default)
    {
        try
        {
            var f = await Client.FindFileByPathAsync(
                new FindFileByPathRequest { ParentPath = "", Path = path }, AuthOptions(30, ct));
            return MapFile(f);
        }
        catch { return null; }
    }

    /// <summary>
    /// Tries to make a path visible by refreshing its deepest ancestor that can be found. For
    /// "/a/b/c" that is not found, it probes "/a", then "/a/b". If only "/a" exists, it expires and
    /// relists "/a" and then looks up "/a/b/c" again.
    /// </summary>
    public async Task<bool> RevealPathAsync(string path, CancellationToken ct = default)
    {
        if (await FindFileByPathAsync(path, ct) != null) return true;

        // Empty entries are dropped, so leading, trailing or doubled slashes add no segments. A
        // single-segment path such as "/a" returns false, because it has no ancestor below the
        // root to refresh.
        var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2) return false;

        string deepestVisible = "";
        // Depth stops one short of parts.Length, so the full path is not probed again. The loop
        // stops at the first missing prefix.
        for (int depth = 1; depth < parts.Length; depth++)
        {
            // The prefix is rebuilt with a leading slash whatever the input looked like, so
            // "a/b/c" still probes "/a".
            var prefix = "/" + string.Join('/', parts[..depth]);
            if (await FindFileByPathAsync(prefix, ct) == null) break;
            deepestVisible = prefix;
        }

        // Not even the first segment was found, so there is no folder to refresh.
        if (deepestVisible.Length == 0) return false;

        // If ct requested the cancellation, the cancellation is rethrown. Any other failure in the
        // expire-and-list step returns false.
        try
        {
            // ForceExpireDirCacheAsync swallows its own errors, so the forced listing runs even if
            // the expiry failed.
            await ForceExpireDirCacheAsync(deepestVisible, ct);
            using var stream = Client.GetSubFiles(
                new ListSubFileRequest { Path = deepestVisible, ForceRefresh = true },
                AuthOptions(120, ct));
            // The listed items are discarded. The stream is read to its end only so the
            // forced-refresh listing finishes before the final lookup.
            await foreach (var _ in stream.ResponseStream.ReadAllAsync(ct)) { }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch { return false; }

        // Only the deepest visible folder is relisted. The result is true only if the target can
        // now be found.
        return await FindFileByPathAsync(path, ct) != null;
    }

    public async Task<Models.FileDetailProperties?> GetFileDetailPropertiesAsync(
        string path, CancellationToken ct = default)
    {
        try
        {
            // Any failure returns null rather than partial totals.
            var p = await Client.GetFileDetailPropertiesAsync(
                new FileRequest { Path = path }, AuthOptions(120, ct));
            return new Models.FileDetailProperties
            {
                TotalFileCount = p.TotalFileCount,
                TotalFolderCount = p.TotalFolderCount,
                TotalSize = p.TotalSize,
                IsFaved = p.IsFaved,
                IsShared = p.IsShared,
                OriginalPath = p.OriginalPath
            };
        }
        catch { return null; }
    }

    public async Task<Dictionary<string, string>> GetMetaDataAsync(
        string path, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.GetMetaDataAsync(new FileRequest { Path = path }, AuthOptions(30, ct));
            // The response map is copied into a new dictionary. A failure returns an empty
            // dictionary, which looks the same as having no metadata.
            return new Dictionary<string, string>(r.Metadata);
        }
        catch { return new(); }
    }

    public async Task<string> GetOriginalPathAsync(string path, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.GetOriginalPathAsync(new FileRequest { Path = path }, AuthOptions(30, ct));
            // Returns "" on any failure.
            return r.Result;
        }
        catch { return ""; }
    }

    public async Task<(bool Success, string Error)> RenameFilesAsync(
        IEnumerable<(string Path, string NewName)> renames, CancellationToken ct = default)
    {
        try
        {
            var req = new RenameFilesRequest();
            // Every rename goes into one batch request with a single result. An empty sequence
            // sends an empty batch.
            foreach (var (pth, newName) in renames)
                req.RenameFiles.Add(new RenameFileRequest { TheFilePath = pth, NewName = newName });
            var r = await Client.RenameFilesAsync(req, AuthOptions(120, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<(bool Success, string Error)> DeleteFilesAsync(
        IEnumerable<string> paths, CancellationToken ct = default)
    {
        try
        {
            var req = new MultiFileRequest();
            // All paths go into the request's repeated Path field, so the batch succeeds or fails
            // as one call.
            req.Path.AddRange(paths);
            var r = await Client.DeleteFilesAsync(req, AuthOptions(120, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<(bool Success, string Error)> DeleteFilesPermanentlyAsync(
        IEnumerable<string> paths, CancellationToken ct = default)
    {
        try
        {
            var req = new MultiFileRequest();
            req.Path.AddRange(paths);
            // Builds the same request as DeleteFilesAsync but calls the permanent-delete RPC.
            var r = await Client.DeleteFilesPermanentlyAsync(req, AuthOptions(120, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task ForceExpireDirCacheAsync(string path, CancellationToken ct = default)
    {
        // Best effort: every exception is swallowed, cancellation included, so callers cannot tell
        // whether the expiry happened.
        try { await Client.ForceExpireDirCacheAsync(new FileRequest { Path = path }, AuthOptions(30, ct)); }
        catch { }
    }

    /// <summary>
    /// Returns "" when the info lookup yields null.
    /// </summary>
    public async Task<string> GetDownloadUrlPathAsync(
        string path, CancellationToken ct = default, bool preview = false, bool lazyRead = false, bool getDirectUrl = false)
        => (await GetDownloadUrlInfoAsync(path, ct, preview, lazyRead, getDirectUrl))?.UrlPathTemplate ?? "";

    public async Task<DownloadUrlInfo?> GetDownloadUrlInfoAsync(
        string path, CancellationToken ct = default, bool preview = false, bool lazyRead = false, bool getDirectUrl = false)
    {
        // maxRetries 2 allows up to three attempts, with a fixed 500 ms wait between them. For
        // example: fail, wait 500 ms, fail, wait 500 ms, then a third failure returns null. A
        // cancellation during a wait also returns null instead of throwing.
        const int maxRetries = 2;
        const int retryBaseMs = 500;

        for (int attempt = 0; attempt <= maxRetries; attempt++)
        {
            try
            {
                // Only an RpcException on the first two attempts leads to a retry. Any other
                // exception, or an RpcException on the last attempt, returns null at once.
                var r = await Client.GetDownloadUrlPathAsync(new GetDownloadUrlPathRequest
                {
                    Path = path,
                    Preview = preview,
                    LazyRead = lazyRead,
                    GetDirectUrl = getDirectUrl
                }, AuthOptions(30, ct));

                // Optional reply fields become "" or null when the server leaves them unset. A
                // null ExpiresInSeconds means no expiry was sent.
                return new DownloadUrlInfo
                {
                    UrlPathTemplate = r.DownloadUrlPath,
                    DirectUrl = r.HasDirectUrl ? r.DirectUrl : "",
                    UserAgent = r.HasUserAgent ? r.UserAgent : "",
                    AdditionalHeaders = new Dictionary<string, string>(r.AdditionalHeaders),
                    ExpiresInSeconds = r.HasExpiresIn ? (long?)r.ExpiresIn : null
                };
            }
            catch (Grpc.Core.RpcException) when (attempt < maxRetries)
            {
                // Transient backend hiccup — back off and retry.
                try { await Task.Delay(retryBaseMs, ct); }
                catch { return null; }
            }
            catch { return null; }
        }

        return null;
    }

    public async Task<(bool Success, string Error)> RemoveFolderDiskCacheAsync(
        string path, CancellationToken ct = default)
    {
        try
        {
            await Client.RemoveFolderDiskCacheAsync(new FileRequest { Path = path }, AuthOptions(30, ct));
            // Success is reported whenever no RpcException occurs. The reply is not inspected.
            return (true, "");
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<List<string>> ListDiskCacheFoldersAsync(CancellationToken ct = default)
    {
        try
        {
            var r = await Client.ListDiskCacheFoldersAsync(new Empty(), AuthOptions(30, ct));
            // Only folders flagged Enabled are returned, reduced to their paths.
            return r.Folders.Where(f => f.Enabled).Select(f => f.Path).ToList();
        }
        catch { return new(); }
    }

    // --- encrypted folders ---

    public async Task<(bool Success, string Error)> CreateEncryptedFolderAsync(
        string parentPath, string name, string password, string hint, bool permanentUnlock,
        CancellationToken ct = default)
    {
        try
        {
            // permanentUnlock is sent as SavePassword.
            var r = await Client.CreateEncryptedFolderAsync(new CreateEncryptedFolderRequest
            {
                ParentPath = parentPath, FolderName = name,
                Password = password, SavePassword = permanentUnlock
            }, AuthOptions(60, ct));
            // The outcome is read from the nested Result message, unlike the flat replies of the
            // other calls.
            return (r.Result.Success, r.Result.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<(bool Success, string Error, string ActualPath)> UnlockEncryptedFileWithPathAsync(
        string path, string password, bool permanent, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.UnlockEncryptedFileAsync(new UnlockEncryptedFileRequest
            {
                Path = path, Password = password, PermanentUnlock = permanent
            }, AuthOptions(60, ct));
            // Only the first of the result file paths is kept, or "" if there are none.
            return (r.Success, r.ErrorMessage, r.ResultFilePaths.FirstOrDefault() ?? "");
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail, ""); }
    }

    public async Task<(bool Success, string Error)> UnlockEncryptedFileAsync(
        string path, string password, bool permanent, CancellationToken ct = default)
    {
        // Keeps the success and error but drops the resulting path.
        var (ok, err, _) = await UnlockEncryptedFileWithPathAsync(path, password, permanent, ct);
        return (ok, err);
    }

    public async Task<(bool Success, string Error)> LockEncryptedFileAsync(
        string path, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.LockEncryptedFileAsync(
                new FileRequest { Path = path }, AuthOptions(60, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    // --- offline downloads ---

    public async Task<List<Models.OfflineFile>> ListOfflineFilesByPathAsync(
        string path, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.ListOfflineFilesByPathAsync(new FileRequest { Path = path }, AuthOptions(60, ct));
            // A failure returns an empty list, which looks the same as having no offline files.
            return Enumerable.Select(r.OfflineFiles, MapOfflineFile).ToList();
        }
        catch { return new(); }
    }

    /// <summary>
    /// Returns only the files of one page; page 0 is requested by default. This overload takes ct
    /// before cloudPath and page.
    /// </summary>
    public async Task<List<Models.OfflineFile>> ListAllOfflineFilesAsync(
        CancellationToken ct = default, string cloudPath = "", uint page = 0)
        => (await ListAllOfflineFilesPageAsync(cloudPath, page, ct)).Files;

    public async Task<OfflineFilePage> ListAllOfflineFilesPageAsync(
        string cloudPath, uint page = 0, CancellationToken ct = default)
    {
        try
        {
            // Empty CloudName and QuameDorcountId are sent with every call in this group. Path is
            // set only when non-empty, so "" leaves it unset.
            var req = new OfflineFileListAllRequest { CloudName = "", QuameDorcountId = "", Page = page };
            if (!string.IsNullOrEmpty(cloudPath)) req.Path = cloudPath;

            // The paging counters are copied as the server sends them, next to the mapped files.
            var r = await Client.ListAllOfflineFilesAsync(req, AuthOptions(60, ct));
            return new OfflineFilePage
            {
                PageNo = r.PageNo,
                PageRowCount = r.PageRowCount,
                PageCount = r.PageCount,
                TotalCount = r.TotalCount,
                Files = r.OfflineFiles.Select(MapOfflineFile).ToList()
            };
        }
        catch { return new OfflineFilePage(); }
    }

    public async Task<(bool Success, string Error)> RemoveOfflineFilesAsync(
        string cloudPath, IEnumerable<string> infoHashes, bool deleteFiles,
        CancellationToken ct = default)
    {
        try
        {
            var req = new RemoveOfflineFilesRequest
            {
                CloudName = "",
                QuameDorcountId = "",
                DeleteFiles = deleteFiles
            };
            if (!string.IsNullOrEmpty(cloudPath)) req.Path = cloudPath;
            // All hashes go into one request, and deleteFiles applies to every one of them.
            req.InfoHashes.AddRange(infoHashes);

            var r = await Client.RemoveOfflineFilesAsync(req, AuthOptions(60, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<(bool Success, string Error)> ClearOfflineFilesAsync(
        string cloudPath,
        CancellationToken ct = default,
        ClearOfflineFileRequest.Types.Filter filter = default,
        bool deleteFiles = false)
    {
        try
        {
            // With no filter argument, the enum's default value is sent.
            var req = new ClearOfflineFileRequest
            {
                CloudName = "",
                QuameDorcountId = "",
                Filter = filter,
                DeleteFiles = deleteFiles
            };
            if (!string.IsNullOrEmpty(cloudPath)) req.Path = cloudPath;

            // The reply is ignored. Success means only that no RpcException was thrown.
            await Client.ClearOfflineFilesAsync(req, AuthOptions(60, ct));
            return (true, "");
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<(bool Success, string Error)> RestartOfflineTaskAsync(
        string cloudPath, string infoHash,
        CancellationToken ct = default, string url = "", string parentId = "")
    {
        try
        {
            // url and parentId default to "" and are sent as they are.
            var req = new RestartOfflineFileRequest { CloudName = "", QuameDorcountId = "", InfoHash = infoHash, Url = url, ParentId = parentId };
            if (!string.IsNullOrEmpty(cloudPath)) req.Path = cloudPath;
            await Client.RestartOfflineTaskAsync(req, AuthOptions(60, ct));
            return (true, "");
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<OfflineQuota?> GetOfflineQuotaInfoAsync(
        string cloudPath, CancellationToken ct = default)
    {
        try
        {
            var req = new OfflineQuotaRequest { CloudName = "", QuameDorcountId = "" };
            if (!string.IsNullOrEmpty(cloudPath)) req.Path = cloudPath;
            var r = await Client.GetOfflineQuotaInfoAsync(req, AuthOptions(60, ct));
            // The reply's Left value becomes Remaining.
            return new OfflineQuota
            {
                Total = r.Total,
                Used = r.Used,
                Remaining = r.Left
            };
        }
        catch { return null; }
    }

    public async Task<(bool Success, string Error, string FileHandle)> CreateFileAsync(
        string parentPath, string name, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.CreateFileAsync(new CreateFileRequest
            {
                ParentPath = parentPath, FileName = name
            }, AuthOptions(60, ct));
            // The handle is formatted with the invariant culture, so its text does not depend on
            // the user's locale. On an RpcException the handle is "".
            return (true, "", r.FileHandle.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail, ""); }
    }
}
