/*
 * Measures sub-harmonic spurs of the source output across frequency sweeps read from a CSV.
 * UserSetup initialises the source board, presets the generator, recalls a state, starts a
 * two-tone multitone ARB and loads the driving rows. UserRun steps each row from its start to its
 * stop frequency, measures the carrier level, then reads the levels at one half and three halves
 * of the frequency and 1 MHz above each, relative to the carrier. The largest of these four is
 * checked against the row's limits. Analyser and cable compensation is added to the carrier and to
 * each spur.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.Modules.M9430xPretest;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.NPIM943X.Modulator_and_Source;
    using Agilent.SAFaultDetectives.TestLib;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMFramework.ComponentModel;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Windows.Forms;

    /// <summary>
    /// The attribute registers the class with the CalTest framework as an algorithm under this
    /// name.
    /// </summary>
    [CalTestAlgorithm(113, "SourceSubHarmonics_Amp", OperationTypeEnum.Undefined, OperationRecoverTypeEnum.Normal), DesignerCategory("Code")]
    internal class SourceSubHarmonics_Amp : M9430xPretestBase
    {
        /// <summary>
        /// latchList has no entries, so latchValues is created with length zero.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// Assigned from the "SA" submodule in UserSetup; all analyser commands in UserRun go
        /// through its DirectIOCommands.
        /// </summary>
        [Resource(ResourceKind.MeasurementInstrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// Generator from the "SG" submodule, configured only in UserSetup.
        /// </summary>
        [Resource(ResourceKind.MeasurementInstrument, "SG")]
        private IMXGRfSource mMXG;

        public SourceSubHarmonics_Amp()
        {
        }

        /// <summary>
        /// Container form of the constructor; it only passes the container to the base class.
        /// </summary>
        public SourceSubHarmonics_Amp(IContainer container) : base(container)
        {
        }

        /// <summary>
        /// Clears the analyser I/O and closes the source board before base cleanup runs;
        /// CleanCommonPara runs last.
        /// </summary>
        protected override void UserCleanup()
        {
            this.mPSA.DirectIOCommands.Clear();
            this.mRegisterSource.Close_Source();
            base.UserCleanup();
            this.CleanCommonPara();
        }

        /// <summary>
        /// The source board is set up before the generator, and the CSV rows are loaded last.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            this.mPSA = (IMXASpectrumAnalyzer) base.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            this.mRegisterSource = new Register_Source();
            this.mRegisterSource.IsBealge22HW = this.IsBealge22HW(1);
            this.mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion) this.ProductType(1);
            this.mRegisterSource.Ininitial_Source();
            this.mMXG = (IMXGRfSource) base.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));
            // OperationComplete is read after each generator step and before the next command is
            // written.
            this.mMXG.SourceSystem.Preset();
            if (this.mMXG.SourceSystem.OperationComplete)
            {
            }
            // *RCL recalls a stored generator state; the named two-tone multitone setup is then
            // loaded and its ARB turned on.
            this.mMXG.DirectIOCommands.WriteDevice("*RCL 1,1");
            if (this.mMXG.SourceSystem.OperationComplete)
            {
            }
            this.mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:SETup \"TWO_TONE@MTONE\"");
            if (this.mMXG.SourceSystem.OperationComplete)
            {
            }
            this.mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB on");
            if (this.mMXG.SourceSystem.OperationComplete)
            {
            }
            // As the last generator step, sets the ARB I/Q modulation attenuation to 24.4 dB.
            this.mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
            this.mDrivingData = new CSVDrivingData(base.ConfigurationService.WorkingDirectory + @"\csv\SourceSubHarmonics_Amp.csv");
            this.mSubTests = this.mDrivingData.GetKeyDataList();
            this.InitCommonPara();
        }

        /// <summary>
        /// Sweeps every row once per pass and repeats the whole pass while checkFlagsAndPause
        /// requests it; the outcome left by the last pass is returned.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            PrimaryOutcome outcome;
            string resultLine;
            string command;
            string logLine;
            string opcReply = null;
            string reply = "";
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            do
            {
                double lowerLimit;
                double upperLimit;
                double startFreq;
                double stopFreq;
                double freqStep;
                double outputLevel;
                double freq;
                double multiplier;
                double carrierLevel;
                double harmonic;
                double worst;
                string meas;
                string conditionName;
                bool condition;
                // Each pass starts from Critical and clears testRepeat, so only this pass can
                // request another pass.
                outcome = PrimaryOutcome.Critical;
                testRepeat = false;
                // User preset, external reference and single-sweep mode, each followed by an *OPC?
                // wait.
                this.mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet:USER");
                this.mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                this.mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                this.sStationName = SystemInformation.ComputerName;
                logLine = string.Format("TestStation: {0}", this.sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                logLine = string.Format("SourceSubHarmonics", new object[0]);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                // The wide third column holds the four spur readings of a point, which are
                // appended later at 10 characters each.
                string mesg = "{0,-10}{1,-10}{2,-60}| {3}";
                object[] args = new object[] { "Freq", "Output", "Harmonics", "TestResult  LL        UL           Result" };
                logLine = string.Format(mesg, args);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                mesg = "{0,-10}{1,-10}{2,-60}| {3}";
                args = new object[] { "(MHz)", "(dBm)", "(dBc)1/2RF  1/2RF+ModulatedFreq  3/2RF  3/2RF+ModulatedFreq", "(dBc)      (dBc)     (dBc)   " };
                logLine = string.Format(mesg, args);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                mesg = "{0,-10}{1,-10}{2,-60}| {3}";
                args = new object[] { "----", "----", "----", "-----------------------" };
                logLine = string.Format(mesg, args);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                // One progress step per CSV row, not per frequency point of the row's sweep.
                base.SetProgressBarTotalSteps(this.mSubTests.Count);
                for (int i = 0; i < this.mSubTests.Count; i++)
                {
                    this.mDrivingData.GetData(this.mSubTests[i].ToString(), "Meas", out meas);
                    // Each row sweeps from StartFreq to StopFreq in FreqStep MHz steps, and
                    // stopFreq is included when reached exactly: start 1000, stop 2000, step 500
                    // measures 1000, 1500 and 2000.
                    this.mDrivingData.GetData(this.mSubTests[i].ToString(), "StartFreq(MHz)", out startFreq);
                    this.mDrivingData.GetData(this.mSubTests[i].ToString(), "StopFreq(MHz)", out stopFreq);
                    this.mDrivingData.GetData(this.mSubTests[i].ToString(), "FreqStep(MHz)", out freqStep);
                    this.mDrivingData.GetData(this.mSubTests[i].ToString(), "OutputLevel(dBm)", out outputLevel);
                    this.mDrivingData.GetData(this.mSubTests[i].ToString(), "LL(dBm)", out lowerLimit);
                    this.mDrivingData.GetData(this.mSubTests[i].ToString(), "UL(dBm)", out upperLimit);
                    freq = startFreq;
                    while (freq <= stopFreq)
                    {
                        // Points below 380 MHz on Bealge_MSO or below 75 MHz on Belise_EXT are not
                        // measured, but freq still advances by freqStep.
                        if (!((this.mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Bealge_MSO) && (freq < 380.0))
                            && !((this.mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Belise_EXT) && (freq < 75.0)))
                        {
                            // Entry 0 of the shared static LO2_PLL_value array carries the
                            // frequency; the attenuators are zeroed and written before the channel
                            // is switched and the level is set, which is truncated to int.
                            Register_Source.LO2_PLL_value[0] = (decimal) freq;
                            this.mRegisterSource.AT34_Atten = 0.0;
                            this.mRegisterSource.AT32_Atten = 0.0;
                            this.mRegisterSource.RfAtten_Write();
                            this.mRegisterSource.AutoSwitchChannel();
                            base.SetSourceOutAmplitude("Amp", freq, (int) outputLevel);
                            // Raises freq by 1 MHz, so the carrier is centred and logged at
                            // freq+1. freq-- before the retry loop brings it back before the
                            // spur centres are computed.
                            freq++;
                            // Carrier measurement: 100 kHz span, 1 kHz resolution bandwidth and a
                            // 10 dBm reference level.
                            this.mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 100 KHz");
                            this.mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 1 KHz");
                            this.mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                            command = string.Format(":SENSe:FREQuency:CENTer {0} MHz", freq);
                            this.mPSA.DirectIOCommands.WriteDevice(command);
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                            // A single sweep is finished before the peak search, so the marker
                            // finds the carrier on a complete trace.
                            this.mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref reply);
                            // The compensated carrier level is the reference from which every spur
                            // below is subtracted; path 1 is used for the carrier.
                            carrierLevel = Convert.ToDouble(reply);
                            base.GetCompensationOfPxaAndCable(1, freq, out base.mCompensationValue);
                            carrierLevel += base.mCompensationValue;
                            // With a restart pending or an abort requested, the spur readings for
                            // this point are skipped.
                            if (!testRepeat && !base.AbortRequested)
                            {
                                freq--;
                                do
                                {
                                    resultLine = string.Format("{0,-10:F2}{1,-10:F2}", freq + 1.0, carrierLevel);
                                    // worst starts at -100, so if every spur reads below -100 dBc,
                                    // the value checked against the limits is -100.
                                    worst = -100.0;
                                    // The reference level drops to -30 dBm for the spur readings;
                                    // the span and bandwidth set for the carrier stay in force.
                                    this.mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -30 dBm");
                                    this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                    // multiplier takes 0.5 and then 1.5; the next value, 2.5, ends
                                    // the loop. For freq 1000, the spur centres are 500, 501, 1500
                                    // and 1501 MHz, in the order of the header columns.
                                    for (multiplier = 0.5; multiplier <= 2.0; multiplier++)
                                    {
                                        command = string.Format(":SENSe:FREQuency:CENTer {0} MHz", freq * multiplier);
                                        this.mPSA.DirectIOCommands.WriteDevice(command);
                                        this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                        this.mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                        this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                        // The marker is placed at the exact spur frequency rather
                                        // than peak-searched, so the reading is the trace level at
                                        // that point.
                                        command = string.Format(":CALCulate:MARKer1:X {0} MHz", freq * multiplier);
                                        this.mPSA.DirectIOCommands.WriteDevice(command);
                                        this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                        this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref reply);
                                        harmonic = Convert.ToDouble(reply);
                                        // Converted to dBc, then compensation path 2 at the spur
                                        // frequency is added: marker -70, carrier -5 and
                                        // compensation 1.5 give -63.5.
                                        harmonic -= carrierLevel;
                                        base.GetCompensationOfPxaAndCable(2, freq * multiplier, out base.mCompensationValue);
                                        harmonic += base.mCompensationValue;
                                        // Readings outside -200 to 100 are forced to -200, so they
                                        // cannot become the worst value.
                                        if ((harmonic < -200.0) || (harmonic > 100.0))
                                        {
                                            harmonic = -200.0;
                                        }
                                        resultLine = resultLine + string.Format("{0,-10:F2}", harmonic);
                                        if (harmonic > worst)
                                        {
                                            worst = harmonic;
                                        }
                                        // Repeats the same steps 1 MHz above the spur, with its
                                        // own compensation at that frequency.
                                        command = string.Format(":SENSe:FREQuency:CENTer {0} MHz", (freq * multiplier) + 1.0);
                                        this.mPSA.DirectIOCommands.WriteDevice(command);
                                        this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                        this.mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                        this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                        command = string.Format(":CALCulate:MARKer1:X {0} MHz", (freq * multiplier) + 1.0);
                                        this.mPSA.DirectIOCommands.WriteDevice(command);
                                        this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                        this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                        this.mPSA.DirectIOCommands.ReadDevice(ref reply);
                                        harmonic = Convert.ToDouble(reply);
                                        harmonic -= carrierLevel;
                                        base.GetCompensationOfPxaAndCable(2, (freq * multiplier) + 1.0, out base.mCompensationValue);
                                        harmonic += base.mCompensationValue;
                                        if ((harmonic < -200.0) || (harmonic > 100.0))
                                        {
                                            harmonic = -200.0;
                                        }
                                        resultLine = resultLine + string.Format("{0,-10:F2}", harmonic);
                                        if (harmonic > worst)
                                        {
                                            worst = harmonic;
                                        }
                                    }
                                    // Four 10-wide readings plus 20 spaces fill the 60-wide header
                                    // column before the result fields.
                                    resultLine = resultLine + string.Format("{0,-20}", "") + "| ";
                                    // Receives the worst spur; condRepeat repeats only the spur
                                    // readings of this point and keeps the carrier level already
                                    // measured.
                                    base.checkFlagsAndPause(i, worst, "", out condRepeat, out testRepeat, out abortFlag);
                                    // A Cancelled set here can still be replaced by Fail below if
                                    // worst is out of limits.
                                    if (base.AbortRequested)
                                    {
                                        outcome = PrimaryOutcome.Cancelled;
                                    }
                                    // Limits are inclusive on both ends.
                                    if ((worst >= lowerLimit) && (worst <= upperLimit))
                                    {
                                        mesg = "{0}{1,-10:F3}{2,-10}{3,-10}  ";
                                        args = new object[] { resultLine, worst, lowerLimit, upperLimit };
                                        logLine = string.Format(mesg, args);
                                    }
                                    else
                                    {
                                        mesg = "{0}{1,-10:F3}{2,-10}{3,-10}  FAIL";
                                        args = new object[] { resultLine, worst, lowerLimit, upperLimit };
                                        logLine = string.Format(mesg, args);
                                        outcome = PrimaryOutcome.Fail;
                                    }
                                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                                    // Uses freq after the decrement, the set output frequency, and
                                    // the compensated carrier, for example 1000;-4.85.
                                    conditionName = string.Format("{0};{1}", freq, carrierLevel);
                                    // The status service gets its pass or fail from
                                    // MiscUtils.CheckLimits, separately from the comparison that
                                    // chose the log line.
                                    condition = MiscUtils.CheckLimits(worst, lowerLimit, upperLimit);
                                    base.StatusService.UpdateConditionStatus(this, conditionName, worst, lowerLimit, upperLimit, condition ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                }
                                while (condRepeat);
                            }
                        }
                        // Steps to the next sweep point, whether or not this point was measured.
                        freq += freqStep;
                    }
                    base.IncrementProgress();
                }
            }
            while (testRepeat);
            return outcome;
        }
    }
}
