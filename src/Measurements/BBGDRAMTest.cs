/*
 * Runs the baseband generator DRAM self-test on a source module as one test step and reports a
 * single pass or fail. Setup reads the VISA address from the first row of BBGHostverification.csv,
 * opens the session, builds and initializes the SourceModule and reads the board serial number.
 * The run depends on that state, and cleanup disposes the module. The run checks the serial
 * number, resets the result count, calls the self-test, stores a text line in sTempPrintResults
 * and posts the outcome to StatusService. The flags from checkFlagsAndPause repeat either the
 * single attempt (condRepeat) or the whole run (testRepeat).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.TMFramework;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using System.ComponentModel;
using Agilent.ModularInstruments.Common;
using Agilent.ModularInstruments.Module.M960x.IVI;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Generic;
using Mjolinq.Core;
using Mjolinq.JMP;
using Mjolinq.SQL;
using BitMapSampleCs;
using Keysight.ModularInstruments.Core;
using System.IO.Ports;
using System.Windows.Forms;
 using Agilent.Apa.MfgTools.MfgUtils;
 using Agilent.ObtPhysics.ModuleDriver.TRxModule.Source;
 using Agilent.ModularInstruments.Common.IO;
 using Agilent.SAFaultDetectives.TestLib;
 using Agilent.ModularInstruments.Core.Calibration;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithm(505, "BBGDRAMTest", OperationTypeEnum.Auto, OperationRecoverTypeEnum.Resume)]
    [DesignerCategory("Code")]
    internal class BBGDRAMTest : M9430xPretestBase
    {
        static string[] latchList = new string[] { };
        static uint[] latchValues = new uint[latchList.Length];
        protected Agilent.ObtPhysics.ModuleDriver.TRxModule.Source.SourceModule mSource;
        protected VisaSession mVisaSession = new VisaSession();
        public BBGDRAMTest(System.ComponentModel.IContainer container)
            : base(container)
        { }
        public BBGDRAMTest()
            : base()
        { }
        protected override void UserSetup()
        {
            base.UserSetup();
            // Only the first key row of this table is used, for its VisaAddress, so the table
            // needs at least one row for mSubTests[0] to exist.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\BBGHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string resString;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out resString);
            mDrivingData.Clear();
            // The session must be open before the SourceModule is built from its model name and
            // model code.
            mVisaSession.Open(resString, 10000, false);
            Dictionary<string, string> initOptionDic = new Dictionary<string, string>();
            initOptionDic.Add("CanUseBackplaneReference", "true");
            initOptionDic.Add("WithoutGenerateTable", "true");
            mSource = new SourceModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession, null, initOptionDic);
            mSource.Initialize();
            // Reads the serial from board index 0; UserRun fails the run at once when this is null
            // and then skips the self-test.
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

            // The total is the row count of the host-verification table, while each attempt below,
            // repeats included, adds one step.
            base.SetProgressBarTotalSteps(mSubTests.Count);

        // Restart point for a whole-run repeat, so the outcome, result count and start info are
        // set again on each pass.
        OneLoop:
            PrimaryOutcome retVal = PrimaryOutcome.Pass;
            testRepeat = false;
            string strMessage;
            if (mSerialNumberofBoard == null)
            {
                strMessage = "Can not read SN from the board,Please check it !";
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
                return PrimaryOutcome.Fail;
            }
            // Results are written from index 0 of sTempPrintResults on every pass, so a repeated
            // run overwrites the earlier lines instead of appending to them.
            mPADB_str_count = 0;
            string strResponse;
            int i;
            SetStartInfoOfPADB();

            sStationName = SystemInformation.ComputerName;
            strMessage = string.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);

            strMessage = string.Format("BBGDRAMTest");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);

                    // The body runs once, and the abort check skips the self-test when an abort
                    // has already been requested.
                    for (i = 0; i < 1; i++)
                    {
                        if (testRepeat == false && !AbortRequested)
                        {
                            do
                            {
                                // Each repeated attempt starts again from Pass, so only the latest
                                // attempt decides the outcome.
                                retVal = PrimaryOutcome.Pass;
                               
                                bool ret;
                                // True means the DRAM self-test passed; the response text is not
                                // used further here.
                                ret = mSource.BBG.DramSelfTest(out strResponse);
                                if (ret)
                                    strMessage = string.Format("BBGDRAMTest 1 PASS");
                                else
                                {
                                    strMessage = string.Format("BBGDRAMTest 0 FAIL");
                                    retVal = PrimaryOutcome.Fail;
                                }
                                sTempPrintResults[mPADB_str_count] = strMessage;
                                mPADB_str_count++;
                                // Passes index 0 and the constant value 1; its out flags choose a
                                // repeat of this attempt or a restart from OneLoop.
                                checkFlagsAndPause(0, 1, "", out condRepeat, out testRepeat, out abortFlag);
                                if (AbortRequested)
                                    retVal = PrimaryOutcome.Abort;

                                string strMessageFlow = string.Format("BBGDRAMTest(string)");
                                strMessageFlow = string.Format("{0}", "BBGDRAMTest");
                                bool limitCheck = ret;
                                // The result is reported as 1 or 0 against limits of 1 to 1, so
                                // the condition passes only when ret is true.
                                StatusService.UpdateConditionStatus(this, strMessageFlow, (ret == true ? 1 : 0), 1, 1, (limitCheck == true ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed));
                                base.IncrementProgress();
                            } while (condRepeat);
                        }
                    }
            // A whole-run repeat jumps back to OneLoop, which logs the station again and reruns
            // the self-test.
            if (testRepeat) goto OneLoop;


            return retVal;
        }
    }
}
