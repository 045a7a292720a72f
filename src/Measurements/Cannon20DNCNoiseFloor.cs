/*
 * Measures a Cannon 2.0 downconverter board's noise floor over frequency sweeps read from a CSV
 * driving file, taking an averaged zero-span analyser reading at each step. UserSetup loads the
 * CSV once and splits its rows into two sets of arrays: preamp and attenuator settings from keys
 * containing PAandATT, and sweep ranges and limits from all other rows. UserRun presets the
 * analyser, initialises the board and aborts on any other board version. It then runs every
 * measurement row under every preamp row, tuning board and analyser at each frequency step. Each
 * reading, less 30 dB, is checked against limits lowered by the attenuation. UserCleanup clears
 * BandLock before it closes the board.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Downconverter;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.CalTest.ModuleCommon;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithm(814, "Cannon20DNCNoiseFloor", OperationTypeEnum.Measurement)]
    [DesignerCategory("Code")]
    internal class Cannon20DNCNoiseFloor : M9430xPretestBase
    {
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        protected Register_Analyzer mDCboard;

        /// <summary>
        /// Initialised in textual order, so latchValues is sized from the already created empty
        /// latchList and has zero length.
        /// </summary>
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];

        /// <summary>
        /// Indexed by x in UserRun, with one entry per PAandATT row in CSV order.
        /// </summary>
        private double[] dPAstatus, dAtt, dInputlevel;
        /// <summary>
        /// Indexed by y in UserRun, with one entry per remaining row in CSV order; the frequency
        /// columns are in MHz.
        /// </summary>
        private double[] dstartfreq, dstopfreq, dstepfreq;
        private double[] dlowerLimit, dupperLimit;
        private double[] dOverlapleft, dOverlapright;
        private string[] sMeasurement;

        public Cannon20DNCNoiseFloor(IContainer container)
            : base(container)
        {
        }
        public Cannon20DNCNoiseFloor()
            : base()
        { }
        protected override void UserSetup()
        {
            int PreLength=0, MeasLength =0;

            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            // Sets a 60000 ms (60 s) IO timeout, which bounds each *OPC? wait in UserRun,
            // including the waits after 40-average sweeps.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;
            mDCboard = new Register_Analyzer();
                       
            // The file path is fixed to the Cannon20 layout, and UserRun aborts on any other board
            // version.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCNoiseFloorCannon20.csv");

            ////////////////////
            //parse spec start//
            ////////////////////
            mSubTests = mDrivingData.GetKeyDataList();
            //retrieve csv limits value to local array for both preampPASN and meas
            for (int i = 0; i < mSubTests.Count; i++)
            {
                //get the array length
                if (mSubTests[i].ToString().Contains("PAandATT"))
                    PreLength++;
                else
                    MeasLength++;
            }

            // The first pass counts each kind of row so the arrays are sized exactly; the test is
            // a case-sensitive substring match anywhere in the key. Example: five keys of which
            // two contain PAandATT give two preamp entries and three measurement entries.
            dPAstatus = new double[PreLength];
            dAtt = new double[PreLength];
            dInputlevel = new double[PreLength];

            sMeasurement = new string[MeasLength];
            dstartfreq = new double[MeasLength];
            dstopfreq = new double[MeasLength];
            dstepfreq = new double[MeasLength];
            dOverlapleft = new double[MeasLength];
            dOverlapright = new double[MeasLength];
            dlowerLimit = new double[MeasLength];
            dupperLimit = new double[MeasLength];          
            
            // The counters are reset and reused as write indices, so both passes must classify
            // keys the same way, or an index would run past an array end.
            PreLength = 0;
            MeasLength = 0;
            for (int i = 0; i < mSubTests.Count; i++)
            {
                //allocate the value to array
                if (mSubTests[i].ToString().Contains("PAandATT"))
                {
                    // GetData writes straight into the array slot for this row.
                    mDrivingData.GetData(mSubTests[i].ToString(), "PA", out dPAstatus[PreLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "RFAtt(dB)", out dAtt[PreLength]);
                    PreLength++;
                }
                else
                {
                    //parameter is vary with test points	measurement, freq, ll	
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out sMeasurement[MeasLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StartFreq(MHz)", out dstartfreq[MeasLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StopFreq(MHz)", out dstopfreq[MeasLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "FreqStep(MHz)", out dstepfreq[MeasLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Overlapleft(MHz)", out dOverlapleft[MeasLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "Overlapright(MHz)", out dOverlapright[MeasLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out dlowerLimit[MeasLength]);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out dupperLimit[MeasLength]);
                    MeasLength++;
                }
            }
            ////////////////////
            //parse spec stop/////
            ////////////////////       
            
        }
        protected override void UserCleanup()
        {
            // BandLock is cleared before the board is closed, because UserRun leaves it set after
            // its last sweep.
            mDCboard.BandLock = false;  //unlock the VCO
            mPSA.DirectIOCommands.Clear();            
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// Returns a frequency derived from inputfreq by band, using IF1 1700, IF2 300 and 6800 for
        /// Band4 and Band5; every branch replaces the starting 50. It reads mDCboard, so it needs
        /// the board created in UserSetup.
        /// </summary>
        public decimal InputFreqCalcVCOfreq(decimal inputfreq, string band)
        {
            decimal IF1 = new decimal(1700);
            decimal IF2 = new decimal(300);
            decimal PXAIF2 = new decimal(50);
            decimal LO1Band5 = new decimal(6800);

            // Band names are matched exactly and case-sensitively, so an unmatched name such as
            // band5 in lower case falls to the last branch and gets the Band5 result.
            if (string.Equals(band, "Band0"))
            {
                // Band0 example: 100 gives 100 + 1700 - 300 = 1500, but on Beagle22 hardware an
                // input from 600 to 800 inclusive uses a fixed +260 instead, so 700 gives 960.
                if (mDCboard.IsBealge22HW && inputfreq >= 600 && inputfreq <= 800)
                    PXAIF2 = inputfreq + 260;
                else
                    PXAIF2 = (inputfreq + IF1 - IF2);
            }
            else if (string.Equals(band, "Band1"))
            {
                PXAIF2 = inputfreq + IF2;
            }
            else if (string.Equals(band, "Band2"))
            {
                PXAIF2 = inputfreq - IF2;
            }
            else if (string.Equals(band, "Band3"))
            {
                // Band3 subtracts 1400 in total, so 2000 gives 600.
                PXAIF2 = inputfreq - IF1 + IF2;
            }
            else if (string.Equals(band, "Band4"))
            {
                // Band4 and Band5 both subtract the input from 6800 and differ by 2 * IF2: an
                // input of 5000 gives 1500 in Band4 and 2100 in Band5.
                PXAIF2 = (LO1Band5 - inputfreq - IF2);
            }
            else if (string.Equals(band, "Band5"))
            {
                PXAIF2 = (LO1Band5 - inputfreq + IF2);
            }
            else
            {
                PXAIF2 = (LO1Band5 - inputfreq + IF2);
            }
            
            return PXAIF2;
        }
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            #region Initial
            bool testRepeat = false;            
            bool condRepeat = false;
            bool abortFlag = false;
            int OperationID = OperationNumber;            
            string measresultslog;
            string stringlog;
            double dResultValue;
            
            int pointcount;
            PrimaryOutcome status;

            string state = null;
            string mTestMeas="";
            string incommingFreq = "";
            #endregion            
            
            // The total counts every CSV row, preamp rows included, while the loops below advance
            // the bar once per pair of preamp row and measurement row.
            SetProgressBarTotalSteps(mSubTests.Count);                           
            do
            {               
                status = PrimaryOutcome.Pass;
                testRepeat = false;
                pointcount = 0;
                
                #region P-series Settings
                // Sets zero span at 301 MHz with 1 kHz RBW, preamp gain on, no input attenuation,
                // a -60 dBm reference, RMS averaging with the average detector and single sweeps;
                // the *OPC? reply is read so setup has completed before the board is initialised.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 301 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 0 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 1  kHz");
                mPSA.DirectIOCommands.WriteDevice("POW:GAIN 1");
                mPSA.DirectIOCommands.WriteDevice("POW:ATT 0");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -60 dBm");
                mPSA.DirectIOCommands.WriteDevice("POW:ATT 0");
                mPSA.DirectIOCommands.WriteDevice("POW:GAIN 1");
                mPSA.DirectIOCommands.WriteDevice("AVER:TYPE RMS");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:DETector AVERage");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref state);
                #endregion
          
                // The version is read and the board initialised before the check below, so an
                // unsupported board is still initialised before the Abort is returned.
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0); //driver

                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                if(Register_Analyzer.BoardVersion.Cannon20!=mDCboard.DNCBoardVersion) //driver
                {
                    //hardware version
                    stringlog = String.Format("Only Support Cannon2.0 Test due to different csv");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                    // Returns at once from inside the repeat loop, so no point is measured and the
                    // outcome is Abort.
                    return PrimaryOutcome.Abort;
                }

                sStationName = SystemInformation.ComputerName;
                stringlog = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                stringlog = String.Format("DCNoiseFloor");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);

                #region CSV Header
                stringlog = String.Format("{0,-10}{1,-20}{2,-20}" + "| " + "{3}", "Band", "PA", "Freq", "TestResult" + "  " + "LL" + "        " + "UL" + "           " + "Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                stringlog = String.Format("{0,-10}{1,-20}{2,-20}" + "| " + "{3}", "", "ON=1/OFF=0", "(MHz)", "(dBm/Hz)" + "   " + "(dBm/Hz)" + "  " + "(dBm/Hz)" + "   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                stringlog = String.Format("{0,-10}{1,-20}{2,-20}" + "| " + "{3}", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                #endregion

                #region Measurement
                // Every preamp row x runs every measurement row y, so 2 preamp rows and 3
                // measurement rows give 6 sweeps.
                for (int x = 0; x < dPAstatus.Length; x++)
                {
                    for (int y = 0; y < sMeasurement.Length; y++)
                    {
                        // Once testRepeat is set or an abort is seen, the remaining pairs are
                        // passed over without running, and the outer while starts a new pass only
                        // for testRepeat.
                        if (!testRepeat && !AbortRequested)
                        {
                            int NumberofAverageTimes = 40;
                            #region set test to local
                            mTestMeas = sMeasurement[y];
                            // The int casts truncate the CSV values, so a PA of 1.0 becomes 1 and
                            // any fraction of the attenuation is dropped.
                            int PA = (int)dPAstatus[x];
                            int ATT = (int)dAtt[x];
                            // The sweep is widened by the overlaps: start 2400, stop 2480 and
                            // overlaps of 10 give 2390 to 2490 MHz.
                            double startfreq = (double)(dstartfreq[y] - dOverlapleft[y]);
                            double endfreq = (double)(dstopfreq[y] + dOverlapright[y]);
                            double freqstep = (double)dstepfreq[y];
                            // Limits are lowered by the attenuation in dB, so an LL of -150 with
                            // ATT 10 becomes -160.
                            double LL = dlowerLimit[y] - ATT;
                            double UL = dupperLimit[y] - ATT;
                            #endregion

                            #region cal sweep points
                            // Sets 40 averages per reading; every row uses the same value.
                            string sw1 = String.Format(":SENSe:AVERage:COUNt {0}", NumberofAverageTimes);
                            mPSA.DirectIOCommands.WriteDevice(sw1);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref state);
                            #endregion
                           
                            #region set pre-amp
                           
                            // Only a PA of exactly 1 sets SW_1 and SW_2 to 0; any other value,
                            // including 0, sets them to 1.
                            if (PA == 1)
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
                            #endregion

                            #region set attenuator
                             
                            // Set only for the exact name WLAN80Plus and cleared for every other
                            // row, so the flag does not carry over from one row to the next.
                            if (string.Equals(mTestMeas, "WLAN80Plus"))
                                mDCboard.IsWLAN11ACSpecial = true;
                            else
                                mDCboard.IsWLAN11ACSpecial = false;
                            // The board is first tuned to the centre of the unwidened range, so
                            // 2400 to 2480 gives 2440, with BandLock cleared;
                            // InputFreq_to_Channelswitch is called only here, not at each step.
                            mDCboard.inputfreq = (decimal)(dstartfreq[y] + dstopfreq[y]) / 2;
                            mDCboard.BandLock = false;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                          
                            // AT1 takes the row's attenuation, the same value by which the limits
                            // were lowered, and RfAtten_Write sends it.
                            mDCboard.AT1 = (uint)ATT;
                            mDCboard.RfAtten_Write();
                            
                            System.Threading.Thread.Sleep(10);
           
                            #endregion step sweep frequency   

                            
                            #region the single diff bandwidth measruement
                            // The sweep runs with BandLock set, and each step calls only
                            // InputFreq_to_VCOfreq. freqstep must be positive or the loop never
                            // reaches endfreq; 2390 to 2490 in steps of 10 reads 11 frequencies.
                            mDCboard.BandLock = true;
                            for (double freq = startfreq; freq <= endfreq; freq = freq + freqstep)
                            {
                                if (!testRepeat && !AbortRequested)
                                {
                                    do
                                    {

                                        #region log to databases
                                        mDCboard.inputfreq = (decimal)freq;
                                        mDCboard.InputFreq_to_VCOfreq();
                                        // CFoutputFreq is read after InputFreq_to_VCOfreq has
                                        // recomputed it for this step, and the analyser centre is
                                        // placed 1 MHz above it.
                                        string sw2 = String.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq + 1);
                                        mPSA.DirectIOCommands.WriteDevice(sw2);
                                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        mPSA.DirectIOCommands.ReadDevice(ref state);

                                        #region set pxa start the measurement      
                                        mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                        mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        mPSA.DirectIOCommands.ReadDevice(ref state);
                                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        mPSA.DirectIOCommands.ReadDevice(ref state);               
                                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                        mPSA.DirectIOCommands.ReadDevice(ref incommingFreq);
                                        dResultValue = Convert.ToDouble(incommingFreq);
                                        // The *OPC? sent after averaging is switched off is read
                                        // back, so its reply does not stay queued on the instrument.
                                        mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        mPSA.DirectIOCommands.ReadDevice(ref state);
                                        #endregion

                                        #region Writing the Accumulate_VI
                                        measresultslog = String.Format("{0,-10}{1,-20}{2,-20}" + "| ",
                                        mTestMeas,
                                            PA,
                                            freq
                                        );
                                        #endregion

                                        // pointcount is never advanced in this method, so every
                                        // call reports point 0, and checkFlagsAndPause sees the
                                        // raw reading before the 30 dB correction below.
                                        checkFlagsAndPause(pointcount, dResultValue, "", out condRepeat, out testRepeat, out abortFlag);
                                        if (AbortRequested)
                                            status = PrimaryOutcome.Abort;

                                        // NF report is 30 dB higher
                                        dResultValue = dResultValue - 30;
                                        // A point that will be repeated is not judged; otherwise a
                                        // corrected reading outside the inclusive limits sets
                                        // Fail. For example, a reading of -130 becomes -160 and
                                        // fails against an LL of -155.
                                        if (condRepeat || (dResultValue >= LL && dResultValue <= UL))
                                        {
                                        }
                                        else
                                        {
                                            status = PrimaryOutcome.Fail;                                            
                                        }

                                        #region log CSDM data to CListMgr
                                        stringlog = String.Format("Band(string);Preamp(double);Freq(double)");
                                        stringlog = String.Format("{0};{1};{2}", mTestMeas, PA, freq);
                                        // The reported condition status uses CheckLimits on the
                                        // corrected reading, including a point that is about to be
                                        // repeated.
                                        bool blPass = MiscUtils.CheckLimits(dResultValue, LL, UL);
                                        StatusService.UpdateConditionStatus(this, stringlog, dResultValue, LL, UL, blPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                        #endregion  
                                        #endregion
                                    } while (condRepeat);
                                }
                            }
                            // Advances one step per pair, after the whole frequency sweep,
                            // including a pair whose sweep stopped early.
                            IncrementProgress();
                            #endregion
                        }
                    }

                }  //for (Pre Amp Number)for (the total different bandwidth)                       
                #endregion
            } while (testRepeat);

            // Each pass resets status to Pass, so the value reflects only the last pass, and a
            // later Abort replaces an earlier Fail.
            return status;
        }
    }
}
