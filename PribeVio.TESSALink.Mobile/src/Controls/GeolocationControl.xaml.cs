/*
 * Keeps one GPS coordinate in two forms, a JSON string in Value and separate nullable Latitude and
 * Longitude properties, all bound two-way. When Value changes, OnValueChanged deserializes it and
 * copies the parsed numbers into Latitude and Longitude. When the user edits a numeric text box,
 * LatitudeChanged or LongitudeChanged rebuilds the coordinate from the current Value, replaces one
 * field and writes the reserialized JSON back to Value, which fires OnValueChanged again. All
 * deserialization uses one static settings object whose error handler swallows JSON errors.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using PribeVio.Ignite;
using PribeVio.TESSALink.ViewModels.Forms.FormDetails;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Geolocation = Xamarin.Essentials.Geolocation;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Xamarin control for querying the device for the geolocation data, and displaying it to the user
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeolocationControl : ContentView
    {
        /// <summary>
        /// Static and shared by every instance; each constructor assigns equivalent settings again,
        /// and the field stays null until the first control is built.
        /// </summary>
        private static JsonSerializerSettings _serializerSettings;

        /// <inheritdoc />
        public GeolocationControl()
        {
            InitializeComponent();

            _serializerSettings = new JsonSerializerSettings
            {
                Error = delegate(object se, Newtonsoft.Json.Serialization.ErrorEventArgs ev)
                {
                    // Marking the error handled stops Newtonsoft from throwing, so malformed JSON
                    // yields a partial object or null instead of an exception.
                    ev.ErrorContext.Handled = true;
                }
            };
        }

        /// <summary>
        /// Identifies the Latitude dependency property
        /// </summary>
        public static readonly BindableProperty LatitudeProperty = BindableProperty.Create(
            nameof(Latitude), typeof(double?), typeof(GeolocationControl), null, BindingMode.TwoWay);

        /// <summary>
        /// Identifies the Longitude dependency property
        /// </summary>
        public static readonly BindableProperty LongitudeProperty = BindableProperty.Create(
            nameof(Longitude), typeof(double?), typeof(GeolocationControl), null, BindingMode.TwoWay);

        /// <summary>
        /// Identifies the object to bind the GPS control to
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(object), typeof(GeolocationControl), null, BindingMode.TwoWay);

        /// <summary>
        /// Identifies the GPS coordinates as json string
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(object), typeof(GeolocationControl), null, BindingMode.TwoWay,
            propertyChanged: OnValueChanged);

        /// <summary>
        /// Gets or sets latitude.
        /// </summary>
        [RangeAttribute(-90, 90)]
        public double? Latitude
        {
            get => (double?) GetValue(LatitudeProperty);
            set => SetValue(LatitudeProperty, value);
        }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        [Range(-180, 180)]
        public double? Longitude
        {
            get => (double?) GetValue(LongitudeProperty);
            set => SetValue(LongitudeProperty, value);
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Gets or sets json coordinates.
        /// </summary>
        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Event handler for the control to navigate to the GPS coordinates
        /// </summary>
        /// <param name="sender">Control originating the event</param>
        /// <param name="e">Event arguments for the event</param>
        public void NavigateToGpsCoordinates(object sender, EventArgs e)
        {
            (BindingContext as FormDetailViewModel).NavigateToGpsCoordinateCommand.Execute(null);
        }

        /// <summary>
        /// Only a non-null new value is parsed, so setting Value to null leaves Latitude and
        /// Longitude as they were.
        /// </summary>
        private static void OnValueChanged(Xamarin.Forms.BindableObject bindable, object oldvalue, object newvalue)
        {
            GeolocationControl control = bindable as GeolocationControl;
            
            if (newvalue != null)
            {
                // An empty string deserializes to null, and the null check below then skips the
                // update; the string is read from control.Value rather than newvalue.
                GpsCoordinate coordinates = JsonConvert.DeserializeObject<GpsCoordinate>((string) control.Value ?? "", _serializerSettings);
                if (coordinates != null)
                {
                    // Both properties are overwritten together, so a JSON value with no latitude
                    // field sets Latitude to null.
                    control.Latitude = coordinates.Latitude;
                    control.Longitude = coordinates.Longitude;
                }
            }
        }

        /// <summary>
        /// Handles value changes from the numeric text box; e.Value may be null, which gives null
        /// text and clears the latitude below.
        /// </summary>
        private void LatitudeChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            string latitudeText = e.Value?.ToString();
            
            // A lone minus sign is a half-typed negative number such as the start of "-12";
            // returning here leaves Value unchanged until a digit follows.
            if (latitudeText == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return;
            } 

            // Starting from the stored JSON keeps the existing longitude, so editing latitude only
            // replaces that one field; an absent or unparsable Value starts from an empty
            // coordinate.
            GpsCoordinate gpsCoordinate = Value == null ? new GpsCoordinate(null, null) : JsonConvert.DeserializeObject<GpsCoordinate>(Value as string, _serializerSettings) ?? new GpsCoordinate(null, null);

            if (string.IsNullOrEmpty(latitudeText))
            {
                // Cleared text stores a null latitude inside the JSON rather than clearing Value
                // itself.
                gpsCoordinate.Latitude = null;
                Value = JsonConvert.SerializeObject(gpsCoordinate);
            }
            else if (double.TryParse(latitudeText, out double latitude))
            {
                // TryParse uses the current culture, so "12,5" becomes 12.5 under a culture whose
                // decimal separator is a comma.
                gpsCoordinate.Latitude = latitude;
                // Assigning Value runs OnValueChanged, which reads this JSON back and sets both
                // Latitude and Longitude.
                Value = JsonConvert.SerializeObject(gpsCoordinate);
            }
            else if (sender is Entry entry)
            {
                // Text that does not parse is replaced with the last stored latitude when the
                // sender is an Entry; any other sender leaves its text as typed and Value
                // unchanged.
                entry.Text = gpsCoordinate?.Latitude?.ToString();
            }
        }

        /// <summary>
        /// Same flow as LatitudeChanged, applied to the longitude field while keeping the stored
        /// latitude.
        /// </summary>
        private void LongitudeChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            string longitudeText = e.Value?.ToString();
            
            if (longitudeText == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return;
            } 

            // Rebuilding from Value keeps the latitude that LatitudeChanged stored.
            GpsCoordinate gpsCoordinate = Value == null ? new GpsCoordinate(null, null) : JsonConvert.DeserializeObject<GpsCoordinate>(Value as string, _serializerSettings) ?? new GpsCoordinate(null, null);

            if (string.IsNullOrEmpty(longitudeText))
            {
                gpsCoordinate.Longitude = null;
                Value = JsonConvert.SerializeObject(gpsCoordinate);
            }
            else if (double.TryParse(longitudeText, out double longitude))
            {
                gpsCoordinate.Longitude = longitude;
                Value = JsonConvert.SerializeObject(gpsCoordinate);
            }
            else if (sender is Entry entry)
            {
                // Restores the previous longitude text, or empty text when none is stored.
                entry.Text = gpsCoordinate?.Longitude?.ToString();
            }
        }
    }
}
