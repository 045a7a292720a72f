using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Apa.MfgTools.MfgUtils;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
  /// <summary>
  /// The MoveTestLogFiles - A module converted from TestModule.dot to source code
  /// </summary>
  [CalTestAlgorithmAttribute(9006, "Move All test LogFiles", OperationTypeEnum.FCT)]
  [DesignerCategoryAttribute("Code")]
  internal class MoveTestLogFiles : M9430xPretestBase
  {
    private static string[] latchList = new string[] { };
    private static UInt32[] latchValues = new UInt32[latchList.Length];


    public MoveTestLogFiles(System.ComponentModel.IContainer container)
      : base(container)
    {
    }

    public MoveTestLogFiles()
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
    /// Main body of algorithm
    /// </summary>
    /// <param name="passParameters"></param>
    /// <returns></returns>
    public override PrimaryOutcome UserRun(object[] passParameters)
    {
      string resultofLog, resultoftest;
      string sSN= null;
      string strLog;
      int sTestItemNum = 0;

      PrimaryOutcome rTestOutcome = PrimaryOutcome.Undefined;

      // A null serial returns Fail and nothing is moved.
      sSN=GetSNFromBoards();
      if (sSN == null)
      {
        strLog = "Can not read SN from the board,Please check it !";
        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, strLog);
        return PrimaryOutcome.Fail;
      }//if

      //check if the serial could not read, must input it manually(It because of the unit lose some enviroment factor,then unit will reboot,the module move file can not read serial correctly).
      if (string.Equals(sSN, "000"))
      {
        MessageBox.Show("Auto-read Serial Number fail, please input the SN manully");
        string[] inputType = { "a" };
        inputType[0] = "Serial Number";
        PromptWindow consoleinputbox = new PromptWindow();
        consoleinputbox.UserConsoleForm(inputType);

       sSN = consoleinputbox.inputCollections[0];
      }

     

      //Create a list file which read all test Log file in the directory
      var filePaths = Directory.EnumerateFiles(ConfigurationService.WorkingDirectory, "*Log.txt");
      List<string> fileNames = new List<string>(filePaths);
      string[] fileStorage = fileNames.ToArray();

      //if there is no Log file in the directory, the module will provide message and end the module
      if (fileNames.Count == 1)
      {
         resultofLog = "There is no test Log file in the directory";
          LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, resultofLog);
          rTestOutcome=PrimaryOutcome.Fail;
      }
      else
      {       

        for (int i = 0; i < fileNames.Count; i++)
        {

          string fileStr = fileNames[i];
          int startIndex = fileStr.LastIndexOf("\\");
          // Keeps only the part after the last backslash.
          string filename = fileStr.Substring(startIndex + 1, fileStr.Length - startIndex - 1);

          resultoftest = GetTestItemName(filename, out sTestItemNum); 

          // Files that match no enum value, or that resolve to MoveTestLogFiles, stay where they
          // are.
          if ((resultoftest != null) && (resultoftest != "MoveTestLogFiles"))
          {
            MoveFile(fileNames[i], resultoftest, sSN, sTestItemNum);
            resultofLog = fileNames[i] + "  has been moved to the target directory!";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, resultofLog);
          }//if
          
        }//for
      }//else 
      
      // Stays Undefined when the files were processed.
      return rTestOutcome;
    }


    /// <summary>
    /// To confirm the name of corresponding algorithm of test Log file
    /// </summary>
    /// <param name="String pFileName">the string which should confirm test result file name</param>
    /// <returns></returns>
    private string GetTestItemName(string pFileName, out int pEnumsCount)
    {
      bool bresult = false;
      string stroftestitem="";
      int i;
      
      // Stays -1 when nothing matches.
      pEnumsCount = -1;

      //The area of Specify power meter

      //The area of LO source and BBSG

      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.Cannon25SpecifyEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.Cannon25SpecifyEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }

      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.SourceEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.SourceEnum), i);
          pEnumsCount=i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }

      //The area of Analyzer
      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.AnalyzerEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.AnalyzerEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }

     //The area of RFIO 
      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.RfioEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.RfioEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }

      //The area of WDIF
      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.WDIFEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.WDIFEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }
      //The area of BBG 
      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.BBGEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.BBGEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }
      //The area of Powersupply
      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.PowersupplyEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.PowersupplyEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }


      //The area of specify N9020A
      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.Cannon20SpecifyEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.Cannon20SpecifyEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }

      //The area of Template number
      foreach (var value in Enum.GetValues(typeof(M9430xPretestEnums.TemplateEnum)))
      {
        i = (int)value;
        bresult = (pFileName.Contains(i.ToString()));
        if (bresult)
        {
          stroftestitem = Enum.GetName(typeof(M9430xPretestEnums.TemplateEnum), i);
          pEnumsCount = i;
          return stroftestitem;
        }
        else
          stroftestitem = null;

      }

        // Returns null when no enum value matches.
        return stroftestitem;

    }

    /// <summary>
    ///  Move the file to directory specific
    /// </summary>
    /// <param name="String  sourcePath">the module read file path</param>
    /// <param name="String  pTestItemName">the item name</param>
    /// <param name="string pSerialnumber">the serial number string</param>
    /// <returns></returns>
    private void MoveFile(string sourcePath, string pTestItemName, string pSerialnumber, int pEnumsCount)
    {
      string DestinationPath2;
      string newname, filename, statpath, endpath, endpath2, fileStr;

      CSVDrivingData mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\PretestConfig1.csv");
      ArrayList mSubTests = mDrivingData.GetKeyDataList();
      string ModuleConfigPath_String;
      mDrivingData.GetData(mSubTests[0].ToString(), "ConfigValue", out ModuleConfigPath_String);

      //Confirm the file is exist
      if (!File.Exists(sourcePath))
      {
        // A missing source file throws instead of being skipped.
        throw new Exception("File doesn't exist!");
      }//if

      DateTime currentDT = DateTime.Now;
      filename = System.IO.Path.GetFileName(sourcePath);
      fileStr = System.IO.Path.GetFileNameWithoutExtension(sourcePath);

      //Modify the file name for specific purpose
      if (fileStr.Contains("Operation0"))
      {
        fileStr = fileStr.Replace("M9430xPretestModule_Operation0" + pEnumsCount.ToString(), pTestItemName);
      }
      else if (fileStr.Contains("Operation9"))
      {
        fileStr = fileStr.Replace("M9430xPretestModule_Operation" + pEnumsCount.ToString(), pTestItemName);
      }

      // Removes every "Log", including any inside the item name.
      fileStr = fileStr.Replace("Log", "");


      // Appends the local time as yyyyMMddHHmmss, so one name is unique only to the second.
      newname = string.Format(@"{0}_{1:d4}{2:d2}{3:d2}{4:d2}{5:d2}{6:d2}.txt", fileStr, currentDT.Year, currentDT.Month, currentDT.Day, currentDT.Hour, currentDT.Minute, currentDT.Second);


      statpath = Path.Combine(ModuleConfigPath_String, pSerialnumber);
      if (!Directory.Exists(statpath))
      {
        // CreateDirectory also creates any missing parent directories.
        Directory.CreateDirectory(statpath);
      }//if

      endpath = Path.Combine(ModuleConfigPath_String, pSerialnumber, newname);

      endpath2 = Path.Combine(ModuleConfigPath_String, "LogBackup");
      if (!Directory.Exists(endpath2))
      {
        Directory.CreateDirectory(endpath2);
      }


      // The backup keeps the original file name and is overwritten on every run.
      DestinationPath2 = Path.Combine(ModuleConfigPath_String, "LogBackup", filename);
      try
      {
        //Save to backup directory
        File.Copy(sourcePath, DestinationPath2, true);



        //Overwrite to specific directory
        File.Move(sourcePath, endpath);
      }
      catch (Exception ex)
      {
        // Any copy or move error is rethrown with the original as the inner exception.
        throw new Exception("Failed to move file!", ex);
      }//catch

    }

  }//class

}
