using System;
using Agilent.CalTest.ModuleCommon;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Source;
using System.Collections.Generic;
using Agilent.TMDeveloper.ComponentModel.Common;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils.LogManager;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.ModularInstruments.Common.IO;
using System.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.ModularInstruments.Interactive;
using Agilent.ObtPhysics.ModuleDriver.Common.Calibration.Correction;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.MBTS.TradFlow.Common;
using Agilent.NPIM943X.ModSource_CSharp;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
	/// <summary>
	/// Description of a measurement test method.
	/// </summary>
	[CalTestAlgorithmAttribute(508, "BBG_IQ_OutputLevelTest", OperationTypeEnum.Adjust, OperationRecoverTypeEnum.Stop)]
	[DesignerCategory("Code")]

	internal class BBG_IQ_OutputLevelTest : M9430xPretestBase
	{
		protected SourceModule mSource;
		protected IMXGRfSource mScope;
		protected VisaSession	  mVisaSession			= new VisaSession();
		
		//constructor
		public BBG_IQ_OutputLevelTest(System.ComponentModel.IContainer container) : base(container)
		{
		}
		
		public BBG_IQ_OutputLevelTest()
		{
		}
		
		#region user-specified setup and cleanup
		/// <summary>
		/// A user defined setup function, called once per session of the sequencer.
		/// Programmers should add code using this function to open sessions to instruments.
		/// </summary>
		protected override void UserSetup()
		{
			base.UserSetup();

			mScope = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "Scope", typeof(IMXGRfSource),
			                                                          true);

			// The host file is read only for its first row's VisaAddress and is then cleared, so
			// mDrivingData and mSubTests can be reloaded below with this test's own limits file.
			mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBGHostverification.csv");
			mSubTests = mDrivingData.GetKeyDataList();
			
			string visaAddress = null;
			mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress",
			                                 out visaAddress);
			mDrivingData.Clear();
			// The source board must be open before SourceModule is built, because the module takes
			// its model name and model code from this session.
			mVisaSession.Open(visaAddress, 10000, false);
			Dictionary<string, string> drivereg = new Dictionary<string, string>();
			// These two driver entries are passed to SourceModule unchanged; the same pair is used
			// in every step that opens the board.
			drivereg.Add("CanUseBackplaneReference", "true");
			drivereg.Add("WithoutGenerateTable", "true");
			
			mSource = new SourceModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession,
										null, drivereg);
			// Initialize must run before the board serial number is read or any waveform is
			// played.
			mSource.Initialize();
			// The serial number is read from board index 0, the same index the write-information
			// step uses when it stores the identity data.
			mSerialNumberofBoard = mSource.GetBoardSerialNumber(0);

			//read the test config file
			mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBG_IQ_OutputLevelTest.csv");
			// From here on, mSubTests holds one entry per CSV row, and UserRun measures each row
			// once per pass.
			mSubTests = mDrivingData.GetKeyDataList();
		}

		
		
		/// <summary>
		/// A user defined cleanup function, called once per session of the sequencer.
		/// Programmers should add code using this function to close sessions to instruments.
		/// </summary>
		protected override void UserCleanup()
		{
			// mSource is built in UserSetup, so cleanup assumes setup completed.
			mSource.Dispose();
			base.UserCleanup();
		}	
		
		#endregion user-specified setup and cleanup 
		#region user-specified run

		/// <summary>
		/// User code goes here that is to be drive the TMAP sequencer.  Users can use
		/// global TMDeveloper services and limited TMFramework services.
		///
		/// This function is called multiple times during sequencing; at least once per module
		/// in the TMAP program.
		/// </summary>
		/// <param name="passParameters">
		/// User parameters that were passed by the outside world for this module.  These are typically
		/// used when a module is a submodule (such that the parent module will pass DUT
		/// driver).
		/// </param>
		/// <returns>
		/// TMFramework primary outcome that is the result
		/// of applying limits on the measured results.
		/// </returns>
		public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
		{
		    bool testRepeat = false; 
		    bool condRepeat = false;
		    bool abortFlag = false;
			int iMaxSessions = OperationNumber;
			string sLogLine;		//	log to aon report
			double ll, ul;
			string DataPaths;
			int iLoopCounter;
			PrimaryOutcome tmpPrimaryOutcome;
			int iOutMeasChannel;
			int iRefMeasChannel;
			string sImpedance;
			int junkfromMEAS=0;
			
			// The progress bar counts one step per CSV row, but a retry repeats IncrementProgress
			// for the same row.
			SetProgressBarTotalSteps(mSubTests.Count);
			string loadPath = ConfigurationService.WorkingDirectory + "\\IQdata.txt";
			// The waveform and the DAC control values are set once, before the retest loop, so a
			// retest measures the same stimulus without reloading it.
			mSource.PlayArbFile(loadPath,  Agilent.ModularInstruments.Receiver.StartTriggerType.Software);
			mSource.BBG.DacICntrlValue = 460;
			mSource.BBG.DacQCntrlValue = 460;
			
			do
			{
				// The outcome, retest flag and counter are reset on each pass, so a retest reports
				// only the latest pass.
				tmpPrimaryOutcome = PrimaryOutcome.Pass;
				testRepeat = false;
				iLoopCounter = 0;
				// Write the test station information into the AoN Report..
				sStationName = SystemInformation.ComputerName;
				sLogLine = String.Format("TestStation: {0}", sStationName);
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				
				
				// Some verbose logging..
				sLogLine = String.Format("BBG_IQ_OutputLevelTest");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				

				// The header columns are 10 characters wide and left-aligned, matching the result
				// lines built for each row.
				sLogLine = "{0,-10}{1,-10}{2,-10}| {3}";
				sLogLine = String.Format(sLogLine, "Channel", "Impedance", "Freq", "TestResult  LL        UL           Result");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				sLogLine = "{0,-10}{1,-10}{2,-10}| {3}";
				sLogLine = String.Format(sLogLine, " ", "Ohm", "(Hz)", "(V)         (V)       (V)   ");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				sLogLine = "{0,-10}{1,-10}{2,-10}| {3}";
				sLogLine = String.Format(sLogLine, "----", "----", "----", "-----------------------");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				// set the scope to default status
				mScope.DirectIOCommands.WriteDevice("*RST");
				// Waiting on *OPC? after *RST keeps the impedance and autoscale commands from
				// being sent while the reset is still running.
				mScope.DirectIOCommands.ReadDevice("*OPC?",ref junkfromMEAS);
				
				// subtest loop
				
				for (iLoopCounter = 0; iLoopCounter < mSubTests.Count; iLoopCounter++)
				{
					// Channel is the output being judged, and RefChannel is only the second input
					// for the phase measurement.
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "Channel", out iOutMeasChannel);
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "RefChannel", out iRefMeasChannel);
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "impedance", out sImpedance);
					// Limits are in volts and are compared against the peak-to-peak reading, with
					// both ends inclusive.
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "LL(V)", out ll);
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "UL(V)", out ul);
					
					//measure data
					if (!(testRepeat || AbortRequested))
					{
						do
						{
							// User interface - "Scope measure"
						
							DataPaths = string.Format(":CHANnel{0}:IMPedance {1}", iOutMeasChannel, sImpedance);			
							// Both channels are set to the row's impedance before autoscale, so
							// the scaling matches the termination in use.
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							DataPaths = string.Format(":CHANnel{0}:IMPedance {1}", iRefMeasChannel, sImpedance);
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							
							DataPaths = string.Format(":AUToscale");
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							// Autoscale must finish before any measurement query, or the readings
							// may come from the old scaling.
							mScope.DirectIOCommands.ReadDevice("*OPC?",ref junkfromMEAS);
							
							// User interface - "Measure frequency"
							DataPaths = string.Format(":MEASure:FREQuency? CHANnel{0}",iOutMeasChannel);
							
							double FreqResult= 0.0;
							// Frequency is logged and shown for reference only; it is not judged.
							mScope.DirectIOCommands.ReadDevice(DataPaths,ref FreqResult);
							
							// User interface - "Measure level"
						
							DataPaths = string.Format(":MEASure:VPP? CHANnel{0}",iOutMeasChannel);
							
							double LevelResult = 0.0;
							bool bRowFail = false;
							
							// Only this peak-to-peak value decides the row's pass or fail.
							mScope.DirectIOCommands.ReadDevice(DataPaths,ref LevelResult);
						
							// User interface - "Measure phase"
							DataPaths = string.Format(":MEASure:PHASe? CHANnel{0},CHANnel{1}",iOutMeasChannel,iRefMeasChannel);
						
							double PhaseResult = 0.0;
							mScope.DirectIOCommands.ReadDevice(DataPaths,ref PhaseResult);
							// Phase is measured and normalized but not judged or logged in this
							// test.
							PhaseResult = UnifyPhase(iOutMeasChannel,PhaseResult);
							
							
							DataPaths = string.Format(":MEASure:CLEar");
							// Clearing the measurements keeps readings from this row from carrying
							// into the next row.
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							
							// Display the data read
							
							sLogLine = string.Format("{0,-10}{1,-10}{2,-10}| ", iOutMeasChannel,sImpedance,FreqResult);
							
					
							// Log the result to the Aon Report.
							if (LevelResult >= ll && LevelResult <= ul)
							{
								// The result columns are appended after the "| " separator, so
								// each line lines up under the header.
								sLogLine = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}  PASS", sLogLine,LevelResult,ll,ul);
							}
							else
							{
								sLogLine = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}  Fail",sLogLine,LevelResult,ll,ul);
								// A failed row that is not retried makes the whole pass fail; a
								// later passing row does not clear it.
								bRowFail = true;
							}
							
							// Log measurement data to AoN.
							LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
							
							// This can ask for a retry of the same row (condRepeat) or a restart of
							// all rows (testRepeat).
							checkFlagsAndPause(iLoopCounter, 1, "", out condRepeat, out testRepeat, out abortFlag);
							if (bRowFail && !condRepeat)
							{
								tmpPrimaryOutcome = PrimaryOutcome.Fail;
							}
							if (AbortRequested)
							{
								// Abort overrides both Pass and Fail as the returned outcome.
								tmpPrimaryOutcome = PrimaryOutcome.Abort;
							}
							
							
							// Update the status display on the GUI.
						
							string sStatusDescription = string.Format("Channel(double);Impedance(string);Frequency(double)");
							// Channel, impedance and frequency are joined with ';' to match the
							// status columns.
							sStatusDescription = String.Format("{0};{1};{2}",iOutMeasChannel,sImpedance,FreqResult);
							// This check is made separately from the log comparison above, but
							// uses the same value and limits.
							bool bStatusPass = MiscUtils.CheckLimits(LevelResult, ll, ul);
							StatusService.UpdateConditionStatus(this, sStatusDescription, LevelResult, ll, ul,
							                                    bStatusPass
							                                    ? CalTestStatusEnum.CalTestStatus_Pass
							                                    : CalTestStatusEnum.CalTestStatus_Fail);
							IncrementProgress();
							
						} while (condRepeat);
						
					}
				}
			} while (testRepeat);
						
			// The outcome returned is the one from the last pass only.
			return tmpPrimaryOutcome;
		}
		
        /// <summary>
        /// Folds phase readings for channels 2 and 3 into (-360, 0]. For example, +90 becomes -270,
        /// while -45 and 0 are left unchanged. Other channels are returned as read.
        /// </summary>
        private double UnifyPhase(int iMeasChannel, double dPhaseValue)
        {
            double returnPhase = dPhaseValue;

            if ((iMeasChannel == 2) || (iMeasChannel == 3))
            {
                // R2 and R4 channel phase polarity is opposite to the others.
                // The phase is adjusted to be not more than zero.
                if (returnPhase > 0)
                    returnPhase -= 360;
            }

            return returnPhase;
        }
				
		private static string[] latchList = new string[]{
		};
		private static uint[] latchValues = new uint[latchList.Length];
		#endregion user-specified run
	}
}
