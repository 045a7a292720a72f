/*
 * Runs a frequency sweep for each row of a CSV driving table, using a board driven through
 * Register_Analyzer, a signal generator and a spectrum analyzer. At each input frequency it tunes
 * the board and the generator to that frequency and takes the analyzer peak as a reference. It
 * then moves the generator to a source frequency, computed by calculatesourcefreq or read from the
 * table, and records the peak relative to that reference against the row's limits. UserSetup must
 * run before UserRun: it looks up both instruments, creates the board object and loads the table
 * and its row keys, all of which UserRun reads. UserCleanup resets the generator and closes the
 * board.
 */
using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
//--------------------------------------
using Agilent.TMFramework;
using Agilent.TMFramework.Common;
using Agilent.TMFramework.Common.Diagnostics;
using Agilent.TMFramework.InstrumentIO;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.InstrumentProxies;
using Agilent.TMFramework.InstrumentProxies.NonProgrammable;
using Agilent.TMFramework.InstrumentProxies.Programmable;
//--------------------------------------
using Agilent.ObtPhysics.ModuleDriver.Core;
using Agilent.ObtPhysics.ModuleDriver.Common.IO;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.ObtPhysics.ModuleDriver.Interfaces;
using Agilent.ObtPhysics.ModuleDriver.Modulettr.TestLib;
using Agilent.ObtPhysics.ModuleDriver.Modulettr.TestLib.Sequence.Action;
//--------------------------------------
using Agilent.CalTest;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common.Resources;
using Agilent.CalTest.ModuleCommon.Diagnostics;
//--------------------------------------
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Diagnostics;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.MeasurementDrivers;
using Agilent.Etms.MeasurementDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.DutDrivers.MBO.Standalone.Diagnostics;
//--------------------------------------
using Agilent.TMDeveloper.Diagnostics;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services;
//--------------------------------------
using Agilent.Apa.Padb;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.Padb.SwConfig;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.SAFaultDetectives.TestLib.CSVUtility;
//--------------------------------------
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.Debug;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.NPITestbase.FTDIoperation;
//--------------------------------------
using TestLogging;
//-----------------------------------------------------------------------
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Test algorithm that extends M9430xPretestBase: it calls the base setup first in UserSetup
    /// and the base cleanup last in UserCleanup.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(
        210,
        "DCInputRelatedSpurs",
        OperationTypeEnum.Measurement,
        OperationRecoverTypeEnum.RunPrompt)]
    class DCInputRelatedSpurs : M9430xPretestBase
    {
        #region Constructors

        /// <summary>
        /// Forwards the container to the base; all instrument and table state is created later in
        /// UserSetup.
        /// </summary>
        public DCInputRelatedSpurs(IContainer container)
            : base(container)
        {
        }

        public DCInputRelatedSpurs() : base()
        {
        }
        #endregion

        #region Test Equipment submodules
        /// <summary>
        /// Spectrum analyzer used for every sweep and marker read; UserSetup reassigns it by
        /// looking up the "SA" submodule.
        /// </summary>
        [Resource(ResourceKind.Submodule, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// Signal generator whose CW frequency is changed twice per measured point; UserSetup
        /// reassigns it from the "SG" submodule.
        /// </summary>
        [Resource(ResourceKind.Submodule, "SG")]
        protected IMXGRfSource mMSG;
        #endregion

        #region Test Registered Dedicated Classes and Objects
        /// <summary>
        /// Board helper created anew in each UserSetup. UserRun sets its hardware flags and input
        /// frequency before each measurement, and UserCleanup closes it.
        /// </summary>
        protected Register_Analyzer mDCboard;
        

        #endregion

        #region Test Variables
        private static string[] latchList = new string[0];
        /// <summary>
        /// Sized from latchList, which is set first because static initializers run in textual
        /// order; both arrays therefore have length zero.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion
        #region SetupTest
        /// <summary>
        /// Caches the row keys of csv\DCInputRelatedSpurs.csv under the working directory in
        /// mSubTests; that list sets both the row loop in UserRun and the progress total.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)this.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)this.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            
            mDCboard = new Register_Analyzer();
            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\DCInputRelatedSpurs.csv");          				          
			mSubTests = mDrivingData.GetKeyDataList();

        }
        #endregion

        #region CleanupTest

        /// <summary>
        /// Resets and clears the generator, clears the analyzer's I/O and closes the board, and
        /// only then runs the base cleanup.
        /// </summary>
        protected override void UserCleanup()
        {
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }
        #endregion

        #region RunTest

        /// <summary>
        /// Works back through the mixing chain. Starting from the IF base (300 MHz, or 260 MHz when
        /// IFfreqchangeTo260 is true) it divides by mode_number[6], subtracts 1700×mode_number[5],
        /// divides by [4], subtracts vcofreq×[3], divides by [2], subtracts 6800×[1] and divides by
        /// [0]. Example: modes {1,-1,1,-1,1,-1,1}, vcofreq 3000, base 300 give 300, then
        /// 300+1700=2000, then 2000+3000=5000, then 5000+6800=11800 MHz. The array needs at least
        /// seven entries.
        /// </summary>
        protected double calculatesourcefreq(bool IFfreqchangeTo260, double vcofreq, int[] mode_number)
        {
            double dIFfreqbase = 6800.0;
            double IFfreqLO1 = 1700.0;
            double IFfreqbase = 300.0;
            double sourcefreq = 10.0;

            if (IFfreqchangeTo260)
            {
                IFfreqbase = 260.0;
            }
            // If the divisor at index 0, 2 or 4 is zero, the row cannot yield a frequency, so the
            // method throws instead of returning the default 10.
            if (mode_number[4] != 0 && mode_number[2] != 0 && mode_number[0] != 0)
            {
                sourcefreq = (((IFfreqbase / mode_number[6] - IFfreqLO1 * mode_number[5]) / mode_number[4] - vcofreq * mode_number[3]) / mode_number[2] - dIFfreqbase * mode_number[1]) / mode_number[0];
            }
            else
            {
                throw new Exception("Input related spur mode error, please check if mode can be used to calcualte the signal source freq");
            }
            return sourcefreq;
        }
        /// <summary>
        /// Each pass of the outer loop reinitialises the instruments and board, logs a header and
        /// walks every table row. checkFlagsAndPause setting testRepeat starts another pass, and
        /// the outcome returned is the one left by the last pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            #region Local Variables
            bool condRepeat = false;
            bool testRepeat = false;
            bool abortFlag = false;
            string strCmd;
            string strMessage;

            string sBand;
            double dStopFreq;
            double dStartFreq;
            double dMeasuFreq;
            double dStep;
            double LodimLL;
            double LodimUL;
            double dMeasuAmp;
            double dMeasuAmp_SA;
            double MSGfreq;

            string stest_condition;
            bool outcome;
            int OpNumber;
            // Holds the current row's mode numbers in the CSV column order 1Mix_Input through
            // 3Mix_Output, the index order calculatesourcefreq expects. Special rows leave it
            // unchanged, so their condition strings carry the previous row's values.
            int[] mode_number = { 0, 0, 0, 0, 0, 0, 0 };

            PrimaryOutcome outcomeret = PrimaryOutcome.Pass;
            #endregion

            // The total is the row count, while IncrementProgress runs once per measured point,
            // repeated points included.
            SetProgressBarTotalSteps(mSubTests.Count);
            string strResponse = null;
            string sBufferData = "";

            do
            {
                
                //Deal with Primary outcome of secondary test.
                outcomeret = PrimaryOutcome.Pass;
                // outcomeret (set just above) and testRepeat are reset at the start of each pass,
                // so a failure or restart request from an earlier pass does not carry over.
                testRepeat = false;


                #region Initialize Instruments	
                // Preset, external reference, 1 MHz span at 300 MHz, 10 kHz resolution bandwidth
                // and 0 dBm reference level. Continuous sweep is turned off, so each later
                // :INITiate:IMMediate takes a single sweep.
                this.mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                this.mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                this.mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                this.mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");

                // The *OPC? reply arrives only after the preceding commands complete, so the read
                // blocks until the preset is done. The same write-then-read pattern follows each
                // later instrument step.
                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                this.mPSA.DirectIOCommands.ReadDevice(ref strResponse);

                // The generator is reset, its output is switched on and its level is set to -15
                // dBm. The level stays fixed for the whole run; only the CW frequency changes
                // afterwards.
                mMSG.DirectIOCommands.WriteDevice("*RST");
                this.mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");//Added for SS32 not enabled issue
                strCmd = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -15);//Changed "-10"dBm to "-15" dBm for RTL-20789 on Jul-21-2009
                this.mMSG.DirectIOCommands.WriteDevice(strCmd);

                this.mMSG.DirectIOCommands.WriteDevice("*OPC?");
                this.mMSG.DirectIOCommands.ReadDevice(ref strResponse);
    
               
                // The hardware flag is set before the board is initialised and is read throughout
                // the row loop. It decides which bands are skipped and when the 260 MHz IF is
                // used.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();
                sStationName = SystemInformation.ComputerName;
                strMessage = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strMessage);
                //Print PreLog.
                strMessage = string.Format("DCInputRelatedSpurs");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strMessage);
                // Four header lines in fixed-width, left-aligned columns, matching the layout of
                // the per-point message built later.
                strMessage = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                       "Band", "Nmode", "RF", "CWInput", "DCAIF", "Signal", "TestResult"
                       + "  LL        UL           Result");//20180416
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strMessage);
                strMessage = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                       "", "N1~N7", "Freq", "Freq", "ATT", "Level", "");//20180416
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strMessage);
                strMessage = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                       "", "", "(MHz)", "(MHz)", "(dB)", "(dBm)", "(dBc)      (dBc)     (dBc)   ");//20180416
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strMessage);
                strMessage = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                       "", "----", "----", "----", "----", "----", "-----------------------");//20180406
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strMessage);
                
#endregion

                //otherwise the next test conditions will not run
        
               OpNumber = 0;
                // The row key is passed as text to every GetData call, which fills the out
                // variable from the named column.
                for (OpNumber = 0; OpNumber < mSubTests.Count; OpNumber++)
                {
                    mDrivingData.GetData(mSubTests[OpNumber].ToString(), "Meas", out sBand);
                    // With the flag set, Special rows are skipped, and IsWLAN11ACSpecial is true
                    // only for Band6, being cleared for every other band so it cannot leak from a
                    // Band6 row. Without the flag, Band6 and Dodgingband rows are skipped. Band
                    // names are compared case-sensitively.
                    if (mDCboard.IsBealge22HW)
                    {
                        if (string.Equals(sBand, "Special"))
                            continue;
                        else if (string.Equals(sBand, "Band6"))
                            mDCboard.IsWLAN11ACSpecial = true;
                        else
                            mDCboard.IsWLAN11ACSpecial = false;
                    }
                    else
                    {
                        if (string.Equals(sBand, "Band6") || string.Equals(sBand, "Dodgingband"))
                            continue;
                    }

                    // Special rows, reached only when the flag is clear, measure one point (stop
                    // equals start) at a generator frequency taken directly from the table, so
                    // calculatesourcefreq is not called for them.
                    if (string.Equals(sBand, "Special"))
                    {
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "StartFreq(MHz)", out dStartFreq);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "SGFreq(MHz)", out MSGfreq);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "LL(dB)", out LodimLL);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "UL(dB)", out LodimUL);
                        dStopFreq = dStartFreq;
                        dStep = 1;
                    }
                    else
                    {
                        // Other rows read the seven mode numbers and a start, stop and step sweep.
                        // MSGfreq gets a placeholder here that is replaced at each measured point.
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "1Mix_Input", out mode_number[0]);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "1LO_Input", out mode_number[1]);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "1Mix_Output", out mode_number[2]);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "2LO_Input", out mode_number[3]);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "2Mix_Output", out mode_number[4]);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "3LO_Input", out mode_number[5]);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "3Mix_Output", out mode_number[6]);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "StartFreq(MHz)", out dStartFreq);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "StopFreq(MHz)", out dStopFreq);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "FreqStep(MHz)", out dStep);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "LL(dB)", out LodimLL);
                        mDrivingData.GetData(mSubTests[OpNumber].ToString(), "UL(dB)", out LodimUL);
                        MSGfreq = 10.0;

                    }

                    #region Measurement
                    // Frequencies are in MHz. The step is added repeatedly from the start, so
                    // StopFreq is measured only if the accumulated value does not exceed it.
                    for (dMeasuFreq = dStartFreq; dMeasuFreq <= dStopFreq; dMeasuFreq += dStep)
                    {
                        // Once testRepeat is set or an abort is requested, the remaining points of
                        // every row are passed over without measuring, so the pass can restart or
                        // the method can return.
                        if (!testRepeat && !this.AbortRequested)
                        {
                        // The same frequency point is measured again for as long as
                        // checkFlagsAndPause reports condRepeat.
                        do
                        {
                            // With the flag set, from 600 to 800 MHz inclusive, the analyzer
                            // centres on 260 MHz instead of 300. The same condition selects the
                            // 260 MHz base in calculatesourcefreq, so the two must change
                            // together.
                            if (mDCboard.IsBealge22HW && dMeasuFreq >= 600 && dMeasuFreq <= 800)
                                strCmd = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 260);
                            else  strCmd = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 300);
                            this.mPSA.DirectIOCommands.WriteDevice(strCmd);
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref strResponse);

                            // The board is tuned to the input frequency, converted to decimal, and
                            // a 10 ms pause follows before the generator is moved.
                            mDCboard.inputfreq = (decimal)dMeasuFreq;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            Thread.Sleep(10);
                            // First sweep, with the generator at the input frequency itself. The
                            // absolute peak read from marker 1 becomes dMeasuAmp_SA, which is
                            // reported in the condition string.
                            strCmd = string.Format(":SOURce:FREQuency:CW {0} MHz", dMeasuFreq);
                            mMSG.DirectIOCommands.WriteDevice(strCmd);
                            mMSG.DirectIOCommands.WriteDevice("*OPC?");
                            this.mMSG.DirectIOCommands.ReadDevice(ref strResponse);

                            // Turns off the marker, which the previous point left in delta mode,
                            // so this point's peak search reads an absolute level.
                            this.mPSA.DirectIOCommands.WriteDevice(":CALC:MARK:MODE OFF");
                            this.mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref strResponse);

                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref strResponse);


                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref sBufferData);
                            dMeasuAmp_SA = Convert.ToDouble(sBufferData);

                            // Switching marker 1 to delta fixes the reference at the current peak,
                            // so the next Y? query returns a level relative to it. The limits are
                            // applied to that relative value, labelled dBc in the header.
                            this.mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE DELT");
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref strResponse);
                            // The VCO argument is the first entry of
                            // Register_Analyzer.LO2_PLL_value, read after the board has been tuned
                            // for this point.
                            if (!string.Equals(sBand, "Special"))
                            {
                                if (mDCboard.IsBealge22HW && dMeasuFreq >= 600 && dMeasuFreq <= 800)
                                    MSGfreq = calculatesourcefreq(true, Convert.ToDouble(Register_Analyzer.LO2_PLL_value[0]), mode_number);
                                else  MSGfreq = calculatesourcefreq(false, Convert.ToDouble(Register_Analyzer.LO2_PLL_value[0]), mode_number);

                            }
                            // Second sweep, with the generator at the computed or tabled source
                            // frequency. Its peak, relative to the reference, becomes dMeasuAmp.
                            strCmd = string.Format(":SOURce:FREQuency:CW {0} MHz", MSGfreq);
                            this.mMSG.DirectIOCommands.WriteDevice(strCmd);
                            this.mMSG.DirectIOCommands.WriteDevice("*OPC?");
                            this.mMSG.DirectIOCommands.ReadDevice(ref strResponse);
                            this.mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref strResponse);


                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref strResponse);

                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref sBufferData);
                            dMeasuAmp = Convert.ToDouble(sBufferData);

                            strMessage = string.Format("{0,-10}{1,-3}{2,-3}{3,-3}{4,-3}{5,-3}{6,-3}{7,-3}{8,-10}{9,-10:F6}| ",
                                sBand, mode_number[0], mode_number[1], mode_number[2],
                                mode_number[3], mode_number[4], mode_number[5], mode_number[6],
                                dMeasuFreq, MSGfreq);//20180416
                            //Define Pause flags.

                            checkFlagsAndPause(OpNumber,
                                               dMeasuAmp,
                                               "",
                                               out condRepeat,
                                               out testRepeat,
                                               out abortFlag);

                            // checkFlagsAndPause, given the row index and dMeasuAmp, sets
                            // condRepeat, which repeats this point through the inner do loop, and
                            // testRepeat, which restarts the whole pass. Here only AbortRequested
                            // marks the outcome Aborted.
                            if (this.AbortRequested)
                            {
                                outcomeret = PrimaryOutcome.Aborted;
                            }
                            /////////////////////////////////////////////////////////////////////////////////////////
                            if (condRepeat || (dMeasuAmp >= LodimLL && dMeasuAmp <= LodimUL))
                            {
                            }
                            else
                            {
                                // A point fails when dMeasuAmp is outside [LL, UL] inclusive,
                                // unless a repeat of the point was requested. Fail then remains
                                // the outcome for the rest of the pass.
                                outcomeret = PrimaryOutcome.Fail;
                            }
                            //Assess secondary result
                            stest_condition = string.Format("Band(string);RFfreq(double);SGfreq(double);Signal(double)");
                            // Condition key of band, seven mode numbers, RF frequency, generator
                            // frequency to six decimals and reference level to two, joined by
                            // semicolons, e.g. Band6;1;-1;1;-1;1;-1;1;700;11800.000000;-15.23.
                            stest_condition = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9:F6};{10:F2}",
                                        sBand, mode_number[0], mode_number[1], mode_number[2],
                                         mode_number[3], mode_number[4], mode_number[5], mode_number[6],
                                             dMeasuFreq, MSGfreq, dMeasuAmp_SA);//20180416
                            // Uses the same value and limits as the check above, but its result
                            // alone sets the reported PASSED or FAILED status, which condRepeat
                            // does not relax.
                            outcome = MiscUtils.CheckLimits(dMeasuAmp, LodimLL, LodimUL);
                            StatusService.UpdateConditionStatus(this, stest_condition, dMeasuAmp, LodimLL, LodimUL, outcome ? CalTestStatusEnum.PASSED : CalTestStatusEnum.FAILED);
                           
                            /////////////////////////////////////////////////////////////////////////////////////////
                            IncrementProgress();
                        } while (condRepeat);
                        }

                    }
                    #endregion
                }
                
            } while (testRepeat);
            // Pass, or the Fail or Aborted set during the final pass.
            return outcomeret;
        }
#endregion
    }
}
