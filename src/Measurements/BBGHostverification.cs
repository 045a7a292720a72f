/*
 * Checks that the VISA instrument at a configured address is the expected host. Setup opens the
 * session at the first CSV row's VisaAddress and keeps all rows as subtests. UserRun checks
 * whether each row's Modulename occurs in the session's model name; the test passes if any row
 * matches and fails if none does, with one condition status per pass. findmodule separately walks
 * every VISA instrument through the visa32 API and reports whether any model name contains a given
 * text. UserCleanup closes the session.
 */
using System;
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
using Agilent.TMDeveloper.ComponentModel.Services;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <Prime>True</Prime>
    [CalTestAlgorithm(501, "BBGHostverification")]
    [DesignerCategory("Code")]
    internal class BBGHostverification : M9430xPretestBase
    {
        /// <summary>
        /// The VISA attribute id passed to viGetAttribute to read a model name. unchecked keeps the
        /// bit pattern, because the hex literal is larger than Int32.MaxValue.
        /// </summary>
        private const int VI_ATTR_MODEL_NAME = unchecked((int)0xBFFF0077);

        protected VisaSession mVisaSession = new VisaSession();
        /// <summary>
        /// This class provides a derived CAL TEST algorithm.
        /// </summary>
        /// <param name="container">
        /// Container for supporting designer features.
        /// </param>
        public BBGHostverification(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// This class provides a derived CAL TEST algorithm.
        /// </summary>
        public BBGHostverification() : base()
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
            // Unlike the other BBG tests, the rows are not cleared here, because UserRun reads
            // Modulename from every row.
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out tempvalue);

            //初始化board
            mVisaSession.Open(tempvalue, 10000, false);
        }

        override protected void UserCleanup()
        {
            mVisaSession.Close();           
            base.UserCleanup();
        }

        //============================================
        //BBGHostverificationAlgorithm
        protected bool findmodule(string mymodulename)
        {
            int ins_cnt, index, nl;
            // One 256-character buffer is reused. viFindRsrc and viFindNext write a resource
            // string into it, and viGetAttribute overwrites it with a model name.
            System.Text.StringBuilder desc = new System.Text.StringBuilder(256);
            Int32 hi;

            // A non-zero status from opening the default resource manager ends the search with
            // false.
            if (visa32.viOpenDefaultRM(out hi) != 0)
            {
                visa32.viClose(hi);
                return false;
            }

            // ins_cnt receives the number of INSTR resources found and desc the first of them. nl
            // is the find handle that viFindNext advances.
            visa32.viFindRsrc(hi, "?*INSTR", out nl, out ins_cnt, desc);
            Int32 t;

            // The first resource is checked on its own. If it cannot be opened, the loop below
            // still tries the rest.
            bool firstOpened = visa32.viOpen(hi, desc.ToString(), 0, 1000000, out t) == 0;
            if (!firstOpened)
            {
                visa32.viClose(t);
            }
            if (firstOpened)
            {
                visa32.viGetAttribute(t, VI_ATTR_MODEL_NAME, desc);
                visa32.viClose(t);
            }
            if (firstOpened && desc.ToString().Contains(mymodulename))
            {
                return true;
            }
            else
            {
                // Starts at 1 because the first resource was handled above, so ins_cnt resources
                // are tried in all. A resource that fails to open is skipped.
                for (index = 1; index < ins_cnt; index++)
                {
                    visa32.viFindNext(nl, desc);

                    if (visa32.viOpen(hi, desc.ToString(), 0, 1000000, out t) != 0)
                    {
                        visa32.viClose(t);
                        continue;
                    }
                    visa32.viGetAttribute(t, VI_ATTR_MODEL_NAME, desc);
                    visa32.viClose(t);
                    if (desc.ToString().Contains(mymodulename))
                    {
                        return true;
                    }
                }
                visa32.viClose(hi);
                return false;
            }

        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int tempOperationNumber = OperationNumber;
            string singleTestResult;
            string desc;
            string modulename;
            int index;
            PrimaryOutcome testResult = PrimaryOutcome.Pass;
            bool bLimitsFlag = true;

            SetProgressBarTotalSteps(mSubTests.Count);
            do
            {
                testResult = PrimaryOutcome.Pass;
                testRepeat = false;
                bLimitsFlag = true;
                index = 0;

                //设置打印信息
                #region Printoutresult
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                desc = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);


                desc = string.Format("BBGHostverification");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
                #endregion

                // Reset at the start of every pass, so a match from an earlier pass does not
                // count.
                bool id_match = false;
                //里面是测试项目
                for (index = 0; index < mSubTests.Count; ++index)
                {
                    mDrivingData.GetData(mSubTests[index].ToString(), "Modulename", out modulename);

                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            string hostname = mVisaSession.ModelName;
                            // The model name comes from the session opened in UserSetup, not from
                            // findmodule. Contains is case-sensitive, and an empty Modulename
                            // always matches.
                            if (hostname.Contains(modulename))
                            {
                                id_match = true;
                            }
                            desc = string.Format("Host name{0} is {1}", index, hostname);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, desc);
                            //写入库
                            checkFlagsAndPause(index, 1, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested) testResult = PrimaryOutcome.Abort;
                            IncrementProgress();
                        }
                        while (condRepeat);
                    }

                }
                // Failure needs every row to miss. For the model name "AB100X", rows "CD" and
                // "B10" still pass, because "B10" occurs in it.
                if (!id_match)
                {
                    desc = string.Format("Host verified Fail");
                    testResult = PrimaryOutcome.Fail_TestParameters;
                    bLimitsFlag = false;
                }
                string statusLabel;
                statusLabel = string.Format("BBGHostverification(string)");
                statusLabel = string.Format("{0}", "BBGHostverification");
                bool bLimitsFlag0;
                bLimitsFlag0 = bLimitsFlag;
                // Posted once per pass after the row loop, with value 1 or 0 against limits 1 to
                // 1, even when rows were skipped.
                StatusService.UpdateConditionStatus(this, statusLabel, bLimitsFlag?1:0,
                    1, 1, bLimitsFlag0? CalTestStatusEnum.Pass:CalTestStatusEnum.Fail);

            }
            while (testRepeat);
            // Returns Pass, Fail_TestParameters when no row matched, or Abort. A miss after an
            // abort replaces Abort with Fail_TestParameters.
            return testResult;
        }
        /// <summary>
        /// latchValues is sized from latchList, so it has zero entries while the list is empty.
        /// </summary>
        static string[] latchList = { }; 
		static UInt32[] latchValues = new UInt32[latchList.Length];
    }
}
