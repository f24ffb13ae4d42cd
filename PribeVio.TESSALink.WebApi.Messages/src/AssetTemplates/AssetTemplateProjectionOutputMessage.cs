/*
 * Output form of the asset template projection. It adds id, tenant and presence flags, and uses
 * `new` to re-declare Manufacturer, TagNames and Tags so they serialize under their JSON names.
 * Base-typed references see separate, hidden values.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetTemplates;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    public class AssetTemplateProjectionOutputMessage : AssetTemplateProjectionMessage<AssetTemplateProjectionOutputMessage>, IAssetTemplateProjectionOutputMessage
    {
        [JsonProperty("hasAttachments")]
        public bool HasAttachments { get; set; }

        [JsonProperty("hasDiagram")]
        public bool HasDiagram { get; set; }

        [JsonProperty("hasImage")]
        public bool HasImage { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isGlobal")]
        public bool IsGlobal { get; set; }

        [JsonProperty("manufacturer")]
        public new IdNameValueObject Manufacturer { get; set; }

        [JsonProperty("tagNames")]
        public new string TagNames
        {
            get
            {
                // Null or empty Tags gives an empty string; for example, "A" and "B" give "A, B".
                if (Tags != null && Tags.Length > 0)
                {
                    return String.Join(", ", Tags.Select(n => n.Name));
                }

                return String.Empty;
            }
        }

        [JsonProperty("tags")]
        public new IdNameValueObject[] Tags { get; set; }

        [JsonProperty("tenantId")]
        [Required]
        public string TenantId { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }
    }
}
