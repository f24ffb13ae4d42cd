/*
 * Builds a summarized safety report as a byte array from the template "SummarizedReport.docx".
 * Generate first collects the forms, either by explicit ids or through a search capped at 5000
 * results. It then fetches the forms' types, their assets in batches of 200, and those assets'
 * attribute definitions, and it resolves the theme's header and footer logo URLs with one SAS
 * token. ConvertToReportData adds user and tenant preferences and turns that data into a
 * SummarizedReportModel whose details are grouped by order number and customer PO. Generate passes
 * that model to the report engine as its only data source.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.SummarizedReport;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

#nullable disable
namespace PribeVio.TESSALink.Domain.Reports.SummarizedReport
{
  /// <summary>
  /// Generate is the entry point, and it calls ConvertToReportData once per report. The base class
  /// receives the application context, report engine, file service and current user;
  /// TemplateFileName, set in the constructor, is read when the report is rendered.
  /// </summary>
  public sealed class SummarizedReportDomainService : 
    ReportDomainService<ISafetyReportInputParameters>,
    ISummarizedReportDomainService,
    IReportDomainService<ISafetyReportInputParameters>,
    PribeVio.Ignite.Jobs.IJobDomainService,
    IDomainService
  {
    private readonly IAssetDomainService _assetDomainService;
    private readonly IAttributeDomainService _attributeDomainService;
    private readonly ICurrentUser _currentUser;
    private readonly IFormDomainService _formDomainService;
    private readonly IFormTypeDomainService _formTypeDomainService;
    private readonly ITenantDomainService _tenantDomainService;
    private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
    private readonly IThemeDomainService _themeDomainService;
    private readonly IUserPreferencesDomainService _userPreferencesDomainService;
    private readonly ApplicationOptions _applicationOptions;
    /// <summary>
    /// The model is registered under this name in the single data source that Generate hands to
    /// Report.Generate.
    /// </summary>
    private const string dataSourceName = "SummarizedReport";
    /// <summary>
    /// Generate copies this from the input parameters at the start of each call. Because it is
    /// instance state, calls that share one instance also share this value.
    /// </summary>
    private int TimeZoneOffset;

    public SummarizedReportDomainService(
      IApplicationContext applicationContext,
      IReport report,
      ICurrentUser currentUser,
      IFileDomainService fileDomainService,
      IDomainServiceProxy domainServiceProxy,
      IApplicationMode applicationMode)
      : base(applicationContext, report, fileDomainService, currentUser)
    {
      this.TemplateFileName = "SummarizedReport.docx";
      this._assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
      // The attribute, form type and tenant proxies are resolved for applicationMode.Mode. The
      // other proxies use the overload without a mode.
      this._attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
      this._formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
      this._formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
      this._tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
      this._themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
      this._userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
      this._tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
      this._currentUser = currentUser;
      // The options value is read once here. Its FileRepositoryBaseUrl is the base for the logo
      // and attachment URLs built later.
      this._applicationOptions = applicationContext.ApplicationOptions.Value;
    }

    /// <summary>
    /// Gathers all data through the domain service proxies, picks the report template's logos and
    /// delegates model building to ConvertToReportData. The rendered bytes come from
    /// Report.Generate in inputParameter.OutputFormat.
    /// </summary>
    public override async Task<byte[]> Generate(
      string tenantId,
      ISafetyReportInputParameters inputParameter)
    {
      // Empty defaults let the later steps run when no forms match. The report is then produced
      // with empty details instead of failing on null arrays.
      IForm[] formArray = new IForm[0];
      IFormType[] formTypes = new IFormType[0];
      List<IAsset> assetList = new List<IAsset>();
      IAttribute[] attributeArray = new IAttribute[0];
      string headerImage = null;
      string footerImage = null;
      this.TimeZoneOffset = inputParameter.TimeZoneOffset;
      // When explicit ids are given they take precedence: the search criteria are not used and the
      // 5000-form cap does not apply.
      if (inputParameter.Ids != null && inputParameter.Ids.Length != 0)
      {
        formArray = await this._formDomainService.GetByIds(tenantId, inputParameter.Ids);
        formArray = formArray.ToArray();
      }
      else
      {
        // The page size is the cap plus one, so a single query shows whether the cap is exceeded.
        // For example, 5001 matches return 5001 forms and throw; exactly 5000 matches pass.
        int totalCount = 5000;
        SearchCriteria<Form> expression = SafetyReportUtils.BuildSearchExpression(inputParameter);
        expression.PageNumber = 1;
        expression.PageSize = totalCount + 1;
        formArray = await this._formDomainService.Search(tenantId, expression, true, inputParameter.SearchAssetCurrentState);
        if (formArray.Length > totalCount)
          throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
      }
      // When there are no forms, the type, asset and attribute lookups are skipped entirely.
      if (formArray.Length != 0)
      {
        // Distinct ids mean each form type is fetched once, however many forms share it.
        formTypes = await this._formTypeDomainService.GetByIds(tenantId, formArray.Select(n => n.FormTypeId).Distinct().ToArray());
        // Forms without an asset contribute no id. ConvertToReportData then finds no asset for
        // them and leaves them out of the report.
        List<string> assetIds = formArray.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();
        int skip = 0;
        int totalAssets = assetIds.Count();
        // Asset ids are fetched in pages of 200. For example, 450 ids lead to calls at skip 0, 200
        // and 400 that return 200, 200 and 50 ids.
        for (int pageSize = 200; skip < totalAssets; skip += pageSize)
        {
          assetList.AddRange(await this._assetDomainService.GetByIds(tenantId, assetIds.Skip(skip).Take(pageSize).ToArray(), true, false, false));
        }
        List<string> attributeIds = new List<string>();
        // Only assets with a non-empty Attributes collection contribute ids. Duplicates are
        // removed before the single attribute lookup.
        assetList.Where(n =>
        {
          return n.Attributes != null && n.Attributes.Any();
        }).ToList().ForEach(n => attributeIds.AddRange(n.Attributes.Select(x => x.Id)));
        attributeArray = await this._attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
      }
      // One token is generated per report and reused for both logo URLs and for every field
      // attachment URL.
      string sasToken = this.UnitOfWork.GetFileRepository<File>().GenerateSasToken();
      ITheme theme = await this._themeDomainService.GetCurrent(tenantId);
      // A requested template id selects that template; otherwise the template flagged as default
      // is used. If neither matches, both images stay null in the model.
      ReportTemplate reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
      if (reportTemplate != null)
      {
        headerImage = SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken);
        footerImage = SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken);
      }
      // A non-null owner name is passed through and later replaces the tenant name that would
      // otherwise be derived from the assets.
      SummarizedReportModel summarizedReportModel = await this.ConvertToReportData(tenantId, this._currentUser.Name, formArray, formTypes, assetList.ToArray(), attributeArray, inputParameter.Attributes, headerImage, footerImage, sasToken, inputParameter.Owner?.Name);
      return await this.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[1]
      {
        ReportDataSource.CreateNew(dataSourceName, inputParameter, summarizedReportModel)
      });
    }

    /// <summary>
    /// Maps the fetched data into the report model using only lookups into the given arrays. The
    /// user preferences, tenant and tenant preferences are the only extra calls it makes.
    /// </summary>
    private async Task<SummarizedReportModel> ConvertToReportData(
      string tenantId,
      string userName,
      IForm[] forms,
      IFormType[] formTypes,
      IAsset[] assets,
      IAttribute[] attributes,
      IdNameValueObject[] attributesParams,
      string headerImage,
      string footerImage,
      string sasToken,
      string ownerName)
    {
      IUserPreferences userPreferences = await this._userPreferencesDomainService.GetPreferences();
      // Both formats come from the user's DateFormatPreference with "MM/dd/yyyy" as the fallback
      // argument. The date format is used for dates and the date-time format for the report
      // timestamp and DateTime attributes.
      string dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
      string dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
      await this._tenantDomainService.GetById(tenantId);
      ITenantPreferences tenantPreferences = await this._tenantPreferencesDomainService.GetByTenant(tenantId);
      SummarizedReportModel summarizedReportModel = new SummarizedReportModel();
      summarizedReportModel.HeaderImage = headerImage;
      summarizedReportModel.FooterImage = footerImage;
      summarizedReportModel.UserName = userName;
      // The report timestamp is the current UTC time formatted with dateTimeFormat.
      summarizedReportModel.ReportDate = DateTime.UtcNow.ToString(dateTimeFormat);
      string tenantName;
      // An explicit owner name wins. Otherwise the distinct non-null owner names of all fetched
      // assets are joined; assets owned by A, B and A give "A, B", and no owners give an empty
      // string.
      if (ownerName != null)
      {
        tenantName = ownerName;
      }
      else
      {
        tenantName = string.Join(", ", assets.Select(c => c.Owner?.Name).Where(name => name != null).Distinct().ToArray());
      }
      summarizedReportModel.TenantName = tenantName;
      // Start and end are the earliest and latest completed dates among forms that have one. If no
      // form has a completed date, both are empty strings.
      summarizedReportModel.StartDate = forms.Where(n => n.CompletedDate.HasValue).Select(n => n.CompletedDate).Min()?.ToString(dateFormat) ?? string.Empty;
      summarizedReportModel.EndDate = forms.Where(n => n.CompletedDate.HasValue).Select(n => n.CompletedDate).Max()?.ToString(dateFormat) ?? string.Empty;
      summarizedReportModel.ShowPageNumber = tenantPreferences.ShowReportPageNumber;
      summarizedReportModel.ShowTotalPages = tenantPreferences.ShowReportTotalPages;
      List<SummarizedReportDetailModel> summarizedReportDetailModelList = new List<SummarizedReportDetailModel>();
      // Each distinct (Order, CustPO) pair forms one group, with nulls treated as empty strings,
      // and groups are sorted by order and then by PO. For example, forms with (null, "P1") and
      // ("", "P1") share a group.
      foreach (var orderCust in forms.Select(n => new
      {
        Order = (n.Order ?? string.Empty),
        CustPO = (n.CustPO ?? string.Empty)
      }).Distinct().OrderBy(n => n.Order).ThenBy(n => n.CustPO).ToList())
      {
        // The same null-to-empty normalization is applied here, so each group picks up exactly the
        // forms that produced its key.
        List<IForm> groupForms = forms.Where(x => (x.Order ?? string.Empty) == orderCust.Order && (x.CustPO ?? string.Empty) == orderCust.CustPO).ToList();
        if (groupForms.Any())
        {
          SummarizedReportDetailModel detailModel = new SummarizedReportDetailModel();
          // The group header shows the normalized values, while the form details below keep the
          // form's own Order and CustPO, which may be null.
          detailModel.CustPONumber = orderCust.CustPO;
          detailModel.OrderNumber = orderCust.Order;
          List<SafetyReportModelAsset> safetyReportModelAssetList = new List<SafetyReportModelAsset>();
          foreach (IForm item in groupForms)
          {
            // The casts to Form, Asset, FormType and Attribute require these concrete types in the
            // arrays; any other implementation throws InvalidCastException.
            Form form = (Form) item;
            // A form whose asset is missing from the fetched assets is skipped. It produces no
            // row, but its group is still emitted.
            IAsset asset = assets.FirstOrDefault(n => form.Asset != null && ((Asset) n).Id == form.Asset.Id);
            if (asset != null)
            {
              IFormType formType = formTypes.FirstOrDefault(n => ((FormType) n).Id == form.FormTypeId);
              List<SafetyReportModelSection> reportModelSectionList = new List<SafetyReportModelSection>();
              // Null sections or fields produce empty arrays rather than nulls in the model.
              if (form.FormSections != null)
              {
                foreach (FormSection formSection in form.FormSections)
                {
                  List<SafetyReportModelField> reportModelFieldList = new List<SafetyReportModelField>();
                  if (formSection.FormFields != null)
                  {
                    foreach (FormField formField in formSection.FormFields)
                      reportModelFieldList.Add(new SafetyReportModelField()
                      {
                        FieldDescription = formField.Name,
                        Notes = formField.Notes,
                        Result = formField.Value != null ? formField.Value.ToString() : string.Empty,
                        DefaultValues = formField.DefaultValues,
                        IsPassFail = formField.IsPassFail,
                        Attachment = SafetyReportUtils.GetAttachmentFromFormField(formField, tenantId, this._applicationOptions.FileRepositoryBaseUrl, sasToken)
                      });
                  }
                  reportModelSectionList.Add(new SafetyReportModelSection()
                  {
                    SectionName = formSection.Name,
                    Fields = reportModelFieldList.ToArray()
                  });
                }
              }
              // The status text is the Value of the EnumMemberAttribute on the enum field named
              // after the status. This requires that attribute to be the first custom attribute on
              // that field; otherwise the cast or First() throws.
              string formResult = ((EnumMemberAttribute) form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;
              SafetyReportModelAsset safetyReportModelAsset = new SafetyReportModelAsset();
              safetyReportModelAsset.AssetNumber = asset.Number;
              string[] tags;
              // Null or empty tags become an empty array, so the template always receives an
              // array.
              if (asset.Tags == null || asset.Tags.Length == 0)
              {
                tags = new string[0];
              }
              else
              {
                tags = asset.Tags.Select(n => n.Name).ToArray();
              }
              safetyReportModelAsset.Tags = tags;
              // A null or zero-length ChipId gives an empty string; otherwise it is joined with ",
              // ".
              safetyReportModelAsset.ChipIds = asset.ChipId == null || asset.ChipId.Length == 0 ? string.Empty : string.Join(", ", asset.ChipId);
              safetyReportModelAsset.Description = asset.Description;
              safetyReportModelAsset.Location = !(asset.Location != null) ? string.Empty : asset.Location.Name;
              safetyReportModelAsset.Manufacturer = !(asset.Manufacturer != null) ? string.Empty : asset.Manufacturer.Name;
              safetyReportModelAsset.ModelNumber = asset.ModelNumber;
              string owner;
              if (!(asset.Owner != null))
              {
                owner = string.Empty;
              }
              else
              {
                owner = asset.Owner.Name;
              }
              safetyReportModelAsset.Owner = owner;
              safetyReportModelAsset.PartNumber = asset.PartNumber;
              safetyReportModelAsset.SerialNumber = asset.SerialNumber;
              SafetyReportModelFormDetails modelFormDetails = new SafetyReportModelFormDetails();
              modelFormDetails.CustPONumber = form.CustPO;
              string dateCompleted;
              if (!form.CompletedDate.HasValue)
              {
                dateCompleted = string.Empty;
              }
              else
              {
                dateCompleted = form.CompletedDate.Value.ToString(dateFormat);
              }
              modelFormDetails.DateCompleted = dateCompleted;
              modelFormDetails.Sections = reportModelSectionList.ToArray();
              // A non-empty ReportTitle is shown in place of the form's name.
              modelFormDetails.FormName = string.IsNullOrEmpty(form.ReportTitle) ? form.Name : form.ReportTitle;
              modelFormDetails.FormResult = formResult;
              string formTypeName;
              if (formType == null)
              {
                formTypeName = string.Empty;
              }
              else
              {
                formTypeName = formType.Name;
              }
              modelFormDetails.FormType = formTypeName;
              modelFormDetails.OrderNumber = form.Order;
              modelFormDetails.PerformedBy = form.PerformedBy;
              safetyReportModelAsset.FormDetails = modelFormDetails;
              // Only asset attributes that match a fetched attribute definition are listed. The
              // definition supplies the display name and the data type used for formatting.
              List<SafetyReportModelAtribute> reportModelAtributeList = new List<SafetyReportModelAtribute>();
              if (asset.Attributes != null)
              {
                foreach (AssetAttribute assetAttribute in asset.Attributes)
                {
                  IAttribute attribute = attributes.FirstOrDefault(x => ((PribeVio.TESSALink.Model.Attributes.Attribute) x).Id == assetAttribute.Id);
                  if (attribute != null)
                  {
                    SafetyReportModelAtribute reportModelAtribute = new SafetyReportModelAtribute();
                    MeasurementUnit? unitOfMeasurement = assetAttribute.UnitOfMeasurement;
                    string uom;
                    if (!unitOfMeasurement.HasValue)
                    {
                      uom = string.Empty;
                    }
                    else
                    {
                      uom = unitOfMeasurement.Value.ToString();
                    }
                    reportModelAtribute.Uom = uom;
                    reportModelAtribute.Description = attribute.Name;
                    // Data starts as the raw value text. For Date and DateTime attributes the text
                    // is re-parsed with DateTime.Parse, which throws on text it cannot read, and
                    // reformatted with the matching format.
                    reportModelAtribute.Data = assetAttribute.Value?.ToString();
                    if (assetAttribute.Value != null)
                    {
                      AttributeDataType dataType = attribute.DataType;
                      if (dataType == AttributeDataType.Date || dataType == AttributeDataType.DateTime)
                      {
                        DateTime dateTime = DateTime.Parse(assetAttribute.Value.ToString());
                        string format = attribute.DataType == AttributeDataType.DateTime ? dateTimeFormat : dateFormat;
                        reportModelAtribute.Data = dateTime.ToString(format);
                      }
                    }
                    reportModelAtributeList.Add(reportModelAtribute);
                  }
                }
              }
              safetyReportModelAsset.Attributes = reportModelAtributeList.ToArray();
              // Up to three requested attributes fill AssetAttribute1 to AssetAttribute3 in
              // parameter order. Each is the value, a space, then the unit name, so a value of 12
              // with no unit becomes "12 " with a trailing space.
              if (attributesParams != null && attributesParams.Any() && asset.Attributes != null)
              {
                // The first slot always uses the first requested attribute id.
                AssetAttribute assetAttribute = asset.Attributes.FirstOrDefault(n => n.Id == attributesParams.FirstOrDefault().Id);
                if (assetAttribute != null)
                {
                  DateTime result;
                  // Any value that parses as a date is shown date-only, whatever the attribute's
                  // data type. The formatted text is kept locally, so the fetched asset object is
                  // not changed.
                  object attributeValue1 = assetAttribute.Value;
                  if (DateTime.TryParse(assetAttribute.Value?.ToString(), out result))
                    attributeValue1 = result.ToString(dateFormat);
                  MeasurementUnit? unitOfMeasurement = assetAttribute.UnitOfMeasurement;
                  safetyReportModelAsset.AssetAttribute1 = $"{attributeValue1} {(unitOfMeasurement.HasValue ? unitOfMeasurement.GetValueOrDefault().ToString() : string.Empty)}";
                }
                // The second and third slots follow the same rule, using the parameters at index 1
                // and 2 when they exist.
                if (attributesParams.Count() > 1)
                {
                  AssetAttribute assetAttribute2 = asset.Attributes.FirstOrDefault(n => n.Id == attributesParams[1].Id);
                  if (assetAttribute2 != null)
                  {
                    DateTime result;
                    object attributeValue2 = assetAttribute2.Value;
                    if (DateTime.TryParse(assetAttribute2.Value?.ToString(), out result))
                      attributeValue2 = result.ToString(dateFormat);
                    MeasurementUnit? unitOfMeasurement = assetAttribute2.UnitOfMeasurement;
                    safetyReportModelAsset.AssetAttribute2 = $"{attributeValue2} {(unitOfMeasurement.HasValue ? unitOfMeasurement.GetValueOrDefault().ToString() : string.Empty)}";
                  }
                }
                if (attributesParams.Count() > 2)
                {
                  AssetAttribute assetAttribute3 = asset.Attributes.FirstOrDefault(n => n.Id == attributesParams[2].Id);
                  if (assetAttribute3 != null)
                  {
                    DateTime result;
                    object attributeValue3 = assetAttribute3.Value;
                    if (DateTime.TryParse(assetAttribute3.Value?.ToString(), out result))
                      attributeValue3 = result.ToString(dateFormat);
                    MeasurementUnit? unitOfMeasurement = assetAttribute3.UnitOfMeasurement;
                    safetyReportModelAsset.AssetAttribute3 = $"{attributeValue3} {(unitOfMeasurement.HasValue ? unitOfMeasurement.GetValueOrDefault().ToString() : string.Empty)}";
                  }
                }
              }
              // Each fixed column takes the first listed attribute whose name matches exactly and
              // whose formatted Data is non-empty. When none matches, the column is null.
              SafetyReportModelAtribute insideDia = safetyReportModelAsset.Attributes.FirstOrDefault(x => x.Description == "Inside Dia" && !string.IsNullOrEmpty(x.Data));
              safetyReportModelAsset.InsideDia = insideDia != null ? insideDia.Data : null;
              SafetyReportModelAtribute length = safetyReportModelAsset.Attributes.FirstOrDefault(x => x.Description == "Length" && !string.IsNullOrEmpty(x.Data));
              safetyReportModelAsset.Length = length != null ? length.Data : null;
              SafetyReportModelAtribute workingPressure = safetyReportModelAsset.Attributes.FirstOrDefault(x => x.Description == "Working Pressure" && !string.IsNullOrEmpty(x.Data));
              safetyReportModelAsset.WorkingPressure = workingPressure != null ? workingPressure.Data : null;
              SafetyReportModelAtribute couplingA = safetyReportModelAsset.Attributes.FirstOrDefault(x => x.Description == "Coupling A" && !string.IsNullOrEmpty(x.Data));
              safetyReportModelAsset.CouplingA = couplingA != null ? couplingA.Data : null;
              SafetyReportModelAtribute couplingB = safetyReportModelAsset.Attributes.FirstOrDefault(x => x.Description == "Coupling B" && !string.IsNullOrEmpty(x.Data));
              safetyReportModelAsset.CouplingB = couplingB != null ? couplingB.Data : null;
              // Both values come from form fields looked up by these exact names. Each is null if
              // the field is absent or its value is null.
              safetyReportModelAsset.FormDetails.ReasonForFailure = form.GetFieldByName("Reason for failure if applicable")?.Value?.ToString();
              safetyReportModelAsset.FormDetails.Comments = form.GetFieldByName("Comments")?.Value?.ToString();
              safetyReportModelAssetList.Add(safetyReportModelAsset);
            }
          }
          // A group whose forms all lacked a matching asset is still added, with an empty
          // AssetList.
          detailModel.AssetList = safetyReportModelAssetList.ToArray();
          summarizedReportDetailModelList.Add(detailModel);
        }
      }
      // Details keep the sorted group order established by the order and PO loop above.
      summarizedReportModel.SummarizedDetails = summarizedReportDetailModelList.ToArray();
      return summarizedReportModel;
    }
  }
}
