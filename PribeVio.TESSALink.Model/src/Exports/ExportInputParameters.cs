/*
 * Carries the filter criteria for an export as a flat, JSON-serializable set of optional values.
 * Text filters come in triples of a value, a nullable Exact flag and an Operation string. Date
 * filters come as Start and End pairs, and related entities come as an id paired with an
 * id-and-name value object. Each Set method fills one such pair from a domain object in a single
 * step and returns the same instance, so calls chain in any order, and a null argument leaves that
 * pair untouched.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Exports
{
    public class ExportInputParameters : IExportInputParameters
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        /// <summary>
        /// Nullable, so an unset flag serializes as null and can be told apart from an explicit
        /// false; the same holds for the other bool? criteria.
        /// </summary>
        [JsonProperty("assetNumberExact")]
        public bool? AssetNumberExact { get; set; }

        [JsonProperty("assetNumberOperation")]
        public string AssetNumberOperation { get; set; }

        [JsonProperty("barCode")]
        public string Barcode { get; set; }

        [JsonProperty("chipIds")]
        public string[] ChipIds { get; set; }

        /// <summary>
        /// Each date filter is a pair of nullable bounds; either end may be missing, and nothing
        /// here checks that the start precedes the end.
        /// </summary>
        [JsonProperty("completedDateEnd")]
        public DateTime? CompletedDateEnd { get; set; }

        [JsonProperty("completedDateStart")]
        public DateTime? CompletedDateStart { get; set; }

        [JsonProperty("createdDateEnd")]
        public DateTime? CreatedDateEnd { get; set; }

        [JsonProperty("createdDateStart")]
        public DateTime? CreatedDateStart { get; set; }

        [JsonProperty("custPO")]
        public string CustPO { get; set; }

        [JsonProperty("custPOExact")]
        public bool? CustPOExact { get; set; }

        [JsonProperty("custPOOperation")]
        public string CustPOOperation { get; set; }

        [JsonProperty("dataType")]
        public string DataType { get; set; }

        [JsonProperty("dateOfManufactureEnd")]
        public DateTime? DateOfManufactureEnd { get; set; }

        [JsonProperty("dateOfManufactureStart")]
        public DateTime? DateOfManufactureStart { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Not serialized, so ids set here are lost on a JSON round trip.
        /// </summary>
        [JsonIgnore]
        public string[] EntityIds { get; set; }

        [JsonProperty("entityType")]
        public string EntityType { get; set; }

        [JsonProperty("expiryDateEnd")]
        public DateTime? ExpiryDateEnd { get; set; }

        [JsonProperty("expiryDateStart")]
        public DateTime? ExpiryDateStart { get; set; }

        /// <summary>
        /// Holds the id and name together, while FormTemplateId repeats the id alone;
        /// SetFormTemplate keeps both in step, but setting either property directly does not update
        /// the other.
        /// </summary>
        [JsonProperty("formTemplate")]
        public IdNameValueObject FormTemplate { get; set; }

        [JsonProperty("formTemplateId")]
        public string FormTemplateId { get; set; }

        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }

        [JsonProperty("formTypeId")]
        public string FormTypeId { get; set; }

        [JsonProperty("hasDiagram")]
        public bool? HasDiagram { get; set; }

        [JsonProperty("hasImage")]
        public bool? HasImage { get; set; }

        [JsonProperty("includeAttachments")]
        public bool? IncludeAttachments { get; set; }

        [JsonProperty("includeOptOut")]
        public bool? IncludeOptOut { get; set; }

        [JsonProperty("inServiceDateEnd")]
        public DateTime? InServiceDateEnd { get; set; }

        [JsonProperty("inServiceDateStart")]
        public DateTime? InServiceDateStart { get; set; }

        [JsonProperty("isGlobal")]
        public bool? IsGlobal { get; set; }

        [JsonProperty("isMasterTemplate")]
        public bool? IsMasterTemplate { get; set; }

        [JsonProperty("isPassFail")]
        public bool? IsPassFail { get; set; }

        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        /// <summary>
        /// A list of locations kept apart from the single Location; no Set method fills it.
        /// </summary>
        [JsonProperty("locations")]
        public IdNameValueObject[] Locations { get; set; }

        [JsonProperty("manufacturer")]
        public IdNameValueObject Manufacturer { get; set; }

        [JsonProperty("manufacturerId")]
        public string ManufacturerId { get; set; }

        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        [JsonProperty("modelNumberExact")]
        public bool? ModelNumberExact { get; set; }

        [JsonProperty("modelNumberOperation")]
        public string ModelNumberOperation { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("order")]
        public string Order { get; set; }

        [JsonProperty("orderExact")]
        public bool? OrderExact { get; set; }

        [JsonProperty("orderOperation")]
        public string OrderOperation { get; set; }

        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("parentLocation")]
        public IdNameValueObject ParentLocation { get; set; }

        [JsonProperty("parentLocationId")]
        public string ParentLocationId { get; set; }

        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        [JsonProperty("partNumberExact")]
        public bool? PartNumberExact { get; set; }

        [JsonProperty("partNumberOperation")]
        public string PartNumberOperation { get; set; }

        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Unlike most flags here, this one is not nullable, so a value absent from the JSON
        /// deserializes to false.
        /// </summary>
        [JsonProperty("searchByAsset")]
        public bool SearchByAsset { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("serialNumberExact")]
        public bool? SerialNumberExact { get; set; }

        [JsonProperty("serialNumberOperation")]
        public string SerialNumberOperation { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("tagIds")]
        public string[] TagIds { get; set; }

        /// <summary>
        /// A plain int, so a missing value reads 0.
        /// </summary>
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }

        /// <summary>
        /// Set singular form template
        /// </summary>
        public IExportInputParameters SetFormTemplate(IFormTemplate formTemplate)
        {
            // The argument must derive from DomainEntity; with any other implementation the as
            // cast yields null and reading Id throws NullReferenceException, and the same holds in
            // every Set method below.
            if (formTemplate != null)
            {
                var dEntity = formTemplate as DomainEntity;
                this.FormTemplateId = dEntity.Id;
                // For a template with id "t1" named "Weekly", FormTemplateId becomes "t1" and
                // FormTemplate holds "t1" with the name "Weekly".
                this.FormTemplate = IdNameValueObject.CreateNew(dEntity.Id, formTemplate.Name);
            }

            return this;
        }

        /// <summary>
        /// Fills FormTypeId and FormType from the form type's id and name; null leaves both as they
        /// were.
        /// </summary>
        public IExportInputParameters SetFormType(IFormType formType)
        {
            if (formType != null)
            {
                var dEntity = formType as DomainEntity;
                this.FormTypeId = dEntity.Id;
                this.FormType = IdNameValueObject.CreateNew(dEntity.Id, formType.Name);
            }

            return this;
        }

        /// <summary>
        /// Sets LocationId and Location together; the Locations array is left as it is.
        /// </summary>
        public IExportInputParameters SetLocation(ILocation location)
        {
            if (location != null)
            {
                var dEntity = location as DomainEntity;
                this.LocationId = dEntity.Id;
                this.Location = IdNameValueObject.CreateNew(dEntity.Id, location.Name);
            }

            return this;
        }

        /// <summary>
        /// Fills ManufacturerId and Manufacturer together from the manufacturer's id and name.
        /// </summary>
        public IExportInputParameters SetManufacturer(IManufacturer manufacturer)
        {
            if (manufacturer != null)
            {
                var dEntity = manufacturer as DomainEntity;
                this.ManufacturerId = dEntity.Id;
                this.Manufacturer = IdNameValueObject.CreateNew(dEntity.Id, manufacturer.Name);
            }

            return this;
        }

        /// <summary>
        /// Unlike the other Set methods, this one takes the name from the tenant's corporate
        /// contact, so CorporateContact must be non-null.
        /// </summary>
        public IExportInputParameters SetOwner(ITenant owner)
        {
            if (owner != null)
            {
                var dEntity = owner as DomainEntity;
                this.OwnerId = dEntity.Id;
                this.Owner = IdNameValueObject.CreateNew(dEntity.Id, owner.CorporateContact.Name);
            }

            return this;
        }

        /// <summary>
        /// Fills the parent-location pair, which is separate from Location, so one ILocation can go
        /// here and another to SetLocation.
        /// </summary>
        public IExportInputParameters SetParentLocation(ILocation parentlocation)
        {
            if (parentlocation != null)
            {
                var dEntity = parentlocation as DomainEntity;
                this.ParentLocationId = dEntity.Id;
                this.ParentLocation = IdNameValueObject.CreateNew(dEntity.Id, parentlocation.Name);
            }

            return this;
        }
    }
}
