using System;
using Brimerel.MIP.Reader.AscentBase.Simulator;

namespace Brimerel.MIP.Reader.AscentBase.Example
{
    /// <summary>
    /// Does the host platform's part: starts the simulator, passes each line of standard input to
    /// SendCommand, writes each message that comes back to standard output and each error to
    /// standard error.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var simulator = new AscentBaseSimulator();
            simulator.NewResponse += (sender, e) => Console.WriteLine(e.Message);
            simulator.CommunicationError += (sender, e) => Console.Error.WriteLine(e.Message);
            simulator.Start(0, args.Length > 0 ? args[0] : simulator.SerialNumber);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                simulator.SendCommand(line);
            }
            simulator.Stop();
        }
    }
}
