/*
 * Adapts an action and an optional guard to WPF's ICommand, ignoring the parameter;
 * CanExecuteChanged subscribes to CommandManager.RequerySuggested, so WPF re-queries the guard
 * after its own input events.
 */
using System.Windows.Input;

namespace ModelInspector.Infrastructure;

/// <summary>
/// Synchronous counterpart of <see cref="AsyncRelayCommand"/>.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter)
    {
        // The guard is checked again here, so a call made from code runs nothing while the guard
        // is false.
        if (CanExecute(parameter)) _execute();
    }
}
