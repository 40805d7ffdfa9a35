/*
 * Shape of an instrument report for XmlSerializer: report sections, each with a header attribute
 * and Property children that carry name and value attributes.
 */
using System.Xml.Serialization;

namespace Brimerel.MIP.Reader.AscentBase.Instrument.AscentMessages
{
    public class InstrumentReport
    {
        [XmlElement]
        public InstrumentReportReportSection[] ReportSection { get; set; }
    }

    public class InstrumentReportReportSection
    {
        [XmlElement]
        public InstrumentReportReportSectionProperty[] Property { get; set; }

        /// <summary>
        /// The lowercase property names match the attribute names used in the report XML.
        /// </summary>
        [XmlAttribute]
        public string header { get; set; }
    }

    public class InstrumentReportReportSectionProperty
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string value { get; set; }
    }
}
