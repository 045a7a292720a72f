/*
 * Checks the Amp channel for spurs near each output frequency listed in a CSV file. A signal
 * generator drives the channel and a spectrum analyzer reads the carrier peak. The analyzer then
 * sweeps up to four offset bands and reports every peak at or above the row's limit. UserAssemble
 * fetches the two instruments; UserSetup loads the CSV rows, creates and initialises the register
 * source and presets both instruments; UserRun walks the rows; UserCleanup closes the register
 * source. UserRun depends on mCsvData, mCsvSubTests and mRegisterSource, which only UserSetup
 * creates, so that call order must hold.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using Agilent.SAFaultDetectives.TestLib;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.NPIM943X.Modulator_and_Source;
    using System.Threading;
    using System.Windows.Forms;

    #region Unit Header
    /// <summary>
    ///  Unit Header:   Frac_N_SpursTest_Amp
    ///  Description:   Searches the offset bands around each output frequency of the Amp channel
    ///                 for Frac_N spurs and checks them against the limits of the CSV file.
    /// </summary>
    #endregion
    [CalTestAlgorithm(109, "MSO Frac_N Spurs Test -- Amp Channel", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.MultipleSteps)]
    [DesignerCategory("Code")]
    internal class Frac_N_SpursTest_Amp : M9430xPretestBase
    {
        //test parameter declarations
        protected CSVDrivingData mCsvData;
        /// <summary>
        /// Row keys read from the CSV by UserSetup. UserRun visits them in list order, uses each
        /// key to look up that row's columns, and uses their count as the progress-bar total.
        /// </summary>
        protected System.Collections.ArrayList mCsvSubTests;
        /// <summary>
        /// Static initialisers run in textual order, so latchList already exists when latchValues
        /// is sized from it. With the empty list, latchValues has zero elements.
        /// </summary>
        static string[] latchList = new string[] { };
        static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// Handle to the spectrum analyzer that finds the carrier and the spur peaks. It is
        /// assigned in UserAssemble from the "SA" submodule.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        private IMXASpectrumAnalyzer mPXA;
        /// <summary>
        /// Handle to the signal source. UserSetup presets it and sends raw commands to it.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SG")]
        private IMXGRfSource mMXG;	
        #region Constructors

        /// <summary>
        /// Constructor used when the component is hosted in a designer container; all setup is left
        /// to the base class and the User* overrides.
        /// </summary>
        public Frac_N_SpursTest_Amp(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Parameterless constructor. Instrument handles and CSV data stay null until UserAssemble
        /// and UserSetup run.
        /// </summary>
        public Frac_N_SpursTest_Amp()
        {
        }
        #endregion//    Constructors

        #region Internal Methods

        /// <summary>
        ///                Initiate all relevant resources 
        /// </summary>
        protected override void UserAssemble()
        {
            // Make sure to call setup of base class
            base.UserAssemble();

            // Set value of module variable for test index convenience
            mPXA = (IMXASpectrumAnalyzer)base.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            // Both lookups come after base.UserAssemble, so SubmoduleService is used only after
            // the base class has assembled. The cast fails if the submodule does not implement the
            // requested interface.
            mMXG = (IMXGRfSource)base.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));	                
        }  

        /// <summary>
        ///               Setup CSV file for extern calibration data and perform other item 
        /// </summary>
        protected override void UserSetup()
        {
            // Make sure to call setup of base class
            base.UserSetup();
            
            // Open the CSV file of test limits
            mCsvData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\MsoFrac_N_SpursTest_Amp.csv");
            // Each key in the returned list names one CSV row. The row's frequency, four
            // start/stop offset pairs, output level and limit are read by key in UserRun.
            mCsvSubTests = mCsvData.GetKeyDataList();
                        
            //set Board Version
            mRegisterSource = new Register_Source();
            // Both board properties are assigned before Ininitial_Source runs. UserRun later reads
            // MSOBoardVersion to skip low-frequency rows on M943XB and M943XC boards.
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1); 
            mRegisterSource.Ininitial_Source();
            // The combined LO tuning mode is switched on only after the source has been
            // initialised.
            mRegisterSource.LOCombinedtuningmode = true;
            // The value of OperationComplete is discarded and the if blocks are empty. The read
            // sits between commands, so every command here is followed by that query before the
            // next one is sent.
            mMXG.SourceSystem.Preset();
            if (mMXG.SourceSystem.OperationComplete)
            {}
                       
            // Sends the standard *RCL common command to recall a stored instrument state, after
            // the preset has cleared the source.
            mMXG.DirectIOCommands.WriteDevice("*RCL 1,1");
            if (mMXG.SourceSystem.OperationComplete)
            {}
            // MSO always needs I/Q input at the MXG go to Dual ARB, REF
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:SETup \"TWO_TONE@MTONE\"");
            if (mMXG.SourceSystem.OperationComplete)
            {}
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB on");
            if (mMXG.SourceSystem.OperationComplete)
            {}
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");

            //setup PXA setting common paramters
            mPXA.DeviceTimeOutmSec = 100000;
            mPXA.MxaSystem.Preset();
            // Switches the analyzer to an external frequency reference, set after its preset so
            // the preset does not undo it.
            mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
            if (mPXA.MxaSystem.OperationComplete)
            {}

            //Read common test parameters
            InitCommonPara();
        } 

        /// <summary>
        ///                Perform the test clean up
        /// </summary>
        protected override void UserCleanup()
        {
            // Reverses UserSetup: the register source created there is closed, then the common
            // parameters are released.
            mRegisterSource.Close_Source();
            CleanCommonPara();
        } 
        #endregion // Internal Methods

        #region Unit Methods
        /// <summary>
        /// Runs the Frac_N spurs test on the Amp channel.
        /// </summary>
        /// <param name="passParameters"></param>
        /// <returns></returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {           
            // One string buffer reused for every log line written by this method.
            string strggg;
            string strFreq;

            // Placeholder only; each CSV row overwrites it with its OutputLevel(dBm) value before
            // it is used.
            int iPower = 5;
            int iRef = 0;
            double dFreq;
            // Starts as Pass and can only change to Fail, which happens inside the spur loops;
            // nothing sets it back to Pass.
            PrimaryOutcome dutTestResult = PrimaryOutcome.Pass;
            double dLimit = 0;

            // Band edges are read in kHz as offsets from the row frequency. A start value of -1
            // turns that band off.
            double dStartOffset1, dStopOffset1;
            double dStartOffset2, dStopOffset2;
            double dStartOffset3, dStopOffset3;
            double dStartOffset4, dStopOffset4;

            double dPeakLevel;
            double dSignalPeakLevel;
            double dSignalPeakFreq;
            double dSpurPkFreq;

            // Rows skipped by the board-version checks reach continue before IncrementProgress, so
            // they do not advance the bar.
            this.SetProgressBarTotalSteps(mCsvSubTests.Count);

            //Output the test title
            sStationName = SystemInformation.ComputerName;
            // The header block (station, serial number, title, column names, rule) is logged once
            // before any row is measured.
            strggg = string.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

            strggg = "SN: " + mSerialNumberofBoard;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

            strggg = "Title: " + "MSO Frac_N Spurs Test -- Att Channel " ;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

            // The column widths 20/20/15/15/20/15 match the format string used for every spur
            // line, so the values line up under these headings.
            strggg = string.Format("{0,-20}{1,-20}{2,-15}{3,-15}{4,-20}{5,-15}", "Signal Freq(MHz)", "Signal Level(dBm)", "Offset Band", "Spur Freq(kHz)", "Spur Level(dBc)", "Limit(dBc)");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

            strggg = "-------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

            // One pass per CSV row: read the row, set the source, measure the carrier, then search
            // each enabled offset band.
            for (int i = 0; i < mCsvSubTests.Count; ++i)
            {
                //Step 1 -- Setup frequency and power of the stimulus source
                mCsvData.GetData(mCsvSubTests[i].ToString(), "Freq(MHz)", out strFreq);
                // strFreq is reused for every column read; each value is converted right after its
                // GetData call, before the next read overwrites it.
                dFreq = Convert.ToDouble(strFreq);
                mCsvData.GetData(mCsvSubTests[i].ToString(), "StartOffset1(kHz)", out strFreq);
                dStartOffset1 = Convert.ToDouble(strFreq);
                mCsvData.GetData(mCsvSubTests[i].ToString(), "StopOffset1(kHz)", out strFreq);
                dStopOffset1 = Convert.ToDouble(strFreq);

                mCsvData.GetData(mCsvSubTests[i].ToString(), "StartOffset2(kHz)", out strFreq);
                dStartOffset2 = Convert.ToDouble(strFreq);
                mCsvData.GetData(mCsvSubTests[i].ToString(), "StopOffset2(kHz)", out strFreq);
                dStopOffset2 = Convert.ToDouble(strFreq);

                mCsvData.GetData(mCsvSubTests[i].ToString(), "StartOffset3(kHz)", out strFreq);
                dStartOffset3 = Convert.ToDouble(strFreq);
                mCsvData.GetData(mCsvSubTests[i].ToString(), "StopOffset3(kHz)", out strFreq);
                dStopOffset3 = Convert.ToDouble(strFreq);

                mCsvData.GetData(mCsvSubTests[i].ToString(), "StartOffset4(kHz)", out strFreq);
                dStartOffset4 = Convert.ToDouble(strFreq);
                mCsvData.GetData(mCsvSubTests[i].ToString(), "StopOffset4(kHz)", out strFreq);
                dStopOffset4 = Convert.ToDouble(strFreq);
                mCsvData.GetData(mCsvSubTests[i].ToString(), "OutputLevel(dBm)", out strFreq);
                // OutputLevel and Limit must be whole numbers in the CSV. Convert.ToInt16 throws
                // FormatException on text such as "-60.5" and OverflowException outside
                // -32768..32767.
                iPower = Convert.ToInt16(strFreq);
                mCsvData.GetData(mCsvSubTests[i].ToString(), "Limit(dBc)", out strFreq);
                dLimit = Convert.ToInt16(strFreq);

                // The row is skipped before any instrument is touched: below 380 MHz on M943XB
                // boards, or below 75 MHz on M943XC boards. For example, a 200 MHz row runs on
                // M943XC but is skipped on M943XB.
                if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.M943XB && dFreq < 380)
                { continue; }
                if (mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.M943XC && dFreq < 75)
                { continue; }

                // Drives the Amp channel at the row's frequency in MHz and its integer output
                // level in dBm before the analyzer measures anything.
                SetSourceOutAmplitude("Amp", dFreq, iPower);

                // Presetting every row clears the attenuation, bandwidth and marker mode left by
                // the previous row's band searches.
                mPXA.MxaSystem.Preset();
                if (mPXA.MxaSystem.OperationComplete)
                {}
                mPXA.Trace.SetDetector(MxaSaTraceNumber.One, MxaSaDetectors.PositivePeak);
                // The analyzer frequencies carry +1 MHz over the CSV frequency. For Freq 1000 MHz,
                // the carrier sweep is centred at 1001 MHz with a 1 MHz span, so it covers 1000.5
                // to 1001.5 MHz at 1 kHz resolution bandwidth.
                mPXA.Frequency.CenterFrequencyMHz = Convert.ToDouble(dFreq)+ 1;
                mPXA.Frequency.FrequencySpanMHz = 1;
                iRef = 0;
                mPXA.Amplitude.ReferenceLeveldBm = iRef;
                mPXA.Video.ResolutionBandwidthMHz = 0.001;
                mPXA.Sweep.RestartSweep();
                if (mPXA.MxaSystem.OperationComplete)
                {}

                // The peak in this narrow sweep gives the carrier level, which is logged with
                // every spur found for this row.
                mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.One);

                dSignalPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));

                //signal peak Frequency
                dSignalPeakFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));
 
                // With marker one in delta mode, later peak readings are relative to the carrier.
                // The level is compared with a limit in dBc, and the frequency, divided by 1000,
                // is logged in kHz.
                mPXA.Marker.SetMarkerMode(MxaSaMarkers.One, MxaSaMarkerMode.Delta);

                // A zero peak excursion and no threshold let the next-peak search step to any
                // local peak, however small.
                mPXA.Marker.MarkerPeakExcursiondB = 0;
                mPXA.Marker.MarkerPeakExcursionState = OnOff.Off;
                mPXA.Marker.MarkerThresholdState = OnOff.Off;

                //Offset Band 1
                if (dStartOffset1 != -1)
                {
                    // Band edges convert kHz to MHz and keep the same +1 MHz. For Freq 1000,
                    // StartOffset1 100 and StopOffset1 300, the sweep runs from 1001.1 to 1001.3
                    // MHz.
                    mPXA.Frequency.StartFrequencyMHz = Convert.ToDouble(dFreq) + dStartOffset1/1000 + 1;
                    mPXA.Frequency.StopFrequencyMHz = Convert.ToDouble(dFreq) + dStopOffset1/1000 + 1;
                    
                    // Bands starting at or within 250 kHz of the carrier use 26 dB of input
                    // attenuation; bands starting farther out use 16 dB. The reference level is
                    // -10 dBm in both cases.
                    if (dStartOffset1 <= 250)
                    {
                        mPXA.Attenuation.AttenuationdB = 26;
                    }
                    else
                    {
                        mPXA.Attenuation.AttenuationdB = 16;
                    } 
                    iRef = -10;
                    mPXA.Amplitude.ReferenceLeveldBm = iRef;

                    // The bandwidth is chosen from the band width in kHz: up to 1000 gives 10 Hz,
                    // up to 5000 gives 1 kHz, and up to 10000 gives 3 kHz. A 100–300 kHz band (200
                    // wide) gets 10 Hz. A band wider than 10000 kHz keeps whatever bandwidth the
                    // carrier sweep or an earlier band left.
                    if ((dStopOffset1 - dStartOffset1) <= 200)
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset1 - dStartOffset1) <= 1000) && ((dStopOffset1 - dStartOffset1) > 200))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset1 - dStartOffset1) <= 5000) && ((dStopOffset1 - dStartOffset1) > 1000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.001;
                    }
                    else if (((dStopOffset1 - dStartOffset1) <= 10000) && ((dStopOffset1 - dStartOffset1) > 5000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.003;
                    }

                    // The sweep is restarted and OperationComplete is read before the marker
                    // search, so the peak search follows the new sweep command.
                    mPXA.Sweep.RestartSweep();

                    if (mPXA.MxaSystem.OperationComplete)
                    {}
                    // The highest peak in the band is the first spur candidate. If it is below the
                    // limit, the loop below never runs and this band reports nothing.
                    mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.One);

                    dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                    dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));

                    // Every peak at or above the limit is logged and reported, walking down from
                    // the highest. A frequency reading of exactly 1000000 also ends the loop.
                    while ((dPeakLevel >= dLimit) && (dSpurPkFreq != 1000000))
                    {
                        strggg = string.Format("{0,-20}{1,-20}{2,-15}{3,-15}{4,-20}{5,-15}", dFreq.ToString(), dSignalPeakLevel.ToString(), "OffSet1", (dSpurPkFreq / 1000).ToString(), dPeakLevel.ToString(), dLimit.ToString());
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

                        string UpperCase = string.Format("OutFreq(double);PeakLevel(double);OffSet(string);SpurFreq(double)");
                        // Condition text such as "1000;-3.2;OffSet1;150.000" holds the row
                        // frequency, carrier level, band name and spur offset in kHz to three
                        // decimals.
                        string testData = string.Format("{0};{1};{2};{3:F3}", dFreq, dSignalPeakLevel, "OffSet1", (dSpurPkFreq / 1000));
                        // Each spur is posted to the status service with the result of CheckLimits
                        // against the range -200 to the limit, separately from dutTestResult.
                        bool LimitsStatus = MiscUtils.CheckLimits(dPeakLevel, -200, dLimit);
                        StatusService.UpdateConditionStatus(this, testData, dPeakLevel, -200, dLimit, LimitsStatus ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                        // When the next-peak search lands on the same frequency again, there is no
                        // further peak, and the break stops the loop from reporting that spur
                        // forever.
                        double prevSpurPkFreq = dSpurPkFreq;
                        mPXA.Marker.SetMarkerToNextPeak(MxaSaMarkers.One);
                        dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                        dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));
                        // Any spur reached in this loop fails the whole test, whatever status
                        // CheckLimits gave it.
                        dutTestResult = PrimaryOutcome.Fail; 
                        if (dSpurPkFreq == prevSpurPkFreq)
                        {
                            break;
                        }
                    }

                }

                //Offset Band 2
                if (dStartOffset2 != -1)
                {
                    // Band 2 repeats band 1 with its own offsets: the same +1 MHz shift,
                    // attenuation rule, bandwidth table and spur loop, and it is tagged "OffSet2".
                    mPXA.Frequency.StartFrequencyMHz = Convert.ToDouble(dFreq) + dStartOffset2/1000 + 1;
                    mPXA.Frequency.StopFrequencyMHz = Convert.ToDouble(dFreq)+ dStopOffset2/1000 + 1;

                    if (dStartOffset2 <= 250)
                    {
                        mPXA.Attenuation.AttenuationdB = 26;
                    }
                    else
                    {
                        mPXA.Attenuation.AttenuationdB = 16;
                    }
                    iRef = -10;
                    mPXA.Amplitude.ReferenceLeveldBm = iRef;

                    // The same width table as band 1. For example, a band from 1000 to 3000 kHz
                    // (2000 wide) gets a 1 kHz bandwidth.
                    if ((dStopOffset2 - dStartOffset2) <= 200)
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset2 - dStartOffset2) <= 1000) && ((dStopOffset2 - dStartOffset2) > 200))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset2 - dStartOffset2) <= 5000) && ((dStopOffset2 - dStartOffset2) > 1000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.001;
                    }
                    else if (((dStopOffset2 - dStartOffset2) <= 10000) && ((dStopOffset2 - dStartOffset2) > 5000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.003;
                    }

                    mPXA.Sweep.RestartSweep();

                    if (mPXA.MxaSystem.OperationComplete)
                    {}
                    mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.One);

                    dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                    dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));

                    // Same walk as band 1: reports each peak at or above the limit, marks the test
                    // failed, and stops when the frequency repeats.
                    while ((dPeakLevel >= dLimit) && (dSpurPkFreq != 1000000))
                    {
                        strggg = string.Format("{0,-20}{1,-20}{2,-15}{3,-15}{4,-20}{5,-15}", dFreq.ToString(), dSignalPeakLevel.ToString(), "OffSet2", (dSpurPkFreq / 1000).ToString(), dPeakLevel.ToString(), dLimit.ToString());
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

                        string UpperCase = string.Format("OutFreq(double);PeakLevel(double);OffSet(string);SpurFreq(double)");
                        string testData = string.Format("{0};{1};{2};{3:F3}", dFreq, dSignalPeakLevel, "OffSet2", (dSpurPkFreq / 1000));
                        bool LimitsStatus = MiscUtils.CheckLimits(dPeakLevel, -200, dLimit);
                        StatusService.UpdateConditionStatus(this, testData, dPeakLevel, -200, dLimit, LimitsStatus ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                        double prevSpurPkFreq = dSpurPkFreq;
                        mPXA.Marker.SetMarkerToNextPeak(MxaSaMarkers.One);
                        dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                        dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));
                        dutTestResult = PrimaryOutcome.Fail;
                        // A repeated frequency means the marker did not move, so the band search
                        // ends here.
                        if (dSpurPkFreq == prevSpurPkFreq)
                        {
                            break;
                        }
                    }
                }

                //Offset Band 3
                if (dStartOffset3 != -1)
                {
                    // Band 3 uses the same steps with StartOffset3 and StopOffset3. For Freq 500,
                    // 3000 and 8000 kHz, it sweeps 504.0 to 509.0 MHz with 16 dB attenuation.
                    mPXA.Frequency.StartFrequencyMHz = Convert.ToDouble(dFreq) + dStartOffset3/1000 + 1;
                    mPXA.Frequency.StopFrequencyMHz = Convert.ToDouble(dFreq)+ dStopOffset3/1000 + 1;

                    if (dStartOffset3 <= 250)
                    {
                        mPXA.Attenuation.AttenuationdB = 26;
                    }
                    else
                    {
                        mPXA.Attenuation.AttenuationdB = 16;
                    }
                    iRef = -10;
                    mPXA.Amplitude.ReferenceLeveldBm = iRef;

                    // A 5000 kHz wide band such as 3000–8000 falls in the 1000–5000 step and gets
                    // a 1 kHz bandwidth, not 3 kHz.
                    if ((dStopOffset3 - dStartOffset3) <= 200)
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset3 - dStartOffset3) <= 1000) && ((dStopOffset3 - dStartOffset3) > 200))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset3 - dStartOffset3) <= 5000) && ((dStopOffset3 - dStartOffset3) > 1000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.001;
                    }
                    else if (((dStopOffset3 - dStartOffset3) <= 10000) && ((dStopOffset3 - dStartOffset3) > 5000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.003;
                    }

                    mPXA.Sweep.RestartSweep();

                    if (mPXA.MxaSystem.OperationComplete)
                    {}
                    mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.One);

                    dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                    dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));

                    // Peaks found here are logged and reported as "OffSet3", and each one sets the
                    // result to Fail.
                    while ((dPeakLevel >= dLimit) && (dSpurPkFreq != 1000000))
                    {
                        strggg = string.Format("{0,-20}{1,-20}{2,-15}{3,-15}{4,-20}{5,-15}", dFreq.ToString(), dSignalPeakLevel.ToString(), "OffSet3", (dSpurPkFreq / 1000).ToString(), dPeakLevel.ToString(), dLimit.ToString());
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

                        string UpperCase = string.Format("OutFreq(double);PeakLevel(double);OffSet(string);SpurFreq(double)");
                        string testData = string.Format("{0};{1};{2};{3:F3}", dFreq, dSignalPeakLevel, "OffSet3", (dSpurPkFreq / 1000));
                        bool LimitsStatus = MiscUtils.CheckLimits(dPeakLevel, -200, dLimit);
                        StatusService.UpdateConditionStatus(this, testData, dPeakLevel, -200, dLimit, LimitsStatus ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                        double prevSpurPkFreq = dSpurPkFreq;
                        mPXA.Marker.SetMarkerToNextPeak(MxaSaMarkers.One);
                        dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                        dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));
                        dutTestResult = PrimaryOutcome.Fail;
                        if (dSpurPkFreq == prevSpurPkFreq)
                        {
                            break;
                        }
                    }
                }

                //Offset Band 4
                if (dStartOffset4 != -1)
                {
                    // Band 4 is the last optional band and follows the same order of steps: set
                    // span, set attenuation and reference, set bandwidth, sweep, then search
                    // peaks.
                    mPXA.Frequency.StartFrequencyMHz = Convert.ToDouble(dFreq) + dStartOffset4/1000 + 1;
                    mPXA.Frequency.StopFrequencyMHz = Convert.ToDouble(dFreq) + dStopOffset4/1000 + 1;

                    if (dStartOffset4 <= 250)
                    {
                        mPXA.Attenuation.AttenuationdB = 26;
                    }
                    else
                    {
                        mPXA.Attenuation.AttenuationdB = 16;
                    }
                    iRef = -10;
                    mPXA.Amplitude.ReferenceLeveldBm = iRef;

                    // The same width thresholds as the other bands; a band wider than 10000 kHz
                    // keeps the previous bandwidth.
                    if ((dStopOffset4 - dStartOffset4) <= 200)
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset4 - dStartOffset4) <= 1000) && ((dStopOffset4 - dStartOffset4) > 200))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.00001;
                    }
                    else if (((dStopOffset4 - dStartOffset4) <= 5000) && ((dStopOffset4 - dStartOffset4) > 1000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.001;
                    }
                    else if (((dStopOffset4 - dStartOffset4) <= 10000) && ((dStopOffset4 - dStartOffset4) > 5000))
                    {
                        mPXA.Video.ResolutionBandwidthMHz = 0.003;
                    }

                    mPXA.Sweep.RestartSweep();

                    if (mPXA.MxaSystem.OperationComplete)
                    {}
                    mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.One);

                    dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                    dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));

                    // Peaks at or above the limit are logged and reported as "OffSet4". The loop
                    // ends on the first peak below the limit or on a repeated frequency.
                    while ((dPeakLevel >= dLimit) && (dSpurPkFreq != 1000000))
                    {
                        strggg = string.Format("{0,-20}{1,-20}{2,-15}{3,-15}{4,-20}{5,-15}", dFreq.ToString(), dSignalPeakLevel.ToString(), "OffSet4", (dSpurPkFreq / 1000).ToString(), dPeakLevel.ToString(), dLimit.ToString());
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strggg);

                        string UpperCase = string.Format("OutFreq(double);PeakLevel(double);OffSet(string);SpurFreq(double)");
                        string testData = string.Format("{0};{1};{2};{3:F3}", dFreq, dSignalPeakLevel, "OffSet4", (dSpurPkFreq / 1000));
                        bool LimitsStatus = MiscUtils.CheckLimits(dPeakLevel, -200, dLimit);
                        StatusService.UpdateConditionStatus(this, testData, dPeakLevel, -200, dLimit, LimitsStatus ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                        double prevSpurPkFreq = dSpurPkFreq;
                        mPXA.Marker.SetMarkerToNextPeak(MxaSaMarkers.One);
                        dPeakLevel = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.One));
                        dSpurPkFreq = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.One));
                        dutTestResult = PrimaryOutcome.Fail;
                        if (dSpurPkFreq == prevSpurPkFreq)
                        {
                            break;
                        }
                    }
                } 

                // Reached only by rows that were not skipped, after all their enabled bands have
                // been searched.
                IncrementProgress();
            }//for          
            // Pass only if no band of any measured row had a peak at or above its limit.
            return dutTestResult;
        }

        /// <summary>
        /// Sets initial values of the RF attenuators.
        /// </summary>
        void InitATT()
        {
            // All four attenuator values are assigned before the single RfAtten_Write call.
            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;
            mRegisterSource.RfAtten_Write();
            // The thread pauses 2 ms after the write before returning.
            Thread.Sleep(2);
        }
         
        #endregion // Unit Methods
        	
    }//class
}//namespace
