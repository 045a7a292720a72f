/*
 * Runs the wideband IF digitizer's DRAM self test and reports a single pass/fail condition.
 * UserSetup reads a VISA address from the first row of the host verification CSV, opens the
 * session, builds and initializes a ReceiverModule on it, and records board 0's serial number.
 * UserRun logs the station name, calls DramSelfTest, and logs PASS or FAIL. It reports the result
 * to StatusService as a 1 or 0 checked against limits of 1, repeating as the flags from
 * checkFlagsAndPause ask. UserCleanup disposes the receiver before the base cleanup, so UserSetup
 * must have created it first.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ObtPhysics.ModuleDriver.Common.IO;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.MTFWrappers;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common.Database;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.UtilityServices;
using Agilent.ObtPhysics.ModuleDriver.Core;
using Agilent.Apa.Padb;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.InstrumentIO;
using Agilent.SAFaultDetectives.TestLib;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Class for the DRAM self test of the wideband IF digitizer.
    /// Logging verbosity is always DetailedVerification.
    /// </summary>
    /// 
    [DesignerCategory("Code")]
    [CalTestAlgorithm(405, "WDIFDRAMTest", OperationTypeEnum.Individual, OperationRecoverTypeEnum.Retest)]
    internal class WDIFDRAMTest : M9430xPretestBase
    {
        protected ReceiverModule mReceiver;
        protected VisaSession mVisaSession = new VisaSession();
        /// <summary>
        /// Static initializers run in textual order, so latchList must stay declared above
        /// latchValues, whose length (zero here) is read from it.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        #region Constructor
        /// <summary>
        /// Constructor required by Windows Forms designer support.
        /// </summary>
        /// <param name="container">reference to instance of IContainer</param>
        public WDIFDRAMTest(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WDIFDRAMTest()
        {
        }
        #endregion
        #region UserSetup Method
        /// <summary>
        /// Calls the base classes UserSetup method.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFHostverification.csv");
            // Only the first key row is used, and only for its VisaAddress column; a CSV with no
            // rows makes mSubTests[0] throw before any hardware is opened.
            mSubTests = mDrivingData.GetKeyDataList();
            string visaAddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out visaAddress);
            mDrivingData.Clear();
            // The session must be open before the receiver is built, because the ReceiverModule
            // constructor reads ModelName and ModelCode from it.
            mVisaSession.Open(visaAddress, 10000, false);
            Dictionary<string, string> rxModuleSpecificOptions = new Dictionary<string, string>();
            rxModuleSpecificOptions.Add("CanUseBackplaneReference", "true");
            rxModuleSpecificOptions.Add("WithoutGenerateTable", "true");
            mReceiver = new ReceiverModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession, null, rxModuleSpecificOptions);
            mReceiver.Initialize();
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);
        }
        #endregion

        #region UserCleanup Method
        /// <summary>
        /// Calls the base classes UserCleanup method.
        /// </summary>
        protected override void UserCleanup()
        {
            // The receiver is disposed before the base cleanup; if UserSetup threw before
            // assigning mReceiver, this call throws on null.
            mReceiver.Dispose();
            base.UserCleanup();
        }
        #endregion

        #region UserRun Method
        /// <summary>
        /// UserRun method called by the framework.
        /// This test runs the DRAM self test of the digitizer.
        /// </summary>
        /// <param name="passParameters">Parameters passed from the CalFramework</param>
        /// <returns>PrimaryOutcome</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // checkFlagsAndPause sets condRepeat to rerun the self test in the inner do-while and
            // testRepeat to rerun the whole outer pass, including the station log lines.
            bool condRepeat = false, testRepeat = false, abortFlag = false;
            int operationNumber = OperationNumber;
            SetProgressBarTotalSteps(mSubTests.Count);

            string str, resultString;
            int i;
            PrimaryOutcome primaryOutcome;
           

            // Code for looping, preparing to enter Service/Debug mode and retest
            do {
                primaryOutcome = PrimaryOutcome.Pass;
                condRepeat = false;
                i = 0;

                sStationName = SystemInformation.ComputerName;
                resultString = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);

                resultString = string.Format("WDIFDRAMTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);

                i = 0;
                // The loop body runs once, with index 0 used only as the step number for
                // checkFlagsAndPause; if an abort is already requested, no self test runs and the
                // pass returns Pass.
                for (int index = 0; index < 1; index++) {
                    if (!condRepeat && !AbortRequested) {
                        do {
                            // The outcome is reset on every repetition, so after condRepeat reruns
                            // only the last run's result is returned.
                            primaryOutcome = PrimaryOutcome.Pass;
                            string result;
                            // Only the boolean decides the outcome; the text returned in result is
                            // neither logged nor reported.
                            bool retresult = mReceiver.Digitizer.DramSelfTest(out result);
                            // record the tests results
                            if (retresult) {
                                resultString = string.Format("WDIFDRAMTest 1 PASS");
                            } else {
                                resultString = string.Format("WDIFDRAMTest 0 FAIL");
                                primaryOutcome = PrimaryOutcome.Fail;
                            }
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DetailedVerification, resultString);
                            // A constant 1 is passed as the measured value whatever the self test
                            // returned.
                            checkFlagsAndPause(index, 1, "", out condRepeat, out testRepeat, out abortFlag);

                            #region Evaluate and process outcome
                            // An abort request overrides both Pass and Fail for the returned
                            // outcome, but the condition status below is still reported.
                            if (AbortRequested) primaryOutcome = PrimaryOutcome.Abort;

                            // Save result 
                            string logparameter = string.Format("WDIFDRAMTest(string)");
                            logparameter = string.Format("{0}", "WDIFDRAMTest");
                            bool convertretresult = retresult;
                            // The condition value is 1 on pass and 0 on fail, checked against
                            // lower and upper limits of 1, with the status taken straight from
                            // retresult.
                            StatusService.UpdateConditionStatus(this,
                                logparameter,
                                (retresult == true ? 1 : 0),
                                1,
                                1,
                                (convertretresult ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                            #endregion
                            // One progress step is added per self-test run, including each
                            // condRepeat rerun.
                            IncrementProgress();
                        } while (condRepeat);
                    }
                }
            } while (testRepeat);
            return primaryOutcome;
        }
        #endregion
    }
}
