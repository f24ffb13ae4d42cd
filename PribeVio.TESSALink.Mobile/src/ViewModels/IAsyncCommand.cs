/*
 * An ICommand that also offers a parameterless awaitable execute and a parameterless CanExecute
 * check.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.ViewModels
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        bool CanExecute();
    }
}
