// Stand-in for the host platform's message direction: only the value AscentBaseSimulator uses.
namespace Brimerel.MIP.Platform.Domain
{
    public enum CommunicationMessageType
    {
        Received
    }
}
