using System;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Agilent.NPITestbase.InstrumentControl;
using Agilent.NPITestbase.FTDIoperation;
using Agilent.NPIM943X.Debug;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.NPITestbase.CSVData;
using Agilent.NPIM943X.Modulator;
using Agilent.Apa.Padb;
using Agilent.Apa.MfgTools.Manufacturing.ProductionBase.Algorithms;
using Agilent.Apa.MfgTools.MfgUtils;


using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using System.Collections.Generic;

using Agilent.CalTest.Common;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.RFIO;
using Agilent.NPIM943X.Drivers;
using Agilent.Apa.Padb.PADBData;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements {
	/// <summary>
	/// Shared setup for the Cannon20 RFIO pretests. It powers the board, checks the supply
	/// currents, maps RFIO ports to network-analyzer ports and reports each test point with its
	/// limits.
	/// </summary>
	abstract public class RFIOPretestBaseCannon20 : TmrMeasurementModule {

		private CalTestAlgorithmAttribute mCalTestAttribute;

        // DebugBoard variable - used by RFIO modules.
        protected Register_Debug DebugBoardReg;
        // Drivers that are exposed to calling classes.
        protected RFIODebugBoardDriverCannon20 RFIODriver;

        // Resources
        [Resource(ResourceKind.Instrument, "NA")]
        protected InstrumentBase NetworkAnalyzer;

        [Resource(ResourceKind.Instrument, "PS")]
        protected InstrumentBase PowerSupply;

        protected CSVDrivingData mDrivingData;
        protected ArrayList mSubTests;
        protected string RFIOBoardNum;
        protected string RFIOPowerSupply;

        //////////////////
        // RFIO Port Key
        // Receiver port decoder
        protected static Dictionary<string, string> ReceiverConfNAPortDecoder = new Dictionary<string, string>() { { "RCVR", "1" }, { "RFIO2", "2" }, { "RFIO4", "3" }, { "RFIO3", "4" } };
        // Loopback port decoder
        protected static Dictionary<string, string> LoopbackConfNAPortDecoder = new Dictionary<string,string>() { { "RCVR", "1" }, { "SRC", "2"}, { "RFIO4", "3" }, { "RFIO1", "4" } };
        // Source port decode
        protected static Dictionary<string, string> SourceConfNAPortDecoder = new Dictionary<string, string>() { { "RFIO1", "1" }, { "SRC", "2" }, { "RFIO2", "3" }, { "RFIO3", "4" } };
        //////////////////

        private Dictionary<string, string> RFIO_Port_Connections;
        private Dictionary<string, Dictionary<string, string>> NA_Port_Settings;

        // Configuration, status, and datapoint services
        private IConfigurationService mConfigurationService;
        private IStatusService mStatusService;
        private IDatapointService mM9430xDatapointService;

        // Use for Harness stuff
        protected bool bRFIOHarnessManualTest = false;
        protected List<string> DrivingDataFields = new List<string>();




#region Constructors

		public RFIOPretestBaseCannon20(System.ComponentModel.IContainer container)
			: base(container) {
			// Caches the operation attribute so OperationNumber can return its number. If a
			// subclass lacks the attribute, the field stays null and OperationNumber will throw.
			object[] foo = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
			if (foo.Length > 0) {
				CalTestAlgorithmAttribute bar = (CalTestAlgorithmAttribute)foo[0];
				this.mCalTestAttribute = bar;
			}
		}


		public RFIOPretestBaseCannon20()
			: base() {
			object[] foo = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
			if (foo.Length > 0) {
				CalTestAlgorithmAttribute bar = (CalTestAlgorithmAttribute)foo[0];
				this.mCalTestAttribute = bar;
			}
		}

#endregion

        // Returns instrument state number for result file
        public override int OperationNumber {
            // Throws a NullReferenceException when the concrete class carries no
            // CalTestAlgorithmAttribute.
            get { return mCalTestAttribute.OperationNumber; }
        }



#region Properties

		/// <summary>
		/// The service is looked up on first use and then cached. It stays null if the container
		/// does not provide it.
		/// </summary>
		protected IConfigurationService ConfigurationService {
            // For working dirctory.
			get {
				if (mConfigurationService == null) {
					mConfigurationService = (IConfigurationService)this.GetService(typeof(IConfigurationService));
				}
				return mConfigurationService;
			}
		}

		protected IStatusService StatusService {
			get {
				// stores state of algorithm
				if (mStatusService == null) {
					mStatusService = (IStatusService)this.GetService(typeof(IStatusService));
				}
				return mStatusService;
			}
		}
		protected IDatapointService M9430xDatapointService {
			get {
				if (mM9430xDatapointService == null) {
					mM9430xDatapointService = (IDatapointService)this.GetService(typeof(IDatapointService));
				}
				return mM9430xDatapointService;
			}
		}

#endregion

		/// <summary>
		/// This module keeps no cal arrays, so the cal-array overrides do nothing and report an
		/// empty list or a size of 0.
		/// </summary>
		protected override void ApplyCalArrays ( ) {
		}

		protected override void PersistCalArrays ( ) {
		}

		protected override List<double> GetCalArray (string calArrayName ) {
			return new List<double>();
		}

		protected override int GetCalArraySize (string calArrayName ) {
			return 0;
		}

		protected override void SetCalArraySize (string calArrayName, int size ) {
		}

		protected override void WriteCalArray (string calArrayName, System.Collections.Generic.List<double> array ) {
		}
		
		
#region User Code Setup/Cleanup

		protected override void UserAssemble ( ) {
			base.UserAssemble();

			this.DebugBoardReg = new Register_Debug();
            this.RFIODriver = new RFIODebugBoardDriverCannon20(DebugBoardReg);

			// Fetches the network analyzer and power supply here so UserSetup can drive them.
			this.NetworkAnalyzer = (InstrumentBase)SubmoduleService.GetSubmodule(this, "NA", typeof(InstrumentBase), true);
			this.PowerSupply = (InstrumentBase)SubmoduleService.GetSubmodule(this, "PS", typeof(InstrumentBase), true);

			
		}

        protected override void UserSetup()
        {
 			base.UserSetup();

            CSVDrivingData HarnessDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\PretestConfig1.csv");
            ArrayList HarnessSubTests = HarnessDrivingData.GetKeyDataList();
            // Row 12 of the pretest config table holds the manual-harness flag. Reordering the
            // rows in that CSV changes which setting is read.
            HarnessDrivingData.GetData(HarnessSubTests[11].ToString(), "ConfigValue", out bRFIOHarnessManualTest);
            HarnessDrivingData.Clear();

            RFIOBoardNum = this.ConfigurationService.GetFlag("RFIOBoardNum");

            // Set RFIO PWR Supply string flag
            RFIOPowerSupply = this.ConfigurationService.GetFlag("RFIOPowerSupply");
            if(RFIOPowerSupply == null)
                RFIOPowerSupply = "E3648";            
            // An unknown supply name falls back to E3648 with a warning. E3631 is rejected
            // outright below because it is not allowed for this board.
            if (RFIOPowerSupply != "E3631" && RFIOPowerSupply != "E3648") {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Warnings_And_Errors, "Error: RFIOPowerSupply flag has invalid value.  Assuming it is E3648");
                RFIOPowerSupply = "E3648";
            }
            if(RFIOPowerSupply == "E3631")
            {
                throw new Exception("Cannot use E3631 power supply for Cannon2 RFIO Pretest");
            }

            if(RFIOBoardNum == null)
                RFIOBoardNum = "M9420-63002";
            // Only one board number is supported. Any other value is logged and then overridden.
            if (RFIOBoardNum != "M9420-63002") {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Warnings_And_Errors, "Error: RFIOBoardNum flag has invalid value.  Assuming RFIO is M9420-63002.");
                RFIOBoardNum = "M9420-63002";
            }
            this.RFIODriver.RFIOTypeString = RFIOBoardNum;

            // The port maps have to be loaded before any FindCalSetName or GetNASParam call.
            LoadNAPortSettings();

            PowerSupply.WriteDevice("*RST");
            PowerSupply.OperationComplete();

            // Outputs stay off while OUT1 is set to 3.5 V / 3.5 A and OUT2 to 12.2 V / 2.5 A. They
            // are only switched on together after both are configured.
            PowerSupply.WriteDevice("OUTP OFF");
            PowerSupply.OperationComplete();
            PowerSupply.WriteDevice("INST:SEL OUT1");
            PowerSupply.WriteDevice("VOLT 3.5");
            PowerSupply.WriteDevice("CURR 3.5");
            PowerSupply.WriteDevice("INST:SEL OUT2");
            PowerSupply.WriteDevice("VOLT 12.2");
            PowerSupply.WriteDevice("CURR 2.5");
            PowerSupply.WriteDevice("OUTP ON");
            PowerSupply.OperationComplete();
            // Waits for supplies to up to spec.
            System.Threading.Thread.Sleep(8000);
            // Turn on the debug board.  Without the debug board, the PIC cannot talk properly.
            RFIODriver.DebugboardPsOn();

            // The currents are read after the 8 s settle and after the debug board is on, so the
            // readings include its load.
            PowerSupply.WriteDevice("INST:SEL OUT1");
            double Current3p2 = Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR?"));

            PowerSupply.WriteDevice("INST:SEL OUT2");
            double Current12 = Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR?"));

            // Either rail drawing more than 2 A turns the outputs off before throwing, so the
            // board is not left powered.
            if (Current3p2 > 2) {
                PowerSupply.WriteDevice("OUTP OFF");
                throw new Exception("P3V2 power supply exceeds 2A.  Aborting.");
            }
            if (Current12 > 2) {
                 PowerSupply.WriteDevice("OUTP OFF");
                 throw new Exception("12V power supply current exceeds 2 A.  Aborting.");
            }

            NetworkAnalyzer.WriteDevice(@"*RST");
            NetworkAnalyzer.OperationComplete();
            // Loads the saved loopback instrument state from the analyzer's own drive, not from
            // the test PC.
            NetworkAnalyzer.WriteDevice(@"MMEM:LOAD ""D:\C2RFIO_Loopback.sta""");
            // Set to default color of orange.
            RFIODriver.RFIODefaultSetting();
			
		}

		/// <summary>
		/// Closes the debug link before the supply is reset, while the board still has power.
		/// </summary>
		protected override void UserCleanup ( ) {
            RFIODriver.CloseDebug();
            PowerSupply.WriteDevice("*RST");
            NetworkAnalyzer.WriteDevice("*RST");
			
		}

        /// <summary>
        /// Measures each driving-data row as the RFIO base does: sets the row's board path, picks
        /// the cal set and S-parameter for the row's two ports, loads that cal set (at the row's
        /// "Power" where the operation has that field), measures the path at the row's frequencies
        /// and judges each point against the row's limits. The outcome is Fail when any point fails.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            SetProgressBarTotalSteps(mSubTests.Count);
            foreach (object row in mSubTests)
            {
                string subTest = row.ToString();
                SetBoardPath(subTest);

                string sParam = RFIOPortMeasurement.LoadCalSet(mDrivingData, subTest, DrivingDataFields, NetworkAnalyzer, "C2RFIO_",
                    FindCalSetName, SetupTestSetPorts, GetNASParam);

                List<double> freqs = RFIOPortMeasurement.GetFrequencies(mDrivingData, subTest);
                List<double> data = MeasurePath(sParam, freqs);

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
        /// The row's path at its frequencies (MHz): the S-parameter's trace read from the network
        /// analyzer, interpolated to the frequencies.
        /// </summary>
        protected virtual List<double> MeasurePath(string sParam, List<double> freqs)
        {
            List<double> measFreqs, measData;
            RFIOPortMeasurement.MeasureTrace(NetworkAnalyzer, sParam, out measFreqs, out measData);
            return InterpDataList(measFreqs, measData, freqs);
        }

        /// <summary>
        /// Sets the row's board path from the default setting: the path named in "Board Path" (the
        /// Tx port through the row's "Tx Path": HiPower, Thru or Att), then the settings that the
        /// operation's fields name (limiting amp, receiver preamp, uplink attenuation, source
        /// attenuator 610 or 640).
        /// </summary>
        protected void SetBoardPath(string subTest)
        {
            string path, txPath;
            bool hiPwr = false;
            mDrivingData.GetData(subTest, "Board Path", out path);
            if (DrivingDataFields.Contains("High power path")) mDrivingData.GetData(subTest, "High power path", out hiPwr);
            RFIODriver.RFIODefaultSetting();
            switch (path)
            {
                case "Tx":
                    mDrivingData.GetData(subTest, "Tx Path", out txPath);
                    RFIODriver.Set_TxCannon20((int)Enum.Parse(typeof(RFIODebugBoardDriverCannon20.Cannon20TxPath), txPath));
                    break;
                case "Rx": RFIODriver.Set_RxCannon20(); break;
                case "Full Dnlink 1": RFIODriver.Set_Full_Dnlink_1(); break;
                case "Half Dnlink 2": RFIODriver.Set_Half_DnLink_2(hiPwr); break;
                case "Full Uplink 1": RFIODriver.Set_Full_UpLink_1(); break;
                case "Half Uplink 2": RFIODriver.Set_Half_UpLink_2(); break;
                case "Full Duplex 1": RFIODriver.Set_Full_Dnlink_1(); RFIODriver.Set_Full_UpLink_1(); break;
                case "Source Loopback": RFIODriver.Source_LPB(); break;
                default: throw new Exception("Invalid RFIO board path: " + path);
            }
            RFIOPortMeasurement.ApplyRowSettings(mDrivingData, subTest, DrivingDataFields, RFIODriver.Limiting_Amp_OnOff,
                RFIODriver.Set_UpLink_PA_On_Off, RFIODriver.Set_Rec_Attn, RFIODriver.Set_First_Src_Attn, RFIODriver.Set_Second_Src_Attn);
        }

        /// <summary>
        /// Looks for a datum in the range by comparing it to the upper and lower limits
        /// </summary>
        /// <param name="datum">Value to check</param>
        /// <param name="lower">Lower limit</param>
        /// <param name="upper">Upper limit</param>
        /// <returns>True if the datum lies within the limits</returns>
        protected bool compareDatumToLimits(double datum, double lower, double upper)
        {
            bool ans = true;

            // Both bounds are inclusive. A NaN datum fails the check.
            if (!(datum >= lower && datum <= upper))
                ans = false;
                                               
            return ans;
        }

        /// <summary>
        /// With no driving-data fields declared, this falls back to the base reporting. Otherwise
        /// each ';'-separated field of the condition string is published under the field name with
        /// the same index.
        /// </summary>
        protected override void UpdateTestResult(string condition, double value, string valueUnits, double uL, double lL)
        {
            if (DrivingDataFields.Count == 0)
            {
                base.UpdateTestResult(condition, value, valueUnits, uL, lL);
                return;            
            }
            else
            {
                // RegEx expression to parse unit string 
                // (MHz) --> returns "MHz"
                string unit_string_expr = @"(\(.*\)\Z)";
            
                ResultsService.Open(this, "TestPoint", "TestPoint", null as Attribute[]);
                string[] fields = condition.Split(';');

                // Each field must have a metadata, therefore the two arrays must be same size.
                if (fields.Length != DrivingDataFields.Count)
                    throw new Exception("Number of fields does not match condition string.  Please check code.");
                for (int i = 0; i < fields.Length; i++)
                {
                    // Matches a trailing parenthesised unit. "Frequency(MHz)" is published as name
                    // "Frequency" with units "MHz".
                    Match m = Regex.Match(DrivingDataFields[i], unit_string_expr);
                    
                    // Pad/USer results just can't handle having the user pass in units, so split them off if they are there.
                    if (m.Success)
                    {
                        string substring = DrivingDataFields[i].Substring(0, m.Index);
                        string unit_string = m.Value.Substring(1, m.Value.Length - 2);
                        ResultsService.AddValue(this, substring, fields[i],
                                new PropertyKindAttribute(PropertyKinds.Measurand),
                                new UnitsAttribute(unit_string));
                    }
                    else
                    {
                        ResultsService.AddValue(this, DrivingDataFields[i], fields[i],
                                new PropertyKindAttribute(PropertyKinds.Measurand));
                    }
                    

                }

                ResultsService.AddValue(this, "Datum", value,
                        new PropertyKindAttribute(PropertyKinds.Result), new UnitsAttribute(valueUnits));

                // Opens a Limit record nested inside the TestPoint record. The two Publish calls
                // below close the inner record and then the outer one.
                ResultsService.Open(this, "Limit", "Limit");

                ResultsService.AddValue(this, "UL", uL, valueUnits);
                ResultsService.AddValue(this, "LL", lL, valueUnits);
                ResultsService.Publish(this);

                ResultsService.Publish(this);
            }
        }

        /// <summary>
        /// Logs the field names joined by ';', giving the column header for the condition strings.
        /// </summary>
        protected void PrintDrivingDataFields()
        {
            string temp = "";
            for (int i = 0; i < DrivingDataFields.Count; i++)
            {
                temp += DrivingDataFields[i];
                if (i < (DrivingDataFields.Count - 1))
                    temp += ";";


            }
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Results, temp);
        }


#endregion


#region Utility Code

        /// <summary>
        /// Uses linear interpolation to find value between measured data points.
        /// For example used by Source Linearity Test and Rec Linearity Test
        /// </summary>
        /// <param Name="Meas_freqs">List of measured frequencies - parallel to meas_data</param>
        /// <param Name="Meas_data">List of measured data - parallel to meas_freqs</param>
        /// <param Name="Result_freqs">List of results frequencies - must be greater than 0.001 Mhz and sorted!</param>
        /// <returns>Interpolated data, one value per requested frequency</returns>
        protected List<double> InterpDataList(List<double> Meas_freqs, List<double> Meas_data, List<double> Result_freqs)
        {
            // Return list
            List<double> Results = new List<double>();
            // The search position only moves forward. Result_freqs must therefore be ascending, or
            // later points would be matched against data that has already been passed.
            int end = 0;

            for (int i = 0; i < Result_freqs.Count; i++)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Looking for datapoint at: " + Result_freqs[i].ToString() + " MHz."); 

                // Meas_Freqs list is sorted ascending.
                if(end == Meas_freqs.Count-1)
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Warnings, "InterpDataList: Warning, already at end of measured data, all further values will be equal to last measured datapoint.");

                // We begin looking at the index where the last search ended.
                for (int j = end; j < Meas_freqs.Count; j++)
                {
                    if (Meas_freqs[j] == Result_freqs[i])
                    {
                        // If we find an exact match, record it.
                        Results.Add(Meas_data[j]);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Found exact frequency match at " + Meas_freqs[j].ToString());
                        end = j;
                        break;
                    }
                    else if (Meas_freqs[j] > Result_freqs[i])
                    {
                        // If we pass the desired frequency, we interpolate between the closest bounding data.
                        if (j == 0)
                        {
                            // In this case, user probably didn't measure low enough.
                            Results.Add(Meas_data[j]);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: First measured frequency is greater than requested frequency. Using first datapoint.");
                        }
                        else
                        {
                            // Straight-line interpolation between the two bounding points. For
                            // example, points (100, 2) and (200, 4) give 3 at 150.
                            double slope = (Meas_data[j] - Meas_data[j - 1]) / (Meas_freqs[j] - Meas_freqs[j - 1]);
                            Results.Add(slope * (Result_freqs[i] - Meas_freqs[j]) + Meas_data[j]); 
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Unable to find exact frequency match, interpolating between measured frequencies " + Meas_freqs[j-1].ToString() + " and " + Meas_freqs[j].ToString() + " MHz.");
                        }
                        end = j;
                        break;
                    }
                    else if (j == Meas_freqs.Count - 1)
                    {
                        // User probably didn't measure high enough.
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Requested frequency greater than last measured frequency. Using last datapoint.");
                        Results.Add(Meas_data[j]);
                        end = j;
                        break;
                    }
                }
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "InterpDataList: Result # " + Results.Count.ToString() + " is: " + Results[Results.Count - 1].ToString() + " .");

            }
            // An empty Meas_freqs adds no results. If Result_freqs is non-empty, the
            // Results[Count-1] log line above throws first.
            if (Results.Count != Result_freqs.Count)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Warnings_And_Errors, "InterpDataList: Number of results does not match number of requested datapoints.");
                throw new Exception("Error in InterpDataList.");
            }

            return Results;
        }

#endregion
#region NA Port/Test Set Port Translation Functions

        /// <summary>
        /// Procedure reads ports and config setting config files
        /// </summary>
        private void LoadNAPortSettings()
        {
            // Load RFIO port to test set port connections
			CSVDrivingData csvdata = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\RFIONAPortAssignments.csv");
			ArrayList RConKeyList = csvdata.GetKeyDataList();

            RFIO_Port_Connections = new Dictionary<string, string>();
            // Fill dict
            string con, port;
            for (int j = 0; j < RConKeyList.Count; j++)
            {
                con = RConKeyList[j].ToString();
                // Maps each RFIO port name to its test-set port. A duplicate key in the CSV throws
                // on Add.
                csvdata.GetData(con, "Test Set Port", out port);
                RFIO_Port_Connections.Add(con, port);
            }

            CSVDrivingData CLKeyDataP = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\RFIONACalSetConfigs.csv");
            ArrayList AllCalSetLists = CLKeyDataP.GetKeyDataList();

            NA_Port_Settings = new Dictionary<string, Dictionary<string, string>>();

            for (int j = 0; j < AllCalSetLists.Count; j++)
            {
                string CalSet = AllCalSetLists[j].ToString();

                // For each cal set, maps a test-set port to NA port "1" to "4". The four port
                // columns of a row must be distinct, or Add throws.
                NA_Port_Settings.Add(CalSet, new Dictionary<string, string>());
                string Port1, Port2, Port3, Port4;
                CLKeyDataP.GetData(CalSet, "Port 1", out Port1);
                CLKeyDataP.GetData(CalSet, "Port 2", out Port2);
                CLKeyDataP.GetData(CalSet, "Port 3", out Port3);
                CLKeyDataP.GetData(CalSet, "Port 4", out Port4);

                NA_Port_Settings[CalSet].Add(Port1, "1");
                NA_Port_Settings[CalSet].Add(Port2, "2");
                NA_Port_Settings[CalSet].Add(Port3, "3");
                NA_Port_Settings[CalSet].Add(Port4, "4");
                
            }
        }

        /// <summary>
        /// Uses the configuration files loaded in LoadNAPortSettings to return the name of the CalSet configuration
        /// corresponding to the loaded port configuration.  The function automatically takes the loaded test set ports
        /// and uses the test set port to RFIO port key to generate the NA port driven by each RFIO port.
        /// </summary>
        /// <param name="port1">First RFIO port</param>
        /// <param name="port2">Second RFIO port</param>
        /// <returns>Name of the matching CalSet configuration, or null if none matches</returns>
        protected string FindCalSetName(String port1, String port2)
        {
            // Returns the first cal set containing both ports. Dictionary key order decides which
            // one wins if several match.
            Dictionary<string, Dictionary<string, string>>.KeyCollection CS;
            CS = NA_Port_Settings.Keys;

            // Find NA ports
            string NAPort1 = RFIO_Port_Connections[port1];
            string NAPort2 = RFIO_Port_Connections[port2];

            foreach (string CS2 in CS)
            {
                if (NA_Port_Settings[CS2].ContainsKey(NAPort1) && NA_Port_Settings[CS2].ContainsKey(NAPort2))
                    return CS2;
            }
            return null;
        }

        /// <summary>
        /// Returns an S parameter string in format: SXX
        /// X: 1-4.
        /// Used by Sweep.  Takes RFIO port and returns S-Parameter string from NA port driven by that port.
        /// </summary>
        /// <param name="port1">First RFIO port</param>
        /// <param name="port2">Second RFIO port</param>
        /// <param name="PortConf">Cal file config (e.g., can use FindCalSetName() to obtain)</param>
        /// <returns>S-Parameter string</returns>
        protected string GetNASParam(String port1, String port2, String PortConf)
        {
            // The first port gives the first digit and the second port the second digit. If port1
            // maps to NA 3 and port2 to NA 1, the result is "S31".
            string Sparam = "S" + NA_Port_Settings[PortConf][RFIO_Port_Connections[port1]];
            Sparam += NA_Port_Settings[PortConf][RFIO_Port_Connections[port2]];
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "NA S Parameter setting for ports " + port1 + " and " + port2 + " in configuration " + PortConf + " is: " + Sparam);
            return Sparam;
        }

        /// <summary>
        /// Routes the test set's multiport switch to analyzer ports 1 to 4 for the named
        /// configuration. Any other name throws.
        /// </summary>
        protected void SetupTestSetPorts(String PortConf)
        {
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

#endregion

	}

}
