/*
 * Measures the downconverter board's 100 MHz output level on a spectrum analyzer and checks the
 * peak against dBm limits read from a CSV file. UserSetup gets the "SA" submodule, creates the
 * register-level board object and loads the driving data. UserRun presets the analyzer,
 * initializes the board for the product's board version, takes one sweep around 100 MHz and reads
 * the peak marker. UserCleanup clears the analyzer I/O and closes the board. The derived class
 * runs the same measurement with limits from a Cannon20 CSV file.
 */
using System;
using System.Data;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using System.Windows.Forms;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.NPIM943X.Downconverter;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(203, "DC100MHzOutputTest_WDIF", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.PhysicalReset)]
    internal class DC100MHzOutputTest_WDIF : M9430xPretestBase
    {
        #region Declarations

        //Latch stuff
        //Note Resource attribute only allows on Constant value (NOT an array or enum)
        private static string[] latchList = new string[] { };
        /// <summary>
        /// Sized from latchList, so with the empty list above this array has no elements.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// The same "SA" name is passed to SubmoduleService in UserSetup, which assigns this field.
        /// </summary>
        [Resource(ResourceKind.Submodule, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// Created in UserSetup and closed in UserCleanup; UserRun sets its board version and
        /// initializes it on every pass.
        /// </summary>
        protected Register_Analyzer mDCboard;

        #endregion

        #region Constructors

        public DC100MHzOutputTest_WDIF(System.ComponentModel.IContainer container) : base(container) { }
        public DC100MHzOutputTest_WDIF() : base() { }

        #endregion

        /// <summary>
        /// The base setup runs first, then the analyzer, board and CSV data are prepared; mSubTests
        /// holds the CSV row keys, and UserRun reads only the first of them.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mDCboard = new Register_Analyzer();
            // The path is built from the configured working directory; the derived class replaces
            // this data after calling this method.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DC100MHzOutputTest_WDIF.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Uses both fields set in UserSetup, so UserSetup must have run before this.
        /// </summary>
        protected override void UserCleanup()
        {
            mPSA.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            base.UserCleanup();

        }

        /// <summary>
        /// The outer do loop reruns the whole setup and measurement while checkFlagsAndPause
        /// reports testRepeat. The inner do loop repeats the single measurement while it reports
        /// condRepeat. The returned outcome comes from the last measurement pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool abortFlag = false;
            bool condRepeat = false;

            int tmpOperationNumber = OperationNumber;
            string mParamString, stmp;
            double measResult;
            int i;
            PrimaryOutcome result;
            string readString = null;
            string strItemName;
            string outTBO = "";
            
            // The total equals the number of CSV rows, while each measurement pass adds one step,
            // so condRepeat repeats add steps too.
            SetProgressBarTotalSteps(mSubTests.Count);
            do
            {
                result = PrimaryOutcome.Pass;
                testRepeat = false;
                i = 0;
                
                #region SA Initial Setting
                // Preset, then a 1 MHz span, 10 kHz resolution bandwidth, 20 dBm reference level
                // and single-sweep mode, so that INITiate:IMMediate later triggers exactly one
                // sweep.
                mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 20 dBm");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // The *OPC? query and its read block until the analyzer has finished the commands
                // sent before it.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readString);
                #endregion

                #region Board Initial Setting
                // ProductType(0) is cast to the board version enum and set before the board is
                // initialized.
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                mDCboard.Ininitial_Analyzer();
                #endregion

                #region SA Parameter Setting
                // With the 1 MHz span set above, the sweep covers 99.5 to 100.5 MHz.
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 100 MHz");
                #endregion

                #region Start to Test

                sStationName = SystemInformation.ComputerName;
                mParamString = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);

                mParamString = string.Format("DC100MHzOutputTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);

                // The item name column is left-aligned and padded to 50 characters so that logged
                // results line up under these headings.
                mParamString = string.Format("{0,-50}| {1}", "", "TestResult  UL        LL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                mParamString = string.Format("{0,-50}| {1}", "", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                mParamString = string.Format("{0,-50}| {1}", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                
                // Runs once with i = 0; i is passed to checkFlagsAndPause as the row index.
                for (i = 0; i < 1; i++)
                {
                    // Skips the measurement once a rerun or an abort has been requested.
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {

                            result = PrimaryOutcome.Pass;
                            // Reads from the first CSV row: the item name, then the lower and
                            // upper limits in dBm.
                            mDrivingData.GetData(mSubTests[0].ToString(), "Meas", out strItemName);
                            double ll;
                            mDrivingData.GetData(mSubTests[0].ToString(), "LL(dBm)", out ll);
                            double ul;
                            mDrivingData.GetData(mSubTests[0].ToString(), "UL(dBm)", out ul);

                            mParamString = string.Format("{0,-50}| ", strItemName);
                            // Triggers one sweep and waits on *OPC? so the peak search runs on a
                            // completed trace.
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readString);

                            // Moves marker 1 to the highest point of the trace, then queries its
                            // amplitude.
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readString);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref outTBO);
                            // The reply is parsed with the current culture's number format, and a
                            // reply that is not a number throws.
                            measResult = Convert.ToDouble(outTBO);
                            // Fills condRepeat and testRepeat, which control the inner and outer
                            // do loops.
                            checkFlagsAndPause(i, measResult, "", out condRepeat, out testRepeat, out abortFlag);
                            
                            #region Abort Process
                            // A limit failure checked next replaces Aborted with Fail.
                            if (AbortRequested)
                            {
                                result = PrimaryOutcome.Aborted;
                            }
                            #endregion

                            #region Check TBO and outcome
                            // Both limits are inclusive: with LL -5 and UL 5, a reading of 5.0
                            // passes and 5.01 fails.
                            if (measResult >= ll && measResult <= ul)
                            {
                             
                            }
                            else
                            {
                                result = PrimaryOutcome.Fail;
                            }
                            
                            #endregion

                            #region Save Tbo result string for information

                            string resultName = string.Format("Item(string)");
                            // The status label is the item name from the CSV.
                            resultName = string.Format("{0}", strItemName);
                            #endregion

                            #region Update UI
                            // The UI pass/fail comes from CheckLimits and is computed separately
                            // from result.
                            bool testPass = MiscUtils.CheckLimits(measResult, ll, ul);
                            StatusService.UpdateConditionStatus(this, resultName, measResult, ll, ul, testPass ? CalTestStatusEnum.good : CalTestStatusEnum.bad);
                            #endregion

                            IncrementProgress();
                        } while (condRepeat);
                    }
                }
                #endregion

            } while (testRepeat);
            // Outcome of the last measurement of the last pass.
            return result;
           
        }
    }

    /// <summary>
    /// Same measurement and limits check as the base class, with limits from the Cannon20 CSV file.
    /// </summary>
    [CalTestAlgorithmAttribute(803, "Cannon20DNC100MHzOutputTest_WDIF", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.PhysicalReset)]
    [DesignerCategory("Code")]
    internal class Cannon20DNC100MHzOutputTest_WDIF : DC100MHzOutputTest_WDIF
    {
        #region Constructors
        public Cannon20DNC100MHzOutputTest_WDIF(System.ComponentModel.IContainer container) : base(container) { }
        public Cannon20DNC100MHzOutputTest_WDIF() : base() { }

        #endregion

        protected override void UserSetup()
        {
            base.UserSetup();
            // Replaces the data and row keys that the base setup loaded, so UserRun reads its
            // limits from this file.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DC100MHzOutputTest_WDIFCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

    }
}
