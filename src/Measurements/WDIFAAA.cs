//
//  File: WDIFAAA.cs
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.UI;
using Agilent.ModularInstruments.Common.IO;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.ObtPhysics;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.SAFaultDetectives.PlatformLibraries.Checksum;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.Etms.Drivers.Standalone;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
using ReceiverModule = Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver.ReceiverModule;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// WDIFHostverification testing
    /// </summary>
    [CalTestAlgorithm(409, "WDIFAAA", OperationTypeEnum.Normal, OperationRecoverTypeEnum.Recoverable)]
    [DesignerCategory("Code")]
    class WDIFAAA : M9430xPretestBase
    {

        static private string[] latchList = new string[]
        {
	   };

        /// <summary>
        /// latchValues is sized from latchList when the type is initialized, so with the empty list
        /// above it holds zero entries.
        /// </summary>
        static private uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// The source is declared as a GPIB resource named "SG". UserSetup also fetches it by that
        /// name through SubmoduleService before UserRun sends it any command.
        /// </summary>
        [Resource(ResourceKind.GPIB, "SG")]
        protected IMXGRfSource mSG;
        /// <summary>
        /// mReceiver is built and initialized in UserSetup and disposed in UserCleanup.
        /// WDIFSpectrum and UserRun use it only between those two calls.
        /// </summary>
        protected ReceiverModule mReceiver;
        /// <summary>
        /// The session is opened in UserSetup before the receiver exists, because the
        /// ReceiverModule constructor takes the model name and model code from it.
        /// </summary>
        protected VisaSession mVisaSession = new VisaSession();

        /// <summary>
        /// This power sensor gives the reference level that each IQ peak is compared against in
        /// UserRun.
        /// </summary>
        [Resource(ResourceKind.GPIB, "PM")]
        protected IPowerSensor mPowerSensor;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        public WDIFAAA(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WDIFAAA()
        {
        }

        /// <summary>
        /// Prepare the algorithm. 
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // The host verification table is read only for its VisaAddress column, taken from the
            // first key's row. The driving data is then cleared and replaced below by the
            // measurement table.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string visaAddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out visaAddress);                      
            mDrivingData.Clear();
            // The session must be open here, before the receiver is constructed from its model
            // name, model code and the session itself.
            mVisaSession.Open(visaAddress, 10000, false);

            Dictionary<string, string> extraOptions = new Dictionary<string, string>();
            extraOptions.Add("CanUseBackplaneReference", "true");
            extraOptions.Add("WithoutGenerateTable", "true");
            // The two extra options go to the receiver as string key/value pairs, along with the
            // open session.
            mReceiver = new ReceiverModule(mVisaSession.ModelName, (Int32)(mVisaSession.ModelCode), mVisaSession, null, extraOptions);
            // Initialize runs before the board serial number is read, so the serial query goes to
            // an initialized module.
            mReceiver.Initialize();
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);
            // The submodules are looked up by the same names as the Resource attributes on the
            // fields and cast to their interfaces. A failed cast throws here, in setup, rather
            // than during the sweep.
            mSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mPowerSensor = (IPowerSensor)SubmoduleService.GetSubmodule(this, "PM", typeof(IPowerSensor), true);
            // The sensor is reset and waited on before the averaging count is set. The count of 10
            // then applies to every MeasPower call in UserRun.
            mPowerSensor.Reset();             
            mPowerSensor.OperationComplete();
            mPowerSensor.NumAverages = 10;
 
            // mDrivingData and mSubTests now describe the measurement rows. UserRun iterates these
            // rows and uses their count as the progress total.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFAAA.csv");
            mSubTests = mDrivingData.GetKeyDataList();
          
        }

        /// <summary>
        /// Clean up after the UserSetup() method.
        /// </summary>
        protected override void UserCleanup()
        {
            // The IEEE 488.2 *RST returns the source to its reset state before the receiver is
            // disposed and the base cleanup runs.
            mSG.DirectIOCommands.WriteDevice("*RST");
            mReceiver.Dispose();
            base.UserCleanup();
        }

        /// <summary>
        /// Configures digitizer channel 0 for one IQ capture, waits for it, then windows,
        /// frequency-shifts and transforms the samples. It returns samplesize bin powers in dB,
        /// normalised by 20·log10(samplesize). filterBandwith is in Hz and is scaled by the 200 MHz
        /// input rate. NCOfreq is subtracted from 300 MHz to set the offset. bupassfiledspur
        /// selects BypassSpurReduction.
        /// </summary>
        public double[] WDIFSpectrum(bool bupassfiledspur, double filterBandwith, double NCOfreq, int samplesize, double samplerate, bool ditherenable)
        {

            int n = samplesize;
            // data holds interleaved I,Q doubles, two per sample. iqdata holds one dB value per
            // FFT bin.
            double[] data = new double[n * 2];
            double[] iqdata = new double[n];
            bool valid;
            // trace_length covers the whole data buffer. For example, 1024 samples read as 2048
            // doubles.
            int trace_length = samplesize * 2;
            // The 300 MHz IF centre matches the 300 MHz that OffsetFrequency is measured from
            // below.
            mReceiver.Digitizer.IfCenterFrequency = 300000000.0;
            mReceiver.Digitizer.IfInputLevel = 0;
            // Every correction flag is cleared, so the returned spectrum carries no IF slope,
            // attenuation, RF, external RF or step-cal correction.
            mReceiver.Digitizer.UseIfSlopeCorrection = false;
            mReceiver.Digitizer.UseIfAttenCorrection = false;
            mReceiver.Digitizer.UseRfCorrection = false;
            mReceiver.Digitizer.UseExtRfCorrection = false;
            mReceiver.Digitizer.UseStepCalCorrection = false;
            mReceiver.Digitizer.MultiCaptureMode = false;
            if (bupassfiledspur)
            {
                mReceiver.Digitizer.Options = ReceiverOptions.BypassSpurReduction;
            }
            else
            {
                mReceiver.Digitizer.Options = ReceiverOptions.None;
            }
            if (ditherenable)
            {
                mReceiver.Digitizer.DitherEnable = true;
            }
            else
            {
                mReceiver.Digitizer.DitherEnable = false;
            }

            //Setup the digitizer for Wideband IQ FFT measurements
            mReceiver.Digitizer.Channels[0].Reset();   //Reset all the channel parameters to their default values.
            mReceiver.Digitizer.Channels[0].BlockSize = samplesize;  //Measurement Data Block size.
            mReceiver.Digitizer.Channels[0].TriggerSource = TriggerSources.Immediate; //Digitizer Immediately triggers, and starts capturing data.
            mReceiver.Digitizer.Channels[0].SampleRate = samplerate; //Set the output iq sample rate.
            mReceiver.Digitizer.Channels[0].InputSampleRate = 200000000;  //200Ms/sec sample rate input from LO2
            // From UserRun, NCOfreq is 300000000, so the offset is 300 MHz − 300 MHz = 0 Hz.
            mReceiver.Digitizer.Channels[0].OffsetFrequency = 300000000 - NCOfreq; //Digitizer LO2 is 300Mhz.
            // Bandwidth is given as a fraction of the 200 MHz input rate. For example, UserRun's
            // 160 MHz gives 160e6 / 200e6 = 0.8.
            mReceiver.Digitizer.Channels[0].ChannelFilter.Bandwidth = filterBandwith / 200000000; //Set the output iq bandwidth.
            mReceiver.Digitizer.Channels[0].OutputDataType = DataTypes.Float64; //Output data as float 64 IQ pairs.
            mReceiver.Digitizer.Channels[0].OutputDomain = OutputDomains.Iq; //Output domain as IQ (could also be Time or Frequency).
            mReceiver.Digitizer.Channels[0].FftWindow = FftWindows.Rectangular; //FFT window = none, because we will apply our own window to the IQ data.
            // All channel settings are committed before the wait objects are registered and the
            // acquisition is restarted.
            mReceiver.Digitizer.Apply(false);          //Apply all of the Digitizer settings.

            // Both wait objects are registered before Start, so the trigger and done events of
            // this acquisition can be caught. The finally block removes them even when a wait
            // times out and throws.
            ICoreWaitObject trigObj = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Trigger);
            ICoreWaitObject doneObj = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.AcquisitionDone);

            try
            {
                // Stop followed by Start begins a fresh acquisition with the settings just
                // applied.
                mReceiver.Digitizer.Stop();
                mReceiver.Digitizer.Start();

                // Wait for the pre trigger event
                if (!mReceiver.CoreEvents.WaitForEvent(trigObj, 1000))
                {
                    // Each wait is bounded at 1000. A timeout throws, and no data is read for this
                    // capture.
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }

                // Wait for the triggered event
                if (!mReceiver.CoreEvents.WaitForEvent(doneObj, 1000))
                {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }

                // trace_length interleaved I,Q doubles are read from channel 0 into data, starting
                // at index 0, with a scale of 1.0.
                mReceiver.Digitizer.GetData<double>(0, new ArraySegment<double>(data, 0, trace_length), 1.0, null, out valid);
            }
            finally
            {
                mReceiver.CoreEvents.RemoveSignal(trigObj);
                mReceiver.CoreEvents.RemoveSignal(doneObj);
            }
            double[] data2 = new double[data.Length];
            data2 = data;
            //Apply the polyphase filter compensation and windowing
            double[] window = GenerateWindow(samplesize, 3, 1);
            int ras = 0;
            // ras walks every double, and ras / 2 is the sample index. ras % 4 > 1 negates doubles
            // 2 and 3 of each group of four. For example, samples 0, 2, 4 keep their sign and
            // samples 1, 3, 5 are negated. Multiplying alternate samples by −1 shifts the spectrum
            // by half the sample rate, which moves zero frequency to the middle bin.
            for (ras = 0; ras < data2.Length; ras++)
            {
                //Negate every other IQ pair first.
                if ((ras % 4) > 1) data2[ras] *= -1;
                //Apply the window.
                data2[ras] *= window[ras / 2];
            }
            //Apply the FFT.
            Dsp.fft(data2, samplesize, 1);
            //Convert to dBm units, and square the absolute value.
            double foo;
            //Normalize the FFT to the number of points.
            foo = 20 * Math.Log10(samplesize);
            // Each bin's power is 10·log10(re² + im²) − 20·log10(N). For N = 1024, the offset is
            // about 60.2 dB, so a bin with re = 1024 and im = 0 gives 0 dB. A bin that is exactly
            // zero gives negative infinity.
            for (ras = 0; ras < samplesize; ras++)
            {
                double reTmp = data2[2 * ras], imTmp = data2[2 * ras + 1];
                iqdata[ras] = (10 * Math.Log10((reTmp * reTmp) + (imTmp * imTmp)) - foo);
            }
            return iqdata;
        }

        /// <summary>
        /// Builds an n-point cosine-sum window. Point i is Σ pac[j]·cos(j·x) over j &lt; a_len,
        /// where x runs from −π in steps of 2π/n. style picks the coefficient table, and any other
        /// value gives a_len 1 and a window of all 1.0. The table values are not normalised, so the
        /// centre point equals their sum. For style 1, the centre is 2.
        /// </summary>
        private double[] GenerateWindow(long n, int style, double k)
        {
            double[] window = new double[n];
            double n_float = (double)(n);
            double n_2_float = (double)n / 2.0;
            double window_sum = 0.0;
            double window_energy = 0.0;
            long lcv;
            long lcv2;
            long a_len;
            double con_sum;
            double con_pref_rad;
            double con_pref_hz;
            double[] pac = new double[10];

            switch (style)
            {
                case 1:

                    a_len = 2;
                    pac[0] = 1.0;
                    pac[1] = 1.0;

                    break;
                case 2:

                    a_len = 5;
                    pac[0] = 1.0;
                    pac[1] = 1.45875529058;
                    pac[2] = 0.543087184;
                    pac[3] = 0.08816718498;
                    pac[4] = 0.00390252806;

                    break;
                case 3:

                    a_len = 5;
                    pac[0] = 1.0;
                    pac[1] = 1.941109216;
                    pac[2] = 1.308381824;
                    pac[3] = 0.40400112;
                    pac[4] = 0.035108828;

                    break;
                case 4:

                    a_len = 5;
                    pac[0] = 1.0;
                    pac[1] = 1.47199525045;
                    pac[2] = 0.56372950527;
                    pac[3] = 0.09639776382;
                    pac[4] = 0.004663509;

                    break;
                case 5:

                    a_len = 6;
                    pac[0] = 1.0;
                    pac[1] = 1.942567491;
                    pac[2] = 1.354105649;
                    pac[3] = 0.461199255;
                    pac[4] = 0.049824141;
                    pac[5] = 0.000163044;

                    break;
                default:

                    a_len = 1;
                    pac[0] = 1.0;

                    break;
            }

            // The phase step per point is 2π/n. For example, n = 1024 gives a step of about
            // 0.006136 rad.
            con_pref_rad = 2.0 * Math.PI / n_float;

            // The start phase is −π. The other expression, −(2π/n)·(n/2), also works out to −π.
            if (n_float == n && n_2_float == n_float / 2.0)
                con_pref_hz = -Math.PI;
            else
                con_pref_hz = -con_pref_rad * n_2_float;

            // Point i sits at −π + i·2π/n. For n = 1024, point 0 is at −π, point 512 is at 0 (the
            // peak), and point 1023 is one step below π.
            for (lcv = 0; lcv < n; lcv++, con_pref_hz += con_pref_rad)
            {
                // Only phases in the half-open range [−π, π) are summed. Any point whose
                // accumulated phase falls outside that range is set to zero.
                if ((con_pref_hz < Math.PI) && (con_pref_hz >= -Math.PI))
                {
                    con_sum = 0.0;
                    for (lcv2 = 0; lcv2 < a_len; lcv2++)
                    {
                        con_sum += pac[lcv2] * Math.Cos((double)lcv2 * con_pref_hz);
                    }
                    window[lcv] = con_sum;
                    window_sum += con_sum;
                    window_energy += con_sum * con_sum;
                }
                else
                {
                    window[lcv] = 0.0;
                }
            }
            return window;
        }

        /// <summary>
        /// Method invoked in the run-state.
        /// </summary>
        /// <param name="passParameters">Array of pass parameters.</param>
        /// <returns>Outcome of the algorithm.</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            Boolean testRepeat = false;
            PrimaryOutcome outcome = PrimaryOutcome.Pass;
            Boolean condRepeat;
            Boolean abortFlag;
            Int32 OpNum = OperationNumber;
            String strTmp;
            String strTmp2;
            String readBack = "";

            // Do the work
            int num_decr, num_incr;

            // iqdatalen equals the samplesize passed to WDIFSpectrum, so the accumulator arrays
            // match the returned spectrum in length. waveformcapture is the number of captures
            // averaged per frequency point.
            int iqdatalen = 1024;
            int waveformcapture = 3;
            int ii = 0;
            double dataaa;
            // The progress total is the number of measurement rows.
            base.SetProgressBarTotalSteps(mSubTests.Count);
            // The whole sweep is repeated while checkFlagsAndPause reports testRepeat. outcome and
            // the source setup are reset on each pass.
            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                ii = 0;
                // Each pass of the outer loop resets the source and turns its output on. The *OPC?
                // query and its read block until the source reports completion, before any
                // frequency is set.
                mSG.DirectIOCommands.WriteDevice("*RST");
                mSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mSG.DirectIOCommands.WriteDevice("*OPC?");
                mSG.DirectIOCommands.ReadDevice(ref readBack);
                // The computer name is logged at the head of each pass, followed by the column
                // headings. Each heading field is 10 characters wide.
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                strTmp = (String.Format("TestStation: {0}", sStationName));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

                strTmp = (String.Format("WDIFFrequencResponse"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

                strTmp = (String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "Center", "Input", "Cable", "Power", "IQ", "TestResult  LL        UL           Result"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);
                strTmp = (String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "Freq", "Level", "Loss", "Meter", "Spectrum", "                   "));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);
                strTmp = (String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "(MHz)", "(dBm)", "(dBm)", "(dB)", "(dBm)", "                   "));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);
                strTmp = (String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "----", "----", "----", "----", "----", "-----------------------"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

                // Each row supplies its sweep range, step, level, cable loss and dB limits.
                for (ii = 0; ii < mSubTests.Count; ii++)
                {
                    mDrivingData.GetData(mSubTests[ii].ToString(), "Meas", out strTmp2);
                    double startfreq, stopfreq, freqstep;
                    mDrivingData.GetData(mSubTests[ii].ToString(), "StartFreq(MHz)", out startfreq);
                    mDrivingData.GetData(mSubTests[ii].ToString(), "StopFreq(MHz)", out stopfreq);
                    mDrivingData.GetData(mSubTests[ii].ToString(), "FreqStep(MHz)", out freqstep);

                    double inputlevel, cablelosslevel;
                    mDrivingData.GetData(mSubTests[ii].ToString(), "InputLevel(dBm)", out inputlevel);
                    mDrivingData.GetData(mSubTests[ii].ToString(), "Cable Loss(dB)", out cablelosslevel);
                    double ll, ul;
                    mDrivingData.GetData(mSubTests[ii].ToString(), "LL(dB)", out ll);
                    mDrivingData.GetData(mSubTests[ii].ToString(), "UL(dB)", out ul);
                    var spectrum = new double[iqdatalen];
                    var spectrumtemp = new double[iqdatalen];
                    var spectrumtempavg = new double[iqdatalen];

                    double freqtemp;
                    double powermetervalue;
                    freqtemp = startfreq;

                    int num_decr1, num_incr1;
                    // The sweep includes stopfreq. For example, 100 to 200 MHz with a step of 50
                    // visits 100, 150 and 200. freqstep must be positive when startfreq ≤
                    // stopfreq, or the loop does not end.
                    for (freqtemp = startfreq; freqtemp <= stopfreq; freqtemp += freqstep)
                    {
                        //Set the frequency and scale the input power for the SA.
                        strTmp = string.Format(":SOURce:FREQuency:CW {0} MHz", freqtemp);
                        mSG.DirectIOCommands.WriteDevice(strTmp);
                        // The source amplitude is the input level plus the row's cable loss. For
                        // example, −10 dBm with 2 dB of loss is sent as −8 dBm.
                        strTmp = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel + cablelosslevel);
                        mSG.DirectIOCommands.WriteDevice(strTmp);
                        // The *OPC? read holds the sweep until the source has taken the new
                        // frequency and level. Only then is the power meter read.
                        mSG.DirectIOCommands.WriteDevice("*OPC?");
                        mSG.DirectIOCommands.ReadDevice(ref readBack);

                        //Read the power meter
                        mPowerSensor.Frequency_MHz = freqtemp;
                        powermetervalue = mPowerSensor.MeasPower(); ;

                        // Once testRepeat is set or an abort is requested, later points still tune
                        // the source and read the meter, but they skip the capture, limit check
                        // and status update.
                        if (!testRepeat && !AbortRequested)
                        {
                            // The do/while repeats the same point while condRepeat is set. The
                            // accumulators are cleared at the top, so each repeat starts its
                            // average again.
                            do
                            {
                                for (num_incr1 = 0; num_incr1 < spectrumtemp.Length;num_incr1++)
                                {
                                    spectrumtemp[num_incr1] = 0;
                                    spectrumtempavg[num_incr1] = 0;
                                }
                                // Three captures of 1024 samples are taken per point: 160 MHz
                                // bandwidth, zero offset, 200 MHz rate, dither on. Their dB bin
                                // values are summed, so the average below is an average of dB
                                // values, not of linear power.
                                for (num_incr = 0; num_incr < waveformcapture; num_incr++)
                                {
                                    spectrum = WDIFSpectrum(false, 160000000, 300000000, 1024, 200000000, true);
                                    for (num_decr1 = 0; num_decr1 < spectrum.Length; num_decr1++)
                                    {
                                        spectrumtemp[num_decr1] = spectrumtemp[num_decr1] + spectrum[num_decr1];
                                    }
                                }
                                for (num_decr = 0; num_decr < spectrum.Length;num_decr++ )
                                {
                                    spectrumtempavg[num_decr] = spectrumtemp[num_decr] / waveformcapture;
                                }

                                // Sorting loses the bin order, but only the largest averaged bin
                                // is kept. It becomes the last element after the ascending sort.
                                Array.Sort(spectrumtempavg);
                                dataaa = spectrumtempavg[spectrumtempavg.Length - 1];
                                strTmp = string.Format("{0,-10}{1,-10}{2,-10}{3,-10:F3}{4,-10:F3}| ", freqtemp, inputlevel, cablelosslevel, powermetervalue, dataaa);
                                // checkFlagsAndPause receives the row index and the raw peak, and
                                // sets the repeat and abort flags that drive both do/while loops.
                                checkFlagsAndPause(ii, dataaa, "", out condRepeat, out testRepeat, out abortFlag);
                                if (AbortRequested) outcome = PrimaryOutcome.Aborted;
                                // MeasResult keeps the raw peak in dBm for the status record,
                                // before dataaa is turned into a difference.
                                double MeasResult = dataaa;
                                // dataaa becomes the peak minus the meter reading. For example, a
                                // −9.5 dBm peak with a −10 dBm meter reading gives 0.5 dB, which
                                // is checked against the row's dB limits.
                                dataaa -= powermetervalue;

                                // The limits are inclusive. A failure sets the outcome to Fail,
                                // which stays until the next pass of the outer loop resets it.
                                if (dataaa >= ll && dataaa <= ul)
                                {
                                    strTmp2 = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", strTmp, dataaa, ll, ul);
                                }
                                else
                                {
                                    strTmp2 = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", strTmp, dataaa, ll, ul);
                                    outcome = PrimaryOutcome.Fail;
                                }

                                string val1 = string.Format("Frequency(double);Input Level(double);Cable Loss(double);Power Meter(dobule);IQ specturm(double)");
                                // The status record is semicolon-separated: frequency, input
                                // level, cable loss, meter reading and raw peak, the last two to
                                // three decimals.
                                val1 = string.Format("{0};{1};{2};{3:F3};{4:F3}", freqtemp, inputlevel, cablelosslevel, powermetervalue, MeasResult);
                                // CheckLimits decides the reported status from the same difference
                                // and limits used for the outcome.
                                bool meas_pass = MiscUtils.CheckLimits(dataaa, ll, ul);
                                StatusService.UpdateConditionStatus(this, val1, dataaa, ll, ul,
                                     (meas_pass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                                // Progress advances once per measured point and once per repeat of
                                // a point.
                                IncrementProgress();
                            } while (condRepeat);
                        }
                    } // end for freqtemp loop
                } // end for ii loop
            } while (testRepeat);
            // Done with the work
            return outcome;
        }

    }
}
