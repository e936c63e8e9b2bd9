/*
 * Runs the sign-in screen. Enter in an input field invokes the view model's login command, and a
 * switch of the shared app state to logged in navigates to ShellPage. When the view model asks for
 * a second factor, a code dialog is built in code and shown. Buttons open registration,
 * password-reset and disable-2FA dialogs and copy their results back into the view model. Every
 * dialog goes through ShowAsync, whose flag lets only one dialog be open at a time; the two
 * property-change handlers are attached only between OnNavigatedTo and OnNavigatedFrom.
 */
using System;
using System.Threading.Tasks;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

using FenleNo.Core.Services;
namespace FenleNo.Pages;

public sealed partial class LoginPage : Page
{
    public LoginViewModel ViewModel { get; } = App.Services.GetRequiredService<LoginViewModel>();
    /// <summary>
    /// True only while ShowAsync is awaiting a dialog; any request made meanwhile gets
    /// ContentDialogResult.None and no dialog is shown.
    /// </summary>
    bool _dialogOpen;

    readonly AppState _appState = App.Services.GetRequiredService<AppState>();

    public LoginPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Reacts only when IsLoggedIn is raised and is now true, so a sign-out does nothing here. The
    /// navigation is posted to the page's dispatcher queue rather than run inside the notification.
    /// </summary>
    void OnAppStateChanged(object? s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AppState.IsLoggedIn) && _appState.IsLoggedIn)
            DispatcherQueue.TryEnqueue(() => Frame.Navigate(typeof(ShellPage)));
    }

    void OnViewModelChanged(object? s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a change of Show2FA to true opens the dialog; a change back to false is ignored.
        if (e.PropertyName == nameof(LoginViewModel.Show2FA) && ViewModel.Show2FA)
            DispatcherQueue.TryEnqueue(async () => await Show2FADialogAsync());
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The state and the view model outlive the page (a sign-out opens a new one), so the page
        // answers them only while it is shown.
        _appState.PropertyChanged += OnAppStateChanged;
        ViewModel.PropertyChanged += OnViewModelChanged;
        UsernameBox.Focus(FocusState.Programmatic);
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        // Mirrors the subscriptions made in OnNavigatedTo, so a page that is no longer shown stops
        // reacting to state and view-model changes.
        _appState.PropertyChanged -= OnAppStateChanged;
        ViewModel.PropertyChanged -= OnViewModelChanged;
    }

    async Task Show2FADialogAsync()
    {
        var icon = new FontIcon
        {
            Glyph = "\uEA18",
            FontSize = 64,
            Foreground = (Brush)Application.Current.Resources["CDBrandBrush"],
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // Marks the decorative glyph as Raw so screen readers skip it; the title and subtitle
        // carry the meaning.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAccessibilityView(icon, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);

        var title = new TextBlock
        {
            Text = Loc.T("Login_2FA_Title"),
            FontSize = 20,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        var sub = new TextBlock
        {
            Text = Loc.T("Login_2FA_Subtitle"),
            Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"],
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center
        };
        var codeBox = new TextBox
        {
            Header = Loc.T("Login_2FA_Code"),
            PlaceholderText = "000000",
			MaxLength = 64,
            Width = 200,
            FontFamily = new FontFamily("Consolas"),
            FontSize = 20,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(codeBox, Loc.T("Login_2FA_Code"));
        // The two-way binding with a PropertyChanged trigger pushes each keystroke into TwoFACode.
        // TryVerify2FAAsync therefore sees the current text, and setting TwoFACode to an empty
        // string clears the box.
        codeBox.SetBinding(TextBox.TextProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Source = ViewModel,
            Path = new PropertyPath(nameof(LoginViewModel.TwoFACode)),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay,
            UpdateSourceTrigger = Microsoft.UI.Xaml.Data.UpdateSourceTrigger.PropertyChanged
        });
        var error = new InfoBar { Severity = InfoBarSeverity.Error, IsOpen = false, IsClosable = false };
        var panel = new StackPanel { Spacing = 12, Width = 320 };
        panel.Children.Add(icon);
        panel.Children.Add(title);
        panel.Children.Add(sub);
        panel.Children.Add(codeBox);
        panel.Children.Add(error);

        var dialog = new ContentDialog
        {
            Title = Loc.T("Login_2FA_NavTitle"),
            PrimaryButtonText = Loc.T("Login_2FA_Verify"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            Content = panel,
            XamlRoot = XamlRoot,
			RequestedTheme = ThemeService.Effective
		};
		// Verify starts enabled or disabled from the code already held by the view model, then is
		// re-checked on every text change against the box's text.
		dialog.IsPrimaryButtonEnabled = LoginViewModel.Is2FACodeValid(ViewModel.TwoFACode);
		codeBox.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled = LoginViewModel.Is2FACodeValid(codeBox.Text);
		dialog.Opened += (_, _) => codeBox.Focus(FocusState.Programmatic);

		dialog.PrimaryButtonClick += async (sender, args) =>
        {
            // The deferral keeps the dialog waiting while verification is awaited. Cancel is set
            // to true first, so any path except a null result leaves the dialog open; only success
            // clears it and lets the dialog close with the Primary result.
            var deferral = args.GetDeferral();
            args.Cancel = true;
            try
            {
                var err = await ViewModel.TryVerify2FAAsync();
                if (err == null)
                {
                    args.Cancel = false;
                    return;
                }

                // On failure the message is shown in the InfoBar, the code is cleared through the
                // binding and focus returns to the box, so the user can retry without reopening
                // the dialog.
                error.Message = err;
                error.IsOpen = true;
                ViewModel.TwoFACode = "";
                codeBox.Focus(FocusState.Programmatic);
            }
            finally
            {
                // A failure while completing the deferral is logged instead of escaping the async
                // event lambda.
                try { deferral.Complete(); }
                catch (Exception ex) { App.LogException(ex); }
            }
        };

        // Any result other than Primary calls Cancel2FA: the Cancel button, or None from ShowAsync
        // when another dialog is open or showing threw.
        if (await ShowAsync(dialog) != ContentDialogResult.Primary)
            ViewModel.Cancel2FA();
    }

    async void CreateAccount_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Dialogs.RegisterDialog(XamlRoot, ViewModel.Username);
        if (await ShowAsync(dlg) != ContentDialogResult.Primary)
            return;

        // After a successful registration, the email from the dialog replaces the username, the
        // old password and error are cleared, and the dialog's success message is shown before
        // focus moves to the password field.
        ViewModel.Username = dlg.Email;
        ViewModel.Password = "";
        ViewModel.ErrorMessage = "";
        ViewModel.SuccessMessage = dlg.SuccessMessage;
        PasswordField.Focus(FocusState.Programmatic);
    }

    async void ForgotPassword_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Dialogs.ForgotPasswordDialog(XamlRoot, ViewModel.Username);
        if (await ShowAsync(dlg) != ContentDialogResult.Primary)
            return;

        // Unlike registration, a password reset keeps the username as typed and only clears the
        // password and error.
        ViewModel.Password = "";
        ViewModel.ErrorMessage = "";
        ViewModel.SuccessMessage = dlg.SuccessMessage;
        PasswordField.Focus(FocusState.Programmatic);
    }

    async void Disable2FA_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Dialogs.Disable2FAByEmailDialog(XamlRoot, ViewModel.Username);
        if (await ShowAsync(dlg) != ContentDialogResult.Primary)
            return;

        // Disabling 2FA takes the dialog's email as the username but leaves the password field
        // untouched.
        ViewModel.Username = dlg.Email;
        ViewModel.ErrorMessage = "";
        ViewModel.SuccessMessage = dlg.SuccessMessage;
        PasswordField.Focus(FocusState.Programmatic);
    }

    async Task<ContentDialogResult> ShowAsync(ContentDialog dialog)
    {
        // Returning None here, rather than throwing, means callers treat a blocked request like a
        // cancelled dialog.
        if (_dialogOpen)
            return ContentDialogResult.None;

        _dialogOpen = true;
        try
        {
            return await dialog.ShowAsync();
        }
        catch (Exception ex)
        {
            // An exception from showing the dialog is logged and reported as None. The finally
            // block resets the flag on every path, so a failure cannot block later dialogs.
            App.LogException(ex);
            return ContentDialogResult.None;
        }
        finally
        {
            _dialogOpen = false;
        }
    }

    void Input_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // Enter signs in only when the command can execute, so pressing it in a field does nothing
        // while login is unavailable.
        if (e.Key == Windows.System.VirtualKey.Enter && ViewModel.LoginCommand.CanExecute(null))
            ViewModel.LoginCommand.Execute(null);
    }
}
