/*
 * Once the shared gate knows the account is on the Free plan, a signed-in GrpcProgressSyncBackend
 * reports ProAllowed as false.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Core;

public class ProgressSyncBackendTests
{
    [Fact]
    public void ASignedInAccountKnownToBeUnpaidMayNotSync()
    {
        var backend = new GrpcProgressSyncBackend(new GrpcClientService(), new BackendService(), new AppState { IsLoggedIn = true });

        ProFeatureGate.Shared.Update(new AccountStatus { Plan = "Free" });

        Assert.True(ProFeatureGate.Shared.IsKnown);
        Assert.False(backend.ProAllowed);
    }
}
