/*
 * Reads a series of ABUS voltages through the source register interface and checks each against
 * limits from SourceAbusread.csv. UserSetup must run before UserRun: it opens the register
 * interface and loads the CSV rows, and UserCleanup closes the interface again. Each pass of
 * UserRun first reads ABUS channels 0 and 1 to derive a two-point linear fit, logs it, then resets
 * the fit to gain 1 and offset 0. It then walks the rows in order. Each row selects the channel
 * equal to its position, averages ten readings and reports the value to the status service.
 */
using System;
using System.ComponentModel;

using Agilent.CalTest.Common.Measurement;

using Agilent.CalTest.ModuleCommon;

using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.DataPersistence;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.MfgTools.MeasUtils;

using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;

using Agilent.Etms.MeasurementDrivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Apa.MfgTools.ATEConstants;

using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.DataService.LimitManagement;

using Agilent.TMFramework.DriverAbstractionLayer.ComponentModel.Interfaces;
using Agilent.TMDeveloper.ComponentModel.Common.Win.FormControls;
using System.Windows.Forms;

using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPIM943X.Debug;


using Agilent.NPITestbase.InstrumentControl;
using Agilent.NPIM943X.DCLOnullingNewCalibration;




using Agilent.Etms.Drivers.Standalone.Switch2740;
using Agilent.Etms.MeasurementDrivers.MBO.Standalone;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;


using Agilent.Apa.Padb;
using Agilent.Apa.Padb.Commands;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(102, "SourceAbusread")]
    [DesignerCategory("Code")]

    internal class SourceAbusread : M9430xPretestBase
    {
        public SourceAbusread(System.ComponentModel.IContainer container) : base(container)
        { }
        public SourceAbusread() : base()
        { }

        #region ICalTestModule Members

        /// <summary>
        /// Ininitial_Source is called before any ABUS access. mSubTests then receives the CSV keys
        /// in file order, and that order decides which ABUS channel each row reads in UserRun.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            mRegisterSource = new Register_Source();
            mRegisterSource.Ininitial_Source();
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\SourceAbusread.csv");

            mSubTests = mDrivingData.GetKeyDataList();


        }


        /// <summary>
        /// Releases the register interface created in UserSetup, then hands over to the base
        /// cleanup.
        /// </summary>
        protected override void UserCleanup()
        {

            mRegisterSource.Close_Source();


            base.UserCleanup();
        }
        /// <summary>
        /// Gain of the correction Y = a*X + b applied to each averaged reading. UserRun derives it
        /// from channels 0 and 1 on every pass, logs it, and then sets it to 1.
        /// </summary>
        protected double Abuscalfactora;
        /// <summary>
        /// Offset of the same correction; it is set to 0 right after logging, alongside the gain of
        /// 1.
        /// </summary>
        protected double Abuscalfactorb;
        public override PrimaryOutcome UserRun(object[] passParameters)
        {

            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int iOrignalOpNumber = OperationNumber;

            string strInfo;
            string strAbusValue = String.Empty;
            string strTemp;
            double dbValue;
            int index;

            PrimaryOutcome outcome = PrimaryOutcome.Fail;
            strInfo = String.Empty;

            // One progress step per CSV row, but IncrementProgress runs once per attempt,
            // including each row repeat.
            base.SetProgressBarTotalSteps(mSubTests.Count);
            // The whole pass starts again from the first row while testRepeat is set by
            // checkFlagsAndPause. Pass is restored at the top of each repeat, so only the last
            // full pass decides the outcome.
            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                index = 0;
                //get Test station name
                sStationName = SystemInformation.ComputerName;
                strTemp = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);


                strTemp = String.Format("SourceAbusread");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);


                strTemp = String.Format("Abuscalibration");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
                // this section is for the ABUS_calibration

                Register_Source.ABUS_Select = 0;
                // ABUS_Select is set on the type rather than the instance, so the channel choice
                // is shared state read by ABUS_Read_Voltage.
                double Volt0 = mRegisterSource.ABUS_Read_Voltage();

                Register_Source.ABUS_Select = 1;
                double Volt4 = mRegisterSource.ABUS_Read_Voltage();

                // The fit maps Volt0 to 4 and Volt4 to 0. For Volt0 = 0.1 and Volt4 = 4.1, a = 4 /
                // -4.0 = -1 and b = 4 - (-1 * 0.1) = 4.1. Equal readings give infinity or NaN from
                // the double division rather than an exception.
                Abuscalfactora = (4) / (Volt0 - Volt4);
                Abuscalfactorb = 4 - Abuscalfactora * (Volt0);

                strTemp = String.Format("Y=a*X+b");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
                strTemp = String.Format("a= {0}, b={1}", Abuscalfactora, Abuscalfactorb);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);

                // The fitted values are only logged; with 1 and 0 here, the correction applied
                // before the limit check leaves each average unchanged.
                Abuscalfactora = 1;
                Abuscalfactorb = 0;


                // The empty first column is padded to 50 characters so the header lines up with
                // the 30 plus 20 character prefix built for each row.
                strTemp = String.Format("{0,-50}| {1}", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
                strTemp = String.Format("{0,-50}| {1}", "", "(V)         (V)       (V)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);
                strTemp = String.Format("{0,-50}| {1}", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTemp);


                // Once testRepeat is set or an abort is requested, rows are skipped rather than
                // broken out of. With testRepeat, the outer loop then restarts from row 0; after
                // an abort, the remaining rows stay unmeasured.
                for (index = 0; index < mSubTests.Count; index++)
                {
                    if (!testRepeat)
                    {
                        if (!AbortRequested)
                        {
                            //Now is for the get Data
                            PrimaryOutcome rowStartOutcome = outcome;
                            // The outcome saved before the row is restored on every attempt. A
                            // failure from an attempt that checkFlagsAndPause asks to repeat is
                            // therefore dropped, and only the row's last attempt counts.
                            do
                            {
                                outcome = rowStartOutcome;
                                // For Every ABUS Value
                                mDrivingData.GetData(mSubTests[index].ToString(), "Meas", out strInfo);

                                //Readed the driving data from CSV files

                                double lowerLimitSourceFilterPerformance;
                                mDrivingData.GetData(mSubTests[index].ToString(), "LL(V)", out lowerLimitSourceFilterPerformance);


                                double upperLimitSourceFilterPerformance;
                                mDrivingData.GetData(mSubTests[index].ToString(), "UL(V)", out upperLimitSourceFilterPerformance);


                                // The row position, not a CSV value, picks the channel: row 0
                                // reads channel 0, row 5 reads channel 5. Reordering CSV rows
                                // moves each limit pair to a different channel.
                                Register_Source.ABUS_Select = index;

                                // Function: Abus_read_voltage
                                // getting ten results from ABUSread, result in dbValue

                                //get ten voltage values
                                double cache_dbTemp = 0;
                                // Ten reads 100 ms apart, so each attempt takes at least about one
                                // second. The sum divided by 10 is the mean, e.g. readings summing
                                // to 12.5 give 1.25.
                                for (int i = 0; i < 10; i++)
                                {
                                    dbValue = mRegisterSource.ABUS_Read_Voltage();
                                    System.Threading.Thread.Sleep(100);
                                    cache_dbTemp = dbValue + cache_dbTemp;
                                }
                                //calculate ten voltage's averaging value
                                dbValue = cache_dbTemp / 10;


                                // Read the original value from magic board 

                                strAbusValue = mRegisterSource.ABUS_Read();


                                strTemp = String.Format("{0,-30}{1,-20}| ", strInfo, strAbusValue);


                                //if we can give a convince abuscal factor
                                dbValue = Abuscalfactora * dbValue + Abuscalfactorb;


                                //Check out of range or not  
                                checkFlagsAndPause(index, dbValue, "", out condRepeat, out testRepeat, out abortFlag);
                                //After do this we need record this states.

                                if (AbortRequested)
                                    outcome = PrimaryOutcome.Aborted;

                                // Both limits are inclusive. An out-of-range value sets Fail,
                                // while an in-range value leaves the outcome untouched, so an
                                // Aborted set just above survives.
                                if ((dbValue >= lowerLimitSourceFilterPerformance) &&
                                    (dbValue <= upperLimitSourceFilterPerformance))
                                {
                                    strTemp = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", strTemp, dbValue,
                                                            lowerLimitSourceFilterPerformance,
                                                            upperLimitSourceFilterPerformance);
                                }
                                else
                                {
                                    strTemp = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", strTemp, dbValue,
                                                            lowerLimitSourceFilterPerformance,
                                                            upperLimitSourceFilterPerformance);
                                    outcome = PrimaryOutcome.Fail;
                                }

                                string info;
                                info = String.Format("Measurement(string)");
                                info = String.Format("{0}", strInfo);

                                bool isPass;
                                // The status sent to StatusService comes from
                                // MiscUtils.CheckLimits, separately from the outcome computed
                                // above.
                                isPass = MiscUtils.CheckLimits(dbValue,
                                                               lowerLimitSourceFilterPerformance,
                                                               upperLimitSourceFilterPerformance);


                                StatusService.UpdateConditionStatus(this, info, dbValue, lowerLimitSourceFilterPerformance,
                                                                    upperLimitSourceFilterPerformance,
                                                                    isPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);


                                IncrementProgress();

                            } while (condRepeat == true);
                        }
                    }
                }
            } while (testRepeat == true);


            // Result of the last full pass: Fail if any row's final attempt was out of range.
            // Otherwise it is Aborted if an abort was seen, else Pass.
            return (outcome);
        }

        /// <summary>
        /// The latch list is empty, so latchValues is created with zero length.
        /// </summary>
        private static string[] latchList = new string[] { }; // none
        private static uint[] latchValues = new uint[latchList.Length];

        #endregion

    }
}
