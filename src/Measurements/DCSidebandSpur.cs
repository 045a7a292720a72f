/*
 * Measures sideband spurs around a downconverter's IF carrier for each row of a CSV table, and
 * returns Pass, Fail or Abort. UserSetup fetches the spectrum analyzer and signal generator and
 * creates the board register object. UserRun sets the hardware flag on that object, initialises it
 * and picks the CSV by that flag. Then, for each row, it drives the source, tunes the board, reads
 * the carrier peak at the IF and sweeps up to four offset windows, reporting each peak in dBc
 * against the row's limits. tuninglofreq reads the same hardware flag, so it only gives the
 * intended LO values after UserRun has set it. UserCleanup resets the instruments and closes the
 * board object.
 */
using System;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common.UserInformationService;
using System.ComponentModel;
using System.Windows.Forms;


using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.Padb;
using Agilent.CalTest.Modules.M9430xPretest;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.ObtPhysics.ModuleDriver;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.ObtPhysics.ModuleDriver.Common;
using System.Threading;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.Debug;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPITestbase.InstrumentControl;
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Test algorithm registered under id 211. The framework runs UserSetup, then UserRun, then
    /// UserCleanup, and the mDCboard created in setup is used by the other two.
    /// </summary>
    [CalTestAlgorithm(211, "DCSidebandSpur")]
    [DesignerCategory("Code")]
    internal class DCSidebandSpur : M9430xPretestBase
    {
        #region Variables

        // default latches to empty and no length
        static string[] latchList = new string[] { };
        static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// Analyzer that reads both the carrier and the spur peaks at the IF. The attribute names
        /// the "SA" resource, and UserSetup also assigns the field through SubmoduleService.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// Source that feeds each row's input frequency and level to the downconverter. Its output
        /// is switched on at the start of every pass and returned to defaults by *RST in
        /// UserCleanup.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;
        /// <summary>
        /// Board register object that UserRun uses to set input frequency, VCO, channel switching
        /// and the hardware flags. tuninglofreq uses it to load both LO outputs.
        /// </summary>
        protected Register_Analyzer mDCboard;

        #endregion

        #region Functions

        /// <summary>
        /// Both constructors only forward to the base; the container overload lets a component
        /// container host the test.
        /// </summary>
        public DCSidebandSpur(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public DCSidebandSpur()
            : base()
        {
        }

        /// <summary>
        /// The base setup runs first, so anything it prepares is ready before the instruments are
        /// fetched here.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            // Every *OPC? read in UserRun blocks until the analyzer finishes. An averaged sweep at
            // 30 Hz RBW can run long, so the I/O timeout is raised to 10 s.
            mPSA.DirectIOCommands.TimeOutmSec = 10000.0;

            // Only created here. Ininitial_Analyzer and ReferenceStateSet are called at the start
            // of UserRun, and Close_Analyzer in UserCleanup.
            mDCboard = new Register_Analyzer();
        }

        /// <summary>
        /// Runs after UserRun, including after an abort. It tears down the instruments and board
        /// object before handing off to the base cleanup.
        /// </summary>
        protected override void UserCleanup()
        {
            // *RST returns the source to its default state, undoing the ":OUTPut:STATe ON" sent by
            // every pass of UserRun.
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            // Releases the board object created in UserSetup, so UserRun cannot be called again
            // without a new setup.
            mDCboard.Close_Analyzer();

            base.UserCleanup();
        }
        /// <summary>
        /// Computes an LO2 frequency and an LO1 frequency in MHz for the given input frequency and
        /// band, then loads LO2 and LO1 into the board in that order. Every branch that rounds
        /// snaps LO2 to the nearest 2.5 MHz with Math.Floor(x/2.5+0.5)*2.5 and derives LO1 from the
        /// rounded value. This keeps the IF at the value UserRun centres the analyzer on. The
        /// result depends on mDCboard.IsBealge22HW, which UserRun sets.
        /// </summary>
        public void tuninglofreq(double inputfreq,string band)
        {
            // Starting values. Only ifcent50_1 (the LO2 value written) and freqcent6795 (the LO1
            // value written) reach the board. All branches overwrite both, except Band0 on
            // IsBealge22HW hardware at 600–800 MHz, which leaves LO1 at 6795.
            double ifcent1700=1700;
            double ifcent300=300;
            double ifcent50=50;
            double ifcent6800=6800;
            double ifcent50_1=50;
            double freqcent1=1697.5;
            double freqcent6795=6795;

            // The band strings are compared exactly and case-sensitively. Any string that matches
            // none of them, including null, falls to the final else branch.
            if (String.Equals(band, "Band0"))
            {
                // This input range matches the range for which UserRun centres the analyzer at 260
                // MHz instead of 300. Example: 700 MHz gives LO2 = 960 MHz, with no rounding, and
                // LO1 stays at 6795.
                if (mDCboard.IsBealge22HW&&(inputfreq>=600&&inputfreq<=800))
                {
                    ifcent1700 = inputfreq + 260;
                    ifcent50_1 = ifcent1700;
                }
                else if(mDCboard.IsBealge22HW)
                {
                    // IsBealge22HW hardware outside 600–800 MHz. Example with input 101: 101+1400
                    // = 1501, and 1501/2.5+0.5 = 600.9 floors to 600, so LO2 = 1500. Then
                    // freqcent1 = 1500+300−101 = 1699, and LO1 = 3398.
                    ifcent1700 = inputfreq + 1700 - ifcent300;
                    ifcent50_1 = Math.Floor(ifcent1700/2.5+0.5)*2.5;
                    freqcent1 = ifcent50_1 + ifcent300 - inputfreq;
                    freqcent6795 = freqcent1 * 2;
                }
                else
                {
                    // Same steps with the 1697.5 base. Example with input 101: 101+1697.5−300 =
                    // 1498.5, and 599.4+0.5 floors to 599, so LO2 = 1497.5. Then freqcent1 =
                    // 1497.5+300−101 = 1696.5, and LO1 = 3393.
                    ifcent1700=inputfreq + freqcent1 - ifcent300;
                    ifcent50_1 = Math.Floor(ifcent1700/2.5+0.5)*2.5;
                    freqcent1 = ifcent50_1 + ifcent300 - inputfreq;
                    freqcent6795 = freqcent1 * 2;
                }
            }
            else if (String.Equals(band, "Band1"))
            {
                // Band1 is not rounded: LO2 sits 300 MHz above the input (100 gives 400), and LO1
                // is fixed at 2 × 1700 = 3400.
                ifcent1700 = inputfreq + ifcent300;
                ifcent50_1 = ifcent1700;
                freqcent1 = 1700;
                freqcent6795 = freqcent1*2;
            }
            else if (String.Equals(band, "Band2"))
            {
                // Band2 mirrors Band1 with LO2 300 MHz below the input (2000 gives 1700). Nothing
                // is rounded, and LO1 is fixed at 3400.
                ifcent1700 = inputfreq - ifcent300;
                ifcent50_1 = ifcent1700;
                freqcent1 = 1700;
                freqcent6795 = freqcent1 * 2;
            }
            else if (String.Equals(band, "Band3"))
            {
                if (mDCboard.IsBealge22HW)
                {
                    // Example with input 3000 on IsBealge22HW hardware: 3000−1400 = 1600, already
                    // a multiple of 2.5, so LO2 = 1600. Then freqcent1 = 3000+300−1600 = 1700, and
                    // LO1 = 3400.
                    ifcent1700 = inputfreq - 1700 + ifcent300;
                    ifcent50_1 = Math.Floor(ifcent1700 / 2.5 + 0.5) * 2.5;
                    freqcent1 = inputfreq + ifcent300 - ifcent50_1;
                    freqcent6795 = freqcent1 * 2;
                }
                else
                {
                    // Example with input 3001: 3001−1397.5 = 1603.5, and 641.4+0.5 floors to 641,
                    // so LO2 = 1602.5. Then freqcent1 = 3001+300−1602.5 = 1698.5, and LO1 = 3397.
                    ifcent1700 = inputfreq - freqcent1 + ifcent300;
                    ifcent50_1 = Math.Floor(ifcent1700 / 2.5 + 0.5) * 2.5;
                    freqcent1 = inputfreq + ifcent300 - ifcent50_1;
                    freqcent6795 = freqcent1 * 2;
                }
            }
            else if (String.Equals(band, "Band4"))
            {
                // Band4 starts from the 6795 default, so LO2 target = 6495 − input. Example with
                // input 3000: 3495 stays 3495 after rounding, and LO1 = (3495+3000+300)/2 =
                // 3397.5.
                ifcent1700 = freqcent6795 - inputfreq - ifcent300;
                ifcent50_1 = Math.Floor( ifcent1700 / 2.5 + 0.5) * 2.5;
                freqcent1 = 1700;
                freqcent6795 = (ifcent50_1 + inputfreq + ifcent300)/2;
            }
            else
            {
                // Any other band string. The LO2 target is 7095 − input. Example with input 5000:
                // 2095 stays 2095, and LO1 = (2095+5000−300)/2 = 3397.5.
                ifcent1700 = freqcent6795 - inputfreq + ifcent300;
                ifcent50_1 = Math.Floor(ifcent1700 / 2.5 + 0.5) * 2.5;
                freqcent1 = 1700;
                freqcent6795 = (ifcent50_1 + inputfreq - ifcent300) / 2;
            }

            // The values go through element 0 of arrays reached by type name, not through
            // mDCboard. The cast to decimal is needed because those arrays hold decimal. LO2 is
            // loaded before LO1.
            Register_Analyzer.LO2_PLL_value[0] = (decimal)ifcent50_1;
            mDCboard.LO2_PLL_Output_set();
            Register_Analyzer.LO1_value[0] = (decimal)freqcent6795;
            mDCboard.LO1_Output_set();
            // Gives the board 10 ms after both LO writes before UserRun starts the carrier sweep.
            Thread.Sleep(10);
        }
        /// <summary>
        /// Runs every row of the CSV and returns the result of the last full pass. resultCode only
        /// moves from Pass to Fail or Abort within a pass, and is reset to Pass only when a pass
        /// restarts.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int nCurrentCondition = OperationNumber;
            string strCmd;
            string mReadBackString = "";
            double level;
            double level1;
            int index;
            int[] linkfaultDetectionArray = new int[7];
            PrimaryOutcome resultCode;
            string register = null;
            // IF centre in MHz used for the carrier reading and as the base of every offset
            // window. Each row sets it again below.
            double ifcenter = 300;
            string sBand;
            int iTuning;
            double powline;
            double inputLevel;
            double offsetstart, offsetstop, limitUL, limitLL;
            double RBW;
            string conditionStr;

            // Must come first: the flag chooses the CSV here and also drives the branches inside
            // tuninglofreq.
            mDCboard.IsBealge22HW = IsBealge22HW(0);
            mDCboard.Ininitial_Analyzer();
            mDCboard.ReferenceStateSet();
            // The two hardware variants are driven by different tables. Both are read from the csv
            // folder under the working directory.
            if (!mDCboard.IsBealge22HW)
            {
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCSidebandSpur.csv");
            }
            else
            {
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCSidebandSpurBeagle2.2.csv");
            }
            // One key per table row. The progress bar total counts every row, including rows
            // skipped below.
            mSubTests = mDrivingData.GetKeyDataList();
            SetProgressBarTotalSteps(mSubTests.Count);
            // Full pass over all rows. It repeats only when a checkFlagsAndPause call in the pass
            // sets testRepeat.
            do
            {
                // Each pass starts as Pass. Any out-of-limit segment later in this pass sets Fail.
                resultCode = PrimaryOutcome.Pass;
                testRepeat = false;
                index = 0;

                // Preset, then external reference and a 1 MHz span at 300 MHz with 10 kHz RBW.
                // This is the same carrier view restored at the start of every row.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                // Continuous sweep is turned off, so each ":INITiate:IMMediate" below takes
                // exactly one sweep, and the *OPC? read after it waits for that sweep to finish.
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // The *OPC? query and the read that follows make the program wait until the
                // analyzer has finished applying these settings.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref register);

                // The source is reset and its output enabled once per pass. Frequency and level
                // are set per row inside the measurement loop.
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref register);

                // Writes the station name and a three-line column header to the log. The
                // per-segment strCmd built later is only formatted, not written.
                sStationName = SystemInformation.ComputerName;
                strCmd = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, strCmd);

                strCmd = string.Format("DCSidebandSpur");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, strCmd);
                strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Band", "Tuning", "RF", "offset", "offset", "Singal", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, strCmd);
                strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "Mode", "Freq", "start", "stop", "Level", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, strCmd);
                strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "", "(MHz)", "(kHz)", "(kHz)", "(dBm)", "(dBc)      (dBc)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, strCmd);
                strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, strCmd);

                index = 0;
                // index is also passed to checkFlagsAndPause, which ties every repeat and pause
                // decision to the current row.
                for (; index < mSubTests.Count; index++)
                {
                    // Reads every column for this row up front. Frequencies are in MHz, offsets in
                    // kHz, and the limits are in dB relative to the carrier.
                    mDrivingData.GetData(mSubTests[index].ToString(), "Band", out sBand);
                    mDrivingData.GetData(mSubTests[index].ToString(), "TuningMode", out iTuning);
                    mDrivingData.GetData(mSubTests[index].ToString(), "InputFreq(MHz)", out powline);
                    mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStart1(kHz)", out offsetstart);
                    mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStop1(kHz)", out offsetstop);
                    mDrivingData.GetData(mSubTests[index].ToString(), "InputLevel(dBm)", out inputLevel);
                    mDrivingData.GetData(mSubTests[index].ToString(), "LL(dB)", out limitLL);
                    mDrivingData.GetData(mSubTests[index].ToString(), "UL(dB)", out limitUL);
                    // On IsBealge22HW hardware, inputs from 600 to 800 MHz use a 260 MHz IF,
                    // matching the Band0 branch of tuninglofreq. Every other row uses 300 MHz.
                    if (mDCboard.IsBealge22HW&&(powline>=600&&powline<=800)) ifcenter=260;
                    else ifcenter = 300;
                    // On IsBealge22HW hardware, Band6 rows set IsWLAN11ACSpecial, and the flag is
                    // cleared for every other row, so it never carries over.
                    if (mDCboard.IsBealge22HW)
                    {
                        if (String.Equals(sBand, "Band6")) mDCboard.IsWLAN11ACSpecial = true;
                        else mDCboard.IsWLAN11ACSpecial=false;
                    }
                    else
                    {
                        // Without IsBealge22HW hardware, Band6 rows are skipped entirely: no
                        // measurement, no status update and no progress step.
                        if (String.Equals(sBand, "Band6"))
                            continue;
                    }

                    // The centre is set even for rows that the guard below skips.
                    strCmd = string.Format(":SENSe:FREQuency:CENTer {0} MHz", ifcenter);
                    mPSA.DirectIOCommands.WriteDevice(strCmd);
                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                    mPSA.DirectIOCommands.ReadDevice(ref register);

                    // testRepeat can only be true here if an earlier row in this pass requested a
                    // restart. After that, or after an abort, the remaining rows only get the
                    // centre command above.
                    if (!(testRepeat || AbortRequested))
                    {
                        // Repeats this row for as long as any segment's checkFlagsAndPause call
                        // returns condRepeat true.
                        do
                        {
                            // The board input frequency is set before the VCO and channel switch
                            // are derived from it. The 10 ms pause lets the board settle before
                            // the source is changed.
                            mDCboard.inputfreq = (decimal)powline;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            Thread.Sleep(10);

                            // Source frequency and level come straight from the row. The *OPC?
                            // read holds the program until the source has applied them.
                            strCmd = string.Format(":SOURce:FREQuency:CW {0} MHz", powline);
                            mMSG.DirectIOCommands.WriteDevice(strCmd);
                            strCmd = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputLevel);
                            mMSG.DirectIOCommands.WriteDevice(strCmd);
                            mMSG.DirectIOCommands.WriteDevice("*OPC?");
                            mMSG.DirectIOCommands.ReadDevice(ref register);

                            // These lines restore the carrier centre, span, RBW and reference level,
                            // because the previous row's spur sweep left a narrow span, a low
                            // reference and a different RBW.
                            strCmd = string.Format(":SENSe:FREQuency:CENTer {0} MHz", ifcenter);
                            mPSA.DirectIOCommands.WriteDevice(strCmd);
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");

                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);

                            // Only rows with TuningMode 1 override the board's LOs through
                            // tuninglofreq. This happens after the analyzer is back in its carrier
                            // view and before the carrier sweep.
                            if (iTuning==1) tuninglofreq(powline,sBand);
                            
                            // One sweep at 1 MHz span and 10 kHz RBW. The peak marker reading
                            // becomes level1, the carrier level in dBm that all segments are
                            // referenced to.
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);

                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref mReadBackString);
                            level1 = Convert.ToDouble(mReadBackString);

                            // RBW in kHz is chosen from the window width. Up to 100 kHz wide uses
                            // 0.03 (30 Hz). Over 100 and up to 1000 uses 10. Wider windows use
                            // 100. Example: offsets 10 to 100 kHz give a 90 kHz width, so 0.03
                            // kHz.
                            if ((offsetstop-offsetstart)<=100)
                            {
                                RBW = 0.03;
                            }
                            else if ((offsetstop - offsetstart) <= 1000&& (offsetstop - offsetstart) > 100)
                            {
                                RBW = 10;
                            }
                            else 
                            {
                                RBW = 100;
                            }

                            // Offsets are converted from kHz to MHz and added to the IF. Example:
                            // ifcenter 300 with offsets 10 and 100 gives a sweep from 300.01 to
                            // 300.1 MHz.
                            strCmd = string.Format(":SENSe:FREQuency:START {0} MHz", ifcenter + offsetstart / 1000);
                            mPSA.DirectIOCommands.WriteDevice(strCmd);
                            strCmd = string.Format(":SENSe:FREQuency:STOP {0} MHz", ifcenter + offsetstop / 1000);
                            mPSA.DirectIOCommands.WriteDevice(strCmd);
                            strCmd = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                            mPSA.DirectIOCommands.WriteDevice(strCmd);

                            // The reference level is lowered to −40 dBm and the attenuation fixed
                            // at 10 dB for the low-level spur search. Each change is confirmed
                            // with *OPC? before the sweep starts.
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);
                            // Five averages are taken in a single triggered run, and the *OPC?
                            // read waits for all of them before the peak marker is read.
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate"); //avg
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref mReadBackString);
                            level = Convert.ToDouble(mReadBackString);
                            // Averaging is switched off again so that the next row's carrier sweep
                            // is a single unaveraged sweep.
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref register);
                            // Converts the spur peak to dBc. Example: a carrier of −10 dBm and a
                            // spur peak of −80 dBm give −70. That value is tested against limitLL
                            // and limitUL, both inclusive.
                            level -= level1;
                            strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                            if ((level >= limitLL) && (level <= limitUL))
                            {
                            }
                            else
                            {
                                // Fail is latched for the rest of the pass. A later in-limit
                                // segment does not clear it.
                                resultCode = PrimaryOutcome.Fail;
                            }
                            // checkFlagsAndPause sets condRepeat and testRepeat. A true condRepeat repeats
                            // this same row, and a true testRepeat restarts the full pass from the
                            // first row, after the row loop finishes.
                            checkFlagsAndPause(index, level, "", out condRepeat, out testRepeat, out abortFlag);
                            // Checked after every segment, so Abort overrides a Fail set by the
                            // same segment. The guard at the top of the row loop then skips the
                            // rest of the rows.
                            if (AbortRequested)
                                resultCode = PrimaryOutcome.Abort;

                            // Semicolon-joined row description: band, tuning mode, input
                            // frequency, this segment's offsets and the carrier level. It
                            // identifies each segment in the status report.
                            conditionStr = string.Format("{0};{1};{2};{3};{4};{5}", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                            // MiscUtils.CheckLimits decides the reported status on its own,
                            // alongside the inline comparison that sets resultCode.
                            bool conditionPass = MiscUtils.CheckLimits(level, limitLL, limitUL);

                            StatusService.UpdateConditionStatus(this, conditionStr, level, limitLL, limitUL, conditionPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                            // Segments 2 to 4 repeat the segment 1 measurement with their own
                            // offset columns. They reuse level1 from the single carrier sweep, so
                            // all of a row's segments share one carrier reference.
                            mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStart2(kHz)", out offsetstart);
                            mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStop2(kHz)", out offsetstop);
                            // A start offset of 0 marks the segment as unused, and it is neither
                            // measured nor reported. Segment 1 has no such check and always runs.
                            if (offsetstart!= 0)
                            {
                                if ((offsetstop - offsetstart) <= 100)
                                {
                                    RBW = 0.03;
                                }
                                else if ((offsetstop - offsetstart) <= 1000 && (offsetstop - offsetstart) > 100)
                                {
                                    RBW = 10;
                                }
                                else
                                {
                                    RBW = 100;
                                }
                                strCmd = string.Format(":SENSe:FREQuency:START {0} MHz", ifcenter + offsetstart / 1000);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);
                                strCmd = string.Format(":SENSe:FREQuency:STOP {0} MHz", ifcenter + offsetstop / 1000);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);
                                strCmd = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);

                                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate"); //avg
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref mReadBackString);
                                level = Convert.ToDouble(mReadBackString);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                level -= level1;
                                strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                                if ((level >= limitLL) && (level <= limitUL))
                                {
                                }
                                else
                                {
                                    resultCode = PrimaryOutcome.Fail;
                                }
                                bool setCondRepeat, setTestRepeat;
                                checkFlagsAndPause(index, level, "", out setCondRepeat, out setTestRepeat, out abortFlag);
                                // ORed into the segment 1 result, so a repeat requested by any
                                // segment of the row is kept. A later segment returning false
                                // cannot cancel it.
                                condRepeat |= setCondRepeat;
                                testRepeat |= setTestRepeat;
                                if (AbortRequested)
                                    resultCode = PrimaryOutcome.Abort;

                                conditionStr = string.Format("{0};{1};{2};{3};{4};{5}", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                                 conditionPass = MiscUtils.CheckLimits(level, limitLL, limitUL);

                                StatusService.UpdateConditionStatus(this, conditionStr, level, limitLL, limitUL, conditionPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }

                            // Third window: same RBW rule, sweep, dBc conversion, limit check and
                            // status update as segment 2, skipped when OffsetStart3 is 0.
                            mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStart3(kHz)", out offsetstart);
                            mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStop3(kHz)", out offsetstop);
                            if (offsetstart!= 0)
                            {
                                if ((offsetstop - offsetstart) <= 100)
                                {
                                    RBW = 0.03;
                                }
                                else if ((offsetstop - offsetstart) <= 1000 && (offsetstop - offsetstart) > 100)
                                {
                                    RBW = 10;
                                }
                                else
                                {
                                    RBW = 100;
                                }
                                strCmd = string.Format(":SENSe:FREQuency:START {0} MHz", ifcenter + offsetstart / 1000);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);
                                strCmd = string.Format(":SENSe:FREQuency:STOP {0} MHz", ifcenter + offsetstop / 1000);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);
                                strCmd = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);

                                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate"); //avg
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref mReadBackString);
                                level = Convert.ToDouble(mReadBackString);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                level -= level1;
                                strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                                if ((level >= limitLL) && (level <= limitUL))
                                {
                                }
                                else
                                {
                                    resultCode = PrimaryOutcome.Fail;
                                }
                                bool setCondRepeat, setTestRepeat;
                                checkFlagsAndPause(index, level, "", out setCondRepeat, out setTestRepeat, out abortFlag);
                                // Same ORing as segment 2, so a repeat request from this window
                                // also holds.
                                condRepeat |= setCondRepeat;
                                testRepeat |= setTestRepeat;
                                if (AbortRequested)
                                    resultCode = PrimaryOutcome.Abort;

                                conditionStr = string.Format("{0};{1};{2};{3};{4};{5}", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                                 conditionPass = MiscUtils.CheckLimits(level, limitLL, limitUL);

                                StatusService.UpdateConditionStatus(this, conditionStr, level, limitLL, limitUL, conditionPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }

                            // Fourth and last window, measured the same way and skipped when
                            // OffsetStart4 is 0.
                            mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStart4(kHz)", out offsetstart);
                            mDrivingData.GetData(mSubTests[index].ToString(), "OffsetStop4(kHz)", out offsetstop);
                            if (offsetstart!= 0)
                            {
                                if ((offsetstop - offsetstart) <= 100)
                                {
                                    RBW = 0.03;
                                }
                                else if ((offsetstop - offsetstart) <= 1000 && (offsetstop - offsetstart) > 100)
                                {
                                    RBW = 10;
                                }
                                else
                                {
                                    RBW = 100;
                                }
                                strCmd = string.Format(":SENSe:FREQuency:START {0} MHz", ifcenter + offsetstart / 1000);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);
                                strCmd = string.Format(":SENSe:FREQuency:STOP {0} MHz", ifcenter + offsetstop / 1000);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);
                                strCmd = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                                mPSA.DirectIOCommands.WriteDevice(strCmd);

                                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate"); //avg
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref mReadBackString);
                                level = Convert.ToDouble(mReadBackString);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref register);
                                level -= level1;
                                strCmd = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                                if ((level >= limitLL) && (level <= limitUL))
                                {
                                }
                                else
                                {
                                    resultCode = PrimaryOutcome.Fail;
                                }
                                bool setCondRepeat, setTestRepeat;
                                checkFlagsAndPause(index, level, "", out setCondRepeat, out setTestRepeat, out abortFlag);
                                // Same ORing, so the final condRepeat and testRepeat reflect all
                                // four windows.
                                condRepeat |= setCondRepeat;
                                testRepeat |= setTestRepeat;
                                if (AbortRequested)
                                    resultCode = PrimaryOutcome.Abort;

                                conditionStr = string.Format("{0};{1};{2};{3};{4};{5}", sBand, iTuning, powline, offsetstart, offsetstop, level1);
                                 conditionPass = MiscUtils.CheckLimits(level, limitLL, limitUL);

                                StatusService.UpdateConditionStatus(this, conditionStr, level, limitLL, limitUL, conditionPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }
                            // Advances the progress bar once per attempt at a row, so a repeated
                            // row steps it more than once.
                            IncrementProgress();
                        }
                        while (condRepeat);
                    }
                }

            }
            while (testRepeat);
            // Result of the final pass only. Fails from earlier passes that were restarted through
            // testRepeat are not carried over.
            return resultCode;

        }

        #endregion
    }
}
