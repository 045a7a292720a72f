/*
 * Measures the step-cal switch paths of a downconverter board with the spectrum analyzer submodule
 * "PSA" and records the results. UserSetup gets the analyzer, opens the board register driver,
 * reads the board serial number and loads the CSV rows into mSubTests. UserRun walks every row: it
 * tunes the analyzer to a fixed offset plus 300 MHz, programs the board registers, runs a single
 * sweep, reads the peak marker and logs it against the row's limits. When every pass is done it
 * writes "PADB STOP" and stores the PADB block. UserCleanup then disposes the analyzer and closes
 * the board.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Etms.MeasurementDrivers;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.Padb;
using Agilent.Etms.Drivers;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.NPIM943X.Downconverter;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
  [DesignerCategory("Code")]
  [CalTestAlgorithmAttribute(224, "DCStepCalSwitchTest", OperationTypeEnum.FCT)]
  internal class DCStepCalSwitchTest : M9430xPretestBase
  {
    private static string[] latchList = new string[] { };
    /// <summary>
    /// Sized from latchList when the class loads, so both arrays are empty.
    /// </summary>
    private static UInt32[] latchValues = new UInt32[latchList.Length];

    [Resource(ResourceKind.SubModule, "PSA")]
    protected M9430xDutDriver mPSA;
    /// <summary>
    /// Created in UserSetup and closed in UserCleanup, so UserRun relies on UserSetup having run
    /// first.
    /// </summary>
    protected Register_Analyzer mDCboard;

    public DCStepCalSwitchTest(System.ComponentModel.IContainer container)
      : base(container)
    {
    }

    public DCStepCalSwitchTest()		    
	  {	    
	  }

    protected override void UserSetup()
    {
      base.UserSetup();

      mPSA = (M9430xDutDriver)SubmoduleService.GetSubmodule(this, "PSA", typeof(M9430xDutDriver), true);
      mDCboard = new Register_Analyzer();
      // A null serial number makes every UserRun return Fail before any instrument command is
      // sent.
      mSerialNumberofBoard = GetSNFromBoards();

      // Each key of this CSV is one row, and each row drives one turn of the inner measurement
      // loop.
      mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCStepCalSwitchTest.csv");
      mSubTests = mDrivingData.GetKeyDataList();
    }

    /// <summary>
    /// Releases resources in a fixed order: the analyzer is disposed through its
    /// StandAloneVisaInstrumentBase cast, then the board is closed, and the base cleanup runs last.
    /// </summary>
    protected override void UserCleanup()
    {
      ((StandAloneVisaInstrumentBase)mPSA).Dispose();
      mDCboard.Close_Analyzer();
      base.UserCleanup();
    }

    /// <summary>
    /// Main body of algorithm.
    /// </summary>
    /// <param name="passParameters"></param>
    /// <returns></returns>
    public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun( object[] passParameters)
    {
      bool testRepeat = false;
      bool condRepeat = false;
      bool abortFlag = false;
      int idx = base.OperationNumber; //OperationNumber used by Telemetry and TestDescFactory
      string _sMeasPoint = "";
      string sSubTestFullName;
      string resultstrForPrint;
      double resultofMeas;
      PrimaryOutcome rTestOutcome;
      string readvalue = "";
      // Shared base frequency in MHz. The analyzer center is the row offset plus this value, and
      // the board LO2 settings get the same number.
      double FSW_MHz = 300;//300

      double MeasureFreq, MinVal, MaxVal;

      // The whole pass repeats while checkFlagsAndPause reports testRepeat as true.
      do
      {
        rTestOutcome = PrimaryOutcome.Undefined;				//Sets the variable rTestOutcome to Undefined at the start of each pass
        testRepeat = false;
   
        // Checked inside the repeat loop, so a repeated pass fails the same way when the serial
        // number is missing.
        if (mSerialNumberofBoard == null)
        {
          sSubTestFullName = "Can not read SN from the board,Please check it !";
          LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);
          return PrimaryOutcome.Fail;		
        }//if

        //M9430xPretestBase padb string count;
        mPADB_str_count = 0;

        //initial some padb variable
        SetStartInfoOfPADB();

        //initial MODT
        mPSA.WriteDevice(":SYSTem:PRESet");
        mPSA.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
        mPSA.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
        mPSA.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
        mPSA.WriteDevice(":INITiate:CONTinuous OFF");
        // Sending *OPC? and reading its reply blocks until the preset and setup commands have
        // finished, and it keeps the reply out of later reads.
        mPSA.WriteDevice("*OPC?");
        mPSA.ReadDevice();
       
        //initial DCboard
        mDCboard.Ininitial_Analyzer();
        mDCboard.ReferenceStateSet();

        //print out test station name
        sStationName = SystemInformation.ComputerName;
        sSubTestFullName = String.Format("TestStation: {0}", sStationName);
        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);

        //print out padb test name
        sSubTestFullName = String.Format("DCStepCalSwitchTest");
        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);

        //print out the min value max value
        sSubTestFullName = String.Format("{0,-50}| {1}", "", "TestResult  LL        UL           Result");
        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);
        sSubTestFullName = String.Format("{0,-50}| {1}", "", "(dBm)      (dBm)     (dBm)   ");
        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);
        sSubTestFullName = String.Format("{0,-50}| {1}", "----", "-----------------------");
        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);

        for (int i = 0; i < mSubTests.Count; i++)
        {
          // Rows are skipped once an abort is requested. The inner loop only exits with
          // condRepeat false.
          if ((!condRepeat) && (!AbortRequested))
          {
            do
            {
              // The CSV must contain the columns "Meas", "LL(dBm)" and "UL(dBm)" for every row
              // key.
              mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out _sMeasPoint);
              mDrivingData.GetData(mSubTests[i].ToString(), "LL(dBm)", out MinVal);
              mDrivingData.GetData(mSubTests[i].ToString(), "UL(dBm)", out MaxVal);

              resultstrForPrint = String.Format("{0,-50}| ", _sMeasPoint);

              // The row index alone picks the setup. Row 0 uses a 0.097656 MHz offset with
              // StepCal_Select_Num 1; every later row uses 50 MHz with 0.
              if(i==0)
                {
                  MeasureFreq = 0.097656;
                  mDCboard.StepCal_Select_Num = 1;
                }
              else
              {
                  MeasureFreq = 50;
                  mDCboard.StepCal_Select_Num = 0;             
              }

              // For example, row 0 gives "CENTer 300.097656 MHz" and row 1 gives "CENTer 350 MHz".
              sSubTestFullName = String.Format(":SENSe:FREQuency:CENTer {0} MHz", (MeasureFreq + FSW_MHz));
              mPSA.WriteDevice(sSubTestFullName);
              mPSA.WriteDevice(":SENSe:FREQuency:Span 50 KHz");
              mPSA.WriteDevice(":SENSe:BANDwidth:RESolution 1 KHz");
              mPSA.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
              mPSA.WriteDevice("*OPC?");
              mPSA.ReadDevice();

              //Step1,set up the parameter preset for measurement
              Register_Analyzer.LO2_PLL_value[0] = (decimal)FSW_MHz;
              mDCboard.LO2_PLL_Output_set();
              mDCboard.VCOfreq_to_SW_2LO_Filter((decimal)FSW_MHz);
              mDCboard.VCOfreq_to_AT2();
              mDCboard.CAL_CLK_EN_Num = 1;
              mDCboard.RfCalPeriod_Write();
              mDCboard.SW_11_Num = 1;
              mDCboard.RfAtten_Write();
              // Pauses 10 ms after the board writes, before the sweep is triggered.
              System.Threading.Thread.Sleep(10);//10ms

              // Continuous sweep was turned off during the preset, so this starts one sweep. The
              // *OPC? wait makes the peak search run on the finished trace.
              mPSA.WriteDevice(":INITiate:IMMediate");
              mPSA.WriteDevice("*OPC?");
              mPSA.ReadDevice();

              mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
              mPSA.WriteDevice("*OPC?");
              mPSA.ReadDevice();

              mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
              readvalue = mPSA.ReadDevice();
              resultofMeas = Convert.ToDouble(readvalue);

              // Sets condRepeat to repeat this row, testRepeat to repeat the whole pass, and
              // abortFlag.
              checkFlagsAndPause(i, resultofMeas, "", out condRepeat, out testRepeat, out abortFlag);
              // A failing result on the same row replaces this Aborted outcome with Fail.
              if (AbortRequested) rTestOutcome = PrimaryOutcome.Aborted;

              // Both limits are inclusive. With LL -10 and UL 0, a reading of -10.000 passes and
              // -10.001 fails.
              if ((MinVal <= resultofMeas) && (MaxVal >= resultofMeas))
              {
                sSubTestFullName = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}" + "  ", resultstrForPrint, resultofMeas, MinVal, MaxVal);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);
              }
              else
              {
                sSubTestFullName = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}" + "  FAIL", resultstrForPrint, resultofMeas, MinVal, MaxVal);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, sSubTestFullName);
                // Stays Fail for the rest of the pass. It is reset to Undefined only when
                // testRepeat starts a new pass.
                rTestOutcome = PrimaryOutcome.Fail;
              }           
            } while (condRepeat);
          }//if ((!condRepeat) && (!AbortRequested)) 

        }//for (int i = 0; i < mSubTests.Count; i++)
       
      } while (testRepeat);

      // Written at whatever index mPADB_str_count holds after SetStartInfoOfPADB, which ran at the
      // start of the last pass.
      sTempPrintResults[mPADB_str_count] = "PADB STOP";
      StorePADB(Convert.ToInt16(ePADBConfigType.DC_PADB_Config), "DCStepCalSwitchTest", DateTime.Now.ToString());  

      // Undefined means every row was within limits and no abort was seen.
      return rTestOutcome;
    }
  }
}
