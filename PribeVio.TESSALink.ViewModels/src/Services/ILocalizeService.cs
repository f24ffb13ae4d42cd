/*
 * Gets and sets the current culture as CultureInfo objects.
 */
using System.Globalization;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ILocalizeService
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo cultureInfo);
    }
}
