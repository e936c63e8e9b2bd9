using Grpc.Core;
using Grpc.Net.Client;
using FenleNoSrv.Protos;
using FenleNo.Core.Models;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.IO.Pipes;

namespace FenleNo.Core.Services;

public partial class GrpcClientService : IDisposable
{
    public async Task<(FenleNoSrv.Protos.CloudSyncPreview? Preview, string? Error)> PreviewCloudSyncAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.PreviewCloudSyncAsync(new Google.Protobuf.WellKnownTypes.Empty(), AuthOptions(60, ct));
            // Success returns an empty error string, not null, so callers must check Preview
            // rather than Error.
            return (resp, "");
        }
        catch (RpcException ex)
        {
            // Only RpcException is caught; other exceptions reach the caller.
            return (null, ex.Status.Detail);
        }
    }

    /// <summary>
    /// Yields names one by one from a streamed reply; an empty parent is sent as "/".
    /// </summary>
    public async IAsyncEnumerable<string> LocalGetSubFilesAsync(string parentFolder, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        using var call = Client.LocalGetSubFiles(new LocalGetSubFilesRequest
        {
            ParentFolder = parentFolder.Length == 0 ? "/" : parentFolder,
            FolderOnly = true,
            IncludeFenleNo = false,
            IncludeAvailableDrive = true
        }, AuthOptions(60, ct));

        await foreach (var chunk in call.ResponseStream.ReadAllAsync(ct))
        {
            foreach (var name in chunk.SubFiles)
                yield return name;
        }
    }

#if false // the same listing as GetUploadListAsync in GrpcClientService.cs, which maps into the members UploadTask has; nothing calls this one
    /// <summary>
    /// Any failure, including cancellation, yields an empty result instead of throwing.
    /// </summary>
    public async Task<UploadListResult> GetUploadFileListAsync(int page = 1, int pageSize = 50,
        string? filter = null, UploadStatus? statusFilter = null, UploadOperatorType? operatorFilter = null,
        CancellationToken ct = default)
    {
        try
        {
            // page and pageSize are cast to uint unchecked, so -1 becomes 4294967295.
            var req = new GetUploadFileListRequest
            {
                PageNumber = (uint)page,
                ItemsPerPage = (uint)pageSize,
                Filter = filter ?? "",
            };
            // Filters are set only when given, so an unset filter keeps the request default.
            if (statusFilter.HasValue) req.StatusFilter = statusFilter.Value;
            if (operatorFilter.HasValue) req.OperatorTypeFilter = operatorFilter.Value;

            var resp = await Client.GetUploadFileListAsync(req, AuthOptions(60, ct));
            // Counts are narrowed unchecked; a TotalCount above int.MaxValue turns negative.
            return new UploadListResult
            {
                TotalCount = (int)resp.TotalCount,
                TotalCountFiltered = (int)resp.TotalCountFiltered,
                GlobalBytesPerSecond = resp.GlobalBytesPerSecond,
                TotalBytes = (long)resp.TotalBytes,
                FinishedBytes = (long)resp.FinishedBytes,
                Files = resp.UploadFiles.Select(t => new UploadTask
                {
                    Id = t.Id,
                    FileName = t.FileName,
                    FilePath = t.FilePath,
                    Speed = t.Speed,
                    Size = (long)t.Size,
                    UploadSize = (long)t.UploadSize,
                    Progress = t.Progress,
                    Status = t.Status,
                    ErrorMessage = t.ErrorMessage,
                    ErrorMessageShort = t.ErrorMessageShort,
                    CreateTimeUtc = t.CreateTimeUTC,
                    RetryCount = t.RetryCount,
                    DebugInfo = t.DebugInfo,
                    SpendTime = t.SpendTime,
                }).ToList(),
            };
        }
        catch { return new UploadListResult(); }
    }
#endif

    /// <summary>
    /// Streams QR login status for one provider; any key not in the switch throws ArgumentException
    /// when enumeration starts, before any call is made.
    /// </summary>
    public async IAsyncEnumerable<QRCodeScanMessage> APILoginQRCode(string providerKey,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        var headers = AuthHeaders();
        // Unlike the other calls here, no deadline is set, so the stream stays open until the
        // server ends it or ct is cancelled.
        var options = new CallOptions(headers, cancellationToken: ct);
        using var call = providerKey switch
        {
            "cloud115" => Client.APILogin115QRCode(new Login115QrCodeRequest(), options),
            "cloud115open" => Client.APILogin115OpenQRCode(new Login115OpenQRCodeRequest(), options),
            "aliyundrive" => Client.APILoginAliyunDriveQRCode(new LoginAliyundriveQRCodeRequest { UseOpenAPI = true }, options),
            "cloud189" => Client.APILogin189QRCode(new Login189QRCodeRequest(), options),
            "guangyapan" => Client.APILoginGuangYaPanQRCode(new LoginGuangYaPanQRCodeRequest(), options),
            _ => throw new ArgumentException($"No QR login for {providerKey}", nameof(providerKey))
        };

        // MoveNext is awaited on each step, and disposing the enumerator early disposes the call,
        // which ends the stream.
        while (await call.ResponseStream.MoveNext(ct))
            yield return call.ResponseStream.Current;
    }
}
