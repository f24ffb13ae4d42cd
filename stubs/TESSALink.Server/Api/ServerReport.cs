// Part of the stand-in for the app's backend: its report engine (IReport, 007), plainly done: the
// data sources are rendered as CSV or as an HTML page of tables.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;

namespace TESSALink.Server
{
    public class ServerReport : IReport
    {
        public async Task<byte[]> Generate(string tenantId, string templateFileName, ReportOutputFormat reportType, params IReportDataSource[] dataSources)
        {
            var text = new StringBuilder();
            bool csv = reportType == ReportOutputFormat.csv;
            if (!csv && reportType != ReportOutputFormat.html)
            {
                throw new IgniteException($"Report format {reportType} is not rendered by this server; csv and html are.");
            }

            if (!csv)
            {
                text.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(templateFileName)).Append("</title></head><body>");
            }

            foreach (IReportDataSource source in dataSources ?? new IReportDataSource[0])
            {
                JToken data = source?.Data == null ? new JArray() : JToken.FromObject(source.Data, JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                JObject[] rows = (data is JArray array ? array.OfType<JObject>() : new[] { data as JObject }).Where(x => x != null).ToArray();
                string[] columns = rows.SelectMany(x => x.Properties().Where(p => p.Value is JValue).Select(p => p.Name)).Distinct().ToArray();

                if (csv)
                {
                    text.AppendLine(string.Join(",", columns.Select(Csv)));
                    foreach (JObject row in rows)
                    {
                        text.AppendLine(string.Join(",", columns.Select(c => Csv(row[c]?.ToString() ?? ""))));
                    }

                    continue;
                }

                text.Append("<h2>").Append(WebUtility.HtmlEncode(source?.Name ?? source?.ReportItemName ?? "")).Append("</h2><table><tr>");
                text.Append(string.Concat(columns.Select(c => "<th>" + WebUtility.HtmlEncode(c) + "</th>"))).Append("</tr>");
                foreach (JObject row in rows)
                {
                    text.Append("<tr>").Append(string.Concat(columns.Select(c => "<td>" + WebUtility.HtmlEncode(row[c]?.ToString() ?? "") + "</td>"))).Append("</tr>");
                }

                text.Append("</table>");
            }

            if (!csv)
            {
                text.Append("</body></html>");
            }

            return Encoding.UTF8.GetBytes(text.ToString());
        }

        /// <summary>
        /// The report templates this server holds are the files of its ReportTemplates folder.
        /// </summary>
        public async Task<byte[]> GetReportTemplateBytes(string tenantId, string templateFileName)
        {
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "ReportTemplates", System.IO.Path.GetFileName(templateFileName ?? string.Empty));
            if (System.IO.File.Exists(path))
            {
                return await System.IO.File.ReadAllBytesAsync(path);
            }

            throw new IgniteNotFoundException($"Report template {templateFileName} is not held by this server.");
        }

        private static string Csv(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
