/*
 * Two ICommand adapters for async work. Callers that need to wait await ExecuteAsync, while the
 * explicit ICommand.Execute used by bindings starts the task and hands it to
 * FireAndForgetSafeAsync. The generic class casts the object parameter to T and always reports
 * that it can run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Access.Mobile.Platform.Extensions.Async.Tasks;

namespace Access.Mobile.Platform.Extensions.Async
{
    /// <summary>
    /// A command whose work is a task. Execute from a view does not wait for it, and a failure is
    /// swallowed by FireAndForgetSafeAsync.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// With no predicate given, the command can always run.
        /// </summary>
        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        public Task ExecuteAsync() => _execute();

        /// <summary>
        /// Views query CanExecute again only when this event fires, so call it after anything the
        /// predicate reads has changed.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute();

        void ICommand.Execute(object parameter) => ExecuteAsync().FireAndForgetSafeAsync();
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(T parameter) => true;

        public Task ExecuteAsync(T parameter) => _execute(parameter);

        /// <summary>
        /// A null parameter casts to null for a reference-type T but throws for a non-nullable
        /// value-type T; the same cast is in Execute.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);

        void ICommand.Execute(object parameter) => ExecuteAsync((T)parameter).FireAndForgetSafeAsync();
    }
}
