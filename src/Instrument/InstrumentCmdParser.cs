/*
 * Builds and parses the XML payloads of the reader's commands. Configuration payloads and
 * set-configuration payloads share one FilterPair and Dispenser format: parsing goes through
 * Helpers.ConvertFromXml, and writing mirrors that format attribute by attribute. The device
 * description is written directly, and the report is passed through unchanged. Every writer
 * returns unformatted XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brimerel.MIP.Reader.AscentBase.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Instrument
{
    /// <summary>
    /// Reads and writes the payloads of the reader's commands.
    /// </summary>
    public static class InstrumentCmdParser
    {
        /// <summary>
        /// Writes a Configuration element in the format that Helpers.ConvertFromXml reads.
        /// </summary>
        public static string CreateConfigurationPayload(IEnumerable<FilterPair> filterPairs, IEnumerable<uint> dispensers)
        {
            // Every attribute is written, including zero wavelengths and default dates, so reading
            // the result back through ConvertFromXml yields the same values. Each dispenser
            // becomes an element whose text is its number.
            return new XElement("Configuration",
                filterPairs.Select(f => new XElement("FilterPair",
                    new XAttribute("ExcitationPosition", f.ExcitationPosition),
                    new XAttribute("ExcitationWavelength", f.ExcitationWavelength),
                    new XAttribute("EmissionPosition", f.EmissionPosition),
                    new XAttribute("EmissionWavelength", f.EmissionWavelength),
                    new XAttribute("ScalingFactorNormal", f.ScalingFactorNormal),
                    new XAttribute("ScalingFactorSmall", f.ScalingFactorSmall),
                    new XAttribute("InstallationDate", f.InstallationDate))),
                dispensers.Select(d => new XElement("Dispenser", d))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Reads the Added, Scaled and Deleted filter pair sections and the Dispenser children of
        /// a SetConfiguration element, and its DateTime attribute when it has one.
        /// </summary>
        public static void ParseSetConfigurationRequestPayload(string payload, out IEnumerable<FilterPair> added, out IEnumerable<FilterPair> scaled,
            out IEnumerable<FilterPair> deleted, out IEnumerable<DispenserParameters> dispensers, out Tuple<bool, DateTime> dateTime)
        {
            // Throws XmlException when the payload is not well-formed XML.
            var request = XElement.Parse(payload);
            // A missing Added, Scaled or Deleted section yields an empty sequence, not null.
            added = ReadFilterPairs(request.Element("Added"));
            scaled = ReadFilterPairs(request.Element("Scaled"));
            deleted = ReadFilterPairs(request.Element("Deleted"));
            var filterPairs = new List<FilterPair>();
            var ds = new List<DispenserParameters>();
            // This reads only the root's direct children, so FilterPair elements inside the
            // sections are not picked up here. Only the dispenser list is kept, and any root-level
            // filter pairs are dropped.
            Helpers.ConvertFromXml(request, ref filterPairs, ref ds);
            dispensers = ds;
            var date = request.Attribute("DateTime");
            // Item1 records whether the attribute was present, because default(DateTime) cannot
            // mark absence. A present value that does not parse throws.
            dateTime = Tuple.Create(date != null, date != null ? (DateTime)date : default(DateTime));
        }

        public static IEnumerable<uint> ParseDispenserSelection(XElement selection)
        {
            // DescendantsAndSelf accepts either a lone Dispenser element or a container holding
            // Dispenser elements at any depth. ToList reads them at once, so a bad value throws
            // here rather than later, when the result is enumerated.
            return selection.DescendantsAndSelf("Dispenser").Select(d => (uint)d).ToList();
        }

        public static string CreateDeviceDescriptionResponsePayload(string firmwareVersion, string manufacturer, string deviceName, string serialNumber)
        {
            return new XElement("DeviceDescription",
                new XAttribute("FirmwareVersion", firmwareVersion),
                new XAttribute("Manufacturer", manufacturer),
                new XAttribute("DeviceName", deviceName),
                new XAttribute("SerialNumber", serialNumber)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The report XML is the payload as it stands.
        /// </summary>
        public static string CreateInstrumentReportPayload(string reportXml)
        {
            return reportXml;
        }

        /// <summary>
        /// ConvertFromXml also requires a dispenser list; that list is thrown away, because only
        /// filter pairs are wanted from a section.
        /// </summary>
        private static IEnumerable<FilterPair> ReadFilterPairs(XElement section)
        {
            var filterPairs = new List<FilterPair>();
            var dispensers = new List<DispenserParameters>();
            if (section != null)
            {
                Helpers.ConvertFromXml(section, ref filterPairs, ref dispensers);
            }
            return filterPairs;
        }
    }
}
