/*
 * Builds a form-detail page at runtime from a FormDetailViewModel: every section of
 * Data.FormSections becomes a tab with Pass All and Fail All buttons and a scrolling list of field
 * rows. Each row is put together by CreateField, which picks an input control from the field's
 * type and adds buttons for signature, diagram, attachments and notes. The page wires itself to
 * the view model in two steps. When the binding context changes it subscribes to DataLoaded, whose
 * handler rebuilds the section tabs. On Appearing it caches the context as IFormDetailViewModel,
 * calls Load and subscribes to RefreshRequested. Input controls bind two-way to FormField.Value
 * and call FieldCheck on the cached view model, so they rely on Appearing having run first.
 */
using FFImageLoading.Forms;
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using PribeVio.TESSALink.Mobile.Forms.Popups;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.ViewModels.Extensions;
using PribeVio.TESSALink.ViewModels.Forms;
using PribeVio.TESSALink.ViewModels.Forms.FormDetails;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.TabView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DateFormatPreference = PribeVio.TESSALink.Model.UserPreferences.DateFormatPreference;

namespace PribeVio.TESSALink.Mobile.Forms
{
    public partial class FormDetailView : BasePage
    {
        /// <summary>
        /// Set in FormDetailView_Appearing from BindingContext and read by the change handlers of
        /// the text, number and drop-down fields, the attachment button, the action sheet and the
        /// pass popup. It stays null until the page first appears with a binding context.
        /// </summary>
        private IFormDetailViewModel _formDetailViewModel;

        /// <summary>
        /// Only wires events here; no section tabs exist until the view model raises DataLoaded.
        /// </summary>
        public FormDetailView()
        {
            InitializeComponent();
            // Appearing caches the view model, loads it and hooks refresh requests.
            this.Appearing += FormDetailView_Appearing;
            // BindingContextChanged hooks DataLoaded, which is what builds the section tabs.
            this.BindingContextChanged += FormDetailView_BindingContextChanged;
        }

        /// <summary>
        /// Returns a button whose command, parameter, image and text all come from bindings; the
        /// image and text follow the field's Attachment through converters, so the button changes
        /// as an attachment is added or removed.
        /// </summary>
        private EnhancedButton CreateCameraButton(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formDetailViewModel == null || formField == null)
            {
                return null;
            }

            // A read-only form (CanUpdateForm false) gets a button only when the field already has
            // an attachment. For example, CanUpdateForm false with Attachment null returns null,
            // but with an attachment set it returns a button.
            if (!formDetailViewModel.CanUpdateForm && formField.Attachment == null)
            {
                return null;
            }

            var button = new EnhancedButton
            {
                Style = Application.Current.Resources["PickerButton"] as Style,
                Padding = 5d,
                VerticalOptions = LayoutOptions.Start
            };

            button.SetBinding(Button.CommandProperty, new Binding("CaptureAttachmentImageCommand", source: formDetailViewModel));
            // Binding "." to the field passes the FormField itself to
            // CaptureAttachmentImageCommand.
            button.SetBinding(Button.CommandParameterProperty, new Binding(".", source: formField));
            button.SetBinding(Button.ImageProperty, new Binding("Attachment", converter: new FormFieldAttachmentToImageConverter(), source: formField));
            button.SetBinding(Button.TextProperty, new Binding("Attachment", converter: new FormFieldAttachmentToTextConverter(), source: formField));

            return button;
        }

        /// <summary>
        /// Same guards as the camera button, but with a fixed "Pick" label and film image, shown
        /// only while the view model's IsEditing is true.
        /// </summary>
        private EnhancedButton CreateCameraRollButton(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formDetailViewModel == null || formField == null)
            {
                return null;
            }

            if (!formDetailViewModel.CanUpdateForm && formField.Attachment == null)
            {
                return null;
            }

            var button = new EnhancedButton
            {
                Style = Application.Current.Resources["PickerButton"] as Style,
                Padding = 5d,
                VerticalOptions = LayoutOptions.Start,
                Text = App.TranslationService.Translate("Pick"),
                ImageSource = "film_cartridge_32.png"
            };
            button.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditing", source: formDetailViewModel));
            button.SetBinding(Button.CommandProperty, new Binding("PickAttachmentImageCommand", source: formDetailViewModel));
            button.SetBinding(Button.CommandParameterProperty, new Binding(".", source: formField));

            return button;
        }

        /// <summary>
        /// Builds a horizontal row: a label that shows the date as text, Lookup and Clear buttons,
        /// and a dialog-mode date picker. The row returns null for a null field or one whose type
        /// is not Date.
        /// </summary>
        private StackLayout CreateDateField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formField == null || formField.Type != Model.FormTemplates.FormFieldType.Date)
            {
                return null;
            }

            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            // The label takes the field as its BindingContext, but its text comes from the
            // explicit Value binding set below.
            var label = new Label { Style = Application.Current.Resources["FormFieldLabel"] as Style, HorizontalOptions = LayoutOptions.FillAndExpand, BindingContext = formField };
            var datePicker = new CustomDatePicker
            {
                ColumnHeaderHeight = 40,
                HorizontalOptions = LayoutOptions.Center,
                PickerHeight = 400,
                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
                PickerWidth = 300,
                VerticalOptions = LayoutOptions.Center
            };

            var clearButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = (FileImageSource)"erase_32.png", Text = App.TranslationService.Translate("Clear") };
            // Clearing the picker's SelectedDate pushes null into formField.Value through the
            // two-way binding set below.
            clearButton.Clicked += (sender, e) => { datePicker.SelectedDate = null; };

            var lookupButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = (FileImageSource)"find_replace_32.png", Text = App.TranslationService.Translate("Lookup") };
            // Lookup toggles the picker's dialog, so pressing it while the dialog is open closes
            // it.
            lookupButton.Clicked += (sender, e) => { datePicker.IsOpen = !datePicker.IsOpen; };

            label.SetBinding(Label.TextProperty, new Binding("Value", converter: new DateToStringConverter(), converterParameter: Model.FormTemplates.FormFieldType.Date, source: formField));
            // Lookup and Clear are hidden instead of disabled when the view model's IsEnabled is
            // false, which leaves only the label visible.
            lookupButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", source: formDetailViewModel));
            clearButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", source: formDetailViewModel));
            // Two-way binding without a converter: the date picker reads and writes
            // formField.Value directly.
            datePicker.SetBinding(CustomDatePicker.SelectedDateProperty, new Binding("Value", mode: BindingMode.TwoWay, source: formField));

            stackLayout.Children.Add(label);
            stackLayout.Children.Add(lookupButton);
            stackLayout.Children.Add(clearButton);
            stackLayout.Children.Add(datePicker);

            return stackLayout;
        }

        /// <summary>
        /// Same layout as CreateDateField, but with a date-time picker, a date-time label converter
        /// and a UTC/local converter on the picker binding.
        /// </summary>
        private StackLayout CreateDateTimeField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formField == null || formField.Type != Model.FormTemplates.FormFieldType.DateTime)
            {
                return null;
            }

            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            var label = new Label { Style = Application.Current.Resources["FormFieldLabel"] as Style, HorizontalOptions = LayoutOptions.FillAndExpand, BindingContext = formField };
            var datePicker = new CustomDateTimePicker
            {
                ColumnHeaderHeight = 40,
                HorizontalOptions = LayoutOptions.Center,
                PickerHeight = 400,
                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
                PickerWidth = 300,
                VerticalOptions = LayoutOptions.Center
            };

            var clearButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = (FileImageSource)"erase_32.png", Text = App.TranslationService.Translate("Clear") };
            clearButton.Clicked += (sender, e) => { datePicker.SelectedDate = null; };

            var lookupButton = new EnhancedButton { Style = Application.Current.Resources["PickerButton"] as Style, Image = (FileImageSource)"find_replace_32.png", Text = App.TranslationService.Translate("Lookup") };
            lookupButton.Clicked += (sender, e) => { datePicker.IsOpen = !datePicker.IsOpen; };

            label.SetBinding(Label.TextProperty, new Binding("Value", converter: new DateTimeToStringConverter(), converterParameter: Model.FormTemplates.FormFieldType.DateTime, source: formField));
            lookupButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", source: formDetailViewModel));
            clearButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", source: formDetailViewModel));
            // Unlike the Date field, the picker value goes through UtcToLocalDateTimeConverter in
            // both directions of the two-way binding to formField.Value.
            datePicker.SetBinding(CustomDateTimePicker.SelectedDateProperty, new Binding("Value", converter: new UtcToLocalDateTimeConverter(), mode: BindingMode.TwoWay, source: formField));

            stackLayout.Children.Add(label);
            stackLayout.Children.Add(lookupButton);
            stackLayout.Children.Add(clearButton);
            stackLayout.Children.Add(datePicker);

            return stackLayout;
        }

        /// <summary>
        /// Visibility follows the field's Diagram through FormFieldDiagramToIsVisibleConverter, so
        /// every field row gets this button even when no diagram applies. The command receives the
        /// FormField itself as its parameter.
        /// </summary>
        private EnhancedButton CreateDiagramButton(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formDetailViewModel == null || formField == null)
            {
                return null;
            }

            var button = new EnhancedButton
            {
                Style = Application.Current.Resources["PickerButton"] as Style,
                Image = "presentation2_32.png",
                Padding = 5d,
                Text = App.TranslationService.Translate("Diagram"),
                VerticalOptions = LayoutOptions.Start
            };

            button.SetBinding(Button.CommandProperty, new Binding("OpenDiagramCommand", source: formDetailViewModel));
            button.SetBinding(Button.CommandParameterProperty, new Binding(".", source: formField));
            button.SetBinding(VisualElement.IsVisibleProperty, new Binding("Diagram", converter: new FormFieldDiagramToIsVisibleConverter(), source: formField));

            return button;
        }

        /// <summary>
        /// Picker choices come from the field's DefaultValues, and the chosen item is written back
        /// to Value through a two-way binding.
        /// </summary>
        private Picker CreateDropDownField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formField == null || formField.Type != Model.FormTemplates.FormFieldType.DropDown)
            {
                return null;
            }

            var picker = new Picker
            {
                Style = Application.Current.Resources["FormFieldPicker"] as Style,
                BindingContext = formField,
            };

            picker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: formDetailViewModel));
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding("DefaultValues", source: formField));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding("Value", mode: BindingMode.TwoWay, source: formField));
            // Each selection change re-runs FieldCheck on the view model cached at Appearing, not
            // on the formDetailViewModel parameter.
            picker.SelectedIndexChanged += (s, e) =>
            {
                _formDetailViewModel.FieldCheck();
            };

            return picker;
        }

        /// <summary>
        /// A row is a vertical stack. At the top are the name label and, for required fields, an
        /// asterisk. In the middle is the type-specific input. Number fields then get range
        /// messages and a unit line. At the bottom is a right-aligned button row.
        /// </summary>
        private StackLayout CreateField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            var mainLayout = new StackLayout();
            var topStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var centerStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var rightStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };

            // CreateLabel returns null only for a null field, and formField.IsRequired on the next
            // line is read without a null check, so callers pass a non-null field.
            topStackLayout.Children.Add(CreateLabel(formField));

            if (formField.IsRequired)
            {
                topStackLayout.Children.Add(CreateRequiredLabel());
            }

            // Only the seven listed types get an input control; for any other type the center
            // stack stays empty and the row shows just the label and buttons.
            switch (formField.Type)
            {
                case Model.FormTemplates.FormFieldType.Text: centerStackLayout.Children.Add(CreateTextField(formDetailViewModel, formField)); break;
                case Model.FormTemplates.FormFieldType.Date: centerStackLayout.Children.Add(CreateDateField(formDetailViewModel, formField)); break;
                case Model.FormTemplates.FormFieldType.DateTime: centerStackLayout.Children.Add(CreateDateTimeField(formDetailViewModel, formField)); break;
                case Model.FormTemplates.FormFieldType.DropDown: centerStackLayout.Children.Add(CreateDropDownField(formDetailViewModel, formField)); break;
                case Model.FormTemplates.FormFieldType.Number: centerStackLayout.Children.Add(CreateNumberField(formDetailViewModel, formField)); break;
                case Model.FormTemplates.FormFieldType.Signature: centerStackLayout.Children.Add(CreateSignatureField(formDetailViewModel, formField)); break;
                case Model.FormTemplates.FormFieldType.Geolocation: centerStackLayout.Children.Add(CreateGeolocationField(formDetailViewModel, formField)); break;
            }

            mainLayout.Children.Add(topStackLayout);
            mainLayout.Children.Add(centerStackLayout);

            // Range messages and unit of measurement apply only to Number fields. The messages sit
            // in their own stack, separate from the input row.
            if (formField.Type == Model.FormTemplates.FormFieldType.Number)
            {
                var messageLayout = new StackLayout();
                messageLayout.Children.Add(CreateMinMaxMessageStackLayout(formDetailViewModel, formField));
                mainLayout.Children.Add(messageLayout);
                mainLayout.Children.Add(CreateUnitOfWorkStackLayout(formDetailViewModel, formField));
            }

            // Signature fields get the Sign button before the shared buttons, so it comes first in
            // the right-hand row.
            if (formField.Type == Model.FormTemplates.FormFieldType.Signature)
            {
                rightStackLayout.Children.Add(CreateSignatureButton(formDetailViewModel, formField));
            }

            rightStackLayout.Children.Add(CreateDiagramButton(formDetailViewModel, formField));

            // The attachment button is null when the form cannot be updated, so it is added only
            // when one was created.
            var attachmentButton = CreateFieldAttachmentButton(formDetailViewModel, formField);

            if (attachmentButton is not null)
            {
                rightStackLayout.Children.Add(attachmentButton);
            }

            // The notes button comes last, after diagram and attachments.
            rightStackLayout.Children.Add(CreateNotesButton(formDetailViewModel, formField));
            mainLayout.Children.Add(rightStackLayout);

            return mainLayout;
        }

        /// <summary>
        /// Returns null when the form cannot be updated, and CreateField skips a null result.
        /// Otherwise the button shows only while the view model's IsEditing is true.
        /// </summary>
        private EnhancedButton CreateFieldAttachmentButton(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formDetailViewModel == null || formField == null)
            {
                return null;
            }

            if (!formDetailViewModel.CanUpdateForm)
            {
                return null;
            }

            var button = new EnhancedButton
            {
                Style = Application.Current.Resources["PickerButton"] as Style,
                Padding = 5d,
                VerticalOptions = LayoutOptions.Start,
                Text = App.TranslationService.Translate("Attachments"),
                ImageSource = "paperclip_32.png",
                WidthRequest = 120,
            };

            button.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditing", source: formDetailViewModel));
            // Goes through the cached _formDetailViewModel and passes the FormField as the command
            // parameter, instead of using a command binding as the other buttons do.
            button.Clicked += (object sender, EventArgs e) =>
            {
                _formDetailViewModel.PopupAttachmentCommand.Execute(formField);
            };

            return button;
        }

        /// <summary>
        /// The control's BindingContext is the view model, while Value and Source are bound
        /// explicitly to the field: Value to formField.Value and Source to the FormField itself,
        /// both two-way.
        /// </summary>
        private GeolocationControl CreateGeolocationField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formField == null || formField.Type != Model.FormTemplates.FormFieldType.Geolocation)
            {
                return null;
            }

            var geolocationControl = new GeolocationControl { BindingContext = formDetailViewModel };
            geolocationControl.SetBinding(IsEnabledProperty, new Binding("IsEnabled", source: formDetailViewModel));
            geolocationControl.SetBinding(GeolocationControl.ValueProperty, new Binding("Value", mode: BindingMode.TwoWay, source: formField));
            geolocationControl.SetBinding(GeolocationControl.SourceProperty, new Binding(".", mode: BindingMode.TwoWay, source: formField));

            return geolocationControl;
        }

        /// <summary>
        /// The text comes from the field's Name through the label's own BindingContext, with word
        /// wrap so long names span several lines.
        /// </summary>
        private Label CreateLabel(FormField formField)
        {
            if (formField == null)
            {
                return null;
            }

            var label = new Label { LineBreakMode = LineBreakMode.WordWrap, Style = Application.Current.Resources["FormFieldLabel"] as Style, BindingContext = formField };
            label.SetBinding(Label.TextProperty, "Name");

            return label;
        }

        /// <summary>
        /// Four labels are created together, and each one's visibility follows its own flag on the
        /// FormField (IsOutOfMaxRange, IsOutOfMaxThresholdRange, IsOutOfMinRange,
        /// IsOutOfMinThresholdRange). Errors use red and threshold warnings use an amber hex color,
        /// and more than one label can show at once.
        /// </summary>
        private StackLayout CreateMinMaxMessageStackLayout(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var maxErrorMessage = new Label { Style = Application.Current.Resources["FieldLabel"] as Style, TextColor = Color.Red, Text = App.TranslationService.Translate("ValueEnteredIsAboveMaxRange") };
            var maxWarningMessage = new Label { Style = Application.Current.Resources["FieldLabel"] as Style, TextColor = Color.FromHex("#C09853"), Text = App.TranslationService.Translate("ValueEnteredIsWithinMaxWarningThreshold") };
            var minErrorMessage = new Label { Style = Application.Current.Resources["FieldLabel"] as Style, TextColor = Color.Red, Text = App.TranslationService.Translate("ValueEnteredIsBelowMinRange") };
            var minWarningMessage = new Label { Style = Application.Current.Resources["FieldLabel"] as Style, TextColor = Color.FromHex("#C09853"), Text = App.TranslationService.Translate("ValueEnteredIsWithinMinWarningThreshold") };

            maxErrorMessage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutOfMaxRange", source: formField));
            maxWarningMessage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutOfMaxThresholdRange", source: formField));
            minErrorMessage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutOfMinRange", source: formField));
            minWarningMessage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutOfMinThresholdRange", source: formField));

            stackLayout.Children.Add(maxErrorMessage);
            stackLayout.Children.Add(maxWarningMessage);
            stackLayout.Children.Add(minErrorMessage);
            stackLayout.Children.Add(minWarningMessage);

            return stackLayout;
        }

        /// <summary>
        /// The notes icon follows the field's Notes through FormFieldNotesToImageConverter, so the
        /// button image can show whether notes exist.
        /// </summary>
        private EnhancedButton CreateNotesButton(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formDetailViewModel == null || formField == null)
            {
                return null;
            }

            var button = new EnhancedButton
            {
                Style = Application.Current.Resources["FormFieldPickerButton"] as Style,
                Padding = 5d,
                Text = App.TranslationService.Translate("Notes"),
                VerticalOptions = LayoutOptions.Start,
                BindingContext = formField
            };

            button.SetBinding(Button.ImageProperty, new Binding("Notes", converter: new FormFieldNotesToImageConverter(), source: formField));

            // A new NotesPopup is built on every click. Its editor is enabled only while the view
            // model is enabled, and its BindingContext is the FormField, so note edits land on the
            // field directly.
            button.Clicked += async (object sender, EventArgs e) =>
            {
                var notesPopup = new NotesPopup();
                notesPopup.NotesEditor.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: formDetailViewModel));
                notesPopup.SetBinding(BindingContextProperty, new Binding(".", BindingMode.TwoWay, source: formField));
                await Navigation.PushPopupAsync(notesPopup);
            };

            return button;
        }

        /// <summary>
        /// Returns null when the view model or field is null or the type is not Number. The numeric
        /// keyboard only changes the on-screen keys, so the text bound two-way to Value can still
        /// hold any string.
        /// </summary>
        private Entry CreateNumberField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formDetailViewModel == null || formField == null || formField.Type != Model.FormTemplates.FormFieldType.Number)
            {
                return null;
            }

            var entry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Style = Application.Current.Resources["FormFieldEntry"] as Style,
                BindingContext = formField,
            };

            entry.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: formDetailViewModel));
            entry.SetBinding(Entry.TextProperty, new Binding("Value", mode: BindingMode.TwoWay, source: formField));
            // Every keystroke re-runs FieldCheck on the cached view model, which is what keeps the
            // min/max flags read by CreateMinMaxMessageStackLayout current.
            entry.TextChanged += (s, e) =>
            {
                _formDetailViewModel.FieldCheck();
            };

            return entry;
        }

        /// <summary>
        /// A bare asterisk styled by the "Required" resource and aligned to the top of the row.
        /// </summary>
        private Label CreateRequiredLabel()
        {
            var label = new Label { Text = "*" };
            label.Style = Application.Current.Resources["Required"] as Style;
            label.VerticalTextAlignment = TextAlignment.Start;

            return label;
        }

        /// <summary>
        /// Adds one tab per section in Data.FormSections order. Each tab holds a pass/fail bar and
        /// a scrolling list of that section's field rows.
        /// </summary>
        private void CreateSections(FormDetailViewModel formDetailViewModel)
        {
            foreach (var section in formDetailViewModel.Data.FormSections)
            {
                var tabViewItem = new SfTabItem
                {
                    Title = section.Name,
                    SelectionColor = Color.White,
                    TitleFontColor = Color.FromHex("#B4E7FB")
                };

                var stackLayout = new StackLayout();

                // Setting BindingContext to the section lets the Pass All and Fail All buttons
                // inside inherit it, so their "." command parameter resolves to this section.
                var passFailStackLayout = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    BindingContext = section,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 2,
                };

                var passFailSubStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
                var passAllButton = new EnhancedButton { Style = Application.Current.Resources["FormFieldActionButton"] as Style, Image = (FileImageSource)"ok_32.png", Padding = 5, Text = App.TranslationService.Translate("PassAll"), VerticalOptions = LayoutOptions.FillAndExpand };
                var failAllButton = new EnhancedButton { Style = Application.Current.Resources["FormFieldActionButton"] as Style, Image = (FileImageSource)"error_32.png", Padding = 5, Text = App.TranslationService.Translate("FailAll"), VerticalOptions = LayoutOptions.FillAndExpand };
                var scrollView = new ScrollView();
                var fieldStackLayout = new StackLayout();

                // Binds the tab's BindingContext to the FormSections path resolved against the
                // context it inherits.
                tabViewItem.SetBinding(BindingContextProperty, "FormSections");
                // The pass/fail bar shows only when the form's Data.IsPassFail is true, and its
                // buttons are further hidden while the view model is disabled.
                passFailStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsPassFail", source: formDetailViewModel));
                passAllButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", source: formDetailViewModel));
                failAllButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", source: formDetailViewModel));
                passAllButton.SetBinding(Button.CommandProperty, new Binding("PassSectionCommand", source: formDetailViewModel));
                failAllButton.SetBinding(Button.CommandProperty, new Binding("FailSectionCommand", source: formDetailViewModel));
                // Gives PassSectionCommand and FailSectionCommand the section object inherited
                // from passFailStackLayout as their parameter.
                passAllButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                failAllButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                passFailSubStackLayout.Children.Add(passAllButton);
                passFailSubStackLayout.Children.Add(failAllButton);
                passFailStackLayout.Children.Add(passFailSubStackLayout);
                stackLayout.Children.Add(passFailStackLayout);

                // Fields are laid out in section order, one CreateField row each, inside a single
                // vertical stack that the ScrollView wraps.
                foreach (var field in section.FormFields)
                {
                    fieldStackLayout.Children.Add(CreateField(formDetailViewModel, field));
                }

                scrollView.Content = fieldStackLayout;
                stackLayout.Children.Add(scrollView);
                tabViewItem.Content = stackLayout;
                // Inserting at Count - 2 keeps the last two tabs at the end, so sections land in
                // order just before them. For example, with three tabs the first section goes in
                // at index 1. The stack is then 4 items long, so the second section goes in at
                // index 2.
                tabView.Items.Insert(tabView.Items.Count - 2, tabViewItem);
            }
        }

        /// <summary>
        /// Hidden while the view model is disabled. Otherwise it runs CaptureSignatureCommand with
        /// the FormField as its parameter.
        /// </summary>
        private EnhancedButton CreateSignatureButton(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formField == null || formField.Type != Model.FormTemplates.FormFieldType.Signature)
            {
                return null;
            }

            var button = new EnhancedButton
            {
                Style = Application.Current.Resources["PickerButton"] as Style,
                Image = (FileImageSource)"contract_32.png",
                Padding = 5d,
                Text = App.TranslationService.Translate("Sign"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            button.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", source: formDetailViewModel));
            button.SetBinding(Button.CommandProperty, new Binding("CaptureSignatureCommand", source: formDetailViewModel));
            button.SetBinding(Button.CommandParameterProperty, new Binding(".", BindingMode.TwoWay, source: formField));

            return button;
        }

        /// <summary>
        /// Shows the captured signature as an image inside a fixed-height frame. The whole block is
        /// visible only when NullToIsVisibleConverter allows it for the field's SignatureBytes.
        /// </summary>
        private StackLayout CreateSignatureField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formField == null || formField.Type != Model.FormTemplates.FormFieldType.Signature)
            {
                return null;
            }

            var stackLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var frame = new Frame { BorderColor = Color.Gray, HasShadow = false, Margin = 2, HeightRequest = 150, Padding = 0, HorizontalOptions = LayoutOptions.Center };
            var cachedImage = new CachedImage { Margin = 0, DownsampleToViewSize = true, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 140 };

            stackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SignatureBytes", converter: new NullToIsVisibleConverter(), mode: BindingMode.OneWay, source: formField));
            // The image is rebuilt from SignatureBytes through ByteArrayToImageSourceConverter.
            // The binding is one-way, so the image refreshes when a new signature is stored on the
            // field.
            cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("SignatureBytes", converter: new ByteArrayToImageSourceConverter(), mode: BindingMode.OneWay, source: formField));

            frame.Content = cachedImage;
            stackLayout.Children.Add(frame);

            return stackLayout;
        }

        /// <summary>
        /// Same pattern as the number field but with the default keyboard: two-way Value binding,
        /// enabled by the view model's IsEnabled, and FieldCheck on each text change.
        /// </summary>
        private Entry CreateTextField(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            if (formField == null || formField.Type != Model.FormTemplates.FormFieldType.Text)
            {
                return null;
            }

            var entry = new Entry
            {
                Style = Application.Current.Resources["FormFieldEntry"] as Style,
                BindingContext = formField
            };

            entry.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: formDetailViewModel));
            entry.SetBinding(Entry.TextProperty, new Binding("Value", mode: BindingMode.TwoWay, source: formField));
            entry.TextChanged += (s, e) =>
            {
                _formDetailViewModel.FieldCheck();
            };

            return entry;
        }

        /// <summary>
        /// Shows a caption and the field's UnitOfMeasurement, and hides both when
        /// StringToIsVisibleConverter turns the value into false.
        /// </summary>
        private StackLayout CreateUnitOfWorkStackLayout(FormDetailViewModel formDetailViewModel, FormField formField)
        {
            var stackLayout = new StackLayout();
            var uomLabel = new Label { Style = Application.Current.Resources["FieldLabel"] as Style, Text = App.TranslationService.Translate("UnitOfMeasurement") };
            var uomLabelValue = new Label { Style = Application.Current.Resources["Label"] as Style };

            stackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("UnitOfMeasurement", converter: new StringToIsVisibleConverter(), source: formField));
            uomLabelValue.SetBinding(Label.TextProperty, new Binding("UnitOfMeasurement", source: formField));

            stackLayout.Children.Add(uomLabel);
            stackLayout.Children.Add(uomLabelValue);

            return stackLayout;
        }

        private void FormDetailView_Appearing(object sender, EventArgs e)
        {
            // An explicit cast, so a non-null BindingContext that is not an IFormDetailViewModel
            // throws here, while a null context leaves the field null and the method returns.
            _formDetailViewModel = (IFormDetailViewModel)BindingContext;

            if (_formDetailViewModel == null)
            {
                return;
            }

            // Load runs on every appearance, not only the first.
            _formDetailViewModel.Load();
            // Unsubscribe before subscribing, so that appearing more than once does not attach the
            // handler again each time.
            _formDetailViewModel.RefreshRequested -= FormDetailViewModel_RefreshRequested;
            _formDetailViewModel.RefreshRequested += FormDetailViewModel_RefreshRequested;
        }

        /// <summary>
        /// Subscribes to DataLoaded on each new context. The -= before += keeps one handler when
        /// the same view model is set again.
        /// </summary>
        private void FormDetailView_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext != null)
            {
                var formDetailViewModel = (FormDetailViewModel)BindingContext;

                if (formDetailViewModel != null)
                {
                    formDetailViewModel.DataLoaded -= FormDetailView_DataLoaded;
                    formDetailViewModel.DataLoaded += FormDetailView_DataLoaded;
                }
            }
        }

        /// <summary>
        /// Rebuilds the section tabs. The first tab and the last two are static, and section tabs
        /// sit between them.
        /// </summary>
        private void FormDetailView_DataLoaded(Form data)
        {
            var formDetailViewModel = (FormDetailViewModel)BindingContext;

            if (formDetailViewModel != null)
            {
                // A rebuild happens when the loaded form's Id differs from Data.Id, or when the
                // Ids match but only the three static tabs exist. A repeat load of the same form
                // that already has section tabs keeps them as they are.
                if (data.Id != formDetailViewModel.Data.Id ||
                    (data.Id == formDetailViewModel.Data.Id && tabView.Items.Count == 3))
                {
                    // Removes from the back so earlier indexes stay valid. For example, with 5
                    // tabs, i runs from 2 down to 1, which deletes both section tabs and keeps
                    // tabs 0, 3 and 4.
                    for (var i = tabView.Items.Count - 3; i >= 1; i--)
                    {
                        tabView.Items.RemoveAt(i);
                    }

                    CreateSections(formDetailViewModel);
                }
            }
        }

        /// <summary>
        /// Marshals Refresh onto the main thread through Device.BeginInvokeOnMainThread, since the
        /// refresh updates bound UI.
        /// </summary>
        private void FormDetailViewModel_RefreshRequested()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _formDetailViewModel.Refresh();
            });
        }

        /// <summary>
        /// Offers "Diagram" only when the view model has one, and "LoadLastValues" only when saving
        /// is shown outside a mass action. "NavigateToAssetLocation" is always offered.
        /// </summary>
        private async void MoreActions_Clicked(object sender, EventArgs e)
        {
            var actions = new List<string>();

            if (_formDetailViewModel.HasDiagram)
            {
                actions.Add(App.TranslationService.Translate("Diagram"));
            }

            if (_formDetailViewModel.ShowSave && !_formDetailViewModel.IsMassAction) { actions.Add(App.TranslationService.Translate("LoadLastValues")); }
            actions.Add(App.TranslationService.Translate("NavigateToAssetLocation"));

            var actionSheet = await new NotificationService().ShowActionSheet(App.TranslationService.Translate("MoreActions"), App.TranslationService.Translate("Cancel"), null, actions.ToArray());

            // The sheet returns the chosen label, so each branch compares it to the same
            // translated string used when the list was built. Cancel or any other result matches
            // no branch and does nothing.
            if (actionSheet.Equals(App.TranslationService.Translate("Diagram")))
            {
                await ViewDiagram();
            }
            else if (actionSheet.Equals(App.TranslationService.Translate("LoadLastValues")))
            {
                await _formDetailViewModel.OnLoadLastValues();
            }
            else if (actionSheet.Equals(App.TranslationService.Translate("NavigateToAssetLocation")))
            {
                await _formDetailViewModel.NavigateToAssetCoordinates();
            }
        }

        /// <summary>
        /// Applies the user's general date format to the picker that raised the event. When the
        /// preference is missing or its format is empty, the picker keeps its current format.
        /// </summary>
        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            DateFormatPreference dateFormatPreference = App.CurrentSessionService.GetDateFormatPreference();

            if (dateFormatPreference != null && !string.IsNullOrEmpty(dateFormatPreference.GeneralDateFormat))
            {
                ((DatePicker)sender).Format = dateFormatPreference.GeneralDateFormat;
            }
        }

        /// <summary>
        /// Opens the fail popup with the page's own BindingContext and no range check.
        /// </summary>
        private async void OpenFailFormPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new FailFormPopup { BindingContext = BindingContext });
        }

        /// <summary>
        /// Passing is gated by ValidateMinMax: if any value is outside its allowed range, an error
        /// alert shows and the pass popup does not open.
        /// </summary>
        private async void OpenPassFormPopup(object sender, EventArgs e)
        {
            if (_formDetailViewModel.ValidateMinMax())
            {
                await Navigation.PushPopupAsync(new PassFormPopup { BindingContext = BindingContext });
            }
            else
            {
                await App.AlertService.ShowError(App.TranslationService.Translate("ThisFormCannotBePassedBecauseSomeFieldValuesAreNotWithinAllowedRanges"));
            }
        }

        /// <summary>
        /// Builds a LookupViewModel described by property names. TargetObject is the Attachment
        /// bound to the tapped element, which must be an Element whose BindingContext is an
        /// Attachment for the cast to succeed.
        /// </summary>
        private async void ShowAttachmentLabelPopup(object sender, EventArgs e)
        {
            LookupViewModel lookupViewModel = new()
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                TargetObject = (PribeVio.Ignite.Attachment)((Element)sender).BindingContext,
                IdProperty = "AttachmentLabelId",
                ValueProperty = "AttachmentLabel",
                ListDataProperty = "AttachmentLabels"
            };
            // Load runs before the popup is pushed, so the popup receives an already loaded
            // lookup.
            lookupViewModel.Load();

            await Navigation.PushPopupAsync(new AttachmentLabelPopup { BindingContext = lookupViewModel });
        }

        /// <summary>
        /// Toggles the completed-date popup, so the same handler both opens and closes it.
        /// </summary>
        private void ShowCompletedDatePopup(object sender, EventArgs e)
        {
            completedDatePopup.IsOpen = !completedDatePopup.IsOpen;
        }

        /// <summary>
        /// Lookup over LicensedUsers, with ValueProperty "Data.PerformedBy" and no TargetObject or
        /// IdProperty set. Load runs before the popup opens.
        /// </summary>
        private async void ShowUserPopup(object sender, EventArgs e)
        {
            LookupViewModel lookupViewModel = new()
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = "Data.PerformedBy",
                ListDataProperty = "LicensedUsers"
            };
            lookupViewModel.Load();

            await Navigation.PushPopupAsync(new UserPopup { BindingContext = lookupViewModel });
        }

        /// <summary>
        /// Uses the combined diagram popup only when both an asset diagram and a form diagram
        /// exist. Otherwise it runs OpenFormDiagramCommand with a null parameter.
        /// </summary>
        private async Task ViewDiagram()
        {
            var formDetailViewModel = (FormDetailViewModel)BindingContext;

            if (formDetailViewModel != null)
            {
                if (formDetailViewModel.HasAssetDiagram && formDetailViewModel.HasFormDiagram)
                {
                    // The popup view model takes the current user and application manager, plus
                    // the tenant and the stored internal file names of both diagrams.
                    FormDiagramPopupViewModel formDiagramPopupViewModel = new(App.CurrentUser, App.ApplicationManager)
                    {
                        TenantId = formDetailViewModel.Data.TenantId,
                        FormDiagramFileName = formDetailViewModel.Data.Diagram.InternalName,
                        AssetDiagramFileName = formDetailViewModel.AssetDiagram.InternalName
                    };
                    FormDiagramPopup formDiagramPopup = new() { BindingContext = formDiagramPopupViewModel };
                    await Navigation.PushPopupAsync(formDiagramPopup);
                }
                else
                {
                    formDetailViewModel.OpenFormDiagramCommand.Execute(null);
                }
            }
        }
    }
}
