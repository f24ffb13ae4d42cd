/*
 * Holds the app's shared services as static properties on the partial App class, created once when
 * the class is first used and reachable from anywhere as App.X. Reader input flows through the
 * static barcode and tag events, which the RaiseBarcodeRead and RaiseTagRead instance methods
 * fire.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Starts with an empty handler, so raising it before anyone subscribes does not throw a
        /// null reference.
        /// </summary>
        public static event Action<string> OnBarcodeRead = _ => { };
        public static event Action<ContentView> OnOptionPageChanged = _ => { };
        public static event Action<string[]> OnTagRead = _ => { };
        public static AlertService AlertService { get; } = new AlertService();
        /// <summary>
        /// Built with a DefaultApplicationMode, so the session starts in that mode.
        /// </summary>
        public static ICurrentSessionService CurrentSessionService { get; } = new CurrentSessionService(new DefaultApplicationMode());

        /// <summary>
        /// Settable, unlike most services here, so the signed-in user object can be replaced
        /// outright.
        /// </summary>
        public static ICurrentUser CurrentUser { get; set; } = new CurrentUser();

        public static IFilePickerService FilePickerService { get; } = new PribeVio.TESSALink.Mobile.Services.FilePickerService();
        public static GeolocationService GeolocationService { get; set; } = new GeolocationService();
        /// <summary>
        /// Starts as an empty array rather than null, so readers can iterate it right away.
        /// </summary>
        public static string[] MyListAssetIds { get; set; } = new string[] {};
        public static INavigationService NavigationService { get; } = new ViewNavigationService();

        public static IPhotoCaptureService PhotoCaptureService { get; } = new PribeVio.TESSALink.Mobile.Services.PhotoCaptureService();

        /// <summary>
        /// The private setter means only App code can swap the connection manager.
        /// </summary>
        public static ReaderConnectionManager ReaderConnectionManager { get; private set; } = new ReaderConnectionManager();
        public static ISignatureCaptureService SignatureCaptureService { get; } = new PribeVio.TESSALink.Mobile.Services.SignatureCaptureService();
        public static TranslationService TranslationService { get; } = new TranslationService();

        /// <summary>
        /// Readers report a scanned barcode here; every OnBarcodeRead subscriber receives it.
        /// </summary>
        public void RaiseBarcodeRead(string barcode)
        {
            // The event is static, so raising it from any App instance reaches every subscriber.
            OnBarcodeRead(barcode);
        }

        /// <summary>
        /// Readers report the chip ids read in one pass here; every OnTagRead subscriber receives them.
        /// </summary>
        public void RaiseTagRead(string[] tags)
        {
            OnTagRead(tags);
        }
    }
}
