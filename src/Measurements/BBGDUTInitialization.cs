/*
 * Reads and reports identification data from the BBG board. Setup opens the VISA address from the
 * host verification CSV, builds the same SourceModule as the ABUS test and loads the
 * BBGDUTInitialization CSV, whose Meas column names the item to read on each row. UserRun compares
 * each row's name against a fixed set of items: FPGA version and date, temperature, hardware
 * fields, part and serial numbers, revisions, board name and option flags. It posts one condition
 * status per row with the text read. Only the FpgaVersion row can set a failure, when its major
 * version is 1, and a version string without a dot throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Modules.TemplateModule.Measurements;
using Agilent.CalTest.Modules.TemplateModule.Utilities;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.SAFaultDetectives.MiscUtils;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMFramework.ComponentModel;

using Agilent.CalTest.Modules.M9430xPretest;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Supervisor;
using Agilent.SAFaultDetectives.NPITestbase.InstrumentControl;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Common;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <Prime>True<Prime>
    [CalTestAlgorithm(503, "BBGDUTInitialization")]
    [DesignerCategory("Code")]
    internal class BBGDUTInitialization : M9430xPretestBase
    {
        /// <summary>
        /// Built in UserSetup and disposed in UserCleanup. Every read in UserRun goes to board
        /// index 0 through it.
        /// </summary>
        protected Agilent.ObtPhysics.ModuleDriver.TRxModule.Source.SourceModule mSource;
        protected VisaSession mVisaSession = new VisaSession();


        /// <summary>
        /// This class provides a derived CAL TEST algorithm.
        /// </summary>
        /// <param name="container">
        /// Container for supporting designer features.
        /// </param>
        public BBGDUTInitialization(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// This class provides a derived CAL TEST algorithm.
        /// </summary>
        public BBGDUTInitialization() : base()
        {
        }
        //============================================
        //重写的继承方法：
        //测试设备/数据采集相关设置
        override protected void UserSetup()
        {
            base.UserSetup();
            //数据导入：默认为csv文件
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBGHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string tempvalue;
            // Only the VisaAddress of the first host verification row is needed. The rows are
            // cleared before the session opens.
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out tempvalue);
            mDrivingData.Clear();

            //初始化board
            mVisaSession.Open(tempvalue, 10000, false);
            Dictionary<string, string> initconfig = new Dictionary<string, string>();
            initconfig.Add("CanUseBackplaneReference", "true");
            initconfig.Add("WithoutGenerateTable", "true");

            // The model name and code come from the session opened just above, so that open must
            // succeed first.
            mSource = new SourceModule(mVisaSession.ModelName, mVisaSession.ModelCode, mVisaSession as ISession, null, initconfig);

            mSource.Initialize();

            mSerialNumberofBoard = mSource.GetBoardSerialNumber(0);

            // Replaces the host verification rows with this test's rows, which become mSubTests
            // for UserRun.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBGDUTInitialization.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        override protected void UserCleanup()
        {
            mSource.Dispose();
            base.UserCleanup();
        }
        //============================================
        //BBGDUTInitializationAlgorithm
        //测试项目/算法体
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int tempOperationNumber = OperationNumber;
            string singleTestResult;
            string desc;

            int index;
            PrimaryOutcome testResult = PrimaryOutcome.Pass;


            // data holds the latest text read and is not reset between rows. A row whose Meas
            // matches no branch posts the previous row's value.
            String data = "";
            String fpgaVer;
            String[] firstArray;
            string statusLabel;
            // Declared outside the repeat loop and changed only by the FpgaVersion branch. Once a
            // major version of 1 sets it false, every later status in this call is posted as Fail,
            // on later rows and later passes, until another FpgaVersion row sets it true.
            bool bLimitsFlag = true;

            // The whole pass repeats while checkFlagsAndPause reports testRepeat.
            do
            {
                // testResult goes back to Pass on each pass, but bLimitsFlag does not.
                testResult = PrimaryOutcome.Pass;
                testRepeat = false;
                index = 0;
                
                    sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                    desc = string.Format("TestStation: {0}", sStationName);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);


                    desc = string.Format("BBGDUTInitialization");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
                 
                    //里面是测试项目
                    for (index = 0; index < mSubTests.Count; ++index)
                {
                    mDrivingData.GetData(mSubTests[index].ToString(), "Meas", out desc);
                    // The Value column is read into statusLabel, but every path overwrites
                    // statusLabel before it is posted.
                    mDrivingData.GetData(mSubTests[index].ToString(), "Value", out statusLabel);

                    if (!testRepeat && !AbortRequested)
                    {
                        // testResult is not restored when condRepeat retries a row, so a Fail from
                        // an earlier attempt stays.
                        do
                        {
                            // string.Equals compares exactly and is case-sensitive. "FpgaVersion"
                            // has no space, while the other item names do.
                            if (string.Equals(desc, "FpgaVersion"))
                            {
                                data = mSource.GetFpgaVersion(0);
                                // A version without a dot throws an Exception, which leaves
                                // UserRun without posting a status for the row. Split on '.' makes
                                // the first field the major version.
                                if (data.Contains("."))
                                {
                                    firstArray = data.Split('.');
                                }
                                else
                                {
                                    throw (new Exception("Read FPGA Version Error"));
                                }
                                // Convert.ToInt16 parses the major field. A non-numeric field
                                // throws FormatException, and one outside the Int16 range throws
                                // OverflowException. Example: "1.7" gives 1 and fails, while "2.0"
                                // gives 2 and passes.
                                if (Convert.ToInt16(firstArray[0]) == 1)
                                {
                                    testResult = PrimaryOutcome.Fail_TestParameters;
                                    bLimitsFlag = false;
                                }
                                else
                                {
                                    bLimitsFlag = true;
                                }
                                statusLabel = string.Format("BBGDUTInitialization(string);Read Value(string)");
                                // This extra status reports the major field under the GoldenImage
                                // label, with value 1 for pass or 0 for fail, checked against
                                // limits 1 to 1. The row also gets the general status below, so
                                // FpgaVersion posts two.
                                statusLabel = string.Format("{0};{1}","GoldenImage", firstArray[0]);
                                bool bLimitsFlag1;
                                bLimitsFlag1 = bLimitsFlag;
                                StatusService.UpdateConditionStatus(this, statusLabel, bLimitsFlag ? 1 : 0,
                                    1, 1, bLimitsFlag1 ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }
                            else if (string.Equals(desc, "Fpga Date"))
                            {
                                data = mSource.GetFpgaDate(0);
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "Board Temperature"))
                            {
                                data = mSource.BBG.Temperature.ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data); 
                            }
                            else if (string.Equals(desc, "Hardware ID"))
                            {
                                UInt16 abc = mSource.Service.GetBoardHardwareRevision(0);
                                // Hardware ID is bits 5 to 15 of the revision word: shift right by
                                // 5, then keep 11 bits with 0x7FF. Example: 0x0123 (291) gives 291
                                // >> 5 = 9.
                                abc = (UInt16)((abc >> 5) & 0x7FF);
                                data = abc.ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "HW Revision"))
                            {
                                UInt16 abc = mSource.Service.GetBoardHardwareRevision(0);
                                // HW Revision is the low 5 bits of the revision word, so 0x0123
                                // gives 3. The word is read from the board again, not shared with
                                // the Hardware ID row.
                                abc = (UInt16)(abc & 0x1F);
                                data = abc.ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "Part Number"))
                            {
                                // Part number, material revision, Of revision, board name and
                                // option flags are each read from board 0 through Service and
                                // turned into text with ToString.
                                data = mSource.Service.GetBoardPartNumber(0).ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "Serial Number"))
                            {
                                data = mSource.GetBoardSerialNumber(0);
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "Material Revision"))
                            {
                                data = mSource.Service.GetBoardMaterialRevision(0).ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "Of Revision"))
                            {
                                data = mSource.Service.GetBoardOfRevision(0).ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "Board Name"))
                            {
                                data = mSource.Service.GetBoardName(0).ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            else if (string.Equals(desc, "Option Flags"))
                            {
                                data = mSource.Service.GetBoardOptionFlags(0).ToString();
                                singleTestResult = string.Format("{0,-20}{1,-20}", desc, data);
                            }
                            //写入库
                            checkFlagsAndPause(index, 1, "", out condRepeat, out testRepeat, out abortFlag);
                            // Abort replaces a Fail set earlier on this row, because nothing after
                            // this line changes testResult.
                            if (AbortRequested) testResult = PrimaryOutcome.Abort;


                            statusLabel = string.Format("BBGDUTInitialization(string);Read Value(string)");
                            // Every row posts its name and the text read, with value 1 or 0 from
                            // bLimitsFlag checked against limits 1 to 1.
                            statusLabel = string.Format("{0};{1}", desc, data);
                            bool bLimitsFlag0;
                            bLimitsFlag0 = bLimitsFlag;
                            StatusService.UpdateConditionStatus(this, statusLabel, bLimitsFlag ? 1 : 0,
                                1, 1, bLimitsFlag0 ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            IncrementProgress();
                        }
                        while (condRepeat);
                    }
                }
            }
            while (testRepeat);
            // Returns Pass, Fail_TestParameters after a major version of 1, or Abort.
            return testResult;
        }
        /// <summary>
        /// latchValues takes its length from latchList, so it has zero entries while the list is
        /// empty.
        /// </summary>
        static string[] latchList = { }; 
		static UInt32[] latchValues = new UInt32[latchList.Length];
    }
}
