/*
 * Maps a pressure test XML document for XmlSerializer: a TestDocument root holding a header
 * element, which holds a testNumber element. XmlSerializer skips any other elements by default.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo.PressureTestForm
{
    [XmlRoot(ElementName = "TestDocument")]
    public class XmlPressureTest : ValueObject
    {
        [XmlElement(ElementName = "header")]
        public XmlPressureTestHeader Header { get; set; }
    }

    public class XmlPressureTestHeader : ValueObject
    {
        [XmlElement(ElementName = "testNumber")]
        public string TestNumber { get; set; }
    }
}
