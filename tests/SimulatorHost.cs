using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Brimerel.MIP.Reader.AscentBase.Simulator;
using Xunit;

namespace Brimerel.MIP.Reader.AscentBase.Tests
{
    /// <summary>
    /// Joins the simulator as the example host does, and collects what NewResponse brings.
    /// </summary>
    public sealed class SimulatorHost : IDisposable
    {
        private readonly BlockingCollection<XElement> _messages = new BlockingCollection<XElement>();

        public SimulatorHost(string serialNumber = "SN-42")
        {
            Simulator.NewResponse += (sender, e) => _messages.Add(XElement.Parse(e.Message));
            Simulator.CommunicationError += (sender, e) => Errors.Enqueue(e.Message);
            Simulator.Start(0, serialNumber);
        }

        public AscentBaseSimulator Simulator { get; } = new AscentBaseSimulator();

        public ConcurrentQueue<string> Errors { get; } = new ConcurrentQueue<string>();

        public void SendOnly(string name, int id, string payload = "")
        {
            Simulator.SendCommand($"<AscentMessage Name=\"{name}\" Id=\"{id}\">{payload}</AscentMessage>");
        }

        /// <summary>
        /// Sends a command, checks that its AcknowledgeValid comes before its Response, and
        /// returns the Response's payload element, or null when it has none.
        /// </summary>
        public XElement Send(string name, int id, string payload = "")
        {
            SendOnly(name, id, payload);
            return Answer(name, id);
        }

        public XElement Answer(string name, int id)
        {
            Assert.Equal("AcknowledgeValid", (string)Next(m => (int?)m.Attribute("Id") == id).Attribute("Type"));
            var response = Next(m => (int?)m.Attribute("Id") == id);
            Assert.Equal("Response", (string)response.Attribute("Type"));
            Assert.Equal(name, (string)response.Attribute("Name"));
            return response.Elements().SingleOrDefault();
        }

        /// <summary>
        /// The next message that matches, passing over the others; null when none comes in time.
        /// </summary>
        public XElement Next(Func<XElement, bool> match, double seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            XElement message;
            while (_messages.TryTake(out message, (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (match(message))
                {
                    return message;
                }
            }
            return null;
        }

        public void Dispose()
        {
            Simulator.Stop();
        }
    }
}
