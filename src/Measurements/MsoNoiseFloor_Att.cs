/*
 * Runs a noise-floor measurement on the Att channel. It sets up a signal generator (mMXG) for two
 * tones and sets up the board's source registers through mRegisterSource. A spectrum analyzer
 * (mPXA) first reads the signal peak and then the noise level 11.9 MHz away from it, and both
 * readings are corrected by a cable and analyzer compensation looked up by frequency. UserAssemble
 * binds the two instruments, UserSetup loads the CSV rows and presets both instruments, UserRun
 * measures, and UserCleanup closes the register source, so they must run in that order. Rows 0 to
 * 7 are measured at their start, middle and stop frequency, and rows 8 to 13 over a stepped
 * frequency sweep. Every point is logged as a table line and reported to StatusService, and any
 * out-of-limit point turns the returned outcome to Fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using System.Runtime;


using Agilent.NPIM943X.InstrumentControl;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.NPITestbase.FTDIoperation;
using Agilent.NPIM943X.DebugAndDiagUtils;
using Agilent.NPIM943X.Flash_Utility;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.ObtPhysics.ModuleDriver.Core;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.MfgTools.ConnectControl;
using Agilent.Apa.MfgTools.FtdiUtils.Neww;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Measure Mso spur noise floor at attenuation switch on channel.
    /// </summary>
    [Agilent.CalTest.ModuleCommon.CalTestAlgorithmAttribute(110, "MSO Noise Floor Test- Att channel", OperationTypeEnum.Measurement)]
    [DesignerCategory("Code")]
    internal class MsoNoiseFloor_Att : Agilent.CalTest.Modules.M9430xPretest.Measurements.M9430xPretestBase
    {
        
        /// <summary>
        /// Filled by UserAssemble from the submodule named "SA"; every analyzer setting, sweep,
        /// marker move and marker read in UserRun goes through this field.
        /// </summary>
        [Resource(ResourceKind.Submodule, "SA")]
        private ISpectrumAnalyzer mPXA;
        /// <summary>
        /// Filled by UserAssemble from the submodule named "SG"; it receives the preset, recall,
        /// two-tone and modulation attenuation commands, mostly as raw SCPI strings.
        /// </summary>
        [Resource(ResourceKind.Submodule, "SG")]
        private IMXGRfSource mMXG;
        

        /// <summary>
        /// Created in UserSetup from the CSV file; UserRun reads every cell through it, so
        /// UserSetup must have run before UserRun.
        /// </summary>
        protected CSVDrivingData mCsvData_NoiseFloor;
        /// <summary>
        /// Row keys of the CSV in list order; the position in this list is the subTestIndex that
        /// UserRun maps to blocks, 0 to 7 to the three-point block and 8 to 13 to the sweep block.
        /// </summary>
        protected ArrayList mSubTests_NoiseFloor;


        /// <summary>
        /// Constructor for a device which implements IModuleAlgorithm
        /// </summary>
        public MsoNoiseFloor_Att(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Constructor for an abstract device which defers IModuleAlgorithm implementation to a derived class
        /// </summary>
        public MsoNoiseFloor_Att()
        {
        }

        /// <summary>
        /// The user overrides this method to provide initialization code run when the module code is assembled.
        /// Service requests for a test module won't do anything yet at this point so instrument communication
        /// is not possible.
        /// </summary>
        protected override void UserAssemble()
        {
            // Runs the base assembly first, then looks up the two instruments; no instrument I/O
            // happens here.
            base.UserAssemble();
            // Looks the analyzer up by the same "SA" name as its Resource attribute; the explicit
            // cast throws InvalidCastException if the returned submodule does not implement
            // ISpectrumAnalyzer.
            mPXA = (ISpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(ISpectrumAnalyzer));
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
            
        }

        /// <summary>
        /// The user overrides this method to provide initialization code run when the test that calls
        /// this version of AlgorithmSetup is executed. Service requests can be made at this point
        /// and instrument communication is possible.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            //Initial the csvdata
            mCsvData_NoiseFloor = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\MsoNoiseFloor_Att.csv");

            // GetKeyDataList gives one entry per CSV row; UserRun turns each entry back into a
            // string with ToString to address cells by row key and column title.
            mSubTests_NoiseFloor = mCsvData_NoiseFloor.GetKeyDataList();



            //Trigger for Leakage Test.
            mRegisterSource = new Register_Source();
            // Both board properties are set on the new Register_Source before Ininitial_Source is
            // called; the ProductType result is cast straight to Register_Source.BoardVersion,
            // which UserRun compares with EXD and EXE to skip rows.
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)this.ProductType(1);
            // Opened once per setup; UserCleanup closes it again with Close_Source.
            mRegisterSource.Ininitial_Source();

            //Set source default param
            //Preset Source make sure default param avalible.
            mMXG.SourceSystem.Preset();
            if (!mMXG.SourceSystem.OperationComplete) { }

            // *RCL is the IEEE 488.2 recall-state command; it is sent after the preset, so the
            // recalled state replaces the preset defaults before the two-tone setup is applied on
            // top of it.
            mMXG.DirectIOCommands.WriteDevice("*RCL 1,1");
            if (!mMXG.SourceSystem.OperationComplete) { }

            //Set 2 tone.
            mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:SETup ""TWO_TONE@MTONE""");
            if (!mMXG.SourceSystem.OperationComplete) { }

            //Set the status on
            mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB on");
            if (!mMXG.SourceSystem.OperationComplete) { }

            //We configure PXA module dirver.      
            mPXA.TimeOut_ms = 100000;
            // Preset clears earlier analyzer settings; the 100000 ms (100 s) timeout written just
            // before is in force for it and for the long averaged sweeps in UserRun.
            mPXA.Preset();
            mPXA.InternalReferenceState = false;

            //We need wait this command complete.
            while (!mPXA.OperationComplete()) ;
            // Reached only after OperationComplete returns true, because the loop above polls with
            // no delay and no limit; InitCommonPara from the base class runs with both instruments
            // configured, and UserCleanup later calls CleanCommonPara.
            InitCommonPara();
            
        }

        /// <summary>
        /// The user overrides this method to provide cleanup code run when the test that calls
        /// this version of AlgorithmCleanup is executed. Service requests are still possible at
        /// this point and instrument communication is possible but cleanup code should not change
        /// instrument states.
        /// </summary>
        protected override void UserCleanup()
        {
            // Closes the register source opened by Ininitial_Source in UserSetup before the base
            // common parameters are cleaned.
            mRegisterSource.Close_Source();
            CleanCommonPara();
        }


        /// <summary>
        /// Main test execution method
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters) // IModuleAlgorithm Member - ...
        {
            string tmpStr;
            string invalue;
            string resultString;


            double[] compensationValue = new double[11];

            // Parallel lists indexed by CSV row: item i of every list belongs to row key
            // mSubTests_NoiseFloor[i]. Frequencies are whole MHz and output levels whole numbers
            // as parsed below.
            List<int> laudStartedList = new List<int>();
            List<int> laudStopedList = new List<int>();
            List<int> laudMiddleList = new List<int>();
            List<int> laudStepList = new List<int>();
            List<int> outputStartedList = new List<int>();
            List<int> outputStopedList = new List<int>();
            List<int> outputStepList = new List<int>();
            List<double> ulimitList = new List<double>();
            List<double> llimitList = new List<double>();

            // Starts at Pass and is only ever assigned Fail afterwards; this is the value UserRun
            // returns.
            PrimaryOutcome resultPrimaryOutcome = PrimaryOutcome.Pass;

            //Assume that one pass then one fail will fail the whole test, which is the desired behavior.
            int subTestIndex;


            // One step in total; IncrementProgress at the end fills it only after every block has
            // finished.
            this.SetProgressBarTotalSteps(1);

            // Reads every row of the CSV, not only the 14 used below. A cell that is not an
            // integer in Int16 range (-32768 to 32767) makes Convert.ToInt16 throw before any
            // measurement. Fewer than 14 rows make the index lookups below throw
            // ArgumentOutOfRangeException.
            for (subTestIndex = 0; subTestIndex < mSubTests_NoiseFloor.Count; subTestIndex++)
            {
                // Read parameter of frequency(start, stop, step).
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "Start(MHz)", out invalue);
                laudStartedList.Add(Convert.ToInt16(invalue));
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "Stop(MHz)", out invalue);
                laudStopedList.Add(Convert.ToInt16(invalue));
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "MiddleFreq(MHz)", out invalue);
                laudMiddleList.Add(Convert.ToInt16(invalue));
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "FreqStep(MHz)", out invalue);
                laudStepList.Add(Convert.ToInt16(invalue));
                // Read parameter of amplitude("+10dBm","-20dBm","-50dBm").
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "StartOutputLevel", out invalue);
                outputStartedList.Add(Convert.ToInt16(invalue));
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "StopOutputLevel", out invalue);
                outputStopedList.Add(Convert.ToInt16(invalue));
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "OutputLevelStep", out invalue);
                outputStepList.Add(Convert.ToInt16(invalue));
                // Read Limit parameter.
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "LLimit", out invalue);
                llimitList.Add(Convert.ToDouble(invalue));
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[subTestIndex].ToString(), "ULimit", out invalue);
                ulimitList.Add(Convert.ToDouble(invalue));
            }

            // Station name, board serial number and a title are logged ahead of the table so each
            // block of results can be traced to its station and board.
            sStationName = System.Windows.Forms.SystemInformation.ComputerName;
            tmpStr = string.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);

            tmpStr = "SN: " + mSerialNumberofBoard;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);

            
            tmpStr = "Title: MSO Noise Floor Test - Att channel ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);

            tmpStr = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);
            // Header of the result table; every data line below uses the same format string with
            // the same left-aligned widths (10, 15, 15, 28, 20, 10, 10, 10), so the columns line
            // up.
            tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", "Freq(MHz)", "Nominal Level","Temperature", "Real Singal(dBm)", "Noise Floor(dBm)", "LLimit", "ULimit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);


            // Rows 0 to 7 follow the three-point scheme: each row runs the same level sweep at its
            // start, middle and stop frequency. The count 8 is fixed and does not depend on how
            // many rows the CSV has.
            for (subTestIndex = 0; subTestIndex < 8; subTestIndex++)
            {
#region --1db attenat* Att Channle --      
                // Output levels go down: the loop adds OutputLevelStep and runs while the level is
                // at least StopOutputLevel, so the step must be negative. Example: start 10, stop
                // -50, step -30 gives 10, -20 and -50. With start below stop the loop body never
                // runs.
                for (int amplitudeIndex = outputStartedList[subTestIndex]; amplitudeIndex >= outputStopedList[subTestIndex];amplitudeIndex += outputStepList[subTestIndex])
                {

//When DUT is EXD, The Cover Do not fit to frequency band 380MHz ~ 3.8GHz (Through Channel.
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXD) && laudStartedList[subTestIndex] < 380)
                    { continue; }
                    else if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXE) && laudStartedList[subTestIndex] < 75)
                    { continue; }
                    // Reached only when the board version allows the row: EXD boards skip rows
                    // whose start is below 380 MHz, and EXE boards skip rows below 75 MHz. The
                    // continue still advances the level, so every level of such a row is skipped.
                    // The source then gets 24.4 dB of modulation attenuation for the signal
                    // reading.
                    mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
                  
                    // Passes the channel name "Att", the row's start frequency in MHz and the
                    // current level to SetSourceOutAmplitude before the analyzer is preset for
                    // this point.
                    SetSourceOutAmplitude("Att", laudStartedList[subTestIndex], amplitudeIndex);

                    //We should reset the pxa,and then it will have default param
                    mPXA.Preset();
                    while (!mPXA.OperationComplete());

                    // 020 is the decimal value 20, because C# has no octal literals; a 20 dBm
                    // reference level is what leads the compensation chain below to table 1.
                    mPXA.ReferenceLevel_dBm = 020;
                    // The signal is read 1 MHz above the row frequency in a 1 MHz span; for a 400
                    // MHz row that is a 400.5 to 401.5 MHz window centred on 401 MHz.
                    mPXA.Frequency_MHz = laudStartedList[subTestIndex] + 1;
                    mPXA.FrequencySpan_MHz = 1;

                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete());

                    // Runs after the wait for the restarted sweep, so the peak search works on the
                    // new trace; MarkerRead then returns the peak level.
                    mPXA.MarkerToPeak();

                    // Measure the single power
                    double ratherPower = mPXA.MarkerRead();

                    //Calibration signal is measured by +20dBm
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        // With the reference level just written as 20 dBm, this first branch picks
                        // table 1 when the analyzer reads that value back.
                        // GetCompensationOfPxaAndCable writes its result to mCompensationValue; if
                        // no branch matches, the value from the previous call stays in place.
                        GetCompensationOfPxaAndCable(1, laudStartedList[subTestIndex], out mCompensationValue);

                    }
                    else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        // In this signal chain -60 dBm falls into table 2 because the test is >=
                        // -60; the noise-floor chain further down sends -60 dBm to table 3
                        // instead.
                        GetCompensationOfPxaAndCable(2, laudStartedList[subTestIndex], out mCompensationValue);


                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                    {
                        GetCompensationOfPxaAndCable(3, laudStartedList[subTestIndex], out mCompensationValue);

                    }

                    // The compensation in dB is added to the raw peak: a peak of 8.2 dBm with 1.8
                    // dB gives 10.0 dBm. This value is logged as the real signal and used in the
                    // result key.
                    ratherPower += mCompensationValue;




                    // Measure Noise floor. 50dB RF path attenuator
                    mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");

                    // After the source attenuation rises to 50.0 dB, the analyzer is retuned 11.9
                    // MHz above the signal centre: a 400 MHz row gives 400 + 11.9 + 1 = 412.9 MHz.
                    // There is no preset here, so settings not written below carry over from the
                    // signal reading.
                    mPXA.Frequency_MHz = laudStartedList[subTestIndex] + 11.9 + 1;
                    // A -60 dBm reference level, preamplifier on and 0 dB input attenuation set
                    // the analyzer up for low levels; the -60 value also selects table 3 in the
                    // compensation chain below.
                    mPXA.ReferenceLevel_dBm = -60;
                    mPXA.PreampOnState = true;
                    // 0.01 MHz is a 10 kHz span and 0.0001 MHz a 100 Hz resolution bandwidth,
                    // averaged over 50 sweeps; RestartMeasurement below starts this averaged
                    // sweep, and the loop after it waits until it is complete.
                    mPXA.FrequencySpan_MHz = 0.01;
                    mPXA.ResolutionBandwidth_MHz = 0.0001;
                    mPXA.NumAverages = 50;

                    mPXA.Attenuation_dB = 0;



                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) ;

                    // Frequency_MHz is in MHz while the marker position is given in Hz, hence the
                    // factor 10^6: 412.9 MHz puts the marker at 412,900,000 Hz, the span centre
                    // rather than a peak.
                    mPXA.MarkerToXPosition(mPXA.Frequency_MHz * Math.Pow(10, 6));

                    // 20 dB is subtracted from the marker level before compensation: a reading of
                    // -110 dBm with 1.5 dB of compensation ends as -110 - 20 + 1.5 = -128.5 dBm.
                    double noiseFloor = mPXA.MarkerRead() - 20;

                    //Calibration signal is measured by +20dBm
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        // The reference level is now -60 dBm, which the second branch excludes (>
                        // -60) and the third includes (<= -60), so table 3 is used. Here the
                        // frequency comes from the marker x position, divided by 10^6 to turn Hz
                        // back into MHz.
                        GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                    }
                    else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);


                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                    {
                        GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                    }

                    // The corrected noise floor is the value checked against the row's limits and
                    // reported to StatusService; the signal power is only logged and placed in the
                    // result key.
                    noiseFloor += mCompensationValue;


                    #region//Temperature

                    // Read anew for every point, so a long run logs the temperature at which each
                    // level was measured.
                    string Temp = GetTemperature();
                    #endregion

                    //Output Spur Test Limit
                    if (!TestResultStatus(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]))
                    {
                        // Failing points carry "Fail" in the last column and passing points a
                        // blank; both kinds of line give frequency, level, temperature, signal,
                        // noise floor and limits in the header's column order.
                        tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", laudStartedList[subTestIndex], amplitudeIndex.ToString(), Temp,ratherPower.ToString(),noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], "Fail");
                        // Once set, Fail is never reset, so later passing points cannot bring the
                        // outcome back to Pass.
                        resultPrimaryOutcome = PrimaryOutcome.Fail;
                    }
                    else
                    {
                        tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", laudStartedList[subTestIndex], amplitudeIndex.ToString(), Temp,ratherPower.ToString(), noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], " "); ;
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);


                    resultString = string.Format("Freq(double);OutputLevel(int);RealSingal(double)");
                    // The condition name is "frequency;level;signal power", e.g. "400;10;9.7", so
                    // each frequency and level pair gets its own status entry while the noise
                    // floor is the value checked.
                    resultString = string.Format("{0};{1};{2}", laudStartedList[subTestIndex], amplitudeIndex, ratherPower);

                    bool isTestPassed;
                    // The status sent to StatusService comes from CheckLimits, while the log line
                    // and the overall outcome come from TestResultStatus; both get the same noise
                    // floor and the row's lower and upper limits.
                    isTestPassed = Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]);

                    StatusService.UpdateConditionStatus(this, resultString, noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex], isTestPassed ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                }
#endregion

#region --Zero attenat  Att Channle --      
                // Same sequence as the block above, but the source, the signal reading, the
                // compensation, the log and the result key use the row's middle frequency; noise
                // is again read 11.9 MHz above the signal.
                for (int amplitudeIndex = outputStartedList[subTestIndex]; amplitudeIndex >= outputStopedList[subTestIndex];amplitudeIndex += outputStepList[subTestIndex])
                {

//When DUT is EXD, The Cover Do not fit to frequency band 380MHz ~ 3.8GHz (Through Channel.
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXD) && laudStartedList[subTestIndex] < 380)
                    { continue; }
                    else if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXE) && laudStartedList[subTestIndex] < 75)
                    { continue; }
                    mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
        
                    // The middle frequency takes the place of the start frequency here and in
                    // every later step of this block. The EXD and EXE skip test above still looks
                    // at the start frequency, so a skipped row loses its middle point as well.
                    SetSourceOutAmplitude("Att", laudMiddleList[subTestIndex], amplitudeIndex);

                    //We should reset the pxa,and then it will have default param
                    mPXA.Preset();
                    while (!mPXA.OperationComplete());

                    mPXA.ReferenceLevel_dBm = 020;
                    mPXA.Frequency_MHz = laudMiddleList[subTestIndex] + 1;
                    mPXA.FrequencySpan_MHz = 1;

                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete());

                    mPXA.MarkerToPeak();

                    // Measure the single power
                    double ratherPower = mPXA.MarkerRead();

                    //Calibration signal is measured by +20dBm
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, laudMiddleList[subTestIndex], out mCompensationValue);

                    }
                    else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, laudMiddleList[subTestIndex], out mCompensationValue);


                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                    {
                        GetCompensationOfPxaAndCable(3, laudMiddleList[subTestIndex], out mCompensationValue);

                    }

                    ratherPower += mCompensationValue;




                    // Measure Noise floor. 50dB RF path attenuator
                    mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");

                    // Noise is read above the middle frequency: a 2000 MHz middle gives 2000 +
                    // 11.9 + 1 = 2012.9 MHz, 11.9 MHz above the 2001 MHz signal centre.
                    mPXA.Frequency_MHz = laudMiddleList[subTestIndex] + 11.9 + 1;
                    mPXA.ReferenceLevel_dBm = -60;
                    mPXA.PreampOnState = true;
                    mPXA.FrequencySpan_MHz = 0.01;
                    mPXA.ResolutionBandwidth_MHz = 0.0001;
                    mPXA.NumAverages = 50;

                    mPXA.Attenuation_dB = 0;



                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) ;

                    mPXA.MarkerToXPosition(mPXA.Frequency_MHz * Math.Pow(10, 6));

                    double noiseFloor = mPXA.MarkerRead() - 20;

                    //Calibration signal is measured by +20dBm
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                    }
                    else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);


                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                    {
                        GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                    }

                    noiseFloor += mCompensationValue;


                    #region//Temperature

                    string Temp = GetTemperature();
                    #endregion

                    //Output Spur Test Limit
                    if (!TestResultStatus(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]))
                    {
                        tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", laudMiddleList[subTestIndex], amplitudeIndex.ToString(), Temp,ratherPower.ToString(),noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], "Fail");
                        resultPrimaryOutcome = PrimaryOutcome.Fail;
                    }
                    else
                    {
                        tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", laudMiddleList[subTestIndex], amplitudeIndex.ToString(), Temp,ratherPower.ToString(), noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], " "); ;
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);


                    resultString = string.Format("Freq(double);OutputLevel(int);RealSingal(double)");
                    resultString = string.Format("{0};{1};{2}", laudMiddleList[subTestIndex], amplitudeIndex, ratherPower);

                    bool isTestPassed;
                    isTestPassed = Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]);

                    StatusService.UpdateConditionStatus(this, resultString, noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex], isTestPassed ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                }
#endregion

#region --1db attenat- Att Channle --      
                // Third pass of the row, at its stop frequency; unlike the two passes above, the
                // noise floor is read 11.9 MHz below the signal, and the skip test again uses the
                // start frequency.
                for (int amplitudeIndex = outputStartedList[subTestIndex]; amplitudeIndex >= outputStopedList[subTestIndex];amplitudeIndex += outputStepList[subTestIndex])
                {


//When DUT is EXD, The Cover Do not fit to frequency band 380MHz ~ 3.8GHz (Through Channel.
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXD) && laudStartedList[subTestIndex] < 380)
                    { continue; }
                    else if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXE) && laudStartedList[subTestIndex] < 75)
                    { continue; }
                    mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
                 
                    // The stop frequency drives the source, the signal reading, its compensation,
                    // the log line and the result key in this pass.
                    SetSourceOutAmplitude("Att", laudStopedList[subTestIndex], amplitudeIndex);

                    //We should reset the pxa,and then it will have default param
                    mPXA.Preset();
                    while (!mPXA.OperationComplete());

                    mPXA.ReferenceLevel_dBm = 020;
                    mPXA.Frequency_MHz = laudStopedList[subTestIndex] + 1;
                    mPXA.FrequencySpan_MHz = 1;

                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete());

                    mPXA.MarkerToPeak();

                    // Measure the single power
                    double ratherPower = mPXA.MarkerRead();

                    //Calibration signal is measured by +20dBm
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, laudStopedList[subTestIndex], out mCompensationValue);

                    }
                    else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, laudStopedList[subTestIndex], out mCompensationValue);


                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                    {
                        GetCompensationOfPxaAndCable(3, laudStopedList[subTestIndex], out mCompensationValue);

                    }

                    ratherPower += mCompensationValue;




                    // Measure Noise floor. 50dB RF path attenuator
                    mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");

                    // Below the stop frequency: a 3800 MHz row gives 3800 - 11.9 + 1 = 3789.1 MHz,
                    // which is 11.9 MHz under the 3801 MHz signal centre.
                    mPXA.Frequency_MHz = laudStopedList[subTestIndex] - 11.9 + 1;
                    mPXA.ReferenceLevel_dBm = -60;
                    mPXA.PreampOnState = true;
                    mPXA.FrequencySpan_MHz = 0.01;
                    mPXA.ResolutionBandwidth_MHz = 0.0001;
                    mPXA.NumAverages = 50;

                    mPXA.Attenuation_dB = 0;



                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) ;

                    mPXA.MarkerToXPosition(mPXA.Frequency_MHz * Math.Pow(10, 6));

                    double noiseFloor = mPXA.MarkerRead() - 20;

                    //Calibration signal is measured by +20dBm
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                    }
                    else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);


                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                    {
                        GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                    }

                    noiseFloor += mCompensationValue;



                    #region//Temperature

                    string Temp = GetTemperature();
                    #endregion
                    

                    //Output Spur Test Limit
                    if (!TestResultStatus(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]))
                    {
                        tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", laudStopedList[subTestIndex], amplitudeIndex.ToString(), Temp,ratherPower.ToString(),noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], "Fail");
                        resultPrimaryOutcome = PrimaryOutcome.Fail;
                    }
                    else
                    {
                        tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", laudStopedList[subTestIndex], amplitudeIndex.ToString(), Temp,ratherPower.ToString(), noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], " "); ;
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);


                    resultString = string.Format("Freq(double);OutputLevel(int);RealSingal(double)");
                    resultString = string.Format("{0};{1};{2}", laudStopedList[subTestIndex], amplitudeIndex, ratherPower);

                    bool isTestPassed;
                    isTestPassed = Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]);

                    StatusService.UpdateConditionStatus(this, resultString, noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex], isTestPassed ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                }
#endregion
            }

#region --35dB attenat*  Att Channle --      
            // Rows 8 to 13 are swept instead: each frequency from Start(MHz) to Stop(MHz) in
            // FreqStep(MHz) steps is measured at every output level, so one row costs (frequency
            // points × level points) full measurements.
            for (subTestIndex = 8; subTestIndex < 14; subTestIndex++)
            {
                // The step must be positive for the sweep to reach Stop: start 100, stop 300, step
                // 100 gives 100, 200 and 300, and a stop below the start gives no points.
                // MiddleFreq(MHz) is not used for these rows.
                for (int middleFreqIndex = laudStartedList[subTestIndex]; middleFreqIndex <= laudStopedList[subTestIndex];middleFreqIndex += laudStepList[subTestIndex])
                {
                    // Same falling level loop as the first block; the EXD and EXE skip below tests
                    // the row's start frequency, so it drops every frequency of the row at once
                    // rather than only the points below the threshold.
                    for (int amplitudeIndex = outputStartedList[subTestIndex]; amplitudeIndex >= outputStopedList[subTestIndex]; amplitudeIndex += outputStepList[subTestIndex])
                    {

//When DUT is EXD, The Cover Do not fit to frequency band 380MHz ~ 3.8GHz (Through Channel.
                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXD) && laudStartedList[subTestIndex] < 380)
                        { continue; }
                        else if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.EXE) && laudStartedList[subTestIndex] < 75)
                        { continue; }
                        mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");

                        // The swept frequency takes the place of the fixed start, middle or stop
                        // frequency for the source, the signal reading and its compensation.
                        SetSourceOutAmplitude("Att", middleFreqIndex, amplitudeIndex);

                        //We should reset the pxa,and then it will have default param
                        mPXA.Preset();
                        while (!mPXA.OperationComplete());

                        mPXA.ReferenceLevel_dBm = 020;
                        mPXA.Frequency_MHz = middleFreqIndex + 1;
                        mPXA.FrequencySpan_MHz = 1;

                        mPXA.RestartMeasurement();
                        while (!mPXA.OperationComplete());

                        mPXA.MarkerToPeak();

                        // Measure the single power
                        double ratherPower = mPXA.MarkerRead();

                        //Calibration signal is measured by +20dBm
                        if (mPXA.ReferenceLevel_dBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, middleFreqIndex, out mCompensationValue);

                        }
                        else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                        {
                            GetCompensationOfPxaAndCable(2, middleFreqIndex, out mCompensationValue);


                        }
                        else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                        {
                            GetCompensationOfPxaAndCable(3, middleFreqIndex, out mCompensationValue);

                        }

                        ratherPower += mCompensationValue;




                        // Measure Noise floor. 50dB RF path attenuator
                        mMXG.DirectIOCommands.WriteDevice(@":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");

                        // Only the first frequency of the sweep reads noise below the signal;
                        // later ones read above. With start 100 and step 100: 100 gives 89.1 MHz,
                        // 200 gives 212.9 MHz and 300 gives 312.9 MHz.
                        if (middleFreqIndex != laudStartedList[subTestIndex])
                            mPXA.Frequency_MHz = middleFreqIndex + 11.9 + 1;
                        else
                            mPXA.Frequency_MHz = middleFreqIndex - 11.9 + 1;

                        
                        mPXA.ReferenceLevel_dBm = -60;
                        mPXA.PreampOnState = true;
                        mPXA.FrequencySpan_MHz = 0.01;
                        mPXA.ResolutionBandwidth_MHz = 0.0001;
                        mPXA.NumAverages = 50;

                        mPXA.Attenuation_dB = 0;



                        mPXA.RestartMeasurement();
                        while (!mPXA.OperationComplete()) ;

                        mPXA.MarkerToXPosition(mPXA.Frequency_MHz * Math.Pow(10, 6));

                        double noiseFloor = mPXA.MarkerRead() - 20;

                        //Calibration signal is measured by +20dBm
                        if (mPXA.ReferenceLevel_dBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                        }
                        else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                        {
                            GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);


                        }
                        else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                        {
                            GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / Math.Pow(10, 6), out mCompensationValue);

                        }

                        noiseFloor += mCompensationValue;

                        #region//Temperature

                        string Temp = GetTemperature();
                        #endregion


                        //Output Spur Test Limit
                        if (!TestResultStatus(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]))
                        {
                            tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", middleFreqIndex.ToString(), amplitudeIndex.ToString(), Temp,ratherPower.ToString(),noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], "Fail");
                            resultPrimaryOutcome = PrimaryOutcome.Fail;
                        }
                        else
                        {
                            tmpStr = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", middleFreqIndex.ToString(), amplitudeIndex.ToString(), Temp,ratherPower.ToString(), noiseFloor.ToString(), llimitList[subTestIndex], ulimitList[subTestIndex], " "); ;
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Full, tmpStr);


                        resultString = string.Format("Freq(double);OutputLevel(int);RealSingal(double)");
                        // The swept frequency goes into the condition name, giving one status
                        // entry per frequency and level of every swept row.
                        resultString = string.Format("{0};{1};{2}", middleFreqIndex, amplitudeIndex, ratherPower);

                        bool isTestPassed;
                        isTestPassed = Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex]);

                        StatusService.UpdateConditionStatus(this, resultString, noiseFloor, llimitList[subTestIndex], ulimitList[subTestIndex], isTestPassed ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);                        
                    }

                }
            }

#endregion
            // Progress moves once, after all blocks; an exception in any measurement leaves this
            // call and the return below unreached.
            IncrementProgress();
            return resultPrimaryOutcome;
            
        }

        //Recall the default state of all module attenuators to improve the accuracy of measurements.    
        private void InitATT()
        {
            // The values 31, 30, 30 and 31 are only stored on mRegisterSource here; nothing
            // reaches the hardware until RfAtten_Write below.
            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;

            // RfAtten_Write sends the four stored attenuator values, and a 1 ms pause follows
            // before the method returns.
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(1);

        }

        /// <summary>
        /// Static initialisers run in textual order: latchList must stay above latchValues, whose
        /// size is read from latchList.Length; if the two were swapped, latchList would still be
        /// null and type initialisation would throw a TypeInitializationException.
        /// </summary>
        private static string[] latchList = new string[0];
        /// <summary>
        /// Sized from latchList, so both arrays always hold the same number of entries, zero as
        /// declared.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];

    }

}
