/*
 * Asks for a new name for a file or folder and shows a coloured icon for its kind. Rename is
 * enabled only for a valid name that differs from the current one. OnNameChanged checks each edit
 * with FileNameValidator, and the primary button copies the text into Result. The name-only
 * constructor builds a minimal FileItem so that both constructors share one setup path.
 */
using System;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Dialogs;

public sealed partial class RenameDialog : ContentDialog
{
    /// <summary>
    /// Stays null when the dialog is cancelled; after Rename it holds the box text exactly as
    /// typed, untrimmed.
    /// </summary>
    public string? Result { get; private set; }

    private readonly string _originalName;

    /// <summary>Creates a dialog without a <see cref="FileItem"/>, from a name only.</summary>
    public RenameDialog(XamlRoot xamlRoot, string currentName, bool isDirectory = false)
        : this(xamlRoot, Synthesise(currentName, isDirectory)) { }

    public RenameDialog(XamlRoot xamlRoot, FileItem file)
    {
        InitializeComponent();

        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;

        _originalName = file.Name;

        Title = Loc.T("Files_RenameTitle");
        PrimaryButtonText = Loc.T("Files_Rename");
        CloseButtonText = Loc.T("Common_Cancel");

        KindGlyph.Glyph = file.Icon;
        // IconBrushFor returns a resource key, which is looked up in the application resources and
        // cast to Brush.
        KindGlyph.Foreground = (Brush)Application.Current.Resources[IconBrushFor(file)];
        KindLabel.Text = Loc.T(file.IsDirectory ? "Files_RenameFolder" : "Files_RenameFile");

        NameBox.Text = file.Name;

        Opened += (_, _) =>
        {
            NameBox.Focus(FocusState.Programmatic);
            NameBox.SelectAll();
        };

        PrimaryButtonClick += (_, _) => Result = NameBox.Text;
    }

    private void OnNameChanged(object sender, TextChangedEventArgs e)
    {
        string name = NameBox.Text;
        string? problem = FileNameValidator.Problem(name);

        ErrorText.Text = problem is null ? "" : Loc.T(problem);
        ErrorText.Visibility = problem is null ? Visibility.Collapsed : Visibility.Visible;

        // The comparison is ordinal, so a case-only change counts as a new name: changing
        // "Report.txt" to "report.txt" enables Rename, while retyping "Report.txt" does not.
        IsPrimaryButtonEnabled = name.Length > 0
                                 && problem is null
                                 && !string.Equals(name, _originalName, StringComparison.Ordinal);
    }

    private static string IconBrushFor(FileItem file)
    {
        // Folders are coloured by encryption state only; files are coloured by lower-cased
        // extension, and anything unlisted, including no extension, gets the slate brush.
        if (file.IsDirectory)
            return file.IsEncrypted ? "CDAccentOrangeBrush" : "CDAccentBlueBrush";

        return file.FileType.ToLowerInvariant() switch
        {
            "mp4" or "mkv" or "avi" or "mov" or "wmv"                         => "CDAccentPurpleBrush",
            "mp3" or "aac" or "wav" or "m4a" or "flac"                        => "CDAccentPinkBrush",
            "jpg" or "jpeg" or "png" or "gif" or "webp" or "bmp"              => "CDAccentGreenBrush",
            "pdf"                                                             => "CDAccentRedBrush",
            _                                                                 => "CDAccentSlateBrush",
        };
    }

    /// <summary>
    /// Derives the type from the name: "Movie.MP4" gives ".MP4", which is trimmed to "MP4" and
    /// lowered to "mp4", which IconBrushFor maps to purple; a name without an extension gives an
    /// empty type.
    /// </summary>
    private static FileItem Synthesise(string name, bool isDirectory)
        => new()
        {
            Name = name,
            IsDirectory = isDirectory,
            FileType = System.IO.Path.GetExtension(name).TrimStart('.').ToLowerInvariant(),
        };
}
