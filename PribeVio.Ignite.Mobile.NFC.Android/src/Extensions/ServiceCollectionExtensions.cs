/*
 * Registers the NFC reader in dependency injection, after initializing the popup library and the
 * NFC plugin with the given activity. The reader service is a singleton, its view model is
 * transient, and a single options instance is shared by every view model.
 */
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite.Mobile.NFC.Android.Services;
using PribeVio.Ignite.Mobile.NFC.Android.ViewModels;
using Rg.Plugins.Popup;
using Android.OS;
using Android.App;
using Plugin.NFC;

namespace PribeVio.Ignite.Mobile.NFC.Android.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddNfcReaderServices(
            this IServiceCollection serviceCollection, Activity activity, Bundle bundle, NfcReaderOptions NfcReaderOptions = null)
        {
            Popup.Init(activity, bundle);
            CrossNFC.Init(activity);

            return serviceCollection.AddSingleton<INfcReaderService, NfcReaderService>()
                .AddTransient<INfcReaderViewModel, NfcReaderViewModel>()
                .AddSingleton(NfcReaderOptions ?? new NfcReaderOptions());
        }
    }
}
