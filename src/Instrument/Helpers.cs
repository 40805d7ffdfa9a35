/*
 * Reads filter pairs and dispenser numbers out of a configuration element and appends them to
 * lists that the caller owns and passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brimerel.MIP.Reader.AscentBase.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Instrument
{
    public static class Helpers
    {
        /// <summary>
        /// Reads the FilterPair and Dispenser children of a configuration element. A value that a
        /// filter pair leaves out reads as 0.
        /// </summary>
        public static void ConvertFromXml(XElement configuration, ref List<FilterPair> filterPairs, ref List<DispenserParameters> dispensers)
        {
            // Entries are appended, so anything already in the caller's list stays. An attribute
            // that is present but does not parse as a number or a date throws FormatException
            // instead of falling back to the default.
            filterPairs.AddRange(configuration.Elements("FilterPair").Select(f => new FilterPair()
            {
                ExcitationPosition = (int?)f.Attribute("ExcitationPosition") ?? 0,
                ExcitationWavelength = (int?)f.Attribute("ExcitationWavelength") ?? 0,
                EmissionPosition = (int?)f.Attribute("EmissionPosition") ?? 0,
                EmissionWavelength = (int?)f.Attribute("EmissionWavelength") ?? 0,
                ScalingFactorNormal = (double?)f.Attribute("ScalingFactorNormal") ?? 0,
                ScalingFactorSmall = (double?)f.Attribute("ScalingFactorSmall") ?? 0,
                InstallationDate = (DateTime?)f.Attribute("InstallationDate") ?? DateTime.MinValue
            }));
            // Only direct Dispenser children count. Each element's text must be an unsigned
            // integer, or the cast throws.
            dispensers.AddRange(configuration.Elements("Dispenser").Select(d => new DispenserParameters() { Dispenser = (uint)d }));
        }
    }
}
