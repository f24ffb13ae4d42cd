/*
 * Contract for measuring connection speed, naming the connection type, and rating quality from an
 * mbps value.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.Services
{
    public interface INetworkService
    {
        Task<double> CheckConnectionSpeed();
        string CheckConnectionType();
        string GetConnectionQuality(double mbps);
    }
}
