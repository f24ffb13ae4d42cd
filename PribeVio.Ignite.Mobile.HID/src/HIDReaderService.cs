/*
 * Shows a popup for an HID chip reader and returns the scanned chip ids as an awaitable result.
 * Read creates a new completion source and popup, and subscribes to the popup's ChipIdsRead event.
 * It then clears any open popups on the main thread and pushes the new one. When ids arrive, they
 * are upper-cased, the popups are closed, and the task completes with them.
 */
using PribeVio.Ignite.Mobile.HID;
using PribeVio.Ignite.Mobile.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.HID
{
	public class HIDReaderService : IHIDReaderService
	{
		private readonly HIDReaderOptions _hidReaderOptions;
		private readonly IHIDReaderViewModel _hidReaderViewModel;
		private readonly IKeyboardService                 _keyboardService;
		private          HIDReaderPopup _hidReaderPopup;
		/// <summary>
		/// Static, so all instances share it; each Read replaces it, and the handler reads
		/// whichever source the field holds when it fires.
		/// </summary>
		private static TaskCompletionSource<string[]> _hidReaderTaskCompletionSource;
		/// <summary>
		/// Lets one ChipIdsRead handler at a time run the upper-casing and queue the close step; it
		/// is released once that work is queued, not when the popup closes.
		/// </summary>
		private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

		public HIDReaderService(IHIDReaderViewModel hidReaderViewModel, IKeyboardService keyboardService, HIDReaderOptions hidReaderOptions = null)
		{
			_keyboardService = keyboardService ?? throw new IgniteException(nameof(keyboardService));
			_hidReaderViewModel = hidReaderViewModel ?? throw new IgniteException(nameof(hidReaderViewModel));
			if (hidReaderOptions == null)
			{
				_hidReaderOptions = new HIDReaderOptions { Message = "Ready to scan chips using HID reader." };
			}
			else
			{
				_hidReaderOptions = hidReaderOptions;
			}
			// Set once here, so the message stays fixed across every Read on this instance.
			_hidReaderViewModel.Message = _hidReaderOptions.Message;
		}

		public Task<string[]> Read()
		{
			_hidReaderTaskCompletionSource = new TaskCompletionSource<string[]>();
			_hidReaderPopup = new HIDReaderPopup(_hidReaderViewModel, _keyboardService);
			_hidReaderPopup.ChipIdsRead += async (chipIds) =>
			{
				await semaphoreSlim.WaitAsync();
				if (chipIds != null)
				{
					for (int i = 0; i < chipIds.Length; i++)
					{
						chipIds[i] = chipIds[i].ToUpperInvariant();
					}
				}
				try
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						// The result is only set while a popup is open; TrySetResult also ignores
						// any later result after the first.
						if (PopupNavigation.Instance.PopupStack.Count > 0)
						{
							try
							{
								await PopupNavigation.Instance.PopAllAsync(false);
							}
							catch (Exception e)
							{
								Console.Write(e);
							}
							// This runs even when closing threw, because the catch only logs.
							_hidReaderTaskCompletionSource.TrySetResult(chipIds);
						}
					});
				}
				finally
				{
					semaphoreSlim.Release();
				}
			};
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					if (PopupNavigation.Instance.PopupStack.Count > 0)
					{
						await PopupNavigation.Instance.PopAllAsync(false);
					}
					await PopupNavigation.Instance.PushAsync(_hidReaderPopup);
				}
				catch (Exception e)
				{
					Console.Write(e);
				}
			});
			// Completes only through the ChipIdsRead handler; nothing here times out or cancels.
			return _hidReaderTaskCompletionSource.Task;
		}
	}
}
