/*
 * Command contracts adding an awaitable execute and a typed or parameterless availability check to
 * ICommand's members.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Access.Mobile.Platform.Extensions.Async
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        bool CanExecute();
    }

    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);
        bool CanExecute(T parameter);
    }
}
