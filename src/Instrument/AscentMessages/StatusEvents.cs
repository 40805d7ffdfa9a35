/*
 * Status event payloads that XmlSerializer writes as root elements in one status event namespace,
 * each carrying a timestamp attribute.
 */
using System;
using System.Xml.Serialization;

namespace Brimerel.MIP.Reader.AscentBase.Instrument.AscentMessages
{
    [XmlRoot(Namespace = StatusEventNamespace.Name)]
    public class TemperatureEvent
    {
        [XmlAttribute]
        public double Temperature { get; set; }

        [XmlAttribute]
        public DateTime TimeStamp { get; set; }
    }

    [XmlRoot(Namespace = StatusEventNamespace.Name)]
    public class BeamValidationEvent
    {
        [XmlAttribute]
        public bool SmallBeam { get; set; }

        [XmlAttribute]
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// Both event roots share this namespace, and SerializeObject registers it as the default,
    /// unprefixed namespace.
    /// </summary>
    internal static class StatusEventNamespace
    {
        public const string Name = "http://tempuri.org/AscentStatusEventSchema.xsd";
    }
}
