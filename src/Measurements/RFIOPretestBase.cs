using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Debug;
using Agilent.NPIM943X.Flash;
using Agilent.TMDeveloper.ComponentModel;
// for file reading/writing
using Agilent.Apa.MfgTools.MtGeneric;
using Agilent.Apa.MfgTools.PersistLimitsUtil;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Modules.M9430xPretest.Utilities;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Base for the RFIO pretest modules. Setup powers the board, checks the supply currents and
    /// loads the network analyzer port tables. Subclasses fill DrivingDataFields so results are
    /// published as conditions plus a datum and its limits.
    /// </summary>
    public abstract class RFIOPretestBase : Agilent.CalTest.Common.BaseTypes.TmrMeasurementModule
    {
        #region Class Variables

        /// <summary>The Cal Test attribute associated with this measurement module.</summary>
        CalTestAlgorithmAttribute mCalTestAttribute;

        private IConfigurationService mConfigurationService;
        private IStatusService mStatusService;
        private IDatapointService mM9430xDatapointService;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class with the specified container.
        /// </summary>
        /// <remarks>
        /// This constructor is required for the Integrated Development Environment (IDE).
        /// </remarks>
        /// <param name="container">The container.</param>
        public RFIOPretestBase(IContainer container)
            : base(container)
        {

   
            // Retrieve the calibration attribute for this test.


            object[] attributes = GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            // The attribute is inherited, so a subclass marked with CalTestAlgorithmAttribute
            // supplies the operation number. If no attribute is found, mCalTestAttribute stays
            // null and OperationNumber throws.
            if (attributes.Length > 0)
            {
                CalTestAlgorithmAttribute thisAttribute = (CalTestAlgorithmAttribute)attributes[0];
                mCalTestAttribute = thisAttribute;
            }
        }
        /// <summary>
        /// The parameterless constructor must read the attribute the same way as the container
        /// constructor, or OperationNumber fails for instances built without a container.
        /// </summary>
        public RFIOPretestBase()
        {

            object[] attributes = GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attributes.Length > 0)
            {
                CalTestAlgorithmAttribute thisAttribute = (CalTestAlgorithmAttribute)attributes[0];
                mCalTestAttribute = thisAttribute;
            }
        }

        /// <summary>
        /// Gets the associated Cal Test operation number.
        /// </summary>
        /// <value>The operation number.</value>
        public override int OperationNumber
        {
            get { return mCalTestAttribute.OperationNumber; }
        }


        #endregion

        #region Class Members
        #region User Functions

        /// <summary>
        /// Gets the configuration service.
        /// </summary>
        /// <value>The configuration service.</value>
        protected IConfigurationService ConfigurationService
        {
            get
            {
                // The service is looked up lazily on first use and cached after that, so it is
                // only resolved once the module is sited and GetService can answer.
                if (mConfigurationService == null)
                    mConfigurationService = (IConfigurationService)GetService(typeof(IConfigurationService));

                return mConfigurationService;
            }
        }

        /// <summary>
        /// Gets the status service.
        /// </summary>
        /// <value>The status service.</value>
        protected IStatusService StatusService
        {
            get
            {
                if (mStatusService == null)
                    mStatusService = (IStatusService)GetService(typeof(IStatusService));

                return mStatusService;
            }
        }

        /// <summary>
        /// Gets the SAW datapoint service.
        /// </summary>
        /// <value>The SAW datapoint service.</value>
        protected IDatapointService M9430xDatapointService
        {
            get
            {
                if (mM9430xDatapointService == null)
                    mM9430xDatapointService = (IDatapointService)GetService(typeof(IDatapointService));

                return mM9430xDatapointService;
            }
        }
        #endregion

        /// <summary>
        /// Applies the cal arrays.
        /// </summary>
        protected override void ApplyCalArrays()
        {
            // This pretest has no calibration arrays, so the cal-array overrides do nothing and
            // report an empty array of size zero.
            return;
        }
        /// <summary>
        /// Persists the cal arrays.
        /// </summary>
        protected override void PersistCalArrays()
        {
            return;
        }

        /// <summary>
        /// Gets the calibration array.
        /// </summary>
        /// <param name="calArrayName">Name of the cal array.</param>
        /// <returns>The array.</returns>
        protected override List<double> GetCalArray(string calArrayName)
        {
            return (new List<double>());
        }
        /// <summary>
        /// Returns cal array size.
        /// </summary>
        /// <param name="calArrayName">Name of the cal array.</param>
        /// <returns>Size of the cal array.</returns>
        protected override int GetCalArraySize(string calArrayName)
        {
            return 0;
        }

        /// <summary>
        /// Sets the size of the cal array.
        /// </summary>
        /// <param name="calArrayName">Name of the cal array.</param>
        /// <param name="size">The size.</param>
        protected override void SetCalArraySize(string calArrayName, int size)
        {
            return;
        }

        /// <summary>
        /// Writes the cal array.
        /// </summary>
        /// <param name="calArrayName">Name of the cal array.</param>
        /// <param name="array">The array.</param>
        protected override void WriteCalArray(string calArrayName, List<double> array)
        {
            return;
        }
        /// <summary>
        /// Field names of the result conditions, in the same order as the semicolon-separated parts
        /// of the condition string. A trailing "(unit)" becomes the unit, as in "Frequency(MHz)".
        /// While the list is empty, results go through the base publisher.
        /// </summary>
        protected List<string> DrivingDataFields = new List<string>();

        protected Register_Debug DebugBoardReg;
        protected RFIODebugBoardDriver RFIODriver;
        [Resource(ResourceKind.Instrument, "NA")]
        protected InstrumentBase NetworkAnalyzer;
        [Resource(ResourceKind.Instrument, "PS")]
        protected InstrumentBase PowerSupply;
        protected CSVDrivingData mDrivingData;
        protected ArrayList mSubTests;
        protected string RFIOBoardNum, RFIOPowerSupply;

        /// <summary>
        /// Initializes instruments and devices.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
            ///Add addressing for debug board
            DebugBoardReg = new Register_Debug();
            RFIODriver = new RFIODebugBoardDriver(DebugBoardReg);
            NetworkAnalyzer = (InstrumentBase)SubmoduleService.GetSubmodule(this, "NA", typeof(InstrumentBase), true);
            PowerSupply = (InstrumentBase)SubmoduleService.GetSubmodule(this, "PS", typeof(InstrumentBase), true);
        }
        /// <summary>
        /// Initializes hardware for testing
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            // Missing flags fall back to E3631 and M9430-63009. Any other value is logged as an
            // error and replaced with the same default, so later code only ever sees the two
            // supported values for each flag.
            RFIOBoardNum = ConfigurationService.GetFlag("RFIOBoardNum");
            RFIOPowerSupply = ConfigurationService.GetFlag("RFIOPowerSupply");
            if (RFIOPowerSupply == null) RFIOPowerSupply = "E3631";
            if (RFIOPowerSupply != "E3631" && RFIOPowerSupply != "E3648")
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Error: RFIOPowerSupply flag has invalid value.  Assuming it is E3631");
                RFIOPowerSupply = "E3631";
            }
            if (RFIOBoardNum == null) RFIOBoardNum = "M9430-63009";
            if (RFIOBoardNum != "M9430-63009" && RFIOBoardNum != "M9430-63058")
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Error: RFIOBoardNum flag has invalid value.  Assuming RFIO is M9430-63009.");
                RFIOBoardNum = "M9430-63009";
            }

            RFIODriver.RFIOTypeString = RFIOBoardNum;

            // The port tables are loaded before any hardware is touched, so a missing CSV file
            // fails the setup before the board is powered.
            LoadNAPortSettings();

            ////PowerSupply Stuff
            PowerSupply.WriteDevice("*RST");
            PowerSupply.OperationComplete();
            PowerSupply.WriteDevice("OUTP OFF");
            PowerSupply.OperationComplete();

            if (RFIOPowerSupply == "E3631")
            {
                // The E3631 takes voltage and current limit in one APPL command per output. The
                // E3648 needs each output selected before VOLT and CURR are set. Both get 3.5 V at
                // 3 A and 12.2 V at 1 A.
                PowerSupply.WriteDevice("APPL P6V, 3.5, 3");            // Set PS voltages 
                PowerSupply.WriteDevice("APPL P25V, 12.2, 1");
            }
            else //E3648
            {
                PowerSupply.WriteDevice("INST:SEL OUT1");
                PowerSupply.WriteDevice("VOLT 3.5");
                PowerSupply.WriteDevice("CURR 3");
                PowerSupply.WriteDevice("INST:SEL OUT2");
                PowerSupply.WriteDevice("VOLT 12.2");
                PowerSupply.WriteDevice("CURR 1.0");
            }
            PowerSupply.WriteDevice("OUTP ON");                     //Turn on power supply
            PowerSupply.OperationComplete();

            // Give the supply outputs time to settle before the board is switched on and its
            // current is read.
            Thread.Sleep(5000);

            ///Power up the RFIO
            RFIODriver.DebugboardPsOn();

            if (RFIOPowerSupply == "E3631")
            {
                // Abort thresholds are 2 A on the low-voltage rail and 0.9 A on the 12 V rail. The
                // output is switched off before throwing, so a faulty board is not left powered.
                // The exception texts quote different figures from these thresholds.
                if (Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR? P6V")) > 2) //Was P3V6, but this could be the digital supply.
                {
                    PowerSupply.WriteDevice("OUTP OFF");
                    System.Exception myexcep = new System.Exception("P3V2 power supply exceeds 1.8A.  Aborting.");
                    throw myexcep;
                }

                if (Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR? P25V")) > .9) //anything to ground?
                {
                    PowerSupply.WriteDevice("OUTP OFF");
                    System.Exception myexcep = new System.Exception("12V power supply current exceeds 400mA.  Aborting.");
                    throw myexcep;
                }
            }
            else //E3648
            {
                PowerSupply.WriteDevice("INST:SEL OUT1");
                // On the E3648, MEAS:CURR? reads the currently selected output, so each output is
                // selected before its own reading.
                double p3v2supply = Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR?"));
                PowerSupply.WriteDevice("INST:SEL OUT2");
                double p12vsupply = Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR?"));

                if (p3v2supply > 2) //Was P3V6, but this could be the digital supply.
                {
                    PowerSupply.WriteDevice("OUTP OFF");
                    System.Exception myexcep = new System.Exception("P3V2 power supply exceeds 1.8A.  Aborting.");
                    throw myexcep;
                }

                if (p12vsupply > .9) //anything to ground?
                {
                    PowerSupply.WriteDevice("OUTP OFF");
                    System.Exception myexcep = new System.Exception("12V power supply current exceeds 400mA.  Aborting.");
                    throw myexcep;
                }

            }
            // The network analyzer is reset, then the saved state file is loaded from the
            // analyzer's own drive.
            NetworkAnalyzer.WriteDevice("*RST");
            NetworkAnalyzer.OperationComplete();
            NetworkAnalyzer.WriteDevice("MMEM:LOAD \"D:\\B2RFIO_Loopback.sta\"");

            //Sets up a generic test path and turns RF2 off
            RFIODriver.RFIODefaultSetting();

        }

        /// <summary>
        /// Measures each driving-data row: sets the row's board path, picks the cal set and
        /// S-parameter for the row's two ports, reads the analyzer's trace in that cal set,
        /// interpolates it to the row's frequencies and judges each point against the row's
        /// limits. The outcome is Fail when any point fails.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            SetProgressBarTotalSteps(mSubTests.Count);
            foreach (object row in mSubTests)
            {
                string subTest = row.ToString();
                SetBoardPath(subTest);

                string sParam = RFIOPortMeasurement.LoadCalSet(mDrivingData, subTest, DrivingDataFields, NetworkAnalyzer, "B2RFIO_",
                    FindCalSetName, SetupTestSetPorts, GetNASParam);

                List<double> measFreqs, measData;
                RFIOPortMeasurement.MeasureTrace(NetworkAnalyzer, sParam, out measFreqs, out measData);
                List<double> freqs = RFIOPortMeasurement.GetFrequencies(mDrivingData, subTest);
                List<double> data = InterpDataList(measFreqs, measData, freqs);

                string units;
                double lower, upper;
                RFIOPortMeasurement.GetLimits(mDrivingData, subTest, out units, out lower, out upper);
                for (int i = 0; i < freqs.Count; i++)
                {
                    UpdateStatus(compareDatumToLimits(data[i], lower, upper));
                    UpdateTestResult(RFIOPortMeasurement.Condition(mDrivingData, subTest, DrivingDataFields, sParam, freqs[i]), data[i], units, upper, lower);
                }
                IncrementProgress();
            }
            return Status;
        }

        /// <summary>
        /// Sets the row's board path from the default setting: the path named in "Board Path",
        /// then the settings that the operation's fields name (high power path, limiting amp,
        /// uplink preamp and attenuation, source attenuator 610 or 640).
        /// </summary>
        protected void SetBoardPath(string subTest)
        {
            string path;
            bool hiPwr = false;
            mDrivingData.GetData(subTest, "Board Path", out path);
            if (DrivingDataFields.Contains("High power path")) mDrivingData.GetData(subTest, "High power path", out hiPwr);
            RFIODriver.RFIODefaultSetting();
            switch (path)
            {
                case "Full Dnlink 1": RFIODriver.Set_Full_Dnlink_1(); break;
                case "Full Dnlink 2": RFIODriver.Set_Full_DnLink_2(); break;
                case "Half Dnlink 1": RFIODriver.Set_Half_DnLink_1(hiPwr); break;
                case "Half Dnlink 2": RFIODriver.Set_Half_DnLink_2(hiPwr); break;
                case "Full Uplink 1": RFIODriver.Set_Full_UpLink_1(); break;
                case "Full Uplink 2": RFIODriver.Set_Full_UpLink_2(); break;
                case "Half Uplink 1": RFIODriver.Set_Half_UpLink_1(); break;
                case "Half Uplink 2": RFIODriver.Set_Half_UpLink_2(); break;
                case "Full Duplex 1": RFIODriver.Set_Full_Dnlink_1(); RFIODriver.Set_Full_UpLink_1(); break;
                case "Source Loopback": RFIODriver.Source_LPB(); break;
                default: throw new Exception("Invalid RFIO board path: " + path);
            }
            RFIOPortMeasurement.ApplyRowSettings(mDrivingData, subTest, DrivingDataFields, RFIODriver.Limiting_Amp_OnOff,
                RFIODriver.Set_UpLink_PA_On_Off, RFIODriver.Set_Rec_Attn, RFIODriver.Set_First_Src_Attn, RFIODriver.Set_Second_Src_Attn);
        }

        /// <summary>
        /// Turn off the power supplies.
        /// </summary>
        protected override void UserCleanup()
        {
            // The debug board is closed before the instruments are reset, so the board is released
            // while the supply is still in a known state.
            RFIODriver.CloseDebug();
            PowerSupply.WriteDevice("*RST");
            NetworkAnalyzer.WriteDevice("*RST");
        }

        /// <summary>
        /// Compare to limits, return false if out of limits.
        /// </summary>
        /// <param name="datum"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        protected bool compareDatumToLimits(double datum, double lower, double upper)
        {
            bool is_success = true;

            // The negated comparisons make a NaN datum fail, because every comparison with NaN is
            // false. The limits are inclusive.
            if (!(datum >= lower) || !(datum <= upper))
            {
                is_success = false;
            }

            return is_success;
        }

        /// <summary>
        /// Updates the Test Result.
        /// </summary>
        /// <param name="condition">The condition under which the measurement was taken.</param>
        /// <param name="value">The value of the measurement.</param>
        /// <param name="valueUnits">The value units of the numeric value.</param>
        /// <param name="uL">The upper limit.</param>
        /// <param name="lL">The lower limit.</param>
        protected override void UpdateTestResult(string condition, double value, string valueUnits, double uL, double lL)
        {
            if (DrivingDataFields.Count == 0) base.UpdateTestResult(condition, value, valueUnits, uL, lL);
            else
            {
                // The pattern matches a parenthesised group at the end of the field name.
                // Substring(1, Length - 2) strips the parentheses, so "Frequency(MHz)" gives the
                // header "Frequency" and the unit "MHz".
                String expr = @"(\(.*\)\Z)";            //Define pattern which will let us extract units from data fields
                ResultsService.Open(this, "TestPoint", "TestPoint");
                String[] strs = condition.Split(';');
                // A condition string such as "Iso;RFIO1;S21;1000" must have exactly one part per
                // field, otherwise the headers and values would be paired wrongly.
                if (strs.Length != DrivingDataFields.Count) //Make sure we've got the correct number of strings
                {
                    throw new Exception("Number of fields does not match condition string.  Please check code.");
                }
                for (int i = 0; i < strs.Length; i++)
                {
                    Match m = Regex.Match(DrivingDataFields[i], expr);
                    if (m.Success)
                    {
                        // Extract headers/units from data fields, add to results
                        String header = DrivingDataFields[i].Substring(0, m.Index);
                        String unit = m.Value.Substring(1, m.Value.Length - 2);
                        ResultsService.AddValue(this, header, strs[i], new Attribute[] { new PropertyKindAttribute(PropertyKinds.Condition), new UnitsAttribute(unit) });
                    }
                    else //If units were not found in field name, add result with no units
                    {
                        ResultsService.AddValue(this, DrivingDataFields[i], strs[i], new Attribute[] { new PropertyKindAttribute(PropertyKinds.Condition) });

                    }
                }
                //Construct datum and limit results, then publish
                ResultsService.AddValue(this, "Datum", value, new Attribute[] { new PropertyKindAttribute(PropertyKinds.DataMeasured), new UnitsAttribute(valueUnits) });
                // The Limit record is opened inside TestPoint. There are two opens, so there are
                // two publishes: the first closes Limit and the second closes TestPoint.
                ResultsService.Open(this, "Limit", "Limit");
                ResultsService.AddValue(this, "UL", uL, valueUnits);
                ResultsService.AddValue(this, "LL", lL, valueUnits);
                ResultsService.Publish(this);
                ResultsService.Publish(this);
            }

        }
        protected void PrintDrivingDataFields()
        {
            string fieldstring = "";
            for (int i = 0; i < DrivingDataFields.Count; i++)
            {
                fieldstring += DrivingDataFields[i];
                if (i < DrivingDataFields.Count - 1) fieldstring += ";";
            }
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SubModule, fieldstring);
        }
        /// <summary>
        /// Both frequency lists must be sorted ascending and use the same units. idx only ever
        /// moves forward, so the requested frequencies are expected in ascending order. Outside the
        /// measured range the nearest endpoint value is used instead of extrapolating. Example:
        /// measured (100, -20) and (200, -30), requested 150, gives slope -0.1 and a result of -0.1
        /// * (150 - 200) + (-30) = -25.
        /// </summary>
        protected List<double> InterpDataList(List<Double> Meas_freqs, List<Double> Meas_data, List<Double> Result_freqs)
        {
            ///Take measured frequencies and measured data in two lists.Interpolates (unly up to measured frequencies) and reports
            ///Lists now all in MHz.
            List<double> Result_data = new List<double>();
            int idx = 0;
            for (int i = 0; i < Result_freqs.Count; i++)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Looking for datapoint at: " + Result_freqs[i].ToString() + " MHz.");
                if (idx == Meas_freqs.Count - 1)
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Notification, "InterpDataList: Warning, already at end of measured data, all further values will be equal to last measured datapoint.");
                }
                // The search restarts at the last matched index, not at index zero, so a sorted
                // request list is handled in a single pass. If Meas_freqs is empty nothing is
                // added, and the logging line after this loop throws.
                for (int j = idx; j < Meas_freqs.Count; j++)
                {
                    //Found a direct equal match
                    if (Meas_freqs[j] == Result_freqs[i])
                    {
                        Result_data.Add(Meas_data[j]);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Found exact frequency match at " + Meas_freqs[j].ToString());
                        idx = j;
                        break;
                    }
                    if (Meas_freqs[j] > Result_freqs[i])
                    {
                        if (j == 0)
                        {
                            Result_data.Add(Meas_data[j]);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: First measured frequency is greater than requested frequency. Using first datapoint.");
                        }
                        else
                        {
                            //Did not find a direct equal match, but our measured frequency is greater than requested.  Interpolate.
                            double slope = (Meas_data[j] - Meas_data[j - 1]) / (Meas_freqs[j] - Meas_freqs[j - 1]);
                            Result_data.Add(slope * (Result_freqs[i] - Meas_freqs[j]) + Meas_data[j]);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Unable to find exact frequency match, interpolating between measured frequencies "
                                + Meas_freqs[j - 1].ToString() + " and " + Meas_freqs[j].ToString() + " MHz.");
                        }
                        idx = j;
                        break;
                    }
                    if (j == Meas_freqs.Count - 1)
                    {
                        //We've gone through the entire data list and the frequency is greater than any measured frequency.  Use last datapoint.
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Requested frequency greater than last measured frequency. Using last datapoint.");
                        Result_data.Add(Meas_data[j]);
                        idx = j;
                        break;
                    }
                }
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Result # " + Result_data.Count.ToString() + " is: " + Result_data[Result_data.Count - 1].ToString() + " .");
            }
            if (Result_data.Count != Result_freqs.Count)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "InterpDataList: Number of results does not match number of requested datapoints.");
                throw new Exception("Error in InterpDataList.");
            }
            return Result_data;
        }

        private Dictionary<string, string> RFIO_Port_Connections;
        private Dictionary<string, Dictionary<string, string>> NA_Port_Settings;
        /// <summary>
        /// The first table maps each RFIO port to a test-set port. The second maps, for each
        /// analyzer configuration, the test-set port on analyzer ports 1 to 4 back to that port
        /// number. Duplicate keys in either CSV file make Add throw.
        /// </summary>
        private void LoadNAPortSettings()
        {
            CSVDrivingData drivingdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\RFIONAPortAssignments.csv");
            ArrayList rfioportlist = drivingdata.GetKeyDataList();
            RFIO_Port_Connections = new Dictionary<string, string>();
            for (int i = 0; i < rfioportlist.Count; i++)
            {
                string rfioport = rfioportlist[i].ToString();
                string naport;
                drivingdata.GetData(rfioport, "Test Set Port", out naport);
                RFIO_Port_Connections.Add(rfioport, naport);
            }

            drivingdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\RFIONACalSetConfigs.csv");
            ArrayList configlist = drivingdata.GetKeyDataList();
            NA_Port_Settings = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < configlist.Count; i++)
            {
                string config = configlist[i].ToString();
                NA_Port_Settings.Add(config, new Dictionary<string, string>());
                string targetport1;
                drivingdata.GetData(config, "Port 1", out targetport1);
                string targetport2;
                drivingdata.GetData(config, "Port 2", out targetport2);
                string targetport3;
                drivingdata.GetData(config, "Port 3", out targetport3);
                string targetport4;
                drivingdata.GetData(config, "Port 4", out targetport4);
                NA_Port_Settings[config].Add(targetport1, "1");
                NA_Port_Settings[config].Add(targetport2, "2");
                NA_Port_Settings[config].Add(targetport3, "3");
                NA_Port_Settings[config].Add(targetport4, "4");
            }
        }

        /// <summary>
        /// Returns the first configuration whose four ports include both given ports, or null if
        /// there is none. An unknown RFIO port name throws KeyNotFoundException.
        /// </summary>
        protected string FindCalSetName(string port1, string port2)
        {
            Dictionary<string, Dictionary<string, string>>.KeyCollection configList = NA_Port_Settings.Keys;
            string port1net = RFIO_Port_Connections[port1];
            string port2net = RFIO_Port_Connections[port2];
            foreach (string config in configList)
            {
                if (NA_Port_Settings[config].ContainsKey(port1net) && NA_Port_Settings[config].ContainsKey(port2net)) return config;
            }
            return null;
        }

        /// <summary>
        /// Builds the S-parameter name from the two analyzer port numbers. For example, ports
        /// mapped to 2 and 1 give "S21". The first argument therefore picks the first index.
        /// </summary>
        protected string GetNASParam(string port1, string port2, string PortConf)
        {
            string paraString = "S" + NA_Port_Settings[PortConf][RFIO_Port_Connections[port1]];
            paraString += NA_Port_Settings[PortConf][RFIO_Port_Connections[port2]];
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug,
                "NA S Parameter setting for ports " + port1 + " and " + port2 + " in configuration " + PortConf + " is: " + paraString);
            return paraString;
        }
        protected void SetupTestSetPorts(string PortConf)
        {
            // The test-set port numbers are fixed here for each configuration, and the static
            // decoder maps below list the same layouts. A configuration name not listed here
            // throws before anything is written to the analyzer.
            switch (PortConf)
            {
                case "Receiver":
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT1 \"7\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT2 \"2\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT3 \"4\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT4 \"3\"");
                    break;
                case "Loopback":
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT1 \"7\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT2 \"8\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT3 \"4\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT4 \"1\"");
                    break;
                case "Source":
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT1 \"1\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT2 \"8\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT3 \"2\"");
                    NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT4 \"3\"");
                    break;
                default:
                    throw new Exception("Invalid test set port configuration.");
            }
            NetworkAnalyzer.OperationComplete();
        }
        
        protected static Dictionary<string, string> ReceiverConfNAPortDecoder = new Dictionary<string, string>() { { "RCVR", "1" }, { "RFIO2", "2" }, { "RFIO4", "3" }, { "RFIO3", "4" } };
        protected static Dictionary<string, string> LoopbackConfNAPortDecoder = new Dictionary<string, string>() { { "RCVR", "1" }, { "SRC", "2" }, { "RFIO4", "3" }, { "RFIO1", "4" } };
        protected static Dictionary<string, string> SourceConfNAPortDecoder = new Dictionary<string, string>() { { "RFIO1", "1" }, { "SRC", "2" }, { "RFIO2", "3" }, { "RFIO3", "4" } };
        #endregion
    }

    /// <summary>
    /// The steps of an RFIO port measurement that every RFIO board family does alike: a driving-data
    /// row's ports and frequencies, the S-parameter trace read from the network analyzer, and each
    /// point's condition named from the operation's fields.
    /// </summary>
    internal static class RFIOPortMeasurement
    {
        /// <summary>
        /// Picks the row's cal set from its ports, sets the test set up for it and loads its state
        /// file (prefix + cal set + ".sta"), then, where the operation has a "Power" field, the
        /// row's source level; gives the S-parameter that measures the out port from the in port.
        /// </summary>
        public static string LoadCalSet(CSVDrivingData drivingData, string subTest, List<string> fields, InstrumentBase networkAnalyzer,
            string stateFilePrefix, Func<string, string, string> findCalSetName, Action<string> setupTestSetPorts,
            Func<string, string, string, string> getNASParam)
        {
            string outPort, inPort;
            GetPorts(drivingData, subTest, out outPort, out inPort);
            string calSet = findCalSetName(outPort, inPort);
            setupTestSetPorts(calSet);
            networkAnalyzer.WriteDevice("MMEM:LOAD \"D:\\" + stateFilePrefix + calSet + ".sta\"");
            if (fields.Contains("Power"))
            {
                string power;
                drivingData.GetData(subTest, "Power", out power);
                networkAnalyzer.WriteDevice("SOUR:POW " + power);
            }
            return getNASParam(outPort, inPort, calSet);
        }

        /// <summary>
        /// Applies the board settings that the operation's fields name, from the row: limiting amp,
        /// uplink preamp ("Preamp" or "RCVR Amp"), receiver attenuation, source attenuator 610 or 640.
        /// </summary>
        public static void ApplyRowSettings(CSVDrivingData drivingData, string subTest, List<string> fields, Action<bool> limitingAmp,
            Action<bool> uplinkPreamp, Action<int> receiverAttenuation, Action<int> firstSourceAttenuation, Action<int> secondSourceAttenuation)
        {
            bool on;
            int dB;
            if (fields.Contains("Limiting Amp Path"))
            {
                drivingData.GetData(subTest, "Limiting Amp Path", out on);
                limitingAmp(on);
            }
            foreach (string preamp in new string[] { "Preamp", "RCVR Amp" })
            {
                if (!fields.Contains(preamp)) continue;
                drivingData.GetData(subTest, preamp, out on);
                uplinkPreamp(on);
            }
            if (fields.Contains("Attenuation"))
            {
                drivingData.GetData(subTest, "Attenuation", out dB);
                receiverAttenuation(dB);
            }
            if (fields.Contains("Attenuator"))
            {
                string attenuator;
                drivingData.GetData(subTest, "Attenuator", out attenuator);
                drivingData.GetData(subTest, "Attenuator Setting(dB)", out dB);
                if (attenuator == "610") firstSourceAttenuation(dB);
                else if (attenuator == "640") secondSourceAttenuation(dB);
                else throw new Exception("Invalid source attenuator: " + attenuator);
            }
        }

        /// <summary>The row's "Out Port" and "In Port": the S-parameter measures the first from the second.</summary>
        public static void GetPorts(CSVDrivingData drivingData, string subTest, out string outPort, out string inPort)
        {
            drivingData.GetData(subTest, "Out Port", out outPort);
            drivingData.GetData(subTest, "In Port", out inPort);
        }

        /// <summary>The row's limits ("LL", "UL", inclusive) and the units of its readings ("Units").</summary>
        public static void GetLimits(CSVDrivingData drivingData, string subTest, out string units, out double lower, out double upper)
        {
            drivingData.GetData(subTest, "Units", out units);
            drivingData.GetData(subTest, "LL", out lower);
            drivingData.GetData(subTest, "UL", out upper);
        }

        /// <summary>The row's "Frequency(MHz)": ascending frequencies in MHz, separated by spaces.</summary>
        public static List<double> GetFrequencies(CSVDrivingData drivingData, string subTest)
        {
            string text;
            drivingData.GetData(subTest, "Frequency(MHz)", out text);
            List<double> freqs = new List<double>();
            foreach (string f in text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                freqs.Add(Convert.ToDouble(f, CultureInfo.InvariantCulture));
            return freqs;
        }

        /// <summary>
        /// Measures the S-parameter in one sweep and reads the trace: its frequencies in MHz and the
        /// formatted data (the analyzer sends two values per point, the first is the reading).
        /// </summary>
        public static void MeasureTrace(InstrumentBase networkAnalyzer, string sParam, out List<double> freqsMHz, out List<double> data)
        {
            networkAnalyzer.WriteDevice("CALC1:PAR1:DEF " + sParam);
            networkAnalyzer.WriteDevice("TRIG:SING");
            networkAnalyzer.OperationComplete();
            freqsMHz = new List<double>();
            foreach (string f in networkAnalyzer.QueryDevice("SENS1:FREQ:DATA?").Split(','))
                freqsMHz.Add(Convert.ToDouble(f, CultureInfo.InvariantCulture) / 1e6);
            data = new List<double>();
            string[] values = networkAnalyzer.QueryDevice("CALC1:DATA:FDAT?").Split(',');
            for (int i = 0; i < values.Length; i += 2)
                data.Add(Convert.ToDouble(values[i], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The point's condition for UpdateTestResult: one part per field, "S-Parameter" and
        /// "Frequency(MHz)" as measured, every other field from the row's column of that name.
        /// </summary>
        public static string Condition(CSVDrivingData drivingData, string subTest, List<string> fields, string sParam, double freqMHz)
        {
            List<string> parts = new List<string>();
            foreach (string field in fields)
            {
                string value;
                if (field == "S-Parameter") value = sParam;
                else if (field == "Frequency(MHz)") value = freqMHz.ToString(CultureInfo.InvariantCulture);
                else drivingData.GetData(subTest, field, out value);
                parts.Add(value);
            }
            return string.Join(";", parts.ToArray());
        }
    }
}
