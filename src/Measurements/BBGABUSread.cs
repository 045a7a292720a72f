/*
 * Runs the BBG analog-bus (ABUS) read test. Setup takes a VISA address from the first row of the
 * host verification CSV, opens the session, builds and initializes a SourceModule, records the
 * board serial number and then loads the ABUS CSV, whose rows become the subtests. UserRun first
 * reads Reference_5V and ACOM to build a two-point linear correction. It then walks the rows,
 * checks each corrected reading against the row's LL(V) and UL(V) limits, logs a result line and
 * posts a condition status. UserRun depends on mSource, mSubTests and mDrivingData from UserSetup,
 * and UserCleanup disposes mSource.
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
using Agilent.ModularInstruments.Core.Module;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <Prime>True</Prime>
    [CalTestAlgorithm(504, "BBGABUSread")]
    [DesignerCategory("Code")]
    internal class BBGABUSread : M9430xPretestBase
    {
        /// <summary>
        /// Created and initialized in UserSetup. Every bus reading and trigger setting in UserRun
        /// goes through it.
        /// </summary>
        protected Agilent.ObtPhysics.ModuleDriver.TRxModule.Source.SourceModule mSource;
        /// <summary>
        /// Gain a and offset b of Y=a*X+b. Both are computed once per UserRun call from the
        /// Reference_5V and ACOM readings and applied to every row after the third.
        /// </summary>
        protected Double Abuscalfactora;
        protected Double Abuscalfactorb;
        protected VisaSession mVisaSession = new VisaSession();
        /// <summary>
        /// This class provides a derived CAL TEST algorithm.
        /// </summary>
        /// <param name="container">
        /// Container for supporting designer features.
        /// </param>
        public BBGABUSread(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// This class provides a derived CAL TEST algorithm.
        /// </summary>
        public BBGABUSread() : base()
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
            // Only the VisaAddress of the first host verification row is used. Those rows are then
            // cleared, and mSubTests is replaced at the end of setup by the ABUS CSV keys, so the
            // two files are read in that order.
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out tempvalue);
            mDrivingData.Clear();

            //初始化board
            mVisaSession.Open(tempvalue, 10000, false);
            // Both settings reach the SourceModule constructor as string pairs whose values are
            // the text "true".
            Dictionary<string, string> initconfig = new Dictionary<string, string>();
            initconfig.Add("CanUseBackplaneReference", "true");
            initconfig.Add("WithoutGenerateTable", "true");

            // The model name and code come from the session opened just above, so Open must
            // succeed before the module can be built.
            mSource = new SourceModule(mVisaSession.ModelName, mVisaSession.ModelCode, mVisaSession as ISession, null, initconfig);

            mSource.Initialize();
            mSerialNumberofBoard = mSource.GetBoardSerialNumber(0);
            //============================================
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBGAbusread.csv");
            // From here on mDrivingData is the ABUS CSV. Its row order decides which rows get the
            // position-based handling in UserRun.
            mSubTests = mDrivingData.GetKeyDataList();
        }

        override protected void UserCleanup()
        {
            mSource.Dispose();            
            base.UserCleanup();
        }
        //============================================
        //测试项目/算法体
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;

            int tempOperationNumber = OperationNumber;
            string singleTestResult;
            string desc;

            double checkdata, limitdata, upperlimitdata;

            // These four settings are passed unchanged to every MeasureABus call, including the
            // two reference readings.
            int destrange= 60000;

            int samp =10;

            int navg = 3;

            int delay = 1;

            // One step per CSV row. IncrementProgress is called once per row attempt inside the
            // condRepeat loop.
            SetProgressBarTotalSteps(mSubTests.Count);
            desc = string.Format("Abuscalibration");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);

            // The reference readings are taken once, before the repeat loop, so a testRepeat pass
            // reuses them. [0] takes the first element of each returned result.
            Double Reference_5V = mSource.MeasureABus("Reference_5V", destrange, samp, navg, delay)[0];
            Double ACOM = mSource.MeasureABus("ACOM", destrange, samp, navg, delay)[0];

            // A two-point fit that maps the raw ACOM reading to 0 V and the raw Reference_5V
            // reading to 5 V. Example: Reference_5V = 4.9 and ACOM = 0.1 give a = 5 / 4.8 =
            // 1.041667 and b = 5 - 1.041667 * 4.9 = -0.104167, so a raw 0.1 maps to 0. If the two
            // readings are equal, the double division throws nothing and a and b become
            // non-finite.
            Abuscalfactora = (5.0 - 0.0) / (Reference_5V - ACOM);
            Abuscalfactorb = 5.0 - Abuscalfactora * Reference_5V;


            desc = string.Format("Y=a*X+b");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
            desc = string.Format("a= {0}, b={1}",Abuscalfactora,Abuscalfactorb);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
            PrimaryOutcome testResult = PrimaryOutcome.Pass;
            // The whole pass repeats while checkFlagsAndPause reports testRepeat. testResult is
            // reset at the start of each pass.
            do
            {
                testResult = PrimaryOutcome.Pass;
                testRepeat = false;

                //设置打印信息
                #region Printoutresult


                mSource.Triggers[0].Threshold = 2.5;
                // Apply sends the threshold just set on trigger 0. Trigger 1 follows the same
                // set-then-apply order, and both run at the start of every pass.
                mSource.Triggers[0].Apply();

                mSource.Triggers[1].Threshold = 2.5;
                mSource.Triggers[1].Apply();

                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                desc = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);


                desc = string.Format("BBGAbusread");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
                // The 50-wide blank column matches the 30-wide name plus the 20-wide raw value
                // that start each result line before "| ".
                desc = string.Format("{0,-50}| {1}", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
                desc = string.Format("{0,-50}| {1}", "", "(V)         (V)       (V)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
                desc = string.Format("{0,-50}| {1}", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
                #endregion
                //里面是测试项目
                for (int index = 0; index < mSubTests.Count; ++index)
                {
                    // Each row gives the ABUS item name in Meas and inclusive limits in LL(V) and
                    // UL(V). These are read even for rows that are then skipped.
                    mDrivingData.GetData(mSubTests[index].ToString(), "Meas", out desc);
                    mDrivingData.GetData(mSubTests[index].ToString(), "LL(V)", out limitdata);
                    mDrivingData.GetData(mSubTests[index].ToString(), "UL(V)", out upperlimitdata);

                    // Once testRepeat or an abort is seen, the remaining rows are skipped, but the
                    // loop still walks through them.
                    if (!testRepeat && !AbortRequested)
                    {
                        // Saved so a condRepeat retry of this row starts from the outcome before
                        // the row, and a Fail from the discarded attempt does not carry over.
                        // Fails from earlier rows still carry.
                        PrimaryOutcome rowStartOutcome = testResult;
                        do
                        {
                            testResult = rowStartOutcome;
                            Double value;
                            // The first three CSV rows are handled by position, not by name. Row 0
                            // logs the raw Reference_5V and checks the constant 5.0, row 1 logs
                            // ACOM and checks 0.0, and row 2 checks the gain a, so its limits
                            // bound the calibration factor. Reordering the CSV changes what these
                            // rows test.
                            if (index == 0)
                            {
                                value = Reference_5V;
                                checkdata = 5.0;
                            }
                            else if (index == 1)
                            {
                                value = ACOM;
                                checkdata = 0.0;
                            }
                            else if (index == 2)
                            {
                                value = (Double)Abuscalfactora;
                                checkdata = (Double)Abuscalfactora;
                            }
                            else
                            {
                                // Later rows measure the bus item named in Meas and check the
                                // corrected a*X+b. With a = 1.041667 and b = -0.104167, a raw 3.0
                                // becomes 3.125 - 0.104167 = 3.021.
                                value = (Double)mSource.MeasureABus(desc, destrange, samp, navg, delay)[0];
                                checkdata = (Double)Abuscalfactora * value + Abuscalfactorb;
                            }
                            // The log line keeps the raw value. The limit check and status below
                            // use checkdata.
                            singleTestResult = string.Format("{0,-30}{1,-20:F3}| ", desc,value);
                            //写入库
                            checkFlagsAndPause((int)index, checkdata, "", out condRepeat, out testRepeat, out abortFlag);
                            // An abort sets Abort here, but an out-of-limit value on the same row
                            // then overwrites it with Fail_TestParameters.
                            if (AbortRequested) testResult = PrimaryOutcome.Abort;

                            // Both bounds are inclusive: with LL 4.9 and UL 5.1, a value of
                            // exactly 5.1 passes.
                            if (checkdata >= limitdata & checkdata <= upperlimitdata)
                            {
                                singleTestResult = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  PASS", singleTestResult, checkdata, limitdata, upperlimitdata);
                            }
                            else
                            {
                                singleTestResult = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", singleTestResult, checkdata, limitdata, upperlimitdata);
                                testResult = PrimaryOutcome.Fail_TestParameters;
                            }

                            // mPADB_str_count advances on every attempt, retries included, so each
                            // attempt takes its own slot in sTempPrintResults.
                            sTempPrintResults[mPADB_str_count] = singleTestResult;
                            ++mPADB_str_count;
 
                            string statusLabel;
                            statusLabel = string.Format("ABUS item(string);raw data(double)");
                            // The label is the item name and the raw reading to three decimals,
                            // separated by a semicolon.
                            statusLabel = string.Format("{0};{1:F3}",desc, value);
                            bool bLimitsFlag;
                            // The status Pass or Fail comes from MiscUtils.CheckLimits on the same
                            // value and limits. It is separate from the PASS/FAIL text chosen
                            // above.
                            bLimitsFlag = MiscUtils.CheckLimits(checkdata, limitdata, upperlimitdata);
                            StatusService.UpdateConditionStatus(this, statusLabel, checkdata, limitdata, upperlimitdata, bLimitsFlag ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                            IncrementProgress();
                        }
                        while (condRepeat);
                    }
                }
            }
            while (testRepeat);
            // Returns the last pass's outcome: Pass, Fail_TestParameters if any row failed, or
            // Abort.
            return testResult;
        }
        /// <summary>
        /// latchValues is sized from latchList when the class's statics are set up, so it has zero
        /// entries while the list is empty.
        /// </summary>
        static string[] latchList = {};
        static UInt32[] latchValues = new UInt32[latchList.Length];
    }
}
