/*
 * Reads analog bus voltages on the downconverter board, one per CSV row, and checks each average
 * against limits in volts. UserSetup creates the board object and loads the CSV. UserRun
 * initializes the board, then for each row selects the bus channel through the static
 * Register_Analyzer.ABUS_Select, averages ten voltage readings and records the raw readout.
 * UserCleanup closes the board. Bus channel 30 needs the RF attenuator trigger DAC raised before
 * the reading and lowered after it. The derived class reads its rows from a Cannon20 CSV file.
 */
using System;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using System.Windows.Forms;
using Agilent.NPITestbase.FTDIoperation;
using Agilent.NPIM943X.Downconverter;
using Agilent.SAFaultDetectives.TestLib;
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(202, "DCAbusread", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.PhysicalReset)]
    [DesignerCategory("Code")]
    internal class DCAbusread : M9430xPretestBase
    {
        #region Declarations
        /// <summary>
        /// Created in UserSetup, initialized at the start of each UserRun pass and closed in
        /// UserCleanup.
        /// </summary>
        protected Register_Analyzer mDCboard;
        //Latch stuff
        //Note Resource attribute only allows on Constant value (NOT an array or enum)
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion

        #region Constructors
        public DCAbusread(System.ComponentModel.IContainer container) : base(container) { }
        public DCAbusread() : base() { }
        #endregion

        protected override void UserSetup()
        {
            base.UserSetup();
            mDCboard = new Register_Analyzer();
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCAbusread.csv");
            mSubTests = mDrivingData.GetKeyDataList();
       
        }

        protected override void UserCleanup()
        {
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// The outer do loop reruns every row while testRepeat is set, and the inner do loop
        /// re-measures the current row while condRepeat is set. A Fail on any row stays in result
        /// for the rest of the pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            int i = 0;
            bool abortFlag = false;
            bool testRepeat = false;
            bool condRepeat = false;

            int tmpOperationNumber = OperationNumber;
            string mParamString;
            double measResult;
            int mODAttenuatorPort;
            PrimaryOutcome result;
            int ABUSPort;
            string GetABUS;
            string Gottenres = "";
            // One step per CSV row; each condRepeat repeat adds a step.
            SetProgressBarTotalSteps(mSubTests.Count);
            
            do
            {
                result = PrimaryOutcome.Pass;
                testRepeat = false;
                i = 0;

                #region Board Initial Setting
                // The board version comes from ProductType(0) and is set before initialization.
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                mDCboard.Ininitial_Analyzer();
                #endregion
                #region Start to Test

                sStationName = SystemInformation.ComputerName;
                mParamString = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);

                mParamString = string.Format("DCAbusread");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);

                mParamString = string.Format("{0,-50}| {1}", "", "TestResult  UL        LL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                mParamString = string.Format("{0,-50}| {1}", "", "(V)         (V)       (V)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                mParamString = string.Format("{0,-50}| {1}", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                // Rows run in CSV order. After a rerun or an abort is requested, the remaining
                // rows are skipped without measuring.
                for (i = 0; i < mSubTests.Count; i++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        // Each repeat of the same row starts again from the outcome held before
                        // that row. If a row fails and is repeated with a pass, it leaves no Fail,
                        // but a Fail from an earlier row is kept. For example, row 1 fails and row
                        // 2 passes twice: result stays Fail.
                        PrimaryOutcome rowStartOutcome = result;
                        do
                        {
                            result = rowStartOutcome;
                            mDrivingData.GetData(mSubTests[i].ToString(), "AbusNum", out ABUSPort);
                            mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out GetABUS);
                            double ll;
                            mDrivingData.GetData(mSubTests[i].ToString(), "LL(V)", out ll);
                            double ul;
                            mDrivingData.GetData(mSubTests[i].ToString(), "UL(V)", out ul);
                            // ABUS_Select is static, so the channel chosen here is shared by every
                            // Register_Analyzer user until the next row sets it.
                            Register_Analyzer.ABUS_Select = ABUSPort;
                            if (Register_Analyzer.ABUS_Select == 30)
                            { //This is for RfAtten
                                // For channel 30, element 0 of the RF trigger DAC array is set to
                                // 1 and written to the board before the bus is read.
                                Register_Analyzer.RfTriggerDacValue[0] = 1;
                                mDCboard.RfAtten_Write();
                            }
                            double measResulttmp = 0;
                            // Ten readings taken 100 ms apart, about one second per row, and
                            // averaged. For example, readings summing to 12.5 V give 1.25 V.
                            for (int divCount = 0; divCount < 10; divCount++)
                            {
                                measResult = mDCboard.ABUS_Read_Voltage();
                                System.Threading.Thread.Sleep(100);
                                measResulttmp = measResult + measResulttmp;
                            }
                            measResult = measResulttmp / 10.0;
                            // The raw readout string is only logged and used in the status name;
                            // only the averaged voltage is compared with the limits.
                            Gottenres = mDCboard.ABUS_Read();
                            mParamString = string.Format("{0,-30}{1,-20}| ", GetABUS, Gottenres);
                            if (Register_Analyzer.ABUS_Select == 30)
                            { //This is for RfAtten
                                // Sets the DAC element back to 0 and writes it again, so later
                                // rows read without the RF trigger raised.
                                Register_Analyzer.RfTriggerDacValue[0] = 0;
                                mDCboard.RfAtten_Write();
                            }
                            checkFlagsAndPause(i, measResult, "", out condRepeat, out testRepeat, out abortFlag);
                           
                            #region Abort Process
                            // A limit failure checked next replaces Aborted with Fail.
                            if (AbortRequested)
                            {
                                result = PrimaryOutcome.Aborted;
                            }
                            #endregion
                            #region Check TBO and outcome
                            // Both limits are inclusive.
                            if (measResult >= ll && measResult <= ul)
                            {

                            }
                            else
                            {
                                result = PrimaryOutcome.Fail;
                            }
                            #endregion

                            #region Save Tbo result string for information
                            string resultName = string.Format("AbusName(string);ReadOut(string)");
                            // The status label is the row's Meas text and the raw readout, joined
                            // by a semicolon.
                            resultName = string.Format("{0};{1}", GetABUS, Gottenres);
                            #endregion
                            #region Update UI
                            bool testPass = MiscUtils.CheckLimits(measResult, ll, ul);
                            StatusService.UpdateConditionStatus(this, resultName, measResult, ll, ul, testPass ? CalTestStatusEnum.good : CalTestStatusEnum.bad);
                            #endregion

                            IncrementProgress();
                        } while (condRepeat);
                    }
                }
                #endregion

            } while (testRepeat);
            // Outcome of the last pass over the rows.
            return result;
        }
    }

    /// <summary>
    /// Same bus readings and limits checks as the base class, with rows from the Cannon20 CSV file.
    /// </summary>
    [CalTestAlgorithmAttribute(802, "Cannon20DNCAbusread", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.PhysicalReset)]
    [DesignerCategory("Code")]
    internal class Cannon20DNCAbusread : DCAbusread
    {
        #region Constructors
        public Cannon20DNCAbusread(System.ComponentModel.IContainer container) : base(container) { }
        public Cannon20DNCAbusread() : base() { }
        #endregion

        protected override void UserSetup()
        {
            base.UserSetup();
            // Replaces the data and row keys that the base setup loaded, so UserRun walks this
            // file's rows.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCAbusreadCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

    }

}
