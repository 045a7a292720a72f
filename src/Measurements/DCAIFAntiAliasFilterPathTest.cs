/*
 * Measures how far a tone's peak level drops below a reference as the board's LO2 setting is moved
 * off its nominal value. For each CSV row, a source sends a tone at -20 dBm and the board is set
 * to that row's filter number. InputfreqCalculateToVCOfreq then picks the LO2 value that puts the
 * tone at 300 MHz, and the analyzer peak there becomes the reference. LO2 is then stepped by each
 * offset, InputfreqCalculateToSACF recomputes where the tone now falls, and the drop is checked
 * against the row's limits. The static Register_Analyzer.LO2_PLL_value[0] is the state the two
 * calculations share.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.NPIM943X.Downconverter;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithm(226,"DCAIFAntiAliasFilterPathTest",OperationTypeEnum.Functional, OperationRecoverTypeEnum.Recover)]
    internal class DCAIFAntiAliasFilterPathTest : M9430xPretestBase
    {
        /// <summary>
        /// Empty, so latchValues, sized from its Length by the static initializer that runs after
        /// it, also has zero elements.
        /// </summary>
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// Also assigned in UserSetup from the submodule service. It serves as the spectrum
        /// analyzer: center, single sweep, peak search and marker amplitude queries all go to it.
        /// </summary>
        [Resource(ResourceKind.Submodule, "PSA")]
        protected M9430xDutDriver mPSA;
        /// <summary>
        /// Receives only source commands (CW frequency, amplitude, output on, reset), so it acts as
        /// the tone generator.
        /// </summary>
        protected M9430xDutDriver mMSG;
        /// <summary>
        /// Created new in every UserSetup and closed in UserCleanup; UserRun writes the board
        /// settings through it step by step.
        /// </summary>
        protected Register_Analyzer mDCboard;
        public DCAIFAntiAliasFilterPathTest(IContainer container)
            : base(container) { }
        public DCAIFAntiAliasFilterPathTest() { }

        /// <summary>
        /// Runs base setup first, then resolves both instruments as required submodules, creates a
        /// fresh board object and loads the CSV whose rows drive UserRun.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (M9430xDutDriver)SubmoduleService.GetSubmodule(this, "PSA", typeof (M9430xDutDriver), true);
            mMSG = (M9430xDutDriver)SubmoduleService.GetSubmodule(this, "MSG", typeof(M9430xDutDriver), true);
            mDCboard = new Register_Analyzer();
            mDrivingData = new SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCAIFAntiAliasFilterPathTest.csv");
            // mSubTests holds the row keys that GetData takes together with a column name.
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// The source gets *RST before its driver is disposed, so it is returned to its reset state
        /// while still reachable; base cleanup runs last.
        /// </summary>
        protected override void UserCleanup()
        {
            mMSG.WriteDevice("*RST");
            mPSA.Dispose();
            mMSG.Dispose();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// Returns the analyzer center (MHz) where the tone appears for the LO2 value read from
        /// Register_Analyzer.LO2_PLL_value[0], so the caller must store the offset LO2 there first.
        /// Each input band uses its own mix formula, the inverse of InputfreqCalculateToVCOfreq.
        /// Example: input 800 with 2205 stored takes the 10–1000 branch, giving 800 + 1700 - 2205 =
        /// 295, so a +5 offset moves the tone from 300 to 295.
        /// </summary>
        public double InputfreqCalculateToSACF(double inputfreq, double centerfreq, double sweepfreq)
        {
            double lo1 = 1700;
            double lo2 = (double)Register_Analyzer.LO2_PLL_value[0];
            double ifcenterfreq = 6800;
            double sigfreq;

            if ((inputfreq >= 10) && (inputfreq <= 1000))
            {
                sigfreq = inputfreq + lo1 - lo2;
            }
            else if ((inputfreq > 1000) && (inputfreq <= 2110))
            {
                sigfreq = lo2 - inputfreq;
            }
            else if ((inputfreq > 2110) && (inputfreq <= 3200))
            {
                sigfreq = inputfreq - lo2;
            }
            else if ((inputfreq > 3200) && (inputfreq <= 3900))
            {
                sigfreq = lo2 - inputfreq + lo1;
            }
            else if ((inputfreq > 3900) && (inputfreq <= 4500))
            {
                sigfreq = ifcenterfreq - inputfreq - lo2;
            }
            else if ((inputfreq > 4500) && (inputfreq <= 6000))
            {
                sigfreq = lo2 + inputfreq - ifcenterfreq;
            }
            else
            {
                // Inputs above 6000, and below 10, fall through to the same formula as the
                // 4500–6000 band.
                sigfreq = lo2 + inputfreq - ifcenterfreq;
            }
            return sigfreq;
        }

        /// <summary>
        /// Returns the LO2 value (MHz) that puts the tone at ifcenterfreq, which UserRun always
        /// passes as 300. Worked per band with 300: 800 gives 800+1700-300 = 2200, 1500 gives 1800,
        /// 2500 gives 2200, 3500 gives 2100, 4000 gives 2500 and 5000 gives 2100. With each result
        /// stored, InputfreqCalculateToSACF returns 300 again.
        /// </summary>
        public double InputfreqCalculateToVCOfreq(double inputfreq, double ifcenterfreq)
        {
            double lo1 = 1700;
            double lo2 = ifcenterfreq;
            // Stays at 50 when the input is below 10 or above 6000, since no band matches.
            double vco = 50;
            double ifcenterfreq1 = 6800;

            if ((inputfreq >= 10) && (inputfreq <= 1000))
            {
                vco = inputfreq + lo1 - lo2;
            }
            else if ((inputfreq > 1000) && (inputfreq <= 2110))
            {
                vco = inputfreq + lo2;
            }
            else if ((inputfreq > 2110) && (inputfreq <= 3200))
            {
                vco = inputfreq - lo2;
            }
            else if ((inputfreq > 3200) && (inputfreq <= 3900))
            {
                vco = inputfreq - lo1 + lo2;
            }
            else if ((inputfreq > 3900) && (inputfreq <= 4500))
            {
                vco = ifcenterfreq1 - inputfreq - lo2;
            }
            else if ((inputfreq > 4500) && (inputfreq <= 6000))
            {
                vco = ifcenterfreq1 - inputfreq + lo2;
            }
            return vco;
        }

        /// <summary>
        /// One run per CSV row: measure a reference level at the nominal LO2, then step LO2 by
        /// offsets across StartFreq..StopFreq and check each reference-minus-level drop against
        /// LL/UL. The outer loop repeats the whole run while checkFlagsAndPause sets testRepeat, and
        /// the inner do-while repeats a row while condRepeat is set.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool abortFlag = false;
            bool testRepeat = false;
            bool condRepeat = false;
            int ii = OperationNumber;
            string inputinfo = "";
            string resultString1, resultString, mcommand;
            double level, lastlevel;
            int testcase;
            var outcome = PrimaryOutcome.Pass;

            double startfreq, stopfreq, sweepfreq, LL, UL;
            double vcofreq, freq, result;
            int inputinput;
            double fstart = 300.0;
            double inputfreq = 800.0;
            do
            {
                // Reset on every repeated pass, so a failure from the previous pass does not carry
                // into the new one.
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                testcase = 0;
                // Sets the analyzer to a 1 MHz span, 10 kHz resolution bandwidth and 0 dBm
                // reference, with continuous sweep off so each :INITiate:IMMediate takes one
                // sweep. The *OPC? query and read block until these settings are done.
                mPSA.WriteDevice(":SYSTem:PRESet");
                mPSA.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.WriteDevice("*OPC?");
                mPSA.ReadDevice();
                //MSG setting
                mMSG.WriteDevice("*RST");
                mMSG.WriteDevice(":OUTPut:STATe ON");
                // The flag is set before Ininitial_Analyzer and ReferenceStateSet are called.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                resultString1 = string.Format("DCAIFAntiAliasFilterPathTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "InputFreq", "FilterNum", "OffSet", "Output", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "", "", "Level", "", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "(MHz)", "", "(MHz)", "(dBm)","", "(dBc)      (dBc)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "----", "----", "----", "----", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);
      
                // Walks every CSV row. Once testRepeat is set or an abort is requested, the
                // remaining rows are skipped and the outer loop decides whether to start over.
                for (testcase = 0; testcase < mSubTests.Count;  testcase++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {                          
                           // Per row: tone frequency, the filter number written to both IF select
                           // fields, the offset sweep range and step, and the inclusive limits on
                           // the level drop in dB.
                           mDrivingData.GetData(mSubTests[testcase].ToString(), "Inputfreq(MHz)", out inputfreq);
                           mDrivingData.GetData(mSubTests[testcase].ToString(), "FilterNum", out inputinput);
                           mDrivingData.GetData(mSubTests[testcase].ToString(), "StartFreq(MHz)", out startfreq);
                           mDrivingData.GetData(mSubTests[testcase].ToString(), "StopFreq(MHz)", out stopfreq);
                           mDrivingData.GetData(mSubTests[testcase].ToString(), "SweepStepFreq(MHz)", out sweepfreq);
                           mDrivingData.GetData(mSubTests[testcase].ToString(), "LL(dB)", out LL);
                           mDrivingData.GetData(mSubTests[testcase].ToString(), "UL(dB)", out UL);

                            //Dc board 
                            mDCboard.inputfreq = (decimal)inputfreq;
                            // Board set-up for the tone frequency runs in this order: VCO, AT2,
                            // channel switch, then a 10 ms settle.
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.VCOfreq_to_AT2();
                            mDCboard.InputFreq_to_Channelswitch();
                            Thread.Sleep(10);
                            //msg setting
                            //freq 
                            mcommand = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq);
                            mMSG.WriteDevice(mcommand);
                            mcommand = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -20);
                            mMSG.WriteDevice(mcommand);
                            if (inputinput == 3)
                            {
                                fstart = 300;
                                vcofreq = InputfreqCalculateToVCOfreq(inputfreq, fstart);
                            }
                            else
                            {
                                fstart = 300;
                                vcofreq = InputfreqCalculateToVCOfreq(inputfreq, fstart);
                            }

                            //SA setting
                            Register_Analyzer.LO2_PLL_value[0] = (decimal)vcofreq;
                            mDCboard.LO2_PLL_Output_set();
                            Thread.Sleep(10);
                            mDCboard.IF_SEL_1_2_Num = inputinput;
                            mDCboard.IF_SEL_3_4_Num = inputinput;
                            mDCboard.RfAtten_Write();
                            // At nominal LO2 the tone lands at fstart (300 MHz in the worked
                            // values), so the analyzer is centered there for the reference
                            // reading.
                            mcommand = string.Format(":SENSe:FREQuency:CENTer {0} MHz", fstart);
                            mPSA.WriteDevice(mcommand);
                            // Each command is followed by *OPC? and a read, so the next one is
                            // sent only after the analyzer finishes: center, single sweep, peak
                            // search, then the marker amplitude query.
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":INITiate:IMMediate");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                            inputinfo = mPSA.ReadDevice();
                            lastlevel = Convert.ToDouble(inputinfo);
                            resultString = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", inputfreq, inputinput, "0", lastlevel, "");
                            // The reference line is logged with a result of 0 and is not checked
                            // against LL/UL.
                            resultString1 = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", resultString, 0, LL, UL);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);
                            // Each offset is added to the nominal LO2. SweepStepFreq must be
                            // positive for the loop to end. With -10 to 10 in steps of 5, the
                            // offsets are -10, -5, 0, 5, 10.
                            for (freq = startfreq; freq <= stopfreq; freq += sweepfreq)
                            {
                                // Offset 0 is the reference already measured, so it is skipped.
                                // The exact comparison matches only if the steps land exactly on
                                // zero.
                                if(freq == 0)
                                {
                                    continue;
                                }
                                Register_Analyzer.LO2_PLL_value[0] = (decimal)(vcofreq + freq);
                                mDCboard.LO2_PLL_Output_set();
                                Thread.Sleep(10);
                                //SA frequency setting
                                result = InputfreqCalculateToSACF(inputfreq, fstart, freq);
                                mcommand = string.Format(":SENSe:FREQuency:CENTer {0} MHz", result);
                                mPSA.WriteDevice(mcommand);
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":INITiate:IMMediate");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                                inputinfo = mPSA.ReadDevice();
                                level = Convert.ToDouble(inputinfo);
                                resultString = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", inputfreq, inputinput, freq, level, "");
                                // Turns the reading into a drop below the reference in dB. A
                                // reference of -20 and a reading of -45 give 25, which passes with
                                // LL 20 and UL 30.
                                level = lastlevel - level;
                                // Receives the drop, not the raw level. It sets condRepeat to redo
                                // the row and testRepeat to redo the whole run.
                                checkFlagsAndPause(testcase, level, "", out condRepeat, out testRepeat, out abortFlag);
                                if (AbortRequested) outcome = PrimaryOutcome.Abort;
                                // Abort is recorded first; an out-of-limits point in the same step
                                // then sets Fail, and no later passing point sets Pass again.
                                if (level >= LL && level <= UL)
                                {
                                    resultString1 = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", resultString, level, LL, UL);
                                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);
                                }
                                else
                                {
                                    resultString1 = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", resultString, level, LL, UL);
                                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);
                                    outcome = PrimaryOutcome.Fail;
                                }
                            }

                        } while (condRepeat);
                    }
                }
            } while (testRepeat);

            // Marks the end of the stored rows at mPADB_str_count. StorePADB then saves them under
            // the DC config type with the current time as text.
            sTempPrintResults[mPADB_str_count] = ("PADB STOP");
            StorePADB(Convert.ToInt16(ePADBConfigType.DC_PADB_Config), "DCAIFAntiAliasFilterPathTest", DateTime.Now.ToString());

            return outcome;
        }
    }
}
