/*
 * Wraps an async delegate as a WPF ICommand. Execute checks CanExecute and sets a running flag
 * that makes CanExecute false, so the command cannot re-enter while it awaits. It asks
 * CommandManager to requery so that bound controls update. Cancellation is ignored, and any other
 * exception is logged and shown in a dialog. The finally block clears the flag and requeries
 * again.
 */
using System.Windows.Input;

namespace ModelInspector.Infrastructure;

/// <summary>
/// Command that reports failures instead of crashing the WPF dispatcher.
/// </summary>
public sealed class AsyncRelayCommand : ICommand
{
    private readonly Func<object?, Task> _execute;
    private readonly Predicate<object?>? _canExecute;
    private bool _isRunning;

    public AsyncRelayCommand(Func<object?, Task> execute, Predicate<object?>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <summary>
    /// Adapts parameterless delegates by ignoring the parameter, and a null canExecute stays null,
    /// so CanExecute then depends only on the running flag.
    /// </summary>
    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
        : this(_ => execute(), canExecute == null ? null : _ => canExecute()) { }

    public event EventHandler? CanExecuteChanged
    {
        // Handlers are attached to CommandManager.RequerySuggested, so enablement is re-evaluated
        // whenever WPF requeries, not only when this command changes.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter)
        => !_isRunning && (_canExecute?.Invoke(parameter) ?? true);

    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter)) return;

        _isRunning = true;
        CommandManager.InvalidateRequerySuggested();

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so when the command is started
            // from a WPF control the catch and finally blocks run on the dispatcher thread.
            await _execute(parameter).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is not an error.
        }
        catch (Exception ex)
        {
            Log.Error("Command failed", ex);
            UserNotifier.ShowError("The operation could not be completed", ex);
        }
        finally
        {
            _isRunning = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
