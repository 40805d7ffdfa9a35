// Stand-in for the host platform's message event arguments: only the members AscentBaseSimulator uses.
using System;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// One message that passed between the host and an instrument.
    /// </summary>
    public class CommunicationMessageEventArgs : EventArgs
    {
        public string Message { get; set; }

        public CommunicationMessageType Type { get; set; }
    }
}
