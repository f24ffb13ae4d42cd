/*
 * Groups the form fields of one section and summarizes their state. Building from a template
 * section creates one new FormField per template field, in template order. The three Has flags are
 * not kept current on their own: UpdateFieldsBasedProperties must be called after field values,
 * signatures or the field list change, and it recomputes all of them from FormFields.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.FormTemplates;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.TESSALink.Model.Forms
{
    public class FormSection : ValueObject
    {
        private FormField[] _formFields;
        private bool _hasFailedField;
        private bool _hasMissingRequiredField;
        private bool _hasOnlyNonRequiredMissingField;
        private bool _isExpanded = true;
        private string _name;

        public FormSection()
        { }

        public FormSection(FormTemplateSection formTemplateSection)
        {
            Name = formTemplateSection.Name;

            var formFields = new List<FormField>();
            foreach (var formTemplateField in formTemplateSection.FormTemplateFields)
            {
                formFields.Add(new FormField(formTemplateField));
            }
            FormFields = formFields.ToArray();
        }

        [JsonProperty("formFields")]
        public FormField[] FormFields
        {
            get
            {
                // Never null: an unset array reads as empty, so the queries below need no null
                // check.
                return _formFields ?? new FormField[0];
            }
            set
            {
                SetProperty(ref _formFields, value);
            }
        }

        [JsonIgnore]
        public bool HasFailedField
        {
            get
            {
                return _hasFailedField;
            }
            private set
            {
                SetProperty(ref _hasFailedField, value);
            }
        }

        [JsonIgnore]
        public bool HasMissingRequiredField
        {
            get
            {
                return _hasMissingRequiredField;
            }
            private set
            {
                SetProperty(ref _hasMissingRequiredField, value);
            }
        }

        /// <summary>
        /// Unlike the two flags above it, this one has no JsonIgnore and a public setter, so
        /// Json.NET writes and reads it under its own name; UpdateFieldsBasedProperties still
        /// overwrites it.
        /// </summary>
        public bool HasOnlyNonRequiredMissingField
        {
            get
            {
                return _hasOnlyNonRequiredMissingField;
            }
            set
            {
                SetProperty(ref _hasOnlyNonRequiredMissingField, value);
            }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                SetProperty(ref _isExpanded, value);
            }
        }

        [JsonProperty("name")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public void UpdateFieldsBasedProperties()
        {
            // A pass/fail field counts as failed when its value equals the second default value;
            // fields with fewer than two default values are never counted.
            HasFailedField = FormFields.Any(n => n.IsPassFail &&
                n.DefaultValues != null &&
                n.DefaultValues.Length > 1 &&
                n.Value?.ToString() == n.DefaultValues[1]);

            // A required field is missing when its Value text is empty, or, for a Signature field,
            // when its signature has no InternalName; a signature field's Value is not looked at.
            HasMissingRequiredField = FormFields.Any(n => n.IsRequired &&
                    ((n.Type != FormFieldType.Signature && string.IsNullOrEmpty(n.Value?.ToString())) ||
                    (n.Type == FormFieldType.Signature && string.IsNullOrEmpty(n.Signature?.InternalName))));

            // Set only when no required field is missing yet some field, required or not, is empty
            // by the same test; one empty required field makes this false, while a filled required
            // field beside an empty optional one makes it true.
            HasOnlyNonRequiredMissingField = !HasMissingRequiredField &&
                FormFields.Any(n => (n.Type != FormFieldType.Signature && string.IsNullOrEmpty(n.Value?.ToString())) ||
                    (n.Type == FormFieldType.Signature && string.IsNullOrEmpty(n.Signature?.InternalName)));
        }

        /// <summary>
        /// The value of the section's field of that name as text; null when the section has no
        /// such field or the field is empty.
        /// </summary>
        public string GetValueByFormFieldName(string formFieldName)
        {
            // Names compare with case-sensitive ordinal equality, and when two fields share a name
            // the first in array order wins.
            return FormFields?.FirstOrDefault(n => n.Name == formFieldName)?.Value?.ToString();
        }

        /// <summary>
        /// The signature of the section's field of that name; null when there is no such field.
        /// </summary>
        public Attachment GetSignatureByFormFieldName(string formFieldName)
        {
            return FormFields?.FirstOrDefault(n => n.Name == formFieldName)?.Signature;
        }
    }
}
