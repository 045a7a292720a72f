//
//  File: WDIFABUSread.cs
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.UI;
using Agilent.ModularInstruments.Common.IO;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.ObtPhysics;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.SAFaultDetectives.PlatformLibraries.Checksum;

using Agilent.TMDeveloper.ComponentModel;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.Etms.Drivers.Standalone;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
using ReceiverModule = Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver.ReceiverModule;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// WDIFHostverification testing
    /// </summary>
    [CalTestAlgorithm(404, "WDIFABUSread", OperationTypeEnum.Normal, OperationRecoverTypeEnum.Recoverable)]
    [DesignerCategory("Code")]
    class WDIFABUSread : M9430xPretestBase
    {

        static private string[] latchList = new string[]
        {
	   };

        static private uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// mReceiver is created in UserSetup, used by UserRun for every ABus reading and trigger
        /// setting, and disposed in UserCleanup.
        /// </summary>
        protected ReceiverModule mReceiver;
        /// <summary>
        /// Abuscalfactora and Abuscalfactorb are the slope and offset of Y = a·X + b. UserRun
        /// computes them from two reference readings and uses them to convert raw readings into
        /// volts.
        /// </summary>
        protected double Abuscalfactora;
        protected double Abuscalfactorb;
        protected VisaSession mVisaSession = new VisaSession();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        public WDIFABUSread(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WDIFABUSread()
        {
        }

        /// <summary>
        /// Prepare the algorithm. 
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // Only VisaAddress from the first row of this table is used. It opens the session that
            // the receiver is built on.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string visaAddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out visaAddress);
            mDrivingData.Clear();
            mVisaSession.Open(visaAddress, 10000, false);

            Dictionary<string, string> extraOptions = new Dictionary<string, string>();
            extraOptions.Add("CanUseBackplaneReference", "true");
            extraOptions.Add("WithoutGenerateTable", "true");
            mReceiver = new ReceiverModule(mVisaSession.ModelName, (Int32)(mVisaSession.ModelCode), mVisaSession, null, extraOptions);
            // The receiver is initialized before its board serial number is read.
            mReceiver.Initialize();
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);

            // The rows of this measurement table are order-dependent. Rows 0, 1 and 2 report the
            // calibration values, and every later row names an ABus node to measure.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFAbusread.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Clean up after the UserSetup() method.
        /// </summary>
        protected override void UserCleanup()
        {

            mReceiver.Dispose();
            base.UserCleanup();
        }


        /// <summary>
        /// Method invoked in the run-state.
        /// </summary>
        /// <param name="passParameters">Array of pass parameters.</param>
        /// <returns>Outcome of the algorithm.</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            Boolean testRepeat = false;
            PrimaryOutcome outcome = PrimaryOutcome.Pass;
            // condRepeat, testRepeat and abortFlag are written by checkFlagsAndPause and control
            // the repeat loops below.
            Boolean condRepeat;
            Boolean abortFlag;
            Int32 OpNum = OperationNumber;
            String strTmp;
            String strTmp2;
            // The same sample size, integrate time, average count and average function are passed
            // to every MeasureABus call.
            int sampleSize = (int)60000;
            int powerIntegrateTime = (int)10;
            int averages = 3;
            int avgfunc = 1;
            // Do the work
            base.SetProgressBarTotalSteps(mSubTests.Count);

            strTmp = (String.Format("Abuscalibration"));
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

            // Both calibration readings are taken once per UserRun, before the repeat loop, so a
            // repeated pass reuses them. Only element 0 of each returned array is used.
            double abuscala0 = mReceiver.MeasureABus("Reference_5V", sampleSize, powerIntegrateTime, averages, avgfunc)[0];
            double abuscalb0 = mReceiver.MeasureABus("ACOM_S14", sampleSize, powerIntegrateTime, averages, avgfunc)[0];
            // For readings A and B, a = 5/(A − B) and b = 5 − a·A, so A maps to 5 and B maps to 0.
            // For example, A = 2.0 and B = 0.0 give a = 2.5 and b = 0. Equal readings make the
            // division yield an infinite or NaN slope.
            Abuscalfactora = 5 / (abuscala0 - abuscalb0);
            Abuscalfactorb = 5 - (Abuscalfactora * abuscala0);

            strTmp = (String.Format("Y=a*X+b"));
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);
            strTmp = (String.Format("a= {0}, b={1}", Abuscalfactora, Abuscalfactorb));
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

            int ii;
            double davalue, measvalue;
            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                ii = 0;
                // Both trigger thresholds are set to 2.5 and applied at the start of every pass.
                mReceiver.Triggers[0].Threshold = 2.5;
                mReceiver.Triggers[0].Apply();
                mReceiver.Triggers[1].Threshold = 2.5;
                mReceiver.Triggers[1].Apply();
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                strTmp = (String.Format("TestStation: {0}", sStationName));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

                strTmp = (String.Format("WDIFABUSread"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

                strTmp = (String.Format("{0,-50}| {1}", "", "TestResult  LL        UL           Result"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);
                strTmp = (String.Format("{0,-50}| {1}", "", "(V)         (V)       (V)   "));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);
                strTmp = (String.Format("{0,-50}| {1}", "----", "-----------------------"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, strTmp);

                // Each row's Meas column names the ABus item, and LL(V)/UL(V) give its inclusive
                // limits.
                for (ii = 0; ii < mSubTests.Count; ii++)
                {
                    mDrivingData.GetData(mSubTests[ii].ToString(), "Meas", out strTmp2);
                    double ll, ul;
                    mDrivingData.GetData(mSubTests[ii].ToString(), "LL(V)", out ll);
                    mDrivingData.GetData(mSubTests[ii].ToString(), "UL(V)", out ul);

                    if (!testRepeat && !AbortRequested)
                    {
                        // rowStartOutcome lets a repeated row start again from the outcome before
                        // it. This keeps a Fail from a discarded attempt from carrying over.
                        PrimaryOutcome rowStartOutcome = outcome;
                        do
                        {
                            outcome = rowStartOutcome;
                            // Rows 0 and 1 report the stored calibration readings, with converted
                            // values of 5 and 0 by construction. Row 2 reports the slope itself.
                            // Any later row takes a fresh reading.
                            if (ii == 0)
                            {
                                measvalue = abuscala0;
                                davalue = 5;
                            }
                            else if (ii == 1)
                            {
                                measvalue = abuscalb0;
                                davalue = 0;
                            }
                            else if (ii == 2)
                            {
                                measvalue = Abuscalfactora;
                                davalue = Abuscalfactora;
                            }
                            else
                            {
                                // The Meas text is passed as the ABus item name. Only element 0 of
                                // the result is used.
                                measvalue = mReceiver.MeasureABus(strTmp2, sampleSize, powerIntegrateTime, averages, avgfunc)[0];
                                // The raw reading is converted with the calibration line. For
                                // example, with a = 2.5 and b = 0, a raw 1.2 becomes 3.0.
                                davalue = Abuscalfactora * measvalue + Abuscalfactorb;
                            }
                            // The log line pads the item name to 30 characters and the raw reading
                            // to 20, at three decimals, before the limit columns.
                            strTmp = string.Format("{0,-30}{1,-20:F3}| ", strTmp2, measvalue);

                            // checkFlagsAndPause receives the row index and the converted value,
                            // and sets condRepeat and testRepeat for the loops.
                            checkFlagsAndPause(ii, davalue, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested) outcome = PrimaryOutcome.Aborted;

                            // The limits are inclusive and are checked against the converted
                            // value, not the raw reading.
                            if (davalue >= ll && davalue <= ul)
                            {
                                strTmp = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  PASS", strTmp, davalue, ll, ul);
                            }
                            else
                            {
                                strTmp = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", strTmp, davalue, ll, ul);
                                outcome = PrimaryOutcome.Fail;
                            }

                            string val1 = string.Format("ABUS item(string);raw data(double)");
                            // The status record holds the item name and the raw reading, while the
                            // value and limits passed with it are in converted volts.
                            val1 = string.Format("{0};{1:F3}", strTmp2, measvalue);
                            bool meas_pass = MiscUtils.CheckLimits(davalue, ll, ul);
                            StatusService.UpdateConditionStatus(this, val1, davalue, ll, ul,
                                 (meas_pass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                            // Progress advances once per row attempt, including each repeat.
                            IncrementProgress();
                        } while (condRepeat);
                    }
                } // end for ii loop

            } while (testRepeat);
            // Done with the work
            return outcome;
        }

    }
}
