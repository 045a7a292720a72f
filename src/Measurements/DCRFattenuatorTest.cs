/*
 * Measures how far the board's RF attenuator setting AT1 drops the level of a generated tone, as
 * seen on a spectrum analyzer. UserSetup fetches the PSA and MSG drivers, creates the
 * Register_Analyzer and loads the CSV rows. UserRun presets both instruments and tunes the board
 * from the first row. It then steps AT1 through every row and compares each reading with the
 * reading taken at AT1 0. Each result line is logged and stored in the shared sTempPrintResults
 * buffer at the static mPADB_str_count index; the buffer is then closed with a stop marker and
 * passed to StorePADB.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.Flash;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.DutDrivers.MBO;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(223, "DCRFattenuatorTest", OperationTypeEnum.Normal, OperationRecoverTypeEnum.Normal)]
    class DCRFattenuatorTest : M9430xPretestBase
    {
        /// <summary>
        /// Both instrument fields are filled by name in UserSetup from the submodule service; only
        /// this one also carries a Resource attribute for the PSA submodule.
        /// </summary>
        [Resource(ResourceKind.Instrument, SubmodName: "PSA")]
        protected M9430xDutDriver mPSA;
        protected M9430xDutDriver mMSG;

        /// <summary>
        /// Register access for the board: created in UserSetup, initialized at the start of each
        /// pass in UserRun and closed in UserCleanup.
        /// </summary>
        protected Register_Analyzer mDCboard;
        public DCRFattenuatorTest(IContainer container) : base(container)
        {
        }
        public DCRFattenuatorTest()
            : base()
        {
        }
        protected override void UserSetup()
        {
            base.UserSetup();

            //mPSA
            mPSA = (M9430xDutDriver)this.SubmoduleService.GetSubmodule(this, "PSA", typeof(M9430xDutDriver), true);
            mMSG = (M9430xDutDriver)this.SubmoduleService.GetSubmodule(this, "MSG", typeof(M9430xDutDriver), true);
            mDCboard = new Register_Analyzer();
            // Each key returned by GetKeyDataList names one CSV row, and UserRun treats every row
            // as one attenuator step.
            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\DCRFattenuatorTest.csv");
            mSubTests = mDrivingData.GetKeyDataList();           
        }

        protected override void UserCleanup()
        {
            // The generator is reset while its handle is still valid, since it cannot be written
            // after Dispose.
            mMSG.WriteDevice("*RST");
            // Reset the MXIA state...
            mPSA.Dispose();  // Clear the device and remove any user I/O buffers
            mMSG.Dispose();
            mDCboard.Close_Analyzer();
            // General cleanup...
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool abortFlag = false;
            bool testRepeat = false;
            int TestNumber = this.OperationNumber;
            string sConvertedMeasString, Msg, Supplement, MSGCmd, mWriteString;
            double mPSAMeasureReceivedAmpl,PDPeakAmpl;
            int subListIndex;
            PrimaryOutcome Poutcome;
            string mPSATempResult = "";
            // mInputFreq stays at 300 and sets the analyzer center; mInputFreq2 starts at 800 but
            // is overwritten from the CSV before use.
            double LL, UL, AT1, mWantedAmpl;
            double mInputFreq = 300;
            double mInputFreq2 = 800;
            do
            {
                Poutcome = PrimaryOutcome.None;
                testRepeat = false;
                subListIndex = 0;
                mPSA.WriteDevice(":SYSTem:PRESet");
                mPSA.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.WriteDevice(":INITiate:CONTinuous OFF");
                // The *OPC? query and its read block until the analyzer has finished the preset
                // and setup commands.
                mPSA.WriteDevice("*OPC?");
                mPSA.ReadDevice();

                mMSG.WriteDevice("*RST");
                mMSG.WriteDevice(":OUTPut:STATe ON");

                // Init and reference state run on every pass, so a pass restarted through
                // testRepeat starts from the same board state.
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();


                Msg = string.Format("DCRFattenuatorTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);

                Msg = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "freq","ATT1","Output", "","TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);
                Msg = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "","", "Level","", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);                
                Msg = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "(MHz)", "(dB)","(dBm)","", "(dB)       (dB)     (dB)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);
                Msg = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "----","----","----","----", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);

                // Runs only index 0: the first row's frequency and level set up the generator and
                // board once, and the inner loop over mSubTests then walks every row's
                // attenuation.
                for (subListIndex = 0; subListIndex <1; subListIndex++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            mDrivingData.GetData(mSubTests[subListIndex].ToString(), "Meas", out Supplement);
                            // Frequency and level come from row 0 only; these columns are not read
                            // for later rows.
                            mDrivingData.GetData(mSubTests[subListIndex].ToString(), "freq(MHz)", out mInputFreq2);
                            mDrivingData.GetData(mSubTests[subListIndex].ToString(), "inputlevel(dBm)", out mWantedAmpl);

                            // The analyzer center stays at the fixed 300 MHz while only the
                            // generator follows the CSV frequency.
                            MSGCmd = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mInputFreq);
                            mPSA.WriteDevice(MSGCmd);
                            MSGCmd = string.Format(":SOURce:FREQuency:CW {0} MHz", mInputFreq2);
                            mMSG.WriteDevice(MSGCmd);
                            MSGCmd = string.Format(":SOURce:POWer:AMPLitude {0} dBm", mWantedAmpl);
                            mMSG.WriteDevice(MSGCmd);
                            // This sync query goes to the analyzer only; the generator commands
                            // get no *OPC? of their own.
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();

                            // inputfreq is set first, then the VCO, AT2 and channel-switch steps
                            // run in this order, once for all attenuation steps.
                            mDCboard.inputfreq = (decimal)mInputFreq2;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.VCOfreq_to_AT2();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);

                            // Start value for the reference: until a step whose AT1 reads back as
                            // 0 is measured, differences are taken against 100, so a -20 dBm
                            // reading gives 120.
                            PDPeakAmpl = 100;
                            
                            for (int i = 0; i < mSubTests.Count; i++)
                            {

                                mDrivingData.GetData(mSubTests[i].ToString(), "Attenuation(dB)", out AT1);
                                mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out LL);
                                mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out UL);

                                mWriteString = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", mInputFreq2, AT1);


                                // The cast to uint drops any fraction, so a CSV value of 10.5
                                // programs 10.
                                mDCboard.AT1 = (uint)AT1;
                                mDCboard.RfAtten_Write();
                                System.Threading.Thread.Sleep(10);

                                // Single sweep, wait, peak search, wait, then marker read; each
                                // *OPC? read keeps the next command off an unfinished sweep.
                                mPSA.WriteDevice(":INITiate:IMMediate");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSATempResult = mPSA.ReadDevice();
                                mPSAMeasureReceivedAmpl = Convert.ToDouble(mPSATempResult);

                                // The 0 dB step becomes the reference: with -10.0 dBm at 0 dB and
                                // -20.3 dBm at 10 dB, the 10 dB step reports 10.3.
                                if (mDCboard.AT1 == 0)
                                {
                                    PDPeakAmpl = mPSAMeasureReceivedAmpl;
                                }
                                mWriteString = string.Format("{0,-30}{1,-20}| ", mWriteString, mPSAMeasureReceivedAmpl);

                                // From here the variable holds reference minus reading, the
                                // attenuation in dB that is limit-checked; the raw dBm is already
                                // in mWriteString.
                                mPSAMeasureReceivedAmpl = PDPeakAmpl - mPSAMeasureReceivedAmpl;

                                // subListIndex is always 0 here; condRepeat repeats the whole
                                // block from row 0, and testRepeat restarts the pass with a fresh
                                // preset.
                                this.checkFlagsAndPause(subListIndex, mPSAMeasureReceivedAmpl, "", out condRepeat, out testRepeat, out abortFlag);
                                // The abort check comes before the limit test, so an out-of-limit
                                // reading in the same step changes Error into Fail.
                                if (AbortRequested)
                                    Poutcome = PrimaryOutcome.Error;

                                // Both limits are inclusive: with LL 9.5 and UL 10.5, exactly 10.5
                                // passes.
                                if (mPSAMeasureReceivedAmpl >= LL && mPSAMeasureReceivedAmpl <= UL)
                                {
                                    Msg = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", mWriteString, mPSAMeasureReceivedAmpl, LL, UL);
                                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);


                                }
                                else
                                {
                                    Msg = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", mWriteString, mPSAMeasureReceivedAmpl, LL, UL);
                                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);
                                    Poutcome = PrimaryOutcome.Fail;
                                }
                                // Every line, pass or fail, is stored. The count is static on
                                // M9430xPretestBase, so all instances share it and it keeps
                                // growing across repeats.
                                sTempPrintResults[M9430xPretestBase.mPADB_str_count] = Msg;
                                M9430xPretestBase.mPADB_str_count++;
                            }
                        } while (condRepeat == true);
                    }
                }
            } while (testRepeat == true);
            // The stop marker takes the next free slot without advancing the count. StorePADB then
            // gets the DC config type as Int16, the test name and the current local time as text.
            sTempPrintResults[M9430xPretestBase.mPADB_str_count] = "PADB STOP";
            StorePADB(Convert.ToInt16(ePADBConfigType.DC_PADB_Config), "DCRFattenuatorTest", System.DateTime.Now.ToString());
            return Poutcome;
        }     //end of UserRun


        /// <summary>
        /// latchValues reads latchList.Length, so latchList must stay declared first: static
        /// initializers run in text order, and a null list would throw. Both arrays have length 0
        /// here.
        /// </summary>
        private static String[] latchList = new String[] {
        };
        private static UInt32[] latchValues = new UInt32[latchList.Length];
    }
}
