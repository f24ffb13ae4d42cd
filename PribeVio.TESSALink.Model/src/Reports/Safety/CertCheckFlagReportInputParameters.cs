/*
 * Defines the filter inputs of the certificate check report and the output shape of a parent-child
 * certification report. The inputs narrow assets by number and serial number, each with an
 * exact-match flag, and by description, location, owner, status, tags and a date range. They also
 * name a report template and a schedule. The output lists parent assets. Each parent has
 * attributes, child assets and form details made of sections of fields. Parents and children both
 * split their attributes into even-index and odd-index lists on every read, which gives two
 * alternating halves of the same list.
 */
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Safety
{
    /// <summary>
    /// The type only carries values and checks none of them. A null filter, a start date after the
    /// end date, or an exact flag with no text to match all pass through unchanged.
    /// </summary>
    public class CertCheckFlagReportInputParameters : ReportInputParameter, ICertCheckFlagReportInputParameters
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        /// <summary>
        /// AssetNumberExact pairs with AssetNumber, and AssetSerialNumberExact with
        /// AssetSerialNumber. Both flags stay false when the JSON leaves them out.
        /// </summary>
        [JsonProperty("assetNumberExact")]
        public bool AssetNumberExact { get; set; }

        [JsonProperty("assetSerialNumber")]
        public string AssetSerialNumber { get; set; }

        [JsonProperty("assetSerialNumberExact")]
        public bool AssetSerialNumberExact { get; set; }

        /// <summary>
        /// Both ends of the range are nullable, so either side can be left open.
        /// </summary>
        [JsonProperty("dateEnd")]
        public DateTime? DateEnd { get; set; }

        [JsonProperty("dateStart")]
        public DateTime? DateStart { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Location holds one id-name pair and Locations holds an array of them. They are bound
        /// separately and nothing here reconciles the two.
        /// </summary>
        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("locations")]
        public IdNameValueObject[] Locations { get; set; }

        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }

        [JsonProperty("reportTemplateId")]
        public string ReportTemplateId { get; set; }  

        [JsonProperty("scheduleName")]
        public string ScheduleName { get; set; }

        /// <summary>
        /// An array, so several asset status values can be supplied at once.
        /// </summary>
        [JsonProperty("status")]
        public AssetStatusType[] Status { get; set; }

        [JsonProperty("tags")]
        public TagAssociation[] Tags { get; set; }
    }

    /// <summary>
    /// A child asset row inside a parent certification. It carries attributes but no images, form
    /// details or RFID flag.
    /// </summary>
    public class ChildCertificationReportModelAsset : ValueObject
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        [JsonProperty("attributes")]
        public ParentChildCertificationReportModelAttribute[] Attributes { get; set; }

        /// <summary>
        /// Built from Attributes on each read from indexes 0, 2, 4 and so on. With five attributes
        /// A to E it returns A, C and E. Attributes must not be null, because Count() on a null
        /// sequence throws ArgumentNullException.
        /// </summary>
        [JsonProperty("attributesEven")]
        public ParentChildCertificationReportModelAttribute[] AttributesEven {
            get {
                List<ParentChildCertificationReportModelAttribute> temp = new List<ParentChildCertificationReportModelAttribute>();
                // On an array, Count() and ElementAt() use the length and the indexer, so the loop
                // stays linear in the number of attributes.
                for (var i = 0; i < Attributes.Count(); i++)
                {
                    if (i % 2 == 0)
                    {
                        temp.Add(Attributes.ElementAt(i));
                    }
                }
                return temp.ToArray();
            } 
        }

        /// <summary>
        /// Takes indexes 1, 3, 5 and so on, the complement of AttributesEven. With A to E it
        /// returns B and D. Together the two lists hold every attribute once, and the even list is
        /// one longer when the count is odd.
        /// </summary>
        [JsonProperty("attributesOdd")]
        public ParentChildCertificationReportModelAttribute[] AttributesOdd {
            get {
                List<ParentChildCertificationReportModelAttribute> temp = new List<ParentChildCertificationReportModelAttribute>();
                for (var i = 0; i < Attributes.Count(); i++)
                {
                    if (i % 2 != 0)
                    {
                        temp.Add(Attributes.ElementAt(i));
                    }
                }
                return temp.ToArray();
            } 
        }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("quantity")]
        public string Quantity { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; }
    }

    /// <summary>
    /// A parent asset row. It holds descriptive text, optional images, one set of form details and
    /// the child assets certified with it.
    /// </summary>
    public class ParentCertificationReportModelAsset : ValueObject
    {
        /// <summary>
        /// Child Assets within the CertParent Asset
        /// </summary>
        [JsonProperty("assetListChild")]
        public ChildCertificationReportModelAsset[] AssetListChildren { get; set; }

        [JsonProperty("assetImage")]
        public string AssetImage { get; set; }

        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        [JsonProperty("attributes")]
        public ParentChildCertificationReportModelAttribute[] Attributes { get; set; }

        /// <summary>
        /// Same even-index split as on the child asset, but written separately. A change to one
        /// copy must be made to the other for parents and children to lay out alike. It also throws
        /// when Attributes is null.
        /// </summary>
        [JsonProperty("attributesEven")]
        public ParentChildCertificationReportModelAttribute[] AttributesEven {
            get {
                List<ParentChildCertificationReportModelAttribute> temp = new List<ParentChildCertificationReportModelAttribute>();
                for (var i = 0; i < Attributes.Count(); i++)
                {
                    if (i % 2 == 0)
                    {
                        temp.Add(Attributes.ElementAt(i));
                    }
                }
                return temp.ToArray();
            } 
        }

        /// <summary>
        /// Odd-index counterpart to AttributesEven; it also needs a non-null Attributes.
        /// </summary>
        [JsonProperty("attributesOdd")]
        public ParentChildCertificationReportModelAttribute[] AttributesOdd {
            get {
                List<ParentChildCertificationReportModelAttribute> temp = new List<ParentChildCertificationReportModelAttribute>();
                for (var i = 0; i < Attributes.Count(); i++)
                {
                    if (i % 2 != 0)
                    {
                        temp.Add(Attributes.ElementAt(i));
                    }
                }
                return temp.ToArray();
            } 
        }

        /// <summary>
        /// A single string, not an array. RFID only checks whether it is null or empty.
        /// </summary>
        [JsonProperty("chipIds")]
        public string ChipIds { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("formAttchmentImage")]
        public string FormAttchmentImage { get; set; }

        [JsonProperty("formDetails")]
        public ParentChildCertificationReportModelFormDetails FormDetails { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }
        
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        [JsonProperty("quantity")]
        public string Quantity { get; set; }

        /// <summary>
        /// Derived Yes or No text. Null and the empty string give No. Any other value, including
        /// whitespace only, gives Yes.
        /// </summary>
        [JsonProperty("RFID")]
        public string RFID {
            get {
                if(string.IsNullOrEmpty(ChipIds))
                {
                    return "No";
                }
                else
                {
                    return "Yes";
                }
            }
        }

        [JsonProperty("schedule")]
        public string Schedule { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; }
    }

    /// <summary>
    /// ParentChildCertificationReportModel
    /// </summary>
    public class ParentChildCertificationReportModel : ValueObject
    {
        /// <summary>
        /// Parent Asset of the CertParent 
        /// </summary>
        [JsonProperty("assetList")]
        public ParentCertificationReportModelAsset[] AssetListParent { get; set; }

        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }

        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        /// <summary>
        /// NoDataFound property
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound
        {
            get
            {
                // Only the parent list is checked. Parents that have no children, attributes or
                // form details still count as data.
                return AssetListParent == null || AssetListParent.Length == 0;
            }
        }

        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }

        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }
    }

    /// <summary>
    /// ParentChildCertificationReportModelAttribute
    /// </summary>
    public class ParentChildCertificationReportModelAttribute : ValueObject
    {
        /// <summary>
        /// One attribute row held as text. Description labels the value in Data, and Uom is carried
        /// alongside it.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("uom")]
        public string Uom { get; set; }
    }

    /// <summary>
    /// Unlike most types here, this field row does not derive from ValueObject. DefaultValues and
    /// IsPassFail are JsonIgnore, so they stay on the object but are never written to or read from
    /// JSON.
    /// </summary>
    public class ParentChildCertificationReportModelField
    {
        [JsonProperty("attachment")]
        public string Attachment { get; set; }

        [JsonIgnore]
        public string[] DefaultValues { get; set; }

        [JsonProperty("fieldDescription")]
        public string FieldDescription { get; set; }

        [JsonIgnore]
        public bool IsPassFail { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }
    }

    /// <summary>
    /// Form details attached to a parent asset: header values as strings, with the form content as
    /// sections, each a named list of fields.
    /// </summary>
    public class ParentChildCertificationReportModelFormDetails : ValueObject
    {
        [JsonProperty("custPONumber")]
        public string CustPONumber { get; set; }

        [JsonProperty("dateCompleted")]
        public string DateCompleted { get; set; }

        [JsonProperty("formName")]
        public string FormName { get; set; }

        [JsonProperty("formResult")]
        public string FormResult { get; set; }

        [JsonProperty("formType")]
        public string FormType { get; set; }

        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }

        [JsonProperty("sections")]
        public ParentChildCertificationReportModelSection[] Sections { get; set; }
    }

    /// <summary>
    /// A named group of fields. Like the field type, it does not derive from ValueObject.
    /// </summary>
    public class ParentChildCertificationReportModelSection
    {
        [JsonProperty("fields")]
        public ParentChildCertificationReportModelField[] Fields { get; set; }

        [JsonProperty("sectionName")]
        public string SectionName { get; set; }
    }
}
