using System;
using System.Collections.Generic;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.Padb;
using Agilent.Apa.Padb.Classes;

using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Downconverter;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;

using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Measures the DC offset of the wideband IF digitizer path by averaging raw I/Q samples
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(407, "WDIFDCoffset", OperationTypeEnum.IQ)]
    internal class WDIFDCoffset : Agilent.CalTest.Modules.M9430xPretest.Measurements.M9430xPretestBase
    {
        public WDIFDCoffset(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public WDIFDCoffset()
        {
        }

        /// <summary>
        /// UserSetup is called after psc is run, and after PromptIfTestConditionIsNotMet
        /// before the first iteration
        /// </summary>
        ///
       
        protected override void UserSetup()
        {           
            base.UserSetup();
            // This first CSV is read only for the VISA address; mSubTests must hold at least one
            // row, or the [0] index below throws.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string strVISA;            
            // Takes the address from the VisaAddress column of the first key row.
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out strVISA);
            mDrivingData.Clear();

            
            // The session has to be open before the receiver is built, because ReceiverModule
            // takes this session along with its model name and code.
            mVisaSession.Open(strVISA, 10000, false);
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("CanUseBackplaneReference", "true");
            paramDict.Add("WithoutGenerateTable", "true");
            mReceiver = new ReceiverModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession, null, paramDict);
            mReceiver.Initialize();
            mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0); 

            // The submodule named "SG" is fetched and cast to IMXGRfSource; UserRun and
            // UserCleanup send it SCPI text through DirectIOCommands.
            mSG = (IMXGRfSource)this.SubmoduleService.GetSubmodule(this, "SG",
                                                    typeof(IMXGRfSource), true);
            // Both mDrivingData and mSubTests are replaced here, so UserRun iterates over the rows
            // of WDIFDCoffset.csv, not the host verification file.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\WDIFDCoffset.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        protected override void UserCleanup()
        {
            // The source is reset before the receiver is disposed, and base cleanup runs last.
            mSG.DirectIOCommands.WriteDevice("*RST");
            mReceiver.Dispose();
            base.UserCleanup();
        }

        /// <summary>
        /// Sets channel 0 to raw ADC output as Int16 and applies all pending digitizer settings,
        /// including those UserRun set. It then starts one soft-triggered capture and copies 2 *
        /// Samples interleaved I,Q values into Data from index 0. Data must hold at least that
        /// many, e.g. Samples = 1024 needs 2048.
        /// </summary>
        public void WDIFsettings(ref double[] Data, int Samples)
        {
            bool outOfRange;
            int readingsNeeded = Samples;
            //  Set output format to INT16
            mReceiver.Digitizer.Channels[0].OutputDataType = DataTypes.Int16;
            mReceiver.Digitizer.Channels[0].OutputDomain = OutputDomains.RawAdc;
            readingsNeeded = Samples * 2;
            mReceiver.Digitizer.Apply(false);
            // Both event waits are registered before Start, so a CaptureReady or Done that fires
            // quickly still has a registration to signal.
            var waitDataReady = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.CaptureReady);
            var waitDone = mReceiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done);

            // The finally block removes both registrations even when a timeout below throws.
            try
            {
                //---------------------------------------------------
                // Configure and start receiver measurements:
                mReceiver.Digitizer.Stop();
                mReceiver.Digitizer.Start();
                // Each wait is given 1000; on timeout an InternalApplicationException ends the
                // capture and propagates to UserRun.
                if (!mReceiver.CoreEvents.WaitForEvent(waitDataReady, 1000))
                {
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }
                // Wait for the digitizer to become done with its acquisition
                if (!mReceiver.CoreEvents.WaitForEvent(waitDone, 1000))
                {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }
                // Reads channel 0 into the segment; the outOfRange flag returned is not examined.
                mReceiver.Digitizer.GetData<double>(0, new ArraySegment<double>(Data, 0, readingsNeeded), 1, null, out outOfRange);
            }
            finally
            {
                mReceiver.CoreEvents.RemoveSignal(waitDataReady);
                mReceiver.CoreEvents.RemoveSignal(waitDone);
            }
        }
        static private string[] latchList = new string[] { };
        static private uint[] latchValues = new uint[latchList.Length];
        protected IMXGRfSource mSG;
        protected ReceiverModule mReceiver;
        /// <summary>
        /// The session object is created with the instance but is only opened in UserSetup.
        /// </summary>
        protected VisaSession mVisaSession = new VisaSession();
        /// <summary>
        /// The guts of the user test, this is the basic iteration code
        /// Do not actually iterate here as the surrounding system will run this
        /// method multiple times as needed
        /// Do not set user test status beyond PASS/FAIL. This is done by the test executive
        /// </summary>
        /// <param name="passParameters">An array containing the test parameters as listed in the .tm_udt</param>
        /// <returns>A PASS/FAIL/ERROR type based on PrimaryOutcome enum</returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int currentIteration = this.OperationNumber;
            string textTemp, textResults;
            string currentTestInfo;
            PrimaryOutcome theOutcome;
            double inputFreq;
            double outputSampleRate;
            double cableLoss;
            int AverageTime;
            int SampleSize;
            double measuredLL;
            double measuredUL;
            bool testPassed = false;
            string output = "";
            double testResult = 0.0;
            // The total is one step per table row, but IncrementProgress runs once per pass of the
            // inner loop, so repeated rows add steps beyond this total.
            SetProgressBarTotalSteps(mSubTests.Count);
            do
            {
                // The outer loop replays the whole table while testRepeat is set, and each pass
                // starts again from Pass.
                theOutcome = PrimaryOutcome.Pass;
                testRepeat = false;
                int currentSubTest = 0;
                // Resets the source, turns its RF output on, and waits on the *OPC? reply before
                // any row is measured.
                mSG.DirectIOCommands.WriteDevice("*RST");
                mSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mSG.DirectIOCommands.WriteDevice("*OPC?");
                mSG.DirectIOCommands.ReadDevice(ref output);
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                textResults = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Procedural, textResults);

                textResults = string.Format("WDIFDCoffset");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Procedural, textResults);
                // The column widths 10, 10, 30, 30 match the data line built for each result, so
                // the header lines up with it.
                textResults = string.Format("{0,-10}{1,-10}{2,-30}{3,-30}| {4}",
                            "Average",
                            "Sample",
                            "Idata",
                            "Qdata",
                            "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Procedural, textResults);

                textResults = string.Format("{0,-10}{1,-10}{2,-30}{3,-30}| {4}",
                           "time",
                           "Size",
                           "",
                           "",
                           "                   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Procedural, textResults);

                textResults = string.Format("{0,-10}{1,-10}{2,-30}{3,-30}| {4}",
                            "----",
                            "----",
                            "----",
                            "----",
                            "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Procedural, textResults);


                currentSubTest = 0;
                for (currentSubTest = 0; currentSubTest < mSubTests.Count; currentSubTest++)
                {
                    // Every row supplies its own frequency, rate, loss, averaging count, block
                    // size and limits; the rate and frequency columns are in MHz.
                    mDrivingData.GetData(mSubTests[currentSubTest].ToString(), "SourceCF(MHz)", out inputFreq);
                    mDrivingData.GetData(mSubTests[currentSubTest].ToString(), "Outputsamplerate(MHz)", out outputSampleRate);
                    mDrivingData.GetData(mSubTests[currentSubTest].ToString(), "Cable Loss(dB)", out cableLoss);
                    mDrivingData.GetData(mSubTests[currentSubTest].ToString(), "AverageTime", out AverageTime);
                    mDrivingData.GetData(mSubTests[currentSubTest].ToString(), "SampleSize", out SampleSize);
                    mDrivingData.GetData(mSubTests[currentSubTest].ToString(), "LL", out measuredLL);
                    mDrivingData.GetData(mSubTests[currentSubTest].ToString(), "UL", out measuredUL);

                    // The IF center is fixed at 300 MHz for every row.
                    mReceiver.Digitizer.IfCenterFrequency = 300e6;
                    mReceiver.Digitizer.IfInputLevel = 0;       /*Changing IfCF changes this key to a Max safe value at the new CF. Always set this KEY after the CF key*/
                    // All IF and RF corrections, multi-capture and receiver options are switched
                    // off, so captures reflect the raw path.
                    mReceiver.Digitizer.UseIfSlopeCorrection = false;
                    mReceiver.Digitizer.UseIfAttenCorrection = false;
                    mReceiver.Digitizer.UseRfCorrection = false;
                    mReceiver.Digitizer.UseExtRfCorrection = false;
                    mReceiver.Digitizer.MultiCaptureMode = false;
                    mReceiver.Digitizer.Options = ReceiverOptions.None;
                    // The channel is reset first, so the block size, trigger and rates set next
                    // are not overridden by the reset.
                    mReceiver.Digitizer.Channels[0].Reset();
                    mReceiver.Digitizer.Channels[0].BlockSize = SampleSize;                       //input channel length 
                    mReceiver.Digitizer.Channels[0].TriggerSource = TriggerSources.Soft;
                    // Converts MHz to Hz, e.g. 100 becomes 1e8; the input sample rate stays fixed
                    // at 200e6.
                    mReceiver.Digitizer.Channels[0].SampleRate = outputSampleRate * 1e6;           // sample frequency
                    mReceiver.Digitizer.Channels[0].InputSampleRate = 200e6;            // Input sample frequency
                    mReceiver.Digitizer.Channels[0].OffsetFrequency = 0;

                    textTemp = string.Format(":SOURce:FREQuency:CW {0} MHz", inputFreq);              //Source Frequency;
                    mSG.DirectIOCommands.WriteDevice(textTemp);


                    // The level is raised by the row's cable loss, e.g. cableLoss 1.5 gives -10.5
                    // dBm.
                    textTemp = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -12 + cableLoss);             //Source RF Power;
                    mSG.DirectIOCommands.WriteDevice(textTemp);


                    // Waits for the source to finish settling before any capture starts.
                    mSG.DirectIOCommands.WriteDevice("*OPC?");
                    mSG.DirectIOCommands.ReadDevice(ref output);  // get operation complete
                    double[] _array = new double[SampleSize * 2];                       //size has to be * 2 as its output real,imaginary
                    // Idata and Qdata each hold SampleSize values, one per I,Q pair.
                    double[] Idata = new double[_array.Length / 2];
                    double[] Qdata = new double[_array.Length / 2];
                    double[] TotalIQdata = new double[_array.Length / 2];
                    int j = 0;
                    int n = 1;
                    double totalIData = 0;
                    double totalQData = 0;
                    double totalIQData = 0;
                   
                    // After checkFlagsAndPause has set testRepeat, the remaining rows are skipped
                    // and the outer loop restarts the table.
                    if (!(testRepeat) && !base.AbortRequested)
                    {
                        do
                        {
                            // Sums are cleared on each repeat of the same row, so a condRepeat
                            // pass does not carry earlier totals.
                            totalIData = 0;
                            totalQData = 0;
                            totalIQData = 0;
                            for (int i = 0; i < AverageTime; i++)
                            {
                                // Each call captures a fresh block into _array, overwriting the
                                // previous one; the sums carry across the AverageTime captures.
                                WDIFsettings(ref _array, SampleSize);
                                // j walks the even (I) indexes and n the odd (Q) indexes, so pair
                                // m sits at 2m and 2m+1.
                                j = 0;
                                n = 1;
                                for (int m = 0; m < Idata.Length; m++)
                                {
                                    Idata[m] = _array[j];
                                    Qdata[m] = _array[n];
                                    TotalIQdata[m] = Math.Sqrt((Math.Pow(_array[j], 2) + Math.Pow(_array[n], 2)));
                                    totalIData = _array[j] + totalIData;
                                    totalQData = _array[n] + totalQData;
                                    totalIQData = TotalIQdata[m] + totalIQData;
                                    j = j + 2;
                                    n = n + 2;

                                }

                            }
                            // Divides by every sample taken, e.g. AverageTime 10 and SampleSize
                            // 1000 give 10000. If either is zero this becomes 0.0/0, which is NaN,
                            // and the limit check then fails.
                            double averageIdata = totalIData / (AverageTime * Idata.Length);
                            double averageQdata = totalQData / (AverageTime * Idata.Length);
                            // The result is the magnitude of the mean I/Q vector, e.g. mean I = 3
                            // and Q = 4 give 5.
                            testResult = Math.Sqrt((Math.Pow(averageIdata, 2) + Math.Pow(averageQdata, 2)));

                            // Sets testRepeat, condRepeat and abortFlag from the operator or
                            // test executive response. The inner loop repeats the same row while
                            // condRepeat is true.
                            checkFlagsAndPause(currentSubTest, testResult, "", out condRepeat, out testRepeat, out abortFlag);
                            // Aborted is recorded here, but a failing limit check below can still
                            // overwrite it with Fail.
                            if (base.AbortRequested)
                                theOutcome = PrimaryOutcome.Aborted;


                            currentTestInfo = string.Format("{0,-10}{1,-10}{2,-30:F10}{3,-30:F10}| ", AverageTime, SampleSize, averageIdata, averageQdata);

                            // Both limits are inclusive.
                            if ((testResult >= measuredLL) && (testResult <= measuredUL))
                            {
                                textResults = string.Format("{0}{1,-30:F10}{2,-10}{3,-10}  PASS", currentTestInfo, testResult, measuredLL, measuredUL);
                            }
                            else
                            {
                                textResults = string.Format("{0}{1,-30:F10}{2,-10}{3,-10}  FAIL", currentTestInfo, testResult, measuredLL, measuredUL);
                                theOutcome = PrimaryOutcome.Fail;
                            }

                            string testName = string.Format("Average time(double);Sample Size(double);Idata(double);Qdata(double)");
                                   // This formatted string is passed as the condition name to the
                                   // status service, with the result and limits.
                                   string testNameInfo = string.Format("{0};{1};{2:F10};{3:F10}", AverageTime, SampleSize, averageIdata, averageQdata );
                            // The reported status comes from MiscUtils.CheckLimits, separately
                            // from the inclusive comparison that sets theOutcome.
                            bool limitsOK = MiscUtils.CheckLimits(testResult, measuredLL, measuredUL);
#region Status Reporting
                            this.StatusService.UpdateConditionStatus(
                                this,
                                testNameInfo,
                                testResult,
                                measuredLL,
                                measuredUL,
                                limitsOK ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
#endregion


                            // One progress step is taken per measurement pass, including each
                            // repeat of a row.
                            IncrementProgress();

                        } while (condRepeat);
                    }
                }
                   
            } while (testRepeat);
            // Returns the outcome of the last pass over the table; a Fail on any row in that pass
            // stays set.
            return theOutcome;

        }
    }
}
