/*
 * Pairs certificates with a form in the JSON shape and maps the form's sections back onto a domain
 * form.
 */
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class DesktopModel
    {
        [JsonProperty("certificates")]
        public Certificate[] Certificates { get; set; }
        [JsonProperty("form")]
        public TestBenchForm Form { get; set; }

        /// <summary>
        /// Overwrites the given form's FormSections with new domain sections built from this.Form,
        /// leaves its other properties alone and returns the same instance. Only the listed field
        /// properties are copied, and Notes is turned into a string, or null when absent.
        /// </summary>
        public Form DesktopModelToForm(Form form)
        {
            form.FormSections = this.Form.FormSections.Select(x => new Model.Forms.FormSection()
            {
                FormFields = x.FormFields.Select(y => new Model.Forms.FormField
                {
                    DefaultValues = y.DefaultValues,
                    DisplayText = y.DisplayText,
                    Id = y.Id,
                    IsPassFail = y.IsPassFail,
                    IsRequired = y.IsRequired,
                    Name = y.Name,
                    Notes = y.Notes?.ToString(),
                    Tags = y.Tags,
                    Value = y.Value,
                }).ToArray(),
                Name = x.Name
            }).ToArray();

            return form;
        }
    }
}
