using FenleNo.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace FenleNo.Dialogs;

/// <summary>
/// Conflict-resolution dialog. Decides how to handle a name collision (overwrite, rename or
/// skip) and offers a scope option depending on the kind of conflict:
///
/// - per item:  "Apply to all" remaining conflicts.
/// - recursive: the decision also applies to the folder's contents.
///
/// The options are selected by tapping a card; the primary button confirms the selection.
/// </summary>
public sealed partial class ConflictResolutionDialog : ContentDialog
{
    private enum Card { Overwrite, Rename, Skip }

    private readonly bool _perItem;
    private Card _selected = Card.Rename;

    /// <summary>Final decision. Valid only if <see cref="Confirmed"/> is true.</summary>
    public ConflictChoice Result { get; private set; } = ConflictChoice.Skip;

    /// <summary>
    /// A file name clash: the checkbox means "apply to all remaining conflicts" and starts
    /// unchecked.
    /// </summary>
    public ConflictResolutionDialog(XamlRoot xamlRoot, string fileName, ConflictOperation operation = ConflictOperation.Copied)
        : this(xamlRoot, operation, perItem: true)
    {
        IntroText.Text = Loc.T("Files_ConflictFileExists");
        FileNameText.Text = fileName;
        FileNameText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// constructor for the folder conflict: applies to the item only or to its whole
    /// subtree (checkbox set by default).
    /// </summary>
    public ConflictResolutionDialog(XamlRoot xamlRoot, ConflictOperation operation)
        : this(xamlRoot, operation, perItem: false)
    {
        IntroText.Text = Loc.T("Files_ConflictDescription");
    }

    /// <summary>
    /// Both public constructors end here; the title, descriptions and initial highlight are set in
    /// one place.
    /// </summary>
    private ConflictResolutionDialog(XamlRoot xamlRoot, ConflictOperation operation, bool perItem)
    {
        InitializeComponent();

        XamlRoot = xamlRoot;
        // Theme follows the app, never the OS.
        RequestedTheme = Core.Services.ThemeService.Effective;
        _perItem = perItem;

        Title = Loc.T("Files_ConflictTitle");
        PrimaryButtonText = Loc.T("Files_ConflictContinue");
        CloseButtonText = Loc.T("Common_Cancel");

        // The verb in the descriptions follows the operation that created the conflict.
        var verb = operation switch
        {
            ConflictOperation.Moved => Loc.T("Files_ConflictVerbMoved"),
            ConflictOperation.Uploaded => Loc.T("Files_ConflictVerbUploaded"),
            ConflictOperation.Downloaded => Loc.T("Files_ConflictVerbDownloaded"),
            _ => Loc.T("Files_ConflictVerbCopied"),
        };
        // The localized templates are expected to contain a {0} slot that receives the operation
        // verb.
        OverwriteDesc.Text = string.Format(Loc.T("Files_ConflictOverwriteDesc"), verb);
        RenameDesc.Text = string.Format(Loc.T("Files_ConflictRenameDesc"), verb);
        ApplyAllCheck.Content = Loc.T(perItem ? "Files_ConflictApplyToAll" : "Files_ConflictRecursive");
        // The hint only explains the recursive option; in per-item mode it is emptied and
        // collapsed.
        ApplyAllHint.Text = perItem ? "" : Loc.T("Files_ConflictRecursiveDesc");
        ApplyAllHint.Visibility = perItem ? Visibility.Collapsed : Visibility.Visible;

        // Per-item default: apply to all unchecked; recursive default: checked.
        ApplyAllCheck.IsChecked = !perItem;

        // Paints the cards for the default Rename choice before the first show; the XAML leaves
        // every tick collapsed.
        ApplySelection();

        // Commit runs only on the primary button, so Cancel or closing leaves Confirmed false and
        // Result at Skip.
        PrimaryButtonClick += (_, _) => Commit();
    }

    /// <summary>True if the user decided (false on Cancel/close).</summary>
    public bool Confirmed { get; private set; }

    /// <summary>Per-item dialog only: apply to all remaining sequentially.</summary>
    public bool ApplyToAll { get; private set; }

    /// <summary>
    /// Recursive dialog only: the decision also applies to the folder's contents.
    /// </summary>
    public bool Recursive { get; private set; }

    /// <summary>
    /// decision as policy value: 0 = Overwrite, 1 = Rename, 2 = Skip.
    /// </summary>
    public int PolicyValue => Result switch
    {
        ConflictChoice.Overwrite or ConflictChoice.OverwriteAll => 0,
        ConflictChoice.Rename => 1,
        _ => 2,
    };

    /// <summary>Shows an inline error (e.g. failure applying the decision) without closing.</summary>
    public void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnChoiceClick(object sender, RoutedEventArgs e)
    {
        // Any sender other than the Overwrite or Skip card counts as Rename.
        _selected = sender == OverwriteCard ? Card.Overwrite
                  : sender == SkipCard ? Card.Skip
                  : Card.Rename;
        ApplySelection();
    }

    /// <summary>
    /// highlights the chosen option and updates the a11y state of the 3 cards (accent
    /// border + `CDBrandSurfaceBrush` background, tick ON only in the chosen one).
    /// </summary>
    private void ApplySelection()
    {
        var res = Microsoft.UI.Xaml.Application.Current.Resources;

        ApplyCardStyle(OverwriteCard, OverwriteTick, "Files_ConflictOverwrite", _selected == Card.Overwrite, res);
        ApplyCardStyle(RenameCard, RenameTick, "Files_ConflictRename", _selected == Card.Rename, res);
        ApplyCardStyle(SkipCard, SkipTick, "Files_ConflictSkip", _selected == Card.Skip, res);
    }

    private static void ApplyCardStyle(Button card, FontIcon tick, string titleKey, bool selected, Microsoft.UI.Xaml.ResourceDictionary res)
    {
        card.Background = (Microsoft.UI.Xaml.Media.Brush)res[selected ? "CDBrandSurfaceBrush" : "CDSurfaceVariantBrush"];
        // Every card keeps the brand border brush; only the thickness (0 vs 1.5) shows the
        // selection.
        card.BorderBrush = (Microsoft.UI.Xaml.Media.Brush)res["CDBrandBrush"];
        card.BorderThickness = new Thickness(selected ? 1.5 : 0);
        tick.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;

        // Accessible name carries the spoken state "Selected", reinforcing the tick.
        var title = Loc.T(titleKey);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(card, selected
            ? title + ", " + Loc.T("Files_ConflictSelected")
            : title);
    }

    private void Commit()
    {
        var applyAll = ApplyAllCheck.IsChecked == true;

        Result = _selected switch
        {
            Card.Overwrite => _perItem && applyAll ? ConflictChoice.OverwriteAll : ConflictChoice.Overwrite,
            Card.Skip => _perItem && applyAll ? ConflictChoice.SkipAll : ConflictChoice.Skip,
            _ => ConflictChoice.Rename,
        };
        // ApplyToAll and Recursive are never both true: _perItem decides which one the checkbox
        // feeds.
        ApplyToAll = _perItem && applyAll;
        Recursive = !_perItem && applyAll;

        Confirmed = true;
    }
}
