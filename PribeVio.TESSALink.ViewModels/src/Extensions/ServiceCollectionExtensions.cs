/*
 * Registers twelve view model classes with the dependency injection container, each under the
 * interface that consumers ask for. All are added as scoped services, so the container creates one
 * instance per service scope and hands that same instance to everything resolved within the scope.
 * The method changes the collection it receives and returns it, so it must run before the service
 * provider is built.
 */
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using PribeVio.TESSALink.ViewModels.Assets.AssetList;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.Forms;
using PribeVio.TESSALink.ViewModels.Forms.FormDetails;
using PribeVio.TESSALink.ViewModels.Forms.FormList;
using PribeVio.TESSALink.ViewModels.Home;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.MainContents;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.TESSALink.ViewModels.Extensions
{
    /// <summary>
    /// ServiceCollection extensions.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds all view models to the service collection passed an instantiates them in a scoped collection.
        /// </summary>
        /// <param name="serviceCollection">Service collection passed in.</param>
        /// <returns>Service collection passed in.</returns>
        public static IServiceCollection AddViewModels(this IServiceCollection serviceCollection)
        {
            // Resolving the interface, not the class, is what yields this registration, and two
            // resolutions in one scope share a single instance, so state set through one is seen
            // by the other.
            serviceCollection.AddScoped<IAssetListViewModel, AssetListViewModel>();
            serviceCollection.AddScoped<IAssetDetailViewModel, AssetDetailViewModel>();
            serviceCollection.AddScoped<IEditAssetPropertiesViewModel, EditAssetPropertiesViewModel>();
            serviceCollection.AddScoped<IApplyAssetTemplateViewModel, ApplyAssetTemplateViewModel>();
            serviceCollection.AddScoped<IFillFormViewModel, FillFormViewModel>();
            serviceCollection.AddScoped<IFormListViewModel, FormListViewModel>();
            serviceCollection.AddScoped<IFormDetailViewModel, FormDetailViewModel>();
            serviceCollection.AddScoped<IChangeOrderAndPoNumberViewModel, ChangeOrderAndPoNumberViewModel>();
            serviceCollection.AddScoped<IHomeViewModel, HomeViewModel>();
            serviceCollection.AddScoped<ILoginViewModel, LoginViewModel>();
            serviceCollection.AddScoped<IMainContentsViewModel, MainContentsViewModel>();
            serviceCollection.AddScoped<IGenerateLabelViewModel, GenerateLabelViewModel>();
            // Returning the same collection lets a caller chain further registrations onto this
            // call.
            return serviceCollection;
        }
    }
}
