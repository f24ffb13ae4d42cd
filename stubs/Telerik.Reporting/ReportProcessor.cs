// Stands in for Telerik Reporting, the report engine behind IReport (PribeVio.Ignite.Jobs.Reporting) that renders the .trdp templates, plainly
// done: the data sources are rendered as CSV, as an HTML page of tables or as a PDF listing their values. The server
// stand-in and the app's ReportService both hand their reports to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;

namespace Telerik.Reporting.Processing
{
    public class ReportProcessor : IReport
    {
        public async Task<byte[]> Generate(string tenantId, string templateFileName, ReportOutputFormat reportType, params IReportDataSource[] dataSources)
        {
            if (reportType == ReportOutputFormat.pdf)
            {
                return Pdf(templateFileName, dataSources);
            }

            var text = new StringBuilder();
            bool csv = reportType == ReportOutputFormat.csv;
            if (!csv && reportType != ReportOutputFormat.html)
            {
                throw new IgniteException($"Report format {reportType} is not rendered by this engine; csv, html and pdf are.");
            }

            if (!csv)
            {
                text.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(templateFileName)).Append("</title></head><body>");
            }

            foreach (IReportDataSource source in dataSources ?? new IReportDataSource[0])
            {
                JToken data = Json(source);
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
        /// The report templates held are the files of the ReportTemplates folder beside the program: the
        /// server's; the device holds none.
        /// </summary>
        public async Task<byte[]> GetReportTemplateBytes(string tenantId, string templateFileName)
        {
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "ReportTemplates", System.IO.Path.GetFileName(templateFileName ?? string.Empty));
            if (System.IO.File.Exists(path))
            {
                return await System.IO.File.ReadAllBytesAsync(path);
            }

            throw new IgniteNotFoundException($"Report template {templateFileName} is not held here.");
        }

        /// <summary>
        /// A source's data as JSON; its data selector (a JSON path such as "$.data.assetList") picks the
        /// part the template binds, as the engine's JSON data source does.
        /// </summary>
        private static JToken Json(IReportDataSource source)
        {
            JToken data = source?.Data == null ? new JArray() : JToken.FromObject(source.Data, JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            return string.IsNullOrEmpty(source?.DataSelector) ? data : data.SelectToken(source.DataSelector) ?? new JArray();
        }

        /// <summary>
        /// One line per value of each data source (nested records and lists indented under their
        /// name), laid out top to bottom on as many A4 pages as they need.
        /// </summary>
        private static byte[] Pdf(string templateFileName, IReportDataSource[] dataSources)
        {
            var lines = new List<(int Indent, string Text)>();
            foreach (IReportDataSource source in dataSources ?? new IReportDataSource[0])
            {
                lines.Add((0, source?.Name ?? source?.ReportItemName ?? ""));
                Lines(Json(source), 1, lines);
            }

            using var document = new PdfSharpCore.Pdf.PdfDocument();
            document.Info.Title = templateFileName;
            var title = new PdfSharpCore.Drawing.XFont("DejaVu Sans", 14, PdfSharpCore.Drawing.XFontStyle.Bold);
            var font = new PdfSharpCore.Drawing.XFont("DejaVu Sans", 9);
            PdfSharpCore.Drawing.XGraphics graphics = null;
            double y = double.MaxValue;
            foreach ((int indent, string text) in lines)
            {
                if (y > 800)
                {
                    graphics?.Dispose();
                    graphics = PdfSharpCore.Drawing.XGraphics.FromPdfPage(document.AddPage());
                    graphics.DrawString(templateFileName, title, PdfSharpCore.Drawing.XBrushes.Black, 40, 50);
                    y = 80;
                }

                graphics.DrawString(text.Length > 110 ? text.Substring(0, 110) : text, font, PdfSharpCore.Drawing.XBrushes.Black, 40 + indent * 12, y);
                y += 13;
            }

            graphics?.Dispose();
            using var output = new MemoryStream();
            document.Save(output, false);
            return output.ToArray();
        }

        private static void Lines(JToken token, int indent, List<(int Indent, string Text)> lines)
        {
            IEnumerable<(string Name, JToken Value)> items = token is JObject record ? record.Properties().Select(x => (x.Name, x.Value))
                : token is JArray list ? list.Select((x, i) => ($"{i + 1}.", x)) : Enumerable.Empty<(string, JToken)>();
            foreach ((string name, JToken value) in items)
            {
                if (value is JValue plain)
                {
                    lines.Add((indent, $"{name}: {plain}"));
                }
                else
                {
                    lines.Add((indent, name));
                    Lines(value, indent + 1, lines);
                }
            }
        }

        private static string Csv(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
