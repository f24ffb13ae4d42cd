/*
 * Models a tenant's theme as a domain entity holding a banner logo, a SupportedTheme name, the
 * tenant reference and an array of ReportTemplate value objects, each with header and footer
 * logos. CreateDefault builds the starting theme with one template marked default. Later edits go
 * through the Change and Update methods, which return the same instance so calls chain. Template
 * ids are generated here as "reportTemplate::" plus a new GUID, both for the default template and
 * for templates passed in without an id.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Themes
{
    /// <summary>
    /// Id is the only property without Required; Theme fills it in for templates that arrive
    /// without one.
    /// </summary>
    public class ReportTemplate : ValueObject
    {
        private bool _defaultTemplate;
        private string _id;
        private string _nameCustomReport;
        private Ignite.Attachment _reportFooterLogo;
        private Ignite.Attachment _reportHeaderLogo;
        [Required]
        [JsonProperty("defaultTemplate")]
        public bool DefaultTemplate
        {
            get { return _defaultTemplate; }
            set { SetProperty(ref _defaultTemplate, value); }
        }
        [JsonProperty("id")]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }
        [Required]
        [JsonProperty("nameCustomReport")]
        public string NameCustomReport
        {
            get { return _nameCustomReport; }
            set { SetProperty(ref _nameCustomReport, value); }
        }
        [Required]
        [JsonProperty("reportFooterLogo")]
        public Attachment ReportFooterLogo
        {
            get { return _reportFooterLogo; }
            set { SetProperty(ref _reportFooterLogo, value); }
        }
        [Required]
        [JsonProperty("reportHeaderLogo")]
        public Attachment ReportHeaderLogo
        {
            get { return _reportHeaderLogo; }
            set { SetProperty(ref _reportHeaderLogo, value); }
        }
    }

    [SynchronizationMetadata]
    public class Theme : DomainEntity, ITheme
    {
        private Attachment _bannerLogo;
        private SupportedTheme _name;
        private ReportTemplate[] _reportTemplate;
        private string _tenantId;

        /// <summary>
        /// Code outside this assembly cannot call this constructor and uses CreateDefault instead.
        /// </summary>
        internal Theme() { }

        [Required]
        [JsonProperty("bannerLogo")]
        public Attachment BannerLogo
        {
            get { return _bannerLogo; }
            set { SetProperty(ref _bannerLogo, value); }
        }

        [Required]
        [JsonProperty("name")]
        public SupportedTheme Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// The array is serialized under the JSON key "themeReport", not under the property name.
        /// </summary>
        [Required]
        [JsonProperty("themeReport")]
        public ReportTemplate[] ReportTemplate
        {
            get { return _reportTemplate; }
            set { SetProperty(ref _reportTemplate, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenants.Tenant))]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        public static Theme CreateDefault(string tenantId)
        {
            // The banner and both report logos get fixed file names, and the theme name starts as
            // SmartDefault.
            return new Theme
            {
                BannerLogo = new Attachment { InternalName = "bannerLogo.png", Name = "bannerLogo.png" },
                Name = SupportedTheme.SmartDefault,
                TenantId = tenantId,
                ReportTemplate = CreateReportTemplateDefault()
            };
        }

        public Theme ChangeBannerLogo(Attachment bannerLogo)
        {
            BannerLogo = bannerLogo;
            return this;
        }

        public Theme ChangeTheme(SupportedTheme name)
        {
            Name = name;
            return this;
        }

        public Theme CreateReportTemplate(ReportTemplate[] reportTemplates)
        {
            // An empty input leaves the array as it is. Otherwise the current ReportTemplate must
            // be non-null, since ToList is called on it.
            if (reportTemplates.Any())
            {
                var listReportTemplates = ReportTemplate.ToList();

                foreach (ReportTemplate reportTemplate in reportTemplates)
                {
                    // Every incoming template gets a fresh id even if it already had one. The
                    // caller's objects are changed in place before being appended after the
                    // existing entries.
                    reportTemplate.Id = "reportTemplate::" + Guid.NewGuid().ToString();
                    listReportTemplates.Add(reportTemplate);
                }

                ReportTemplate = listReportTemplates.ToArray();
            }

            return this;
        }

        public Theme Update(ITheme theme)
        {
            if (theme == null)
            {
                throw new TESSALinkException(nameof(theme));
            }

            // Name, banner and templates are replaced in that order; TenantId is never taken from
            // the argument.
            return ChangeTheme(theme.Name)
                .ChangeBannerLogo(theme.BannerLogo)
                .UpdateReportTemplate(theme.ReportTemplate);
        }

        public Theme UpdateReportTemplate(ReportTemplate[] reportTemplate)
        {
            if (reportTemplate.Any())
            {
                // Templates without an id go to CreateReportTemplate as the same object
                // references, so they receive ids in place. For example, input [A with id "x", B
                // with null id] gives B a new id and leaves A alone.
                if (reportTemplate.Any(x => string.IsNullOrEmpty(x.Id)))
                {
                    CreateReportTemplate(
                        reportTemplate
                        .Where(x => string.IsNullOrEmpty(x.Id)).ToArray()
                    );
                }
            }
            // This replaces the list CreateReportTemplate appended to, so the result is exactly
            // the input templates, now all with ids. Earlier templates missing from the input are
            // dropped. A null argument throws inside Any before this point.
            ReportTemplate = reportTemplate.ToArray();
            return this;
        }

        private static ReportTemplate[] CreateReportTemplateDefault()
        {
            var reportTemplateBase = new ReportTemplate
            {
                NameCustomReport = "CustomReportDefault",
                Id = "reportTemplate::" + Guid.NewGuid().ToString(),
                DefaultTemplate = true,
                ReportHeaderLogo = new Attachment { InternalName = "reportHeaderLogo.png", Name = "reportHeaderLogo.png" },
                ReportFooterLogo = new Attachment { InternalName = "reportFooterLogo.png", Name = "reportFooterLogo.png" }
            };
            return new ReportTemplate[] { reportTemplateBase };
        }
    }
}
