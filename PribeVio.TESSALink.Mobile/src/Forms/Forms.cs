/*
 * Code-behind for the form list page, a notes popup and a signature page, plus a view model
 * holding signature bytes. FormListView takes its view model from BindingContext when it appears.
 * It then subscribes to that view model's refresh, scan and load events and to the app-wide
 * barcode and tag reader events, and forwards reads into search calls. When it disappears it
 * detaches those handlers, unless a chip read is in progress. Its lookup popups are configured
 * with FormListViewModel property names. SignatureView only saves after Sign was pressed, and it
 * writes the editor's image bytes to a file under the work directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels.Forms.FormList;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Forms
{
	public partial class FormListView : RootContentPage
	{
		/// <summary>
		/// Set on each appearance from BindingContext and used by every handler afterwards.
		/// </summary>
		IFormListViewModel _formListViewModel;
		/// <summary>
		/// Obtained by reflection in the constructor. Its ScrollY is used to keep the list position
		/// after data reloads.
		/// </summary>
		Syncfusion.ListView.XForms.ExtendedScrollView scrollview;
		/// <summary>
		/// True while ReadTag is awaited, so Disappearing keeps the App reader handlers attached
		/// and the tag result still reaches SearchByTag.
		/// </summary>
		bool isReadingChip = false;

		public FormListView()
		{
			InitializeComponent();
			// Reads the list view's VisualContainer and its ScrollOwner by property name via
			// reflection. First throws if either property name is not found.
			var view = listView.GetType().GetRuntimeProperties().First(p => p.Name == "VisualContainer").GetValue(listView)
				as Syncfusion.ListView.XForms.VisualContainer;
			scrollview = view.GetType().GetRuntimeProperties().First(x => x.Name == "ScrollOwner").GetValue(view) 
				as Syncfusion.ListView.XForms.ExtendedScrollView;

			this.Appearing += FormListView_Appearing;
			this.Disappearing += FormListView_Disappearing;
		}

		void FormListView_Appearing(object sender, EventArgs e)
		{
			_formListViewModel = (IFormListViewModel)BindingContext;
			if (_formListViewModel == null)
				return;

			// Removing before adding keeps exactly one RefreshRequested subscription across
			// repeated appearances.
			_formListViewModel.RefreshRequested -= FormListViewModel_RefreshRequested;
			_formListViewModel.RefreshRequested += FormListViewModel_RefreshRequested;
			// These handlers are added on every appearance without a prior removal. The App reader
			// events are removed first, as they may still be attached from a chip read.
			_formListViewModel.ScanBarcode += FormListViewModel_ScanBarcode;
			_formListViewModel.ScanChip += FormListViewModel_ScanChip;
			_formListViewModel.DataLoaded += FormListViewModel_DataLoaded;
			_formListViewModel.Load();

			App.OnBarcodeRead -= TagReader_OnBarcodeRead;
			App.OnTagRead -= TagReader_OnTagRead;
			App.OnBarcodeRead += TagReader_OnBarcodeRead;
			App.OnTagRead += TagReader_OnTagRead;
		}

		private void FormListViewModel_DataLoaded()
		{
			// Scrolls to the scroll viewer's current ScrollY without animation, so a reload leaves
			// the user at the same offset.
			listView.ScrollTo(scrollview.ScrollY, false);
		}

		void FormListView_Disappearing(object sender, EventArgs e)
		{			
			if (_formListViewModel != null)
			{
				_formListViewModel.ScanBarcode -= FormListViewModel_ScanBarcode;
				_formListViewModel.RefreshRequested -= FormListViewModel_RefreshRequested;
				_formListViewModel.ScanChip -= FormListViewModel_ScanChip;
			}

			// While a chip read is pending, the reader handlers stay attached so the result is not
			// lost.
			if (!isReadingChip)
			{
				App.OnBarcodeRead -= TagReader_OnBarcodeRead;
				App.OnTagRead -= TagReader_OnTagRead;
			}
		}

		void FormListViewModel_RefreshRequested()
		{
			// Runs Refresh on the main thread regardless of which thread raised RefreshRequested.
			Device.BeginInvokeOnMainThread(async () =>
			{
				_formListViewModel.Refresh();
			});
		}

		async void FormListViewModel_ScanBarcode()
		{
			var barcode = await App.TagReader.ReadBarcode();
			// A cancelled or empty scan does not trigger a search.
			if (!string.IsNullOrEmpty(barcode))
			{
				_formListViewModel.SearchByBarcode(barcode);
			}
		}

		async void FormListViewModel_ScanChip()
		{
			isReadingChip = true;
			// The returned value is discarded. Tag data arrives through App.OnTagRead and
			// TagReader_OnTagRead instead.
			await App.TagReader.ReadTag();
			isReadingChip = false;
		}

		async void ShowContextPopup(object sender, EventArgs e)
		{
			var lookupViewModel = new LookupViewModel()
			{
				CallingPageBindingContext = this.BindingContext as ViewModel,
				ValueProperty = nameof(FormListViewModel.Context),
				ListDataProperty = nameof(FormListViewModel.ContextTenants),
			};

			// Once a context tenant is chosen, the owner list is reloaded.
			lookupViewModel.OnItemSelected += () =>
			{
				_formListViewModel.LoadOwners();
			};

			lookupViewModel.Load();

			await Navigation.PushPopupAsync(new ContextTenantPopup { BindingContext = lookupViewModel }, true);
		}

		async void ShowFormStatusPopup(object sender, EventArgs e)
        {
			// The status popup binds directly to the page's own view model.
			await Navigation.PushPopupAsync(new FormStatusPopup { BindingContext = this.BindingContext }, true);
        }

		async void ShowFormTemplatePopup(object sender, EventArgs e)
		{
			var lookupViewModel = new LookupViewModel()
			{
				CallingPageBindingContext = this.BindingContext as ViewModel,
				ValueProperty = nameof(FormListViewModel.FormTemplateSearchCriteria),
				ListDataProperty = nameof(FormListViewModel.FormTemplates),
			};

			lookupViewModel.Load();

			await Navigation.PushPopupAsync(new FormTemplatePopup { BindingContext = lookupViewModel }, true);
		}

		private async void ShowLocationPopup(object sender, EventArgs e)
		{
			var viewModel = new LocationPopupViewModel(App.CurrentUser, App.CurrentSessionService) 
			{
				Locations = ((FormListViewModel)BindingContext).Locations,
				ShowLastSelected = false
			};

			// The selected location is stored as an IdNameValueObject made from its entity Id and
			// Name.
			viewModel.LocationSelected += (ILocation location) => 
			{
				((FormListViewModel)BindingContext).LocationSearchCriteria = IdNameValueObject.CreateNew(((DomainEntity)location).Id, location.Name);
			};

			await Navigation.PushPopupAsync(new LocationPopup { BindingContext = viewModel }, true);
		}

        private async void ShowOwnerPopup(object sender, EventArgs e)
        {
			// ShowLastSelected is false, so the popup does not offer the previous choice.
			var lookupViewModel = new OwnerPopupViewModel(App.CurrentSessionService)
			{
				CallingPageBindingContext = this.BindingContext as ViewModel,
				ValueProperty = nameof(FormListViewModel.OwnerSearchCriteria),
				ListDataProperty = nameof(FormListViewModel.Owners),
				ShowLastSelected = false
			};

			lookupViewModel.Load();

			await Navigation.PushPopupAsync(new OwnerPopup { BindingContext = lookupViewModel }, true);
		}

		private void TagReader_OnBarcodeRead(string barcode)
		{
			_formListViewModel.SearchByBarcode(barcode);
		}

		private void TagReader_OnTagRead(params string[] tag)
		{
			_formListViewModel.SearchByTag(tag);
		}

		private void OnDateSelected(object sender, DateChangedEventArgs e)
		{
			// Applies the preferred date format to the picker after each change. Without a
			// preference, the picker keeps its current Format.
			DateFormatPreference dateFormat = App.CurrentSessionService.GetDateFormatPreference();

			if (dateFormat != null && !string.IsNullOrEmpty(dateFormat.GeneralDateFormat))
				((DatePicker)sender).Format = dateFormat.GeneralDateFormat;
		}
	}

	

	public partial class NotesPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
		public NotesPopup()
		{
			InitializeComponent();

			Appearing += NotesPopup_Appearing;
			this.BindingContextChanged += NotesPopup_BindingContextChanged;
		}

		private void NotesPopup_Appearing(object sender, EventArgs e)
		{
		}

		private void NotesPopup_BindingContextChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Exposes the XAML editor so callers can read or set the notes text.
		/// </summary>
		public Editor NotesEditor => notesEditor;

		private async void Clicked(object sender, EventArgs e)
		{
			// Closes every open popup without animation, and only when at least one is open.
			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
			{
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
			}
		}
	}

	public partial class SignatureView : ContentPage
	{
		/// <summary>
		/// Set by Sign and cleared after a save or reset. ViewModel_OnSaveRequested checks it
		/// before saving.
		/// </summary>
		bool hasSigned = false;

		public SignatureView()
		{
			InitializeComponent();

			Appearing += SignatureView_Appearing;
			signaturePad.ToolbarSettings.IsVisible = false;
			signaturePad.ImageSaving += ImageEditor_ImageSaving;
		}

		private void SignatureView_Appearing(object sender, EventArgs e)
		{
			((ImageEditorViewModel)BindingContext).OnSaveRequested += ViewModel_OnSaveRequested;
			signaturePad.ToolbarSettings.IsVisible = false;
			signaturePad.SetToolbarItemVisibility("Reset, Undo, Redo", true);
			hasSigned = false;
			signaturePad.Reset();
		}

		private void ViewModel_OnSaveRequested()
		{
			if (hasSigned)
			{
				// Save raises ImageSaving, where the bytes are written to disk.
				signaturePad.Save();
				hasSigned = false;
			}
		}

		private void ImageEditor_ImageSaving(object sender, ImageSavingEventArgs args)
		{
			ImageEditorViewModel viewModel = (ImageEditorViewModel)BindingContext;

			// Cancelling stops the editor's built-in saving. The image bytes are copied from
			// args.Stream and written to the file below instead.
			args.Cancel = true;
			
			var stream = new MemoryStream();
			args.Stream.CopyTo(stream);

			// FileName is resolved under BaseWorkDirectory, and its folder is created first if it
			// does not exist.
			string fullPath = Path.Combine(ApplicationOptions.BaseWorkDirectory, viewModel.FileName);
			string directory = Path.GetDirectoryName(fullPath);

			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			File.WriteAllBytes(fullPath, stream.ToArray());
			// Called after the file is written, so the view model is told only once the image
			// exists on disk.
			viewModel.SetImageReady();
		}

		private void Sign(object sender, EventArgs e)
		{
			// Sign and ResetSignature both clear the pad and add a black pen path. They differ
			// only in whether hasSigned is set.
			hasSigned = true;
			signaturePad.Reset();
			signaturePad.AddShape(ShapeType.Path, new PenSettings()
			{
				Color = Color.Black
			});
		}

		private void ResetSignature(object sender, EventArgs e)
		{
			hasSigned = false;
			signaturePad.Reset();
			signaturePad.AddShape(ShapeType.Path, new PenSettings()
			{
				Color = Color.Black
			});
		}
	}

	/// <summary>
	/// Extends ImageEditorViewModel with signature image bytes that raise change notification
	/// through SetProperty.
	/// </summary>
	public class SignaturePadViewModel : ImageEditorViewModel
	{
		private byte[] _signatureImageBytes;
		public byte[] SignatureImageBytes
		{
			get { return _signatureImageBytes; }
			set { SetProperty(ref _signatureImageBytes, value); }
		}
	}
}
