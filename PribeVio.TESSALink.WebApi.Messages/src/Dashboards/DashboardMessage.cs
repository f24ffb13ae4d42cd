/*
 * Shared dashboard fields with no JSON names set, so the field names follow the serializer's
 * settings.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.WebApi.Messages.Dashboards
{
    public abstract class DashboardMessage<T> : Message<T>, IDashboardMessage
    {
        public bool HideFilters { get; set; }
        public bool IsCached { get; set; }
        [Required]
        public string Name { get; set; }
        public string Permission { get; set; }
        [Required]
        public string TenantId { get; set; }
        public string[] TenantIds { get; set; }
        /// <summary>
        /// Required fails only on a null array, so an empty widget list still validates.
        /// </summary>
        [Required]
        public DashboardWidget[] Widgets { get; set; }
    }
}
