/*
 * Declares a settings view model whose only member is a synchronous Load.
 */
namespace PribeVio.TESSALink.ViewModels.Settings
{
    public interface ISettingsViewModel
    {
        void Load();
    }
}
