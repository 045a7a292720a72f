/*
 * Measures the noise floor beside a generated two-tone signal on the amp channel, over the
 * frequencies and source output levels listed in a CSV file. UserAssemble resolves the analyser
 * and generator, UserSetup loads the CSV and brings the register source and both instruments into
 * a known state, UserRun sweeps and measures, and UserCleanup closes the register source. At each
 * point the generator output is set through SetSourceOutAmplitude. The analyser finds the signal
 * peak 1 MHz above the test frequency, then retunes to a narrow span 11.9 MHz away to read the
 * floor, and both readings get a compensation value. Each point is written to a fixed-width log
 * table and reported to StatusService, and any failing point makes the run Fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Agilent.TMFramework;
using ERROR_CODES = Agilent.TMFramework.Interfaces.ErrorCodes;
using Agilent.TMFramework.StandardTest_IO;
using Agilent.TMFramework.InstrumentIO;
using Agilent.TMFramework.Framework_Interfaces;
using Agilent.TMFramework.ApplicationFramework;
using Agilent.TMFramework.Framework_Interfaces.TestLimits;
using Agilent.TMFramework.Framework_Interfaces.TestResults;
using Agilent.TMFramework.UtilityLibrary;
using Agilent.TMFramework.MeasurementLibrary;
using Agilent.TMFramework.MeasurementLibrary.Configurations;
using Agilent.TMFramework.MeasurementLibrary.Measurements;
using Agilent.TMFramework.ModuleInformation;
using Agilent.TMFramework.AgtBench_IO;
using Agilent.TMFramework.DataStorage;
using Agilent.TMFramework.TestPlanLibrary;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.Common.DataUtilities;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.AlgorithmLibrary;
using Agilent.CalTest.ModuleCommon.UserInterface;
using Agilent.CalTest.ModuleCommon.CommonResources;
using Agilent.CalTest.ModuleCommon.UpdaterDialog;
using Agilent.CalTest.ModuleCommon.Pretest;
using Agilent.CalTest.ModuleCommon.ModuleSelfTest;
using Agilent.CalTest.ModuleCommon.ModuleRecovery;
using Agilent.CalTest.ModuleCommon.ModuleOperation;
using Agilent.CalTest.ModuleCommon.DatalogUtil;
using PADBTEST;

using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.NPIM943X.Flash;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.Padb;
using Agilent.Apa.MfgTools.TmDriver;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// The attribute registers this class with the framework as a pretest algorithm whose recovery
    /// type is Retry; the number and title are passed as they stand.
    /// </summary>
    [CalTestAlgorithm(111, "MSO Noise Floor Test- Amp channel", OperationTypeEnum.Pretest, OperationRecoverTypeEnum.Retry)]
    [DesignerCategory("Code")]
    internal class MsoNoiseFloor_Amp : M9430xPretestBase
    {
        /// <summary>
        /// Holds the CSV table parsed in UserSetup; UserRun reads each row's cells from it by row
        /// key and column name.
        /// </summary>
        protected CSVDrivingData mCsvData_NoiseFloor;
        /// <summary>
        /// Holds row keys in the order GetKeyDataList returns them. UserRun addresses rows by
        /// position: rows 0 to 7 drive the low-band pass and rows 8 to 13 drive the high-band pass.
        /// With fewer than 14 rows, the list indexing in UserRun throws.
        /// </summary>
        protected ArrayList mSubTests_NoiseFloor;
        private static String[] latchList = {};
        /// <summary>
        /// Static initialisers run in declaration order, so latchList already exists here; it is
        /// empty, so this array has length zero.
        /// </summary>
        private static UInt32[] latchValues = new UInt32[latchList.Length];

        #region Component Designer generated fields
        #region Resource attribute for SA
        /// <summary>
        /// Holds the analyser resolved by the name "SA" in UserAssemble; every peak reading and
        /// every noise-floor reading comes from it.
        /// </summary>
        [Resource(ResourceKind.Submodule, "SA")]
        private ISpectrumAnalyzer mPXA;
        #endregion
        #region Resource attribute for SG
        /// <summary>
        /// Holds the generator resolved by the name "SG". UserSetup loads its two-tone setup, and
        /// UserRun changes its output level and IQ modulation attenuation at every point.
        /// </summary>
        [Resource(ResourceKind.Submodule, "SG")]
        private IMXGRfSource mMXG;
        #endregion
        #endregion

        /// <summary>
        /// Neither constructor sets the instrument fields, so they stay null until UserAssemble
        /// runs.
        /// </summary>
        public MsoNoiseFloor_Amp(System.ComponentModel.IContainer container)
            : base(container)
        { }
        public MsoNoiseFloor_Amp()
        { }

        /// <summary>
        /// UserSetup and UserRun use mPXA and mMXG directly, so this resolution has to happen
        /// before them; the base assembly runs first.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
            // Assemble submodule
            mPXA = (ISpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(ISpectrumAnalyzer));
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));

        }

        /// <summary>
        /// Must run before UserRun, which reads mSubTests_NoiseFloor, mCsvData_NoiseFloor and
        /// mRegisterSource as they are left here.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // The CSV path is built from the configured working directory, so the file has to sit
            // in its csv subfolder.
            mCsvData_NoiseFloor = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\MsoNoiseFloor_Amp.csv");
            // The key list fixes the row order that UserRun's index-based loops rely on.
            mSubTests_NoiseFloor = mCsvData_NoiseFloor.GetKeyDataList();

            // The board version stored here is checked inside every UserRun sweep, where rows
            // whose start frequency is below that version's lower bound are skipped.
            mRegisterSource = new Register_Source();
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)(ProductType(1));
            mRegisterSource.Ininitial_Source();
            mMXG.SourceSystem.Preset();
            // The property is read and its value is discarded, so any synchronisation comes from
            // the read itself; the same pattern follows each generator write below.
            if (mMXG.SourceSystem.OperationComplete) { }

            // *RCL is the standard command that recalls a saved instrument state; the multitone
            // commands that follow are then applied on top of that recalled state.
            mMXG.DirectIOCommands.WriteDevice("*RCL 1,1");
            if (mMXG.SourceSystem.OperationComplete) { }
            // Selects the named multitone ARB setup, then the next write switches multitone ARB
            // output on, so the generator produces the two-tone signal that UserRun measures.
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:SETup \"TWO_TONE@MTONE\"");
            if (mMXG.SourceSystem.OperationComplete) { }
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB on");
            if (mMXG.SourceSystem.OperationComplete) { }

            // The timeout is raised to 100000 ms before the preset, so slow commands on the
            // analyser do not time out during setup or during the long averaged sweeps.
            mPXA.TimeOut_ms = 100000;
            mPXA.Preset();
            mPXA.InternalReferenceState = false;
            // This spins until the analyser reports completion and has no timeout or exit of its
            // own; every later wait in UserRun works the same way.
            while (!mPXA.OperationComplete()) { }

            // Init common parameter
            InitCommonPara();
            
        }

        /// <summary>
        /// Undoes UserSetup in reverse: the register source opened there is closed, then the common
        /// parameters set up by InitCommonPara are released.
        /// </summary>
        protected override void UserCleanup()
        {
            mRegisterSource.Close_Source();
            CleanCommonPara();
        }

        /// <summary>
        /// Reads every CSV row into parallel lists and writes a log header, then measures each row
        /// and level. Each point is always reported to StatusService. The result is Fail if any
        /// point fails TestResultStatus, and Pass otherwise.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            #region Private variables
            string sItem;
            string sTemperature;
            double NoiseFloor;
            double Temperature;
            int i, j;
            List<int> mFreq_Start = new List<int>();
            List<int> mFreq_Stop = new List<int>();
            List<int> mFreq_Middle = new List<int>();
            List<int> mFreq_Step = new List<int>();
            List<int> mSourceLevel_Start = new List<int>();
            List<int> mSourceLevel_Stop = new List<int>();
            List<int> mSourceLevel_Step = new List<int>();
            List<double> mUlimit = new List<double>();
            List<double> mLlimit = new List<double>();

            // Starts as Pass and is only ever set to Fail, so a single failing point decides the
            // whole run.
            PrimaryOutcome poTestResult = PrimaryOutcome.Pass;
            #endregion

            // The whole sweep counts as one progress step, which is incremented once at the end.
            base.SetProgressBarTotalSteps(1);

            // 读取CSV中的参数
            for (i = 0; i < mSubTests_NoiseFloor.Count; i++)
            {
                // Each iteration fills one entry in every list, so index i in every list refers to
                // CSV row i.
                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "Start(MHz)", out sItem);//起始频率
                // Integer columns go through Convert.ToInt16. Text with a fraction or a non-number
                // throws FormatException, and a value beyond the Int16 range throws
                // OverflowException.
                mFreq_Start.Add(Convert.ToInt16(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "Stop(MHz)", out sItem);//终止频率
                mFreq_Stop.Add(Convert.ToInt16(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "MiddleFreq(MHz)", out sItem); //测试频率
                mFreq_Middle.Add(Convert.ToInt16(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "FreqStep(MHz)", out sItem); //频率步长
                mFreq_Step.Add(Convert.ToInt16(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "StartOutputLevel", out sItem); //起始输出电平
                mSourceLevel_Start.Add(Convert.ToInt16(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "StopOutputLevel", out sItem);   // 终止输出电平
                mSourceLevel_Stop.Add(Convert.ToInt16(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "OutputLevelStep", out sItem); //输出步长
                mSourceLevel_Step.Add(Convert.ToInt16(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "LLimit", out sItem);           //下限
                mLlimit.Add(Convert.ToDouble(sItem));

                mCsvData_NoiseFloor.GetData(mSubTests_NoiseFloor[i].ToString(), "ULimit", out sItem);          //上限
                mUlimit.Add(Convert.ToDouble(sItem));

            }

            // log文档信息
            sStationName = SystemInformation.ComputerName;
            // The header block uses the Minimum verbosity level, the same as the data rows, so the
            // two are always logged together.
            sItem = String.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);            
            sItem = "SN: " + mSerialNumberofBoard;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);
            sItem = "Title: MSO Noise Floor Test - Amp channel ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);
            sItem = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);
            // These column widths are repeated exactly in every data row, so the table stays
            // aligned; changing a width here means changing it in every row format below.
            sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", "Freq(MHz)", "Nominal Level", "Temperature", "Real Singal(dBm)", "Noise Floor(dBm)", "LLimit", "ULimit", "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);


            // 开始测试

            #region LowBand


            #region Low_FreqTest

            for (i = 0; i < 8; i++)
            {
                // Output levels run from Start up to but not including Stop. For example, Start
                // -10, Stop 20 and Step 10 give -10, 0 and 10. A zero step with Start below Stop
                // never ends.
                for (j = mSourceLevel_Start[i]; j < mSourceLevel_Stop[i]; j += mSourceLevel_Step[i])
                {
                    // The skip depends only on the board version and the row's start frequency.
                    // For example, a v12 board skips every level of a row that starts at 300 MHz,
                    // while a v14 board measures it.
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v12) && (mFreq_Start[i] < 380)) { continue; }
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v14) && (mFreq_Start[i] < 75)) { continue; }

                    // The attenuation is reset to 24.4 dB at the start of each point, so the peak
                    // reading does not inherit the 50 dB that the previous point may have set.
                    mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");

                    // The generator is driven at the row's start frequency and level j; the peak
                    // search below is centred 1 MHz above that frequency.
                    SetSourceOutAmplitude("Amp", mFreq_Start[i], j);

                    // A fresh preset clears the narrow-span, preamp and averaging settings left by
                    // the previous point before the wide peak search.
                    mPXA.Preset();
                    while (!mPXA.OperationComplete()) { }

                    mPXA.ReferenceLevel_dBm = 20;
                    // A 1 MHz span centred 1 MHz above the start frequency; for a start of 400 MHz
                    // the peak search covers 400.5 to 401.5 MHz.
                    mPXA.Frequency_MHz = mFreq_Start[i] + 1.0;
                    mPXA.FrequencySpan_MHz = 1;
                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) { }
                    mPXA.MarkerToPeak();//峰值搜索
                    // Holds the compensated peak marker level, not a temperature; it is logged in
                    // the Real Singal column and used in the condition key.
                    Temperature = mPXA.MarkerRead();
                    // The compensation range index follows the reference level just set. Here -60
                    // dBm selects range 2, whereas the noise-floor selection below puts -60 in
                    // range 3. If no branch matches, mCompensationValue keeps its previous value.
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mFreq_Start[i], out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mFreq_Start[i], out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                    {
                        GetCompensationOfPxaAndCable(3, mFreq_Start[i], out mCompensationValue);
                    }
                
                    Temperature += mCompensationValue;
                    // Level bands: j from -10 to 15 keeps 24.4 dB with the preamp off and a -50
                    // dBm reference. Other j from -15 to 30 (for example 20 or -12) uses 50 dB
                    // with the preamp on and a -60 dBm reference. Any other j leaves the 20 dBm
                    // reference in place.
                    if (j <= 15 && j >= -10)
                    {
                    mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
                        mPXA.PreampOnState = false;
                        mPXA.ReferenceLevel_dBm = -50;
                    }
                    else if (j <= 30 && j >=  -15)
                    {
                        mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");
                        mPXA.PreampOnState = true;
                        mPXA.ReferenceLevel_dBm = -60;
                    }

                    // The floor is read 11.9 MHz above the tone plus the same 1 MHz offset; for a
                    // start of 400 MHz that is 412.9 MHz.
                    mPXA.Frequency_MHz = mFreq_Start[i] + 11.9 + 1.0;
                    mPXA.FrequencySpan_MHz = 0.01;
                    // The 10 kHz span, 100 Hz resolution bandwidth, 50 averages and 0 dB input
                    // attenuation must all be set before the restart so they apply to the averaged
                    // sweep.
                    mPXA.ResolutionBandwidth_MHz = 0.0001;
                    mPXA.NumAverages = 50;
                    mPXA.Attenuation_dB = 0;
                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) { }
        
                    // Frequency_MHz is scaled to Hz, so the marker sits at the centre of the
                    // narrow span.
                    mPXA.MarkerToXPosition(mPXA.Frequency_MHz * 1e6);
                    // A fixed 20 dB is subtracted from the raw marker reading before compensation
                    // is added.
                    NoiseFloor = mPXA.MarkerRead() - 20;
                    // The range is chosen from the reference level set by the level band. -50 dBm
                    // falls in range 2 and -60 dBm in range 3. The frequency passed is the
                    // marker's X position converted from Hz to MHz.
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                    {
                        GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    NoiseFloor += mCompensationValue;
                        
                    // The temperature string is read once per point and is only logged.
                    sTemperature = GetTemperature();
                    // TestResultStatus decides the log label and the overall outcome, while
                    // MiscUtils.CheckLimits below decides the status reported for this point.
                    if (TestResultStatus(NoiseFloor, mLlimit[i], mUlimit[i]) == false)
                    {
                        poTestResult = PrimaryOutcome.Fail;
                        sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", mFreq_Start[i], j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], "Fail");
                    }
                    else
                    {
                        sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", mFreq_Start[i], j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], " ");
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);
                    string conditionValues = string.Format("Freq(double);OutputLevel(int);RealSingal(double)");
                    // The condition key is frequency;level;peak joined by semicolons, for example
                    // "400;10;-3.2".
                    conditionValues = string.Format("{0};{1};{2}", mFreq_Start[i], j, Temperature);
                    bool result = MiscUtils.CheckLimits(NoiseFloor, mLlimit[i], mUlimit[i]);
                    // Every measured point is reported, pass or fail, together with its value and
                    // both limits.
                    StatusService.UpdateConditionStatus(this, conditionValues, NoiseFloor, mLlimit[i], mUlimit[i], result ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                }

                // Repeats the start-frequency sweep at the row's middle frequency; the skip check
                // still uses the row's start frequency.
                for (j = mSourceLevel_Start[i]; j < mSourceLevel_Stop[i]; j += mSourceLevel_Step[i])
                {
                    mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
                    // The attenuation write comes before the skip check here, so a skipped level
                    // still sends the 24.4 dB command.
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v12) && (mFreq_Start[i] < 380)) { continue; }
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v14) && (mFreq_Start[i] < 75)) { continue; }

                    SetSourceOutAmplitude("Amp", mFreq_Middle[i], j);

                    mPXA.Preset();
                    while (!mPXA.OperationComplete()) { }
                    mPXA.ReferenceLevel_dBm = 20;
                    mPXA.Frequency_MHz = mFreq_Middle[i] + 1.0;
                    mPXA.FrequencySpan_MHz = 1;
                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) { }
                    mPXA.MarkerToPeak();//峰值搜索
                    Temperature = mPXA.MarkerRead();
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mFreq_Middle[i], out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mFreq_Middle[i], out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                    {
                        GetCompensationOfPxaAndCable(3, mFreq_Middle[i], out mCompensationValue);
                    }
                
                    Temperature += mCompensationValue;
                    if (j <= 15 && j >= -10)
                    {
                    mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
                        mPXA.PreampOnState = false;
                        mPXA.ReferenceLevel_dBm = -50;
                    }
                    else if (j <= 30 && j >=  -15)
                    {
                        mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");
                        mPXA.PreampOnState = true;
                        mPXA.ReferenceLevel_dBm = -60;
                    }

                    // As at the start frequency, the floor is read 11.9 MHz above the tone plus 1
                    // MHz; for a middle of 500 MHz that is 512.9 MHz.
                    mPXA.Frequency_MHz = mFreq_Middle[i] + 11.9 + 1.0;
                    mPXA.FrequencySpan_MHz = 0.01;
                    mPXA.ResolutionBandwidth_MHz = 0.0001;
                    mPXA.NumAverages = 50;
                    mPXA.Attenuation_dB = 0;
                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) { }
        
                    mPXA.MarkerToXPosition(mPXA.Frequency_MHz * 1e6);
                    NoiseFloor = mPXA.MarkerRead() - 20;                                  
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                    {
                        GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    NoiseFloor += mCompensationValue;
                    sTemperature = GetTemperature();

                    if (TestResultStatus(NoiseFloor, mLlimit[i], mUlimit[i]) == false)
                    {
                        poTestResult = PrimaryOutcome.Fail;
                        sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", mFreq_Middle[i], j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], "Fail");
                    }
                    else
                    {
                        sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", mFreq_Middle[i], j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], " ");
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);
                    string conditionValues = string.Format("Freq(double);OutputLevel(int);RealSingal(double)");
                    conditionValues = string.Format("{0};{1};{2}", mFreq_Middle[i], j, Temperature);
                    bool result = MiscUtils.CheckLimits(NoiseFloor, mLlimit[i], mUlimit[i]);
                    StatusService.UpdateConditionStatus(this, conditionValues, NoiseFloor, mLlimit[i], mUlimit[i], result ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                }

                // The third pass measures at the row's stop frequency and reads the floor below
                // the tone instead of above it.
                for (j = mSourceLevel_Start[i]; j < mSourceLevel_Stop[i]; j += mSourceLevel_Step[i])
                {
                    mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v12) && (mFreq_Start[i] < 380)) { continue; }
                    if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v14) && (mFreq_Start[i] < 75)) { continue; }

                    SetSourceOutAmplitude("Amp", mFreq_Stop[i], j);

                    mPXA.Preset();
                    while (!mPXA.OperationComplete()) { }
                    mPXA.ReferenceLevel_dBm = 20;
                    mPXA.Frequency_MHz = mFreq_Stop[i] + 1.0;
                    mPXA.FrequencySpan_MHz = 1;
                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) { }
                    mPXA.MarkerToPeak();//峰值搜索
                    Temperature = mPXA.MarkerRead();
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mFreq_Stop[i], out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mFreq_Stop[i], out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                    {
                        GetCompensationOfPxaAndCable(3, mFreq_Stop[i], out mCompensationValue);
                    }
                
                    Temperature += mCompensationValue;
                    if (j <= 15 && j >= -10)
                    {
                    mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");//只需要在IF Atten 24.4处衰减-----------------------
                        mPXA.PreampOnState = false;
                        mPXA.ReferenceLevel_dBm = -50;
                    }
                    else if (j <= 30 && j >=  -15)
                    {
                        mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");//只需要在IF Atten 50.0处衰减-----------------------
                        mPXA.PreampOnState = true;
                        mPXA.ReferenceLevel_dBm = -60;
                    }

                    // For a stop frequency of 600 MHz the floor is read at 589.1 MHz, keeping the
                    // marker inside the row's band.
                    mPXA.Frequency_MHz = mFreq_Stop[i] - 11.9 + 1.0;
                    mPXA.FrequencySpan_MHz = 0.01;
                    mPXA.ResolutionBandwidth_MHz = 0.0001;
                    mPXA.NumAverages = 50;
                    mPXA.Attenuation_dB = 0;
                    mPXA.RestartMeasurement();
                    while (!mPXA.OperationComplete()) { }
        
                    mPXA.MarkerToXPosition(mPXA.Frequency_MHz * 1e6);
                    NoiseFloor = mPXA.MarkerRead() - 20;
                    if (mPXA.ReferenceLevel_dBm == 20)
                    {
                        GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                    {
                        GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                    {
                        GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                    }
                    NoiseFloor += mCompensationValue;
                    sTemperature = GetTemperature();

                    if (TestResultStatus(NoiseFloor, mLlimit[i], mUlimit[i]) == false)
                    {
                        poTestResult = PrimaryOutcome.Fail;
                        sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", mFreq_Stop[i], j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], "Fail");
                    }
                    else
                    {
                        sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", mFreq_Stop[i], j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], " ");
                    }
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);
                    string conditionValues = string.Format("Freq(double);OutputLevel(int);OutputLevel(double)");
                    // The key has the same frequency;level;peak layout as the other passes.
                    conditionValues = string.Format("{0};{1};{2}", mFreq_Stop[i], j, Temperature);
                    bool result = MiscUtils.CheckLimits(NoiseFloor, mLlimit[i], mUlimit[i]);
                    StatusService.UpdateConditionStatus(this, conditionValues, NoiseFloor, mLlimit[i], mUlimit[i], result ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                }

            }

            #endregion

            #endregion
            #region HighBand

             // High-band rows 8 to 13 step through frequencies instead of measuring only the three
             // fixed points.
             for (i = 8; i < 14; i++)
            {
                // Unlike the level loop, the frequency loop includes Stop. For example, Start
                // 1000, Stop 1200 and Step 100 give 1000, 1100 and 1200. A zero step never ends.
                for (int m = mFreq_Start[i]; m <= mFreq_Stop[i]; m += mFreq_Step[i])
                {
                    for (j = mSourceLevel_Start[i]; j < mSourceLevel_Stop[i]; j += mSourceLevel_Step[i])
                    {
                        mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
                        // The skip check uses the row's start frequency, so it either skips every
                        // m in the row or none of them.
                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v12) && (mFreq_Start[i] < 380)) { continue; }
                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.v14) && (mFreq_Start[i] < 75)) { continue; }
                        SetSourceOutAmplitude("Amp", m, j);

                        mPXA.Preset();
                        while (!mPXA.OperationComplete()) { }
                        mPXA.ReferenceLevel_dBm = 20;
                        mPXA.Frequency_MHz = m + 1.0;
                        mPXA.FrequencySpan_MHz = 1;
                        mPXA.RestartMeasurement();
                        while (!mPXA.OperationComplete()) { }
                        mPXA.MarkerToPeak();//峰值搜索
                        Temperature = mPXA.MarkerRead();
                        if (mPXA.ReferenceLevel_dBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, m, out mCompensationValue);
                        }
                        else if (mPXA.ReferenceLevel_dBm >= -60 && mPXA.ReferenceLevel_dBm <= -10)
                        {
                            GetCompensationOfPxaAndCable(2, m, out mCompensationValue);
                        }
                        else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm < -60)
                        {
                            GetCompensationOfPxaAndCable(3, m, out mCompensationValue);
                        }
                
                        Temperature += mCompensationValue;
                        if (j <= 15 && j >= -10)
                        {
                            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");//只需要在IF Atten 24.4处衰减-----------------------------
                            mPXA.PreampOnState = false;
                            mPXA.ReferenceLevel_dBm = -50;
                        }
                        else if (j <= 30 && j >= -15)
                        {
                            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 50.0 dB");//只需要在IF Attn 50.0处衰减-------------------------------
                            mPXA.PreampOnState = true;
                            mPXA.ReferenceLevel_dBm = -60;
                        }

                        // Only the first frequency of a row reads the floor below the tone; m of
                        // 1000 gives 989.1 MHz, and m of 1100 gives 1112.9 MHz.
                        if (m != mFreq_Start[i])
                        {
                            mPXA.Frequency_MHz = m + 11.9 + 1.0;
                        }
                        else
                        {
                            mPXA.Frequency_MHz = m - 11.9 + 1.0;
                        }
                        mPXA.FrequencySpan_MHz = 0.01;
                        mPXA.ResolutionBandwidth_MHz = 0.0001;
                        mPXA.NumAverages = 50;
                        mPXA.Attenuation_dB = 0;
                        mPXA.RestartMeasurement();
                        while (!mPXA.OperationComplete()) { }
        
                        mPXA.MarkerToXPosition(mPXA.Frequency_MHz * 1e6);
                        // The same 20 dB subtraction and reference-level range selection as the
                        // low-band passes apply here.
                        NoiseFloor = mPXA.MarkerRead() - 20;
                        if (mPXA.ReferenceLevel_dBm == 20)
                        {
                            GetCompensationOfPxaAndCable(1, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                        }
                        else if (mPXA.ReferenceLevel_dBm > -60 && mPXA.ReferenceLevel_dBm <= -10)
                        {
                            GetCompensationOfPxaAndCable(2, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                        }
                        else if (mPXA.ReferenceLevel_dBm >= -100 && mPXA.ReferenceLevel_dBm <= -60)
                        {
                            GetCompensationOfPxaAndCable(3, mPXA.MarkerReadXAxis() / 1e6, out mCompensationValue);
                        }
                        NoiseFloor += mCompensationValue;
                        sTemperature = GetTemperature();

                        if (TestResultStatus(NoiseFloor, mLlimit[i], mUlimit[i]) == false)
                        {
                            poTestResult = PrimaryOutcome.Fail;
                            // The first log column is the stepped frequency m, not the row's start
                            // frequency.
                            sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", m, j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], "Fail");
                        }
                        else
                        {
                            sItem = string.Format("{0,-10}{1,-15}{2,-15}{3,-28}{4,-20}{5,-10}{6,-10}{7,-10}", m, j.ToString(), sTemperature, Temperature.ToString(), NoiseFloor.ToString(), mLlimit[i], mUlimit[i], " ");
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, sItem);
                        string conditionValues = string.Format("Freq(double);OutputLevel(int);RealSingal(double)");
                        conditionValues = string.Format("{0};{1};{2}", m, j, Temperature);
                        bool result = MiscUtils.CheckLimits(NoiseFloor, mLlimit[i], mUlimit[i]);
                        StatusService.UpdateConditionStatus(this, conditionValues, NoiseFloor, mLlimit[i], mUlimit[i], result ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }

                }
                }
            #endregion

            // This is the only progress increment, which matches the single step set at the start.
            base.IncrementProgress();
            return poTestResult;
        }

        /// <summary>
        /// Sets four source attenuators and writes them to the hardware in one RfAtten_Write call;
        /// it needs mRegisterSource, which UserSetup creates.
        /// </summary>
        private void InitATT()
        {
            mRegisterSource.AT31_Atten = 31.0;
            mRegisterSource.AT32_Atten = 30.0;
            mRegisterSource.AT34_Atten = 30.0;
            mRegisterSource.AT38_Atten = 31.0;
            mRegisterSource.RfAtten_Write();
            // A 1 ms pause after the write, before any later register access.
            System.Threading.Thread.Sleep(1);
        }
    }
}
