/*
 * Reads the peak level a spectrum analyzer sees near 300 or 260 MHz while the board is tuned to
 * each CSV input frequency, and checks it against that row's limits. UserSetup fetches the SA
 * driver with a long I/O timeout, creates the Register_Analyzer and loads the CSV rows. UserRun
 * presets the analyzer once per pass and reads the board's hardware flag. Then, for each row, it
 * picks the analyzer center, tunes the board and takes one averaged peak reading, reported both in
 * the returned outcome and as a condition status. Band6 rows run only when IsBealge22HW is true.
 * UserCleanup clears the analyzer I/O and closes the board.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.NPIM943X.Downconverter;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.NPITestbase.InstrumentControl;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.ObtPhysics.ModuleDriver.Common.IO;
using Agilent.NPIM943X.Flash;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(216, "DCResidualResponse", OperationTypeEnum.Normal, OperationRecoverTypeEnum.Normal)]
    [DesignerCategoryAttribute("Code")]
    internal class DCResidualResponse : M9430xPretestBase
    {
        /// <summary>
        /// Used only through DirectIOCommands for raw SCPI writes and reads; fetched by name in
        /// UserSetup.
        /// </summary>
        [Resource(ResourceKind.Instrument, SubmodName: "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        protected Register_Analyzer mDCboard;
        public DCResidualResponse( IContainer container):base(container)
        {
        }
        public DCResidualResponse()
            : base()
        {
        }
        protected override void UserSetup()
        {
            base.UserSetup();

            //mPSA
            mPSA = (IMXASpectrumAnalyzer)this.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            // The long timeout leaves room for the *OPC? reads that wait on an averaged sweep.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;

            mDCboard = new Register_Analyzer();
            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\DCResidualResponse.csv");
            // Each key is one CSV row; the key count also sizes the progress bar in UserRun.
            mSubTests = mDrivingData.GetKeyDataList();
        }
        protected override void UserCleanup()
        {

            // Reset the MXIA state...
            mPSA.DirectIOCommands.Clear();  // Clear the device and remove any user I/O buffers

            mDCboard.Close_Analyzer();
            // General cleanup...
            base.UserCleanup();
        }

        /// <summary>
        /// Runs every CSV row once. The outer loop restarts the whole pass, with a fresh analyzer
        /// preset and board init, whenever checkFlagsAndPause sets testRepeat. The inner loop
        /// repeats one row while condRepeat is set. The outcome starts at None and
        /// turns Fail on any out-of-limit reading, or Error on abort.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool abortFlag = false;
            bool testRepeat = false;
            const int BOARD_NUMBER = 0;// DB211 use 0
            int TestNumber = this.OperationNumber;
            string sConvertedMeasString, Msg;
            double mMeasureReceivedEcNo, mMeasureReceivedRatio;
            int subListIndex;
            PrimaryOutcome Poutcome; 
            string Supplement = null;
            string freqstring = null;
            string temp;
            string mPSATempResult = "";
            double LL, UL;
            double InputFreq =800;
            // Set once per run. Rows repeated through condRepeat or testRepeat call
            // IncrementProgress again, so the step count can exceed this total.
            base.SetProgressBarTotalSteps(mSubTests.Count);

            do
            {

                Poutcome = PrimaryOutcome.None;
                testRepeat = false;
                subListIndex = 0;
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                // The analyzer uses an external frequency reference. Average count 5 is set here,
                // but averaging stays off until each row turns it on.
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 10 kHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 1  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // freqstring is the read buffer for every *OPC? reply; it is rebuilt as a command
                // before each write, so no reply text is ever sent.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref freqstring);

                // The hardware flag for board 0 is stored on the board object before its init and
                // reference-state calls. It also decides the Band6 handling and the analyzer
                // center below.
                mDCboard.IsBealge22HW = IsBealge22HW(BOARD_NUMBER);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                // The computer name is logged at the start of each pass.
                sStationName = SystemInformation.ComputerName;
                Msg = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);

                Msg = string.Format("DCResidualResponse");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);

                // Header columns use the same widths as the per-row format string.
                temp = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                Msg = string.Format(temp, "", "Freq", "", "", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);
                temp = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                Msg = string.Format(temp, "", "", "", "", "", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);
                temp = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                Msg = string.Format(temp, "", "(MHz)", "", "", "", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);
                temp = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                Msg = string.Format(temp, "", "----", "", "", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.USER, Msg);

                for (subListIndex = 0; subListIndex < mSubTests.Count; subListIndex++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            mDrivingData.GetData(mSubTests[subListIndex].ToString(), "Meas", out Supplement);
                            mDrivingData.GetData(mSubTests[subListIndex].ToString(), "InputFreq(MHz)", out InputFreq);
                            mDrivingData.GetData(mSubTests[subListIndex].ToString(), "LL(dB)", out LL);
                            mDrivingData.GetData(mSubTests[subListIndex].ToString(), "UL(dB)", out UL);

                            // With IsBealge22HW set, Band6 rows run with IsWLAN11ACSpecial true
                            // and every other row clears it, so the flag never carries from one
                            // row to the next.
                            if (mDCboard.IsBealge22HW)
                            {
                                if (string.Equals(Supplement, "Band6"))
                                    mDCboard.IsWLAN11ACSpecial = true;
                                else
                                    mDCboard.IsWLAN11ACSpecial = false;
                            }
                            else
                            {
                                // On other hardware Band6 rows are skipped. continue in a do-while
                                // jumps to the while test, where condRepeat is still false, so the
                                // row is neither measured nor counted in the progress.
                                if (string.Equals(Supplement, "Band6"))
                                    continue;
                            }

                            if (mDCboard.IsBealge22HW)
                            {
                                // Both bounds are inclusive: InputFreq 700 here gives a 260 MHz
                                // center, while 850, or any frequency on other boards, gives 300
                                // MHz.
                                if (InputFreq >= 600 && InputFreq <= 800)  //B22 DC board
                                    freqstring = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 260); //260MHz
                                else
                                    freqstring = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 300); //300MHz
                            }
                            else
                            {
                                freqstring = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 300); //300MHz
                            }

                            mPSA.DirectIOCommands.WriteDevice(freqstring);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            // The reply overwrites freqstring, which is why the center command is
                            // rebuilt for each row.
                            mPSA.DirectIOCommands.ReadDevice(ref freqstring);
                            
                            // The analyzer is retuned first; the board then gets the input
                            // frequency, followed by the VCO and channel-switch steps.
                            mDCboard.inputfreq = (decimal)InputFreq;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                        //------------------------------------------------------------------

                            System.Threading.Thread.Sleep(10);
                            // Averaging is on only for this sweep. The *OPC? read waits for the
                            // averaged sweep, the peak marker is read, and averaging is switched
                            // off before the next row retunes.
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref freqstring);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref freqstring);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref mPSATempResult);
                            mMeasureReceivedEcNo = Convert.ToDouble(mPSATempResult);

                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref freqstring);

                            sConvertedMeasString = string.Format("{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| ", Supplement, InputFreq, "", "", "");


                            // Inclusive limits: with LL -90 and UL -60, -60.0 passes and -59.9
                            // sets Fail. Later in-limit rows do not clear it within the pass.
                            if (!(mMeasureReceivedEcNo >= LL && mMeasureReceivedEcNo <= UL))
                            {
                                Poutcome = PrimaryOutcome.Fail;
                            }

                            this.checkFlagsAndPause(subListIndex, mMeasureReceivedEcNo, "", out condRepeat, out testRepeat, out abortFlag);
                            // This check runs after the limit test, so an abort reports Error even
                            // when the same reading also failed.
                            if (AbortRequested)
                                Poutcome = PrimaryOutcome.Error;

                            Msg = string.Format("Band(string);Freq(double)");
                            // The condition name is the band and the frequency joined by a
                            // semicolon, as in Band6;700.
                            Msg = string.Format("{0};{1}", Supplement, InputFreq);

                            mMeasureReceivedRatio = mMeasureReceivedEcNo;
                            // The status service gets Warning for out-of-limit readings and
                            // Success otherwise; the Fail outcome set above is what UserRun
                            // returns.
                            if (!MiscUtils.CheckLimits(mMeasureReceivedRatio, LL, UL))
                            {
                                StatusService.UpdateConditionStatus(this, Msg, mMeasureReceivedRatio, LL, UL, CalTestStatusEnum.Warning);

                            }
                            else
                            {
                                StatusService.UpdateConditionStatus(this, Msg, mMeasureReceivedRatio, LL, UL, CalTestStatusEnum.Success);
                            }

                            //------------------------------------
                            base.IncrementProgress();
                        } while (condRepeat == true);
                    }
                }
            }while (testRepeat == true);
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
    }     //end of class DCResidualResponse
}
