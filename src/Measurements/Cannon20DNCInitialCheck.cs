/*
 * Drives a downconverter board through a fixed sequence of hardware checks using a spectrum
 * analyzer and an RF signal generator, which UserSetup fetches and UserCleanup resets. UserRun
 * runs seven sections in order: board gain, preamp gain, RF attenuator, step-cal switch, an ATT3
 * sweep, an ATT27 sweep and an anti-alias filter sweep. Each section builds a fresh
 * Register_Analyzer with the board version read once at the start, loads its rows and limits from
 * a CSV file under the working directory, reads marker peaks and reports each reading through
 * StatusService. The returned outcome starts as Pass and drops to Warning or Aborted as readings
 * and abort requests arrive. A testRepeat set by checkFlagsAndPause restarts the whole sequence.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Threading;

using Agilent.Etms.Drivers.Standalone;

using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;

using Agilent.SAFaultDetectives.TestLib;

using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.DCLOnullingNewCalibration.Core.DspLib;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.NewCalibration.Receiver;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Instrument;
using Agilent.Etms.Drivers.Interfaces;
#endregion

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
	/// <summary>
	/// Registered with CalTestAlgorithm under id 805. The members it uses without declaring them
	/// (mDrivingData, mSubTests, sStationName, checkFlagsAndPause, AbortRequested, progress and
	/// status services) are inherited through M9430xPretestBase. UserSetup must run before UserRun
	/// or UserCleanup, because both dereference the two instrument fields that only UserSetup
	/// assigns.
	/// </summary>
	[CalTestAlgorithm((ushort)805, "Cannon20DNCInitialCheck")]
	[DesignerCategory("Code")]
    internal class Cannon20DNCInitialCheck : M9430xPretestBase
	{
        // Allocated resources
        [Resource(ResourceKind.External, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        /// <summary>
        /// Resource slot for the signal generator; the field above it is the analyzer slot. Both
        /// names, "SA" and "SG", must match the names passed to GetSubmodule in UserSetup.
        /// </summary>
        [Resource(ResourceKind.External, "SG")]
        protected IMXGRfSource mMSG;

        /// <summary>
        /// Static and empty. The field initializers run in declaration order, so latchList exists
        /// when the next line reads its Length.
        /// </summary>
        private static string[] latchList = new string[0];
        /// <summary>
        /// Sized from latchList.Length, which is 0, so this array is empty as well.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
        
        #region CTOR
        /// <summary>
        /// Designer-style constructor that hands the container to the base class; no state of its
        /// own is set here.
        /// </summary>
        public Cannon20DNCInitialCheck(System.ComponentModel.IContainer container)
			: base(container)
		{
		}

		/// <summary>
		/// Parameterless constructor; all setup happens in UserSetup, not here.
		/// </summary>
		public Cannon20DNCInitialCheck() : base()
		{
		}
        #endregion

        #region User setup and user cleanup

        /// <summary>
        /// The base setup runs first so the submodule service is ready; the analyzer and generator
        /// are then looked up by resource name and cast to their driver interfaces.
        /// </summary>
        protected override void UserSetup()
        {
            // Run inherited setup function
            base.UserSetup();

            // After instrument driver setup is complete, set any driver flags as needed
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            // The true argument is passed the same way for both lookups; a failed cast of the
            // returned object would throw InvalidCastException here, before any test runs.
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
        }

        /// <summary>
        /// Resets the generator and clears both instruments' I/O before base cleanup. It assumes
        /// UserSetup already assigned mPSA and mMSG, or the first call throws
        /// NullReferenceException.
        /// </summary>
        protected override void UserCleanup()
        {
            // Clean up or close anything opened by this module
            mMSG.DirectIOCommands.WriteDevice("*RST");
            // Clear is called on the analyzer only; it gets no *RST here, unlike the generator on
            // the line above.
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            // Run inherited cleanup function
            base.UserCleanup();
        }

       
        #endregion

        /// <summary>
        /// Runs every section inside one outer do-while. Each section opens a new
        /// Register_Analyzer, configures both instruments, loops over CSV rows with an inner
        /// do-while for retests, and closes the analyzer. The local outcome is returned after the
        /// last pass. An exception (anti-alias no-signal check, bad numeric reply, short waveform
        /// reply) leaves the method without reaching the return.
        /// </summary>
        public override PrimaryOutcome UserRun(Object[] passParameters)
        {
            // Reused for every log line: the station name and the section headings.
            string strINFO1;

            // Overall result. Each out-of-range reading writes Warning and each abort request
            // writes Aborted, so the later of these assignments decides what is returned.
            PrimaryOutcome pass = PrimaryOutcome.Pass;
            // Set through checkFlagsAndPause. While true it breaks every row loop and makes the
            // outer loop run all sections again.
            bool testRepeat;
          
            // Set through checkFlagsAndPause; while true the current row's inner do-while measures
            // that row again.
            bool condRepeat = false;
            bool abortFlag;

            // readValue carries the latest instrument reply, and several log rows below convert it
            // after the marker query; strValue holds the row text passed to StatusService.
            string measurementCommand, readValue = null, strValue, strFormat;
            double dTemp, dMarker;

            abortFlag = true;
            int currentIterationStart = OperationNumber;

            // Repeats all six groups while a subtest set testRepeat. The station name is logged
            // again at each pass.
            do  // outer loop, repeated while subtests are skipped
            {
                // Station name is reread and logged at the start of every pass, so repeated passes
                // each carry their own heading.
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                strINFO1 = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);

                // Reset on each pass, so a repeated pass starts from Pass instead of keeping the
                // previous pass's Warning or Aborted.
                pass = PrimaryOutcome.Pass;
                testRepeat = false;

                // Six progress steps against seven sections: IncrementProgress is skipped after
                // the ATT3 sweep, so the ATT3 and ATT27 sweeps share one step and the six calls
                // match this total.
                SetProgressBarTotalSteps(6);
                double _CF_VCO900, _CF_VCO1, _CF_VCO2, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX, _CF_MODULATIONFREQUENCY;
                double _CF_STARTFREQ, _CF_STOPFREQ, _CF_STEPFREQ, dLO2Freq, dOffset;
                int filterNum;

                // First board object of the pass; later sections each make their own and close it.
                Register_Analyzer dnc = new Register_Analyzer();
                int i = 0;

                // Board version comes from ProductType(0) and is cast to the driver's BoardVersion
                // enum. It is kept in productType so every later Register_Analyzer gets the same
                // version before its Ininitial_Analyzer call.
                dnc.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                var productType = dnc.DNCBoardVersion;

                // Initial board bring-up: initialize, set the reference state, then derive VCO,
                // AT2 and channel settings from a 500 MHz input in that order, since each step
                // uses what the previous one set on dnc.
                dnc.Ininitial_Analyzer();
                dnc.ReferenceStateSet();
                dnc.inputfreq = 500;
                dnc.InputFreq_to_VCOfreq();
                dnc.VCOfreq_to_AT2();
                dnc.InputFreq_to_Channelswitch();   //to determine the channels
                // Analyzer baseline for the gain checks: SA mode, preset, 1 MHz span, 10 kHz RBW,
                // 0 dBm reference, single sweep. The *OPC? query and its read block until the
                // analyzer has finished these commands.
                mPSA.DirectIOCommands.WriteDevice(@":INSTrument SA");
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                // Generator is reset and its RF output turned on; frequency and level are written
                // per row below.
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");
                // Reference state is applied a second time, after the instrument setup, so the
                // board starts the gain rows from that state.
                dnc.ReferenceStateSet();

                //TestDCBoardGain

                if (dnc.DNCBoardVersion == Register_Analyzer.BoardVersion.DNC128)
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCBoardgainTestCannon20.csv");
                else
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCBoardgainTest.csv");
                    
                // Row keys of the loaded table; each key selects one row in GetData calls. An
                // empty table means the row loop below does not run.
                mSubTests = mDrivingData.GetKeyDataList();

                // Column header for the log, written once per pass; the widths match the -10
                // padded fields used for row text.
                strINFO1 = string.Format("{0,-10} {1,-10} {2,-10} {3,-10} {4,-10} {5,-10} {6,-10} {7,-10} {8,-10} {9,-10}| {10}", "Meas",
                                               "Description", "Freq", "inputlevel", "ATT1", "ATT3", "ATT27", "Offset", "Marker1", "Marker2", "Gain  LL        UL           Result");

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);

                strINFO1 = string.Format("{0,-10} {1,-10} {2,-10} {3,-10} {4,-10} {5,-10} {6,-10} {7,-10} {8,-10} {9,-10}| {10}", "", "", "(MHz)", "(dBm)", "(dB)", "(dB)", "(dB)", "(MHz)", "(dBm)", "(dBm)", "(dB)        (dB)     (dB)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);

                strINFO1 = string.Format("{0,-10} {1,-10} {2,-10} {3,-10} {4,-10} {5,-10} {6,-10} {7,-10} {8,-10} {9,-10}| {10}", "----",
                                              "----", "----", "----", "----", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                strINFO1 = string.Format("DCBoardgainTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                // Stops at the first row after testRepeat is set or an abort is requested; the
                // remaining rows in this section are skipped.
                for (i = 0; i < mSubTests.Count; i++)
                {
                    // Checks before executing tests 
                    if (true == testRepeat || AbortRequested)  // if testRepeat is true, do not execute
                        break;

                    do  // innermost loop for retest
                    {
                        // Row values are reread on every retest. The frequency and level land in
                        // the oddly named _CF_VCO900 and _CF_VCO2, and the limits in
                        // _CF_VCOOUTPUTMIN and _CF_VCOOUTPUTMAX.
                        mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out measurementCommand);
                        mDrivingData.GetData(mSubTests[i].ToString(), "freq(MHz)", out _CF_VCO900);
                        mDrivingData.GetData(mSubTests[i].ToString(), "inputlevel(dBm)", out _CF_VCO2);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LL(dBm)", out _CF_VCOOUTPUTMIN);
                        mDrivingData.GetData(mSubTests[i].ToString(), "UL(dBm)", out _CF_VCOOUTPUTMAX);
                        mDrivingData.GetData(mSubTests[i].ToString(), "outputfreq(MHz)", out _CF_MODULATIONFREQUENCY);

                        // Only DNC128 boards get the WLAN80Plus flag, true only for rows whose
                        // Meas is exactly "WLAN80Plus" (case-sensitive). For other versions the
                        // flag is not touched.
                        if (dnc.DNCBoardVersion == Register_Analyzer.BoardVersion.DNC128)
                        {
                            if (string.Equals(measurementCommand, "WLAN80Plus"))
                                dnc.IsWLAN11ACSpecial = true;
                            else
                                dnc.IsWLAN11ACSpecial = false;
                        }
                        strValue = string.Format("{0,-10}{1,-10}{2,-30}| ", measurementCommand, _CF_VCO900, _CF_VCO2);
                        // The row frequency becomes the board input frequency, then the VCO and
                        // channel switch settings are derived from it. dnc.CFoutputFreq, used for
                        // the analyzer centre, is read after these calls.
                        dnc.inputfreq = ((decimal)_CF_VCO900);
                        dnc.InputFreq_to_VCOfreq();
                        dnc.InputFreq_to_Channelswitch();   //to determine the channels

                        //to Set the preselector frequency
                        strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dnc.CFoutputFreq);//OL1
                        // Analyzer is centred on the board's output frequency in MHz, while the
                        // generator is tuned to the input frequency in the next commands.
                        mPSA.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator frequency
                        strFormat = string.Format(":SOURce:FREQuency:CW {0} MHz", _CF_VCO900);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator level
                        strFormat = string.Format(":SOURce:POWer:AMPLitude {0} dBm", _CF_VCO2);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        // *OPC? round trip so the tuning is complete before the 500 ms pause and
                        // the sweep. The other sections pause 100 ms at the same point.
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        Thread.Sleep(500);


                        // Single sweep with continuous mode off, then *OPC? to wait for it, then a
                        // peak search and a query of its amplitude. Every measurement in this
                        // method uses this same sequence.
                        mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        dMarker = Convert.ToDouble(readValue);
                        // Gain is the output peak minus the generator level: for example an input
                        // of -20 dBm and a peak of -5 dBm give 15 dB.
                        dTemp = dMarker - _CF_VCO2;


                  
                        // Passes the row index and the gain. The three out values replace
                        // condRepeat, testRepeat and abortFlag for this row.
                        checkFlagsAndPause(i, dTemp, "", out condRepeat, out testRepeat, out abortFlag);

                        if (AbortRequested) pass = PrimaryOutcome.Aborted;

                        // Bounds are inclusive: a gain exactly equal to LL or UL stays in range
                        // and leaves the outcome unchanged.
                        if (false == ((dTemp >= _CF_VCOOUTPUTMIN) && (dTemp <= _CF_VCOOUTPUTMAX)))
                        {
                            pass = PrimaryOutcome.Warning;
                        }

                        strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                        // Semicolon row matching the column names in the previous string.
                        // readValue still holds the marker reply, so Marker1 is the raw peak in
                        // dBm while the status value is the gain.
                        strValue = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", "BoardGain", measurementCommand, _CF_VCO900, _CF_VCO2, dnc.AT1, dnc.AT3, dnc.AT27, 0, Convert.ToDouble(readValue), 0);

                        // The Pass/Fail status sent per row is independent of the overall outcome,
                        // which only moves to Warning for the same out-of-range condition.
                        bool pass1 = MiscUtils.CheckLimits(dTemp, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                        StatusService.UpdateConditionStatus(this, strValue, dTemp,
                                                            _CF_VCOOUTPUTMIN,
                                                            _CF_VCOOUTPUTMAX,
                                                            pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    } while (true == condRepeat);  // innermost loop
                }


                // Closes the board before the next section builds its own; the progress bar then
                // advances one step.
                dnc.Close_Analyzer();
                IncrementProgress();

                //TestPreampGain



                dnc = new Register_Analyzer();
                // Preamp section: a new board object, analyzer preset to the same baseline,
                // generator reset with its output on, then version, initialize and reference state
                // in the same order as the first section.
                i = 0;
                // Setup the preselector...
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");
                dnc.DNCBoardVersion = productType;
                dnc.Ininitial_Analyzer();
                dnc.ReferenceStateSet();

                // The preamp table is always the Cannon20 file, with no check of board version.
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCPreampGainTestCannon20.csv");
                mSubTests = mDrivingData.GetKeyDataList();
                strINFO1 = string.Format("DCPreampGainTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                for (i = 0; i < mSubTests.Count; i++)
                {
                    // Checks before executing tests 
                    if (true == testRepeat || AbortRequested)  // if testRepeat is true, do not execute
                        break;

                    do  // innermost loop for retest
                    {
                        mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out measurementCommand);
                        mDrivingData.GetData(mSubTests[i].ToString(), "freq(MHz)", out _CF_VCO900);
                        mDrivingData.GetData(mSubTests[i].ToString(), "inputlevel(dBm)", out _CF_VCO2);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LL(dBm)", out _CF_VCOOUTPUTMIN);
                        mDrivingData.GetData(mSubTests[i].ToString(), "UL(dBm)", out _CF_VCOOUTPUTMAX);
                        mDrivingData.GetData(mSubTests[i].ToString(), "outputfreq(MHz)", out _CF_MODULATIONFREQUENCY);

                        // Row text with the frequency and level; the peak is appended after the
                        // first reading.
                        strValue = string.Format("{0,-10}{1,-10}{2,-10}", "PAGain", _CF_VCO900, _CF_VCO2);
                        dnc.inputfreq = ((decimal)_CF_VCO900);
                        // AT2 is derived here, unlike the board gain rows, which do not call
                        // VCOfreq_to_AT2 per row.
                        dnc.InputFreq_to_VCOfreq();
                        dnc.VCOfreq_to_AT2();
                        dnc.InputFreq_to_Channelswitch();   //to determine the channels

                        //to Set the preselector frequency
                        strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dnc.CFoutputFreq);//OL1
                        mPSA.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator frequency
                        strFormat = string.Format(":SOURce:FREQuency:CW {0} MHz", _CF_VCO900);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator level
                        strFormat = string.Format(":SOURce:POWer:AMPLitude {0} dBm", _CF_VCO2);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        Thread.Sleep(100);


                        mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        // First reading: the peak with the board switches as the reference state
                        // and the channel setup left them.
                        dTemp = Convert.ToDouble(readValue);
                        strValue = string.Format("{0,-30}{1,-10}", strValue, dTemp);

                        // Both switch numbers are forced to 0 and written before the second
                        // reading, so the difference between the two peaks is the gain this switch
                        // change adds.
                        dnc.SW_1_Num = 0;
                        dnc.SW_2_Num = 0;
                        dnc.RfAtten_Write();
                        Thread.Sleep(100);

                        mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        dMarker = Convert.ToDouble(readValue);
                        // Preamp gain is the second peak minus the first: -30 dBm then -12 dBm
                        // give 18 dB. dTemp now holds the gain, not the first peak.
                        dTemp = dMarker - dTemp;
                        strValue = string.Format("{0,-40}{1,-10}| ", strValue, dMarker);
                        // Limits and flags are checked against that difference, not against either
                        // peak.
                        checkFlagsAndPause(i, dTemp, "", out condRepeat, out testRepeat, out abortFlag);

                        if (AbortRequested) pass = PrimaryOutcome.Aborted;

                        if (false == ((dTemp >= _CF_VCOOUTPUTMIN) && (dTemp <= _CF_VCOOUTPUTMAX)))
                        {
                            pass = PrimaryOutcome.Warning;
                        }
                        strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                        // Row is logged under "PAGain" with the switch-changed peak in the Marker2
                        // column.
                        strValue = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", "PAGain", "N/A", _CF_VCO900, _CF_VCO2, dnc.AT1, dnc.AT3, dnc.AT27, 0, dMarker + dTemp, dMarker);

                        bool pass1 = MiscUtils.CheckLimits(dTemp, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                        StatusService.UpdateConditionStatus(this, strValue, dTemp,
                                                            _CF_VCOOUTPUTMIN,
                                                            _CF_VCOOUTPUTMAX,
                                                            pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    } while (true == condRepeat);  // innermost loop
                }


                dnc.Close_Analyzer();
                IncrementProgress();
                //TestRFattenuator

                dnc = new Register_Analyzer();
                i = 0;
                // This value is not read by the RF attenuator section; the step-cal section
                // assigns it again before using it.
                _CF_MODULATIONFREQUENCY = 300;
                // Setup the preselector...
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");
                dnc.DNCBoardVersion = productType;
                dnc.Ininitial_Analyzer();
                dnc.ReferenceStateSet();

                // One table supplies both the stimulus and the attenuation steps: only the first
                // row is read for frequency and level, and every row is read for an attenuation
                // value and its limits.
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCRFattenuatorTestCannon20.csv");
                mSubTests = mDrivingData.GetKeyDataList();
                strINFO1 = string.Format("DCRFattenuatorTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                // The outer loop runs once (i is 0), so mSubTests[0] must exist; an empty table
                // throws when its key is read.
                for (i = 0; i < 1; i++)
                {
                    // Checks before executing tests 
                    if (true == testRepeat || AbortRequested)  // if testRepeat is true, do not execute
                        break;

                    do  // innermost loop for retest
                    {
                        mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out measurementCommand);
                        mDrivingData.GetData(mSubTests[i].ToString(), "freq(MHz)", out _CF_VCO900);
                        mDrivingData.GetData(mSubTests[i].ToString(), "inputlevel(dBm)", out _CF_VCO2);
                        dnc.inputfreq = ((decimal)_CF_VCO900);
                        dnc.InputFreq_to_VCOfreq();
                        dnc.VCOfreq_to_AT2();
                        dnc.InputFreq_to_Channelswitch();   //to determine the channels


                        //to Set the preselector frequency
                        strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dnc.CFoutputFreq);//OL1
                        mPSA.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator frequency
                        strFormat = string.Format(":SOURce:FREQuency:CW {0} MHz", _CF_VCO900);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator level
                        strFormat = string.Format(":SOURce:POWer:AMPLitude {0} dBm", _CF_VCO2);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        Thread.Sleep(100);

                        // Reference peak sentinel. It is replaced by the peak measured when AT1 is
                        // 0, so the table must put its 0 dB row first; rows before it are compared
                        // against 100.
                        dTemp = 100;
                        // Steps through every table row at the stimulus set above; each row's
                        // Attenuation(dB) becomes AT1.
                        for (int j = 0; j < mSubTests.Count; j++)
                        {
                            mDrivingData.GetData(mSubTests[j].ToString(), "Attenuation(dB)", out _CF_VCO1);
                            mDrivingData.GetData(mSubTests[j].ToString(), "LL(dB)", out _CF_VCOOUTPUTMIN);
                            mDrivingData.GetData(mSubTests[j].ToString(), "UL(dB)", out _CF_VCOOUTPUTMAX);

                            strValue = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", _CF_VCO900, _CF_VCO1);
                          
                           // Cast to uint cuts any fraction: 10.7 becomes 10. The register write
                           // and a 100 ms pause happen before the sweep.
                           dnc.AT1 = (uint)_CF_VCO1;
                           dnc.RfAtten_Write();
                            Thread.Sleep(100);

                            mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);
                            dMarker = Convert.ToDouble(readValue);
                            // Captures the reference peak on the 0 dB step; AT1 is compared after
                            // the assignment above, so the row's own value decides it.
                            if (dnc.AT1 == 0) dTemp = dMarker;
                            strValue = string.Format("{0,-30}{1,-20}| ", strValue, dMarker);
                            // Measured attenuation is the reference minus this peak: reference -10
                            // dBm and peak -30 dBm give 20 dB, compared with that row's LL and UL.
                            dMarker = dTemp - dMarker;

                            // The index passed is i, which stays 0, for every step. condRepeat and
                            // testRepeat are overwritten by each step, so only the last step
                            // decides whether the whole sweep repeats.
                            checkFlagsAndPause(i, dMarker, "", out condRepeat, out testRepeat, out abortFlag);

                            if (AbortRequested) pass = PrimaryOutcome.Aborted;

                            if (false == ((dMarker >= _CF_VCOOUTPUTMIN) && (dMarker <= _CF_VCOOUTPUTMAX)))
                            {
                                pass = PrimaryOutcome.Warning;
                            }
                            strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                            // Row logs the raw peak from readValue as Marker1 while the status
                            // value is the attenuation difference.
                            strValue = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", "RFAttenuator", "N/A", _CF_VCO900, _CF_VCO2, dnc.AT1, dnc.AT3, dnc.AT27, 0, Convert.ToDouble(readValue), 0);

                            bool pass1 = MiscUtils.CheckLimits(dMarker, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                            StatusService.UpdateConditionStatus(this, strValue, dMarker,
                                                                _CF_VCOOUTPUTMIN,
                                                                _CF_VCOOUTPUTMAX,
                                                                pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                        }
                    } while (true == condRepeat);  // innermost loop
                }


                // Board closed and progress advanced after the attenuator sweep.
                dnc.Close_Analyzer();
                IncrementProgress();
                //StepCalSwitch

                dnc = new Register_Analyzer();
                i = 0;
                // Step-cal section uses a fixed LO2 frequency of 300 MHz for every row.
                _CF_MODULATIONFREQUENCY = 300;
                // The generator is not reset or reconfigured in this section; only the analyzer is
                // preset to the baseline.
                dMarker = 0.097656;
                // Setup the preselector...
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                dnc.DNCBoardVersion = productType;
                dnc.Ininitial_Analyzer();
                dnc.ReferenceStateSet();

                // Step-cal table sits outside the Cannon20 folder and is used for every board
                // version.
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCStepCalSwitchTest.csv");
                mSubTests = mDrivingData.GetKeyDataList();
                strINFO1 = string.Format("DCStepCalSwitchTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                for (i = 0; i < mSubTests.Count; i++)
                {
                    // Checks before executing tests 
                    if (true == testRepeat || AbortRequested)  // if testRepeat is true, do not execute
                        break;

                    do  // innermost loop for retest
                    {
                        // Only the name and limits are read per row; the stimulus here comes from
                        // the board, not from the generator.
                        mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out measurementCommand);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LL(dBm)", out _CF_VCOOUTPUTMIN);
                        mDrivingData.GetData(mSubTests[i].ToString(), "UL(dBm)", out _CF_VCOOUTPUTMAX);

                        strValue = string.Format("{0,-50}| ", measurementCommand);//DCstip
                        // Row 0 selects StepCal_Select_Num 1 and later rows select 0. dMarker
                        // holds the analyzer offset used by the row 1 branch; for row 1 it is 50.
                        if (i == 0)
                        {
                            dMarker = 0.097656;
                            dnc.StepCal_Select_Num = 1;
                        }
                        else
                        {
                            dMarker = 50;
                            dnc.StepCal_Select_Num = 0;
                        }
                        // LO2_PLL_value is static on Register_Analyzer, so this write is seen by
                        // every instance. It is set before LO2_PLL_Output_set programs it, and the
                        // 2LO filter and AT2 are derived from the same 300 MHz.
                        Register_Analyzer.LO2_PLL_value[0] = (decimal)_CF_MODULATIONFREQUENCY;
                        dnc.LO2_PLL_Output_set();
                        dnc.VCOfreq_to_SW_2LO_Filter((decimal)_CF_MODULATIONFREQUENCY);
                        dnc.VCOfreq_to_AT2();
                        // Row 1 takes the spectrum branch; row 0 and any row after 1 take the
                        // LO-nulling and waveform branch below.
                        if (i == 1)
                        {
                            mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                            mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                            mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                            mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                            mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            // Centre is offset plus LO2: 50 + 300 gives 350 MHz, then the span is
                            // narrowed to 50 kHz with 1 kHz RBW.
                            strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dMarker + _CF_MODULATIONFREQUENCY);//DCstart
                            mPSA.DirectIOCommands.WriteDevice(strFormat);


                            mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 50 KHz");
                            mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 1 KHz");
                            mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            // Turns on the cal clock, writes the cal period, closes SW_11 and sets
                            // AT3 to 12 and AT27 to 4. Attenuation and control registers are
                            // written with 100 ms pauses before the sweep.
                            dnc.CAL_CLK_EN_Num = 1;
                            dnc.RfCalPeriod_Write();
                            dnc.SW_11_Num = 1;
                            dnc.AT3 = 12;
                            dnc.AT27 = 4;
                            dnc.RfAtten_Write();
                            Thread.Sleep(100);
                            dnc.RfControl_Write();
                            Thread.Sleep(100);
                            mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);
                            dTemp = Convert.ToDouble(readValue);
                            // The peak itself, in dBm, is checked against the row limits; no
                            // reference is subtracted here.
                            checkFlagsAndPause(i, dTemp, "", out condRepeat, out testRepeat, out abortFlag);

                            if (AbortRequested) pass = PrimaryOutcome.Aborted;

                            if (false == ((dTemp >= _CF_VCOOUTPUTMIN) && (dTemp <= _CF_VCOOUTPUTMAX)))
                            {
                                pass = PrimaryOutcome.Warning;
                            }
                            strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                            strValue = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9,-10}", "StepCalSwitch", measurementCommand, 0, 0, dnc.AT1, dnc.AT3, dnc.AT27, 0, Convert.ToDouble(readValue), 0);

                            bool pass1 = MiscUtils.CheckLimits(dTemp, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                            StatusService.UpdateConditionStatus(this, strValue, dTemp,
                                                                _CF_VCOOUTPUTMIN,
                                                                _CF_VCOOUTPUTMAX,
                                                                pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                        }
                        else
                        {
                            // Same clock and SW_11 setup as row 1, with SW_2LO_NULLING_Num cleared
                            // and attenuators written before the nulling alignment.
                            dnc.CAL_CLK_EN_Num = 1;
                            dnc.RfCalPeriod_Write();
                            dnc.SW_2LO_NULLING_Num = 0;
                            dnc.SW_11_Num = 1;
                            dnc.RfAtten_Write();
                            Thread.Sleep(100);
                            // Alignment inputs: frequency 0, option 0, and a one-element array
                            // that SigleFrquencyAlignment fills through ref.
                            double freq = 0 * 1e6;
                            int iOption = 0;
                            double[] _fAmpmax = new double[1];
                            LoNullingCal lonullingCal = new LoNullingCal();
                            // ReceiverModule wraps this board object, and the operator object gets
                            // the analyzer driver, so the alignment works on the same hardware
                            // state.
                            ReceiverModule receiverModule = new ReceiverModule(dnc);
                            InstrumentOperate instrumentOperater = new InstrumentOperate();
                            instrumentOperater.mPXA = mPSA;
                            // AT2Calibratedflag is held false during the alignment and set true
                            // right after it.
                            dnc.AT2Calibratedflag = false;
                            Complex compOnulloffset = lonullingCal.SigleFrquencyAlignment(receiverModule, instrumentOperater, iOption, freq, ref _fAmpmax);
                            // Filled by the alignment, but replaced before the limit check by the
                            // waveform marker peak read further down.
                            dTemp = _fAmpmax[0];
                            double dat2 = 43614, Vdetect = 43614;
                            double _L1im0 = (int)compOnulloffset.im;
                            double _L1re0 = (int)compOnulloffset.re;
                            dnc.AT2Calibratedflag = true;

                            // After alignment AT3 and AT27 get 12 and 4 again and both registers
                            // are written before the capture.
                            dnc.AT3 = 12;
                            dnc.AT27 = 4;
                            dnc.RfAtten_Write();
                            Thread.Sleep(100);
                            dnc.RfControl_Write();
                            Thread.Sleep(100);
                            // Analyzer switches to the basic waveform mode for a time capture at
                            // 300 MHz. A 20.48 us sweep at 200 MHz sample rate gives 20.48e-6 x
                            // 200e6 = 4096 samples.
                            mPSA.DirectIOCommands.WriteDevice(@"INST:SEL BASIC");
                            mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                            mPSA.DirectIOCommands.WriteDevice(@":INIT:WAV");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            mPSA.DirectIOCommands.WriteDevice(@"SENS:FREQ:CENT 300 MHz");
                            mPSA.DirectIOCommands.WriteDevice(@"WAV:SWE:TIME 20.48 us");
                            mPSA.DirectIOCommands.WriteDevice(@"WAV:SRAT 200 MHz");
                            mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);
                            mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            mPSA.DirectIOCommands.WriteDevice(@":CALCulate:WAV:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);

                            // This peak is the value checked against the row limits and logged as
                            // Marker1 with two decimals.
                            mPSA.DirectIOCommands.WriteDevice(@":CALCulate:WAV:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);
                            dTemp = Convert.ToDouble(readValue);

                            // Reply is a comma-separated list; it stays in readValue and is split
                            // after the board is restored.
                            mPSA.DirectIOCommands.WriteDevice(@":READ:WAV1?");
                            mPSA.DirectIOCommands.ReadDevice(ref readValue);
                            // Back to SA mode and preset. The *OPC? reply is read into its own
                            // variable so readValue keeps the trace.
                            mPSA.DirectIOCommands.WriteDevice(@"INST:SEL SA");
                            mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            string opcReply = null;
                            mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                            // Puts the nulling switch back on and clears SW_7_8 and SW_9_10, then
                            // writes control and attenuation registers and the reference state,
                            // each followed by 100 ms.
                            dnc.SW_2LO_NULLING_Num = 1;
                            dnc.SW_7_8_Num = 0;
                            dnc.SW_9_10_Num = 0;
                            dnc.RfControl_Write();
                            Thread.Sleep(100);


                            dnc.RfAtten_Write();
                            Thread.Sleep(100);
                            dnc.ReferenceStateSet();
                            Thread.Sleep(100);

                            // The second field of the waveform reply becomes Marker2. A reply with
                            // fewer than two fields throws IndexOutOfRangeException here.
                            string[] result = readValue.Split(',');

                            dMarker = Convert.ToDouble(result[1]);
                    
                            checkFlagsAndPause(i, dTemp, "", out condRepeat, out testRepeat, out abortFlag);

                            if (AbortRequested) pass = PrimaryOutcome.Aborted;

                            if (false == ((dTemp >= _CF_VCOOUTPUTMIN) && (dTemp <= _CF_VCOOUTPUTMAX)))
                            {
                                pass = PrimaryOutcome.Warning;
                            }

                            strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                            // Both markers are written with F2, so the log keeps two decimal
                            // places.
                            strValue = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8:F2};{9,-10:F2}", "StepCalSwitch", measurementCommand, 0, 0, dnc.AT1, dnc.AT3, dnc.AT27, 0, dTemp, dMarker);

                            bool pass1 = MiscUtils.CheckLimits(dTemp, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                            StatusService.UpdateConditionStatus(this, strValue, dTemp,
                                                                _CF_VCOOUTPUTMIN,
                                                                _CF_VCOOUTPUTMAX,
                                                                pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                        }
                    } while (true == condRepeat);  // innermost loop
                }
                // After all step-cal rows the cal clock is turned off, the nulling switch set to 1
                // and SW_11 cleared, then written with a 100 ms pause before the board is closed.
                dnc.CAL_CLK_EN_Num = 0;
                dnc.RfCalPeriod_Write();

                dnc.SW_2LO_NULLING_Num = 1;
                dnc.SW_11_Num = 0;
                dnc.RfAtten_Write();
                Thread.Sleep(100);
                dnc.Close_Analyzer();
                IncrementProgress();
                //AIFatten

                dnc = new Register_Analyzer();
                // ATT3 sweep: the usual analyzer baseline, generator reset with its output on, and
                // a new board initialized with the saved version.
                i = 0;
                // Setup the preselector...
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");
                dnc.DNCBoardVersion = productType;
                dnc.Ininitial_Analyzer();
                dnc.ReferenceStateSet();
                // The AIF table holds rows for more than one attenuator; the Meas column picks the
                // rows used by each sweep.
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCAIFattenuatorTestCannon20.csv");
                mSubTests = mDrivingData.GetKeyDataList();
                strINFO1 = string.Format("DCAIFattenuatorTest_ATT3");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                // Runs once, using the first table row for frequency and level, as in the RF
                // attenuator section.
                for (i = 0; i < 1; i++)
                {
                    // Checks before executing tests 
                    if (true == testRepeat || AbortRequested)  // if testRepeat is true, do not execute
                        break;

                    do  // innermost loop for retest
                    {
                        mDrivingData.GetData(mSubTests[i].ToString(), "freq(MHz)", out _CF_VCO900);
                        mDrivingData.GetData(mSubTests[i].ToString(), "inputlevel(dBm)", out _CF_VCO2);
                        dnc.inputfreq = ((decimal)_CF_VCO900);
                        dnc.InputFreq_to_VCOfreq();
                        dnc.VCOfreq_to_AT2();
                        dnc.InputFreq_to_Channelswitch();   //to determine the channels

                        //to Set the preselector frequency
                        strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dnc.CFoutputFreq);//OL1
                        mPSA.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator frequency
                        strFormat = string.Format(":SOURce:FREQuency:CW {0} MHz", _CF_VCO900);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator level
                        strFormat = string.Format(":SOURce:POWer:AMPLitude {0} dBm", _CF_VCO2);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        Thread.Sleep(100);
                        // Sentinel reference of 100; the peak at AT3 equal to 0 replaces it, so a
                        // 0 dB ATT3 row must come before the other ATT3 rows.
                        dTemp = 100;
                        for (int j = 0; j < mSubTests.Count; j++)
                        {
                            mDrivingData.GetData(mSubTests[j].ToString(), "Meas", out measurementCommand);
                            mDrivingData.GetData(mSubTests[j].ToString(), "Attenuation(dB)", out _CF_VCO1);
                            mDrivingData.GetData(mSubTests[j].ToString(), "LL(dB)", out _CF_VCOOUTPUTMIN);
                            mDrivingData.GetData(mSubTests[j].ToString(), "UL(dB)", out _CF_VCOOUTPUTMAX);

                            strValue = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", _CF_VCO900, _CF_VCO1);

                            // Rows whose Meas is not exactly "ATT3" are skipped without any
                            // hardware change or status update.
                            if (string.Equals(measurementCommand, "ATT3"))
                            {
                                dnc.AT3 = (uint)_CF_VCO1;
                                dnc.RfAtten_Write();
                                Thread.Sleep(100);

                                mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);

                                mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);

                                mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                                dMarker = Convert.ToDouble(readValue);
                                if (dnc.AT3 == 0) dTemp = dMarker;
                                strValue = string.Format("{0,-30}{1,-20}| ", strValue, dMarker);
                                // Attenuation step is reference minus peak: reference -8 dBm, peak
                                // -20 dBm gives 12 dB.
                                dMarker = dTemp - dMarker;

                                checkFlagsAndPause(i, dMarker, "", out condRepeat, out testRepeat, out abortFlag);

                                if (AbortRequested) pass = PrimaryOutcome.Aborted;

                                if (false == ((dMarker >= _CF_VCOOUTPUTMIN) && (dMarker <= _CF_VCOOUTPUTMAX)))
                                {
                                    pass = PrimaryOutcome.Warning;
                                }
                                strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                                // Frequency and level columns are logged as 0 here even though a
                                // stimulus is applied.
                                strValue = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", "AIFAttenuator", "N/A", 0, 0, dnc.AT1, dnc.AT3, dnc.AT27, 0, Convert.ToDouble(readValue), 0);

                                bool pass1 = MiscUtils.CheckLimits(dMarker, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                                StatusService.UpdateConditionStatus(this, strValue, dMarker,
                                                                    _CF_VCOOUTPUTMIN,
                                                                    _CF_VCOOUTPUTMAX,
                                                                    pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }
                        }
                    } while (true == condRepeat);  // innermost loop
                }
                // No progress step here; the ATT27 sweep below advances the bar for both AIF
                // sweeps.
                dnc.Close_Analyzer();

                dnc = new Register_Analyzer();
                i = 0;
                // Setup the preselector...
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");
                dnc.DNCBoardVersion = productType;
                dnc.Ininitial_Analyzer();
                dnc.ReferenceStateSet();
                // ATT27 sweep starts from a new board with AT3 fixed at 8 and written before any
                // row, so every ATT27 reading shares that ATT3 setting.
                dnc.AT3 = 8;
                dnc.RfAtten_Write();
                Thread.Sleep(100);
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCAIFattenuatorTestCannon20.csv");
                mSubTests = mDrivingData.GetKeyDataList();
                strINFO1 = string.Format("DCAIFattenuatorTest_ATT27");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                for (i = 0; i < 1; i++)
                {
                    // Checks before executing tests 
                    if (true == testRepeat || AbortRequested)  // if testRepeat is true, do not execute
                        break;

                    do  // innermost loop for retest
                    {
                        mDrivingData.GetData(mSubTests[i].ToString(), "freq(MHz)", out _CF_VCO900);
                        mDrivingData.GetData(mSubTests[i].ToString(), "inputlevel(dBm)", out _CF_VCO2);
                        dnc.inputfreq = ((decimal)_CF_VCO900);
                        dnc.InputFreq_to_VCOfreq();
                        dnc.VCOfreq_to_AT2();
                        dnc.InputFreq_to_Channelswitch();   //to determine the channels
                        Thread.Sleep(100);
                        //to Set the preselector frequency
                        strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dnc.CFoutputFreq);//OL1
                        mPSA.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator frequency
                        strFormat = string.Format(":SOURce:FREQuency:CW {0} MHz", _CF_VCO900);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator level
                        strFormat = string.Format(":SOURce:POWer:AMPLitude {0} dBm", _CF_VCO2);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        // Sentinel again; it is replaced when AT27 ends up 0 after the halving
                        // below.
                        dTemp = 100;
                        for (int j = 0; j < mSubTests.Count; j++)
                        {
                            mDrivingData.GetData(mSubTests[j].ToString(), "Meas", out measurementCommand);
                            mDrivingData.GetData(mSubTests[j].ToString(), "Attenuation(dB)", out _CF_VCO1);
                            mDrivingData.GetData(mSubTests[j].ToString(), "LL(dB)", out _CF_VCOOUTPUTMIN);
                            mDrivingData.GetData(mSubTests[j].ToString(), "UL(dB)", out _CF_VCOOUTPUTMAX);

                            strValue = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", _CF_VCO900, _CF_VCO1);

                            // Only rows named exactly "ATT27" are measured.
                            if (string.Equals(measurementCommand, "ATT27"))
                            {
                                // The cast binds before the division, and the uint division
                                // truncates: 6 gives 3, 7 also gives 3, and 1 gives 0, which
                                // resets the reference.
                                dnc.AT27 = (uint)_CF_VCO1 / 2;
                                dnc.RfAtten_Write();
                                Thread.Sleep(100);

                                mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);

                                mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);

                                mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                                dMarker = Convert.ToDouble(readValue);
                                if (dnc.AT27 == 0) dTemp = dMarker;
                                strValue = string.Format("{0,-30}{1,-20}| ", strValue, dMarker);
                                // Reference minus the peak, checked against the row's dB limits.
                                dMarker = dTemp - dMarker;

                                checkFlagsAndPause(i, dMarker, "", out condRepeat, out testRepeat, out abortFlag);

                                if (AbortRequested) pass = PrimaryOutcome.Aborted;

                                if (false == ((dMarker >= _CF_VCOOUTPUTMIN) && (dMarker <= _CF_VCOOUTPUTMAX)))
                                {
                                    pass = PrimaryOutcome.Warning;
                                }
                                strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                                strValue = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", "AIFAttenuator", "N/A", 0, 0, dnc.AT1, dnc.AT3, dnc.AT27, 0, Convert.ToDouble(readValue), 0);

                                bool pass1 = MiscUtils.CheckLimits(dMarker, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                                StatusService.UpdateConditionStatus(this, strValue, dMarker,
                                                                    _CF_VCOOUTPUTMIN,
                                                                    _CF_VCOOUTPUTMAX,
                                                                    pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }
                        }
                    } while (true == condRepeat);  // innermost loop
                }
                dnc.Close_Analyzer();
                // Advances the one progress step that covers both AIF sweeps.
                IncrementProgress();


                // Records which side of the output frequency the tone moves to when LO2 rises; the
                // offset sweep uses it to place the analyzer centre.
                bool SpecialCnt = false;
                //AntiAliasFiler

                dnc = new Register_Analyzer();// to Initial the board

                i = 0;
                // Setup the preselector...
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");
                dnc.DNCBoardVersion = productType;
                dnc.Ininitial_Analyzer();
                dnc.ReferenceStateSet();

                // Same version choice as the board gain table: Cannon20 file for DNC128, generic
                // file otherwise.
                if (dnc.DNCBoardVersion == Register_Analyzer.BoardVersion.DNC128)
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCAIFAntiAliasFilterPathTestCannon20.csv");
                else
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCAIFAntiAliasFilterPathTest.csv");
                mSubTests = mDrivingData.GetKeyDataList();
                strINFO1 = string.Format("DCAIFAntiAliasFilterPathTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strINFO1);
                for (i = 0; i < mSubTests.Count; i++)
                {
                    // Checks before executing tests 
                    if (true == testRepeat || AbortRequested)  // if testRepeat is true, do not execute
                        break;

                    do  // innermost loop for retest
                    {
                        // Each row gives one filter number, an input frequency, an inclusive
                        // offset sweep range with its step, and limits in dB.
                        mDrivingData.GetData(mSubTests[i].ToString(), "Inputfreq(MHz)", out _CF_VCO900);
                        mDrivingData.GetData(mSubTests[i].ToString(), "FilterNum", out filterNum);
                        mDrivingData.GetData(mSubTests[i].ToString(), "StartFreq(MHz)", out _CF_STARTFREQ);
                        mDrivingData.GetData(mSubTests[i].ToString(), "StopFreq(MHz)", out _CF_STOPFREQ);
                        mDrivingData.GetData(mSubTests[i].ToString(), "SweepStepFreq(MHz)", out _CF_STEPFREQ);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out _CF_VCOOUTPUTMIN);
                        mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out _CF_VCOOUTPUTMAX);

                        // The same filter number drives both IF selection fields; they are written
                        // together before the channel settings are derived.
                        dnc.IF_SEL_1_2_Num = filterNum; // to set the filter
                        dnc.IF_SEL_3_4_Num = filterNum;
                        dnc.RfAtten_Write();

                        dnc.inputfreq = ((decimal)_CF_VCO900);// the input frequency
                        dnc.InputFreq_to_VCOfreq();
                        dnc.VCOfreq_to_AT2();
                        dnc.InputFreq_to_Channelswitch();


                        Thread.Sleep(100);

                        strFormat = string.Format(":SOURce:FREQuency:CW {0} MHz", _CF_VCO900);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);

                        //to Set the signal generator level
                        strFormat = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -20);
                        mMSG.DirectIOCommands.WriteDevice(strFormat);


                        // Reads the static LO2 value left in place before this row's sweep; the
                        // LO2 shifts below are relative to it.
                        dLO2Freq = (double)Register_Analyzer.LO2_PLL_value[0];
                        strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dnc.CFoutputFreq);//OL1
                        mPSA.DirectIOCommands.WriteDevice(strFormat);

                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);


                        dLO2Freq = (double)Register_Analyzer.LO2_PLL_value[0];
                        // Raises LO2 by 0.2 MHz to see which way the output tone moves; it is
                        // restored to dLO2Freq after the frequency check.
                        Register_Analyzer.LO2_PLL_value[0] = ((decimal)(dLO2Freq + 0.2));
                        dnc.LO2_PLL_Output_set();

                        Thread.Sleep(100);

                        mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        dMarker = Convert.ToDouble(readValue);

                        // A peak below -60 dBm throws and ends UserRun at once, so the remaining
                        // filters are not tested and no cleanup step in this method runs.
                        if (dMarker < -60.0)
                        {
                            throw new Exception("No signal input,please check");
                        }
                        // Marker X is returned in Hz and divided by 1e6 before comparing with
                        // CFoutputFreq in MHz. Below it means the tone moved down, so SpecialCnt
                        // is false.
                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:X?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        dMarker = Convert.ToDouble(readValue);
                        if ((dMarker / 1000000) < dnc.CFoutputFreq)
                            SpecialCnt = false;
                        else
                            SpecialCnt = true;
                        Register_Analyzer.LO2_PLL_value[0] = ((decimal)(dLO2Freq));
                        dnc.LO2_PLL_Output_set();

                        Thread.Sleep(100);
                        mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);

                        mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref readValue);
                        // In-band reference peak at the unshifted LO2; each offset reading is
                        // compared with it.
                        dMarker = Convert.ToDouble(readValue);


                        strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                        strValue = string.Format("{0};Filter{1};{2};{3};{4};{5};{6};{7};{8};{9,-10}", "AIF_Anti-Alias_Filter", filterNum, _CF_VCO900, -20, dnc.AT1, dnc.AT3, dnc.AT27, 0, Convert.ToDouble(readValue), 0);

                        // Reference row with the value 0. Its Pass or Fail depends only on whether
                        // 0 lies inside that row's LL..UL.
                        bool pass1 = MiscUtils.CheckLimits(0, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                        StatusService.UpdateConditionStatus(this, strValue, 0,
                                                            _CF_VCOOUTPUTMIN,//low
                                                            _CF_VCOOUTPUTMAX,//high
                                                            pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                        //TEST DCLO in filter freq range
                        dOffset = _CF_STARTFREQ;

                        while (dOffset <= _CF_STOPFREQ)
                        {
                            if (dOffset != 0)
                            {
                                double dMarker_1;
                                // When SpecialCnt is true the analyzer centre is placed above the
                                // output frequency, otherwise below. With an output of 300 MHz and
                                // an offset of 5, the centre is 305 or 295 MHz, while LO2 moves to
                                // dLO2Freq + 5.
                                if (SpecialCnt)
                                    dMarker_1 = dnc.CFoutputFreq + dOffset;
                                else
                                    dMarker_1 = dnc.CFoutputFreq - dOffset;
                                strFormat = string.Format(":SENSe:FREQuency:CENTer {0} MHz", dMarker_1);
                                mPSA.DirectIOCommands.WriteDevice(strFormat);

                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);

                                Register_Analyzer.LO2_PLL_value[0] = (decimal)(dLO2Freq + dOffset);
                                dnc.LO2_PLL_Output_set();
                                Thread.Sleep(100);
                                mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);

                                mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);

                                mPSA.DirectIOCommands.WriteDevice(@":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref readValue);
                                dTemp = Convert.ToDouble(readValue);

                                strValue = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", _CF_VCO900, filterNum, dOffset, dTemp, "");

                                // Rejection is the reference peak minus the offset peak: -25 dBm
                                // and -65 dBm give 40 dB, checked against the row's limits.
                                dTemp = dMarker - dTemp;

                                checkFlagsAndPause(i, dTemp, "", out condRepeat, out testRepeat, out abortFlag);

                                if (AbortRequested) pass = PrimaryOutcome.Aborted;

                                if (false == ((dTemp >= _CF_VCOOUTPUTMIN) && (dTemp <= _CF_VCOOUTPUTMAX)))
                                {
                                    pass = PrimaryOutcome.Warning;
                                }
                                strValue = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");
                                strValue = string.Format("{0};Filter{1};{2};{3};{4};{5};{6};{7};{8};{9,-10}", "AIF_Anti-Alias_Filter", filterNum, _CF_VCO900, -20, dnc.AT1, dnc.AT3, dnc.AT27, dOffset, Convert.ToDouble(readValue), 0);

                                pass1 = MiscUtils.CheckLimits(dTemp, _CF_VCOOUTPUTMIN, _CF_VCOOUTPUTMAX);
                                StatusService.UpdateConditionStatus(this, strValue, dTemp,
                                                                    _CF_VCOOUTPUTMIN,//low
                                                                    _CF_VCOOUTPUTMAX,//high
                                                                    pass1 == true ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }

                            // Accumulated in double, so steps that are not exact binary fractions
                            // can drift and may drop or keep the final stop value.
                            dOffset += _CF_STEPFREQ;
                        }
                    } while (true == condRepeat);  // innermost loop
                }
                // Closing the board and advancing progress completes the last of the six steps for
                // this pass.
                dnc.Close_Analyzer();
                IncrementProgress();
            }
            while (true == testRepeat);  // outer loop

            // Returns the outcome of the last pass only, since each pass resets it to Pass at its
            // start.
            return (pass);
        }
    }
}
