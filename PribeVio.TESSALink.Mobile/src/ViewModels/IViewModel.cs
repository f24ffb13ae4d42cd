using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.ViewModels
{
    /// <summary>
    /// Declaration for required members of any navigable view model.
    /// </summary>
    public interface IViewModel
    {
        /// <Summary>
        /// Perform logic on pages load.
        /// </Summary>
        Task Load(params object[] values);

        /// <summary>
        /// Reports whether the view model's current state is valid.
        /// </summary>
        bool IsValid { get; }
    }
}
