/*
 * Provides the shared base for pretest measurement modules. It resolves the DUT, reads the debug
 * and stop-on-fail flags, looks up limits by condition name, grades data points and records them
 * to the result and status services. It also holds hardware helpers. Some read board headers,
 * serial numbers and hardware revisions, either from board flash through register drivers or from
 * instrument modules over a VISA session. Others load CSV tables from the working directory's csv
 * folder into fields that later drive source amplitude, frequency, compensation and PADB file
 * output. InitCommonPara must run before the table-driven helpers, SetStartInfoOfPADB before
 * StorePADB, and mRegisterSource must be assigned before any source register helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Forms;

using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMDeveloper.ComponentModel.Services;
using Agilent.Apa.MfgTools;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.Padb;
using Agilent.Apa.Padb.PadbTest;

using Agilent.CalTest.Common;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.Common.CommonTypes;
using Agilent.CalTest.ModuleCommon;

using Agilent.Etms.MeasurementDrivers.Drivers.MXA.Standalone;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces.MXG.Digital;
using Agilent.Etms.Drivers.Standalone.M98xxx;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.SDF.Interfaces;
using Agilent.Etms.Drivers.SDF.Standalone;
using Agilent.Etms.Drivers.Interfaces.MXA;

using BasebandGeneratorBase = Agilent.Etms.Drivers.Standalone.M98xxx.BasebandGeneratorBase;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces; 

using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Source;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Common;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.BasebandGenerator;
using Agilent.ModularInstruments.Common.IO;

using Agilent.SAFaultDetectives.TestLib;

using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.Debug;

using Agilent.NPITestbase.InstrumentControl;
using Agilent.NPITestbase.CSVreadwrite;



namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Derived classes are expected to carry a CalTestAlgorithmAttribute. Both constructors copy
    /// the first one found, with inherited attributes included, so that OperationNumber can report
    /// it.
    /// </summary>
    public abstract class M9430xPretestBase : TmrMeasurementModule
    {

        /// <summary>
        /// Holds one column header of a driving-data CSV, split into a name and units by
        /// GetDrivingDataFields. UpdateTestResult pairs each part of a condition string with the
        /// field at the same list index.
        /// </summary>
        protected struct DrivingDataField
        {
            public string name;
            public string units;
            /// <summary>
            /// Rebuilds the header text. Name "Freq" with units "MHz" gives "Freq(MHz)", and empty
            /// units give just "Freq". Null units are not equal to "", so they give "Freq()".
            /// </summary>
            public override string ToString()
            {
                if (units == "") return name;
                return name + "(" + units + ")";
            }
        }

        /// <summary>
        /// The numbers 1 to 4 are the pConfigType values StorePADB understands, and each selects a
        /// different config subfolder. Any other number leaves the config path at the bare base
        /// directory, so storage is skipped.
        /// </summary>
        protected enum ePADBConfigType
        { BBG_PADB_Config = 1 ,
            DC_PADB_Config = 2,
            MSO_PADB_Config = 3,
            WDIF_PADB_Config=4}

        /// <summary>
        /// If the concrete class has no CalTestAlgorithmAttribute, mCalTestAttribute stays null and
        /// every later read of OperationNumber throws a NullReferenceException.
        /// </summary>
        public M9430xPretestBase(IContainer container) : base(container)
        {
            object[] attribs = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attribs.Length > 0)
            {
                CalTestAlgorithmAttribute att = ((CalTestAlgorithmAttribute)attribs[0]);
                mCalTestAttribute = att;
            }
        }

        /// <summary>
        /// Performs the same attribute lookup as the container constructor, for modules created
        /// without a container.
        /// </summary>
        public M9430xPretestBase()
        {
            object[] attribs = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attribs.Length > 0)
            {
                CalTestAlgorithmAttribute att = ((CalTestAlgorithmAttribute)attribs[0]);
                mCalTestAttribute = att;
            }
        }
        /// <summary>
        /// Exposes the resolved DUT driver within the assembly; initSelfTestUtils passes it on to
        /// the shared utility class.
        /// </summary>
        internal IM9430xDutDriver Dut
        {
            get
            {
                return mDut;
            }
        }

        /// <summary>
        /// Reads the operation number declared on the class attribute rather than storing its own
        /// copy, so it depends on the constructor having found the attribute.
        /// </summary>
        public override int OperationNumber
        {
            get
            {
                return mCalTestAttribute.OperationNumber;
            }
        }




        /// <summary>
        /// Assigned only by the constructors and read only by OperationNumber.
        /// </summary>
        CalTestAlgorithmAttribute mCalTestAttribute;

        /// <summary>
        /// Declared as the "DUT" resource and then filled explicitly by UserAssemble through the
        /// submodule service.
        /// </summary>
        [Resource(ResourceKind.Dut, "DUT")]
        protected IM9430xDutDriver mDut;


        /// <summary>
        /// Holds the CSV that GetDrivingDataFields reads its header from. ReadBoardVersion,
        /// ReadSerialNumber and ReadHeader replace it for boards 3 and 4 and then Clear it, so any
        /// driving data a caller set earlier is lost after those calls.
        /// </summary>
        protected CSVDrivingData mDrivingData;
        /// <summary>
        /// Holds the key list of the current driving data. The board 3 and 4 read paths overwrite
        /// it and use its first entry to find the VISA address.
        /// </summary>
        protected ArrayList mSubTests;
        /// <summary>
        /// Stays null until GetDrivingDataFields runs. Once it is set, UpdateTestResult switches
        /// from the base layout to the per-field TestPoint layout.
        /// </summary>
        protected List<DrivingDataField> mDrivingDataFields;

        /// <summary>
        /// Set by UserSetup from the "Interactive Debug" configuration flag; it defaults to None
        /// when the flag is absent.
        /// </summary>
        protected DiagnosticFlagsEnum mInteractiveFlag = DiagnosticFlagsEnum.None;
        /// <summary>
        /// Set by UserSetup from the "StopOnFail" configuration flag; it defaults to false when the
        /// flag is absent.
        /// </summary>
        protected bool mStopOnFailFlag;
        IConfigurationService mConfigurationService;

        /// <summary>
        /// Among these header strings, SetStartInfoOfPADB fills sModel, sMode, sTemperature,
        /// sProcess, sStationName and sBoardSerial, and StorePADB passes them to the PADB file
        /// writer.
        /// </summary>
        protected string sModel;
        protected string sProcess;
        protected string sTemperature;
        protected string sMode;
        protected string sStationType;
        protected string sStationName;
        protected string sSequence;
        protected string sLogRanger;
        protected string sManufSite;
        protected string sBoardSerial;
        /// <summary>
        /// SetStartInfoOfPADB sets this to 1. The value -999 makes StorePADB skip writing the data
        /// file.
        /// </summary>
        protected short iResult;
        /// <summary>
        /// Index of the next free slot in sTempPrintResults. It is static, so every instance of
        /// this class and its subclasses shares one count, while each instance owns its own array.
        /// </summary>
        protected static int mPADB_str_count;
        /// <summary>
        /// The source register driver used by SetSourceOutAmplitude, the frequency setters,
        /// SetPll_Att, GetTemperature, GetABUS_RF_DET and MSO_IQ_CM_Tune. Nothing in this class
        /// assigns it, so it must be set before any of those run.
        /// </summary>
        protected Register_Source mRegisterSource;
        /// <summary>
        /// The status table read by SetSourceOutAmplitude(double, int). InitCommonPara does not
        /// fill this one; it fills only the Att and Amp tables.
        /// </summary>
        protected List<List<string>> mList_Status;
        /// <summary>
        /// Each row is one frequency. Column 0 is the frequency text, and columns 1 to 86 hold the
        /// cells for 15 dBm down to -70 dBm in 1 dB steps.
        /// </summary>
        protected List<List<string>> mList_Status_Att;
        protected List<List<string>> mList_Status_Amp;
        /// <summary>
        /// Row frequencies that CreateMatrixOfStatusTable2 takes from the Amp file. They are used
        /// to choose the closest row in both the Att and Amp tables, so both files need the same
        /// row order.
        /// </summary>
        protected List<double> mFreqArray;
        /// <summary>
        /// The board serial that SetStartInfoOfPADB copies into sBoardSerial for the PADB header.
        /// </summary>
        protected string mSerialNumberofBoard;
        /// <summary>
        /// Sorted frequency axis for the three parallel compensation lists, which are filled row by
        /// row by GetArrayOfCompensation.
        /// </summary>
        protected List<double> mFreqArrayOfCompensation;
        protected List<double> mCompensationValue1;
        protected List<double> mCompensationValue2;
        protected List<double> mCompensationValue3;
        /// <summary>
        /// PADB result lines, written in order at mPADB_str_count. StorePADB hands the whole array
        /// to the PADB writer, and writing past 500000 entries throws IndexOutOfRangeException.
        /// </summary>
        protected string[] sTempPrintResults = new string[500000];
        protected double mCompensationValue = 0;
        /// <summary>
        /// mRealBandFreqStart, mRealBandFreqStop, mOutput_Att and mDivider_Att are parallel lists,
        /// one entry per frequency band, loaded by GetArrayOfPLL_AttConfig and searched by
        /// AutoConfigPLL_ATT.
        /// </summary>
        protected List<double> mRealBandFreqStart = new List<double>();
        protected List<double> mRealBandFreqStop = new List<double>();
        protected List<int> mOutput_Att = new List<int>();
        protected List<int> mDivider_Att = new List<int>();

        /// <summary>
        /// Looks up the service on first use and caches it. A null lookup result is not cached, so
        /// the next access asks GetService again.
        /// </summary>
        protected IConfigurationService ConfigurationService
        {
            get
            {
                if (mConfigurationService == null) mConfigurationService = (IConfigurationService)GetService(typeof(IConfigurationService));
                return mConfigurationService;
            }
        }

        IStatusService mStatusService;
        /// <summary>
        /// Uses the same lazy lookup as ConfigurationService; StatusService receives the pass and
        /// fail condition status updates.
        /// </summary>
        protected IStatusService StatusService
        {
            get
            {
                if (mStatusService == null) mStatusService = (IStatusService)GetService(typeof(IStatusService));
                return mStatusService;
            }
        }

        IDatapointService mM9430xDatapointService;

        /// <summary>
        /// Uses the same lazy lookup. Every limit lookup in this class goes through this datapoint
        /// service.
        /// </summary>
        protected IDatapointService M9430xDatapointService
        {
            get
            {
                if (mM9430xDatapointService == null) mM9430xDatapointService = (IDatapointService)GetService(typeof(IDatapointService));
                return mM9430xDatapointService;
            }
        }



        #region Cal Array Parameters

        /// <summary>
        /// The cal-array hooks do nothing for pretest modules; no calibration arrays are applied or
        /// persisted.
        /// </summary>
        override protected void ApplyCalArrays()
        {
        }

        override protected void PersistCalArrays()
        {
        }

        /// <summary>
        /// Returns a new empty list on each call, so callers can change it without affecting later
        /// calls.
        /// </summary>
        override protected List<double> GetCalArray(string calArrayName)
        {
            return new List<double>();
        }

        /// <summary>
        /// Reports size 0 for every name, which matches the empty arrays GetCalArray returns.
        /// </summary>
        override protected int GetCalArraySize(string calArrayName)
        {
            return 0;
        }

        override protected void SetCalArraySize(string calArrayName, int size)
        {
        }

        override protected void WriteCalArray(string calArrayName, List<double> array)
        {
        }
        #endregion

        #region Setup and Cleanup
        /// <summary>
        /// The base assembly runs first, then the DUT submodule is fetched by the name "DUT" and
        /// cast to the DUT driver interface.
        /// </summary>
        override protected void UserAssemble()
        {
            base.UserAssemble();

            mDut = (IM9430xDutDriver)SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);
        }

        override protected void UserSetup()
        {
            base.UserSetup();

            // The flag value is parsed case-insensitively as a DiagnosticFlagsEnum name. A value
            // that names no member throws ArgumentException and stops setup.
            String strflag = ConfigurationService.GetFlag("Interactive Debug");
            if (strflag == null) mInteractiveFlag = DiagnosticFlagsEnum.None;
            else mInteractiveFlag = (DiagnosticFlagsEnum)Enum.Parse(typeof(DiagnosticFlagsEnum), strflag, true);
            // Convert.ToBoolean accepts "true" or "false" in any case. Any other text throws
            // FormatException, and a missing flag means false.
            strflag = ConfigurationService.GetFlag("StopOnFail");
            if (strflag == null) mStopOnFailFlag = false;
            else mStopOnFailFlag = Convert.ToBoolean(strflag);
        }

        override protected void UserCleanup()
        {
        }
        #endregion


        /// <summary>
        /// Copies the DUT into the static Dut property of PretestUtils, so utility code shared by
        /// all modules sees this module's DUT. Call it after UserAssemble, or null is stored.
        /// </summary>
        protected void initSelfTestUtils()
        {
            Agilent.CalTest.Modules.M9430xPretest.Utilities.PretestUtils.Dut = this.Dut;
        }
        #region Data Processing and WorkFlow


        /// <summary>
        /// The range check includes both ends. For example, datum 5 with limits 5 and 10 passes,
        /// while a NaN datum always fails because every comparison with NaN is false.
        /// </summary>
        protected Boolean compareDatumToLimits(Double datum, Double lower, Double upper, String conditionName)
        {
            Boolean boolFlag = true;
            
            if (datum >= lower && datum <= upper) { boolFlag = true; }
            else { boolFlag = false; }
            
            return boolFlag;
        }

        /// <summary>
        /// Limits are looked up by a one-entry qualifier dictionary that maps the condition name to
        /// the limit index. The datapoint service fills lower and upper, and the plain range check
        /// then decides.
        /// </summary>
        protected Boolean compareDatumToLimits(Int32 limIndex, Double datum, String conditionName)
        {
            Double lower, upper;

            Dictionary<String, Object> conditionQualifiers = new Dictionary<string, object>();
            conditionQualifiers.Add(conditionName, limIndex);

            M9430xDatapointService.GetLimits(this, conditionQualifiers, out lower, out upper);

            return compareDatumToLimits(datum, lower, upper, conditionName);
        }

        /// <summary>
        /// The stored lower limit is treated as a nominal value and the stored upper limit as a
        /// tolerance. The window is nominal plus or minus tolerance times scaleFactor. For example,
        /// nominal 10, tolerance 2 and scale 1.5 give 7 to 13, inclusive.
        /// </summary>
        protected Boolean compareDatumToDeltaLimits(Int32 limIndex, Double datum, String conditionName, Double scaleFactor)
        {

            Boolean finalResult = true;

            Double Lower1, Upper1, lower, upper;

            Dictionary<String, Object> conditionQualifiers = new Dictionary<string, object>();
            conditionQualifiers.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditionQualifiers, out Lower1, out Upper1);

            lower = Lower1 - Upper1 * scaleFactor;
            upper = Lower1 + Upper1 * scaleFactor;

            finalResult = compareDatumToLimits(datum, lower, upper, conditionName);
            return finalResult;
        }

        /// <summary>
        /// Saves the test result data to the open TestData record with the Limits specified
        /// by the upperLimit and lowerLimit parameters.
        /// </summary>
        /// <param name="datum">Value of the result</param>
        /// <param name="lowerLimit">Lower limit to use in judging status of the result</param>
        /// <param name="upperLimit">Upper limit to use in judging status of the result</param>
        /// <param name="conditionName">Name of the condition being testd</param>

        protected void addTestResult(Double datum, Double lowerLimit, Double upperLimit, String conditionName)
        {
            // Records the result with an empty units string.
            addTestResult(datum, "", lowerLimit, upperLimit, conditionName);
        }

        /// <summary>
        /// UpdateTestResult takes the upper limit before the lower one, so the order is swapped
        /// here on purpose to match it.
        /// </summary>
        protected void addTestResult(Double datum, String datumUnits, Double lowerLimit, Double upperLimit, String conditionName)
        {
            UpdateTestResult(conditionName, datum, datumUnits, upperLimit, lowerLimit);
        }

        /// <summary>
        /// The limits come from the datapoint service using the condition name as qualifier key and
        /// limIndex as its value, then go to the plain overload.
        /// </summary>
        protected void addTestResult(Int32 limIndex, Double datum, String conditionName)
        {
            Double lower, upper;

            Dictionary<String, Object> conditionQualifiers = new Dictionary<string, object>();
            conditionQualifiers.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditionQualifiers, out lower, out upper);

            addTestResult(datum, lower, upper, conditionName);
        }

        /// <summary>
        /// Performs the same limit lookup as the overload without units, but keeps the units for
        /// the recorded datum and limits.
        /// </summary>
        protected void addTestResult(Int32 limIndex, Double datum, String datumUnits, String conditionName)
        {
            Double lower, upper;

            Dictionary<String, Object> conditionQualifiers = new Dictionary<string, object>();
            conditionQualifiers.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditionQualifiers, out lower, out upper);

            addTestResult(datum, datumUnits, lower, upper, conditionName);
        }

        /// <summary>
        /// Builds the same nominal-plus-or-minus-tolerance window as compareDatumToDeltaLimits. It
        /// only reports pass or fail to the status service and opens no result record. For example,
        /// nominal 0, tolerance 0.5 and scale 2 give a window from -1 to 1.
        /// </summary>
        protected void addTestResult_DeltaLimits(Int32 limIndex, Double datum, String conditionName, Double scaleFactor)
        {
            Double Lower1, Upper1, lower, upper;

            CalTestStatusEnum condstatus;
            Dictionary<String, Object> conditionQualifiers = new Dictionary<string, object>();
            conditionQualifiers.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditionQualifiers, out Lower1, out Upper1);

            lower = Lower1 - Upper1*scaleFactor;
            upper = Lower1 + Upper1*scaleFactor;

            if ((datum >= lower) && (datum <= upper)) condstatus = CalTestStatusEnum.Pass;
            else condstatus = CalTestStatusEnum.Fail;

            StatusService.UpdateConditionStatus(this, conditionName, datum, upper, lower, condstatus);
        }

        /// <summary>
        /// Publishes the datum and its limits as the current TestCondition and then runs the pause
        /// check. It reads back whatever repeat and abort choices the condition holds afterwards.
        /// </summary>
        protected void checkFlagsAndPause(Double datum, Double lower, Double upper, String conditionName, out Boolean condRepeat, out Boolean testRepeat, out Boolean abortFlag)
        {
            // TestCondition must be set before PauseService.Check, so the pause handling sees this
            // condition's datum and limits, not the previous one.
            base.TestCondition = new Common.CommonTypes.ConditionResult(conditionName, datum, lower, upper, true);

            try
            {
                // Any exception raised during the check, of any type, is turned into abortFlag
                // true with both repeat flags false, so callers see an abort instead of an
                // exception.
                PauseService.Check(this);
                condRepeat = base.TestCondition.RepeatCondition;
                testRepeat = base.TestCondition.RepeatTest;
                abortFlag = base.TestCondition.AbortFlag;
            }
            catch
            {
                //For abort flags
                condRepeat = false;
                testRepeat = false;
                abortFlag = true;
            }
        }

        /// <summary>
        /// Resolves the limits through the datapoint service and then defers to the explicit-limit
        /// overload for the pause and flag handling.
        /// </summary>
        protected void checkFlagsAndPause(Int32 limIndex, Double datum, String conditionName, out Boolean condRepeat, out Boolean testRepeat, out Boolean abortFlag)
        {

            Double lower, upper;
            string opname = this.OperationName;
            int opnum = this.OperationNumber;


            Dictionary<String, Object> conditionQualifiers = new Dictionary<string, object>();
            conditionQualifiers.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditionQualifiers, out lower, out upper);

            checkFlagsAndPause(datum, lower, upper, conditionName, out condRepeat, out testRepeat, out abortFlag);
        }

        /// <summary>
        /// Uses the nominal-plus-or-minus-tolerance window, with the stored lower limit as nominal
        /// and the upper as tolerance scaled by scaleFactor, before the pause check.
        /// </summary>
        protected void checkFlagsAndPauseDelta(Int32 limIndex, Double datum, String conditionName, Double scaleFactor, out Boolean condRepeat, out Boolean testRepeat, out Boolean abortFlag)
        {
            Double lower1, upper1, lower, upper;
            string opname = this.OperationName;
            int opnum = this.OperationNumber;


            Dictionary<String, Object> conditionQualifiers = new Dictionary<string, object>();
            conditionQualifiers.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditionQualifiers, out lower1, out upper1);

            lower = lower1 - upper1 * scaleFactor;
            upper = lower1 + upper1 * scaleFactor;

            checkFlagsAndPause(datum, lower, upper, conditionName, out condRepeat, out testRepeat, out abortFlag);
        }

        /// <summary>
        /// Shows a popup with a single "Cont" button through the sequence service. When no sequence
        /// service is available, nothing is shown and no error is raised.
        /// </summary>
        protected void displayMessage(String message)
        {
            ISequenceService meas;


            meas = (ISequenceService)GetService(typeof(ISequenceService));
            if (meas != null)
                meas.PopupDialogBox(message, "Cont", "", "", "", "");
        }


        #endregion

        #region utility funcions
        /// <summary>
        /// Builds mDrivingDataFields from the header row of the driving-data CSV. Units, LL and UL
        /// must each appear exactly once, and every other header becomes a field in column order.
        /// </summary>
        protected void GetDrivingDataFields()
        {
            if (mDrivingData == null)
                throw new NullReferenceException("Driving data has not been defined yet.  Assign driving data first.");



            mDrivingDataFields = new List<DrivingDataField>();
            DrivingDataField field = new DrivingDataField();
            // The file is read directly from the path held by the driving data, not through the
            // CSVDrivingData parser.
            StreamReader sr = new StreamReader(mDrivingData.CSVFileName);
            String strRead;
            bool bUnits, bLL, bUL;
            bUnits = false;
            bLL = false;
            bUL = false;
            // Skips lines until one starts with "Variables". Reaching the end of the file first
            // throws EndOfStreamException naming the file.
            do
            {
                if (sr.EndOfStream)
                    throw new EndOfStreamException("Could not find row 'Variables' in " + mDrivingData.CSVFileName);
                strRead = sr.ReadLine();
            } while (!strRead.StartsWith("Variables"));
            String[] fields = strRead.Split(new char[] { ',' });
            // Starts at index 1 so the leading "Variables" label is not taken as a field.
            for (int index = 1; index < fields.Length; index++)
            {
                switch (fields[index])
                {
                    // The three marker columns are counted rather than stored, and a second
                    // occurrence of any one of them throws. The continue moves to the next column,
                    // not out of the switch.
                    case "Units":
                        if (bUnits)
                            throw new Exception("Driving data has multiple 'Unit' fields.  Filename is " + mDrivingData.CSVFileName);
                        else bUnits = true;
                        continue;
                    case "LL":
                        if (bLL)
                            throw new Exception("Driving data has multiple 'LL' fields.  Filename is " + mDrivingData.CSVFileName);
                        else bLL = true;
                        continue;
                    case "UL":
                        if (bUL)
                            throw new Exception("Driving data has multiple 'UL' fileds.  Filename is " + mDrivingData.CSVFileName);
                        else bUL = true;
                        continue;
                    default:
                        break;
                }


                // The pattern matches the leftmost "(" whose text runs to a ")" at the very end.
                // "Freq(MHz)" gives name "Freq" and units "MHz", "A(b)(c)" gives name "A" and
                // units "b)(c", and a header without a trailing ")" keeps empty units.
                Match m = Regex.Match(fields[index], @"(\(.*\)\Z)");
                if (m.Success)
                {
                    field.name = fields[index].Substring(0, m.Index);
                    field.units = m.Value.Substring(1, m.Value.Length - 2);
                    mDrivingDataFields.Add(field);
                }
                else
                {
                    field.name = fields[index];
                    field.units = "";
                    mDrivingDataFields.Add(field);
                }
            }
            // All three markers are required even though only the field list is kept.
            if (!bUnits)
                throw new Exception("Driving data does not contain 'Units' field.  Filename is " + mDrivingData.CSVFileName);
            if (!bLL)
                throw new Exception("Driving data does not contain 'LL' field.  Filename is " + mDrivingData.CSVFileName);
            if (!bUL)
                throw new Exception("Driving data does not contain 'UL' field.  Filename is " + mDrivingData.CSVFileName);
        }

        /// <summary>
        /// Without driving-data fields, the base layout is used. With them, each condition becomes
        /// a TestPoint record whose independent values come from the condition string and whose
        /// dependent value is the datum.
        /// </summary>
        protected override void UpdateTestResult(string condition, double value, string valueUnits, double uL, double lL)
        {
            if (mDrivingDataFields == null)
            {
                base.UpdateTestResult(condition, value, valueUnits, uL, lL);
            }
            else
            {
                base.ResultsService.Open(this, "TestPoint", "TestPoint");
                // The condition string carries the independent values separated by semicolons, in
                // field order. For example, "2400;-10" against fields Freq(MHz) and Power(dBm)
                // records Freq=2400 MHz and Power=-10 dBm.
                String[] dataMapping = condition.Split(new char[] { ';' });
                for (int index = 0; index < dataMapping.Length; index++)
                {
                    // Part i is paired with field i. More parts than fields throws
                    // ArgumentOutOfRangeException, while fewer parts leave the later fields out of
                    // the record.
                    base.ResultsService.AddValue(this, mDrivingDataFields[index].name, dataMapping[index], new PropertyKindAttribute(PropertyKinds.Independent), new UnitsAttribute(mDrivingDataFields[index].units));
                }
                // The measured value is stored as the dependent "Datum", followed by a nested
                // "Limit" record that holds UL and LL in the datum's units.
                base.ResultsService.AddValue(this, "Datum", value, new PropertyKindAttribute(PropertyKinds.Dependent), new UnitsAttribute(valueUnits));
                base.ResultsService.Open(this, "Limit");
                base.ResultsService.AddValue(this, "UL", uL, valueUnits);
                base.ResultsService.AddValue(this, "LL", lL, valueUnits);
                base.ResultsService.Publish(this);

                base.ResultsService.Publish(this);
            }
        }




        #region 方法修改

        /// <summary>
        /// Saves the test result data to the open TestData record with the Limits specified
        /// by the upperLimit and lowerLimit parameters.the 功能实现是get status,没开 open test point, publish
        /// </summary>
        /// <param name="datum">Value of the result</param>
        /// <param name="lowerLimit">Lower limit to use in judging status of the result</param>
        /// <param name="upperLimit">Upper limit to use in judging status of the result</param>
        /// <param name="conditionName">Name of the condition being testd</param>

        protected Boolean addTestResult_WithStatus(Double datum, Double lowerLimit, Double upperLimit, String conditionName)
        {
            Boolean boolTemp = false;
            CalTestStatusEnum condstatus;

            // Grades with an inclusive range check, sends the status to the status service and
            // returns true on pass. No result record is opened or published here.
            if ((datum >= lowerLimit) && (datum <= upperLimit)) condstatus = CalTestStatusEnum.Pass;
            else condstatus = CalTestStatusEnum.Fail;

            if (condstatus == CalTestStatusEnum.Pass) { boolTemp = true; }
            else if (condstatus == CalTestStatusEnum.Fail) { boolTemp = false; }

            StatusService.UpdateConditionStatus(this, conditionName, datum, upperLimit, lowerLimit, condstatus);
            return boolTemp;
        }


        /// <summary>
        /// Performs only the inclusive range check, with no service calls. It gives the same
        /// verdict addTestResult_WithStatus returns.
        /// </summary>
        protected Boolean TestResultStatus(Double datum, Double lowerLimit, Double upperLimit)
        {
            Boolean boolTemp = false;
            CalTestStatusEnum condstatus;

            if ((datum >= lowerLimit) && (datum <= upperLimit)) condstatus = CalTestStatusEnum.Pass;
            else condstatus = CalTestStatusEnum.Fail;

            if (condstatus == CalTestStatusEnum.Pass) { boolTemp = true; }
            else if (condstatus == CalTestStatusEnum.Fail) { boolTemp = false; }

            return boolTemp;
        }


        #endregion

        #endregion

        #region common function
        #region Search from csv

        protected int GetStausOfSourceOut(double pFreq, double pAmpltitude)
        {
            int iStatus = 1;
            return iStatus;
        }

        /// <summary>
        /// Returns the index of the value nearest to target, taking the first one on a tie, or -1
        /// for an empty list. For example, target 250 in [100, 200, 300] gives distances 150, 50,
        /// 50, so the result is 1.
        /// </summary>
        protected int FindClosestIndex(double target, List<double> sourceArray)
        {
            if (0 == sourceArray.Count)
            {
                return -1;
            }

            List<double> tmpArray = new List<double>();
            double floatData;
            foreach (var tmpVal in sourceArray)
            {
                floatData = tmpVal;
                tmpArray.Add(Math.Abs(floatData - target));
            }

            return (tmpArray.IndexOf(tmpArray.Min(), 0));
        }

        /// <summary>
        /// Works like the double overload on integers, with the first minimum winning. An empty
        /// list returns -1.
        /// </summary>
        protected int FindClosestIndex(int target, List<int> sourceArray)
        {
            if (0 == sourceArray.Count)
            {
                return -1;
            }

            List<int> tmpArray = new List<int>();
            foreach (var tmpVal in sourceArray)
            {
                tmpArray.Add(Math.Abs(tmpVal - target));
            }

            return (tmpArray.IndexOf(tmpArray.Min(), 0));
        }
        #endregion
        /// <summary>
        /// Decides from the board version number whether the hardware is the 2.2 kind. Versions 3
        /// to 10 count as true. The version is read from the board or taken from the config file,
        /// depending on a config switch.
        /// </summary>
        protected bool IsBealge22HW(int boardnumber)
        {
            bool Is22HW = false;
            bool flag = false;
            string Version = null;
            int Ver = -99;


            CSVDrivingData readdata;
            ArrayList iterations_DriveData;
            string strContent = null;
            // The config rows are addressed by position. Row 9 holds the switch for reading from
            // hardware, and row 10 holds a fixed version to use instead.
            readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "PretestConfig1.csv");
            iterations_DriveData = readdata.GetKeyDataList();

            readdata.GetData(iterations_DriveData[9].ToString(), "ConfigValue", out strContent);
            // Only the exact text "TRUE" enables the hardware read, because the comparison is
            // case-sensitive.
            if (string.Equals(strContent, "TRUE"))
            {

                // Makes up to three read attempts with a 10 s pause after each failure.
                // Non-numeric version text throws FormatException from Convert.ToInt32 and leaves
                // the loop at once.
                for (int i = 0; i < 3; i++)
                {
                    Version = ReadBoardVersion(boardnumber);

                    if (Version != null ) Ver = Convert.ToInt32(Version);

                    // A read counts as valid only for a version from 0 to 100. For example, "7"
                    // sets the result to true and "12" leaves it false, but both end the retries.
                    if (Version != null && Ver > -1 && Ver < 101)
                    {
                        flag = true;
                        if (Ver >= 3 && Ver < 11) Is22HW = true;
                        string str = string.Format("Read Header success");


                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, str);
                        break;
                    }
                    else
                    {
                        string str = string.Format("Read Header fail {0} time", i);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, str);
                        Thread.Sleep(10000);
                    }
                }


                // Three failed attempts end in an exception, not a default answer.
                if (!flag) throw new Exception("Can't read boardversion to judge if it is Bealge2.2 HW");
            }
            else
            {
                // Without the hardware read, the configured version is used with the same 3 to 10
                // rule, and a non-numeric value throws FormatException.
                readdata.GetData(iterations_DriveData[10].ToString(), "ConfigValue", out Version);
                
                Ver = Convert.ToInt32(Version);


                if (Ver >= 3 && Ver < 11) Is22HW = true;

            }

            readdata.Clear();

            return Is22HW;
        }
        /// <summary>
        /// Reads a stable header and maps its version field to a board-version enum value. The
        /// return type is object because board 0 yields a Register_Analyzer value and board 1 a
        /// Register_Source value, so callers must cast to the matching type.
        /// </summary>
        protected object ProductType(int boardnumber)
        {
            object boardver = null;
            string response;
            string temp = null;
            string temp1=null;

            string s;
            
            string[] strTemp;
            bool bTemp = false;
            int Ver = -100;

            // Makes up to three attempts to get a header that parses and reads the same twice.
            for (int i = 0; i < 3; i++)
            {
                response = ReadHeader(boardnumber);

                

                // A header is accepted only with more than four comma-separated fields. Field 1 is
                // the version and field 2 must be present too. No header (board 0 not initialised)
                // counts as a failed attempt.
                if (response != null && response.Contains(','))
                    strTemp = response.Split(',');
                else
                {
                    strTemp = new string[1];
                }

                if (strTemp.Length > 4)
                {
                     temp = strTemp[1];
                     temp1 = strTemp[2];
                }
                else
                {
                     temp = null;
                     temp1 = null;
                }

                // A parsed header is confirmed by reading it again after 5 s and requiring an
                // identical string. If the two reads differ, the loop moves on to the next attempt
                // without the 10 s pause.
                if(temp!=null && temp1!=null)
                {
                    Thread.Sleep(5000);
                    string re = ReadHeader(boardnumber);
                    Thread.Sleep(5000);
                    if (String.Compare(re,response)==0)
                    {
                        s = string.Format("Header information {0}", response);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                        bTemp = true;
                        break;
                    }
                }
                else
                {
                    s = string.Format("Read Header Error the {0} time", i);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                    Thread.Sleep(10000);
                }

            }

            // No confirmed header after three attempts throws. After this point, temp holds field
            // 1 of the confirmed header.
            if(!bTemp) throw new Exception("Can't read header to judge DNC HW Version");
            // Version below 3 maps to Version20, 3 to 10 to Version21, and 11 to 100 to Version22.
            // For example, header "a,7,b,c,d" on board 0 gives Version21. Values outside 0 to 100
            // fall back to Version20 with a log line.
            switch (boardnumber)
            {
                case 0:
                    Ver = Convert.ToInt32(temp);
                    if (Ver > -1 && Ver < 101)
                    {
                        if (Ver < 3) boardver = Register_Analyzer.BoardVersion.Version20;
                        else if (Ver >= 3 && Ver < 11) boardver = Register_Analyzer.BoardVersion.Version21;
                        else if (Ver >= 11) boardver = Register_Analyzer.BoardVersion.Version22;
                    }
                    else
                    {
                        s = string.Format("Can't judge DNC HW Versio, Defualt set to Beagle2.0");
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                        boardver = Register_Analyzer.BoardVersion.Version20;
                        
                    }
                    break;
                // Board 1 uses the same thresholds but returns Register_Source enum values. Its
                // inner else cannot be reached, because the three conditions before it cover 0 to
                // 100.
                case 1:
                    Ver = Convert.ToInt32(temp);
                    if (Ver > -1 && Ver < 101)
                    {
                        if (Ver < 3) boardver = Register_Source.BoardVersion.Version20;
                        else if (Ver >= 3 && Ver < 11) boardver = Register_Source.BoardVersion.Version21;
                        else if (Ver >= 11) boardver = Register_Source.BoardVersion.Version22;
                        else
                        {
                            s = string.Format("Can't judge DNC HW Versio, Defualt set to Beagle2.0");
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                            boardver = Register_Source.BoardVersion.Version20;
                        }
                    }
                    else
                    {
                        s = string.Format("Can't judge DNC HW Versio, Defualt set to Beagle2.0");
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                        boardver = Register_Source.BoardVersion.Version20;
                    }
                    break;
                // Any other board number returns the analyzer's Version22 without parsing the
                // header version.
                default:
                    boardver = Register_Analyzer.BoardVersion.Version22;
                    break;
            }
            
            
            return boardver;
        }


        /// <summary>
        /// Returns the board's version text. For boards 0 to 2 it is field 1 of the decoded flash
        /// header, and for boards 3 and 4 it is the module's hardware revision. The result is null
        /// when no version could be read.
        /// </summary>
        protected string ReadBoardVersion(int boardnumber)
        {

            string temp = null;
            if (boardnumber == 0)
            {
                // Board 0 waits 2 s before opening the analyzer registers and reads flash only
                // when the init call returns 1; otherwise the result stays null.
                Thread.Sleep(2000);
                DownconveterBoardFlash Analyzer_Downconveter_Flash = new DownconveterBoardFlash(0x2D, 13);
                Register_Analyzer Register_Analyzer = new Register_Analyzer();
                int X = Register_Analyzer.Ininitial_Analyzer(true);
                if (X == 1)
                {
                    Analyzer_Downconveter_Flash.Ininitial(Register_Analyzer.myFTDI);

                    long Flash_ByteNum_read = 4;

                    byte[] InformationArray = new byte[Flash_ByteNum_read + 2];
                    Analyzer_Downconveter_Flash.Flash_DeviceID(Flash_ByteNum_read, ref InformationArray);
                    // For board 0 the flash type and chip select are fixed rather than chosen from
                    // the device ID bytes.
                    Analyzer_Downconveter_Flash.SetFlashType(DownconveterBoardFlash.FlashType.S25FL127S);


                    Analyzer_Downconveter_Flash.Flash_Selected = DownconveterBoardFlash.Flash_Select.Flash0;


                    // The 256-byte header block at a fixed flash address goes through
                    // HeaderCoding.HeaderDecode, and the decoded bytes are read as ASCII text.
                    int startaddresss_header = 0x7C0000;

                    Flash_ByteNum_read = 256;
                    byte[] checkout = new byte[Flash_ByteNum_read];
                    byte[] source = new byte[Flash_ByteNum_read];


                    Analyzer_Downconveter_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                    HeaderCoding.HeaderDecode(source, ref checkout);
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    string version;
                    version = asciiEncoding.GetString(checkout);

                    string[] strTemp;

                    // Only a header with more than four comma-separated fields yields a version
                    // (field 1); anything shorter gives null.
                    if (version.Contains(','))
                        strTemp = version.Split(',');
                    else
                    {
                        strTemp = new string[1];
                    }

                    if (strTemp.Length > 4)
                    {
                        temp = strTemp[1];
                    }
                    else
                    {
                        temp = null;
                    }

                    if (temp != null)
                    {
                        string s = string.Format("Header information {0}", version);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                    }
                    else
                    {
                        string s = string.Format("Read Header Error");
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                    }


                    // The analyzer registers are closed with the same flag they were opened with.
                    Register_Analyzer.Close_Analyzer(true);

                }
            }

            else if (boardnumber == 1)
            {
                // For boards 1, 2 and 5, the flash type is chosen from the first device ID byte:
                // 0x1F selects one type and any other value selects PBF.
                Agilent.NPIM943X.Flash.ModualtorBoardFlash Source_Modulator_Flash = new ModualtorBoardFlash(0x2D, 13);
                Register_Source Register_Source = new Register_Source();
                Register_Source.Ininitial_Source();
                Source_Modulator_Flash.Ininitial(Register_Source.myFTDI);

                int startaddresss_header = 0x7C0000;
                long Flash_ByteNum_read = 256;
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];
                byte[] InformationArray = new byte[Flash_ByteNum_read];

                Source_Modulator_Flash.Flash_DeviceID(4, ref InformationArray);
                if (InformationArray[0] == 0X1F)
                {
                    Source_Modulator_Flash.SetFlashType(ModualtorBoardFlash.FlashType.S25FL127S);
                }
                else
                {
                    Source_Modulator_Flash.SetFlashType(ModualtorBoardFlash.FlashType.PBF);
                }

                Source_Modulator_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string version;
                version = asciiEncoding.GetString(checkout);

                string[] strTemp;

                if (version.Contains(','))
                    strTemp = version.Split(',');
                else
                {
                    strTemp = new string[1];
                }

                if (strTemp.Length > 4)
                {
                    temp = strTemp[1];
                }
                else
                {
                    temp = null;
                }

                if (temp != null)
                {
                    string s = string.Format("Header information {0}", version);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                }
                else
                {
                    string s = string.Format("Read Header Error");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                }

                Register_Source.Close_Source();
                
            }
            else if (boardnumber == 2)
            {
                // Board 2 reads its header from a different fixed flash address and logs nothing
                // about success or failure.
                DebugBoardFlash Debug_Downconveter_Flash = new DebugBoardFlash();
                Register_Debug Register_Debug = new Register_Debug();
                Register_Debug.Ininitial_Debug();
                Debug_Downconveter_Flash.Ininitial(Register_Debug.myFTDI);

                long Flash_ByteNum_read = 256;
                byte[] InformationArray = new byte[Flash_ByteNum_read];
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];

                int startaddresss_header = 0x70000;
                Debug_Downconveter_Flash.Flash_DeviceID(4, ref InformationArray);
                if (InformationArray[0] == 0X1F)
                {
                    Debug_Downconveter_Flash.SetFlashType(DebugBoardFlash.FlashType.S25FL127S);
                }
                else
                {
                    Debug_Downconveter_Flash.SetFlashType(DebugBoardFlash.FlashType.PBF);
                }

                Debug_Downconveter_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);



                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string version;
                version = asciiEncoding.GetString(checkout);

                string[] strTemp;

                if (version.Contains(','))
                    strTemp = version.Split(',');
                else
                {
                    strTemp = new string[1];
                }

                if (strTemp.Length > 4)
                {
                    temp = strTemp[1];
                }
                else
                {
                    temp = null;
                }
                
                Register_Debug.Close_Debug();
            }
            else if (boardnumber == 3)//BBG
            {
                // Board 3 takes the VISA address from the first row of BBGHostverification.csv,
                // overwriting mDrivingData and mSubTests, opens the session with a 10000 timeout
                // argument and allows the backplane reference.
                VisaSession Session1 = new VisaSession();
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "BBGHostverification.csv");

                mSubTests = mDrivingData.GetKeyDataList();

                string sAddress;

                mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out sAddress);

                mDrivingData.Clear();

                  Session1.Open(sAddress, 10000, false);
                  Dictionary<string, string> options_bbg = new Dictionary<string, string>();
                  options_bbg.Add("CanUseBackplaneReference", "true");
                 
                   SourceModule BBG = new SourceModule(Session1.ModelName, (int)Session1.ModelCode, Session1, null, options_bbg);
                     BBG.Initialize();

                     // Only the low five bits of the revision are kept. For example, 0x27 (39)
                     // masked with 0x1f gives 7, which is returned as "7".
                     ushort boardversin = BBG.Service.GetBoardHardwareRevision(0);
                     temp = System.Convert.ToString((UInt16)(boardversin & 0x1f));
                   
                    BBG.Dispose();
                }
                else if (boardnumber == 4)//DC
                {
                    // Board 4 follows the same path as board 3, using WDIFHostverification.csv and
                    // a receiver module.
                    VisaSession Session1 = new VisaSession();
                     mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "WDIFHostverification.csv");

                     mSubTests = mDrivingData.GetKeyDataList();

                     string sAddress;

                     mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out sAddress);

                     mDrivingData.Clear();

                      Session1.Open(sAddress, 10000, false);
                      Dictionary<string, string> options_dcl = new Dictionary<string, string>();
                      options_dcl.Add("CanUseBackplaneReference", "true");
                      ReceiverModule DCL = new ReceiverModule(Session1.ModelName, (int)Session1.ModelCode, Session1, null, options_dcl);
                      DCL.Initialize();
                      ushort boardversin = DCL.Service.GetBoardHardwareRevision(0);
                      temp = System.Convert.ToString((UInt16)(boardversin & 0x1f));
                      DCL.Dispose();
                }
                else throw new Exception("ReadSerialNumber() param input error");

            // Keeps characters only up to the first NUL. For example, "7\0\0" becomes "7", so
            // padding from the decoded buffer does not reach the number parsing.
            if (temp != null)
            {
                StringBuilder str = new StringBuilder();
                for (int i = 0; i < temp.Length; i++)
                {
                    if (temp[i] == 0)//如果读到结尾符就退出,char的结尾符是00
                        break;
                    str.Append(temp[i]);
                }
                temp = str.ToString();
            }
           
            return temp;

        }
        /// <summary>
        /// Retries ReadSerialNumber up to three times with 10 s between attempts and throws if
        /// every attempt returns "000".
        /// </summary>
        protected string ReadSN(int boardnumber)
        {
            bool flag = false;
            string response = null;


            for (int i = 0; i < 3; i++)
            {

                response = ReadSerialNumber(boardnumber);

                // "000" is the failure marker from ReadSerialNumber. A null result, which is
                // returned for a board number outside 0 to 5, is not "000" and is returned on the
                // first attempt.
                if (response != "000")
                {
                   flag = true;
       
                string s = string.Format("Read Header success");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                break;
            }
                else
                {
                    string s = string.Format("Read Header fail {0}", i);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, s);
                    Thread.Sleep(10000);
                    
                }
            }
            if(!flag) throw new Exception("Can't read Header information");
            return response;
        }
        /// <summary>
        /// Returns field 3 of the decoded flash header for boards 0, 1, 2 and 5, or the module's
        /// own serial number for boards 3 and 4. A header with four or fewer fields gives "000".
        /// </summary>
        protected string ReadSerialNumber(int boardnumber)
        {

            string temp = null;
            if (boardnumber == 0)
            {
                // Here board 0 initialises the analyzer registers without the flag and without
                // checking the return value, unlike ReadHeader and ReadBoardVersion.
                DownconveterBoardFlash Analyzer_Downconveter_Flash = new DownconveterBoardFlash(0x2D, 13);
                Register_Analyzer Register_Analyzer = new Register_Analyzer();
                Register_Analyzer.Ininitial_Analyzer();
                Analyzer_Downconveter_Flash.Ininitial(Register_Analyzer.myFTDI);

                long Flash_ByteNum_read = 4;

                byte[] InformationArray = new byte[Flash_ByteNum_read + 2];
                Analyzer_Downconveter_Flash.Flash_DeviceID(Flash_ByteNum_read, ref InformationArray);
                Analyzer_Downconveter_Flash.SetFlashType(DownconveterBoardFlash.FlashType.S25FL127S);


                Analyzer_Downconveter_Flash.Flash_Selected = DownconveterBoardFlash.Flash_Select.Flash0;


                int startaddresss_header = 0x7C0000;

                Flash_ByteNum_read = 256;
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];


                Analyzer_Downconveter_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string sn;
                sn = asciiEncoding.GetString(checkout);

                string[] strTemp;

                if (sn.Contains(','))
                    strTemp = sn.Split(',');
                else
                {
                    strTemp = new string[1];
                }

                // For example, the decoded header "a,b,c,SN1,d" has five fields, so "SN1" is
                // returned.
                if (strTemp.Length > 4)
                {
                    temp = strTemp[3];
                }
                else
                {
                    temp = "000";
                }

                Register_Analyzer.Close_Analyzer();
            }
            else if (boardnumber == 1)
            {
                Agilent.NPIM943X.Flash.ModualtorBoardFlash Source_Modulator_Flash = new ModualtorBoardFlash(0x2D, 13);
                Register_Source Register_Source = new Register_Source();
                Register_Source.Ininitial_Source();
                Source_Modulator_Flash.Ininitial(Register_Source.myFTDI);

                int startaddresss_header = 0x7C0000;
                long Flash_ByteNum_read = 256;
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];
                byte[] InformationArray = new byte[Flash_ByteNum_read];

                Source_Modulator_Flash.Flash_DeviceID(4, ref InformationArray);
                if (InformationArray[0] == 0X1F)
                {
                    Source_Modulator_Flash.SetFlashType(ModualtorBoardFlash.FlashType.S25FL127S);
                }
                else
                {
                    Source_Modulator_Flash.SetFlashType(ModualtorBoardFlash.FlashType.PBF);
                }

                Source_Modulator_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string sn;
                sn = asciiEncoding.GetString(checkout);

                // A header with no comma splits into one element and so gives "000".
                string[] strTemp = sn.Split(',');
                if (strTemp.Length > 4)
                {
                    temp = strTemp[3];
                }
                else
                {
                    temp = "000";
                }

                Register_Source.Close_Source();
                
               
            }
            else if (boardnumber == 2)
            {
                // Board 2 reads the header without first querying the device ID or setting a flash
                // type.
                DebugBoardFlash Debug_Downconveter_Flash = new DebugBoardFlash();
                Register_Debug Register_Debug = new Register_Debug();
                Register_Debug.Ininitial_Debug();
                Debug_Downconveter_Flash.Ininitial(Register_Debug.myFTDI);

                long Flash_ByteNum_read = 256;
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];

                int startaddresss_header = 0x70000;

                Debug_Downconveter_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);



                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string sn;
                sn = asciiEncoding.GetString(checkout);

                string[] strTemp = sn.Split(',');
                if (strTemp.Length >4)
                {
                    temp = strTemp[3];
                }
                else
                {
                    temp = "000";
                }

                Register_Debug.Close_Debug();
            }
            else if (boardnumber == 3)//BBG
            {
                // Board 3 resolves its VISA address the same way as in ReadBoardVersion, but asks
                // the source module for its serial number directly.
                VisaSession Session1 = new VisaSession();
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "BBGHostverification.csv");

                mSubTests = mDrivingData.GetKeyDataList();

                string sAddress;

                mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out sAddress);

                mDrivingData.Clear();
                
                Session1.Open(sAddress, 10000, false);
                Dictionary<string, string> options_bbg = new Dictionary<string, string>();
                options_bbg.Add("CanUseBackplaneReference", "true");
               
                SourceModule BBG = new SourceModule(Session1.ModelName, (int)Session1.ModelCode, Session1, null, options_bbg);
                BBG.Initialize();

                temp = BBG.GetBoardSerialNumber(0);

                BBG.Dispose();
            }
            else if (boardnumber == 4)//DC
            {
                // Board 4 resolves its address from WDIFHostverification.csv and asks the receiver
                // module for its serial number.
                VisaSession Session1 = new VisaSession();
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "WDIFHostverification.csv");

                mSubTests = mDrivingData.GetKeyDataList();

                string sAddress;

                mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out sAddress);

                mDrivingData.Clear();

                Session1.Open(sAddress, 10000, false);
                Dictionary<string, string> options_dcl = new Dictionary<string, string>();
                options_dcl.Add("CanUseBackplaneReference", "true");
                ReceiverModule DCL = new ReceiverModule(Session1.ModelName, (int)Session1.ModelCode, Session1, null, options_dcl);
                DCL.Initialize();

                temp = DCL.GetBoardSerialNumber(0);

                DCL.Dispose();
            }
            else if (boardnumber == 5)
            {
                // Board 5 opens the debug register driver but reads through an RF flash object, at
                // the same address as board 2.
                RFIOBoardFlash Analyzer_RF_Flash = new RFIOBoardFlash();
                Register_Debug Register_Debug = new Register_Debug();
                Register_Debug.Ininitial_Debug();
                Analyzer_RF_Flash.Ininitial(Register_Debug.myFTDI);

                long Flash_ByteNum_read = 256;
                byte[] InformationArray = new byte[Flash_ByteNum_read];
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];
                int startaddresss_header = 0x70000;
                Analyzer_RF_Flash.Flash_DeviceID(4, ref InformationArray);
                if (InformationArray[0] == 0X1F)
                {
                    Analyzer_RF_Flash.SetFlashType(RFIOBoardFlash.FlashType.S25FL127S);
                }
                else
                {
                    Analyzer_RF_Flash.SetFlashType(RFIOBoardFlash.FlashType.PBF);
                }
                Analyzer_RF_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string sn;
                sn = asciiEncoding.GetString(checkout);
                string[] strTemp = sn.Split(',');
                if (strTemp.Length > 4)
                {
                    temp = strTemp[3];
                }
                else
                {
                    temp = "000";
                }

                Register_Debug.Close_Debug();
                return temp;
            }

            // A board number outside 0 to 5 returns null here, without throwing.
            return temp;

        }
        /// <summary>
        /// Returns the whole decoded header text for boards 0 to 2, which ProductType splits
        /// itself. Board 5 returns field 3 instead, and boards 3 and 4 return the masked revision
        /// number. Other numbers throw.
        /// </summary>
        protected string ReadHeader(int boardnumber)
        {

            string temp = null;
            if (boardnumber == 0)
            {
                Thread.Sleep(2000);
                DownconveterBoardFlash Analyzer_Downconveter_Flash = new DownconveterBoardFlash(0x2D, 13);
                Register_Analyzer Register_Analyzer = new Register_Analyzer();
                // Board 0 returns null when the analyzer init does not return 1, and ProductType
                // counts that as a failed attempt.
                int X=Register_Analyzer.Ininitial_Analyzer(true);

                if (X == 1)
                {
                    Analyzer_Downconveter_Flash.Ininitial(Register_Analyzer.myFTDI);

                    long Flash_ByteNum_read = 4;

                    byte[] InformationArray = new byte[Flash_ByteNum_read + 2];
                    Analyzer_Downconveter_Flash.Flash_DeviceID(Flash_ByteNum_read, ref InformationArray);
                    Analyzer_Downconveter_Flash.SetFlashType(DownconveterBoardFlash.FlashType.S25FL127S);


                    Analyzer_Downconveter_Flash.Flash_Selected = DownconveterBoardFlash.Flash_Select.Flash0;


                    int startaddresss_header = 0x7C0000;

                    Flash_ByteNum_read = 256;
                    byte[] checkout = new byte[Flash_ByteNum_read];
                    byte[] source = new byte[Flash_ByteNum_read];


                    Analyzer_Downconveter_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                    HeaderCoding.HeaderDecode(source, ref checkout);
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    string sn;
                    sn = asciiEncoding.GetString(checkout);
                    temp = sn;

                    Register_Analyzer.Close_Analyzer(true);
                }
            }
            else if (boardnumber == 1)
            {
                Agilent.NPIM943X.Flash.ModualtorBoardFlash Source_Modulator_Flash = new ModualtorBoardFlash(0x2D, 13);
                Register_Source Register_Source = new Register_Source();
                Register_Source.Ininitial_Source();
                Source_Modulator_Flash.Ininitial(Register_Source.myFTDI);

                int startaddresss_header = 0x7C0000;
                long Flash_ByteNum_read = 256;
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];
                byte[] InformationArray = new byte[Flash_ByteNum_read];

                Source_Modulator_Flash.Flash_DeviceID(4, ref InformationArray);
                if (InformationArray[0] == 0X1F)
                {
                    Source_Modulator_Flash.SetFlashType(ModualtorBoardFlash.FlashType.S25FL127S);
                }
                else
                {
                    Source_Modulator_Flash.SetFlashType(ModualtorBoardFlash.FlashType.PBF);
                }

                Source_Modulator_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string sn;
                sn = asciiEncoding.GetString(checkout);
                temp = sn;

                Register_Source.Close_Source();
            }
            else if (boardnumber == 2)
            {
                DebugBoardFlash Debug_Downconveter_Flash = new DebugBoardFlash();
                Register_Debug Register_Debug = new Register_Debug();
                Register_Debug.Ininitial_Debug();
                Debug_Downconveter_Flash.Ininitial(Register_Debug.myFTDI);


                long Flash_ByteNum_read = 256;
                byte[] InformationArray = new byte[Flash_ByteNum_read];
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];

                int startaddresss_header = 0x70000;
                Debug_Downconveter_Flash.Flash_DeviceID(4, ref InformationArray);
                if (InformationArray[0] == 0X1F)
                {
                    Debug_Downconveter_Flash.SetFlashType(DebugBoardFlash.FlashType.S25FL127S);
                }
                else
                {
                    Debug_Downconveter_Flash.SetFlashType(DebugBoardFlash.FlashType.PBF);
                }
                Debug_Downconveter_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);



                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string sn;
                sn = asciiEncoding.GetString(checkout);
                temp = sn;
                Register_Debug.Close_Debug();
            }
            else if (boardnumber == 3)//BBG
            {
                VisaSession Session1 = new VisaSession();
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "BBGHostverification.csv");

                mSubTests = mDrivingData.GetKeyDataList();

                string sAddress;

                mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out sAddress);

                mDrivingData.Clear();
                
                Session1.Open(sAddress, 10000, false);
                Dictionary<string, string> options_bbg = new Dictionary<string, string>();
                options_bbg.Add("CanUseBackplaneReference", "true");
                
                SourceModule BBG = new SourceModule(Session1.ModelName, (int)Session1.ModelCode, Session1, null, options_bbg);
                BBG.Initialize();

                // For boards 3 and 4 the result is the revision masked to five bits as text, not a
                // header line, so it contains no commas.
                ushort boardversin = BBG.Service.GetBoardHardwareRevision(0);
                temp = System.Convert.ToString((UInt16)(boardversin & 0x1f));
                
                BBG.Dispose();
            }
            else if (boardnumber == 4)//DC
            {
                VisaSession Session1 = new VisaSession();
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "WDIFHostverification.csv");

                mSubTests = mDrivingData.GetKeyDataList();

                string sAddress;

                mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out sAddress);

                mDrivingData.Clear();
                
                 Session1.Open(sAddress, 10000, false);
                
                Dictionary<string, string> options_dcl = new Dictionary<string, string>();
                options_dcl.Add("CanUseBackplaneReference", "true");
                ReceiverModule DCL = new ReceiverModule(Session1.ModelName, (int)Session1.ModelCode, Session1, null, options_dcl);
                DCL.Initialize();

                ushort boardversin = DCL.Service.GetBoardHardwareRevision(0);
                temp = System.Convert.ToString((UInt16)(boardversin & 0x1f));
                
                DCL.Dispose();
            }
            else if (boardnumber == 5)
            {
                RFIOBoardFlash Analyzer_RF_Flash = new RFIOBoardFlash();
                Register_Debug Register_Debug = new Register_Debug();
                Register_Debug.Ininitial_Debug();
                Analyzer_RF_Flash.Ininitial(Register_Debug.myFTDI);

                long Flash_ByteNum_read = 256;
                byte[] InformationArray = new byte[Flash_ByteNum_read];
                byte[] checkout = new byte[Flash_ByteNum_read];
                byte[] source = new byte[Flash_ByteNum_read];
                int startaddresss_header = 0x70000;
                Analyzer_RF_Flash.Flash_DeviceID(4, ref InformationArray);
                if (InformationArray[0] == 0X1F)
                {
                    Analyzer_RF_Flash.SetFlashType(RFIOBoardFlash.FlashType.S25FL127S);
                }
                else
                {
                    Analyzer_RF_Flash.SetFlashType(RFIOBoardFlash.FlashType.PBF);
                }
                Analyzer_RF_Flash.Flash_ContinueArraryRead(startaddresss_header, Flash_ByteNum_read, ref source);
                // The decode buffer is recreated before decoding, so the decoded header starts
                // from a zeroed buffer.
                checkout = new byte[Flash_ByteNum_read];
                HeaderCoding.HeaderDecode(source, ref checkout);
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string sn;
                sn = asciiEncoding.GetString(checkout);
                string[] strTemp = sn.Split(',');
                // Board 5 applies the serial-number rule: field 3 when there are more than four
                // fields, otherwise "000".
                if (strTemp.Length > 4)
                {
                    temp = strTemp[3];
                }
                else
                {
                    temp = "000";
                }

                Register_Debug.Close_Debug();
                return temp;
            }
            else throw new Exception("ReadSerialNumber() param input error");

            return temp;

        }

        /// <summary>
        /// Loads the PADB header values from the config file and writes the opening lines of the
        /// result buffer. Call it before any result lines are added, so that "PADB START" precedes
        /// them.
        /// </summary>
        protected void SetStartInfoOfPADB()
        {
            //读取配置文件
            CSVDrivingData readdata;
            ArrayList iterations_DriveData;
            readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "PretestConfig1.csv");
            iterations_DriveData = readdata.GetKeyDataList();

            // Config rows 5 to 8 hold model, mode, temperature and process, in that order.
            readdata.GetData(iterations_DriveData[5].ToString(), "ConfigValue", out sModel);
            readdata.GetData(iterations_DriveData[6].ToString(), "ConfigValue", out sMode);
            readdata.GetData(iterations_DriveData[7].ToString(), "ConfigValue", out sTemperature); 
            readdata.GetData(iterations_DriveData[8].ToString(), "ConfigValue", out sProcess);
            readdata.Clear();
           
            // The lines are written at the shared static counter, which is not reset here. A
            // second call on the same count appends after the earlier lines.
            sTempPrintResults[mPADB_str_count] = "Firmware revision:NA";
            mPADB_str_count++;
            sTempPrintResults[mPADB_str_count] = "Options:NA";
            mPADB_str_count++;

            // The station name is the local computer name.
            sStationName = SystemInformation.ComputerName;   //计算机名
            sBoardSerial = mSerialNumberofBoard;
            iResult = 1;

            sTempPrintResults[mPADB_str_count] = "PADB START";
            mPADB_str_count++;     //此行必须要，START行最后
        }

        /// <summary>
        /// Writes the collected result lines as a .dbdif file into two directories, the first for
        /// short-term and the second for long-term keeping. This happens only when the test's .ini
        /// config exists and iResult is not -999.
        /// </summary>
        protected void StorePADB(int pConfigType, string sTestName, string starttime)
        {
            string szStoreFilePath;

            CSVDrivingData readdata;
            ArrayList iterations_DriveData;
            readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "PretestConfig1.csv");
            iterations_DriveData = readdata.GetKeyDataList();

            // Config rows 1, 2 and 3 give the config base directory, the first save directory and
            // the second save directory.
            readdata.GetData(iterations_DriveData[1].ToString(), "ConfigValue", out szStoreFilePath);
            string dbdifSaveFilePath;
            readdata.GetData(iterations_DriveData[2].ToString(), "ConfigValue", out dbdifSaveFilePath);
            string dbdifSaveFilePath2;
            readdata.GetData(iterations_DriveData[3].ToString(), "ConfigValue", out dbdifSaveFilePath2);

            // For example, base "cfg", type 2 and test "Gain" give "cfg\DC PADB_Config\Gain.ini".
            switch (pConfigType)
            {
                case (int)ePADBConfigType.BBG_PADB_Config:
                    szStoreFilePath = Path.Combine(szStoreFilePath, "BBG PADB_Config", sTestName) + ".ini";
                    break;
                case (int)ePADBConfigType.DC_PADB_Config:
                    szStoreFilePath = Path.Combine(szStoreFilePath, "DC PADB_Config", sTestName) + ".ini";
                    break;
                case (int)ePADBConfigType.MSO_PADB_Config:
                    szStoreFilePath = Path.Combine(szStoreFilePath, "MSO PADB_Config", sTestName) + ".ini";
                    break;
                case (int)ePADBConfigType.WDIF_PADB_Config:
                    szStoreFilePath = Path.Combine(szStoreFilePath, "WDIF PADB_Config", sTestName) + ".ini";
                    break;
            }
            // FileInfo.Exists is false for a missing file and for a directory, so an unknown
            // config type or a missing .ini logs SKIP.
            FileInfo configpath = new FileInfo(szStoreFilePath);
            bool bConfigPath = true;//是否使用配置文件
            if (iResult == -999) bConfigPath = false;
            if (configpath.Exists && bConfigPath)
            {
                bool bPadbTest = true;

                CXAEITestLib.PADFFILE Padbtest = new CXAEITestLib.PADFFILE();
                //暂存数据测试点数据拼装
                string dt = DateTime.Now.ToString();

                // Colons from the time of day and slashes from the date are replaced because
                // file names cannot contain them.
                dt = dt.Replace(':', ' ').Replace('/', '-');
                // Both copies use the same file name, built from "pretest", the culture-formatted
                // current time and the station name.
                Padbtest.filesavepath = Path.Combine(dbdifSaveFilePath, "pretest" + "_" + dt + " " + sStationName) + ".dbdif";

                Padbtest.Init(sModel, sBoardSerial, sMode, sProcess, sTemperature, sStationName);
                // If either the test-point info or the record cannot be built, nothing is written
                // and FAIL is logged.
                if (!Padbtest.GetEachTestPointInfo(szStoreFilePath, sTestName, starttime, "-99")) bPadbTest = false;
                if (!Padbtest.GetTestRecord(sTempPrintResults, bConfigPath)) bPadbTest = false;

                if (bPadbTest)
                {
                    // The first file is written and closed before the path is switched to the
                    // second directory and the same content is written again.
                    FileInfo file = new FileInfo(Padbtest.filesavepath);
                    StreamWriter streamWriter = file.CreateText();
                    if (!Padbtest.WriteFile(streamWriter)) bPadbTest = false;
                    streamWriter.Close();
                    //长期保存数据测试点数据拼装

                    Padbtest.filesavepath = Path.Combine(dbdifSaveFilePath2, "pretest" + "_" + dt + " " + sStationName) + ".dbdif";
                    FileInfo file2 = new FileInfo(Padbtest.filesavepath);
                    StreamWriter streamWriter2 = file2.CreateText();

                    Padbtest.WriteFile(streamWriter2);
                    streamWriter2.Close();
                }
                if (bPadbTest) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, "Padb data storage PASS");
                else LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, "Padb data storage FAIL");
            }
            else LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Important, "Padb data storage SKIP.");

            readdata.Clear();
        }

        #region Init parameter of spectrum boardus
        /// <summary>
        /// Loads StatusTable2_Att.csv and StatusTable2_Amp.csv into mList_Status_Att and
        /// mList_Status_Amp, and returns the row frequencies through pFreqArray.
        /// </summary>
        protected void CreateMatrixOfStatusTable2(out List<double> pFreqArray)
        {
            CSVDrivingData readdata;
            ArrayList keylistdata;
            string csvFilePath, tempData;

            List<List<string>> pList_Status_Att = new List<List<string>>();
            List<List<string>> pList_Status_Amp = new List<List<string>>();
            int iTemp = 15;
            List<double> tempList = new List<double>();

            csvFilePath = ConfigurationService.WorkingDirectory + @"\csv\" + "StatusTable2_Att.csv";

            readdata = new CSVDrivingData(csvFilePath);
            keylistdata = readdata.GetKeyDataList();

            for (int index = 0; index < keylistdata.Count; index++)
            {
                List<string> tempEachRowList = new List<string>();

                // Column names are generated from "15 dBm" down to "-70 dBm". iTemp starts at 15
                // and drops by 1 on each of 86 steps, so the last name is "-70 dBm".
                iTemp = 15;
                readdata.GetData(keylistdata[index].ToString(), "Freq", out tempData);
                tempEachRowList.Clear();
                tempEachRowList.Add(tempData);
                // Frequencies must be whole numbers in Int16 range. "2400.5" or "40000" throws.
                tempList.Add(Convert.ToInt16(tempData));

                for (int columnIndex = 1; columnIndex <= 86; columnIndex++)
                {
                    readdata.GetData(keylistdata[index].ToString(), iTemp + " dBm", out tempData);
                    tempEachRowList.Add(tempData);

                    iTemp--;
                }

                pList_Status_Att.Add(tempEachRowList);//List.At(n)[i]取ListAt(n)第i+1个数据
            }
            readdata.Clear();

            mList_Status_Att = pList_Status_Att;

            csvFilePath = ConfigurationService.WorkingDirectory + @"\csv\" + "StatusTable2_Amp.csv";

            readdata = new CSVDrivingData(csvFilePath);
            keylistdata = readdata.GetKeyDataList();
            // The same list is cleared and refilled from the Amp file, so the returned frequencies
            // are the Amp file's. The Att table is matched to them by row index.
            tempList.Clear();

            for (int index = 0; index < keylistdata.Count; index++)
            {
                List<string> tempEachRowList = new List<string>();

                iTemp = 15;
                readdata.GetData(keylistdata[index].ToString(), "Freq", out tempData);
                tempEachRowList.Clear();
                tempEachRowList.Add(tempData);
                tempList.Add(Convert.ToInt16(tempData));

                for (int columnIndex = 1; columnIndex <= 86; columnIndex++)
                {
                    readdata.GetData(keylistdata[index].ToString(), iTemp + " dBm", out tempData);
                    tempEachRowList.Add(tempData);

                    iTemp--;
                }

                pList_Status_Amp.Add(tempEachRowList);
            }
            readdata.Clear();

            pFreqArray = tempList;
            mList_Status_Amp = pList_Status_Amp;
        }

        /// <summary>
        /// Returns the status cell for the row nearest pFreq and the column for pAmpl, or null when
        /// either is outside the table.
        /// </summary>
        protected string GetDataFormStatusTable2(double pFreq, int pAmpl, List<List<string>> pList_Status, List<double> pFreqArray)
        {
            int iTemp;
            int columnIndex, rowIndex;
            List<int> pAmplArray = new List<int>();

            iTemp = 15;

            for (columnIndex = 1; columnIndex <= 86; columnIndex++)
            {
                pAmplArray.Add(iTemp);
                iTemp--;
            }

            // pAmpl must be a whole dBm value from 15 down to -70. For example, -10 is at index 25
            // and becomes column 26, because column 0 holds the frequency.
            columnIndex = pAmplArray.IndexOf(pAmpl);
            if (columnIndex == -1)
            {
                return null;
            }
            else
            {
                columnIndex++;//列数据偏移
                //check Freq
                if (pFreq > 6010 || pFreq < 50) return null;//测试条件超出StateTable2_v20102003的频率范围

                // Frequencies from 50 to 6010 MHz pass the check above. The nearest row wins, so
                // 2403 in rows 2400 and 2410 gives the 2400 row.
                rowIndex = FindClosestIndex(pFreq, pFreqArray);

                return pList_Status[rowIndex][columnIndex];
            }

        }


        /// <summary>
        /// Reads one row of a per-band source table and writes its amplifier switch state and four
        /// attenuator values to the source registers.
        /// </summary>
        protected void SetSourceOutAmplitude(int pTable, int pChannel, int pStatus)
        {

            double ATT1, ATT2, ATT3, ATT4;
            int AMP1;

            String TableSource = "";
            String StatusSource;
            CSVDrivingData Readdata;
            ArrayList iterations_DriveData;

            // Channel 1 uses the Att table file and channel 2 the Amp file. For example, table 5
            // with channel 1 loads "DicOfSourceAmpOut-B5Att.csv".
            if (pChannel == 1)
            {
                TableSource = "DicOfSourceAmpOut-B" + pTable + "Att.csv";
            }
            else if (pChannel == 2)
            {
                TableSource = "DicOfSourceAmpOut-B" + pTable + "Amp.csv";
            }

            Readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + TableSource);
            iterations_DriveData = Readdata.GetKeyDataList();

            // pStatus is a zero-based position in the file's key list. A position past the last
            // row throws ArgumentOutOfRangeException.
            Readdata.GetData(iterations_DriveData[pStatus].ToString(), "ATT1", out StatusSource);
            ATT1 = Convert.ToDouble(StatusSource);

            Readdata.GetData(iterations_DriveData[pStatus].ToString(), "ATT2", out StatusSource);
            ATT2 = Convert.ToDouble(StatusSource);

            Readdata.GetData(iterations_DriveData[pStatus].ToString(), "ATT3", out StatusSource);
            ATT3 = Convert.ToDouble(StatusSource);

            Readdata.GetData(iterations_DriveData[pStatus].ToString(), "ATT4", out StatusSource);
            ATT4 = Convert.ToDouble(StatusSource);

            Readdata.GetData(iterations_DriveData[pStatus].ToString(), "AMP7", out StatusSource);

            // The AMP7 column sets all four switches to 1 or to 0. Any other value leaves them as
            // they were, but they are still written.
            AMP1 = Convert.ToInt16(StatusSource);
            if (AMP1 == 1)
            {
                mRegisterSource.Switch_U64_Num = 1;
                mRegisterSource.Switch_U65_Num = 1;
                mRegisterSource.Switch_U29_Num = 1;
                mRegisterSource.Switch_U59_Num = 1;
            }
            else if (AMP1 == 0)
            {
                mRegisterSource.Switch_U64_Num = 0;
                mRegisterSource.Switch_U65_Num = 0;
                mRegisterSource.Switch_U29_Num = 0;
                mRegisterSource.Switch_U59_Num = 0;
            }
            // The switch state is written before the attenuators, with a 1 ms pause after each
            // write.
            mRegisterSource.RfControl_Write();
            Thread.Sleep(1);

            mRegisterSource.AT31_Atten = ATT1;
            mRegisterSource.AT38_Atten = ATT2;
            mRegisterSource.AT32_Atten = ATT3;
            mRegisterSource.AT34_Atten = ATT4;

            mRegisterSource.RfAtten_Write();
            Thread.Sleep(1);
        }

        /// <summary>
        /// Performs linear interpolation on the first segment of an ascending frequency axis that
        /// contains the search frequency. For example, frequencies [100, 200] with errors [1.0,
        /// 2.0] at 150 give 1.5. A frequency outside every segment returns 0.
        /// </summary>
        protected double interpolateStationCalData(double dSearchFrequency, double[] dFrequency, double[] dSplitterError)
        {
            double dInterpolatedErrorValue = 0;

            for (int index = 0; index < dFrequency.Length - 1; index++)
            {
                if (dSearchFrequency >= dFrequency[index] && dSearchFrequency <= dFrequency[(index + 1)])
                {
                    dInterpolatedErrorValue = (dSplitterError[(index + 1)] - dSplitterError[index]) / (dFrequency[(index + 1)] - dFrequency[index]) * (dSearchFrequency - dFrequency[index]) + dSplitterError[index];
                    return dInterpolatedErrorValue;
                }
            }
            return dInterpolatedErrorValue;
        }

        /// <summary>
        /// Gives the compensation for a frequency and reference-level column 1 to 3. The return
        /// value is false only when the frequency is outside the table, and a column number outside
        /// 1 to 3 gives 0 but still returns true.
        /// </summary>
        protected bool GetCompensationOfPxaAndCable(int pRefLevel_Condition, double pFreq, out double pCompensationValue)
        {
            int indexArry;
            bool isNeedToCal = true;

            // Exact table frequencies are found by exact double equality and use the stored value
            // without interpolation.
            indexArry = mFreqArrayOfCompensation.IndexOf(pFreq);
            pCompensationValue = 0;
            if (indexArry != -1)
            {
                switch (pRefLevel_Condition)
                {
                    case 1:
                        pCompensationValue = mCompensationValue1[indexArry];
                        break;
                    case 2:
                        pCompensationValue = mCompensationValue2[indexArry];
                        break;
                    case 3:
                        pCompensationValue = mCompensationValue3[indexArry];
                        break;
                    default:
                        break;
                }
            }
            else if (pFreq > mFreqArrayOfCompensation[0] && pFreq < mFreqArrayOfCompensation[(mFreqArrayOfCompensation.Count - 1)])
            {
                // Frequencies strictly between the first and last table frequency are
                // interpolated. The table must not be empty, because reading its first entry
                // throws on an empty list.
                switch (pRefLevel_Condition)
                {
                    case 1:
                        pCompensationValue = interpolateStationCalData(pFreq, mFreqArrayOfCompensation.ToArray(), mCompensationValue1.ToArray());
                        break;
                    case 2:
                        pCompensationValue = interpolateStationCalData(pFreq, mFreqArrayOfCompensation.ToArray(), mCompensationValue2.ToArray());
                        break;
                    case 3:
                        pCompensationValue = interpolateStationCalData(pFreq, mFreqArrayOfCompensation.ToArray(), mCompensationValue3.ToArray());
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Frequencies at or beyond the ends that are not exact table entries are reported
                // as needing no compensation.
                isNeedToCal = false;
                pCompensationValue = 0;
            }

            // The value is rounded to six decimals through decimal using round-half-to-even. For
            // example, 0.12345678 becomes 0.123457.
            pCompensationValue = Convert.ToDouble(Decimal.Round(Convert.ToDecimal(pCompensationValue), 6));

            return isNeedToCal;
        }

        /// <summary>
        /// Appends the rows of FinalCompensationOfPxaAndCable.csv to the four parallel lists. The
        /// lists must already exist, and a second call without clearing duplicates every row.
        /// </summary>
        protected void GetArrayOfCompensation()
        {
            CSVDrivingData readdata;
            ArrayList iterationsData;
            string tempDriveData;

            readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "FinalCompensationOfPxaAndCable.csv");
            iterationsData = readdata.GetKeyDataList();

            for (int index = 0; index < iterationsData.Count; index++)
            {
                // Freq
                readdata.GetData(iterationsData[index].ToString(), "Freq(MHz)", out tempDriveData);
                mFreqArrayOfCompensation.Add(Convert.ToDouble(tempDriveData));
                readdata.GetData(iterationsData[index].ToString(), "Error 1", out tempDriveData);
                mCompensationValue1.Add(Convert.ToDouble(tempDriveData));
                readdata.GetData(iterationsData[index].ToString(), "Error 2", out tempDriveData);
                mCompensationValue2.Add(Convert.ToDouble(tempDriveData));
                readdata.GetData(iterationsData[index].ToString(), "Error 3", out tempDriveData);
                mCompensationValue3.Add(Convert.ToDouble(tempDriveData));
            }
            readdata.Clear();
        }

        /// <summary>
        /// Uses mList_Status with mFreqArray. The status number after the first six characters of
        /// the cell is used directly as the row index of table 1, channel 1. When no cell matches,
        /// neither the amplitude nor the frequency is changed.
        /// </summary>
        protected void SetSourceOutAmplitude(double pFreq, int pAmpl)
        {
            String data;
            data = GetDataFormStatusTable2(pFreq, pAmpl, mList_Status, mFreqArray);

            if (data != null)
            {
                data = data.Remove(0, 6); //6

                try
                {
                    SetSourceOutAmplitude(1, 1, Convert.ToInt16(data));

                    SetFreqAndAutoBand(Convert.ToDecimal(pFreq));
                }
                catch (Exception was)
                {
                    throw new Exception("Failed to SetSourceOutAmplitude", was);
                }
            }
        }

        /// <summary>
        /// Picks the band table from the frequency, sets the amplitude from the chosen status table
        /// and then tunes the frequency with band switching. Bands: 100-1280 gives 1, 1280-1560
        /// gives 2, up to 5620-6010 which gives 8. For example, 2400 MHz uses table 5.
        /// </summary>
        protected void SetSourceOutAmplitude(string pChannel, double pFreq, int pAmpl)
        {
            String data = "";
            if (pChannel == "Att")
            {
                data = GetDataFormStatusTable2(pFreq, pAmpl, mList_Status_Att, mFreqArray);
            }
            else if (pChannel == "Amp")
            {
                data = GetDataFormStatusTable2(pFreq, pAmpl, mList_Status_Amp, mFreqArray);
            }
            int iTemp = 0;
            // Frequencies from 50 to below 100 MHz pass the table lookup but match no band here,
            // so table number 0 is used.
            if (100 <= pFreq && pFreq < 1280)
            {
                iTemp = 1;
            }
            else if (1280 <= pFreq && pFreq < 1560)
            {
                iTemp = 2;
            }
            else if (1560 <= pFreq && pFreq < 1840)
            {
                iTemp = 3;
            }
            else if (1840 <= pFreq && pFreq < 2120)
            {
                iTemp = 4;
            }
            else if (2120 <= pFreq && pFreq < 4880)
            {
                iTemp = 5;
            }
            else if (4880 <= pFreq && pFreq < 5260)
            {
                iTemp = 6;
            }
            else if (5260 <= pFreq && pFreq < 5620)
            {
                iTemp = 7;
            }
            else if (5620 <= pFreq && pFreq < 6010)
            {
                iTemp = 8;
            }

            if (data != null)
            {
                // The cell text loses its first six characters, and the number left over is
                // one-based. For example, a six-character prefix followed by 12 selects row 11.
                data = data.Remove(0, 6); //6

                try
                {
                    if (pChannel == "Att")
                    {
                        SetSourceOutAmplitude(iTemp, 1, Convert.ToInt16(data) - 1);
                    }
                    else if (pChannel == "Amp")
                    {
                        SetSourceOutAmplitude(iTemp, 2, Convert.ToInt16(data) - 1);
                    }

                    // Frequency is set only after the amplitude registers are written. Any failure
                    // in either step is rethrown with the original as inner exception.
                    SetFreqAndAutoBand(Convert.ToDecimal(pFreq));
                }
                catch (Exception was)
                {
                    throw new Exception("Failed to SetSourceOutAmplitude", was);
                }
            }
        }

        /// <summary>
        /// Sets the amplitude the same way as SetSourceOutAmplitude(string, double, int), then sets
        /// only the PLL frequency, with no channel switching and no PLL attenuation update.
        /// </summary>
        protected void SetAmplitudeWithoutAutoBand(string pChannel, double pFreq, int pAmpl)
        {
            String data = "";
            if (pChannel == "Att")
            {
                data = GetDataFormStatusTable2(pFreq, pAmpl, mList_Status_Att, mFreqArray);
            }
            else if (pChannel == "Amp")
            {
                data = GetDataFormStatusTable2(pFreq, pAmpl, mList_Status_Amp, mFreqArray);
            }
            int iTemp = 0;
            if (100 <= pFreq && pFreq < 1280)
            {
                iTemp = 1;
            }
            else if (1280 <= pFreq && pFreq < 1560)
            {
                iTemp = 2;
            }
            else if (1560 <= pFreq && pFreq < 1840)
            {
                iTemp = 3;
            }
            else if (1840 <= pFreq && pFreq < 2120)
            {
                iTemp = 4;
            }
            else if (2120 <= pFreq && pFreq < 4880)
            {
                iTemp = 5;
            }
            else if (4880 <= pFreq && pFreq < 5260)
            {
                iTemp = 6;
            }
            else if (5260 <= pFreq && pFreq < 5620)
            {
                iTemp = 7;
            }
            else if (5620 <= pFreq && pFreq < 6010)
            {
                iTemp = 8;
            }

            if (data != null)
            {
                data = data.Remove(0, 6); //6

                try
                {
                    if (pChannel == "Att")
                    {
                        SetSourceOutAmplitude(iTemp, 1, Convert.ToInt16(data) - 1);
                    }
                    else if (pChannel == "Amp")
                    {
                        SetSourceOutAmplitude(iTemp, 2, Convert.ToInt16(data) - 1);
                    }

                    SetFreqWithoutAutoBand(Convert.ToDecimal(pFreq));
                }
                catch (Exception was)
                {
                    throw new Exception("Failed to SetSourceOutAmplitude", was);
                }
            }
        }

        /// <summary>
        /// Writes the frequency into slot 0 of the static PLL value array shared by all source
        /// drivers, programs the PLL, lets the driver switch channel, and then applies the PLL
        /// attenuation for the band the frequency falls in.
        /// </summary>
        protected void SetFreqAndAutoBand(decimal pFreq)
        {
            Register_Source.LO2_PLL_value[0] = pFreq;
            mRegisterSource.LO2_PLL_Output_set();
            Thread.Sleep(1);
            mRegisterSource.AutoSwitchChannel();
            Thread.Sleep(1);
            AutoConfigPLL_ATT(Convert.ToDouble(pFreq));
        }

        /// <summary>
        /// Programs only the PLL frequency. Channel and PLL attenuation keep their previous
        /// settings.
        /// </summary>
        protected void SetFreqWithoutAutoBand(decimal pFreq)
        {
            Register_Source.LO2_PLL_value[0] = pFreq;
            mRegisterSource.LO2_PLL_Output_set();
            Thread.Sleep(1);
        }

        /// <summary>
        /// Slots 6 and 7 of the shared PLL array hold the output and divider attenuation, and they
        /// take effect on the following PLL write.
        /// </summary>
        protected void SetPll_Att(int pOutput_Att, int pDivider_Att)
        {
            Register_Source.LO2_PLL_value[6] = pOutput_Att;
            Register_Source.LO2_PLL_value[7] = pDivider_Att;
            mRegisterSource.LO2_PLL_Output_set();
            Thread.Sleep(1);
        }

        /// <summary>
        /// Applies the first band whose start is less than or equal to the frequency and whose stop
        /// is greater than it. For example, with bands 100-500 and 500-900, 500 takes the second
        /// band. A frequency in no band leaves the PLL attenuation unchanged.
        /// </summary>
        protected void AutoConfigPLL_ATT(double pFreq)
        {
            for (int i = 0; i < mOutput_Att.Count; i++)
            {
                if (pFreq >= mRealBandFreqStart[i] && pFreq < mRealBandFreqStop[i])
                {
                    SetPll_Att(mOutput_Att[i], mDivider_Att[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the four band lists before reading MSOPllConfigvsFreq.csv, so repeated calls do
        /// not duplicate bands. The attenuation values must be whole numbers.
        /// </summary>
        protected void GetArrayOfPLL_AttConfig()
        {
            CSVDrivingData readdata;
            ArrayList iterations_DriveData;
            string StatusSource;

            readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "MSOPllConfigvsFreq.csv");
            iterations_DriveData = readdata.GetKeyDataList();

            mRealBandFreqStart.Clear();
            mRealBandFreqStop.Clear();
            mOutput_Att.Clear();
            mDivider_Att.Clear();

            for (int i = 0; i < iterations_DriveData.Count; i++)
            {
                readdata.GetData(iterations_DriveData[i].ToString(), "Output_Att", out StatusSource);
                mOutput_Att.Add(Convert.ToInt16(StatusSource));

                readdata.GetData(iterations_DriveData[i].ToString(), "Divider_Att", out StatusSource);
                mDivider_Att.Add(Convert.ToInt16(StatusSource));

                readdata.GetData(iterations_DriveData[i].ToString(), "Real Band Freq-start(MHz)", out StatusSource);
                mRealBandFreqStart.Add(Convert.ToDouble(StatusSource));

                readdata.GetData(iterations_DriveData[i].ToString(), "Real Band Freq-stop(MHz)", out StatusSource);
                mRealBandFreqStop.Add(Convert.ToDouble(StatusSource));
            }
            readdata.Clear();
        }

        /// <summary>
        /// Reads the voltage on analog bus channel 7 and converts it as (V - 0.5) × 100. For
        /// example, 0.75 V gives 25.
        /// </summary>
        protected string GetTemperature()
        {
            double BT9246;
            double Temp;
            string sTemp;

            Register_Source.ABUS_Select = 7;
            BT9246 = mRegisterSource.ABUS_Read_Voltage();

            Temp = (BT9246 - 0.5) * 100;
            sTemp = Temp.ToString();

            // Long text is cut to seven characters, not rounded. For example, "25.12345" becomes
            // "25.1234".
            if (sTemp.Length >= 8)
            {
                sTemp = sTemp.Substring(0, 7);//取前面的7位
            }
            else if (sTemp.Length == 0 || null == sTemp)
            {
                sTemp = "-999.99";
            }

            return sTemp;
        }

        /// <summary>
        /// Reads analog bus channel 0 and returns it as text.
        /// </summary>
        protected string GetABUS_RF_DET()
        {
            double ABUS_RF_DET;
            string sABUS_RF_DET;

            Register_Source.ABUS_Select = 0;

            ABUS_RF_DET = mRegisterSource.ABUS_Read_Voltage();
            sABUS_RF_DET = ABUS_RF_DET.ToString();

            // Text of six characters or more is cut to five, so "1.23456" becomes "1.234".
            if (sABUS_RF_DET.Length >= 6)
            {
                sABUS_RF_DET = sABUS_RF_DET.Substring(0, 5);//取前面的5位
            }
            else if (sABUS_RF_DET.Length == 0 || null == sABUS_RF_DET)
            {
                sABUS_RF_DET = "-999.99";
            }

            return sABUS_RF_DET;
        }


        /// <summary>
        /// Sets fixed codes on DAC channels 2 to 7, then binary-searches DAC 1 until analog bus
        /// channel 9 reads within 1 mV of the configured target. It then binary-searches DAC 0
        /// until channel 14 matches the voltage reached by the first search.
        /// </summary>
        protected void MSO_IQ_CM_Tune()
        {
            double VdetQ0;
            double vdet;
            double Targeted_Voltage;
            int power1, power2;
            int temp;
            int DAC_Min, DAC_Max;

            CSVDrivingData readdata;
            ArrayList iterations_DriveData;
            string StatusSource;

            readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "MSO_IQ_CM_Tune.csv");
            iterations_DriveData = readdata.GetKeyDataList();

            // Only the first row of MSO_IQ_CM_Tune.csv is used, for the search range and the
            // target voltage.
            readdata.GetData(iterations_DriveData[0].ToString(), "DAC_Min", out StatusSource);
            DAC_Min = Convert.ToInt16(StatusSource);

            readdata.GetData(iterations_DriveData[0].ToString(), "DAC_Max", out StatusSource);
            DAC_Max = Convert.ToInt16(StatusSource);

            readdata.GetData(iterations_DriveData[0].ToString(), "ExpectedVoltage", out StatusSource);
            Targeted_Voltage = Convert.ToDouble(StatusSource);

            Register_Source.DAC_value[2] = Convert.ToDecimal(30927);
            mRegisterSource.DAC_Write(2);

            Register_Source.DAC_value[3] = Convert.ToDecimal(30927);
            mRegisterSource.DAC_Write(3);

            Register_Source.DAC_value[4] = Convert.ToDecimal(0);
            mRegisterSource.DAC_Write(4);

            Register_Source.DAC_value[5] = Convert.ToDecimal(0);
            mRegisterSource.DAC_Write(5);

            Register_Source.DAC_value[6] = Convert.ToDecimal(30927);
            mRegisterSource.DAC_Write(6);

            Register_Source.DAC_value[7] = Convert.ToDecimal(30927);
            mRegisterSource.DAC_Write(7);


            power1 = DAC_Min;
            power2 = DAC_Max;
            vdet = 0;
            // The search treats the reading as falling when the code rises. A reading below the
            // window moves to lower codes, and one above moves to higher codes. For example, a
            // range of 0 to 60000 tries 30000 first.
            while (power1 <= power2)
            {
                temp = (power1 + power2) / 2;
                Register_Source.DAC_value[1] = Convert.ToDecimal(temp);
                mRegisterSource.DAC_Write(1);
                Thread.Sleep(1);
                Register_Source.ABUS_Select = 9;
                vdet = mRegisterSource.ABUS_Read_Voltage();

                if (vdet >= Targeted_Voltage - 0.001 && vdet <= Targeted_Voltage + 0.001)
                {
                    break;
                }
                else if (vdet <= Targeted_Voltage - 0.001)
                {
                    power2 = temp - 1;
                }
                else if (vdet >= Targeted_Voltage + 0.001)
                {
                    power1 = temp + 1;
                }
            }
            // The second target is the last reading of the first search, whether or not that
            // search reached the 1 mV window.
            power1 = DAC_Min;
            power2 = DAC_Max;
            VdetQ0 = vdet;
            vdet = 0;
            while (power1 <= power2)
            {
                temp = (power1 + power2) / 2;
                Register_Source.DAC_value[0] = Convert.ToDecimal(temp);
                mRegisterSource.DAC_Write(0);
                Thread.Sleep(1);
                Register_Source.ABUS_Select = 14;
                vdet = mRegisterSource.ABUS_Read_Voltage();
                if (vdet >= VdetQ0 - 0.001 && vdet <= VdetQ0 + 0.001)
                {
                    break;
                }
                else if (vdet <= VdetQ0 - 0.001)
                {
                    power2 = temp - 1;
                }
                else if (vdet >= VdetQ0 + 0.001)
                {
                    power1 = temp + 1;
                }
            }
        }

        /// <summary>
        /// Reads which board to query from row 4 of the config file and returns that board's serial
        /// number through ReadSN.
        /// </summary>
        protected string GetSNFromBoards()
        {
            CSVDrivingData readdata;
            ArrayList iterations_DriveData;
            string boardnumber;
            readdata = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + "PretestConfig1.csv");
            iterations_DriveData = readdata.GetKeyDataList();

            readdata.GetData(iterations_DriveData[4].ToString(), "ConfigValue", out boardnumber);
            string SN = null;
            // Only the texts "0" to "5" trigger a read. Any other value returns null without
            // touching hardware.
            switch (boardnumber)
            {
                case "0":
                    SN = ReadSN(0);

                    break;
                case "1":
                    SN = ReadSN(1);

                    break;
                case "2":
                    SN = ReadSN(2);

                    break;
                case "3":
                    SN = ReadSN(3);

                    break;
                case "4":
                    SN = ReadSN(4);

                    break;
                case "5":
                    SN = ReadSN(5);

                    break;


            }

            readdata.Clear();

            return SN;
        }

        /// <summary>
        /// 初始化关键参数
        /// </summary>
        protected void InitCommonPara()
        {
            // The order matters. The status tables and mFreqArray come first, the compensation
            // lists are created fresh before being filled, then the PLL band table loads, and the
            // DAC tuning runs last through mRegisterSource.
            CreateMatrixOfStatusTable2(out mFreqArray);

            mFreqArrayOfCompensation = new List<double>();
            mCompensationValue1 = new List<double>();
            mCompensationValue2 = new List<double>();
            mCompensationValue3 = new List<double>();
            GetArrayOfCompensation();

            GetArrayOfPLL_AttConfig();

            MSO_IQ_CM_Tune();
        }

        /// <summary>
        /// 清除关键参数
        /// </summary>
        protected void CleanCommonPara()
        {
            // Assumes InitCommonPara has run, because otherwise these lists are null and the calls
            // throw. mFreqArray and the PLL band lists are not cleared here.
            mList_Status_Amp.Clear();
            mList_Status_Att.Clear();

            mFreqArrayOfCompensation.Clear();
            mCompensationValue1.Clear();
            mCompensationValue2.Clear();
            mCompensationValue3.Clear();
        }
        #endregion
        #endregion
    }
}
