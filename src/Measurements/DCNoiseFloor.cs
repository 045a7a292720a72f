/*
 * Measures a downconverter board's noise floor with a spectrum analyzer across one frequency sweep
 * per CSV row, each row giving band, PA state, attenuation, sweep range, average count and limits.
 * UserSetup binds the analyzer with a 60 s I/O timeout and loads the rows. UserRun presets the
 * analyzer for zero-span, averaged RMS power at 1 kHz RBW, initializes the board, then sets each
 * row's switches, channel and attenuation. At every frequency step, InputFreqCalcVCOfreq gives the
 * LO2 value, and the averaged peak is read, converted to dBm/Hz and checked against the row's
 * limits. A repeat request reruns everything from the preset.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.NPIM943X.Downconverter;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(215, "DCNoiseFloor", OperationTypeEnum.Both, OperationRecoverTypeEnum.Both)]
    [DesignerCategory("Code")]
    internal class DCNoiseFloor : M9430xPretestBase
    {
        /// <summary>
        /// Resolved from the "SA" resource; UserSetup fetches it again and extends its I/O timeout.
        /// </summary>
        [Resource(ResourceKind.MXASpecAn, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        protected Register_Analyzer mDCboard;
        private static string[] latchList = new string[] {};
        private static uint[] latchValues = new uint[latchList.Length];

        public DCNoiseFloor(IContainer container)
            : base(container)
        {
        }

        public DCNoiseFloor()
        {
        }

        #region UserSetup
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            // 60 s timeout so *OPC? can wait out sweeps that average many traces.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;
            mDCboard = new Register_Analyzer();
          
            // Create data source - LO Nulling,DCNoiseFloor Analyzer Measurements
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCNoiseFloor.csv");

            // Get the list of the configurations we will use from the CSV.
            this.mSubTests = mDrivingData.GetKeyDataList();
        }
        #endregion

        #region UserCleanup
        protected override void UserCleanup()
        {
            // Stop sweeping
            mPSA.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            // Don't forget to call your base class' function!
            base.UserCleanup();
        }
        #endregion

         #region InputFreqCalcVCOfreq
         /// <summary>
         /// Maps an input frequency in MHz and a band name to the LO2 PLL value. Band0 gives input
         /// + 1400 (100 → 1500), or input + 260 (700 → 960) on IsBealge22HW hardware for 600–800.
         /// Band1 gives input + 300, Band2 input − 300, Band3 input − 1400 and Band4 6500 − input.
         /// Band5 and every other name, Band6 included, give 7100 − input. Names compare
         /// case-sensitively, and mDCboard must exist with its hardware flag set.
         /// </summary>
         public decimal InputFreqCalcVCOfreq(decimal inputfreq, string band)
         {
             decimal IF1_Freq = new decimal(1700);
             decimal SingleLsbFreq = new decimal(300);
             // This starting value is always overwritten by one of the branches below.
             decimal inputFreq = new decimal(50);
             decimal Wcdma2100freq = new decimal(6800);


             if (string.Equals(band, "Band0"))
             {
                 if (mDCboard.IsBealge22HW && (inputfreq >= 600 && inputfreq <= 800))
                 {
                     inputFreq = (inputfreq + 260);
                 }
                 else
                    inputFreq = inputfreq + IF1_Freq - SingleLsbFreq;
             }
             else if (string.Equals(band, "Band1"))
             {
                 inputFreq = inputfreq + SingleLsbFreq;
             }
             else if (string.Equals(band, "Band2"))
             {
                 inputFreq = inputfreq - SingleLsbFreq;
             }
             else if (string.Equals(band, "Band3"))
             {
                 inputFreq = inputfreq - IF1_Freq + SingleLsbFreq;
             }
             else if (string.Equals(band, "Band4"))
             {
                 inputFreq = Wcdma2100freq - inputfreq - SingleLsbFreq;
             }
             else if (string.Equals(band, "Band5"))
             {
                 inputFreq = Wcdma2100freq - inputfreq + SingleLsbFreq;//
             }
             else
             {
                // Else Condition
                         inputFreq = Wcdma2100freq - inputfreq + SingleLsbFreq;
             }
             return inputFreq;
         }
        #endregion
    
        #region UserRun
        /// <summary>
        /// UserRun method
        /// </summary>
        /// <param name="passParameters">array of passed in variables from the test executive (can be empty if no parameters are defined)</param>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool abortFlag = false;
            bool testRepeat = false;
            int iTestOperation = this.OperationNumber;
            string strCommand, strTmp = null, command;
            double MeasPower = 0;
            int i;
            PrimaryOutcome Results_LNL;
            // Receives the marker reading separately from strTmp, which takes the *OPC? replies.
            string TxtStr = null;


            // Update the ProgressBar to match the number of steps we will be doing
            this.SetProgressBarTotalSteps(mSubTests.Count);

            string strMessage = "";

            // Main Test loop - do not exit until all measurements are complete
            // (retest on pause / abort)
            do
            {
                // Start w/ na pass/fail.  We will set this to fail if any measurements fail.
                Results_LNL = PrimaryOutcome.None;
                // Cleared at the top of each pass, so only a repeat requested during this pass
                // starts another one.
                testRepeat = false;

                // init counter
                i = 0;

                // Reset the One-Pass VSA
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");//0402
                // Zero span at 301 MHz with 1 kHz RBW, preamp on, no input attenuation and a -60
                // dBm reference level for reading low-level noise power.
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 301 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 0 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 1  kHz");
                mPSA.DirectIOCommands.WriteDevice("POW:GAIN 1");
                mPSA.DirectIOCommands.WriteDevice("POW:ATT 0");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -60 dBm");
                mPSA.DirectIOCommands.WriteDevice("POW:ATT 0");
                mPSA.DirectIOCommands.WriteDevice("POW:GAIN 1");
                // RMS averaging with the average detector, and single-sweep mode, so each
                // :INITiate:IMMediate below runs one measurement that *OPC? can wait for.
                mPSA.DirectIOCommands.WriteDevice("AVER:TYPE RMS");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:DETector AVERage");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref strTmp);

                // Set before board initialization; InputFreqCalcVCOfreq and the Band6 check below
                // also read it.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                // Open DC Board
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                // Log a Comment about the Station name
                sStationName = SystemInformation.ComputerName;
                strTmp = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);

                // Log a Comment about the test being executed.
                strTmp = string.Format("DCNoiseFloor");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);

                strTmp = String.Format("{0,-10}{1,-20}{2,-20}| {3}",
                    "Band", "PA", "Freq", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);
                strTmp = String.Format("{0,-10}{1,-20}{2,-20}| {3}",
                    "", "ON=1/OFF=0", "(MHz)", "(dBm/Hz)   (dBm/Hz)  (dBm/Hz)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);
                strTmp = String.Format("{0,-10}{1,-20}{2,-20}| {3}",
                    "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);

                // One iteration per row; every step of the row's sweep runs inside it.
                for (i = 0; i < this.mSubTests.Count; i++)
                {
                    //get data from csv file
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out string Bandstr);
                    mDrivingData.GetData(mSubTests[i].ToString(), "PA", out int PA_ON_OFF);
                    mDrivingData.GetData(mSubTests[i].ToString(), "RFAtt(dB)", out int ATT);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StartFreq(MHz)", out double startfreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StopFreq(MHz)", out double stopfreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "FreqStep(MHz)", out double sweepfreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Avg_Num", out int AVg_num);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dBm)", out double LL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dBm)", out double UL);

                    // The row's Avg_Num becomes the analyzer's average count for every point of
                    // this sweep.
                    command = string.Format(":SENSe:AVERage:COUNt {0}", AVg_num);
                    mPSA.DirectIOCommands.WriteDevice(command);
                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                    mPSA.DirectIOCommands.ReadDevice(ref strTmp);

                    //RF PA ON OFF Setting

                    if (PA_ON_OFF == 1)
                    {
                        // PA 1 sets both switch numbers to 0; any other value sets both to 1.
                        mDCboard.SW_1_Num = 0;
                        mDCboard.SW_2_Num = 0;
                        mDCboard.RfAtten_Write();
                    }
                    else
                    {
                        mDCboard.SW_1_Num = 1;
                        mDCboard.SW_2_Num = 1;
                        mDCboard.RfAtten_Write();
                    }


                    //Band Setting
                    if (mDCboard.IsBealge22HW)
                    {
                        // On IsBealge22HW hardware, Band6 sets IsWLAN11ACSpecial. On other
                        // hardware, Band6 rows are skipped, along with their progress step.
                        if (string.Equals(Bandstr, "Band6"))
                        {
                            mDCboard.IsWLAN11ACSpecial = true;
                        }
                        else
                        {
                            mDCboard.IsWLAN11ACSpecial = false;
                        }
                    }
                    else
                    {
                        if (string.Equals(Bandstr, "Band6"))
                        {
                            continue;
                        }
                    }

                    // The channel switch is chosen once per row from the sweep midpoint: 100 and
                    // 200 MHz give 150.
                    mDCboard.inputfreq = (decimal)(startfreq + stopfreq) / 2;
                    mDCboard.InputFreq_to_Channelswitch();

                    // AT1 takes the row's attenuation and is written together with the switch
                    // settings.
                    mDCboard.AT1 = (uint)ATT;
                    mDCboard.RfAtten_Write();
                    Thread.Sleep(10);

                    // Freq sweep
                    for (double freqInc = startfreq; freqInc <= stopfreq; freqInc += sweepfreq)
                    {

                        // calc LO2 Freq
                        if (mDCboard.IsBealge22HW && (freqInc >= 600 && freqInc <= 800))
                        {
                            // Pairs with the +260 branch of InputFreqCalcVCOfreq; here the choice
                            // depends only on hardware and frequency, not on the band.
                            command = string.Format(":SENSe:FREQuency:CENTer {0} MHz", (double)261);
                        }
                        else
                        {
                            command = string.Format(":SENSe:FREQuency:CENTer {0} MHz", (double)301);
                        }
                        mPSA.DirectIOCommands.WriteDevice(command);
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref strTmp);


                        // After a repeat or abort request, the remaining points and rows still run
                        // their setup but skip measuring; the outer loop then restarts or returns.
                        if (!testRepeat && !this.AbortRequested)
                        {
                            do
                            {

                                // LO2 PLL Frequency Set               
                                Register_Analyzer.LO2_PLL_value[0] = InputFreqCalcVCOfreq((decimal)freqInc, Bandstr);
                                // Retunes LO2 for this point; the 1 ms pause precedes the sweep.
                                mDCboard.LO2_PLL_Output_set();
                                Thread.Sleep(1);


                                // PSA Setting

                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                // Averaging is on only for this sweep and is switched off after
                                // the reading; *OPC? waits for all averages to finish.
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strTmp);



                                // Peak Search & Power Read

                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strTmp);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref TxtStr);
                                // Parsed with the current culture; a non-numeric reply throws.
                                MeasPower = System.Convert.ToDouble(TxtStr);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                // This *OPC? reply is read back here so that it does not reach
                                // the next read on the analyzer.
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strTmp);



                                // PSA Output
                                strMessage = string.Format("{0,-10}{1,-20}{2,-20}| ",
                                                 Bandstr, PA_ON_OFF, freqInc);



                                // Receives the raw marker reading. Afterwards 30 dB is subtracted,
                                // converting power in the 1 kHz resolution bandwidth to dBm/Hz
                                // (10·log10(1000) = 30), so -100 dBm becomes -130 dBm/Hz.
                                checkFlagsAndPause(i, MeasPower, "", out condRepeat, out testRepeat, out abortFlag);

                                if (this.AbortRequested) Results_LNL = PrimaryOutcome.Aborted;


                                // Power result calc
                                MeasPower = MeasPower - 30;



                                //TestStatus
                                if (!(MeasPower >= LL && MeasPower <= UL))
                                    Results_LNL = PrimaryOutcome.Failed;



                                strCommand = string.Format("Band(string);Preamp(double);Freq(double)");
                                // The condition key is band, PA state and frequency, so each sweep
                                // point is reported as its own condition.
                                strCommand = string.Format("{0};{1};{2}",
                                   Bandstr, PA_ON_OFF, freqInc);

                                // CheckLimits decides the status sent to the status service, while
                                // Results_LNL follows the inclusive LL/UL comparison above.
                                bool bTest = MiscUtils.CheckLimits(MeasPower, LL, UL);
                                StatusService.UpdateConditionStatus(this, strCommand, MeasPower, LL, UL, bTest ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                        } while (condRepeat);
                        }
                    }
                    // Counted once per row, not per frequency point, matching the total set from
                    // mSubTests.Count.
                    IncrementProgress();
              }

            } while (testRepeat);

            // Done!
            return Results_LNL;
        }



        #endregion

    }
}
