/*
 * Measures non-harmonic spurs on the Amp channel for a range of output frequencies read from a CSV
 * table. At each frequency the source output is set, and the analyzer finds the carrier level. It
 * then sweeps narrow windows up to about 6 GHz and logs peaks at or above the dBc limit that are
 * not near a harmonic or a 0.5 or 1.5 multiple of the carrier. UserAssemble binds the analyzer and
 * generator; UserSetup reads the CSV, prepares the Register_Source and presets both instruments;
 * UserRun does the sweeps; UserCleanup closes the Register_Source. Every level is corrected
 * through the shared mCompensationValue field, and results are only logged.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Agilent.TMFramework.UserInterface.Activation;
using Agilent.TMFramework.UserInterface.DataVisualization;
using Agilent.TMFramework.CommonGUI;
using Agilent.TMFramework.UserInterface.DisplayElements;
using System.Threading;
using System.ComponentModel;
using Agilent.TMFramework.UserInterface.DisplayElements.HeatMap;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.ATAC.Shared;
using Agilent.TMFramework.Configuration;
using Agilent.TMFramework.UserInterface.Properties;
using Agilent.TMFramework.DataStructures;
using gnu.io;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using Agilent.SAFaultDetectives.TestLib;
using PADBTEST;

using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.DutDrivers.MBO.Interfaces;
using Agilent.Etms.Framework;
using Agilent.CalTest.ModuleCommon;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPIM9430.ModDemodAndMBESourceApplication;
using Agilent.NPIM9430.Modulator;
using Agilent.NPIM943X.Downconverter;
using System.Data.Odbc;

using Agilent.NPITestbase.CSVreadwrite;
using Agilent.Apa.Padb;
using Agilent.NPIM9430.PowerSupplyApplication;
using Agilent.NPITestbase.InstrumentControl;


using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.PGRC.Common;
using Agilent.NPIM9430.DAC;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(124,
        "Non Harmonic Spurs Data Collection -- Amp Channel",
        Agilent.CalTest.ModuleCommon.OperationTypeEnum.Characterization,
        OperationRecoverTypeEnum.None)]
    [System.ComponentModel.DesignerCategory("Code")]
    internal class NonHarmonicSpursDataCollection_Amp : M9430xPretestBase 
    {
        /// <summary>
        /// Static initializers run in textual order, so latchList must stay above latchValues,
        /// whose length is taken from it; with the empty list, latchValues has zero elements.
        /// </summary>
        private static string[] latchList = {};
        private static uint[] latchValues = new uint[latchList.Length];
        // CSV Reader
        protected Agilent.SAFaultDetectives.TestLib.CSVDrivingData mCsvData;
        /// <summary>
        /// Row keys of the driving CSV, filled in UserSetup; UserRun reads only the first key, so
        /// an empty table makes mCsvSubTests[0] throw ArgumentOutOfRangeException.
        /// </summary>
        protected ArrayList mCsvSubTests;

        /// <summary>
        /// Declared under the resource name "SA", the same name UserAssemble passes to
        /// GetSubmodule, so the two strings must stay equal.
        /// </summary>
        [ResourceAttribute(ResourceKind.HardwareDriver, "SA")]
        private IMXASpectrumAnalyzer mPXA;
        /// <summary>
        /// Declared under "SG", matching the name used for the generator lookup in UserAssemble.
        /// </summary>
        [ResourceAttribute(ResourceKind.HardwareDriver, "SG")]
        private IMXGRfSource mMXG;

        /// <summary>
        /// Both constructors only forward to the base class; the instrument fields stay null until
        /// UserAssemble runs.
        /// </summary>
        public NonHarmonicSpursDataCollection_Amp(IContainer container)
            : base(container)
        {
        }
        public NonHarmonicSpursDataCollection_Amp()
            : base()
        {
        }

        
        #region IAlgorithm Members

        /// <summary>
        /// Override this to customize the assemble that occurs before Setup.  This method is equivalent to the Assemble method in
        /// the other TMFramework like KS Manager, APD Runtime etc.
        /// </summary>
        protected override void UserAssemble()
        {
            // base.UserAssemble runs before the lookups, and each result is cast to its driver
            // interface, so a submodule of another type fails here with InvalidCastException.
            base.UserAssemble();
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
        }

       
        /// <summary>
        /// Override this to customize the setup that occurs before Run.  This method is equivalent to the Setup method in
        /// the other TMFramework like KS Manager, APD Runtime etc.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
           // The file name is fixed under the configured working directory's csv folder; UserRun
           // reads its Start, Stop, Step, SpurLimit, OutputLevel and FreqStepOfSpurSpan columns
           // from the first row.
           mCsvData = new Agilent.SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\MSO_NonHarmonicSpursDataCollection_Amp.CSV");
            mCsvSubTests = mCsvData.GetKeyDataList();
           mRegisterSource = new Register_Source();
           
           // Both board properties are assigned before Ininitial_Source is called; ProductType(1)
           // is cast straight to Register_Source.BoardVersion, and that version later decides
           // which low frequencies UserRun skips.
           mRegisterSource.IsBealge22HW = IsBealge22HW(1);
           mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)(ProductType(1));

           mRegisterSource.Ininitial_Source();

           // Sets the analyzer I/O timeout to 100000 ms, i.e. 100 s, before the preset and any
           // command that waits on a sweep.
           mPXA.DeviceTimeOutmSec = 100000;
           mPXA.MxaSystem.Preset();

           // SCPI command selecting the analyzer's external frequency reference, issued after the
           // preset.
           mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");

           // Each OperationComplete check here has an empty body: the value is read and discarded,
           // so only the query itself has any effect at these points.
           if (mPXA.MxaSystem.OperationComplete)
           {
           }

           mMXG.SourceSystem.Preset();

           if (mMXG.SourceSystem.OperationComplete)
           {
           }

           // IEEE 488.2 *RCL recalls a stored generator state; it follows the generator preset.
           mMXG.DirectIOCommands.WriteDevice("*RCL 1,1");

           if (mMXG.SourceSystem.OperationComplete)
           {
           }
           // Paired with CleanCommonPara in UserCleanup.
           InitCommonPara();
        }

        /// <summary>
        /// Override this to customize the cleanup that occurs after Run. 
        /// </summary>
        protected override void UserCleanup()
        {
           // Closes the Register_Source created in UserSetup, then calls CleanCommonPara;
           // base.UserCleanup is not called here.
           mRegisterSource.Close_Source();
           CleanCommonPara();
        }


        #endregion

        /// <summary>
        /// The abstract base class requires an implementation of the Run.  Derived classes
        /// perform their specific measurement in their implementation of
        ///     Run()
        /// </summary>
        /// <returns></returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            String sKeyName = "";
            String sTemp;
            int iStartFreq = 0, iEndFreq = 0, iStepFreq = 0;
            int spurLimit = 0;
            double spurSpan;
            int outputLevel = 0;
            double[] spurForbiddenFreqStart = new double[10];
            double[] spurForbiddenFreqStop = new double[10];
            double frequencyBase;
            double pxaAmpl, pxaFreq;
            double spurAmpl, spurFreq;
            double ForbidFreqRange = 1;
            PrimaryOutcome func_result = PrimaryOutcome.Continue;
            int k;

            sStationName = System.Windows.Forms.SystemInformation.ComputerName;

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = "TestStation: " + sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = "SN: " + mSerialNumberofBoard);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = "Title: Non Harmonic Spurs Data Collection -- Amp Channel");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = "Output Level= +5dBm   ");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = "-------------------------------------------------------------------------------------------------------------------------");
            // Column widths 20, 25, 20, 25 and 15 are the same as in the per-spur log line, so
            // each value lines up under its heading; every message is also kept in sTemp.
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = String.Format("{0,-20}{1,-25}{2,-20}{3,-25}{4,-15}", "Signal Freq(MHz)", "Signal Level(dBm)", "Spur Freq(MHz)", "Spur Level(dBc)", "Limit(dBc)"));

            ////////////////////init csv

            mCsvData.GetData(mCsvSubTests[0].ToString(), "Start(MHz)", out sKeyName);
            // Each setting is parsed with Convert.ToInt16, so it must be a whole number in
            // -32768..32767: "1.5" throws FormatException and 40000 throws OverflowException.
            iStartFreq = System.Convert.ToInt16(sKeyName);
            mCsvData.GetData(mCsvSubTests[0].ToString(), "Stop(MHz)", out sKeyName);
            iEndFreq = System.Convert.ToInt16(sKeyName);
            mCsvData.GetData(mCsvSubTests[0].ToString(), "Step(MHz)", out sKeyName);
            iStepFreq = System.Convert.ToInt16(sKeyName);
            mCsvData.GetData(mCsvSubTests[0].ToString(), "SpurLimit(dBc)", out sKeyName);
            spurLimit = System.Convert.ToInt16(sKeyName);
            mCsvData.GetData(mCsvSubTests[0].ToString(), "OutputLevel(dBm)", out sKeyName);
            outputLevel = System.Convert.ToInt16(sKeyName);
            mCsvData.GetData(mCsvSubTests[0].ToString(), "FreqStepOfSpurSpan(MHz)", out sKeyName);
            // spurSpan is a double, but it is parsed as a 16-bit integer, so a fractional span in
            // the CSV throws rather than being rounded.
            spurSpan = System.Convert.ToInt16(sKeyName);

            // Run for each frequency increment
            for (frequencyBase = iStartFreq; frequencyBase < iEndFreq; frequencyBase += iStepFreq)
            {
                // frequencyBase stops before Stop, e.g. Start 100, Stop 400, Step 100 gives 100,
                // 200 and 300 MHz. Field2AndHD2Board skips frequencies below 380 MHz and
                // Field4Board below 75 MHz; other board versions test every point.
                if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Field2AndHD2Board && frequencyBase < 380)
                {
                    continue;
                }
                if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Field4Board && frequencyBase < 75)
                {
                    continue;
                }
                
                //////freq set
                SetSourceOutAmplitude("Amp", frequencyBase, outputLevel);
                // The preset at each frequency clears the narrow-window settings left from the
                // previous frequency's spur sweeps before the carrier is measured.
                mPXA.MxaSystem.Preset();

                if (mPXA.MxaSystem.OperationComplete)
                {
                }

                // A 10 MHz span centred 0.094 MHz above the set frequency holds the carrier for
                // the peak search below.
                mPXA.Frequency.CenterFrequencyMHz = System.Convert.ToDouble(frequencyBase) + 0.094;
                mPXA.Frequency.FrequencySpanMHz = 10;

                mPXA.Amplitude.ReferenceLeveldBm = 20;

                mPXA.Sweep.RestartSweep();
                if (mPXA.MxaSystem.OperationComplete)
                {
                }

                // The highest peak in this span is taken as the carrier; its level in dBm is later
                // subtracted from every spur reading.
                mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Normal);
                pxaAmpl = System.Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Normal));
                pxaFreq = System.Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.Normal));
                // The compensation set depends on the reported reference level: 20 dBm gives set
                // 1; -60 to -10 gives set 2; -100 up to, but not including, -60 gives set 3. Any
                // other value leaves mCompensationValue from its last call. The level was just set
                // to 20, so set 1 applies here at frequencyBase MHz.
                if (mPXA.Amplitude.ReferenceLeveldBm == 20)
                {
                    GetCompensationOfPxaAndCable(1, frequencyBase, out mCompensationValue);
                }
                else if (mPXA.Amplitude.ReferenceLeveldBm >= -60 && mPXA.Amplitude.ReferenceLeveldBm <= -10)
                {
                    GetCompensationOfPxaAndCable(2, frequencyBase, out mCompensationValue);
                }
                else if (mPXA.Amplitude.ReferenceLeveldBm >= -100 && mPXA.Amplitude.ReferenceLeveldBm < -60)
                {
                    GetCompensationOfPxaAndCable(3, frequencyBase, out mCompensationValue);
                }
                // For example, a marker at 3.2 dBm with 1.1 dB compensation gives a corrected
                // carrier of 4.3 dBm.
                pxaAmpl = pxaAmpl + mCompensationValue;

                // Discrete marker mode is set once per frequency, before the window loop, and the
                // per-window settings below do not change it.
                mPXA.Marker.SetMarkerMode(MxaSaMarkers.Normal, MxaSaMarkerMode.Discrete);
                // Windows are 10 MHz wide and start at bias + ForbidFreqRange, stepping 9.9 MHz,
                // so neighbours overlap by 0.1 MHz: bias 50 covers 51–61 MHz, bias 59.9 covers
                // 60.9–70.9 MHz, and the last bias, about 5999.9, reaches about 6010.9 MHz.
                for (double bias = 50; bias < 6000; bias += 9.9)
                {
                    // Windows near the carrier are skipped. With frequencyBase 400 and spurSpan
                    // 10, bias values from 380 to 410 are skipped, about 386.6, 396.5 and 406.4.
                    // The window at 376.7 (377.7–387.7 MHz) and the one at 416.3 (417.3–427.3 MHz)
                    // are swept; neither contains 400.
                    if (frequencyBase >= bias - 10 && frequencyBase <= bias + spurSpan + 10)
                    {
                        continue;
                    }

                    mPXA.Frequency.StartFrequencyMHz = bias + ForbidFreqRange;
                    mPXA.Frequency.StopFrequencyMHz = bias + 10 + ForbidFreqRange;
                    // The bandwidth property is in MHz, so 100e-6 is 100 Hz. All these settings
                    // are reapplied for every window, and the -50 dBm reference level is what
                    // selects compensation set 2 for every spur reading.
                    mPXA.Video.ResolutionBandwidthMHz = 100e-6;
                    mPXA.Amplitude.ReferenceLeveldBm = -50;
                    mPXA.Attenuation.AttenuationdB = 0;
                    mPXA.Trace.SetDetector(MxaSaTraceNumber.Normal, MxaSaDetectors.Rms);
                    mPXA.Marker.MarkerPeakExcursiondB = 0;
                    mPXA.Marker.MarkerPeakExcursionState = OnOff.Off;
                    mPXA.Marker.MarkerThresholdState = OnOff.Off;
                    // Bands are in Hz, ±100 kHz around harmonics 1 to 10; for 400 MHz, k = 3 gives
                    // 1,199,900,000 to 1,200,100,000 Hz. They depend only on frequencyBase, so
                    // every window of one frequency gets the same bands.
                    for (k = 1; k <= 10; k++)
                    {
                        spurForbiddenFreqStart[k - 1] = frequencyBase * k * 1000000 - 100 * 1000;
                        spurForbiddenFreqStop[k - 1] = frequencyBase * k * 1000000 + 100 * 1000;
                    }
                    // For 400 MHz these give 199,900,000–200,100,000 Hz and, on the next pair,
                    // 599,900,000–600,100,000 Hz.
                    double spurForbiddenFreqStart2 = frequencyBase * 0.5 * 1000000 - 100 * 1000; //0.5倍频率
                    double spurForbiddenFreqStop2 = frequencyBase * 0.5 * 1000000 + 100 * 1000;
                    double spurForbiddenFreqStart3 = frequencyBase * 1.5 * 1000000 - 100 * 1000; //1.5倍频率
                    double spurForbiddenFreqStop3 = frequencyBase * 1.5 * 1000000 + 100 * 1000;

                    // Continuous sweep is turned off and a sweep restarted only after all window
                    // settings are in place, and before any marker is read.
                    mPXA.Sweep.InitiateContinuousSweep = OnOff.Off;
                    mPXA.Sweep.RestartSweep();
                    if (mPXA.MxaSystem.OperationComplete)
                    {
                    }

                    mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Normal);
                    spurAmpl = System.Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Normal));
                    spurFreq = System.Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.Normal));
                    // Same branches as for the carrier, but with the reference level at -50 set 2
                    // applies, looked up at the spur frequency converted from Hz to MHz.
                    if (mPXA.Amplitude.ReferenceLeveldBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, spurFreq / 1000000, out mCompensationValue);
                    }
                    else if (mPXA.Amplitude.ReferenceLeveldBm >= -60 && mPXA.Amplitude.ReferenceLeveldBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, spurFreq / 1000000, out mCompensationValue);
                    }
                    else if (mPXA.Amplitude.ReferenceLeveldBm >= -100 && mPXA.Amplitude.ReferenceLeveldBm < -60)
                    {
                        GetCompensationOfPxaAndCable(3, spurFreq / 1000000, out mCompensationValue);
                    }
                    // Spur level in dBc: a marker at -70 dBm plus 1.5 dB compensation, minus a 4.3
                    // dBm carrier, gives -72.8 dBc; the walk below starts only if this is at or
                    // above spurLimit.
                    spurAmpl = spurAmpl + mCompensationValue - pxaAmpl;
                    
                    
                    // Walks successive peaks from the highest downward until one falls below the
                    // limit, logging each that is outside the excluded bands. The walk also ends
                    // when the next-peak search leaves the marker in place.
                    while (spurAmpl >= spurLimit)
                    {
                        // The marker frequency, in Hz, is compared against the exclusion bands.
                        if ((spurFreq >= spurForbiddenFreqStart2) && (spurFreq <= spurForbiddenFreqStop2)
                            || (spurFreq >= spurForbiddenFreqStart3) && (spurFreq <= spurForbiddenFreqStop3)
                            || (spurFreq >= spurForbiddenFreqStart[0]) && (spurFreq <= spurForbiddenFreqStop[0])
                            || (spurFreq >= spurForbiddenFreqStart[1]) && (spurFreq <= spurForbiddenFreqStop[1])
                            || (spurFreq >= spurForbiddenFreqStart[2]) && (spurFreq <= spurForbiddenFreqStop[2])
                            || (spurFreq >= spurForbiddenFreqStart[3]) && (spurFreq <= spurForbiddenFreqStop[3])
                            || (spurFreq >= spurForbiddenFreqStart[4]) && (spurFreq <= spurForbiddenFreqStop[4])
                            || (spurFreq >= spurForbiddenFreqStart[5]) && (spurFreq <= spurForbiddenFreqStop[5])
                            || (spurFreq >= spurForbiddenFreqStart[6]) && (spurFreq <= spurForbiddenFreqStop[6])
                            || (spurFreq >= spurForbiddenFreqStart[7]) && (spurFreq <= spurForbiddenFreqStop[7])
                            || (spurFreq >= spurForbiddenFreqStart[9]) && (spurFreq <= spurForbiddenFreqStop[9])
                            || (spurFreq >= spurForbiddenFreqStart[8]) && (spurFreq <= spurForbiddenFreqStop[8]))
                        {
                        }
                        else
                        {
                            // The logged spur frequency is in MHz; dBc is the compensated
                            // marker level referenced to the carrier.
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = String.Format("{0,-20}{1,-25}{2,-20}{3,-25}{4,-15}", frequencyBase.ToString(), pxaAmpl.ToString(), spurFreq / 1000000, spurAmpl.ToString(), spurLimit.ToString()));
                        }

                        // The previous frequency is kept so the walk ends when SetMarkerToNextPeak
                        // finds no other peak and leaves the marker where it was.
                        double prevSpurFreq = spurFreq;
                        mPXA.Marker.SetMarkerToNextPeak(MxaSaMarkers.Normal);

                        spurAmpl = System.Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Normal));
                        spurFreq = System.Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.Normal));
                        // The break comes before compensation, so the repeated reading is neither
                        // corrected nor logged.
                        if (spurFreq == prevSpurFreq)
                        {
                            break;
                        }

                        if (mPXA.Amplitude.ReferenceLeveldBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, spurFreq / 1000000, out mCompensationValue);
                        }
                        else if (mPXA.Amplitude.ReferenceLeveldBm >= -60 && mPXA.Amplitude.ReferenceLeveldBm <= -10)
                        {
                            GetCompensationOfPxaAndCable(2, spurFreq / 1000000, out mCompensationValue);
                        }
                        else if (mPXA.Amplitude.ReferenceLeveldBm >= -100 && mPXA.Amplitude.ReferenceLeveldBm < -60)
                        {
                            GetCompensationOfPxaAndCable(3, spurFreq / 1000000, out mCompensationValue);
                        }
                        // Once corrected, a peak below spurLimit ends the walk for this window
                        // through the while condition.
                        spurAmpl = spurAmpl + mCompensationValue - pxaAmpl;
                    }
                }

            }
            // func_result is never changed from Continue, so spur findings appear only in the log
            // and do not affect the returned outcome.
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = "-------------------------------------------------------------------------------------------------------------------------");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Productional, sTemp = "Test complete!");
            return func_result;
        }

        #region Functional


        /// <summary>
        /// All four attenuator values are assigned before the single RfAtten_Write call, which is
        /// followed by a 5 ms sleep.
        /// </summary>
        private void InitATT()
        {

            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;
            mRegisterSource.RfAtten_Write();
            System.Threading.Thread.Sleep(5);
        }

        #endregion




    }
}
