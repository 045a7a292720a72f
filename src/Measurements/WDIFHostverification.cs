/*
 * Checks that the instrument at a configured VISA address is the expected module. UserSetup reads
 * the address from the first row of WDIFHostverification.csv and opens a VisaSession on it.
 * UserRun compares that session's model name with the Modulename of every CSV row, and UserCleanup
 * closes the session. UserSetup must run before UserRun, because UserRun uses both the session and
 * the row list that setup fills. The step passes when the model name contains any row's name and
 * fails otherwise, while findmodule is a separate lookup that walks the VISA resource list for a
 * model name.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Common.IO;
using static Agilent.ModularInstruments.Common.IO.visaStatusCode;
using static Agilent.ModularInstruments.Common.IO.visaConstants;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Csv;
using Agilent.TMFramework.DataAccess;
using Agilent.TMFramework.MeasUnits;
using Agilent.TMFramework.RefInstSession;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Etms.Drivers.Configurations;
using PADBTEST;



namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code"),
     CalTestAlgorithm(401, "WDIFHostverification")]
    internal class WDIFHostverification :
        M9430xPretestBase
    {
        #region Args
        #endregion

        #region Member Data

        /// <summary>
        /// Opened in UserSetup and closed in UserCleanup; UserRun only reads its ModelName.
        /// </summary>
        protected VisaSession mVisaSession = new VisaSession();

        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// WDIFHostverification class constructor.
        /// </summary>
        /// <param name="container">
        /// Container for this object, a mandatory parameter for
        /// objects that contain components or other components (for 
        /// example, this object).
        /// </param>
        public WDIFHostverification(IContainer container)
            : base(container)
        {
            
        }

        public WDIFHostverification()
        {
        }

        #endregion

        #region Overrides
        protected override void UserSetup()
        {
            base.UserSetup();
            // Each key row of the CSV is one sub-test; only the first row's VisaAddress is used
            // here, so the file must hold at least one row.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" + "WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string mvisaaddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out mvisaaddress);

            mVisaSession.Open(mvisaaddress, 10000, false);
        }

        protected override void UserCleanup()
        {
            // Closes the session before the base cleanup runs, the reverse of the order used in
            // setup.
            mVisaSession.Close();
            base.UserCleanup();
        }

        /// <summary>
        /// Returns true as soon as one VISA instrument resource reports a model name containing
        /// mymodulename, and false if the resource manager can't be opened or no resource matches.
        /// The same buffer holds first a resource name and then, after viGetAttribute, that
        /// resource's model name.
        /// </summary>
        protected bool findmodule(string mymodulename)
        {
            //define local variables
            int i;
            int num;
            StringBuilder buf = new StringBuilder(256);
            int resMgr = 0;

            //open a global resource manager
            if (visa32.viOpenDefaultRM(out resMgr) != VI_SUCCESS)
            {
                visa32.viClose(resMgr);
                return false;
            }
            // Find all the PXI instrument resources in the system and set
            // pxiResource tp point to the first one.
            visa32.viFindRsrc(resMgr, "?*INSTR", out i, out num, buf);
            // The pattern "?*INSTR" matches every INSTR resource; viFindRsrc returned the count in
            // num, a find-list handle in i and the first resource name in buf, which is the one
            // opened here.
            int vi = 0;
            bool firstOpened = visa32.viOpen(resMgr, buf.ToString(), 0, 1000000, out vi) == VI_SUCCESS;
            if (!firstOpened)
            {
                visa32.viClose(vi);
            }
            if (firstOpened)
            {
                visa32.viGetAttribute(vi, VI_ATTR_MODEL_NAME, buf);
                visa32.viClose(vi);
            }
            // A resource that didn't open leaves buf holding its resource name rather than a model
            // name, so the name test also needs firstOpened.
            if (firstOpened && buf.ToString().Contains(mymodulename))
            {
                return true;
            }

            // Starts at 1 because the first resource was already checked above; each viFindNext
            // overwrites buf with the next resource name. For example, num of 3 checks the second
            // and third resources here.
            for (int k = 1; k < (int)num; k++)
            {
                visa32.viFindNext(i, buf);
                if (visa32.viOpen(resMgr, buf.ToString(), 0, 1000000, out vi) != VI_SUCCESS)
                {
                    visa32.viClose(vi);
                    continue;
                }
                visa32.viGetAttribute(vi, VI_ATTR_MODEL_NAME, buf);
                visa32.viClose(vi);
                if (buf.ToString().Contains(mymodulename))
                {
                    return true;
                }

            }
            visa32.viClose(resMgr);
            return false;
        }

        /// <summary>
        /// Rows are checked in order and boardmatch stays true once any row matches, so a single
        /// matching row among many is enough to pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // checkFlagsAndPause sets testRepeat. While it is true, the whole step repeats from the
            // top.
            bool testRepeat = false;
            bool abortFlag;
            bool condRepeat;
            int cal_operation = OperationNumber;
            bool mTestConditionMet = true;

            SetProgressBarTotalSteps((int)(mSubTests.Count));

            PrimaryOutcome AlgoResult;

            do
            {
                AlgoResult = PrimaryOutcome.Pass;
                mTestConditionMet = true;
                testRepeat = false;

                sStationName = SystemInformation.ComputerName;
                String tempSTR = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR);

                tempSTR = String.Format("WDIFHostverification");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR);


                // Declared inside the outer loop, so a full repeat of the step starts again with
                // no match.
                bool boardmatch = false;
                int i = 0;
                string mymodulename;
                string mynewmodulename;

                for (; i < mSubTests.Count; i++)
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "Modulename", out mymodulename);

                    // Once checkFlagsAndPause sets testRepeat, the remaining rows are skipped and
                    // the outer loop restarts from the first row.
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            mynewmodulename = mVisaSession.ModelName;
                            if (mynewmodulename.Contains(mymodulename))
                                boardmatch = true;
                            tempSTR = String.Format("Host name{0} is {1}", i, mynewmodulename);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, tempSTR);

                            // A fixed 1 is passed as the measured value. condRepeat true repeats
                            // the check for this row.
                            checkFlagsAndPause(i, 1, "", out condRepeat, out testRepeat, out abortFlag);

                            if (AbortRequested) 
                            {
                                AlgoResult = PrimaryOutcome.Abort;
                            }
                            IncrementProgress();
                        } while (condRepeat);
                    }
                }
                // No row's name was found in the model name, so the step fails and the reported
                // condition below becomes 0.
                if(!boardmatch)
                {
                    tempSTR = String.Format("Host verified Fail");
                    AlgoResult = PrimaryOutcome.Fail;
                    mTestConditionMet = false;
                }
                String tempstr123 = String.Format("WDIFHostverification(string)");
                tempstr123 = String.Format("{0}", "WDIFHostverification");

                bool tempval = mTestConditionMet;
                // Reports 1 or 0 against limits of 1 to 1, so only a matched board meets the
                // condition.
                StatusService.UpdateConditionStatus(this, tempstr123, (mTestConditionMet) ? 1 : 0, 1, 1,
                    (tempval) ?
                              CalTestStatusEnum.Pass :
                              CalTestStatusEnum.Fail);

            } while (testRepeat);

            return AlgoResult;
        }
        #endregion
    }
}
