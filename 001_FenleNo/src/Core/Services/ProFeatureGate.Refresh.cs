namespace FenleNo.Core.Services;

public sealed partial class ProFeatureGate
{
    /// <summary>Reads the account status from the service; a failed read leaves the gate as it was.</summary>
    public async Task RefreshAsync(GrpcClientService grpc)
    {
        var status = await grpc.GetAccountStatusAsync().ConfigureAwait(false);
        if (status != null) Update(status);
    }
}
