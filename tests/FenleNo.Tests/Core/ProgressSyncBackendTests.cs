using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Core;

public class ProgressSyncBackendTests
{
    [Fact]
    public void ASignedInAccountWhoseProStatusIsUnknownMayNotSync()
    {
        var backend = new GrpcProgressSyncBackend(new GrpcClientService(), new BackendService(), new AppState { IsLoggedIn = true });

        Assert.False(ProFeatureGate.Shared.IsKnown);
        Assert.False(backend.ProAllowed);
    }
}
