using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Reads the embedded translation file for the device culture
        /// (Services/Translations/&lt;culture&gt;.json) and falls back to en-US when that culture
        /// has no file.
        /// </summary>
        private static string GetTranslationFile()
        {
            const string pattern = "PribeVio.TESSALink.Mobile.Services.Translations.{0}.json";
            var assembly = typeof(App).Assembly;
            Stream stream = assembly.GetManifestResourceStream(string.Format(pattern, CultureInfo.CurrentCulture.Name))
                ?? assembly.GetManifestResourceStream(string.Format(pattern, "en-US"));
            if (stream == null)
                return null;
            using (stream)
            using (var reader = new StreamReader(stream, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
