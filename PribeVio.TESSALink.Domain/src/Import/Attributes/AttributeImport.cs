/*
 * Adds a TypeName string to the attribute model; verification checks it against AttributeDataType
 * member names and, when it matches, parses it into DataType.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Attributes;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Domain.Import.Attributes
{
    public class AttributeImport : Model.Attributes.Attribute
    {
        private string _typeName;

        public AttributeImport() {}
        
        [ImportGroup("DataType")]
        public string TypeName {
            get { return _typeName; }
            set { SetProperty(ref _typeName, value);}
        }
    }
}
