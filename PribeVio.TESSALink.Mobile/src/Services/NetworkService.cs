/*
 * Reports network conditions: a download-timed speed estimate in megabits per second, a readable
 * label for the current access level, and a Low, Medium or High grade for a given speed.
 */
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class NetworkService : INetworkService
    {
        public NetworkService()
        {

        }

        public async Task<double> CheckConnectionSpeed()
        {
            DateTime startTime = DateTime.Now;

            try
            {
                HttpClient httpClient = new HttpClient();
                var imageBytes = await httpClient.GetByteArrayAsync(App.MobileAppOptions.SpeedTestFileUrl);

                DateTime endTime = DateTime.Now;
                // Bytes per second divided by 125000 gives megabits per second, since 125000 bytes
                // are one million bits. For example, 2,500,000 bytes in 2 seconds gives 1,250,000
                // / 125000 = 10.00. The timing starts before the client is created, so it includes
                // request setup as well as the transfer.
                return Math.Round(((imageBytes.Length / (endTime - startTime).TotalSeconds) / 125000), 2);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public string CheckConnectionType()
        {
            switch (Connectivity.NetworkAccess)
            {
                case NetworkAccess.Internet:
                    return "Internet";
                case NetworkAccess.Local:
                    return "Local network";
                case NetworkAccess.ConstrainedInternet:
                    return "Limited internet";
                case NetworkAccess.None:
                    return "No internet";
                case NetworkAccess.Unknown:
                    return "Unknown";

                default:
                    return string.Empty;
            }
        }

        public string GetConnectionQuality(double mbps)
        {
            // Below 4 is Low and above 10 is High, so exactly 4 and exactly 10 both grade Medium.
            if (mbps < 4)
                return "Low";
            else if (mbps > 10)
                return "High";
            else
                return "Medium";
        }
    }
}
