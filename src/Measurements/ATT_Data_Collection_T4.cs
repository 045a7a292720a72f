/*
 * Sweeps attenuator AT34 from 0 to 30 dB in 2 dB steps and, at each setting, measures the output
 * level over the frequency ranges in a CSV file, checking each compensated reading against that
 * row's limits. UserAssemble binds the analyzer ("SA") and the generator ("SG"). UserSetup loads
 * the CSV, builds and initializes the register source, presets both instruments and calls the two
 * compensation loaders. UserRun then drives the register source and reads the analyzer point by
 * point. UserRun and UserCleanup use the state that UserSetup creates, and a failing point fails
 * the run without stopping the sweep.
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
    [CalTestAlgorithmAttribute(120, "ATT Data Collection Table4", OperationTypeEnum.Calibration, OperationRecoverTypeEnum.RepeatPreviousStep)]
    [DesignerCategory("Code")]
    internal class ATT_Data_Collection_T4 : M9430xPretestBase
    {
        /// <summary>
        /// Loaded in UserSetup; each key in mCsvSubTests names one row whose Start(MHz), Stop(MHz),
        /// Step(MHz), LLimit and ULimit cells UserRun reads.
        /// </summary>
        protected SAFaultDetectives.TestLib.CSVDrivingData mCSVData;
        protected System.Collections.ArrayList mCsvSubTests;

        /// <summary>
        /// latchValues takes its length from latchList, so both arrays are empty; static
        /// initializers run in text order, so latchList must stay declared first.
        /// </summary>
        private static String[] latchList = new String[] { };
        private static UInt32[] latchValues = new UInt32[latchList.Length];

        /// Resources ///
        [Resource(ResourceKind.Submodule, "SA")]
        private IMXASpectrumAnalyzer mPXA;

        [Resource(ResourceKind.Submodule, "SG")]
        private IMXGRfSource mMXG;

        public ATT_Data_Collection_T4(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public ATT_Data_Collection_T4()
        {
        }

        protected override void UserAssemble()
        {
            // UserSetup uses both instruments, so this lookup by the names in the Resource
            // attributes must run before it.
            base.UserAssemble();
            // Finish getting resources
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
        }

        protected override void UserSetup()
        {
            base.UserSetup();
            // The file is read from the csv folder under the working directory; its key list sets
            // how many rows UserRun processes, and none if it is empty.
            mCSVData = new SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\ATT_Data_Collection_T4.csv");
            mCsvSubTests = mCSVData.GetKeyDataList();
            mRegisterSource = new Register_Source();
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            // ProductType(1) is cast straight to BoardVersion; a value that matches neither
            // PreProduction nor Production means UserRun skips no frequency. Both hardware flags
            // are set before Ininitial_Source is called.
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

            // New lists are created on every setup, before the two loaders below run; UserCleanup
            // clears these same lists.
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
            // Decimal keeps the 2 dB steps exact, giving 0, 2, ..., 30: 16 settings, with AT34_End
            // included.
            decimal AT34_Start = 0, AT34_Step = 2, AT34_End = Convert.ToDecimal(30.0);
            PrimaryOutcome po = PrimaryOutcome.Pass;

            sStationName = SystemInformation.ComputerName;
            tempStr0 = String.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            tempStr0 = "Title: I/Q CommonMode Voltage and I/Q Offset DAC value; ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);
            tempStr0 = "AT31=AT38=AT32=0dB; Output Channel Selection= OutputAtt.";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            tempStr0 = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            // Columns are left-aligned and padded to 15, 20, 15, 15, 28, 15, 15 and 15 characters,
            // the same widths the data rows use.
            tempStr0 = String.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                                "Freq(MHz)", "AT34(2dB/step)", "RF_DET", "Temperature ", "Output Level(dBm)", "Lower limit", "Upper limit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Engineering, tempStr0);

            // Each CSV row's frequency range and limits apply to every AT34 setting swept within
            // that row.
            for (int i = 0; i < mCsvSubTests.Count; i++)

            {
                //Get Freq_start
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Start(MHz)", out tempStr0);
                // Convert.ToInt16 throws FormatException on a non-numeric cell and
                // OverflowException for values above 32767.
                Freq_Start = Convert.ToInt16(tempStr0);

                mCSVData.GetData(mCsvSubTests[i].ToString(), "Stop(MHz)", out tempStr0);
                Freq_End = Convert.ToInt16(tempStr0);

                //Get Freq_step
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Step(MHz)", out tempStr0);
                // Step must be positive; with zero or a negative step, the frequency loop below
                // never passes Stop.
                Freq_Step = Convert.ToInt16(tempStr0);


                //Get L_Limit
                mCSVData.GetData(mCsvSubTests[i].ToString(), "LLimit", out tempStr0);
                // Parsed with the current culture; the limits are checked against the compensated
                // level, not the raw reading.
                L_Limit = Convert.ToDouble(tempStr0);

                //Get U_Limit
                mCSVData.GetData(mCsvSubTests[i].ToString(), "ULimit", out tempStr0);
                U_Limit = Convert.ToDouble(tempStr0);


                // Each row re-tunes, writes InitATT's values, sets the four switches to 0 and
                // writes them, then zeroes all attenuators. Every row therefore starts its sweep
                // with AT31, AT32, AT34 and AT38 at 0 dB.
                MSO_IQ_CM_Tune();
                InitATT();
                mRegisterSource.Switch_U64_Num = 0;
                mRegisterSource.Switch_U65_Num = 0;
                mRegisterSource.Switch_U29_Num = 0;
                mRegisterSource.Switch_U59_Num = 0;
                mRegisterSource.RfControl_Write();

                //AT34=0
                //AT32=AT31=AT38=0
                SetAllATTZero();


                // Each AT34 value is written once and held for the whole frequency range; on a
                // Production board, Start 100, Stop 300 and Step 100 give 16 x 3 = 48 readings per
                // row.
                for (decimal AT34 = AT34_Start; AT34 <= AT34_End; AT34 = AT34 + AT34_Step)
                {
                    // The other three attenuators keep the 0 dB that SetAllATTZero assigned.
                    mRegisterSource.AT34_Atten = Convert.ToDouble(AT34);
                    mRegisterSource.RfAtten_Write();
                    Thread.Sleep(1); //30 -> 1 //2020-04-01

                    for (int Freq = Freq_Start; Freq <= Freq_End; Freq = Freq + Freq_Step)
                    {
                        // Frequencies below 380 MHz on PreProduction boards, and below 75 MHz on
                        // Production boards, get no reading and no log row, so they cannot fail.
                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.PreProduction) && (Freq < 380))
                        {

                            continue;
                        }     //Z0 SD3 NO OutPut

                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Production) && (Freq < 75))
                        {
                            continue;
                        }   //2020-05-06 Z0 1GHz Low Output modify "continue"

                        // The module is tuned to Freq before the analyzer read below.
                        SetFreqAndAutoBand(Freq);
                        ///////////////////////////////////////////////////////

                        //Get output Level from PXA
                        //Get Level


                        Out_Level = GetAmplitudFromPXA(Freq,
                                                     0.01,
                                                     0.0001,
                                                     20);

                        Temperature = GetTemperature();
                        //Get RF_DET // 2020-04-03
                        ABUS_RF_DET = GetABUS_RF_DET();

                        //Get Compensation OF DUT ABUS PXA cable (from Cable)
                        if (mPXA.Amplitude.ReferenceLeveldBm == 20) //For Self_ABUS mode
                        {
                            // The analyzer call above passes 20 as the reference level, so this
                            // first branch is the one that matches. A level from -60 to -10 dBm
                            // selects argument 2, and a level from -100 dBm up to but not
                            // including -60 dBm selects argument 3.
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

                        // If no range matched, mCompensationValue keeps its previous value. For
                        // example, a raw reading of -5.2 dBm plus 1.3 dB gives -3.9 dBm, which is
                        // the value checked and logged.
                        Out_Level = Out_Level + mCompensationValue;


                        if (TestResultStatus(Out_Level, L_Limit, U_Limit) == false)
                        {
                            tempStr0 = String.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                                Freq.ToString(),
                                                AT34,
                                                ABUS_RF_DET,
                                                Temperature.ToString(),
                                                Out_Level.ToString(),
                                                L_Limit.ToString(),
                                                U_Limit.ToString(),
                                                "Fail"
                                                );
                            // Nothing sets po back to Pass, so one failing point fails the run,
                            // while the loops carry on and log every point.
                            po = PrimaryOutcome.Fail;

                        }
                        else
                        {
                            tempStr0 = String.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                                Freq.ToString(),
                                                AT34,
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

            // The result is Pass only if no point failed; an empty CSV returns Pass with only the
            // header and footer logged.
            return po;

        }


        /// <summary>
        /// Sets ATT31,ATT32,ATT34,ATT38 all beginning from 0
        /// </summary>
        private void SetAllATTZero()
        {
            // All four values are assigned, then sent with one RfAtten_Write call, followed by a 1
            // ms pause.
            mRegisterSource.AT31_Atten = 0;
            mRegisterSource.AT32_Atten = 0;
            mRegisterSource.AT34_Atten = 0;
            mRegisterSource.AT38_Atten = 0;
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(1); //30 -> 1 //2020-04-01
        }

        private void InitATT()
        {
            // AT31 and AT38 are set to 31, and AT32 and AT34 to 30, all written in one call.
            // Within each row, UserRun writes the switches next and then calls SetAllATTZero.
            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(1); //30 -> 1 //2020-04-01
        }

        ////Function:Get Amplitude from PXA 
        private double GetAmplitudFromPXA(double pCenterFreq, double pSpan, double pRBW, double pReferenceLeveldBm)
        {
            // For the UserRun call at Freq 1000, this gives a 20 dBm reference, a 999.5 MHz
            // center, a 10 kHz span and a 100 Hz RBW.
            mPXA.Amplitude.ReferenceLeveldBm = pReferenceLeveldBm;          //Set Reference Level
            mPXA.Frequency.CenterFrequencyMHz = pCenterFreq - 0.5;  //Set Center Frequency
            mPXA.Frequency.FrequencySpanMHz = pSpan; //Set Frequency Span
            mPXA.Video.ResolutionBandwidthMHz = pRBW;   //Set BW
            mPXA.Sweep.RestartSweep();    //Start Sweep
            if (mPXA.MxaSystem.OperationComplete) { }
            // The peak search follows the sweep restart and the OperationComplete query. The
            // returned level is uncompensated, and UserRun adds the compensation afterwards.
            mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Marker1); //Marker pk function
            Double tempOutLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Marker1));
            return (tempOutLevel);
        }

    }

}
