/*
 * Turns safety-report input parameters into search criteria for assets and for forms, and pulls
 * values, dates, attachments and signatures out of form fields for report output. Both search
 * builders add one criterion per supplied parameter and share ParseOperation, which turns an
 * operation string or exact-match flag into a comparison. Image and signature helpers turn a
 * stored internal name into a URL through GetImageURL, which needs a tenant id containing "::".
 * The class has no fields, so its methods need no particular call order.
 */
using AssetAssoc = PribeVio.TESSALink.Model.Tags.TagAssociation;
using PribeVio.Ignite;
using IdNameValueObject = PribeVio.Ignite.IdNameValueObject;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using TagAssociation = PribeVio.TESSALink.Model.Tags.TagAssociation;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PribeVio.TESSALink.Domain.Reports.Safety {
    public static class SafetyReportUtils {
        #region "Methods"
        /// <summary>
        /// Every asset query starts with two conditions on schedules, IsNotNull and NotIn an empty
        /// array, before any optional filter. Each later filter is added only when its parameter is
        /// non-null or non-empty.
        /// </summary>
        public static SearchCriteria<Asset> BuildAssetSearchExpression(ISafetyReportInputParameters inputParameter) {
            var searchExpression = SearchCriteria<Asset>.CreateNew();

            searchExpression.AddItem("schedules", SearchCriteriaOperation.IsNotNull );
            searchExpression.AddItem("schedules", SearchCriteriaOperation.NotIn, new AssetSchedule[] { });

            if (!string.IsNullOrEmpty(inputParameter.AssetNumber)) {
                // The comparison comes from ParseOperation, so AssetNumberOperation "contains"
                // gives Contains even when AssetNumberExact is true.
                searchExpression.AddItem("number", ParseOperation(inputParameter.AssetNumberOperation, inputParameter.AssetNumberExact), inputParameter.AssetNumber);
            }

            if (!string.IsNullOrEmpty(inputParameter.AssetSerialNumber)) {
                searchExpression.AddItem("serialNumber", ParseOperation(inputParameter.AssetSerialNumberOperation, inputParameter.AssetSerialNumberExact), inputParameter.AssetSerialNumber);
            }

            if (inputParameter.Tags != null && inputParameter.Tags.Length > 0) {
                // Tags are matched by their TagId values, not by the tag objects.
                searchExpression.AddItem("tagIds", SearchCriteriaOperation.In, inputParameter.Tags.Select(n => n.TagId).ToArray());
            }

            if (inputParameter.Owner != null) {
                searchExpression.AddItem("ownerId", SearchCriteriaOperation.Equal, inputParameter.Owner.Id);
            }

            if (inputParameter.Location != null && !string.IsNullOrEmpty(inputParameter.Location.Id)) {
                searchExpression.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameter.Location.Id);
            }

            // A single Location and a Locations list can both be supplied; each then adds its own
            // locationId criterion, and how they combine is left to SearchCriteria.
            if (inputParameter.Locations != null && inputParameter.Locations.Any()) {
                searchExpression.AddItem("locationId", SearchCriteriaOperation.In, inputParameter.Locations.Select(n => n.Id).ToArray());
            }

            if (!string.IsNullOrEmpty(inputParameter.Description)) {
                searchExpression.AddItem("description", SearchCriteriaOperation.Contains, inputParameter.Description);
            }

            return searchExpression;
        }
        /// <summary>
        /// Form criteria repeat the asset filters through "asset." paths and add form-only filters
        /// such as template, type, order, performer, status and completion date.
        /// </summary>
        public static SearchCriteria<Form> BuildSearchExpression(ISafetyReportInputParameters inputParameter) {
            var searchExpression = SearchCriteria<Form>.CreateNew();

            if (!string.IsNullOrEmpty(inputParameter.AssetNumber)) {
                searchExpression.AddItem("asset.number", ParseOperation(inputParameter.AssetNumberOperation, inputParameter.AssetNumberExact), inputParameter.AssetNumber);
            }

            if (!string.IsNullOrEmpty(inputParameter.AssetSerialNumber)) {
                searchExpression.AddItem("asset.serialNumber", ParseOperation(inputParameter.AssetSerialNumberOperation, inputParameter.AssetSerialNumberExact), inputParameter.AssetSerialNumber);
            }

            if (inputParameter.Tags != null && inputParameter.Tags.Length > 0) {
                searchExpression.AddItem("asset.tags", SearchCriteriaOperation.In, inputParameter.Tags.Select(n => n.TagId).ToArray());
            }

            if (inputParameter.Owner != null) {
                searchExpression.AddItem("asset.owner.id", SearchCriteriaOperation.Equal, inputParameter.Owner.Id);
            }

            if (inputParameter.Location != null && !string.IsNullOrEmpty(inputParameter.Location.Id)) {
                searchExpression.AddItem("asset.location.id", SearchCriteriaOperation.Equal, inputParameter.Location.Id);
            }

            if (inputParameter.Locations != null && inputParameter.Locations.Any()) {
                searchExpression.AddItem("asset.location.id", SearchCriteriaOperation.In, inputParameter.Locations.Select(n => n.Id).ToArray());
            }

            if (!string.IsNullOrEmpty(inputParameter.CustPO)) {
                searchExpression.AddItem("custPO", ParseOperation(inputParameter.CustPOOperation, inputParameter.CustPOExact), inputParameter.CustPO);
            }

            if (!string.IsNullOrEmpty(inputParameter.Description)) {
                searchExpression.AddItem("asset.description", SearchCriteriaOperation.Contains, inputParameter.Description);
            }

            if (inputParameter.FormTemplate != null) {
                // The single FormTemplate is used only when FormTemplateIds is null or empty; with
                // both supplied, only the In criterion on FormTemplateIds is added.
                if (inputParameter.FormTemplateIds == null || !inputParameter.FormTemplateIds.Any()) {
                    searchExpression.AddItem("formTemplateId", SearchCriteriaOperation.Equal, inputParameter.FormTemplate.Id);
                }
            }

            if (inputParameter.FormTemplateIds != null && inputParameter.FormTemplateIds.Any()) {
                searchExpression.AddItem("formTemplateId", SearchCriteriaOperation.In, inputParameter.FormTemplateIds);
            }

            if (inputParameter.FormType != null) {
                // The form type is matched with Contains, not Equal.
                searchExpression.AddItem("formTypeId", SearchCriteriaOperation.Contains, inputParameter.FormType.Id);
            }

            if (!string.IsNullOrEmpty(inputParameter.Order)) {
                searchExpression.AddItem("order", ParseOperation(inputParameter.OrderOperation, inputParameter.OrderExact), inputParameter.Order);
            }

            // Order and Orders are independent, so both can add an "order" criterion in the same
            // query.
            if (inputParameter.Orders != null && inputParameter.Orders.Any()) {
                searchExpression.AddItem("order", SearchCriteriaOperation.In, inputParameter.Orders);
            }

            if (!string.IsNullOrEmpty(inputParameter.PerformedBy)) {
                searchExpression.AddItem("performedBy", SearchCriteriaOperation.Contains, inputParameter.PerformedBy);
            }

            if (inputParameter.Status.HasValue) {
                searchExpression.AddItem("status", SearchCriteriaOperation.Equal, inputParameter.Status.Value);
            }

            if (inputParameter.CompletedDateStart.HasValue || inputParameter.CompletedDateEnd.HasValue) {
                // Between is added when either end is present; the missing end is passed as null.
                searchExpression.AddItem("completedDate", SearchCriteriaOperation.Between, inputParameter.CompletedDateStart, inputParameter.CompletedDateEnd);
            }

            return searchExpression;
        }

        public static Attachment GetAttachmentByFormFieldName(FormSection section, string formField) {
            // Takes the first field whose name contains formField, ignoring case, so "Photo" also
            // matches "Photo 2"; returns null when no field matches.
            return section.FormFields.FirstOrDefault(x => x.Name.Contains(formField, StringComparison.InvariantCultureIgnoreCase))?.Attachment;
        }

        public static string GetAttachmentFromFormField(FormField field, string tenantId, string baseUrl, string sasToken) {
            // Only non-null attachments with an InternalName and a ContentType containing "image"
            // become URLs; with no attachments the result is an empty array.
            var images = field.Attachments != null && field.Attachments.Any()
                         ? field.Attachments
                                .Where(x => x != null && !(x.InternalName is null) && !string.IsNullOrEmpty(x.ContentType) && x.ContentType.Contains("image"))
                                .Select(x => GetImageURL(baseUrl, tenantId, x.InternalName, sasToken)).ToArray()
                         : new string[] { };
            // Gives the first image URL, or null when no attachment qualified.
            return images?.FirstOrDefault();
        }

        public static string GetAttributeByName(IAttribute[] attributes, AssetAttribute[] assetAttributes, string attributeName, Boolean concatenateUnitOfMeasure = false) {
            // Names are compared after lowercasing and trimming both sides, so " Size " matches
            // "size".
            IAttribute name = attributes.FirstOrDefault(n => n.Name.ToLower().Trim() == attributeName.ToLower().Trim());
            if (name != null) {
                // The matched IAttribute is cast to Attribute to read its Id; an IAttribute of
                // another type throws InvalidCastException here.
                var assetAttribute = assetAttributes.FirstOrDefault(n => n.Id == ((PribeVio.TESSALink.Model.Attributes.Attribute)name).Id);
                if (assetAttribute != null && assetAttribute.Value != null) {
                    // With concatenateUnitOfMeasure true and a unit set, a value of 12 becomes "12
                    // " followed by the unit; otherwise the bare value is returned.
                    return assetAttribute.Value + (!concatenateUnitOfMeasure || !assetAttribute.UnitOfMeasurement.HasValue ? "" : $" {assetAttribute.UnitOfMeasurement}");
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the preference's GeneralDateFormat when it is non-empty, otherwise the
        /// dateFormat argument, which defaults to "MM/dd/yyyy".
        /// </summary>
        public static string GetDateFormatPreference(DateFormatPreference parameter, string dateFormat = "MM/dd/yyyy") {
            if (parameter != null) {
                if (!string.IsNullOrEmpty(parameter.GeneralDateFormat)) {
                    dateFormat = parameter.GeneralDateFormat;
                }
            }

            return dateFormat;
        }

        public static string GetDateTimeFormatPreference(DateFormatPreference parameter, string dateFormat = "MM/dd/yyyy") {
            if (parameter != null) {
                if (!string.IsNullOrEmpty(parameter.GeneralDateFormat)) {
                    dateFormat = parameter.GeneralDateFormat;
                }
            }

            // Appends two spaces and a 24-hour time, giving "MM/dd/yyyy  HH:mm:ss" by default.
            return $"{dateFormat}  HH:mm:ss";
        }

        public static string GetDateWithTimeZoneOffset(DateTime date, int timeZoneOffset, string dateFormat) {
            // The offset is in minutes and subtracted, so an offset of 300 turns 10:00 into 05:00.
            return date.AddMinutes((-1) * timeZoneOffset).ToString(dateFormat);
        }

        public static string GetFirstFormFieldSignatureByNameExactMatch(IForm form, string formFieldName, string tenantId, string baseUrl, string sasToken) {
            // Searches all sections for a case-sensitive exact name match; sections without fields
            // are skipped.
            var signature = form.FormSections?.Where(x => x.FormFields != null)
               .SelectMany(x => x.FormFields).FirstOrDefault(x => x.Name == formFieldName);
            if (signature != null && signature.Signature != null && !string.IsNullOrEmpty(signature.Signature.InternalName)) {
                return GetImageURL(baseUrl, tenantId, signature.Signature.InternalName, sasToken);
            }
            // Returned when the form has no sections, no field matches, or the signature has no
            // InternalName.
            return null;
        }

        public static string GetFirstFormFieldValueByNameExactMatch(IForm form, string formField, string valueIfIsNullOrEmpty = null) {
            // Uses the first exact, case-sensitive name match across all sections and converts its
            // value with ToString.
            var value = form.FormSections
               ?.Where(x => x.FormFields != null)
               .SelectMany(x => x.FormFields)
               ?.FirstOrDefault(x => x.Name.Equals(formField))?.Value?.ToString();
            // A missing field or null value gives valueIfIsNullOrEmpty, and an empty string when
            // that is null too.
            return value ?? (valueIfIsNullOrEmpty ?? string.Empty);
        }

        public static string GetFormatedDateByFormFieldName(FormSection section, string formField, string format, int timeZoneOffset = 0) {
            var fieldDate = string.Empty;

            // The existence check and the value read both use the first field whose name matches
            // formField exactly.
            if(section.FormFields.FirstOrDefault(x => x.Name.Equals(formField))?.Value is not null) {
                // Convert.ToDateTime parses string values using the current culture and throws
                // FormatException for text it cannot read.
                var initialDate = Convert.ToDateTime(section.FormFields.FirstOrDefault(x => x.Name.Equals(formField)).Value);
                // The offset is subtracted in minutes, as in GetDateWithTimeZoneOffset.
                initialDate = initialDate.AddMinutes((-1) * timeZoneOffset);
                fieldDate = initialDate.ToString(format);
            }

            // Stays empty when no matching field has a value.
            return fieldDate;
        }

        public static string GetImageURL(string fileRepositoryBaseUrl, string tenantId, string internalName, string sasToken)
        {
            // tenantId must contain "::", or indexing [1] throws; the text after the first "::"
            // becomes the folder, e.g. "abc::7" gives "7".
            string tenant = tenantId.Split(new string[] { "::" }, StringSplitOptions.None)[1];
            // Short tenant parts are zero-padded to three characters, so "7" becomes "007".
            if (tenant.Length < 3) tenant = tenant.PadLeft(3, '0');

            // Parts are joined as given: base URL, tenant, "/", upper-cased internal name, the SAS
            // token, then "&.jpeg".
            return fileRepositoryBaseUrl + tenant + "/" + internalName.ToUpperInvariant() + sasToken + "&.jpeg";
        }

        public static Attachment GetSignatureByFormFieldName(FormSection section, string formField) {
            // Same case-insensitive contains match as GetAttachmentByFormFieldName but returns the
            // field's Signature; a null section gives null.
            return section?.FormFields.FirstOrDefault(x => x.Name.Contains(formField, StringComparison.InvariantCultureIgnoreCase))
                   ?.Signature;
        }

        public static string GetValueByFormFieldName(FormSection section, string formField, string valueIfIsNullOrEmpty = null) {
            // Unlike the exact-match lookup, this skips unnamed fields and uses a case-sensitive
            // Contains on the trimmed name, so "Date" matches "Inspection Date".
            var value = section?.FormFields.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.Trim().Contains(formField))?.Value?.ToString();
            return value ?? (valueIfIsNullOrEmpty ?? string.Empty);
        }

        public static string RemoveEscape(string parameter) {
            if (string.IsNullOrEmpty(parameter)) {
                return parameter;
            } else {
                // Removes tab, vertical tab, carriage return and line feed; spaces and other
                // whitespace are kept.
                return Regex.Replace(parameter, @"\t|\v|\r|\n", "");
            }
        }

        /// <summary>
        /// A non-empty operation string decides the result after trimming and lowercasing, and
        /// unknown strings give StartsWith; the exact-match flag counts only when operation is null
        /// or empty.
        /// </summary>
        private static SearchCriteriaOperation ParseOperation(string operation, bool? isExactMatch) {
            
            if(!string.IsNullOrEmpty(operation)) {
                // " Contains " with isExactMatch true still yields Contains, because the string is
                // checked first.
                switch (operation?.Trim().ToLower()) {
                    case "startswith":
                        return SearchCriteriaOperation.StartsWith;
                    case "contains":
                        return SearchCriteriaOperation.Contains;
                    case "=":
                        return SearchCriteriaOperation.Equal;
                    default:
                        return SearchCriteriaOperation.StartsWith;
                }
            }

            // Reached only without an operation string: true gives Equal, while false or null fall
            // through to StartsWith.
            if(isExactMatch != null && (bool)isExactMatch) {
                return SearchCriteriaOperation.Equal;
            }

            return SearchCriteriaOperation.StartsWith;
        }
        #endregion Methods
    }
}
