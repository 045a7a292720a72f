/*
 * Runs a phase-noise check of the signal generator: it reads rows from MXGPhaseNoiseCheck.csv,
 * tunes the generator and the analyzer's phase-noise log plot to each row's frequency and level,
 * reads the marker at the row's offset, and checks it against the row's limits. UserSetup must run
 * before UserRun, because it binds both instruments and loads the rows that UserRun iterates.
 * UserRun nests a retry-the-row loop inside a repeat-the-whole-sequence loop, both driven by
 * checkFlagsAndPause. UserCleanup presets both instruments and clears their I/O afterwards.
 */
using System;
using System.ComponentModel;
using System.Data;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.CalTest.Common.CalTestResult;  //for resultset in event
using System.Threading;
using System.Windows.Forms;
using System.Threading;

using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;

/*****************************************************************************************************
 *             Includes definition of Calibration & Performance Test class derived from CalTestBase. It will implement 
 *             the essential functions to execute the test
 *****************************************************************************************************/
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// The attribute registers this class with the test framework under id 9005 as a performance
    /// operation with no recover step.
    /// </summary>
    [CalTestAlgorithm(9005, "MXGPhaseNoiseCheck", OperationTypeEnum.Performance, OperationRecoverTypeEnum.None),
   DesignerCategory("Code")]
    internal class MXGPhaseNoiseCheck : M9430xPretestBase
    {
        /// <summary>
        /// Variable declaration - User must define mandatory test variables using System resources.
        /// </summary>

        [Resource(ResourceKind.GpibInstrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        [Resource(ResourceKind.GpibInstrument, "SG")]
        protected IMXGRfSource mMSG;

        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        public MXGPhaseNoiseCheck(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public MXGPhaseNoiseCheck()
            : base()
        {
        }

        protected override void UserSetup()
        {
            base.UserSetup();
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            // Each analyzer I/O may wait up to 60 s, because READ:LPLOT? with five averages blocks
            // until the whole averaged trace is done.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;

            // The CSV path is built from the working directory, so the csv folder must sit under
            // it; mSubTests receives the row keys, and each key is one measurement point.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\" + "csv"+ "\\" + "MXGPhaseNoiseCheck.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// UserCleanup is run after every pass and recover of the test.
        /// Use it to reset or return instruments to a “safe” state.
        /// </summary>
        protected override void UserCleanup()
        {
            // The generator is reset first, which turns its output off, and then the analyzer is
            // returned to the SA mode and preset, so the next test starts from defaults.
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");

            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool abortFlag = false;
            bool condRepeat = false;
            int ProcessTimer = OperationNumber;     //Timer to check how long this test has been running.

            string sendString = null;
            string recvString = null;
            double lltxt ;

            double passedbestsyspower=-100;
            // tempvalue1 caches the last frequency tuned; starting from 0 forces the first row to
            // tune unless its frequency is itself 0.
            double tempvalue1 = 0;
            int i;


            /*****************************************************************************
             *             Define a string parameter (format and type) for the results logging
             *             logParaDef will be used to define parameter types while write log in the XML format file, the format will be string.
             *****************************************************************************/
            string logParaDef;

            string tempStr0;
            string resultStr0;

            PrimaryOutcome currentTestResult = PrimaryOutcome.Passed;
            // tempValue holds the reading checked against the limits; -100 is only its starting
            // value before the first marker read.
            double tempValue = -100;
            string resultStr = "";
            string bandStr;

            double upperValue;
            double lowerValue;
            
            double InputPower;
            double Freq;
            double Off;
            double ntemx, ntemx1, ntemx2

                ;

            // The progress bar is sized to one step per CSV row.
            SetProgressBarTotalSteps(mSubTests.Count);



            // The outer loop repeats the whole sequence, presets included, while
            // checkFlagsAndPause sets testRepeat.
            do//循环一
            {

                currentTestResult = PrimaryOutcome.Passed;
                testRepeat = false;
                // The instruments are preset below, so the cached tuned frequency no longer applies.
                tempvalue1 = 0;

                //Set the noise analyer's parameters to default
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");//设置到预设状态
                  // The analyzer takes its frequency reference from the external input, so that
                  // input must be fed for readings to be valid.
                  mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");//设置参考频率的来源是外置
                  

                  // Single-sweep mode makes each READ or *OPC? query drive one acquisition instead
                  // of a free-running sweep.
                  mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous " + "OFF");//设置initiate为single开启

                  //Give authority to the PNOISE ,PSA will select this noise test mode
                mPSA.DirectIOCommands.WriteDevice(":INSTrument PNOISE");
                mPSA.DirectIOCommands.WriteDevice(":CONF:LPLOT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe OFF");
                // The log plot stops at a 10 MHz offset (10000000 Hz), so a row with Offset above
                // 10000 kHz would put the marker past the plotted range.
                mPSA.DirectIOCommands.WriteDevice("LPL:FREQ:OFFSET:STOP 10000000");
                // The 300 MHz carrier is only an initial value; each row writes its own carrier
                // frequency before reading.
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CARRier 300 MHz");
                 mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref recvString);
                  mMSG.DirectIOCommands.WriteDevice("*RST");

                // *RST leaves the generator at default frequency and power; the per-row commands
                // set both before any reading.
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                //Initial the header message


                sStationName = SystemInformation.ComputerName;

                // write test info to console file 

                tempStr0 = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);
                tempStr0 = string.Format("DCPhaseNoise");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);
                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                tempStr0 = string.Format(tempStr0, "Band", "Freq", "Offset", "Signal", "Lower", "Upper", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                tempStr0 = string.Format(tempStr0, "", "", "", "Level", "Sideband", "Sideband", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                tempStr0 = string.Format(tempStr0, "", "(MHz)", "(kHz)", "(dBm)", "(dBc/Hz)", "(dBc/Hz)", "(dBc/Hz)    (dBc/Hz)     (dBc/Hz)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                tempStr0 = string.Format(tempStr0, "----", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                // Rows are processed in key order, and grouping rows by frequency keeps retuning
                // to a minimum.
                for (i = 0; i < mSubTests.Count; i++)//用于测量一个band里的三个频点
                {
                    // Once testRepeat is set or an abort is requested, every remaining row is
                    // skipped; the outer loop then restarts or exits.
                    if (!testRepeat && !AbortRequested)
                    {
                        do//循环二 由于CO原因，为了避免重复测量，增加了运用三单元变量组合进行重测的功能,另外当事先确定好门限后,可以运用此功能进行分频段测试
                        {

                            // All six columns are read again on every attempt, so a repeated row
                            // uses the same CSV values; Meas is used only as the Band label in the
                            // log.
                            mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out bandStr);

                            mDrivingData.GetData(mSubTests[i].ToString(), "InputFreq(MHz)", out Freq);

                            mDrivingData.GetData(mSubTests[i].ToString(), "InputLevel(dBm)", out InputPower);

                            mDrivingData.GetData(mSubTests[i].ToString(), "Offset(KHz)", out Off);

                            mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out lowerValue);

                            mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out upperValue);



                            // Retuning and a new averaged trace happen only when the frequency
                            // changes or the row is retried. Consecutive rows with the same frequency share one trace
                            // and only move the marker, so rows should be grouped by frequency.
                            if (tempvalue1 != Freq || condRepeat)
                            {
                                // The generator and the analyzer carrier are set to the same
                                // frequency, so the analyzer measures noise around the generated
                                // tone.
                                tempvalue1 = Freq;
                                sendString = string.Format(":SOURce:FREQuency:CW {0} MHz", Freq);
                                mMSG.DirectIOCommands.WriteDevice(sendString);
                                sendString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", InputPower);
                                mMSG.DirectIOCommands.WriteDevice(sendString);

                                sendString = string.Format(":SENSe:FREQuency:CARRier {0} MHz", Freq);
                                mPSA.DirectIOCommands.WriteDevice(sendString);
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);

                                
                                // The analyzer optimizes its input range for the new signal, and
                                // the *OPC? query waits for this to finish before the averaged
                                // read.
                                mPSA.DirectIOCommands.WriteDevice(":POWer:RANGe:OPTimize IMMediate");//set the memory range of System to Optimize
                                System.Threading.Thread.Sleep(500);
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);

                                // Averaging is on only for this one read of five traces and is
                                // switched off again right after.
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe ON");
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:COUNt 5");
                                // READ:LPLOT? starts the acquisition and returns its result fields
                                // as one comma-separated string.
                                mPSA.DirectIOCommands.WriteDevice(":READ:LPLOT?");//采集数据
                                mPSA.DirectIOCommands.ReadDevice(ref resultStr);

                                mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);

                               
                                   // The first field is kept as passedbestsyspower and logged in
                                   // the Signal (dBm) column.
                                   string[] temp0 = resultStr.Split(',');//处理数据
                                   if (temp0.Length>1)
                                    {
                                        passedbestsyspower = Convert.ToDouble(temp0[0]);
                                        lltxt = Convert.ToDouble(temp0[1]) / 1000000;
                                    }
                                   else
                                   {
                                       // A reply with fewer than two fields logs Signal as 0
                                       // instead of throwing on a missing index.
                                       passedbestsyspower = 0;
                                       lltxt = 0;
                                   }
                                
                            }

                            // The marker is placed by offset from the carrier, so the same trace
                            // serves every offset of a frequency group.
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:MODE POS");//设置marker为正

                            
                            // Offset is given in kHz and the marker X is written in Hz; for
                            // example, Offset 10 gives X 10000.
                            sendString = string.Format(":CALCulate:LPLOT:MARKer1:X {0}", Off * 1000);//设置marker离载波的offset频率
                            mPSA.DirectIOCommands.WriteDevice(sendString);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref recvString);
                                // The reply is the trace level at the marker offset, in dBc/Hz as
                                // the header shows.
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:Y?");//把marker的幅度值读取出
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);//表明同时有两个sideband

                                ntemx = Convert.ToDouble(recvString);
                                ntemx1 = ntemx ;
                                ntemx2 = ntemx ;

                                // tempValue, the larger of ntemx1 and ntemx2, is the single number
                                // judged against LL and UL.
                                tempValue = ntemx1>ntemx2? ntemx1 : ntemx2; //每个值由一上一下两个结果所得，tmpValue为较大的

                            resultStr = string.Format(
                                "{0,-10}{1,-10}{2,-10}{3,-10:F3}{4,-10:F3}{5,-10:F3}| ", bandStr, Freq, Off, passedbestsyspower, ntemx1
                                 , ntemx2);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, resultStr);

                            // The limits are inclusive, and a failure only sets Failed; the result
                            // goes back to Passed only at the start of the next outer pass.
                            if (tempValue >= lowerValue && tempValue <= upperValue)
                            {
                            }
                            else
                            {
                                currentTestResult = PrimaryOutcome.Failed;
                            }
                          logParaDef = string.Format("Band(string);Freq(double);Offset(double);Signal(double);Lower(double);Upper(double)");
                          // The fields follow the order named in logParaDef, and the same
                          // tempValue and limits feed both the pass flag and the status update.
                          resultStr0 = string.Format("{0};{1};{2};{3:F3};{4:F3};{5:F3}", 
                                bandStr, Freq, Off, passedbestsyspower, ntemx1
                                 , ntemx2);
                          bool Pass = MiscUtils.CheckLimits(tempValue, lowerValue, upperValue);
                          StatusService.UpdateConditionStatus(this, resultStr0, tempValue, lowerValue, upperValue, Pass ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                           
                            // Progress advances on every attempt before the repeat decision, so a
                            // retried row counts again.
                            IncrementProgress();
                            // condRepeat reruns this row with forced retuning, because the retune
                            // test checks condRepeat; testRepeat ends the row loop and restarts
                            // the sequence from the presets.
                            checkFlagsAndPause(i, tempValue, "", out condRepeat, out testRepeat, out abortFlag);

                            // check for abort
                            if (AbortRequested)
                                currentTestResult = PrimaryOutcome.Aborted;
                        } while (condRepeat);//next loop of 二
                    }
                } 
            } while (testRepeat);//last loop of 一



            // The outcome is Failed if any reading fell outside its limits and Aborted if an abort
            // was seen; the last of these set in the final pass wins.
            return currentTestResult;   //passes the test result to the module wrapper
        }
    }

}
