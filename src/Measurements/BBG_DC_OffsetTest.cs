using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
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
    [CalTestAlgorithm(507, "BBG_DC_OffsetTest", OperationTypeEnum.Auto, OperationRecoverTypeEnum.Resume)]
    [DesignerCategory("Code")]
    class BBG_DC_OffsetTest : M9430xPretestBase
    {
        static string[] latchList = new string[] { };
        static uint[] latchValues = new uint[latchList.Length];
        protected Agilent.ObtPhysics.ModuleDriver.TRxModule.Source.SourceModule mSource;
        protected VisaSession mVisaSession = new VisaSession();
        /// <summary>
        /// Gain and offset of the bus calibration line Y=a*X+b, measured again at the start of
        /// every pass of UserRun.
        /// </summary>
        protected double Abuscalfactora;
        protected double Abuscalfactorb;
        public BBG_DC_OffsetTest(IContainer container)
            : base(container)
        { }
        public BBG_DC_OffsetTest()
            : base()
        { }
        protected override void UserSetup()
        {
            base.UserSetup();
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\BBGHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string resString;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out resString);
            mDrivingData.Clear();
            mVisaSession.Open(resString, 10000, false);
            Dictionary<string, string> initOptionDic = new Dictionary<string, string>();
            initOptionDic.Add("CanUseBackplaneReference", "true");
            initOptionDic.Add("WithoutGenerateTable", "true");
            mSource = new SourceModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession, null, initOptionDic);
            mSource.Initialize();
            mSerialNumberofBoard = mSource.GetBoardSerialNumber(0);
            // The host table served only to find the VISA address; from here on, mSubTests holds
            // the offset-test rows that drive UserRun and the progress total.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\BBG_DC_OffsetTest.csv");
            mSubTests = mDrivingData.GetKeyDataList();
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
            string strMessage;
            double limitLow, limitHigh;
            int localCount, avgCount, avgDelay, nRange;
            double dataBus, actualData;
            // These four settings are passed unchanged to every MeasureABus call, both for
            // calibration and for each row.
            nRange = 60000;
            localCount = 10;
            avgCount = 3;
            avgDelay = 1;
            
            base.SetProgressBarTotalSteps(mSubTests.Count);
            int i;
        // Restart point for a whole-run repeat, so the bus calibration below is measured again on
        // each pass.
        OnceLoop:
            PrimaryOutcome retVal = PrimaryOutcome.Pass;
            testRepeat = false;
            strMessage = string.Format("Abuscalibration");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);

            double reson;
            string busname;
            int DValueSet;

            // Only the first element of each returned reading is used.
            reson = mSource.MeasureABus("Reference_5V", nRange, localCount, avgCount, avgDelay)[0];

            double bb = mSource.MeasureABus("ACOM", nRange, localCount, avgCount, avgDelay)[0];
            // The factors a and b map the reference reading to 5 V and the ACOM reading to 0 V.
            // With reson 2.6 and bb 0.1, a = 5/2.5 = 2 and b = 5 - 2*2.6 = -0.2, so a raw 1.35
            // becomes 2*1.35 - 0.2 = 2.5 V. Equal readings make the denominator zero, and because
            // this is double arithmetic the result is an infinite factor rather than an exception.
            Abuscalfactora = 5.00 / (double)((reson) - (bb));
            Abuscalfactorb = 5 - Abuscalfactora * reson;
            strMessage = string.Format("Y=a*X+b");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            strMessage = string.Format("a= {0}, b={1}", Abuscalfactora, Abuscalfactorb);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            sStationName = SystemInformation.ComputerName;
            strMessage = string.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            strMessage = string.Format("BBG_DC_OffsetTest");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            // The header lines and each result line share these column widths (20, 10, 20, then a
            // bar) so that the log lines up.
            string strIQ = "{0,-20}{1,-10}{2,-20}| {3}";
            string strMessageFlow;
            bool limitCheck;
            strMessage = string.Format(strIQ, "IQ", "Dvalue",
             "Orignal", "TestResult  LL        UL           Result");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            string strVL = "{0,-20}{1,-10}{2,-20}| {3}";
            strMessage = string.Format(strVL, "", "",
             "Voltage", "(V)         (V)       (V)   ");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);

            string strtmp = "{0,-20}{1,-10}{2,-20}| {3}";

            strMessage = string.Format(strtmp, "----", "----", "----",
              "-----------------------");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
            // Once a row sets testRepeat or an abort is requested, later rows are skipped, though
            // their data is still read, and the goto at the end restarts from calibration.
            for (i = 0; i < mSubTests.Count; i++)
            {


                mDrivingData.GetData(mSubTests[i].ToString(), "AbusNodeName", out busname);
                // ValueSet is read as an int and written as the DAC code; LL(V) and UL(V) are the
                // voltage limits.
                mDrivingData.GetData(mSubTests[i].ToString(), "ValueSet", out DValueSet);
                mDrivingData.GetData(mSubTests[i].ToString(), "LL(V)", out limitLow);
                mDrivingData.GetData(mSubTests[i].ToString(), "UL(V)", out limitHigh);

                if (testRepeat == false && !AbortRequested)
                {
                    // Saves the outcome from earlier rows so each repeated attempt of this row
                    // starts from it. A failed try that passes on retry leaves no Fail, while a
                    // Fail from an earlier row stays.
                    PrimaryOutcome rowStartOutcome = retVal;
                    do
                    {
                        retVal = rowStartOutcome;
                        if (string.Equals(busname, "IQDacCommonModeQ"))
                        {
                            mSource.BBG.QCommonModeOutD = DValueSet;
                        }
                        else
                        {
                            mSource.BBG.ICommonModeOutD = DValueSet;
                        }
                        // Waits 100 ms after writing the code before the bus is read.
                        Thread.Sleep(100);
                        dataBus = mSource.MeasureABus(busname, nRange, localCount, avgCount, avgDelay)[0];
                        // The calibrated voltage, not the raw reading, is what gets limit-checked
                        // and reported; the raw value only appears in the log and the condition
                        // label.
                        actualData = Abuscalfactora * dataBus + Abuscalfactorb;                        
                        strMessage = string.Format("{0,-20}{1,-10}{2,-20:F3}| ",busname,DValueSet,dataBus);
                        // The row index and calibrated voltage go to checkFlagsAndPause, whose out
                        // flags choose a repeat of this row or of the whole run.
                        checkFlagsAndPause(i, actualData, "", out condRepeat, out testRepeat, out abortFlag);
                        if (AbortRequested)
                            retVal = PrimaryOutcome.Abort;

                        // Both limits are inclusive, so a reading exactly on LL or UL passes.
                        if (actualData >= limitLow && actualData <= limitHigh)
                        {
                            strMessage = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  PASS", strMessage, actualData, limitLow, limitHigh);
                        }
                        else
                        {
                            strMessage = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", strMessage, actualData, limitLow, limitHigh);
                            retVal = PrimaryOutcome.Fail;
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.INFORMATION, strMessage);
                        strMessageFlow = string.Format("IQ(string);Dvalue(double);Orignal Voltage(double)");
                        // The condition label carries the node name, DAC code and raw voltage,
                        // separated by semicolons.
                        strMessageFlow = string.Format("{0};{1};{2:F3}", busname, DValueSet, dataBus);
                        limitCheck = MiscUtils.CheckLimits(actualData, limitLow, limitHigh);
                        // Reports the calibrated voltage against the row limits through
                        // MiscUtils.CheckLimits, apart from the inline comparison that sets
                        // retVal.
                        StatusService.UpdateConditionStatus(this, strMessageFlow, actualData, limitLow, limitHigh, (limitCheck == true ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed));
                        base.IncrementProgress();
                    } while (condRepeat);
                }
            }
            // A whole-run repeat also repeats the calibration, so every row is measured again
            // against freshly computed a and b.
            if (testRepeat) goto OnceLoop;
            return retVal;
        }
    }
}
