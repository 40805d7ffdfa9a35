/*
 * Drives the simulator through SimulatorHost with framed XML commands and checks what it answers.
 * The tests cover identification and stopping, the default configuration, the order in which
 * SetConfiguration applies its sections, status events under a set temperature and clock, the
 * sorted instrument report, empty answers, and the property store. The small helpers flatten XML
 * into plain strings so that each check compares string arrays.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Brimerel.MIP.Reader.AscentBase.Simulator;
using Xunit;

namespace Brimerel.MIP.Reader.AscentBase.Tests
{
    public class SimulatorTests
    {
        /// <summary>
        /// Status event elements sit in this namespace, so element lookups must put it in front of
        /// the local name.
        /// </summary>
        private const string StatusNamespace = "{http://tempuri.org/AscentStatusEventSchema.xsd}";

        private static string FilterPair(int excitation, int emission, string more = "")
        {
            // Only the positions are always written. Any other attribute comes in through more, so
            // an attribute left out reads back as 0.
            return $"<FilterPair ExcitationPosition=\"{excitation}\" EmissionPosition=\"{emission}\" {more}/>";
        }

        private static string[] Pairs(XElement configuration, string value)
        {
            // Each pair becomes excitation/emission:value; for example, the first default pair
            // with ExcitationWavelength gives 1/1:485. A pair that lacks the requested attribute
            // throws NullReferenceException.
            return configuration.Elements("FilterPair")
                .Select(f => $"{f.Attribute("ExcitationPosition").Value}/{f.Attribute("EmissionPosition").Value}:{f.Attribute(value).Value}").ToArray();
        }

        private static string Report(XElement section)
        {
            // Joins the section header and its property values, in document order, with one space
            // after the header and commas between the values.
            return (string)section.Attribute("header") + " " + string.Join(",", section.Elements("Property").Select(p => (string)p.Attribute("value")));
        }

        [Fact]
        public void GetDeviceIdentificationAnswersWithTheSerialNumberAndStopEndsTheSimulator()
        {
            using (var host = new SimulatorHost("SN-42"))
            {
                var description = host.Send("GetDeviceIdentification", 1);
                Assert.Equal(new[] { "1.2.3", "Brimerel", "Fluoroskan FL", "SN-42" }, description.Attributes().Select(a => a.Value));

                // Stop is called here and again by Dispose, so the test also needs a second Stop
                // to pass without failing.
                host.Simulator.Stop();
                try
                {
                    host.SendOnly("GetDeviceIdentification", 2);
                }
                catch (AbandonedMutexException)
                {
                    // Stop aborts the ticker, and an abort that lands inside a tick abandons the mutex.
                }
                // Half a second with no message at all stands for no answer after Stop.
                Assert.Null(host.Next(m => true, 0.5));
            }
        }

        [Fact]
        public void GetConfigurationReturnsTheEmbeddedDefaultConfiguration()
        {
            using (var host = new SimulatorHost())
            {
                var configuration = host.Send("GetConfiguration", 1);
                // The third default entry, 0/3 with excitation wavelength 0, is the luminescence
                // filter.
                Assert.Equal(new[] { "1/1:485", "2/2:544", "0/3:0" }, Pairs(configuration, "ExcitationWavelength"));
                Assert.Equal(new[] { "1", "2" }, configuration.Elements("Dispenser").Select(d => d.Value));
            }
        }

        [Fact]
        public void SetConfigurationDeletesThenAddsThenScalesAndKeepsDispensersWhenItHasNone()
        {
            using (var host = new SimulatorHost())
            {
                var date = "InstallationDate=\"2026-07-01T00:00:00\"";
                // Deleted removes 2/2 and 0/3 from the defaults. Added then appends 2/2 and 4/4,
                // and Scaled updates 4/4 and passes over 9/9, which does not exist. If Added ran
                // before Deleted, the new 2/2 would be removed.
                host.Send("SetConfiguration", 1, "<SetConfiguration>"
                    + "<Added>" + FilterPair(2, 2, "ExcitationWavelength=\"405\"") + FilterPair(4, 4, "ExcitationWavelength=\"340\"") + "</Added>"
                    + "<Scaled>" + FilterPair(4, 4, "ScalingFactorNormal=\"1.5\" " + date) + FilterPair(9, 9, "ScalingFactorNormal=\"3\"") + "</Scaled>"
                    + "<Deleted>" + FilterPair(2, 2) + FilterPair(0, 3) + "</Deleted>"
                    + "<Dispenser>3</Dispenser></SetConfiguration>");
                var configuration = host.Send("GetConfiguration", 2);
                Assert.Equal(new[] { "1/1:485", "2/2:405", "4/4:340" }, Pairs(configuration, "ExcitationWavelength"));
                // Added pairs that were given no scaling read as 0. A scaled pair takes both the
                // new factor and the installation date that came with it.
                Assert.Equal(new[] { "1/1:1", "2/2:0", "4/4:1.5" }, Pairs(configuration, "ScalingFactorNormal"));
                Assert.Equal("2026-07-01T00:00:00", configuration.Elements("FilterPair").Last().Attribute("InstallationDate").Value);
                Assert.Equal(new[] { "3" }, configuration.Elements("Dispenser").Select(d => d.Value));

                // Adding 1/1 again removes the old 1/1 entry and appends the new one at the end. A
                // request with no Dispenser elements leaves the current dispensers in place.
                host.Send("SetConfiguration", 3, "<SetConfiguration><Added>" + FilterPair(1, 1, "ExcitationWavelength=\"420\"") + "</Added></SetConfiguration>");
                configuration = host.Send("GetConfiguration", 4);
                Assert.Equal(new[] { "2/2:405", "4/4:340", "1/1:420" }, Pairs(configuration, "ExcitationWavelength"));
                Assert.Equal(new[] { "3" }, configuration.Elements("Dispenser").Select(d => d.Value));
            }
        }

        /// <summary>
        /// Two simulators side by side, so that one wait covers both: a setpoint of 37 and a set
        /// clock on the first, the ambient 20 °C and the clock left alone on the second.
        /// </summary>
        [Fact]
        public void TemperatureEventsFollowTheSetpointAndTheClockThatSetConfigurationCarries()
        {
            using (var heated = new SimulatorHost())
            using (var ambient = new SimulatorHost())
            {
                var started = DateTime.UtcNow;
                // The Dispensers parameter shows that a parameter with an Xml value is accepted
                // alongside one with a Double value.
                heated.Send("SetParameters", 1, "<ParameterSet><Parameter name=\"IncubatorSetTemperature\"><Double>37</Double></Parameter>"
                    + "<Parameter name=\"Dispensers\"><Xml><Dispensers><Dispenser>1</Dispenser></Dispensers></Xml></Parameter></ParameterSet>");
                // Apart from its DateTime attribute this request is empty, so it carries only the
                // clock setting.
                heated.Send("SetConfiguration", 2, "<SetConfiguration DateTime=\"2030-05-01T12:00:00Z\" />");
                // A line that is not a message, and a payload that does not read, leave the
                // simulator answering: the second is reported through CommunicationError.
                ambient.Simulator.SendCommand("not a message");
                // A String value is neither of the two forms that SiLAParameter reads. SendOnly is
                // used, and the next Send passes over any message with this id, so the test does
                // not depend on what, if anything, comes back.
                ambient.SendOnly("SetParameters", 1, "<ParameterSet><Parameter name=\"IncubatorSetTemperature\"><String>warm</String></Parameter></ParameterSet>");
                ambient.Send("SetConfiguration", 2, "<SetConfiguration />");
                // Exactly one error is expected: the unreadable String payload, not the line that
                // is not a message.
                Assert.Single(ambient.Errors);

                // Next selects messages by name, so acknowledgements and responses still waiting
                // in the queue do not get in the way.
                var temperature = heated.Next(m => (string)m.Attribute("Name") == "TemperatureEvent").Element(StatusNamespace + "TemperatureEvent");
                var beam = heated.Next(m => (string)m.Attribute("Name") == "BeamValidationEvent").Element(StatusNamespace + "BeamValidationEvent");
                Assert.Equal(20.1, (double)temperature.Attribute("Temperature"), 6);
                // ToUniversalTime removes whatever offset the timestamp was written with before it
                // is compared with the UTC bounds.
                var timeStamp = ((DateTime)temperature.Attribute("TimeStamp")).ToUniversalTime();
                // The first event must come no earlier than five seconds and no later than one
                // minute after the set clock.
                Assert.InRange(timeStamp, new DateTime(2030, 5, 1, 12, 0, 5), new DateTime(2030, 5, 1, 12, 1, 0));
                // The beam event is expected exactly 100 ms after the temperature event.
                Assert.Equal(timeStamp.AddMilliseconds(100), ((DateTime)beam.Attribute("TimeStamp")).ToUniversalTime());
                Assert.Equal("false", (string)beam.Attribute("SmallBeam"));

                temperature = ambient.Next(m => (string)m.Attribute("Name") == "TemperatureEvent").Element(StatusNamespace + "TemperatureEvent");
                Assert.Equal(19.9, (double)temperature.Attribute("Temperature"), 6);
                // With no clock set, the ambient timestamp must fall between the start of the test
                // and now.
                Assert.InRange(((DateTime)temperature.Attribute("TimeStamp")).ToUniversalTime(), started, DateTime.UtcNow);
            }
        }

        [Fact]
        public void GetInstrumentReportSortsFluorescencePairsAndKeepsTheLuminescenceFilterApart()
        {
            using (var host = new SimulatorHost())
            {
                // Pair 2/1 is given every value and pair 1/3 only its wavelengths, so the report
                // shows both given values and the zeros and DateTime.MinValue that stand for
                // omitted ones.
                host.Send("SetConfiguration", 1, "<SetConfiguration><Added>"
                    + FilterPair(2, 1, "ExcitationWavelength=\"405\" EmissionWavelength=\"460\" ScalingFactorNormal=\"1.5\" ScalingFactorSmall=\"0.5\" InstallationDate=\"2026-07-01T00:00:00\"")
                    + FilterPair(1, 3, "ExcitationWavelength=\"340\" EmissionWavelength=\"450\"") + "</Added></SetConfiguration>");
                var sections = host.Send("GetInstrumentReport", 2).Elements("ReportSection").Select(Report);
                // Fluorescence pairs are sorted by excitation position and then by emission
                // position. The luminescence entry, the one with excitation wavelength 0, comes
                // last in a section of its own.
                Assert.Equal(new[]
                {
                    "REP_InstrumentCapabilities Fluoroskan FL,SIMULATOR_ASCENTBASE,1, 2",
                    "REP_FilterPairData 1,485,1,538,1,1,2026-01-01T00:00:00",
                    "REP_FilterPairData 1,340,3,450,0,0,0001-01-01T00:00:00",
                    "REP_FilterPairData 2,405,1,460,1.5,0.5,2026-07-01T00:00:00",
                    "REP_FilterPairData 2,544,2,590,1,1,2026-01-01T00:00:00",
                    "REP_LuminoFilterData 3,0,1,2026-01-01T00:00:00"
                }, sections);
            }
        }

        [Fact]
        public void UploadMethodExecuteMethodAndUnknownCommandsGetAnEmptyResponseExecuteMethodAfterItsDelay()
        {
            using (var host = new SimulatorHost())
            {
                Assert.Null(host.Send("UploadMethod", 1, "<Method />"));
                Assert.Null(host.Send("NoSuchCommand", 2));

                // Sending with SendOnly and then calling Answer lets the stopwatch start just
                // after the command goes out.
                host.SendOnly("ExecuteMethod", 3);
                var watch = Stopwatch.StartNew();
                Assert.Null(host.Answer("ExecuteMethod", 3));
                // ExecuteMethod's response must take at least 4.5 seconds to arrive. The upper
                // bound of 30 seconds matches Next's default timeout.
                Assert.InRange(watch.ElapsedMilliseconds, 4500, 30000);
            }
        }

        [Fact]
        public void PropertiesAreStoredOverwrittenAndRemovedByNull()
        {
            var simulator = new AscentBaseSimulator();
            simulator.SetProperty("Mode", "Fast");
            Assert.Equal("Fast", simulator.GetProperty("Mode"));
            simulator.SetProperty("Mode", "Slow");
            Assert.Equal("Slow", simulator.GetProperty("Mode"));
            // Setting a property to null removes it, so GetProperty then returns null instead of
            // throwing.
            simulator.SetProperty("Mode", null);
            Assert.Null(simulator.GetProperty("Mode"));
            // An empty name on SetProperty and a null name on GetProperty both throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => simulator.SetProperty(string.Empty, "x"));
            Assert.Throws<ArgumentException>(() => simulator.GetProperty(null));
        }
    }
}
