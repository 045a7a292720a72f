/*
 * Measures the downconverter RF frequency response with a spectrum analyzer and an RF source, for
 * every pairing of a PA/attenuator state row and a band row from a driving CSV. UserSetup must run
 * first: it loads a cable-loss compensation table and splits the driving CSV into state arrays
 * (index j) and band arrays (index i). UserRun presets both instruments and initialises the board.
 * For each pairing it sweeps the source across the band plus its overlaps, reads the analyzer's
 * peak marker and corrects it into gain for each limit check. UserCleanup releases the band lock,
 * resets the instruments and closes the board.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using Agilent.CalTest.Modules.M9430xPretest;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPITestbase.InstrumentControl;
using Agilent.NPITestbase.InstrumentControl.Common;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.NPIM943X.Downconverter;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
	/// <summary>
	/// This test measures the downconverter RF frequency response with the spectrum analyzer.
	/// </summary>
	[CalTestAlgorithm(807, "Cannon20DNCRFFrequencResponse", OperationTypeEnum.PreTest)]
    [DesignerCategory("Code")]
    internal class Cannon20DNCRFFrequencResponse : M9430xPretestBase
    {
        /// <summary>
        /// Initializing constructor.  Do NOT delete.
        /// </summary>
        public Cannon20DNCRFFrequencResponse(IContainer container) : base(container) { }
        /// <summary>
        /// Constructor for non-component derived tests.  Do NOT delete.
        /// </summary>
        public Cannon20DNCRFFrequencResponse() { }
        /// <summary>
        /// The framework binds this and the SG field by resource name; UserSetup also fetches both
        /// explicitly through SubmoduleService.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        #region  //Protected Data
        protected IMXASpectrumAnalyzer mPSA;
        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;
        /// <summary>
        /// Created in UserSetup, driven throughout UserRun and closed in UserCleanup, so
        /// UserCleanup assumes UserSetup has run.
        /// </summary>
        protected Register_Analyzer mDCboard;

        /// <summary>
        /// Parallel arrays read from the compensation CSV: entry k of CompensationData is the loss
        /// in dB at CompensationFreq[k] MHz. compensation() binary-searches CompensationFreq, so
        /// rows must be in ascending frequency order.
        /// </summary>
        protected double[] CompensationFreq;
        protected double[] CompensationData;

        /// <summary>
        /// dPAstatus, dAtt and dInputlevel share one index: one entry per driving-CSV row whose key
        /// contains "PAandATT". UserRun's outer loop j walks them.
        /// </summary>
        private double[] dPAstatus;
        private double[] dAtt;
        private double[] dInputlevel;
        /// <summary>
        /// The arrays from here to dPAGain, together with sMeasurement, share one index: one entry
        /// per non-"PAandATT" row. UserRun's inner loop i walks them.
        /// </summary>
        private double[] dstartfreq;
        private double[] dstopfreq;
        private double[] dstepfreq;
        private double[] dlowerLimit;
        private double[] dupperLimit;
        private double[] dOverlapleft;
        private double[] dOverlapright;
        private double[] dPAGain;
        private string[] sMeasurement;
        #endregion

        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        /// <summary>
        /// Counts the two kinds of driving rows before filling them, because the arrays must be
        /// sized before GetData can write into their elements.
        /// </summary>
        protected override void UserSetup()
        {
            int CounterPAandATT = 0;
            int CounterMeas = 0;
            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mDCboard = new Register_Analyzer();

            // mSubTests briefly holds the compensation keys. It is overwritten by the driving-data
            // keys further down, so nothing else may read it in between.
            CSVDrivingData CompensationdataSet = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCStationFrequencResponseCompensation.csv");
            mSubTests = CompensationdataSet.GetKeyDataList();

            CompensationFreq = new double[mSubTests.Count];
            CompensationData = new double[mSubTests.Count];
            for (int i = 0; i < mSubTests.Count; i++)
            {
                CompensationdataSet.GetData(mSubTests[i].ToString(), "Freq(MHz)", out CompensationFreq[i]);
                CompensationdataSet.GetData(mSubTests[i].ToString(), "Compensation(dB)", out CompensationData[i]);
            }
            // The table has been copied into the two arrays, so the CSV object is no longer
            // needed.
            CompensationdataSet.Clear();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCRFFrequencResponseCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            for (int i = 0; i < mSubTests.Count; i++)
            {
                // Any key containing "PAandATT" is treated as a state row, and every other key as
                // a measurement band row. The fill loop below must use the same test, or the
                // counts and indices would disagree.
                if (mSubTests[i].ToString().Contains("PAandATT"))
                {
                    CounterPAandATT++;
                }
                else
                {
                    CounterMeas++;
                }
            }
            dPAstatus = new double[CounterPAandATT];
            dAtt = new double[CounterPAandATT];
            dInputlevel = new double[CounterPAandATT];
            sMeasurement = new string[CounterMeas];
            dstartfreq = new double[CounterMeas];
            dstopfreq = new double[CounterMeas];
            dstepfreq = new double[CounterMeas];
            dOverlapleft = new double[CounterMeas];
            dOverlapright = new double[CounterMeas];
            dlowerLimit = new double[CounterMeas];
            dupperLimit = new double[CounterMeas];
            dPAGain = new double[CounterMeas];
            // The counters are reused as write indices for the second pass. Rows therefore keep
            // their CSV order within each kind.
            CounterPAandATT = 0;
            CounterMeas = 0;
            for (int i = 0; i < mSubTests.Count; i++)
            {
                if (mSubTests[i].ToString().Contains("PAandATT"))
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "PA", out dPAstatus[CounterPAandATT]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "RFAtt(dB)", out dAtt[CounterPAandATT]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputLevel(dBm)", out dInputlevel[CounterPAandATT]);
                    CounterPAandATT++;
                }
                else
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out sMeasurement[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StartFreq(MHz)", out dstartfreq[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StopFreq(MHz)", out dstopfreq[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "FreqStep(MHz)", out dstepfreq[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Overlapleft(MHz)", out dOverlapleft[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Overlapright(MHz)", out dOverlapright[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out dlowerLimit[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out dupperLimit[CounterMeas]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "PAGain(dB)", out dPAGain[CounterMeas]);
                    CounterMeas++;
                }
            }
        }

        /// <summary>
        /// The band lock is dropped before the board is closed, and the source is reset before its
        /// I/O is cleared.
        /// </summary>
        protected override void UserCleanup()
        {
            mDCboard.BandLock = false;
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// Returns the loss for freq from the last entry the binary search probed; it does not
        /// interpolate. With frequencies 100, 200, 300: 200 returns the 200 entry, 250 probes 200
        /// then 300 and returns 300's loss, and 150 probes 200 then 100 and returns 100's loss. A
        /// frequency outside the first to last entry throws. An empty table makes the range check
        /// index -1 and throw.
        /// </summary>
        public double compensation(double freq)
        {
            int low = 0, high = CompensationFreq.Length - 1, mid = 0;
            if (freq > CompensationFreq[CompensationFreq.Length - 1] || freq < CompensationFreq[0])
                throw new Exception("For cable loss compensation, input frequency error");
            while (low <= high)
            {
                mid = (low + high) / 2;
                if (freq == CompensationFreq[mid])
                    break;
                else if (freq < CompensationFreq[mid])
                    high = mid - 1;
                else
                    low = mid + 1;
            }

            return CompensationData[mid];
        }

        /// <summary>
        /// Maps an input frequency in MHz to a VCO frequency using fixed offsets for each band
        /// name. Band1 with 1000 gives 1300, Band3 with 3000 gives 3000 - 1700 + 300 = 1600, and
        /// Band4 with 2000 gives 6800 - 2000 - 300 = 4500. Any unknown band name falls through to
        /// the Band5 formula.
        /// </summary>
        public decimal InputFreqCalcVCOfreq(decimal inputfreq, string band)
        {
            decimal VCOmin = new decimal(1700), Min = new decimal(300), Max = new decimal(50), Equal = new decimal(6800), VCOfreq = 1;
            switch (band)
            {
                case "Band0":
                    // Band0 with 700 gives 960 when IsBealge22HW is set, and 700 + 1700 - 300 =
                    // 2100 otherwise.
                    if (mDCboard.IsBealge22HW && (inputfreq >= 600 && inputfreq <= 800))
                        VCOfreq = inputfreq + 260;
                    else
                        VCOfreq = inputfreq + VCOmin - Min;
                    break;
                case "Band1":
                    VCOfreq = inputfreq + Min;
                    break;
                case "Band2":
                    VCOfreq = inputfreq - Min;
                    break;
                case "Band3":
                    VCOfreq = inputfreq - VCOmin + Min;
                    break;
                case "Band4":
                    VCOfreq = Equal - inputfreq - Min;
                    break;
                case "Band5":
                    VCOfreq = Equal - inputfreq + Min;
                    break;
                default:
                    VCOfreq = Equal - inputfreq + Min;
                    break;
            }
            return VCOfreq;
        }

        /// <summary>
        /// Each pass of the outer do-while redoes instrument and board initialisation and then
        /// every state/band pairing. The loop repeats whole passes while any measured point
        /// requested a test repeat.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
		{
            bool testRepeat = false;
            bool abortFlag = false;
            bool condRepeat = false;
            int mOpt = OperationNumber;
            string sCommand;
            string sData="";string sLogStr;
            string sReadQueue = null;
            string sDataType;
            PrimaryOutcome POut;
            double dMeasured;
            string sBandLast;
            int AbortCounter;
            do
            {
                // The outcome, repeat flag and abort counter are reset at the start of each pass,
                // so a repeated pass reports only its own results.
                POut = PrimaryOutcome.Pass;
                testRepeat = false;
                AbortCounter = 0;

                //Init PSA: Set Span = 1 MHz, RBW = 10 KHz
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // The *OPC? query followed by a read blocks until the analyzer has finished the
                // preceding setup commands.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref sReadQueue);

               
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");


                // The board version comes from the product type at index 0 and is set before
                // Ininitial_Analyzer runs.
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);

                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                // Boards other than Cannon20 end the test with Levelling before any measurement,
                // because the driving CSV holds Cannon20 values only.
                if (mDCboard.DNCBoardVersion != Register_Analyzer.BoardVersion.Cannon20)
                {
                    sLogStr = string.Format("Only Support Cannon2.0 Test due to different csv", sStationName);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, sLogStr);
                    return PrimaryOutcome.Levelling;
                }

                #region  measurement
                double dFreq, dCableLoss;
                double dLL, dUL, dActualInputPower, dStartFreq, dStopFreq, dStepFreq;
                int dbPA, dbATT;

                // The progress total is states × bands; for example 2 state rows and 5 band rows
                // give 10. IncrementProgress runs once per band sweep, including repeats, so
                // repeats can push the count past this total.
                int length = (int)(dPAstatus.Length * sMeasurement.Length);
                base.SetProgressBarTotalSteps(length);

                sStationName = SystemInformation.ComputerName;

                sLogStr = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, sLogStr);
                sLogStr = string.Format("DCRFFrequencResponse");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, sLogStr);
                sLogStr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Band", "PA", "ATT", "Freq", "InputLevel", "CableLoss", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, sLogStr);
                sLogStr = string.Format("{0,-5}{1,-15}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "ON=1/OFF=0", "(dB)", "(MHz)", "(dBm)", "(dBm)", "(dBm)      (dBm)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, sLogStr);
                sLogStr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "----", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, sLogStr);
                
                for (int j = 0; j < dPAstatus.Length; j++)
                {
                        for (int i = 0; i < sMeasurement.Length; i++)
                        {
                            // After a hardware change or an abort, the remaining pairs are
                            // skipped. The outer do-while restarts the whole run when testRepeat is
                            // set.
                            if (testRepeat || AbortRequested) continue;
                            // This repeats the same band and state while checkFlagsAndPause
                            // reports condRepeat.
                            do
                            {
                                // All values are reread from the arrays on every repeat of this
                                // loop, so a repeated sweep uses the same settings.
                                sBandLast = sMeasurement[i];
                                dbPA = (int)dPAstatus[j];
                                dbATT = (int)dAtt[j];
                                dActualInputPower = dInputlevel[j];
                                // The sweep runs past the band edges by the overlaps. Start 1000,
                                // stop 2000 and overlaps of 10 give 990 to 2010 MHz.
                                dStartFreq = dstartfreq[i] - dOverlapleft[i]; dStopFreq = dstopfreq[i] + dOverlapright[i]; dStepFreq = dstepfreq[i];
                                // With the PA on, the limits shift up by the PA gain. Otherwise
                                // they shift down by the attenuation: LL -3, UL 3 and 10 dB give
                                // -13 to -7.
                                if (dbPA == 1)
                                {
                                    dLL = dlowerLimit[i] + dPAGain[i]; dUL = dupperLimit[i] + dPAGain[i];
                                }
                                else
                                {
                                    dLL = dlowerLimit[i] - dbATT; dUL = dupperLimit[i] - dbATT;
                                }
                                sDataType = string.Format("{0,-10}{1,-10}{2,-10}", sBandLast, dbPA, dbATT);

                                // PA on selects switch position 0 on both switches and PA off
                                // selects 1; RfAtten_Write sends the positions to the board.
                                if (dbPA == 1)
                                {
                                    mDCboard.SW_1_Num = 0;
                                    mDCboard.SW_2_Num = 0;
                                    mDCboard.RfAtten_Write();
                                }
                                else
                                {
                                    mDCboard.SW_1_Num = 1;
                                    mDCboard.SW_2_Num = 1;
                                    mDCboard.RfAtten_Write();
                                }

                                sCommand = string.Format(":SOURce:POWer:AMPLitude {0} dBm", dActualInputPower);
                                mMSG.DirectIOCommands.WriteDevice(sCommand);
                        
                                // Only the band named exactly "WLAN80Plus" sets the flag, and it
                                // is cleared for every other band.
                                mDCboard.IsWLAN11ACSpecial = string.Equals(sBandLast, "WLAN80Plus") ?
                                                                                           true : false;

                                // The board is first tuned to the band centre of the unextended
                                // edges, for example (1000 + 2000) / 2 = 1500. The channel switch
                                // is chosen there with the lock released, and the attenuation is
                                // then written and a short wait made before the lock is set for
                                // the sweep.
                                mDCboard.inputfreq = (decimal)(double)(dstartfreq[i] + dstopfreq[i]) / 2;
                                mDCboard.BandLock = false;
                                mDCboard.InputFreq_to_VCOfreq();
                                mDCboard.InputFreq_to_Channelswitch();

                                mDCboard.AT1 = (uint)dbATT;
                                mDCboard.RfAtten_Write();
                                Thread.Sleep(10);
                                mDCboard.BandLock = true;

                                condRepeat = false;
                                // The step must be positive or the loop never ends. Every swept
                                // frequency, overlaps included, must lie within the compensation
                                // table or compensation() throws.
                                for (dFreq = dStartFreq; dFreq <= dStopFreq; dFreq += dStepFreq)
                                {
                                    // The board is retuned for each point; the analyzer centre
                                    // then follows CFoutputFreq, the value the board holds after
                                    // InputFreq_to_VCOfreq.
                                    dCableLoss = compensation(dFreq);
                                    mDCboard.inputfreq = (decimal)(double)dFreq;
                                    mDCboard.InputFreq_to_VCOfreq();

                                    sCommand = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                                    mPSA.DirectIOCommands.WriteDevice(sCommand);
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref sReadQueue);

                                // The source is tuned only after the analyzer centre is set, and
                                // each command is confirmed with *OPC? before the single sweep
                                // starts.
                                sCommand = string.Format(":SOURce:FREQuency:CW {0} MHz", dFreq);
                                mMSG.DirectIOCommands.WriteDevice(sCommand);
                                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                                mMSG.DirectIOCommands.ReadDevice(ref sReadQueue);

                                    mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref sReadQueue);

                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                    mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                    mPSA.DirectIOCommands.ReadDevice(ref sReadQueue);

                                    mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                    mPSA.DirectIOCommands.ReadDevice(ref sData);
                                    // Gain equals marker level plus cable loss minus source level.
                                    // A marker at -25 dBm with 2 dB loss and -20 dBm input gives
                                    // -3 dB.
                                    dMeasured = Convert.ToDouble(sData) + dCableLoss - dActualInputPower;
                                    if (dMeasured >= dLL && dMeasured <= dUL)
                                    {
                                        //Do nothing
                                    }
                                    else
                                    {
                                        // A single point outside the limits fails the whole run.
                                        // Only the start of a new outer pass sets the outcome back
                                        // to Pass.
                                        POut = PrimaryOutcome.Fail;
                                    }
                                    bool pointCondRepeat, pointTestRepeat;
                                    checkFlagsAndPause(AbortCounter, dMeasured, string.Empty, out pointCondRepeat, out pointTestRepeat, out abortFlag);
                                    // The flags are combined across points, so one point's request
                                    // repeats the whole band sweep or the whole run.
                                    condRepeat |= pointCondRepeat;
                                    testRepeat |= pointTestRepeat;
                                    // Cancellation overrides Fail, and the remaining pairings are
                                    // skipped by the check at the top of the inner loop.
                                    if (AbortRequested) POut = PrimaryOutcome.Canceled;

                                    string sRawDataType = string.Format("Band(string);Preamp(double);ATT(double);Freq(double);Input Level(double);Cable Loss(double)");
                                    string sRawData = string.Format("{0};{1};{2};{3};{4};{5}", sBandLast, dbPA, dbATT, dFreq, dActualInputPower, dCableLoss);
                                    // Each point's status is reported through its own limit check,
                                    // apart from the run-level outcome.
                                    bool IsPassed = MiscUtils.CheckLimits(dMeasured, dLL, dUL);
                                    StatusService.UpdateConditionStatus(
                                                       this, sRawData, dMeasured, dLL, dUL, IsPassed ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                }

                                IncrementProgress();
                            } while (condRepeat);
                    }

                    }
                #endregion
            } while (testRepeat);
            // Returns the outcome of the last outer pass only.
            return POut;
        }
	}
}
