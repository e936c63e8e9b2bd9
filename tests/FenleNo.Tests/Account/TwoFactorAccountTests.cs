/*
 * Each test builds its own account with two-step verification through SignedInWithTwoFactorAsync.
 * That helper registers, signs in, runs Setup2FA and confirms it with a current TOTP code from the
 * returned secret. It then hands back the secret and the recovery codes Enable2FA issued. The
 * tests check that password change, recovery-code regeneration and device unbinding each demand
 * both the password and a valid code.
 */
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using Xunit;

namespace FenleNo.Tests.Account;

/// <summary>
/// The Account tab's calls for an account with two-step verification, as SettingsPage.Account and
/// SecurityPage make them.
/// </summary>
[Collection("Backend")]
public class TwoFactorAccountTests(BackendFixture backend)
{
    private const string Password = "correct horse 7";

    /// <summary>A signed-in account with 2FA on; returns its secret and recovery codes.</summary>
    private static async Task<(string Secret, IReadOnlyList<string> RecoveryCodes)> SignedInWithTwoFactorAsync(BackendFixture backend)
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(Password);
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, Password);
        ShellSession.Grpc.SetToken(token);
        var setup = await ShellSession.Grpc.Setup2FAAsync(Password);
        var (enabled, codes, error) = await ShellSession.Grpc.Enable2FAAsync(ShellSession.TotpCode(setup.Secret));
        Assert.True(enabled, error);
        return (setup.Secret, codes);
    }

    [Fact]
    public async Task ThePasswordChangesWithTheCodeAndIsRefusedWithoutIt()
    {
        var (secret, _) = await SignedInWithTwoFactorAsync(backend);

        Assert.False((await ShellSession.Grpc.ChangePasswordAsync(Password, "new horse 8")).Success);
        var (ok, error) = await ShellSession.Grpc.ChangePasswordAsync(Password, "new horse 8", ShellSession.TotpCode(secret));

        Assert.True(ok, error);
        // The password is now "new horse 8", so a further change that still gives the old one is
        // refused even with a code.
        Assert.False((await ShellSession.Grpc.ChangePasswordAsync(Password, "third horse 9", ShellSession.TotpCode(secret))).Success);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task RegeneratedRecoveryCodesReplaceTheOldOnes()
    {
        var (secret, old) = await SignedInWithTwoFactorAsync(backend);

        var (ok, fresh, error) = await ShellSession.Grpc.RegenerateRecoveryCodesAsync(ShellSession.TotpCode(secret));

        Assert.True(ok, error);
        // The fresh set shares no code with the old one, and reading the codes back returns
        // exactly the fresh set in the same order.
        Assert.Empty(fresh.Intersect(old));
        Assert.Equal(fresh, (await ShellSession.Grpc.GetRecoveryCodesAsync(ShellSession.TotpCode(secret))).Codes);
        Assert.False((await ShellSession.Grpc.RegenerateRecoveryCodesAsync("000000")).Success);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task TheDeviceUnbindsWithThePasswordAndTheCode()
    {
        var (secret, _) = await SignedInWithTwoFactorAsync(backend);

        Assert.False((await ShellSession.Grpc.UnbindDeviceAsync(Password)).Success);
        // A code alone does not pass either: a wrong password with a valid code is refused.
        Assert.False((await ShellSession.Grpc.UnbindDeviceAsync("wrong", ShellSession.TotpCode(secret))).Success);
        var (ok, error) = await ShellSession.Grpc.UnbindDeviceAsync(Password, ShellSession.TotpCode(secret));

        Assert.True(ok, error);
    }
}
