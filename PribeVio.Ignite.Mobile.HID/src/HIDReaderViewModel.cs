/*
 * Holds the HID reader's state: the chip ids as one string and a status message, both assigned
 * through the base class SetProperty.
 */
using PribeVio.Ignite.ViewModels;

namespace PribeVio.Ignite.Mobile.HID
{
	public class HIDReaderViewModel : ViewModel, IHIDReaderViewModel
	{
		private string _chipIds;
		private string _message;

		public HIDReaderViewModel(ICurrentUser currentUser) : base(currentUser)
		{
		}

		public string ChipIds
		{
			get { return _chipIds; }
			set { SetProperty(ref _chipIds, value); }
		}

		public string Message
		{
			get { return _message; }
			set { SetProperty(ref _message, value); }
		}
	}
}
