/*
 * Three test algorithms built on M9430xPretestBase that share one subtest pattern. Each subtest
 * compares a reading to its limits with compareDatumToLimits and lets checkFlagsAndPause set
 * repeat and abort flags. The reading is recorded with addTestResult only once the inner repeat
 * loop ends. TemplateTest and TestA use fixed subtest indices and hard-coded readings.
 * TemplateTestDrivingData takes its limits and subtest names from a CSV loaded in UserSetup.
 */
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Navigation;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Algorithm 9001: a single fixed subtest, indexed 0, with a hard-coded reading of 1.
    /// </summary>
    [DesignerCategory("Code")]

    [CalTestAlgorithmAttribute(9001, "Template Test", OperationTypeEnum.UserDefined, OperationRecoverTypeEnum.None)]
    internal class TemplateTest : M9430xPretestBase
    {
        /// <summary>
        /// The latch array is declared empty, and latchValues is sized from it, so both hold zero
        /// entries. latchList must stay declared first because static initializers run in order.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        public TemplateTest(IContainer container)
            : base(container)
        {

        }

        public TemplateTest()
        {
        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // Template for a single fixed-limit subtest. It repeats while checkFlagsAndPause
            // reports testRepeat, and repeats a single check while it reports condRepeat.
            this.initSelfTestUtils();

            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int operation = this.OperationNumber;

            string measurementtype;
            double reading;
            int subtest;

            PrimaryOutcome outcome;

            // The outer loop runs again only when testRepeat comes back true, and it restarts the
            // outcome at Pass each time.
            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;

                // Condition Name
                subtest = 0;
                // testRepeat is set false just above, so this guard only skips the subtest when an
                // abort has been requested.
                if (!testRepeat && !this.AbortRequested)
                {
                    // Re-evaluates the same reading while condRepeat is set. The result is recorded
                    // only once, after this loop exits.
                    do
                    {
                        measurementtype = "Condition Name";
                        reading = 1;
                        if (!this.compareDatumToLimits(subtest, reading, measurementtype)) outcome = PrimaryOutcome.Fail;
                        this.checkFlagsAndPause(subtest, reading, measurementtype,
                                out condRepeat, out testRepeat, out abortFlag);
                    } while (condRepeat);
                    // Recorded once per outer pass, after the repeat loop ends, using the reading
                    // from its last run.
                    this.addTestResult(subtest, reading, measurementtype);
                }

                // An abort overrides Pass or Fail with Skip, whatever the subtest returned.
                if (this.AbortRequested) outcome = PrimaryOutcome.Skip;
            } while (testRepeat);

            return outcome;
        }
    }

    /// <summary>
    /// Algorithm 9002: runs one subtest per row of TemplateDD.csv, with limits and units read from
    /// that row.
    /// </summary>
    [CalTestAlgorithmAttribute(9002, "Template Test Driving Data", OperationTypeEnum.UserDefined, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    internal class TemplateTestDrivingData : M9430xPretestBase
    {
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        public TemplateTestDrivingData(IContainer container)
            : base(container)
        {

        }

        public TemplateTestDrivingData()
        {
        }

        /// <summary>
        /// Loads the driving CSV into mDrivingData and its row keys into mSubTests.
        /// GetDrivingDataFields is then called; UserRun reads the first two entries of
        /// mDrivingDataFields as the limit-type and troubleshoot column names.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            this.mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory
                + @"\csv\TemplateDD.csv");
            this.mSubTests = this.mDrivingData.GetKeyDataList();
            this.GetDrivingDataFields();
        }

        /// <summary>
        /// Uses the CSV-based overloads, which take explicit LL and UL limits instead of a subtest
        /// index.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            this.initSelfTestUtils();

            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int operation = this.OperationNumber;

            string measurementtype;
            string limitstype;
            double troubleshoot;
            double reading, LL, UL;
            int subtest;
            string units;

            PrimaryOutcome outcome;

            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;

                // One pass per CSV row. Once testRepeat is set, the remaining rows are skipped until the
                // outer loop restarts.
                for (subtest = 0; subtest < this.mSubTests.Count; subtest++)
                {
                    if (!testRepeat && !this.AbortRequested)
                    {
                        do
                        {
                            // Re-read on every repeat, so the row is fetched again each time the
                            // subtest repeats.
                            this.mDrivingData.GetData(this.mSubTests[subtest].ToString(), this.mDrivingDataFields[0].ToString(), out limitstype);
                            this.mDrivingData.GetData(this.mSubTests[subtest].ToString(), this.mDrivingDataFields[1].ToString(), out troubleshoot);
                            this.mDrivingData.GetData(this.mSubTests[subtest].ToString(), "Units", out units);
                            this.mDrivingData.GetData(this.mSubTests[subtest].ToString(), "LL", out LL);
                            this.mDrivingData.GetData(this.mSubTests[subtest].ToString(), "UL", out UL);
                            // For example, limit type "Max Power" with troubleshoot 3 gives "Max
                            // Power;3".
                            measurementtype = string.Format("{0};{1}", limitstype, troubleshoot);
                            // Both named limit types use the row index as their reading; any other
                            // type reads 0. For row 2 with "5dB Power", the reading is 2.
                            switch (limitstype)
                            {
                                case "5dB Power":
                                    reading = subtest;
                                    break;
                                case "Max Power":
                                    reading = subtest;
                                    break;
                                default:
                                    reading = 0;
                                    break;
                            }
                            // A Fail from any row remains until the outer loop restarts and resets
                            // the outcome to Pass.
                            if (!this.compareDatumToLimits(reading, LL, UL, measurementtype)) outcome = PrimaryOutcome.Fail;
                            this.checkFlagsAndPause(reading, LL, UL, measurementtype, out condRepeat, out testRepeat, out abortFlag);
                        } while (condRepeat);

                        // One result per row, with the row's units and limits, recorded after the
                        // repeat loop ends.
                        this.addTestResult(reading, units, LL, UL, measurementtype);
                    }
                }

                if (this.AbortRequested) outcome = PrimaryOutcome.Skip;
            } while (testRepeat);

            return outcome;
        }
  }

    /// <summary>
    /// Algorithm 117: two fixed subtests, ALC Open with reading 1 and ALC Closed with reading 0,
    /// checked against the limits for subtest indices 0 and 1.
    /// </summary>
    [DesignerCategory("Code")]

    [CalTestAlgorithmAttribute(117, "Test A", OperationTypeEnum.UserDefined, OperationRecoverTypeEnum.None)]
    internal class TestA : M9430xPretestBase
    {
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        public TestA(IContainer container)
            : base(container)
        {

        }

        public TestA()
        {
        }

        /// <summary>
        /// Only defers to the base setup; no driving data is loaded, since both readings are
        /// constants.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            return;
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();

            return;
        }

        /// <summary>
        /// The subtests run in order 0 then 1. A Fail from either one makes the outcome Fail for
        /// that outer pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            this.initSelfTestUtils();

            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int operation = this.OperationNumber;

            string measurementtype;
            double reading;
            int subtest;

            PrimaryOutcome outcome;

            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;

                // ALC Open
                subtest = 0;
                if (!testRepeat && !this.AbortRequested)
                {
                    do
                    {
                        measurementtype = "ALC Open";
                        reading = 1;
                        // The limits come from subtest index 0, so the reading of 1 is checked
                        // against whatever limits the base holds for that index.
                        if (!this.compareDatumToLimits(subtest, reading, measurementtype)) outcome = PrimaryOutcome.Fail;
                        this.checkFlagsAndPause(subtest, reading, measurementtype,
                                out condRepeat, out testRepeat, out abortFlag);
                    } while (condRepeat);
                    this.addTestResult(subtest, reading, measurementtype);
                }

                // ALC Closed
                subtest = 1;
                // Skipped if subtest 0 set testRepeat, which sends the outer loop back to re-run from
                // subtest 0.
                if (!testRepeat && !this.AbortRequested)
                {
                    do
                    {
                        measurementtype = "ALC Closed";
                        reading = 0;
                        if (!this.compareDatumToLimits(subtest, reading, measurementtype)) outcome = PrimaryOutcome.Fail;
                        this.checkFlagsAndPause(subtest, reading, measurementtype,
                                out condRepeat, out testRepeat, out abortFlag);
                    } while (condRepeat);
                    this.addTestResult(subtest, reading, measurementtype);
                }

                // Skip replaces the outcome when an abort is pending, even if both subtests
                // already passed.
                if (this.AbortRequested) outcome = PrimaryOutcome.Skip;
            } while (testRepeat);

            return outcome;
        }
    }
}
