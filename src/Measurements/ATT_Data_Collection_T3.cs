/*
 * Steps the AT38 attenuator from 0 to 31 in 1-unit increments at each frequency read from a CSV
 * file, and checks that each step changes the compensated peak power on the spectrum analyzer by
 * an amount within fixed limits. UserSetup reads the CSV keys, builds Register_Source, presets
 * both instruments and prepares the compensation lists. UserRun loops over CSV rows, frequencies
 * and AT38 settings, and UserCleanup closes the source and empties the lists. Each step is written
 * as a log table row and sent to StatusService, and any failing step makes the returned outcome
 * Fail.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.Drivers.Standalone;
    using Agilent.NPIM943X.Calibration;
    using Agilent.NPIM943X.Downconverter;
    using Agilent.NPIM943X.LOnulling;
    using Agilent.NPIM943X.Modulator_and_Source;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMDeveloper.ComponentModel.Common;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.TMFramework.InstrumentIO;
    using Agilent.NPIM943X.Debug;
    using Agilent.SAFaultDetectives.TestLib;


    /// <summary>
    /// Submodule of the ATT_Data_Collection_T3 client module.
    /// This algorithm steps the AT38 attenuator and checks the power change of each step.
    /// </summary>
    [CalTestAlgorithm(
        107,
        "MSOATT2Test",
        OperationTypeEnum.Measurement,
        OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    internal class ATT_Data_Collection_T3 : M9430xPretestBase
    {
      
        /// <summary>
        ///  CSV driving data of the test.
        /// </summary>
        protected CSVDrivingData mCSVData;

        /// <summary> 
        /// Keys of the CSV sub tests.
        /// </summary>
        protected ArrayList mCsvSubTests;

        /// <summary>
        /// Analyzer driver under the "SA" key; UserAssemble fetches it again through
        /// SubmoduleService, and every power reading goes through GetAmplitudFromPXA with it.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        private IMXASpectrumAnalyzer mPXA;
        /// <summary>
        /// Signal generator driver under the "SG" key; here it is only preset and given a recall
        /// command during UserSetup.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SG")]
        private IMXGRfSource mMXG;



        /// <summary>
        /// Initializes a new instance of the ATT_Data_Collection_T3 class.
        /// </summary>
        /// <param name="container">A System.ComponentModel.IContainer that represents the container for the ATT_Data_Collection_T3.</param>
        public ATT_Data_Collection_T3(IContainer container)
            :
            base(container)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ATT_Data_Collection_T3 class.
        /// </summary>
        public ATT_Data_Collection_T3()
        {
        }


        #region Action Methods
        /// <summary>
        /// This method will be called immediately after the object is constructed.
        /// Override this method to instantiate your drivers and assemble any submodules
        /// or other drivers that are necessary for your code to successfully execute.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
            // The explicit cast throws InvalidCastException when a non-null "SA" submodule does
            // not implement IMXASpectrumAnalyzer.
            mPXA = (IMXASpectrumAnalyzer)this.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mMXG = (IMXGRfSource)this.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));

        }



        /// <summary>
        /// This method will be called after the drivers have been assembled but before the Run method.
        /// Override this method to provide instrument setup, resetting instruments state and etc.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // Each row key of this CSV is one sub-test in UserRun, read through its Start(MHz),
            // Stop(MHz), Step(MHz), LLimit and ULimit columns.
            this.mCSVData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\ATT_Data_Collection_T3.csv");
            // An empty key list leaves UserRun with nothing to measure, and it then returns Pass.
            this.mCsvSubTests = this.mCSVData.GetKeyDataList(); //fetch all the subKeys
            // UserRun and UserCleanup both use this fresh Register_Source, so UserSetup must come
            // first.
            this.mRegisterSource = new Register_Source();
            this.mRegisterSource.IsBealge22HW = this.IsBealge22HW(1);
            // The product type becomes a Register_Source.BoardVersion, which UserRun checks to
            // skip low frequencies on m9410 and m9410A boards.
            this.mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)this.ProductType(1); //m9410A(item1), m9410
            // Both hardware properties are set before Ininitial_Source is called.
            this.mRegisterSource.Ininitial_Source();
            // Preset, then an IEEE 488.2 *RCL recall; the empty ifs read OperationComplete and
            // ignore the value.
            this.mMXG.SourceSystem.Preset();
            if (mMXG.SourceSystem.OperationComplete) { }
            this.mMXG.DirectIOCommands.WriteDevice("*RCL 3,1");
            if (mMXG.SourceSystem.OperationComplete) { }
            // A 100000 ms (100 s) timeout applies to the analyzer preset and to every sweep after
            // it.
            this.mPXA.DeviceTimeOutmSec = 100000;
            this.mPXA.MxaSystem.Preset();
            // SCPI command that selects the analyzer's external frequency reference, sent after
            // the preset.
            this.mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
            if (this.mPXA.MxaSystem.OperationComplete) { }
            // The lists are created before GetArrayOfCompensation and GetArrayOfPLL_AttConfig are
            // called and are cleared in UserCleanup.
            this.mFreqArrayOfCompensation = new List<double>();
            this.mCompensationValue1 = new List<double>();
            this.mCompensationValue2 = new List<double>();
            this.mCompensationValue3 = new List<double>();
            this.GetArrayOfCompensation();
            this.GetArrayOfPLL_AttConfig();
         
          
        }

        /// <summary>
        /// This method will be called after the algorithm has completed its run method.  It will
        /// be called whether the algorithm passes, fails, or generates and exception.  Override
        /// this method to provide instrument cleanup, predictable instrument state, etc.
        /// </summary>
        protected override void UserCleanup()
        {
            // Assumes UserSetup created mRegisterSource and all four lists.
            this.mRegisterSource.Close_Source();
            this.mFreqArrayOfCompensation.Clear();
            this.mCompensationValue1.Clear();
            this.mCompensationValue2.Clear();
            this.mCompensationValue3.Clear();

        }


        /// <summary>
        /// Runs the test algorithm using passed parameters.
        /// </summary>
        /// <param name="passParameters">Parameter as object array.</param>
        /// <returns>The outcome of the core test.</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            string outPutString_log;
            string fRet;
            // The computer name goes into the inherited sStationName and opens the log.
            sStationName = System.Windows.Forms.SystemInformation.ComputerName;
            fRet = string.Format("TestStation: {0}", sStationName);
            outPutString_log = fRet;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);

            outPutString_log = "Title: I/Q CommonMode Voltage and I/Q Offset DAC value; ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);
            outPutString_log = "AT31=AT32=AT34=0dB; Output Channel Selection= OutputAtt."; 
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);
            outPutString_log = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);

            // These column widths match the two row formats below; keep all three in step.
            outPutString_log = string.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}", "Freq(MHz)", "AT38(0.5dB/step)", "RF_DET", "Temperature ", "Attenuation(dB)", "Lower limit", "Upper limit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);

            // A decimal loop from 0 to 31.5 with step 1 gives 0, 1, ..., 31 exactly, which is 32
            // AT38 settings per frequency.
            decimal Typ_AT38_WriteInitalValue = 0m;
            decimal Typ_AT38_WriteTopValue = 31.5m;
            decimal Typ_AT38_WriteStepValue = 1m;

            double CurrentAmplitude = 0.0;
            double LastAmplitude = 0.0;
            double subtraction = 0.0;


            string strtemp = "";
            string strbusrf_det = "";

            // This is set to Fail on any failing step and is never set back, so Pass requires
            // every step to pass.
            PrimaryOutcome _TestResult = PrimaryOutcome.Pass;

            int startFreq, stopFreq, stepFreq;
            int currFreq;
            double LLimit, ULimit;

            for (int j = 0; j < mCsvSubTests.Count; j++)
            {
                string sTemp = "";
                this.mCSVData.GetData(mCsvSubTests[j].ToString(), "Start(MHz)", out sTemp);
                // Convert.ToInt16 throws FormatException for empty or non-numeric text and
                // OverflowException outside -32768..32767.
                startFreq = Convert.ToInt16(sTemp);

                this.mCSVData.GetData(mCsvSubTests[j].ToString(), "Stop(MHz)", out sTemp);
                stopFreq = Convert.ToInt16(sTemp);

                this.mCSVData.GetData(mCsvSubTests[j].ToString(), "Step(MHz)", out sTemp);
                // Step(MHz) must be positive, since with 0 the frequency loop never moves on.
                stepFreq = Convert.ToInt16(sTemp);

                this.mCSVData.GetData(mCsvSubTests[j].ToString(), "LLimit", out sTemp);
                LLimit = Convert.ToDouble(sTemp);

                this.mCSVData.GetData(mCsvSubTests[j].ToString(), "ULimit", out sTemp);
                ULimit = Convert.ToDouble(sTemp);
                // The total becomes 1 for each row, and IncrementProgress is called once at the
                // end of the run.
                this.SetProgressBarTotalSteps(1); //total steps
                this.MSO_IQ_CM_Tune();
                // After InitATT writes 31/30/30/31, the switch write and SetAllATTZero leave every
                // attenuator at 0 before the sweep.
                InitATT();

                //set the switches and all the attenuators to 0.
                mRegisterSource.Switch_U64_Num = 0;
                mRegisterSource.Switch_U65_Num = 0;
                mRegisterSource.Switch_U29_Num = 0;
                mRegisterSource.Switch_U59_Num = 0;
                // Sends the four switch values set above in one write.
                mRegisterSource.RfControl_Write();
                SetAllATTZero();

                // The stop value is included: start 200, stop 600, step 200 measures 200, 400 and
                // 600 MHz.
                for (currFreq = startFreq; currFreq <= stopFreq; currFreq += stepFreq)
                {
                    // m9410 boards skip points below 380 MHz and m9410A boards skip points below
                    // 75 MHz; any other board version measures them all.
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.m9410 && currFreq < 380)) { continue; }
                    if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.m9410A && currFreq < 75) { continue; }
                    #region Perform Measurement
                    // The frequency and band are set once per frequency, ahead of the AT38 steps.
                    this.SetFreqAndAutoBand((decimal)currFreq);

                    //get the reading of Pxa    
                    for (decimal atten = Typ_AT38_WriteInitalValue; atten <= Typ_AT38_WriteTopValue; atten += Typ_AT38_WriteStepValue)
                    {
                        // Only AT38 moves here, while AT31, AT32 and AT34 stay at 0 from
                        // SetAllATTZero.
                        mRegisterSource.AT38_Atten = Convert.ToDouble(atten);
                        mRegisterSource.RfAtten_Write();
                        Thread.Sleep(1);
                        CurrentAmplitude = GetAmplitudFromPXA(currFreq, 0.01, 0.0001, 20);
                        // The temperature and RF_DET values appear only in the log row.
                        strtemp = this.GetTemperature();
                        strbusrf_det = this.GetABUS_RF_DET();

                        // The reference level selects the table: exactly 20 gives 1, -60..-10
                        // gives 2, -100 up to below -60 gives 3. GetAmplitudFromPXA has just set
                        // 20, so table 1 is used when the analyzer reports it. With no match,
                        // mCompensationValue keeps its previous value.
                        if (mPXA.Amplitude.ReferenceLeveldBm == 20)
                        { this.GetCompensationOfPxaAndCable(1, currFreq, out this.mCompensationValue); }
                        else if (mPXA.Amplitude.ReferenceLeveldBm >= -60 && mPXA.Amplitude.ReferenceLeveldBm <= -10)
                        { this.GetCompensationOfPxaAndCable(2, currFreq, out this.mCompensationValue); }
                        else if (mPXA.Amplitude.ReferenceLeveldBm >= -100 && mPXA.Amplitude.ReferenceLeveldBm < -60)
                        { this.GetCompensationOfPxaAndCable(3, currFreq, out this.mCompensationValue); }
                        CurrentAmplitude = CurrentAmplitude + this.mCompensationValue;

                        // The first step of each frequency compares a reading with itself, which
                        // gives 0 and keeps differences within one frequency.
                        if (atten == Typ_AT38_WriteInitalValue) { LastAmplitude = CurrentAmplitude; };

                        // Previous minus current, so a power drop is positive: -5.0 then -6.2
                        // gives 1.2.
                        subtraction = LastAmplitude - CurrentAmplitude;
                        LastAmplitude = CurrentAmplitude;
                        // A step of 1 gives limits of -1.5 and 3.5.
                        double LowerLimit = -2.5 + (double)Typ_AT38_WriteStepValue;
                        double UpperLimit = 2.5 + (double)Typ_AT38_WriteStepValue;

                        // TestResultStatus drives the log label and the returned outcome, and
                        // MiscUtils.CheckLimits drives the reported status.
                        if (!TestResultStatus(subtraction, LowerLimit, UpperLimit))
                        {
                            outPutString_log = string.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}", currFreq.ToString(), atten.ToString(), strbusrf_det, strtemp.ToString(), subtraction.ToString(), LowerLimit.ToString(), UpperLimit.ToString(), "Fail");
                            _TestResult = PrimaryOutcome.Fail;

                        }
                        else
                        { outPutString_log = string.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}", currFreq.ToString(), atten.ToString(), strbusrf_det, strtemp.ToString(), subtraction.ToString(), LowerLimit.ToString(), UpperLimit.ToString(), " "); }

                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);
                        string castr = string.Format("Freq(double);AT38(double)");
                        // The key has the form "frequency;AT38 setting", for example "400;12".
                        castr = string.Format("{0};{1}", currFreq.ToString(), (double)atten);
                        var isPass = MiscUtils.CheckLimits(subtraction, LowerLimit, UpperLimit);
                        StatusService.UpdateConditionStatus(this, castr, subtraction,LowerLimit, UpperLimit, isPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }
                    #endregion
                }
            }
            // Progress advances once, after all rows are done.
            this.IncrementProgress();
            outPutString_log = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);
            outPutString_log = "Test complete!";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, outPutString_log);
            return _TestResult;
        }
        #endregion Action Methods

        #region SetStateMethods

        /// <summary>
        /// Writes 0 to all four attenuators in one RfAtten_Write, then sleeps 1 ms.
        /// </summary>
        private void SetAllATTZero()
        {
            mRegisterSource.AT31_Atten = 0;
            mRegisterSource.AT32_Atten = 0;
            mRegisterSource.AT34_Atten = 0;
            mRegisterSource.AT38_Atten = 0;
            mRegisterSource.RfAtten_Write();
            System.Threading.Thread.Sleep(1);

        }
        private void InitATT()
        {
            // These starting values are replaced almost at once by SetAllATTZero in UserRun.
            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;
            mRegisterSource.RfAtten_Write();
            System.Threading.Thread.Sleep(1);
        }



        #endregion SetStateMethods

        /// <summary>
        /// Reads the peak amplitude from the spectrum analyzer.
        /// </summary>
        /// <param name="pCenterFreq"></param>
        /// <param name="pSpan"></param>
        /// <param name="pRBW"></param>
        /// <param name="pReferenceLeveldBm"></param>
        private double GetAmplitudFromPXA(double pCenterFreq, double pSpan, double pRBW, double pReferenceLeveldBm)
        {
            // All settings are applied before the sweep restart.
            mPXA.Amplitude.ReferenceLeveldBm = pReferenceLeveldBm;
            // The 0.5 MHz offset means a 400 MHz request sweeps 399.495 to 399.505 MHz.
            mPXA.Frequency.CenterFrequencyMHz = pCenterFreq - 0.5;
            mPXA.Frequency.FrequencySpanMHz = pSpan;
            mPXA.Video.ResolutionBandwidthMHz = pRBW;

            // OperationComplete is read after the restart and its value is unused, and then the
            // marker goes to the peak.
            mPXA.Sweep.RestartSweep(); if (mPXA.MxaSystem.OperationComplete) { }

            mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Mkr1);

            double peak_amplitude = System.Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Mkr1));

            return peak_amplitude;
        }

        /// <summary>
        /// Holds list of I/O latch channel names.
        /// </summary>
        private static string[] latchList = new string[] { };

        /// <summary>
        /// Holds latch values.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
    }//end of the class
}//end of namespace
