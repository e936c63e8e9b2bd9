using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenleNo.ViewModels;

/// <summary>
/// One row of File Type Associations: a checkbox for an extension FenleNo can open with. Each row owns its toggle
/// callback, which runs whenever the user changes the checkbox.
/// </summary>
public sealed class FileTypeAssociation : ObservableObject
{
  private readonly Action<FileTypeAssociation> _toggled;
  private bool _isSelected;
  private bool _isOverridden;

  public FileTypeAssociation(string extension, Action<FileTypeAssociation> toggled)
  {
    Extension = extension;
    // The dot is prefixed here, so an extension of "txt" gives ".txt".
    Label = "." + extension;
    _toggled = toggled;
  }

  /// <summary>The extension alone (no dot).</summary>
  public string Extension { get; }

  /// <summary>The dotted heading the checkbox carries, e.g. ".txt".</summary>
  public string Label { get; }

  /// <summary>
  /// Whether this application is selected for <see cref="Extension"/>. Two-way: the user's toggle is the setter, and
  /// a changed value invokes the row's toggle callback.
  /// </summary>
  public bool IsSelected
  {
    get => _isSelected;
    set
    {
      // SetProperty returns false when the value is unchanged, so assigning the current state does
      // not invoke the callback.
      if (SetProperty(ref _isSelected, value))
      {
        _toggled(this);
      }
    }
  }

  /// <summary>
  /// Whether a different program is named for <see cref="Extension"/>.
  /// </summary>
  public bool IsOverridden => _isOverridden;

  /// <summary>
  /// The row's name for a screen reader: the bare extension where no other program wins, and the extension plus a
  /// spoken note where a different program wins.
  /// </summary>
  public string AccessibleName =>
    _isOverridden
      ? string.Format(FenleNo.Core.Services.Loc.T("Assoc_TypeOverriddenAccessible"), Label)
      : Label;

  /// <summary>
  /// Apply both states from outside and notify their bindings, without invoking the toggle callback.
  /// </summary>
  internal void Sync(bool registered, bool overridden)
  {
    // Writes the field through SetProperty rather than the IsSelected setter, so refreshing from
    // stored state raises PropertyChanged for the binding but never invokes the toggle callback.
    SetProperty(ref _isSelected, registered, nameof(IsSelected));
    SetProperty(ref _isOverridden, overridden, nameof(IsOverridden));
    // AccessibleName is computed from _isOverridden, so its binding is told to re-read it on every
    // sync, even when nothing changed.
    OnPropertyChanged(nameof(AccessibleName));
  }
}
