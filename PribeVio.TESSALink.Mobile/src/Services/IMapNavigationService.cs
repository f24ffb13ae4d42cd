/*
 * Contract for navigating to a named place given by latitude and longitude.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.Services
{
    public interface IMapNavigationService
    {
        Task Navigate(string name, double latitude, double longitude);
    }
}
