// Stand-in for Xamarin.CommunityToolkit.ObjectModel AsyncCommand(<T>): an ICommand running a Task-returning
// function as an async void, so the UI thread's SynchronizationContext counts the operation until it ends.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand { }

    public interface IAsyncCommand<T> : ICommand { }

    public class InvalidCommandParameterException : Exception
    {
        public InvalidCommandParameterException(Type expected, Type actual = null)
            : base("Invalid type for parameter. Expected Type " + expected + (actual == null ? "" : ", but received Type " + actual)) { }
    }

    public abstract class BaseAsyncCommand<T>
    {
        readonly Func<T, Task> execute;
        readonly bool allowsMultipleExecutions;
        int executions;

        protected BaseAsyncCommand(Func<T, Task> execute, bool allowsMultipleExecutions)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.allowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsExecuting => Volatile.Read(ref executions) > 0;

        public bool CanExecute(object parameter) => allowsMultipleExecutions || !IsExecuting;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected async void Run(T parameter)
        {
            Interlocked.Increment(ref executions);
            if (!allowsMultipleExecutions) RaiseCanExecuteChanged();
            try
            {
                // This await resumes on the captured context, whereas the real command defaults to
                // continueOnCapturedContext false.
                await execute(parameter);
            }
            finally
            {
                Interlocked.Decrement(ref executions);
                if (!allowsMultipleExecutions) RaiseCanExecuteChanged();
            }
        }
    }

    public class AsyncCommand : BaseAsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task> execute, bool allowsMultipleExecutions = true)
            : base(execute == null ? null : _ => execute(), allowsMultipleExecutions) { }

        public void Execute(object parameter) => Run(parameter);
    }

    public class AsyncCommand<T> : BaseAsyncCommand<T>, IAsyncCommand<T>
    {
        public AsyncCommand(Func<T, Task> execute, bool allowsMultipleExecutions = true)
            : base(execute, allowsMultipleExecutions) { }

        // As the real command: the CommandParameter must be a T (null only for reference types).
        public void Execute(object parameter)
        {
            if (parameter is T value) Run(value);
            else if (parameter == null && default(T) == null) Run(default);
            else throw new InvalidCommandParameterException(typeof(T), parameter?.GetType());
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // Only the namespace is imported by the app (GastosViajeView.PlantillaEvidencias.cs).
    internal static class NamespacePlaceholder { }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    // Only the namespace is imported by the app (GastosViajeView.PlantillaEvidencias.cs).
    internal static class NamespacePlaceholder { }
}
