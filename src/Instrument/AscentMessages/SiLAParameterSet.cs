using System.Xml;
using System.Xml.Serialization;

namespace Brimerel.MIP.Reader.AscentBase.Instrument.AscentMessages
{
    [XmlRoot("ParameterSet")]
    public class SiLAParameterSet
    {
        [XmlElement("Parameter")]
        public SiLAParameter[] Parameter { get; set; }
    }

    public class SiLAParameter
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// A double for a &lt;Double&gt; value, an XmlDocument for an &lt;Xml&gt; value.
        /// </summary>
        [XmlElement("Double", typeof(double))]
        [XmlElement("Xml", typeof(XmlDocument))]
        public object Item { get; set; }
    }
}
