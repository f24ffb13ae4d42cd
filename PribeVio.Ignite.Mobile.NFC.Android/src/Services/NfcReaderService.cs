/*
 * Reads one NFC tag per call. Read shows a popup bound to a newly resolved view model, subscribes
 * to the plugin's message event, starts listening and awaits a task that the handler later
 * completes. The handler unsubscribes, turns the tag into a one-element or empty array, and then
 * closes all popups. The completion source is a field shared by both methods, so each Read
 * replaces it.
 */
using Android.Content;
using PribeVio.Ignite.Mobile.NFC;
using PribeVio.Ignite.Mobile.NFC.Android.Popups;
using PribeVio.Ignite.Mobile.NFC.Android.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Plugin.NFC;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.NFC.Android.Services
{
    public class NfcReaderService : INfcReaderService
    {
        private readonly IPopupNavigation _popupNavigation;

        private readonly IServiceProvider _serviceProvider;

        private TaskCompletionSource<string[]> _taskCompletionSource;

        public NfcReaderService(IServiceProvider serviceProvider, IPopupNavigation popupNavigation)
        {
            _serviceProvider = serviceProvider;
            _popupNavigation = popupNavigation;
        }

        public bool IsSupported
        {
            get => CrossNFC.IsSupported && CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled;
        }

        /// <summary>
        /// Static, so it can be called without a service instance.
        /// </summary>
        public static void OnNewIntent(Intent intent)
        {
            CrossNFC.OnNewIntent(intent);
        }

        public async Task<string[]> Read()
        {
            if (!IsSupported)
            {
                // NFC that is unsupported, unavailable or disabled returns an empty array without
                // showing the popup.
                return await Task.FromResult(Array.Empty<string>());
            }

            var viewModel = _serviceProvider.GetService<INfcReaderViewModel>();
            var view = new NfcReaderPopup
            {
                BindingContext = viewModel
            };
            await _popupNavigation.PushAsync(view, true);

            // The source is created before listening starts, so the handler always has one to
            // complete. Removing the handler before adding it keeps a single subscription even if
            // an earlier Read left one attached.
            _taskCompletionSource = new TaskCompletionSource<string[]>();
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
            CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            CrossNFC.Current.StartListening();
            return await _taskCompletionSource.Task;
        }

        private void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;

            if (tagInfo is null)
            {
                _taskCompletionSource.SetResult(Array.Empty<string>());
            }
            else if (tagInfo.Identifier is not null)
            {
                // Reverses the identifier bytes and hex-encodes them without dashes. For example,
                // bytes 04 A1 B2 become "B2A104".
                var tagId = BitConverter.ToString(tagInfo.Identifier.Reverse().ToArray()).Replace("-", string.Empty);
                _taskCompletionSource.SetResult(new string[] { tagId.ToUpperInvariant() });
            }
            else if (tagInfo.Records is not null && tagInfo.Records.Any())
            {
                // Only the first record is used, and only when the identifier is null.
                var message = tagInfo.Records.First().Message;
                _taskCompletionSource.SetResult(new string[] { message.ToUpperInvariant() });
            }
            else
            {
                _taskCompletionSource.SetResult(Array.Empty<string>());
            }

            // The result is set first, so the awaiting caller can resume before the popups are
            // closed on the main thread.
            Device.BeginInvokeOnMainThread(async () => {
                await _popupNavigation.PopAllAsync(true);
            });
        }
    }
}
