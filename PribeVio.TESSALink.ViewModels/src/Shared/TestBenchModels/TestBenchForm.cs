/*
 * JSON view of a domain form. The form constructor copies the header fields and converts each
 * section and its fields. The parameterless constructor lets Json.NET build an empty instance to
 * fill from JSON.
 */
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class TestBenchForm
    {
        public TestBenchForm(Form form)
        {
            CompletedDate = form.CompletedDate;
            CustPO = form.CustPO;
            Order = form.Order;
            FormSections = ConvertTLFormSectionToFormSection(form.FormSections);
            ModifiedDate = form.ModifiedDate;
            Name = form.Name;
            Status = form.Status;
        }

        public TestBenchForm() { }

        [JsonProperty("completedDate")]
        public DateTime? CompletedDate { get; set; }
        /// <summary>
        /// Serialized as custPo, which differs in case from the property name.
        /// </summary>
        [JsonProperty("custPo")]
        public string CustPO { get; set; }
        [JsonProperty("formSections")]
        public FormSection[] FormSections { get; set; }
        [JsonProperty("modifiedDate")]
        public DateTime? ModifiedDate { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("order")]
        public string Order { get; set; }
        [JsonProperty("status")]
        public FormStatus Status { get; set; }

        /// <summary>
        /// Builds new section and field objects, copying each field's properties including Type.
        /// For example, two sections of three fields each give two sections of three fields each.
        /// Arrays such as DefaultValues and Tags are assigned by reference, not cloned, and a null
        /// FormSections or FormFields makes Select throw.
        /// </summary>
        private FormSection[] ConvertTLFormSectionToFormSection(Model.Forms.FormSection[] formSections)
        {
            return formSections.Select(formSection => new FormSection()
            {
                FormFields = formSection.FormFields.Select(x => new FormField
                {
                    DefaultValues = x.DefaultValues,
                    DisplayText = x.DisplayText,
                    Id = x.Id,
                    IsPassFail = x.IsPassFail,
                    IsRequired = x.IsRequired,
                    Name = x.Name,
                    Notes = x.Notes,
                    Tags = x.Tags,
                    Value = x.Value,
                    Type = x.Type
                }).ToArray(),
                Name = formSection.Name

            }).ToArray();
        }
    }
}
