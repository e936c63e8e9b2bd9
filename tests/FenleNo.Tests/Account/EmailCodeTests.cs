using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using Xunit;

namespace FenleNo.Tests.Account;

/// <summary>
/// The calls of the dialogs that go through a code sent by e-mail (ForgotPasswordDialog, Disable2FAByEmailDialog,
/// ConfirmEmailDialog, DeleteAccountDialog). The stand-in appends what it would mail to outbox.txt.
/// </summary>
[Collection("Backend")]
public class EmailCodeTests(BackendFixture backend)
{
    private const string Password = "correct horse 7";

    private static GrpcClientService Grpc => ShellSession.Grpc;

    /// <summary>The last code mailed to the account for a purpose ("reset", "delete"...).</summary>
    private static string MailedCode(string user, string purpose) =>
        File.ReadLines(Path.Combine(BackendService.WorkingDirectory, "outbox.txt"))
            .Select(l => l.Split('\t')).Last(f => f[0] == user && f[1] == purpose)[2];

    private async Task<string> SignedInAsync()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(Password);
        Grpc.SetToken((await Grpc.GetTokenAsync(user, Password)).Token!);
        return user;
    }

    // The code mailed for a reset sets a new password; the old one no longer signs in.
    [Fact]
    public async Task AForgottenPasswordIsResetWithTheMailedCode()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(Password);

        Assert.True((await Grpc.SendResetAccountEmailAsync(user)).Item1);
        Assert.False((await Grpc.ResetAccountAsync("000000x", "new horse 8")).Item1);
        var (ok, error) = await Grpc.ResetAccountAsync(MailedCode(user, "reset"), "new horse 8");

        Assert.True(ok, error);
        Assert.False((await Grpc.GetTokenAsync(user, Password)).Success);
        Assert.True((await Grpc.GetTokenAsync(user, "new horse 8")).Success);
    }

    // A lost authenticator is turned off with the mailed code and the password; sign-in then needs no code.
    [Fact]
    public async Task TwoFactorIsTurnedOffByEMail()
    {
        var user = await SignedInAsync();
        var setup = await Grpc.Setup2FAAsync(Password);
        Assert.True((await Grpc.Enable2FAAsync(ShellSession.TotpCode(setup.Secret))).Success);
        await Grpc.LogoutAsync();
        ShellSession.Connect(backend);

        Assert.True((await Grpc.SendDisable2FAEmailAsync(user)).Item1);
        var (ok, error) = await Grpc.Disable2FAByEmailAsync(MailedCode(user, "disable2fa"), Password);

        Assert.True(ok, error);
        Assert.True((await Grpc.GetTokenAsync(user, Password)).Success);
    }

    // The mailed code confirms the address, as the Account tab reads it back.
    [Fact]
    public async Task TheEMailAddressIsConfirmedWithTheMailedCode()
    {
        var user = await SignedInAsync();
        Assert.False((await Grpc.GetAccountStatusAsync())!.IsEmailConfirmed);

        Assert.True((await Grpc.SendConfirmEmailAsync()).Item1);
        var (ok, error) = await Grpc.ConfirmEmailAsync(MailedCode(user, "confirm"));

        Assert.True(ok, error);
        Assert.True((await Grpc.GetAccountStatusAsync())!.IsEmailConfirmed);
        await Grpc.LogoutAsync();
    }

    // The account goes with the mailed code and the password, and can't sign in afterwards.
    [Fact]
    public async Task TheAccountIsDeletedWithTheMailedCodeAndThePassword()
    {
        var user = await SignedInAsync();

        var (sent, preflight, sendError) = await Grpc.SendDeleteAccountEmailAsync();
        Assert.True(sent, sendError);
        Assert.False(preflight!.RequiresBalanceForfeit);
        Assert.False((await Grpc.DeleteAccountAsync(MailedCode(user, "delete"), "wrong", "", false)).Success);
        var (ok, error) = await Grpc.DeleteAccountAsync(MailedCode(user, "delete"), Password, "", false);

        Assert.True(ok, error);
        ShellSession.Connect(backend);
        Assert.False((await Grpc.GetTokenAsync(user, Password)).Success);
    }
}
