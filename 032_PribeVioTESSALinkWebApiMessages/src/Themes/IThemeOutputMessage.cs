using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Themes;

namespace PribeVio.TESSALink.WebApi.Messages.Themes
{
    /// <summary>
    /// Response shape of a theme.
    /// </summary>
    public interface IThemeOutputMessage : IOutputMessage
    {
        Attachment BannerLogo { get; set; }
        SupportedTheme Name { get; set; }
        ReportTemplate[] ReportTemplate { get; set; }
        string TenantId { get; set; }
        Theme ToTheme();
    }
}
