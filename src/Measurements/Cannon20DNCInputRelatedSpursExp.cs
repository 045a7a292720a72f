/*
 * Measures input-related spurs on a downconverter board by sweeping a signal generator over input
 * frequencies and reading a spectrum analyzer. UserRun picks a driving CSV by board version, then
 * for each row, each of three IF offsets and each input frequency it tunes the board, records the
 * main output peak, and computes a source frequency that should land a spur at the offset. The
 * spur is then read as a delta-marker value and checked against that row's limits. UserSetup must
 * run first to bind both instruments and create the board object, which UserCleanup releases.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Apa.Padb;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMDeveloper.ComponentModel.Services;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using System.Threading;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Downconverter;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Registered as operation 829, an adjustment with no recovery type; the instrument fields are
    /// resolved again in UserSetup.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(829, "XWJCannon20DNCInputRelatedSpurs", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.None)]
    class Cannon20DNCInputRelatedSpursExp : M9430xPretestBase
    {

        #region Enumerations
        private static string[] latchList = new string[0];
        /// <summary>
        /// Static initializers run in textual order, so latchList must stay above this line for its
        /// length to size latchValues; both arrays are currently empty.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion

        # region Private Variables
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;
        /// <summary>
        /// Created in UserSetup and closed in UserCleanup, so its lifetime is one setup/cleanup
        /// cycle.
        /// </summary>
        protected Register_Analyzer mDCboard;
        #endregion Private Variables

        #region Constructors and DIspose
        public Cannon20DNCInputRelatedSpursExp(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public Cannon20DNCInputRelatedSpursExp()
        {
        }
        #endregion Constructors and Dispose

        #region Protected Methods
        /// <summary>
        /// Base setup runs first; both instrument lookups pass true as their last argument, and a
        /// fresh board object is made each time.
        /// </summary>
        protected override void UserSetup()
        {
            // Call the base first
            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mDCboard = new Register_Analyzer();

        }

        /// <summary>
        /// Resets the source, clears both instruments' I/O, closes the board, and runs base cleanup
        /// last.
        /// </summary>
        protected override void UserCleanup()
        {

            mMSG.DirectIOCommands.WriteDevice("*RST");

            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            // Call the Base item last
            base.UserCleanup();
        }

        /// <summary>
        /// Solves the mixing chain backwards for the input frequency that puts a product at iffreq:
        /// each stage subtracts its LO term and divides by its mix number. Mode indices 1, 3 and 5
        /// weight the LO terms, and 0, 2, 4 and 6 divide. The first LO term is twice LO1_value[0]
        /// and the third is half of it. Example with LO1_value[0] = 1000, mode {1,-1,1,0,1,0,1} and
        /// iffreq 300: t = 2000, and (300 - 0 - 0 - 2000 * -1) / 1 gives 2300.
        /// </summary>
        protected double calculatesourcefreq(double vcofreq, int[] mode_number, double iffreq)
        {
            double t;
            double a;
            double k;
            double s;
            s = iffreq;
            t = (double)Register_Analyzer.LO1_value[0] * 2;
            k = (double)Register_Analyzer.LO1_value[0] / 2;
            // Only divisors 0, 2 and 4 are tested; any other mode throws below and leaves UserRun
            // through the exception.
            if ((mode_number[4] != 0) && ((mode_number[2] != 0) && (mode_number[0] != 0)))
            {
                a = ((((s / mode_number[6])
                    - k * mode_number[5])
                    / mode_number[4]
                    - vcofreq * mode_number[3])
                    / mode_number[2]
                    - t * mode_number[1])
                    / mode_number[0];

            }
            else
            {

                throw new Exception("Input related spur mode error, please check if mode can be used to calcualte the signal source freq");
            }
            return a;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// called by the Run function, executes the actual operation/measurement
        /// </summary>
        /// <returns></returns>
        public override PrimaryOutcome UserRun(Object[] passParameters)
        {
            // condRepeat repeats one point, testRepeat skips the remaining points until the outer
            // loop starts again, and abortFlag reruns the whole procedure. All three come from
            // checkFlagsAndPause.
            bool testRepeat = false, condRepeat = false, abortFlag = false;
            // Create a counter
            int i = OperationNumber;
            string _queryResults = null, response;
            double meas = 6000, V6_3DB;

            // More user defined local variables
            int[] mode_number = new int[7];
            string Meas = null;
            double StartFreq, StopFreq, FreqStep, SGFreq, LL, UL;
            string nrTest = "";
            string BandWidth;
            PrimaryOutcome localResult = PrimaryOutcome.Pass;
            testRepeat = false; condRepeat = false; abortFlag = false;


            // Each pass redoes the full instrument, board and CSV setup, so a rerun after
            // abortFlag starts from a known state.
            do
            {
                // Reset the timeout return Pass
                localResult = PrimaryOutcome.Pass;
                testRepeat = false;
                // i becomes the sub-test index that is passed to checkFlagsAndPause.
                i = 0;
                //reset the system, make sure nothing influence it.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                // Configure SA measurement
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");

                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                // With continuous sweep off, each later INITiate:IMMediate takes one sweep and the
                // following *OPC? waits for it to finish.
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // use OPC to ensure SAS has been setup before moving on
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                // The *OPC? reply is read only to block until the analyzer has applied the
                // settings; its content is discarded.
                mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                // Configure N5186A test parameters
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                // The source output is turned on at -15 dBm for every point; only its frequency
                // changes later.
                string tempstring = String.Format(":SOURce:POWer:AMPLitude {0} dBm", -15.0);
                mMSG.DirectIOCommands.WriteDevice(tempstring);
                // use OPC to ensure MSG has been setup before moving on
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref _queryResults);
                //Agilent.NPIM943X.Downconverter class to set vco register according input freq directly
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();
                if (mDCboard.DNCBoardVersion == Register_Analyzer.BoardVersion.cannon20)
                {
                    // LO tuning mode is enabled only for the cannon20 board version.
                    mDCboard.LOTuningMode = true;
                }
                // Each board version reads its own driving CSV; beagle12 and any unlisted version
                // share the default file.
                switch (mDCboard.DNCBoardVersion)
                {
                    case Register_Analyzer.BoardVersion.cannon20:
                        mDrivingData = (new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCInputRelatedSpursCannon20.csv"));
                        break;
                    case Register_Analyzer.BoardVersion.beagle22:
                        mDrivingData = (new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCInputRelatedSpursBeagle22.csv"));
                        break;
                    case Register_Analyzer.BoardVersion.beagle12:
                    default:
                        mDrivingData = (new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCInputRelatedSpurs.csv"));
                        break;
                }
                mSubTests = mDrivingData.GetKeyDataList();
                // The progress total is the row count, while IncrementProgress is called once per
                // offset pass of each row.
                SetProgressBarTotalSteps(mSubTests.Count);
                // getting the testStation name
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                response = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.WriteTextAlways, response);
                response = string.Format("DCInputRelatedSpurs");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.WriteTextAlways, response);
                // All four header lines share one layout: left-aligned columns of widths 10, 21
                // and four of 10, then a bar and the result columns, so row output can line up
                // beneath them.
                response = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Band", "Nmode", "RF", "CWInput", "DCAIF", "Signal", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.WriteTextAlways, response);
                response = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "N1~N7", "Freq", "Freq", "ATT", "Level", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.WriteTextAlways, response);
                response = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "", "(MHz)", "(MHz)", "(dB)", "(dBm)", "(dBc)      (dBc)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.WriteTextAlways, response);
                response = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.WriteTextAlways, response);

                #region i for
                for (i = 0; i < mSubTests.Count; i++)
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out Meas);
                    // The seven mode numbers are read in chain order into the slots that
                    // calculatesourcefreq expects.
                    mDrivingData.GetData(mSubTests[i].ToString(), "1Mix_Input", out mode_number[0]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "1LO_Input", out mode_number[1]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "1Mix_Output", out mode_number[2]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "2LO_Input", out mode_number[3]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "2Mix_Output", out mode_number[4]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "3LO_Input", out mode_number[5]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "3Mix_Output", out mode_number[6]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StartFreq(MHz)", out StartFreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StopFreq(MHz)", out StopFreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "FreqStep(MHz)", out FreqStep);
                    mDrivingData.GetData(mSubTests[i].ToString(), "SGFreq(MHz)", out SGFreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out LL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out UL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Bandwith In/Out", out BandWidth);
                    //Set the analyzer and start test
                    switch (mDCboard.DNCBoardVersion)
                    {
                        case Register_Analyzer.BoardVersion.beagle22:
                        case Register_Analyzer.BoardVersion.cannon20:
                            // For the two newer board versions, the WLAN11AC special flag is set
                            // from the Meas column on every row, so it never carries over from the
                            // previous row.
                            if (string.Equals(Meas, "WLAN80Plus"))
                                mDCboard.IsWLAN11ACSpecial = true;
                            else
                                mDCboard.IsWLAN11ACSpecial = false;

                            // SGFreq is overwritten by calculatesourcefreq before it is sent or
                            // logged.
                            SGFreq = 10.0;
                            break;
                        case Register_Analyzer.BoardVersion.beagle12:
                        default:
                            // On older boards a "Special" row becomes a single point at StartFreq,
                            // and the step is forced to 1 MHz whatever the CSV says.
                            if (string.Equals(Meas, "Special"))
                            { StopFreq = StartFreq; }
                            FreqStep = 1;
                            break;
                    }

                    // v takes -1, 0 and 1, giving IF offsets of -80, 0 and +80 MHz; the log label
                    // uses a 300 MHz base, which gives 220, 300 and 380.
                    for (int v = -2 + 1; v < 2; v++)
                    {
                        response = string.Format("spur is {0} MHz:", 300 + 80 * v);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.WriteTextAlways, response);

                        // Steps through inputs in MHz, including StopFreq when the steps land on
                        // it. Example: start 100, stop 102, step 1 gives 100, 101 and 102.
                        // FreqStep must be positive for the loop to end.
                        for (double j = StartFreq; j <= StopFreq; j = j + FreqStep)
                        {
                            // Once testRepeat or an abort request is set, the rest of this sweep
                            // is skipped, but the offset and row loops still run.
                            if (!testRepeat && !base.AbortRequested)
                            {
                                do
                                {
                                    #region set the vco first
                                    // The board is retuned from the input frequency first, because
                                    // CFoutputFreq, read next, is derived from this setting.
                                    mDCboard.inputfreq = (decimal)j;
                                    mDCboard.InputFreq_to_VCOfreq();
                                    mDCboard.InputFreq_to_Channelswitch();
                                    // A 10 ms pause follows the board retune before the
                                    // instruments are set.
                                    Thread.Sleep(10);
                                    #endregion
                                    // Configure SA mesurement frequency
                                    tempstring = String.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                                    mPSA.DirectIOCommands.WriteDevice(tempstring);
                                    // use OPC to ensure SAS has been setup before moving on
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                                    // Configure MSG
                                    tempstring = String.Format(":SOURce:FREQuency:CW {0} MHz", j);
                                    mMSG.DirectIOCommands.WriteDevice(tempstring);
                                    // use OPC to ensure MSG has been setup before moving on
                                    mMSG.DirectIOCommands.WriteDevice("*OPC?");
                                    mMSG.DirectIOCommands.ReadDevice(ref _queryResults);
                                    // Start measurement
                                    mPSA.DirectIOCommands.WriteDevice(":CALC:MARK:MODE OFF");
                                    mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                    // use OPC to ensure MKR levels are valid
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                    // use OPC to ensure MKR levels are valid
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                    mPSA.DirectIOCommands.ReadDevice(ref nrTest);
                                    // meas holds the absolute main-signal peak and is logged only;
                                    // it is not part of the limit check.
                                    meas = System.Convert.ToDouble(nrTest);

                                    // change marker mode to delta and get the new one
                                    mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE DELT");
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                                    // change the LO freq by trying test setting,instand of read from CSV
                                    SGFreq = calculatesourcefreq((double)Register_Analyzer.LO2_PLL_value[0], mode_number, mDCboard.CFoutputFreq + 80 * v);
                                    // The analyzer follows the same offset so the spur falls
                                    // inside the 1 MHz span.
                                    tempstring = String.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq + 80 * v);
                                    mPSA.DirectIOCommands.WriteDevice(tempstring);
                                    // use OPC to ensure SAS has been setup before moving on
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                                    tempstring = String.Format(":SOURce:FREQuency:CW {0} MHz", SGFreq);
                                    mMSG.DirectIOCommands.WriteDevice(tempstring);
                                    // use OPC to ensure MSG has been setup before moving on
                                    mMSG.DirectIOCommands.WriteDevice("*OPC?");
                                    mMSG.DirectIOCommands.ReadDevice(ref _queryResults);
                                    mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                    // use OPC to ensure MKR levels are valid
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                    // use OPC to ensure MKR levels are valid
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref _queryResults);
                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                    mPSA.DirectIOCommands.ReadDevice(ref nrTest);
                                    // V6_3DB is the spur level relative to the main-signal marker,
                                    // and it is the value checked against LL and UL.
                                    V6_3DB = System.Convert.ToDouble(nrTest);

                                    // This checks to see if we need to pause, abort, or are in error while running the test
                                    checkFlagsAndPause(i, V6_3DB, "", out condRepeat, out testRepeat, out abortFlag);
                                    // Determine Pass / Fail (compare result with limits)
                                    if (base.AbortRequested)
                                    {
                                        // An abort request marks the result but does not leave the
                                        // loops; the skip test above stops further points.
                                        localResult = PrimaryOutcome.Abort;
                                    }

                                    // A failure latches for the rest of the run unless the point
                                    // is measured again; then only its last measurement counts.
                                    // localResult is only reset to Pass at the top of the outer
                                    // loop. A later Fail overwrites an Abort set just above.
                                    if (condRepeat || (V6_3DB >= LL && V6_3DB <= UL))
                                    { }
                                    else
                                    {
                                        localResult = PrimaryOutcome.Fail;
                                    }
                                    #region RecordMetrics
                                    // The condition name joins the row and point settings with
                                    // semicolons: input frequency in default format, source
                                    // frequency to 6 decimals and the absolute peak to 2, with
                                    // trailing spaces.
                                    string conditionName = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10:F6};{11:F2}    ",
                                        Meas, BandWidth, mode_number[0], mode_number[1], mode_number[2], mode_number[3], mode_number[4], mode_number[5], mode_number[6], j, SGFreq, meas);
                                    // The per-point status comes from CheckLimits alone and is
                                    // reported even when condRepeat is set, unlike localResult
                                    // above.
                                    bool passfail = MiscUtils.CheckLimits(V6_3DB, LL, UL);
                                    StatusService.UpdateConditionStatus(this, conditionName, V6_3DB,
                                        LL, UL, passfail ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                    #endregion
                                }
                                while (condRepeat);
                            }
                        }//2nd testSTep--sweep source
                        // Progress advances once per offset pass, after that pass's whole
                        // frequency sweep.
                        IncrementProgress();
                    }//1st test step---
                }//for
                #endregion
            } while (abortFlag);
            // Only the outcome of the last outer pass is returned, because localResult is reset to
            // Pass at the top of each pass.
            return localResult;
        }
        #endregion Public Methods
    }


}
