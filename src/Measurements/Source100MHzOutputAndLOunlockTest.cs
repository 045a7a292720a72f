/*
 * Checks the source's 100 MHz output level on the spectrum analyzer against CSV limits, then reads
 * two status bits from the register source, reported as HMC833 and HMC830. UserSetup binds the
 * analyzer, creates the register source and loads the CSV keys. UserRun configures the analyzer,
 * initialises the source and performs the checks, and UserCleanup clears the analyzer I/O and
 * closes the source. UserRun's nested do-while loops repeat the measurement, or the whole
 * sequence, when checkFlagsAndPause requests it.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.ComponentModel;
using System.Threading;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Padb;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.TestDevices;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Registered as operation 103; the heading logged in UserRun reads BBG100MHzOutputTest.
    /// </summary>
    [CalTestAlgorithm(103, "Source100MHzOutputAndLOunlockTest", OperationTypeEnum.Normal, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    class Source100MHzOutputAndLOunlockTest : M9430xPretestBase
    {
        public Source100MHzOutputAndLOunlockTest(System.ComponentModel.IContainer container):base(container)
        {
        }
        public Source100MHzOutputAndLOunlockTest()
        {
        }

        static string[] latchList = new string[] { };

        static uint[] latchValues = new uint[latchList.Length];


        [Resource(ResourceKind.AnalyzerNA, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        protected override void UserSetup()
        {
            base.UserSetup();
            // The analyzer is resolved during setup, and UserRun reads only the first CSV key,
            // mSubTests[0].
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer),true);
            mRegisterSource = new Agilent.NPIM943X.Modulator_and_Source.Register_Source();
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\Source100MHzOutputAndLOunlockTest.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }
        /// <summary>
        /// Clears the analyzer's I/O before closing the register source, and runs base cleanup
        /// last.
        /// </summary>
        protected override void UserCleanup()
        {
            mPSA.DirectIOCommands.Clear();
            mRegisterSource.Close_Source();

            base.UserCleanup();
        }
        /// <summary>
        /// Returns Fail if the marker level is out of limits or either status bit is set. It
        /// returns Terminated when an abort was requested and nothing later set Fail, and
        /// Undetermined otherwise.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int index = OperationNumber;

            string str, temp;
            double measurement;
            int subTestNo;
            PrimaryOutcome outcome;
            string junk = null;
            string numChans = "";

            // Two progress steps: one after the level measurement and one after the status bits.
            SetProgressBarTotalSteps(2);

            do
            {
                outcome = PrimaryOutcome.Undetermined;
                testRepeat = false;
                subTestNo = 0;
                // Recalls the analyzer's user preset, then sets the external reference, a 1 MHz
                // span, a 10 kHz RBW and a 20 dBm reference level. Writing *OPC? and reading its
                // reply waits until these settings are done.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet:USER");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 20 dBm");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref junk);

                // The source is initialised on every outer pass, before the center frequency moves
                // to 100 MHz.
                mRegisterSource.Ininitial_Source();
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 100 MHz");
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                str = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);
                str = string.Format("BBG100MHzOutputTest", new object[0]);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);
                str = string.Format("{0,-50}| {1}", "", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);
                str = string.Format("{0,-50}| {1}", "", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);
                str = string.Format("{0,-50}| {1}", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);

                // Runs once, for sub-test 0, and is skipped entirely if an abort was already
                // requested.
                for (subTestNo = 0; subTestNo < 1; subTestNo++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            //Meas
                            mDrivingData.GetData(mSubTests[0].ToString(), "Meas", out temp);
                            // The Meas text becomes the condition name, and LL(dBm) and UL(dBm)
                            // are read as doubles from the same row.
                            string measurementName = temp;

                            //LL
                            double llimit;
                            mDrivingData.GetData(mSubTests[0].ToString(), "LL(dBm)", out llimit);

                            //UL
                            double ulimit;
                            mDrivingData.GetData(mSubTests[0].ToString(), "UL(dBm)", out ulimit);
							
                            str = string.Format("{0,-50}| ", measurementName);
                            Thread.Sleep(2000);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref junk);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref numChans);
                            measurement = Convert.ToDouble(numChans);

                            // Sets condRepeat, which repeats the inner loop, and testRepeat, which
                            // repeats the whole outer loop.
                            checkFlagsAndPause(subTestNo, measurement, "", out condRepeat, out testRepeat, out abortFlag);
                            // Terminated can still be replaced by Fail later in this pass.
                            if (AbortRequested)
                            {
                                outcome = PrimaryOutcome.Terminated;
                            }
							
                            // Limits are inclusive, so a reading equal to LL or UL passes.
                            if ((measurement >= llimit) && (measurement <= ulimit))
                            {
                                str = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", str, measurement, llimit, ulimit);

                            }
                            else
                            {
                                str = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", str, measurement, llimit, ulimit);
                                outcome = PrimaryOutcome.Fail;
                            }
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);

                            string testName = string.Format("Measurement(string)", new object[0]);
                            // The level check is named by the CSV Meas text, while the two status
                            // checks use the fixed names HMC833 and HMC830.
                            testName = string.Format("{0}", measurementName);
                            bool limitFlag = MiscUtils.CheckLimits(measurement, llimit, ulimit);
                            StatusService.UpdateConditionStatus(this, testName, measurement, llimit, ulimit, limitFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                            IncrementProgress();

                            // The status register is read as a hex string. For "0C" (12), 12 &
                            // 0x08 = 8 fails HMC833 and 12 & 0x04 = 4 fails HMC830, while "00"
                            // passes both.
                            string data = mRegisterSource.Read_Data(mRegisterSource.Status_Reg_address);
                            int int_value = Convert.ToInt32(data, 16);
                            int result = int_value & (int)0x08;
                            str = string.Format("{0,-50}| ", "HMC833");
                            if (result != 0)
                            {
                                // A set bit is recorded as 0 and a clear bit as 1. Checking
                                // against 0.5..1.5 then passes only the value 1.
                                measurement = 0.0000;
                                outcome = PrimaryOutcome.Fail;
                                str = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", str, 0, "NA", "NA");
                            }
                            else
                            {
                                measurement = 1.0000;
                                str = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", str, 1, "NA", "NA");
                            }
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);

                            testName = string.Format("Measurement(string)", new object[0]);
                            testName = string.Format("{0}", "HMC833");
                            limitFlag = MiscUtils.CheckLimits(measurement, 0.5, 1.5);
                            StatusService.UpdateConditionStatus(this, testName, measurement, llimit, ulimit, limitFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                            // The same hex string is parsed again to test bit 0x04.
                            int_value = Convert.ToInt32(data, 16);
                            result = int_value & (int)0x04;
                            str = string.Format("{0,-50}| ", "HMC830");
                            if (result != 0)
                            {
                                measurement = 0.0000;
                                outcome = PrimaryOutcome.Fail;
                                str = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", str, 0, "NA", "NA");
                            }
                            else
                            {
                                measurement = 1.0000;
                                str = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", str, 1, "NA", "NA");
                            }
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, str);

                            testName = string.Format("Measurement(string)", new object[0]);
                            testName = string.Format("{0}", "HMC830");
                            limitFlag = MiscUtils.CheckLimits(measurement, 0.5, 1.5);
                            StatusService.UpdateConditionStatus(this, testName, measurement, llimit, ulimit, limitFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                            // Second progress step, after both status bits are logged and
                            // reported.
                            IncrementProgress();

                        }
                        while (condRepeat);
                    }
                }
            }
            while (testRepeat);
            return outcome;
        }
    }
}
