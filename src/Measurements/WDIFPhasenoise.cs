/*
 * Measures a noise level relative to a signal peak on the receiver's digitizer for each row of
 * WDIFPhasenoise.csv. For every row the signal generator is tuned to the row's center frequency
 * and level. getsignal then averages ten dB spectra captured with an NCO frequency of 300000000
 * and takes the highest bin, and getnoise averages forty spectra captured with the NCO moved by
 * the row's offset and takes the middle half of their bins. Both go through WDIFSpectrum, which
 * configures one capture, reads complex samples, windows them with GenerateWindow and returns a dB
 * spectrum. UserSetup must run first to open the VISA session, build the receiver, fetch the
 * generator and load the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Csv;
using Agilent.TMFramework.DataAccess;
using Agilent.TMFramework.MeasUnits;
using Agilent.TMFramework.RefSessionBase;
using Agilent.TMFramework.RefInstSession;
using Agilent.Etms.Drivers.Configurations;
using PADBTEST;
using System.Runtime.InteropServices;
using Agilent.Apa.Padb;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments.Common.IO;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code"),
    CalTestAlgorithm(412, "WDIFPhasenoise")]
    internal class WDIFPhasenoise : M9430xPretestBase
    {
        #region Args
        /// <summary>
        /// The generator is reached as the "SG" submodule and driven with SCPI text writes; it is
        /// reset in cleanup.
        /// </summary>
        protected IMXGRfSource mSG;
        /// <summary>
        /// Built over mVisaSession in UserSetup and disposed in UserCleanup; every capture in
        /// WDIFSpectrum goes through its digitizer.
        /// </summary>
        protected ReceiverModule mReceiver;
        protected VisaSession mVisaSession = new VisaSession();

        #endregion

        #region Construction and Destruction
        /// <summary>
        /// WDIFPhasenoise class constructor.
        /// </summary>
        /// <param name="container">
        /// Container for this object, a mandatory parameter for
        /// objects that contain components or other components (for 
        /// example, this object).
        /// </param>
        public WDIFPhasenoise(IContainer container)
            : base(container)
        {
            
        }
        /// <summary>
        /// WDIFPhasenoise class constructor
        /// </summary>

        public WDIFPhasenoise()
        {
        }

        protected override void UserSetup()
        {
            base.UserSetup();
            //WDIFSetup
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" + "WDIFHostverification.csv");
            // The VISA address comes from the first row of the host verification CSV, which is
            // read and cleared before mDrivingData and mSubTests are replaced with the phase noise
            // rows at the end of setup.
            mSubTests = mDrivingData.GetKeyDataList();
            string mvisaaddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out mvisaaddress);
            mDrivingData.Clear();
            mVisaSession.Open(mvisaaddress, 10000, false);
            Dictionary<string, string> initOptions = new Dictionary<string, string>();
            initOptions.Add("CanUseBackplaneReference", "true"); // Optional
            initOptions.Add("WithoutGenerateTable", "true");

            // The receiver is built from the open session's model name and code, so the session
            // must be open first; Initialize follows, and the board serial number is read only
            // after it.
            mReceiver = new ReceiverModule(mVisaSession.ModelName, mVisaSession.ModelCode, mVisaSession, null, initOptions);

            mReceiver.Initialize();
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);
            mSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            // From here on, mDrivingData and mSubTests refer to the phase noise rows that UserRun
            // walks.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" + "WDIFPhasenoise.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        protected override void UserCleanup()
        {


            // *RST returns the generator to its default state before the receiver is disposed and
            // the base cleanup runs.
            mSG.DirectIOCommands.WriteDevice("*RST");
            mReceiver.Dispose();
            base.UserCleanup();
        }




        #endregion
        #region Member Data
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion

        /// <summary>
        /// Makes one capture and returns samplesize power values in dB, one per FFT bin.
        /// Corrections are switched off first, then channel 0 is reset and set up for an
        /// immediately triggered time-domain ReIm block, so the capture holds samplesize
        /// interleaved real and imaginary pairs.
        /// </summary>
        public double[] WDIFSpectrum(bool bupassfiledspur, double filterBandwith, double NCOfreq, int samplesize, double samplerate, bool ditherenable)
        {
            int blockSize = samplesize;

            double[] final = new double[blockSize * 2];
            double[] powerFinal = new double[blockSize];
            bool bOverload;

            int nDataSize = samplesize * 2;
            mReceiver.Digitizer.IfInputLevel = 0;
            // Disable output corrections otherwise tests will fail.
            mReceiver.Digitizer.UseIfSlopeCorrection = false;
            mReceiver.Digitizer.UseIfAttenCorrection = false;
            mReceiver.Digitizer.UseRfCorrection = false;
            mReceiver.Digitizer.UseExtRfCorrection = false;
            mReceiver.Digitizer.UseStepCalCorrection = false;

            mReceiver.Digitizer.MultiCaptureMode = false;

            if (bupassfiledspur == true)
            {
                mReceiver.Digitizer.Options = ReceiverOptions.DisableFilePreselector;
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

            mReceiver.Digitizer.Channels[0].Reset();
            mReceiver.Digitizer.Channels[0].BlockSize = samplesize;
            mReceiver.Digitizer.Channels[0].TriggerSource = TriggerSources.Immediate;
            mReceiver.Digitizer.Channels[0].SampleRate = samplerate;
            // The channel offset is measured from 300000000: an NCOfreq of 300000000 gives an
            // offset of 0, and 300010000 gives 10000.
            mReceiver.Digitizer.Channels[0].OffsetFrequency = NCOfreq - 300000000;
            // The bandwidth is set as a fraction of the sample rate; the callers pass 1000 and
            // 2000, which gives 0.5.
            mReceiver.Digitizer.Channels[0].ChannelFilter.Bandwidth = filterBandwith / samplerate / 1;
            mReceiver.Digitizer.Channels[0].OutputDataType = DataTypes.ReIm;
            mReceiver.Digitizer.Channels[0].OutputDomain = OutputDomains.Time;
            mReceiver.Digitizer.Channels[0].FftWindow = FftWindows.Blackman;

            mReceiver.Digitizer.Apply();
            // Both events are registered before Stop and Start so neither can be missed, and the
            // finally block removes them whether the waits succeed or throw.
            ICoreWaitObject TrigState = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState);
            ICoreWaitObject Done = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done);
            try
            {

                // trigger measure
                mReceiver.Digitizer.Stop();
                mReceiver.Digitizer.Start();
                // Each wait is given 1000 and throws if its event doesn't arrive, so a capture
                // that never triggers or never completes ends with an exception instead of
                // returning data.
                if (!mReceiver.CoreEvents.WaitForEvent(TrigState, 1000))
                {
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }

                if (!mReceiver.CoreEvents.WaitForEvent(Done, 1000))
                {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }
                // Reads nDataSize values, which is samplesize complex pairs, from channel 0 into
                // the start of final.
                mReceiver.Digitizer.GetData(0, new ArraySegment<double>(final, 0, nDataSize), 1, null, out bOverload);
            }
            finally
            {
                mReceiver.CoreEvents.RemoveSignal(TrigState);
                mReceiver.CoreEvents.RemoveSignal(Done);
            }
            double[] data = new double[final.Length];
            // data now refers to the same array as final, so the windowing and FFT below work in
            // place on the captured samples.
            data = final;
            double[] win = GenerateWindow(blockSize, 3, 1.0);
            for (int i = 0; i < data.Length; ++i)
            {
                // i % 4 of 2 or 3 selects both parts of every odd complex sample. Negating them
                // multiplies sample n by (-1)^n, which shifts the spectrum by half the sample rate
                // so that zero frequency lands at bin blockSize/2 instead of bin 0.
                if (((i % 4) > 1))
                {

                    data[i] *= (double)(-1);
                }
                // i / 2 is the complex sample index, so the real and imaginary parts of a sample
                // get the same window weight; style 3 selects the coefficient set labelled Kaiser.
                data[i] *= win[i / 2];
            }

            Dsp.fft(data, blockSize, +1);

            // Subtracting 20·log10(N) in dB divides the FFT amplitude by N; for N = 1024 that is
            // about 60.2 dB.
            double rescale = 20 * Math.Log10((double)(blockSize));
            for (int i = 0; i < blockSize; ++i)
            {
                double real = data[2 * i];
                double imag = data[2 * i + 1];
                // Bin power is the squared magnitude of the complex pair in dB, so a bin with
                // exactly zero magnitude gives negative infinity.
                powerFinal[i] = 10 * Math.Log10((real * real + imag * imag)) - rescale;
            }

            return powerFinal;
        }

        /// <summary>
        /// Builds an n-point cosine-sum window in which each point is the sum of coef[j]·cos(j·phi)
        /// for j below m. Styles 1 to 5 pick coefficient sets, and any other style gives the
        /// rectangular window of all ones. The window isn't normalized: at phi 0, style 3 gives the
        /// sum of its coefficients, about 4.69.
        /// </summary>
        private double[] GenerateWindow(long n, int style, double k)
        {
            double[] window = new double[n];
            double fn = (double)n;      // number of points
            double fc = (double)n / 2;	// center
            long i, j, m;
            double sum_c, a, sum_abs;
            double phi, dphi;
            double[] coef = new double[10];

            switch (style)
            {
                case 1:                          // Hamming
                    m = 2;
                    coef[0] = 1.0;
                    coef[1] = 1.0;
                    break;
                case 2:
                    m = 5;
                    coef[0] = 1.0;				// Blackman - Harris
                    coef[1] = 1.458755290580000;
                    coef[2] = 0.543087184;
                    coef[3] = 0.088167184980000;
                    coef[4] = 0.003902528060000;
                    break;
                case 3:
                    m = 5;                     // Kaiser
                    coef[0] = 1.0;
                    coef[1] = 1.941109216;
                    coef[2] = 1.308381824;
                    coef[3] = 0.404001120;
                    coef[4] = 0.035108828;
                    break;
                case 4:
                    m = 5;                     // Blackman
                    coef[0] = 1.0;
                    coef[1] = 1.471995250450000;
                    coef[2] = 0.563729505270000;
                    coef[3] = 0.096397763820000;
                    coef[4] = 0.004663509000000;
                    break;
                case 5:
                    m = 6;
                    coef[0] = 1.0;				// Blackman - Nuttall
                    coef[1] = 1.942567491;
                    coef[2] = 1.354105649;
                    coef[3] = 0.461199255;
                    coef[4] = 0.049824141;
                    coef[5] = 0.000163044;
                    break;
                default:                    // Rectangular
                    m = 1;
                    coef[0] = 1.0;
                    break;
            }

            dphi = 2 * Math.PI / fn;
            // fn and fc are taken straight from n, so this test is false for these n and phi
            // starts at −π; for n = 1024, point 512 has phi close to 0 and gets the largest
            // weight.
            if ((fn != n) || (fc != fn / 2))
                phi = -dphi * fc;
            else
                phi = -Math.PI;

            sum_c = 0.0;
            sum_abs = 0.0;

            // Point i gets phi = −π + i·2π/n, so the last point sits one step below π.
            for (i = 0; i < n; ++i, phi += dphi)
                if ((phi < Math.PI) && (phi >= -Math.PI))
                {
                    a = 0;
                    for (j = 0; j < m; ++j)
                    {
                        a += (coef[j]) * Math.Cos((double)j * phi);
                    }
                    window[i] = a;
                    sum_abs += a;
                    sum_c += a * a;
                }
                else
                    window[i] = (float)0.0;
            return window;
        }

        /// <summary>
        /// Averages ten 1024-bin dB spectra taken with the NCO at ncofreq and writes the highest
        /// averaged bin to singal. The averaging is done on the dB values, not on linear power.
        /// </summary>
        public void getsignal(double ncofreq, ref double singal)
        {
            int times;
            int blocksize = 1024;
            times = 10;
            double[] finalspectrum = new double[blocksize * 2];
            double[] finalfordrawing = new double[blocksize];
            double[] arrayISM = new double[blocksize];
            double[] drawinglistv2 = new double[blocksize];

            for (int indextemp = 0; indextemp < arrayISM.Length; indextemp++)
            {
                arrayISM[indextemp] = 0;
                drawinglistv2[indextemp] = 0;

            }
            for (int wi = 0; wi < times; wi++)
            {
                // After the first call, finalspectrum is the 1024-element array returned by
                // WDIFSpectrum, so the loops below that use its length cover exactly the 1024
                // bins.
                finalspectrum = WDIFSpectrum(false, 1000, ncofreq, blocksize, 2000, true);
                for (int indextemp = 0; indextemp < finalspectrum.Length; indextemp++)
                {
                    arrayISM[indextemp] = arrayISM[indextemp] + finalspectrum[indextemp];
                }
            }
            for (int indextemp = 0; indextemp < finalspectrum.Length; indextemp++)
            {
                drawinglistv2[indextemp] = arrayISM[indextemp] / times;
            }
            for (int indextemp = 0; indextemp < drawinglistv2.Length; indextemp++)
            {
                finalfordrawing[indextemp] = drawinglistv2[indextemp];
            }
            // Sorting in ascending order puts the largest averaged level at the last index, which
            // becomes the peak written to singal.
            Array.Sort(finalfordrawing);
            singal = finalfordrawing[finalfordrawing.Length - 1];
        }

        /// <summary>
        /// Averages forty spectra in the same way as getsignal, then reduces them to one level
        /// taken from the middle half of the bins around the spectrum's center.
        /// </summary>
        public void getnoise(double ncofreq, ref double noise)
        {
            int times;
            int blocksize = 1024;
            times = 40;


            double[] finalspectrum = new double[blocksize * 2];
            double[] finalfordrawing = new double[blocksize];
            double[] arrayISM = new double[blocksize];
            double[] drawinglistv2 = new double[blocksize];
            for (int indextemp = 0; indextemp < arrayISM.Length; indextemp++)
            {
                arrayISM[indextemp] = 0;
                drawinglistv2[indextemp] = 0;

            }
            for (int wi = 0; wi < times; wi++)
            {
                finalspectrum = WDIFSpectrum(false, 1000, ncofreq, blocksize, 2000, true);

                for (int indextemp = 0; indextemp < finalspectrum.Length; indextemp++)
                {
                    arrayISM[indextemp] = arrayISM[indextemp] + finalspectrum[indextemp];
                }
            }
            for (int indextemp = 0; indextemp < finalspectrum.Length; indextemp++)
            {
                drawinglistv2[indextemp] = arrayISM[indextemp] / times;
            }
            double sumnoise = 0.0;
            // For 1024 bins, the loop sums bins 256 through 768 inclusive: 513 bins centered on
            // bin 512, where the sign flip in WDIFSpectrum put zero frequency.
            for (int indextemp = drawinglistv2.Length / 4; indextemp <= drawinglistv2.Length / 4 * 3; indextemp++)
            {
                sumnoise = drawinglistv2[indextemp] + sumnoise;
            }
            // Dividing by the length and then multiplying by 2 divides the sum by 512, which is
            // close to the mean of the 513 summed bins.
            noise = sumnoise / drawinglistv2.Length * 2;
        }

        /// <summary>
        /// User algorithm code.  Cannot be a static method.
        /// This is a required member.
        /// 
        /// This method is the entry point for the Algorithm class. 
        /// </summary>
        /// <param name="passParameters"></param>
        /// <returns>Status of the algorithm as a PrimaryOutcome.</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // Declare measurement variables
            bool testRepeat = false;
            bool abortFlag;
            bool condRepeat;
            int cal_operation = OperationNumber;

            String tempSTR = "";

            string MXG_Freq;
            string MXG_Amp;
            double dSingalv2 = 0;
            double dNoisev2 = 0;
            double dfreqcenterlow;
            double dpowercenterlow;
            double dfreqoffsetlow;
            double dPhaseNoise = 0.0000001;
            double dPhaseNoise_dB = 10 * Math.Log10(dPhaseNoise);

            string strSourceCtlData = "";

            SetProgressBarTotalSteps((int)(mSubTests.Count));
            string input_freq;
            double lowerSpec = 0;
            double upperSpec = 0;
            PrimaryOutcome AlgoResult;
            double correctfactor = 0;

            do
            {
                AlgoResult = PrimaryOutcome.Pass;
                testRepeat = false;

                // Each full pass resets the generator and turns its output on, then reads the
                // *OPC? reply so these commands have completed before any row is measured.
                mSG.DirectIOCommands.WriteDevice("*RST");
                mSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mSG.DirectIOCommands.WriteDevice("*OPC?");
                mSG.DirectIOCommands.ReadDevice(ref strSourceCtlData);

                // Begin reset block
                sStationName = SystemInformation.ComputerName;
                String tempSTR123 = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR123);

                tempSTR123 = String.Format("WDIFPhasenoise");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR123);
                // PADB HEADING 
                string sub_tempSTR_header = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
                // The heading column widths match the per-row format used below, so the values
                // line up under their headings.
                tempSTR123 = String.Format(sub_tempSTR_header, "Center", "Input", "Offset", "Singal", "Noise", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR123);
                sub_tempSTR_header = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
                tempSTR123 = String.Format(sub_tempSTR_header, "Freq", "Level", "", "Level", "Level", "                   ");

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR123);
                sub_tempSTR_header = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
                tempSTR123 = String.Format(sub_tempSTR_header, "(MHz)", "(dBm)", "(KHz)", "(dB)", "(dB)", "(dB)        (dB)       (dB)       (dB)     ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR123);
                sub_tempSTR_header = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
                tempSTR123 = String.Format(sub_tempSTR_header, "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR123);

                for (int i = 0; i < mSubTests.Count; i++)
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out input_freq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "CenterFreq(MHz)", out dfreqcenterlow);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputLevel(dBm)", out dpowercenterlow);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Offset(KHz)", out dfreqoffsetlow);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Correctfactor(dB)", out correctfactor);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out lowerSpec);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out upperSpec);

                        // Center frequency and level come straight from the row in MHz and dBm;
                        // the *OPC? read after them waits until the generator has applied both.
                        MXG_Freq = string.Format(":SOURce:FREQuency:CW {0} MHz", dfreqcenterlow);
                        mSG.DirectIOCommands.WriteDevice(MXG_Freq);
                        MXG_Amp = string.Format(":SOURce:POWer:AMPLitude {0} dBm", dpowercenterlow);
                        mSG.DirectIOCommands.WriteDevice(MXG_Amp);
                        mSG.DirectIOCommands.WriteDevice("*OPC?");
                        mSG.DirectIOCommands.ReadDevice(ref strSourceCtlData);


                        // Once checkFlagsAndPause sets testRepeat, the remaining rows skip their
                        // measurement and the outer loop restarts from the generator reset.
                        if (!testRepeat && !AbortRequested)
                        {
                            do
                            {

                                // The signal is the peak taken with a zero channel offset. The
                                // noise is measured with the offset moved by the row's offset
                                // converted from kHz to Hz, so 10 kHz gives 300010000.
                                getsignal(300000000, ref dSingalv2);
                                getnoise(300000000 + dfreqoffsetlow * 1000, ref dNoisev2);

                                sub_tempSTR_header = "{0,-10}{1,-10}{2,-10}{3,-10:F3}{4,-10:F3}| ";
                                // The logged row shows the raw noise level, because it is
                                // formatted before the subtraction below.
                                tempSTR = String.Format(sub_tempSTR_header, dfreqcenterlow, dpowercenterlow, dfreqoffsetlow, dSingalv2, dNoisev2);



                                // Turns the noise into a level relative to the signal; for
                                // example, noise −110, signal −20 and correction 3 give −93.
                                dNoisev2 = dNoisev2 - dSingalv2 - correctfactor;



                                checkFlagsAndPause(i, dNoisev2, "", out condRepeat, out testRepeat, out abortFlag);
                                if (AbortRequested) AlgoResult= PrimaryOutcome.Abort;

                                
                                // Both limits are inclusive. A failing row sets Fail for the whole
                                // pass, and a later passing row doesn't reset it.
                                if ((dNoisev2 >= lowerSpec) && (dNoisev2 <= upperSpec))
                                {
                                    tempSTR123 = String.Format("{0}{1,-10:F3}{2,-10:F3}{3,-10:F3}  PASS", tempSTR, dNoisev2, lowerSpec, upperSpec);
                                }
                                else
                                {
                                    tempSTR123 = String.Format("{0}{1,-10:F3}{2,-10:F3}{3,-10:F3}  FAIL", tempSTR, dNoisev2, lowerSpec, upperSpec);
                                    AlgoResult = PrimaryOutcome.Fail;
                                }

                                String tempstr123 = String.Format("Center Freq(double);Input Level(double);Offset(double);Singal Level(double);Noise Level(double)");
                                // The condition name carries the row's values separated by
                                // semicolons, with the noise already made relative to the signal.
                                tempstr123 = String.Format("{0};{1};{2};{3:F3};{4:F3}", dfreqcenterlow, dpowercenterlow, dfreqoffsetlow, dSingalv2, dNoisev2);

                                String infoMagJ = tempstr123;
                                bool tempval = MiscUtils.CheckLimits(dNoisev2, lowerSpec, upperSpec);
                                // Reports the relative noise against the row's limits, using the
                                // same inclusive check as the PASS or FAIL text above.
                                StatusService.UpdateConditionStatus(this, infoMagJ, dNoisev2, lowerSpec, upperSpec,
                                (tempval) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                IncrementProgress();
                            } while (condRepeat);
                        }
                }
            } while (testRepeat);
            return AlgoResult;
        }

    }
}
