/*
 * Runs the receiver's trigger signal self test and records it as a pass or fail condition.
 * UserSetup takes the VISA address from the first row of WDIFHostverification.csv, opens the
 * session, then builds and initializes the ReceiverModule and reads the board serial number.
 * UserCleanup disposes the receiver. UserRun repeats the self test while checkFlagsAndPause sets
 * condRepeat, and repeats the whole step while it sets testRepeat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Csv;
using Agilent.TMFramework.DataAccess;
using Agilent.TMFramework.MeasUnits;
using Agilent.TMFramework.RefInstSession;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Configurations;
using PADBTEST;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using System.Collections.Generic;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithm(406, "WDIFTriggerTest"),
        DesignerCategory("Code")]
    internal class WDIFTriggerTest :
        M9430xPretestBase
    {
        #region Member Data
        protected VisaSession mVisaSession = new VisaSession();
        /// <summary>
        /// Built over mVisaSession in UserSetup and disposed in UserCleanup.
        /// </summary>
        protected ReceiverModule mReceiver;
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// WDIFTriggerTest class constructor.
        /// </summary>
        /// <param name="container">
        /// Container for this object, a mandatory parameter for
        /// objects that contain components or other components (for 
        /// example, this object).
        /// </param>
        public WDIFTriggerTest(IContainer container)
            : base(container)
        {
        }
        public WDIFTriggerTest()
        {
        }
        protected override void UserSetup()
        {
            base.UserSetup();
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" + "WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string mvisaaddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out mvisaaddress);
            mDrivingData.Clear();
            mVisaSession.Open(mvisaaddress, 10000, false);
            Dictionary<string, string> initOptions = new Dictionary<string, string>();
            initOptions.Add("CanUseBackplaneReference", "true"); // Optional
            initOptions.Add("WithoutGenerateTable", "true");
            
            // Needs the session opened above, because it takes the session's model name and code.
            mReceiver = new ReceiverModule(mVisaSession.ModelName, mVisaSession.ModelCode, mVisaSession, null, initOptions);

            mReceiver.Initialize();
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);
            
        }

        protected override void UserCleanup()
        {

            mReceiver.Dispose();
            base.UserCleanup();
        }
        #endregion
        #region Member Data
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // Declare variables
            bool testRepeat = false;
            bool abortFlag;
            bool condRepeat;
            int cal_operation = OperationNumber;
            // The progress total comes from the rows read in setup, while the loop below runs one
            // test per pass.
            SetProgressBarTotalSteps(mSubTests.Count);
            

            String tempSTR;
            PrimaryOutcome AlgoResult;



            do
            {
                AlgoResult = PrimaryOutcome.Pass;
                testRepeat = false;

                sStationName = SystemInformation.ComputerName;
                tempSTR = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR);

                tempSTR = String.Format("WDIFTriggerTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR);



                int i = 0;
                // Only index 0 runs; it is the row index handed to checkFlagsAndPause.
                for(; i<1; i++)
                {

                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            // Reset on every attempt, so a repeat after a failure can still end as
                            // Pass.
                            AlgoResult = PrimaryOutcome.Pass;
                            string log;
                            // Only the boolean result decides the outcome; the returned log text
                            // isn't recorded here.
                            bool tempbool = mReceiver.TriggerSignalSelfTest(out log);

                            if(tempbool)
                            {
                                tempSTR = String.Format("TriggerTest  1 PASS");
                            }
                            else
                            {
                                tempSTR = String.Format("TriggerTest 0 FAIL");

                                AlgoResult =  PrimaryOutcome.Fail;
                            }


                            // Each attempt, including repeats, stores its result line in the
                            // shared sTempPrintResults buffer at mPADB_str_count and then advances
                            // that count.
                            sTempPrintResults[mPADB_str_count] = tempSTR;
                            mPADB_str_count++;

                            checkFlagsAndPause(i, 1, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested) AlgoResult = PrimaryOutcome.Abort;

                            String tempstr123 = String.Format("TriggerTest(string)");
                            tempstr123 = String.Format("{0}", "TriggerTest");

                            bool  tempval = tempbool;
                            // Reports 1 or 0 against limits of 1 to 1, so only a passing self test
                            // meets the condition.
                            StatusService.UpdateConditionStatus(this, tempstr123, (tempbool) ? 1 : 0, 1, 1,
                                (tempval) ?
                                          CalTestStatusEnum.Pass :
                                          CalTestStatusEnum.Fail);

                            IncrementProgress();
                        } while (condRepeat);
                    }
                }
            } while (testRepeat);

            return AlgoResult;
        }

       
    }
}
