/*
 * Extends the form section model with a single FormFieldImport, read and written through
 * SetProperty.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Import.Forms
{
    public class FormSectionImport : FormSection
    {
        private FormFieldImport _field;

        public FormSectionImport() : base() {}
        
        /// <summary>
        /// One field rather than a list is held; its ImportGroup paths include the nested
        /// Constraint.Expression and Constraint.Message entries.
        /// </summary>
        [ImportGroup("Field.Name", 
                     "Field.DataType", 
                     "Field.Minimum",
                     "Field.Maximum",
                     "Field.DropDownValues",
                     "Field.Constraint.Expression",
                     "Field.Constraint.Message")]
        public FormFieldImport Field {
            get { return _field; }
            set { SetProperty(ref _field, value);}
        }
    }
}
