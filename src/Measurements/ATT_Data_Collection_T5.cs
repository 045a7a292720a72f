/*
 * Runs an attenuator acceptance test that steps the AT34 attenuator from 0 to 30 dB in 2 dB steps
 * at each source frequency and checks the drop in measured output between neighbouring steps.
 * UserAssemble resolves the spectrum analyzer ("SA") and signal generator ("SG") before UserSetup
 * uses them. UserSetup loads the CSV rows, builds the register source, presets both instruments
 * and fills the compensation lists. UserRun walks each CSV row's frequency range and reads the
 * output with the analyzer. UserCleanup closes the register source and empties the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Measurements;
using Agilent.TMFramework.DataRequirements;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest.Measurements;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.Drivers.StandaloneExceptions;
using Agilent.Etms.MeasurementDrivers.Interfaces; 

using Agilent.NPIM943X.Modulator_and_Source;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Common;

using System.Windows.Forms;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Measurement that supports the attenuator test.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(108, "MSOATT4Test", OperationTypeEnum.AcceptanceTest, OperationRecoverTypeEnum.None)] 
    class ATT_Data_Collection_T5 : M9430xPretestBase
    {
        /// <summary>
        /// data request
        /// </summary>
        protected CSVDrivingData mCSVData;

        /// <summary>
        /// data request
        /// </summary>
        protected System.Collections.ArrayList mCsvSubTests;
        

        // Submodule(s)
        [ResourceAttribute(ResourceKind.Instrument, "SA")]
        private IMXASpectrumAnalyzer mPXA;

        // Variable definitions	
        // Submodule(s)
        [ResourceAttribute(ResourceKind.Instrument, "SG")]
        private IMXGRfSource mMXG;
        public ATT_Data_Collection_T5(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public ATT_Data_Collection_T5()
            : base()
        {
        }

        #region framework-generated code
        /// <summary>
        /// Looks up each instrument by the same resource name given in its ResourceAttribute; mPXA
        /// and mMXG stay null until this runs, so it must come before UserSetup.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();

            mPXA = (IMXASpectrumAnalyzer)this.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mMXG = (IMXGRfSource)this.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            // Each key returned by GetKeyDataList names one CSV row; UserRun reads that row's
            // "Start(MHz)", "Stop(MHz)", "Step(MHz)", "LLimit" and "ULimit" columns by key.
            mCSVData = new CSVDrivingData(ConfigurationService.WorkingDirectory +
                @"\csv\ATT_Data_Collection_T5.csv");
            mCsvSubTests = mCSVData.GetKeyDataList();

            // Instance the Register Source class, config register data and initial hardware device
            mRegisterSource = new Register_Source();
            mRegisterSource.IsBealge22HW = IsBealge22HW(1); // Check whether the MSO board version is bealge 2.2.
            // The integer from ProductType is cast to the BoardVersion enum; UserRun compares this
            // value to skip low frequencies on some board versions.
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1); // get the MSO board version
            mRegisterSource.Ininitial_Source();

            mMXG.SourceSystem.Preset();                 // Reset this MXG's settings.
            if (mMXG.SourceSystem.OperationComplete){ } // Ensure that this MXG is no longer executing
            // Recalls a stored instrument state after the preset, so the source runs with the
            // recalled settings rather than the preset defaults.
            mMXG.DirectIOCommands.WriteDevice("*RCL 3,1");
            if (mMXG.SourceSystem.OperationComplete){ } // Ensure that this MXG is no longer executing

            mPXA.DeviceTimeOutmSec = 100000;            // Initialize device timeout to 100 s
            mPXA.MxaSystem.Preset();
            // SCPI command that makes the analyzer lock to an external frequency reference.
            mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
            if (mPXA.MxaSystem.OperationComplete){ } // Ensure that this MXA is no longer executing

            // The lists must exist before GetArrayOfCompensation fills them; UserCleanup clears
            // them again.
            mFreqArrayOfCompensation = new List<double>();
            mCompensationValue1 = new List<double>();
            mCompensationValue2 = new List<double>();
            mCompensationValue3 = new List<double>();
            GetArrayOfCompensation();

            GetArrayOfPLL_AttConfig();
        }

        protected override void UserCleanup()
        {
            // Releases the register source opened by Ininitial_Source in UserSetup.
            mRegisterSource.Close_Source();
            mFreqArrayOfCompensation.Clear();
            mCompensationValue1.Clear();
            mCompensationValue2.Clear();
            mCompensationValue3.Clear();
        }
        #endregion

        /// <summary>
        /// Returns Pass unless any AT34 step at any frequency in any CSV row falls outside its
        /// limits, in which case it returns Fail. Each step is logged as a table row and reported
        /// to StatusService.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            string str;
            string str2;
            string str3;
            double amp;
            double pre_val1 = 0;
            double diff_val = 0;
            string tmpv1;
            decimal attn_value = 0;
            // Decimal keeps the step count exact: att34 takes 0, 2, 4 … 30, which is 16 settings
            // per frequency.
            const decimal step = 2M;
            const decimal max_att = 30;

            // Get start, stop. step frequency from the CSV file.
            int startFreq;
            int stopFreq;
            int stepFreq;

            double LLimit;
            double ULimit;
            // Preset the test results to "Pass".
            PrimaryOutcome uReturnOutcome = PrimaryOutcome.Pass;

            sStationName = SystemInformation.ComputerName;
            str = string.Format ("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);
            str = "Title: I/Q CommonMode Voltage and I/Q Offset DAC value; ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);
            str = "AT31=AT38=0dB, AT32=30dB; Output Channel Selection= OutputAtt.";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);
            str = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);
            str = string.Format ("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}", "Freq(MHz)", "AT34(2dB/step)", "RF_DET", "Temperature ", "Attenuation(dB)",
                "Lower limit", "Upper limit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);

            


            for (int index = 0; index < mCsvSubTests.Count; index++)
            {
                // The start and stop Frequency that was specified in csv file.
                mCSVData.GetData(mCsvSubTests[index].ToString(), "Start(MHz)", out str);
                // Convert.ToInt16 limits each CSV frequency value to the range -32768 to 32767
                // MHz; larger text throws OverflowException.
                startFreq = Convert.ToInt16(str);
                mCSVData.GetData(mCsvSubTests[index].ToString(), "Stop(MHz)", out str);
                stopFreq = Convert.ToInt16(str);
                mCSVData.GetData(mCsvSubTests[index].ToString(), "Step(MHz)", out str);
                stepFreq = Convert.ToInt16(str);
                mCSVData.GetData(mCsvSubTests[index].ToString(), "LLimit", out str);
                LLimit = Convert.ToDouble(str);
                mCSVData.GetData(mCsvSubTests[index].ToString(), "ULimit", out str);
                ULimit = Convert.ToDouble(str);

                SetProgressBarTotalSteps(1);
                        
                MSO_IQ_CM_Tune();
                // The attenuators are set to high values before the switch routing is written.
                // SetAllATTZero then sets the test state.
                InitATT();

                mRegisterSource.Switch_U64_Num = 0;
                mRegisterSource.Switch_U65_Num = 0;
                mRegisterSource.Switch_U29_Num = 0;
                mRegisterSource.Switch_U59_Num = 0;
                mRegisterSource.RfControl_Write();

                SetAllATTZero();
                // AT32 stays at 30 dB for the whole sweep while AT34 is stepped from 0 to 30 dB.
                mRegisterSource.AT32_Atten = 30;
                mRegisterSource.RfAtten_Write();
                // Stop is inclusive: with start 100, stop 500 and step 100, the loop visits 100,
                // 200, 300, 400 and 500 MHz. stepFreq must be positive for the loop to end.
                for (int i = startFreq; i <= stopFreq; i += stepFreq)
                {
                    // The E8267D board version skips frequencies below 380 MHz, and
                    // Bealge_2_0_and_version_abobe skips those below 75 MHz. Other versions test
                    // every point.
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.E8267D) && (i < 380)) { continue; } 
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Bealge_2_0_and_version_abobe) && (i < 75)) { continue; }
                    SetFreqAndAutoBand(i);
                    // attn_value is never changed, so every frequency restarts the AT34 sweep at 0
                    // dB.
                    for (decimal att34 = attn_value; att34 <= max_att; att34 += step)
                    {
                        // Select AT34 2dB step atteutator
                        mRegisterSource.AT34_Atten = Convert.ToDouble (att34);
                        mRegisterSource.RfAtten_Write();
                        System.Threading.Thread.Sleep(1);
                        // find peak amplitude at center freq
                        amp = GetAmplitudFromPXA(i, 0.01, 0.0001, -30);

                        // Get the current temperature reading without affecting the device's internally-computed temperature values.
                        string temperature = GetTemperature();
                        tmpv1 = GetABUS_RF_DET();

                        // The compensation table is chosen from the analyzer's current reference
                        // level. Because GetAmplitudFromPXA just set -30 dBm, the middle branch
                        // (-60 to -10) and table 2 apply.
                        if (mPXA.Amplitude.ReferenceLeveldBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, i, out mCompensationValue);    // ref level 20dBm
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -60) && (mPXA.Amplitude.ReferenceLeveldBm <= -10))
                        {
                            GetCompensationOfPxaAndCable(2, i, out mCompensationValue);    // ref level -50dBm
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -100) && (mPXA.Amplitude.ReferenceLeveldBm < -60))
                        {
                            GetCompensationOfPxaAndCable(3, i, out mCompensationValue);    // ref level -70dBm
                        }
                        // Adds the analyzer-and-cable compensation for this frequency so the
                        // reading refers to the source output.
                        amp += mCompensationValue;

                        // At the first AT34 setting the previous value is seeded with the current
                        // one, so diff_val is 0 there. Later it is the loss added by one 2 dB
                        // step. For example, -20.1 dBm followed by -22.0 dBm gives 1.9.
                        if (att34 == attn_value) pre_val1 = amp;
                        diff_val = pre_val1 - amp;
                        pre_val1 = amp;

                        // The window is the nominal step plus or minus 2.5 dB, so 0.5 to 4.5 dB.
                        double attenuatimLimitsLow = -2.5 + (double)step;
                        double attenuatimLimitsHigh = 2.5 + (double)step;

                        // One failing step is enough to make the whole run Fail; nothing resets
                        // uReturnOutcome to Pass.
                        if (TestResultStatus(diff_val, attenuatimLimitsLow, attenuatimLimitsHigh) == false)
                        {
                            str = string.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                i.ToString(), att34.ToString(), tmpv1, temperature, diff_val.ToString(), attenuatimLimitsLow.ToString(), attenuatimLimitsHigh.ToString(), "Fail");
                            uReturnOutcome = PrimaryOutcome.Fail;
                        }
                        else
                        {
                            str = string.Format("{0,-15}{1,-20}{2,-15}{3,-15}{4,-28}{5,-15}{6,-15}{7,-15}",
                                i.ToString(), att34.ToString(), tmpv1, temperature, diff_val.ToString(), attenuatimLimitsLow.ToString(), attenuatimLimitsHigh.ToString(), " ");
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);

                        str2 = string.Format("Freq(double);AT34(double)");
                        // Condition name is frequency and attenuation joined by a semicolon; for
                        // example, 1000 MHz at 4 dB gives "1000;4".
                        str2 = string.Format("{0};{1}", i.ToString(), (double)att34);

                        // The status service gets its own pass/fail from MiscUtils.CheckLimits
                        // with the same value and window as the logged row.
                        bool result = MiscUtils.CheckLimits(diff_val, attenuatimLimitsLow, attenuatimLimitsHigh);
                        StatusService.UpdateConditionStatus(this, str2, diff_val, attenuatimLimitsLow, attenuatimLimitsHigh, result ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }
                }
            }
            // Runs once after all CSV rows, matching the single total step set by
            // SetProgressBarTotalSteps(1) for each row.
            IncrementProgress();
            str = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);
            str = "Test complete!";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Brief, str);
            return uReturnOutcome;
        }

        /// <summary>
        /// Call this subroutine to Set All ATT value to 0
        /// </summary>
        private void SetAllATTZero()
        {
            // All four attenuator values are set first and then sent in one RfAtten_Write,
            // followed by a 1 ms pause.
            mRegisterSource.AT31_Atten = 0;
            mRegisterSource.AT32_Atten = 0;
            mRegisterSource.AT34_Atten = 0;
            mRegisterSource.AT38_Atten = 0;
            mRegisterSource.RfAtten_Write();
            System.Threading.Thread.Sleep(1);
        }

        /// <summary>
        /// Init the Att Value
        /// </summary>
        private void InitATT()
        {
            // Sets AT31 and AT38 to 31 and AT32 and AT34 to 30, then sends them in one write with
            // the same 1 ms pause as SetAllATTZero.
            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;
            mRegisterSource.RfAtten_Write();
            System.Threading.Thread.Sleep(1);
        }


        private double GetAmplitudFromPXA(double pCenterFreq, double pSpan, double pRBW, double pReferenceLeveldBm)
        {
            mPXA.Amplitude.ReferenceLeveldBm = pReferenceLeveldBm;
            // The center is placed 0.5 MHz below the requested frequency; for example, 1000 MHz
            // gives 999.5 MHz with a 0.01 MHz span.
            mPXA.Frequency.CenterFrequencyMHz = pCenterFreq - 0.5;
            mPXA.Frequency.FrequencySpanMHz = pSpan;
            mPXA.Video.ResolutionBandwidthMHz = pRBW;
            mPXA.Sweep.RestartSweep();
            // Querying OperationComplete after restarting the sweep waits for the instrument
            // before the marker is moved to the peak and read.
            if (mPXA.MxaSystem.OperationComplete){ } // Ensure that this MXA is no longer executing

            mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.MXA_SA_MARKER_ONE);
            double amp = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.MXA_SA_MARKER_ONE));
            return amp;
        }

        private static string[] latchList = { };

        /// <summary>
        /// Static field initializers run in text order, so latchList is assigned first; it is
        /// empty, which makes latchValues an array of length zero.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
    }
}
