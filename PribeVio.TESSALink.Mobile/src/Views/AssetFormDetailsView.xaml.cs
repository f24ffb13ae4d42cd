/*
 * Builds a form's sections into a collapsible accordion at runtime and manages the page around it.
 * The first build happens when the page has appeared. On Android that handler is subscribed in the
 * constructor; on iOS it is subscribed during Appearing. The view model's filter-change command
 * clears and rebuilds the accordion on the main thread. After every build, GetFields walks the
 * layout tree and hands each field control the same shared list of all fields. The flag
 * hasCreatedDynamicComponents stops appearance events from rebuilding once a form exists.
 * NavigateHome and ShowMenu act only when the app's main page is a Shell.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.XForms.Accordion;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetFormDetailsView : ExtendedContentPage
    {
        /// <summary>
        /// Options view kept by the page; it shares the page's view model as its binding context.
        /// </summary>
        AssetFormDetailsOptionsView _optionsView;
        /// <summary>
        /// Guards FieldDetails_Appeared only; the filter-change rebuild ignores it and never resets
        /// it.
        /// </summary>
        private bool hasCreatedDynamicComponents = false;

        public AssetFormDetailsView(AssetFormDetailsViewModel assetFormDetailsViewModel, AssetFormDetailsOptionsView assetFormDetailsOptionsView)
        {
            InitializeComponent();

            // Rebuilds on filter change. Clearing dynamicStackLayout first matters because
            // LoadView only adds an accordion and never removes the old one, so skipping the clear
            // would stack two forms.
            assetFormDetailsViewModel.OnFilterChange = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    dynamicStackLayout.Children.Clear();
                    LoadView();
                    // Fields are re-collected after the rebuild, because the new controls replace
                    // the old ones; each one gets a reference to the same list.
                    var fields = GetFields(mainStackLayout);
                    fields.ForEach(x => x.Fields = fields);
                });
            });

            BindingContext = assetFormDetailsViewModel;
            // The page's back command is taken from the view model, so back handling lives there.
            GoBackCommand = assetFormDetailsViewModel.GoBackCommand;

            _optionsView = assetFormDetailsOptionsView;
            _optionsView.BindingContext = assetFormDetailsViewModel;

            // Scroll-to-top is subscribed with +=, so this handler runs alongside any others; it
            // jumps to the origin with animation off.
            assetFormDetailsViewModel.ScrollToTopCommand += async () =>
            {
                await mainScrollView.ScrollToAsync(0, 0, false);
            };

            // On Android, Appeared is subscribed once here; on iOS, FieldDetails_Appearing
            // subscribes it each time the page starts appearing.
            if (Device.RuntimePlatform == Device.Android)
            { 
                Appeared += FieldDetails_Appeared;
            }
            Appearing += FieldDetails_Appearing;
        }

        /// <summary>
        /// Builds the form on first appearance. The flag is set only once a model exists and the
        /// form was added, so an appearance before the model loads will try again next time.
        /// </summary>
        private void FieldDetails_Appeared(object sender, EventArgs e)
        {
            if (hasCreatedDynamicComponents == true)
            {
                return;
            }

            LoadView();

            // A build that returned early (no model or no sections) or threw leaves
            // dynamicStackLayout empty, so the flag stays false and the next appearance tries
            // again.
            if (BindingContext is AssetFormDetailsViewModel formDetailsViewModel && formDetailsViewModel.Model != null && dynamicStackLayout.Children.Any())
            {
                hasCreatedDynamicComponents = true;
            }
            // Linking runs on every non-skipped appearance, even when LoadView added nothing; an
            // empty tree yields an empty list and the ForEach does nothing.
            var fields = GetFields(mainStackLayout);
            fields.ForEach(x =>
            {
                x.Fields = fields;
            });
        }

        private void FieldDetails_Appearing(object sender, EventArgs e)
        {
            // Subscribing on each Appearing adds the handler again on every appearance, so it can
            // fire more than once per Appeared; the flag makes the extra calls return at once.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Appeared += FieldDetails_Appeared;
            }
        }

        /// <summary>
        /// Depth-first walk that returns field controls in layout order. Field controls are
        /// collected but not searched inside. Accordions are entered through each item's Content
        /// when that content is a layout. Any other layout is searched recursively. For a built
        /// form, a field sits in a per-field StackLayout inside an item's content StackLayout, so
        /// it is reached through the accordion branch and then the layout branch.
        /// </summary>
        private List<Field> GetFields(Layout<View> layout)
        {
            var fields = new List<Field>();
            if (layout.Children.Any())
            {
                foreach (var child in layout.Children)
                {
                    // SignatureField is tested before Field; either way the control goes into the
                    // same list and its children are not walked.
                    if (child is SignatureField signatureField)
                        fields.Add(signatureField);
                    else if (child is Field field)
                        fields.Add(field);
                    else
                    {
                        if (child is SfAccordion accordion)
                        {
                            foreach (var item in accordion.Items)
                            {
                                if (item.Content is Layout<View> contentLayout)
                                {
                                    fields.AddRange(GetFields(contentLayout));
                                }
                            }
                        }
                        // This runs after the accordion check, not as an alternative to it, so a
                        // child matching both tests is searched by both branches.
                        if (child is Layout<View> childLayout)
                        {
                            fields.AddRange(GetFields(childLayout));
                        }
                    }
                }
            }
            // A layout with no children returns an empty list, never null.
            return fields;
        }

        /// <summary>
        /// Adds one accordion to dynamicStackLayout, with one item per section of the model.
        /// Callers must clear dynamicStackLayout first if a previous accordion should go.
        /// </summary>
        private void LoadView()
        {
            var viewModel = BindingContext as AssetFormDetailsViewModel;

            // With no model or no sections, nothing is added and the page stays as it was.
            if (viewModel.Model == null || viewModel.Model.FormSections == null || !viewModel.Model.FormSections.Any())
            {
                return;
            }
            try
            {
                // MultipleOrNone lets any number of sections be open at once, including none.
                var accordion = new SfAccordion
                {
                    ExpandMode = ExpandMode.MultipleOrNone,
                    HeaderIconPosition = Syncfusion.XForms.Expander.IconPosition.Leading,
                    VerticalOptions = LayoutOptions.FillAndExpand                    
                };

                foreach (var section in viewModel.Model.FormSections)
                {  
                    var accordionItem = new AccordionItem();
                    // Each item's expanded state is bound to its section, so expansion lives on
                    // the model, not the control.
                    accordionItem.SetBinding(AccordionItem.IsExpandedProperty, new Binding(nameof(FormSection.IsExpanded), source: section));

                    // Three header icons flag failed, missing-required and missing-optional
                    // fields; each is shown or hidden by a one-way binding to the section. The
                    // fail icon's 36 right margin spaces it from the next icon.
                    var failImage = new Image
                    {
                        Source = "FormFieldFail.png",
                        MinimumWidthRequest = 32,
                        WidthRequest = 32,
                        Margin = new Thickness(0, 0, 36, 0)
                    };
                    failImage.SetBinding(Image.IsVisibleProperty, new Binding(nameof(section.HasFailedField), BindingMode.OneWay, source: section));

                    var requiredImage = new Image
                    {
                        Source = "FormFieldRequired.png",
                        MinimumWidthRequest = 32,
                        WidthRequest = 32,
                    };
                    requiredImage.SetBinding(Image.IsVisibleProperty, new Binding(nameof(section.HasMissingRequiredField), BindingMode.OneWay, source: section));

                    var questionImage = new Image
                    {
                        Source = "Question.png",
                        MinimumWidthRequest = 32,
                        WidthRequest = 32,
                    };
                    questionImage.SetBinding(Image.IsVisibleProperty, new Binding(nameof(section.HasOnlyNonRequiredMissingField), BindingMode.OneWay, source: section));

                    accordionItem.Header = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(0, 10),
                        Children =
                            {
                                new Label
                                {
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalOptions= LayoutOptions.FillAndExpand,
                                    Text = section.Name,
                                    TextColor = Color.FromHex("#0C61A1"),
                                    VerticalOptions = LayoutOptions.CenterAndExpand
                                },
                                failImage,
                                requiredImage,
                                questionImage
                            }
                        };
                    // A section without fields gets a header but no content.
                    if (section.FormFields != null && section.FormFields.Any())
                    {
                        var stackLayout = new StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };                        
                        // Controls are built from the view model's FormFields, not from the
                        // section's own list. A field is kept when it is visible and its Id is in
                        // the section's ids, and order follows viewModel.FormFields. Fields hidden
                        // at build time get no control until the next rebuild.
                        foreach (var field in viewModel.FormFields.Where(f => f.IsVisible && section.FormFields.Select(n => n.Id).Contains(f.Id)))
                        {
                            var fieldStackLayout = new StackLayout
                            {                               
                                VerticalOptions = LayoutOptions.FillAndExpand
                            };
                            if(field.Type == FormFieldType.Signature)
                            {
                                // A missing Signature is replaced with an empty Attachment so the
                                // Signature.FileBytes paths used below always have an object to
                                // resolve against.
                                field.Signature = field.Signature ?? new Attachment();
                                var signatureField = new SignatureField
                                {
                                    ModelPropertyName = $"{nameof(FormField.Signature)}.{nameof(Attachment.FileBytes)}"
                                };
                                signatureField.SetBinding(Field.ModelProperty, new Binding(".", source: field));
                                // Signature read-only state follows viewModel.IsReadOnly only. The
                                // form status check applied to other fields below does not reach
                                // this branch.
                                signatureField.SetBinding(Field.IsReadOnlyProperty, new Binding(nameof(viewModel.IsReadOnly), source: viewModel));
                                signatureField.SetBinding(Field.IsRequiredProperty, new Binding(nameof(field.IsRequired), source: field));
                                signatureField.SetBinding(Field.LabelProperty, new Binding(nameof(field.Name), source: field));
                                signatureField.SetBinding(Xamarin.Forms.BindableObject.BindingContextProperty, new Binding(".", source: field));
                                signatureField.SetBinding(Field.HasAttachmentsOrNotesProperty, new Binding(nameof(field.HasAttachmentOrNotes), source: field));
                                // Two-way, so the image captured in the control is written back to
                                // Signature.FileBytes as bytes through the converter.
                                signatureField.SetBinding(Field.ImageProperty, new Binding($"{nameof(FormField.Signature)}.{nameof(Attachment.FileBytes)}", BindingMode.TwoWay, new ByteArrayToImageSourceConverter(), source: field));

                                // A fresh GUID on every build, so rebuilt controls never share an
                                // id with earlier ones.
                                signatureField.InternalId = Guid.NewGuid().ToString();
                                
                                fieldStackLayout.Children.Add(signatureField);
                                stackLayout.Children.Add(fieldStackLayout);

                            }
                            else
                            {                                                     
                                var textField = new Field
                                {
                                    IsReadOnly = viewModel.IsReadOnly,
                                    FontSize = 14,
                                    Label = field.Name,
                                    LabelMaxLines = (int)Math.Ceiling((decimal)field.Name.Length / 50),                                    
                                    LabelTextColor = Color.Red,
                                    ModelPropertyName = $"{nameof(FormField.Value)}",
                                    Orientation = StackOrientation.Vertical
                                };                               

                                // Pass/fail fields get an image worked out from both Value and
                                // DefaultValues; the multi-binding re-runs the converter when
                                // either one changes.
                                if (field.IsPassFail)
                                {
                                    textField.SetBinding(Field.ImageProperty, new MultiBinding
                                    {
                                        Bindings = {
                                                new Binding(nameof(FormField.Value), source: field),
                                                new Binding(nameof(FormField.DefaultValues), source: field)},
                                        Converter = new PassFailFieldValueToImageSourceConverter()
                                    });
                                }
                                // Any status other than InProgress forces the field read-only with
                                // black text, overriding viewModel.IsReadOnly.
                                if (viewModel.Model.Status != FormStatus.InProgress)
                                {
                                    textField.IsReadOnly = true;
                                    textField.TextColor = Color.Black;
                                }

                                // These bindings are one-way, so the control reads from the field
                                // but never writes back through them.
                                textField.SetBinding(Field.IsRequiredProperty, new Binding(nameof(field.IsRequired), BindingMode.OneWay, source: field));
                                textField.SetBinding(Field.ModelProperty, new Binding(".", BindingMode.OneWay, source: field));
                                textField.SetBinding(Field.ShowAttachmentIconProperty, new Binding(nameof(field.HasAttachmentOrNotes), BindingMode.OneWay, source: field));

                                // DateTime values are formatted by DateToStringConverter, with
                                // "default" as the converter parameter.
                                if (field.Type == FormFieldType.DateTime)
                                {
                                    textField.SetBinding(Field.ValueProperty, new Binding($"{nameof(FormField.Value)}", BindingMode.OneWay, new DateToStringConverter(), "default", source: field));
                                }
                                else if (field.Type == FormFieldType.DateTime)
                                {
                                    textField.SetBinding(Field.ValueProperty, new Binding($"{nameof(FormField.Value)}", BindingMode.OneWay, new DateTimeToStringConverter(), "default", source: field));
                                }
                                else if (field.Type == FormFieldType.Geolocation)
                                {
                                    // Geolocation values are stored as strings and turned into
                                    // coordinate text for display.
                                    textField.SetBinding(Field.ValueProperty, new Binding($"{nameof(FormField.Value)}", BindingMode.OneWay, new StringToGpsCoordinateConverter(), source: field));
                                }
                                else
                                {
                                    // Every remaining type shows Value as is, without a converter.
                                    textField.SetBinding(Field.ValueProperty, new Binding($"{nameof(FormField.Value)}", BindingMode.OneWay, null, source: field));
                                }

                                textField.InternalId = Guid.NewGuid().ToString();

                                fieldStackLayout.Children.Add(textField);

                                // Only required fields get an error label under the control.
                                if (field.IsRequired)
                                {
                                    var errorLabel = new Label
                                    {
                                        FontFamily = "Segoe UI",
                                        FontSize = 12,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        LineBreakMode = LineBreakMode.NoWrap,
                                        TextColor = Color.Red,
                                        VerticalTextAlignment = TextAlignment.Center
                                    };
                                    // The label binds to the whole ValidationErrors value and
                                    // passes this field's Id as the converter parameter, so the
                                    // converter can pick out this field's message. It updates when
                                    // ValidationErrors raises a change.
                                    errorLabel.SetBinding(Label.TextProperty, new Binding(nameof(viewModel.ValidationErrors), BindingMode.OneWay, new ValidationConverter(), field.Id, source: viewModel));

                                    fieldStackLayout.Children.Add(errorLabel);
                                }

                                stackLayout.Children.Add(fieldStackLayout);
                            }                            
                        }
                        accordionItem.Content = stackLayout;
                    }
                    // Items are added even without content, so every section keeps its header.
                    accordion.Items.Add(accordionItem);
                }
                accordion.VerticalOptions = LayoutOptions.FillAndExpand;
                
                // The accordion is attached only after all sections are built, so an exception
                // anywhere leaves no partial form on screen.
                dynamicStackLayout.Children.Add(accordion);
            }
            catch (Exception ex)
            {
                // Failures are only written to debug output. After a filter-change clear, the page
                // then shows no form.
                System.Diagnostics.Debug.WriteLine(ex);
                return;
            }
        }

        /// <summary>
        /// Returns to the root page without animation. If the model has unsaved changes, the user
        /// must first confirm discarding them; answering no leaves the page open.
        /// </summary>
        async void NavigateHome(object sender, EventArgs e)
        {            
            var page = Application.Current.MainPage;
            var mainShell = page as Shell;
            if (mainShell != null)
            {
                var viewModel = BindingContext as AssetFormDetailsViewModel;
                if (viewModel != null)
                {
                    if (viewModel.Model.GetIsDirty() == true)
                    {
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?") == true)
                        {
                            await mainShell.Navigation.PopToRootAsync(false);
                        }
                    }
                    else
                    {                        
                        // An unchanged model pops straight away, with no prompt.
                        await mainShell.Navigation.PopToRootAsync(false);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the shell's flyout menu; if the main page is not a Shell, nothing happens.
        /// </summary>
        void ShowMenu(object sender, EventArgs e)
        {
            var mainShell = Application.Current.MainPage as Shell;
            if (mainShell != null)
            {
                mainShell.FlyoutIsPresented = true;
            }
        }
    }
}
