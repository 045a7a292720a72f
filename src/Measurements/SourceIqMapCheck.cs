/*
 * Tunes a source until its local-oscillator feedthrough and its image fall below limits set
 * relative to a test tone, driven row by row from a CSV table. UserSetup presets the spectrum
 * analyzer and signal generator, initializes the source registers and loads the table for the
 * board version. UserRun then walks the rows in order. A LOFeedThrough row tunes the source, plays
 * a sine waveform, finds the tone and calls getMinFeedThrough, which steps four DAC values. An
 * ImageRejection row calls getMinImageRejection, which steps the generator's IQ gain and skew, and
 * reuses the image frequency and tone level left by the preceding LOFeedThrough row.
 */
using System.IO.Ports;
using System;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

using Agilent.TMFramework.Core;
using Agilent.TMFramework.TMAutomation;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.SubmoduleParts;
using Agilent.TMFramework.TestExecutive;
using Agilent.TMFramework.UserInterface;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;

using Agilent.Etms.Drivers.DirectIO;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Utility;

using Agilent.Apa.Padb;
using Agilent.SAFaultDetectives.TestLib;

using Agilent.NPIM943X.Modulator_and_Source;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    internal partial class SourceIqMapCheck : M9430xPretestBase
    {
        #region Private Constants
        /// <summary>
        /// Tolerance used by both searches: a step counts as worse only if its reading exceeds the
        /// previous reading by more than 1e-5. So a reading of -59.999995 after -60 still counts as
        /// no worse, and the walk goes on in that direction.
        /// </summary>
        private const double eps = 1e-5;

        #endregion
        
        #region Private Data

        /// <summary>
        /// Table loaded in UserSetup. UserRun reads each setting by row key and column header.
        /// </summary>
        protected CSVDrivingData mCsvData;
        protected ArrayList mCsvSubTests;

        //Instruments
        [ResourceAttribute(ResourceKind.Optional, "SA")]
        private IMXASpectrumAnalyzer mSA;

        [ResourceAttribute(ResourceKind.Optional, "SG")]
        private IMXGRfSource mSG;

        /// <summary>
        /// Both flags are set to true at the start of UserRun. While a flag is set, its search
        /// writes the starting values from the Init fields to hardware before taking its first
        /// reading.
        /// </summary>
        private bool bNeedStart_LOFeedThrough;
        private bool bNeedStart_ImageRejection;

        // private variable


        private int iDAC_C_ID = 2;
        /// <summary>
        /// Indices into Register_Source.DAC_value, also passed to DAC_Write. The feedthrough search
        /// moves C and D as one opposing pair and G and H as another.
        /// </summary>
        private int iDAC_D_ID = 3;
        private int iDAC_G_ID = 6;
        private int iDAC_H_ID = 7;

        // private limit value 

        private double dIQGainBalanceLowLimit = -1;
        private double dIQGainBalanceUpLimit = 1;

        /// <summary>
        /// These bounds and the gain balance bounds above are inclusive. In getMinImageRejection, a
        /// step that leaves its range ends that direction of the walk.
        /// </summary>
        private double dIQQuadratureLowLimit = -10;
        private double dIQQuadratureUpLimit = 10;

        /// <summary>
        /// The inclusive range 0 to 65535 is checked for all four DAC values before each DAC write
        /// in getMinFeedThrough.
        /// </summary>
        private int iDAC_C_LowLimit = 0;
        private int iDAC_C_UpLimit = 65535;

        private int iDAC_D_LowLimit = 0;
        private int iDAC_D_UpLimit = 65535;

        private int iDAC_G_LowLimit = 0;
        private int iDAC_G_UpLimit = 65535;

        private int iDAC_H_LowLimit = 0;
        private int iDAC_H_UpLimit = 65535;
        

        //private limit value for adjusting step length
        private double dIQGainBalanceMinimum = 0.001;
        private double dIQQuadratureMinimum = 0.01;

        private int iDAC_C_Minimum = 1;
        private int iDAC_G_Minimum = 1;

        private double dSpan = 5;

        // private input parameter and result parameter for LOFeedThrough and ImageRejection
        private double dIQGainBalanceInit;
        /// <summary>
        /// This field and the DAC Init fields below are the starting point of the searches. UserRun
        /// loads them from the current CSV row before either search runs. The searches copy them
        /// into locals and never write them back, so each row starts from its own table values.
        /// </summary>
        private double dIQQuadratureInit;

        private int iDAC_C_Init;
        private int iDAC_D_Init;
        private int iDAC_G_Init;
        private int iDAC_H_Init;

        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion
        #region Constructor(s)

        /// <summary>
        /// Required by the Windows.Forms designer.
        /// Not used in this class.
        /// </summary>
        /// <param name="container"></param>
        public SourceIqMapCheck(IContainer container)
            : base(container)
        {
        }

        public SourceIqMapCheck()
        {
        }

        #endregion


        #region UserAssemble and friends

        /// <summary>
        /// Resolves the SA and SG submodules by name and interface. UserSetup uses both right away,
        /// so they must be resolved here first.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();

            //Instruments
            mSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
            
        }
        #endregion

        #region UserSetup /UserCleanup and friends

        /// <summary>
        /// Perform any initialization needed prior to running sub tests
        /// </summary>
        protected override void UserSetup()
        {
            // The base setup runs first, before this class builds its register object and programs
            // the instruments.
            base.UserSetup();

            // The board version stored here later picks the CSV table and filters rows in UserRun,
            // so it must be set before either of those steps.
            mRegisterSource = new Register_Source();
            //get whether the HW is BG22
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            //update the board version of MSO
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1);
            //initialize the state and value of the register in MSO.
            mRegisterSource.Ininitial_Source();
            
            //Instrument Setup
            mSA.DeviceTimeOutmSec = 100000;
            // Presets the analyzer, then sets a 5 MHz span, automatic resolution bandwidth and
            // attenuation, a 20 dBm reference level and single-sweep mode. In single-sweep mode,
            // each later INIT:IMM takes one fresh sweep.
            mSA.MxaSystem.Preset();


            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            //set look span to 5 MHz
            mSA.DirectIOCommands.WriteDevice("SENS:FREQ:SPAN 5 MHZ");

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            mSA.DirectIOCommands.WriteDevice("SENS:BAND:RES:AUTO ON");
            mSA.DirectIOCommands.WriteDevice("SENS:POW:ATT:AUTO ON");
            mSA.DirectIOCommands.WriteDevice("DISP:WIND:TRACE:Y:SCAL:RLEV 20 DBM");

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }
            mSA.DirectIOCommands.WriteDevice("INIT:CONT OFF");
            // Presets the generator, then the IEEE 488.2 *RCL command recalls a stored instrument
            // state before any waveform is played.
            mSG.SourceSystem.Preset();
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }

            mSG.DirectIOCommands.WriteDevice("*RCL 1,1");
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }
            
            // Cannon20 boards use their own table, and every other board version uses the default
            // table.
            switch ((Register_Source.BoardVersion)mRegisterSource.MSOBoardVersion)
            {
                case Register_Source.BoardVersion.Cannon20:
                    mCsvData = new CSVDrivingData(base.ConfigurationService.WorkingDirectory + @"\csv\Cannon20\MSOIqMapCheckCannon20.csv");
                    break;
                default:
                    mCsvData = new CSVDrivingData(base.ConfigurationService.WorkingDirectory + @"\csv\SourceIqMapCheck.csv");
                    break;
            }
            // The key list fixes the row order. The order matters, because an ImageRejection row
            // depends on values left by the row before it.
            mSubTests = mCsvData.GetKeyDataList();

            // Common parameters are set up last, after the table is loaded. UserCleanup undoes
            // them with CleanCommonPara.
            InitCommonPara();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();

            // Closes the source register interface first, then releases the common parameters.
            mRegisterSource.Close_Source();
            CleanCommonPara();
        }
        #endregion
        /// <summary>
        /// Runs every table row and returns the outcome. The outcome is reset to NotTested on each
        /// full pass and set to Fail by any row out of limits, or to Aborted on an abort request.
        /// The outer do-while reruns the whole table when checkFlagsAndPause asks for it.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool testRepeat = false;
            bool abortFlag = false;

            string strTemp;
            string strMeasTemp = "";
            double dUL, dLL;

            double dMeasFreq = 0;
            double dImageFreq = 0;
            double dPeakFreqMHz = 0;
            double dOffsetFreq = -1;
            double dResult;

            double dATT1, dATT2, dATT3, dATT4;
            int iAmp7;

            double dMeasAmpl = 0, dTemp1, dTemp2 = 0;

            PrimaryOutcome outcome = TMFramework.ComponentModel.PrimaryOutcome.NotTested;

            // Re-arms both searches so that the first row of this run writes its starting values
            // to hardware.
            bNeedStart_LOFeedThrough = true;
            bNeedStart_ImageRejection = true;
            // The total equals the row count, but rows skipped by the board filter below never
            // call IncrementProgress, so the bar may stop short of full.
            SetProgressBarTotalSteps(mSubTests.Count); 

            do
            {
                outcome = TMFramework.ComponentModel.PrimaryOutcome.NotTested;
                testRepeat = false;

                int iCurrentTest = 0;

                // Writes the station name and a column header to the log. Each measured row later
                // appends one line under these columns.
                sStationName = SystemInformation.ComputerName;

                strTemp = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, strTemp);
                strTemp = string.Format("Source_IqMapCheck");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, strTemp);
                strTemp = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "Meas", "Freq", "SignalAmpl", "MeasAmpl", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, strTemp);
                strTemp = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", " ", "(MHz)", "(dBm)", "(dBm)", "(dBc)         (dBc)       (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, strTemp);
                strTemp = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, strTemp);

                // testRepeat is cleared at the top of each pass. Once a row sets it, the guard
                // below skips the remaining rows and the outer loop starts the table again.
                for (iCurrentTest = 0; iCurrentTest < mSubTests.Count; iCurrentTest++)
                {
                    //Retrieve settings
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "Meas", out strMeasTemp);
                    // Frequencies are in MHz, and the ATT columns give attenuator settings in dB
                    // for setAmplitude.
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "Freq(MHz)", out dMeasFreq);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "ATT1(dB)", out dATT1);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "ATT2(dB)", out dATT2);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "ATT3(dB)", out dATT3);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "ATT4(dB)", out dATT4);

                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "AMP7(NOUNITS)", out iAmp7);


                    // These calls overwrite the shared Init fields, which the search for this row
                    // reads as its starting point.
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "IQGainBalanceInit(NOUNITS)", out dIQGainBalanceInit);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "IQQuadratureInit(NOUNITS)", out dIQQuadratureInit);

                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "DAC_C_Init(NOUNITS)", out iDAC_C_Init);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "DAC_D_Init(NOUNITS)", out iDAC_D_Init);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "DAC_G_Init(NOUNITS)", out iDAC_G_Init);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "DAC_H_Init(NOUNITS)", out iDAC_H_Init);


                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "Units", out strTemp);
                    // LL and UL are relative limits in dBc, compared against the tone-to-spur
                    // difference computed below.
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "LL", out dLL);
                    mCsvData.GetData(mSubTests[iCurrentTest].ToString(), "UL", out dUL);

                    // In this switch, continue acts on the row loop and skips the row. On Cannon35
                    // boards, rows below 380 MHz are skipped; on Cannon30 boards, rows below 75
                    // MHz are skipped. Other versions run every row.
                    switch (((Register_Source.BoardVersion)mRegisterSource.MSOBoardVersion))
                    {
                        case Register_Source.BoardVersion.Cannon35:
                            if (dMeasFreq < 380) { continue; }
                            break;
                        case Register_Source.BoardVersion.Cannon30:
                            if (dMeasFreq < 75) { continue; }
                            break;
                        default:
                            break;
                    }
                    if (!testRepeat)
                    {
                        if (!base.AbortRequested)
                        {
                            do
                            {
                                if (strMeasTemp.Equals("LOFeedThrough"))
                                {
                                    // Source steps come first: tune, start the sine waveform, set
                                    // the IQ drive, then set the attenuators and switches. Only
                                    // after these does the analyzer measure the tone.
                                    setFrequency(dMeasFreq);

                                    playARB("SINE_1M_100M_clk_P100");

                                    // setIQDriveLevel turns -16.7 into an attenuation of 16.7 -
                                    // 0.5 + 9 = 25.2.
                                    setIQDriveLevel(-16.7);

                                    setAmplitude(dATT1, dATT2, dATT3, dATT4, iAmp7);

                                    // Centers the analyzer on the carrier and resets the reference
                                    // level to 20 dBm before the first sweep, so a strong tone is
                                    // not clipped.
                                    strTemp = string.Format("SENS:FREQ:CENT {0} MHZ", dMeasFreq);
                                    mSA.DirectIOCommands.WriteDevice(strTemp);
                                    if (mSA.MxaSystem.OperationComplete == false)
                                    {
                                    }

                                    strTemp = string.Format("DISP:WIND:TRACE:Y:SCAL:RLEV {0} DBM", 20);
                                    mSA.DirectIOCommands.WriteDevice(strTemp);
                                    if (mSA.MxaSystem.OperationComplete == false)
                                    {
                                    }
                                    mSA.DirectIOCommands.WriteDevice("INIT:IMM");

                                    if (mSA.MxaSystem.OperationComplete == false)
                                    {
                                    }

                                    mSA.DirectIOCommands.WriteDevice("CALC:MARK1:STAT ON");
                                    mSA.DirectIOCommands.WriteDevice("CALC:MARK:MAX");


                                    if (mSA.MxaSystem.OperationComplete == false)
                                    {
                                    }
                                    // The marker frequency is returned in Hz and divided by 1e6 to
                                    // compare with the MHz values from the table.
                                    dPeakFreqMHz = double.Parse(mSA.MeasurementAcquisition.ReadMarkerPeakFrequency(MxaSaMarkers.Marker1)) / (double)1e6;
                                    dMeasAmpl = double.Parse(mSA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Marker1));
                                    // Walks the marker over successive peaks until it sits within
                                    // 0.9 MHz of the tone at dMeasFreq - dOffsetFreq. With
                                    // dOffsetFreq = -1 the target is dMeasFreq + 1, for example
                                    // 1001 MHz at a 1000 MHz carrier. If the marker stops moving
                                    // before such a peak is found, the row is reported as an error.
                                    while (Math.Abs((dPeakFreqMHz - (dMeasFreq - dOffsetFreq))) > 0.9)
                                    {
                                        double dPrevPeakFreqMHz = dPeakFreqMHz;
                                        mSA.Marker.SetMarkerToNextPeak(MxaSaMarkers.Marker1);
                                        mSA.DirectIOCommands.ReadDevice("CALC:MARK:X?", ref dPeakFreqMHz);
                                        dPeakFreqMHz = dPeakFreqMHz / (double)1e6;
                                        if (dPeakFreqMHz == dPrevPeakFreqMHz)
                                            throw new System.Exception("Expected tone not found for SourceIqMapCheck");
                                        mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dMeasAmpl);
                                    }

                                    // Moves the reference level to the tone's measured amplitude.
                                    // The next sweep is then scaled around the tone and its nearby
                                    // spurs.
                                    strTemp = string.Format("DISP:WIND:TRACE:Y:SCAL:RLEV {0} DBM", dMeasAmpl);
                                    mSA.DirectIOCommands.WriteDevice(strTemp);
                                    if (mSA.MxaSystem.OperationComplete == false)
                                    {
                                    }

                                    strTemp = string.Format("SENS:FREQ:CENT {0} MHZ", dMeasFreq);
                                    mSA.DirectIOCommands.WriteDevice(strTemp);

                                    if (mSA.MxaSystem.OperationComplete == false)
                                    {
                                    }


                                    // After the re-center and one fresh sweep, the marker returns
                                    // to the tone found above, and its frequency and level are
                                    // read again on the new scale.
                                    mSA.DirectIOCommands.WriteDevice("INIT:IMM");
                                    if (mSA.MxaSystem.OperationComplete == false)
                                    {
                                    }

                                    mSA.Marker.SetMarkerToFrequencyMHz(MxaSaMarkers.Marker1, dPeakFreqMHz);
                                    mSA.DirectIOCommands.ReadDevice("CALC:MARK:X?", ref dPeakFreqMHz);
                                    dPeakFreqMHz = dPeakFreqMHz / (double)1e6;
                                    mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dMeasAmpl);

                                    // With the tone at 1001 MHz and dOffsetFreq = -1, feedthrough
                                    // is measured at 1000 MHz and the image at 999 MHz. The image
                                    // frequency is kept for the next ImageRejection row.
                                    dTemp1 = dPeakFreqMHz + dOffsetFreq;
                                    dImageFreq = dPeakFreqMHz + 2 * dOffsetFreq;
                                    // The relative limit becomes absolute: UL = -45 dBc with a
                                    // tone at -5 dBm gives -50 dBm. The search stops as soon as
                                    // its reading drops below that.
                                    dTemp2 = getMinFeedThrough(dTemp1, dUL + dMeasAmpl);
                                    
                                }
                                else if (strMeasTemp.Equals("ImageRejection"))
                                {
                                   
                                    // Uses dImageFreq and dMeasAmpl from the most recent
                                    // LOFeedThrough row in this run. If an ImageRejection row came
                                    // first, both would still hold their starting value of 0.
                                    dTemp2 = getMinImageRejection(dImageFreq, dUL + dMeasAmpl);
                                   


                                }
                                else
                                {
                                    // Any Meas value other than the two names ends the run with an
                                    // exception.
                                    throw new System.Exception("Meas' val error for SourceIqMapCheck");
                                }
                                
                                strTemp = string.Format("{0,-10}{1,-10:F2}{2,-10:F2}{3,-10:F2}| ", strMeasTemp, dMeasFreq, dMeasAmpl, dTemp2);
                                // Spur level minus tone level, in dBc: -52 dBm against a -5 dBm
                                // tone gives -47.
                                dResult = dTemp2 - dMeasAmpl;

                                // The log line accepts results from LL up to UL + 3. The condition
                                // status below checks the same result against LL and UL.
                                if ((dResult) >= dLL && (dResult) <= dUL + 3)
                                {
                                    strTemp = string.Format("{0}{1,-10:F2}{2,-10}{3,-10}  ", strTemp, dResult, dLL, dUL);
                                }
                                else
                                {
                                    strTemp = string.Format("{0}{1,-10:F2}{2,-10}{3,-10}  FAIL", strTemp, dResult, dLL, dUL); 
                                    outcome = TMFramework.ComponentModel.PrimaryOutcome.Fail;
                                }
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, strTemp);
                                // condRepeat repeats the same row, and testRepeat reruns the whole table
                                // from the start, as the enclosing do-while loops show.
                                checkFlagsAndPause(iCurrentTest, 1, "", out condRepeat, out testRepeat, out abortFlag);
                                
                                if (AbortRequested)
                                    outcome = TMFramework.ComponentModel.PrimaryOutcome.Aborted;

                                string strCondition = string.Format("Measurement(string);Frequency(double);Signal Amplitude(double);Measure Amplitude(double)");
                                // Builds the condition as semicolon-separated fields: measurement
                                // name, frequency, tone amplitude and spur amplitude.
                                strCondition = string.Format("{0};{1:F2};{2:F2};{3:F2}", strMeasTemp, dMeasFreq, dMeasAmpl, dTemp2);
                                bool bStatus = MiscUtils.CheckLimits(dResult, dLL, dUL);

                                StatusService.UpdateConditionStatus(
                                    this,
                                    strCondition,
                                    dResult,
                                    dLL,
                                    dUL,
                                    bStatus ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                                // Counts each measurement, including repeats of the same row.
                                IncrementProgress();
                            } while (condRepeat == true); 

                        }
                    
                    }
                    
                }
            } while (testRepeat == true);
            

            return outcome;
        }

        /// <summary>
        /// Selects the sine ARB waveform and turns the ARB on. It then sets external baseband
        /// optimization, a 225 mV common offset and IQ adjustment, turns digital modulation on and
        /// sets a 100 MHz sample clock. Each step is followed by an *OPC? query.
        /// </summary>
        private void playARB(string filename)
        {
            string strTemp = string.Format(":SOURce:RADio:ARB:WAVeform 'ARBI:{0}'", "SINE_1M_100M_clk_P100");
            mSG.DirectIOCommands.WriteDevice(strTemp);
            mSG.DirectIOCommands.WriteDevice(":SOURce:RADio:ARB on");
            mSG.DirectIOCommands.WriteDevice(":RADio:ARB:RSCaling 70");
            mSG.DirectIOCommands.WriteDevice("*OPC?");
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }

           
            //Optimize for external baseband
            mSG.DirectIOCommands.WriteDevice(":DM:CORRection:OPTimization EXTernal");
            mSG.DirectIOCommands.WriteDevice("*OPC?");
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }


            mSG.DirectIOCommands.WriteDevice(":DM:IQADjustment:EXTernal:COFFset 225mV");
            mSG.DirectIOCommands.WriteDevice("*OPC?");
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }

            mSG.DirectIOCommands.WriteDevice(":DM:IQADjustment ON");
            mSG.DirectIOCommands.WriteDevice("*OPC?");
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }

            mSG.DirectIOCommands.WriteDevice(":DM:STATe ON");
            mSG.DirectIOCommands.WriteDevice("*OPC?");
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }
            mSG.DirectIOCommands.WriteDevice(":RADio:ARB:SCLock:RATE 100MHz");
            mSG.DirectIOCommands.WriteDevice("*OPC?");
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }
        }

        /// <summary>
        /// Converts a scaling value into the IQ modulation attenuation as -scaling - 0.5 + 9, so
        /// -16.7 gives 25.2, and writes it to the generator.
        /// </summary>
        private void setIQDriveLevel(double dDACScaling)
        {
            double dDACVal;
            string strTemp;

            dDACVal = -dDACScaling - 0.5 + 9;

            strTemp = string.Format(":RADio:ARB:IQ:MODulation:ATTen {0}", dDACVal);
            mSG.DirectIOCommands.WriteDevice(strTemp);
            if (mSG.SourceSystem.OperationComplete == false)
            {
            }
        }

        /// <summary>
        /// Hands the MHz value to the shared tuning routine as a decimal.
        /// </summary>
        private void setFrequency(double dValue)
        {
            SetFreqAndAutoBand(Convert.ToDecimal(dValue));
        }

        private bool measFeedThroughAndImage(double dFreq, double dIQOffsetFreq, double dFeedThroughLimitdBc, double dImageLimitdBc, out double dPeakAmpl, out double dFeedThroughAmpl, out double dImageAmpl)
        {
            bool bRes = true;
            string strTemp;
            double dPeakFreq = 0;

            dPeakAmpl = 0;
            dFeedThroughAmpl = 0;
            dImageAmpl = 0;

            mSA.DirectIOCommands.WriteDevice("INST:SEL SA");
            mSA.DirectIOCommands.WriteDevice("CONFigure:SANalyzer");

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            //set look span to 5 MHz
            mSA.DirectIOCommands.WriteDevice("SENS:FREQ:SPAN 5 MHZ");

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            mSA.DirectIOCommands.WriteDevice("SENS:BAND:RES:AUTO ON");
            mSA.DirectIOCommands.WriteDevice("SENS:POW:ATT:AUTO ON");
            mSA.DirectIOCommands.WriteDevice("DISP:WIND:TRACE:Y:SCAL:RLEV 20 DBM");

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            mSA.DirectIOCommands.WriteDevice("INIT:CONT OFF");

            strTemp = string.Format("SENS:FREQ:CENT {0} MHZ", dFreq);
            mSA.DirectIOCommands.WriteDevice(strTemp);

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }


            mSA.DirectIOCommands.WriteDevice("INIT:IMM");

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            mSA.DirectIOCommands.WriteDevice("CALC:MARK1:STAT ON");
            mSA.DirectIOCommands.WriteDevice("CALC:MARK:MAX");
            if (mSA.MxaSystem.OperationComplete == false)
            {
            }
           
            mSA.DirectIOCommands.ReadDevice("CALC:MARK:X?", ref dPeakFreq);
            dPeakFreq = dPeakFreq / (double)1e6;
            mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dPeakAmpl);

            while (Math.Abs((dPeakFreq - (dFreq - dIQOffsetFreq))) > 0.9)
            {
                double dPrevPeakFreq = dPeakFreq;
                mSA.Marker.SetMarkerToNextPeak(MxaSaMarkers.Marker1);
                mSA.DirectIOCommands.ReadDevice("CALC:MARK:X?", ref dPeakFreq);
                dPeakFreq = dPeakFreq / (double)1e6;
                if (dPeakFreq == dPrevPeakFreq)
                    return false;
                mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dPeakAmpl);
            }

            strTemp = string.Format("DISP:WIND:TRACE:Y:SCAL:RLEV {0} DBM", dPeakAmpl);
            mSA.DirectIOCommands.WriteDevice(strTemp);
            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            strTemp = string.Format("SENS:FREQ:CENT {0} MHZ", dFreq);
            mSA.DirectIOCommands.WriteDevice(strTemp);

            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            mSA.DirectIOCommands.WriteDevice("INIT:IMM");
            if (mSA.MxaSystem.OperationComplete == false)
            {
            }
          
            mSA.Marker.SetMarkerToFrequencyMHz(MxaSaMarkers.Marker1, dPeakFreq);
            mSA.DirectIOCommands.ReadDevice("CALC:MARK:X?", ref dPeakFreq);
            dPeakFreq = dPeakFreq / (double)1e6;
            mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dPeakAmpl);

            double dMeasFreq = dPeakFreq + dIQOffsetFreq;
            mSA.Marker.SetMarkerToFrequencyMHz(MxaSaMarkers.Marker1, dMeasFreq);
            mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dFeedThroughAmpl);

            double dMeasFreq2 = dPeakFreq + 2.0 * dIQOffsetFreq;
            mSA.Marker.SetMarkerToFrequencyMHz(MxaSaMarkers.Marker1, dMeasFreq2);
            mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dImageAmpl);
            if ((dFeedThroughAmpl - dPeakAmpl) > dFeedThroughLimitdBc && dFeedThroughAmpl > -95)
                bRes = false;
            if ((dImageAmpl - dPeakAmpl) > dImageLimitdBc && dImageAmpl > -95)
                bRes = false;

            return bRes;
        }


        /// <summary>
        /// An iAmp7 of 1 sets the four switches to 1, and any other value sets them to 0. The
        /// switch state is written before the four attenuators, with a 1 ms pause after each write.
        /// MSO_IQ_CM_Tune runs last, after all register writes.
        /// </summary>
        private void setAmplitude(double dATT1, double dATT2, double dATT3, double dATT4, int iAmp7)
        {
            if (iAmp7 == 1)
            {
                mRegisterSource.Switch_U64_Num = 1;
                mRegisterSource.Switch_U65_Num = 1;
                mRegisterSource.Switch_U29_Num = 1;
                mRegisterSource.Switch_U59_Num = 1;
            }
            else {
                mRegisterSource.Switch_U64_Num = 0;
                mRegisterSource.Switch_U65_Num = 0;
                mRegisterSource.Switch_U29_Num = 0;
                mRegisterSource.Switch_U59_Num = 0;
            }
            mRegisterSource.RfControl_Write();
            Thread.Sleep(1);

            mRegisterSource.AT31_Atten = dATT1;
            mRegisterSource.AT38_Atten = dATT2;
            mRegisterSource.AT32_Atten = dATT3;
            mRegisterSource.AT34_Atten = dATT4;
            mRegisterSource.RfAtten_Write();
            Thread.Sleep(1);

            MSO_IQ_CM_Tune();
        }

        /// <summary>
        /// Each DAC value is stored in the shared Register_Source.DAC_value array before DAC_Write
        /// is called for its index, and the write sends that stored value. Only the pair whose flag
        /// is set is written, so a search step touches either C/D or G/H.
        /// </summary>
        private void setFeedthroughParam(int iDAC_C, int iDAC_D, int iDAC_G, int iDAC_H, bool adjustC, bool adjustG)
        {
            if (adjustC)
            {
                Register_Source.DAC_value[iDAC_C_ID] = Convert.ToDecimal(iDAC_C);
                mRegisterSource.DAC_Write(iDAC_C_ID);
                Thread.Sleep(1);

                Register_Source.DAC_value[iDAC_D_ID] = Convert.ToDecimal(iDAC_D);
                mRegisterSource.DAC_Write(iDAC_D_ID);
                Thread.Sleep(1);
            }
            if (adjustG)
            {
                Register_Source.DAC_value[iDAC_G_ID] = Convert.ToDecimal(iDAC_G);
                mRegisterSource.DAC_Write(iDAC_G_ID);
                Thread.Sleep(1);

                Register_Source.DAC_value[iDAC_H_ID] = Convert.ToDecimal(iDAC_H);
                mRegisterSource.DAC_Write(iDAC_H_ID);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Writes the IQ gain balance, the quadrature skew, or both, depending on the two flags.
        /// The search changes one at a time, so the other keeps its last written value.
        /// </summary>
        private void setImagerejectionParam(double dIQGainBalance, double dIQQuadrature, bool adjustIQGB, bool adjustIQQ)
        {
            string strTemp;
            if (adjustIQGB)
            {
                strTemp = string.Format(":DM:IQADjustment:GAIN {0}", dIQGainBalance);
                mSG.DirectIOCommands.WriteDevice(strTemp);
            }

            if (adjustIQQ)
            {
                strTemp = string.Format(":DM:IQADjustment:QSKew {0}", dIQQuadrature);
                mSG.DirectIOCommands.WriteDevice(strTemp);
            }

            if (mSG.SourceSystem.OperationComplete == false)
            {
            }
        }

        private void setImagerejectionParam(double dIQGainBalance, double dIQQuadrature)
        {
            string strTemp;
            strTemp = string.Format(":DM:IQADjustment:GAIN {0}", dIQGainBalance);
            mSG.DirectIOCommands.WriteDevice(strTemp);
            strTemp = string.Format(":DM:IQADjustment:QSKew {0}", dIQQuadrature);
            mSG.DirectIOCommands.WriteDevice(strTemp);

            if (mSG.SourceSystem.OperationComplete == false)
            {
            }
        }

        /// <summary>
        /// Inclusive on both ends, so values equal to either bound pass.
        /// </summary>
        private bool checkLimit(double val, double lowerL, double upperL)
        {
            if (val >= lowerL && val <= upperL)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool checkLimit(int val, int lowerL, int upperL)
        {
            if (val >= lowerL && val <= upperL)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes one fresh sweep, places marker 1 at the given MHz frequency and returns its level
        /// in dBm. All search readings come through here.
        /// </summary>
        private double getAmpl(double dMeasFreq)
        {
            string strTemp;
            double dMeasAmpl = 0;
            mSA.DirectIOCommands.WriteDevice("INIT:IMM");
            if (mSA.MxaSystem.OperationComplete == false)
            {
            }

            mSA.Marker.SetMarkerToFrequencyMHz(MxaSaMarkers.Marker1, dMeasFreq);
            mSA.DirectIOCommands.ReadDevice("CALC:MARK:Y?", ref dMeasAmpl);
            return dMeasAmpl;
        }

        

        /// <summary>
        /// Writes the chosen DAC pair or pairs, then reads the level at the feedthrough frequency.
        /// </summary>
        private double getFeedThrough(double dMeasFreq, int iDAC_C, int iDAC_D, int iDAC_G, int iDAC_H, bool adjustC, bool adjustG)
        {
            setFeedthroughParam(iDAC_C, iDAC_D, iDAC_G, iDAC_H, adjustC, adjustG);

            return getAmpl(dMeasFreq);
        }

        /// <summary>
        /// Writes the chosen IQ setting, then reads the level at the image frequency.
        /// </summary>
        private double getImagerejection(double dMeasFreq, double dIQGainBalance, double dIQQuadrature, bool adjustIQGB, bool adjustIQQ)
        {
            setImagerejectionParam(dIQGainBalance, dIQQuadrature, adjustIQGB, adjustIQQ);

            return getAmpl(dMeasFreq);
        }

        private double getImagerejection(double dMeasFreq, double dIQGainBalance, double dIQQuadrature)
        {
            setImagerejectionParam(dIQGainBalance, dIQQuadrature);

            return getAmpl(dMeasFreq);
        }

        /// <summary>
        /// Coordinate search over the DAC values that minimizes the level at dMeasFreq. It stops
        /// once a reading falls below dLimit, in dBm. It returns the last reading, which matches
        /// the values left in hardware after each step-back.
        /// </summary>
        private double getMinFeedThrough(double dMeasFreq, double dLimit)
        {

            // Step sizes go from coarse to fine. Each size walks both pairs in both directions
            // before the next, smaller size is used.
            int[] stepArry ={ 1000, 100, 10 };
            // The locals start from the row's Init values. The Init fields themselves are not
            // changed.
            int iDAC_C = iDAC_C_Init, iDAC_D = iDAC_D_Init, iDAC_G = iDAC_G_Init, iDAC_H = iDAC_H_Init;

            double dMeasAmpl;
            double dMeasAmplNew;

            int itemp = 0;
            bool bIncrease;

            // On the first call in a run, all four Init values are written before the first
            // reading. Otherwise, the current hardware state is read as it stands.
            if (bNeedStart_LOFeedThrough)
            {
                dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, true, true);
            }
            else {
                dMeasAmplNew = getAmpl(dMeasFreq);
                bNeedStart_LOFeedThrough = false;
            }
            
            dMeasAmpl = dMeasAmplNew;

            while(true)
            {
                
                // for final value, the val lower, then meas-value lower, the it the better. but the val must bbetwwen UL ~ LL(limit value)
                if (dMeasAmpl < dLimit)
                    break;

                for (int i = 0; i < stepArry.Length; i++)
                {
                    while (true)
                    {
                        // C and D move by the same step in opposite directions. For example, a
                        // step of 1000 from 30000 and 35000 gives 31000 and34000.
                        iDAC_C = iDAC_C + stepArry[i];
                        iDAC_D = iDAC_D - stepArry[i];

                        // A step that takes any DAC value out of 0 to 65535 ends this direction
                        // before any write.
                        if (!checkLimit(iDAC_C, iDAC_C_LowLimit, iDAC_C_UpLimit))
                            break;
                        if (!checkLimit(iDAC_D, iDAC_D_LowLimit, iDAC_D_UpLimit))
                            break;
                        if (!checkLimit(iDAC_G, iDAC_G_LowLimit, iDAC_G_UpLimit))
                            break;
                        if (!checkLimit(iDAC_H, iDAC_H_LowLimit, iDAC_H_UpLimit))
                            break;

                        dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, true, false);

                        // If the reading got worse by more than eps, the step is undone and
                        // written again, and the level is re-read. This leaves hardware and
                        // dMeasAmpl at the best point found in this direction.
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            iDAC_C = iDAC_C - stepArry[i];
                            iDAC_D = iDAC_D + stepArry[i];
                            dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, true, false);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }

                    while (true)
                    {
                        // Same walk in the opposite direction, starting from wherever the upward
                        // walk stopped.
                        iDAC_C = iDAC_C - stepArry[i];
                        iDAC_D = iDAC_D + stepArry[i];

                        if (!checkLimit(iDAC_C, iDAC_C_LowLimit, iDAC_C_UpLimit))
                            break;
                        if (!checkLimit(iDAC_D, iDAC_D_LowLimit, iDAC_D_UpLimit))
                            break;
                        if (!checkLimit(iDAC_G, iDAC_G_LowLimit, iDAC_G_UpLimit))
                            break;
                        if (!checkLimit(iDAC_H, iDAC_H_LowLimit, iDAC_H_UpLimit))
                            break;

                        dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, true, false);
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            iDAC_C = iDAC_C + stepArry[i];
                            iDAC_D = iDAC_D - stepArry[i];
                            dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, true, false);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }

                    while (true)
                    {
                        // The G/H pair walks the same way. Only G and H are written here, and C
                        // and D keep their last values.
                        iDAC_G = iDAC_G + stepArry[i];
                        iDAC_H = iDAC_H - stepArry[i];

                        if (!checkLimit(iDAC_C, iDAC_C_LowLimit, iDAC_C_UpLimit))
                            break;
                        if (!checkLimit(iDAC_D, iDAC_D_LowLimit, iDAC_D_UpLimit))
                            break;
                        if (!checkLimit(iDAC_G, iDAC_G_LowLimit, iDAC_G_UpLimit))
                            break;
                        if (!checkLimit(iDAC_H, iDAC_H_LowLimit, iDAC_H_UpLimit))
                            break;

                        dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, false, true);
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            iDAC_G = iDAC_G - stepArry[i];
                            iDAC_H = iDAC_H + stepArry[i];
                            dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, false, true);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }

                    while (true)
                    {
                        iDAC_G = iDAC_G - stepArry[i];
                        iDAC_H = iDAC_H + stepArry[i];

                        if (!checkLimit(iDAC_C, iDAC_C_LowLimit, iDAC_C_UpLimit))
                            break;
                        if (!checkLimit(iDAC_D, iDAC_D_LowLimit, iDAC_D_UpLimit))
                            break;
                        if (!checkLimit(iDAC_G, iDAC_G_LowLimit, iDAC_G_UpLimit))
                            break;
                        if (!checkLimit(iDAC_H, iDAC_H_LowLimit, iDAC_H_UpLimit))
                            break;

                        dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, false, true);
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            iDAC_G = iDAC_G + stepArry[i];
                            iDAC_H = iDAC_H - stepArry[i];
                            dMeasAmplNew = getFeedThrough(dMeasFreq, iDAC_C, iDAC_D, iDAC_G, iDAC_H, false, true);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }
                }


                // itemp increases after each comparison, so a search makes at most 22 passes.
                // Below 60 MHz, it stops after one pass.
                if (itemp++ > 20 || dMeasFreq < 60)
                    break;
                bIncrease = true;
            
            }

            // The returned value is an absolute level in dBm. UserRun subtracts the tone level
            // from it to get dBc.
            return dMeasAmpl;
        }

        /// <summary>
        /// Coordinate search over IQ gain balance and quadrature skew that minimizes the level at
        /// the image frequency. It uses the same walk-and-step-back rule, stop limit and pass cap
        /// as getMinFeedThrough.
        /// </summary>
        private double getMinImageRejection(double dMeasFreq, double dLimit)
        {
            // Steps go from coarse to fine. The finest step is listed twice, so each pass ends
            // with two rounds at that size.
            double[] dIQGainBalanceArry = { 0.1, 0.01, 0.001, 0.001 };
            double[] dIQQuadratureArry = { 1.0, 0.1, 0.01, 0.01 };


            double dIQGainBalance = dIQGainBalanceInit;
            double dIQQuadrature = dIQQuadratureInit;

            double dMeasAmpl;
            double dMeasAmplNew;

           

            int itemp = 0;
            bool bIncrease;

            // On the first call in a run, both Init values are written before the first reading.
            // Otherwise, the current generator state is measured as it stands.
            if (bNeedStart_ImageRejection)
                dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, true, true);
            else {
                dMeasAmplNew = getAmpl(dMeasFreq);
                bNeedStart_ImageRejection = false;
            }
            dMeasAmpl = dMeasAmplNew;

            while (true)
            {
               
                // for final value, the val lower, then meas-value lower, the it the better. but the val must bbetwwen UL ~ LL(limit value)
                if (dMeasAmpl < dLimit)
                    break;

                for (int i = 0; i < dIQGainBalanceArry.Length; i++)
                {
                    while (true)
                    {
                        // Gain balance moves up by the current step. For example, 0.1 from 0.95
                        // gives 1.05, which is outside the -1 to 1 range and ends this direction
                        // without a write.
                        dIQGainBalance = dIQGainBalance + dIQGainBalanceArry[i];
                        if (!checkLimit(dIQGainBalance, dIQGainBalanceLowLimit, dIQGainBalanceUpLimit))
                            break;
                        dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, true, false);
                        // A reading worse by more than eps undoes the step, writes the earlier
                        // gain again and re-reads, so the generator keeps the best value found.
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            dIQGainBalance = dIQGainBalance - dIQGainBalanceArry[i];
                            dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, true, false);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }

                    while (true)
                    {
                        dIQGainBalance = dIQGainBalance - dIQGainBalanceArry[i];
                        if (!checkLimit(dIQGainBalance, dIQGainBalanceLowLimit, dIQGainBalanceUpLimit))
                            break;
                        dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, true, false);
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            dIQGainBalance = dIQGainBalance + dIQGainBalanceArry[i];
                            dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, true, false);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }

                    while (true)
                    {
                        // Quadrature is walked next, within -10 to 10. Only the skew is written,
                        // and the gain balance keeps the value the loops above settled on.
                        dIQQuadrature = dIQQuadrature + dIQQuadratureArry[i];
                        if (!checkLimit(dIQQuadrature, dIQQuadratureLowLimit, dIQQuadratureUpLimit))
                            break;
                        dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, false, true);
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            dIQQuadrature = dIQQuadrature - dIQQuadratureArry[i];
                            dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, false, true);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }

                    while (true)
                    {
                        dIQQuadrature = dIQQuadrature - dIQQuadratureArry[i];
                        if (!checkLimit(dIQQuadrature, dIQQuadratureLowLimit, dIQQuadratureUpLimit))
                            break;
                        dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, false, true);
                        if ((dMeasAmplNew - eps) > dMeasAmpl)
                        {
                            dIQQuadrature = dIQQuadrature + dIQQuadratureArry[i];
                            dMeasAmplNew = getImagerejection(dMeasFreq, dIQGainBalance, dIQQuadrature, false, true);
                            dMeasAmpl = dMeasAmplNew;
                            break;
                        }
                        dMeasAmpl = dMeasAmplNew;
                        bIncrease = true;
                    }
                }
                // After each pass, this check caps the search at 22 passes, and at one pass below
                // 60 MHz.
                if (itemp++ > 20 || dMeasFreq < 60)
                    break;
                bIncrease = true;

            
            }
            // Returns the image level in dBm. UserRun reports it relative to the tone level from
            // the preceding feedthrough row.
            return dMeasAmpl;
        }
    }
}
