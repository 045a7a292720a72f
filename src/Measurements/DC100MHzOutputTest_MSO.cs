/*
 * Measures the downconverter's output near 100 MHz with the "SA" spectrum analyzer submodule and
 * checks the peak level against limits read from a CSV driving file. UserSetup gets the analyzer,
 * creates the Register_Analyzer board object and loads the CSV rows into mSubTests. UserRun then
 * presets the analyzer, initializes the board, takes one marker-peak reading from the first CSV
 * row and reports it. UserCleanup clears the analyzer I/O and closes the board. The outer do loop
 * reruns the whole sequence whenever checkFlagsAndPause sets testRepeat, and the Cannon20 subclass
 * changes only which CSV file is loaded.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.Common.Configuration;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.NPIM943X.Downconverter;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements 
{
    #region DC 100M Output Check MSO
    /// <summary>
    /// The attribute tags this algorithm with id 204 and name "DC100MHzOutputTest_MSO", and runs it
    /// synchronously with no recovery operation.
    /// </summary>
    [CalTestAlgorithm(204, "DC100MHzOutputTest_MSO", OperationTypeEnum.Synchronous, OperationRecoverTypeEnum.None),
    DesignerCategory("Code")]
    class DC100MHzOutputTest_MSO : M9430xPretestBase
    {
        // Instantiate measurement instruments
        [Resource(ResourceKind.Submodule, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        // DC board registers
        protected Register_Analyzer mDCboard;

        /// <summary>
        /// Static initializers run in textual order, so latchList already exists when latchValues
        /// is sized from it; both arrays have length zero.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        #region Constructors
        public DC100MHzOutputTest_MSO(IContainer container)
            : base(container)
        {

        }
        public DC100MHzOutputTest_MSO()
        {
        }
        #endregion

        #region MakeMeasurements
        /// <summary>
        /// Must run before UserRun, because UserRun reads mSubTests[0]; a CSV with no key rows
        /// would make that index throw.
        /// </summary>
        protected override void UserSetup()
        {
            // Call the default
            base.UserSetup();

            // Initializations
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            
            // A new board object is made on each setup, and UserCleanup closes it.
            mDCboard = new Register_Analyzer();

            // The path is built from the working directory plus a fixed csv subfolder; a subclass
            // may replace mDrivingData after calling this method.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DC100MHzOutputTest_MSO.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Cleanup goes in reverse of setup: the analyzer I/O is cleared and the board closed
        /// before the base cleanup runs last.
        /// </summary>
        protected override void UserCleanup()
        {
            mPSA.DirectIOCommands.Clear();

            // Clean-up downconverter data
            mDCboard.Close_Analyzer();

            base.UserCleanup();
        }

        // Measurement to perform after a pass
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // condRepeat repeats only the single measurement, while testRepeat reruns the whole
            // outer do loop, including the analyzer preset and the board initialization.
            bool testRepeat, condRepeat, abortFlag;
            int testNumber = this.OperationNumber;
            string strReportResult = "";
            string strInst;
            string strCurrentDateTime = null;
            PrimaryOutcome outcome;
            int n;
            string meas;
            double LL, UL, TestResult;
            string strHandle = "";
            bool result;

            // The progress total is the CSV row count, and IncrementProgress runs once per
            // measurement, repeats included.
            SetProgressBarTotalSteps(mSubTests.Count);

            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                n = 0;

                // The analyzer is set to SA mode, preset, then given a 1 MHz span, 10 kHz
                // resolution bandwidth, a 20 dBm reference level and single-sweep mode; the *OPC?
                // query and its read block until these commands complete.
                mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 20 dBm");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref strCurrentDateTime);


                // Initializations
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                mDCboard.Ininitial_Analyzer();   // initialize the instrument to known state
                // The center is set after board initialization; with the 1 MHz span set earlier,
                // each sweep covers 99.5 to 100.5 MHz.
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 100 MHz");

                // Display test parameters
                sStationName = SystemInformation.ComputerName;
                strInst = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("DC100MHzOutputTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                // Print Meas Header Info
                strInst = String.Format("{0,-50}| {1}", "", "TestResult  UL        LL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("{0,-50}| {1}", "", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("{0,-50}| {1}", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                // This loop runs once, with n = 0, and n is passed to checkFlagsAndPause as the
                // point index.
                for (n = 0; n < 1; n++)
                {
                    // The measurement is skipped if a rerun has already been requested or an abort
                    // is pending.
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            outcome = PrimaryOutcome.Pass;
                            // Only the first CSV row is read: the Meas label and the LL(dBm) and
                            // UL(dBm) limits.
                            mDrivingData.GetData(mSubTests[0].ToString(), "Meas", out meas);
                            mDrivingData.GetData(mSubTests[0].ToString(), "LL(dBm)", out LL);
                            mDrivingData.GetData(mSubTests[0].ToString(), "UL(dBm)", out UL);

                            strReportResult = String.Format("{0,-50}| ", meas);

                            //Measurements...
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            // Continuous sweep is off, so INITiate:IMMediate starts one sweep, and
                            // the *OPC? read waits for that sweep to finish before the peak
                            // search.
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strCurrentDateTime);


                            // The peak search puts marker 1 on the highest point, *OPC? waits for
                            // it, and the Y? query then returns that amplitude in dBm.
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strCurrentDateTime);

                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref strHandle);
                            
                            TestResult = Convert.ToDouble(strHandle);
                            checkFlagsAndPause(n, TestResult, "", out condRepeat, out testRepeat, out abortFlag);
                            if (this.AbortRequested)
                                outcome = PrimaryOutcome.Abort;

                            // Both limits are inclusive: with LL -15 and UL -5, a reading of -5.0
                            // passes and -4.9 fails. A Fail set here replaces an Abort set just
                            // above.
                            if ((TestResult >= LL) && (TestResult <= UL))
                            {
                            }
                            else
                            {
                                outcome = PrimaryOutcome.Fail;
                            }

                            //display on EDD
                            string tmp = String.Format("Item(string)");
                            tmp = String.Format("{0}", meas);
                            // The EDD status uses CheckLimits on its own, separate from the
                            // outcome value that UserRun returns.
                            result = MiscUtils.CheckLimits(TestResult, LL, UL);

                            StatusService.UpdateConditionStatus(
                                this,
                                tmp,
                                TestResult,
                                LL,
                                UL,
                                (result == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            // Called on each pass of the inner loop, so a condRepeat adds progress
                            // steps.
                            IncrementProgress();
                        } while (condRepeat);
                    }
                }
            } while (testRepeat);


            // Because outcome is reset to Pass at the start of each outer pass, only the last pass
            // decides the result.
            return outcome;
        }
        #endregion
    }

    /// <summary>
    /// Cannon 20 Dnc '100 Mhz Output Test_ MSO' Measurement
    /// </summary>
    [CalTestAlgorithm(804, "Cannon20DNC100MHzOutputTest_MSO", OperationTypeEnum.Synchronous, OperationRecoverTypeEnum.None),
    DesignerCategory("Code")]
    internal class Cannon20DNC100MHzOutputTest_MSO : DC100MHzOutputTest_MSO
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Cannon20DNC100MHzOutputTest_MSO"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public Cannon20DNC100MHzOutputTest_MSO(IContainer container)
            : base(container)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Cannon20DNC100MHzOutputTest_MSO"/> class.
        /// </summary>
        public Cannon20DNC100MHzOutputTest_MSO()
        {
        }
        #endregion
        /// <summary>
        /// User-code setup.
        /// </summary>
        protected override void UserSetup()
        {
            // The base setup loads the default CSV, and the next line replaces it with the
            // Cannon20 file; the analyzer and board still come from the base.
            base.UserSetup();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\Cannon20\\DC100MHzOutputTest_MSOCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }
    }
    #endregion
}
