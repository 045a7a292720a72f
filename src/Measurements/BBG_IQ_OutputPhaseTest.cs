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
	[CalTestAlgorithmAttribute(509, "BBG_IQ_OutputPhaseTest", OperationTypeEnum.Adjust, OperationRecoverTypeEnum.Stop)]
	[DesignerCategory("Code")]

	internal class BBG_IQ_OutputPhaseTest : M9430xPretestBase
	{
		protected SourceModule mSource;
		protected Agilent.Etms.Drivers.Interfaces.IMXGRfSource mScope;
		protected VisaSession	  mVisaSession			= new VisaSession();
		
		//constructor
		public BBG_IQ_OutputPhaseTest(System.ComponentModel.IContainer container) : base(container)
		{
		}
		
		public BBG_IQ_OutputPhaseTest()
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

			// The scope is taken from the "Scope" submodule and driven only through raw SCPI
			// strings.
			mScope = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "Scope", typeof(IMXGRfSource), true);

			// Only the first row's VisaAddress is used from the host file before it is cleared and
			// replaced by this test's limits file.
			mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBGHostverification.csv");
			mSubTests = mDrivingData.GetKeyDataList();

			string visaAddress = null;
			mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress",
			                                 out visaAddress);
			mDrivingData.Clear();
			// The board session must be open before SourceModule is built, because the module
			// takes its model name and code from it.
			mVisaSession.Open(visaAddress, 10000, false);
			Dictionary<string, string> drivereg = new Dictionary<string, string>();
			drivereg.Add("CanUseBackplaneReference", "true");
			drivereg.Add("WithoutGenerateTable", "true");
			
			mSource = new SourceModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession,
										null, drivereg);
			// Initialize must run before the serial number is read or a waveform is played.
			mSource.Initialize();
			mSerialNumberofBoard = mSource.GetBoardSerialNumber(0);

			//read the test config file
			mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBG_IQ_OutputPhaseTest.csv");
			// Each CSV row becomes one phase measurement per pass.
			mSubTests = mDrivingData.GetKeyDataList();
		}

		
		
		/// <summary>
		/// A user defined cleanup function, called once per session of the sequencer.
		/// Programmers should add code using this function to close sessions to instruments.
		/// </summary>
		protected override void UserCleanup()
		{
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
			string junkfromMEAS = "";


			// The same waveform and DAC control values as the level test are applied once, before
			// the retest loop.
			string loadPath = ConfigurationService.WorkingDirectory + "\\IQdata.txt";
			mSource.PlayArbFile(loadPath,  Agilent.ModularInstruments.Receiver.StartTriggerType.Software);
			mSource.BBG.DacICntrlValue = 460;
			mSource.BBG.DacQCntrlValue = 460;
			
			do
			{
				// State is reset per pass, so a retest reports only its own results.
				tmpPrimaryOutcome = PrimaryOutcome.Pass;
				testRepeat = false;
				iLoopCounter = 0;
				// Write the test station information into the AoN Report..
				sStationName = SystemInformation.ComputerName;
				sLogLine = String.Format("TestStation: {0}", sStationName);
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				
				
				// Some verbose logging..
				sLogLine = String.Format("BBG_IQ_OutputPhaseTest");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);

				sLogLine = "{0,-10}{1,-10}{2,-10}| {3}";
				sLogLine = String.Format(sLogLine, "Channel", "Impedance", "Freq", "TestResult  LL        UL           Result");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				sLogLine = "{0,-10}{1,-10}{2,-10}| {3}";
				// Result columns here are in degrees, unlike the volt columns in the level test.
				sLogLine = String.Format(sLogLine, " ", "Ohm", "(Hz)", "(degree)  (degree)  (degree)");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				sLogLine = "{0,-10}{1,-10}{2,-10}| {3}";
				sLogLine = String.Format(sLogLine, "----", "----", "----", "-----------------------");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				// set the scope to default status
				mScope.DirectIOCommands.WriteDevice("*RST");
				// Waiting on *OPC? after the reset keeps the following setup from being sent too
				// early.
				mScope.DirectIOCommands.ReadDevice("*OPC?",ref junkfromMEAS);
				
				// subtest loop
				
				for (iLoopCounter = 0; iLoopCounter < mSubTests.Count; iLoopCounter++)
				{
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "Channel", out iOutMeasChannel);
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "RefChannel", out iRefMeasChannel);
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "impedance", out sImpedance);
					// Limits are in degrees and are compared with the normalized phase, with both
					// ends inclusive. For channels 2 and 3 they must lie in (-360, 0].
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "LL(degree)", out ll);
					mDrivingData.GetData(mSubTests[iLoopCounter].ToString(), "UL(degree)", out ul);
					
					//measure data
					if (!(testRepeat || AbortRequested))
					{
						PrimaryOutcome rowStartOutcome = tmpPrimaryOutcome;
						do
						{
							tmpPrimaryOutcome = rowStartOutcome;
							// User interface - "Scope measure"
						
							DataPaths = string.Format(":CHANnel{0}:IMPedance {1}", iOutMeasChannel, sImpedance);			
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							DataPaths = string.Format(":CHANnel{0}:IMPedance {1}", iRefMeasChannel, sImpedance);
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							
							DataPaths = string.Format(":AUToscale");
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							// Autoscale must complete before the frequency, level and phase
							// queries.
							mScope.DirectIOCommands.ReadDevice("*OPC?",ref junkfromMEAS);
							
							// User interface - "Measure frequency"
							DataPaths = string.Format(":MEASure:FREQuency? CHANnel{0}",iOutMeasChannel);
							
							double FreqResult= 0.0;
							mScope.DirectIOCommands.ReadDevice(DataPaths,ref FreqResult);
							
							// User interface - "Measure level"
						
							DataPaths = string.Format(":MEASure:VPP? CHANnel{0}",iOutMeasChannel);
							
							double LevelResult = 0.0;
							
							// The level is read but not judged in this test.
							mScope.DirectIOCommands.ReadDevice(DataPaths,ref LevelResult);
						
							// User interface - "Measure phase"
							DataPaths = string.Format(":MEASure:PHASe? CHANnel{0},CHANnel{1}",iOutMeasChannel,iRefMeasChannel);
						
							double PhaseResult = 0.0;
							// The phase is measured between the output channel and the reference
							// channel, in that order, so swapping them in the CSV changes the
							// sign.
							mScope.DirectIOCommands.ReadDevice(DataPaths,ref PhaseResult);
							// Normalization happens before the limit check; otherwise a reading
							// such as +90 on channel 2 would be compared as +90 rather than -270.
							PhaseResult = UnifyPhase(iOutMeasChannel,PhaseResult);
							
							
							DataPaths = string.Format(":MEASure:CLEar");
							// Clearing the measurements keeps this row's readings from carrying
							// into the next row.
							mScope.DirectIOCommands.WriteDevice(DataPaths);
							
							// Display the data read
							
							sLogLine = string.Format("{0,-10}{1,-10}{2,-10}| ", iOutMeasChannel,sImpedance,FreqResult);
							
					
							// Log the result to the Aon Report.
							if (PhaseResult >= ll && PhaseResult <= ul)
							{
								sLogLine = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}  PASS", sLogLine,PhaseResult,ll,ul);
							}
							else
							{
								sLogLine = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}  Fail",sLogLine,PhaseResult,ll,ul);
								// Any failed row fails the pass unless a retry of the same row
								// replaces it.
								tmpPrimaryOutcome = PrimaryOutcome.Fail;
							}
							LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
							
							// Retry repeats this row, while retest restarts every row in a new
							// pass.
							checkFlagsAndPause(iLoopCounter, 1, "", out condRepeat, out testRepeat, out abortFlag);
							if (AbortRequested)
							{
								// Abort replaces Pass or Fail as the returned outcome.
								tmpPrimaryOutcome = PrimaryOutcome.Abort;
							}
							
							
							// Update the status display on the GUI.
						
							string sStatusDescription = string.Format("Channel(double);Impedance(string);Frequency(double)");
							sStatusDescription = String.Format("{0};{1};{2}",iOutMeasChannel,sImpedance,FreqResult);
							// The status display judges the same normalized phase as the log line.
							bool bStatusPass = MiscUtils.CheckLimits(PhaseResult, ll, ul);
							StatusService.UpdateConditionStatus(this, sStatusDescription, PhaseResult, ll, ul,
							                                    bStatusPass
							                                    ? CalTestStatusEnum.CalTestStatus_Pass
							                                    : CalTestStatusEnum.CalTestStatus_Fail);
							IncrementProgress();
							
						} while (condRepeat);
						
					}
				}
			} while (testRepeat);
						
			return tmpPrimaryOutcome;
		}
		
        /// <summary>
        /// Maps positive phase on channels 2 and 3 into (-360, 0]; for example, +120 becomes -240.
        /// Other channels are returned unchanged.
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
