/*
 * Measures the IF frequency response of a downconverter board by driving it with a signal
 * generator and reading its IF output on a spectrum analyzer. UserSetup gets the two instruments,
 * creates the board driver and loads one CSV row per input frequency. UserRun walks those rows: it
 * tunes the source, board and LO2 PLL, records a reference peak at the nominal LO, then steps the
 * LO through the row's offset range and reports each peak relative to that reference against the
 * row's limits. The two frequency helpers share the static LO2_PLL_value[0] with UserRun: one
 * computes the nominal LO, the other reads back the offset LO to place the analyzer center on the
 * shifted IF. UserCleanup resets the instruments and closes the board.
 */
using System.Linq;
using System.ComponentModel;

using System.Diagnostics;
using System.Windows.Forms;
using System;
using System.Threading;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.ObtPhysics.ModuleDriver.Interfaces;
using Agilent.ObtPhysics.ModuleDriver.Core;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Apa.Padb;
using Agilent.CalTest.CSVData;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.NPIM943X.Debug;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.NPIM943X.Downconverter;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    using Agilent.ObtPhysics.ModuleDriver.Common.IO;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule;
    using Agilent.NPIM943X.Flash;
    using Agilent.NPIM943X.InstrumentControl;
    using Agilent.NPIM943X.TracelLog;
    using Agilent.SAFaultDetectives.TestLib;

    // ================================================================================Measurements
    //=================================================================================
	

    /// <summary>Description of Measurement.</summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(208, "DCAIFFrequencyResponse", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.Calibration)]
    internal class DCAIFFrequencyResponse : M9430xPretestBase
    {
        /// <summary>
        /// Spectrum analyzer that reads the board's IF output; UserSetup also fetches it explicitly
        /// through SubmoduleService, and that assignment replaces whatever the attribute supplied.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// Signal generator that feeds the board input; UserRun sets its CW frequency and level
        /// once per row, and UserCleanup resets it.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;

        /// <summary>
        /// Board driver created fresh in UserSetup and closed in UserCleanup; its IsBealge22HW flag
        /// must be set before either frequency helper runs, because both branch on it.
        /// </summary>
        protected Register_Analyzer mDCboard;
        // ============================================================================
        // =================== Constructors, Destructors, and Cleanup =================
        // ============================================================================
        // Description: Construct a new DCAIFFrequencyResponse Measurement.
        public DCAIFFrequencyResponse(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        // Description: Construct a new DCAIFFrequencyResponse Measurement.
        public DCAIFFrequencyResponse()
            : base()
        {
        }

        static string[] latchList = new string[] { };
        static uint[] latchValues = new uint[latchList.Length];

        // ============================================================================
        // ============================== Protected Instance Methods ==================
        // ============================================================================

        // Description: Perform Measurement class setup actions.
        protected override void UserSetup()
        {
            // The base setup runs first so that the services used below are ready.
            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            mDCboard = new Register_Analyzer();

            // The table is read from the csv folder under the working directory; a missing file
            // surfaces here, before any instrument is touched.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCAIFFrequencyResponse.csv");
            // Each key is one table row, that is one input frequency with its own filter, sweep
            // range and limits, and UserRun visits the keys in this order.
            mSubTests = mDrivingData.GetKeyDataList();
        }
        protected override void UserCleanup()
        {
            // The generator is reset before it is cleared, so the source is left in its reset
            // state after every run, including aborted ones.
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            // The board is closed before base cleanup, reversing the order of UserSetup.
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// Returns the analyzer center in MHz for the IF produced by the LO value currently stored
        /// in LO2_PLL_value[0], so the caller must write the offset LO there first. With the
        /// nominal LO from InputfreqCalculateToVCOfreq each band yields exactly the IF center (300,
        /// or 260 in the Bealge22 band), and an LO offset j moves the result by +j or -j depending
        /// on the band's sign.
        /// </summary>
        public double InputfreqCalculateToSACF(double inputfreq, double centerfreq, double sweepfreq)
        {
            double IF_3500 = 1700;
            // LO1freq here is the live PLL value, not the IF center that the other helper calls
            // LO1freq.
            double LO1freq = (double)Register_Analyzer.LO2_PLL_value[0];
            double LO2freq = 6800;

            double tmpCenter;
            // Example for the lower band on other hardware: input 500 gives a nominal LO of 1900,
            // and with j = 1 the LO is 1901, so 500 + 1700 - 1901 = 299, which shifts down by j.
            if (inputfreq >= 10 && inputfreq <= 1000)
            {
                if ((mDCboard.IsBealge22HW) && (inputfreq >= 600 && inputfreq <= 800))
                {
                    // Example: input 700 gives a nominal LO of 960, and 960 - 700 = 260; an LO
                    // offset of +2 gives 262.
                    tmpCenter = LO1freq - inputfreq; 
                }
                else
                {
                    tmpCenter = inputfreq + IF_3500 - LO1freq;
                }
            }
            else if (inputfreq > 1000 && inputfreq <= 2110)
            {
               // Example: input 1500 gives a nominal LO of 1800, and with j = 1 the LO is 1801, so
               // the result is 301.
               tmpCenter = LO1freq -   inputfreq ;
               

            }
            else if (inputfreq > 2110 && inputfreq <= 3200)
            {
                // Example: input 3000 gives a nominal LO of 2700, and with j = 2 the LO is 2702,
                // so the result is 298.
                tmpCenter = inputfreq - LO1freq;
              

            }
            else if (inputfreq > 3200 && inputfreq <= 3900)
            {
                // Example: input 3500 gives a nominal LO of 2100, and 2100 - 3500 + 1700 = 300.
                tmpCenter = LO1freq -inputfreq + IF_3500;
              

            }
            else if (inputfreq > 3900 && inputfreq <= 4500)
            {
                // Example: input 4000 gives a nominal LO of 2500, and 6800 - 4000 - 2500 = 300; an
                // LO offset of +j lowers the result by j.
                tmpCenter = LO2freq - inputfreq - LO1freq;

            }
            else if (inputfreq > 4500 && inputfreq <= 6000)
            {
                // Example: input 5000 gives a nominal LO of 2100, and 2100 + 5000 - 6800 = 300.
                tmpCenter = LO1freq + inputfreq - LO2freq;

            }
            else
            {
                // Inputs below 10 or above 6000 fall through to the same formula as the 4500–6000
                // band.
                tmpCenter = LO1freq + inputfreq - LO2freq;

            }
            return tmpCenter;
        }

        /// <summary>
        /// Returns the nominal LO2 PLL frequency in MHz that places the given input at IF center
        /// ifcenterfreq, using the same bands as InputfreqCalculateToSACF. Each branch is the
        /// inverse of that method's formula for the same band, which is why the pair yields
        /// ifcenterfreq at zero offset.
        /// </summary>
        public double InputfreqCalculateToVCOfreq(double inputfreq, double ifcenterfreq)
        {
            double IF_3500 = 1700;
            double LO1freq = ifcenterfreq;
            // Inputs outside every band (below 10 or above 6000) return this initial 50 unchanged.
            double LO2freq = 50;
            double LO3freq = 6800;
            if (inputfreq >= 10 && inputfreq <= 1000)
            {
                if ((mDCboard.IsBealge22HW) && (inputfreq >= 600 && inputfreq <= 800))
                {
                    // The constant 260 matches the 260 MHz IF center that UserRun selects for this
                    // case, so the ifcenterfreq argument is not used here.
                    LO2freq = inputfreq + 260;
                }
                else
                {
                    // Example: input 500 with a 300 center gives 500 + 1700 - 300 = 1900.
                    LO2freq = inputfreq + IF_3500 - LO1freq;
                }
            }
            else if (inputfreq > 1000 && inputfreq <= 2110)
            {
                // Example: input 1500 with a 300 center gives 1800.
                LO2freq = inputfreq + LO1freq;
            }
            else if (inputfreq > 2110 && inputfreq <= 3200)
            {
                // Example: input 3000 with a 300 center gives 2700.
                LO2freq = inputfreq - LO1freq;
            }
            else if (inputfreq > 3200 && inputfreq <= 3900)
            {
                LO2freq = inputfreq - IF_3500 + LO1freq;
            }
            else if (inputfreq > 3900 && inputfreq <= 4500)
            {
                // Example: input 4000 with a 300 center gives 6800 - 4000 - 300 = 2500.
                LO2freq = LO3freq - inputfreq - LO1freq;

            }
            else if (inputfreq > 4500 && inputfreq <= 6000)
            {
                // Example: input 5000 with a 300 center gives 2100.
                LO2freq = LO3freq - inputfreq + LO1freq;

            }

            return LO2freq;

        }
        
        // Description: Perform Measurement operation.
        public override PrimaryOutcome UserRun(object[] passParameters)
        {

            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            // The operation number is captured before any retry, so later passes can refer to the
            // starting value.
            int operationNumberSaved = OperationNumber;
            string strCommand;
            string str;
            string sr = null;
            string conditionName;
            double testResult;
            double marker1;
            int i, num=0;
            PrimaryOutcome outcome;
          
            string Resoult="";
            double inputfreq, startfreq, sweepstepfreq, stopfreq, LOfreq;
            double LL,UL;
            // The initial 300 is overwritten per row before it is used.
            double centerfreq = 300;

            // The bar is sized by row count, while IncrementProgress runs once per nonzero sweep
            // point.
            SetProgressBarTotalSteps( mSubTests.Count);
           
            // The outer loop re-runs the full table, including instrument presets, whenever
            // checkFlagsAndPause requests a pause. The inner do-while repeats one frequency point
            // while condRepeat is set. Both flags come only from checkFlagsAndPause inside the
            // sweep, so a row with no nonzero offsets can never retry or pause.
            do
            {
                // The outcome restarts at Pass on every outer pass, so the returned value reflects
                // only the final pass over the table.
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                i = 0;
                // A full preset plus a fixed 1 MHz span, 10 kHz RBW and 0 dBm reference give every
                // pass the same analyzer state; continuous sweep is turned off so that each
                // INITiate:IMMediate below takes exactly one sweep.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // Reading the *OPC? reply blocks until the preset and settings are complete, so no
                // measurement starts on a half-configured analyzer.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref sr); //make sure that the PSA finished it's task
                
                mMSG.DirectIOCommands.WriteDevice("*RST");
                // The output is enabled once per pass; only frequency and level change per row.
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                
                // The hardware flag must be set before board initialisation, and before both
                // frequency helpers and the center choice below read it.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();
                // The lines below log a station line and a fixed-width column header that the
                // per-point str rows follow.
                sStationName = SystemInformation.ComputerName;
                strCommand = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detail, strCommand);
                strCommand = string.Format("DCAIFFrequencyResponse");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detail, strCommand);
                strCommand = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                      "InputFreq", "FilterNum", "OffSet", "Output", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detail, strCommand);
                strCommand = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                        "", "", "", "Level", "", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detail, strCommand);
                strCommand = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                        "(MHz)", "", "(MHz)", "(dBm)", "", "(dB)      (dB)     (dB)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detail, strCommand);
                strCommand = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                        "----", "----", "----", "----", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detail, strCommand);
               
                //set SG Frequency
                //Set VCO->AT2  for each frequency point

                i = 0;

                #region Start for each frequency loop
                for (; i < mSubTests.Count; i++)
                {

                    // Once any point has requested a test repeat, the remaining rows are skipped
                    // instead of measured, so the outer loop can restart from row zero.
                    if (!(testRepeat) && !AbortRequested)
                    {

                        do
                        {
                            // Cleared at the start of each attempt so that only requests raised
                            // during this attempt cause another one.
                            condRepeat = false;
                            // All row parameters are reread on every attempt, keyed by the row
                            // name.
                            mDrivingData.GetData(mSubTests[i].ToString(), "Inputfreq(MHz)", out inputfreq);
                            mDrivingData.GetData(mSubTests[i].ToString(), "FilterNum", out num);
                        
                            mDrivingData.GetData(mSubTests[i].ToString(), "StartFreq(MHz)", out startfreq);
                            mDrivingData.GetData(mSubTests[i].ToString(), "StopFreq(MHz)", out stopfreq);
                            mDrivingData.GetData(mSubTests[i].ToString(), "SweepStepFreq(MHz)", out sweepstepfreq);
                            mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out LL);
                            mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out UL);

                            strCommand = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq);
                            mMSG.DirectIOCommands.WriteDevice(strCommand);
                            // The source level is fixed at -20 dBm for every row.
                            strCommand = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -20);
                            mMSG.DirectIOCommands.WriteDevice(strCommand); ;
                            // The board is tuned for the input before the LO is overridden below,
                            // so the LO2 value written next is the one that stays in effect.
                            mDCboard.inputfreq = (decimal)inputfreq;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.VCOfreq_to_AT2();
                            mDCboard.InputFreq_to_Channelswitch();
                            Thread.Sleep(10);
                            // waiting for device sesttle
                            if ((mDCboard.IsBealge22HW) && (inputfreq >= 600 && inputfreq <= 800)) centerfreq = 260;
                            else centerfreq = 300;

                            if (num == 3)
                            {
                                LOfreq = InputfreqCalculateToVCOfreq(inputfreq, centerfreq);
                            }
                            else
                            {
                                LOfreq = InputfreqCalculateToVCOfreq(inputfreq, centerfreq);
                            }

                            // Writing the static register value is what InputfreqCalculateToSACF
                            // later reads as LO1freq, so this store must precede any call to it.
                            Register_Analyzer.LO2_PLL_value[0] = (decimal)LOfreq;
                            mDCboard.LO2_PLL_Output_set();
                            Thread.Sleep(10);
                            // waiting for device sesttle
                            

                            // 	Set Filter Switch
                            mDCboard.IF_SEL_1_2_Num = num;
                            // Both filter select pairs take the same filter number from the row.
                            mDCboard.IF_SEL_3_4_Num = num;

                            // 	Set RF Attenuator
                            mDCboard.RfAtten_Write();
                                                                
                            // The reference measurement is taken at the IF center itself, because
                            // at the nominal LO every band maps the input onto that center.
                            strCommand = string.Format(":SENSe:FREQuency:CENTer {0} MHz", centerfreq-0);
                            mPSA.DirectIOCommands.WriteDevice(strCommand);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sr); //make sure that the PSA finished it's task
                            // A single sweep is triggered, and the *OPC? read waits for it to
                            // finish before the marker is placed on the peak.
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sr); //make sure that the PSA finished it's task
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sr); //make sure that the PSA finished it's task
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref Resoult);
                            marker1 = Convert.ToDouble(Resoult);

                            
                            // The log row is built but is not written anywhere in this method.
                            str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ",
                           inputfreq, num, "0", marker1, "");
                                   
                            conditionName = string.Format("inputfreq(double);filternum(string);sweepfreq(double);Marker(double)");
                            conditionName = string.Format("{0};Filter{1};{2};{3:F3}",
                                   inputfreq, num, "0", marker1);
                            // The reference point is reported as 0 dB against the row's limits, so
                            // it passes only when LL <= 0 <= UL.
                            bool bTestPassed = MiscUtils.CheckLimits(0, LL, UL);
                            StatusService.UpdateConditionStatus(this, conditionName, 0, LL, UL, bTestPassed ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                            // Offsets run from StartFreq to StopFreq inclusive in SweepStepFreq
                            // steps, which must be positive for the loop to end; the zero offset
                            // is skipped because it is the reference already measured.
                            for (double j = startfreq; j <= stopfreq; j = j + sweepstepfreq)
                            {
                                if (j != 0)
                                {
                                    // Both the PLL and the analyzer center follow the offset: the
                                    // LO moves by j and InputfreqCalculateToSACF reads this new
                                    // value back.
                                    Register_Analyzer.LO2_PLL_value[0] = (decimal)(LOfreq + j);
                                    mDCboard.LO2_PLL_Output_set(); // Set LO2 Frequency
                                    Thread.Sleep(10);// waiting for device sesttle
                                    double freq = InputfreqCalculateToSACF(inputfreq, centerfreq, j);
                                    strCommand = string.Format(":SENSe:FREQuency:CENTer {0} MHz", freq-0);
                                    mPSA.DirectIOCommands.WriteDevice(strCommand);
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref sr); //make sure that the PSA finished it's task

                            
                                    mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref sr); //make sure that the PSA finished it's task
                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref sr); //make sure that the PSA finished it's task
                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                    mPSA.DirectIOCommands.ReadDevice(ref Resoult);
                                    testResult = Convert.ToDouble(Resoult);

                                    str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ",
                                 inputfreq, num, j, testResult, "");
                                    // The result becomes the response relative to the reference;
                                    // for example, a -25.8 dBm peak against a -25.0 dBm reference
                                    // gives -0.8 dB.
                                    testResult -= marker1;
                         
                                    bool pointCondRepeat, pointTestRepeat;
                                    // Flags are requested for every point and ORed in, so one
                                    // request anywhere in the sweep is kept even if later points
                                    // clear theirs.
                                    checkFlagsAndPause(i, testResult, "", out pointCondRepeat, out pointTestRepeat, out abortFlag);
                                    condRepeat |= pointCondRepeat;
                                    testRepeat |= pointTestRepeat;

                                    // Check for Abort
                                    if (AbortRequested)
                                        outcome = PrimaryOutcome.Inconclusive;

                                    // Any point outside LL to UL marks the pass Marginal, and
                                    // nothing in the pass sets it back to Pass.
                                    if (testResult >= LL && testResult <= UL)
                                    {
                                    }
                                    else
                                    {
                                        outcome = PrimaryOutcome.Marginal;
                                    }

                                    conditionName = string.Format("inputfreq(double);filternum(string);sweepfreq(double);Marker(double)");
                                    // The condition name carries the absolute peak in dBm, while
                                    // the value reported with it is the relative dB result.
                                    conditionName = string.Format("{0};Filter{1};{2};{3:F3}",
                                        inputfreq, num, j,Convert.ToDouble(Resoult));
                                    bTestPassed = MiscUtils.CheckLimits(testResult, LL, UL);
                                    StatusService.UpdateConditionStatus(this, conditionName, testResult, LL, UL, bTestPassed ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                                    // Progress advances once per measured offset point, not per
                                    // row.
                                    IncrementProgress();
                                }
                            }

                           
                        }
                        while (condRepeat);
                    }//if (!(testRepeat) && !AbortRequested)
                }

                #endregion

            } while (testRepeat);

     
            // Only the outcome of the last outer pass is returned; earlier passes that were
            // restarted are discarded.
            return outcome;
        }
    }
}
