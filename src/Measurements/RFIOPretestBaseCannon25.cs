/*
 * Shared base for the Cannon25 RFIO pretest operations. In setup it reads the harness flag and the
 * port tables, powers the debug board from a two-output supply and checks its current, then loads
 * the network analyzer state; the derived operations shown here then load their driving data and
 * field list. UserRun walks each row key: it sets the board path through the debug-board driver,
 * finds the cal set and S-parameter through the two port dictionaries, and sets the analyzer's
 * frequency offset. It then publishes each datum with its condition fields and limits.
 * DrivingDataFields is the shared contract: which names it holds chooses branches, and its order
 * labels the condition values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.Common.Constants;
using Agilent.CalTest.Common.DataType;
using Agilent.CalTest.ModuleCommon;
using Agilent.NPIM943X.Debug;
using Agilent.NPIM943X.RFIO;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using System.Text.RegularExpressions;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Runs the RFOI test for different frequences.
    /// </summary>
    public abstract class RFIOPretestBaseCannon25 : TmrMeasurementModule
    {

        /// <summary>
        /// Set in UserSetup from the ConfigValue of the twelfth key in PretestConfig1.csv; false
        /// until then.
        /// </summary>
        protected bool bRFIOHarnessManualTest = false;

        /// <summary>
        /// Taken by both constructors from the runtime class's CalTestAlgorithmAttribute; a
        /// concrete operation must carry that attribute, since OperationNumber reads this field
        /// without a null check.
        /// </summary>
        private CalTestAlgorithmAttribute mCalTestAttribute;

        protected Register_Debug DebugBoardReg;
        /// <summary>
        /// Built in UserAssemble on top of DebugBoardReg; UserSetup powers the board through it and
        /// every row's path is set through it, so it must exist before UserSetup runs.
        /// </summary>
        protected RFIODebugBoardDriverCannon25 RFIODriver;

        /// <summary>
        /// Replaced in UserAssemble by the "NA" submodule; it receives the state load, the test-set
        /// port routing, the frequency offsets and the trace reads.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "NA")]
        protected InstrumentBase NetworkAnalyzer;

        /// <summary>
        /// Replaced in UserAssemble by the "PS" submodule; its outputs 1 and 2 are programmed,
        /// switched on and current-checked in UserSetup.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "PS")]
        protected InstrumentBase PowerSupply;

        /// <summary>
        /// Filled lazily by the three service properties below.
        /// </summary>
        private IConfigurationService mConfigurationService;
        private IStatusService mStatusService;
        private IDatapointService mM9430xDatapointService;

        /// <summary>
        /// Both are set by the derived operation's UserSetup after base.UserSetup returns; UserRun
        /// walks mSubTests as the row keys into mDrivingData.
        /// </summary>
        protected CSVDrivingData mDrivingData;
        protected ArrayList mSubTests;

        /// <summary>
        /// Derived operations fill this in UserSetup. Whether a name is present picks branches
        /// (explicit limits, spur sweep, LO channel, NF channel), and its order labels the
        /// ';'-separated condition values in UpdateTestResult.
        /// </summary>
        protected List<string> DrivingDataFields = new List<string>();

        protected string RFIOBoardNum;
        protected string RFIOPowerSupply;

        /// <summary>
        /// Maps each board port name to its test-set port, one entry per row of
        /// RFIONAPortAssignments.csv.
        /// </summary>
        private Dictionary<string, string> RFIO_Port_Connections;
        /// <summary>
        /// Maps each cal set name to a map from test-set port to analyzer port "1" to "4", one
        /// entry per row of RFIONACalSetConfigs.csv.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> NA_Port_Settings;

        public RFIOPretestBaseCannon25(System.ComponentModel.IContainer container)
            : base(container)
        {
            // GetType() gives the concrete derived class and inherit is true, so an attribute on
            // the derived operation or on any base is found; the first one returned is kept.
            object[] attrs = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attrs.Length > 0)
            {
                CalTestAlgorithmAttribute attr = (CalTestAlgorithmAttribute)attrs[0];
                mCalTestAttribute = attr;
            }
        }

        public RFIOPretestBaseCannon25()
        {
            object[] attrs = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attrs.Length > 0)
            {
                CalTestAlgorithmAttribute attr = (CalTestAlgorithmAttribute)attrs[0];
                mCalTestAttribute = attr;
            }
        }

        /// <summary>
        /// Operation number.
        /// </summary>
        public override int OperationNumber
        {
            get { return mCalTestAttribute.OperationNumber; }
        }

        protected IConfigurationService ConfigurationService
        {
            get
            {
                // Looked up once and cached; when GetService returns null, the lookup is repeated
                // on the next access, and the two properties below follow the same pattern.
                if (mConfigurationService == null)
                    mConfigurationService = (IConfigurationService)GetService(typeof(IConfigurationService));
                return mConfigurationService;
            }
        }

        protected IStatusService StatusService
        {
            get
            {
                if (mStatusService == null)
                    mStatusService = (IStatusService)GetService(typeof(IStatusService));
                return mStatusService;
            }
        }

        protected IDatapointService M9430xDatapointService
        {
            get
            {
                if (mM9430xDatapointService == null)
                    mM9430xDatapointService = (IDatapointService)GetService(typeof(IDatapointService));
                return mM9430xDatapointService;
            }
        }

        #region Data services

        /// <summary>
        /// The cal-array hooks keep nothing: applies and writes are dropped, while reads return an
        /// empty list and size 0.
        /// </summary>
        protected override void ApplyCalArrays()
        {

        }

        protected override void PersistCalArrays()
        {

        }

        protected override List<double> GetCalArray(string calArrayName)
        {
            List<double> _List = new List<double>();
            return _List;
        }

        protected override int GetCalArraySize(string calArrayName)
        {
            int arraySize = 0;
            return arraySize;
        }

        protected override void SetCalArraySize(string calArrayName, int size)
        {

        }

        protected override void WriteCalArray(string calArrayName, List<double> array)
        {

        }

        #endregion

        #region Operation life cycle

        protected override void UserAssemble()
        {
            // Base assembly comes first, then the register object and the driver that wraps it,
            // then the two instruments from the submodule service.
            base.UserAssemble();
            DebugBoardReg = new Register_Debug();
            RFIODriver = new RFIODebugBoardDriverCannon25(DebugBoardReg);

            NetworkAnalyzer = (InstrumentBase)SubmoduleService.GetSubmodule(this, "NA", typeof(InstrumentBase), true);
            PowerSupply = (InstrumentBase)SubmoduleService.GetSubmodule(this, "PS", typeof(InstrumentBase), true);
        }

        protected override void UserSetup()
        {
            // Base setup runs before the harness config, the flags and the hardware bring-up.
            base.UserSetup();

            //get test harness type:
            CSVDrivingData _csvDataPretest = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + @"PretestConfig1.csv");
            // The harness flag is read by position, from the twelfth row key (index 11) of
            // PretestConfig1.csv; with fewer rows the ArrayList index throws.
            ArrayList SubTestsPretest = _csvDataPretest.GetKeyDataList();
            _csvDataPretest.GetData(SubTestsPretest[11].ToString(), "ConfigValue", out bRFIOHarnessManualTest);
            _csvDataPretest.Clear();
            

            RFIOBoardNum = ConfigurationService.GetFlag("RFIOBoardNum");
            RFIOPowerSupply = ConfigurationService.GetFlag("RFIOPowerSupply");

            // A missing flag defaults to E3648, and an unknown value is logged and also forced to
            // E3648, so only an explicit "E3631" reaches the throw below.
            if (RFIOPowerSupply == null) RFIOPowerSupply = "E3648";

            if (RFIOPowerSupply != "E3631" && RFIOPowerSupply != "E3648")
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Error: RFIOPowerSupply flag has invalid value.  Assuming it is E3648");
                RFIOPowerSupply = "E3648";
            }

            if (RFIOPowerSupply == "E3631")
            {
                throw new Exception("Cannot use E3631 power supply for Cannon2 RFIO Pretest");
            }

            // The board number follows the same pattern: a missing value or any value other than
            // M9420-63002 ends up as M9420-63002, and the unknown case is also logged as an error.
            if (RFIOBoardNum == null) RFIOBoardNum = "M9420-63002";

            if (RFIOBoardNum != "M9420-63002")
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Error: RFIOBoardNum flag has invalid value.  Assuming RFIO is M9420-63002.");
                RFIOBoardNum = "M9420-63002";
            }
            
            //Load NA setting csv file
            LoadNAPortSettings();

            // Supply bring-up: reset and wait, turn the output off and wait, program output 1 to
            // 3.5 V / 3.5 A and output 2 to 12.2 V / 2.5 A while off, and only then switch the
            // outputs on.
            PowerSupply.WriteDevice("*RST");
            PowerSupply.OperationComplete();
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
            // Waits 8 s after the outputs come on before the debug board's own supplies are
            // switched on through the driver.
            System.Threading.Thread.Sleep(8000);
            RFIODriver.DebugboardPsOn();
            PowerSupply.WriteDevice("INST:SEL OUT1");
            double p3v2current= Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR?"));
            PowerSupply.WriteDevice("INST:SEL OUT2");
            double pv12current = Convert.ToDouble(PowerSupply.QueryDevice("MEAS:CURR?"));

            // Each output is limited to 2.0 A, below the programmed current limits; for example,
            // 2.05 A on output 1 turns the outputs off and aborts setup before the analyzer is
            // touched.
            if (p3v2current > 2.0)
            {
                PowerSupply.WriteDevice("OUTP OFF");
                throw new Exception("P3V2 power supply exceeds 2A.  Aborting.");
            }
            if (pv12current > 2.0)
            {
                PowerSupply.WriteDevice("OUTP OFF");
                throw new Exception("12V power supply current exceeds 2 A.  Aborting.");
            }

            // The analyzer reset is waited on before the state file on the analyzer's D: drive is
            // loaded; the board is then put back to its default setting.
            NetworkAnalyzer.WriteDevice("*RST");
            NetworkAnalyzer.OperationComplete();
            NetworkAnalyzer.WriteDevice("MMEM:LOAD \"D:\\C2RFIO_Loopback.sta\"");
            RFIODriver.RFIODefaultSetting();
        }

        /// <summary>
        /// Measures each driving-data row with the steps the RFIO base shares (RFIOPortMeasurement):
        /// sets the row's board path, picks the cal set and S-parameter of its ports, reads the
        /// analyzer's trace and judges it against the row's limits at the row's frequencies. A row on
        /// the NF channel is measured again for each NF path its frequencies pass through. A row that
        /// names a spur sweep is judged once, on the highest point of its trace. The outcome is Fail
        /// when any point fails.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // One progress step per row, counted on both the spur-sweep branch and the
            // frequency-list branch.
            SetProgressBarTotalSteps(mSubTests.Count);
            foreach (object row in mSubTests)
            {
                string subTest = row.ToString();
                SetBoardPath(subTest);

                // SetFrequencyOffset reads characters 1 and 2 of the returned S-parameter as
                // analyzer port digits, so the offset is set only after this call.
                string sParam = RFIOPortMeasurement.LoadCalSet(mDrivingData, subTest, DrivingDataFields, NetworkAnalyzer, "C2RFIO_",
                    FindCalSetName, SetupTestSetPorts, GetNASParam);
                SetFrequencyOffset(subTest, sParam);

                string units;
                double lower, upper;
                // An operation that lists "Upper Limits" takes its units and both limits from its
                // own columns; otherwise the shared helper supplies them.
                if (DrivingDataFields.Contains("Upper Limits"))
                {
                    mDrivingData.GetData(subTest, "Units", out units);
                    mDrivingData.GetData(subTest, "Lower Limits", out lower);
                    mDrivingData.GetData(subTest, "Upper Limits", out upper);
                }
                else RFIOPortMeasurement.GetLimits(mDrivingData, subTest, out units, out lower, out upper);

                List<double> measFreqs = null, measData = null;
                // Spur sweep: one trace per row, judged only on its maximum, and Max throws on an
                // empty trace. The condition carries frequency 0, and continue skips the
                // per-frequency loop after progress is counted.
                if (DrivingDataFields.Contains("SwpStartFreq"))
                {
                    RFIOPortMeasurement.MeasureTrace(NetworkAnalyzer, sParam, out measFreqs, out measData);
                    double worst = measData.Max();
                    UpdateStatus(compareDatumToLimits(worst, lower, upper));
                    UpdateTestResult(RFIOPortMeasurement.Condition(mDrivingData, subTest, DrivingDataFields, sParam, 0), worst, units, upper, lower);
                    IncrementProgress();
                    continue;
                }

                // RowFlag is false when the operation lists no NFChannel field, so such rows never
                // switch NF paths.
                bool nfChannel = RowFlag(subTest, "NFChannel");
                // null differs from the "" used for non-NF rows, so those rows take one trace at
                // their first frequency and reuse it for the rest.
                string measuredPath = null;
                foreach (double freq in RFIOPortMeasurement.GetFrequencies(mDrivingData, subTest))
                {
                    // For NF rows a new trace is taken only when the path differs from the last
                    // measured one; for example, paths A, A, B, A over four frequencies give three
                    // traces, because only the most recent path is remembered.
                    string nfPath = nfChannel ? RFIODriver.GetNFPath(freq, true) : "";
                    if (measuredPath != nfPath)
                    {
                        if (nfChannel) RFIODriver.NFChannelSel(nfPath);
                        RFIOPortMeasurement.MeasureTrace(NetworkAnalyzer, sParam, out measFreqs, out measData);
                        measuredPath = nfPath;
                    }
                    // Each frequency is read off the current trace by linear interpolation;
                    // InterpDataList clamps to the end values outside the measured range.
                    double datum = InterpDataList(measFreqs, measData, new List<double> { freq })[0];
                    UpdateStatus(compareDatumToLimits(datum, lower, upper));
                    UpdateTestResult(RFIOPortMeasurement.Condition(mDrivingData, subTest, DrivingDataFields, sParam, freq), datum, units, upper, lower);
                }
                IncrementProgress();
            }
            return Status;
        }

        /// <summary>
        /// Sets the row's board path from the default setting: the path named in "Board Path" (the Tx
        /// port on its "Tx Path", the half duplex downlink on or off its "High power path"), then the
        /// settings that the operation's fields name: LO channel, limiting amp, uplink preamp
        /// ("Preamp" or "RCVR Amp") and attenuation, source attenuator 610 or 640, NF channel or
        /// through path.
        /// </summary>
        protected void SetBoardPath(string subTest)
        {
            string path;
            // Board Path is read from every row, whether or not the operation lists it among its
            // fields.
            mDrivingData.GetData(subTest, "Board Path", out path);
            // Every row starts from the default setting, so settings from the previous row do not
            // carry over.
            RFIODriver.RFIODefaultSetting();
            switch (path)
            {
                case "Tx Port":
                    string txPath;
                    mDrivingData.GetData(subTest, "Tx Path", out txPath);
                    // The Tx Path text must name a SrcTxPath member exactly, or Enum.Parse throws;
                    // Set_TxPort receives that member's integer value.
                    RFIODriver.Set_TxPort((int)Enum.Parse(typeof(RFIODebugBoardDriverCannon25.SrcTxPath), txPath));
                    break;
                case "Half Dnlink 2":
                    bool hiPwr;
                    mDrivingData.GetData(subTest, "High power path", out hiPwr);
                    RFIODriver.Set_Half_DnLink_2(hiPwr);
                    break;
                case "Rx Port": RFIODriver.SetRxPort(); break;
                case "Half Uplink 2": RFIODriver.Set_Half_UpLink_2(); break;
                case "Source Loopback": RFIODriver.Source_LPB(); break;
                // Any other Board Path text, including an empty cell, stops the run.
                default: throw new Exception("Invalid RFIO board path: " + path);
            }
            if (RowFlag(subTest, "Use LO Channel")) RFIODriver.SetVCOChannel(true);
            // The driver's setters are handed to the shared helper as delegates, together with the
            // row and the operation's field list.
            RFIOPortMeasurement.ApplyRowSettings(mDrivingData, subTest, DrivingDataFields, RFIODriver.Limiting_Amp_OnOff,
                RFIODriver.Set_UpLink_PA_On_Off, RFIODriver.Set_Rec_Attn, RFIODriver.Set_First_Src_Attn, RFIODriver.Set_Second_Src_Attn);
            // The argument is the inverse of the row's flag: an NF row passes false and any other
            // row passes true; operations without the field skip this call.
            if (DrivingDataFields.Contains("NFChannel")) RFIODriver.SwitchNF_ThruPath(!RowFlag(subTest, "NFChannel"));
        }

        /// <summary>The row's TRUE/FALSE column of a field the operation names; false when it names none.</summary>
        private bool RowFlag(string subTest, string field)
        {
            bool on = false;
            if (DrivingDataFields.Contains(field)) mDrivingData.GetData(subTest, field, out on);
            return on;
        }

        /// <summary>
        /// The analyzer's frequency offset for the row, in the form SetNAToVCOMode writes it: a spur
        /// sweep drives the input port over InputstartFreq-InputstopFreq and receives on the output
        /// port over SwpStartFreq-SwpStopFreq (MHz); a row on the LO channel sets VCO mode; any
        /// other row measures with the offset off.
        /// </summary>
        private void SetFrequencyOffset(string subTest, string sParam)
        {
            // The spur check is tested before the LO flag, so a row that has both gets the spur
            // offsets and never VCO mode.
            if (DrivingDataFields.Contains("SwpStartFreq"))
            {
                double inStart, inStop, swpStart, swpStop;
                mDrivingData.GetData(subTest, "InputstartFreq", out inStart);
                mDrivingData.GetData(subTest, "InputstopFreq", out inStop);
                mDrivingData.GetData(subTest, "SwpStartFreq", out swpStart);
                mDrivingData.GetData(subTest, "SwpStopFreq", out swpStop);
                // Port digits come from the S-parameter text: "S21" gives outPort "2" and inPort
                // "1". MHz values are scaled to Hz, so InputstartFreq 700 writes
                // ":SENS1:OFFS:PORT1:STAR 700000000".
                string outPort = sParam.Substring(1, 1), inPort = sParam.Substring(2, 1);
                NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + inPort + ":STAR " + inStart * 1e6);
                NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + inPort + ":STOP " + inStop * 1e6);
                NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + outPort + ":STAR " + swpStart * 1e6);
                NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + outPort + ":STOP " + swpStop * 1e6);
                // Offset mode is switched on only after all four start and stop values are
                // written.
                NetworkAnalyzer.WriteDevice(":SENS1:OFFS ON");
            }
            else if (RowFlag(subTest, "Use LO Channel")) SetNAToVCOMode(sParam);
            else NetworkAnalyzer.WriteDevice(":SENS1:OFFS OFF");
        }

        /// <summary>
        /// Closes the debug board, then resets the supply and the analyzer.
        /// </summary>
        protected override void UserCleanup()
        {
            RFIODriver.CloseDebug();
            PowerSupply.WriteDevice("*RST");
            NetworkAnalyzer.WriteDevice("*RST");
        }

        #endregion

        /// <summary>
        /// Both limits are inclusive: with lower -3 and upper 0, a datum of 0 passes and 0.01
        /// fails; a NaN datum fails both comparisons and so fails.
        /// </summary>
        protected bool compareDatumToLimits(double datum, double lower, double upper)
        {
            bool result = true;
            if (datum >= lower && datum <= upper)  // Datum is within limits
                result = true;
            else  // Datum exceeds one of the limits  
                result = false;

            return result;
        }

        /// <summary>
        /// With fields listed, one TestPoint record is published per datum: one condition value per
        /// field, then the datum, then a nested Limit block holding UL and LL.
        /// </summary>
        protected override void UpdateTestResult(string condition, double value, string valueUnits, double uL, double lL)
        {
            // With no fields listed there is no condition layout, so the inherited
            // UpdateTestResult is used instead.
            if (DrivingDataFields.Count == 0) base.UpdateTestResult(condition, value, valueUnits, uL, lL);
            else
            {
                // Matches a parenthesized group at the very end of a field name; "Frequency(MHz)"
                // gives the name "Frequency" and the units "MHz", while "Port" has no match and is
                // added without units.
                string patternUnits = @"(\(.*\)\Z)";

                ResultsService.Open(this, "TestPoint", "TestPoint");
                string[] condition_fields = condition.Split(';');
                // Exactly one ';'-separated value per field is required, so five fields need four
                // semicolons; a value that itself holds ';' also breaks the count.
                if (condition_fields.Length != DrivingDataFields.Count) throw new Exception("Number of fields does not match condition string.  Please check code.");

                for (int i = 0; i < condition_fields.Length; i++)
                {
                    Match m = Regex.Match(DrivingDataFields[i], patternUnits);
                    if (m.Success)
                    {
                        // m.Index is where '(' starts, so the name is everything before it; the
                        // units drop the first and last characters of the match, which are the
                        // parentheses.
                        string fieldname = DrivingDataFields[i].Substring(0, m.Index);
                        string fieldUnits = m.Value.Substring(1, m.Value.Length - 2);
                        ResultsService.AddValue(this, fieldname, condition_fields[i], new PropertyKindAttribute(PropertyKinds.Condition), new UnitsAttribute(fieldUnits));
                    }
                    else ResultsService.AddValue(this, DrivingDataFields[i], condition_fields[i], new PropertyKindAttribute(PropertyKinds.Condition));
                }

                ResultsService.AddValue(this, "Datum", value, new PropertyKindAttribute(PropertyKinds.Datum), new UnitsAttribute(valueUnits));

                ResultsService.Open(this, "Limit", "Limit");
                ResultsService.AddValue(this, "UL", uL, valueUnits);
                ResultsService.AddValue(this, "LL", lL, valueUnits);
                // One Publish for each of the two Open calls above.
                ResultsService.Publish(this);
                ResultsService.Publish(this);
            }
        }

        protected void PrintDrivingDataFields()
        {
            //PrintDrivingDataFields produces a string that matches DrivingDataFields to the machine reading the data
            //On the calling computer, the fields are written to log based on flag settings
            string LineString = "";
            // Joins the names with ';' and no trailing separator, so Port and Tx Path give
            // "Port;Tx Path"; an empty field list logs an empty line.
            for (int i = 0; i < DrivingDataFields.Count; i++)
            {
                LineString += DrivingDataFields[i];
                if (i < DrivingDataFields.Count - 1) LineString += ";";
            }
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AlwaysWrite, LineString);
        }

        /// <summary>
        /// Both frequency lists must ascend: the search for each requested frequency resumes where
        /// the previous one stopped and never moves back.
        /// </summary>
        protected List<double> InterpDataList(List<double> Meas_freqs, List<double> Meas_data, List<double> Result_freqs)
        {
            //Data is interpolated (linearly) frequency by frequency in Result_freqs

            List<double> TempResult = new List<double>();
            int Meas_freqs_counter = 0;
            for (int i = 0; i < Result_freqs.Count; i++)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SupportLevel1, "InterpDataList: Looking for datapoint at: " + Result_freqs[i].ToString() + " MHz.");
                // Once the cursor sits on the last measured point, every later request gets that
                // point's value; the warning marks that case.
                if (Meas_freqs_counter == Meas_freqs.Count - 1)
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ClipWarning, "InterpDataList: Warning, already at end of measured data, all further values will be equal to last measured datapoint.");
                }

                // Each request ends in one of three ways: an exact match takes the measured value;
                // the first larger measured frequency triggers interpolation with its left
                // neighbour, or takes the first value when there is none; reaching the last point
                // takes the last value.
                for (int j = Meas_freqs_counter; j < Meas_freqs.Count; j++)
                {
                    if (Meas_freqs[j] == Result_freqs[i])
                    {
                        TempResult.Add(Meas_data[j]);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SupportLevel1, "InterpDataList: Found exact frequency match at " + Meas_freqs[j].ToString());
                        Meas_freqs_counter = j;
                        break;
                    }
                    else if (Meas_freqs[j] > Result_freqs[i])
                    {
                        if(j==0)
                        {
                            TempResult.Add(Meas_data[j]);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SupportLevel1, "InterpDataList: First measured frequency is greater than requested frequency. Using first datapoint.");
                        }
                        else
                        {
                            // Example: measured frequencies 100 and 200 with data -1 and -3,
                            // request 150. The slope is -0.02, so the result is -0.02 * (150 -
                            // 200) + (-3) = -2.
                            double slope = (Meas_data[j] - Meas_data[j - 1]) / (Meas_freqs[j] - Meas_freqs[j - 1]);
                            TempResult.Add((slope * (Result_freqs[i] - Meas_freqs[j])) + Meas_data[j]);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SupportLevel1, "InterpDataList: Unable to find exact frequency match, interpolating between measured frequencies " + Meas_freqs[j - 1].ToString() + " and " + Meas_freqs[j].ToString() + " MHz.");
                        }
                        Meas_freqs_counter = j;
                        break;
                    }
                    else if (j == Meas_freqs.Count - 1)
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SupportLevel1, "InterpDataList: Requested frequency greater than last measured frequency. Using last datapoint.");
                        TempResult.Add(Meas_data[j]);
                        Meas_freqs_counter = j;
                        break;
                    }
                }
                // With an empty measured list nothing is added for the request, so reading the
                // last result here throws before the count check below.
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SupportLevel1, "InterpDataList: Result # " + TempResult.Count.ToString() + " is: " + TempResult[TempResult.Count - 1].ToString() + " .");
            }
            // Guards the rule of one result per requested frequency.
            if (TempResult.Count != Result_freqs.Count)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "InterpDataList: Number of results does not match number of requested datapoints.");
                throw new Exception("Error in InterpDataList.");
            }
            return TempResult;
        }

        private void LoadNAPortSettings()
        {
            // Assignments table: the row key is the board port name and "Test Set Port" is its
            // test-set port; a repeated key makes Dictionary.Add throw.
            CSVDrivingData _csvDataPortAssignments = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + @"RFIONAPortAssignments.csv");
            ArrayList SubTestsPortAssignments = _csvDataPortAssignments.GetKeyDataList();
            RFIO_Port_Connections = new Dictionary<string, string>();
            for (int i = 0; i < SubTestsPortAssignments.Count; i++)
            {
                string measurementport = SubTestsPortAssignments[i].ToString();
                string testsetport;
                _csvDataPortAssignments.GetData(measurementport, "Test Set Port", out testsetport);
                RFIO_Port_Connections.Add(measurementport,testsetport);
            }

            // Cal set table: for each cal set, the test-set ports in columns Port 1 to Port 4 map
            // to analyzer ports "1" to "4".
            CSVDrivingData _csvDataPortSettings = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + @"RFIONACalSetConfigs.csv");
            ArrayList SubTestsPortSettings = _csvDataPortSettings.GetKeyDataList();
            NA_Port_Settings = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < SubTestsPortSettings.Count; i++)
            {
                string calsetname = SubTestsPortSettings[i].ToString();
                NA_Port_Settings.Add(calsetname, new Dictionary<string, string>());
                string port1;
                _csvDataPortSettings.GetData(calsetname, "Port 1", out port1);
                string port2;
                _csvDataPortSettings.GetData(calsetname, "Port 2", out port2);
                string port3;
                _csvDataPortSettings.GetData(calsetname, "Port 3", out port3);
                string port4;
                _csvDataPortSettings.GetData(calsetname, "Port 4", out port4);
                // The test-set port is the key, so the same test-set port twice in one row makes
                // Add throw.
                NA_Port_Settings[calsetname].Add(port1, "1");
                NA_Port_Settings[calsetname].Add(port2, "2");
                NA_Port_Settings[calsetname].Add(port3, "3");
                NA_Port_Settings[calsetname].Add(port4, "4");
            }
        }

        /// <summary>
        /// Returns the first cal set, in the dictionary's enumeration order, whose ports include
        /// both test-set ports, or null when none does; a board port missing from the assignments
        /// table throws KeyNotFoundException.
        /// </summary>
        protected string FindCalSetName(string port1, string port2)
        {
            Dictionary<string, Dictionary<string, string>>.KeyCollection KeysList = NA_Port_Settings.Keys;
            string testsetport1 = RFIO_Port_Connections[port1];
            string testsetport2 = RFIO_Port_Connections[port2];
            foreach (string KeyName in KeysList)
            {
                if (NA_Port_Settings[KeyName].ContainsKey(testsetport1) && NA_Port_Settings[KeyName].ContainsKey(testsetport2)) return KeyName;
            }
            return null;
        }

        /// <summary>
        /// Turns each board port into its test-set port and then into that cal set's analyzer port;
        /// if port1 lands on analyzer port 2 and port2 on 1, the result is "S21". Either lookup
        /// throws when the cal set lacks the port.
        /// </summary>
        protected string GetNASParam(string port1, string port2, string PortConf)
        {
            string SParam = "S" + NA_Port_Settings[PortConf][RFIO_Port_Connections[port1]];
            SParam += NA_Port_Settings[PortConf][RFIO_Port_Connections[port2]];
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SupportLevel1, "NA S Parameter setting for ports " + port1 + " and " + port2 + " in configuration " + PortConf + " is: " + SParam);
            return SParam;
        }

        /// <summary>
        /// Routes analyzer ports 1 to 4 to test-set ports with SENS:MULT1:PORTn. Only Receiver,
        /// Loopback and Source are accepted, any other name throws, and the last step waits for the
        /// analyzer to finish.
        /// </summary>
        protected void SetupTestSetPorts(string PortConf)
        {
            //configure RF IO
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

        /// <summary>
        /// Splits the ports as SetFrequencyOffset does: for "S21" the source port is "2" and the
        /// destination "1". The destination is offset over 800 MHz to 1.9 GHz and the source from 6
        /// GHz to 4.9 GHz, and then offset mode is switched on.
        /// </summary>
        protected void SetNAToVCOMode(string NA_s_param)
        {
            string VCO_source_port = NA_s_param.Substring(1, 1);
            string VCO_dest_port = NA_s_param.Substring(2, 1);
            NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + VCO_dest_port + ":STAR " + 800E+06);
            NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + VCO_dest_port + ":STOP " + 1.9E+09);
            NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + VCO_source_port + ":STAR " + 6E+09);
            NetworkAnalyzer.WriteDevice(":SENS1:OFFS:PORT" + VCO_source_port + ":STOP " + 4.9E+09);
            NetworkAnalyzer.WriteDevice(":SENS1:OFFS ON");
        }

        protected static Dictionary<string, string> ReceiverConfNAPortDecoder = new Dictionary<string, string>{{ "RCVR", "1" },{ "RFIO2","2"},{"RFIO4","3"},{"RFIO3","4"}};
        protected static Dictionary<string, string> LoopbackConfNAPortDecoder = new Dictionary<string, string> { { "RCVR", "1" }, { "SRC", "2" }, { "RFIO4", "3" }, { "RFIO1", "4" } };
        protected static Dictionary<string, string> SourceConfNAPortDecoder = new Dictionary<string, string> { { "RFIO1", "1" }, { "SRC", "2" }, { "RFIO2", "3" }, { "RFIO3", "4" } };

    }

}
