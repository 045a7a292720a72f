/*
 * Sweeps the source across eleven bands and checks the level read by a spectrum analyzer against
 * per-band limits. UserAssemble binds the analyzer. UserSetup loads SourceFilterPerformance.csv
 * for the band rows and MSOLoLevelPllConfig.csv for two parallel attenuation lists, opens the
 * register interface with its attenuators at 0 and prepares the analyzer; UserCleanup closes the
 * interface again. UserRun handles bands 1 to 6 and bands 7 to 11 in two loops. Each band is
 * selected through SetBandOfSource and given a PLL attenuation pair, and each frequency point is
 * set, read at the marker peak, compensated and logged.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using Agilent.CalTest.Common.Measurement;

using Agilent.CalTest.ModuleCommon;

using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.DataPersistence;
using Agilent.TMDeveloper.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.MfgTools.MeasUtils;

using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;

using Agilent.Etms.MeasurementDrivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Apa.MfgTools.ATEConstants;
using Agilent.SAFaultDetectives.TestLib;

using Agilent.TMFramework.DriverAbstractionLayer.ComponentModel.Interfaces;
using Agilent.TMDeveloper.ComponentModel.Common.Win.FormControls;


using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPIM943X.Debug;


using Agilent.Apa.Padb;
using Agilent.Apa.Padb.Commands;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(123, "Source Filter Performance Test -- Amp channel")]
    internal class SourceFilterPerformance : M9430xPretestBase
    {
        /// <summary>
        /// Band rows of SourceFilterPerformance.csv, read by position: rows 0 to 5 are bands 1 to 6
        /// and rows 6 to 10 are bands 7 to 11, so at least eleven rows are needed.
        /// </summary>
        protected CSVDrivingData mCsvData;
        protected ArrayList mCsvSubTests;
       
        /// <summary>
        /// Output and divider attenuation lists, filled together with one entry per row of
        /// MSOLoLevelPllConfig.csv, so index i matches across both. Entries 0 to 5 serve bands 1 to
        /// 6 and entries 6 to 15 serve frequency segments of bands 7 to 11, so the file needs at
        /// least sixteen rows.
        /// </summary>
        List<int> mOutput_Att;
        List<int> mDivider_Att;

        #region Resource
      
        /// <summary>
        /// Declared as the SA resource; UserAssemble fills it from the submodule registered under
        /// the same key.
        /// </summary>
        [Resource(ResourceKind.SA, "SA")]
        private IMXASpectrumAnalyzer mPXA = null;

        #endregion

        public SourceFilterPerformance(System.ComponentModel.IContainer container) : base(container)
        {}
        public SourceFilterPerformance() : base()
        { }

        #region ICalTestModule Members
        protected override void UserAssemble()
        {
            base.UserAssemble();
            // The cast throws if the SA submodule does not implement IMXASpectrumAnalyzer.
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
        }
        protected override void UserSetup()
        {
            base.UserSetup();

            mCsvData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\SourceFilterPerformance.csv");
            mCsvSubTests = mCsvData.GetKeyDataList();

            mOutput_Att = new List<int>();
            mDivider_Att = new List<int>();

            // For getting the values of Output_att and Divider_att 
            CSVDrivingData mCsv_LO_PLL_Config = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\MSOLoLevelPllConfig.csv");
            ArrayList keyDatas = mCsv_LO_PLL_Config.GetKeyDataList();
            string strInfo;
            // Each cell goes through Convert.ToInt16, so a non-numeric value or one outside the
            // Int16 range throws and stops setup. The config data is cleared once both lists are
            // filled.
            for (int i = 0; i < keyDatas.Count; ++i)
            {
                mCsv_LO_PLL_Config.GetData(keyDatas[i].ToString(), "Output_Att", out strInfo);
                mOutput_Att.Add((int)Convert.ToInt16(strInfo));
                mCsv_LO_PLL_Config.GetData(keyDatas[i].ToString(), "Divider_Att", out strInfo);
                mDivider_Att.Add((int)Convert.ToInt16(strInfo));
            }
            mCsv_LO_PLL_Config.Clear();

            mRegisterSource = new Register_Source();

            //set up the attenuator to 0db in amp mode
            mRegisterSource.AT31_Atten = 0;
            mRegisterSource.AT32_Atten = 0;
  
            mRegisterSource.AT34_Atten = 0;
            mRegisterSource.AT38_Atten = 0;
            // The four attenuators are assigned before Ininitial_Source is called.
            mRegisterSource.Ininitial_Source();

            // Analyzer I/O timeout of 100000 ms, i.e. 100 s.
            mPXA.DeviceTimeOutmSec = 100000;
            mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT"); //Reference Source = EXT
            InitCommonPara();
        }
        protected override void UserCleanup()
        {
            mRegisterSource.Close_Source();
            CleanCommonPara();

        }

        /// <summary>
        /// paoutcome starts as Pass and is only ever changed to Fail, so a single out-of-limit
        /// point fails the run. There is no abort or repeat handling in this sweep.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            string strInfo;

            string strLimits;

            string strTemp;
            double dbresult = 0;
            double dbcompensation = 0.0;
            int iLowFreq, iHighFreq, iStep;

            int index;
            int iIsTest;
            double dLowerLimit, dUpperLimit;
            
            PrimaryOutcome paoutcome = PrimaryOutcome.Pass;


            sStationName = SystemInformation.ComputerName;
            strTemp = String.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);

            strTemp = "SN: " + mSerialNumberofBoard;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);

            strTemp = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
            strTemp = String.Format("{0,-10}{1,-10}{2,-15}{3,-30}{4,-15}{5,-15}{6,-10}", "Band", "Freq(MHz)", "Temperature", "LO Level(dBm)", "Lower Limit", "Upper Limit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);

            //set PXA back to preset state
            mPXA.MxaSystem.Preset();
            if (mPXA.MxaSystem.OperationComplete)
            { }
            
            int j;
            // Bands 1 to 6 apply PLL attenuation entry j once per band, before the TestOrNot
            // check, so it is written even for bands that are not swept.
            for (j = 0; j < 6; j++)
            {
                mCsvData.GetData(mCsvSubTests[j].ToString(), "Start(MHz)", out strInfo);
                // Start, Stop and Step must be whole numbers within the Int16 range. A TestOrNot
                // value of exactly 1 is the only one that enables the sweep.
                iLowFreq = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "Stop(MHz)", out strInfo);
                iHighFreq = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "Step(MHz)", out strInfo);
                iStep = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "TestOrNot", out strInfo);
                iIsTest = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "LLimit", out strLimits);
                dLowerLimit = Convert.ToDouble(strLimits);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "ULimit", out strLimits);
                dUpperLimit = Convert.ToDouble(strLimits);

                SetBandOfSource(j + 1);
                SetPll_Att(mOutput_Att[j], mDivider_Att[j]);
                if (iIsTest == 1)
                {
                    // These bands sweep from 50 MHz below Start up to four times Stop, inclusive.
                    // For example, Start 100, Stop 200, Step 50 gives 50, 100, ... 800, which is
                    // sixteen points. Step must be positive for the loop to end.
                    for (index = iLowFreq - 50; index <= iHighFreq * 4; index += iStep)
                    {
                        //start sweep after all setup is done
                        SetAmplitudeWithoutAutoBand("Amp", index, 5);//Power

                        // Reference level 20, a 0.01 MHz span and a 0.0001 MHz resolution
                        // bandwidth are set on every point. The analyzer is centred 1 MHz above
                        // the frequency given to the source.
                        mPXA.Amplitude.ReferenceLeveldBm = 20;
                        mPXA.Frequency.CenterFrequencyMHz = Convert.ToDouble(index) + 1;
                        mPXA.Frequency.FrequencySpanMHz = 0.01;
                        mPXA.Video.ResolutionBandwidthMHz = 0.0001;
                        mPXA.Sweep.RestartSweep();
                        if (mPXA.MxaSystem.OperationComplete)
                        { }
                        mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Mkr1);

                        // strInfo is reused here to carry the temperature text into the log row.
                        strInfo = GetTemperature();
                        dbresult = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Mkr1));

                        // The reference level picks the compensation table: 20 selects table 1,
                        // -60 to -10 selects table 2, and -100 up to below -60 selects table 3. If
                        // the reported level matches none of these, dbcompensation keeps the
                        // previous point's value, or 0.0 on the first point.
                        if (mPXA.Amplitude.ReferenceLeveldBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, index, out dbcompensation);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -60) && (mPXA.Amplitude.ReferenceLeveldBm <= -10))
                        {
                            GetCompensationOfPxaAndCable(2, index, out dbcompensation);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -100) && (mPXA.Amplitude.ReferenceLeveldBm < -60))
                        {
                            GetCompensationOfPxaAndCable(3, index, out dbcompensation);
                        }

                        //Compensate with the factor from PXA and the cable
                        dbresult += dbcompensation;

                        //compare the result with our upper limit and lower limit
                        if (!(TestResultStatus(dbresult, dLowerLimit, dUpperLimit)))
                        {
                            // Log row columns: band number, frequency, temperature, compensated
                            // level, both limits, and Fail or blanks.
                            strTemp = String.Format("{0,-10}{1,-10}{2,-15}{3,-30}{4,-15}{5,-15}{6,-10}", "Band" + (j + 1).ToString(), index.ToString(), strInfo, dbresult.ToString(), dLowerLimit.ToString(), dUpperLimit.ToString(), "Fail");
                            paoutcome = PrimaryOutcome.Fail;
                        }
                        else
                        {
                            strTemp = String.Format("{0,-10}{1,-10}{2,-15}{3,-30}{4,-15}{5,-15}{6,-10}", "Band" + (j + 1).ToString(), index.ToString(), strInfo, dbresult.ToString(), dLowerLimit.ToString(), dUpperLimit.ToString(), "  ");
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
                    }
                }

            }

            // For bands 7 to 11, reference level, span and resolution bandwidth are set once per
            // band. The sweep runs plainly from Start to Stop, and the PLL attenuation is chosen
            // per point instead of per band.
            for (j = 6; j < 11; j++)
            {
                mCsvData.GetData(mCsvSubTests[j].ToString(), "Start(MHz)", out strInfo);
                iLowFreq = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "Stop(MHz)", out strInfo);
                iHighFreq = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "Step(MHz)", out strInfo);
                iStep = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "TestOrNot", out strInfo);
                iIsTest = Convert.ToInt16(strInfo);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "LLimit", out strLimits);
                dLowerLimit = Convert.ToDouble(strLimits);

                mCsvData.GetData(mCsvSubTests[j].ToString(), "ULimit", out strLimits);
                dUpperLimit = Convert.ToDouble(strLimits);

                SetBandOfSource(j + 1);
                if (iIsTest == 1)
                {
                    mPXA.Amplitude.ReferenceLeveldBm = 20;
                    mPXA.Frequency.FrequencySpanMHz = 0.01;
                    mPXA.Video.ResolutionBandwidthMHz = 0.0001;
                    for (index = iLowFreq; index <= iHighFreq; index += iStep)
                    {
                        //start sweep after all setup is done
                        SetAmplitudeWithoutAutoBand("Amp", index, 5);//Power

                        // Band 7 uses entry 6 below 1300 MHz, entry 7 below 1500 and entry 8 up to
                        // 6010. Band 8 switches from 9 to 10 at 2270, so 2270 MHz uses 10. Band 9
                        // switches from 11 to 12 at 3000, band 10 always uses 13, and band 11
                        // switches from 14 to 15 at 5750. Points below 150 or above 6010 keep the
                        // last pair set.
                        if (j == 6)
                        {
                            if ((index >= 150) && (index < 1300))
                            {
                                SetPll_Att(mOutput_Att[6], mDivider_Att[6]);
                            }
                            else if ((index >= 1300) && (index < 1500))
                            {
                                SetPll_Att(mOutput_Att[7], mDivider_Att[7]);
                            }
                            else if ((index >= 1500) && (index <= 6010))
                            {
                                SetPll_Att(mOutput_Att[8], mDivider_Att[8]);
                            }
                        }
                        else if (j == 7)
                        {
                            if ((index >= 150) && (index < 2270))
                            {
                                SetPll_Att(mOutput_Att[9], mDivider_Att[9]);
                            }
                            else if ((index >= 2270) && (index <= 6010))
                            {
                                SetPll_Att(mOutput_Att[10], mDivider_Att[10]);
                            }
                        }
                        else if (j == 8)
                        {
                            if ((index >= 150) && (index < 3000))
                            {
                                SetPll_Att(mOutput_Att[11], mDivider_Att[11]);
                            }
                            else if ((index >= 3000) && (index <= 6010))
                            {
                                SetPll_Att(mOutput_Att[12], mDivider_Att[12]);
                            }
                        }
                        else if (j == 9)
                        {
                            SetPll_Att(mOutput_Att[13], mDivider_Att[13]);
                        }
                        else if (j == 10)
                        {
                            if ((index >= 150) && (index < 5750))
                            {
                                SetPll_Att(mOutput_Att[14], mDivider_Att[14]);
                            }
                            else if ((index >= 5750) && (index <= 6010))
                            {
                                SetPll_Att(mOutput_Att[15], mDivider_Att[15]);
                            }
                        }


                        // The centre follows the source 1 MHz above it, as in the first loop; in
                        // this loop only the centre changes from point to point.
                        mPXA.Frequency.CenterFrequencyMHz = Convert.ToDouble(index) + 1;
                        mPXA.Sweep.RestartSweep();
                        if (mPXA.MxaSystem.OperationComplete)
                        { }

                        mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Mkr1);

                        strInfo = GetTemperature();
                        dbresult = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Mkr1));

                        // Same table choice as in the first loop, with the reference level set to
                        // 20 once per band above.
                        if (mPXA.Amplitude.ReferenceLeveldBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, index, out dbcompensation);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -60) && (mPXA.Amplitude.ReferenceLeveldBm <= -10))
                        {
                            GetCompensationOfPxaAndCable(2, index, out dbcompensation);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -100) && (mPXA.Amplitude.ReferenceLeveldBm < -60))
                        {
                            GetCompensationOfPxaAndCable(3, index, out dbcompensation);
                        }

                        //Compensate with the factor from PXA and the cable
                        dbresult += dbcompensation;                       
                       
                        //compare the result with our upper limit and lower limit
                        if (!(TestResultStatus(dbresult, dLowerLimit, dUpperLimit)))
                        {
                            strTemp = String.Format("{0,-10}{1,-10}{2,-15}{3,-30}{4,-15}{5,-15}{6,-10}", "Band" + (j + 1).ToString(), index.ToString(), strInfo, dbresult.ToString(), dLowerLimit.ToString(), dUpperLimit.ToString(), "Fail");
                            paoutcome = PrimaryOutcome.Fail;
                        }
                        else
                        {
                            strTemp = String.Format("{0,-10}{1,-10}{2,-15}{3,-30}{4,-15}{5,-15}{6,-10}", "Band" + (j + 1).ToString(), index.ToString(), strInfo, dbresult.ToString(), dLowerLimit.ToString(), dUpperLimit.ToString(), "  ");
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
                    }
                }
            }
            strTemp = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
            strTemp = String.Format("{0,-30}", "Test complete!");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);

            // Pass unless any logged point fell outside its limits.
            return (paoutcome);
        }
        /// <summary>
        /// Writes a per-band value into element 0 of the static LO2_PLL_value array, which is
        /// shared through the type, e.g. 1616 for band 8. It then applies it with
        /// LO2_PLL_Output_set and calls AutoSwitchChannel, pausing 5 ms after each. A band outside
        /// 1 to 11 leaves the value as it was but still reapplies it.
        /// </summary>
        private void SetBandOfSource(int pBand)
        {
            switch (pBand)
            {
                case 1:
                    Register_Source.LO2_PLL_value[0] = 160;
                    break;
                case 2:
                    Register_Source.LO2_PLL_value[0] = 222;
                    break;
                case 3:
                    Register_Source.LO2_PLL_value[0] = 280;
                    break;
                case 4:
                    Register_Source.LO2_PLL_value[0] = 400;
                    break;
                case 5:
                    Register_Source.LO2_PLL_value[0] = 600;
                    break;
                case 6:
                    Register_Source.LO2_PLL_value[0] = 900;
                    break;
                case 7:
                    Register_Source.LO2_PLL_value[0] = 1024;
                    break;
                case 8:
                    Register_Source.LO2_PLL_value[0] = 1616;
                    break;
                case 9:
                    Register_Source.LO2_PLL_value[0] = 2500;
                    break;
                case 10:
                    Register_Source.LO2_PLL_value[0] = 3500;
                    break;
                case 11:
                    Register_Source.LO2_PLL_value[0] = 5000;
                    break;

            }
            //set DAC value register
            mRegisterSource.LO2_PLL_Output_set();
            System.Threading.Thread.Sleep(5);
            mRegisterSource.AutoSwitchChannel();
            System.Threading.Thread.Sleep(5);          
        }

        /// <summary>
        /// The latch list is empty, so latchValues has zero length.
        /// </summary>
        private static string[] latchList = new string[] { }; // none
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion
    }
}
