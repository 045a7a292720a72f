/*
 * Sweeps a board's input frequency and records the largest residual response seen by an external
 * spectrum analyzer at each point. UserSetup must run first: it binds the analyzer, creates the
 * board object and loads the CSV rows that UserRun walks. Each CSV row gives a band name, an
 * inclusive start/stop/step sweep in MHz, and lower and upper limits. For each frequency, UserRun
 * programs the board, sets the analyzer center and span, takes one max-hold FFT sweep, reads the
 * peak marker and reports it against the row limits. UserCleanup clears the analyzer I/O and
 * closes the board.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Agilent.ObtPhysics.ModuleDriver.Core;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.ObtPhysics.ModuleDriver.Interfaces;
using Agilent.ObtPhysics.ModuleDriver.Common.IO;

using Agilent.CalTest.PadbTest;
using Agilent.CalTest.CSVData;
using Agilent.CalTest.Flash;
using Agilent.CalTest.FTDIoperation;

using Agilent.TMFramework.MeasurementFramework;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.DriversInterface;
using Agilent.TMFramework.StationServices;
using Agilent.TMFramework.UI.Application;
using Agilent.TMFramework.EnumAttributes;
using Agilent.TMFramework.StationServices.Component;

using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMDeveloper.ComponentModel.Services;

using Agilent.CalTest.Drivers.Common;
using Agilent.AIM.MeasurementDrivers.Common;
using Agilent.Common.FaultLogging;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.DutDrivers.M9420A;
using Agilent.Etms.MeasurementDrivers.MBO.Common;

using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.Etms.Messages;
using Agilent.Data.AIM;
using SAFaultDetectives.App;
using Agilent.NPITestbase.InstrumentControl;
using Agilent.SAFaultDetectives.TestLib;

using Agilent.NPIM943X.Downconverter;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// This is the DCExaustiveResidualResponse
    /// </summary>
    [CalTestAlgorithm(217, "DCExaustiveResidualResponse", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.RestartAdjustment)]
    [DesignerCategory("Code")]
    internal class DCExaustiveResidualResponse : M9430xPretestBase
    {
        #region **** Drivers
        /// <summary>
        /// The attribute declares the "SA" driver resource, but UserSetup still assigns this field
        /// itself through SubmoduleService before any use.
        /// </summary>
        [Resource(ResourceKind.Driver, "SA")]
        protected IMXASpectrumAnalyzer mPSA = null;


        #endregion
        /// <summary>
        /// Created in UserSetup and closed in UserCleanup; UserRun sets its hardware flag and
        /// frequency before each board step.
        /// </summary>
        protected Register_Analyzer mDCboard = null;


        // Constructors
        #region ***** Constructors *****
        public DCExaustiveResidualResponse(System.ComponentModel.IContainer container) : base(container) { }
        public DCExaustiveResidualResponse() { }
        #endregion

        #region ***** Protected methods
        /// <summary>
        /// The base setup runs first, and every field UserRun depends on is assigned here.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            // 60000 ms gives each read, including the *OPC? waits after a sweep, up to one minute.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;
            mDCboard = new Register_Analyzer();

            // The CSV path is built from the working directory, so the file must sit in its csv
            // subfolder.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCExaustiveResidualResponse.csv");
            // Each key names one CSV row; UserRun treats the key index as the Stage number.
            mSubTests = mDrivingData.GetKeyDataList();

           
        }
        protected override void UserCleanup()
        {
            // Analyzer I/O is cleared before the board is closed, and base cleanup runs last.
            mPSA.DirectIOCommands.Clear();
            
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }
        #endregion

        #region Data Members

        /// <summary>
        /// Static fields initialize in textual order, so latchList exists before latchValues reads
        /// its length; with this empty list both arrays have length zero.
        /// </summary>
        static string[] latchList = new string[0];

        static uint[] latchValues = new uint[latchList.Length];

        #endregion

        #region ***** The test code behind pretest tab *****

        /// <summary>
        /// The outer loop is a full pass: preset, configure, then sweep every row. It runs again
        /// only while checkFlagsAndPause reports a test repeat.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int iOp = OperationNumber;
            string mes_buffer, str, strStartFreq;
            double Result; 
            int Stage = 0;
            PrimaryOutcome TestResult = PrimaryOutcome.Passed;
            string strfreq = null;
            string temps = "";
            // One progress step is added per CSV row, so the total equals the row count.
            SetProgressBarTotalSteps(mSubTests.Count);
            // Run hardware
            do
            {
                // Each outer pass starts clean. When a test repeat forces a full rerun,
                // only the readings of that new pass decide the outcome.
                TestResult = PrimaryOutcome.Passed;
                testRepeat = false;
                Stage = 0;

                // A preset gives a known analyzer state; the settings after it are a baseline that
                // the per-row setup below partly overrides.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 5 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 100  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                mPSA.DirectIOCommands.WriteDevice("POW:ATT 0");
                mPSA.DirectIOCommands.WriteDevice("POW:GAIN 1");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // Reading the *OPC? reply blocks until the analyzer finishes the queued commands;
                // strfreq only receives that reply.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref strfreq);
                // The flag is stored before board initialization and the reference state. Later it
                // selects the Band6 handling, the center frequency and the span.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                sStationName = SystemInformation.ComputerName;
                mes_buffer = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AppDriverControl, mes_buffer);
                mes_buffer = string.Format("DCExaustiveResidualResponse");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AppDriverControl, mes_buffer);
                // Column widths 20, 20 and 10 line up the header lines that follow.
                mes_buffer = string.Format("{0,-20}{1,-20}{2,-10}| {3}", "RF", "Spur", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AppDriverControl, mes_buffer);
                mes_buffer = string.Format("{0,-20}{1,-20}{2,-10}| {3}", "Freq", "Freq", "", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AppDriverControl, mes_buffer);
                mes_buffer = string.Format("{0,-20}{1,-20}{2,-10}| {3}", "(MHz)", "(MHz)", "", "(dBc)      (dBc)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AppDriverControl, mes_buffer);
                mes_buffer = string.Format("{0,-20}{1,-20}{2,-10}| {3}", "----", "----", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AppDriverControl, mes_buffer);

                // Make PSA Setting
                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                // Max hold keeps the highest value in each trace bin, so the peak marker finds the
                // worst response in the sweep.
                mPSA.DirectIOCommands.WriteDevice(":TRAC:MODE MAXH");
                str = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 300);
                mPSA.DirectIOCommands.WriteDevice(str);
                str = string.Format(":SENSe:FREQuency:Span {0} MHz", 160);
                mPSA.DirectIOCommands.WriteDevice(str);
                str = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", 1);
                mPSA.DirectIOCommands.WriteDevice(str);
                str = string.Format("SWE:TYPE FFT");
                mPSA.DirectIOCommands.WriteDevice(str);
                // 40000 kHz is a 40 MHz FFT width.
                str = string.Format("SWE:FFT:WIDT {0} kHz", 40000); //40MHz
                mPSA.DirectIOCommands.WriteDevice(str);
                double LL, UL, PSARBW_tempData_KHz, StartFreqData, StopFreqData, FreqStepData;
                string band;

                Stage = 0;
                while (Stage < mSubTests.Count)
                {
                    // All seven columns are read again from the current row before its sweep
                    // begins.
                    mDrivingData.GetData(mSubTests[Stage].ToString(), "Meas", out band);
                    mDrivingData.GetData(mSubTests[Stage].ToString(), "StartFreq(MHz)", out StartFreqData);
                    mDrivingData.GetData(mSubTests[Stage].ToString(), "StopFreq(MHz)", out StopFreqData);
                    mDrivingData.GetData(mSubTests[Stage].ToString(), "FreqStep(MHz)", out FreqStepData);
                    mDrivingData.GetData(mSubTests[Stage].ToString(), "PSARBW(KHz)", out PSARBW_tempData_KHz);

                    mDrivingData.GetData(mSubTests[Stage].ToString(), "LL(dB)", out LL);
                    mDrivingData.GetData(mSubTests[Stage].ToString(), "UL(dB)", out UL);


                    // Both ends of the sweep are included: start 100, stop 120 and step 10 visit
                    // 100, 110 and 120.
                    double freq = StartFreqData;
                    while (freq <= StopFreqData)
                    {
                        if (mDCboard.IsBealge22HW)
                        {
                            // Both branches assign the special flag, so a Band6 setting cannot
                            // carry over to the next row.
                            if (string.Equals(band, "Band6"))
                                mDCboard.IsWLAN11ACSpecial = true;
                            else
                                mDCboard.IsWLAN11ACSpecial = false;
                        }
                        else
                        {
                            // Without the flagged hardware, Band6 points only advance the
                            // frequency. Nothing is measured or reported for them.
                            if (string.Equals(band, "Band6"))
                            {
                                freq += FreqStepData;
                                continue;
                            }
                        }

                        // The board takes the frequency as a decimal. It derives the VCO setting
                        // and then the channel switch from it, in that order, and the 10 ms sleep
                        // follows before the analyzer is retuned.
                        mDCboard.inputfreq = (decimal)freq;
                        mDCboard.InputFreq_to_VCOfreq();
                        mDCboard.InputFreq_to_Channelswitch();
                        System.Threading.Thread.Sleep(10);
                        if (mDCboard.IsBealge22HW)
                        {
                            // Only on the flagged hardware does 600 to 800 MHz, ends included,
                            // move the center to 260 MHz. Every other case uses 300 MHz.
                            if (freq >= 600 && freq <= 800)
                                str = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 260);
                            else
                                str = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 300);
                        }
                        else
                            str = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 300);
                        mPSA.DirectIOCommands.WriteDevice(str);
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref strfreq);
                        // At or below 300 MHz the span is always 40 MHz, whatever the hardware.
                        if (freq <= 300)
                        {
                            str = string.Format(":SENSe:FREQuency:Span {0} MHz", 40);
                            mPSA.DirectIOCommands.WriteDevice(str);
                            str = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", 1);
                            mPSA.DirectIOCommands.WriteDevice(str);
                        }
                        else
                        {
                            // Above 300 MHz on the flagged hardware, the span grows with
                            // frequency: 400 gives 40 MHz, 500 gives 80 MHz and 900 gives 160 MHz.
                            // Other hardware always uses 160 MHz. The resolution bandwidth stays
                            // at 1 kHz in every case.
                            double tempSpan = 160d;
                            if (mDCboard.IsBealge22HW)
                            {
                                if (freq < 470)
                                {
                                    tempSpan = 40;
                                }
                                else if (freq >= 470 && freq < 800)
                                {
                                    tempSpan = 80;
                                }
                                else
                                {
                                    tempSpan = 160d;
                                }
                            }
                            else
                                tempSpan = 160d;
                            str = string.Format(":SENSe:FREQuency:Span {0} MHz", tempSpan);
                            mPSA.DirectIOCommands.WriteDevice(str);
                            str = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", 1);
                            mPSA.DirectIOCommands.WriteDevice(str);
                        }
                        if (!testRepeat && !AbortRequested)
                        {
                            // This measurement repeats at the same frequency for as long as
                            // checkFlagsAndPause reports a condition repeat. After a test
                            // repeat, the remaining frequencies and rows are left unmeasured,
                            // and the outer loop reruns the whole test from the preset.
                            do
                            {
                                // This starts one sweep, and the *OPC? read waits until it
                                // completes before the peak search.
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strfreq);
                                // The marker is moved to the trace maximum, and the *OPC? read
                                // confirms the move before the marker is queried.
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strfreq);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref temps);
                                // The marker Y reply is the peak level that is compared with the
                                // row limits.
                                Result = Convert.ToDouble(temps);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:X?");
                                mPSA.DirectIOCommands.ReadDevice(ref temps);
                                // The marker X reply is in Hz; dividing by 1000000 turns it into
                                // MHz for the condition string.
                                double strFreqD = Convert.ToDouble(temps);

                                str = string.Format("{0,-10}{1,-20}{2,-20:F3}{3,-10}| ", band, freq, strFreqD / 1000000, "");
                                // Both limits count as passing: with LL -80 and UL -60, a reading
                                // of -80 passes and -80.1 fails.
                                if (Result >= LL && Result <= UL)
                                {
                                }
                                else
                                {
                                    // One failing point fails the whole pass. Only the start of a
                                    // new outer pass sets the result back to Passed.
                                    TestResult = PrimaryOutcome.Failed;
                                }

                                string strCondition = string.Format("Band(string);RFFreq(double);SpurFreq(double)");
                                // This replaces the format text above with the values themselves,
                                // for example "Band2;450;300.125" (band, RF MHz, spur MHz).
                                strCondition = string.Format("{0};{1};{2}", band, freq, strFreqD / 1000000);
                                // The per-point status comes from CheckLimits. It is reported for
                                // each point, whatever the pass outcome so far.
                                bool bFlag = Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(Result, LL, UL);
                                
                                StatusService.UpdateConditionStatus(this, strCondition, Result, LL, UL, bFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                                //placed here to pause after the measurement.
                                checkFlagsAndPause(Stage, Result, "", out condRepeat, out testRepeat, out abortFlag);
                                // An abort overrides any pass or fail from earlier points with
                                // Terminated.
                                if (AbortRequested) TestResult = PrimaryOutcome.Terminated;
                            } while (condRepeat);
                        }
                        // The step is applied after every point, including points that were not
                        // measured because of a repeat or an abort.
                        freq += FreqStepData;
                    }
                    // Progress advances once per row, after all of the row's frequencies have been
                    // visited.
                    IncrementProgress();
                    Stage++;
                }

            } while (testRepeat);

            // The outcome comes from the last outer pass only, because each pass resets it.
            return TestResult;
        }

        #endregion
    }
}
