// Stands in for the backend's gRPC service FenleNoFileSrv and the accounts server behind it: the devices bound
// to an account (the one it was made on), the account's own list of cloud accounts (cloud sync: kept per account,
// compared with this machine's list and merged either way), restarting the service, and third-party sign-in,
// which is refused as no third party is reached.
using System.Runtime.InteropServices;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    public sealed partial class Account
    {
        /// <summary>Devices bound to the account, with when: the one it was made on, until it is unbound.</summary>
        public Dictionary<string, DateTime> BoundDevices = [];
        /// <summary>Whether the account keeps this machine's cloud accounts in its own list, that list and its version.</summary>
        public bool SyncWithCloud;
        public List<CloudAccount> SyncedClouds = [];
        public int SyncedVersion;
    }

    /// <summary>This device's name: the one set in the settings, else the machine's.</summary>
    public string DeviceName => Settings.HasDeviceName && Settings.DeviceName.Length > 0 ? Settings.DeviceName : Environment.MachineName;
}

internal sealed partial class StubFileSrv
{
    private static string OsType => RuntimeInformation.OSDescription;

    /// <summary>The address the call came from.</summary>
    private static string PeerAddress(ServerCallContext context) =>
        context.GetHttpContext().Connection.RemoteIpAddress?.ToString() ?? "";

    /// <summary>Puts a change of this machine's cloud accounts into the signed-in account's list, when it syncs.</summary>
    private void SyncCloud(CloudAccount cloud, bool removed)
    {
        if (state.SignedIn is not { SyncWithCloud: true } account || cloud.DoNotSync) return;
        account.SyncedClouds.RemoveAll(c => c.Is(cloud.Name, cloud.UserName));
        if (!removed) account.SyncedClouds.Add(cloud);
        account.SyncedVersion++;
    }

    public override Task<CloudSyncStatus> GetCloudSyncStatus(Empty request, ServerCallContext context)
    {
        lock (state.Gate) return Task.FromResult(new CloudSyncStatus { SyncWithCloud = Current.SyncWithCloud });
    }

    /// <summary>This machine's cloud accounts against the account's list, by cloud and user.</summary>
    private CloudSyncPreview Compare(BackendState.Account account)
    {
        var preview = new CloudSyncPreview
        {
            CloudDataVersion = account.SyncedVersion.ToString(),
            CloudHasData = account.SyncedClouds.Count > 0,
        };
        foreach (var local in state.Clouds)
        {
            var cloud = account.SyncedClouds.Find(c => c.Is(local.Name, local.UserName));
            preview.Accounts.Add(new CloudSyncAccountDiff
            {
                CloudName = local.Name,
                UserName = local.UserName,
                LocalPath = local.Path ?? "",
                CloudPath = cloud?.Path ?? "",
                LocalDoNotSync = local.DoNotSync,
                State = cloud == null ? CloudSyncAccountState.OnlyLocal
                    : cloud.Path == local.Path && cloud.NickName == local.NickName ? CloudSyncAccountState.Same
                    : CloudSyncAccountState.Differ,
            });
        }
        foreach (var cloud in account.SyncedClouds.Where(c => !state.Clouds.Any(l => l.Is(c.Name, c.UserName))))
            preview.Accounts.Add(new CloudSyncAccountDiff
            {
                CloudName = cloud.Name,
                UserName = cloud.UserName,
                CloudPath = cloud.Path ?? "",
                State = CloudSyncAccountState.OnlyCloud,
            });
        preview.SameCount = (uint)preview.Accounts.Count(a => a.State == CloudSyncAccountState.Same);
        preview.DifferCount = (uint)preview.Accounts.Count(a => a.State == CloudSyncAccountState.Differ);
        preview.OnlyLocalCount = (uint)preview.Accounts.Count(a => a.State == CloudSyncAccountState.OnlyLocal);
        preview.OnlyCloudCount = (uint)preview.Accounts.Count(a => a.State == CloudSyncAccountState.OnlyCloud);
        return preview;
    }

    public override Task<CloudSyncPreview> PreviewCloudSync(Empty request, ServerCallContext context)
    {
        lock (state.Gate) return Task.FromResult(Compare(Current));
    }

    /// <summary>Cloud first (SourceFirst) makes this machine's list the account's; otherwise this machine's list
    /// (less the accounts kept out of sync) becomes the account's. Refused with Aborted when the account's list
    /// changed since the preview whose version the request carries.</summary>
    public override Task<CloudSyncResult> EnableCloudSync(EnableCloudSyncRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (request.ExpectedCloudDataVersion.Length > 0 && request.ExpectedCloudDataVersion != account.SyncedVersion.ToString())
                throw new RpcException(new Status(StatusCode.Aborted, "the account's cloud list changed since the preview"));
            var diffs = Compare(account).Accounts.Where(d => !d.LocalDoNotSync).ToList();
            var result = new CloudSyncResult { Changed = diffs.Any(d => d.State != CloudSyncAccountState.Same), Uploaded = true };
            account.SyncWithCloud = false;
            if (request.Strategy == CloudSyncStrategy.SourceFirst && account.SyncedClouds.Count > 0)
            {
                foreach (var d in diffs.Where(d => d.State == CloudSyncAccountState.OnlyLocal))
                    if (RemoveCloud(d.CloudName, d.UserName, fromAccount: false)) result.AccountsRemoved++;
                foreach (var cloud in account.SyncedClouds.ToList())
                {
                    var was = diffs.Find(d => d.CloudName == cloud.Name && d.UserName == cloud.UserName)?.State;
                    if (was == CloudSyncAccountState.Same) continue;
                    // A local folder lists in the tree only where the folder is on this machine.
                    var here = cloud.Name != CloudAccount.LocalFolder || Directory.Exists(cloud.UserName);
                    AddCloud(here ? cloud : cloud with { Path = null });
                    if (was == CloudSyncAccountState.Differ) result.AccountsUpdated++;
                    else result.AccountsAdded++;
                }
            }
            else
            {
                account.SyncedClouds = [.. state.Clouds.Where(c => !c.DoNotSync)];
                account.SyncedVersion++;
            }
            account.SyncWithCloud = true;
            return Task.FromResult(result);
        }
    }

    public override Task<DisableCloudSyncResult> DisableCloudSync(DisableCloudSyncRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            account.SyncWithCloud = false;
            if (!request.ClearCloudData) return Task.FromResult(new DisableCloudSyncResult());
            account.SyncedClouds.Clear();
            account.SyncedVersion++;
            return Task.FromResult(new DisableCloudSyncResult { CloudDataCleared = true });
        }
    }

    /// <summary>Starts the service afresh: the run clock starts again and the mount points are mounted anew,
    /// those set to mount automatically.</summary>
    public override Task<Empty> RestartService(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            state.StartedAt = DateTime.UtcNow;
            state.Mounted.Clear();
            state.Mounted.UnionWith(state.Mounts.Where(m => m.AutoMount).Select(m => m.MountPoint));
            return Task.FromResult(None);
        }
    }

    public override Task<JWTToken> LoginWithThirdPartyAccount(LoginWithThirdPartyAccountRequest request, ServerCallContext context) =>
        Task.FromResult(new JWTToken { ErrorMessage = Unreachable(request.CloudName.Length > 0 ? request.CloudName : "the third party") });
}
