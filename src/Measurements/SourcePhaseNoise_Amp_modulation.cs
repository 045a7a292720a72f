/*
 * Measures single-sideband phase noise of the module's source output at offsets read from a CSV.
 * UserSetup resets the signal generator to a recalled state, initialises the source board through
 * Register_Source and loads the driving rows. UserRun switches the analyser to its phase-noise
 * log-plot mode, then for each row tunes and levels the source, takes a fresh averaged trace only
 * when the settings change, and reads the marker at the row's offset against the row's limits.
 * UserCleanup returns the analyser to spectrum mode and closes the source. UserSetup must run
 * first because it creates mRegisterSource, mDrivingData and mSubTests, which the other two
 * methods use.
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
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The attribute registers the class with the CalTest framework as an algorithm under this
    /// name.
    /// </summary>
    [CalTestAlgorithm(114, "SourcePhaseNoise_Amp_modulation", OperationTypeEnum.Undefined, OperationRecoverTypeEnum.Normal), DesignerCategory("Code")]
    internal class SourcePhaseNoise_Amp_modulation : M9430xPretestBase
    {
        /// <summary>
        /// latchList has no entries, so latchValues is created with length zero.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// UserSetup assigns this from the "SA" submodule, so it is valid only after setup; every
        /// analyser command here goes through its DirectIOCommands.
        /// </summary>
        [Resource(ResourceKind.MeasurementInstrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// Generator taken from the "SG" submodule; this class only resets and recalls it in setup
        /// and clears its I/O in cleanup.
        /// </summary>
        [Resource(ResourceKind.MeasurementInstrument, "SG")]
        private IMXGRfSource mMXG;

        public SourcePhaseNoise_Amp_modulation()
        {
        }

        /// <summary>
        /// Container form of the constructor; it only passes the container to the base class.
        /// </summary>
        public SourcePhaseNoise_Amp_modulation(IContainer container) : base(container)
        {
        }

        /// <summary>
        /// Undoes the analyser setup of UserRun: it goes back to the sensed reference and the SA
        /// instrument, and then the source hardware is closed.
        /// </summary>
        protected override void UserCleanup()
        {
            string data = null;
            this.mMXG.DirectIOCommands.Clear();
            this.mPSA.DirectIOCommands.WriteDevice(":ROSC:SOUR:TYPE SENS");
            this.mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
            // The *OPC? read blocks until the analyser has finished the reference and mode changes
            // before the timeout is shortened.
            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
            this.mPSA.DirectIOCommands.ReadDevice(ref data);
            // Brings the timeout back down to 2 s from the 60 s that UserSetup set.
            this.mPSA.DeviceTimeOutmSec = 2000.0;
            this.mPSA.DirectIOCommands.Clear();
            // Closes the source opened by Ininitial_Source in setup; base cleanup runs next and
            // CleanCommonPara last.
            this.mRegisterSource.Close_Source();
            base.UserCleanup();
            this.CleanCommonPara();
        }

        protected override void UserSetup()
        {
            string data = null;
            base.UserSetup();
            this.mPSA = (IMXASpectrumAnalyzer) base.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            this.mMXG = (IMXGRfSource) base.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            this.mMXG.DirectIOCommands.WriteDevice("*RST");
            // *RCL recalls a stored generator state; the *OPC? read after it waits until the reset
            // and recall are done.
            this.mMXG.DirectIOCommands.WriteDevice("*RCL 2,1");
            this.mMXG.DirectIOCommands.WriteDevice("*OPC?");
            this.mMXG.DirectIOCommands.ReadDevice(ref data);
            // Raised to 60 s so that slow replies in UserRun, such as the averaged log-plot read,
            // have time to return.
            this.mPSA.DeviceTimeOutmSec = 60000.0;
            this.mRegisterSource = new Register_Source();
            // Both hardware flags are set before Ininitial_Source configures the board;
            // MSOBoardVersion also chooses the low-frequency cutoff in UserRun.
            this.mRegisterSource.IsBealge22HW = this.IsBealge22HW(1);
            this.mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion) this.ProductType(1);
            this.mRegisterSource.Ininitial_Source();
            // Each key row of this CSV becomes one subtest; UserRun reads its columns by name.
            this.mDrivingData = new CSVDrivingData(base.ConfigurationService.WorkingDirectory + @"\csv\SourcePhaseNoise_Amp_modulation.csv");
            this.mSubTests = this.mDrivingData.GetKeyDataList();
            this.InitCommonPara();
        }

        /// <summary>
        /// Runs every CSV row once per pass and repeats the whole pass while checkFlagsAndPause
        /// requests it; the outcome left by the last pass is returned.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            string logLine;
            string command;
            string resultLine;
            PrimaryOutcome outcome;
            string opcReply = null;
            string reply = "";
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            // Declared outside both loops so that a row reusing the previous trace logs the
            // carrier values from that earlier read.
            double carrierLevel = 0.0;
            double carrierFreq = 0.0;
            base.SetProgressBarTotalSteps(this.mSubTests.Count);
            do
            {
                int tuningMode;
                double outputFreq;
                double outputLevel;
                double offset;
                double lowerLimit;
                double upperLimit;
                double ssb;
                string[] fields;
                string conditionName;
                bool condition;
                // Each pass starts from Critical with testRepeat cleared, so only this pass's
                // checkFlagsAndPause calls can request another pass.
                outcome = PrimaryOutcome.Critical;
                testRepeat = false;
                // Preset, external reference, phase-noise application, log plot stopping at 10 MHz
                // offset and single sweeps, with *OPC? reads holding the order.
                this.mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                this.mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                this.mPSA.DirectIOCommands.WriteDevice(":INSTrument PNOISE");
                this.mPSA.DirectIOCommands.WriteDevice(":CONF:LPLOT");
                this.mPSA.DirectIOCommands.WriteDevice("LPL:FREQ:OFFSET:STOP 10000000");
                this.mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                this.sStationName = SystemInformation.ComputerName;
                logLine = string.Format("TestStation: {0}", this.sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                logLine = string.Format("SN: {0}", this.mSerialNumberofBoard);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                logLine = string.Format("SourcePhaseNoise", new object[0]);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                // Three header lines plus a dash line, using 10-wide columns that match the result
                // rows written below.
                string mesg = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                object[] args = new object[] { "TuningMode", "Source", "Modulated", "Offset", "Signal", "SSB", "TestResult  LL        UL           Result" };
                logLine = string.Format(mesg, args);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                mesg = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                args = new object[] { "", "Freq", "Freq", "Freq", "Level", "", "" };
                logLine = string.Format(mesg, args);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                mesg = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                args = new object[] { "", "(MHz)", "(MHz)", "(KHz)", "(dBm)", "(dBc)", "(dBc)      (dBc)     (dBc)   " };
                logLine = string.Format(mesg, args);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                mesg = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                args = new object[] { "----", "----", "----", "----", "----", "----", "-----------------------" };
                logLine = string.Format(mesg, args);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                // Reset each pass so that the first measured row normally takes a fresh trace.
                double lastFreq = 0.0;
                double lastLevel = 0.0;
                int lastTuningMode = -1;
                for (int index = 0; index < this.mSubTests.Count; index++)
                {
                    // Once a restart is requested or an abort is pending, the remaining rows are
                    // skipped but still advance the progress bar.
                    if (!testRepeat && !base.AbortRequested)
                    {
                        do
                        {
                            this.mDrivingData.GetData(this.mSubTests[index].ToString(), "TuningMode", out tuningMode);
                            this.mDrivingData.GetData(this.mSubTests[index].ToString(), "OutputFreq(MHz)", out outputFreq);
                            this.mDrivingData.GetData(this.mSubTests[index].ToString(), "OutputLevel(dBm)", out outputLevel);
                            this.mDrivingData.GetData(this.mSubTests[index].ToString(), "Offset(KHz)", out offset);
                            this.mDrivingData.GetData(this.mSubTests[index].ToString(), "LL(dB)", out lowerLimit);
                            this.mDrivingData.GetData(this.mSubTests[index].ToString(), "UL(dB)", out upperLimit);
                            // Rows below 380 MHz on a Bealge_MSO board or below 75 MHz on a
                            // Belise_EXT board are skipped with no log line and no condition
                            // status; for example, 300 MHz is skipped on Bealge_MSO.
                            if (!((this.mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Bealge_MSO) && (outputFreq < 380.0))
                                && !((this.mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Belise_EXT) && (outputFreq < 75.0)))
                            {
                                // Any nonzero TuningMode selects combined LO tuning.
                                this.mRegisterSource.LOCombinedtuningmode = tuningMode != 0;
                                // Entry 0 of the shared static LO2_PLL_value array carries the
                                // output frequency to the register calls that follow.
                                Register_Source.LO2_PLL_value[0] = (decimal) outputFreq;
                                // Both attenuators are set to zero and written before the channel
                                // is switched and the level is applied.
                                this.mRegisterSource.AT34_Atten = 0.0;
                                this.mRegisterSource.AT32_Atten = 0.0;
                                this.mRegisterSource.RfAtten_Write();
                                this.mRegisterSource.AutoSwitchChannel();
                                // The level is truncated to int, so -5.5 dBm is requested as -5
                                // dBm.
                                base.SetSourceOutAmplitude("Amp", outputFreq, (int) outputLevel);
                                // Above 4900 MHz, entry 3 of LO2_PLL_value is set to 80 and
                                // applied with LO2_PLL_ChargePump_set.
                                if (outputFreq > 4900.0)
                                {
                                    Register_Source.LO2_PLL_value[3] = 80M;
                                    this.mRegisterSource.LO2_PLL_ChargePump_set();
                                }
                                // Gives the source 100 ms to settle before the analyser measures.
                                Thread.Sleep(100);
                                // The carrier search and the averaged trace run only when the
                                // frequency, level or tuning mode changes, or on a retry.
                                // Consecutive rows with the same settings reuse that trace and
                                // only move the marker. The CSV should group offsets by frequency
                                // to avoid extra searches.
                                if (outputFreq != lastFreq || outputLevel != lastLevel || tuningMode != lastTuningMode || condRepeat)
                                {
                                    // Stored first so that the next row is compared against this
                                    // row's settings.
                                    lastFreq = outputFreq;
                                    lastLevel = outputLevel;
                                    lastTuningMode = tuningMode;
                                    this.mPSA.DirectIOCommands.WriteDevice(":FREQ:CARR:SEAR");
                                    this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                    // Averaging over five traces is on only for this READ, then
                                    // turned off again.
                                    this.mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe ON");
                                    this.mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:COUNt 5");
                                    this.mPSA.DirectIOCommands.WriteDevice(":READ:LPLOT?");
                                    this.mPSA.DirectIOCommands.ReadDevice(ref reply);
                                    this.mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe OFF");
                                    this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                    // The first field is taken as the carrier level and the second
                                    // as the carrier frequency in Hz, scaled to MHz, so 1000000000
                                    // becomes 1000. If the reply has fewer than two fields, both
                                    // values are logged as 0.
                                    fields = reply.Split(new char[] { ',' });
                                    if (fields.Length > 1)
                                    {
                                        carrierLevel = Convert.ToDouble(fields[0]);
                                        carrierFreq = Convert.ToDouble(fields[1]) / 1000000.0;
                                    }
                                    else
                                    {
                                        carrierLevel = 0.0;
                                        carrierFreq = 0.0;
                                    }
                                }
                                this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:MODE POS");
                                // The CSV offset is in kHz and the marker X is in Hz, so an offset
                                // of 10 becomes 10000.
                                command = string.Format(":CALCulate:LPLOT:MARKer1:X {0}", offset * 1000.0);
                                this.mPSA.DirectIOCommands.WriteDevice(command);
                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref opcReply);
                                this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:Y?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref reply);
                                ssb = Convert.ToDouble(reply);
                                // A Cancelled set here can be replaced by Fail just below; the
                                // check after checkFlagsAndPause sets it again.
                                if (base.AbortRequested)
                                {
                                    outcome = PrimaryOutcome.Cancelled;
                                }
                                // lastFreq equals outputFreq at this point, because it is updated
                                // whenever the frequency changes.
                                mesg = "{0,-10}{1,-10:F2}{2,-10:F2}{3,-10}{4,-10:F3}{5,-10:F3}| ";
                                args = new object[] { tuningMode, lastFreq, carrierFreq, offset, carrierLevel, ssb };
                                resultLine = string.Format(mesg, args);
                                // Limits are inclusive: with LL -100 and UL -80, a reading of
                                // -80.0 passes and -79.9 fails.
                                if ((ssb >= lowerLimit) && (ssb <= upperLimit))
                                {
                                    mesg = "{0}{1,-10:F3}{2,-10}{3,-10}  ";
                                    args = new object[] { resultLine, ssb, lowerLimit, upperLimit };
                                    logLine = string.Format(mesg, args);
                                }
                                else
                                {
                                    mesg = "{0}{1,-10:F3}{2,-10}{3,-10}  FAIL";
                                    args = new object[] { resultLine, ssb, lowerLimit, upperLimit };
                                    logLine = string.Format(mesg, args);
                                    outcome = PrimaryOutcome.Fail;
                                }
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OverrideOther, logLine);
                                mesg = "{0};{1:F2};{2:F2};{3};{4:F3}";
                                args = new object[] { tuningMode, lastFreq, carrierFreq, offset, carrierLevel };
                                // Joins mode, both frequencies, offset and carrier level with
                                // semicolons, for example 1;1000.00;999.99;10;-5.000.
                                conditionName = string.Format(mesg, args);
                                // The status service gets its pass or fail from
                                // MiscUtils.CheckLimits, separately from the comparison that chose
                                // the log line.
                                condition = MiscUtils.CheckLimits(ssb, lowerLimit, upperLimit);
                                base.StatusService.UpdateConditionStatus(this, conditionName, ssb, lowerLimit, upperLimit, condition ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                // May set condRepeat, which repeats this row, or testRepeat, which restarts
                                // the whole run after this loop.
                                base.checkFlagsAndPause(index, ssb, "", out condRepeat, out testRepeat, out abortFlag);
                                if (base.AbortRequested)
                                {
                                    outcome = PrimaryOutcome.Cancelled;
                                }
                            }
                        }
                        while (condRepeat);
                    }
                    // Advances once per row, whether the row was measured, skipped by the cutoff
                    // or skipped after a restart request.
                    base.IncrementProgress();
                }
            }
            while (testRepeat);
            return outcome;
        }
    }
}
