/*
 * Runs an ADC linearity check: a signal generator drives the receiver's IF input through a step
 * attenuator, and the test checks that the strongest spectral bin follows each attenuation change
 * within limits. UserSetup must run before UserRun and UserCleanup, because it opens the VISA
 * session, builds the receiver and fetches both instruments. It also loads the driving rows and
 * the attenuator calibration table. For each driving row, UserRun sets the attenuator and
 * generator and calls testvalue, which averages 20 WDIFSpectrum captures and returns the highest
 * averaged bin. The result is corrected by ATTerrorreadout and compared with a reference row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Common.IO;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.Apa.MfgTools.MfgUtils;

using System.Threading;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(411, "WDIFADCLinearityTest", OperationTypeEnum.UserDefined)]
    [DesignerCategory("Code")]
    internal class WDIFADCLinearityTest : M9430xPretestBase
    {
        /// <summary>
        /// Empty list, so latchValues, sized from it, has zero elements.
        /// </summary>
        static string[] latchList = new string[] { }; // none
        static UInt32[] latchValues = new UInt32[latchList.Length];
        [Resource(ResourceKind.VnaSignal, "SG")]
        protected IMXGRfSource mSG;
        [Resource(ResourceKind.VnaSignal, "ATT")]
        protected IStepAttenuator mATT;
        protected ReceiverModule mReceiver;
        /// <summary>
        /// Filled together by readcaldata, so index i of mATTSetting and index i of mATTError
        /// describe the same calibration row; ATTerrorreadout relies on this pairing.
        /// </summary>
        protected int[] mATTSetting;
        protected double[] mATTError;
        /// <summary>
        /// Opened in UserSetup and handed to the ReceiverModule, which talks to the hardware
        /// through it.
        /// </summary>
        protected VisaSession mVisaSession = new VisaSession();

        public WDIFADCLinearityTest(System.ComponentModel.IContainer container) : base(container)
        {
        }
        public WDIFADCLinearityTest()
        {
        }


        protected override void UserSetup()
        {
            base.UserSetup();
            // This first CSV is read only for the VISA address of its first key; it is cleared and
            // then replaced by the test's own driving file further down.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out string visaString);
            mDrivingData.Clear();
            mVisaSession.Open(visaString, 10000, false);
            Dictionary<string, string> options = new Dictionary<string, string>();
            options.Add("CanUseBackplaneReference", "true");
            options.Add("WithoutGenerateTable", "true");
            // The receiver is built from the model name and code the opened session reports, so
            // the session must already be open here.
            mReceiver = new ReceiverModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession, null, options);
            mReceiver.Initialize();
            // Reads the serial number of board 0 once, at setup.
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);
            
            // initialize resource modules
            mSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mATT = (IStepAttenuator)SubmoduleService.GetSubmodule(this, "ATT", typeof(IStepAttenuator), true);
            // Both attenuator sections are assigned before any SetAttenuation call made by UserRun
            // or UserCleanup.
            mATT.AttenuatorX = AttenuatorType.Attenuator1;
            mATT.AttenuatorY = AttenuatorType.Attenuator2;

            // Retrieve the user specified driving data file name from configuration
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFADCLinearityTest.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            // Must follow the instrument setup without fail, since UserRun looks up every row's
            // attenuation in the arrays this fills.
            readcaldata(ConfigurationService.WorkingDirectory + @"\csv\WDIFATTCal.csv");


        }

        protected override void UserCleanup()
        {
            // Returns the generator to its reset state and the attenuator to 0 dB before the
            // receiver is disposed and the base cleanup runs.
            mSG.DirectIOCommands.WriteDevice("*RST");
            mATT.SetAttenuation(0);
            mReceiver.Dispose();
            base.UserCleanup();
        }
        /// <summary>
        /// Loads the attenuator calibration table; a file with no rows or no columns throws. The
        /// first row is skipped as a header, so RowCount 5 gives four entries taken from reader
        /// rows 2 to 5, with column 1 holding the setting and column 2 its error.
        /// </summary>
        public void readcaldata(string filename)
        {

            CsvStreamReader csvreader = new CsvStreamReader();
            csvreader.FileName = filename;
            if ((csvreader.RowCount == 0) || (csvreader.ColCount == 0))
            {
                string msg = string.Format("CSV file {0} read error", filename);
                throw new System.Exception(msg);
            }
            // A file with a single row passes the check above and yields empty arrays, so every
            // later lookup returns 0.
            mATTSetting = new int[csvreader.RowCount - 1];
            mATTError = new double[csvreader.RowCount - 1];
            for (int i = 1; i < csvreader.RowCount; i++)
            {
                mATTSetting[i - 1] = Convert.ToInt32(csvreader[i + 1, 1]);
                mATTError[i - 1] = Convert.ToDouble(csvreader[i + 1, 2]);

            }

        }
        /// <summary>
        /// Linear search that returns the error of the first entry whose setting equals ATTvalue.
        /// Example: settings {0, 10, 20} and errors {0.0, 0.12, 0.25} give 0.12 for 10. An unlisted
        /// setting such as 15 returns 0, so no correction is applied.
        /// </summary>
        public double ATTerrorreadout(int ATTvalue)
        {
            for (int i = 0; i < mATTSetting.Length; i++)
            {
                if (mATTSetting[i] == ATTvalue)
                    return mATTError[i];
            }
            return 0;
        }
        /// <summary>
        /// Captures samplesize complex samples from channel 0 and returns one dB power value per
        /// FFT bin. The buffer interleaves real and imaginary parts, so it holds 2 * samplesize
        /// doubles.
        /// </summary>
        public double[] WDIFSpectrum(bool bupassfiledspur, double filterBandwith, double NCOfreq, int samplesize, double samplerate, bool ditherenable)
        {
            int MAX_SAMPLE = samplesize;
            double[] data = new double[MAX_SAMPLE * 2];
            double[] mag = new double[MAX_SAMPLE];
            bool overload;
            int data_count = samplesize * 2;
            // All level corrections are switched off so the returned level reflects the raw
            // digitizer path.
            mReceiver.Digitizer.IfInputLevel = 0;
            mReceiver.Digitizer.UseIfSlopeCorrection = false;
            mReceiver.Digitizer.UseIfAttenCorrection = false;
            mReceiver.Digitizer.UseRfCorrection = false;
            mReceiver.Digitizer.UseExtRfCorrection = false;
            mReceiver.Digitizer.UseStepCalCorrection = false;
            mReceiver.Digitizer.MultiCaptureMode = false;
            
            if (bupassfiledspur)
            {
                mReceiver.Digitizer.Options = ReceiverOptions.NoCDSCalcShiftOnce;
            }
            else
            {
                mReceiver.Digitizer.Options= ReceiverOptions.None;
            }
            if (ditherenable)
            {
                mReceiver.Digitizer.DitherEnable = true;
            }
            else
            {
                mReceiver.Digitizer.DitherEnable = false;
            }
            mReceiver.Digitizer.Channels[0].Reset();
            mReceiver.Digitizer.Channels[0].BlockSize = samplesize;
            mReceiver.Digitizer.Channels[0].TriggerSource = TriggerSources.ManualSelect;
            mReceiver.Digitizer.Channels[0].SampleRate = samplerate;
            // The offset is measured from 300 MHz, so testvalue's NCO value of 0.3e9 gives an
            // offset of 0.
            mReceiver.Digitizer.Channels[0].OffsetFrequency = NCOfreq - 300e6;
            // Bandwidth is given as a fraction of the sample rate: 25000 / 50000 gives 0.5.
            mReceiver.Digitizer.Channels[0].ChannelFilter.Bandwidth = filterBandwith / samplerate;
            mReceiver.Digitizer.Channels[0].OutputDataType = DataTypes.Rm64;
            mReceiver.Digitizer.Channels[0].OutputDomain = OutputDomains.Time;
            mReceiver.Digitizer.Channels[0].FftWindow = FftWindows.Rectangular;
            // The settings above take effect only when applied, before the events are registered
            // and the capture starts.
            mReceiver.Digitizer.Apply(false);

            // Both waits are registered before Stop/Start so that a trigger or completion arriving
            // immediately after Start is not missed.
            ICoreWaitObject waitTrig = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            ICoreWaitObject waitDone = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);

            // Either 1000 timeout throws, and the finally block still unregisters both wait
            // objects so they do not accumulate across the 20 captures per row.
            try
            {
                mReceiver.Digitizer.Stop();
                mReceiver.Digitizer.Start();

                // wait for the trigger
                if (!mReceiver.CoreEvents.WaitForEvent(waitTrig, 1000))
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");

                // wait for the signal to finish (or timeout)
                if (!mReceiver.CoreEvents.WaitForEvent(waitDone, 1000))
                    throw new InternalApplicationException("Measurement did not finish (Done0)");

                // get the data
                mReceiver.Digitizer.GetData<double>(
                    0,
                    new ArraySegment<double>(data, 0, data_count),
                    1.0,
                    null,
                    out overload);
           }
            finally
            {
                mReceiver.CoreEvents.RemoveSignal(waitTrig);
                mReceiver.CoreEvents.RemoveSignal(waitDone);
            }
            // dataTemp is made to reference data, so the steps below modify the captured buffer
            // itself.
            double[] dataTemp = new double[data.Length];
            dataTemp = data;
            double[] filter_correction = GenerateWindow(MAX_SAMPLE, 3, 1);
            for (int k = 0; k < dataTemp.Length; k++)
            {
                {
                    // k % 4 of 2 or 3 selects the real and imaginary parts of every odd-numbered
                    // complex sample. Negating them multiplies sample n by (-1)^n, which shifts
                    // the spectrum by half the sample rate so zero offset falls in the middle bin.
                    if (k % 4 > 1)
                    {
                        dataTemp[k] *= -1.0;
                    }
                    // k / 2 is the complex sample index, so both parts of sample n get window
                    // value n.
                    dataTemp[k] *= filter_correction[k / 2];
                }
            }
            // The magnitudes below are read back from dataTemp, so the transform result is taken
            // from the same interleaved buffer.
            Dsp.fft(dataTemp, MAX_SAMPLE, 1);
            // Removes the FFT gain: for 1024 points it is 20·log10(1024), about 60.2 dB, so the
            // result is 10·log10(|X|²/N²).
            double dbchangefft = 20.0 * Math.Log10(MAX_SAMPLE);
            for (int k = 0; k < MAX_SAMPLE; k++)
            {
                double re = dataTemp[2 * k];
                double im = dataTemp[2 * k + 1];
                // A bin of exactly zero power gives negative infinity, because Math.Log10(0)
                // returns NegativeInfinity.
                mag[k] = 10.0 * Math.Log10(re * re + im * im) - dbchangefft;

            }
            return mag;
        }
        /// <summary>
        /// Builds an n-point window as a sum of cosines, A[0] + A[1]·cos(w) + ... +
        /// A[Aterms-1]·cos((Aterms-1)·w), where w sweeps one full period starting at -π.
        /// </summary>
        private double[] GenerateWindow(long n, int style, double k)
        {
            double[] data = new double[n];
            double a = n;
            double M_793 = n / 2.0;
            long i;
            long Aterms, term;
            double temp;

            double sum_w = 0.0, sum_wsq = 0.0;
            // Room for ten coefficients; the largest style here uses six.
            double[] A = new double[10];

            switch (style)
            {
                case 1:
                    Aterms = 2;
                    A[0] = 1.00;
                    A[1] = 1.00;
                    break;
                case 2:
                    Aterms = 5;
                    A[0] = 1.0;
                    A[1] = 1.45875529058;
                    A[2] = 0.543087184;
                    A[3] = 0.08816718498;
                    A[4] = 0.00390252806;
                    break;
                case 3:
                    Aterms = 5;
                    A[0] = 1.0;
                    A[1] = 1.941109216;
                    A[2] = 1.308381824;
                    A[3] = 0.40400112;
                    A[4] = 0.035108828;
                    break;
                case 4:
                    Aterms = 5;
                    A[0] = 1.00;
                    A[1] = 1.47199525045;
                    A[2] = 0.56372950527;
                    A[3] = 0.09639776382;
                    A[4] = 0.004663509;
                    break;
                case 5:
                    Aterms = 6;
                    A[0] = 1.0;
                    A[1] = 1.942567491;
                    A[2] = 1.354105649;
                    A[3] = 0.461199255;
                    A[4] = 0.049824141;
                    A[5] = 0.000163044;
                    break;
               
                // Any style other than 1 to 5 yields all ones.
                default: // rectangular
                    Aterms = 1;
                    A[0] = 1.00;
                    break;
            }
#pragma warning disable RECS0165 // Avoid comparisons caused by floating-point types being inaccurate
            double delw = (2.0 * Math.PI) / a;
            // With a set to n and M_793 to n/2, both comparisons are equal, so w starts at -π and
            // steps by 2π/n.
            double w = ((a != n || M_793 != a / 2.0)) ? -(delw * M_793) : -Math.PI;
#pragma warning restore RECS0165 // Avoid comparisons caused by floating-point types being inaccurate
            // Example for n = 4 and style 1: w takes -π, -π/2, 0 and π/2, giving 1 + cos(w) = 0,
            // 1, 2, 1. The peak sits at index n/2 and equals the sum of the coefficients.
            for (i = 0; i < n; ++i, w += delw)
            {
                // Every point of the sweep from -π up to just below π passes this test; the else
                // branch zeroes any point outside that interval.
                if (w < Math.PI && w >= -Math.PI)
                {

                    temp = 0.0;
                    for (term = 0; term < Aterms; term++)
                    {
                        temp += A[term] * Math.Cos(term * w);
                    }
                    data[i] = temp;
                    sum_w += temp;
                    sum_wsq += (temp * temp);
                }
                else
                {
                    data[i] = 0;
                }


            }
            return data;
        }
        /// <summary>
        /// Returns the strongest bin of a 1024-bin spectrum averaged over 20 captures. Each capture
        /// uses a 50 kHz sample rate, a 25 kHz filter, zero offset and dither on.
        /// </summary>
        public double testvalue()
        {
            int avenum = 20;
            int MAX_SAMPLE = 1024;
            int i = 0;
            double[]data=new double [MAX_SAMPLE*2];
            int multinum = 1;
            double[] data_temp_av = new double[MAX_SAMPLE];
            double[] data_sort = new double[MAX_SAMPLE];
            for (i = 0; i < MAX_SAMPLE; i++)
            {
                data_temp_av[i] = 0;
                data_sort[i] = 0;
            }
            for (int j=0;j<avenum; j++)
            {
                data = WDIFSpectrum(false, 25000, 0.300*1E9, MAX_SAMPLE, 50000, true);
                for (i = 0; i < data.Length; i++)
                {
                    // The dB values themselves are summed, so the average below is a mean of dB
                    // readings, not of linear power.
                    data_temp_av[i] = data_temp_av[i] + data[i];
                }
            }
            for (i = 0; i < data.Length; i++)
            {
                data_sort[i] = data_temp_av[i] / avenum;
            }
            // After an ascending sort the last element is the largest averaged bin.
            Array.Sort(data_sort);
            return  data_sort[data_sort.Length-1];
        }
         
        /// <summary>
        /// Runs every driving row, logging a table line and a status entry for each. Returns Pass
        /// unless a limit failed or an abort was requested in the last pass.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(params object[] passParameters)
        {
            bool condRepeat = false;
            bool abortFlag = false;
            bool testRepeat = false;
            int opNo = OperationNumber;
            string statusDetail, result_sting2;
            double testValue;
            double valueAve = 0;
            double valueLift = 0;
            double valueLift_prev =0;
            double attLift=0;
            double attLift_prev = 0;
            double valueLift_pre = 0;
            int numberAve = 3;
            int MAX_SAMPLE = 1024;
            int waitNumder = 10;
            bool testfailflag = false;
            int i;
            string resultString, result_sting1, action;
            double inputlevel, attvalue,errorvalue, Lower, Upper;
            string readcomm = "", meas;
            double frequency;
            bool result;
            PrimaryOutcome popResult;
            SetProgressBarTotalSteps(mSubTests.Count);

            // allow to repeat a measurement
            do
            {
                // Reset on each repeat, so only the final pass decides the outcome.
                popResult = PrimaryOutcome.Pass;  // assume; figure out otherwise
                // repeat for debug
                testRepeat = false;
                i = 0;
                // Channel 0 is put back to these settings at the start of every pass; each
                // WDIFSpectrum call then configures it again for its own capture.
                mReceiver.Digitizer.Channels[0].SampleRate = 2e8;
                mReceiver.Digitizer.Channels[0].InputSampleRate = 2e8;
                mReceiver.Digitizer.Channels[0].OffsetFrequency = 0;
                mReceiver.Digitizer.Channels[0].ChannelFilter.Bandwidth = 0.8;
                mSG.DirectIOCommands.WriteDevice("*RST");
                mSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                // The *OPC? query and the read that follows block until the generator has finished
                // the reset and output-on commands.
                mSG.DirectIOCommands.WriteDevice("*OPC?");
                mSG.DirectIOCommands.ReadDevice(ref readcomm);
                sStationName = SystemInformation.ComputerName;
                resultString = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString);
                resultString = string.Format("WDIFADCLinearityTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, resultString);
                result_sting1 = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                                                   "Center", "Input", "External", "ATT", "Read", "Increase",
                                                   "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, result_sting1);
                result_sting1 = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                                                    "Freq", "Level", "ATT", "error", "Out", "error",
                                                   "                   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, result_sting1);
                result_sting1 = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                                                    "(MHz)", "(dBm)", "(dB)", "(dB)", "dBm", "(dB)",
                                                   "(dB)        (dB)       (dB)            ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, result_sting1);
                result_sting1 = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                                                   "----", "----", "----", "----", "----", "----",
                                                   "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, result_sting1);
                for (i = 0; i < mSubTests.Count; i++)
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out meas);
                    mDrivingData.GetData(mSubTests[i].ToString(), "CenterFreq(MHz)", out frequency);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputLevel(dBm)", out inputlevel);
                    mDrivingData.GetData(mSubTests[i].ToString(), "ATT(dB)", out attvalue);
                    mDrivingData.GetData(mSubTests[i].ToString(), "ATTerror(dB)", out errorvalue);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out Lower);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out Upper);
                    // The calibration-table value replaces the ATTerror column value. The cast
                    // truncates, so 10.7 dB is looked up as 10.
                    errorvalue = ATTerrorreadout((int)attvalue);
                    mATT.SetAttenuation(attvalue);
                    action = String.Format(":SOURce:FREQuency:CW {0} MHz", frequency);
                    mSG.DirectIOCommands.WriteDevice(action);
                    action = String.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel);
                    mSG.DirectIOCommands.WriteDevice(action);
                    // Waits for the generator to complete the frequency and power change, then
                    // sleeps 500 ms to let the level settle before measuring.
                    mSG.DirectIOCommands.WriteDevice("*OPC?");
                    mSG.DirectIOCommands.ReadDevice(ref readcomm);
                    Thread.Sleep(500);
                    // Once a repeat of the whole test has been requested, the remaining rows still
                    // set the instruments but are not measured.
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            if (string.Equals(meas, "0"))
                            {
                                testValue = testvalue();
                            }
                            testValue = testvalue();
                            // The corrected reading adds the calibrated attenuator error to the
                            // peak level.
                            valueLift = testValue + errorvalue;
                            // A Meas value of "0" marks a reference row. It becomes the baseline
                            // for increaseError and the previous value for increaseValue, and both
                            // differences are 0 on that row. Before any reference row the
                            // baselines are 0.
                            if (string.Equals(meas, "0"))
                            {
                                valueLift_prev = valueLift;
                                attLift_prev = attvalue;
                                valueLift_pre = valueLift;
                                attLift = attvalue;
                            }
                            double increaseValue = valueLift - valueLift_pre + (attvalue - attLift);
                            // Measures the deviation from ideal tracking. Example: the reference
                            // row has 10 dB attenuation and a corrected reading of -19.9; a later
                            // row has 20 dB and -29.85. That gives -29.85 + 19.9 + 10 = 0.05 dB.
                            double increaseError = valueLift - valueLift_prev + (attvalue - attLift_prev);
                            valueLift_pre = valueLift;
                            attLift = attvalue;
                            result_sting1 = String.Format(
                                "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10:F3}{5,-10:F3}| ",
                                   frequency, inputlevel, attvalue, errorvalue,
                                   testValue,
                                   increaseValue);
                            // The condRepeat output repeats this row's measurement, and the
                            // testRepeat output restarts the whole pass through the outer loop.
                            checkFlagsAndPause(i, increaseError, "", out condRepeat, out testRepeat, out abortFlag);
                            // A later out-of-limit result in the same pass overwrites Aborted with
                            // Fail.
                            if (AbortRequested) popResult = PrimaryOutcome.Aborted;
                            // Both limits are inclusive, so a value exactly equal to Lower or
                            // Upper passes.
                            if (increaseError >= Lower && increaseError <= Upper)
                            {
                                result_sting2 = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ",
                                                   result_sting1, increaseError, Lower, Upper);
                            }
                            else
                            {
                                result_sting2 = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL",
                                                   result_sting1, increaseError, Lower, Upper);
                                popResult = PrimaryOutcome.Fail;
                            }
                           
                           
                            resultString = string.Format("Frequency(double);Input Level(double);Exteernal ATT(double);ATT error(dobule);Readout(double);Increase error(double)");
                            // Semicolon-separated values in the same order as the column header
                            // built just above.
                            statusDetail = string.Format("{0};{1};{2};{3};{4:F3};{5:F3}",
                                   frequency, inputlevel, attvalue, errorvalue,
                                   testValue,
                                   increaseValue);
                                //Validate test results against limits
                                result = MiscUtils.CheckLimits(increaseError, Lower, Upper);
                            StatusService.UpdateConditionStatus(this, statusDetail, increaseError, Lower, Upper,
                                result ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, result_sting2);
                            // Advances once per measurement, so repeated rows advance the bar
                            // beyond the count of rows.
                            IncrementProgress();
                        } while (condRepeat);
                    }
                }
            } while (testRepeat);
             
            return (popResult);


        }
    }
}
