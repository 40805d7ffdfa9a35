using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Brimerel.MIP.Reader.AscentBase.Instrument.AscentMessages
{
    /// <summary>
    /// One message is one line of XML: an AscentMessage element with its Type, Name and Id, and
    /// the payload XML, if any, as its content.
    /// </summary>
    public static class AscentMessageParser
    {
        public static void ParseAscentCommandFromString(string command, ref string name, ref int id, ref string payload)
        {
            XElement message;
            try
            {
                message = XElement.Parse(command);
            }
            catch (XmlException)
            {
                // A line that is not a message is taken as an unknown command of that name, so
                // that it is answered and leaves the queue.
                name = command;
                id = 0;
                payload = null;
                return;
            }
            name = (string)message.Attribute("Name");
            id = (int?)message.Attribute("Id") ?? 0;
            payload = string.Concat(message.Nodes());
        }

        public static string ParseAscentCommandResponseToString(string name, int id, string payload, int type)
        {
            return CreateMessage((AscentMessageType)type, name, id, string.IsNullOrEmpty(payload) ? null : XElement.Parse(payload));
        }

        /// <summary>
        /// Turns a StatusMessage document into a status-event message that carries its event element.
        /// </summary>
        public static string ParseAscentStatusEvent(string statusMessage)
        {
            var statusEvent = XElement.Parse(statusMessage).Elements().First();
            return CreateMessage(AscentMessageType.StatusEvent, statusEvent.Name.LocalName, null, statusEvent);
        }

        private static string CreateMessage(AscentMessageType type, string name, int? id, XElement payload)
        {
            return new XElement("AscentMessage", new XAttribute("Type", type), new XAttribute("Name", name ?? string.Empty),
                id.HasValue ? new XAttribute("Id", id) : null, payload).ToString(SaveOptions.DisableFormatting);
        }
    }
}
