/*
 * Sweeps attenuator AT38 from 0 to 31.5 dB in 0.5 dB steps, with the output switches set to 1,
 * AT31 at 0 dB, and AT32 and AT34 at 30 dB. At each setting it measures the output level over each
 * CSV row's frequency range and checks every compensated reading against that row's limits.
 * UserAssemble binds the analyzer and the generator. UserSetup loads ATT_Data_Collection_T6.csv,
 * initializes the register source, presets both instruments and calls the compensation loaders.
 * UserRun then drives the register source and reads the analyzer point by point. Any failing point
 * fails the run without stopping the sweep.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.NPITestbase.InstrumentControl;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.CalTestBase;
using Agilent.CalTest.CalTestBase.ExecutionEngines;
using Agilent.CalTest.CalTestBase.UserInteractions;
using Agilent.CalTest.AdvancedSoftOffLogging;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest;
using Agilent.ObtPhysics.ModuleDriver.Common.IO;
using Agilent.ObtPhysics.ModuleDriver.Core;
using Agilent.ObtPhysics.ModuleDriver.Interfaces;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Summary description for ATT_Data_Collection.
    /// </summary>
    [CalTestAlgorithmAttribute(121, "ATT Data Collection Table6", OperationTypeEnum.Calibration, OperationRecoverTypeEnum.RepeatPreviousStep)]
    [DesignerCategory("Code")]
    internal class ATT_Data_Collection_T6 : M9430xPretestBase
    {
        /// <summary>
        /// Filled in UserSetup; every key in mCsvSubTests is one row, and UserRun reads that row's
        /// frequency range, step and limits.
        /// </summary>
        protected SAFaultDetectives.TestLib.CSVDrivingData mCSVData;
        protected System.Collections.ArrayList mCsvSubTests;

        /// <summary>
        /// Both arrays are empty because latchValues is sized from latchList, which must therefore
        /// keep its place above it, since static initializers run in text order.
        /// </summary>
        private static String[] latchList = new String[] { };
        private static UInt32[] latchValues = new UInt32[latchList.Length];

        /// Resources ///
        [Resource(ResourceKind.Submodule, "SA")]
        private IMXASpectrumAnalyzer mPXA;

        [Resource(ResourceKind.Submodule, "SG")]
        private IMXGRfSource mMXG;

        public ATT_Data_Collection_T6(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public ATT_Data_Collection_T6()
        {
        }

        protected override void UserAssemble()
        {
            // Both submodules are looked up by the names used in the Resource attributes;
            // UserSetup talks to both, so this must run first.
            base.UserAssemble();
            // Finish getting resources
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
        }

        protected override void UserSetup()
        {
            base.UserSetup();
            // The path is fixed under the working directory's csv folder; an empty key list means
            // UserRun's outer loop does nothing.
            mCSVData = new SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\ATT_Data_Collection_T6.csv");
            mCsvSubTests = mCSVData.GetKeyDataList();
            mRegisterSource = new Register_Source();
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            // The integer from ProductType(1) is cast directly to BoardVersion; if it equals
            // neither PreProduction nor Production, no low frequencies are skipped in UserRun.
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1);
            mRegisterSource.Ininitial_Source();

            // Preset and initialize the MXG source
            mMXG.SourceSystem.Preset();
            if (mMXG.SourceSystem.OperationComplete)
            {
            }

            // Default Setup based on the calibration routine
            mMXG.DirectIOCommands.WriteDevice("*RCL 3,1"); // Recall file from internal register 3 

            // Wait for operation
            if (mMXG.SourceSystem.OperationComplete)
            {

            }
            // Preset and initialize the PXA source
            mPXA.DeviceTimeOutmSec = 100000;
            mPXA.MxaSystem.Preset();


            // Wait for operation
            if (mPXA.MxaSystem.OperationComplete)
            {

            }

            // These lists are recreated on each setup before the loaders run, and they are the
            // same lists UserCleanup clears.
            mFreqArrayOfCompensation = new List<double>();
            mCompensationValue1 = new List<double>();
            mCompensationValue2 = new List<double>();
            mCompensationValue3 = new List<double>();

            //Read Cable 2020-02-09
            GetArrayOfCompensation();
            //Read PLL_Config for adjust AT attn when magnitude lower than 0dBm 2020-02-09
            GetArrayOfPLL_AttConfig();
        }

        /// <summary>
        /// Cleans up all variables this measurement needs.
        /// </summary>
        protected override void UserCleanup()
        {
            // Close_Source runs before the lists are cleared; the lists stay allocated but empty
            // until the next UserSetup replaces them.
            mRegisterSource.Close_Source();
            mFreqArrayOfCompensation.Clear();
            mCompensationValue1.Clear();
            mCompensationValue2.Clear();
            mCompensationValue3.Clear();
        }

        /// <summary>
        /// Run function to collect the output level over the attenuator settings
        /// </summary>
        /// <param name="passParameters">An array of parameters passed to this function.</param>
        /// <returns>PrimaryOutcome.Pass if it performs all the tests correctly, or PrimaryOutcome.Fail if it doesn't.</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            string tempStr0;
            Double Out_Level;
            string Temperature;
            string ABUS_RF_DET;
            int Freq_Start, Freq_End, Freq_Step;
            Double L_Limit, U_Limit;
            // Decimal keeps each 0.5 dB addition exact, giving 0, 0.5, ..., 31.5: 64 settings,
            // with AT38_End included.
            decimal AT38_Start = 0, AT38_Step = Convert.ToDecimal(0.5), AT38_End = Convert.ToDecimal(31.5);
            PrimaryOutcome po = PrimaryOutcome.Pass;

            sStationName = SystemInformation.ComputerName;
            tempStr0 = String.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            tempStr0 = "Title: I/Q CommonMode Voltage and I/Q Offset DAC value; ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);
            tempStr0 = "AT31=0dB, AT32=AT34= 30dB; Output Channel Selection= FinalAmp.";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            tempStr0 = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            // Titles are padded left-aligned to 15, 20, 15, 15, 28, 15, 15 and 15 characters,
            // matching the data rows below.
            tempStr0 = String.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                                "Freq(MHz)", "AT38(0.5dB/step)", "RF_DET", "Temperature ", "Output Level(dBm)", "Lower limit", "Upper limit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            // The frequency range and limits read for a row hold for all 64 AT38 settings swept in
            // it.
            for (int i = 0; i < mCsvSubTests.Count; i++)

            {
                //Get Freq_start
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Start(MHz)", out tempStr0);
                // A non-numeric cell throws FormatException, and a value above 32767 throws
                // OverflowException from Convert.ToInt16.
                Freq_Start = Convert.ToInt16(tempStr0);

                mCSVData.GetData(mCsvSubTests[i].ToString(), "Stop(MHz)", out tempStr0);
                Freq_End = Convert.ToInt16(tempStr0);

                //Get Freq_step
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Step(MHz)", out tempStr0);
                // The step has to be positive, since a zero or negative step keeps Freq from ever
                // exceeding Stop.
                Freq_Step = Convert.ToInt16(tempStr0);


                //Get L_Limit
                mCSVData.GetData(mCsvSubTests[i].ToString(), "LLimit", out tempStr0);
                // These are parsed with the current culture and compared with the level after
                // compensation is added.
                L_Limit = Convert.ToDouble(tempStr0);

                //Get U_Limit
                mCSVData.GetData(mCsvSubTests[i].ToString(), "ULimit", out tempStr0);
                U_Limit = Convert.ToDouble(tempStr0);


                // After re-tuning, all four switches are set to 1 and written once per row, before
                // any attenuator write in that row.
                MSO_IQ_CM_Tune();

                mRegisterSource.Switch_U64_Num = 1;
                mRegisterSource.Switch_U65_Num = 1;
                mRegisterSource.Switch_U29_Num = 1;
                mRegisterSource.Switch_U59_Num = 1;
                mRegisterSource.RfControl_Write();  //write output change to finalAmp. Do not write this in loop

                //AT31=0
                //AT32=AT34=30
                mRegisterSource.AT31_Atten = 0;
                // AT31, AT32 and AT34 are only assigned here; no write follows until RfAtten_Write
                // inside the loop, whose first pass has AT38 = 0.
                mRegisterSource.AT32_Atten = 30;
                mRegisterSource.AT34_Atten = 30;


                // On a Production board, a row with Start 100, Stop 300 and Step 100 makes 64 x 3
                // = 192 readings, and each AT38 value is held for the whole range.
                for (decimal AT38 = AT38_Start; AT38 <= AT38_End; AT38 = AT38 + AT38_Step)//Step 0.5
                {
                    // Multiples of 0.5 convert to double exactly, so values such as 12.5 reach the
                    // register source unrounded.
                    mRegisterSource.AT38_Atten = Convert.ToDouble(AT38);
                    mRegisterSource.RfAtten_Write();
                    // 1 ms pause after each attenuator write, before the first frequency of the
                    // range is measured.
                    Thread.Sleep(1); //30 -> 1 //2020-04-01

                    for (int Freq = Freq_Start; Freq <= Freq_End; Freq = Freq + Freq_Step)
                    {
                        // Below 380 MHz on PreProduction and below 75 MHz on Production boards, a
                        // frequency is passed over with no reading and no log line, so it cannot
                        // affect po.
                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.PreProduction) && (Freq < 380))
                        {

                            continue;
                        }     //Z0 SD3 NO OutPut

                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Production) && (Freq < 75))
                        {
                            continue;
                        }   //2020-05-06 Z0 1GHz Low Output modify "continue"

                        // Tuning to Freq comes before the analyzer read below.
                        SetFreqAndAutoBand(Freq);
                        ///////////////////////////////////////////////////////

                        //Get output Level from PXA
                        //Get Level


                        Out_Level = GetAmplitudFromPXA(Freq,
                                                     0.01,
                                                     0.0001,
                                                     20);
                        // Temperature and RF_DET are taken after the level reading, at the same
                        // frequency and attenuation, and are logged as returned.
                        Temperature = GetTemperature();
                        //Get RF_DET // 2020-04-03
                        ABUS_RF_DET = GetABUS_RF_DET();



                        //Get Compensation OF DUT ABUS PXA cable (from Cable)
                        if (mPXA.Amplitude.ReferenceLeveldBm == 20) //For Self_ABUS mode
                        {
                            // The 20 passed as the reference level in the analyzer call matches
                            // this first branch. Levels from -60 to -10 dBm would select argument
                            // 2, and levels from -100 dBm up to but not including -60 dBm would
                            // select argument 3.
                            GetCompensationOfPxaAndCable(1, Freq, out mCompensationValue);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -60) && (mPXA.Amplitude.ReferenceLeveldBm <= -10))
                        {
                            GetCompensationOfPxaAndCable(2, Freq, out mCompensationValue);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -100) && (mPXA.Amplitude.ReferenceLeveldBm < -60))
                        {
                            GetCompensationOfPxaAndCable(3, Freq, out mCompensationValue);
                        }

                        // When no branch ran, the previous mCompensationValue is reused. For
                        // example, a raw reading of -12.0 dBm with 0.8 dB added gives -11.2 dBm,
                        // which is checked and logged.
                        Out_Level = Out_Level + mCompensationValue;


                        if (TestResultStatus(Out_Level, L_Limit, U_Limit) == false)
                        {
                            tempStr0 = String.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                                Freq.ToString(),
                                                AT38,
                                                ABUS_RF_DET,
                                                Temperature.ToString(),
                                                Out_Level.ToString(),
                                                L_Limit.ToString(),
                                                U_Limit.ToString(),
                                                "Fail"
                                                );
                            // po is never reset to Pass, so a single failure fails the run, but
                            // every remaining point is still measured and logged.
                            po = PrimaryOutcome.Fail;

                        }
                        else
                        {
                            tempStr0 = String.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                                Freq.ToString(),
                                                AT38,
                                                ABUS_RF_DET,
                                                Temperature.ToString(),
                                                Out_Level.ToString(),
                                                L_Limit.ToString(),
                                                U_Limit.ToString(),
                                                " "
                                                );

                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);
                    }
                }
            }

            tempStr0 = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);
            tempStr0 = "Test complete!";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            // Pass means no point in any row failed; with no CSV rows, only the header and footer
            // are written and Pass is returned.
            return po;

        }




        /// <summary>
        /// Sets ATT31,ATT32,ATT34,ATT38 all beginning from 0
        /// </summary>
        private void SetAllATTZero()
        {
            mRegisterSource.AT31_Atten = 0;
            mRegisterSource.AT32_Atten = 0;
            mRegisterSource.AT34_Atten = 0;
            mRegisterSource.AT38_Atten = 0;
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(10);
        }

        private void InitATT()
        {
            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(10);
        }

        ////Function:Get Amplitude from PXA 
        private double GetAmplitudFromPXA(double pCenterFreq, double pSpan, double pRBW, double pReferenceLeveldBm)
        {
            // At Freq 500, the analyzer uses a 20 dBm reference, a 499.5 MHz center, a 10 kHz span
            // and a 100 Hz RBW.
            mPXA.Amplitude.ReferenceLeveldBm = pReferenceLeveldBm;          //Set Reference Level
            mPXA.Frequency.CenterFrequencyMHz = pCenterFreq - 0.5;  //Set Center Frequency
            mPXA.Frequency.FrequencySpanMHz = pSpan; //Set Frequency Span
            mPXA.Video.ResolutionBandwidthMHz = pRBW;   //Set BW
            mPXA.Sweep.RestartSweep();    //Start Sweep
            if (mPXA.MxaSystem.OperationComplete) { }
            // The marker is moved to the peak only after the sweep restart and the
            // OperationComplete query. The value returned is raw, and compensation is added by
            // UserRun.
            mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Marker1); //Marker pk function
            Double tempOutLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Marker1));
            return (tempOutLevel);
        }

    }

}
