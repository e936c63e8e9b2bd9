/*
 * Wraps the client's cloud-sync, backup-rule test, token creation and folder listing calls, each
 * built with call options from AuthOptions. The unary wrappers catch RpcException and return a
 * null result with the status detail instead of throwing. EnumerateFolder walks a folder tree
 * breadth-first through GetSubFilesAsync, which streams listing replies and flattens their
 * SubFiles through MapFile.
 */
using System.Runtime.CompilerServices;
using System.Web;
using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Net.Http;

namespace FenleNo.Core.Services;

public partial class GrpcClientService : IDisposable
{
    private string _deviceToken = "";

    #region Cloud sync RPCs

    /// <summary>
    /// Enables cloud sync. <paramref name="localOverwritesRemote"/> selects the sync strategy;
    /// a data-version mismatch is reported through VersionMismatch.
    /// </summary>
    public async Task<(CloudSyncResult? Result, bool VersionMismatch, string Error)> EnableCloudSyncAsync(
        bool localOverwritesRemote, string? expectedCloudDataVersion = null,
        CancellationToken ct = default)
    {
        // True maps to DestFirst and false to SourceFirst.
        var req = new EnableCloudSyncRequest
        {
            Strategy = localOverwritesRemote ? CloudSyncStrategy.DestFirst : CloudSyncStrategy.SourceFirst,
        };
        // Protobuf string fields reject null, so the field is set only when a version is given and
        // otherwise stays unset.
        if (expectedCloudDataVersion != null) req.ExpectedCloudDataVersion = expectedCloudDataVersion;
        try
        {
            var reply = await Client.EnableCloudSyncAsync(req, AuthOptions(60, ct));
            return (reply, false, "");
        }
        catch (RpcException e)
        {
            // An Aborted status is read as a data-version mismatch. Any other status code gives
            // false, and the detail still reaches the caller.
            var mismatch = e.StatusCode == Grpc.Core.StatusCode.Aborted;
            return (null, mismatch, e.Status.Detail);
        }
    }

    public async Task<(DisableCloudSyncResult? Result, string Error)> DisableCloudSyncAsync(
        bool clearCloudData = false, CancellationToken ct = default)
    {
        try
        {
            var reply = await Client.DisableCloudSyncAsync(
                new DisableCloudSyncRequest { ClearCloudData = clearCloudData }, AuthOptions(60, ct));
            return (reply, "");
        }
        catch (RpcException e)
        {
            return (null, e.Status.Detail);
        }
    }

    public async Task<(Models.BackupRuleTestResult? Result, string Error)> BackupTestFileRulesAsync(
        string sourcePath, string testPath, bool isFolder, IEnumerable<Models.BackupFileRule> rules,
        CancellationToken ct = default)
    {
        try
        {
            var req = new BackupTestFileRulesRequest
            {
                SourcePath = sourcePath,
                TestPath = testPath,
                IsFolder = isFolder,
            };
            // A rule that BuildRule maps to null is left out of the request, which shifts the
            // positions of every later rule.
            foreach (var rule in rules)
            {
                var protoRule = BuildRule(rule);
                if (protoRule != null) req.FileBackupRules.Add(protoRule);
            }
            var reply = await Client.BackupTestFileRulesAsync(req, AuthOptions(30, ct));
            // Outcome and RuleVerdicts are cast by numeric value, so the model enums must keep the
            // same numbers as the proto enums.
            return (new Models.BackupRuleTestResult
            {
                Outcome = (Models.BackupRuleTestOutcome)reply.Outcome,
                RelativePath = reply.RelativePath,
                IsFolder = reply.IsFolder,
                FoundInSource = reply.FoundInSource,
                RuleIndex = reply.RuleIndex,
                SkippedFolder = reply.SkippedFolder,
                RuleVerdicts = reply.RuleVerdicts.Select(v => (Models.BackupRuleVerdict)v).ToList(),
                Message = reply.Message,
            }, "");
        }
        catch (RpcException e)
        {
            return (null, e.Status.Detail);
        }
    }

    public async Task<(Models.ApiToken? Token, string Error)> CreateTokenAsync(
        Models.ApiToken request, CancellationToken ct = default)
    {
        try
        {
            var req = new CreateTokenRequest
            {
                RootDir = string.IsNullOrEmpty(request.RootDir) ? "/" : request.RootDir,
                FriendlyName = request.Name,
                Permissions = request.Permissions.ToProto(),
                EnableGrpcLog = request.EnableGrpcLog,
                EnableStreamFileLog = request.EnableStreamFileLog,
            };
            // The ExpiresIn field stays unset when the token never expires.
            if (!request.NeverExpires) req.ExpiresIn = request.ExpiresIn.Value;
            var reply = await Client.CreateTokenAsync(req, AuthOptions(30, ct));
            return (MapToken(reply), "");
        }
        catch (RpcException e)
        {
            return (null, e.Status.Detail);
        }
    }

    public async IAsyncEnumerable<Models.FileItem> GetSubFilesAsync(
        string path, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // The using declaration disposes the streaming call when enumeration finishes or the
        // consumer stops early.
        using var call = Client.GetSubFiles(
            new ListSubFileRequest { Path = path, ForceRefresh = false }, AuthOptions(120, ct));
        await foreach (var reply in call.ResponseStream.ReadAllAsync(ct))
        {
            foreach (var file in reply.SubFiles)
            {
                yield return MapFile(file);
            }
        }
    }

    /// <summary>
    /// Every file under a folder, its subfolders walked through GetSubFiles; folders themselves are
    /// not yielded. The folder's own listing failing throws; a subfolder that cannot be listed
    /// yields one entry carrying the error's status code, and the walk goes on.
    /// </summary>
    public async IAsyncEnumerable<FolderEntry> EnumerateFolder(
        string path, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // The queue gives breadth-first order. For a root holding file f and subfolder B, f is
        // yielded before any of B's files, and B is listed only after the root's own listing is
        // done.
        var folders = new Queue<string>([path]);
        while (folders.TryDequeue(out var folder))
        {
            // C# forbids yield return inside a try that has a catch, so each folder's listing is
            // buffered first. A failure partway through a subfolder therefore discards that
            // folder's partial entries.
            var listed = new List<Models.FileItem>();
            var errorCode = 0;
            try
            {
                await foreach (var file in GetSubFilesAsync(folder, ct))
                    listed.Add(file);
            }
            catch (RpcException ex) when (folder != path && ex.StatusCode != StatusCode.Cancelled)
            {
                errorCode = (int)ex.StatusCode;
            }
            // A nonzero code marks a failed subfolder. That folder is yielded as a directory entry
            // carrying the code, and nothing beneath it is visited.
            if (errorCode != 0)
            {
                yield return new FolderEntry(new Models.FileItem { Path = folder, IsDirectory = true }, errorCode);
                continue;
            }
            foreach (var file in listed)
            {
                // Directories are queued for later listing and are never yielded themselves.
                if (file.IsDirectory) folders.Enqueue(file.Path);
                else yield return new FolderEntry(file, 0);
            }
        }
    }
    #endregion
}

/// <summary>One entry of <see cref="GrpcClientService.EnumerateFolder"/>: a file, or (ErrorCode not 0) a subfolder that could not be listed.</summary>
public sealed record FolderEntry(Models.FileItem File, int ErrorCode);
