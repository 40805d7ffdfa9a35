// Stand-in for the host platform's simulator controller contract: only the members AscentBaseSimulator implements.
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Lets the host steer what a simulator answers.
    /// </summary>
    public interface ISimulatorController
    {
        void SetMeasurementResults(IEnumerable<double> values);

        void SetStatus(int statusCode);

        void SetNextCommandStatus(int statusCode);
    }
}
