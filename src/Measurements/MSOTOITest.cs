/*
 * Measures intermodulation spurs on the M9430x source path. Each row of a CSV driving table drives
 * a two-tone signal from the MXG source, programs the board's LO, path switches and attenuators
 * through the register source, and reads one tone and two spurs on the spectrum analyzer.
 * UserSetup must run first: it gets both instruments, initialises the register source and picks
 * the CSV by board version. UserRun then walks the rows, calls measAmplErr three times per row,
 * and posts the stronger spur relative to the tone against the row's LL/UL limits. UserCleanup
 * clears analyzer I/O and closes the register source.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Data;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.Common.Ports;
using Agilent.CalTest.ModuleCommon;        
using Agilent.CalTest.Common;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Modulator_and_Source;

// Begin Algorithm Source Code

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    #region UserSourceCode
    /// <summary>
    /// Registers this measurement with the CalTest framework under number 115 and the name
    /// "TOITest"; the class reads its test rows from a CSV chosen in UserSetup.
    /// </summary>
    [CalTestAlgorithmAttribute(115, "TOITest")]
    [DesignerCategory("Code")]
    internal class MSOTOITest : M9430xPretestBase
    {

        // latch values will first be displayed in this order and will be set to 'latchValues' array
        private static string[] latchList = new string[] { };
        /// <summary>
        /// Sized from latchList, so it has zero elements while latchList is empty.
        /// </summary>
        private static UInt32[] latchValues = new UInt32[latchList.Length];
       
        

        #region Resources

        /// <summary>
        /// Spectrum analyzer used for every marker read in measAmplErr; it is fetched again in
        /// UserSetup before any run.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA = null;

        /// <summary>
        /// Signal generator that produces the two tones; UserSetup fetches and presets it.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "SG")]
        private IMXGRfSource mMXG = null;
    
        #endregion

        #region Definition
        /// <summary>
        /// Holds the last reference level sent to the analyzer (expected power + 3 dB), so
        /// measAmplErr skips the attenuation and reference-level commands when consecutive calls
        /// use the same expected power.
        /// </summary>
        private double LastReflevel = 10;
        #endregion

        #region PrivateMethods
            
        #endregion

        #region Init

        public MSOTOITest(IContainer container) : base(container) { }

       
        public MSOTOITest() : base() { }
        
        protected override void UserSetup()
        {
            // Base setup runs first so the framework services used below are ready.
            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);

            // The board type and hardware flag are set before Ininitial_Source so that
            // initialisation runs against the correct board version.
            mRegisterSource = new Agilent.NPIM943X.Modulator_and_Source.Register_Source();
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1);
            mRegisterSource.Ininitial_Source();
            // The generator is fetched and preset here, so each run starts from the preset state
            // before UserRun sets up the tone mode.
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
            mMXG.SourceSystem.Preset();
            if (mMXG.SourceSystem.OperationComplete)
            { }
            // MSOplus boards read the Cannon20 table; MSO and every other board version use the
            // default MSOTOITest.csv.
            switch (mRegisterSource.MSOBoardVersion)
            {
                case Register_Source.BoardVersion.MSO:
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\MSOTOITest.csv");
                    break;
                case Register_Source.BoardVersion.MSOplus:
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\Cannon20\\MSOTOITestCannon20.csv");
                    break;
                default:
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\MSOTOITest.csv");
                    break;
            }
            // Each key in this list is one row of the table; UserRun runs the rows in this order
            // and uses the count for the progress bar.
            mSubTests = mDrivingData.GetKeyDataList();
            InitCommonPara();
        }

        protected override void UserCleanup()
        {
            // Analyzer I/O is cleared and the register source closed before base cleanup, while
            // both objects are still held.
            mPSA.DirectIOCommands.Clear();
            mRegisterSource.Close_Source();
            base.UserCleanup();
            CleanCommonPara();
        }

     
        /// <summary>
        /// Code that will execute if measurement status is 'on' from condition table
        /// </summary>
        /// <param name="passParameters"></param>
        /// <returns></returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // testRepeat drives the outer loop (rerun every row), condRepeat the inner loop (rerun
            // one row); both come from checkFlagsAndPause.
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int mOperationNumber = OperationNumber;
            string strTemp;
            string strSend;
            double measSigAmpl = 0;
            double spurLAmpl = 0;
            double spurRAmpl = 0;
            double curresult = 0;
            string curSA = null;
            int i;
            PrimaryOutcome outcome;
            // readFilePath and LastAtten below cache the tone mode and attenuation already sent to
            // the generator, so that repeated rows skip those commands.
            double CompressedThreshold = 65;
            string strMeas;
            string ConfigureCompressed = null;
            string strABRPath, strABRFile;
            string readFilePath = null;
            double ABRFileAtten = 0;
            double InterMHz = 3.5;
            double OffMHz = 1;
            double LoMHz;
            double PwrLevel;            
            double LastAtten=0;
            double LL, UL;
            do
            {
                // outcome is reset on each full pass, so only the last pass through the rows sets
                // the returned result.
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                i = 0;               
                // The timeout is set to 100 s because the *OPC? queries below wait for sweeps with
                // up to 10 averages to finish.
                mPSA.DeviceTimeOutmSec = 100000;
                mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref curSA);
                // A user preset wipes the analyzer's reference level, so LastReflevel is set to
                // NaN next; NaN never equals a number, so the first measAmplErr call always
                // resends level and attenuation.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet:USER");
                LastReflevel = double.NaN;
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref curSA);
                // Continuous sweep is turned off so that measAmplErr's INITiate:IMMediate triggers
                // exactly one sweep per read.
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref curSA);
                sStationName = SystemInformation.ComputerName;
                strSend = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.COMPACT, strSend);
                strSend = string.Format("MSOTOITest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.COMPACT, strSend);

                strSend = string.Format("Frequency(double);Signal(double);SpurLeft(double);SputRight(double);");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.COMPACT, strSend);

                SetProgressBarTotalSteps(mSubTests.Count);
                for (i = 0; i < mSubTests.Count; i++)
                {
                    // All columns are read per row. OffMHz comes from the "Interval(MHz)" column
                    // and InterMHz from "Offset(MHz)"; the frequency sums below use them in that
                    // way.
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out strMeas);
                    mDrivingData.GetData(mSubTests[i].ToString(), "ABRpath", out strABRPath);
                    mDrivingData.GetData(mSubTests[i].ToString(), "ABRFile", out strABRFile);
                    mDrivingData.GetData(mSubTests[i].ToString(), "ABRATT", out ABRFileAtten);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Interval(MHz)", out OffMHz);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Offset(MHz)", out InterMHz);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LOFreq(MHz)", out LoMHz);
                    mDrivingData.GetData(mSubTests[i].ToString(), "TestLevel(dBm)", out PwrLevel);
                    double testattr1;
                    mDrivingData.GetData(mSubTests[i].ToString(), "ATT1", out testattr1);
                    double testattr2;
                    mDrivingData.GetData(mSubTests[i].ToString(), "ATT2", out testattr2);
                    double testattr3;
                    mDrivingData.GetData(mSubTests[i].ToString(), "ATT3", out testattr3);
                    double testattr4;
                    mDrivingData.GetData(mSubTests[i].ToString(), "ATT4", out testattr4);
                    int filter;
                    // AMP7 selects the switch path: 1 sets the four switches to 1, 0 sets them to
                    // 0, and any other value leaves the settings from the previous row.
                    mDrivingData.GetData(mSubTests[i].ToString(), "AMP7", out filter);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL", out LL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL", out UL);

                    // Once checkFlagsAndPause sets testRepeat, or an abort is requested, the
                    // remaining rows are skipped but still advance the progress bar; the outer
                    // loop then starts a new pass.
                    if (!testRepeat && !AbortRequested)
                    {
                        // A row is measured again as long as checkFlagsAndPause sets condRepeat.
                        do
                        {
                            // Starts the logged line: the measurement name padded to 20
                            // characters, then LO and power, each in a 10-wide field with 2
                            // decimals.
                            strTemp = string.Format("{0,-20}{1,-10:F2}{2,-10:F2}", strMeas,LoMHz, PwrLevel);
                            switch (strMeas)
                            {
                                case "FM":
                                    // "continue" in a do-while jumps straight to the
                                    // while(condRepeat) test. A skipped row therefore posts no status
                                    // and keeps the condRepeat value left from before.
                                    if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.MSO)
                                        continue;
                                    // The tone setup (1 MHz spacing, baseband offset from the
                                    // Offset column, ARB on) is sent only when the mode changes
                                    // from the previous row's mode.
                                    if (!string.Equals(readFilePath, strMeas))
                                    {
                                        readFilePath = strMeas;
                                        mMXG.DirectIOCommands.WriteDevice(":RADio:TTONe:ARB:FSPacing 1000000");
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                        strSend = string.Format(":RADio:TTONe:ARB:BASeband:FREQuency:OFFSet {0}MHz", InterMHz);
                                        mMXG.DirectIOCommands.WriteDevice(strSend);
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                        mMXG.DirectIOCommands.WriteDevice(":RADio:TTONe:ARB on");
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                    }
                                    // The modulation attenuation is resent only when the row's
                                    // ABRATT value differs from the last one sent; LastAtten
                                    // starts at 0.
                                    if (!(ABRFileAtten==LastAtten))
                                    {
                                        LastAtten = ABRFileAtten;
                                        strSend = string.Format(":RADio:TTONe:ARB:IQ:MODulation:ATTen {0} dB", ABRFileAtten);
                                        mMXG.DirectIOCommands.WriteDevice(strSend);
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                    }
                                    // IsFM must be set before the LO is programmed; the Normal
                                    // branch clears it at the same point.
                                    mRegisterSource.IsFM = true;
                                    // The LO goes into element 0 of the static LO2_PLL_value array
                                    // in MHz, and LO2_PLL_Output_set then applies it.
                                    // AutoSwitchChannel runs after the LO is set.
                                    Register_Source.LO2_PLL_value[0] = (decimal)LoMHz;
                                    mRegisterSource.LO2_PLL_Output_set();
                                    Thread.Sleep(1);
                                    mRegisterSource.AutoSwitchChannel();
                                    Thread.Sleep(1);

                                    if (filter == 1)
                                    {
                                        mRegisterSource.Switch_U64_Num = 1;
                                        mRegisterSource.Switch_U65_Num = 1;
                                        mRegisterSource.Switch_U29_Num = 1;
                                        mRegisterSource.Switch_U59_Num = 1;
                                    }
                                    else if (filter == 0)
                                    {
                                        mRegisterSource.Switch_U64_Num = 0;
                                        mRegisterSource.Switch_U65_Num = 0;
                                        mRegisterSource.Switch_U29_Num = 0;
                                        mRegisterSource.Switch_U59_Num = 0;

                                    }
                                    // RfControl_Write applies the switch values above; the 1 ms
                                    // sleeps put a short gap between successive register writes.
                                    mRegisterSource.RfControl_Write();
                                    Thread.Sleep(1);
                                    // The columns map out of order: ATT1 to AT31, ATT2 to AT38,
                                    // ATT3 to AT32 and ATT4 to AT34. RfAtten_Write then applies
                                    // all four at once.
                                    mRegisterSource.AT31_Atten = testattr1;
                                    mRegisterSource.AT38_Atten = testattr2;
                                    mRegisterSource.AT32_Atten = testattr3;
                                    mRegisterSource.AT34_Atten = testattr4;
                                    mRegisterSource.RfAtten_Write();
                                    Thread.Sleep(1);
                                    // Example with LO 1000, Offset column 3.5 and Interval column
                                    // 1: the tone is read at 1003 MHz with a 10 dBm expected level
                                    // and no extra averaging, and the spurs at 1002 and 1005 MHz
                                    // with -60 dBm and 10 averages.
                                    measSigAmpl = measAmplErr(false, LoMHz + InterMHz - OffMHz / 2, 10,false);
                                    strTemp = string.Format("{0}{1,-10:F3}", strTemp, measSigAmpl);
                                    spurLAmpl = measAmplErr(false, LoMHz + InterMHz - 3 * OffMHz / 2, -60, true);
                                    spurRAmpl = measAmplErr(false, LoMHz + InterMHz + 3 * OffMHz / 2, -60, true);
                                    strTemp = string.Format("{0}{1,-10:F3}{2,-10:F3}", strTemp, spurLAmpl, spurRAmpl);
                                    // The result is the stronger spur minus the tone. For example,
                                    // spurs of -70 and -72 with a tone of 5 give -75, which passes
                                    // only if LL <= -75 <= UL.
                                    curresult = spurLAmpl > spurRAmpl ? spurLAmpl : spurRAmpl;
                                    curresult -= measSigAmpl;
                                    if (curresult >= LL && curresult <= UL)
                                    {
                                        strSend = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ",
                                     strTemp, curresult, LL, UL);
                                    }
                                    else
                                    {
                                        strSend = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL",
                                     strTemp, curresult, LL, UL);
                                        outcome = PrimaryOutcome.Fail;
                                    }
                                    break;
                                case "Normal":
                                    
                                    
                                         
                                    // Normal rows are skipped below 380 MHz on MSO boards and
                                    // below 75 MHz on BeagleLite boards; through the do-while, a
                                    // skip jumps to the condRepeat test.
                                    if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.MSO && LoMHz < 380)
                                        continue;
                                    if(mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.BeagleLite &&LoMHz < 75)
                                        continue;
                                    if (!string.Equals(readFilePath, strMeas))
                                    {
                                       
                                        readFilePath = strMeas;
                                        mMXG.DirectIOCommands.WriteDevice(":RADio:TTONe:ARB:FSPacing 1000000");
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                        // In this mode the generator's baseband offset is always 4
                                        // MHz; the analyzer frequencies below still use the row's
                                        // Offset column.
                                        mMXG.DirectIOCommands.WriteDevice(":RADio:TTONe:ARB:BASeband:FREQuency:OFFSet 4MHz");
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                        mMXG.DirectIOCommands.WriteDevice(":RADio:TTONe:ARB on");
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                    }
                                    if (!(ABRFileAtten == LastAtten))
                                    {
                                        LastAtten = ABRFileAtten;
                                        strSend = string.Format(":RADio:TTONe:ARB:IQ:MODulation:ATTen {0} dB", ABRFileAtten);
                                        mMXG.DirectIOCommands.WriteDevice(strSend);
                                        if (mMXG.SourceSystem.OperationComplete)
                                        { }
                                    }
                                    mRegisterSource.IsFM = false;
                                    Register_Source.LO2_PLL_value[0] = (decimal)LoMHz;
                                    mRegisterSource.LO2_PLL_Output_set();
                                    Thread.Sleep(1);
                                    mRegisterSource.AutoSwitchChannel();
                                    Thread.Sleep(1);
                                    
                                    if (filter == 1)
                                    {
                                        mRegisterSource.Switch_U64_Num = 1;
                                        mRegisterSource.Switch_U65_Num = 1;
                                        mRegisterSource.Switch_U29_Num = 1;
                                        mRegisterSource.Switch_U59_Num = 1;
                                    }
                                    else if (filter == 0)
                                    {
                                        mRegisterSource.Switch_U64_Num = 0; 
                                        mRegisterSource.Switch_U65_Num = 0;
                                        mRegisterSource.Switch_U29_Num = 0;
                                        mRegisterSource.Switch_U59_Num = 0;                                        
                                    }
                                    mRegisterSource.RfControl_Write();
                                    Thread.Sleep(1);
                                    mRegisterSource.AT31_Atten = testattr1;
                                    mRegisterSource.AT38_Atten = testattr2;
                                    mRegisterSource.AT32_Atten = testattr3;
                                    mRegisterSource.AT34_Atten = testattr4;
                                    mRegisterSource.RfAtten_Write();
                                    Thread.Sleep(1);
                                    // Same three reads and spur-minus-tone result as the FM
                                    // branch.
                                    measSigAmpl = measAmplErr(false, LoMHz + InterMHz - OffMHz / 2, 10,false);
                                    strTemp = string.Format("{0}{1,-10:F3}", strTemp, measSigAmpl);
                                    spurLAmpl = measAmplErr(false, LoMHz + InterMHz - 3 * OffMHz / 2, -60, true);
                                    spurRAmpl = measAmplErr(false, LoMHz + InterMHz + 3 * OffMHz / 2, -60, true);
                                    strTemp = string.Format("{0}{1,-10:F3}{2,-10:F3}", strTemp, spurLAmpl, spurRAmpl);
                                    curresult = spurLAmpl > spurRAmpl ? spurLAmpl : spurRAmpl;
                                    curresult -= measSigAmpl;
                                    
                                    if (curresult >= LL && curresult <= UL)
                                    {
                                        strSend = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ",
                                     strTemp, curresult, LL, UL);
                                    }
                                    else
                                    {
                                        strSend = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL",
                                     strTemp, curresult, LL, UL);
                                        outcome = PrimaryOutcome.Fail;
                                    }
                                    break;
                                // Any other Meas value makes no measurement, so the status below
                                // is posted with the amplitudes and result left from the previous
                                // row.
                                default:
                                    break;
                            }
                            // Sets condRepeat (measure this row again), testRepeat (restart all
                            // rows) and abortFlag from the operator and framework state, using the
                            // row index and current result.
                            checkFlagsAndPause(i, curresult, "", out condRepeat, out testRepeat, out abortFlag);

                            // An abort overrides any Pass or Fail set for this row.
                            if (AbortRequested)
                                outcome = PrimaryOutcome.Abort;
                            strSend = string.Format("Meas(string);ChannelAmp(string);Frequency(double);Signal(double);Spur1(double);Spur2(double)");
                            // The condition status carries the mode, the AMP7 value, LO and the
                            // three amplitudes, separated by semicolons.
                            strSend = string.Format("{0};{1};{2};{3:F3};{4:F3};{5:F3}",
                                        strMeas, filter,LoMHz, measSigAmpl, spurLAmpl, spurRAmpl);
                            // The posted PASSED/FAILED comes from CheckLimits on the same result
                            // and limits, separately from the comparison that sets outcome.
                            bool limitFlag = MiscUtils.CheckLimits(curresult, LL, UL);                    
                            StatusService.UpdateConditionStatus(this, strSend, curresult, LL, UL,
                                limitFlag ? CalTestStatusEnum.PASSED : CalTestStatusEnum.FAILED);
                        } while (condRepeat);
                    }
                    // Runs once per row, whether the row was measured, skipped or bypassed after
                    // testRepeat.
                    IncrementProgress();
                }
            } while (testRepeat);
            return outcome;
        }

        public void SignalTest(double dLOfreq,string conditionName)
        {

        }

        /// <summary>
        /// Tunes the analyzer to TestFreq, sets reference level, span and averaging from
        /// ExpectedPower, takes one sweep and returns the peak-marker amplitude in dBm. mPAON
        /// switches the preamp and 0 dB attenuation on; spurtest raises averaging to 10.
        /// </summary>
        public double measAmplErr(bool mPAON,double TestFreq, double ExpectedPower,bool spurtest)
        {
            double measAmpl = -99.0;
            string strSend;
            string strRecv = null;
            if (mPAON)
            {
                mPSA.DirectIOCommands.WriteDevice("SENS:POW:ATT 0");
                mPSA.DirectIOCommands.WriteDevice("SENSE:POW:GAIN:BAND FULL");
                mPSA.DirectIOCommands.WriteDevice("SENS:POW:GAIN:STAT ON");
            }
            else
            {
                mPSA.DirectIOCommands.WriteDevice("SENS:POW:GAIN:STAT OFF");
            }
            // Level setup runs only when the reference level would change. For example, two spur
            // reads in a row at -60 send it once: reference level -57 dBm with 10 dB attenuation.
            if (LastReflevel != ExpectedPower + 3)
            {

                LastReflevel = ExpectedPower + 3;
                if (!mPAON)
                {
                    // Above -20 dBm the attenuation is left on auto. At or below it, a fixed 10 dB
                    // is used. With the preamp on, attenuation is forced to 0 instead.
                    if (ExpectedPower > -20)
                    {
                        mPSA.DirectIOCommands.WriteDevice("SENS:POW:ATT:AUTO 1");
                    }
                    else
                    {
                        mPSA.DirectIOCommands.WriteDevice("SENS:POW:ATT 10");
                    }

                    strSend = string.Format(":DISPlay:WINDow:TRACe:Y:RLEVel {0} dBm", ExpectedPower + 3);
                    mPSA.DirectIOCommands.WriteDevice(strSend);
                }
                else
                {
                    strSend = string.Format(":DISPlay:WINDow:TRACe:Y:RLEVel {0} dBm", ExpectedPower + 3);
                    mPSA.DirectIOCommands.WriteDevice(strSend);
                    mPSA.DirectIOCommands.WriteDevice("SENS:POW:ATT 0");
                }
            }
            // Waits for the level and attenuation settings before the span and averaging are
            // changed.
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref strRecv);
            // Bands are exclusive at their upper bound: -60 falls into the (-85, -60] band. All
            // bands down to -105 use a 1 kHz span; lower levels use 0.5 kHz. Without spurtest,
            // averaging rises from 1 to 3 to 5 as the level drops.
            if (ExpectedPower > -60)
            {
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 KHz");
                if(spurtest)
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 10");
                else
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 1");
                mPSA.DirectIOCommands.WriteDevice("SENS:AVER:STAT ON");
            }
            else if (ExpectedPower > -85)
            {
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 KHz");
                if(spurtest)
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 10");
                else
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 1");
                mPSA.DirectIOCommands.WriteDevice("SENS:AVER:STAT ON");
            }
            else if (ExpectedPower > -105)
            {
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 KHz");
                if (spurtest)
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 10");
                else
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 3");
                mPSA.DirectIOCommands.WriteDevice("SENS:AVER:STAT ON");
            }
            else if (ExpectedPower >= -120)
            {
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 0.5 KHz");
                if (spurtest)
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 10");
                else
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 5");
                mPSA.DirectIOCommands.WriteDevice("SENS:AVER:STAT ON");
            }
            else
            {
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 0.5 KHz");
                if (spurtest)
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 10");
                else
                    mPSA.DirectIOCommands.WriteDevice("SENS:AVER:COUN 5");
                mPSA.DirectIOCommands.WriteDevice("SENS:AVER:STAT ON");
            }



            strSend = string.Format(":SENSe:FREQuency:CENTer {0} MHz", TestFreq);
            mPSA.DirectIOCommands.WriteDevice(strSend);
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref strRecv);
            // Each step is followed by *OPC? so the sweep and averaging finish before the peak
            // search, and the search finishes before the marker is read.
            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref strRecv);
            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref strRecv);
            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
            mPSA.DirectIOCommands.ReadDevice(ref strRecv);
            // The marker reply is parsed with the current culture; a reply that is not a number
            // throws here, and the -99 initial value is never returned.
            measAmpl = Convert.ToDouble(strRecv);
            // Averaging is turned off after every read, so the next call sets its own count on a
            // fresh average.
            mPSA.DirectIOCommands.WriteDevice("SENS:AVER:STAT OFF");
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref strRecv);
 
            return measAmpl;
        }
        #endregion
        // End Algorithm Source Code
        
    }
    #endregion //UserSourceCode
}
