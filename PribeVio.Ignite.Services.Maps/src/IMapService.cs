/*
 * Contract for looking up address matches, with coordinates, from a free-text keyword.
 */
using PribeVio.Ignite.Services.Maps.Model;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Services.Maps

{
  public  interface IMapService
    {
        Task<SearchAddressResult> GetCoordinatesByAddresss(string keyword);
    }
}
