// Stand-in for the host platform's simulator contract: only the members AscentBaseSimulator implements.
using System;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// A simulated instrument that the host platform loads, starts and sends command strings to.
    /// </summary>
    public interface ISimulator
    {
        event EventHandler<CommunicationMessageEventArgs> NewResponse;

        event EventHandler<CommunicationMessageEventArgs> CommunicationError;

        short ProductId { get; }

        string SerialNumber { get; }

        ISimulatorController Controller { get; }

        bool Start(short productId, string serialNumber);

        void Stop();

        bool SendCommand(string command);

        bool Abort();

        void SetProperty(string name, string value);

        string GetProperty(string name);
    }
}
