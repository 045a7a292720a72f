/*
 * Measures the IF frequency response of a receiver board while a signal generator supplies the
 * input. UserSetup opens the receiver the same way as the initialization measurement, fetches the
 * generator submodule "SG", and loads the sweep CSV. For each CSV row, UserRun steps the generator
 * from the start to the stop frequency; at each point it takes ten spectra with WDIFSpectrum,
 * averages them bin by bin, blanks the edge bins and uses the largest remaining bin. A row whose
 * "Meas" is "reference" sets the reference level, and every later point is reported relative to it
 * and checked against the row's limits. WDIFSpectrum configures and triggers the digitizer, then
 * turns the captured I/Q block into a dB spectrum with the window from GenerateWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using Agilent.TMFramework.AgtExec.TmDevInterface;
using Agilent.TMFramework.TMDevelopment.Connectivity.Common;
using Agilent.TMFramework.InstrumentIO;
using Agilent.TMFramework.TMDevelopment.TestUtilities;
using Agilent.TMFramework.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Instruments;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.NPITestbase.FTDIoperation;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Measurement 408 of this module, driven by WDIFFrequencResponse.csv, with the stimulus coming
    /// from the "SG" submodule.
    /// </summary>
    [CalTestAlgorithm(408, "WDIFFrequencResponse", OperationTypeEnum.Manufacturing, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    internal class WDIFFrequencResponse : M9430xPretestBase
    {/// <summary>Initializes a new instance of the <see cref="WDIFFrequencResponse"/> class.</summary>
        /// <param name="container">Used for IContainer</param>
        public WDIFFrequencResponse(System.ComponentModel.IContainer container) : base (container)
        { }
        public WDIFFrequencResponse() { }
        /// <summary>
        /// Fetched in UserSetup through the submodule service and driven with raw SCPI text in
        /// UserRun.
        /// </summary>
        protected Agilent.Etms.Drivers.Interfaces.IMXGRfSource mSG;
        /// <summary>
        /// Built in UserSetup on mVisaSession, used by WDIFSpectrum for every capture, and disposed
        /// in UserCleanup.
        /// </summary>
        protected Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver.ReceiverModule mReceiver;
        /// <summary>
        /// Opened in UserSetup with the address from the host verification CSV before the receiver
        /// driver is created on it.
        /// </summary>
        protected Agilent.ModularInstruments.Common.IO.VisaSession mVisaSession = new Agilent.ModularInstruments.Common.IO.VisaSession();
        protected override void UserSetup()
        {
            base.UserSetup();
            mDrivingData = new Agilent.SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string mdrivaddr;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out mdrivaddr);
            mDrivingData.Clear();
            mVisaSession.Open(mdrivaddr, 10000, false);
            Dictionary<string, string> driverOptions = new Dictionary<string, string>();
            driverOptions.Add("CanUseBackplaneReference", "true");
            driverOptions.Add("WithoutGenerateTable", "true");

            mReceiver = new Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver.ReceiverModule(mVisaSession.ModelName, mVisaSession.ModelCode, mVisaSession, null, driverOptions);
            mReceiver.Initialize();
            // Reads the board serial number into the base-class field, using the same order of
            // steps as the initialization measurement.
            this.mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);

            // The generator must exist as submodule "SG" with the IMXGRfSource interface, because
            // UserRun sends commands to it without checking for null.
            this.mSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true) ;
            // Replaces the host verification data, so every row that UserRun reads comes from the
            // frequency response CSV.
            mDrivingData = new Agilent.SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFFrequencResponse.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }
         #region ModuleUserCleanup
        /// <summary>
        /// ModuleUserCleanup runs when the application closes
        /// It is helpful to close any instruments opened in the testing process
        /// </summary>

        protected override void UserCleanup()
        {

            // Only the receiver is disposed here; the generator output is not switched off in this
            // method.
            mReceiver.Dispose();
            base.UserCleanup();
        }
        #endregion
       
        /// <summary>
        /// Captures one block of samplesize complex samples at samplerate and returns a
        /// samplesize-long spectrum in dB relative to full scale of the FFT length, for example
        /// 1024 bins when UserRun passes 1024.
        /// </summary>
        public double[] WDIFSpectrum(bool bupassfiledspur, double filterBandwith, double NCOfreq, int samplesize, double samplerate)
        {
            int sampleSize = samplesize;
            // Complex samples come back interleaved as I, Q, I, Q, so the buffer is twice the
            // block size.
            double[] Iq = new double[sampleSize * 2];
            double[] Iqspec = new double[sampleSize];
            bool overload;
            int passSampleSize = samplesize * 2;            
            // The IF center is fixed at 300 MHz, and every correction is switched off, so the
            // spectrum shows the raw response of the IF path.
            mReceiver.Digitizer.IfCenterFrequency = 300e6;
            mReceiver.Digitizer.IfInputLevel = 0;
            mReceiver.Digitizer.UseIfSlopeCorrection = false;
            mReceiver.Digitizer.UseIfAttenCorrection = false;
            mReceiver.Digitizer.UseRfCorrection = false;
            mReceiver.Digitizer.UseExtRfCorrection = false;
            mReceiver.Digitizer.UseStepCalCorrection = false;
            mReceiver.Digitizer.MultiCaptureMode = false;
            // With bupassfiledspur true the receiver takes the option that bypasses the spur table
            // files; otherwise it uses no options.
            if (bupassfiledspur)
            {
                mReceiver.Digitizer.Options = Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.ReceiverOptions.BypassFilesForDspurTable;
            }
            else
            {
                mReceiver.Digitizer.Options = Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.ReceiverOptions.None;
            }
            mReceiver.Digitizer.Channels[0].Reset();
            mReceiver.Digitizer.Channels[0].BlockSize = samplesize;
            mReceiver.Digitizer.Channels[0].TriggerSource = Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.TriggerSources.Software;
            mReceiver.Digitizer.Channels[0].SampleRate = samplerate;
            mReceiver.Digitizer.Channels[0].InputSampleRate = 2e8;
            // The channel tunes to NCOfreq relative to the 300 MHz IF center, so UserRun's 300e6
            // gives a zero offset.
            mReceiver.Digitizer.Channels[0].OffsetFrequency = NCOfreq - 300e6;
            // The bandwidth is given as a fraction of the 200 MHz input rate: 1.6e8 / 2e8 = 0.8.
            mReceiver.Digitizer.Channels[0].ChannelFilter.Bandwidth = filterBandwith / 2e8;
            mReceiver.Digitizer.Channels[0].OutputDataType = Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.DataTypes.Complex64;
            mReceiver.Digitizer.Channels[0].OutputDomain = Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.OutputDomains.Time;
            mReceiver.Digitizer.Channels[0].FftWindow = Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.FftWindows.Auto;
            // Settings are applied before the wait objects are registered and the capture is
            // started.
            mReceiver.Digitizer.Apply(false);
            //配置寄存器中断事件
            Agilent.ModularInstruments.Core.Events.ICoreWaitObject trigger = mReceiver.CoreEvents.RegisterWaitForEvent(Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.DigitizerEventBits.TrigState0);
            Agilent.ModularInstruments.Core.Events.ICoreWaitObject done = mReceiver.CoreEvents.RegisterWaitForEvent(Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer.DigitizerEventBits.Done0);
            try
            {
                // start capturing data with the digitizer
                mReceiver.Digitizer.Stop();
                mReceiver.Digitizer.Start();
                // wait for data capture to begin
                if (!mReceiver.CoreEvents.WaitForEvent(trigger, 1000))
                    throw new Agilent.ModularInstruments.Core.Utility.InternalApplicationException("Measurement did not trigger (TrigState0)");
                // wait for measurement to complete
                if (!mReceiver.CoreEvents.WaitForEvent(done, 1000))
                    throw new Agilent.ModularInstruments.Core.Utility.InternalApplicationException("Measurement did not finish (Done0)");
                // Reads passSampleSize doubles, meaning samplesize I/Q pairs, into Iq from offset
                // 0; the overload flag is received but not used.
                this.mReceiver.Digitizer.GetData(0, new ArraySegment<double>(Iq, 0, passSampleSize), 1, null, out overload);
            }
            finally
            {
                // The finally block removes both wait registrations even when a wait times out and
                // throws, so repeated calls do not pile up registrations.
                mReceiver.CoreEvents.RemoveSignal(trigger);
                mReceiver.CoreEvents.RemoveSignal(done);
            }
            double[] tmpIq=new double[Iq.Length];
            // tmpIq refers to the same array as Iq, so the windowing and FFT below work on the
            // captured buffer itself.
            tmpIq = Iq;

            // Style 3 with one window point per complex sample; the window's peak of about 4.689
            // (the sum of the five coefficients) stays in the output level.
            double[] wfm= GenerateWindow(sampleSize, 3, 1);
            for (int i = 0; i < tmpIq.Length; i++)
            {
                tmpIq[i] *= wfm[i/2];
            }
            // Called on the interleaved buffer with sampleSize points, and the loop below reads
            // tmpIq afterwards as interleaved bin pairs.
            Agilent.ModularInstruments.Core.DspLib.Dsp.fft(tmpIq, sampleSize, 1);          
            // The FFT grows a tone's amplitude by N, so 20·log10(N) is taken away; for N = 1024
            // that is about 60.21 dB.
            double db20log=20*Math.Log10(sampleSize);
            for (int i = 0; i < sampleSize; i++)
            {
                
                double iqI = tmpIq[2 * i];
                double iqQ = tmpIq[2 * i + 1];
                // Power per bin is 10·log10(I² + Q²) minus the FFT gain; a bin that is exactly
                // zero gives negative infinity.
                Iqspec[i] = 10 * Math.Log10(iqI * iqI + iqQ * iqQ)-db20log;
           
            }
            return Iqspec;
        }

        /// <summary>
        /// Builds an n-point window as a sum of cosines, w(x) = Σ wcoefs[m]·cos(m·x) over the
        /// coefficients of the chosen style, sampled from x = -π in steps of 2π/n; k is not used.
        /// </summary>
        private double[] GenerateWindow(long n, int style, double k)
        {
            double[] fltr = new double[n];
            double nn = n;
            double nd2 = n / (double)2.0;
            long i, m;
            double sum, sum2;
            double iFltSum = 0.0;
            double iFltSum2 = 0.0;
            long coefCount;
            double x, xinc;
            double[] wcoefs = new double[10];

            // Styles 1 to 5 select a coefficient set, and style 1 gives 1 + cos(x), which runs
            // from 0 at the edge to 2 at the center.
            switch (style)
            {
                case 1:
                    coefCount = 2;

                    wcoefs[0] = (+1.0);
                    wcoefs[1] = (+(1.0));
                    break;
                case 2:
                    coefCount = 5;


                    wcoefs[0] = (+1.0);
                    wcoefs[1] = (+1.45875529058);
                    wcoefs[2] = (+0.54308718400);
                    wcoefs[3] = (+0.08816718498);
                    wcoefs[4] = (+0.00390252806);
                    break;
                case 3:
                    coefCount = 5;


                    wcoefs[0] = (+1.0);
                    wcoefs[1] = (+1.94110921600);
                    wcoefs[2] = (+1.30838182400);
                    wcoefs[3] = (+0.40400112000);
                    wcoefs[4] = (+0.03510882800);
                    break;
                case 4:
                    coefCount = 5;

                    wcoefs[0] = (+1.0);
                    wcoefs[1] = (+1.47199525045);
                    wcoefs[2] = (+0.56372950527);
                    wcoefs[3] = (+0.09639776382);
                    wcoefs[4] = (+0.00466350900);
                    break;
                case 5:
                    coefCount = 6;


                    wcoefs[0] = (+1.0);
                    wcoefs[1] = (+1.94256749100);
                    wcoefs[2] = (+1.35410564900);
                    wcoefs[3] = (+0.46119925500);
                    wcoefs[4] = (+0.04982414100);
                    wcoefs[5] = (+0.00016304400);
                    break;
                // Any other style keeps only the constant term, which gives a flat window of 1.0
                // at every point.
                default:
                    coefCount = 1;

                    wcoefs[0] = (+1.0);
                    break;

            }


            // With n = 1024 the step is 2π/1024, so point 512 lands at x = 0, where the window
            // peaks.
            xinc = 2.0 * Math.PI / nn;

            // For any n a double holds exactly, nn equals n and nd2 equals nn/2, so x starts at -π
            // in that case.
            if ((nn != n) || (nd2 != nn / 2.0))
            {
                x = -(xinc) * nd2;
            }
            else
            {
                x = -(Math.PI);
            }
            for (i = 0; i < n; i++, x += xinc)
            {
                // Points outside [-π, π) are set to 0; with the start at -π, the last point is -π
                // + 2π(n-1)/n, which is still inside.
                if ((x < Math.PI) && (x >= -(Math.PI)))
                {
                    sum = 0.0;
                    for (m = 0; m < coefCount; m++)
                    {
                        // m = 0 adds the constant wcoefs[0], and each higher m adds a cosine of m
                        // times the angle.
                        sum += wcoefs[m] * Math.Cos(m * x);
                    }
                    fltr[i] = sum;
                    iFltSum += sum;
                    iFltSum2 += sum * sum;
                }
                else
                {
                    fltr[i] = 0.0;
                }
            }
            // iFltSum and iFltSum2 are accumulated in the loop but only fltr is returned.
            return fltr;
        }
        #region ModuleUserCleanup
         static string[] latchList = new string[]{};
         static uint[] latchValues = new uint[latchList.Length];
        #endregion
        ///<summary> User part of run method </summary>
        ///<param name="passParameters">As passed in by the run method, see help on the run method for more details</param>
        ///<returns> The result of the test run</returns>
        #region User Run
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int bnCnt = this.OperationNumber;
            string hstr;
            double iqRe;
            double refpower = 0;
            int stepCount;
            PrimaryOutcome result;
            string myStimulus = "";
            string revS = "";
            double startfreq, stopfreq,stepfreq,llimit,ulimit,inputlevel,cableloss;
            // Each frequency point averages runCount spectra of averageSampleSize bins; the 1024
            // matches the block size passed to WDIFSpectrum.
            int runCount=10;
            int averageSampleSize = 1024;

            // The total is the row count, while progress advances once for each frequency point,
            // so a multi-point sweep passes the total.
            base.SetProgressBarTotalSteps(this.mSubTests.Count);
            do
            {
                result = (PrimaryOutcome)MeasurementResultCodes.NA_Measurement;
                testRepeat = false;
                stepCount = 0;
                // The generator is reset and set to 300 MHz, -12 dBm with its output on; the
                // "*OPC?" reply is read to wait until the commands finish.
                mSG.DirectIOCommands.WriteDevice("*RST");
                mSG.DirectIOCommands.WriteDevice(":SOURce:FREQuency:CW 300 MHz");
                mSG.DirectIOCommands.WriteDevice(":SOURce:POWer:AMPLitude -12 dBm");
                mSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mSG.DirectIOCommands.WriteDevice("*OPC?");
                mSG.DirectIOCommands.ReadDevice(ref revS);
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
				#region LogFileLogText =================================================================================
                hstr = string.Format("TestStation: {0}", sStationName);
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);

                hstr = string.Format("WDIFFrequencResponse");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);
                hstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-30}| {4}",  "Center", "Input", "Cable","IQ","TestResult  LL        UL           Result");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);
                hstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-30}| {4}",  "Freq", "Level", "Loss", "Spectrum", "                   ");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);
                hstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-30}| {4}", "(MHz)", "(dBm)", "(dB)", "(dBm)", "                   ");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);
                hstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-30}| {4}", "----", "----", "----", "----", "-----------------------");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);
                #endregion
                stepCount = 0;
                while (stepCount < mSubTests.Count)
                {
                    // Each row gives a label ("reference" or another name), a sweep in MHz, an
                    // input level, a cable loss and dB limits that apply relative to the
                    // reference.
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(),"Meas", out myStimulus);
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "StartFreq(MHz)", out startfreq);
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "StopFreq(MHz)", out stopfreq);
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "FreqStep(MHz)", out stepfreq);
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "InputLevel(dBm)", out inputlevel);
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "Cable Loss(dB)", out cableloss);
                   
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "LL(dB)", out llimit);
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "UL(dB)", out ulimit);
                    // This 2048-long array is replaced by the 1024-long result of the first
                    // WDIFSpectrum call, so the loops below run over 1024 bins.
                    double[] Readspectrum = new double[averageSampleSize*2];
                    double[] combinIq = new double[averageSampleSize];
                    double[] combinUseInProcess_SpeIq = new double[averageSampleSize];
                    // The sweep includes stopfreq when the steps land on it exactly; because the
                    // step is added as a double, rounding can leave the last point out.
                    for (double Freq = startfreq; Freq <= stopfreq; Freq += stepfreq)
                    {
                        hstr = string.Format(":SOURce:FREQuency:CW {0} MHz", Freq);
                        mSG.DirectIOCommands.WriteDevice(hstr);

                        // The cable loss is added so that the level after the cable equals the
                        // requested input: -10 dBm with 2 dB of loss sets the generator to -8 dBm.
                        hstr = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel+cableloss);                     
                        mSG.DirectIOCommands.WriteDevice(hstr);
                        mSG.DirectIOCommands.WriteDevice("*OPC?");
                        mSG.DirectIOCommands.ReadDevice(ref revS);
                        // Checked at each frequency point, so after a restart is requested the
                        // remaining points still retune the generator but skip the capture.
                        if ((!testRepeat) && (!AbortRequested))
                        {
                            do
                            {
                                // The accumulators are cleared before each average so that a
                                // repeat requested by condRepeat starts fresh.
                                for (int q = 0; q < averageSampleSize; q++)
                                {
                                    combinIq[q] = 0;
                                    combinUseInProcess_SpeIq[q] = 0;
                                }
                                for (int p = 0; p < runCount; p++)
                                {
                                    // The capture settings are fixed: spur table bypass, a 160 MHz
                                    // filter, the 300 MHz NCO, 1024 points and a 200 MHz sample
                                    // rate.
                                    Readspectrum = WDIFSpectrum(true, 1.6e8, 300e6, 1024, 200e6);
                                    for (int indicyReadspectrum = 0; indicyReadspectrum < Readspectrum.Length; indicyReadspectrum++)
                                    {
                                        combinIq[indicyReadspectrum] = combinIq[indicyReadspectrum] + Readspectrum[indicyReadspectrum];
                                    }
                                }


                                for (int indicyCombinIq = 0; indicyCombinIq < Readspectrum.Length; indicyCombinIq++)
                                {
                                    // The average is taken over dB values, so it is a mean of
                                    // logarithms rather than the log of the mean power.
                                    combinUseInProcess_SpeIq[indicyCombinIq] = combinIq[indicyCombinIq] / ((double)runCount);
                                }
                                // 1024 / 50 = 20, so bins 0 to 19 and 1004 to 1023 are set to -200
                                // dB and cannot win the peak search.
                                for (int indicyCombinIq = 0; indicyCombinIq < Readspectrum.Length / 50; indicyCombinIq++)
                                {
                                    combinUseInProcess_SpeIq[indicyCombinIq] = -200;
                                }
                                for (int indicyCombinIq = Readspectrum.Length - Readspectrum.Length / 50; indicyCombinIq < Readspectrum.Length; indicyCombinIq++)
                                {
                                    combinUseInProcess_SpeIq[indicyCombinIq] = -200;
                                }
                              
                                // After an ascending sort the last element is the strongest bin;
                                // the sort changes the array's order, which is then rebuilt at the
                                // next average.
                                Array.Sort(combinUseInProcess_SpeIq);
                                iqRe = combinUseInProcess_SpeIq[combinUseInProcess_SpeIq.Length - 1];

                                hstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-30:F3}| ", Freq, inputlevel, cableloss, iqRe);
                                // A reference row stores its own peak, so it always reports 0 dB,
                                // and refpower ends up as the peak of the reference row's last
                                // frequency point.
                                if (string.Equals(myStimulus, "reference"))
                                {
                                    refpower = iqRe;

                                }
                                // Later points are relative: with a reference of -12.3 dB, a peak
                                // of -13.1 dB gives -0.8 dB. Points before any reference row are
                                // taken against 0, which leaves their absolute level.
                                iqRe = iqRe - refpower;

                                // The relative level, not the absolute peak, is what goes to the
                                // flag check.
                                checkFlagsAndPause(stepCount, iqRe, "", out condRepeat, out testRepeat, out abortFlag);
                                if (AbortRequested)
                                    result = PrimaryOutcome.ApplicationError;
                                // Both limits are inclusive here; the status call below uses
                                // MiscUtils.CheckLimits separately for its own pass flag.
                                if ((iqRe >= llimit) && (iqRe <= ulimit))
                                {
                                    hstr = string.Format("{0}{1,-30:F3}{2,-10}{3,-10}  PASS", hstr, iqRe, llimit, ulimit);

                                }
                                else
                                {
                                    hstr = string.Format("{0}{1,-30:F3}{2,-10}{3,-10}  FAIL", hstr, iqRe, llimit, ulimit);
                                    // One point outside the limits fails the whole run, and that
                                    // failure stays set until a testRepeat restart resets result.
                                    result = PrimaryOutcome.Failed;
                                }


                                string strParam = String.Format("Input Freq(double);Input Level(double);Cable Loss(double);IQ Spectrum(double)");
                                
                                // The condition name holds the frequency, input level, cable loss
                                // and relative level to three decimals, for example
                                // "350;-10;2;-0.800".
                                strParam = String.Format("{0};{1};{2};{3:F3}",Freq,inputlevel,cableloss,iqRe);
                                bool pass = MiscUtils.CheckLimits(iqRe, llimit, ulimit);
                                StatusService.UpdateConditionStatus(this, strParam, iqRe, llimit, ulimit, pass ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                                
                                // Runs once for each measured point and once more for each repeat
                                // that condRepeat requests.
                                this.IncrementProgress();
                            } while (condRepeat);
                        }
                    }
                    stepCount++;
                }
            } while (testRepeat);
            // NA if every point passed, Failed if any point in the last pass was out of limits,
            // and ApplicationError if an abort was seen at the last check.
            return result;
        }
        #endregion User Run

        #region User code
        #endregion
    }
}
