/*
 * Checks the board's AT3 attenuator by measuring the drop in a tone's peak level as each CSV
 * attenuation value is written. The tone frequency and level come from the first CSV row only, the
 * board is set up for that frequency once, and the analyzer stays centered at 300 MHz. Each row
 * then supplies an attenuation and limits. The reading taken with AT3 at 0 is the reference, and
 * each reading becomes a drop from it that is checked, logged and appended to the PADB rows saved
 * at the end.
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
    [CalTestAlgorithm(225, "DCAIFattenuatorTest", OperationTypeEnum.Functional, OperationRecoverTypeEnum.Recover)]
    [System.ComponentModel.DesignerCategory("Code")]
    internal class DCAIFattenuatorTest : M9430xPretestBase
    {
        /// <summary>
        /// Empty, so latchValues also has zero elements.
        /// </summary>
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];
        [Resource(ResourceKind.Submodule, "PSA")]
        protected M9430xDutDriver mPSA;
        protected M9430xDutDriver mMSG;
        /// <summary>
        /// Created in UserSetup; within the attenuation loop only AT3 and RfAtten_Write change per
        /// row.
        /// </summary>
        protected Register_Analyzer mDCboard;

        public DCAIFattenuatorTest(IContainer container)
            : base(container) { }
        public DCAIFattenuatorTest() { }

        /// <summary>
        /// Runs base setup, resolves the analyzer and the source as required submodules, creates
        /// the board object and loads this test's CSV; mSubTests holds the row keys.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (M9430xDutDriver)SubmoduleService.GetSubmodule(this, "PSA", typeof(M9430xDutDriver), true);
            mMSG = (M9430xDutDriver)SubmoduleService.GetSubmodule(this, "MSG", typeof(M9430xDutDriver), true);
            mDCboard = new Register_Analyzer();
            mDrivingData = new SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCAIFattenuatorTest.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Resets the source, disposes both drivers and closes the board before base cleanup runs.
        /// </summary>
        protected override void UserCleanup()
        {
            mMSG.WriteDevice("*RST");
            mPSA.Dispose();
            mMSG.Dispose();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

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

            string meas;
            double inputlevel, att, LL, UL;
            double fstart = 300.0;
            double inputfreq = 800.0;
            do
            {
                // Reset on every repeated pass so a previous failure does not carry over.
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                testcase = 0;
                // Same analyzer preset as the filter path test: 1 MHz span, 10 kHz resolution
                // bandwidth, 0 dBm reference, single-sweep mode, then wait for completion.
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
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();
                resultString1 = string.Format("DCAIFattenuatorTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "freq", "ATT3", "Output", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "", "", "Level", "", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "(MHz)", "(dB)", "(dBm)", "", "(dB)      (dB)     (dB)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                resultString1 = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "----", "----", "----", "----", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString1);

                // Runs once, for the first row. The tone settings come from that row, and the
                // inner loop walks all rows for the attenuation values.
                for (testcase = 0; testcase < 1; testcase++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            mDrivingData.GetData(mSubTests[testcase].ToString(), "Meas", out meas);
                            // These two columns set the tone used for every attenuation step.
                            mDrivingData.GetData(mSubTests[testcase].ToString(), "freq(MHz)", out inputfreq);
                            mDrivingData.GetData(mSubTests[testcase].ToString(), "inputlevel(dBm)", out inputlevel);

                            // The analyzer center stays at fstart (300 MHz) for the whole
                            // attenuation sweep.
                            mcommand = string.Format(":SENSe:FREQuency:CENTer {0} MHz", fstart);
                            mPSA.WriteDevice(mcommand);

                            mcommand = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq);
                            mMSG.WriteDevice(mcommand);
                            mcommand = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel);
                            mMSG.WriteDevice(mcommand);
                            // Waits for the analyzer to finish the center change before the board
                            // is set for the tone frequency.
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mDCboard.inputfreq = (decimal)inputfreq;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.VCOfreq_to_AT2();
                            mDCboard.InputFreq_to_Channelswitch();
                            Thread.Sleep(10);
                            // Used until a row with AT3 at 0 is measured; a reading taken before
                            // that becomes 100 minus the measured level.
                            lastlevel = 100.0;
                            for (int testcase1 = 0; testcase1 < mSubTests.Count; testcase1++)
                            {
                                // Per row: attenuation in dB and the inclusive limits on the level
                                // drop.
                                mDrivingData.GetData(mSubTests[testcase1].ToString(), "Attenuation(dB)", out att);
                                mDrivingData.GetData(mSubTests[testcase1].ToString(), "LL(dB)", out LL);
                                mDrivingData.GetData(mSubTests[testcase1].ToString(), "UL(dB)", out UL);
                                resultString = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", inputfreq, att);
                                // The cast to uint drops any fractional part, so 10.7 dB is
                                // written as 10.
                                mDCboard.AT3 = (uint)att;
                                mDCboard.RfAtten_Write();
                                // Settles 10 ms after the attenuator write before the single
                                // sweep, peak search and marker read.
                                Thread.Sleep(10);
                                mPSA.WriteDevice(":INITiate:IMMediate");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                                inputinfo = mPSA.ReadDevice();
                                level = Convert.ToDouble(inputinfo);
                                // Every row with attenuation 0 resets the reference to its own
                                // reading, so its drop is 0, and later rows compare against the
                                // latest such row. Example: AT3 0 reads -25 dBm and AT3 10 reads
                                // -35 dBm, giving a drop of 10 dB.
                                if (mDCboard.AT3 == 0)
                                {
                                    lastlevel = level;
                                }
                                // The line now holds the padded frequency and attenuation,
                                // followed by the raw dBm reading.
                                resultString = string.Format("{0,-30}{1,-20}| ", resultString, level);
                                level = lastlevel - level;
                                checkFlagsAndPause(testcase, level, "", out condRepeat, out testRepeat, out abortFlag);
                                if (AbortRequested) outcome = PrimaryOutcome.Abort;
                                // Limits are inclusive. A failing row gets FAIL appended and sets
                                // the outcome, which no later passing row resets.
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
                                // Each logged line is also stored for PADB and the index advanced.
                                // A repeated pass adds further lines after these, so
                                // sTempPrintResults needs room for every line plus the stop
                                // marker.
                                sTempPrintResults[mPADB_str_count] = (resultString1);
                                mPADB_str_count++;
                            }
                        } while (condRepeat);
                    }
                }
            } while (testRepeat);

            // Ends the stored lines with the stop marker, then StorePADB saves them with the DC
            // config type and the current time as text.
            sTempPrintResults[mPADB_str_count] = ("PADB STOP");
            StorePADB(Convert.ToInt16(ePADBConfigType.DC_PADB_Config), "DCAIFattenuatorTest", DateTime.Now.ToString());

            return outcome;
        }
    }
}
