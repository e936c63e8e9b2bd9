// Stands in for the backend's gRPC service FenleNoFileSrv: the RPCs the app's jobs call, over BackendState.
// RPCs not overridden here fall to FenleNoFileSrvBase and answer Unimplemented.
// This file: system info, sign-in, account, two-factor, sessions and devices.
using System.Security.Cryptography;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using QRCoder;

namespace FenleNo.Stubs.Backend;

internal sealed partial class StubFileSrv(BackendState state) : FenleNoFileSrv.FenleNoFileSrvBase
{
    private static readonly Empty None = new();

    private static FileOperationResult Ok() => new() { Success = true };
    private static FileOperationResult Fail(string message) => new() { Success = false, ErrorMessage = message };
    private static RpcException Refused(string message) => new(new Status(StatusCode.PermissionDenied, message));

    private BackendState.Account Current =>
        state.SignedIn ?? throw new RpcException(new Status(StatusCode.FailedPrecondition, "not logged in"));

    public override Task<FenleNoSystemInfo> GetSystemInfo(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var info = new FenleNoSystemInfo
            {
                IsLogin = state.SignedIn != null,
                UserName = state.SignedIn?.UserName ?? "",
                // Backups filter by path (StubFileSrv.Backups.cs).
                SupportsPathFilterRules = true,
            };
            if (state.SignedIn != null) info.FullUserName = state.SignedIn.UserName;
            return Task.FromResult(info);
        }
    }

    public override Task<StringResult> GetMachineId(Empty request, ServerCallContext context) =>
        Task.FromResult(new StringResult { Result = state.DeviceId });

    // ---- sign-in ----

    public override Task<FileOperationResult> Register(UserRegisterRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (string.IsNullOrWhiteSpace(request.UserName) || request.Password.Length < 6)
                return Task.FromResult(Fail("a user name and a password of at least 6 characters are required"));
            if (state.Accounts.ContainsKey(request.UserName))
                return Task.FromResult(Fail("user already exists"));
            state.Accounts[request.UserName] = new BackendState.Account
            {
                UserName = request.UserName,
                Password = request.Password,
                Email = request.UserName.Contains('@') ? request.UserName : "",
                BoundDevices = { [state.DeviceId] = DateTime.UtcNow },
            };
            return Task.FromResult(Ok());
        }
    }

    /// <summary>Checks the password, and the second factor where the account has one; null when it passes.</summary>
    private string? CheckCredentials(string userName, string password, string? code, out BackendState.Account? account)
    {
        if (!state.Accounts.TryGetValue(userName, out account) || account.Password != password)
            return "invalid user name or password";
        if (account.TotpSecret == null) return null;
        if (string.IsNullOrEmpty(code)) return "two-factor code required";
        return CheckSecondFactor(account, code) ? null : "invalid two-factor code";
    }

    /// <summary>A current TOTP code, or one of the recovery codes, which is used up.</summary>
    private static bool CheckSecondFactor(BackendState.Account account, string? code)
    {
        if (account.TotpSecret == null) return true;
        if (string.IsNullOrEmpty(code)) return false;
        return Totp.Verify(account.TotpSecret, code) || account.RecoveryCodes.Remove(code);
    }

    private JWTToken SignIn(BackendState.Account account)
    {
        state.SignedIn = account;
        var session = new Session(state.NextSessionId(), Convert.ToHexString(RandomNumberGenerator.GetBytes(24)), DateTime.UtcNow);
        account.Sessions.Add(session);
        return new JWTToken { Success = true, Token = session.Token };
    }

    public override Task<FileOperationResult> Login(UserLoginRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var error = CheckCredentials(request.UserName, request.Password, null, out var account);
            if (error != null) return Task.FromResult(Fail(error));
            if (state.SignedIn == account) return Task.FromResult(Fail("already login"));
            SignIn(account!);
            return Task.FromResult(Ok());
        }
    }

    public override Task<JWTToken> GetToken(GetTokenRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var error = CheckCredentials(request.UserName, request.Password, null, out var account);
            return Task.FromResult(error != null ? new JWTToken { Success = false, ErrorMessage = error } : SignIn(account!));
        }
    }

    public override Task<JWTToken> LoginWith2FA(LoginWith2FARequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var error = CheckCredentials(request.UserName, request.Password, request.TotpCode, out var account);
            return Task.FromResult(error != null ? new JWTToken { Success = false, ErrorMessage = error } : SignIn(account!));
        }
    }

    public override Task<FileOperationResult> Logout(UserLogoutRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.SignedIn == null) return Task.FromResult(Fail("not logged in"));
            state.SignedIn.Sessions.Clear();
            state.SignedIn = null;
            return Task.FromResult(Ok());
        }
    }

    // ---- account ----

    public override Task<AccountStatusResult> GetAccountStatus(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            // Unpaid unless a test's own call (the test hook in Program.cs) gave the account a plan.
            var result = new AccountStatusResult
            {
                UserName = account.UserName,
                EmailConfirmed = account.EmailConfirmed ? "true" : "false",
                TrustedDevice = account.BoundDevices.ContainsKey(state.DeviceId),
                AccountBalance = account.Balance,
            };
            result.BoundDevices.Add(account.BoundDevices.Select(d => new BoundDeviceInfo
            {
                DeviceId = d.Key,
                CreateTime = d.Value.ToString("yyyy-MM-dd HH:mm:ss"),
                Status = "bound",
            }));
            if (account.Plan != null)
            {
                result.AccountPlan = account.Plan;
                result.AccountRoles.Add(new AccountRole { RoleName = "enable_app_pro_features", Value = 1 });
            }
            return Task.FromResult(result);
        }
    }

    public override Task<FileOperationResult> ChangePassword(ChangePasswordRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Password != request.OldPassword) return Task.FromResult(Fail("invalid password"));
            if (!CheckSecondFactor(account, request.TotpCode)) return Task.FromResult(Fail("invalid two-factor code"));
            if (request.NewPassword.Length < 6) return Task.FromResult(Fail("the new password needs at least 6 characters"));
            account.Password = request.NewPassword;
            return Task.FromResult(Ok());
        }
    }

    public override Task<Empty> SendResetAccountEmail(SendResetAccountEmailRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.FindByEmail(request.Email) is not { } account)
                throw new RpcException(new Status(StatusCode.NotFound, "no account with this e-mail"));
            state.Mail("reset", account.UserName);
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> ResetAccount(ResetAccountRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = state.Accounts.Values.FirstOrDefault(a => state.TakeMailedCode("reset", a.UserName, request.ResetCode))
                ?? throw Refused("invalid reset code");
            account.Password = request.NewPassword;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> SendConfirmEmail(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Email.Length == 0) throw new RpcException(new Status(StatusCode.FailedPrecondition, "no e-mail address"));
            state.Mail("confirm", account.UserName);
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> ConfirmEmail(ConfirmEmailRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (!state.TakeMailedCode("confirm", account.UserName, request.ConfirmCode)) throw Refused("invalid code");
            account.EmailConfirmed = true;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> SendChangeEmailCode(SendChangeEmailCodeRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Password != request.Password) throw Refused("invalid password");
            account.PendingEmail = request.NewEmail;
            state.Mail("email", account.UserName);
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> ChangeEmail(ChangeEmailRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Password != request.Password) throw Refused("invalid password");
            if (account.PendingEmail != request.NewEmail || !state.TakeMailedCode("email", account.UserName, request.ChangeCode))
                throw Refused("invalid code");
            if (!CheckSecondFactor(account, request.TotpCode)) throw Refused("invalid two-factor code");
            account.Email = request.NewEmail;
            account.EmailConfirmed = true;
            account.PendingEmail = null;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> ChangeEmailAndPassword(ChangeEmailAndPasswordRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (!account.BoundDevices.ContainsKey(state.DeviceId)) throw Refused("this device is not bound to the account");
            account.Email = request.NewEmail;
            account.EmailConfirmed = false;
            account.Password = request.NewPassword;
            return Task.FromResult(None);
        }
    }

    public override Task<DeleteAccountPreflightResult> SendDeleteAccountEmail(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            state.Mail("delete", account.UserName);
            return Task.FromResult(new DeleteAccountPreflightResult { Email = account.Email, ExpiresInMinutes = 30 });
        }
    }

    public override Task<Empty> DeleteAccount(DeleteAccountRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Password != request.Password) throw Refused("invalid password");
            if (!CheckSecondFactor(account, request.TotpCode)) throw Refused("invalid two-factor code");
            if (!state.TakeMailedCode("delete", account.UserName, request.DeleteCode)) throw Refused("invalid code");
            state.Accounts.Remove(account.UserName);
            state.SignedIn = null;
            return Task.FromResult(None);
        }
    }

    // ---- two-factor ----

    public override Task<TwoFactorAuthStatusResult> Check2FAStatus(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult(new TwoFactorAuthStatusResult { TwoFactorEnabled = Current.TotpSecret != null });
    }

    public override Task<TwoFactorAuthSetupResult> Setup2FA(Setup2FARequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Password != request.Password) throw Refused("invalid password");
            if (account.TotpSecret != null) throw new RpcException(new Status(StatusCode.FailedPrecondition, "2FA is already enabled"));
            var secret = account.PendingTotpSecret = Totp.NewSecret();
            var uri = $"otpauth://totp/FenleNo:{Uri.EscapeDataString(account.UserName)}?secret={secret}&issuer=FenleNo";
            var png = PngByteQRCodeHelper.GetQRCode(uri, QRCodeGenerator.ECCLevel.M, 5);
            return Task.FromResult(new TwoFactorAuthSetupResult
            {
                Secret = secret,
                ManualEntryKey = secret,
                QrCode = "data:image/png;base64," + Convert.ToBase64String(png),
            });
        }
    }

    public override Task<TwoFactorAuthEnableResult> Enable2FA(TwoFactorAuthCodeRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.PendingTotpSecret is not { } secret) throw new RpcException(new Status(StatusCode.FailedPrecondition, "call Setup2FA first"));
            if (!Totp.Verify(secret, request.TotpCode)) throw Refused("invalid two-factor code");
            account.TotpSecret = secret;
            account.PendingTotpSecret = null;
            account.RecoveryCodes = Totp.RecoveryCodes();
            var result = new TwoFactorAuthEnableResult();
            result.RecoveryCodes.Add(account.RecoveryCodes);
            return Task.FromResult(result);
        }
    }

    public override Task<TwoFactorAuthMessageResult> Disable2FA(TwoFactorAuthCodeRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.TotpSecret == null) throw new RpcException(new Status(StatusCode.FailedPrecondition, "2FA is not enabled"));
            if (!CheckSecondFactor(account, request.TotpCode)) throw Refused("invalid two-factor code");
            account.TotpSecret = null;
            account.RecoveryCodes.Clear();
            return Task.FromResult(new TwoFactorAuthMessageResult { Message = "2FA disabled" });
        }
    }

    public override Task<TwoFactorAuthRecoveryCodesResult> GetRecoveryCodes(TwoFactorAuthCodeRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.TotpSecret == null || !Totp.Verify(account.TotpSecret, request.TotpCode)) throw Refused("invalid two-factor code");
            var result = new TwoFactorAuthRecoveryCodesResult { Total = 8 };
            result.RecoveryCodes.Add(account.RecoveryCodes);
            return Task.FromResult(result);
        }
    }

    public override Task<TwoFactorAuthRecoveryCodesResult> RegenerateRecoveryCodes(TwoFactorAuthCodeRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.TotpSecret == null || !Totp.Verify(account.TotpSecret, request.TotpCode)) throw Refused("invalid two-factor code");
            account.RecoveryCodes = Totp.RecoveryCodes();
            var result = new TwoFactorAuthRecoveryCodesResult { Total = 8 };
            result.RecoveryCodes.Add(account.RecoveryCodes);
            return Task.FromResult(result);
        }
    }

    public override Task<Empty> SendDisable2FAEmail(SendDisable2FAEmailRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.FindByEmail(request.Email) is not { } account)
                throw new RpcException(new Status(StatusCode.NotFound, "no account with this e-mail"));
            state.Mail("disable2fa", account.UserName);
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> Disable2FAByEmail(Disable2FAByEmailRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = state.Accounts.Values.FirstOrDefault(a => a.Password == request.Password
                    && state.TakeMailedCode("disable2fa", a.UserName, request.DisableCode))
                ?? throw Refused("invalid code or password");
            account.TotpSecret = null;
            account.RecoveryCodes.Clear();
            return Task.FromResult(None);
        }
    }

    // ---- sessions and devices ----

    public override Task<GetSessionsResponse> GetSessions(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new GetSessionsResponse();
            foreach (var s in Current.Sessions)
                result.Sessions.Add(new SessionInfo
                {
                    Id = s.Id.ToString(),
                    DeviceId = state.DeviceId,
                    DeviceName = state.DeviceName,
                    DeviceOsType = OsType,
                    CreatedAt = new DateTimeOffset(s.CreatedAt).ToUnixTimeSeconds(),
                    LastUsedAt = new DateTimeOffset(s.LastUsedAt).ToUnixTimeSeconds(),
                    LastIpAddress = PeerAddress(context),
                });
            return Task.FromResult(result);
        }
    }

    public override Task<Empty> UnbindDevice(UnbindDeviceRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Password != request.Password) throw Refused("invalid password");
            if (!CheckSecondFactor(account, request.TotpCode)) throw Refused("invalid two-factor code");
            account.BoundDevices.Remove(state.DeviceId);
            account.Sessions.Clear();
            state.SignedIn = null;
            return Task.FromResult(None);
        }
    }

    public override Task<OnlineDevices> GetOnlineDevices(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new OnlineDevices();
            if (state.SignedIn != null)
                result.Devices.Add(new OnlineDeviceInfo
                {
                    DeviceId = state.DeviceId,
                    DeviceName = state.DeviceName,
                    OsType = OsType,
                    IpAddress = PeerAddress(context),
                });
            return Task.FromResult(result);
        }
    }

    public override Task<Empty> KickoutDevice(DeviceRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (request.DeviceId != state.DeviceId || state.SignedIn == null)
                throw new RpcException(new Status(StatusCode.NotFound, "no such device online"));
            state.SignedIn.Sessions.Clear();
            state.SignedIn = null;
            return Task.FromResult(None);
        }
    }
}
