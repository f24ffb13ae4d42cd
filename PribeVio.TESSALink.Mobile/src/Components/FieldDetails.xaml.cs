/*
 * Edits one value of a form field, attachment or model property on a page whose input controls are
 * built in code, chosen by the view model's field type and model kind. The constructor makes a
 * FieldDetailsViewModel the binding context, Appearing wires view-model events, and Appeared
 * (guarded so the build happens once) computes the next empty and next required fields and then
 * adds the matching editor to fieldStackLayout. Each editor binds two-way to Model or
 * Model.<ModelPropertyName>. The signature pad and map built there are kept in fields so the
 * clear, save-signature and pin-moved handlers can reach them later, and Disappearing unhooks the
 * save-signature handler.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Services;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Pickers;
using Syncfusion.XForms.SignaturePad;
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Components
{
    public partial class FieldDetails : ExtendedContentPage
    {
        /// <summary>
        /// Exposes an IViewModel as a one-way bindable property with a null default. The page's own
        /// logic reads BindingContext, which the constructor sets to its own FieldDetailsViewModel,
        /// so nothing in this class consults this value.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(IViewModel), typeof(FieldDetails), default(IViewModel), BindingMode.OneWay);

        /// <summary>
        /// Set once the Appeared handler starts building the editor for a non-null model, so later
        /// Appeared events return early; the catch block clears it again so a failed build can be
        /// retried.
        /// </summary>
        private bool hasCreatedDynamicComponents = false;
        /// <summary>
        /// Map created only by the GPS branch of the build; the pin-location handler re-centres it,
        /// and that handler is subscribed only for GPS field types.
        /// </summary>
        private CustomMap map;
        /// <summary>
        /// Navigation stack depth recorded on Appearing and compared on Disappearing, to tell a pop
        /// (depth not larger) from a push of another page on top.
        /// </summary>
        private int navigationStackCount = 0;
        /// <summary>
        /// Signature pad created by either signature branch of the build; Clear_Clicked and the
        /// save-signature handler do nothing while it is null.
        /// </summary>
        private SfSignaturePad signaturePad;

        /// <summary>
        /// Sets up the view model and the event wiring before any editor exists. Android subscribes
        /// to Appeared here, once, while iOS subscribes inside each Appearing, so on iOS the
        /// handler can be attached several times and relies on the created flag to skip repeat
        /// builds.
        /// </summary>
        public FieldDetails()
        {
            InitializeComponent();
            // The handlers below cast BindingContext back to FieldDetailsViewModel, so the binding
            // context must stay of this type.
            BindingContext = new FieldDetailsViewModel();

            (BindingContext as FieldDetailsViewModel).OnCloseAction += () =>
            {
                // When the view model closes, the dynamically built editors are dropped from the
                // layout; the created flag is left as it is.
                fieldStackLayout.Children.Clear();
            };

            GoBackCommand = (BindingContext as FieldDetailsViewModel).GoBackCommand;

            if (Device.RuntimePlatform == Device.Android)
            {
                Appeared += FieldDetails_Appeared;
            }
            Appearing += FieldDetails_Appearing;
            Disappearing += FieldDetails_Disappearing;
        }

        public IViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IViewModel; }
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Wipes the drawn strokes and the stored signature together. For a Signature-type
        /// FormField it nulls the Signature's names and bytes plus the field's SignatureBytes; for
        /// an Attachment shown as a signature it nulls the attachment's names and bytes. Those
        /// FileBytes are the same properties the preview image and the pad bind to in the build.
        /// </summary>
        private void Clear_Clicked(object sender, EventArgs e)
        {
            if (signaturePad != null)
            {
                signaturePad.Clear();

                var viewModel = BindingContext as FieldDetailsViewModel;
                if (viewModel != null)
                {
                    if (viewModel.Model is FormField field && field != null && field.Type == FormFieldType.Signature)
                    {
                        field.Signature.InternalName = null;
                        field.Signature.Name = null;
                        field.SignatureBytes = null;
                        field.Signature.FileBytes = null;
                    }

                    if (viewModel.Model is Attachment attachment && attachment != null && viewModel.IsSignature)
                    {
                        attachment.InternalName = null;
                        attachment.Name = null;
                        attachment.FileBytes = null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the page in two stages. It first works out navigation hints (the next field, the
        /// next required field and how many empty fields remain) from the sibling Field list. It
        /// then picks at most one editor, checking in order: pass/fail, dependent records
        /// (autocomplete, tree, list), string, date, bool, int, decimal, double, GPS, signature,
        /// byte array and interval. The first match wins, so branch order decides cases that fit
        /// several tests.
        /// </summary>
        private void FieldDetails_Appeared(object sender, EventArgs e)
        {
            // because the appearing event is dependent of the java thread, processing can run before the page fully loaded!
            if (hasCreatedDynamicComponents)
                return;

            FieldDetailsViewModel viewModel = (FieldDetailsViewModel)BindingContext;
            // The flag is set only when a model exists, so an Appeared that comes before the model
            // is assigned leaves the page free to build on a later Appeared.
            if (viewModel != null && viewModel.Model != null)
                hasCreatedDynamicComponents = true;

            try
            {
                // determine next fields
                if (viewModel.Field != null && viewModel.Field.Fields != null)
                {
                    var currentField = viewModel.Field;

                    var formFields = currentField.Fields;

                    // Position just after the current field. FindIndex gives -1 when the current
                    // field's InternalId is absent, which turns into 0 and starts the search at
                    // the top. Example: a current field at index 2 gives 3, so fields from index 3
                    // onward are searched first.
                    int currentPosition = (formFields.FindIndex(x => x.InternalId == currentField.InternalId) + 1);

                    // get the next non-required field
                    var nextField = GetNextFields(formFields, currentPosition, false)?.FirstOrDefault();
                    // If nothing empty and editable follows the current field, the search wraps to
                    // the start of the list. That second search also covers the current field, so
                    // it can come back as its own next field while it is still empty.
                    if (nextField != null)
                    {
                        viewModel.NextField = nextField;
                    }
                    else
                    {
                        // When neither search finds a field, NextField is left unchanged.
                        nextField = GetNextFields(formFields, 0, false)?.FirstOrDefault();
                        if (nextField != null)
                            viewModel.NextField = nextField;
                    }

                    // get the next required field
                    if (viewModel.NextField != null && viewModel.NextField.IsRequired)
                    {
                        // A next field that is itself required doubles as the next required field,
                        // so no further search is needed.
                        viewModel.NextRequiredField = viewModel.NextField;
                    }
                    else
                    {
                        // Otherwise required, empty, editable fields after the current one are
                        // searched first, then the search wraps to the start of the list, as for
                        // the next field.
                        var nextRequiredFields = GetNextFields(formFields, currentPosition, true);
                        if (nextRequiredFields != null && nextRequiredFields.Any())
                        {
                            viewModel.NextRequiredField = nextRequiredFields?.FirstOrDefault();
                        }
                        else
                        {
                            nextRequiredFields = GetNextFields(formFields, 0, true);
                            if (nextRequiredFields != null)
                                viewModel.NextRequiredField = nextRequiredFields.FirstOrDefault();
                        }
                    }

                    // count the number of remaining non-required fields
                    viewModel.FieldsLeft = GetNextFields(formFields, 0, false).Count() - 1;

                    // count the number of remaining required fields
                    viewModel.RequiredFieldsLeft = GetNextFields(formFields, 0, true).Count();
                    // RequiredFieldsLeft counts required, empty, editable fields in the whole
                    // list, then takes one off when the current field is required, whether or not
                    // it is filled. Example: required fields A (current), B and C all empty and
                    // editable give a count of 3, minus 1 for A, leaving 2.
                    if (currentField.IsRequired)
                        viewModel.RequiredFieldsLeft--;

                    // The action bar is turned on only in this branch, that is, when the current
                    // field has a sibling list.
                    viewModel.ShowActionBar = true;
                    // FieldsLeft is the count of empty, editable fields minus one, treating one of
                    // them as the current field. Example: four empty fields give 3 and
                    // HasNextFields true. A single empty field gives 0, which still counts as
                    // having next fields. With none empty, FieldsLeft is -1 and HasNextFields is
                    // false.
                    viewModel.HasNextFields = viewModel.FieldsLeft >= 0;
                }

                if (viewModel.IsFormField)
                {
                    FormField formField = viewModel.Model as FormField;
                    // The pass/fail layout is used only when exactly three default values exist,
                    // taken in order as pass, fail and not-applicable. Each button sends its own
                    // value text as the command parameter and takes its background from
                    // formField.Value compared against that same text.
                    if (formField != null && formField.IsPassFail && formField.DefaultValues != null && formField.DefaultValues.Length == 3)
                    {
                        // The buttons sit side by side, so the stack is turned horizontal and
                        // centred for this case only.
                        fieldStackLayout.Orientation = StackOrientation.Horizontal;
                        fieldStackLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;

                        // Pass button
                        var passButton = new ActionBarButton
                        {
                            CommandParameter = formField.DefaultValues[0],
                            Image = "FormFieldPass.png",
                            Padding = 10,
                            Text = formField.DefaultValues[0],
                            TextColor = Color.Black
                        };
                        // The command comes from the view model by binding. The background is
                        // recomputed from formField.Value through the converter, with this
                        // button's value as the parameter.
                        passButton.SetBinding(ActionBarButton.CommandProperty, new Binding("SelectPassFailFieldValueCommand", source: viewModel));
                        passButton.SetBinding(ActionBarButton.BackgroundColorProperty, new Binding("Value", converter: new Converters.PassFailFieldValueToBackgroundColorConverter(), converterParameter: formField.DefaultValues[0], source: formField));
                        fieldStackLayout.Children.Add(passButton);

                        // Fail button
                        var failButton = new ActionBarButton
                        {
                            CommandParameter = formField.DefaultValues[1],
                            Image = "FormFieldFail.png",
                            Padding = 10,
                            Text = formField.DefaultValues[1],
                            TextColor = Color.Black
                        };
                        failButton.SetBinding(ActionBarButton.CommandProperty, new Binding("SelectPassFailFieldValueCommand", source: viewModel));
                        failButton.SetBinding(ActionBarButton.BackgroundColorProperty, new Binding("Value", converter: new Converters.PassFailFieldValueToBackgroundColorConverter(), converterParameter: formField.DefaultValues[1], source: formField));
                        fieldStackLayout.Children.Add(failButton);

                        // NA button
                        var naButton = new ActionBarButton
                        {
                            CommandParameter = formField.DefaultValues[2],
                            Image = "FormFieldNA.png",
                            Padding = 10,
                            Text = formField.DefaultValues[2],
                            TextColor = Color.Black
                        };
                        naButton.SetBinding(ActionBarButton.CommandProperty, new Binding("SelectPassFailFieldValueCommand", source: viewModel));
                        naButton.SetBinding(ActionBarButton.BackgroundColorProperty, new Binding("Value", converter: new Converters.PassFailFieldValueToBackgroundColorConverter(), converterParameter: formField.DefaultValues[2], source: formField));
                        fieldStackLayout.Children.Add(naButton);

                        // no further editing to be done, this field is a picklist with three options
                        return;
                    }
                }
                
                // if three are many dependent records, display the list
                if (viewModel.Field != null && viewModel.Field.DependentRecords != null && viewModel.IsAutoComplete)
                {
                    // Dependent records with IsAutoComplete set get a free-text autocomplete. The
                    // filter runs with an empty string first, so FilteredListValues is computed
                    // before it is assigned; DataSource takes that collection directly rather than
                    // through a binding.
                    viewModel.FilterListValues(String.Empty);

                    var autoComplete = new SfAutoComplete
                    {
                        DataSource = viewModel.FilteredListValues,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black
                    };

                    // The text is bound two-way to Model.<ModelPropertyName>, so the autocomplete
                    // edits that property as text rather than selecting a record object.
                    autoComplete.SetBinding(SfAutoComplete.TextProperty, $"Model.{viewModel.ModelPropertyName}", mode: BindingMode.TwoWay);

                    // Lets the view model refocus the input later; SetFieldFocus finds the
                    // autocomplete among the layout's children by its exact type.
                    viewModel.SetFieldFocusAction += SetFieldFocus;
                    fieldStackLayout.Children.Add(autoComplete);

                    // Focus is queued on the main thread rather than called directly, so it runs
                    // after the control has been added and this handler has returned.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        autoComplete.Focus();
                    });
                }
                // if three are many dependent records, display the list
                else if (viewModel.Field != null && viewModel.Field.DependentRecords != null && viewModel.Field.ShowAsTreeView)
                {
                    // Tree branch: dependent records flagged ShowAsTreeView are shown as a
                    // hierarchy, each item's children read from its SubItems property. Unlike the
                    // list branch, ItemsSource is DependentRecords itself, not the filtered
                    // values.
                    viewModel.FilterListValues(String.Empty);

                    var frame = new Frame
                    {
                        BackgroundColor = Color.White,
                        BorderColor = Color.LightGray,
                        HasShadow = false,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        Margin = 0,
                        Padding = 1
                    };

                    var treeView = new SfTreeView
                    {
                        BackgroundColor = Color.White,
                        ChildPropertyName = "SubItems",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        ItemsSource = viewModel.Field.DependentRecords,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            // Each row shows the field's shared TreeViewItemIcon at 16 by 16,
                            // followed by the item's Name truncated at the end.
                            StackLayout stackLayout = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(5, 0)
                            };

                            // icon
                            var image = new Image { Source = viewModel.Field.TreeViewItemIcon, HeightRequest = 16, WidthRequest = 16 };
                            stackLayout.Children.Add(image);

                            // name
                            var nameLabel = new Label
                            {
                                LineBreakMode = LineBreakMode.TailTruncation,
                                Margin = 5,
                                TextColor = Color.FromHex("#0C61A1"),
                                VerticalTextAlignment = TextAlignment.Center
                            };
                            nameLabel.SetBinding(Label.TextProperty, "Name");

                            stackLayout.Children.Add(nameLabel);

                            return stackLayout;
                        }),
                        SelectionMode = Syncfusion.XForms.TreeView.SelectionMode.Single,
                        SelectionBackgroundColor = Color.LightGray,
                    };

                    // The view is refreshed on every selection change and whenever the view model
                    // raises RefreshTreeView, so row visuals follow changes made from either side.
                    treeView.SelectionChanged += (object sender2, ItemSelectionChangedEventArgs args) =>
                    {
                        treeView.RefreshView();
                    };

                    // Selection binds two-way to Model when there is no property name, or to
                    // Model.<ModelPropertyName> otherwise; for example, a property name Location
                    // gives the path Model.Location.
                    string bindingPropertyName = "Model";
                    if (!String.IsNullOrEmpty(viewModel.ModelPropertyName))
                        bindingPropertyName += $".{viewModel.ModelPropertyName}";

                    treeView.SetBinding(SfTreeView.SelectedItemProperty, bindingPropertyName, mode: BindingMode.TwoWay);

                    viewModel.RefreshTreeView += () =>
                    {
                        treeView.RefreshView();
                    };

                    frame.Content = treeView;
                    fieldStackLayout.Children.Add(frame);
                }
                // if three are many dependent records, display the list
                else if (viewModel.Field != null && viewModel.Field.DependentRecords != null && viewModel.Field.DependentRecords is System.Collections.IList dependentRecords && dependentRecords.Count > 0 && viewModel.FieldType != null)
                {
                    // List branch: needs a non-empty dependent record list and a known FieldType.
                    // A search entry passes every text change to FilterListValues, and the list
                    // below binds to FilteredListValues, so typing narrows the choices.
                    viewModel.FilterListValues(String.Empty);

                    // The placeholder is built from the label with its colons removed; a label of
                    // Site: gives "Enter a Site or select one from the list".
                    var editor = new Entry()
                    {
                        FontSize = 14,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        Placeholder = "Enter a " + viewModel.Label.Replace(":", String.Empty) + " or select one from the list"
                    };
                    editor.TextChanged += (object sender2, TextChangedEventArgs args) =>
                    {
                        // for list views, filter the list based on the text input
                        viewModel.FilterListValues(args.NewTextValue);
                    };
                    fieldStackLayout.Children.Add(editor);

                    var frame = new Frame
                    {
                        BackgroundColor = Color.White,
                        BorderColor = Color.LightGray,
                        HasShadow = false,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        Margin = 0,
                        Padding = 1
                    };

                    // Multiple selection is used only when the view model allows several values.
                    // In that case the chosen items are written back by OnSelectionChanged instead
                    // of through SelectedItem.
                    var listView = new Syncfusion.ListView.XForms.SfListView()
                    {
                        SelectionMode = viewModel.AllowMultiple ? Syncfusion.ListView.XForms.SelectionMode.Multiple : Syncfusion.ListView.XForms.SelectionMode.Single,
                        HeightRequest = 250,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            var label = new Label
                            {
                                LineBreakMode = LineBreakMode.TailTruncation,
                                Margin = 5,
                                TextColor = Color.FromHex("#0C61A1"),
                                VerticalTextAlignment = TextAlignment.Center
                            };

                            // Row text depends on FieldType. Id-name objects, their subclasses and
                            // custom statuses show Name. Enums, and generic types whose first
                            // argument is an enum (such as a nullable enum), go through
                            // EnumToStringConverter. Colour values go through
                            // HexToColorNameConverter, and anything else shows the item as is.
                            if (viewModel.FieldType == typeof(IdNameValueObject) || viewModel.FieldType.IsSubclassOf(typeof(IdNameValueObject)) || viewModel.FieldType == typeof(CustomStatus))
                            {
                                label.SetBinding(Label.TextProperty, "Name");
                            }
                            else if (viewModel.FieldType.IsSubclassOf(typeof(Enum)) || (viewModel.FieldType.IsGenericType && viewModel.FieldType.GenericTypeArguments[0].IsSubclassOf(typeof(Enum))))
                            {
                                label.SetBinding(Label.TextProperty, ".", converter: new Converters.EnumToStringConverter());
                            }
                            else if (viewModel.IsColor)
                            {
                                label.SetBinding(Label.TextProperty, ".", converter: new Converters.HexToColorNameConverter());
                            }
                            else
                                label.SetBinding(Label.TextProperty, ".");

                            // Colour items also get a 24 by 24 ellipse, filled from the item
                            // string, placed before the text label.
                            if (viewModel.IsColor)
                            {
                                var colorStackLayout = new StackLayout()
                                {
                                    Orientation = StackOrientation.Horizontal
                                };

                                var colorEllipse = new Xamarin.Forms.Shapes.Ellipse()
                                {
                                    HeightRequest = 24,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Margin = 5,
                                    VerticalOptions = LayoutOptions.Center,
                                    WidthRequest = 24
                                };

                                colorEllipse.SetBinding(Xamarin.Forms.Shapes.Ellipse.FillProperty, new Binding(".", converter: new Converters.StringToColorConverter()));

                                colorStackLayout.Children.Add(colorEllipse);

                                colorStackLayout.Children.Add(label);

                                return colorStackLayout;
                            }

                            return label;
                        }),
                        SelectionBackgroundColor = Color.LightGray
                    };
                    listView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, "FilteredListValues");

                    string bindingPropertyName = "Model";
                    if (!String.IsNullOrEmpty(viewModel.ModelPropertyName))
                        bindingPropertyName += $".{viewModel.ModelPropertyName}";

                    // For multi-select, the current array is read by reflection from the model
                    // property named ModelPropertyName and must be an IdNameValueObject array; a
                    // null array starts as an empty selection. SelectedListViewItems holds the
                    // selection two-way, and each change invokes OnSelectionChanged to write it
                    // back as an array.
                    if (viewModel.AllowMultiple)
                    {
                        IdNameValueObject[] idNameValueObjectList = (IdNameValueObject[])viewModel.Model.GetType().GetProperty(viewModel.ModelPropertyName).GetValue(viewModel.Model);
                        viewModel.SelectedListViewItems = new System.Collections.ObjectModel.ObservableCollection<object>(idNameValueObjectList ?? new IdNameValueObject[0]);
                        listView.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectedItemsProperty, new Binding("SelectedListViewItems", mode: BindingMode.TwoWay, source: viewModel));
                        listView.SelectionChangedCommand = new Ignite.ViewModels.RelayCommand(OnSelectionChanged);
                        // The command parameter binds to the list's inherited binding context;
                        // OnSelectionChanged takes no argument and reads the view model instead.
                        listView.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectionChangedCommandParameterProperty, $".");
                    }
                    else
                    {
                        listView.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectedItemProperty, bindingPropertyName, mode: BindingMode.TwoWay);
                    }

                    frame.Content = listView;
                    fieldStackLayout.Children.Add(frame);

                    // Focus goes to the search entry, so the user can type straight away.
                    editor.Focus();
                }
                else if (viewModel.FieldType == typeof(string) || viewModel.DomainSpecificFieldType == typeof(string))
                {
                    // String branch: three shapes share one layout slot. Multiline text uses an
                    // editor inside a rounded frame, colours use a filter chip group, and
                    // everything else uses a single-line entry. The editor and the entry bind
                    // two-way to Model itself when ModelPropertyName is empty, which is how a
                    // plain string model is edited.
                    View control = null;
                    Editor editor = null;
                    if (viewModel.IsMultiline)
                    {
                        control = new Frame { BorderColor = Color.LightGray, CornerRadius = 5, HasShadow = false, Padding = 0 };

                        editor = new Editor()
                        {
                            AutoSize = EditorAutoSizeOption.TextChanges,
                            HeightRequest = 150,
                            IsVisible = !viewModel.Field.IsReadOnly,
                            BackgroundColor = Color.White,
                            TextColor = Color.Black
                        };

                        if (String.IsNullOrEmpty(viewModel.ModelPropertyName))
                        {
                            editor.SetBinding(Editor.TextProperty, "Model", mode: BindingMode.TwoWay);
                        }
                        else
                        {
                            editor.SetBinding(Editor.TextProperty, $"Model.{viewModel.ModelPropertyName}", mode: BindingMode.TwoWay);
                        }

                        ((Frame)control).Content = editor;
                    }
                    else if (viewModel.IsColor)
                    {
                        // The chip group's items are not bound to the model value here; they come
                        // from the view model's Colors list through ColorToChipConverter.
                        control = new SfChipGroup
                        {
                            BackgroundColor = Color.Yellow,
                            HeightRequest = 200,
                            Type = SfChipsType.Filter,
                            ChipBorderWidth = 1
                        };

                        ((SfChipGroup)control).ChipLayout = new FlexLayout()
                        {
                            AlignContent = FlexAlignContent.End,
                            AlignItems = FlexAlignItems.End,
                            Direction = FlexDirection.Column,
                            HorizontalOptions = LayoutOptions.Start,
                            JustifyContent = FlexJustify.End,
                            VerticalOptions = LayoutOptions.Center,
                            Wrap = FlexWrap.Wrap
                        };

                        ((SfChipGroup)control).SetBinding(SfChipGroup.ItemsProperty, new Binding("Colors", converter: new Converters.ColorToChipConverter(), source: viewModel));
                    }
                    else
                    {
                        control = new Entry
                        {
                            IsVisible = !viewModel.Field.IsReadOnly
                        };

                        // Only the single-line entry registers SetFieldFocus in this branch. That
                        // method looks for a direct Entry child, and the multiline editor sits
                        // inside a frame.
                        viewModel.SetFieldFocusAction += SetFieldFocus;

                        if (String.IsNullOrEmpty(viewModel.ModelPropertyName))
                        {
                            // this is a string field that is single line and not part of a special object (plain string with no binding path)
                            control.SetBinding(Entry.TextProperty, "Model", mode: BindingMode.TwoWay);
                        }
                        else
                        {
                            control.SetBinding(Entry.TextProperty, $"Model.{viewModel.ModelPropertyName}", mode: BindingMode.TwoWay);
                        }

                        // if this is a barcode field, display the barcode action bar
                        if (viewModel.ModelPropertyName == "Barcode")
                        {
                            // The barcode action bar is shown only when the bound property is
                            // named exactly Barcode.
                            barcodeActionBar.IsVisible = true;
                        }
                    }

                    fieldStackLayout.Children.Add(control);

                    // The multiline editor is focused directly because the control added to the
                    // layout is its frame. Otherwise the added control itself gets focus,
                    // including the chip group.
                    if (editor != null)
                        editor.Focus();
                    else
                        control.Focus();
                }
                else if (viewModel.FieldType == typeof(DateTime) || viewModel.FieldType == typeof(DateTime?) || viewModel.DomainSpecificFieldType == typeof(DateTime) || viewModel.DomainSpecificFieldType == typeof(DateTime?))
                {
                    // Date branch: the original value is first shown as a date, and the calendar
                    // binds its selected date two-way to the model property.
                    originalValue.SetBinding(Field.ValueProperty, new Binding("OriginalPropertyValue", converter: new Converters.DateToStringConverter(), mode: BindingMode.OneWay, converterParameter: "default", source: viewModel));
                    var control = new SfCalendar
                    {
                        IsVisible = !viewModel.Field.IsReadOnly,
                        MonthViewSettings = new MonthViewSettings
                        {
                            TodaySelectionBackgroundColor = Color.FromHex("#0C61A1"),
                            DateSelectionColor = Color.FromHex("#0C61A1")
                        }
                    };
                    control.SetBinding(SfCalendar.SelectedDateProperty, $"Model.{viewModel.ModelPropertyName}", mode: BindingMode.TwoWay);
                    fieldStackLayout.Children.Add(control);

                    // && binds tighter than ||, so this reads as a date-only form field, or an
                    // asset attribute whose data type is Date. In either case no time picker is
                    // added.
                    if (viewModel.Model is FormField formField && formField.Type == FormFieldType.Date || viewModel.Model is Model.Assets.AssetAttribute assetAttributeDate && assetAttributeDate.Attribute.DataType == Model.Attributes.AttributeDataType.Date)
                    {
                        // done creating since the field is date only
                    }
                    else
                    {
                        // For date-time values, this second SetBinding replaces the date-only
                        // display of the original value with a date-and-time one. A time picker
                        // then edits the time part of the same property, and its converter gets
                        // the model as the parameter.
                        originalValue.SetBinding(Field.ValueProperty, new Binding("OriginalPropertyValue", converter: new Converters.DateTimeToStringConverter(), mode: BindingMode.OneWay, converterParameter: "default", source: viewModel));
                        var timePickerControl = new SfTimePicker
                        {
                            EnableLooping = true,
                            Format = TimeFormat.h_mm_ss_a,
                            HeightRequest = 100,
                            IsVisible = !viewModel.Field.IsReadOnly,
                            MeridiemHeaderText = String.Empty,
                            PickerMode = PickerMode.Default,
                            ShowHeader = false
                        };
                        timePickerControl.SetBinding(SfTimePicker.TimeProperty, new Binding($"Model." +viewModel.ModelPropertyName, converter: new Converters.DateTimeToTimeSpanConverter(), mode: BindingMode.TwoWay, converterParameter: viewModel.Model));
                        fieldStackLayout.Children.Add(timePickerControl);
                    }
                }
                else if (viewModel.FieldType == typeof(bool) || viewModel.FieldType == typeof(bool?) || viewModel.DomainSpecificFieldType == typeof(bool) || viewModel.DomainSpecificFieldType == typeof(bool?))
                {
                    // Bool branch: a fixed two-row list of false and true, whose selected item is
                    // bound two-way to Model or Model.<ModelPropertyName>. There is no search
                    // entry and no view-model filtering here.
                    var frame = new Frame
                    {
                        BackgroundColor = Color.White,
                        BorderColor = Color.FromHex("#0C61A1"),
                        HasShadow = false,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        Margin = 0,
                        Padding = 1
                    };

                    var listView = new Syncfusion.ListView.XForms.SfListView()
                    {
                        HeightRequest = 250,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            var label = new Label
                            {
                                Margin = 5,
                                VerticalTextAlignment = TextAlignment.Center
                            };
                            label.SetBinding(Label.TextProperty, ".");

                            return label;
                        }),
                        SelectionBackgroundColor = Color.LightGray
                    };
                    // ItemsSource comes from a source binding to a local array rather than from
                    // the view model.
                    listView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, new Binding(".", source: new bool [] { false, true }));

                    string bindingPropertyName = "Model";
                    if (!String.IsNullOrEmpty(viewModel.ModelPropertyName))
                        bindingPropertyName += $".{viewModel.ModelPropertyName}";

                    listView.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectedItemProperty, bindingPropertyName, mode: BindingMode.TwoWay);

                    frame.Content = listView;
                    fieldStackLayout.Children.Add(frame);
                }
                else if (viewModel.FieldType == typeof(int) || viewModel.FieldType == typeof(int?))
                {
                    // The int branch checks only FieldType, unlike its numeric neighbours, which
                    // also accept DomainSpecificFieldType. The box allows null, takes no decimals
                    // and spans the full Int32 range.
                    var control = new SfNumericTextBox
                    {
                        AllowNull = true,
                        BorderColor = Color.LightGray,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        Maximum = int.MaxValue,
                        MaximumNumberDecimalDigits = 0,
                        Minimum = int.MinValue
                    };
                    control.SetBinding(SfNumericTextBox.ValueProperty, $"Model.{viewModel.ModelPropertyName}", mode: BindingMode.TwoWay);
                    viewModel.SetFieldFocusAction += SetFieldFocus;
                    fieldStackLayout.Children.Add(control);

                    control.Focus();
                }
                else if (viewModel.FieldType == typeof(decimal) || viewModel.FieldType == typeof(decimal?) || viewModel.DomainSpecificFieldType == typeof(decimal) || viewModel.DomainSpecificFieldType == typeof(decimal?))
                {
                    // Decimal values allow up to five decimal places across the full decimal
                    // range; StringToNumberConverter sits between the box's value and the model
                    // property.
                    var control = new SfNumericTextBox
                    {
                        AllowNull = true,
                        BorderColor = Color.LightGray,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        Maximum = Decimal.MaxValue,
                        MaximumNumberDecimalDigits = 5,
                        Minimum = Decimal.MinValue
                    };
                    control.SetBinding(SfNumericTextBox.ValueProperty, $"Model.{viewModel.ModelPropertyName}", converter: new Converters.StringToNumberConverter(), mode: BindingMode.TwoWay);
                    viewModel.SetFieldFocusAction += SetFieldFocus;
                    fieldStackLayout.Children.Add(control);

                    control.Focus();
                }
                else if (viewModel.FieldType == typeof(double) || viewModel.FieldType == typeof(double?) || viewModel.DomainSpecificFieldType == typeof(double) || viewModel.DomainSpecificFieldType == typeof(double?))
                {
                    // Double values reuse the decimal limits, parse in decimal mode, and run the
                    // view model's ConfirmCommand when the return key is pressed.
                    var control = new SfNumericTextBox
                    {
                        AllowNull = true,
                        BorderColor = Color.LightGray,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        ReturnCommand = viewModel.ConfirmCommand,
                        Maximum = Decimal.MaxValue,
                        MaximumNumberDecimalDigits = 5,
                        Minimum = Decimal.MinValue,
                        ParserMode = Parsers.Decimal
                    };
                    control.SetBinding(SfNumericTextBox.ValueProperty, $"Model.{viewModel.ModelPropertyName}", converter: new Converters.StringToNumberConverter(), mode: BindingMode.TwoWay);
                    viewModel.SetFieldFocusAction += SetFieldFocus;
                    fieldStackLayout.Children.Add(control);

                    control.Focus();
                }
                else if (viewModel.FieldType == typeof(GpsCoordinate) || viewModel.FieldType == typeof(object) && viewModel.DomainSpecificFieldType == typeof(GpsCoordinate))
                {
                    // GPS branch, taken when FieldType is GpsCoordinate, or when FieldType is
                    // object and the domain type is GpsCoordinate (&& again binds before ||).
                    // Latitude and longitude are disabled fields split out of the same property by
                    // ObjectToGpsCoordinateConverter, using the component name as the parameter.
                    originalValue.SetBinding(Field.ValueProperty, new Binding("OriginalPropertyValue", converter: new Converters.StringToGpsCoordinateConverter(), mode: BindingMode.OneWay, source: viewModel));

                    var latitude = new Field
                    {
                        IsEnabled = false,
                        Label = "Latitude:",
                        LabelWidthRequest = 100,
                        TextColor = Color.Black
                    };
                    latitude.SetBinding(Field.ValueProperty, new Binding($"Model.{viewModel.ModelPropertyName}", converter: new Converters.ObjectToGpsCoordinateConverter(), converterParameter: "Latitude"));
                    fieldStackLayout.Children.Add(latitude);

                    var longitude = new Field
                    {
                        IsEnabled = false,
                        Label = "Longitude:",
                        LabelWidthRequest = 100,
                        TextColor = Color.Black
                    };
                    longitude.SetBinding(Field.ValueProperty, new Binding($"Model.{viewModel.ModelPropertyName}", converter: new Converters.ObjectToGpsCoordinateConverter(), converterParameter: "Longitude"));
                    fieldStackLayout.Children.Add(longitude);

                    var buttonStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal };
                    var updateButton = new FormButton
                    {
                        BackgroundColor = Color.White,
                        FontSize = 14,
                        Text = "Update",
                        TextColor = Color.Black
                    };
                    // Update and Navigate take their commands from the root element's binding
                    // context, while their visibility binds to ShowUpdateGps and IsGpsFormField on
                    // the inherited context.
                    updateButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.UpdateGpsCommand", source: root));
                    updateButton.SetBinding(IsVisibleProperty, "ShowUpdateGps");

                    var navigateButton = new FormButton
                    {
                        BackgroundColor = Color.White,
                        FontSize = 14,
                        Text = "Navigate",
                        TextColor = Color.Black
                    };
                    navigateButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.NavigateCommand", source: root));
                    navigateButton.SetBinding(IsVisibleProperty, "IsGpsFormField");

                    buttonStackLayout.Children.Add(updateButton);
                    buttonStackLayout.Children.Add(navigateButton);
                    fieldStackLayout.Children.Add(buttonStackLayout);

                    // The map is stored in the field so the pin-moved handler can re-centre it.
                    // Its pins come from MapPins, each positioned by
                    // GpsCoordinateToPositionConverter.
                    map = new CustomMap
                    {
                        HeightRequest = 300,
                        MapType = Xamarin.Forms.Maps.MapType.Hybrid,
                    };

                    map.ItemTemplate = new DataTemplate(() =>
                    {
                        var pin = new Xamarin.Forms.Maps.Pin { Label = "Form Field Location" };
                        pin.SetBinding(Xamarin.Forms.Maps.Pin.PositionProperty, ".", converter: new Converters.GpsCoordinateToPositionConverter());
                        return pin;
                    });

                    map.SetBinding(Xamarin.Forms.Maps.Map.ItemsSourceProperty, "MapPins");

                    // Only with exactly one pin does the map zoom in now, to a 0.2 km radius
                    // around that pin; with zero or several pins the initial region is left to the
                    // map.
                    if (viewModel.MapPins != null && viewModel.MapPins.Count == 1)
                    {
                        var mapPin = viewModel.MapPins.First();
                        Xamarin.Forms.Maps.MapSpan span = Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(mapPin.Latitude.Value, mapPin.Longitude.Value), Xamarin.Forms.Maps.Distance.FromKilometers(0.2));

                        map.MoveToRegion(span);
                    }

                    fieldStackLayout.Children.Add(map);
                }
                else if (viewModel.Model is FormField formFieldSignature && formFieldSignature.Type == FormFieldType.Signature)
                {
                    // Signature form fields are matched here, before the generic byte array branch
                    // further down, which would otherwise show them as an image button. Only
                    // object or byte array field types get any controls.
                    if (viewModel.FieldType == typeof(object) || viewModel.FieldType == typeof(byte[]))
                    {
                        // The saved signature is shown as an image, with the drawing pad below it.
                        // Each control's visibility is bound to Model.Signature.FileBytes through
                        // a different converter, so the same bytes drive both.
                        var image = new Image { VerticalOptions = LayoutOptions.FillAndExpand };
                        image.SetBinding(Image.SourceProperty, "Model.Signature.FileBytes", mode: BindingMode.OneWay, converter: new Converters.ByteArrayToImageSourceConverter());
                        image.SetBinding(IsVisibleProperty, "Model.Signature.FileBytes", mode: BindingMode.OneWay, converter: new Converters.NullToIsVisibleConverter());
                        fieldStackLayout.Children.Add(image);

                        var loadSavedStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal };
                        var loadButton = new FormButton
                        {
                            BackgroundColor = Color.White,
                            FontSize = 14,
                            Text = "Saved Signature",
                            TextColor = Color.Black
                        };
                        loadButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.LoadSavedSignatureCommand", source: root));
                        // The Saved Signature button's visibility follows IsSignatureFormField,
                        // and its command comes from the root element's binding context.
                        loadButton.SetBinding(IsVisibleProperty, "IsSignatureFormField");
                        loadSavedStackLayout.Children.Add(loadButton);
                        fieldStackLayout.Children.Add(loadSavedStackLayout);

                        // The pad is kept in the field for Clear_Clicked and the save-signature
                        // handler. It is disabled for read-only fields when a Field exists, and
                        // its image source binds two-way to the signature bytes.
                        signaturePad = new SfSignaturePad
                        {
                            MinimumStrokeWidth = 1,
                            MaximumStrokeWidth = 15,
                            StrokeColor = Color.Black,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                        };

                        if (viewModel.Field != null)
                        {
                            signaturePad.IsEnabled = !viewModel.Field.IsReadOnly;
                        }

                        signaturePad.SetBinding(SfSignaturePad.ImageSourceProperty, "Model.Signature.FileBytes", converter: new Converters.ByteArrayToImageSourceConverter(), mode: BindingMode.TwoWay);
                        signaturePad.SetBinding(IsVisibleProperty, "Model.Signature.FileBytes", mode: BindingMode.OneWay, converter: new Converters.NotNullToIsVisibleConverter());

                        // The original-value row is hidden for signatures, and the stack fills the
                        // vertical space so the pad can grow.
                        originalValue.IsVisible = false;

                        fieldStackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                        fieldStackLayout.Children.Add(signaturePad);
                    }
                }
                else if (viewModel.Model is Attachment attachmentSignature && attachmentSignature != null && viewModel.IsSignature)
                {
                    // Attachment signatures mirror the form-field branch but bind to the
                    // attachment's own FileBytes, and Saved Signature is visible while the root
                    // context's IsEnabled is true.
                    if (viewModel.FieldType == typeof(object) || viewModel.FieldType == typeof(byte[]))
                    {
                        var image = new Image { VerticalOptions = LayoutOptions.FillAndExpand };
                        image.SetBinding(Image.SourceProperty, "Model.FileBytes", mode: BindingMode.OneWay, converter: new Converters.ByteArrayToImageSourceConverter());
                        image.SetBinding(IsVisibleProperty, "Model.FileBytes", mode: BindingMode.OneWay, converter: new Converters.NullToIsVisibleConverter());
                        fieldStackLayout.Children.Add(image);

                        var loadSavedStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal };
                        var loadButton = new FormButton
                        {
                            BackgroundColor = Color.White,
                            FontSize = 14,
                            Text = "Saved Signature",
                            TextColor = Color.Black
                        };
                        loadButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.LoadSavedSignatureCommand", source: root));
                        loadButton.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsEnabled", source: root));
                        loadSavedStackLayout.Children.Add(loadButton);
                        fieldStackLayout.Children.Add(loadSavedStackLayout);

                        signaturePad = new SfSignaturePad
                        {
                            MinimumStrokeWidth = 1,
                            MaximumStrokeWidth = 15,
                            StrokeColor = Color.Black,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                        };

                        if (viewModel.Field != null)
                        {
                            signaturePad.IsEnabled = !viewModel.Field.IsReadOnly;
                        }

                        signaturePad.SetBinding(SfSignaturePad.ImageSourceProperty, "Model.FileBytes", converter: new Converters.ByteArrayToImageSourceConverter(), mode: BindingMode.TwoWay);
                        signaturePad.SetBinding(IsVisibleProperty, "Model.FileBytes", mode: BindingMode.OneWay, converter: new Converters.NotNullToIsVisibleConverter());

                        originalValue.IsVisible = false;

                        fieldStackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                        fieldStackLayout.Children.Add(signaturePad);
                    }
                }
                else if (viewModel.FieldType == typeof(byte[]))
                {
                    // Byte array branch for attachments and images. The attachment's dirty flag is
                    // captured before any binding is made, so it can be restored at the end.
                    var isDirty = false;
                    var attachment = viewModel.Model as Attachment;
                    if (attachment != null)
                        isDirty = attachment.IsDirty;

                    var imageButton = new ImageButton
                    {
                        BackgroundColor = Color.White,
                        Aspect = Aspect.Fill,
                        HeightRequest = 100,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = 15,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 100
                    };

                    if (viewModel.Model is Attachment)
                    {
                        // Attachments build their thumbnail from both InternalName and FileBytes
                        // through a multi-binding, and tapping it runs PreviewFileCommand. Image
                        // fields fall back to a no-image picture given as the converter parameter;
                        // other byte arrays are shown with no fallback.
                        imageButton.SetBinding(ImageButton.SourceProperty, new MultiBinding
                        {
                            Bindings = new System.Collections.ObjectModel.Collection<BindingBase>
                            {
                                new Binding("Model.InternalName"),
                                new Binding("Model.FileBytes")
                            },
                            Converter = new Converters.AttachmentToImageSourceConverter()
                        });
                        imageButton.SetBinding(ImageButton.CommandProperty, new Binding("PreviewFileCommand", source: viewModel));
                    }
                    else if (viewModel.IsImageField)
                    {
                        imageButton.SetBinding(ImageButton.SourceProperty, new Binding($"Model.{viewModel.ModelPropertyName}", mode: BindingMode.TwoWay, converter: new Converters.ByteArrayToImageSourceConverter(), converterParameter: "no_image_avail.png"));
                    }
                    else
                    {
                        imageButton.SetBinding(ImageButton.SourceProperty, $"Model.{viewModel.ModelPropertyName}", mode: BindingMode.TwoWay, converter: new Converters.ByteArrayToImageSourceConverter());
                    }

                    // Shows the file action bar and instructions, and pins the layout to the top
                    // for file editing.
                    originalValue.IsVisible = false;

                    actionBar.IsVisible = true;
                    stackLayoutFileInstructions.IsVisible = true;

                    fieldStackLayout.VerticalOptions = LayoutOptions.Start;
                    fieldStackLayout.Children.Add(imageButton);

                    // If the attachment was clean before the controls were built, it is marked
                    // clean again, so setting up the bindings alone does not count as a change.
                    if (viewModel.Model is Attachment cleanAttachment && !isDirty)
                    {
                        cleanAttachment.SetIsDirty(false);
                    }
                }
                else if (viewModel.FieldType == typeof(PribeVio.Ignite.Intervals.Interval))
                {
                    // Interval branch: the unit is edited by a nested Field whose Model is the
                    // interval and whose ModelPropertyName is Unit. The interval type is chosen
                    // from a list of Day, Week, Month and Year.
                    var unitField = new Field
                    {
                        Label = "Unit:",
                        LabelWidthRequest = 80,
                        ModelPropertyName = nameof(Ignite.Intervals.Interval.Unit)
                    };
                    unitField.SetBinding(Field.ModelProperty, new Binding($"Model.{viewModel.ModelPropertyName}"));
                    unitField.SetBinding(Field.ValueProperty, new Binding($"Model.{viewModel.ModelPropertyName}.Unit"));
                    fieldStackLayout.Children.Add(unitField);

                    var frame = new Frame
                    {
                        BackgroundColor = Color.White,
                        BorderColor = Color.LightGray,
                        HasShadow = false,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        Margin = 0,
                        Padding = 1
                    };

                    var listView = new Syncfusion.ListView.XForms.SfListView
                    {
                        HeightRequest = 250,
                        IsVisible = !viewModel.Field.IsReadOnly,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            var label = new Label
                            {
                                Margin = 5,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#0C61A1")
                            };

                            label.SetBinding(Label.TextProperty, ".", converter: new Converters.EnumToStringConverter());

                            return label;
                        }),
                        SelectionBackgroundColor = Color.LightGray
                    };
                    listView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, new Binding(".", source: new List<object>() { Ignite.Intervals.IntervalType.Day, Ignite.Intervals.IntervalType.Week, Ignite.Intervals.IntervalType.Month, Ignite.Intervals.IntervalType.Year }));

                    string bindingPropertyName = "Model";
                    if (!String.IsNullOrEmpty(viewModel.ModelPropertyName))
                        bindingPropertyName += $".{viewModel.ModelPropertyName}";

                    // The .Type suffix means the list selection edits only the interval's type,
                    // not the whole interval object.
                    listView.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectedItemProperty, bindingPropertyName + $".Type", mode: BindingMode.TwoWay);

                    frame.Content = listView;
                    fieldStackLayout.Children.Add(frame);
                }
            }
            catch (Exception ex)
            {
                // The partial editors are removed and the flag cleared, so a later Appeared can
                // build the page again; the error is shown to the user.
                fieldStackLayout.Children.Clear();
                hasCreatedDynamicComponents = false;
                Device.BeginInvokeOnMainThread(async () => await App.AlertService.ShowError(ex.Message));
            }
        }

        /// <summary>
        /// Runs before each appearance. It closes the shell flyout, attaches Appeared on iOS,
        /// records the stack depth for Disappearing, and subscribes the map-pin handler for GPS
        /// types and the save-signature handler for every type.
        /// </summary>
        private void FieldDetails_Appearing(object sender, EventArgs e)
        {
            HideMenu();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Appeared += FieldDetails_Appeared;
            }

            navigationStackCount = Navigation.NavigationStack.Count;

            FieldDetailsViewModel viewModel = (FieldDetailsViewModel)BindingContext;
            if (viewModel.FieldType == typeof(GpsCoordinate) || (viewModel.FieldType == typeof(object) && viewModel.DomainSpecificFieldType == typeof(GpsCoordinate)))
            {
                viewModel.OnMapPinLocationChanged += FieldDetailsViewModel_OnMapPinLocationChanged;
            }

            // Paired with the removal in Disappearing, so this handler is attached at most once
            // while the page is visible.
            viewModel.OnSaveSignature += FieldDetailsViewModel_OnSaveSignature;
        }

        /// <summary>
        /// Runs when the page leaves the screen, whether another page was pushed on top or this one
        /// was popped.
        /// </summary>
        private void FieldDetails_Disappearing(object sender, EventArgs e)
        {
            FieldDetailsViewModel viewModel = (FieldDetailsViewModel)BindingContext;
            // Example of the depth test below: depth 3 is recorded on Appearing. Pushing a page
            // makes the depth 4, so the test is false; popping this page makes it 2, so the test
            // is true.
            if (viewModel.FieldType == typeof(GpsCoordinate) || (viewModel.FieldType == typeof(object) && viewModel.DomainSpecificFieldType == typeof(GpsCoordinate)))
            {
                // only register on popped
                if (navigationStackCount >= Navigation.NavigationStack.Count)
                {
                    viewModel.OnMapPinLocationChanged += FieldDetailsViewModel_OnMapPinLocationChanged;
                }
            }

            // The save-signature handler is removed on every disappearance, whatever the field
            // type.
            viewModel.OnSaveSignature -= FieldDetailsViewModel_OnSaveSignature;
        }

        /// <summary>
        /// Re-centres the map on its pins. The camera work is queued on the main thread, so it runs
        /// there whichever thread raises the event.
        /// </summary>
        private void FieldDetailsViewModel_OnMapPinLocationChanged()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                map.CenterMapCameraOnPins();
            });
        }

        /// <summary>
        /// Runs when the view model asks for the signature to be saved, but only if a pad exists
        /// and is visible. After Save, a form field's Signature is set to null and then back to the
        /// same object.
        /// </summary>
        private void FieldDetailsViewModel_OnSaveSignature()
        {
            if (signaturePad != null && signaturePad.IsVisible)
            {
                signaturePad.Save();

                var viewModel = (FieldDetailsViewModel)BindingContext;
                if (viewModel.Model is FormField formField)
                {
                    // execute a fake save to update the signature bytes
                    var model = formField.Signature;
                    formField.Signature = null;
                    formField.Signature = model;
                }

                if (viewModel.Model is Attachment attachment)
                {
                    // create a new internal name since the signature has been saved
                    Attachment model = attachment;
                    // Each save gives the attachment a distinct file name: a GUID in its standard
                    // dashed 36-character form, uppercased, followed by .PNG.
                    attachment.InternalName = Guid.NewGuid().ToString().ToUpperInvariant() + ".PNG";
                    attachment = null;
                    attachment = model;
                }
            }
        }

        /// <summary>
        /// Returns the fields still waiting for input, in list order. After skipping the first skip
        /// entries, it keeps fields that are empty (a SignatureField with no Image, or any other
        /// field with an empty Value) and not read-only, optionally only required ones. Null or
        /// empty input gives null rather than an empty list, and a zero or negative skip means no
        /// skipping. Example: A filled, B empty, C empty but read-only, D empty and required, with
        /// skip 1, give B and D; with onlyRequired, D.
        /// </summary>
        private List<Field> GetNextFields(List<Field> fields, int skip = 0, bool onlyRequired = false)
        {
            if (fields == null || !fields.Any())
                return null;

            var query = fields.AsQueryable();

            if (skip > 0)
                query = query.Skip(skip);

            query = query.Where(x => x is SignatureField ? ((SignatureField)x).Image == null : String.IsNullOrEmpty(x.Value));
            query = query.Where(x => !x.IsReadOnly);

            if (onlyRequired)
                query = query.Where(x => x.IsRequired);

            return query.ToList();
        }

        /// <summary>
        /// Closes the flyout menu when the app's main page is a Shell; otherwise it does nothing.
        /// </summary>
        private void HideMenu()
        {
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
            {
                shell.FlyoutIsPresented = false;
            }
        }

        /// <summary>
        /// Returns to the root page without animation. With unsaved changes it asks first and stays
        /// when the answer is no; without a Shell main page or a FieldDetailsViewModel, nothing
        /// happens.
        /// </summary>
        private async void NavigateHome(object sender, EventArgs e)
        {
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
            {
                var viewModel = this.BindingContext as FieldDetailsViewModel;
                if (viewModel != null)
                {
                    if (viewModel.GetIsDirty())
                    {
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        {
                            await shell.Navigation.PopToRootAsync(false);
                        }
                    }
                    else
                    {
                        await shell.Navigation.PopToRootAsync(false);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the multi-select list back to the model property by reflection, as an
        /// IdNameValueObject array in the collection's order. A null or empty selection is not
        /// written, so clearing every item leaves the property holding its previous array.
        /// </summary>
        private void OnSelectionChanged()
        {
            var viewModel = (FieldDetailsViewModel)BindingContext;
            if (viewModel.SelectedListViewItems != null && viewModel.SelectedListViewItems.Any())
            {
                viewModel.Model.GetType().GetProperty(viewModel.ModelPropertyName).SetValue(viewModel.Model, viewModel.SelectedListViewItems.Cast<IdNameValueObject>().ToArray());
            }
        }
        /// <summary>
        /// Focuses direct children of the layout whose runtime type is exactly Entry,
        /// SfNumericTextBox or SfAutoComplete, in that order. Subclasses and controls nested inside
        /// frames are not found. The autocomplete focus is queued on the main thread, like the
        /// initial focus in the build.
        /// </summary>
        private void SetFieldFocus()
        {
            var entry = fieldStackLayout.Children.FirstOrDefault(n => n.GetType() == typeof(Entry));
            if (entry != null)
            {
                entry.Focus();
            }

            var numericTextBox = fieldStackLayout.Children.FirstOrDefault(n => n.GetType() == typeof(SfNumericTextBox));
            if (numericTextBox != null)
            {
                numericTextBox.Focus();
            }

            var autoComplete = fieldStackLayout.Children.FirstOrDefault(n => n.GetType() == typeof(SfAutoComplete));
            if (autoComplete != null)
            {
                Device.BeginInvokeOnMainThread(() => { autoComplete.Focus(); });
            }
        }

        /// <summary>
        /// Opens the shell flyout; HideMenu closes it again on each Appearing.
        /// </summary>
        private void ShowMenu(object sender, EventArgs e)
        {
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
