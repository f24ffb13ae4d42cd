using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Themes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Themes
{
    /// <summary>
    /// Response shape of a tenant's theme: its name, banner logo and report templates.
    /// </summary>
    public class ThemeOutputMessage : Message<ThemeOutputMessage>, IThemeOutputMessage
    {
        [JsonProperty("bannerLogo")]
        public Attachment BannerLogo { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public SupportedTheme Name { get; set; }

        [JsonProperty("themeReport")]
        public ReportTemplate[] ReportTemplate { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Theme has no copy factory, so the default theme of the tenant supplies the instance and
        /// every field is then replaced by this message's value. The report templates are taken as
        /// sent, keeping their ids.
        /// </summary>
        public Theme ToTheme()
        {
            Theme theme = Theme.CreateDefault(TenantId)
                .ChangeTheme(Name)
                .ChangeBannerLogo(BannerLogo);
            theme.ReportTemplate = ReportTemplate;
            theme.Id = Id;
            return theme;
        }
    }
}
