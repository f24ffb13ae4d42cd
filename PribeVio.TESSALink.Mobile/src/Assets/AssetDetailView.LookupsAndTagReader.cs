/*
 * Event handlers for the asset detail page: four open lookup popups, two open popups bound to
 * existing objects, and two take scanner reads into the asset. Each lookup handler builds a view
 * model that points back at the page's binding context and names the properties to read and write.
 * It calls Load and pushes a popup bound to that view model with PushPopupAsync. Schedule and
 * attribute handlers take their target from the tapped element's BindingContext, which is the row
 * that raised the event.
 */
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfChart.XForms;
using System;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using PribeVio.TESSALink.ViewModels.Locations.LocationDetails;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
	public partial class AssetDetailView : BasePage
	{
		private async void ShowPartNumberPopup(object sender, EventArgs e)
		{
			// The part numbers are those of the tenant's asset templates, each row the template's id.
			var partNumberLookupViewModel = new PartNumberLookupViewModel
			{
				CallingPageBindingContext = BindingContext as ViewModel,
				ValueProperty = nameof(IDataProperties<AssetProjection>.Data).CreateBindingProperty(nameof(AssetProjection.PartNumber))
			};
			// Load runs before the popup gets its binding context, so the lookup opens with its
			// rows.
			partNumberLookupViewModel.Load();

			var partNumberPopup = new PartNumberPopup
			{
				BindingContext = partNumberLookupViewModel
			};
			// The handler is attached before the popup is pushed, so a selection made in the popup
			// reaches PartNumberPopup_OnAssetTemplateSelected.
			partNumberPopup.OnAssetTemplateSelected += PartNumberPopup_OnAssetTemplateSelected;

			await Navigation.PushPopupAsync(partNumberPopup);
		}

		private async void ShowStatusPopup(object sender, EventArgs e)
		{

			// The popup shares the page's own BindingContext, so it works on the same view model
			// with no separate lookup or Load.
			var statusPopup = new AssetStatusPopup
			{
				BindingContext = BindingContext
			};

			await Navigation.PushPopupAsync(statusPopup);
		}
		private async void ShowTagsPopup(object sender, EventArgs e)
		{
			// Both the tag ids and the tag names are bound, each as a path under Data, and
			// AssetDetailViewModel.Tags is named as the list property.
			var tagsLookupViewModel = new TagLookupViewModel
			{
				CallingPageBindingContext = BindingContext as ViewModel,
				TenantId = null,
				IdProperty = nameof(IDataProperties<AssetProjection>.Data).CreateBindingProperty(nameof(AssetProjection.TagIds)),
				ValueProperty = nameof(IDataProperties<AssetProjection>.Data).CreateBindingProperty(nameof(AssetProjection.Tags)),
				ListDataProperty = nameof(AssetDetailViewModel.Tags)
			};
			tagsLookupViewModel.Load();

			var tagsPopup = new TagsPopup
			{
				BindingContext = tagsLookupViewModel
			};

			await Navigation.PushPopupAsync(tagsPopup);
		}

		private async void ShowTemplatePopup(object sender, EventArgs e)
		{
			// The cast throws InvalidCastException unless the tapped element is bound to an
			// AssetSchedule. The id and value names are plain schedule members with no Data
			// prefix, because the target is that schedule, not the page data.
			var templateLookupViewModel = new TemplateLookupViewModel
			{
				CallingPageBindingContext = BindingContext as ViewModel,
				TargetObject = (AssetSchedule)((Element)sender).BindingContext,
				IdProperty = nameof(AssetSchedule.TemplateId),
				ValueProperty = nameof(AssetSchedule.Template),
				ListDataProperty = nameof(AssetDetailViewModel.Templates)
			};
			templateLookupViewModel.Load();

			var templatesPopup = new TemplatesPopup
			{
				BindingContext = templateLookupViewModel
			};

			await Navigation.PushPopupAsync(templatesPopup);
		}

		private async void ShowUoMPopup(object sender, EventArgs e)
		{
			// No Load call here: the list is taken directly from the page's view model, and
			// BindingContext must be an AssetDetailViewModel or the cast throws.
			var uomViewModel = new UoMViewModel
			{
				ListData = ((AssetDetailViewModel)BindingContext).UnitOfMeasurements,
				TargetObject = (AssetAttribute)((Element)sender).BindingContext,
				ValueProperty = nameof(AssetAttribute.UnitOfMeasurement)
			};

			var uomPopup = new UoMPopup
			{
				BindingContext = uomViewModel
			};

			await Navigation.PushPopupAsync(uomPopup);
		}

		private async void ShowWarningPeriodIntervalTypePopup(object sender, EventArgs e)
		{
			// The popup is bound to the schedule's Warning object itself, so its edits land there;
			// a null Warning leaves the popup with a null binding context.
			var intervalTypePopup = new IntervalTypePopup
			{
				BindingContext = ((AssetSchedule)((Element)sender).BindingContext).Warning
			};

			await Navigation.PushPopupAsync(intervalTypePopup);
		}

		private void TagReader_OnBarcodeRead(string barcode)
		{
			// Each read overwrites the asset's barcode, so the last scan wins.
			_assetDetailViewModel.Data.Barcode = barcode;
		}

		private void TagReader_OnTagRead(params string[] tags)
		{
			// Each scanned chip ID is passed to AddChipId one at a time; an empty tags array adds
			// nothing.
			foreach(var t in tags)
				_assetDetailViewModel.Data.AddChipId(t);
		}
	}
}
