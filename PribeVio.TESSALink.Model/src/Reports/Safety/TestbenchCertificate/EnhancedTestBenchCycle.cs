/*
 * Maps one record per cycle of an enhanced test bench run, with times, pressures and a result. All
 * values are strings, and each is named for both Newtonsoft JSON and XmlSerializer, so the same
 * object can be read from XML and written to JSON. ArrayOfEnhancedTestBenchCycle is the XML root
 * that holds the list of cycles.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate
{
    /// <summary>
    /// One test bench cycle. Pressures and times stay as text, so any comparison with MinAllowable
    /// needs parsing first.
    /// </summary>
    [XmlRoot(ElementName = "IC_EnhancedTestBenchCycle")]
    public class EnhancedTestBenchCycle
    {

        [JsonProperty("cycleResult")]
        [XmlElement(ElementName = "CycleResult")]
        public string CycleResult { get; set; }

        [JsonProperty("endHoldTime")]
        [XmlElement(ElementName = "EndHoldTime")]
        public string EndHoldTime { get; set; }

        [JsonProperty("endTime")]
        [XmlElement(ElementName = "EndTime")]
        public string EndTime { get; set; }

        [JsonProperty("minAllowable")]
        [XmlElement(ElementName = "MinAllowable")]
        public string MinAllowable { get; set; }

        [JsonProperty("minPressure")]
        [XmlElement(ElementName = "MinPressure")]
        public string MinPressure { get; set; }

        [JsonProperty("peakHeader")]
        [XmlElement(ElementName = "PeakHeader")]
        public string PeakHeader { get; set; }

        [JsonProperty("peakPressure")]
        [XmlElement(ElementName = "PeakPressure")]
        public string PeakPressure { get; set; }

        [JsonProperty("pressureAtHoldTime")]
        [XmlElement(ElementName = "PressureAtHoldTime")]
        public string PressureAtHoldTime { get; set; }

        [JsonProperty("startTime")]
        [XmlElement(ElementName = "StartTime")]
        public string StartTime { get; set; }
    }

    /// <summary>
    /// XML root wrapping the cycle list, with the root element name given explicitly.
    /// </summary>
    [XmlRoot(ElementName = "ArrayOfIC_EnhancedTestBenchCycle")]
    public class ArrayOfEnhancedTestBenchCycle
    {

        /// <summary>
        /// Each cycle is a direct IC_EnhancedTestBenchCycle child of the root. The list is null
        /// until something assigns it.
        /// </summary>
        [JsonProperty("enhancedTestBenchCycle")]
        [XmlElement(ElementName = "IC_EnhancedTestBenchCycle")]
        public List<EnhancedTestBenchCycle> EnhancedTestBenchCycle { get; set; }

        /// <summary>
        /// Bound as an attribute in the xmlns namespace, so it maps to the root's xmlns:xsd
        /// declaration as a plain string. Xsi does the same for xmlns:xsi.
        /// </summary>
        [JsonProperty("xsd")]
        [XmlAttribute(AttributeName = "xsd", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsd { get; set; }

        [JsonProperty("xsi")]
        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }
    }

}
