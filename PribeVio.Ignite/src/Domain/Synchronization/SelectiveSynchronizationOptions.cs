/*
 * Holds filters on date-time fields and text fields, plus a flag for including metadata documents.
 * Both filter lists start empty rather than null.
 */
using System.Collections.Generic;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public class SelectiveSynchronizationOptions
    {
        public List<SelectiveSynchronizationParameter> DateTimeFieldFilters { get; set; } = new List<SelectiveSynchronizationParameter>();
        public bool IncludeMetadataDocuments { get; set; }
        public List<SelectiveSynchronizationParameter> TextFieldFilters { get; set; } = new List<SelectiveSynchronizationParameter>();
    }
}
