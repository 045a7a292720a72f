/*
 * Measures input-related spurs on a downconverter board, using a spectrum analyzer ("SA") and an
 * RF source ("SG"). UserSetup must run before UserRun, because it fetches both instruments and
 * creates the board register object. For each row of a CSV chosen by board version, UserRun sweeps
 * an input frequency. At each point it tunes the board, reads the carrier level at the board's
 * output frequency, switches the marker to delta mode, and moves the source to a spur frequency
 * computed by calculatesourcefreq from the board's LO values and the row's seven mode numbers.
 * Results go to the log and the status service, and one out-of-limit point fails the run.
 */
#region Using directives
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Agilent.CalTest.ModuleCommon;   

using Agilent.CalTest.Modules.M9430xPretest;

using Agilent.TMDeveloper.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

using Agilent.NPIM943X.Downconverter;
using Agilent.SAFaultDetectives.TestLib;
using System.Threading;
#endregion

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Framework-registered algorithm whose outcome is Fail if any swept point's delta reading
    /// falls outside that CSV row's limits; the operator can repeat a single point or the whole
    /// test.
    /// </summary>
    [DesignerCategory("Code")] 
	[CalTestAlgorithmAttribute (810, "Cannon20DNCInputRelatedSpurs",OperationTypeEnum.Manual,OperationRecoverTypeEnum.Recoverable)]
	internal class Cannon20DNCInputRelatedSpurs : M9430xPretestBase
	{
        #region Private constant data
        /// <summary>
        /// Declared as the "SA" instrument resource and fetched again in UserSetup, so it is valid
        /// only after setup.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;
        /// <summary>
        /// Created in UserSetup and closed in UserCleanup; its output frequency and static LO
        /// tables feed both the analyzer tuning and the spur frequency calculation.
        /// </summary>
        protected Register_Analyzer mDCboard;

        /// <summary>
        /// Static initializers run in textual order, so latchList exists before latchValues reads
        /// its length; both arrays have length zero.
        /// </summary>
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion		
		
        public Cannon20DNCInputRelatedSpurs(IContainer container)
            : base(container)
        {
        }

        public Cannon20DNCInputRelatedSpurs()
            : base()
        {
            
        }     
        
		/// <summary>
		/// The UserSetup method is a framework method that is called immediately before
		/// the first invocation of the Run method during a test program execution.
		/// Any per-execution initializations should occur in this call.
		/// </summary>
		protected override void UserSetup()
		{
            // Base setup runs first, before the instruments are looked up.
            base.UserSetup();
            // Get Reference to Submodule
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            // A new board object is made on every setup; UserCleanup releases it with
            // Close_Analyzer.
            mDCboard = new Register_Analyzer();

		}

		/// <summary>
		/// The UserCleanup method is a framework method that is invoked at the 
		/// concluding stage of an User-Mode execution event. Every invocation
		/// of the UserMode should have a corresponding UserCleanup call. This
		/// allows developers to properly configure and close any established
		/// communications or to store any state information for future 
		/// executions of the module.
		/// </summary>
		protected override void UserCleanup()
		{
            // Resets the source, then clears both instruments' I/O before the board is closed and
            // the base cleanup runs last.
            mMSG.DirectIOCommands.WriteDevice("*RST");

            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();


            mDCboard.Close_Analyzer();
            base.UserCleanup();
		}

        /// <summary>
        /// Inverts a three-stage mixing chain to find the source frequency that lands on the
        /// board's RF output: RF = m6*(D2*m5 + m4*(vco*m3 + m2*(D*m1 + m0*S))). For example, with
        /// RF 300, D 6800, D2 1700, vco 5000 and modes [1,-1,1,-1,1,0,1]: 300 - 0 = 300, 300 + 5000
        /// = 5300, 5300 + 6800 = 12100, so S = 12100.
        /// </summary>
        protected double calculatesourcefreq(double vcofreq, int[] mode_number)
        {
            //Calibrator board parameter for calculate the signal source freq
            double DCinputfreq = 6800;
            double DCinputfreq2 = 1700;
            double RFfreq = 300;
            double Sourcefreq = 10;

            // The board's current output frequency, the same value UserRun tunes the analyzer
            // center to, so this must follow the board tuning calls for the point.
            RFfreq = mDCboard.CFoutputFreq;

            // Both first-stage terms come from LO1_value[0]; if it is 3400, DCinputfreq is 6800
            // and DCinputfreq2 is 1700.
            DCinputfreq = (double)Register_Analyzer.LO1_value[0] * 2;
            DCinputfreq2 = (double)Register_Analyzer.LO1_value[0] / 2;


            // A zero in element 0, 2 or 4 throws instead of returning, which stops the run for
            // that row.
            if ((mode_number[4] != 0) && (mode_number[2] != 0) && (mode_number[0] != 0))

                Sourcefreq = ((((RFfreq / mode_number[6] - DCinputfreq2 * mode_number[5]) / mode_number[4] - vcofreq * mode_number[3]) / mode_number[2] - DCinputfreq * mode_number[1]) / mode_number[0]);

            else    //this case is the band may be wrong, so need to review the mode_number.
                throw new Exception("Input related spur mode error, please check if mode can be used to calcualte the signal source freq");
            return Sourcefreq;
        }

        /// <summary>
        /// The outer loop reruns the whole test while testRepeat is set, re-presetting the
        /// instruments and re-reading the board version and CSV on every pass.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool testRepeat = false;
            bool abortFlag = false;

            int iOperationNumber = OperationNumber;
            string meastopass;
            string tempstr;
            string MyStatus;
            double sig_amptd;
            double cwinput_amptd;
            double sourcerefer_freq;
            int sRun;
            // Holds the seven CSV mode columns in chain order; the indexes match the factors used
            // in calculatesourcefreq.
            int[] mode_number=new int[7];
            Agilent.TMFramework.ComponentModel.PrimaryOutcome isPass;


            string tempstr2;
            string sMod;
            string powerstatus = "";
            double freq_lo;
            double freq_hi;
            double freq_step;
            double LowerLimit;
            double UpperLimit;

            string bandtype;
            bool inoutMode;

            tempstr = null;


            do
            {
                // Each whole-test pass starts from Pass, so failures from a pass the operator
                // chose to repeat are discarded.
                isPass = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Pass;
                testRepeat = false;
                sRun = 0;
                //Preset PSA
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                // The analyzer locks to an external reference; the 1 MHz span around the center is
                // where the marker peak search is done.
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // Reading the *OPC? reply blocks until the preceding settings finish; the reply is
                // discarded in tempstr.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref tempstr);

                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                // The source level is fixed at -15 dBm for both the carrier and the spur
                // measurement.
                tempstr2 = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -15);
                mMSG.DirectIOCommands.WriteDevice(tempstr2);
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref tempstr);

                mDCboard.IsBealge22HW = IsBealge22HW(0);

                // The board version, cast from ProductType(0), selects LO tuning mode, the CSV
                // file and the per-row handling below.
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                if (mDCboard.DNCBoardVersion == Register_Analyzer.BoardVersion.Cannon20)
                    mDCboard.LOTuningMode = true;

                // Cannon20 reads its CSV from a subfolder named after the board, and Beagle22 and
                // all other versions read from the csv folder itself.
                switch (mDCboard.DNCBoardVersion)
                {
                    case Register_Analyzer.BoardVersion.Cannon20:
                        mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" +
                                       "Cannon20"  + "\\" +
                                       "DCInputRelatedSpursCannon20.csv");
                        break;

                    case Register_Analyzer.BoardVersion.Beagle22:
                        mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" +
                                       "DCInputRelatedSpursBeagle22.csv");
                        break;

                    default:
                        mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" +
                                       "DCInputRelatedSpurs.csv");
                        break;
                }

                // One key per CSV row; the progress bar total is the row count, and progress
                // advances once per row.
                mSubTests = mDrivingData.GetKeyDataList();

                SetProgressBarTotalSteps(mSubTests.Count);

                sStationName = SystemInformation.ComputerName;
                meastopass = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ResultData, meastopass);

                meastopass = string.Format("DCInputRelatedSpurs");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ResultData, meastopass);


                // The seven mode numbers are later written 3 characters wide each, 21 in all,
                // which matches the width of the Nmode column.
                meastopass = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Band", "Nmode", "RF", "CWInput", "DCAIF", "Signal", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ResultData, meastopass);
                meastopass = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "N1~N7", "Freq", "Freq", "ATT", "Level", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ResultData, meastopass);
                meastopass = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "", "(MHz)", "(MHz)", "(dB)", "(dBm)", "(dBc)      (dBc)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ResultData, meastopass);
                meastopass = string.Format("{0,-10}{1,-21}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ResultData, meastopass);


                for (int iCurrentSubTest = 0; iCurrentSubTest < mSubTests.Count; iCurrentSubTest++)
                {
                    //Load setup data
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "Meas", out sMod);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "1Mix_Input", out mode_number[0]);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "1LO_Input", out mode_number[1]);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "1Mix_Output", out mode_number[2]);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "2LO_Input", out mode_number[3]);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "2Mix_Output", out mode_number[4]);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "3LO_Input", out mode_number[5]);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "3Mix_Output", out mode_number[6]);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "StartFreq(MHz)", out freq_lo);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "StopFreq(MHz)", out freq_hi);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "FreqStep(MHz)", out freq_step);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "SGFreq(MHz)", out sourcerefer_freq);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "LL(dB)", out LowerLimit);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "UL(dB)", out UpperLimit);
                    mDrivingData.GetData(mSubTests[iCurrentSubTest].ToString(), "Bandwith In/Out", out bandtype);

                    // Cannon20 and Beagle22 set the WLAN flag only when the Meas column is exactly
                    // "WLAN80Plus". Other boards force a 1 MHz step, and "Special" collapses the
                    // sweep to the start frequency alone.
                    switch (mDCboard.DNCBoardVersion)
                    {
                        case Register_Analyzer.BoardVersion.Cannon20:
                        case Register_Analyzer.BoardVersion.Beagle22:
                            if (string.Equals(sMod, "WLAN80Plus"))
                                mDCboard.IsWLAN11ACSpecial = true;
                            else
                                mDCboard.IsWLAN11ACSpecial = false;

                            sourcerefer_freq = 10;
                            break;
                      
                        default:
                            if (string.Equals(sMod, "Special"))
                                freq_hi = freq_lo;
                            freq_step = 1;
                            break;
                    }

                    // The sweep is inclusive: start 100, stop 102, step 1 tests 100, 101 and 102.
                    // The step must be positive or the loop never ends.
                    for (double freqTest = freq_lo; freqTest <= freq_hi; freqTest = freqTest + freq_step)
                    {
                        // Once a whole-test repeat or an abort is requested, the remaining points
                        // and rows are skipped without measuring; the outer loop then decides
                        // whether to restart.
                        if ((!testRepeat) && !(AbortRequested))
                        {
                            // Measures the same point again while the operator asks for a repeat.
                            do
                            {
                                // The board is tuned from the input frequency, converted to
                                // decimal, before its output frequency is read for the analyzer.
                                // The 10 ms pause lets it settle.
                                mDCboard.inputfreq = (decimal)freqTest;
                                mDCboard.InputFreq_to_VCOfreq();
                                mDCboard.InputFreq_to_Channelswitch();
                                System.Threading.Thread.Sleep(10);

                                tempstr2 = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                                mPSA.DirectIOCommands.WriteDevice(tempstr2);
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref tempstr);

                                // The source first sits on the test frequency itself, so this
                                // sweep measures the carrier.
                                tempstr2 = string.Format(":SOURce:FREQuency:CW {0} MHz", (double)freqTest);
                                mMSG.DirectIOCommands.WriteDevice(tempstr2);
                                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                                mMSG.DirectIOCommands.ReadDevice(ref tempstr);

                                // Turning marker mode off clears the delta mode left by the
                                // previous point, so the carrier is read as an absolute level.
                                mPSA.DirectIOCommands.WriteDevice(":CALC:MARK:MODE OFF");
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref tempstr);

                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");   //search the Markerl
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref tempstr);

                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");         //comman the readdata for CWInput
                                mPSA.DirectIOCommands.ReadDevice(ref powerstatus);       //Read for CWInput

                                cwinput_amptd = Convert.ToDouble(powerstatus);
                                // With delta mode on, the next marker reading is relative to the
                                // carrier just measured, which is why the limits are in dBc.
                                mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE DELT");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref tempstr);


                                // The spur source frequency uses the second LO value set by this
                                // point's tuning, so it must follow the tuning calls.
                                sourcerefer_freq = calculatesourcefreq((double)Register_Analyzer.LO2_PLL_value[0], mode_number);

                                tempstr2 = string.Format(":SOURce:FREQuency:CW {0} MHz", (double)sourcerefer_freq);
                                mMSG.DirectIOCommands.WriteDevice(tempstr2);
                                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                                mMSG.DirectIOCommands.ReadDevice(ref tempstr);

                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref tempstr);

                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");   //search the Markerl
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref tempstr);

                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");         //comman the readdata
                                mPSA.DirectIOCommands.ReadDevice(ref powerstatus);                   //Read for MyStatus

                                // The delta reading in dB relative to the carrier; this is the
                                // value tested against LL and UL.
                                sig_amptd = Convert.ToDouble(powerstatus);
                                meastopass = string.Format("{0,-10}{1,-3}{2,-3}{3,-3}{4,-3}{5,-3}{6,-3}{7,-3}{8,-10}{9,-10:F6}| "
                        , sMod, mode_number[0], mode_number[1], mode_number[2], mode_number[3], mode_number[4], mode_number[5], mode_number[6], freqTest, sourcerefer_freq);

                                // The three outputs drive the point-repeat loop, the whole-test
                                // repeat and the skip of later points.
                                checkFlagsAndPause(iCurrentSubTest, sig_amptd, "", out condRepeat, out testRepeat, out abortFlag);

                                // Abort can still be replaced by Fail in the same step if the
                                // point is out of limits.
                                if (AbortRequested)
                                    isPass = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Abort;

                                // An out-of-limit point fails the board unless the operator asks
                                // to measure it again; then only its last measurement counts.
                                // Nothing later sets it back to Pass within this retry-all pass.
                                // The bounds are inclusive on both ends.
                                if (!condRepeat && !((sig_amptd >= LowerLimit) && (sig_amptd <= UpperLimit)))
                                {
                                    isPass = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Fail;  //when any one is failed, means board is failed.
                                }

                                MyStatus = string.Format("Band(string);RFfreq(double);SGfreq(double);Signal(double)");
                                // The semicolon-separated status key records the band, the
                                // bandwidth type, the seven modes, the test frequency, the spur
                                // source frequency (6 decimals) and the absolute carrier level (2
                                // decimals).
                                MyStatus = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10:F6};{11:F2}    "
                                   , sMod, bandtype, mode_number[0], mode_number[1], mode_number[2], mode_number[3], mode_number[4], mode_number[5], mode_number[6], freqTest, sourcerefer_freq, cwinput_amptd);
                                
                                // The per-point status comes from CheckLimits, separately from the
                                // outcome check above.
                                inoutMode = MiscUtils.CheckLimits(sig_amptd, LowerLimit, UpperLimit);

                                StatusService.UpdateConditionStatus(
                                    this,
                                    MyStatus,
                                    sig_amptd,
                                    LowerLimit,
                                    UpperLimit,
                                    (inoutMode == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                            } while ((condRepeat));
                        }
                    }
                    // Progress advances once per CSV row, whatever the number of swept points or
                    // repeats.
                    IncrementProgress();
                }
            } while ((testRepeat));

            // Returns the outcome of the last whole-test pass only.
            return isPass;
        }			
	}
	
}
