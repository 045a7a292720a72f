/*
 * Builds and stores a fixed PADB result block without touching any instrument. It logs placeholder
 * firmware and option lines, sets the station name, a fixed board serial and iResult 1, then adds
 * 70 synthetic results from -20 to 49 against the limits 0 to 30. Each result is also formatted
 * into sTempPrintResults, the block is closed with "PADB STOP", and StorePADB saves it with the
 * MSO configuration.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
  [CalTestAlgorithmAttribute(119, "PADB", OperationTypeEnum.FCT)]
	[DesignerCategory("Code")]
  internal class PADB : M9430xPretestBase
	{		
    private static string[] latchList = new string[]{ };
    private static UInt32[] latchValues = new UInt32[latchList.Length];

    public PADB(System.ComponentModel.IContainer container)
      : base(container)
    {
    }

    public PADB()
    {
    }

    protected override void UserAssemble()
    {
      base.UserAssemble();
    }

    protected override void UserSetup()
    {
      base.UserSetup();
    }

    protected override void UserCleanup()
    {
    }

    /// <summary>
    /// Main body of algorithm.
    /// </summary>
    /// <param name="passParameters"></param>
    /// <returns></returns>
    public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun( object[] passParameters)
    {
      string PADB_Result = null;
      // i is the next free slot in sTempPrintResults. Slots 0 and 1 hold the header, 2 holds "PADB
      // START", 3 to 72 hold the results and 73 holds "PADB STOP", so the array needs at least 74
      // entries.
      int i = 0;

      //print out the information of Firmware,station,board serial number ,option
      LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, "Firmware revision:NA");
      sTempPrintResults[i] = "Firmware revision:NA";
      i++;

      LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, "Options:NA");
      sTempPrintResults[i] = "Options:NA";
      i++;

      sStationName = SystemInformation.ComputerName;

      sBoardSerial = "M9000-123456789";
      iResult = 1;

      LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, "PADB START");
      sTempPrintResults[i] = "PADB START";
      i++; 
      //The test items
      for (int pointnum = -20; pointnum<50; pointnum++)
      {
        addTestResult(pointnum, 0, 30, "hello");

        // Right-aligns the fields to widths 30, 30, 30, 30 and 20. The status column is the fixed
        // text "fail" for every value.
        PADB_Result = string.Format("{0,30}{1,30}{2,30}{3,30}{4,20}", "hello",pointnum.ToString(),"0","30","fail");
        sTempPrintResults[i] = PADB_Result;
        i++;

      }//for

      LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, "PADB STOP");
      sTempPrintResults[i] = "PADB STOP";

      StorePADB(Convert.ToInt16(ePADBConfigType.MSO_PADB_Config), "PADB_Test", DateTime.Now.ToString());  
      // Returns Undefined whatever the added results were.
      return PrimaryOutcome.Undefined;
    }
  }
}
