/*
 * Moves per-test log files out of the working directory into a folder named by an RFIO serial
 * number that the operator enters. UserRun lists every "*Log.txt" file, asks GetTestItemName to
 * match each file path against the values of several test enums, and passes each match to
 * MoveFile. MoveFile reads a destination root from PretestConfig1.csv and renames the file to the
 * test item name plus a timestamp. It backs the original up under LogBackup and then moves it into
 * the root's serial-number folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.Common.Ports;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
// Begin Algorithm Source code

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    #region UserSourceCode

    [CalTestAlgorithmAttribute(9007, "MoveRFIOLogFiles")]
    [DesignerCategory("Code")]
    internal class MoveRFIOLogFiles : M9430xPretestBase
    {
        // latch values will first be displayed in this order and will be set to 'latchValues' array
        private static string[] latchList = new string[] {};
        /// <summary>
        /// Zero-length because latchList has no entries.
        /// </summary>
        private static UInt32[] latchValues = new UInt32[latchList.Length];
        
#region PrivateMethods
#endregion

#region PublicMethods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container"></param>
        public MoveRFIOLogFiles(IContainer container) : base(container) { }

        /// <summary>
        /// do not modify
        /// </summary>
        public MoveRFIOLogFiles() : base() { }

        #endregion

#region Core Methods
        /// <summary>
        /// this method will be called when test is first loaded
        /// declare resources being used by this module
        /// 
        /// e.g. public IArbInstrument myARB = null;
        ///   needed attributes
        ///     [ResourceAttribute(ResourceKind.Instrument, "AWG")] // "AWG" is the logical name
        /// </summary>
        protected override void UserAssemble()
        {
            // No instruments are declared; this step only touches files.
            base.UserAssemble();
            // add instrument resource declarations below this line. 
            
        }

        /// <summary>
        /// this method will be called when user clicks 'Start' button before test starts
        /// Use this function to get a reference to instruments decleared in 'UserAssemble' section
        /// e.g. myARB = (IArbInstrument) SubmoduleService.GetSubmodule(this, "AWG", typeof(IArbInstrument)); 
        ///      where 'AWG' is logical name of instrument
        /// 
        /// After this function instruments will be turned on.
        /// </summary>
        protected override void UserSetup()
        {
            // No instrument references are taken, and UserCleanup has nothing to release.
            base.UserSetup();
            // get instrument handler references
            
        }

        /// <summary>
        /// This method is called when user requests the module to abort.
        /// all your cleanup code goes here
        /// </summary>
        protected override void UserCleanup()
        {
        }

        /// <summary>
        /// Code that will execute per measurement
        /// </summary>
        /// <param name="passParameters"></param>
        /// <returns></returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            
            string s;
            string rfioNumber = null;
            int enumsCount;
            PrimaryOutcome outcome = PrimaryOutcome.Pass;

            string [] alphas = new string[] { "a" };
            // The prompt asks for one value; the first entry of inputCollections becomes the
            // serial-number folder name under the destination root.
            PromptWindow frm = new PromptWindow();
            alphas[0] = "RFIO Serial Number";
            frm.UserConsoleForm(alphas);
            rfioNumber = frm.inputCollections[0];
            // Only the top level of the working directory is searched, and the full path of each
            // file is returned.
            var files = System.IO.Directory
                   .EnumerateFiles(ConfigurationService.WorkingDirectory,
                                   "*Log.txt");

            
            List<string> txtList = new List<string>(files);
            txtList.ToArray();

            // Exactly one matching file is treated as no test log and fails the step. With zero
            // files the loop does nothing and the outcome stays Pass.
            if(txtList.Count == 1)
            {
                s="There is no test Log file in the directory";
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.COMPACT,s);
                outcome = PrimaryOutcome.Fail;
            }
            else
            {
                for(int i=0;i < txtList.Count; i++)
                {
                    string strName=GetTestItemName(txtList[i], out enumsCount);
                    // Files that match no enum value, or that map to this step's own name, stay in
                    // the working directory.
                    if (strName != null && strName != "MoveRFIOLogFiles"){
                        MoveFile(txtList[i], strName, rfioNumber,enumsCount);
                        s=txtList[i]+"  has been moved to the target directory!";
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.COMPACT,s);
                    }
                    
                }
            }   
            return outcome;
        }

        /// <summary>
        /// Checks the enum types in a fixed order (Cannon25Specify, Source, Analyzer, Rfio, WDIF,
        /// BBG, Powersupply, Cannon20Specify, Template) and returns the name of the first value
        /// whose decimal text appears in pFileName, with the value in pEnumsCount. With no match
        /// the count stays -1 and the result is null after any miss.
        /// </summary>
        private string GetTestItemName(string pFileName, out int pEnumsCount)
        {
            bool isContain = false;
            String strName = "";
            pEnumsCount = -1;

            // Enum.GetValues returns values sorted by value, and matching is a plain substring
            // test on the full path. A short value such as 1 therefore matches any path with a "1"
            // in it, including directory names, before a longer value is tried.
            foreach(int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.Cannon25SpecifyEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof (M9430xPretestEnums.Cannon25SpecifyEnum), enumCount);
                    pEnumsCount = enumCount;
                    return strName;
                }
                else
                {
                    strName = null;
                }
            }

            foreach (int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.SourceEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.SourceEnum), enumCount);
                    pEnumsCount = enumCount;

                    return strName;

                }
                else
                {
                    strName = null;
                }
            }

            foreach (int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.AnalyzerEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.AnalyzerEnum), enumCount);
                    pEnumsCount = enumCount;
                    return strName;
                }
                else
                {
                    strName = null;
                }
            }
            
            foreach (int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.RfioEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.RfioEnum), enumCount);
                    pEnumsCount = enumCount;
                    return strName;
                }
                else
                {
                    strName = null;
                }
            }
           
            foreach (int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.WDIFEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.WDIFEnum), enumCount);
                    pEnumsCount = enumCount;
                    return strName;
                }
                else
                {
                    strName = null;
                }
            }
            
            foreach (int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.BBGEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.BBGEnum), enumCount);
                    pEnumsCount = enumCount;
                    return strName;
                }
                else
                {
                    strName = null;
                }
            }
            
            
            foreach (int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.PowersupplyEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.PowersupplyEnum), enumCount);
                    pEnumsCount = enumCount;
                    return strName;
                }
                else
                {
                    strName = null;
                }
            }
            foreach (int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.Cannon20SpecifyEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.Cannon20SpecifyEnum), enumCount);
                    pEnumsCount = enumCount;
                    return strName;
                }
                else
                {
                    strName = null;
                }
            }
            // The last type uses break rather than return, so a match still falls through to the
            // shared return below with the name set.
            foreach(int enumCount in Enum.GetValues(typeof(M9430xPretestEnums.TemplateEnum)))
            {
                isContain = pFileName.Contains(enumCount.ToString());
                if (isContain)
                {
                    strName = Enum.GetName(typeof(M9430xPretestEnums.TemplateEnum), enumCount);
                    pEnumsCount = enumCount;
                    break;
                }
                else {
                    strName = null;
                }
            }
            return strName;
        }
            

        /// <summary>
        /// Renames and relocates one log: the name is rebuilt from the test item name, the enum
        /// value and the current time. The original is copied to a LogBackup folder, then moved to
        /// the serial-number folder. Both folders sit under the configured root.
        /// </summary>
        private void MoveFile(string sourcePath, string pTestItemName,string pSerialnumber,int pEnumsCount)
        {
            string sourcePathText;
            string destinationPath;

            string sn;
            string dirofsn;
            string dirofbackup;
            string destinationBackup;

            // The destination root is the ConfigValue column of the first row in
            // PretestConfig1.csv; the table is read again on every call.
            CSVDrivingData mDataCfg = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\PretestConfig1.csv");
            System.Collections.ArrayList mKeys = mDataCfg.GetKeyDataList();
            string mValue;
            mDataCfg.GetData(mKeys[0].ToString(), "ConfigValue", out mValue);
             //Check if source file exists
            if (!System.IO.File.Exists(sourcePath))
            {
                // A missing source raises an exception here, before any folders are created.
                throw new Exception("File doesn't exist!");
            }

            DateTime current = DateTime.Now;
            sn = System.IO.Path.GetFileName(sourcePath);
            sourcePathText = System.IO.Path.GetFileNameWithoutExtension(sourcePath);
            // Only names holding "Operation0" or "Operation9" get the prefix swapped. For the
            // "Operation0" form, value 115 turns "M9430xPretestModule_Operation0115Log" into the
            // test name followed by "Log". Other names keep their prefix.
            if (sourcePathText.Contains("Operation0"))
            {
                sourcePathText = sourcePathText.Replace("M9430xPretestModule_Operation0"+pEnumsCount.ToString(), pTestItemName);
            }
            else if (sourcePathText.Contains("Operation9"))
            {
                sourcePathText = sourcePathText.Replace("M9430xPretestModule_Operation" + pEnumsCount.ToString(), pTestItemName);
            }            

            // Removes every "Log" in the name, including one inside the test item name.
            sourcePathText = sourcePathText.Replace("Log", "");

            // Appends the local time as a 14-digit yyyyMMddHHmmss stamp and a .txt extension, so
            // moves of the same item in different seconds get distinct names.
            destinationPath = string.Format("{0}_{1:d4}{2:d2}{3:d2}{4:d2}{5:d2}{6:d2}.txt",
            sourcePathText, current.Year, current.Month, current.Day, current.Hour, current.Minute, current.Second);

            dirofsn = System.IO.Path.Combine((string)mValue, pSerialnumber);
            if (!System.IO.Directory.Exists(dirofsn))
            {
                // CreateDirectory also creates any missing parent folders of the configured root.
                System.IO.Directory.CreateDirectory(dirofsn);
                
            }

            destinationPath = System.IO.Path.Combine((string)mValue, pSerialnumber, destinationPath);

            dirofbackup = System.IO.Path.Combine((string)mValue, "LogBackup");
            if (!System.IO.Directory.Exists(dirofbackup))
            {
                System.IO.Directory.CreateDirectory(dirofbackup);
            }
            // The backup keeps the original file name, so an earlier backup with the same name is
            // overwritten by the copy below.
            destinationBackup = System.IO.Path.Combine((string)mValue, "LogBackup",sn);

            try
             {

                 // The copy comes first so the backup exists before the source is removed. The
                 // move does not overwrite, so an existing target throws. Either failure is
                 // rethrown with the original as its inner exception.
                 System.IO.File.Copy(sourcePath, destinationBackup, true);
                 System.IO.File.Move(sourcePath, destinationPath);

             }
             catch (Exception e)
             {
                 throw new Exception("Failed to move file!", e);
             }
        }   
#endregion

// End Algorithm Source code
    }
    #endregion // usersourcecode
}
