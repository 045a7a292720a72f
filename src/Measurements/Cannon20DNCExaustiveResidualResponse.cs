/*
 * Scans for residual spurs at the board output; this class drives no signal source. For each CSV
 * row, it steps mDCboard's input frequency across a range and, at each step, checks the absolute
 * level of the highest peak mPSA finds in the row's window against the row's limits. UserSetup
 * must run first, because it fetches the analyzer, creates mDCboard and loads the fixed table that
 * UserRun walks. UserCleanup clears the analyzer and closes the board. Board version decides which
 * rows and points are measured, and checkFlagsAndPause can send the whole table round again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.TMFramework.TestProcessor;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.InstrumentIO;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.CalTestCommon;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;

using Agilent.Etms.Common;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Downconverter;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
	/// <summary>
	/// Summary description for Cannon20DNCExaustiveResidualResponse.
	/// </summary>
    [CalTestAlgorithmAttribute(816, "Cannon20DNCExaustiveResidualResponse")]
	[DesignerCategory("Code")]
    internal class Cannon20DNCExaustiveResidualResponse : M9430xPretestBase
	{
		/// <summary>
		/// Only the analyzer is declared as a resource here; UserSetup fetches it under the same
		/// "SA" name.
		/// </summary>
		[Resource(ResourceKind.Instrument, "SA")]
		protected IMXASpectrumAnalyzer mPSA;
        protected Register_Analyzer mDCboard;
        /// <summary>
        /// The analyzer start and stop (MHz) of the current row, refreshed from each row before the
        /// first point uses them.
        /// </summary>
        protected double PSAstartfreq;
        protected double PSAstopfreq;

        public Cannon20DNCExaustiveResidualResponse(System.ComponentModel.IContainer container)
            : base(container)
		{
		}

        public Cannon20DNCExaustiveResidualResponse()
            : base()
		{
		}
		protected override void UserSetup()
		{
			base.UserSetup();

			mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            // Allows each I/O call, including the *OPC? waits that follow FFT sweeps, up to 60000
            // ms.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;
            mDCboard = new Register_Analyzer();
            // The table path is fixed to the Cannon20 file whatever the board version; rows that
            // need a production board are filtered out in UserRun instead.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv" + "\\Cannon20\\DCExaustiveResidualResponseCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
		}

		protected override void UserCleanup()
		{
			mPSA.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
			base.UserCleanup();
		}
        public override PrimaryOutcome UserRun(object[] passParameters)
		{

			int TestNumber = OperationNumber;
            double freq;
			int filterNum;
			double release1, release2;
			bool testRepeat = false, condRepeat = false, abortFlag = false;
			string sCommand, sTmp,strXML;
			string result = null, resultMarker = "";
			double Marker;
            double sweepspan;
            double stepsize, PSARBW;
            int step;
            PrimaryOutcome mResult;
            double Mark;
            string Band;
            // Set once before the retest loop, while IncrementProgress runs once for each
            // completed row of each pass.
            base.SetProgressBarTotalSteps(mSubTests.Count);

			//Check Integrity Data

			do
			{
                mResult = PrimaryOutcome.Pass;
				testRepeat = false;
                step = 0;
				// Applied once per pass: preset, external frequency reference, 0 dB input
				// attenuation, gain setting 1 and single sweep, followed by *OPC? so the settings
				// take effect before anything else is sent.
				mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 5 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 100  kHz");
				mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                mPSA.DirectIOCommands.WriteDevice("POW:ATT 0");
                mPSA.DirectIOCommands.WriteDevice("POW:GAIN 1");
				mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
				mPSA.DirectIOCommands.WriteDevice("*OPC?");
				mPSA.DirectIOCommands.ReadDevice(ref result);

                // Both board flags come from the base class before Ininitial_Analyzer is called.
                // DNCBoardVersion also drives the filter and band checks below.
                mDCboard.IsBealge22HW = this.IsBealge22HW(0);
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)this.ProductType(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();
                sStationName = SystemInformation.ComputerName;
                sTmp = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);


                sTmp = string.Format("DCExaustiveResidualResponse");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);
                string s0 = "{0,-20}{1,-20}{2,-10}| {3}";
                sTmp = string.Format(s0, "RF", "Spur", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);
                s0 = "{0,-20}{1,-20}{2,-10}| {3}";
                sTmp = string.Format(s0, "Freq", "Freq", "", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);
                s0 = "{0,-20}{1,-20}{2,-10}| {3}";
                sTmp = string.Format(s0, "(MHz)", "(MHz)", "", "(dBc)      (dBc)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);
                s0 = "{0,-20}{1,-20}{2,-10}| {3}";
                sTmp = string.Format(s0, "----", "----", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);

                // These settings are shared by all rows: average count 5, max-hold trace and FFT
                // sweeps 40000 kHz wide. The 300 MHz center and 160 MHz span are replaced at each
                // point by the row's start and stop.
                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                mPSA.DirectIOCommands.WriteDevice(":TRAC:MODE MAXH");
                sCommand = String.Format(":SENSe:FREQuency:CENTer {0} MHz", 300);
                mPSA.DirectIOCommands.WriteDevice(sCommand);
                sCommand = String.Format(":SENSe:FREQuency:Span {0} MHz", 160);
                mPSA.DirectIOCommands.WriteDevice(sCommand);
                sCommand = String.Format(":SENSe:BANDwidth:RESolution {0} kHz", 1);
                mPSA.DirectIOCommands.WriteDevice(sCommand);

                sCommand = "SWE:TYPE FFT";
                mPSA.DirectIOCommands.WriteDevice(sCommand);

                sCommand = String.Format("SWE:FFT:WIDT {0} kHz", 40000);
                mPSA.DirectIOCommands.WriteDevice(sCommand);
                for (step = 0; step < mSubTests.Count; step++)
                {
                    //Task:FromSubTest
                    mDrivingData.GetData(mSubTests[step].ToString(), "Meas", out Band);
                    mDrivingData.GetData(mSubTests[step].ToString(), "StartFreq(MHz)", out freq);
                    mDrivingData.GetData(mSubTests[step].ToString(), "StopFreq(MHz)", out sweepspan);
                    mDrivingData.GetData(mSubTests[step].ToString(), "FreqStep(MHz)", out stepsize);
                    mDrivingData.GetData(mSubTests[step].ToString(), "PSAStartFreq(MHz)", out PSAstartfreq);
                    mDrivingData.GetData(mSubTests[step].ToString(), "PSAStopFreq(MHz)", out PSAstopfreq);
                    mDrivingData.GetData(mSubTests[step].ToString(), "PSARBW(KHz)", out PSARBW);
                    mDrivingData.GetData(mSubTests[step].ToString(), "LL(dB)", out release1);
                    mDrivingData.GetData(mSubTests[step].ToString(), "UL(dB)", out release2);
                    mDrivingData.GetData(mSubTests[step].ToString(), "AIFFilterNum", out filterNum);

					//Set AIF Filter
                    if (filterNum == 3 && mDCboard.DNCBoardVersion != Register_Analyzer.BoardVersion.Cannon20Production)
                        continue;
                    mDCboard.IF_SEL_1_2_Num = filterNum;
                    mDCboard.IF_SEL_3_4_Num = filterNum;
                    mDCboard.RfAtten_Write();

                    System.Threading.Thread.Sleep(10);
                    // freq starts at the row's StartFreq and advances by FreqStep up to StopFreq
                    // inclusive; for example, 100 to 130 in steps of 10 gives four points.
                    for (; freq <= sweepspan; freq = freq + stepsize)
                    {
                        mDCboard.inputfreq = (decimal)freq;
                        mDCboard.InputFreq_to_VCOfreq();
                        mDCboard.InputFreq_to_Channelswitch();
                        System.Threading.Thread.Sleep(10);

                        // A continue inside the switch applies to the enclosing for loop, so an
                        // EVBoard Band6 row tunes each point but measures none. On Cannon20EVT,
                        // IsWLAN11ACSpecial is true only for Band6 rows, and it is set after the
                        // conversion calls above.
                        switch (mDCboard.DNCBoardVersion)
                        {
                            case Register_Analyzer.BoardVersion.EVBoard:
                                if (string.Equals(Band, "Band6"))
                                    continue;
                                break;
                            case Register_Analyzer.BoardVersion.Cannon20EVT:
                                if (string.Equals(Band, "Band6"))
                                    mDCboard.IsWLAN11ACSpecial = true;
                                else
                                    mDCboard.IsWLAN11ACSpecial = false;
                                break;
                            case Register_Analyzer.BoardVersion.Cannon20Production:
                                break;
                        }

                        // The window and RBW come from the row, so each point of a row scans the
                        // same analyzer span.
                        sCommand = String.Format("SENS:FREQ:START {0} MHz", PSAstartfreq);
                        mPSA.DirectIOCommands.WriteDevice(sCommand);
                        sCommand = String.Format("SENS:FREQ:STOP {0} MHz", PSAstopfreq);
                        mPSA.DirectIOCommands.WriteDevice(sCommand);
                        sCommand = String.Format(":SENSe:BANDwidth:RESolution {0} kHz", PSARBW);
                        mPSA.DirectIOCommands.WriteDevice(sCommand);

                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref result);
                        // After a retest request or an abort, later points still retune the board
                        // but are not measured, and the outer loop then decides whether to repeat
                        // the table.
                        if (!testRepeat && !base.AbortRequested)
                        {
                            do
                            {

                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref result);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref result);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref resultMarker);

                                // Marker is the absolute peak level and is checked against the
                                // limits directly, with no reference subtracted. Mark is the peak
                                // position in Hz, logged in MHz.
                                Marker = Convert.ToDouble(resultMarker);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:X?");
                                mPSA.DirectIOCommands.ReadDevice(ref resultMarker);
                                Mark = Convert.ToDouble(resultMarker);
                                s0 = "{0,-10}{1,-20}{2,-20:F3}{3,-10}| ";
                                sTmp = string.Format(s0, Band, freq, Convert.ToDouble(Mark/1e6), "");

                                if (Marker >= release1 && Marker <= release2)
                                {
                                }
                                else
                                {
                                    mResult = PrimaryOutcome.Fail;
                                }

                                strXML = string.Format("Band(string);AIFFilter(int);RFFreq(double);SpurFreq(double)");
                                strXML = string.Format("{0};{1};{2};{3}", Band, filterNum, freq, Convert.ToDouble(Mark / 1e6));
                                bool limitResult = MiscUtils.CheckLimits(Marker, release1, release2);
                                StatusService.UpdateConditionStatus(this, strXML, Marker, release1, release2, limitResult ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);


                                // The flags are assigned straight from this point, so each point's
                                // answer replaces the previous one. A condition repeat re-sweeps
                                // the same point without retuning the board.
                                checkFlagsAndPause(step, Marker, "", out condRepeat, out testRepeat, out abortFlag);

                                if (AbortRequested)
                                   mResult = PrimaryOutcome.Abort;
                            }
                            while (condRepeat);
                        }
                    }
                    base.IncrementProgress();
                }
				// 迭代完成之后无条件需要判断是否需要进行重测.
			} while (testRepeat);
            
            return mResult;
		}

		/// <summary>
		/// Static initializers run in textual order, so latchList is assigned before latchValues
		/// takes its zero Length.
		/// </summary>
		private static string[] latchList = new string[0];
		private static uint[] latchValues = new uint[latchList.Length];
	}
}
