using PribeVio.Ignite;
using PribeVio.Ignite.Measurements;

namespace PribeVio.TESSALink.Model.Reports.ReorderEmailReport
{
    /// <summary>
    /// An attribute of an asset in a reorder e-mail, with its value written out as text.
    /// </summary>
    public class ReorderEmailAttribute
    {
        public IdNameValueObject Attribute { get; set; }
        public MeasurementUnit? UnitOfMeasurement { get; set; }
        public string Value { get; set; }
    }
}
