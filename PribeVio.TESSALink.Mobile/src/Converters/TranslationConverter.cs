using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Translates interface texts through App.TranslationService. Used as a markup extension
    /// (<c>{converters:TranslationConverter Text=Key}</c>) or as a binding converter whose value
    /// is the key.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslationConverter : IMarkupExtension<string>, IValueConverter
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return App.TranslationService.Translate(Text);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return App.TranslationService.Translate(value?.ToString() ?? parameter?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A translated text cannot be turned back into its key.");
        }
    }
}
