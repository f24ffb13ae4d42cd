/*
 * Contract with one parameterless Hide method for keyboard service implementations.
 */
namespace PribeVio.Ignite.Mobile.Services
{
    public interface IKeyboardService
    {
        void Hide();
    }
}
