using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

public partial class LoginViewModel
{
    /// <summary>
    /// Sign in with a Xunlei account: the browser authorises through the loopback OAuth flow, and
    /// the Xunlei tokens are exchanged for this app's token (LoginWithThirdPartyAccount).
    /// </summary>
    [RelayCommand]
    private async Task SignInWithXunleiAsync()
    {
        if (IsBusy)
            return;
        IsBusy = true;
        ErrorMessage = "";
        SuccessMessage = "";
        try
        {
            var tokens = await App.Services.GetRequiredService<OAuthLoopbackService>()
                .AuthorizeAsync("xunlei", TimeSpan.FromMinutes(5));
            if (tokens is null)
                return;

            var (ok, jwt, error) = await _grpc.LoginWithThirdPartyAccountAsync(
                "xunlei", tokens.RefreshToken, tokens.AccessToken, tokens.ExpiresIn, SyncToCloud);
            if (!ok)
            {
                ErrorMessage = Describe(error);
                return;
            }
            _grpc.SetToken(jwt);
            Complete(jwt);
        }
        catch (OperationCanceledException) { }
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
}
