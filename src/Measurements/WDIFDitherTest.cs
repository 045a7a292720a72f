/*
 * Measures how much ADC dither suppresses a known digitizer spur near 398 MHz, once per row of the
 * dither driving CSV. For each row UserRun first calls testspur_DitherEnable, which averages ten
 * dither-on spectra from WDIFSpectrum and finds the strongest bin within 20 bins of where the spur
 * should fall. It then calls testspur_DitherDisable, which averages ten dither-off spectra and
 * reads that same bin. The dither-off level minus the dither-on level is checked against the row's
 * limits, logged with both full spectra, and reported to StatusService. WDIFSpectrum does the
 * hardware work: it programs and starts the digitizer, waits for trigger and completion events,
 * reads the capture, windows it with GenerateWindow, runs an FFT and converts each bin to dB.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.Apa.Padb;
    using Agilent.CalTest.Common;
    using Agilent.CalTest.Common.MTFWrappers;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.ModularInstruments.Common.IO;
    using Agilent.ModularInstruments.Core.DspLib;
    using Agilent.ModularInstruments.Core.Events;
    using Agilent.ModularInstruments.Core.Module;
    using Agilent.ModularInstruments.Core.Utility;
    using Agilent.ObtPhysics.ModuleDriver.Common.IO;
    using Agilent.ObtPhysics.ModuleDriver.Core;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
    using Agilent.SAFaultDetectives.TestLib;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.TMFramework.InstrumentIO;
    using Agilent.TMFramework.UtilityServices;

    ///<summary>
    ///Measures a known spur of the wideband IF digitizer with and without ADC dither
    ///</summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(410, "WDIFDitherTest", OperationTypeEnum.Individual, OperationRecoverTypeEnum.Retest)]
    internal class WDIFDitherTest : M9430xPretestBase {
        protected ReceiverModule mReceiver;          
        protected VisaSession mVisaSession = new VisaSession();
        /// <summary>
        /// Static initializers run in textual order, so latchList must stay above latchValues,
        /// whose zero length is read from it.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        #region Constructor
        /// <summary>
        /// Constructor required by Windows Forms designer support.
        /// </summary>
        /// <param name="container">reference to instance of IContainer</param>
        public WDIFDitherTest(IContainer container)
            : base(container) {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public WDIFDitherTest()
        {
        }
        #endregion

        #region code
        /// <summary>
        /// Calls the base classes UserSetup method.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // The host verification CSV is read only for the first row's VisaAddress; an empty
            // file makes mSubTests[0] throw.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string visaAddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out visaAddress);
            mDrivingData.Clear();
            mVisaSession.Open(visaAddress, 10000, false);
            Dictionary<string, string> rxModuleSpecificOptions = new Dictionary<string, string>();
            rxModuleSpecificOptions.Add("CanUseBackplaneReference", "true");
            rxModuleSpecificOptions.Add("WithoutGenerateTable", "true");
            mReceiver = new ReceiverModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession, null, rxModuleSpecificOptions);
            mReceiver.Initialize();
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);

            // mDrivingData and mSubTests are replaced here, after the address has been read, so
            // UserRun iterates the rows of the dither CSV rather than the host verification rows.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFDitherTest.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }
        /// <summary>
        /// Calls the base classes UserCleanup method.
        /// </summary>
        protected override void UserCleanup()
        {
            mReceiver.Dispose();
            base.UserCleanup();
        }

        /// <summary>
        /// Captures a spectrum with the wideband IF digitizer.
        /// </summary>
        /// <param name="bupassfiledspur">byPass filed spur</param>
        /// <param name="filterBandwith">Filter Bandwith</param>
        /// <param name="NCOfreq">NCOfreq</param>
        /// <param name="ditherenable">ditherenable</param>
        /// <param name="samplesize">samplesize</param>
        /// <param name="samplerate">ADC sample rate</param>
        /// <returns>power spectrum in dB</returns>
        public double[] WDIFSpectrum(bool bupassfiledspur, double filterBandwith, double NCOfreq, int samplesize, double samplerate, bool ditherenable) {
            // n is the number of complex samples; input holds 2n doubles as interleaved
            // real/imaginary pairs, and the result has one dB value per bin, n in all.
            int n = samplesize;
            double[] input = new double[n * 2];
            double[] pwrspctrm = new double[n];
            bool wfmLost;

            // Define local variables.
            int nLen = samplesize * 2;

            // Configure the digitizer module for capturing IQ data.
            mReceiver.Digitizer.IfCenterFrequency = 300.0e+006;
            // All correction stages and multi-capture mode are turned off before the channel is
            // set up, on every call.
            mReceiver.Digitizer.IfInputLevel = 0.0;
            mReceiver.Digitizer.UseIfSlopeCorrection = false;
            mReceiver.Digitizer.UseIfAttenCorrection = false;
            mReceiver.Digitizer.UseRfCorrection = false;
            mReceiver.Digitizer.UseExtRfCorrection = false;
            mReceiver.Digitizer.UseStepCalCorrection = false;
            mReceiver.Digitizer.MultiCaptureMode = false;
            if (bupassfiledspur) {
                // bupassfiledspur picks the filter-peak bypass option; both callers in this class
                // pass false, so Options is always set to None there.
                mReceiver.Digitizer.Options = ReceiverOptions.ByPassFilterPeakEnable;
            } else {
                mReceiver.Digitizer.Options = ReceiverOptions.None;
            }
            if (ditherenable) {
                // Dither level and rate are written only when enabling; disabling clears
                // DitherEnable and leaves the previous level and rate in place.
                mReceiver.Digitizer.DitherLevelLarge = true;
                mReceiver.Digitizer.DitherRate = 20e6;
                mReceiver.Digitizer.DitherEnable = true;
            } else {
                mReceiver.Digitizer.DitherEnable = false;
            }
            // Register values are pushed before channel 0 is reset and reprogrammed.
            mReceiver.Digitizer.UpdateRegValues(false);
            mReceiver.Digitizer.Channels[0].Reset();
            mReceiver.Digitizer.Channels[0].BlockSize = samplesize;

            mReceiver.Digitizer.Channels[0].TriggerSource = TriggerSources.SpectrumTrigger2;
            mReceiver.Digitizer.Channels[0].SampleRate = samplerate;
            mReceiver.Digitizer.Channels[0].InputSampleRate = 200e+06;
            // The offset is taken from the 300 MHz IF center set above; an NCOfreq of 400e6 gives
            // an offset of 100e6.
            mReceiver.Digitizer.Channels[0].OffsetFrequency = NCOfreq - 300e+06;
            // Bandwidth is given as a fraction of the sample rate; the callers' 160e6 over 200e6
            // gives 0.8.
            mReceiver.Digitizer.Channels[0].ChannelFilter.Bandwidth = filterBandwith / samplerate;
            mReceiver.Digitizer.Channels[0].OutputDataType = Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.DataTypes.Ieee754Dfp;
            mReceiver.Digitizer.Channels[0].OutputDomain = OutputDomains.Frequency;
            mReceiver.Digitizer.Channels[0].FftWindow = FftWindows.Hann;

            // You need to call Apply() to transfer programmed settings to actual hardware.
            mReceiver.Digitizer.Apply(false);

            // These event wait objects are signaled when the digitizer triggers and when the
            // algorithm is complete.
            ICoreWaitObject hwTrigEvent = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.SpectrumTrigger2);
            // Both wait objects are registered before the digitizer starts, and the finally block
            // removes their signals whether the capture completes or throws.
            ICoreWaitObject hwDoneEvent = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.AlgoData2Rdy);

            try {
                // Start the digitizer (you can also start the other modules or the entire system to make
                // everything run).
                mReceiver.Digitizer.Stop();
                // Stop comes before Start so the capture restarts even when the digitizer was left
                // running by a previous call.
                mReceiver.Digitizer.Start();

                // Wait for the trigger and the capture to complete (hardware signaling).
                // Note that the timeout value of 1000 milliseconds is used for basic testing only
                // and will likely need to be adjusted for real measurement environments.
                if (!mReceiver.CoreEvents.WaitForEvent(hwTrigEvent, 1000)) {
                    // These exceptions leave WDIFSpectrum with no spectrum returned and propagate
                    // through the averaging methods to UserRun.
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }
                if (!mReceiver.CoreEvents.WaitForEvent(hwDoneEvent, 1000)) {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }
                // Get the captured data from the digitizer.
                mReceiver.Digitizer.GetData<double>(0, new ArraySegment<double>(input, 0, nLen), 1.0, null, out wfmLost);
            } finally {
                // Disable hardware signaling for the event (removes automatic bit clearing).
                mReceiver.CoreEvents.RemoveSignal(hwTrigEvent);
                // Removing the signals here keeps each call's registrations from outliving it,
                // since every call registers a new pair.
                mReceiver.CoreEvents.RemoveSignal(hwDoneEvent);
            }
            // copy data
            double[] pp = new double[input.Length];
            // After this assignment pp and input are the same array, so the sign flips, windowing
            // and FFT below all work on the captured buffer itself.
            pp = input;

            // generaet window
            double[] keiser = GenerateWindow(n, 3, 1d);

            //Multiple complex numbers by the window coefficent
            for (int i = 0; i < pp.Length; i++) {
                // Indices 2 and 3 of every group of four are the real and imaginary parts of each
                // odd complex sample, so this multiplies sample k by (-1)^k, which moves zero
                // frequency from bin 0 to bin n/2 after the FFT.
                if (i % 4 > 1) {
                    pp[i] *= -1;
                }
                // i / 2 is the complex sample number, so both parts of a sample get the same
                // window coefficient from the style-3 table.
                pp[i] *= keiser[i / 2];
            }
            //apply FFT to get the data
            Dsp.fft(pp, n, 1);
            // The 20·log10(n) term removes the FFT's gain of n in amplitude; for n = 1024 it
            // subtracts about 60.21 dB from every bin.
            double additionoffset = 20d * Math.Log10((double)n);
            for (int i = 0; i < n; i++) {
                double realpart = pp[2 * i];
                double imgpart = pp[2 * i + 1];
                // A bin whose real and imaginary parts are both zero gives negative infinity here.
                pwrspctrm[i] = (10 * Math.Log10((realpart * realpart) + (imgpart * imgpart))) - additionoffset;
            }
            return pwrspctrm;
        }

        /// <summary>
        /// Generates various window options with configurable ripple amounts.
        /// Window Definitons can be found at http://en.wikipedia.org/wiki/Window_function
        /// </summary>
        /// <param name="n">number of points</param>
        /// <param name="style">
        /// 0: Rectangular Window
        /// 1: Hann Window
        /// 2: Keiser Window
        /// 3: Hamming Window
        /// 4: Flat-Top Window
        /// 5: Hann-Poisson Window
        /// </param>
        /// <param name="k">Alpha value for various window styles</param>
        /// <returns>window coefficients</returns>
        private double[] GenerateWindow(long n, int style, double k) {
            // Each coefficient is a cosine series Σ table[jj]·cos(jj·angle) over nc terms, with
            // the angle stepped evenly over one full turn across the n points.
            double[] w = new double[n];
            double rn = n;
            double center = n / 2.0;

            long i, jj, nc;
            double sum;
            double winSum = 0.0, winSum2 = 0.0;
            double angle, angleStep;
            double[] table = new double[10];
            // Any style value not listed, including 0, takes the default with a single coefficient
            // of 1, which gives a window of all ones.
            switch (style) {
                case 1: /* Hann Window */
                    nc = 2;
                    table[0] = 1.0;
                    table[1] = 1.0;
                    break;
                case 2: /* Keiser */
                    nc = 5;
                    table[0] = 1.0;
                    table[1] = 1.45875529058;
                    table[2] = 0.54308718400;
                    table[3] = 0.08816718498;
                    table[4] = 0.00390252806;
                    break;
                case 3:  /* Hamming */
                    nc = 5;
                    table[0] = 1.0;
                    table[1] = 1.941109216;
                    table[2] = 1.308381824;
                    table[3] = 0.40400112;
                    table[4] = 0.035108828;
                    break;
                case 4:  /* Flattop */
                    nc = 5;
                    table[0] = 1.0;
                    table[1] = 1.47199525045;
                    table[2] = 0.56372950527;
                    table[3] = 0.09639776382;
                    table[4] = 0.00466350900;
                    break;
                case 5:  /* Hann-Poisson */
                    nc = 6;
                    table[0] = 1.0;
                    table[1] = 1.942567491;
                    table[2] = 1.354105649;
                    table[3] = 0.461199255;
                    table[4] = 0.049824141;
                    table[5] = 0.000163044;
                    break;
                default: /* Uniform (Rectangular Window) /* default to uniform (rectangle) */
                    nc = 1;
                    table[0] = 1.0;
                    break;
            }

            // One step per point, so the n angles cover exactly one period; for n = 1024 each step
            // is 2π/1024.
            angleStep = Math.PI * 2 / rn;

            /* start at -PI (this puts peak of bell in first element of w[]) */
            if (rn == n && center == rn / 2.0) {
                // For n = 1024, element 0 is at -π, where the terms alternate in sign, and element
                // 512 is at angle 0, where every cosine is 1 and the sum reaches the table total.
                angle = -Math.PI;
            } else {
                angle = -angleStep * center;
            }

            for (i = (0); i < n; i++, angle += angleStep) {
                // The last angle is π − 2π/n, so all n points pass this range check except for any
                // drift from accumulated rounding; such points get 0.
                if (angle < Math.PI &&
                    angle >= -Math.PI) {
                    sum = 0;
                    for (jj = (0); jj < nc; jj++) {
                        sum += table[jj] * Math.Cos((Double)jj * angle);
                    }
                    w[i] = sum;
                    winSum += sum;
                    winSum2 += sum * sum;
                } else {
                    w[i] = 0.0;
                }
            }
            // The window is not normalized; its largest value is the sum of the chosen table's
            // coefficients.
            return w;
        }

        #endregion

        #region test
        /// <summary>
        /// Averages ten dither-on spectra taken at CF and returns the averaged spectrum, with the
        /// strongest bin near the expected spur position and its level passed out through
        /// ditherposition and ditherspur.
        /// </summary>
        public double[] testspur_DitherEnable(double CF, out int ditherposition,ref double ditherspur) {
            int rpt = 10;
            int samplesize = 1024;
            double filedspurlocation = 398e6;
            int ditherarea = 20;
            double[] pwrspctrm = new double[samplesize * 2];
            double[] sumspctrm = new double[samplesize];
            double[] resultspctrm = new double[samplesize];
            double measurementCF = CF;
            double BW = 160e+06;
            double samplerate = 200e+06;
            ArrayList spectrumResultList = new ArrayList();
            // clear data list
            for (int i = 0; i < sumspctrm.Length; i++) {
                sumspctrm[i] = 0.0;
                resultspctrm[i] = 0.0;
            }
            // sum data
            for (int j = 0; j < rpt; j++) { 
                // pwrspctrm is replaced by WDIFSpectrum's samplesize-length array, so this loop
                // and the averaging loop run over 1024 bins, not the 2048 first allocated.
                pwrspctrm = WDIFSpectrum(false, BW, measurementCF, samplesize, samplerate,true);
                for (int i = 0; i < pwrspctrm.Length; i++) {
                    sumspctrm[i] = sumspctrm[i] + pwrspctrm[i];
                }
            }
            // get the average data 
            for (int i = 0; i < pwrspctrm.Length; i++) {
                // The average is taken over dB values, so it is the mean of the logarithmic levels
                // across the ten captures.
                resultspctrm[i] = sumspctrm[i] / rpt;
                spectrumResultList.Add(resultspctrm[i]);
            }
            // get dither filed spur 
            ditherspur = -150d;
            ditherposition = 0;
            // The spur's offset from CF is scaled to bins and shifted by n/2, because WDIFSpectrum
            // centers zero offset there; CF = 400e6 gives (-2e6 / 200e6)·1024 + 512 = 501.76,
            // truncated to bin 501.
            int index = (int)(((filedspurlocation - measurementCF) / samplerate) * samplesize + (samplesize / 2));
            // The search covers 41 bins, about ±3.9 MHz at 195.3 kHz per bin; CF must keep index −
            // 20 and index + 20 inside 0..1023, or the array access throws.
            for (int i = index - ditherarea; i <= index + ditherarea; i++) {
                // Because the comparison is <=, a tie moves the position to the later bin.
                if (ditherspur <= resultspctrm[i]) {
                    ditherspur = resultspctrm[i];
                    ditherposition = i;
                }
            }
            return resultspctrm;
        }
        /// <summary>
        /// Averages ten dither-off spectra at CF and returns the level at ditherposition, so the
        /// caller compares both states at the bin found with dither on.
        /// </summary>
        public double[] testspur_DitherDisable(double CF,int ditherposition,ref double ditherspur) {
           int rpt = 10;
            int samplesize = 1024;
            double filedspurlocation = 398e6;
            int ditherarea = 5;
            double[] pwrspctrm = new double[samplesize * 2];
            double[] sumspctrm = new double[samplesize];
            double[] resultspctrm = new double[samplesize];
            double measurementCF = CF;
            double BW = 160e+06;
            double samplerate = 200e+06;
            ArrayList spectrumResultList = new ArrayList();
            // clear data list
            for (int i = 0; i < sumspctrm.Length; i++) {
                sumspctrm[i] = 0.0;
                resultspctrm[i] = 0.0;
            }
            // sum data
            for (int j = 0; j < rpt; j++) {
                // The only difference from testspur_DitherEnable's captures is the final false,
                // which turns dither off in WDIFSpectrum.
                pwrspctrm = WDIFSpectrum(false, BW, measurementCF, samplesize, samplerate, false);
                for (int i = 0; i < pwrspctrm.Length; i++) {
                    sumspctrm[i] = sumspctrm[i] + pwrspctrm[i];
                }
            }
            // get the average data 
            for (int i = 0; i < pwrspctrm.Length; i++) {
                resultspctrm[i] = sumspctrm[i] / rpt;
                spectrumResultList.Add(resultspctrm[i]);
            }
            // get ditherposition spur 
            ditherspur = resultspctrm[ditherposition];
           
            return resultspctrm;
        }
        #endregion

        #region UserRun Method
        /// <summary>
        /// UserRun method called by the framework.
        /// For each center frequency of the driving data the spur is measured
        /// with dither disabled and enabled, and the difference is checked against the limits.
        /// </summary>
        /// <param name="passParameters">Parameters passed from the CalFramework</param>
        /// <returns>PrimaryOutcome</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false, testRepeat = false, abortFlag = false;
            int operationNumber = OperationNumber;
            // One progress step per row; condRepeat reruns add further steps beyond this total.
            SetProgressBarTotalSteps(mSubTests.Count);

            string str, resultString;
            int i;
            PrimaryOutcome primaryOutcome;

            // Code for looping, preparing to enter Service/Debug mode and retest
            do
            {
                primaryOutcome = PrimaryOutcome.Pass;
                condRepeat = false;
                i = 0;

                sStationName = SystemInformation.ComputerName;
                resultString = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);

                resultString = string.Format("WDIFDitherTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);

                #region Report Format Definitions (table header)
                #region Format Definitions
                // The header columns are padded to the same 10-character widths that each result
                // row uses below.
                string reportFormat = "{0,-10}{1,-10}{2,-10}| {3}";
                resultString = String.Format(reportFormat, "Center", "Before", "After", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                resultString = String.Format(reportFormat, "Freq", "Dither", "Dither", "                   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                resultString = String.Format(reportFormat, "(MHz)", "(dBm)", "(dBm)", "                   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                resultString = String.Format(reportFormat, "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                #endregion
                #endregion

                string meas;
                double LL, UL, IFGain;

                // Looping through all sub tests
                for (i = 0; i < mSubTests.Count; i++)
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out meas);
                    // IFGain holds the CenterFreq(MHz) column; it is scaled by 1e6 to Hz before
                    // being passed on as the measurement center frequency.
                    mDrivingData.GetData(mSubTests[i].ToString(), "CenterFreq(MHz)", out IFGain);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out LL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out UL);

                    if (!condRepeat && !AbortRequested)
                    {
                        do
                        {
                            double Pass_FiledSpur = 0.0;
                            double Fail_FiledSpur = 0.0;
                            int dither_position;
                            // Order matters: the dither-on pass must run first because it supplies
                            // the bin position that the dither-off pass reads.
                            double[] PassSpectrum = testspur_DitherEnable(IFGain * 1e6, out dither_position, ref Pass_FiledSpur);
                            double[] FailSpectrum = testspur_DitherDisable(IFGain * 1e6, dither_position, ref Fail_FiledSpur);
                            // record the tests results
                            str = string.Format("{0,-10}{1,-10:F3}{2,-10:F3}| ", IFGain, Fail_FiledSpur, Pass_FiledSpur);
                            // Dither-off minus dither-on, so a positive value means dither lowered
                            // the spur; -70 dB off and -85 dB on give 15 dB, which passes if LL ≤
                            // 15 ≤ UL.
                            double difDb = Fail_FiledSpur - Pass_FiledSpur;
                            // condRepeat, set here, repeats the same row through the inner do-while.
                            // testRepeat repeats the whole table.
                            checkFlagsAndPause(i, difDb, "", out condRepeat, out testRepeat, out abortFlag);

                            #region Evaluate and process outcome
                            if (AbortRequested) primaryOutcome = PrimaryOutcome.Abort;

                            // The logged PASS/FAIL text uses inclusive limits directly, while the
                            // reported status comes from MiscUtils.CheckLimits below.
                            if (difDb >= LL && difDb <= UL)
                            {
                                resultString = string.Format("{0}{1,-30:F3}{2,-10}{3,-10}  PASS", str, difDb, LL, UL);
                            }
                            else
                            {
                                resultString = string.Format("{0}{1,-30:F3}{2,-10}{3,-10}  FAIL", str, difDb, LL, UL);
                                // Any failing row makes the returned outcome Fail, since
                                // primaryOutcome is reset to Pass only at the start of each outer
                                // pass.
                                primaryOutcome = PrimaryOutcome.Fail;
                            }
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                            resultString = string.Format("Dither position: {0}",dither_position);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);

                            resultString = string.Format("Spectrum data");
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                            // Both averaged spectra are logged side by side, one line per bin,
                            // 1024 lines per row.
                            for (int k = 0; k < PassSpectrum.Length; k++) {
                                resultString = string.Format("{0,-10:F3}{1,-10:F3}",PassSpectrum[k],FailSpectrum[k]);
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                            }

                            // Save result 
                            string logparameter = string.Format("Center Freq(double);Before Dither(double);After Dither(double)");
                            // The condition key carries the center frequency and both spur levels,
                            // replacing the column description string built on the line above.
                            logparameter = string.Format("{0};{1:F3};{2:F3}", IFGain, Fail_FiledSpur, Pass_FiledSpur);
                            bool retresult = MiscUtils.CheckLimits(difDb, LL, UL);
                            StatusService.UpdateConditionStatus(this,
                                logparameter,
                                difDb,
                                LL,
                                UL,
                                (retresult ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                            #endregion
                            // Progress advances once per measured row, including each condRepeat
                            // rerun of that row.
                            IncrementProgress();
                        }while (condRepeat);
                    }
                }
            }while (testRepeat);
            
            return primaryOutcome;
        }
        #endregion
    }
}
