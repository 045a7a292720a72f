/*
 * Measures an MSO source board's output level across frequency sweeps read from CSV tables. It
 * does this in two passes with different RF switch and attenuator settings, logged as OutputAtt
 * and FinalAmp. UserAssemble binds the spectrum analyzer and signal generator, and UserSetup
 * builds the register source, picks board-specific CSV files, presets both instruments and creates
 * the compensation lists. UserRun reads each CSV row's start, stop, step and limits; for every
 * frequency point a marker peak read through GetAmplitudFromPXA gets a compensation value, chosen
 * by the analyzer reference level, added to it. Each point is then logged and reported to the
 * status service, and UserCleanup closes the register source and empties the compensation lists.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using System.IO.Ports;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Padb;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.TestDevices;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Registered as operation 105 under the name MSOFreqResponse, which differs from the class
    /// name.
    /// </summary>
    [CalTestAlgorithm(105, "MSOFreqResponse", OperationTypeEnum.Normal, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    class ATT_Data_Collection_T1 : M9430xPretestBase
    {
        public ATT_Data_Collection_T1(System.ComponentModel.IContainer container):base(container)
        {
        }
        public ATT_Data_Collection_T1()
        {
        }
        /// <summary>
        /// Holds whichever CSV table was loaded last: the attenuator table after UserSetup, and the
        /// amplitude table once UserRun reloads it for the second pass.
        /// </summary>
        protected CSVDrivingData mCSVData;
		/// <summary>
		/// Row keys of mCSVData; each key is one sweep segment whose Start(MHz), Stop(MHz),
		/// Step(MHz), LLimit and ULimit columns UserRun reads.
		/// </summary>
		protected ArrayList mCsvSubTests;
        static string[] latchList = new string[] { };

        static uint[] latchValues = new uint[latchList.Length];



        [Resource(ResourceKind.AnalyzerNA, "SA")]
        private IMXASpectrumAnalyzer mPXA;
        [Resource(ResourceKind.AnalyzerNA, "SG")]
        private IMXGRfSource mMXG;
        /// <summary>
        /// Resolves the instruments declared by the Resource attributes; the names "SA" and "SG"
        /// must match those attributes.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mMXG = (IMXGRfSource)this.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
        }
        protected override void UserSetup()
        {
            base.UserSetup();
            // The hardware flag and board version are assigned before Ininitial_Source runs. The
            // board version is read again later to pick the CSV files here and in UserRun and to
            // skip low frequencies in both sweeps.
            mRegisterSource = new Agilent.NPIM943X.Modulator_and_Source.Register_Source();
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1);
            mRegisterSource.Ininitial_Source();

            // M9332A boards use the Cannon20 attenuator table; every other board version uses the
            // default table.
            switch (mRegisterSource.MSOBoardVersion)
            {
                case Register_Source.BoardVersion.M9332A:
                    mCSVData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + "\\csv\\Cannon20\\MSOFreqResponseAttCannon20.csv"); 
                    break;
                default:
                    mCSVData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + "\\csv\\ATT_Data_Collection_T1att.csv");
                    break;
            }	
			// Row keys are taken once here; UserRun replaces them when it loads the amplitude
			// table.
			mCsvSubTests = mCSVData.GetKeyDataList();	
            mMXG.SourceSystem.Preset();
            if (mMXG.SourceSystem.OperationComplete)
            {
                // operation was a success
            }
            // After the preset, the generator recalls a stored instrument state with *RCL 3,1.
            mMXG.DirectIOCommands.WriteDevice("*RCL 3,1");
            if (mMXG.SourceSystem.OperationComplete)
            {
                // operation was a success
            }
            // A 100000 ms (100 s) I/O timeout is set before the analyzer preset and the external
            // reference command.
            mPXA.DeviceTimeOutmSec = 100000;
            mPXA.MxaSystem.Preset();
            mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");

            if (mPXA.MxaSystem.OperationComplete)
            {
                // operation was a success
            }

            // The frequency list and the three compensation value lists are created before
            // GetArrayOfCompensation and GetArrayOfPLL_AttConfig run, and UserCleanup clears them.
            mFreqArrayOfCompensation = new List<double>();
            mCompensationValue1 = new List<double>();
            mCompensationValue2 = new List<double>();
            mCompensationValue3 = new List<double>();

            GetArrayOfCompensation();
            GetArrayOfPLL_AttConfig();
        }
        /// <summary>
        /// Closes the register source opened in UserSetup and empties the four lists created there.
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
        /// Runs the attenuator-path sweep and then the amplitude-path sweep, logging one row per
        /// frequency point. The outcome starts as Undetermined and only ever changes to Fail, when
        /// a point falls outside the TestResultStatus limits.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            PrimaryOutcome outcome = PrimaryOutcome.Undetermined;
            
            string data;
            int tempStart;
            int tempStop;
            int tempStep;
            double tempLL;
            double tempUL;

            sStationName = System.Windows.Forms.SystemInformation.ComputerName;
            string sCommentString = string.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);

            sCommentString = "SN: " + mSerialNumberofBoard;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);
            sCommentString = "Title: I/Q CommonMode Voltage and I/Q Offset DAC value; ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);

            sCommentString = "AT31=AT38=0dB, AT32=30dB, AT34=0dB(OutputAtt)/30dB(FinalAmp)";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);

            sCommentString = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);

            sCommentString = string.Format("{0,-15}{1,-15}{2,-15}{3,-15}{4,-25}{5,-15}{6,-15}{7,-15}", "Freq(MHz)", "Output Channel", "RF_DET", "Temperature",
                                "Output Level(dBm)", "Lower limit", "Upper limit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);

            // The progress total is twice the attenuator table's row count, and each pass calls
            // IncrementProgress once per row; for example, 3 rows give 6 steps.
            SetProgressBarTotalSteps(mCsvSubTests.Count*2);
            for (int i = 0; i < mCsvSubTests.Count; i++)
            {
                // Start, Stop and Step go through Convert.ToInt16, so they must be whole numbers
                // within -32768..32767 MHz; the limits are parsed as doubles.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Start(MHz)", out data);
                tempStart = Convert.ToInt16(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Stop(MHz)", out data);
                tempStop = Convert.ToInt16(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Step(MHz)", out data);
                tempStep = Convert.ToInt16(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "LLimit", out data);
                tempLL = Convert.ToDouble(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "ULimit", out data);
                tempUL = Convert.ToDouble(data);//To get string from Cvs file.

                // For each row the IQ common-mode tune runs, and InitATT drives the attenuators to
                // high values before the path is configured.
                MSO_IQ_CM_Tune();

                InitATT();

                // Selection 0 on all four switches is the OutputAtt path; the second pass uses 1.
                mRegisterSource.Switch_U64_Num = 0;
                mRegisterSource.Switch_U65_Num = 0;
                mRegisterSource.Switch_U29_Num = 0;
                mRegisterSource.Switch_U59_Num = 0;
                mRegisterSource.RfControl_Write();

                // After SetAllATTZero, AT32 is raised again and written with a second
                // RfAtten_Write. The net state for this pass is therefore AT31, AT34 and AT38 at 0
                // dB and AT32 at 30 dB.
                SetAllATTZero();
                mRegisterSource.AT32_Atten = 30.0;
                mRegisterSource.RfAtten_Write();

                // Stop is included when Start plus a whole number of Steps lands on it; for
                // example, 100, 200, 50 visits 100, 150 and 200. Step must be positive or the loop
                // never advances.
                for (int i_temp = tempStart; i_temp <= tempStop; i_temp = i_temp + tempStep)
                {
                    // Points below a board's lower frequency are skipped without logging or
                    // reporting: 380 MHz for M9330A and 75 MHz for M9331A. For example, on M9331A
                    // with Start 50 and Step 25, 50 is skipped and 75 is measured.
                    if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.M9330A && i_temp < 380.0)
                    {
                        continue;
                    }
                    if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.M9331A && i_temp < 75.0)
                    {
                        continue;
                    }
                    SetFreqAndAutoBand((decimal)i_temp);

                    
                    // Measures with a 0.01 MHz span, a 0.0001 MHz RBW and a 20 dBm reference
                    // level.
                    double meas = GetAmplitudFromPXA(i_temp, 0.01, 0.0001, 20.0);
                    string sTemperature = GetTemperature();
                    string sRF_DET = GetABUS_RF_DET();

                    // The reference level read back from the analyzer picks the compensation set:
                    // exactly 20 dBm uses set 1, -60 to -10 dBm uses set 2, and below -60 down to
                    // -100 dBm uses set 3.
                    if (mPXA.Amplitude.ReferenceLeveldBm == 20.0)
                        GetCompensationOfPxaAndCable(1, i_temp, out mCompensationValue);
                    else if (mPXA.Amplitude.ReferenceLeveldBm >= -60.0 && mPXA.Amplitude.ReferenceLeveldBm <= -10.0)
                        GetCompensationOfPxaAndCable(2, i_temp, out mCompensationValue);
                    else if (mPXA.Amplitude.ReferenceLeveldBm >= -100.0 && mPXA.Amplitude.ReferenceLeveldBm < -60.0)
                        GetCompensationOfPxaAndCable(3, i_temp, out mCompensationValue);

                    // The compensation is added to the marker reading, so a -5.2 dBm reading with
                    // 1.3 dB compensation is logged and reported as -3.9 dBm.
                    meas += mCompensationValue;

                    // TestResultStatus decides the log text and the Fail outcome.
                    // MiscUtils.CheckLimits below decides the status sent to StatusService, with
                    // the same value and limits.
                    if (!TestResultStatus(meas, tempLL, tempUL))
                    {
                        sCommentString = string.Format("{0,-15}{1,-15}{2,-15}{3,-15}{4,-25}{5,-15}{6,-15}{7,-15}", i_temp,
                            "OutputAtt", sRF_DET, sTemperature, meas, tempLL, tempUL, "Fail"); 
                        outcome = PrimaryOutcome.Fail;
                    }
                    else
                    {
                        sCommentString = string.Format("{0,-15}{1,-15}{2,-15}{3,-15}{4,-25}{5,-15}{6,-15}{7,-15}", i_temp,
                            "OutputAtt", sRF_DET, sTemperature, meas, tempLL, tempUL, " ");
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);
                    //Write status of XML file.
                    string testName = string.Format("Freq(double);Output Channel(string)", new object[0]);
                    // Condition names take the form frequency;path, for example 1000;OutputAtt, so
                    // each point is a separate condition for each path.
                    testName = string.Format("{0};{1}", i_temp.ToString(), "OutputAtt");
                    bool limitFlag = MiscUtils.CheckLimits(meas, tempLL, tempUL);
                    StatusService.UpdateConditionStatus(this, testName, meas, tempLL, tempUL, limitFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                    
                }
                IncrementProgress();
            }

            // Loads the amplitude-path table for the second pass, again choosing the Cannon20 file
            // for M9332A boards.
            switch (mRegisterSource.MSOBoardVersion)
            {
                case Register_Source.BoardVersion.M9332A:
                    mCSVData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + "\\csv\\Cannon20\\MSOFreqResponseAmpCannon20.csv");
                    break;
                default:
                    mCSVData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + "\\csv\\ATT_Data_Collection_T1amp.csv");
                    break;
            }	
			mCsvSubTests = mCSVData.GetKeyDataList();			
	
            for (int i = 0; i < mCsvSubTests.Count; i++)
            {
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Start(MHz)", out data);
                tempStart = Convert.ToInt16(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Stop(MHz)", out data);
                tempStop = Convert.ToInt16(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "Step(MHz)", out data);
                tempStep = Convert.ToInt16(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "LLimit", out data);
                tempLL = Convert.ToDouble(data);//To get string from Cvs file.
                mCSVData.GetData(mCsvSubTests[i].ToString(), "ULimit", out data);
                tempUL = Convert.ToDouble(data);//To get string from Cvs file.

                // Selection 1 on all four switches is the FinalAmp path. Unlike the first pass, no
                // IQ tune or InitATT runs here, and every attenuator stays at 0 dB.
                mRegisterSource.Switch_U64_Num = 1;
                mRegisterSource.Switch_U65_Num = 1;
                mRegisterSource.Switch_U29_Num = 1;
                mRegisterSource.Switch_U59_Num = 1;
                mRegisterSource.RfControl_Write();

                SetAllATTZero();
                
                // Same sweep, low-frequency skips, compensation choice and reporting as the first
                // pass, labelled FinalAmp.
                for (int i_temp = tempStart; i_temp <= tempStop; i_temp = i_temp + tempStep)
                {
                    if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.M9330A && i_temp < 380.0)
                        continue;   
                    if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.M9331A && i_temp < 75.0)
                        continue; 
                    SetFreqAndAutoBand((decimal)i_temp);
                    double meas = GetAmplitudFromPXA(i_temp, 0.01, 0.0001, 20.0);
                    string sTemperature = GetTemperature();
                    string sRF_DET = GetABUS_RF_DET();

                    if (mPXA.Amplitude.ReferenceLeveldBm == 20.0)
                        GetCompensationOfPxaAndCable(1, i_temp, out mCompensationValue);
                    else if (mPXA.Amplitude.ReferenceLeveldBm >= -60.0 && mPXA.Amplitude.ReferenceLeveldBm <= -10.0)
                        GetCompensationOfPxaAndCable(2, i_temp, out mCompensationValue);
                    else if (mPXA.Amplitude.ReferenceLeveldBm >= -100.0 && mPXA.Amplitude.ReferenceLeveldBm < -60.0)
                        GetCompensationOfPxaAndCable(3, i_temp, out mCompensationValue);

                    meas += mCompensationValue;

                    if (!TestResultStatus(meas, tempLL, tempUL))
                    {
                        sCommentString = string.Format("{0,-15}{1,-15}{2,-15}{3,-15}{4,-25}{5,-15}{6,-15}{7,-15}", i_temp,
                            "FinalAmp", sRF_DET, sTemperature, meas, tempLL, tempUL, "Fail");
                        outcome = PrimaryOutcome.Fail;
                    }
                    else
                    {
                        sCommentString = string.Format("{0,-15}{1,-15}{2,-15}{3,-15}{4,-25}{5,-15}{6,-15}{7,-15}", i_temp,
                            "FinalAmp", sRF_DET, sTemperature, meas, tempLL, tempUL, " ");
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);
                    //Write status of XML file.
                    string testName = string.Format("Freq(double);Output Channel(string)", new object[0]);
                    testName = string.Format("{0};{1}", i_temp.ToString(), "FinalAmp");
                    bool limitFlag = MiscUtils.CheckLimits(meas, tempLL, tempUL);
                    StatusService.UpdateConditionStatus(this, testName, meas, tempLL, tempUL, limitFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                  
                }
                IncrementProgress();
            }
            sCommentString = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);
            sCommentString = "Test complete!";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sCommentString);
            // Returns Fail if any point in either pass failed, otherwise Undetermined.
            return outcome;
        }

        /// <summary>
        /// Sets all four attenuators to 0 dB in a single register write, then sleeps 1 ms.
        /// </summary>
        private void SetAllATTZero()
        {
            mRegisterSource.AT31_Atten = 0.0;
            mRegisterSource.AT32_Atten = 0.0;
            mRegisterSource.AT34_Atten = 0.0;
            mRegisterSource.AT38_Atten = 0.0;
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(1);
        }
        /// <summary>
        /// Sets AT31 and AT38 to 31 dB and AT32 and AT34 to 30 dB in a single register write, then
        /// sleeps 1 ms.
        /// </summary>
        private void InitATT()
        {
            mRegisterSource.AT31_Atten = 31.0;
            mRegisterSource.AT32_Atten = 30.0;
            mRegisterSource.AT34_Atten = 30.0;
            mRegisterSource.AT38_Atten = 31.0;
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(1);
        }
        /// <summary>
        /// Configures the analyzer, restarts the sweep, puts marker 1 on the peak and returns its
        /// amplitude parsed as a double. The center is placed 0.5 MHz below pCenterFreq, so a 1000
        /// MHz point is measured at a 999.5 MHz center.
        /// </summary>
        private double GetAmplitudFromPXA(double pCenterFreq, double pSpan, double pRBW, double pReferenceLeveldBm)
        {
            mPXA.Amplitude.ReferenceLeveldBm = pReferenceLeveldBm;
            mPXA.Frequency.CenterFrequencyMHz = pCenterFreq - 0.5;
            mPXA.Frequency.FrequencySpanMHz = pSpan;
            mPXA.Video.ResolutionBandwidthMHz = pRBW;
            mPXA.Sweep.RestartSweep();
            if (mPXA.MxaSystem.OperationComplete)
            {
                // operation was a success
            }
            mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.eMarker1);

            double amplitude = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.eMarker1));
            return amplitude;
        }
    }
}
