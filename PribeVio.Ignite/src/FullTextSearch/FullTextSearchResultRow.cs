/*
 * Turns one raw search row, held as a dictionary of dynamic field values, into a display entity.
 * The Entity getter reads the "type" field and picks the fields that form the title and detail
 * lines. It then adds GPS coordinates when a two-number "coordinates" array is present. Missing
 * fields read as empty strings through GetFieldValue, so a row lacking a field still yields its
 * label, e.g. "Status: " with nothing after it. Every member reads Fields, so Fields must be set
 * before any of them is used.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PribeVio.Ignite.FullTextSearch
{
    public class FullTextSearchResultRow
    {
        public FullTextSearchRowEntity Entity
        {
            get
            {
                // A missing "type" field becomes the empty string. The switch compares against
                // string constants, so that value, or any unlisted one, falls to the default case.
                object type = Fields.Count(n => n.Key == "type") > 0 ? Fields.FirstOrDefault(n => n.Key == "type").Value : string.Empty;
                FullTextSearchRowEntity entity;
                switch (type)
                {
                    case "asset":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("number"),
                            Details = new[] { "Status: " + GetFieldValue("currentStatus"), "Description: " + GetFieldValue("description") }
                        };
                        break;
                    case "assetTemplate":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("partNumber"),
                            Details = new[] { "Description: " + GetFieldValue("description") }
                        };
                        break;
                    case "form":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("name"),
                            Details = new[] { "Asset Number: " + GetFieldValue("asset.number") }
                        };
                        break;
                    case "reorder":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("orderNumber"),
                            Details = new[] { "Status: " + GetFieldValue("status") }
                        };
                        break;
                    case "reorderContact":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("email"),
                            Details = new[] { "Description: " + GetFieldValue("description") }
                        };
                        break;
                    case "location":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("name"),
                            Details = new[] { "Notes: " + GetFieldValue("notes") }
                        };
                        break;
                    case "document":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("currentRevision.attachment.name"),
                            Details = new[] { "Description: " + GetFieldValue("description") }
                        };
                        break;
                    case "user":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("firstName") + " " + GetFieldValue("lastName"),
                            Details = new[] { "Description: " + GetFieldValue("description") }
                        };
                        break;
                    case "workflow":
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("workflowTemplate.name"),
                            Details = new[] { "Asset Number: " + GetFieldValue("asset.number") }
                        };
                        break;
                    default:
                        entity = new FullTextSearchRowEntity
                        {
                            Title = GetFieldValue("name"),
                            Details = new[] { "Description: " + GetFieldValue("description") + GetFieldValue("notes") }
                        };
                        break;
                }

                // The value is cast straight to JArray, so a "coordinates" field holding anything
                // else throws InvalidCastException instead of being skipped.
                double[] coordinates = Fields.Count(n => n.Key == "coordinates") > 0
                    ? ((JArray)Fields.FirstOrDefault(n => n.Key == "coordinates").Value).ToObject<double[]>()
                    : new double[0];
                // Only an array of exactly two numbers becomes a coordinate, passed to
                // GpsCoordinate in stored order; an empty array or three numbers leave Coordinates
                // unset.
                if (coordinates != null && coordinates.Length == 2)
                {
                    entity.Coordinates = new GpsCoordinate(coordinates[0], coordinates[1]);
                }
                return entity;
            }
        }

        public IDictionary<string, dynamic> Fields { get; set; }
        public string Id { get; set; }
        /// <summary>
        /// Value is dynamic, so its conversion to string is bound at run time; a missing tenantId
        /// gives the empty string.
        /// </summary>
        public string TenantId => Fields.Count(n => n.Key == "tenantId") > 0 ? Fields.First(n => n.Key == "tenantId").Value : string.Empty;

        /// <summary>
        /// The lookup scans the entries with ordinal string equality rather than the dictionary's
        /// own comparer, so keys must match case exactly. Dotted keys such as "asset.number" are
        /// looked up as one literal key, not followed as a path.
        /// </summary>
        public string GetFieldValue(string key) => Fields.Count(n => n.Key == key) > 0 ? Fields.First(n => n.Key == key).Value : string.Empty;
    }
}
