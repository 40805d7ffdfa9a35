/*
 * Message kinds, written by name into each AscentMessage Type attribute.
 */
namespace Brimerel.MIP.Reader.AscentBase.Instrument.AscentMessages
{
    public enum AscentMessageType
    {
        AcknowledgeValid,
        Response,
        StatusEvent
    }
}
