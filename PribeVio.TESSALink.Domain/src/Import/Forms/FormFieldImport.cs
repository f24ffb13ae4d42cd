/*
 * Extends FormField with raw string values read from an import file, each stored through the
 * inherited SetProperty. All six are marked JsonIgnore, which keeps them out of Newtonsoft JSON
 * serialization. The form template import reads these strings and turns them into typed field
 * data.
 */
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Import.Forms
{
    public class FormFieldImport : FormField
    {
        #region Members

        private string _attributeDataType;
        private string _attributeName;
        private string _dataType;
        private string _dropDownValues;
        private string _fieldValue;
        private string _tagNames;

        #endregion

        #region Constructors

        public FormFieldImport()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Compared with an attribute's DataType.ToString() when an AttributeId is resolved.
        /// </summary>
        [JsonIgnore]
        public string AttributeDataType
        {
            get => _attributeDataType;
            set => SetProperty(ref _attributeDataType, value);
        }

        [JsonIgnore]
        public string AttributeName
        {
            get => _attributeName;
            set => SetProperty(ref _attributeName, value);
        }

        /// <summary>
        /// Parsed into FormFieldType ignoring case, with unknown text treated as Text.
        /// </summary>
        [JsonIgnore]
        public string DataType
        {
            get => _dataType;
            set => SetProperty(ref _dataType, value);
        }

        /// <summary>
        /// Values are separated by ';'.
        /// </summary>
        [JsonIgnore]
        public string DropDownValues
        {
            get => _dropDownValues;
            set => SetProperty(ref _dropDownValues, value);
        }

        [JsonIgnore]
        public string FieldValue
        {
            get => _fieldValue;
            set => SetProperty(ref _fieldValue, value);
        }

        [JsonIgnore]
        public string TagNames
        {
            get => _tagNames;
            set => SetProperty(ref _tagNames, value);
        }

        #endregion
    }
}
