using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using Xunit;

namespace FenleNo.Tests.Account;

[Collection("Backend")]
public class CredentialsTests(BackendFixture backend)
{
    // An account made on this device is in the trusted-device flow, where the Account tab's
    // TrustedDeviceEmailPasswordDialog sets the e-mail and the password together.
    [Fact]
    public async Task OnItsOwnDeviceTheAccountChangesEMailAndPasswordTogether()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("correct horse 7");
        var grpc = ShellSession.Grpc;
        grpc.SetToken((await grpc.GetTokenAsync(user, "correct horse 7")).Token!);
        Assert.True((await grpc.GetAccountStatusAsync())!.IsTrustedDeviceFlow);

        var (ok, error) = await grpc.ChangeEmailAndPasswordAsync($"new{user}", "new horse 8", true);

        Assert.True(ok, error);
        await grpc.LogoutAsync();
        ShellSession.Connect(backend);
        Assert.False((await grpc.GetTokenAsync(user, "correct horse 7")).Success);
        Assert.True((await grpc.GetTokenAsync(user, "new horse 8")).Success);
    }
}
