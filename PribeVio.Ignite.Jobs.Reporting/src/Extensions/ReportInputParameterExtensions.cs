/*
 * Maps each ReportOutputFormat value to the MIME content type that report jobs store on the
 * attachment they publish.
 */
namespace PribeVio.Ignite.Jobs.Reporting.Extensions;

public static class ReportInputParameterExtensions
{
    #region Methods 
    public static string ToContentTypeString(this ReportOutputFormat reportOutputFormat)
    {
        switch (reportOutputFormat)
        {
            case ReportOutputFormat.csv:
                return "text/csv";
            case ReportOutputFormat.docx:
                return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            case ReportOutputFormat.html:
                return "text/html";
            case ReportOutputFormat.pdf:
                return "application/pdf";
            case ReportOutputFormat.rtf:
                return "application/rtf";
            case ReportOutputFormat.xlsx:
                return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // Any value outside the six listed formats, such as an undefined number cast to the
            // enum, throws IgniteException instead of falling back to a default type.
            default:
                throw new IgniteException("Invalid content type.");
        }
    } 
    #endregion
}
