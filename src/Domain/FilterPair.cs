using System;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    /// <summary>
    /// An excitation and emission filter pair. An ExcitationWavelength of 0 marks a luminescence
    /// filter, which has only the emission side.
    /// </summary>
    public class FilterPair
    {
        public int ExcitationPosition { get; set; }

        public int ExcitationWavelength { get; set; }

        public int EmissionPosition { get; set; }

        public int EmissionWavelength { get; set; }

        public double ScalingFactorNormal { get; set; }

        public double ScalingFactorSmall { get; set; }

        public DateTime InstallationDate { get; set; }
    }
}
