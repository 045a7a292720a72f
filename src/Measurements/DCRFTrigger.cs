/*
 * Finds, for each frequency and input level in a CSV driving file, the RF trigger DAC code at
 * which the board's trigger output bit switches, by binary search while the "SG" signal generator
 * drives the input. UserSetup gets the generator, creates the board object and loads the CSV rows.
 * UserRun resets the generator, turns its output on, initializes the board, and reads the FPGA
 * version to choose which bit value marks the threshold. It then sweeps each row's input level
 * from start to stop and checks each found DAC code against LL and UL. An abort returns at once; a
 * rerun request skips the remaining levels and repeats the whole sequence. UserCleanup resets the
 * generator and closes the board, and the Cannon20 subclass loads a different CSV.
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

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// The attribute tags this algorithm with id 212 and runs it synchronously with no recovery
    /// operation.
    /// </summary>
    [CalTestAlgorithm(212, "DCRFTrigger", OperationTypeEnum.Synchronous, OperationRecoverTypeEnum.None),
    DesignerCategory("Code")]
    internal class DCRFTrigger : M9430xPretestBase
    {
        // Instantiate measurement instruments
        [Resource(ResourceKind.Submodule, "SG")]
        protected IMXGRfSource mMSG;

        // DC board registers
        protected Register_Analyzer mDCboard;

        /// <summary>
        /// Static initializers run in order, so both arrays are created with length zero.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        #region Constructors
        public DCRFTrigger(IContainer container)
            : base(container)
        {

        }
        public DCRFTrigger()
        {
        }
        #endregion

        #region MakeMeasurements
        /// <summary>
        /// Must run before UserRun, which loops over mSubTests and reads each row from
        /// mDrivingData.
        /// </summary>
        protected override void UserSetup()
        {
            // Call the default
            base.UserSetup();

            // Initializations
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            mDCboard = new Register_Analyzer();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCRFTrigger.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// *RST returns the generator to its default state before its I/O is cleared; the board is
        /// closed next, and the base cleanup runs last.
        /// </summary>
        protected override void UserCleanup()
        {
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mMSG.DirectIOCommands.Clear();

            // Clean-up downconverter data
            mDCboard.Close_Analyzer();

            base.UserCleanup();
        }

        // Measurement to perform after a pass
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // condRepeat repeats the search for one level, and testRepeat reruns everything from
            // the generator reset.
            bool testRepeat, condRepeat, abortFlag;
            int testNumber = this.OperationNumber;
            string strReportResult = "";
            string strInst, strData;
            string strCurrentDateTime = null;
            double TestResult = 0;
            int[] latchData = new int[7];
            PrimaryOutcome outcome;
            double LL, UL, freq, PowerStart, PowerStop, PowerStep, level;
            string tmp;
            bool result;
            
            // TestSel is the trigger bit value that counts as reached during the search: 0 when
            // the FPGA version is above 32, 1 otherwise.
            int TestSel = 0;

            SetProgressBarTotalSteps(mSubTests.Count);

            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;

                // Initialize the signal generator
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref strCurrentDateTime);

                // Initializations
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                mDCboard.Ininitial_Analyzer();   // initialize the instrument to known state
                mDCboard.ReferenceStateSet();

                // get the FPGA version first to know which trigger out is in
                tmp = mDCboard.Read_Data(mDCboard.FPGA_Version_address);
                // Convert.ToInt32 throws FormatException if the register text is not an integer;
                // for example, "33" selects TestSel 0 and "32" selects TestSel 1.
                if (Convert.ToInt32(tmp) > 32)
                    TestSel = 0;// USE  new
                else
                    TestSel = 1;// Use old
                // Entry 0 of the shared RfTriggerDacValue array is set and written with
                // RfAtten_Write before any search; entry 1 is the value the search varies.
                Register_Analyzer.RfTriggerDacValue[0] = 1;
                mDCboard.RfAtten_Write();

                // Display test parameters
                sStationName = SystemInformation.ComputerName;
                strInst = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("DCRFTrigger");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                // Print Meas Header Info
                strInst = String.Format("{0,-20}{1,-10}{2,-20}| {3}", "Input", "Input", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("{0,-20}{1,-10}{2,-20}| {3}", "Freq", "Level", "", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("{0,-20}{1,-10}{2,-20}| {3}", "(MHz)", "(dBm)", "", "(DACvalue)       ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("{0,-20}{1,-10}{2,-20}| {3}", "----", "----", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                /*run each frequency*/
                for (int i = 0; i < mSubTests.Count; i++)
                {
                    // Each row gives the CW frequency, the level sweep start, stop and step, and
                    // the LL/UL limits on the DAC code.
                    mDrivingData.GetData(mSubTests[i].ToString(), "Freq(MHz)", out freq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputlevelStart(dBm)", out PowerStart);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputlevelStop(dBm)", out PowerStop);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputlevelStep(dBm)", out PowerStep);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL", out LL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL", out UL);

                    // PowerStep must be positive for this loop to end. Start -30, stop -10 and
                    // step 5 give the five levels -30, -25, -20, -15 and -10; fractional steps
                    // summed in a double can miss the stop value.
                    for (level = PowerStart; level <= PowerStop; level += PowerStep)
                    {
                        // Frequency and level are set again at every level, and the *OPC? read
                        // holds the search until the generator has applied them.
                        strData = String.Format(":SOURce:FREQuency:CW {0} MHz", freq);
                        mMSG.DirectIOCommands.WriteDevice(strData);
                        strData = String.Format(":SOURce:POWer:AMPLitude {0} dBm", level);
                        mMSG.DirectIOCommands.WriteDevice(strData);
                        mMSG.DirectIOCommands.WriteDevice("*OPC?");
                        mMSG.DirectIOCommands.ReadDevice(ref strCurrentDateTime);

                        // If a rerun is already pending, the search is skipped, and the continue
                        // further down then skips reporting for this level.
                        if (!testRepeat && !AbortRequested)
                        {
                            do
                            {
                                #region find out the threshold of dac

                                // The search covers all 16-bit codes from 0 to 65535 and needs at
                                // most 16 probes.
                                long wMin = 0;
                                long wMax = 65535;
                                long wMid;

                                while (wMin <= wMax)
                                {
                                    // First probe: wMid = (0 + 65535) / 2 = 32767. If the bit
                                    // equals TestSel, wMax becomes 32766; otherwise wMin becomes
                                    // 32768.
                                    wMid = (wMin + wMax) / 2;
                                    Register_Analyzer.RfTriggerDacValue[1] = (decimal)wMid;
                                    mDCboard.RfTriggerDac_Write();
                                    // Leaves 10 ms between each DAC write and the read of the
                                    // trigger bit.
                                    System.Threading.Thread.Sleep(10);
                                    //call read bit 
                                    int bit = (int)(mDCboard.RfTriggerOut_read());

                                    // A matching bit moves the upper bound down and any other
                                    // value moves the lower bound up. This finds the lowest code
                                    // that gives TestSel, provided the bit changes only once over
                                    // the range.
                                    if (bit == TestSel)
                                    {
                                        wMax = wMid - 1;
                                    }
                                    else
                                    {
                                        wMin = wMid + 1;
                                    }

                                    strReportResult = String.Format("{0,-20}{1,-10}{2,-20}| ", freq, level, bit, "");
                                    // When the loop ends, wMin equals wMax + 1, and the last wMid
                                    // is either that lowest matching code or the code just below
                                    // it; for example, with a threshold of 1000 the result is 1000
                                    // or 999.
                                    TestResult = wMid; ;
                                }

                                // i, the row index, is passed rather than the level, so every
                                // level of one row reports under the same index; a condRepeat
                                // reruns the full search at this level.
                                checkFlagsAndPause(i, TestResult, "", out condRepeat, out testRepeat, out abortFlag);
                                if (this.AbortRequested)
                                    outcome = PrimaryOutcome.Abort;


                                #endregion
                            } while (condRepeat);
                        }

                        if (this.AbortRequested)
                        {
                            // Returns at once, so the remaining levels and rows are neither
                            // measured nor reported and no progress step is added.
                            return PrimaryOutcome.Abort;
                        }
                        // Remaining points are measured again on the rerun.
                        if (testRepeat)
                        {
                            continue;
                        }

                        strReportResult = String.Format("{0,-20}{1,-10}{2,-20}| ", freq, level, "");
                        // The DAC-code limits are inclusive: with LL 1000 and UL 2000, a result of
                        // 2000 passes.
                        if ((TestResult >= LL) && (TestResult <= UL))
                        {
                        }
                        else
                        {
                            outcome = PrimaryOutcome.Fail;
                        }
                        //display on EDD
                        tmp = String.Format("Freq(double);Input Level(double)");
                        // The EDD label is "frequency;level", matching the two column names in the
                        // string above.
                        tmp = String.Format("{0};{1}", freq, level);
                        result = MiscUtils.CheckLimits(TestResult, LL, UL);
                        StatusService.UpdateConditionStatus(
                            this,
                            tmp,
                            TestResult,
                            LL,
                            UL,
                            (result == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }
                    // One step per CSV row, after all its levels, to match the total set from
                    // mSubTests.Count.
                    IncrementProgress();
                }

            } while (testRepeat);

            // outcome is reset to Pass at the start of each outer pass, so the final pass decides
            // the result.
            return outcome;
        }
        #endregion
    }

    /// <summary>
    /// Cannon 20 Dnc 'RFTrigger' Measurement
    /// </summary>
    [CalTestAlgorithm(812, "Cannon20DNCRFTrigger", OperationTypeEnum.Synchronous, OperationRecoverTypeEnum.None),
    DesignerCategory("Code")]
    internal class Cannon20DNCRFTrigger : DCRFTrigger
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Cannon20DNCRFTrigger"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public Cannon20DNCRFTrigger(IContainer container)
            : base(container)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Cannon20DNCRFTrigger"/> class.
        /// </summary>
        public Cannon20DNCRFTrigger()
        {
        }
        #endregion

        #region MakeMeasurements
        /// <summary>
        /// User-code setup.
        /// </summary>
        protected override void UserSetup()
        {
            // The base setup loads the default CSV first, and this method then replaces it with
            // the Cannon20 file.
            base.UserSetup();

            // Driving file
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\Cannon20\\DCRFTriggerCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }
        #endregion
    }
}
