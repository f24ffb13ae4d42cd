/*
 * Draws a tappable row of a caption and a value. Property-changed callbacks keep its labels, image
 * and attachment icon in step with the bindable properties. The screen binds Model, Value, Label
 * and the others, and tapping the row calls OpenDetails, which passes those values and the row
 * itself to the FieldDetails page. Plain properties such as ModelPropertyName, IsMultiline and
 * IsColor are not bindable, so they must be set before a tap, because they are read when the
 * details page opens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// One read-only row of a details screen: a caption and the current value of a model property.
    /// Tapping it opens FieldDetails for that property (Model + ModelPropertyName), where the value
    /// is edited; the next/next-required buttons there walk the Fields list of the same screen.
    /// </summary>
    public class Field : ContentView
    {
        public static readonly BindableProperty DependentRecordsProperty = BindableProperty.Create(nameof(DependentRecords), typeof(object), typeof(Field), null);
        /// <summary>
        /// Both icon properties share one callback that reads both values, so the paperclip shows
        /// while either is true, whichever one changed.
        /// </summary>
        public static readonly BindableProperty HasAttachmentsOrNotesProperty = BindableProperty.Create(nameof(HasAttachmentsOrNotes), typeof(bool), typeof(Field), false, propertyChanged: OnIconChanged);
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(Field), null, BindingMode.OneWay, propertyChanged: OnImageChanged);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(Field), false);
        /// <summary>
        /// IsRequired and Label share the callback that rebuilds the caption, so the asterisk stays
        /// correct whichever of them changes last.
        /// </summary>
        public static readonly BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(Field), false, propertyChanged: OnLabelChanged);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Field), default(string), propertyChanged: OnLabelChanged);
        public static readonly BindableProperty LoadDependentRecordsCommandProperty = BindableProperty.Create(nameof(LoadDependentRecordsCommand), typeof(ICommand), typeof(Field), null);
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(object), typeof(Field), null);
        public static readonly BindableProperty ShowAttachmentIconProperty = BindableProperty.Create(nameof(ShowAttachmentIcon), typeof(bool), typeof(Field), false, propertyChanged: OnIconChanged);
        /// <summary>
        /// A value that is not a string clears the displayed text instead of failing the cast.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(Field), default(string), propertyChanged: (b, o, n) => ((Field)b)._valueLabel.Text = n as string);

        private readonly Label _captionLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 14 };
        private readonly Label _iconLabel = new Label { Text = "📎", IsVisible = false, VerticalOptions = LayoutOptions.Center };
        private readonly Image _image = new Image { WidthRequest = 32, HeightRequest = 32, IsVisible = false };
        private readonly StackLayout _layout;
        private readonly Label _valueLabel = new Label { FontSize = 14 };

        public Field()
        {
            // Each instance gets a new GUID string, so InternalId differs between rows even when
            // they show the same property.
            InternalId = Guid.NewGuid().ToString();

            // The caption sits above a horizontal row of image, value and icon, and Orientation
            // switches this outer stack so the caption can sit beside that row instead.
            _layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 5),
                Children =
                {
                    _captionLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { _image, _valueLabel, _iconLabel }
                    }
                }
            };

            // The value label takes the spare width, which pushes the icon to the right end of the
            // row.
            _valueLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = _layout;

            var tap = new TapGestureRecognizer();
            // The whole view, caption included, is the tap target.
            tap.Tapped += async (sender, e) => await OpenDetails();
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Values offered as choices on the details page (lists, ids and names).
        /// </summary>
        public object DependentRecords
        {
            get => GetValue(DependentRecordsProperty);
            set => SetValue(DependentRecordsProperty, value);
        }

        /// <summary>
        /// The enabled fields of the same screen, in visual order; set by the screen after layout.
        /// </summary>
        public List<Field> Fields { get; set; }

        /// <summary>
        /// One size is applied to both caption and value. The getter reads the value label, which
        /// matches the caption because only this setter changes either size.
        /// </summary>
        public double FontSize
        {
            get => _valueLabel.FontSize;
            set
            {
                _valueLabel.FontSize = value;
                _captionLabel.FontSize = value;
            }
        }

        public bool HasAttachmentsOrNotes
        {
            get => (bool)GetValue(HasAttachmentsOrNotesProperty);
            set => SetValue(HasAttachmentsOrNotesProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public string InternalId { get; set; }

        public bool IsColor { get; set; }

        public bool IsMultiline { get; set; }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public int LabelMaxLines
        {
            get => _captionLabel.MaxLines;
            set => _captionLabel.MaxLines = value;
        }

        public Color LabelTextColor { get; set; } = Color.Default;

        public double LabelWidthRequest
        {
            get => _captionLabel.WidthRequest;
            set => _captionLabel.WidthRequest = value;
        }

        /// <summary>
        /// Command the details page runs to fill DependentRecords before showing the choices.
        /// </summary>
        public ICommand LoadDependentRecordsCommand
        {
            get => (ICommand)GetValue(LoadDependentRecordsCommandProperty);
            set => SetValue(LoadDependentRecordsCommandProperty, value);
        }

        public object Model
        {
            get => GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Property of Model the details page edits; a dotted path reaches nested objects.
        /// </summary>
        public string ModelPropertyName { get; set; }

        /// <summary>
        /// The stack is vertical by default, and Horizontal puts the caption to the left of the
        /// value row.
        /// </summary>
        public StackOrientation Orientation
        {
            get => _layout.Orientation;
            set => _layout.Orientation = value;
        }

        public bool ShowAsTreeView { get; set; }

        public bool ShowAttachmentIcon
        {
            get => (bool)GetValue(ShowAttachmentIconProperty);
            set => SetValue(ShowAttachmentIconProperty, value);
        }

        public Color TextColor
        {
            get => _valueLabel.TextColor;
            set => _valueLabel.TextColor = value;
        }

        public ImageSource TreeViewItemIcon { get; set; }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Opens the details page with the same arguments the details page uses for its
        /// next-field navigation.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task OpenDetails()
        {
            // IsEnabled is the view's own flag. A row with no Model or no property name has
            // nothing to edit, so the tap is ignored.
            if (!IsEnabled || Model == null || string.IsNullOrEmpty(ModelPropertyName))
            {
                return;
            }

            // The arguments go in a positional object array, so their order is what the details
            // page reads. Label, IsRequired and the command are taken at tap time, and passing
            // this gives the page the tapped row.
            await App.BackgroundProcessingService.Navigate<FieldDetails>(new object[] { Model, ModelPropertyName, Label, IsRequired, IsMultiline, LoadDependentRecordsCommand, this, false, IsColor });
        }

        private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var field = (Field)bindable;
            field._iconLabel.IsVisible = field.ShowAttachmentIcon || field.HasAttachmentsOrNotes;
        }

        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var field = (Field)bindable;
            // A null value, or one that is not an image source, hides the image so it takes no
            // room in the row.
            field._image.Source = newValue as ImageSource;
            field._image.IsVisible = newValue != null;
        }

        private static void OnLabelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var field = (Field)bindable;
            // A required field shows its label followed by an asterisk, e.g. "Serial number *",
            // and a null label gives just " *".
            field._captionLabel.Text = field.IsRequired ? $"{field.Label} *" : field.Label;
        }
    }

    /// <summary>
    /// A field whose value is a drawn signature: Image shows it, and the details page opens the
    /// signature pad for it.
    /// </summary>
    public class SignatureField : Field
    {
        public SignatureField()
        {
            IsMultiline = false;
        }
    }
}
