/*
 * Drives LoginViewModel against the backend through ShellSession. It covers a plain sign-in, a
 * two-factor sign-in finished with a recovery code, a wrong password, sign-out through
 * App.SignOutAsync, and the shape check on a two-factor code. Each backend test first calls
 * ShellSession.Connect, which repoints the shared client to the fixture's token and resets
 * State.IsLoggedIn. As a result a test starts signed out whatever an earlier one left.
 */
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class LoginTests(BackendFixture backend)
{
    private const string Password = "correct horse 7";

    [Fact]
    public async Task SignInLogsTheEngineIn()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(Password);
        var vm = new LoginViewModel { Username = user, Password = Password };

        await vm.LoginCommand.ExecuteAsync(null);

        // Both the shared AppState flag and the engine's own GetSystemInfoAsync are checked, so
        // the engine must really be signed in; ErrorMessage becomes the failure text if not.
        Assert.True(ShellSession.State.IsLoggedIn, vm.ErrorMessage);
        Assert.True((await ShellSession.Grpc.GetSystemInfoAsync())!.IsLoggedIn);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task AnAccountWithTwoFactorAsksForTheCodeAndSignsInWithIt()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(Password);
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, Password);
        ShellSession.Grpc.SetToken(token);
        // Setting up and enabling two-factor needs the account's own token, so the account signs
        // in by token first, and Enable2FAAsync gets a live TOTP code computed from the returned
        // secret.
        var setup = await ShellSession.Grpc.Setup2FAAsync(Password);
        var (enabled, recoveryCodes, error) = await ShellSession.Grpc.Enable2FAAsync(ShellSession.TotpCode(setup.Secret));
        Assert.True(enabled, error);
        await ShellSession.Grpc.LogoutAsync();
        // Logging out and reconnecting puts the shared client back on the fixture's token with
        // IsLoggedIn false, so the login below starts as a signed-out user.
        ShellSession.Connect(backend);
        var vm = new LoginViewModel { Username = user, Password = Password };

        await vm.LoginCommand.ExecuteAsync(null);
        Assert.True(vm.Show2FA);
        Assert.False(ShellSession.State.IsLoggedIn);

        // A recovery code from enabling, not a fresh TOTP code, finishes the sign-in; a null
        // result from TryVerify2FAAsync goes with IsLoggedIn turning true.
        vm.TwoFACode = recoveryCodes[0];
        Assert.Null(await vm.TryVerify2FAAsync());
        Assert.True(ShellSession.State.IsLoggedIn);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task AWrongPasswordShowsTheEnginesMessage()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(Password);
        var vm = new LoginViewModel { Username = user, Password = "wrong" };

        await vm.LoginCommand.ExecuteAsync(null);

        Assert.False(ShellSession.State.IsLoggedIn);
        Assert.False(vm.Show2FA);
        Assert.True(vm.HasError);
        // The message shown is the engine's own text, compared exactly.
        Assert.Equal("invalid user name or password", vm.ErrorMessage);
    }

    [Fact]
    public async Task SignOutEndsTheSessionAndClearsTheState()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(Password);
        await new LoginViewModel { Username = user, Password = Password }.LoginCommand.ExecuteAsync(null);
        Assert.True(ShellSession.State.IsLoggedIn);

        var error = await App.SignOutAsync(ShellSession.Grpc, ShellSession.State, backend.Backend);

        Assert.Null(error);
        Assert.False(ShellSession.State.IsLoggedIn);
        // Sign-out also empties State.DeviceToken, and the engine itself reports signed out
        // afterwards.
        Assert.Equal("", ShellSession.State.DeviceToken);
        Assert.False((await ShellSession.Grpc.GetSystemInfoAsync())!.IsLoggedIn);
    }

    [Theory]
    [InlineData("123456", true)]
    [InlineData(" 123456 ", true)]
    [InlineData("abcd-2345-wxyz", true)]
    [InlineData("12345", false)]
    [InlineData("12 3456", false)]
    [InlineData("", false)]
    public void TheCodeIsSixDigitsOrARecoveryCode(string code, bool valid)
    {
        Assert.Equal(valid, LoginViewModel.Is2FACodeValid(code));
    }
}
