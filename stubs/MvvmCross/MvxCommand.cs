// Stand-in for MvvmCross (not served by the package registry here): the commands the view models create.
// Execute runs the action only while CanExecute holds, as the view models rely on.
using System.Windows.Input;

namespace MvvmCross.Commands;

/// <summary>A command whose views can be told that it may have become (un)available.</summary>
public interface IMvxCommand : ICommand
{
    void RaiseCanExecuteChanged();
}

/// <summary>A command without a parameter.</summary>
public class MvxCommand(Action execute, Func<bool>? canExecute = null) : MvxCommand<object?>(_ => execute(), canExecute is null ? null : _ => canExecute());

/// <summary>A command taking a parameter of type <typeparamref name="T"/>.</summary>
public class MvxCommand<T>(Action<T> execute, Func<T, bool>? canExecute = null) : IMvxCommand
{
    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => canExecute?.Invoke(Cast(parameter)) ?? true;

    public void Execute(object? parameter)
    {
        if (CanExecute(parameter))
        {
            execute(Cast(parameter));
        }
    }

    /// <summary>
    /// Another type gives default here; MvvmCross's cast would throw.
    /// </summary>
    private static T Cast(object? parameter) => parameter is T value ? value : default!;

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
