/*
 * Requests that carry a position. Both coordinates are nullable, so a request may leave out its
 * location, and the search variant adds a free-text Query.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.TESSALink.Model.CertCheck;

namespace PribeVio.TESSALink.WebApi.Messages.CertCheck
{
    public class CertCheckInputMessage
    {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    public class CertCheckSearchInputMessage : CertCheckInputMessage
    {
        public string Query { get; set; }
    }
}
