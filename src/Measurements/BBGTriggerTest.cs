/*
 * Runs the source module's trigger-signal self-test as one test step and reports a single pass or
 * fail. Setup opens a VISA session at the address in the first row of BBGHostverification.csv,
 * builds and initializes the SourceModule and reads the board serial number. Cleanup disposes the
 * module. The run logs the station name, calls the self-test, writes a result line into
 * sTempPrintResults at index mPADB_str_count and posts the outcome to StatusService. The flags
 * from checkFlagsAndPause repeat either the single attempt or the whole run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Agilent.ModularInstruments.Common;
using Agilent.ModularInstruments.Common.IO;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Helper;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Source;
using Agilent.Cmp.Driver.Encapsulation;
using Agilent.ModularInstruments.Core;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Downconverter;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Downconverter.Carrier;
using System.IO.Ports;
using Ivi.Driver;
using Agilent.ModularInstruments.Core.Calibration;
using BitMapSampleCs;
using Agilent.SAFaultDetectives.TestLib;
using Keysight.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Register;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithm(506, "BBGTriggerTest", OperationTypeEnum.Auto, OperationRecoverTypeEnum.Resume)]
    [DesignerCategory("Code")]
    class BBGTriggerTest : M9430xPretestBase
    {
        static string[] latchList = new string[] { };
        static uint[] latchValues = new uint[latchList.Length];
        protected Agilent.ObtPhysics.ModuleDriver.TRxModule.Source.SourceModule mSource;
        protected VisaSession mVisaSession = new VisaSession();
        public BBGTriggerTest(IContainer container)
            : base(container)
        { }
        public BBGTriggerTest()
            : base()
        { }
        protected override void UserSetup()
        {
            base.UserSetup();
            // Only the first key row is read, for its VisaAddress, so the table must hold at least
            // one row for mSubTests[0] to exist.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\BBGHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string resString;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out resString);
            mDrivingData.Clear();
            // The session has to be open here because the SourceModule constructor below takes its
            // model name and model code.
            mVisaSession.Open(resString, 10000, false);
            Dictionary<string, string> initOptionDic = new Dictionary<string, string>();
            initOptionDic.Add("CanUseBackplaneReference", "true");
            initOptionDic.Add("WithoutGenerateTable", "true");
            mSource = new SourceModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession, null, initOptionDic);
            mSource.Initialize();
            // The serial number is stored, but this run does not check it before the self-test.
            mSerialNumberofBoard = mSource.GetBoardSerialNumber(0);
        }
        protected override void UserCleanup()
        {
            mSource.Dispose();
            base.UserCleanup();
        }
        public override TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int currOperationNumber = OperationNumber;

            // The total is the host-verification row count, while each attempt below, repeats
            // included, adds one step.
            base.SetProgressBarTotalSteps(mSubTests.Count);
        // Restart point for a whole-run repeat triggered by testRepeat.
        OneLoop:
            PrimaryOutcome retVal = PrimaryOutcome.Pass;
            testRepeat = false;
            string strMessage;
            int i;

            sStationName = SystemInformation.ComputerName;
            strMessage = string.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            strMessage = string.Format("BBGTriggerTest");

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            i = 0;
                // The body runs once, and the abort check skips the self-test when an abort is
                // already requested.
                for (i = 0; i < 1; i++)
                {
                    if (testRepeat == false && !AbortRequested)
                    {
                        do
                        {
                            // Each attempt starts from Pass, so only the last attempt sets the
                            // outcome.
                            retVal = PrimaryOutcome.Pass;
                            string strResponse;
                            bool ret;
                            // True means the trigger self-test passed; strResponse is not used
                            // further here.
                            ret = mSource.TriggerSignalSelfTest(out strResponse);

                            if (ret)
                                strMessage = string.Format("TriggerTest  1 PASS");
                            else
                            {
                                strMessage = string.Format("TriggerTest 0 FAIL");
                                retVal = PrimaryOutcome.Fail;
                            }
                            // mPADB_str_count is not reset in this run, so the line goes after any
                            // lines already counted, and each repeat adds another line.
                            sTempPrintResults[mPADB_str_count] = strMessage;
                            mPADB_str_count++;
                            // Index 0 and the constant 1 are passed; the out flags select a repeat
                            // of this attempt or of the whole run.
                            checkFlagsAndPause(0, 1, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested)
                                retVal = PrimaryOutcome.Abort;

                            string strMessageFlow = string.Format("TriggerTest(string)");
                            strMessageFlow = string.Format("{0}", "TriggerTest");
                            bool limitCheck = ret;
                            // Reports 1 or 0 against limits of 1 to 1, so the condition passes
                            // only when ret is true.
                            StatusService.UpdateConditionStatus(this, strMessageFlow, (ret == true ? 1 : 0), 1, 1, (limitCheck == true ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed));
                            base.IncrementProgress();
                        } while (condRepeat);
                    }
                }
            // Restarts from OneLoop, which logs the station again and reruns the self-test.
            if (testRepeat) goto OneLoop;
            return retVal;
        }
    }
}
