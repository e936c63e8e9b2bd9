/*
 * Keeps a file-type toggle list in step with the system's file associations and reports each
 * change. The constructor builds one row per extension of the section, each wired to
 * OnItemToggled. Refresh asks FileAssociationService, per extension, whether it is registered and
 * whether it still opens with us, then pushes both flags into the row and rebuilds the summary and
 * overridden note. Single toggles and the bulk commands call Apply, then Refresh, so rows show the
 * state read back rather than the state requested. The outcome then goes to the report callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;

namespace FenleNo.ViewModels;

/// <summary>
/// A toggle-list section of file types. "Select All" and "Select None" act on every listed type.
/// Every toggle applies immediately, and each action and each per-row change is passed to the
/// status callback.
/// </summary>
public sealed partial class FileAssociationSectionViewModel : ObservableObject
{
    private readonly FileAssociationSection _section;
    private readonly Action<string> _report;

    public FileAssociationSectionViewModel(FileAssociationSection section, Action<string> report)
    {
        _section = section;
        _report = report;

        // Rows must exist before RefreshLocalizedText runs, because it ends in Refresh, which
        // syncs every row.
        foreach (var ext in section.Extensions)
            Items.Add(new FileTypeAssociation(ext, OnItemToggled));

        RefreshLocalizedText();
    }

    public ObservableCollection<FileTypeAssociation> Items { get; } = new();

    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _description = "";
    [ObservableProperty] private string _summary = "";

    [ObservableProperty]
    private string _overriddenNote = "";

    [ObservableProperty] private string _selectAllName = "";
    [ObservableProperty] private string _selectNoneName = "";

    /// <summary>The overridden note is collapsed entirely when there is nothing to show.</summary>
    public Visibility OverriddenNoteVisibility =>
        OverriddenNote.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// OverriddenNoteVisibility is computed, so it gets no change event of its own and is raised
    /// here whenever the note changes.
    /// </summary>
    partial void OnOverriddenNoteChanged(string value) => OnPropertyChanged(nameof(OverriddenNoteVisibility));

    public void RefreshLocalizedText()
    {
        Title = Loc.T(_section.TitleKey);
        Description = Loc.T(_section.DescriptionKey);

        // Title is assigned first so the accessible names embed the newly localized title.
        SelectAllName = string.Format(Loc.T("Assoc_SelectAllAccessible"), Title);
        SelectNoneName = string.Format(Loc.T("Assoc_SelectNoneAccessible"), Title);

        Refresh();
    }

    public void Refresh()
    {
        var registered = 0;
        var overridden = 0;
        foreach (var item in Items)
        {
            var isRegistered = FileAssociationService.IsRegistered(item.Extension);
            // A type counts as overridden only if it is registered but no longer opens with us. An
            // unregistered type is never overridden.
            var isOverridden = isRegistered && !FileAssociationService.OpensWithUs(item.Extension);
            item.Sync(isRegistered, isOverridden);

            if (isRegistered) registered++;
            if (isOverridden) overridden++;
        }

        // For example, 3 registered out of 5 rows formats the summary with 3 and 5.
        Summary = string.Format(Loc.T("Assoc_SectionSummary"), registered, Items.Count);
        OverriddenNote = overridden == 0
            ? ""
            : string.Format(Loc.T("Assoc_OverriddenNote"), overridden);
    }

    /// <summary>Selects every type in this section, registering any that are not already.</summary>
    [RelayCommand]
    private void SelectAll() => SetAll(true);

    /// <summary>Deselects every type in this section.</summary>
    [RelayCommand]
    private void SelectNone() => SetAll(false);

    private void SetAll(bool register)
    {
        // Only rows not already in the target state are sent. With 5 rows and 2 selected, Select
        // All sends 3 extensions.
        var extensions = Items.Where(item => item.IsSelected != register)
                              .Select(item => item.Extension)
                              .ToList();
        // When nothing would change, it returns with no registry call, no refresh and no status
        // line.
        if (extensions.Count == 0) return;

        var changed = FileAssociationService.Apply(extensions, register);
        Refresh();
        _report(Describe(changed, extensions.Count, register,
                         string.Format(Loc.T("Assoc_TypeCount"), changed)));
    }

    private void OnItemToggled(FileTypeAssociation item)
    {
        var register = item.IsSelected;
        var changed = FileAssociationService.Apply(new[] { item.Extension }, register);
        Refresh();
        _report(Describe(changed, 1, register, item.Label));
    }

    /// <summary>Turns a registry outcome into a status line.</summary>
    private static string Describe(int changed, int requested, bool register, string subject)
    {
        // Any shortfall reports failure. For example, 2 changed out of 3 requested gives the
        // failed message rather than a partial count.
        if (changed < requested)
            return Loc.T("Assoc_StatusFailed");

        return string.Format(Loc.T(register ? "Assoc_StatusAdded" : "Assoc_StatusRemoved"), subject);
    }
}
