/*
 * Turns a bound collection of map items into Xamarin.Forms map pins for display. Convert drops
 * items lacking a latitude or longitude, builds one CustomMapMarker per remaining item with its
 * name, image and a details text from GetDetails, and returns them in a new
 * ObservableCollection<Pin>. ConvertBack is not supported.
 */
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.Mobile.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace PribeVio.TESSALink.Mobile.Converters
{

    public class AssetLocationMetadataToMapMarkerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Any value that is not an ObservableCollection<CertMapItem> also yields null rather
            // than an empty pin list.
            var pins = value as ObservableCollection<CertMapItem>;

            if (pins == null)
            {
                return null;
            }

            var mapMarkers = pins.Where(x => x.GpsCoordinate.Latitude.HasValue && x.GpsCoordinate.Longitude.HasValue).Select(x =>
            {
                var mapMarker = new CustomMapMarker();
                // Latitude and Longitude are read with .Value; items without both coordinates
                // are skipped above.
                mapMarker.Position = new Position(x.GpsCoordinate.Latitude.Value, x.GpsCoordinate.Longitude.Value);
                mapMarker.Label = x.Name;
                mapMarker.Name = x.Name;
                mapMarker.Address = GetDetails(x.AdditionalProperties);
                mapMarker.ImageSource = x.Image;
                return mapMarker;
            });

            // A fresh collection is built on every conversion; the markers are not linked to the
            // source collection.
            return new ObservableCollection<Pin>(mapMarkers);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the marker's address text from an item's extra properties, one translated "key:
        /// value" line per dictionary entry.
        /// </summary>
        private string GetDetails(Dictionary<string, string> keyValuePairs)
        {
            if (keyValuePairs != null)
            {
                // Both the key and the value go through the translation service, so an entry such
                // as Type/Pump becomes the translated "Type: Pump" line; entries are joined with a
                // newline.
                var keyValues = keyValuePairs.Select(x => $"{App.TranslationService.Translate(x.Key)}: {App.TranslationService.Translate(x.Value)}");
                return string.Join("\n", keyValues);
            }

            // A null dictionary gives an empty details text rather than null.
            return string.Empty;
        }
    }
}
