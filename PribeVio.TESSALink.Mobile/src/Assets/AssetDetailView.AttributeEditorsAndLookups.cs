/*
 * Builds the asset detail page's per-attribute editors in code and opens the lookup and picker
 * popups its buttons and tabs call for. When a list frame gets an AssetAttribute as its binding
 * context, the frame is filled with a label, a selector, a value editor and an indicator; the
 * dropdown and number editors wire their buttons to the popup handlers below. Most popups take a
 * view model whose Id, Value and ListData property paths name what it writes back on the calling
 * page's view model or on a TargetObject. Some handlers read the shared _assetDetailViewModel
 * field, which Handle_SelectionChanged sets from BindingContext.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.TabView;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
	public partial class AssetDetailView : BasePage
	{
		/// <summary>
		/// Puts the read-only value, a Lookup button and a Clear button in one row; both buttons
		/// are visible only while CanUpdateAsset, read from root, is true.
		/// </summary>
		private void CreateDropDownAttribute(StackLayout innerStackLayout, AssetAttribute assetAttribute)
		{
			var dropDownStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

			var label = new Label { Style = Application.Current.Resources["Label"] as Style, HorizontalOptions = LayoutOptions.FillAndExpand };
			// The label shows the attribute's Value as it is, and it
			// inherits the frame's AssetAttribute as its binding source.
			label.SetBinding(Label.TextProperty, new Binding("Value", BindingMode.OneWay));

			var button = new EnhancedButton
			{
				Style = Application.Current.Resources["PickerButton"] as Style,
				Image = "find_replace_32.png",
				Text = App.TranslationService.Translate("Lookup")
			};
			// The popup handler takes its AssetAttribute from the button's inherited binding
			// context, which is this frame's attribute.
			button.Clicked += ShowDropDownPopup;
			button.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));

			// Clearing goes through the page view model's command, with this attribute as the
			// parameter that says which value to clear.
			var clearButton = new EnhancedButton
			{
				Style = Application.Current.Resources["PickerButton"] as Style,
				Image = "erase_32.png",
				Text = App.TranslationService.Translate("Clear"),
				Command = (root.BindingContext as AssetDetailViewModel).ClearAttributeValueCommand,
				CommandParameter = assetAttribute
			};

			clearButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));

			dropDownStackLayout.Children.Add(label);
			dropDownStackLayout.Children.Add(button);
			dropDownStackLayout.Children.Add(clearButton);

			innerStackLayout.Children.Add(dropDownStackLayout);
		}

		/// <summary>
		/// Fills a frame with a horizontal row: a stack holding the attribute's label, selector and
		/// value editor, then a "&gt;" indicator. Setting frame.Content replaces whatever the frame
		/// held before.
		/// </summary>
		private void CreateFrameContents(Frame frame, AssetAttribute assetAttribute)
		{
			var horizontalStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

			var innerStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

			var imageIndicator = new Label { Text = ">", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start };

			// Called in this order, so whatever each adds to the stack appears top to bottom in
			// that order.
			CreateAttributeLabel(innerStackLayout, assetAttribute);
			CreateAttributeSelector(innerStackLayout, assetAttribute);
			CreateAttributeValue(innerStackLayout, assetAttribute);

			horizontalStackLayout.Children.Add(innerStackLayout);
			horizontalStackLayout.Children.Add(imageIndicator);
			frame.Content = horizontalStackLayout;
		}

		/// <summary>
		/// Builds the number editor: a numeric entry with a Min/Max button, four range warning
		/// labels under it, then the unit of measurement row with its own lookup button.
		/// </summary>
		private void CreateNumberAttribute(StackLayout innerStackLayout, AssetAttribute assetAttribute)
		{
			var entryOuterStackLayout = new StackLayout();

			var entryStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

			var entry = new Entry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Keyboard = Keyboard.Numeric,
				Style = Application.Current.Resources["Entry"] as Style
			};
			entry.SetBinding(IsEnabledProperty, new Binding("CanUpdateAsset", source: root));
			// Two-way through ObjectToDoubleConverter, so typed text is converted before it
			// reaches Value, and Value is converted back to text for display.
			entry.SetBinding(Entry.TextProperty, new Binding("Value", BindingMode.TwoWay, new ObjectToDoubleConverter(), source: assetAttribute));

			var showMinMaxFlyOutButton = new EnhancedButton
			{
				Style = Application.Current.Resources["PickerButton"] as Style,
				Image = "fit_to_width_32.png",
				Text = App.TranslationService.Translate("MinimumMaximum")
			};
			showMinMaxFlyOutButton.Clicked += ShowMinMaxPopup;

			var isOutOfMaxRange = new Label
			{
				Style = Application.Current.Resources["FieldLabel"] as Style,
				Text = App.TranslationService.Translate("ValueEnteredIsAboveMaxRange"),
				TextColor = Color.FromHex("#C09853")
			};
			// No source is given, so this flag, like the three below, is read from the inherited
			// binding context, the frame's AssetAttribute.
			isOutOfMaxRange.SetBinding(IsVisibleProperty, "IsOutOfMaxRange");

			var isOutOfThresholdRange = new Label
			{
				Style = Application.Current.Resources["FieldLabel"] as Style,
				Text = App.TranslationService.Translate("ValueEnteredIsWithinMaxWarningThreshold"),
				TextColor = Color.FromHex("#C09853")
			};
			isOutOfThresholdRange.SetBinding(IsVisibleProperty, "IsOutOfMaxThresholdRange");

			var isOutOfMinRange = new Label
			{
				Style = Application.Current.Resources["FieldLabel"] as Style,
				Text = App.TranslationService.Translate("ValueEnteredIsBelowMinRange"),
				TextColor = Color.FromHex("#C09853")
			};
			isOutOfMinRange.SetBinding(IsVisibleProperty, "IsOutOfMinRange");

			var isOutOfMinThresholdRange = new Label
			{
				Style = Application.Current.Resources["FieldLabel"] as Style,
				Text = App.TranslationService.Translate("ValueEnteredIsWithinMinWarningThreshold"),
				TextColor = Color.FromHex("#C09853")
			};
			isOutOfMinThresholdRange.SetBinding(IsVisibleProperty, "IsOutOfMinThresholdRange");

			entryStackLayout.Children.Add(entry);
			entryStackLayout.Children.Add(showMinMaxFlyOutButton);

			entryOuterStackLayout.Children.Add(entryStackLayout);
			entryOuterStackLayout.Children.Add(isOutOfMaxRange);
			entryOuterStackLayout.Children.Add(isOutOfThresholdRange);
			entryOuterStackLayout.Children.Add(isOutOfMinRange);
			entryOuterStackLayout.Children.Add(isOutOfMinThresholdRange);

			var unitOfMeasurementStackLayout = new StackLayout();

			var unitLabel = new Label
			{
				Style = Application.Current.Resources["FieldLabel"] as Style,
				Text = App.TranslationService.Translate("UnitOfMeasurement")
			};

			var unitOfMeasurementValueStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

			var unitOfMeasurementLabel = new Label
			{
				Style = Application.Current.Resources["Label"] as Style,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			unitOfMeasurementLabel.SetBinding(Label.TextProperty, "UnitOfMeasurement");

			var unitOfMeasurementLookupButton = new EnhancedButton
			{
				Style = Application.Current.Resources["PickerButton"] as Style,
				Image = "find_replace_32.png",
				Text = App.TranslationService.Translate("Lookup")
			};
			unitOfMeasurementLookupButton.Clicked += ShowUoMPopup;
			// Here the binding source is root.BindingContext, not root as in the other
			// CanUpdateAsset bindings.
			unitOfMeasurementLookupButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root.BindingContext));

			unitOfMeasurementValueStackLayout.Children.Add(unitOfMeasurementLabel);
			unitOfMeasurementValueStackLayout.Children.Add(unitOfMeasurementLookupButton);

			unitOfMeasurementStackLayout.Children.Add(unitLabel);
			unitOfMeasurementStackLayout.Children.Add(unitOfMeasurementValueStackLayout);

			entryOuterStackLayout.Children.Add(unitOfMeasurementStackLayout);
			innerStackLayout.Children.Add(entryOuterStackLayout);
		}

		/// <summary>
		/// Plain text editor: the entry is enabled only while CanUpdateAsset is true and edits
		/// Value two-way with no converter.
		/// </summary>
		private void CreateTextAttribute(StackLayout innerStackLayout, AssetAttribute assetAttribute)
		{
			var entry = new Entry { Style = Application.Current.Resources["Entry"] as Style };
			entry.SetBinding(IsEnabledProperty, new Binding("CanUpdateAsset", source: root));
			entry.SetBinding(Entry.TextProperty, new Binding("Value", BindingMode.TwoWay, source: assetAttribute));

			innerStackLayout.Children.Add(entry);
		}
		/// <summary>
		/// Runs whenever a frame's binding context changes, so its contents are rebuilt for each
		/// new attribute; a null context leaves the frame as it is.
		/// </summary>
		private void Frame_BindingContextChanged(object sender, EventArgs e)
		{
			var frame = (Frame)sender;
			var assetAttribute = (AssetAttribute)frame.BindingContext;

			if (assetAttribute != null)
			{
				CreateFrameContents(frame, assetAttribute);
			}
		}

		private async void Handle_FillFormClicked(object sender, EventArgs e)
		{
			// The form popup shares this page's binding context, so it works on the same view
			// model.
			await Navigation.PushPopupAsync(new FillFormPopup { BindingContext = BindingContext });
		}

		/// <summary>
		/// Loads the heavier tabs only when they are selected: index 4 completed work, 5 child
		/// assets, 7 location history, 8 check-in/out. Any other index does nothing, and each
		/// selection of one of these tabs runs its load again.
		/// </summary>
		private void Handle_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
		{
			if(e.Index == 4)
			{
				_assetDetailViewModel = BindingContext as IAssetDetailViewModel;
				_assetDetailViewModel.LoadCompletedWorkCommand.Execute(null);
			}
			if (e.Index == 5)
			{
				_assetDetailViewModel = BindingContext as IAssetDetailViewModel;
				_assetDetailViewModel.LoadChildAssetsCommand.Execute(null);
			}
            if (e.Index == 7)
            {
                _assetDetailViewModel = BindingContext as IAssetDetailViewModel;
                _assetDetailViewModel.LoadLocationHistoryCommand.Execute(null);
            }
            if (e.Index == 8)
            {
                _assetDetailViewModel = BindingContext as IAssetDetailViewModel;
                _assetDetailViewModel.LoadCheckInOutCommand.Execute(null);
            }
        }

		private async void HandleDescriptionEditor_Clicked(object sender, EventArgs e)
		{
			var popup = new DescriptionPopup() { BindingContext = _assetDetailViewModel.Data };
			// The popup's context is Data, so the editor's enabled state is bound with an explicit
			// source to the page's view model.
			popup.DescriptionEditor.SetBinding(IsEnabledProperty, new Binding("CanUpdateAsset", source: root.BindingContext));
			await Navigation.PushPopupAsync(popup);
		}


		/// <summary>
		/// After a date is picked, the user's general date format is applied if one is set;
		/// otherwise the picker keeps its current format.
		/// </summary>
		private void OnDateSelected(object sender, DateChangedEventArgs e)
		{
			var dateFormatPreference = App.CurrentSessionService.GetDateFormatPreference();

			if (dateFormatPreference != null && !string.IsNullOrEmpty(dateFormatPreference.GeneralDateFormat))
			{
				(sender as DatePicker).Format = dateFormatPreference.GeneralDateFormat;
			}
		}

		/// <summary>
		/// Hands the chosen template id to the view model, which does the loading.
		/// </summary>
		private void PartNumberPopup_OnAssetTemplateSelected(string assetTemplateId)
		{
			_assetDetailViewModel.LoadAssetTemplateCommand.Execute(assetTemplateId);
		}

		/// <summary>
		/// Opens the attribute lookup on the tapped AssetAttribute: the chosen item writes Id and
		/// Attribute on that object, picked from the calling view model's Attributes list.
		/// </summary>
		private async void ShowAssetAttributePopup(object sender, EventArgs e)
		{
			var lookupViewModel = new AssetAttributeLookupViewModel
			{
				CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
				TargetObject = (sender as Xamarin.Forms.Element).BindingContext as AssetAttribute,
				IdProperty = "Id",
				ValueProperty = "Attribute",
				ListDataProperty = "Attributes"
			};

			// Subscribed before Load and the push, so the handler is attached before the popup is
			// shown. Choosing a new attribute clears the old Value, since it belonged to the
			// previous attribute.
			lookupViewModel.OnItemSelected += () =>
			{
				var selectedAssetAttribute = lookupViewModel.TargetObject as AssetAttribute;
				selectedAssetAttribute.Value = null;

				// This code forces the refresh of the SfListView. It doesn't get refreshed because the setting of the
				// Value property above does not mark the ViewModel as Dirty.
				var currentBindingContext = attributesListView.BindingContext;
				attributesListView.BindingContext = null;
				attributesListView.BindingContext = currentBindingContext;

				// The dirty flag is set by hand because clearing Value above does not set it.
				if (BindingContext is AssetDetailViewModel && (BindingContext as AssetDetailViewModel).Data != null)
				{
					(BindingContext as AssetDetailViewModel).Data.IsDirty = true;
				}
			};

			lookupViewModel.Load();

			await Navigation.PushPopupAsync(new AssetAttributePopup { BindingContext = lookupViewModel });
		}

		private async void ShowAttachmentLabelPopup(object sender, EventArgs e)
		{
			// The target is the tapped Attachment, so the chosen label is written to that
			// attachment's AttachmentLabelId and AttachmentLabel.
			var lookupViewModel = new LookupViewModel
			{
				CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
				TargetObject = (sender as Xamarin.Forms.Element).BindingContext as Attachment,
				IdProperty = "AttachmentLabelId",
				ValueProperty = "AttachmentLabel",
				ListDataProperty = "AttachmentLabels"
			};

			lookupViewModel.Load();

			await Navigation.PushPopupAsync(new AttachmentLabelPopup { BindingContext = lookupViewModel });
		}

		private async void ShowBooleanPopup(object sender, EventArgs e)
		{
			// The popup is bound straight to the tapped attribute, so its edits land on that
			// object.
			await Navigation.PushPopupAsync(new BooleanPopup { BindingContext = (sender as Xamarin.Forms.Element).BindingContext as AssetAttribute });
		}

		private void ShowDatePopup(object sender, EventArgs e)
		{
			// Expects the SfPicker to be the last child of the button's parent StackLayout; if
			// that child is not an SfPicker, the click does nothing.
			var picker = ((sender as VisualElement).Parent as StackLayout).Children.LastOrDefault() as SfPicker;
			
			if(picker != null)
			{
				picker.IsOpen = !picker.IsOpen;		// toggle the picker open/close
			}
		}

		private async void ShowDropDownPopup(object sender, EventArgs e)
		{
			await Navigation.PushPopupAsync(new DropDownPopup { BindingContext = (sender as Xamarin.Forms.Element).BindingContext as AssetAttribute });
		}

		private async void ShowEcoCirclePopup(object sender, EventArgs e)
		{
			// With no TargetObject, the dotted Data paths are resolved against the calling page's
			// view model, so the choice is written to its Data.
			var lookupViewModel = new LookupViewModel
			{
				CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
				IdProperty = "Data.EcoCircleId",
				ValueProperty = "Data.EcoCircle",
				ListDataProperty = "EcoCircles"
			};

			lookupViewModel.Load();

			await Navigation.PushPopupAsync(new EcoCirclePopup { BindingContext = lookupViewModel });
		}

		private async void ShowFrequencyIntervalTypePopup(object sender, EventArgs e)
		{
			// Binds the popup to the schedule's Frequency object, not to the schedule itself.
			await Navigation.PushPopupAsync(new IntervalTypePopup { BindingContext = ((sender as Xamarin.Forms.Element).BindingContext as AssetSchedule).Frequency });
		}

		private async void ShowLocationPopup(object sender, EventArgs e)
		{
			var locationPopupViewModel = new LocationPopupViewModel(App.CurrentUser, App.CurrentSessionService)
			{
				Locations = (BindingContext as AssetDetailViewModel).Locations,
				ShowLastSelected = App.CurrentSessionService.GetRememberLastOwnerAndLocation()
			};

			// The chosen location is applied through Data.SetLocation rather than through property
			// paths.
			locationPopupViewModel.LocationSelected += (location) =>
			{
				(BindingContext as AssetDetailViewModel).Data.SetLocation(location);
			};

			await Navigation.PushPopupAsync(new LocationPopup { BindingContext = locationPopupViewModel });
		}

		private async void ShowManufacturerPopup(object sender, EventArgs e)
		{
			var lookupViewModel = new LookupViewModel
			{
				CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
				IdProperty = "Data.ManufacturerId",
				ValueProperty = "Data.Manufacturer",
				ListDataProperty = "Manufacturers"
			};

			lookupViewModel.Load();

			await Navigation.PushPopupAsync(new ManufacturerPopup { BindingContext = lookupViewModel });
		}

		private async void ShowMinMaxPopup(object sender, EventArgs e)
		{
			// Finds the attribute by Id in the view model's own Data.Attributes, so the popup
			// edits that instance; if no Id matches, no popup opens.
			var data = _assetDetailViewModel.Data.Attributes.FirstOrDefault(x => x.Id == ((sender as Xamarin.Forms.Element).BindingContext as AssetAttribute).Id);

			if (data != null)
			{
				var minMaxViewModel = new MinMaxViewModel(App.CurrentUser)
				{
					CanUpdateMinMax = _assetDetailViewModel.CanUpdateMinMax,
					AssetAttribute = data
				};

				await Navigation.PushPopupAsync(new MinMaxPopup { BindingContext = minMaxViewModel });
			}
		}

		private async void ShowOwnerPopup(object sender, EventArgs e)
		{
			var ownerPopupViewModel = new OwnerPopupViewModel(App.CurrentSessionService)
			{
				CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
				IdProperty = "Data.OwnerId",
				ValueProperty = "Data.Owner",
				ListDataProperty = "Owners",
				ShowLastSelected = App.CurrentSessionService.GetRememberLastOwnerAndLocation()
			};

			// Load runs before OnItemSelected is subscribed, so the handler only reacts to a
			// choice made in the open popup.
			ownerPopupViewModel.Load();

			// A new owner clears the location, reloads the location list and merges the schedules
			// again.
			ownerPopupViewModel.OnItemSelected += () =>
			{
				_assetDetailViewModel.Data.SetLocation(null);
				_assetDetailViewModel.LoadLocations();
				_assetDetailViewModel.MergeSchedules();
			};

			await Navigation.PushPopupAsync(new OwnerPopup { BindingContext = ownerPopupViewModel });
		}
		private async void ShowParentPopup(object sender, EventArgs e)
		{
			// TenantId is set to null, and the current asset's number is passed along with the
			// paths the chosen parent is written to.
			var parentAssetViewModel = new ParentAssetLookupViewModel
			{
				CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
				TenantId = null,
				CurrentAssetNumber = (BindingContext as IAssetDetailViewModel).Data.Number,
				IdProperty = "Data.ParentId",
				ValueProperty = "Data.Parent"
			};

			await Navigation.PushPopupAsync(new ParentAssetPopup { BindingContext = parentAssetViewModel });
		}
	}
}
