/*
 * Builds a report of completed forms, grouped by work order and asset, and renders it through a
 * document template. Generate gathers forms from one of four sources and keeps only those with an
 * order. It then loads their assets and those assets' attributes, and picks a header logo from the
 * current theme. ConvertToReportData groups the forms by trimmed order and asset id and calls one
 * extractor per form title; each extractor reads named fields from named sections of the newest
 * matching form. One storage access token is created in Generate and passed down, so every image
 * URL in the report carries the same token.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Reports.CustomReport.Belvatec;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Belvatec
{
    /// <summary>
    /// Takes safety-report input parameters: they provide the search filters, the report template
    /// id and the output format used by Generate.
    /// </summary>
    public class HRReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IHRReportDomainService
    {
        #region constants

        /// <summary>
        /// Name under which the report model is registered as a data source when the template is
        /// rendered.
        /// </summary>
        private const string dataSourceName = "HRReport";

        #endregion

        #region private fields

        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        /// <summary>
        /// Form titles this report reads. On the search path they are an In filter, and in
        /// ConvertToReportData a title's position is the secondary sort key. The copies with a
        /// trailing space let the search match titles stored that way; the extractors compare
        /// trimmed titles instead.
        /// </summary>
        private readonly string[] reportTitles = { "CONTROL DE CALIDAD", "DIAGNOSTICO", "END", "MONTAJE", "PH", "PINTURA", "CONTROL DE CALIDAD ", "PINTURA " };

        #endregion

        #region public constructors

        public HRReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser,
            IFileDomainService fileDomainService, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) :
            base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template file that Generate renders.
            TemplateFileName = "HRReport.docx";
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
            // Only the attribute service proxy is resolved with the current application mode; the
            // other proxies are resolved without one.
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
        }

        #endregion

        #region public methods

        #region IReportDomainService implementation

        /// <summary>
        /// Form sources are tried in a fixed order: forms passed in, then form ids, then asset ids,
        /// and a search built from the input filters only when none of these is given. Only the
        /// search path restricts titles and enforces the size limit; forms from the other paths are
        /// used whatever their title.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            IAsset[] assets = new IAsset[] { };
            IForm[] forms = new IForm[] { };
            IAttribute[] attributes = new IAttribute[] { };
            string headerImage = null;


            //Get forms
            if (inputParameter.Forms != null && inputParameter.Forms.Length > 0)
            {
                forms = inputParameter.Forms;
            }
            else if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                forms = await _formDomainService.GetByIds(tenantId, inputParameter.Ids);
            }
            else if (inputParameter.AssetIds != null && inputParameter.AssetIds.Length > 0)
            {
                forms = await _formDomainService.GetByAssetIds(tenantId, inputParameter.AssetIds, true);
            }
            else
            {
                var exp = SafetyReportUtils.BuildSearchExpression(inputParameter);
                // Narrows the search to the titles this report reads, including the trailing-space
                // variants.
                exp.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
                int pageSizeLimit = 5000;
                exp.PageNumber = 1;
                // One row more than the limit is requested, so an oversized result can be
                // detected. For example, 5001 returned forms trigger the exception below, while
                // exactly 5000 do not.
                exp.PageSize = pageSizeLimit + 1;

                forms = await _formDomainService.Search(tenantId, exp, true, inputParameter.SearchAssetCurrentState);

                if (forms.Length > pageSizeLimit)
                {
                    throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
                }
            }

            //Filter by order
            forms = forms.Where(n => !string.IsNullOrEmpty(n.Order)).ToArray();

            //Get assets
            List<string> assetIds = forms.Where(n => n.Asset != null && !string.IsNullOrEmpty(n.Asset.Id)).Select(n => n.Asset.Id).Distinct().ToList();
            // Forms with no asset, or with an empty asset id, add nothing here. If none has an
            // asset, assets and attributes stay empty arrays, and ConvertToReportData produces no
            // rows.
            if (assetIds.Count > 0)
            {
                assets = await _assetDomainService.GetByIds(tenantId, assetIds.ToArray(), true, false, false);

                //Get attributes
                var attributeIds = new List<string>();
                // Attribute ids from all loaded assets are merged and then deduplicated, so each
                // attribute is fetched once.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n =>
                {
                    attributeIds.AddRange(n.Attributes.Select(x => x.Id));
                });
                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            //Generate Sas toke for images
            var sasToken = UnitOfWork.GetFileRepository<Ignite.Domain.Files.File>().GenerateSasToken();

            //Get current theme
            var theme = await _themeDomainService.GetCurrent(tenantId);
            // An explicit ReportTemplateId takes precedence over the theme's default template. The
            // header logo comes from whichever template is chosen; if none matches, no header
            // image is set.
            var reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            // The logo URL uses the same token as the asset and test chart images.
            if (reportTemplate != null)
                headerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl,  tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken);

            //Convert data base model to Report model
            HRReportModel reportData = await ConvertToReportData(tenantId, assets, forms, attributes, headerImage, sasToken);

            //Create the report

            ReportDataSource reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);
            // The model is wrapped in a single data source named by dataSourceName and rendered in
            // the requested output format; the rendered file's bytes are returned.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { reportDataSource });
        }
        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// Page-number flags come from tenant preferences. Each (trimmed order, asset id) pair
        /// whose asset was loaded adds one row to AssetList.
        /// </summary>
        private async Task<HRReportModel> ConvertToReportData(string tenantId, IAsset[] assets, IForm[] forms, IAttribute[] attributes, string headerImage, string sasToken)
        {
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            var reportData = new HRReportModel()
            {
                HeaderImage = headerImage,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            var assetList = new List<HRReportAssetModel>();
            // Sorts by trimmed order, then by the title's index in reportTitles (an unlisted title
            // gets -1 and sorts first), then by completion date. GroupBy keeps the order in which
            // keys first appear, so groups follow the work order. Inside a group the forms are
            // re-sorted newest first; that sort is stable, so forms with equal dates keep their
            // title order. For example, two PH forms for one asset under order A come out with the
            // later one first, and GetPHForm picks it.
            var assetFormsList = forms.OrderBy(x => x.Order?.Trim())
                .ThenBy(c => reportTitles.ToList().IndexOf(c.ReportTitle))
                .ThenBy(c => c.CompletedDate)
                .GroupBy(x => new { Order = x.Order?.Trim(), Id = x.Asset?.Id })
                .Select(x => new { x.Key.Id, Forms = x.OrderByDescending(a => a.CompletedDate), x.Key.Order });

            foreach (var assetFormList in assetFormsList)
            {
                // A group keyed by a null asset id matches no loaded asset, so asset stays null
                // and the group is skipped below.
                var asset = (Asset)assets.FirstOrDefault(c => ((DomainEntity)c).Id.Equals(assetFormList.Id));
                var assetForms = assetFormList.Forms.ToList();
                var order = assetFormList.Order;

                // Groups whose asset was not loaded produce no row.
                if (asset != null && assetForms.Any())
                {
                    // Identifying fields come from the asset; the per-title section models come
                    // from this group's forms.
                    var assetModel = new HRReportAssetModel()
                    {
                        Customer = asset.Owner?.Name,
                        WorkOrder = order,
                        District = asset.Location?.Name,
                        Manufacturer = asset.Manufacturer?.Name,

                        Description = asset.Description,
                        CustomerPartNum = asset.Number,
                        ManufacturerSN = asset.SerialNumber,
                        manufacturerPartNumber = asset.PartNumber,
                        GroupId = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Group ID", false),
                        FinalInspector = assetForms.Any() ? assetForms.OrderBy(n => n.CompletedDate).Last().PerformedBy : string.Empty,
                        AssetImage = asset.Image != null && asset.Image.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, asset.TenantId, asset.Image.InternalName, sasToken) : string.Empty,

                        Diagnostico = GetDiagnosticoForm(assetForms),
                        ControlCalidad = GetControlCalidadForm(assetForms),
                        END = GetENDForm(assetForms),
                        Montaje = GetMontajeForm(assetForms),
                        PH = await GetPHForm(assetForms, sasToken),
                        Pintura = GetPinturaForm(assetForms)
                    };

                    assetList.Add(assetModel);
                }
            }

            reportData.AssetList = assetList.ToArray();


            return reportData;
        }

        /// <summary>
        /// Takes the first form whose trimmed title matches. Because the caller passes the forms
        /// newest first, this is the most recent one.
        /// </summary>
        private HRReportControlCalidadModel GetControlCalidadForm(List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle?.Trim() == "CONTROL DE CALIDAD");
            var formControlCalidadModel = new HRReportControlCalidadModel();

            if (form != null)
            {
                // Turns the status enum value into the text of the EnumMember attribute on its
                // declaration: it finds the field named like the value and casts that field's
                // first custom attribute. This requires each status member to carry
                // EnumMemberAttribute as its first attribute; otherwise the cast or the lookup
                // throws.
                string result = ((EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;

                // Both values are read from the same section. If the section is missing,
                // FirstOrDefault passes null to the helper.
                formControlCalidadModel.ControlCalidadEnd = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "CONTROL DE CALIDAD FINAL INDIVIDUAL"), "END");
                formControlCalidadModel.ControlCalidadFinalInd = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "CONTROL DE CALIDAD FINAL INDIVIDUAL"), "CONTROL DE CALIDAD FINAL INDIVIDUAL");

                formControlCalidadModel.Result = result;
                formControlCalidadModel.ReportName = "CONTROL DE CALIDAD";
            }
            return formControlCalidadModel;
        }

        /// <summary>
        /// Same pattern as GetControlCalidadForm: it uses the newest form titled "DIAGNOSTICO", and
        /// each field comes from its own named section.
        /// </summary>
        private HRReportDiagnosticoModel GetDiagnosticoForm(List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle?.Trim() == "DIAGNOSTICO");
            var formDiagnosticoModel = new HRReportDiagnosticoModel();

            if (form != null)
            {
                // Status label resolved the same way as in GetControlCalidadForm.
                string result = ((EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;

                formDiagnosticoModel.CheckeoCodigos = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "CHEQUEO CÓDIGOS"), "CHEQUEO CÓDIGOS DE PRODUCTO");
                formDiagnosticoModel.CompHojaDiagnostico = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "COMPLETO HOJA DE DIAGNOSTICO"), "COMPLETO HOJA DE DIAGNOSTICO");
                formDiagnosticoModel.Fotografia = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "FOTOGRAFIA"), "TOMO FOTOGRAFIA COMPONENTES");
                formDiagnosticoModel.NumeroZdiag = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "NUMERO DE ZDIAG"), "NUMERO ZDIAG");
                formDiagnosticoModel.NivelDiagnostico = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "NIVEL DE DIAGNOSTICO"), "NIVEL N:");

                formDiagnosticoModel.Result = result;
                formDiagnosticoModel.ReportName = "DIAGNOSTICO";
            }
            return formDiagnosticoModel;
        }

        /// <summary>
        /// Extractor for forms titled "END"; all of its fields live in one section.
        /// </summary>
        private HRReportENDModel GetENDForm(List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle?.Trim() == "END");
            var formENDModel = new HRReportENDModel();

            if (form != null)
            {
                string result = ((EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;

                // All three values share this section, so it is looked up once.
                var sectionVigencia = form.FormSections.FirstOrDefault(x => x.Name == "VIGENCIA END");
                formENDModel.VigenciaEnd = SafetyReportUtils.GetValueByFormFieldName(sectionVigencia, "VIGENCIA END");
                formENDModel.FechaEnsayo = SafetyReportUtils.GetValueByFormFieldName(sectionVigencia, "FECHA DE ENSAYO");
                formENDModel.NumeroEnsayo = SafetyReportUtils.GetValueByFormFieldName(sectionVigencia, "NUMERO DEL ENSAYO");

                formENDModel.Result = result;
                formENDModel.ReportName = "END";
            }
            return formENDModel;
        }

        /// <summary>
        /// Extractor for forms titled "MONTAJE". Three of its fields are read from the same
        /// "ACUÑADO" section.
        /// </summary>
        private HRReportMontajeModel GetMontajeForm(List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle?.Trim() == "MONTAJE");
            var formMontajeModel = new HRReportMontajeModel();

            if (form != null)
            {
                string result = ((EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;

                formMontajeModel.NumeroOrdem = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "NUMERO ZREP"), "NUMERO DE ORDEN");
                formMontajeModel.CoincideEncabezado = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "CONTROL DE INTERNOS OT"), "COINCIDE CON ENCABEZADO");
                formMontajeModel.TrimAcunadoCuerpoSombrero = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "ACUÑADO"), "TRIM ACUÑADO CUERPO Y SOMBRERO");
                formMontajeModel.LoteAcunadoCuerpoSombrero = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "ACUÑADO"), "LOTE ACUÑADO CUERPO Y SOMBRERO");
                formMontajeModel.AssyCuerpo = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "ACUÑADO"), "ASSY EN CUERPO");
                formMontajeModel.PassaDrift = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "DRIFT"), "PASA DRIFT");

                formMontajeModel.Result = result;
                formMontajeModel.ReportName = "MONTAJE";
            }
            return formMontajeModel;
        }

        /// <summary>
        /// Besides the field values, chooses a test chart image from the form's attachments. That
        /// step runs only when the form has attachments and a matching attachment label exists.
        /// </summary>
        private async Task<HRReportPHModel> GetPHForm(List<IForm> assetForms, string sasToken)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle?.Trim() == "PH");
            var formPHModel = new HRReportPHModel();

            if (form != null)
            {
                string result = ((EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;

                // Most of the values come from the "Testbench Fields" section; the grease and
                // drift answers come from their own sections.
                formPHModel.RangoPh = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "Testbench Fields"), "Rango de PH");
                formPHModel.PressionEnsayo = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "Testbench Fields"), "Presión de Ensayo");
                formPHModel.MaxPressionEnsayo = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "Testbench Fields"), "Max. Presión de Ensayo");
                formPHModel.TiempoEnsayo = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "Testbench Fields"), "Tiempo de Ensayo");
                formPHModel.SeEngrasso = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "ENGRASE"), "SE ENGRASO?");
                formPHModel.PassaDrift = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "DRIFT"), "PASA DRIFT");
                formPHModel.Temperatura = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "Testbench Fields"), "Temperatura en el Momento de la Inspección");

                formPHModel.Result = result;
                formPHModel.ReportName = "PH";

                if(form.Attachments != null)
                {
                    // Searches with Tenant.Any and filters to labels that have no tenant or the
                    // form's tenant. The label name must equal "test chart" after lower-casing and
                    // trimming. If several labels match, the first one returned is used.
                    var attachmentLabel = (await _attachmentLabelDomainService.Search(Tenant.Any, n => (n.TenantId == null || n.TenantId == ((Form)form).TenantId) && n.Name.ToLower().Trim() == "test chart")).FirstOrDefault();
                    if (attachmentLabel != null)
                    {
                        Attachment attachment = null;

                        //Get image attachment
                        try
                        {
                            // Preferred chart: the newest attachment that has this label and an
                            // effective date, whose name ends in ".jpg" and does not contain
                            // "enhanced". Both name checks ignore case.
                            attachment = form.Attachments.Where(n => n != null && n.EffectiveDate != null && n.Name != null && n.Name.ToLowerInvariant().EndsWith(".jpg") && !n.Name.ToLowerInvariant().Contains("enhanced") && n.AttachmentLabelId == ((DomainEntity)attachmentLabel).Id).OrderByDescending(n => n.EffectiveDate.Value).FirstOrDefault();
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        // Fallback when no labelled image qualifies: the first attachment whose
                        // name contains the work order, ignoring case, and ends with ".jpg". This
                        // suffix test is case-sensitive.
                        if (attachment == null && form.Order != null)
                        {
                            attachment = form.Attachments.FirstOrDefault(n => n != null && n.Name != null && n.Name.ToLowerInvariant().Contains(form.Order.ToLowerInvariant()) && n.Name.EndsWith(".jpg"));
                        }

                        // TestChart stays empty when no attachment was chosen or it has no
                        // internal name. The URL is built with the form's tenant, not the asset's.
                        formPHModel.TestChart = attachment != null && attachment.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, ((Form)form).TenantId, attachment.InternalName, sasToken) : string.Empty;
                    }
                }

            }
            return formPHModel;
        }

        /// <summary>
        /// Extractor for forms titled "PINTURA". As with the others, its model keeps its defaults
        /// when no such form is in the group.
        /// </summary>
        private HRReportPinturaModel GetPinturaForm(List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle?.Trim() == "PINTURA");
            var formPinturaModel = new HRReportPinturaModel();

            if (form != null)
            {
                // Status label resolved the same way as in GetControlCalidadForm.
                string result = ((EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;

                formPinturaModel.IndicacionTapaEngrassador = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "INDICACION TAPA ENGRASADOR"), "INDICACION TAPA ENGRASADOR");
                formPinturaModel.MedidaPassaje = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "MEDIDA PASAJE"), "MEDIDA PASAJE");
                formPinturaModel.NumeroVueltas = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "NUMERO DE VUELTAS"), "NUMERO DE VUELTAS");
                formPinturaModel.PesoPintado = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "NUMERO DE ZDIAG"), "NUMERO ZDIAG");
                formPinturaModel.PinturaMateriales = SafetyReportUtils.GetValueByFormFieldName(form.FormSections.FirstOrDefault(x => x.Name == "PINTURA"), "PINTURA EN MATERIALES");


                formPinturaModel.Result = result;
                formPinturaModel.ReportName = "PINTURA";
            }
            return formPinturaModel;
        }
        #endregion
    }
}
