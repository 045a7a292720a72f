/*
 * Measures the frequency response of the board's IF path for each row of a CSV table. mMSG
 * supplies a -20 dBm tone at the row's input frequency, mDCboard is tuned for it, and mPSA reads
 * the output peak. UserSetup must run first, because it fetches both instruments and creates
 * mDCboard, which UserRun and UserCleanup both use. For each row, UserRun first measures a
 * reference peak with LO2_PLL_value[0] at its tuned value. It then shifts that entry by each
 * offset from the table and reports each peak, relative to the reference, against the row's
 * limits.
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
	/// Summary description for Cannon20DNCAIFFrequencyResponse.
	/// </summary>
	[CalTestAlgorithmAttribute(808, "Cannon20DNCAIFFrequencyResponse")]
	[DesignerCategory("Code")]
	internal class Cannon20DNCAIFFrequencyResponse : M9430xPretestBase
	{
		/// <summary>
		/// UserSetup fetches the instruments under these same "SA" and "SG" names through
		/// SubmoduleService, so a rename has to change both places.
		/// </summary>
		[Resource(ResourceKind.Instrument, "SA")]
		protected IMXASpectrumAnalyzer mPSA;
		[Resource(ResourceKind.Instrument, "SG")]
		protected IMXGRfSource mMSG;
		/// <summary>
		/// Created in UserSetup and closed in UserCleanup; UserRun loads it with filter numbers and
		/// input frequency before each measurement and reads CFoutputFreq back from it.
		/// </summary>
		protected Register_Analyzer mDCboard;

		public Cannon20DNCAIFFrequencyResponse(System.ComponentModel.IContainer container)
			: base(container)
		{
		}

		public Cannon20DNCAIFFrequencyResponse()
			: base()
		{
		}
		protected override void UserSetup()
		{
			base.UserSetup();
			// If the returned object does not implement the requested interface, the cast throws
			// InvalidCastException here.
			mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
			mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

			mDCboard = new Register_Analyzer();
		}

		/// <summary>
		/// Releases the band lock, resets the source and clears both instruments' I/O before
		/// closing the board. If UserSetup never created mDCboard, the first line throws
		/// NullReferenceException.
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
		/// Chooses one formula by the band that inputfreq (MHz) falls in and combines it with the
		/// first LO2_PLL_value entry. Upper bounds are inclusive, so 1000 takes the first branch
		/// and 2110 the second. Example: 2500 lands in the 2110–3200 branch and returns 2500 minus
		/// that entry.
		/// </summary>
		public double InputfreqCalculateToSACF(double inputfreq, double centerfreq, double sweepfreq)

		{
			double RFoffset = 1700;
			double LOoffset = (double)Register_Analyzer.LO2_PLL_value[0];

			double cf;


			if (inputfreq >= 10 && inputfreq <= 1000)
			{
				// On IsBealge22HW boards, inputs from 600 to 800 use the subtracted form instead
				// of the offset form used for the rest of 10–1000.
				if (mDCboard.IsBealge22HW && inputfreq>=600 && inputfreq<=800)
				{
					cf = LOoffset -inputfreq;
				}
				else
				{
					cf = inputfreq + RFoffset - LOoffset;
				}
			}
			else if (inputfreq > 1000 && inputfreq <= 2110)
			{
				cf = LOoffset - inputfreq;
			}
			else if (inputfreq > 2110 && inputfreq <= 3200)
			{
				cf = inputfreq - LOoffset;
			}
			else if (inputfreq > 3200 && inputfreq <= 3900)
			{
				cf = LOoffset - inputfreq + RFoffset;
			}
			else if (inputfreq > 3900 && inputfreq <= 4500)
			{
				cf = 6800 - inputfreq - LOoffset;
			}
			else if (inputfreq > 4500 && inputfreq <= 6000)
			{
				cf = LOoffset + inputfreq - 6800;
			}
			else
			{
				// Inputs below 10 or above 6000 reach this branch and use the same formula as
				// 4500–6000.
				cf = LOoffset + inputfreq - 6800;
			}
			 
			return cf;
		}

		/// <summary>
		/// Uses the same band split as InputfreqCalculateToSACF but solves for a VCO frequency from
		/// a given IF center, without reading LO state. Example: inputfreq 700 with ifcenterfreq
		/// 300 gives 700 + 1700 − 300 = 2100, or 700 + 260 = 960 on an IsBealge22HW board.
		/// </summary>
		public double InputfreqCalculateToVCOfreq(double inputfreq, double ifcenterfreq)
		{
			double RFoffset = 1700;
			double cf = ifcenterfreq;
			double RFspan = 6800;

			// Returned unchanged when inputfreq is below 10 or above 6000, because no branch
			// matches then.
			double VCOfreq = 50;

			if (inputfreq >= 10 && inputfreq <= 1000)
			{
				if (mDCboard.IsBealge22HW && inputfreq >=600 && inputfreq <= 800)
				{
					VCOfreq = inputfreq + 260;
				}
				else
				{
					VCOfreq = inputfreq + RFoffset - cf;
				}
			}
			else if (inputfreq > 1000 && inputfreq <= 2110)
			{
				VCOfreq = inputfreq + cf;
			}
			else if (inputfreq > 2110 && inputfreq <= 3200)
			{
				VCOfreq = inputfreq - cf;
			}
			else if (inputfreq > 3200 && inputfreq <= 3900)
			{
				VCOfreq = inputfreq - RFoffset + cf;
			}
			else if (inputfreq > 3900 && inputfreq <= 4500)
			{
				VCOfreq = RFspan - inputfreq - cf;
			}
			else if (inputfreq > 4500 && inputfreq <= 6000)
			{
				VCOfreq = RFspan - inputfreq + cf;
			}

			return VCOfreq;
		}
		/// <summary>
		/// Repeats the whole table while any point asks for a retest. mResult is reset to Pass at
		/// the start of each pass, so the returned outcome reflects only the last pass.
		/// </summary>
		public override PrimaryOutcome UserRun(object[] passParameters)
		{

			int TestNumber = OperationNumber;
			double freq;
			int filterNum;
			double release1, release2;
			bool testRepeat = false, condRepeat = false, abortFlag = false;
			string sCommand, sTmp, strXML;
			string result = null;
			double Marker, Marker0;
			int step;
			PrimaryOutcome mResult;
			string resultMarker = "";
			double cf;
			double sacf;
			double startfreq = 300,stopfreq=800;
			double stepfreq;
			bool checkfreq=true;



			//Check Integrity Data

			do
			{
				mResult = PrimaryOutcome.Pass;
				testRepeat = false;
				step = 0;
				// Turning continuous sweep off makes each later :INITiate:IMMediate take one
				// sweep. The *OPC? query and its read hold the run until the analyzer has applied
				// these settings.
				mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
				mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
				mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
				mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
				mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
				mPSA.DirectIOCommands.WriteDevice("*OPC?");
				mPSA.DirectIOCommands.ReadDevice(ref result);

				mMSG.DirectIOCommands.WriteDevice("*RST");
				mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");

				// The version is assigned before Ininitial_Analyzer is called, and it also selects
				// which CSV table is loaded below.
				mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)this.ProductType(0);
				mDCboard.Ininitial_Analyzer();
				mDCboard.ReferenceStateSet();

				sStationName = SystemInformation.ComputerName;
				sTmp = string.Format("TestStation: {0}", sStationName);
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);


				switch (mDCboard.DNCBoardVersion)
				{
					case Register_Analyzer.BoardVersion.Cannon20Production:
						// Cannon20Production boards read their own table from the Cannon20
						// subfolder; every other version shares the default table.
						mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv" + "\\Cannon20\\DCAIFFrequencyResponseCannon20.csv");
						break;
					default:
						mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv" + "\\DCAIFFrequencyResponse.csv");
						break;
				}

				// One key per table row; the progress bar total is set to that row count.
				mSubTests = mDrivingData.GetKeyDataList();
				this.SetProgressBarTotalSteps(mSubTests.Count);
				sTmp = string.Format("DCAIFFrequencyResponse");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);

				string s0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
				sTmp = string.Format(s0, "InputFreq", "FilterNum", "OffSet", "Output", "", "TestResult  LL        UL           Result");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);
				s0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
				sTmp = string.Format(s0, "", "", "", "Level", "", "");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);
				s0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
				sTmp = string.Format(s0, "(MHz)", "", "(MHz)", "(dBm)", "", "(dB)      (dB)     (dB)   ");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);
				s0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
				sTmp = string.Format(s0, "----", "----", "----", "----", "", "-----------------------");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, sTmp);

				for (step = 0; step < mSubTests.Count; step++)
				{
					// Once a point has asked for a retest, or an abort is requested, the remaining
					// rows are skipped and the outer loop decides whether to start over.
					if (!testRepeat && !base.AbortRequested)
					{
						do
						{
							// Cleared first so the inner loop re-runs this row only if a point in
							// this attempt asks for a condition repeat again.
							condRepeat = false;
							//Task:FromSubTest
							mDrivingData.GetData(mSubTests[step].ToString(), "Inputfreq(MHz)", out freq);
							mDrivingData.GetData(mSubTests[step].ToString(), "FilterNum", out filterNum);
							mDrivingData.GetData(mSubTests[step].ToString(), "StartFreq(MHz)", out startfreq);
							mDrivingData.GetData(mSubTests[step].ToString(), "StopFreq(MHz)", out stopfreq);
							mDrivingData.GetData(mSubTests[step].ToString(), "SweepStepFreq(MHz)", out stepfreq);

							mDrivingData.GetData(mSubTests[step].ToString(), "LL(dB)", out release1);
							mDrivingData.GetData(mSubTests[step].ToString(), "UL(dB)", out release2);
							//Set MSG/MXG Output frequency
							sCommand = String.Format(":SOURce:FREQuency:CW {0} MHz", freq);
							mMSG.DirectIOCommands.WriteDevice(sCommand);
							sCommand = String.Format(":SOURce:POWer:AMPLitude {0} dBm", -20);
							mMSG.DirectIOCommands.WriteDevice(sCommand);


							//calculate freq to IFfreq 

							mDCboard.BandLock = false;
							// Both filter selections get the same filter number from the row.
							mDCboard.IF_SEL_1_2_Num = filterNum;
							mDCboard.IF_SEL_3_4_Num = filterNum;
						
							//calculate to Filter
							mDCboard.RfAtten_Write();

							// inputfreq must be set before the conversion calls, which run in this
							// order. CFoutputFreq is read right after them as the analyzer center.
							mDCboard.inputfreq = (decimal)freq;
							mDCboard.InputFreq_to_VCOfreq();
							mDCboard.VCOfreq_to_AT2();
							mDCboard.InputFreq_to_Channelswitch();


							System.Threading.Thread.Sleep(10);
							//Tune Spec freq
							sCommand = String.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
							mPSA.DirectIOCommands.WriteDevice(sCommand);
							mPSA.DirectIOCommands.WriteDevice("*OPC?");
							mPSA.DirectIOCommands.ReadDevice(ref result);

							//Read LO freq
							mDCboard.BandLock = true;

							// LO2_PLL_value is static on Register_Analyzer, so this value is
							// shared by every instance. The tuned value is saved here, raised by
							// 0.2 to see which way the output moves, and then restored.
							double LO = (double)Register_Analyzer.LO2_PLL_value[0];
							Register_Analyzer.LO2_PLL_value[0] = (decimal)(LO + 0.2);
							mDCboard.LO2_PLL_Output_set();
							System.Threading.Thread.Sleep(100);

							mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
							mPSA.DirectIOCommands.WriteDevice("*OPC?");
							mPSA.DirectIOCommands.ReadDevice(ref result);
							//Set PSA peak marker
							mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
							mPSA.DirectIOCommands.WriteDevice("*OPC?");
							mPSA.DirectIOCommands.ReadDevice(ref result);
							mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
							mPSA.DirectIOCommands.ReadDevice(ref resultMarker);
							Marker = Convert.ToDouble(resultMarker);

							// A peak below -60 dBm is treated as a missing input, and the run ends
							// with an exception instead of a result.
							if (Marker < -60)
							{
								throw new System.Exception("No signal input,please check");
							}
							mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:X?");
							mPSA.DirectIOCommands.ReadDevice(ref resultMarker);
							Marker = Convert.ToDouble(resultMarker);
							// X? returns Hz, hence the division by 1e6. If raising the LO moved
							// the peak below CFoutputFreq, checkfreq is false and the sweep moves
							// the analyzer center down by each offset; otherwise it moves up.
							// Example: with center 300 and peak 299.8, an offset of 50 is measured
							// at 250 MHz.
							if (Marker/1e6 < mDCboard.CFoutputFreq)
								checkfreq = false;
							else
								checkfreq = true;

							// With the LO back at its tuned value, this sweep's peak becomes
							// Marker0, the reference for every offset of this row.
							Register_Analyzer.LO2_PLL_value[0] = (decimal)LO;
							mDCboard.LO2_PLL_Output_set();
							System.Threading.Thread.Sleep(10);

							mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
							mPSA.DirectIOCommands.WriteDevice("*OPC?");
							mPSA.DirectIOCommands.ReadDevice(ref result);
							//Set PSA peak marker
							mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
							mPSA.DirectIOCommands.WriteDevice("*OPC?");
							mPSA.DirectIOCommands.ReadDevice(ref result);
							mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
							mPSA.DirectIOCommands.ReadDevice(ref resultMarker);
							Marker0 = Convert.ToDouble(resultMarker);
							sTmp = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", freq, filterNum, "0",Marker0, "");
							strXML = string.Format("inputfreq(double);filternum(string);sweepfreq(double);Marker(double)");
							strXML = string.Format("{0};Filter{1};{2};{3:F3}", freq, filterNum, "0", Marker0);
							// The reference point is logged at offset 0 and reported with a
							// relative value of 0 against the row limits.
							bool limitResult = MiscUtils.CheckLimits(0, release1, release2);
							StatusService.UpdateConditionStatus(this, strXML, 0, release1, release2, limitResult ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
							// Offsets run from StartFreq to StopFreq inclusive in SweepStepFreq
							// steps; for example, 300 to 800 in steps of 100 gives six points.
							// Offset 0 is skipped because the reference already covers it.
							for (cf = startfreq; cf <= stopfreq; cf = cf + stepfreq)
							{
								if (cf == 0)
								{
									continue;
								}
								// Each offset is applied to the saved LO rather than added to the
								// previous point, so the points do not accumulate.
								Register_Analyzer.LO2_PLL_value[0] = (decimal)(LO + cf);
								mDCboard.LO2_PLL_Output_set();
								System.Threading.Thread.Sleep(10);
								//change for the DNC measurement in band5. 
								if (checkfreq)
									sacf = mDCboard.CFoutputFreq + cf;
								else
									sacf = mDCboard.CFoutputFreq - cf;

								sCommand = String.Format(":SENSe:FREQuency:CENTer {0} MHz", sacf);
								mPSA.DirectIOCommands.WriteDevice(sCommand);
								mPSA.DirectIOCommands.WriteDevice("*OPC?");
								mPSA.DirectIOCommands.ReadDevice(ref result);

								mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
								mPSA.DirectIOCommands.WriteDevice("*OPC?");
								mPSA.DirectIOCommands.ReadDevice(ref result);
								//Set PSA peak marker
								mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
								mPSA.DirectIOCommands.WriteDevice("*OPC?");
								mPSA.DirectIOCommands.ReadDevice(ref result);
								mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
								mPSA.DirectIOCommands.ReadDevice(ref resultMarker);
								Marker = Convert.ToDouble(resultMarker);

								s0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ";
								sTmp = string.Format(s0, freq, filterNum, cf, Marker, "");

								// Converted to a level relative to Marker0: a -26.5 dBm peak
								// against a -25.0 dBm reference gives -1.5 dB, and that is the
								// value the limits test.
								Marker = Marker - Marker0;
								bool pointCondRepeat, pointTestRepeat, pointAbortFlag;
								checkFlagsAndPause(step, Marker, "", out pointCondRepeat, out pointTestRepeat, out pointAbortFlag);
								// The flags are ORed so that a repeat or abort asked for by any
								// point in the sweep survives later points that do not ask for it.
								condRepeat |= pointCondRepeat;
								testRepeat |= pointTestRepeat;
								abortFlag |= pointAbortFlag;

								if (AbortRequested)
									mResult = PrimaryOutcome.Abort;
								if( Marker >= release1 && Marker <= release2)
								{
								}
								else
								{
									mResult = PrimaryOutcome.Fail;
								}

								strXML = string.Format("inputfreq(double);filternum(string);sweepfreq(double);Marker(double)");
								// The condition text carries the absolute peak level parsed from
								// resultMarker, while the reported value and the limit check use
								// the relative Marker.
								strXML = string.Format("{0};Filter{1};{2};{3:F3}", freq, filterNum, cf, Convert.ToDouble(resultMarker));
								limitResult = MiscUtils.CheckLimits(Marker, release1, release2);
								StatusService.UpdateConditionStatus(this, strXML, Marker, release1, release2, limitResult ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
							}
						}
						while (condRepeat);
					}
				}
				// 迭代完成之后无条件需要判断是否需要进行重测.
				base.IncrementProgress();
			} while (testRepeat);

			return mResult;
		}

		/// <summary>
		/// Static initializers run in textual order, so latchList exists before latchValues reads
		/// its Length, which is zero. Swapping the two lines would make that read throw.
		/// </summary>
		private static string[] latchList = new string[0];
		private static uint[] latchValues = new uint[latchList.Length];
	}
}
