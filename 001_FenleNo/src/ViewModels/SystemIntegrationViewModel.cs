using System.Collections.ObjectModel;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace FenleNo.ViewModels;

/// <summary>
/// Backing view model for the Settings "System Integration" section. It owns the file-association
/// sections and the last status line.
/// </summary>
public sealed partial class SystemIntegrationViewModel : ObservableObject
{
    public ObservableCollection<FileAssociationSectionViewModel> Sections { get; } = new();

    [ObservableProperty] private string _statusMessage = "";

    public SystemIntegrationViewModel()
    {
        // All sections share one Report callback, so the latest action from any section replaces
        // the single status line.
        foreach (var section in FileAssociationCatalog.Sections)
            Sections.Add(new FileAssociationSectionViewModel(section, Report));
    }

    /// <summary>
    /// Re-reads the registry state for every section.
    /// </summary>
    public void Refresh()
    {
        foreach (var section in Sections)
            section.Refresh();
    }

    /// <summary>Re-applies every localized string of the sections.</summary>
    public void RefreshLocalizedText()
    {
        foreach (var section in Sections)
            section.RefreshLocalizedText();

        // The stale status line is cleared because it may be phrased in the previous language.
        StatusMessage = "";
    }

    [RelayCommand]
    private void OpenWindowsDefaultApps() => FileAssociationService.OpenWindowsDefaultApps();

    private void Report(string message) => StatusMessage = message;
}
