/*
 * Pairs a field name with the values to filter on, stored as a list of objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public class SelectiveSynchronizationParameter
    {
        public SelectiveSynchronizationParameter()
        {
        }

        public SelectiveSynchronizationParameter(string fieldName, List<object> value)
        {
            this.FieldName = fieldName;
            this.Value = value;
        }

        public SelectiveSynchronizationParameter(string fieldName, List<string> value)
        {
            this.FieldName = fieldName;
            // The string values are copied into a new object list; a null list makes Cast throw
            // ArgumentNullException.
            this.Value = value.Cast<object>().ToList();
        }

        public string FieldName { get; set; }
        public List<object> Value { get; set; }
    }
}
