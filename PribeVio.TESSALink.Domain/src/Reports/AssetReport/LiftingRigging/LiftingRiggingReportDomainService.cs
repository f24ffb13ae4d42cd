/*
 * Builds the lifting and rigging asset report. Generate converts the tenant and input parameters
 * into a LiftingRiggingReportModel, wraps it in a named data source and passes it to the base
 * Report with the .docx template and the requested output format. ConvertToReportData searches for
 * assets matching the parameters and loads all of their forms in one search. It then creates one
 * detail entry per form, not per asset, so an asset with no forms adds nothing. Each entry
 * combines asset fields, the tenant's corporate contact, the asset's attributes split into two
 * alternating columns, and the form's sections and fields, with signature and image files fetched
 * as base64.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using PribeVio.TESSALink.Model.Reports.AssetReport.LiftingRigging;
using System.Linq;
using PribeVio.Ignite.Domain.Files;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain.Reports.AssetReport.LiftingRigging
{
    /// <summary>
    /// Report service for asset reports whose input is an IAssetReportInputParameter; all its data
    /// gathering happens in ConvertToReportData.
    /// </summary>
    public sealed class LiftingRiggingReportDomainService : ReportDomainService<IAssetReportInputParameter>, ILiftingRiggingReportDomainService
    {
        #region Member Variables

        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IThemeDomainService _themeDomainService;
        const string dataSourceName = "LiftingRiggingReport";
        #endregion

        #region Constructors

        /// <summary>
        /// Every injected domain service and the current user are null-checked, and a missing one
        /// throws TESSALinkException naming the parameter; applicationContext and report go to the
        /// base constructor without a check here.
        /// </summary>
        public LiftingRiggingReportDomainService(IApplicationContext applicationContext, IReport report, IAssetDomainService assetDomainService, ICurrentUser
            currentUser, IFormDomainService formDomainService, IThemeDomainService themeDomainService, IAttributeDomainService attributeDomainService
            , ITenantDomainService tenantDomainService, IFileDomainService fileDomainService)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Generate reads this template name, so it must be set before Generate is called.
            TemplateFileName = "LiftingRiggingReport.docx";

            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _attributeDomainService = attributeDomainService ?? throw new TESSALinkException(nameof(attributeDomainService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
        }

        #endregion

        #region IReportDomainService Implementation
        /// <summary>
        /// The model has to be fully built before Report.Generate runs, because the data source
        /// wraps the finished model together with the input parameters.
        /// </summary>
        public async override Task<byte[]> Generate(string tenantId, IAssetReportInputParameter inputParameters)
        {
            var liftingRiggingReportData = await this.ConvertToReportData(tenantId, inputParameters);

            ReportDataSource reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameters, liftingRiggingReportData);

            return await Report.Generate(tenantId, TemplateFileName, inputParameters.OutputFormat, reportDataSource);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Convert search results to Report Model
        /// </summary>
        /// <returns>LiftingRiggingReportModel</returns>
        private async Task<LiftingRiggingReportModel> ConvertToReportData(string tenantId, IAssetReportInputParameter inputParameters)
        {
            // In .NET custom formats "/" stands for the current culture's date separator, and the
            // month comes first, so a value on the fifth of March begins with 03 then 05.
            string dateFormat = "MM/dd/yyyy";
            // "HH" is a 24-hour clock, so 09:00 and 21:00 render as "09:00:00" and
            // "21:00:00".
            string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";

            LiftingRiggingReportModel reportData = new LiftingRiggingReportModel()
            {
                //Header
                HeaderImage = await _themeDomainService.GetCurrentBase64ReportHeader(tenantId),
                FooterImage = await _themeDomainService.GetCurrentBase64ReportFooter(tenantId),
                UserName = _currentUser.Name,
                ReportDate = DateTime.UtcNow
            };

            List<LiftingRiggingAssetModelDetail> liftingRiggingAssetList = new List<LiftingRiggingAssetModelDetail>();
            ITenant tenant = null;

            // The tenant is loaded once and reused for the contact details of every entry.
            tenant = await _tenantDomainService.GetById(tenantId);

            // Dependency resolution is switched off, so each asset comes back with only its own
            // fields.
            var assets = await _assetDomainService.Search(tenantId, AssetReportUtils.BuildSearchExpression(inputParameters), resolveDependecies: false, resolveFormsDependencies: false, recursive: false, resolveChildDependencies: false);
            // The ids are gathered first so that forms for all assets can be loaded in a single
            // search instead of one per asset.
            var assetIds = assets.Select(x => (x as Asset).Id).ToArray();
            // This returns every form whose asset is in the result set; each asset's forms are
            // picked out of this list further down.
            var allForms = await _formDomainService.Search(tenantId, (form) => assetIds.Contains(form.Asset.Id));

            foreach (var asset in assets)
            {
                var attributeModelList = new List<LiftingRiggingAttributeModelDetail>();
                // An asset with null Attributes still gets its forms reported, with empty
                // attribute columns.
                if (asset.Attributes != null)
                {
                    List<string> attributeIds = new List<string>();
                    // Ids are collected from every asset in the result, not only the current one,
                    // and duplicates are kept, so each lookup receives the whole set.
                    assets.Where(n => n.Attributes != null && n.Attributes.Length > 0)
                        .ToList()
                        .ForEach(n => attributeIds.AddRange(n.Attributes.Select(x => x.Id)));

                    var attributes = await _attributeDomainService.GetByIds(attributeIds.ToArray());

                    foreach (var assetAttribute in asset.Attributes)
                    {
                        // An asset attribute with no matching definition is skipped, so it never
                        // appears in the report.
                        var attributeItem = attributes.FirstOrDefault(x => ((PribeVio.TESSALink.Model.Attributes.Attribute)x).Id == assetAttribute.Id);
                        if (attributeItem != null)
                        {
                            var item = new LiftingRiggingAttributeModelDetail()
                            {
                                UOM = assetAttribute.UnitOfMeasurement == null ? string.Empty : assetAttribute.UnitOfMeasurement.ToString(),
                                Description = attributeItem.Name,
                                Data = assetAttribute.Value?.ToString()
                            };

                            // Date and DateTime attributes are parsed and reformatted with the
                            // matching pattern, and DateTime.Parse throws when the stored text is
                            // not a date; other types keep their ToString text.
                            if (assetAttribute.Value != null
                                && (attributeItem.DataType == AttributeDataType.Date || attributeItem.DataType == AttributeDataType.DateTime))
                            {
                                item.Data = DateTime.Parse(assetAttribute.Value.ToString()).ToString(attributeItem.DataType == AttributeDataType.Date ? dateFormat : dateTimeFormat);
                            }

                            attributeModelList.Add(item);
                        }
                        
                    }
                }

                // This filter selects only the forms that belong to the current asset, and each of
                // them produces its own entry.
                var forms = allForms.Where(x => x.Asset.Id == (asset as Asset).Id);
                foreach (IForm form in forms)
                {
                    var liftingRiggingAssetItem = new LiftingRiggingAssetModelDetail();
                    liftingRiggingAssetItem.FormDetail = new LiftingRiggingFormModelDetail();
                    liftingRiggingAssetItem.FormDetail.FormName = form.Name;

                    // A missing owner becomes an empty string.
                    liftingRiggingAssetItem.Owner = asset.Owner != null ? asset.Owner.Name : string.Empty;
                    if (tenant.CorporateContact != null && tenant.CorporateContact.Address != null)
                    {
                        // The address comes from the tenant's corporate contact, not from the
                        // asset owner, and it stays unset when there is no contact or address.
                        liftingRiggingAssetItem.OwnerAddress = string.Format("{0}, {1}, {2}", tenant.CorporateContact.Address.Street1, tenant.CorporateContact.Address.City, tenant.CorporateContact.Address.StateProvince);
                    }
                    liftingRiggingAssetItem.AssetNumber = asset.Number;
                    liftingRiggingAssetItem.Description = asset.Description;
                    liftingRiggingAssetItem.FormDetail.PerformedBy = form.PerformedBy;
                    // The location is read from the form's own asset reference.
                    liftingRiggingAssetItem.Location = form.Asset != null && (form.Asset.Location != null) ? form.Asset.Location.Name : string.Empty;
                    if (tenant.CorporateContact != null && tenant.CorporateContact.PhoneNumbers != null)
                    {
                        // The first phone marked primary is used; with none, Phone is empty.
                        liftingRiggingAssetItem.Phone = tenant.CorporateContact.PhoneNumbers.Where(x => x.IsPrimary).FirstOrDefault() != null
                            ? tenant.CorporateContact.PhoneNumbers.Where(x => x.IsPrimary).FirstOrDefault().Number
                            : string.Empty;
                    }
                    liftingRiggingAssetItem.FormDetail.RefNum = form.Order;
                    liftingRiggingAssetItem.FormDetail.CustRefNum = form.CustPO;
                    // Without a completed date, DateCompleted keeps the default value of a new
                    // detail object.
                    liftingRiggingAssetItem.FormDetail.DateCompleted = form.CompletedDate.HasValue ? form.CompletedDate.Value : liftingRiggingAssetItem.FormDetail.DateCompleted;
                    // Tag names are joined with ", ", so tags "Sling" and "Shackle" give "Sling,
                    // Shackle"; with no tags the category is empty.
                    liftingRiggingAssetItem.Category = form.Asset != null && form.Asset.Tags != null && form.Asset.Tags.Count() > 0
                        ? string.Join(", ", form.Asset.Tags.Select(x => x.Name).ToArray())
                        : string.Empty;
                    liftingRiggingAssetItem.SerialNumber = asset.SerialNumber;

                    //Add even and odd
                    var evenSide = new List<LiftingRiggingAttributeModelDetail>();
                    var oddSide = new List<LiftingRiggingAttributeModelDetail>();

                    // Items alternate by index: with five attributes, indices 0, 2 and 4 go to the
                    // even side and 1 and 3 to the odd side. The same split is repeated for each
                    // form of the asset.
                    for (int i = 0; i < attributeModelList.Count(); i++)
                    {
                        if (i % 2 == 0)
                        {
                            evenSide.Add(attributeModelList.ElementAt(i));
                        }
                        else
                        {
                            oddSide.Add(attributeModelList.ElementAt(i));
                        }
                    }

                    liftingRiggingAssetItem.EvenAttributes = evenSide.ToArray();
                    liftingRiggingAssetItem.OddAttributes = oddSide.ToArray();

                    var sections = new List<LiftingRiggingSectionModelDetail>();

                    if (form.FormSections != null)
                    {
                        foreach (FormSection section in form.FormSections)
                        {
                            var fields = new List<LiftingRiggingFieldModelDetail>();
                            if (section.FormFields != null)
                            {
                                foreach (FormField field in section.FormFields)
                                {
                                    // A signature field adds no row. Its file is loaded as base64
                                    // onto the form, and a later signature field in the same form
                                    // replaces an earlier one.
                                    if (field.Signature != null && field.Signature.InternalName != null)
                                    {
                                        liftingRiggingAssetItem.FormDetail.Signature = await _fileDomainService.GetFileBase64(tenantId, field.Signature.InternalName);
                                    }
                                    else
                                    {
                                        var fieldValue = string.Empty;
                                        // A null value leaves the result as an empty string.
                                        if (field.Value != null)
                                        {
                                            // Date and DateTime fields are formatted the same way
                                            // as date attributes; any other type uses its ToString
                                            // text.
                                            switch (field.Type)
                                            {
                                                case FormFieldType.Date:
                                                    fieldValue = DateTime.Parse(field.Value.ToString()).ToString(dateFormat);
                                                    break;
                                                case FormFieldType.DateTime:
                                                    fieldValue = DateTime.Parse(field.Value.ToString()).ToString(dateTimeFormat);
                                                    break;
                                                default:
                                                    fieldValue = field.Value.ToString();
                                                    break;
                                            }
                                        }

                                        fields.Add(new LiftingRiggingFieldModelDetail()
                                        {
                                            FieldDescription = field.Name,
                                            Notes = field.Notes,
                                            Result = fieldValue,
                                            Image = field.Attachment != null && field.Attachment.InternalName != null && !string.IsNullOrEmpty(field.Attachment.ContentType) && field.Attachment.ContentType.Contains("image")
                                                ? await _fileDomainService.GetFileBase64(tenantId, field.Attachment.InternalName)
                                                : string.Empty
                                        }
                                        );
                                    }
                                }
                            }

                            // A section is added even when it has no fields or only signature
                            // fields, so its header still appears.
                            sections.Add(new LiftingRiggingSectionModelDetail()
                            {
                                SectionHeader = section.Name,
                                Fields = fields.ToArray()
                            });
                        }
                    }

                    liftingRiggingAssetItem.FormDetail.Sections = sections.ToArray();

                    liftingRiggingAssetList.Add(liftingRiggingAssetItem);
                }
            }

            // Entries are in asset search order, and within each asset in the order its forms were
            // returned.
            reportData.Assets = liftingRiggingAssetList.ToArray();

            return reportData;
        }

        #endregion
    }
}
