/*
 * Extends the form template model with two import-only values: a list of section rows and a single
 * tag names string. Both are stored through SetProperty and are left out of JSON serialization.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Domain.Import.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Domain.Import.FormTemplates
{
    public class FormTemplateImport : Model.FormTemplates.FormTemplate
    {
        private List<FormSectionImport> _sections;
        private string _tagNames;

        public FormTemplateImport()
        {

        }

        /// <summary>
        /// The attribute names the dotted column paths, from Section.Name down to
        /// Section.Field.AttributeDataType, that are grouped under this section list.
        /// </summary>
        [JsonIgnore]
        [ImportGroup(new[] { "Section.Name", "Section.Field.Name", "Section.Field.TagNames", "Section.Field.Diagram.Name", "Section.Field.IsPassFail",
        "Section.Field.IsRequired", "Section.Field.DataType", "Section.Field.DropDownValues", "Section.Field.AttributeName", "Section.Field.AttributeDataType" })]
        public List<FormSectionImport> ImportSections
        {
            get
            {
                return _sections;
            }
            set
            {
                SetProperty(ref _sections, value);
            }
        }

        /// <summary>
        /// The tag names are held as one string, and nothing here splits them into separate names.
        /// </summary>
        [JsonIgnore]
        public string TagNames
        {
            get
            {
                return _tagNames;
            }
            set
            {
                SetProperty(ref _tagNames, value);
            }
        }
    }
}
