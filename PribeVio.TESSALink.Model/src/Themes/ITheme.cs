using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Themes
{
    /// <summary>
    /// A tenant's visual theme: the app banner logo and the report templates (header and footer
    /// logos) used on certificates and reports.
    /// </summary>
    public interface ITheme : IAggregateRoot
    {
        Attachment BannerLogo { get; }
        SupportedTheme Name { get; }
        ReportTemplate[] ReportTemplate { get; }
    }
}
