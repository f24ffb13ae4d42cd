using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Localization
{
    /// <summary>
    /// XAML markup `{ms:Translate Key}`: the text of Key in the current language, read from the
    /// app's translation service (the key itself when no translation exists).
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public TranslateExtension()
        {
        }

        public TranslateExtension(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return string.Empty;
            }

            return Mobile.App.TranslationService.Translate(Text);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
