using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Etms.MeasurementDrivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
	[DesignerCategory("Code")]
	[CalTestAlgorithmAttribute(9003, "Example Test Using Power Sensor", OperationTypeEnum.FCT)]
	internal class ExampleTestUsingPowerSensor : M9430xPretestBase
	{		
		private static string[] latchList = new string[]{ };
		private static UInt32[] latchValues = new UInt32[latchList.Length];

		[Resource(ResourceKind.SubModule, "LF")]
		private IPowerSensor mPowerSensor;

		public ExampleTestUsingPowerSensor(System.ComponentModel.IContainer container)
		  : base(container)
		{
		}

		public ExampleTestUsingPowerSensor()
		{
		}

		protected override void UserAssemble()
		{
			base.UserAssemble();
            // The sensor is fetched in Assemble so that it exists before Setup resets it.
            mPowerSensor = (IPowerSensor)SubmoduleService.GetSubmodule(this, "LF", typeof(IPowerSensor));
		}

		protected override void UserSetup()
		{
			base.UserSetup();

			//Read driving data from .CSV file
			mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\ExampleTestUsingPowerSensor.csv");
			mSubTests = mDrivingData.GetKeyDataList();

			// Fills mDrivingDataFields; fields 0 to 2 give the measurement name, the frequency in
			// MHz and a second value.
			GetDrivingDataFields();
			//Reset Dut & initialize powersensor
			Dut.Reset();
			mPowerSensor.Reset();
			// Averages 10 readings, which slows each reading.
			mPowerSensor.NumAverages = 10;
		}

		/// <summary>
		/// Main body of algorithm.
		/// </summary>
		/// <param name="passParameters"></param>
		/// <returns></returns>
		public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun( object[] passParameters)
		{
			//Initializes mSelfTestUtils.  Only call if you plan to use mSelfTestUtils.
			initSelfTestUtils();

			bool testRepeat = false;
			bool condRepeat = false;
			bool abortFlag = false;
			int idx = base.OperationNumber; //OperationNumber used by Telemetry and TestDescFactory
			double resultofPowerSensor;
			string resultString, sMeas;
			double resultstrforPS1, resultstrforPS2;
			double MinVal, MaxVal;
			string sSubTestFullName;
			PrimaryOutcome rTestOutcome;


			do
			{
				rTestOutcome = PrimaryOutcome.Undefined;				//Sets the variable rTestOutcome to Undefined at the start of each pass
				testRepeat = false;
				for (int i = 0; i < mSubTests.Count; i++)				//Start of looping through all fields in mSubTests
				{		
					//if user doesn't press Fail or if operator hasn't aborted the program yet						
					if ((!condRepeat) && (!AbortRequested))
					{
						do
						{
							//Retrieves value from external driving data's "Meas,LL,UL" and assigns it to "mDrivingDataFields" and inputs into variables 
							mDrivingData.GetData(mSubTests[i].ToString(), mDrivingDataFields[0].ToString(), out sMeas);
							mDrivingData.GetData(mSubTests[i].ToString(), mDrivingDataFields[1].ToString(), out resultstrforPS1);
							mDrivingData.GetData(mSubTests[i].ToString(), mDrivingDataFields[2].ToString(), out resultstrforPS2);

							mDrivingData.GetData(mSubTests[i].ToString(), "Units", out sSubTestFullName);
							mDrivingData.GetData(mSubTests[i].ToString(), "LL", out MinVal);
							mDrivingData.GetData(mSubTests[i].ToString(), "UL", out MaxVal);

							// For example, "Digital;50;0" labels both the limit check and the
							// stored result.
							resultString = string.Format("{0};{1};{2}", sMeas, resultstrforPS1,resultstrforPS2);

							switch (sMeas)
							{
								// Has no effect on the measurement.
								case "Digital":
									break;
								
							}

							Dut.OperationComplete();
							// Waits 100 ms after the DUT completes before setting the frequency.
							MiscUtils.sleep(100);
							mPowerSensor.Frequency_MHz = resultstrforPS1;
							resultofPowerSensor = mPowerSensor.ReadPower();

							//We need to output to the shell a status message along with overall PASS/FAIL/ABORT for the test
							LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, "Measured " + sMeas + " power at " + resultstrforPS1 + " MHz is " + resultofPowerSensor + " dBm.");

							//Test to see if the reading from the power sensor is within a certain range
							//printing to log file as PASS or FAIL, returns TRUE or FALSE
							//Make sure limits are always in dB since that's what the pow sensor is doing in dB
							if (!compareDatumToLimits(resultofPowerSensor, MinVal, MaxVal, resultString))
								rTestOutcome = PrimaryOutcome.Fail;

							//After this function call, condRepeat tells if user pressed RETEST or not
							checkFlagsAndPause(resultofPowerSensor, MinVal, MaxVal, resultString, out condRepeat, out testRepeat, out abortFlag);
						} while (condRepeat);	//end of while loop.  Loops until user no longer hits warning.
						// Only the last reading after any retests is recorded.
						addTestResult(resultofPowerSensor, sSubTestFullName, MinVal, MaxVal, resultString);
					}//if ((!condRepeat) && (!AbortRequested)) 
				}//for (int i = 0; i < mSubTests.Count; i++)
				// Checked after the whole pass, so Aborted overrides Fail here.
				if (AbortRequested) rTestOutcome = PrimaryOutcome.Aborted;
			} while (testRepeat);
			return rTestOutcome;
		}
	}
}
