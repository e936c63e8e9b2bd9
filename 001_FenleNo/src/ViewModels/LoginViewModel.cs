using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

/// <summary>
/// Sign-in: user name and password give a device token (GetToken), then the engine signs in
/// (Login). An account with two-factor sign-in is refused by GetToken with a 2FA error; the page
/// then asks for the code and <see cref="TryVerify2FAAsync"/> signs in with it (LoginWith2FA).
/// Success sets AppState.IsLoggedIn, which the login page answers by opening the shell.
/// </summary>
public partial class LoginViewModel : ObservableObject
{
    /// <summary>
    /// Words the backend's refusal carries when the account needs a second factor ("2FA required",
    /// "two-factor code required"); matched without regard to case.
    /// </summary>
    private static readonly string[] TwoFactorMarkers = ["2FA", "two-factor"];

    private readonly GrpcClientService _grpc;
    private readonly AppState _appState;

    public LoginViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _appState = App.Services.GetRequiredService<AppState>();
    }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _username = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _password = "";

    /// <summary>Whether the engine keeps this account's data in sync with the cloud.</summary>
    [ObservableProperty]
    private bool _syncToCloud = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotBusy))]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private bool _isBusy;

    public bool IsNotBusy => !IsBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string _errorMessage = "";

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSuccess))]
    private string _successMessage = "";

    public bool HasSuccess => !string.IsNullOrEmpty(SuccessMessage);

    /// <summary>True while the account waits for its two-factor code.</summary>
    [ObservableProperty]
    private bool _show2FA;

    [ObservableProperty]
    private string _twoFACode = "";

    /// <summary>
    /// A six-digit authenticator code, or a recovery code (8 to 64 letters, digits and dashes).
    /// Spaces around the code are ignored.
    /// </summary>
    public static bool Is2FACodeValid(string? code)
    {
        var text = code?.Trim() ?? "";
        if (text.Length == 6 && text.All(char.IsAsciiDigit))
            return true;
        return text.Length is >= 8 and <= 64 && text.All(c => char.IsAsciiLetterOrDigit(c) || c == '-');
    }

    /// <summary>True when a refused sign-in asks for the second factor rather than failing.</summary>
    public static bool IsTwoFactorRequired(string? error)
        => error is not null && TwoFactorMarkers.Any(m => error.Contains(m, StringComparison.OrdinalIgnoreCase));

    private bool CanLogin() => !IsBusy && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrEmpty(Password);

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task LoginAsync()
    {
        IsBusy = true;
        ErrorMessage = "";
        SuccessMessage = "";
        try
        {
            var user = Username.Trim();
            var (ok, token, error) = await _grpc.GetTokenAsync(user, Password);
            if (!ok)
            {
                if (IsTwoFactorRequired(error))
                {
                    TwoFACode = "";
                    Show2FA = true;
                    return;
                }
                ErrorMessage = Describe(error);
                return;
            }

            _grpc.SetToken(token);
            var (signedIn, loginError) = await _grpc.LoginAsync(user, Password, SyncToCloud);
            if (!signedIn)
            {
                ErrorMessage = Describe(loginError);
                return;
            }
            Complete(token!);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            ErrorMessage = Describe(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Signs in with the two-factor code. Returns null on success, else the message to show (the
    /// dialog stays open for another try).
    /// </summary>
    public async Task<string?> TryVerify2FAAsync()
    {
        if (!Is2FACodeValid(TwoFACode))
            return Loc.T("Login_RequestFailed");

        IsBusy = true;
        try
        {
            var (ok, token, error) = await _grpc.LoginWith2FAAsync(Username.Trim(), Password, TwoFACode.Trim(), SyncToCloud);
            if (!ok)
                return Describe(error);

            Show2FA = false;
            _grpc.SetToken(token);
            Complete(token!);
            return null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>The code prompt was dismissed: the pending sign-in is dropped.</summary>
    public void Cancel2FA()
    {
        Show2FA = false;
        TwoFACode = "";
    }

    private void Complete(string token)
    {
        _appState.DeviceToken = token;
        Password = "";
        TwoFACode = "";
        // Set last: the login page navigates to the shell when it turns true.
        _appState.IsLoggedIn = true;
    }

    /// <summary>The backend's message made readable; an empty one gets the generic text.</summary>
    private static string Describe(string? error)
    {
        var text = GrpcErrorMessage.Describe(error);
        return text.Length > 0 ? text : Loc.T("Login_RequestFailed");
    }
}
