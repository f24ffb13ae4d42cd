/*
 * Declares navigation that registers page types under string keys and opens them with a view
 * model, either normally or modally, optionally with a parameter, and exposes an event carrying a
 * ViewModel.
 */
using System;
using System.Threading.Tasks;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Navigation between views registered by key, each shown with its view model.
    /// </summary>
    public interface INavigationService
    {
        event Action<ViewModel> ChangedViewModel;

        /// <summary>
        /// Registers the page type that pageKey stands for, which the navigate methods then take as
        /// their pageKey.
        /// </summary>
        void Configure(string pageKey, Type pageType);

        Task GoBack();

        Task NavigateAsync(string pageKey, ViewModel viewModel, bool animated = true);

        Task NavigateAsync(string pageKey, ViewModel viewModel, object parameter, bool animated = true);

        Task NavigateModalAsync(string pageKey, ViewModel viewModel, bool animated = true);

        Task NavigateModalAsync(string pageKey, ViewModel viewModel, object parameter, bool animated = true);
    }
}
