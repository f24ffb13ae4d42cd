/*
 * Builds a search request URL from the configured base address and subscription key, appends the
 * escaped keyword when one is given, and returns what the HTTP repository deserializes from that
 * URL. The options are read once in the constructor and reused for every call.
 */
using PribeVio.Ignite.Services.Maps.Model;
using Microsoft.Extensions.Options;
using System;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Services.Maps
{
    public class MapService : IMapService
    {


        private readonly IHttpRepository _httpRepository;

        private readonly MapsServiceOptions _mapsServiceOptions;

        public MapService(IHttpRepository httpRepository, IOptions<MapsServiceOptions> options)
        {

            _httpRepository = httpRepository ?? throw new ArgumentNullException(nameof(httpRepository));

            // Fails at construction if either the options wrapper or its bound Value is null, so
            // later calls can read the settings without checks.
            _mapsServiceOptions = (options ?? throw new ArgumentNullException(nameof(options))).Value ?? throw new ArgumentNullException(nameof(options.Value));

        }

        public async Task<SearchAddressResult> GetCoordinatesByAddresss(string keyword)
        {

            string url = $"{_mapsServiceOptions.BaseUrl}" +
                               $"?subscription-key={_mapsServiceOptions.SubscriptionKey}" +
                               $"&api-version=1&view=Auto";

            // A null or empty keyword leaves out the query parameter entirely, and the request
            // carries only the key, version and view.
            if (!string.IsNullOrEmpty(keyword))
            {
                // Escaping keeps spaces and '&' in the keyword from breaking the query string, so
                // 'A & B' is sent as 'A%20%26%20B'.
                url = $"{url}&query={Uri.EscapeDataString(keyword)}";
            }

            return await _httpRepository.Get<SearchAddressResult>(url);




        }
    }
}
