/*
 * Collects a file name and content for a webhook rule and passes them to the caller's save
 * callback, which returns either success or an error message. When editing, the fields start from
 * the existing rule and the file name is locked; when adding, the content starts from the given
 * template. The save button stays disabled until both fields contain non-whitespace text, and a
 * failed save keeps the dialog open with the error shown.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;

namespace FenleNo.Dialogs;

/// <summary>Dialog for adding or editing a Webhook rule.</summary>
public sealed partial class WebhookDialog : ContentDialog
{
    private readonly bool _isEdit;
    private readonly Func<WebhookConfig, bool, Task<(bool ok, string? error)>> _save;
    public WebhookDialog(
        XamlRoot xamlRoot,
        WebhookConfig? existing,
        string template,
        Func<WebhookConfig, bool, Task<(bool ok, string? error)>> save)
    {
        _save = save;
        InitializeComponent();
        // The field labels bind T.WH_File and T.WH_Content against the dialog itself.
        DataContext = this;
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        // Edit mode is decided only by a non-null existing rule and is passed to the save callback
        // as its second argument.
        _isEdit = existing is not null;

        Title = Loc.T(_isEdit ? "Webhook_Edit" : "Webhook_Add");
        PrimaryButtonText = Loc.T("Common_Save");
        CloseButtonText = Loc.T("Common_Cancel");

        if (existing is not null)
        {
            FileNameBox.Text = existing.FileName;
            ContentBox.Text = existing.Content;
            FileNameBox.IsReadOnly = true; // identity key
        }
        else
        {
            ContentBox.Text = template;
        }

        FileNameBox.TextChanged += (_, _) => Validate();
        ContentBox.TextChanged += (_, _) => Validate();
        Validate();

        PrimaryButtonClick += OnSave;
    }

    /// <summary>The field labels the XAML binds.</summary>
    public Labels T { get; } = new();

    public sealed class Labels
    {
        public string WH_File => Loc.T("Webhook_File");
        public string WH_Content => Loc.T("Webhook_Content");
    }

    /// <summary>
    /// The file name is trimmed but the content is not, and line endings are normalized:
    /// "a\r\nb\rc" becomes "a\nb\nc". CRLF is replaced first so that it does not turn into two
    /// newlines.
    /// </summary>
    private WebhookConfig Result => new()
    {
        FileName = FileNameBox.Text.Trim(),
        Content = ContentBox.Text.Replace("\r\n", "\n").Replace('\r', '\n'),
    };

    private async void OnSave(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var deferral = args.GetDeferral();
        try
        {
            // The button is disabled while the callback runs to block a second save; Validate in
            // the finally block re-enables it based on the current text.
            IsPrimaryButtonEnabled = false;
            ErrorBar.IsOpen = false;
            var (ok, error) = await _save(Result, _isEdit);
            if (!ok)
            {
                // Cancelling keeps the dialog open so the user can correct the input after the
                // error is shown.
                args.Cancel = true;
                ErrorBar.Message = error;
                ErrorBar.IsOpen = true;
            }
        }
        finally
        {
            Validate();
            deferral.Complete();
        }
    }

    private void Validate()
        => IsPrimaryButtonEnabled = FileNameBox.Text.Trim().Length > 0
                                    && ContentBox.Text.Trim().Length > 0;
}
