/*
 * Turns a dynamically shaped synchronization entity into its concrete model class. It reads the
 * entity's "type" value, round-trips the whole object through JSON into the matching model type,
 * and then sets the entity id passed in by the caller.
 */
using System.Dynamic;
using Microsoft.Extensions.Logging;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.AuthenticationProviders;
using PribeVio.TESSALink.WebApi.Messages;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.Reorders;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Handles all synchronization routines
    /// </summary>
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        /// <summary>
        /// Returns a typed model when the "type" value matches a known case; otherwise it returns
        /// the input object unchanged.
        /// </summary>
        private object ConvertExpandoObjectToObject(string entityId, object entity)
        {
            // Dynamic member access, so the entity must expose a "type" member at runtime or
            // binding fails.
            var type = ((dynamic)entity).type;
            if (!string.IsNullOrEmpty(type))
            {
                // Serializing the whole object, "type" included, lets Json.NET map its properties
                // onto the chosen model class by name.
                var json = JsonConvert.SerializeObject(entity);

                // Matching is exact and case-sensitive: for example "Asset" hits no case, so the
                // entity stays the original dynamic object.
                switch (type as string)
                {
                    case "asset":
                        entity = JsonConvert.DeserializeObject<Asset>(json);
                        break;
                    case "assetLocationHistory":
                        entity = JsonConvert.DeserializeObject<AssetLocationHistory>(json);
                        break;
                    case "assetTemplate":
                        entity = JsonConvert.DeserializeObject<AssetTemplate>(json);
                        break;
                    case "form":
                        entity = JsonConvert.DeserializeObject<Form>(json);
                        break;
                    case "formTemplate":
                        entity = JsonConvert.DeserializeObject<FormTemplate>(json);
                        break;
                    case "workflow":
                        entity = JsonConvert.DeserializeObject<Workflow>(json);
                        break;
                    case "ecoCircle":
                        entity = JsonConvert.DeserializeObject<EcoCircle>(json);
                        break;
                    case "location":
                        entity = JsonConvert.DeserializeObject<Location>(json);
                        break;
                    case "reorder":
                        entity = JsonConvert.DeserializeObject<Reorder>(json);
                        break;
                    case "tenant":
                        entity = JsonConvert.DeserializeObject<Tenant>(json);
                        break;
                    case "theme":
                        entity = JsonConvert.DeserializeObject<Theme>(json);
                        break;
                }

                // An unmatched entity is still the original object and gets no id here. A
                // deserialized model derived from DomainEntity has its Id overwritten with
                // entityId, whatever the JSON held.
                if (entity != null && entity is DomainEntity)
                {
                    ((DomainEntity)entity).Id = entityId;
                }
            }

            // Callers may get back either a model instance or the untouched input, so they must
            // check the runtime type.
            return entity;
        }
    }
}
