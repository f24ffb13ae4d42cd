/*
 * Hosts the asset detail page. Each time the page appears it takes its view model from
 * BindingContext, loads it, and wires view-model and app-wide reader events; it removes most of
 * them when the page disappears. Scan requests from the view model go to App.TagReader. A barcode
 * result is written straight into the asset data, while a chip read sets a flag that keeps the
 * reader subscriptions alive while it is pending. The attributes list gets a template of empty
 * frames, and the Create methods build each attribute's caption, selector and a value editor
 * chosen by its data type, all bound to the AssetAttribute.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Behaviors;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using System;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetDetailView : BasePage
    {
        /// <summary>
        /// Set from BindingContext on each Appearing and used by every handler below, so it is null
        /// until the page has appeared once.
        /// </summary>
        private IAssetDetailViewModel _assetDetailViewModel;
        /// <summary>
        /// Raised to true by the AssetSaved subscription and consumed, then reset, by the next
        /// Disappearing.
        /// </summary>
        private bool _saved;
        /// <summary>
        /// True only while the ReadTag call started by a chip scan is awaited; Disappearing checks
        /// it to decide whether the App reader handlers stay attached.
        /// </summary>
        private bool isReadingChip = false;

        public AssetDetailView()
        {
            // The XAML elements, including attributesListView, must exist before the handler below
            // is attached to it.
            InitializeComponent();
            // The view model is wired on appearance rather than here because its instance is read
            // from BindingContext at that point.
            this.Appearing += AssetDetailView_Appearing;
            this.Disappearing += AssetDetailView_Disappearing;

            // The list view inherits its binding context from the page, so this fires when the
            // page's context is set or replaced.
            attributesListView.BindingContextChanged += AttributesListView_BindingContextChanged;
        }

        private void AssetDetailViewModel_RefreshRequested()
        {
            // Refresh runs on the UI thread whichever thread raises RefreshRequested.
            Device.BeginInvokeOnMainThread(() =>
            {
                _assetDetailViewModel.Refresh();
            });
        }

        private void AssetDetailView_Appearing(object sender, EventArgs e)
        {
            // The cast requires the page's BindingContext to be an IAssetDetailViewModel by the
            // time the page appears. Load runs again on every appearance, not just the first.
            _assetDetailViewModel = (IAssetDetailViewModel)BindingContext;
            _assetDetailViewModel.Load();

            if (_assetDetailViewModel.IsNew)
            {
                // For a new asset the page's toolbar items are all removed before the events are
                // wired.
                this.ToolbarItems.Clear();
            }

            // Removing before adding keeps exactly one RefreshRequested handler across repeated
            // Appearing events. The ScanBarcode, ScanChip, AssetSaved and DataLoaded subscriptions
            // below have no such guard and are added again each time the page appears.
            _assetDetailViewModel.RefreshRequested -= AssetDetailViewModel_RefreshRequested;
            _assetDetailViewModel.RefreshRequested += AssetDetailViewModel_RefreshRequested;
            _assetDetailViewModel.ScanBarcode += AssetDetailViewModel_ScanBarcode;
            _assetDetailViewModel.ScanChip += AssetDetailViewModel_ScanChip;
            _assetDetailViewModel.AssetSaved += () => _saved = true;
            _assetDetailViewModel.DataLoaded += (asset) => attributesListView.RefreshView();

            // These events are reached through App rather than through this page, so the same
            // remove-then-add pattern keeps exactly one handler of each attached across repeated
            // appearances.
            App.OnBarcodeRead -= TagReader_OnBarcodeRead;
            App.OnTagRead -= TagReader_OnTagRead;
            App.OnBarcodeRead += TagReader_OnBarcodeRead;
            App.OnTagRead += TagReader_OnTagRead;
        }

        private void AssetDetailView_Disappearing(object sender, EventArgs e)
        {
            // Only these three view-model handlers are removed here; the AssetSaved and DataLoaded
            // lambdas added on Appearing cannot be removed by reference.
            _assetDetailViewModel.RefreshRequested -= AssetDetailViewModel_RefreshRequested;
            _assetDetailViewModel.ScanBarcode -= AssetDetailViewModel_ScanBarcode;
            _assetDetailViewModel.ScanChip -= AssetDetailViewModel_ScanChip;
            // After a save, the identifiers are cleared on the way out so the view model does not
            // keep pointing at the saved asset. The flag is reset first, so this happens once per
            // save.
            if (_saved)
            {
                _saved = false;
                _assetDetailViewModel.Id = null;
                _assetDetailViewModel.AssetTemplateId = null;
                _assetDetailViewModel.CurrentAssetTemplateId = null;
            }

            // Keeping the App reader handlers while a chip read is pending lets the tag result
            // still reach this page if it disappears during the read (the reader UI can cover it).
            // A Disappearing that fires while isReadingChip is true leaves them attached, and the
            // next Appearing removes them before adding them again.
            if(!isReadingChip)
            {
                App.OnBarcodeRead -= TagReader_OnBarcodeRead;
                App.OnTagRead -= TagReader_OnTagRead;
            }
        }

        private async void AssetDetailViewModel_ScanBarcode()
        {
            // A cancelled or empty scan leaves the existing barcode untouched.
            string result = await App.TagReader.ReadBarcode();
            // A cancelled or empty scan leaves the existing barcode untouched.
            if (!string.IsNullOrEmpty(result))
                _assetDetailViewModel.Data.Barcode = result;
        }

        private async void AssetDetailViewModel_ScanChip()
        {
            // The flag stays true for the whole awaited read, including while the reader's UI may
            // cover the page and raise Disappearing. The value returned by ReadTag is not used
            // here; tag data reaches the page through the App.OnTagRead subscription.
            isReadingChip = true;
            await App.TagReader.ReadTag();
            isReadingChip = false;

        }

        #region Attributes

        private void AttributesListView_BindingContextChanged(object sender, EventArgs e)
        {
            // The check reads the page's BindingContext, not the list view's, and sets the
            // template only once a context is present.
            if (BindingContext != default(object) && (AssetDetailViewModel)BindingContext != default(object))
            {
                // Each row starts as an empty white Frame. Frame_BindingContextChanged is hooked
                // so that it runs whenever the row receives or changes its item.
                var dataTemplate = new DataTemplate(() =>
                {
                    var frame = new Frame { CornerRadius = 5, Margin = new Thickness(10, 5), Padding = new Thickness(5, 5, 5, 15), HasShadow = false, BackgroundColor = Color.White };
                    frame.BindingContextChanged += Frame_BindingContextChanged;
                    return frame;
                });

                // Replacing the template on every context change gives later rows frames wired to
                // this page's handler.
                attributesListView.ItemTemplate = dataTemplate;
            }
        }

        private void CreateAttributeLabel(StackLayout innerStackLayout, AssetAttribute assetAttribute)
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            // This builds a horizontal row holding the translated "Attribute" caption and a second
            // label styled by the Required resource.
            var attributeLabel = new Label { Style = Application.Current.Resources["FieldLabel"] as Style, Text = App.TranslationService.Translate("Attribute") };
            var requiredLabel = new Label { Style = Application.Current.Resources["Required"] as Style };

            stackLayout.Children.Add(attributeLabel);
            stackLayout.Children.Add(requiredLabel);

            innerStackLayout.Children.Add(stackLayout);
        }

        private void CreateAttributeSelector(StackLayout innerStackLayout, AssetAttribute assetAttribute)
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

            var typeLabelError = new Label { Style = Application.Current.Resources["ErrorFieldLabel"] as Style };
            // The error label binds to the attribute object itself ("." path). The converter gets
            // the property name Id as its parameter and produces the text for that property.
            typeLabelError.SetBinding(Label.TextProperty, new Binding(".", converter: new DomainEntityValidationConverter(), converterParameter: nameof(assetAttribute.Id), source: assetAttribute));

            var attributeNameLabel = new Label { Style = Application.Current.Resources["Label"] as Style, LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.FillAndExpand };
            attributeNameLabel.SetBinding(Label.TextProperty, new Binding($"{nameof(assetAttribute.Attribute)}.{nameof(assetAttribute.Attribute.Name)}", source: assetAttribute));
            // The validation behavior is given the same attribute, error label and property name,
            // so the name label and the error text refer to the same Id rule.
            attributeNameLabel.Behaviors.Add(new LabelValidationBehavior() { DomainEntity = assetAttribute, ErrorLabel = typeLabelError, PropertyName = nameof(assetAttribute.Id) });

            var lookupButton = new EnhancedButton { Image = "find_replace_32.png", Style = Application.Current.Resources["PickerButton"] as Style, Text = App.TranslationService.Translate("Lookup") };
            lookupButton.Clicked += ShowAssetAttributePopup;
            // The lookup button is visible according to the CanUpdateAsset value of the root
            // element's BindingContext. Clicking it raises ShowAssetAttributePopup.
            lookupButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root.BindingContext));

            stackLayout.Children.Add(attributeNameLabel);
            stackLayout.Children.Add(lookupButton);

            innerStackLayout.Children.Add(stackLayout);
        }

        private void CreateAttributeValue(StackLayout innerStackLayout, AssetAttribute assetAttribute)
        {
            var attributeValueStackLayout = new StackLayout();
            // This binding has no source, so it follows the row's inherited context. Visibility
            // can therefore change after construction, while the editor chosen below is fixed by
            // DataType at build time.
            attributeValueStackLayout.SetBinding(IsVisibleProperty, new Binding(nameof(AssetAttribute.Attribute), converter: new NullToIsVisibleConverter()));

            var valueLabel = new Label { Style = Application.Current.Resources["FieldLabel"] as Style, Text = App.TranslationService.Translate("Value") };
            attributeValueStackLayout.Children.Add(valueLabel);

            if (assetAttribute.Attribute != null)
            {
                // There is no default branch. A data type outside these six, or an attribute with
                // no Attribute, gets only the translated "Value" caption.
                switch (assetAttribute.Attribute.DataType)
                {
                    case AttributeDataType.Boolean:
                        CreateBooleanAttribute(attributeValueStackLayout, assetAttribute);
                        break;

                    case AttributeDataType.Date:
                        CreateDateAttribute(attributeValueStackLayout, assetAttribute);
                        break;

                    case AttributeDataType.DateTime:
                        CreateDateTimeAttribute(attributeValueStackLayout, assetAttribute);
                        break;

                    case AttributeDataType.DropDown:
                        CreateDropDownAttribute(attributeValueStackLayout, assetAttribute);
                        break;

                    case AttributeDataType.Number:
                        CreateNumberAttribute(attributeValueStackLayout, assetAttribute);
                        break;

                    case AttributeDataType.Text:
                        CreateTextAttribute(attributeValueStackLayout, assetAttribute);
                        break;
                }
            }

            innerStackLayout.Children.Add(attributeValueStackLayout);

            // The dirty flag is cleared after the editors and their bindings are in place, so
            // building the row does not count as a change to the attribute.
            assetAttribute.SetIsDirty(false);
        }

        private void CreateBooleanAttribute(StackLayout innerStackLayout, AssetAttribute assetAttribute)
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            var attributeValueLabel = new Label { Style = Application.Current.Resources["Label"] as Style, HorizontalOptions = LayoutOptions.FillAndExpand };
            // This label also has no explicit source and reads Value from the inherited context,
            // one way, through ObjectToBooleanConverter.
            attributeValueLabel.SetBinding(Label.TextProperty, new Binding(nameof(AssetAttribute.Value), BindingMode.OneWay, converter: new ObjectToBooleanConverter()));

            var lookupButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = "find_replace_32.png", Text = App.TranslationService.Translate("Lookup") };
            lookupButton.Clicked += ShowBooleanPopup;
            lookupButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));

            var clearAttributeValueButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = "erase_32.png", Text = App.TranslationService.Translate("Clear") };
            // The clear button runs the view model's ClearAttributeValueCommand with this
            // attribute as its parameter, rather than resetting a control locally.
            clearAttributeValueButton.Command = (root.BindingContext as AssetDetailViewModel).ClearAttributeValueCommand;
            clearAttributeValueButton.CommandParameter = assetAttribute;
            clearAttributeValueButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));

            stackLayout.Children.Add(attributeValueLabel);
            stackLayout.Children.Add(lookupButton);
            stackLayout.Children.Add(clearAttributeValueButton);

            innerStackLayout.Children.Add(stackLayout);
        }

        private void CreateDateAttribute(StackLayout innerStackLayout, AssetAttribute assetAttribute)
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };

            var attributeValueLabel = new Label { Style = Application.Current.Resources["Label"] as Style, HorizontalOptions = LayoutOptions.FillAndExpand };

            var datePicker = new CustomDatePicker { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, ColumnHeaderHeight = 40, PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog, PickerHeight = 400, PickerWidth = 300 };

            var clearAttributeValueButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = "erase_32.png", Text = App.TranslationService.Translate("Clear") };
            // Setting SelectedDate to null flows back through the two-way binding below and writes
            // null into the attribute's Value.
            clearAttributeValueButton.Clicked += (object sender, EventArgs e) => { datePicker.SelectedDate = null; };

            var lookupButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = "find_replace_32.png", Text = App.TranslationService.Translate("Lookup") };
            // Each click flips IsOpen, so a second press closes an open dialog picker.
            lookupButton.Clicked += (object sender, EventArgs e) => { datePicker.IsOpen = !datePicker.IsOpen; };

            // The label and the picker both bind to the same attribute. The label formats Value
            // with DateToStringConverter for Date, and the picker edits it raw with no converter.
            attributeValueLabel.SetBinding(Label.TextProperty, new Binding(nameof(AssetAttribute.Value), converter: new DateToStringConverter(), converterParameter: AttributeDataType.Date, source: assetAttribute));
            lookupButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));
            clearAttributeValueButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));
            datePicker.SetBinding(CustomDatePicker.SelectedDateProperty, new Binding(nameof(AssetAttribute.Value), BindingMode.TwoWay, converter: null, source: assetAttribute));

            stackLayout.Children.Add(attributeValueLabel);
            stackLayout.Children.Add(lookupButton);
            stackLayout.Children.Add(clearAttributeValueButton);

            // The picker is added last, after the label and buttons. In Dialog mode it opens from
            // the lookup button's IsOpen toggle.
            stackLayout.Children.Add(datePicker);

            innerStackLayout.Children.Add(stackLayout);
        }

        /// <summary>
        /// This mirrors CreateDateAttribute but uses a date-time picker and a different converter
        /// for the label and the picker binding.
        /// </summary>
        private void CreateDateTimeAttribute(StackLayout innerStackLayout, AssetAttribute assetAttribute)
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };

            var attributeValueLabel = new Label { Style = Application.Current.Resources["Label"] as Style, HorizontalOptions = LayoutOptions.FillAndExpand };

            var datePicker = new CustomDateTimePicker { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, ColumnHeaderHeight = 40, PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog, PickerHeight = 400, PickerWidth = 300 };

            var clearAttributeValueButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = "erase_32.png", Text = App.TranslationService.Translate("Clear") };
            // As in the date editor, clearing the picker writes null into Value through the
            // two-way binding.
            clearAttributeValueButton.Clicked += (object sender, EventArgs e) => { datePicker.SelectedDate = null; };

            var lookupButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = "find_replace_32.png", Text = App.TranslationService.Translate("Lookup") };
            lookupButton.Clicked += (object sender, EventArgs e) => { datePicker.IsOpen = !datePicker.IsOpen; };

            attributeValueLabel.SetBinding(Label.TextProperty, new Binding(nameof(AssetAttribute.Value), converter: new UtcToLocalDateTimeConverter(), converterParameter: AttributeDataType.DateTime, source: assetAttribute));
            lookupButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));
            clearAttributeValueButton.SetBinding(IsVisibleProperty, new Binding("CanUpdateAsset", source: root));
            // Unlike the Date editor, the picker binding goes through UtcToLocalDateTimeConverter
            // in both directions, the same converter that formats the label above.
            datePicker.SetBinding(CustomDateTimePicker.SelectedDateProperty, new Binding(nameof(AssetAttribute.Value), BindingMode.TwoWay, converter: new UtcToLocalDateTimeConverter(), source: assetAttribute));

            stackLayout.Children.Add(attributeValueLabel);
            stackLayout.Children.Add(lookupButton);
            stackLayout.Children.Add(clearAttributeValueButton);

            stackLayout.Children.Add(datePicker);

            innerStackLayout.Children.Add(stackLayout);
        }
        #endregion
    }
}
