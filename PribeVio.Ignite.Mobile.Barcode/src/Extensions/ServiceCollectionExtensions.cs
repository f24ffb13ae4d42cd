/*
 * Registers the camera barcode reader as one shared service, and registers the caller's options
 * when they are given so the container passes them to the reader's constructor.
 */
using PribeVio.Ignite.Mobile.Barcode;

using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Mobile.Barcode.Extensions
{
    public static class ServiceCollectionExtensions
    {
        #region Public Methods

        public static IServiceCollection AddBarcodeReader(this IServiceCollection serviceCollection, BarcodeReaderOptions barcodeReaderOptions = null)
        {
            // Options are registered only when given; otherwise the service falls back to its own
            // defaults.
            serviceCollection.AddSingleton<IBarcodeReaderService, BarcodeReaderService>();
            if (barcodeReaderOptions != null)
            {
                serviceCollection.AddSingleton(barcodeReaderOptions);
            }

            // Returns the same collection so further registrations can be chained.
            return serviceCollection;
        }

        #endregion Public Methods
    }
}
