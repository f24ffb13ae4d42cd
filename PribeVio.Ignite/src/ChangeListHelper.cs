/*
 * Filters sequences of document or file versions by entries in their Metadata dictionary: a
 * completion date, a location, an owner, arbitrary text or date fields, and an isMetadata flag.
 * The public methods are typed entry points for DocumentVersion and FileVersion that forward to
 * private generic filters constrained to IDocumentMetadata, so both types share one
 * implementation. GetSelectedDocuments combines the other filters according to
 * SelectiveSynchronizationOptions. Every private filter except GetSelectedDocuments returns an
 * empty array for null or empty input. Several return deferred LINQ queries, so metadata is read
 * when the result is enumerated, not when the method is called.
 */
using PribeVio.Ignite.Domain.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Ignite
{
    public static class ChangeListHelper
    {
        /// <summary>
        /// Like the other public methods below, this forwards its arguments unchanged to a generic
        /// private filter; the Document and File variants differ only in element type.
        /// </summary>
        public static IEnumerable<DocumentVersion> GetDocumentVersionByDate(IEnumerable<DocumentVersion> documents, DateTime? startDate)
        {
            return GetDocumentsByDate(documents, startDate);
        }

        public static IEnumerable<DocumentVersion> GetDocumentVersionByLocations(IEnumerable<DocumentVersion> documents, IEnumerable<string> locationIds)
        {
            return GetDocumentsByLocations(documents, locationIds);
        }

        public static IEnumerable<DocumentVersion> GetDocumentVersionByOwners(IEnumerable<DocumentVersion> documents, IEnumerable<string> ownerIds)
        {
            return GetDocumentsByOwners(documents, ownerIds);
        }

        public static IEnumerable<DocumentVersion> GetDocumentVersionByTextFieldMetadata(IEnumerable<DocumentVersion> documents, string metadataPropertyName, IEnumerable<object> metadataPropertyValues)
        {
            return GetDocumentsByTextField(documents, metadataPropertyName, metadataPropertyValues);
        }

        public static IEnumerable<FileVersion> GetFileVersionByDate(IEnumerable<FileVersion> documents, DateTime? startDate)
        {
            return GetDocumentsByDate(documents, startDate);
        }

        public static IEnumerable<FileVersion> GetFileVersionByLocations(IEnumerable<FileVersion> documents, IEnumerable<string> locationIds)
        {
            return GetDocumentsByLocations(documents, locationIds);
        }

        public static IEnumerable<FileVersion> GetFileVersionByOwners(IEnumerable<FileVersion> documents, IEnumerable<string> ownerIds)
        {
            return GetDocumentsByOwners(documents, ownerIds);
        }

        public static IEnumerable<FileVersion> GetFileVersionByTextFieldMetadata(IEnumerable<FileVersion> documents, string metadataPropertyName, IEnumerable<object> metadataPropertyValues)
        {
            return GetDocumentsByTextField(documents, metadataPropertyName, metadataPropertyValues);
        }

        /// <summary>
        /// Returns the matching versions whose isMetadata entry parses as true; see
        /// GetMetadataDocuments for the parsing rule.
        /// </summary>
        public static IEnumerable<DocumentVersion> GetMetadataDocumentVersionIds(IEnumerable<DocumentVersion> documents)
        {
            return GetMetadataDocuments(documents);
        }

        public static IEnumerable<FileVersion> GetMetadataFileVersionIds(IEnumerable<FileVersion> documents)
        {
            return GetMetadataDocuments(documents);
        }

        /// <summary>
        /// Complement of GetMetadataDocumentVersionIds: for non-empty input, every version lands in
        /// exactly one of the two results.
        /// </summary>
        public static IEnumerable<DocumentVersion> GetNotMetadataDocumentVersionIds(IEnumerable<DocumentVersion> documents)
        {
            return GetNotMetadataDocuments(documents);
        }

        public static IEnumerable<FileVersion> GetNotMetadataFileVersionIds(IEnumerable<FileVersion> documents)
        {
            return GetNotMetadataDocuments(documents);
        }

        public static IEnumerable<DocumentVersion> GetSelectedDocumentVersions(IEnumerable<DocumentVersion> documents, SelectiveSynchronizationOptions selectiveSynchronizationOptions)
        {
            return GetSelectedDocuments(documents, selectiveSynchronizationOptions);
        }

        public static IEnumerable<FileVersion> GetSelectedFileVersions(IEnumerable<FileVersion> documents, SelectiveSynchronizationOptions selectiveSynchronizationOptions)
        {
            return GetSelectedDocuments(documents, selectiveSynchronizationOptions);
        }

        /// <summary>
        /// Keeps documents whose completedDate entry is present and non-null. With a start date,
        /// that entry must also parse through DateTime.TryParse to a moment on or after the start's
        /// calendar day. Without one, documents lacking the key or any metadata are appended. A key
        /// present with a null value excludes the document in both cases.
        /// </summary>
        private static IEnumerable<T> GetDocumentsByDate<T>(IEnumerable<T> documents, DateTime? startDate)
            where T : IDocumentMetadata
        {
            if (documents?.Any() == true)
            {
                var documentsWithMetadataDates = documents.Where(x => x.Metadata != null
                                  && x.Metadata.Any()
                                  && x.Metadata.ContainsKey("completedDate")
                                  && x.Metadata["completedDate"] != null);

                if (startDate != null)
                {
                    // startDate.Value.Date drops the time of day, so a start of 14:00 still admits
                    // a document completed at 08:00 on that same day. Values that fail to parse
                    // are dropped.
                    documentsWithMetadataDates = documentsWithMetadataDates
                        .Where(x => DateTime.TryParse(x.Metadata["completedDate"].ToString(), out DateTime metadataCompletedDateParsedValue)
                                && startDate.Value.Date <= metadataCompletedDateParsedValue);
                }

                if (startDate == null)
                {
                    var documentsWithoutMetadataDates = documents
                        .Where(x => x.Metadata == null
                                  || !x.Metadata.Any()
                                  || !x.Metadata.ContainsKey("completedDate"));

                    // Materialized into one list with dated entries first, then undated ones.
                    // Unparseable dates are kept on this branch because no parsing happens here.
                    var filteredDocuments = new List<T>(documentsWithMetadataDates);
                    filteredDocuments.AddRange(documentsWithoutMetadataDates);

                    return filteredDocuments;
                }

                return documentsWithMetadataDates;
            }

            return Array.Empty<T>();
        }

        /// <summary>
        /// Follows the same rule as GetDocumentsByDate, but for a named field and several
        /// thresholds. For each filter value that is non-null and parses as a date, documents whose
        /// field parses to a moment on or after that value's day are appended. A document passing
        /// two thresholds is appended twice: thresholds on day 1 and day 5 both admit a document
        /// dated day 7. GetSelectedDocuments removes such repeats with Distinct.
        /// </summary>
        private static IEnumerable<T> GetDocumentsByDateTimeField<T>(IEnumerable<T> documents, string metadataPropertyName, IEnumerable<object> metadataPropertyValues)
            where T : IDocumentMetadata
        {
            if (documents?.Any() == true)
            {

                var filteredDocuments = new List<T>();
                var documentsWithMetadataDates = documents.Where(x => x.Metadata != null
                                  && x.Metadata.Any()
                                  && x.Metadata.ContainsKey(metadataPropertyName)
                                  && x.Metadata[metadataPropertyName] != null);

                foreach (var metadataPropertyValue in metadataPropertyValues)
                {
                    if (metadataPropertyValue != null
                        && DateTime.TryParse(metadataPropertyValue.ToString(), out DateTime metadataDateTimeValue))
                    {
                        filteredDocuments.AddRange(documentsWithMetadataDates
                        .Where(x => DateTime.TryParse(x.Metadata[metadataPropertyName].ToString(), out DateTime metadataCompletedDateParsedValue)
                                && metadataDateTimeValue.Date <= metadataCompletedDateParsedValue));
                    }
                }

                // Documents lacking the field pass whatever the thresholds are and are added once
                // at the end, even when no filter value parsed. A field that is present with a
                // null value never passes.
                filteredDocuments.AddRange(documents
                    .Where(x => x.Metadata == null
                                  || !x.Metadata.Any()
                                  || !x.Metadata.ContainsKey(metadataPropertyName)));


                return filteredDocuments;
            }

            return Array.Empty<T>();
        }


        /// <summary>
        /// Returns documents carrying a locationId key. When locationIds is null or empty, no value
        /// check is made, so even a null locationId passes.
        /// </summary>
        private static IEnumerable<T> GetDocumentsByLocations<T>(IEnumerable<T> documents, IEnumerable<string> locationIds)
               where T : IDocumentMetadata
        {
            if (documents?.Any() == true)
            {
                var documentsWithLocationIds = documents.Where(x => x.Metadata != null
                                  && x.Metadata.Any()
                                  && x.Metadata.ContainsKey("locationId"));

                if (locationIds?.Any() == true)
                {
                    // Otherwise, the value's string form must be non-empty and equal one of
                    // locationIds under case-sensitive string equality.
                    documentsWithLocationIds = documentsWithLocationIds.Where(x => x.Metadata["locationId"] != null
                                        && !string.IsNullOrEmpty(x.Metadata["locationId"].ToString())
                                        && locationIds.Contains(x.Metadata["locationId"].ToString()));

                }

                return documentsWithLocationIds;
            }

            return Array.Empty<T>();
        }

        /// <summary>
        /// Same shape as GetDocumentsByLocations, keyed on ownerId.
        /// </summary>
        private static IEnumerable<T> GetDocumentsByOwners<T>(IEnumerable<T> documents, IEnumerable<string> ownerIds)
            where T : IDocumentMetadata
        {
            if (documents?.Any() == true)
            {
                var documentsWithOwnerIds = documents.Where(x => x.Metadata != null
                                  && x.Metadata.Any()
                                  && x.Metadata.ContainsKey("ownerId"));

                if (ownerIds?.Any() == true)
                {
                    documentsWithOwnerIds = documentsWithOwnerIds.Where(x => x.Metadata["ownerId"] != null
                                        && !string.IsNullOrEmpty(x.Metadata["ownerId"].ToString())
                                        && ownerIds.Contains(x.Metadata["ownerId"].ToString()));

                }
                return documentsWithOwnerIds;
            }

            return Array.Empty<T>();
        }

        /// <summary>
        /// Generalizes the location and owner filters to any key. A null or empty property name
        /// yields an empty array.
        /// </summary>
        private static IEnumerable<T> GetDocumentsByTextField<T>(IEnumerable<T> documents, string metadataPropertyName, IEnumerable<object> metadataPropertyValues)
            where T : IDocumentMetadata
        {
            if (documents?.Any() == true && !string.IsNullOrEmpty(metadataPropertyName))
            {
                var documentsWithMetadataPropertyName = documents.Where(x => x.Metadata != null
                                  && x.Metadata.Any()
                                  && x.Metadata.ContainsKey(metadataPropertyName));

                if (metadataPropertyValues?.Any() == true)
                {
                    // metadataPropertyValues holds objects, so Contains compares each entry with
                    // the value's string form using default object equality. Only string entries
                    // can match: a boxed 5 does not match "5".
                    documentsWithMetadataPropertyName = documentsWithMetadataPropertyName
                            .Where(x => x.Metadata[metadataPropertyName] != null
                                        && !string.IsNullOrEmpty(x.Metadata[metadataPropertyName].ToString())
                                        && metadataPropertyValues.Contains(x.Metadata[metadataPropertyName].ToString()));

                }

                return documentsWithMetadataPropertyName;
            }

            return Array.Empty<T>();
        }

        /// <summary>
        /// bool.TryParse accepts true or false in any letter case, such as "True" or "true". Text
        /// such as "1" or "yes" fails to parse, and the document is excluded.
        /// </summary>
        private static IEnumerable<T> GetMetadataDocuments<T>(IEnumerable<T> documents)
            where T : IDocumentMetadata
        {
            if (documents?.Any() == true)
            {
                return documents
                            .Where(x => x.Metadata != null
                                  && x.Metadata.Any()
                                  && x.Metadata.ContainsKey("isMetadata")
                                  && x.Metadata["isMetadata"] != null
                                  && bool.TryParse(x.Metadata["isMetadata"].ToString(), out bool isMetadata)
                                  && isMetadata);
            }

            return Array.Empty<T>();
        }

        private static IEnumerable<T> GetNotMetadataDocuments<T>(IEnumerable<T> documents)
            where T : IDocumentMetadata
        {
            if (documents?.Any() == true)
            {
                // Exact negation of the GetMetadataDocuments predicate. Any of these counts as not
                // metadata: null or empty metadata, a missing key, a null value (the ?. yields
                // null, which TryParse rejects), unparseable text, or false.
                return documents
                            .Where(x => x.Metadata == null
                                  || !x.Metadata.Any()
                                  || (x.Metadata != null
                                    && x.Metadata.Any()
                                    && (!x.Metadata.ContainsKey("isMetadata")
                                             || !bool.TryParse(x.Metadata["isMetadata"]?.ToString(), out bool isMetadata)
                                             || !isMetadata)));
            }

            return Array.Empty<T>();
        }

        /// <summary>
        /// Returns the input unchanged when the options are null or set no filters. Otherwise it
        /// builds a union of matches and removes repeats with Distinct, which uses T's default
        /// equality.
        /// </summary>
        private static IEnumerable<T> GetSelectedDocuments<T>(IEnumerable<T> documents, SelectiveSynchronizationOptions selectiveSynchronizationOptions)
            where T: IDocumentMetadata
        {
            var filteredDocuments = new List<T>();

            if (selectiveSynchronizationOptions == null)
            {
                return documents;
            }

            // With IncludeMetadataDocuments set, metadata documents are added to the result before
            // any filtering, and documents stays whole, so the filters below also see them.
            // Without it, metadata documents are removed before filtering.
            if (selectiveSynchronizationOptions.IncludeMetadataDocuments)
            {
                filteredDocuments.AddRange(GetMetadataDocuments(documents));
            }
            else
            {
                documents = GetNotMetadataDocuments(documents);
            }

            // Each text filter, and each date filter within it, adds its own matches, so filters
            // of the same kind combine as OR. A document must pass one text filter and then one
            // date filter, and lacking the date field counts as passing.
            if (selectiveSynchronizationOptions.TextFieldFilters?.Any() == true)
            {
                foreach (var textFieldFilter in selectiveSynchronizationOptions.TextFieldFilters)
                {

                    var filteredDocumentsByTextField = GetDocumentsByTextField(documents, textFieldFilter.FieldName, textFieldFilter.Value);

                    if (selectiveSynchronizationOptions.DateTimeFieldFilters?.Any() == true)
                    {
                        foreach (var dateTimeFieldFilter in selectiveSynchronizationOptions.DateTimeFieldFilters)
                        {
                            filteredDocuments.AddRange(GetDocumentsByDateTimeField(filteredDocumentsByTextField, dateTimeFieldFilter.FieldName, dateTimeFieldFilter.Value));
                        }
                    }
                    else
                    {
                        filteredDocuments.AddRange(filteredDocumentsByTextField);
                    }
                }
            }
            else
            if (selectiveSynchronizationOptions.DateTimeFieldFilters?.Any() == true)
            {
                foreach (var dateTimeFieldFilter in selectiveSynchronizationOptions.DateTimeFieldFilters)
                {
                    filteredDocuments.AddRange(GetDocumentsByDateTimeField(documents, dateTimeFieldFilter.FieldName, dateTimeFieldFilter.Value));
                }
            }
            else
            {
                // With no filters, any metadata documents gathered in filteredDocuments are
                // discarded. They are already in documents whenever IncludeMetadataDocuments is
                // set, and documents is returned whole.
                return documents;
            }

            return filteredDocuments.Distinct();
        }
    }
}
