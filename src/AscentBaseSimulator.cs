/*
 * Simulates an instrument that takes text commands and answers with events. Start loads the
 * default filter-pair and dispenser setup from the embedded configuration XML and starts a
 * background ticker thread, while SendCommand queues command strings from any thread under a
 * mutex. About every 10 ms the ticker clears the whole queue, acknowledges each command and then
 * raises a response. Between command batches it also emits periodic temperature and
 * beam-validation status events. Set commands change the filter pairs, dispensers, set temperature
 * and simulated clock, and Get commands serialize that same state back out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Simulator.Resources;

using Brimerel.MIP.Reader.AscentBase.Instrument;
using Brimerel.MIP.Reader.AscentBase.Instrument.AscentMessages;
using Brimerel.MIP.Reader.AscentBase.Instrument.Serialization;

using System.Globalization;
using Brimerel.MIP.Reader.AscentBase.Domain;
using System.Xml.Linq;

namespace Brimerel.MIP.Reader.AscentBase.Simulator
{
    /// <summary>
    /// Ascent main class
    /// </summary>
    public class AscentBaseSimulator : ISimulator, ISimulatorController
    {
        //---------------------------------------------------------------------
        // ISimulator Interface
        //---------------------------------------------------------------------
        #region

        public event EventHandler<CommunicationMessageEventArgs> NewResponse;

        /// <summary>
        /// Always 0; the productId passed to Start is not stored.
        /// </summary>
        public short ProductId
        { get { return 0; } }

        public string SerialNumber
        { get { return _serialNumber; } }

        public ISimulatorController Controller
        { get { return this; } }

        public event EventHandler<CommunicationMessageEventArgs> CommunicationError = delegate { };

        /// <summary>
        /// InitializeSimulator must run before the thread starts, because it creates the thread and
        /// loads the filter pairs and dispensers that the ticker reads. Each call builds a new
        /// thread and reloads the defaults, which replaces any configuration changed by earlier
        /// commands.
        /// </summary>
        public bool Start(short productId, string serialNumber)
        {
            InitializeSimulator();
            _serialNumber = serialNumber;
            _simuthread.Start();
            return true;
        }

        public void Stop()
        {
            _simuthread.Abort();
        }

        /// <summary>
        /// Only queues the command. The ticker handles it later on its own thread and delivers
        /// results through NewResponse, so this returns true whether or not the command is valid.
        /// </summary>
        public bool SendCommand(string command)
        {
            SendCommandInternal(command);
            return true;
        }

        public bool Abort()
        {
            return true;
        }

        /// <summary>
        /// A null value removes the key, so a later GetProperty for it returns null. A null or
        /// empty name throws.
        /// </summary>
        public void SetProperty(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException();
            }

            if (value != null)
            {
                SetPropertyValue(name, value);
            }
            else
            {
                ClearPropertyValue(name);
            }
        }

        public string GetProperty(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException();
            }

            // Returns null for a name that was never set or was cleared.
            return GetPropertyValue(name);
        }

        #endregion

        // Device common
        private const string DEVICE_FIRMWARE_VERSION = "1.2.3";
        /// <summary>
        /// The identification response reports _serialNumber, but the instrument report uses
        /// DEVICE_SERIAL_NUMBER, so the two can differ.
        /// </summary>
        private const string DEVICE_MANUFACTURER = "Brimerel";
        private const string DEVICE_NAME = "Fluoroskan FL";
        private const string DEVICE_SERIAL_NUMBER = "SIMULATOR_ASCENTBASE";

        /// <summary>
        /// Holds this value until Start overwrites it with the caller's serial number.
        /// </summary>
        private string _serialNumber = "AscentBase-SIMULATOR";
        private readonly ConcurrentDictionary<string, string> _properties = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// FIFO command queue shared by the caller's thread (SendCommandInternal) and the ticker
        /// thread (ExecuteMainLoop). Every access happens while _mutex is held.
        /// </summary>
        private readonly List<string> _commands = new List<string>();
        /// <summary>
        /// Mutex ownership belongs to a thread, so each WaitOne must be paired with a ReleaseMutex
        /// on the same thread.
        /// </summary>
        private readonly Mutex _mutex = new Mutex();

        // this is the thread or communication (message generation/queuing) simulator which runs periodically/randomly
        private Thread _simuthread;
        private volatile int _timer;

        /// <summary>
        /// Degrees that the simulated temperature drifts toward while no set temperature above 0.1
        /// is active.
        /// </summary>
        private double _ambientTemperature = 20;
        /// <summary>
        /// Counts ticks since the last temperature report. It is compared with _temreportinterval,
        /// which is a tick count and not milliseconds.
        /// </summary>
        private int _curteminterval;
        private double _currentTemperature = 20;
        private int _temreportinterval = 1000;
        private double _setTemperature;

        private int _errorCode;
        private int _activetimer = -1;

        /// <summary>
        /// A format string whose {0} receives a serialized status event. The result is passed to
        /// ParseAscentStatusEvent to build the outgoing message.
        /// </summary>
        private const string STATUS_MESSAGE_PAYLOAD_WRAPPER= @"<StatusMessage xmlns=""http://tempuri.org/AscentStatusEventSchema.xsd"">{0}/></StatusMessage>";            

        void ISimulatorController.SetMeasurementResults(IEnumerable<double> values)
        {
        }

        /// <summary>
        /// SetStatus and SetNextCommandStatus both write the same _errorCode field.
        /// </summary>
        void ISimulatorController.SetStatus(int statusCode)
        {
            _errorCode = statusCode;
        }

        void ISimulatorController.SetNextCommandStatus(int statusCode)
        {
            _errorCode = statusCode;
        }

        /// <summary>
        /// Filled by a SetParameters "Dispensers" parameter. It is separate from _dispensers, which
        /// holds the configured dispensers.
        /// </summary>
        private List<uint> _selectedDispensers = new List<uint>();    

        private List<uint> _dispensers = new List<uint>();
        private List<FilterPair> _filterPairs = new List<FilterPair>();
        private List<FilterPair> _selectedFilterpairs = new List<FilterPair>();        

        private bool _aborted;

        private DateTime _currentDateTime = DateTime.UtcNow;

        private void SetPropertyValue(string name, string value)
        {
            _properties[name] = value;
        }

        private string GetPropertyValue(string name)
        {
            string value;
            return _properties.TryGetValue(name, out value)
                       ? value
                       : null;
        }

        private void ClearPropertyValue(string name)
        {
            string value;
            _properties.TryRemove(name, out value);
        }

        /// <summary>
        /// Raises NewResponse synchronously on the ticker thread while the ticker holds _mutex. If
        /// a handler calls SendCommand on that thread, it reenters the mutex it already owns, and
        /// the new command is handled in the same loop pass.
        /// </summary>
        private void OnNewResponse(string response)
        {            
            var responseEventArgs = new CommunicationMessageEventArgs()
            {
                Message = response,
                Type = CommunicationMessageType.Received
            };
            EventHelper.RaiseEvent(NewResponse, this, responseEventArgs);
        }
        

        private void SendCommandInternal(string command)
        {
            _mutex.WaitOne();
            _commands.Add(command);
            _mutex.ReleaseMutex();
        }

        /// <summary>
        /// Replaces the dispenser list completely. An empty input leaves no dispensers.
        /// </summary>
        protected void SetDispensers(IEnumerable<uint> dispensers)
        {
            _dispensers.Clear();
            _dispensers.AddRange(dispensers);
        }

        protected void SetFilterPairs(IEnumerable<FilterPair> filterPairs)
        {
            _filterPairs.Clear();
            _filterPairs.AddRange(filterPairs);

        }

        /// <summary>
        /// Filter pairs are identified by their (EmissionPosition, ExcitationPosition) pair.
        /// Deletions are applied first. Added pairs then replace any entry at the same position,
        /// and scaled pairs change the fields of an existing match in place. Example: with (1,1)
        /// and (2,2) present, deleting (2,2), adding a new (1,1) and scaling (3,3) gives just the
        /// new (1,1). The scale is ignored because (3,3) has no match.
        /// </summary>
        protected void SetFilterPairs(IEnumerable<FilterPair> added, IEnumerable<FilterPair> scaled, IEnumerable<FilterPair> deleted)
        {

            // Edits are made on a copy, and _filterPairs is replaced only at the end.
            var updated = new List<FilterPair>(_filterPairs);
            foreach (FilterPair fp in deleted)
            {
                updated.RemoveAll(r => (r.EmissionPosition == fp.EmissionPosition) && (r.ExcitationPosition == fp.ExcitationPosition));
            }

            if (added.Any())
            {
                foreach (FilterPair fp in added)
                {
                    updated.RemoveAll(r => (r.EmissionPosition == fp.EmissionPosition) && (r.ExcitationPosition == fp.ExcitationPosition));
                }
                updated.AddRange(added);

            }

            // A pair that is both deleted and scaled has no match by this point, so its scaling is
            // dropped. A pair that is both added and scaled gets the scaled values.
            foreach (FilterPair fp in scaled)
            {
                FilterPair f = updated.FirstOrDefault(r => (r.EmissionPosition == fp.EmissionPosition) && (r.ExcitationPosition == fp.ExcitationPosition));
                if (f != null)
                {
                    f.ScalingFactorNormal = fp.ScalingFactorNormal;
                    f.ScalingFactorSmall = fp.ScalingFactorSmall;
                    f.InstallationDate = fp.InstallationDate;
                }
            }
            _filterPairs.Clear();
            _filterPairs.AddRange(updated);
        }
        /// <summary>
        /// Virtual, so a derived simulator can supply different default configuration XML.
        /// </summary>
        protected virtual string GetConfigXml()
        {
            return Resources.AscentBase_Simulator.AscentBaseSimulator;
        }

        /// <summary>
        /// Builds the report with one capabilities section first, followed by one section per
        /// filter from GetFilterReports. It is then serialized to XML for the GetInstrumentReport
        /// response.
        /// </summary>
        protected virtual string GetInstrumentReportXml()
        {
            var irs = new List<InstrumentReportReportSection>();
            var dr = new InstrumentReportReportSection()
            {
                header = "REP_InstrumentCapabilities"
            };
            var prop = new List <InstrumentReportReportSectionProperty>();
            prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_Instrument", value = DEVICE_NAME });
            prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_SerialNumber", value = DEVICE_SERIAL_NUMBER });
            prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_Dispensers", value = "1, 2" });
            dr.Property = prop.ToArray();
            irs.Add(dr);
            irs.AddRange(GetFilterReports());

            var ir = new InstrumentReport()
            {
                ReportSection = irs.ToArray()
            };

            
            return ir.SerializeObject();

        }

        /// <summary>
        /// The excitation wavelength decides which of two groups a pair goes into. A nonzero value
        /// gives a REP_FilterPairData section, ordered by excitation and then emission position.
        /// Zero gives a REP_LuminoFilterData section, ordered by emission position only, and only
        /// the emission and normal-scaling values are reported. Every pair appears exactly once.
        /// </summary>
        protected IEnumerable<InstrumentReportReportSection> GetFilterReports()
        {
            var irs = new List<InstrumentReportReportSection>();
            foreach (FilterPair fp in _filterPairs.Where(f => f.ExcitationWavelength != 0).OrderBy(o=>o.ExcitationPosition).ThenBy(o=>o.EmissionPosition))
            {
                var dr = new InstrumentReportReportSection()
                {
                    header = "REP_FilterPairData"
                };

                var prop = new List<InstrumentReportReportSectionProperty>();
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_ExcitationFilterPosition", value = fp.ExcitationPosition.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_ExcitationFilterWavelength", value = fp.ExcitationWavelength.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_EmissionFilterPosition", value = fp.EmissionPosition.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_EmissionFilterWavelength", value = fp.EmissionWavelength.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_NormalBeamScalingFactor", value = fp.ScalingFactorNormal.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_SmallBeamScalingFactor", value = fp.ScalingFactorSmall.ToString() });
                // Uses the invariant culture and a fixed pattern, so the date text does not depend
                // on the thread's culture.
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_ValidationDateTime", value = fp.InstallationDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) });
                dr.Property = prop.ToArray();
                irs.Add(dr);
            }

            foreach (FilterPair fp in _filterPairs.Where(f => f.ExcitationWavelength == 0).OrderBy(o => o.EmissionPosition))
            {
                var dr = new InstrumentReportReportSection()
                {
                    header = "REP_LuminoFilterData"
                };

                var prop = new List<InstrumentReportReportSectionProperty>();
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_FilterPosition", value = fp.EmissionPosition.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_FilterWavelength", value = fp.EmissionWavelength.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_ScalingFactor", value = fp.ScalingFactorNormal.ToString() });
                prop.Add(new InstrumentReportReportSectionProperty() { name = "REP_AddingDateTime", value = fp.InstallationDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) });
                dr.Property = prop.ToArray();
                
                irs.Add(dr);
            }
            return irs;
        }
        
        /// <summary>
        /// Parses the configuration XML into filter pairs and dispenser parameters and keeps only
        /// each dispenser's Dispenser value. This replaces any configuration currently held.
        /// </summary>
        private void InitializeDefaultConfiguration()
        {
            // Load defaults
            var defcfgxml = GetConfigXml();
            List<FilterPair> fps = new List<FilterPair>();
            List<DispenserParameters> ds = new List<DispenserParameters>();


            Helpers.ConvertFromXml(XElement.Parse(defcfgxml), ref fps, ref ds);
            SetFilterPairs(fps);
            var dispensers = ds.Select(x => x.Dispenser);
            SetDispensers(dispensers);
        }


        /// <summary>
        /// Initialize the simulator
        /// </summary>
        private void InitializeSimulator()
        {
            InitializeDefaultConfiguration();            
            _currentDateTime = DateTime.UtcNow;
            _simuthread = new Thread(SimuTicker);
            // Copies the caller's UI culture so that any culture-dependent formatting on the
            // ticker matches the starting thread.
            _simuthread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            // A background thread does not keep the process alive after foreground threads exit.
            _simuthread.IsBackground = true;
            _simuthread.Name = "SimuTicker";
            
        }

        /// <summary>
        /// Thread (Ticker) to simulate message creation
        /// </summary>
        private void SimuTicker()
        {
            int i = 0;
            while (true)
            {
                MainLoopTick(null, null);
                Thread.Sleep(10); // Message production is driven by 10ms thread (every 10ms)
                // The simulated clock advances a fixed 10 ms per tick, however long the tick took.
                // After an ExecuteMethod tick that slept 5 s, the simulated time has moved only 10
                // ms.
                _currentDateTime = _currentDateTime.AddMilliseconds(10);
                i++;
                if (i > 500)
                {
                    i = 0;
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// Wraps each tick so that an exception reports through CommunicationError instead of
        /// ending the ticker loop.
        /// </summary>
        private void MainLoopTick(object sender, EventArgs e)
        {
            try
            {
                ExecuteMainLoop();
            }
            catch (ThreadAbortException)
            {
                // Do nothing
            }
            catch (Exception ex)
            {
                // ExecuteMainLoop throws only while it holds the mutex, as when a command's payload
                // does not parse. Release it and report the error, so that the ticker goes on.
                _mutex.ReleaseMutex();
                EventHelper.RaiseEvent(CommunicationError, this, new CommunicationMessageEventArgs() { Message = ex.Message, Type = CommunicationMessageType.Received });
            }
        }

        /// <summary>
        /// The whole tick runs while _mutex is held. It covers the periodic status events and then
        /// drains every queued command in order. Response handlers and SendCommand callers on other
        /// threads wait until it finishes.
        /// </summary>
        private void ExecuteMainLoop()
        {
            int oldTimer = _timer;
            _timer ++;
            _mutex.WaitOne();

            // Skips the tick if _timer changed by more than one between the read and this check.
            // Every early return must release the mutex first.
            if (_timer > (oldTimer + 1))
            {
                _mutex.ReleaseMutex();
                return;
            }
            _curteminterval++;
            // With _temreportinterval set to 1000, the report fires on the 1001st tick, which is
            // about 10 s of simulated time at 10 ms per tick. A value of 0 turns the reports off.
            if (_temreportinterval!= 0 && _curteminterval > _temreportinterval)
            {
                string tempReportXml = new TemperatureEvent() { Temperature = GetCurrentTemperature(), TimeStamp= _currentDateTime }.SerializeObject();          
                string temperatureEvent = AscentMessageParser.ParseAscentStatusEvent(string.Format(STATUS_MESSAGE_PAYLOAD_WRAPPER, tempReportXml));
                AddResponse(temperatureEvent);

                // The beam-validation event is stamped 100 ms after the temperature event's
                // timestamp.
                string validationXml = new BeamValidationEvent() {SmallBeam = false, TimeStamp = _currentDateTime.AddMilliseconds(100) }.SerializeObject(); // random 100 millsec
                string beamValidation = AscentMessageParser.ParseAscentStatusEvent(string.Format(STATUS_MESSAGE_PAYLOAD_WRAPPER, validationXml));
                AddResponse(beamValidation);
                
                _curteminterval = 0;
            }

            string rcmd = null;
            int rid = 0;
            string payload = null;
            // Repeat this while there are commands to process
            do  
            {
                // While _activetimer is above -1 no command is taken off the queue, and they stay
                // queued until it returns to -1. It starts at -1 and nothing changes it, so
                // commands are always processed.
                if (_activetimer > -1)
                {
                    // Acquiring Message is an asychronous process handled by system timer - delay all other messages                    
                    _mutex.ReleaseMutex();
                    return;
                }
                if (_commands.Count <= 0)
                {
                    break;
                }

                AscentMessageParser.ParseAscentCommandFromString(_commands[0].Trim(), ref rcmd, ref rid, ref payload);

                // Each command gets an AcknowledgeValid message first, before any command-specific
                // response.
                string responseValid = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, string.Empty, (int)AscentMessageType.AcknowledgeValid);
                AddResponse(responseValid);

                // The command leaves the queue before its handler runs, so a handler that throws
                // does not leave it queued to fail again on the next tick.
                _commands.RemoveAt(0);
                string responsePayload;
                string responseEnd;
                switch (rcmd)
                {
                    case "GetDeviceIdentification":                        
                        responsePayload = InstrumentCmdParser.CreateDeviceDescriptionResponsePayload(DEVICE_FIRMWARE_VERSION, DEVICE_MANUFACTURER, DEVICE_NAME, _serialNumber);
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, responsePayload, (int)AscentMessageType.Response);
                        AddResponse(responseEnd);
                        break;
                    // The response text is built before the handler but sent after it. If
                    // HandleSetConfiguration throws, this command gets no final response, and the
                    // error is raised through CommunicationError instead.
                    case "SetConfiguration":
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, string.Empty,(int) AscentMessageType.Response);
                        HandleSetConfiguration(payload);
                        AddResponse(responseEnd);
                        break;
                    case "GetConfiguration":
                        responsePayload = HandleGetConfiguration();
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, responsePayload, (int)AscentMessageType.Response);
                        AddResponse(responseEnd);
                        break;

                    case "SetParameters":
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, string.Empty, (int)AscentMessageType.Response);
                        HandleSetParameters(payload);
                        AddResponse(responseEnd);
                        break;
                    case "UploadMethod":
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, string.Empty, (int)AscentMessageType.Response);
                        HandleUploadMethod(payload);
                        AddResponse(responseEnd);
                        break;

                    case "ExecuteMethod":
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, string.Empty, (int)AscentMessageType.Response);
                        // Sleeps 5 s while holding the mutex. SendCommand callers block for that
                        // time, and later queued commands wait too.
                        Thread.Sleep(5000);
                        AddResponse(responseEnd);
                        break;
                    case "GetInstrumentReport":
                        responsePayload = HandleGetInstrumentReport();
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, responsePayload, (int)AscentMessageType.Response);
                        AddResponse(responseEnd);
                        break;
                    // Unknown commands still get an acknowledgement and an empty Response.
                    default:
                        responseEnd = AscentMessageParser.ParseAscentCommandResponseToString(rcmd, rid, string.Empty, (int)AscentMessageType.Response);
                        AddResponse(responseEnd);
                        break;
                }
                

            } while (_commands.Count > 0 && !_aborted);

            _mutex.ReleaseMutex();
        }

        /// <summary>
        /// Serializes the current filter pairs and dispensers, so a read after SetConfiguration
        /// reflects its changes.
        /// </summary>
        private string HandleGetConfiguration()
        {            

            return InstrumentCmdParser.CreateConfigurationPayload(_filterPairs, _dispensers);
        }

        private string HandleGetInstrumentReport()
        {
            var xmlReport = GetInstrumentReportXml();
            return InstrumentCmdParser.CreateInstrumentReportPayload(xmlReport);
        }

        /// <summary>
        /// Only two parameter names are acted on, compared case-insensitively, and others are
        /// ignored. "Dispensers" expects Item to be an XmlDocument and replaces the selected
        /// dispensers. "IncubatorSetTemperature" expects Item to unbox as a double. A null or empty
        /// parameter set changes nothing.
        /// </summary>
        private void HandleSetParameters(string cmdXml)
        {
            var sp = cmdXml.FromXml<SiLAParameterSet>();


            if (sp != null && sp.Parameter != null && sp.Parameter.Any())
            {
                foreach (SiLAParameter p in sp.Parameter)
                {
                    if (p.Name.Equals("Dispensers", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var ds = InstrumentCmdParser.ParseDispenserSelection(XElement.Parse(((XmlDocument)p.Item).InnerXml));
                        _selectedDispensers.Clear();
                        _selectedDispensers.AddRange(ds);
                    }
                    if (p.Name.Equals("IncubatorSetTemperature", StringComparison.InvariantCultureIgnoreCase))
                    {
                        _setTemperature = (double)p.Item;

                    }
                }
            }
        }
        /// <summary>
        /// Filter-pair edits are always applied. The dispenser list is replaced only when the
        /// request names at least one dispenser, and the simulated clock is reset only when the
        /// parsed date flag is true.
        /// </summary>
        private void HandleSetConfiguration(string cmdXml)
        {
            IEnumerable<FilterPair> addedFilterPairs, scaledFilterPairs, deletedFilterPairs;  
            IEnumerable<DispenserParameters> ds;
            
            Tuple<bool, DateTime> dateTime;
            
            InstrumentCmdParser.ParseSetConfigurationRequestPayload(cmdXml, out addedFilterPairs, out scaledFilterPairs, out deletedFilterPairs, out ds, out dateTime);
            
            SetFilterPairs(addedFilterPairs, scaledFilterPairs, deletedFilterPairs);
            if (ds.Any())
            {
                var dispensers = ds.Select(x => x.Dispenser);
                SetDispensers(dispensers);

            }
            if (dateTime.Item1)
            {
                _currentDateTime = dateTime.Item2;
            }           
        }

        private void HandleUploadMethod(string cmdXml)

        {
        }

        /// <summary>
        /// Adds an element to the queue of messages that will be sent.
        /// </summary>
        /// <param name="val"></param>
        private void AddResponse(string val)
        {
            OnNewResponse(val);
        }

        /// <summary>
        /// Each call moves the temperature 0.1 toward its target. The target is the set temperature
        /// if that is above 0.1, otherwise the ambient temperature. Example: with the set point at
        /// 37 and the current value at 20, 170 reports bring it near 37. From then on it alternates
        /// up and down by 0.1 around the target, because an equal value also steps down.
        /// </summary>
        private double GetCurrentTemperature()
        {
            if (_setTemperature > 0.1)
            {
                if (_currentTemperature < _setTemperature)
                {
                    _currentTemperature += 0.1;
                }
                else
                {
                    _currentTemperature -= 0.1;
                }
            }
            else
            {
                if (_currentTemperature < _ambientTemperature)
                {
                    _currentTemperature += 0.1;
                }
                else
                {
                    _currentTemperature -= 0.1;
                }
            }
            return _currentTemperature;

        }


    }


}
