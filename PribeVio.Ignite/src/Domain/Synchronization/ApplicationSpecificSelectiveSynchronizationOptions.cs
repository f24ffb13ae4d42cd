using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// The user's choice of what to synchronize: the owners and locations whose documents are
    /// pulled, the earliest completion date, and whether metadata documents are included. Build
    /// turns it into the generic field filters of SelectiveSynchronizationOptions.
    /// </summary>
    public class ApplicationSpecificSelectiveSynchronizationOptions : ValueObject
    {
        private bool _includeMetadataDocuments;
        private ObservableCollection<string> _locationIds;
        private ObservableCollection<string> _ownerIds;
        private DateTime? _startDate;

        [JsonProperty("includeMetadataDocuments")]
        public bool IncludeMetadataDocuments
        {
            get => _includeMetadataDocuments;
            set => SetProperty(ref _includeMetadataDocuments, value);
        }

        [JsonProperty("locationIds")]
        public ObservableCollection<string> LocationIds
        {
            get => _locationIds;
            set => SetProperty(ref _locationIds, value);
        }

        [JsonProperty("ownerIds")]
        public ObservableCollection<string> OwnerIds
        {
            get => _ownerIds;
            set => SetProperty(ref _ownerIds, value);
        }

        [JsonProperty("startDate")]
        public DateTime? StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        /// <summary>
        /// Owner ids become an "ownerId" text filter, location ids a "locationId" text filter and
        /// the start date a "completedDate" date filter; empty choices add no filter.
        /// </summary>
        public SelectiveSynchronizationOptions Build()
        {
            var options = new SelectiveSynchronizationOptions
            {
                IncludeMetadataDocuments = IncludeMetadataDocuments
            };

            if (OwnerIds != null && OwnerIds.Any())
            {
                options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("ownerId", OwnerIds.ToList()));
            }

            if (LocationIds != null && LocationIds.Any())
            {
                options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("locationId", LocationIds.ToList()));
            }

            if (StartDate.HasValue)
            {
                options.DateTimeFieldFilters.Add(new SelectiveSynchronizationParameter("completedDate", new System.Collections.Generic.List<object> { StartDate.Value }));
            }

            return options;
        }
    }
}
