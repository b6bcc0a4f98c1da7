using System.Windows.Input;

namespace Dorveto.Presentation.Mvvm;

/// <summary>A command over a delegate, with an optional can-execute test.</summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null) : this(_ => execute(), canExecute) { }

    public RelayCommand(Action<object?> execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter = null) => _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter = null) => _execute(parameter);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>A command over an asynchronous delegate; a failure goes to <see cref="ErrorHandler"/>.</summary>
public sealed class AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null) : ICommand
{
    /// <summary>Receives the exception of any failing command; the program sets it at start.</summary>
    public static Action<Exception>? ErrorHandler { get; set; }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter = null) => canExecute?.Invoke() ?? true;

    public async void Execute(object? parameter = null) => await ExecuteAsync();

    /// <summary>Runs the command; an exception is handed to <see cref="ErrorHandler"/>, or rethrown when none is set.</summary>
    public async Task ExecuteAsync()
    {
        try
        {
            await execute();
        }
        catch (Exception ex) when (ErrorHandler is not null)
        {
            ErrorHandler(ex);
        }
    }

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
