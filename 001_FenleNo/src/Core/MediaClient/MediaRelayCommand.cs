using System.Windows.Input;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// A minimal <see cref="ICommand"/> that is always executable and forwards the command
/// parameter to the action given at construction.
/// </summary>
public sealed class MediaRelayCommand(Action<object?> execute) : ICommand
{
    /// <summary>
    /// CanExecute never changes, so handlers are ignored and the event is never raised.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;
    /// <summary>
    /// The parameter is passed through unchanged, including null.
    /// </summary>
    public void Execute(object? parameter) => execute(parameter);
}
