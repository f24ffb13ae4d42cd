/*
 * Turns one set of export input parameters into search criteria for assets, asset templates,
 * attributes, customers (tenant records), forms, form templates and locations. Each builder starts
 * from empty criteria and appends an item for every parameter that is set, skipping null values,
 * empty strings and empty arrays. With nothing set, the criteria come back with no items. Text
 * fields that let the caller choose how to match get their operation from ParseOperation. Date
 * ranges become a lower bound, an upper bound or a Between item, depending on which ends are
 * given. The builders share no state and can be called in any order.
 */
namespace PribeVio.TESSALink.Domain.Export
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.AssetTemplates;
    using PribeVio.TESSALink.Model.Exports;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Model.FormTemplates;
    using PribeVio.TESSALink.Model.Locations;
    using System;
    using System.Linq;
    using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;
    using Tenant = PribeVio.TESSALink.Model.Tenants.Tenant;

    /// <summary>
    /// Utilities supporting exports
    /// </summary>
    public static class ExportUtils
    {
        /// <summary>
        /// Builds an asset search expression using export input parameters
        /// </summary>
        /// <param name="inputParameters">Input parameters</param>
        /// <returns>Search expression</returns>
        public static SearchCriteria<Asset> BuildAssetSearchExpression(IExportInputParameters inputParameters)
        {
            // Starts with no items. Each parameter below that is set adds its own item, so when
            // every parameter is unset the returned criteria are empty.
            var searchExpression = SearchCriteria<Asset>.CreateNew();

            // A location can come in three ways: a bare id, a location object or a list. Each one
            // that is set adds its own locationId item and none replaces another, so setting more
            // than one adds several locationId items.
            if (!string.IsNullOrEmpty(inputParameters.LocationId))
            {
                searchExpression.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameters.LocationId);
            }

            if (inputParameters.Location != null && !string.IsNullOrEmpty(inputParameters.Location.Id))
            {
                searchExpression.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameters.Location.Id);
            }

            if (inputParameters.Locations != null && inputParameters.Locations.Any())
            {
                // The list is reduced to its ids and matched with In against locationId.
                searchExpression.AddItem("locationId", SearchCriteriaOperation.In, inputParameters.Locations.Select(n => n.Id).ToArray());
            }

            if (!string.IsNullOrEmpty(inputParameters.AssetNumber))
            {
                // The match for number comes from ParseOperation. An explicit operation string
                // wins, then an exact flag of true gives Equal, and otherwise it is StartsWith.
                searchExpression.AddItem("number", ParseOperation(inputParameters.AssetNumberOperation, inputParameters.AssetNumberExact), inputParameters.AssetNumber);
            }

            if (!string.IsNullOrEmpty(inputParameters.OwnerId))
            {
                // As with location, the owner id and the owner object each add their own ownerId
                // item when set.
                searchExpression.AddItem("ownerId", SearchCriteriaOperation.Equal, inputParameters.OwnerId);
            }

            if (inputParameters.Owner != null && !string.IsNullOrEmpty(inputParameters.Owner.Id))
            {
                searchExpression.AddItem("ownerId", SearchCriteriaOperation.Equal, inputParameters.Owner.Id);
            }

            if (!string.IsNullOrEmpty(inputParameters.Barcode))
            {
                // For assets the barcode is matched with Contains, while the form builder matches
                // the asset barcode with StartsWith.
                searchExpression.AddItem("barcode", SearchCriteriaOperation.Contains, inputParameters.Barcode);
            }

            if (inputParameters.ChipIds != null && inputParameters.ChipIds.Length != 0)
            {
                // The Length check keeps an empty ChipIds array from adding an In item that has no
                // values.
                searchExpression.AddItem("chipId", SearchCriteriaOperation.In, inputParameters.ChipIds);
            }

            // Date fields
            if (inputParameters.CreatedDateStart is DateTime && inputParameters.CreatedDateEnd is null)
            {
                // The date fields createdDate, dateOfManufacture, expiryDate and inServiceDate all
                // use the same pattern. Its three conditions exclude each other, so at most one
                // item is added per field. A start alone becomes GreaterThanOrEqual against
                // midnight of that day, which drops the time of day from the start.
                searchExpression.AddItem("createdDate", SearchCriteriaOperation.GreaterThanOrEqual, inputParameters.CreatedDateStart.Value.Date);
            }

            if (inputParameters.CreatedDateStart is null && inputParameters.CreatedDateEnd is DateTime)
            {
                // An end alone is compared with LessThanOrEqual against midnight of the end day.
                // Unlike the Between case, it is not widened to the end of that day.
                searchExpression.AddItem("createdDate", SearchCriteriaOperation.LessThanOrEqual, inputParameters.CreatedDateEnd.Value.Date);
            }

            if (inputParameters.CreatedDateStart is DateTime && inputParameters.CreatedDateEnd is DateTime)
            {
                // With both ends given, the start is cut to midnight and the end is pushed to the
                // last millisecond of its day. For example, an end of day D at 14:30 becomes D
                // 00:00, then D+1 00:00, then D 23:59:59.999, so every time on the end day is
                // inside the range.
                searchExpression.AddItem("createdDate", SearchCriteriaOperation.Between, inputParameters.CreatedDateStart.Value.Date, inputParameters.CreatedDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (!string.IsNullOrEmpty(inputParameters.Status))
            {
                // A status can name either a built-in status or a custom one. Enum.IsDefined with
                // a string checks it, case-sensitively, against the member names of
                // AssetStatusType. A matching name is searched on currentStatus, and any other
                // value is searched on customStatusId.
                string field = "currentStatus";

                if (!Enum.IsDefined(typeof(AssetStatusType), inputParameters.Status))
                {
                    field = "customStatusId";
                }

                searchExpression.AddItem(field, SearchCriteriaOperation.Equal, inputParameters.Status);
            }

            if (inputParameters.DateOfManufactureStart is DateTime && inputParameters.DateOfManufactureEnd is null)
            {
                // This follows the same start-only rule as createdDate: dateOfManufacture must be
                // on or after midnight of the start day.
                searchExpression.AddItem("dateOfManufacture", SearchCriteriaOperation.GreaterThanOrEqual, inputParameters.DateOfManufactureStart.Value.Date);
            }

            if (inputParameters.DateOfManufactureStart is null && inputParameters.DateOfManufactureEnd is DateTime)
            {
                searchExpression.AddItem("dateOfManufacture", SearchCriteriaOperation.LessThanOrEqual, inputParameters.DateOfManufactureEnd.Value.Date);
            }

            if (inputParameters.DateOfManufactureStart is DateTime && inputParameters.DateOfManufactureEnd is DateTime)
            {
                // This uses the same end-of-day widening as createdDate, here for
                // dateOfManufacture.
                searchExpression.AddItem("dateOfManufacture", SearchCriteriaOperation.Between, inputParameters.DateOfManufactureStart.Value.Date, inputParameters.DateOfManufactureEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (!string.IsNullOrEmpty(inputParameters.Description))
            {
                // For assets the description is a substring match, while the form builder uses
                // StartsWith on the asset description.
                searchExpression.AddItem("description", SearchCriteriaOperation.Contains, inputParameters.Description);
            }

            if (inputParameters.ExpiryDateStart is DateTime && inputParameters.ExpiryDateEnd is null)
            {
                // The expiry and in-service ranges below follow the same three-way rule as
                // createdDate, including the end-of-day widening in the Between case.
                searchExpression.AddItem("expiryDate", SearchCriteriaOperation.GreaterThanOrEqual, inputParameters.ExpiryDateStart.Value.Date);
            }

            if (inputParameters.ExpiryDateStart is null && inputParameters.ExpiryDateEnd is DateTime)
            {
                searchExpression.AddItem("expiryDate", SearchCriteriaOperation.LessThanOrEqual, inputParameters.ExpiryDateEnd.Value.Date);
            }

            if (inputParameters.ExpiryDateStart is DateTime && inputParameters.ExpiryDateEnd is DateTime)
            {
                searchExpression.AddItem("expiryDate", SearchCriteriaOperation.Between, inputParameters.ExpiryDateStart.Value.Date, inputParameters.ExpiryDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (inputParameters.InServiceDateStart is DateTime && inputParameters.InServiceDateEnd is null)
            {
                searchExpression.AddItem("inServiceDate", SearchCriteriaOperation.GreaterThanOrEqual, inputParameters.InServiceDateStart.Value.Date);
            }

            if (inputParameters.InServiceDateStart is null && inputParameters.InServiceDateEnd is DateTime)
            {
                searchExpression.AddItem("inServiceDate", SearchCriteriaOperation.LessThanOrEqual, inputParameters.InServiceDateEnd.Value.Date);
            }

            if (inputParameters.InServiceDateStart is DateTime && inputParameters.InServiceDateEnd is DateTime)
            {
                searchExpression.AddItem("inServiceDate", SearchCriteriaOperation.Between, inputParameters.InServiceDateStart.Value.Date, inputParameters.InServiceDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (!string.IsNullOrEmpty(inputParameters.ManufacturerId))
            {
                // The manufacturer must match the given id exactly.
                searchExpression.AddItem("manufacturerId", SearchCriteriaOperation.Equal, inputParameters.ManufacturerId);
            }

            // Template fields
            if (!string.IsNullOrEmpty(inputParameters.AssetNumber))
            {
                searchExpression.AddItem("number", ParseOperation(inputParameters.AssetNumberOperation, inputParameters.AssetNumberExact), inputParameters.AssetNumber);
            }

            if (!string.IsNullOrEmpty(inputParameters.SerialNumber))
            {
                // Serial, part and model numbers each pass their own operation string and exact
                // flag to ParseOperation, so each field can be matched differently.
                searchExpression.AddItem("serialNumber", ParseOperation(inputParameters.SerialNumberOperation, inputParameters.SerialNumberExact), inputParameters.SerialNumber);
            }

            if (!string.IsNullOrEmpty(inputParameters.PartNumber))
            {
                searchExpression.AddItem("partNumber", ParseOperation(inputParameters.PartNumberOperation, inputParameters.PartNumberExact), inputParameters.PartNumber);
            }

            if (!string.IsNullOrEmpty(inputParameters.ModelNumber))
            {
                searchExpression.AddItem("modelNumber", ParseOperation(inputParameters.ModelNumberOperation, inputParameters.ModelNumberExact), inputParameters.ModelNumber);
            }

            // Tags
            if (inputParameters.TagIds != null && inputParameters.TagIds.Length != 0)
            {
                // The tag ids are matched with In against tagIds. An empty array is skipped.
                searchExpression.AddItem("tagIds", SearchCriteriaOperation.In, inputParameters.TagIds);
            }

            // If specific records are selected
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Length != 0)
            {
                // The selected record ids are added as one more item next to the filters above,
                // not in place of them.
                searchExpression.AddItem("id", SearchCriteriaOperation.In, inputParameters.EntityIds);
            }

            return searchExpression;
        }

        /// <summary>
        /// Builds an asset template search expression using export input parameters
        /// </summary>
        /// <param name="inputParameters">Input parameters</param>
        /// <returns>Search expression</returns>
        public static SearchCriteria<AssetTemplate> BuildAssetTemplateSearchExpression(IExportInputParameters inputParameters)
        {
            // Asset templates have no location, owner, date or status filters. Only template-level
            // fields, flags and selected ids apply.
            var searchExpression = SearchCriteria<AssetTemplate>.CreateNew();

            if (!string.IsNullOrEmpty(inputParameters.ModelNumber))
            {
                // Model and part numbers get their match from ParseOperation, in the same way as
                // the asset builder.
                searchExpression.AddItem("modelNumber", ParseOperation(inputParameters.ModelNumberOperation, inputParameters.ModelNumberExact), inputParameters.ModelNumber);
            }

            if (!string.IsNullOrEmpty(inputParameters.PartNumber))
            {
                searchExpression.AddItem("partNumber", ParseOperation(inputParameters.PartNumberOperation, inputParameters.PartNumberExact), inputParameters.PartNumber);
            }

            if (!string.IsNullOrEmpty(inputParameters.ManufacturerId))
            {
                searchExpression.AddItem("manufacturerId", SearchCriteriaOperation.Equal, inputParameters.ManufacturerId);
            }

            if (inputParameters.TagIds != null && inputParameters.TagIds.Length != 0)
            {
                searchExpression.AddItem("tagIds", SearchCriteriaOperation.In, inputParameters.TagIds);
            }

            if (!string.IsNullOrEmpty(inputParameters.Description))
            {
                searchExpression.AddItem("description", SearchCriteriaOperation.Contains, inputParameters.Description);
            }

            if (inputParameters.HasDiagram.HasValue)
            {
                // HasDiagram has three states: null adds nothing, true adds IsNotEmpty and false
                // adds IsEmpty. Each of these is applied to both diagram and diagram.internalName,
                // so two items are added.
                searchExpression.AddItem("diagram", 
                    inputParameters.HasDiagram.Value ? SearchCriteriaOperation.IsNotEmpty : SearchCriteriaOperation.IsEmpty);
                searchExpression.AddItem("diagram.internalName", 
                    inputParameters.HasDiagram.Value ? SearchCriteriaOperation.IsNotEmpty : SearchCriteriaOperation.IsEmpty);
            }

            if (inputParameters.HasImage.HasValue)
            {
                // The same three-state rule as HasDiagram applies here, to image and
                // image.internalName.
                searchExpression.AddItem("image",
                    inputParameters.HasImage.Value ? SearchCriteriaOperation.IsNotEmpty : SearchCriteriaOperation.IsEmpty);
                searchExpression.AddItem("image.internalName",
                    inputParameters.HasImage.Value ? SearchCriteriaOperation.IsNotEmpty : SearchCriteriaOperation.IsEmpty);
            }

            if (inputParameters.IsGlobal.HasValue)
            {
                // Global here means the template has no owning tenant. True looks for an empty
                // tenantId and false looks for a set one. The form template builder instead reads
                // IsGlobal as its own isGlobal field.
                searchExpression.AddItem("tenantId",
                    inputParameters.IsGlobal.Value ? SearchCriteriaOperation.IsEmpty : SearchCriteriaOperation.IsNotEmpty);
            }

            if (inputParameters.IsMasterTemplate.HasValue)
            {
                // The bool is matched with Equal, and null adds nothing.
                searchExpression.AddItem("isMasterTemplate", SearchCriteriaOperation.Equal, inputParameters.IsMasterTemplate.Value);
            }

            // If specific records are selected
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Length != 0)
            {
                // The selected template ids are added as an In on id, next to the filters above.
                searchExpression.AddItem("id", SearchCriteriaOperation.In, inputParameters.EntityIds);
            }

            return searchExpression;
        }

        /// <summary>
        /// Builds an attribute search expression using export input parameters
        /// </summary>
        /// <param name="inputParameters">Input parameters</param>
        /// <returns>Search expression</returns>
        public static SearchCriteria<Attribute> BuildAttributeSearchExpression(IExportInputParameters inputParameters)
        {
            // Attributes are filtered only on name, data type and selected ids.
            var searchExpression = SearchCriteria<Attribute>.CreateNew();

            // Name
            if (!string.IsNullOrEmpty(inputParameters.Name))
            {
                // The name is matched as a substring.
                searchExpression.AddItem("name", SearchCriteriaOperation.Contains, inputParameters.Name);
            }

            // Data type
            if (!string.IsNullOrEmpty(inputParameters.DataType))
            {
                // The data type string is passed as given and must match exactly.
                searchExpression.AddItem("dataType", SearchCriteriaOperation.Equal, inputParameters.DataType);
            }

            // If specific records are selected
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Length != 0)
            {
                searchExpression.AddItem("id", SearchCriteriaOperation.In, inputParameters.EntityIds);
            }

            return searchExpression;
        }

        /// <summary>
        /// Builds a customer search expression using export input parameters
        /// </summary>
        /// <param name="inputParameters">Input parameters</param>
        /// <returns>Search expression</returns>
        public static SearchCriteria<Tenant> BuildCustomerSearchExpression(IExportInputParameters inputParameters)
        {
            // Customers are searched as Tenant records, filtered only on name and selected ids.
            var searchExpression = SearchCriteria<Tenant>.CreateNew();

            if (!string.IsNullOrEmpty(inputParameters.Name))
            {
                searchExpression.AddItem("name", SearchCriteriaOperation.Contains, inputParameters.Name);
            }

            // If specific records are selected
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Length != 0)
            {
                searchExpression.AddItem("id", SearchCriteriaOperation.In, inputParameters.EntityIds);
            }

            return searchExpression;
        }

        /// <summary>
        /// Builds a form search expression using export input parameters
        /// </summary>
        /// <param name="inputParameters">Input parameters</param>
        /// <returns>Search expression</returns>
        public static SearchCriteria<Form> BuildFormSearchExpression(IExportInputParameters inputParameters)
        {
            // Form criteria reach into the asset each form refers to, using dotted paths such as
            // asset.number and asset.owner.id. They sit next to fields of the form itself, such as
            // custPO and completedDate.
            var searchExpression = SearchCriteria<Form>.CreateNew();

            // Asset fields
            if (!string.IsNullOrEmpty(inputParameters.AssetNumber))
            {
                // The asset number and serial number get their match from ParseOperation, as in
                // the asset builder, but are aimed at the nested asset.
                searchExpression.AddItem("asset.number", ParseOperation(inputParameters.AssetNumberOperation, inputParameters.AssetNumberExact), inputParameters.AssetNumber);
            }

            if (!string.IsNullOrEmpty(inputParameters.SerialNumber))
            {
                searchExpression.AddItem("asset.serialNumber", ParseOperation(inputParameters.SerialNumberOperation, inputParameters.SerialNumberExact), inputParameters.SerialNumber);
            }

            if (inputParameters.TagIds != null && inputParameters.TagIds.Length != 0)
            {
                // The tag ids are matched against asset.tags here, not against tagIds as in the
                // asset builder.
                searchExpression.AddItem("asset.tags", SearchCriteriaOperation.In, inputParameters.TagIds);
            }

            if (!string.IsNullOrEmpty(inputParameters.OwnerId))
            {
                searchExpression.AddItem("asset.owner.id", SearchCriteriaOperation.Equal, inputParameters.OwnerId);
            }

            if (inputParameters.Owner != null && !string.IsNullOrEmpty(inputParameters.Owner.Id))
            {
                // As in the asset builder, the owner id and the owner object each add an item when
                // set. Both target asset.owner.id.
                searchExpression.AddItem("asset.owner.id", SearchCriteriaOperation.Equal, inputParameters.Owner.Id);
            }

            if (!string.IsNullOrEmpty(inputParameters.LocationId))
            {
                searchExpression.AddItem("asset.location.id", SearchCriteriaOperation.Equal, inputParameters.LocationId);
            }

            if (inputParameters.Location != null && !string.IsNullOrEmpty(inputParameters.Location.Id))
            {
                searchExpression.AddItem("asset.location.id", SearchCriteriaOperation.Equal, inputParameters.Location.Id);
            }

            if (inputParameters.Locations != null && inputParameters.Locations.Any())
            {
                // The location list becomes an In over asset.location.id.
                searchExpression.AddItem("asset.location.id", SearchCriteriaOperation.In, inputParameters.Locations.Select(n => n.Id).ToArray());
            }

            if (!string.IsNullOrEmpty(inputParameters.Barcode))
            {
                // The barcode uses StartsWith here, whereas the asset builder matches it with
                // Contains.
                searchExpression.AddItem("asset.barcode", SearchCriteriaOperation.StartsWith, inputParameters.Barcode);
            }

            //Form fields
            if (!string.IsNullOrEmpty(inputParameters.CustPO))
            {
                // The customer PO and the order each pass their own operation string and exact
                // flag to ParseOperation.
                searchExpression.AddItem("custPO", ParseOperation(inputParameters.CustPOOperation, inputParameters.CustPOExact), inputParameters.CustPO);
            }

            if (!string.IsNullOrEmpty(inputParameters.Description))
            {
                // The description filters the description of the form's asset, not a field of the
                // form, and uses StartsWith.
                searchExpression.AddItem("asset.description", SearchCriteriaOperation.StartsWith, inputParameters.Description );
            }

            if (!string.IsNullOrEmpty(inputParameters.FormTemplateId))
            {
                // The form template id is matched with Equal.
                searchExpression.AddItem("formTemplateId", SearchCriteriaOperation.Equal, inputParameters.FormTemplateId);
            }

            if (!string.IsNullOrEmpty(inputParameters.FormTypeId))
            {
                // The form type id is matched with Contains rather than Equal.
                searchExpression.AddItem("formTypeId", SearchCriteriaOperation.Contains, inputParameters.FormTypeId);
            }

            if (!string.IsNullOrEmpty(inputParameters.Order))
            {
                searchExpression.AddItem("order", ParseOperation(inputParameters.OrderOperation, inputParameters.OrderExact), inputParameters.Order);
            }

            if (!string.IsNullOrEmpty(inputParameters.PerformedBy))
            {
                // PerformedBy is matched with StartsWith, so a leading part of the value is
                // enough.
                searchExpression.AddItem("performedBy", SearchCriteriaOperation.StartsWith, inputParameters.PerformedBy);
            }

            if (!string.IsNullOrEmpty(inputParameters.Result))
            {
                // The Result parameter is searched on the form's status field with Equal.
                searchExpression.AddItem("status", SearchCriteriaOperation.Equal, inputParameters.Result);
            }

            if (inputParameters.CompletedDateStart is DateTime && inputParameters.CompletedDateEnd is DateTime)
            {
                // Completed dates are passed as given, without cutting to midnight or widening to
                // the end of day, so the time parts of both ends are kept. The three conditions
                // still exclude each other, so at most one completedDate item is added.
                searchExpression.AddItem("completedDate", SearchCriteriaOperation.Between, inputParameters.CompletedDateStart, inputParameters.CompletedDateEnd);
            }

            if (inputParameters.CompletedDateStart is DateTime && inputParameters.CompletedDateEnd is null)
            {
                searchExpression.AddItem("completedDate", SearchCriteriaOperation.GreaterThanOrEqual, inputParameters.CompletedDateStart);
            }

            if (inputParameters.CompletedDateStart is null && inputParameters.CompletedDateEnd is DateTime)
            {
                searchExpression.AddItem("completedDate", SearchCriteriaOperation.LessThanOrEqual, inputParameters.CompletedDateEnd);
            }

            return searchExpression;
        }

        /// <summary>
        /// Builds a form template search expression using export input parameters
        /// </summary>
        /// <param name="inputParameters">Input parameters</param>
        /// <returns>Search expression</returns>
        public static SearchCriteria<FormTemplate> BuildFormTemplateSearchExpression(IExportInputParameters inputParameters)
        {
            // Form templates are filtered on name, form type, the pass/fail and global flags, tags
            // and selected ids.
            var searchExpression = SearchCriteria<FormTemplate>.CreateNew();

            // Name
            if (!string.IsNullOrEmpty(inputParameters.Name))
            {
                searchExpression.AddItem("name", SearchCriteriaOperation.Contains, inputParameters.Name);
            }

            if (!string.IsNullOrEmpty(inputParameters.FormTypeId))
            {
                // The form type id is matched with Contains, as in the form builder.
                searchExpression.AddItem("formTypeId", SearchCriteriaOperation.Contains, inputParameters.FormTypeId);
            }

            if (inputParameters.IsPassFail != null)
            {
                // IsPassFail and IsGlobal have three states. Null adds nothing, and otherwise the
                // bool value is matched with Equal.
                searchExpression.AddItem("isPassFail", SearchCriteriaOperation.Equal, inputParameters.IsPassFail.Value);
            }

            if (inputParameters.IsGlobal != null)
            {
                // Unlike the asset template builder, global here is its own isGlobal field rather
                // than an empty tenantId.
                searchExpression.AddItem("isGlobal", SearchCriteriaOperation.Equal, inputParameters.IsGlobal.Value);
            }

            if (inputParameters.TagIds != null && inputParameters.TagIds.Length != 0)
            {
                searchExpression.AddItem("tagIds", SearchCriteriaOperation.In, inputParameters.TagIds);
            }

            // If specific records are selected
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Length != 0)
            {
                searchExpression.AddItem("id", SearchCriteriaOperation.In, inputParameters.EntityIds);
            }

            return searchExpression;
        }

        /// <summary>
        /// Builds a location search expression using export input parameters
        /// </summary>
        /// <param name="inputParameters">Input parameters</param>
        /// <returns>Search expression</returns>
        public static SearchCriteria<Location> BuildLocationSearchExpression(IExportInputParameters inputParameters)
        {
            // Locations are filtered on name, parent location and selected ids.
            var searchExpression = SearchCriteria<Location>.CreateNew();

            // Name
            if (!string.IsNullOrEmpty(inputParameters.Name))
            {
                // The name is matched as a substring.
                searchExpression.AddItem("name", SearchCriteriaOperation.Contains, inputParameters.Name);
            }

            // Parent
            if (!string.IsNullOrEmpty(inputParameters.ParentLocationId))
            {
                // The parent location id is matched with Contains rather than Equal.
                searchExpression.AddItem("parentLocationId", SearchCriteriaOperation.Contains, inputParameters.ParentLocationId);
            }

            // If specific records are selected
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Length != 0)
            {
                // The selected location ids are added as an In on id, next to the filters above.
                searchExpression.AddItem("id", SearchCriteriaOperation.In, inputParameters.EntityIds);
            }

            return searchExpression;
        }

        /// <summary>
        /// Parses starts with operator when exporting using the API.
        /// </summary>
        /// <param name="operation">Operation string</param>
        /// <param name="isExactMatch">Indicates whether the search should match exactly when using the API</param>
        /// <returns>Search criteria operation</returns>
        private static SearchCriteriaOperation ParseOperation(string operation, bool? isExactMatch)
        {
            // An operation string, when given, decides the result by itself, and the exact flag is
            // then ignored.
            if (!string.IsNullOrEmpty(operation))
            {
                // The string is trimmed and lowercased first, so " StartsWith " and "CONTAINS"
                // both reach their cases.
                switch (operation?.Trim().ToLower())
                {
                    case "startswith":
                        return SearchCriteriaOperation.StartsWith;
                    case "contains":
                        return SearchCriteriaOperation.Contains;
                    // Only the literal "=" selects Equal. A word such as "equals" falls through to
                    // the default.
                    case "=":
                        return SearchCriteriaOperation.Equal;
                    default:
                        // Any operation string that is not recognised falls back to StartsWith
                        // rather than failing.
                        return SearchCriteriaOperation.StartsWith;
                }
            }
            else if (isExactMatch.HasValue && isExactMatch.Value)
            {
                // With no operation string, an exact flag of true gives Equal.
                return SearchCriteriaOperation.Equal;
            }
            else
            {
                // This is the result when the exact flag is false or null and no operation is
                // given. For example, an AssetNumber of "A12" alone is matched with StartsWith,
                // which finds A12, A120 and A12-B.
                return SearchCriteriaOperation.StartsWith;
            }
        }
    }
}
