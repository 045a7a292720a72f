/*
 * Runs a staged pretest of a downconverter board. A signal generator and a spectrum analyzer are
 * driven over SCPI, while a Register_Analyzer object programs the board's switches, attenuators
 * and LO registers. UserRun works through six parts in order: path gain, preamp gain, RF
 * attenuator, step-cal switch, AIF attenuators ATT3 and ATT27, and an anti-alias filter sweep.
 * Each part reads its rows from a CSV in the working directory's csv folder, builds and
 * initialises a fresh Register_Analyzer, and closes it at the end. Measured values go through
 * checkFlagsAndPause, an inclusive LL..UL comparison and a StatusService update, and a testRepeat
 * from any row skips every remaining row and reruns the whole sequence. The two private helpers
 * map an input frequency onto an LO value and an analyzer center, the second reading the static
 * Register_Analyzer.LO2_PLL_value[0] that its caller must set first.
 */
using System;
using System.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.NPIM943X.Downconverter;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Initial check of the downconverter board paths: gains, attenuators, step-cal switch and anti-alias filters.
    /// </summary>
    [CalTestAlgorithm(205, "DCInitialCheck", OperationTypeEnum.Calibration, OperationRecoverTypeEnum.ContinueOnFail)]
    [DesignerCategory("Code")]
    class DCInitialCheck : M9430xPretestBase
    {
        //module drivers
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// The "SG" generator supplies the stimulus tone. Like mPSA, it is reassigned in UserSetup
        /// from SubmoduleService, so UserRun works with whatever object that lookup returns.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;
        //
        //
        //--------------------------------------------------
        #region Typical constructors for CalTest Algorithms
        //-----------------------------------
        public DCInitialCheck(System.ComponentModel.IContainer container) : base(container) { }
        //-----------------------------------
        public DCInitialCheck() { }
        #endregion

        #region TestAdapter setup/cleanup
        /// <summary>
        /// This sub is called after the driver resources are connected.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            // Both drivers are looked up by the resource names "SA" and "SG" and cast to the
            // interfaces UserRun calls. If the returned object does not implement the interface,
            // the cast throws InvalidCastException and setup stops. The lookups run after
            // base.UserSetup has done its work.
            this.mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            this.mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
        }//UserSetup


        /// <summary>
        /// This sub called before the driver resources are released.
        /// </summary>
        protected override void UserCleanup()
        {
            #region  Add your module-specific cleanup here *********
            // The generator is reset with *RST, then both instruments' I/O state is cleared. These
            // calls use the drivers, so they stay ahead of base.UserCleanup, which runs last.
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            #endregion

            base.UserCleanup();
        }//UserCleanup
        #endregion

        /// <summary>
        /// This is the main body of the calibration algorithm. 
        /// 
        /// </summary>
        /// <param name="passParameters"></param>
        /// <returns></returns>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            //locals
            bool condRepeat = false;
            // testRepeat is shared by all six parts and is reset only at the top of each outer
            // pass. Once checkFlagsAndPause sets it, every later row guard in every part is false,
            // so the rest of the pass does no measurements and the outer do-while starts again.
            bool testRepeat = false;
            bool abortFlag = false;
            // calNum copies OperationNumber once when UserRun starts.
            int calNum = OperationNumber;
            string LogString;
            string outputString, subtestName, analyzerOutputString;
            double ActualValue, MarkerValue, outputfreq_MHz;
            int subtestNumber;
            PrimaryOutcome result;
            // attenutable holds different quantities in different parts. In the attenuator parts
            // it is a CSV attenuation setting, in the step-cal part an analyzer offset in MHz, and
            // in the filter part the swept LO offset that drives the for loop.
            double attenutable;
            string measureTitle = null;
            string BoardType;
            // LocalOscillate_PLL_MHz is assigned 300 in the RF attenuator part and then read as
            // the analyzer center in the ATT3 and ATT27 parts, which never set it. The compiler
            // accepts this only because that assignment runs unconditionally earlier in the same
            // pass.
            double inputCochannel_MHz, inputlevel_dBm, inputfreq_MHz, inputLL_dBm, inputUL_dBm, LocalOscillate_PLL_MHz;
            double inputAttval;
            int inputIFNum;
            double inputStartFreq, inputStopFreq, inputStepFreq;

            // =============================================
            do
            {
                #region  A. Basic start-of-cal stuff, start-time, etc.
                // The station name comes from SystemInformation.ComputerName in Windows Forms and
                // is logged at LOW verbosity on every pass, including reruns.
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;

                LogString = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, LogString);

                // Each pass starts as Pass. Within a pass, only Aborted or Fail are ever assigned
                // afterwards, so any single out-of-limit row leaves the pass failed. When both
                // happen, the one assigned last is what UserRun returns.
                result = PrimaryOutcome.Pass;
                testRepeat = false;
                // Six steps matches the six IncrementProgress calls: one after each of the gain,
                // preamp, RF attenuator, step-cal and filter parts, plus one after the ATT27 half
                // of the AIF attenuator part (the ATT3 half has none).
                SetProgressBarTotalSteps(6);
                #endregion

                #region C. Perform the First cal
                bool vv_bealge =false;
                Register_Analyzer rfadpter = new Register_Analyzer();
                subtestNumber = 0;

                // The hardware flag is read once here through IsBealge22HW(0) and kept in
                // vv_bealge. Each later part copies it into its own new Register_Analyzer before
                // calling Ininitial_Analyzer, so all parts use the same flag without querying it
                // again.
                rfadpter.IsBealge22HW = IsBealge22HW(0);
                vv_bealge = rfadpter.IsBealge22HW;
                rfadpter.Ininitial_Analyzer();
                rfadpter.ReferenceStateSet();
                
                // Before any CSV row, the board is tuned for a 500 MHz input. The calls run in the
                // order input to VCO frequency, VCO frequency to AT2, then input frequency to
                // channel switch, which is the same order every later part uses when it retunes.
                rfadpter.inputfreq = 500;
                rfadpter.InputFreq_to_VCOfreq();
                rfadpter.VCOfreq_to_AT2();
                rfadpter.InputFreq_to_Channelswitch();

                // The analyzer is put in SA mode and preset, then set to a 1 MHz span, 10 kHz
                // resolution bandwidth, 0 dBm reference level and single sweep. Every per-row
                // measurement in this part relies on single sweep so that INITiate:IMMediate
                // triggers exactly one new trace.
                mPSA.DirectIOCommands.WriteDevice(@":INSTrument SA");
                mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                // *OPC? makes the analyzer reply only after its pending operations finish, and
                // reading that reply blocks until then. This is what orders the preset ahead of
                // later commands. measureTitle is just a scratch buffer for these replies.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                // The generator is reset and its output switched on once per part. Frequency and
                // amplitude are then set row by row.
                mMSG.DirectIOCommands.WriteDevice(@"*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");

                // The board reference state is applied again after the instrument setup, just
                // before the rows run.
                rfadpter.ReferenceStateSet();
    
                // Read the CSV driving file
                mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCBoardgainTest.csv");
                // GetKeyDataList returns one key per CSV row, and the count of keys bounds the row
                // loop. Each GetData call fetches one column of a row, named by the header text
                // passed in.
                mSubTests = mDrivingData.GetKeyDataList();
                //
                // 2. Write test runtime log
                // 2.1 Write headers for limit checking log
                outputString = string.Format("{0,-10} {1,-10} {2,-10} {3,-10} {4,-10} {5,-10} {6,-10} {7,-10} {8,-10} {9,-10}| {10}",
                    "Meas", "Description", "Freq", "inputlevel", "ATT1", "ATT3", "ATT27", "Offset", "Marker1", "Marker2", "Gain  LL        UL           Result");
                // The three header lines and the section title are written once per pass. A rerun
                // writes them again.
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);

                outputString = string.Format("{0,-10} {1,-10} {2,-10} {3,-10} {4,-10} {5,-10} {6,-10} {7,-10} {8,-10} {9,-10}| {10}",
                    "", "", "(MHz)", "(dBm)", "(dB)", "(dB)", "(dB)", "(MHz)", "(dBm)", "(dBm)" , "(dB)        (dB)     (dB)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);

                outputString = string.Format("{0,-10} {1,-10} {2,-10} {3,-10} {4,-10} {5,-10} {6,-10} {7,-10} {8,-10} {9,-10}| {10}", 
                "----", "----", "----", "----", "----", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);


                outputString = string.Format("DCBoardgainTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);

                //
                // 3. Loop all subtests
                for (subtestNumber = 0; subtestNumber < mSubTests.Count; subtestNumber++)
                {

                    // After any testRepeat, the remaining rows are skipped. The outer do-while then
                    // reruns every case from the start.
                    if ((!testRepeat) && (!this.AbortRequested))
                    {
                        // Each row repeats for as long as checkFlagsAndPause returns condRepeat. A
                        // repeat re-reads the row's CSV values and retunes everything, so nothing
                        // from the earlier attempt carries over except the result variable.
                        do
                        {
                            // Loop until PASS or FAIL
                            // 2.2 Get subtest parameters
                            mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "Meas", out subtestName);
                            // Each row supplies its label, input frequency and level, limits, and
                            // the frequency at which the converted tone is expected on the
                            // analyzer.
                            mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "freq(MHz)", out inputfreq_MHz);
                            mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "inputlevel(dBm)", out inputlevel_dBm);
                            mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "LL(dBm)", out inputLL_dBm);
                            mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "UL(dBm)", out inputUL_dBm);
                            mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "outputfreq(MHz)", out outputfreq_MHz);

                            // outputString is formatted with the row's label, frequency and level.
                            outputString = string.Format("{0,-10}{1,-10}{2,-30}| ", subtestName, inputfreq_MHz, inputlevel_dBm);

                            // The analyzer is centred on the row's output frequency while the
                            // generator sits at the input frequency. The marker peak is meaningful
                            // only if the board moves the tone to within the 1 MHz span around
                            // outputfreq.
                            analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", outputfreq_MHz);
                            mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);

                            analyzerOutputString = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq_MHz);
                            mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                            analyzerOutputString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel_dBm);
                            mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                            // *OPC? is sent only to the analyzer. The generator commands above
                            // have no completion wait of their own, and the 500 ms pause after
                            // retuning the board gives the whole setup time to settle.
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                            // C# has no implicit conversion from double to decimal, so the CSV
                            // frequency is cast explicitly. In this part only the VCO and
                            // channel-switch mappings are redone per row; AT2 keeps the value
                            // computed for 500 MHz before the loop.
                            rfadpter.inputfreq = (decimal)inputfreq_MHz;
                            rfadpter.InputFreq_to_VCOfreq();
                            rfadpter.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(500);

                                    //::INITiate:IMMediate;*OPC?
                                mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                                // One sweep is run and waited for, then marker 1 is moved to the
                                // trace maximum and waited for, then its amplitude is queried. The
                                // order matters: querying before the sweep completes would read
                                // the previous trace.
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                                //:CALCulate:MARKer1:MAXimum;*OPC?
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                                //:CALCulate:MARKer1:Y? 
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                                mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);
                                MarkerValue = Convert.ToDouble(analyzerOutputString);
                                // Subtracting the generator level turns the peak reading into path
                                // gain in dB. For example, a -30 dBm input read back as -18 dBm
                                // gives 12 dB, which is then checked against the row's LL and UL.
                                MarkerValue = MarkerValue - inputlevel_dBm;
                     

                                // condRepeat from this call decides whether the same row is measured
                                // again.
                                checkFlagsAndPause(subtestNumber, MarkerValue, "", out condRepeat, out testRepeat, out abortFlag);
                                // An abort request sets Aborted here, and the row guard then stops
                                // further rows in every part. An out-of-limit value in this same
                                // row still overwrites it with Fail just below.
                                if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                                // Both limits are inclusive: with LL 10 and UL 14, readings of 10,
                                // 12.3 and 14 all pass, and 14.01 fails.
                                if ((MarkerValue >= inputLL_dBm) && (MarkerValue <= inputUL_dBm))
                                {
                                    //Pass
                                }
                                else
                                {
                                    //Fail
                                    result = PrimaryOutcome.Fail;
                                }
                                #region Write Log File
                                // This literal names the ten semicolon-separated fields, in the
                                // same order the format below fills them.
                                LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                                BoardType = "BoardGain";

                                // The log line carries the part label, row label, input frequency
                                // and level, the adapter's current AT1, AT3 and AT27, a zero
                                // offset, the raw marker reading in dBm, and a zero second marker.
                                LogString = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", BoardType, subtestName, inputfreq_MHz, inputlevel_dBm, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0, Convert.ToDouble(analyzerOutputString), 0);

                                // StatusService gets its pass/fail from MiscUtils.CheckLimits on
                                // the same value and limits, while result follows the inline
                                // comparison above.
                                bool HoldPass = MiscUtils.CheckLimits(MarkerValue, inputLL_dBm, inputUL_dBm);
                                StatusService.UpdateConditionStatus(this, LogString, MarkerValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));

                                #endregion
                        } while (condRepeat);//end of loopback
                    }
                }
                // The adapter for this part is closed before the next part builds a new one. Every
                // part follows this create, initialise, reference state, measure, close pattern.
                rfadpter.Close_Analyzer();
               base.IncrementProgress();
                   #endregion  Case 1

                   #region case 2 //
               // A fresh Register_Analyzer is used, so no register value set in the gain part
               // carries into this one except through the hardware flag copied from vv_bealge.
               rfadpter= new Register_Analyzer();
               subtestNumber = 0;
               // The analyzer is preset again without re-sending :INSTrument SA, so it stays in
               // whatever mode the previous part left.
               mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
               mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
               mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
               mPSA.DirectIOCommands.WriteDevice("*OPC?");
               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                mMSG.DirectIOCommands.WriteDevice(@"*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");

               // The stored hardware flag must be set before Ininitial_Analyzer, as in the first
               // part.
               rfadpter.IsBealge22HW = vv_bealge;
               rfadpter.Ininitial_Analyzer();
               rfadpter.ReferenceStateSet();

               // Read the CSV driving file
               mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCPreampGainTest.csv");
               mSubTests = mDrivingData.GetKeyDataList();

               outputString = string.Format("DCPreampGainTest");
               LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);
               //

               // 3. Loop all subtests
               for (subtestNumber = 0; subtestNumber < mSubTests.Count; subtestNumber++)
               {
                   // Same skip rule as the first part: once testRepeat is set or an abort is
                   // requested, the remaining rows are passed over without being measured.
                   if ((!testRepeat) && (!this.AbortRequested))
                   {
                       do
                       {
                           // Loop until PASS or FAIL
                           // 2.2 Get subtest parameters
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "Meas", out subtestName);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "freq(MHz)", out inputfreq_MHz);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "inputlevel(dBm)", out inputlevel_dBm);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "LL(dBm)", out inputLL_dBm);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "UL(dBm)", out inputUL_dBm);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "outputfreq(MHz)", out outputfreq_MHz);

                           // The line is labelled "PAGain" rather than using the CSV Meas column,
                           // which is read but only the fixed label appears in the output and in
                           // the log.
                           outputString = string.Format("{0,-10}{1,-10}{2,-10}", "PAGain", inputfreq_MHz, inputlevel_dBm);


                           analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", outputfreq_MHz);
                           mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);

                           analyzerOutputString = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq_MHz);
                           mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                           analyzerOutputString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel_dBm);
                           mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                           mPSA.DirectIOCommands.WriteDevice("*OPC?");
                           mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                           // Unlike the gain part, this part recomputes AT2 per row as well, so
                           // each row's attenuator setting follows its own input frequency.
                           rfadpter.inputfreq = (decimal)inputfreq_MHz;
                           rfadpter.InputFreq_to_VCOfreq();
                            rfadpter.VCOfreq_to_AT2();
                           rfadpter.InputFreq_to_Channelswitch();
                           // Only 10 ms is allowed for settling here, against 500 ms in the gain
                           // part.
                           System.Threading.Thread.Sleep(10);

                           //::INITiate:IMMediate;*OPC?
                               mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               //:CALCulate:MARKer1:MAXimum;*OPC?
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               //:CALCulate:MARKer1:Y? 
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                               mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);
                               // The first reading is taken with the switches as
                               // InputFreq_to_Channelswitch left them. It is kept in ActualValue
                               // as the baseline for the switched reading.
                               ActualValue = Convert.ToDouble(analyzerOutputString);

                               outputString = string.Format("{0,-30}{1,-10}", outputString, ActualValue);

                               //12db Gain parameter
                               rfadpter.SW_1_Num = 0;
                               // Both switch registers are forced to 0 and written to the board
                               // with RfAtten_Write. The next reading is therefore taken with that
                               // switch state, and the two readings differ only by it.
                               rfadpter.SW_2_Num = 0;
                               rfadpter.RfAtten_Write();
                               System.Threading.Thread.Sleep(10);
                               //:INITiate:IMMediate;*OPC?
                               mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               //:CALCulate:MARKer1:MAXimum;*OPC?
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               //:CALCulate:MARKer1:Y? 
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                               mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);
                               MarkerValue = Convert.ToDouble(analyzerOutputString);

                               //Calculate
                               ActualValue = MarkerValue - ActualValue;

                               outputString = string.Format("{0,-40}{1,-10}| ", outputString, MarkerValue);

                               //CheckingLimit and Pausing - EnableLimitChecking = false or ActualValue=0 , check PAUSE
                               checkFlagsAndPause(subtestNumber, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                               if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                               if ((ActualValue >= inputLL_dBm) && (ActualValue <= inputUL_dBm))
                               {
                                   //Pass
                               }
                               else
                               {
                                   //Fail
                                   result = PrimaryOutcome.Fail;
                               }
                               #region Write Log File

                               LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                               BoardType = "PAGain";

                               // The two marker fields hold MarkerValue + ActualValue and
                               // MarkerValue. The description field is fixed at "N/A".
                               LogString = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", BoardType, "N/A", inputfreq_MHz, inputlevel_dBm, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0, MarkerValue + ActualValue, MarkerValue);

                               bool HoldPass = MiscUtils.CheckLimits(ActualValue, inputLL_dBm, inputUL_dBm);
                               StatusService.UpdateConditionStatus(this, LogString, ActualValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));

                               #endregion
                       } while (condRepeat);//end of loopback
                   }
               }

               
               rfadpter.Close_Analyzer();
               base.IncrementProgress();
               #endregion  Case 2

               #region case 4
               // The RF attenuator part sets the generator and board once from the first CSV row,
               // then steps AT1 through every row's attenuation value.
               rfadpter = new Register_Analyzer();
               subtestNumber = 0;
               mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
               mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
               mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
               mPSA.DirectIOCommands.WriteDevice("*OPC?");
               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                mMSG.DirectIOCommands.WriteDevice(@"*RST");
                mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");

                rfadpter.IsBealge22HW = vv_bealge;
               rfadpter.Ininitial_Analyzer();
               rfadpter.ReferenceStateSet();

               // The converted tone is expected at 300 MHz in this part. The value is also reused
               // as the analyzer center in both AIF attenuator halves.
               LocalOscillate_PLL_MHz = 300;

               // Read the CSV driving file
               mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCRFattenuatorTest.csv");
               mSubTests = mDrivingData.GetKeyDataList();

               outputString = string.Format("DCRFattenuatorTest");
               LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);
               //

               // 3. Loop all subtests
               for (subtestNumber = 0; subtestNumber < 1; subtestNumber++)
               {
                   // The outer loop runs only for row 0. The frequency and level come from that
                   // row, while the inner loop reads attenuation and limits from all rows.
                   if ((!testRepeat) && (!this.AbortRequested))
                   {
                       do
                       {
                           // Loop until PASS or FAIL
                           // 2.2 Get subtest parameters
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "Meas", out subtestName);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "freq(MHz)", out inputfreq_MHz);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "inputlevel(dBm)", out inputlevel_dBm);

                           // The analyzer is centred at the fixed 300 MHz rather than at a CSV
                           // output frequency.
                           analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", LocalOscillate_PLL_MHz);
                           mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);

                           analyzerOutputString = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq_MHz);
                           mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                           analyzerOutputString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel_dBm);
                           mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                           mPSA.DirectIOCommands.WriteDevice("*OPC?");
                           mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                           rfadpter.inputfreq = (decimal)inputfreq_MHz;
                           rfadpter.InputFreq_to_VCOfreq();
                               rfadpter.VCOfreq_to_AT2();
                               rfadpter.InputFreq_to_Channelswitch();
                           System.Threading.Thread.Sleep(10);

                           // MarkerValue starts at 100 and is replaced by the reading taken when
                           // AT1 is 0. Rows before the zero-attenuation row are differenced
                           // against 100, so the CSV needs its 0 dB row first for all differences
                           // to be relative attenuation.
                           MarkerValue = 100;

                           // Every CSV row is visited here, including row 0, for its attenuation
                           // value and limits. The limit columns are "LL(dB)" and "UL(dB)" in this
                           // file.
                           for (int AttentbaleIndex = 0; AttentbaleIndex < mSubTests.Count; AttentbaleIndex++)
                           {
                               mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "Attenuation(dB)", out attenutable);
                               mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "LL(dB)", out inputLL_dBm);
                               mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "UL(dB)", out inputUL_dBm);

                               outputString = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", inputfreq_MHz, attenutable);

                               // The double-to-uint cast truncates toward zero, so 7.9 dB becomes
                               // register value 7. A negative value has no defined uint result in
                               // an unchecked context, so the CSV attenuations are expected to be
                               // non-negative whole numbers.
                               rfadpter.AT1 = (uint)attenutable;
                               rfadpter.RfAtten_Write();
                               System.Threading.Thread.Sleep(10);

                               //::INITiate:IMMediate;*OPC?
                               //:CALCulate:MARKer1:MAXimum;*OPC?

                               mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                               mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);

                               ActualValue = Convert.ToDouble(analyzerOutputString);

                               // The reference is captured from whichever row programs AT1 to 0,
                               // so that row's own difference comes out as 0 dB.
                               if (rfadpter.AT1 == 0)
                               {
                                   MarkerValue = ActualValue;
                               }
                               outputString = string.Format("{0,-30}{1,-20}| ", outputString, ActualValue);



                               // The difference is reference minus current reading, which gives a
                               // positive attenuation. For example, -10 dBm at 0 dB and -20.2 dBm
                               // at a 10 dB setting gives 10.2 dB against that row's LL and UL.
                               ActualValue = MarkerValue - ActualValue;


                               // checkFlagsAndPause is called once per attenuation row but always
                               // with the outer row index 0. condRepeat and testRepeat therefore
                               // reflect the last row's call when the do-while tests them.
                               checkFlagsAndPause(subtestNumber, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                               if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                               if ((ActualValue >= inputLL_dBm) && (ActualValue <= inputUL_dBm))
                               {
                                   //Pass

                               }
                               else
                               {
                                   //Fail
                                   result = PrimaryOutcome.Fail;
                               }

                               #region Write Log File

                               LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                               BoardType = "RFAttenuator";

                               // The log keeps the raw dBm reading in the Marker1 field, not the
                               // computed attenuation, with AT1 showing the setting just written.
                               LogString = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", BoardType, "N/A", inputfreq_MHz, inputlevel_dBm, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0, Convert.ToDouble(analyzerOutputString), 0);

                               bool HoldPass = MiscUtils.CheckLimits(ActualValue, inputLL_dBm, inputUL_dBm);
                               StatusService.UpdateConditionStatus(this, LogString, ActualValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));
                           #endregion
                           }
                       } while (condRepeat);
                   }
               }

               rfadpter.Close_Analyzer();
               base.IncrementProgress();
               #endregion   Case 4

               #region case 3
               // The step-cal switch part does not reset the generator, which keeps the frequency,
               // level and output state it had at the end of the RF attenuator part.
               rfadpter = new Register_Analyzer();
               subtestNumber = 0;
               // inputCochannel_MHz fixes the LO2 PLL at 300 MHz for both step-cal rows.
               inputCochannel_MHz = 300;
               attenutable = 0.097656;
               mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
               mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
               mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
               mPSA.DirectIOCommands.WriteDevice("*OPC?");
               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

               rfadpter.IsBealge22HW = vv_bealge;
               rfadpter.Ininitial_Analyzer();
               rfadpter.ReferenceStateSet();

               // Read the CSV driving file
               mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCStepCalSwitchTest.csv");
               mSubTests = mDrivingData.GetKeyDataList();

               outputString = string.Format("DCStepCalSwitchTest");
               LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);

               //

               // 3. Loop all subtests
               for (subtestNumber = 0; subtestNumber < mSubTests.Count; subtestNumber++)
               {
                   if ((!testRepeat) && (!this.AbortRequested))
                   {
                       do
                       {
                           // Loop until PASS or FAIL
                           // 2.2 Get subtest parameters
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "Meas", out subtestName);
                           // Only label and limits come from this CSV. The frequencies and
                           // register values are set in code according to the row index.
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "LL(dBm)", out inputLL_dBm);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "UL(dBm)", out inputUL_dBm);

                           outputString = string.Format("{0,-50}| ",subtestName);

                           // Row 0 selects StepCal_Select_Num 1 with the small offset. Every other
                           // row selects 0 with a 50 MHz offset. attenutable is read only by the
                           // branch for row 1, to place the analyzer center.
                           if (subtestNumber == 0)
                           {
                               attenutable = 0.097656; // MHz
                               rfadpter.StepCal_Select_Num = 1;
                           }
                           else
                           {
                               attenutable = 50; // MHz
                               rfadpter.StepCal_Select_Num = 0;
                           }

                           // LO2_PLL_value is static on Register_Analyzer, so this write is seen
                           // by every adapter instance and by InputfreqCalculateToSACF. It is set
                           // before LO2_PLL_Output_set so that the output call has the 300 MHz
                           // value to program.
                           Register_Analyzer.LO2_PLL_value[0] = (decimal)inputCochannel_MHz;
                           rfadpter.LO2_PLL_Output_set();
                           // The 2LO filter switch and AT2 are then derived from the same 300 MHz
                           // value.
                           rfadpter.VCOfreq_to_SW_2LO_Filter((decimal)inputCochannel_MHz);
                           rfadpter.VCOfreq_to_AT2();
               
                           // Row 1 measures the step-cal tone on the spectrum analyzer. Row 0, and
                           // any row after 1, runs the LO nulling alignment and waveform capture
                           // in the else branch.
                           if (subtestNumber == 1)
                           {
                               mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                               mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                               mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                               mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                               mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               // With offset 50 and LO2 at 300, the analyzer is centred at 350
                               // MHz. The span is then narrowed to 50 kHz with 1 kHz resolution
                               // bandwidth.
                               analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", attenutable + inputCochannel_MHz);
                               mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);

                               mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 50 KHz");
                               mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 1 KHz");
                               mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               // The calibration clock is enabled first, through
                               // RfCalPeriod_Write, then SW_11 with AT3 12 and AT27 4 go to the
                               // board through RfAtten_Write, and finally RfControl_Write applies
                               // the control registers. Each write is followed by 10 ms of
                               // settling before the sweep.
                               rfadpter.CAL_CLK_EN_Num = 1;
                               rfadpter.RfCalPeriod_Write();

                               rfadpter.SW_11_Num = 1;
                               rfadpter.AT3 = 12;
                               rfadpter.AT27 = 4;
                               rfadpter.RfAtten_Write();
                               System.Threading.Thread.Sleep(10);

                               rfadpter.RfControl_Write();
                               System.Threading.Thread.Sleep(10);

                               //::INITiate:IMMediate;*OPC?
                               mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               //:CALCulate:MARKer1:MAXimum;*OPC?
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               //:CALCulate:MARKer1:Y? 
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                               mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);
                               // The value checked here is the absolute marker level in dBm, so
                               // this row's LL and UL are absolute levels.
                               ActualValue = Convert.ToDouble(analyzerOutputString);

                               checkFlagsAndPause(subtestNumber, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                               if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                               if ((ActualValue >= inputLL_dBm) && (ActualValue <= inputUL_dBm))
                               {
                                   //Pass
                               }
                               else
                               {
                                   //Fail
                                   result = PrimaryOutcome.Fail;
                               }

                               LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                               BoardType = "StepCalSwitch";

                               LogString = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9,-10}", BoardType, subtestName, 0, 0, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0, Convert.ToDouble(analyzerOutputString), 0);

                               bool HoldPass = MiscUtils.CheckLimits(ActualValue, inputLL_dBm, inputUL_dBm);
                               StatusService.UpdateConditionStatus(this, LogString, ActualValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));
                           }
                           else
                           {
                               // The else path enables the calibration clock and writes
                               // SW_2LO_NULLING_Num 0 with SW_11_Num 1 before the alignment. The
                               // nulling switch state is restored to 1 after the capture.
                               rfadpter.CAL_CLK_EN_Num = 1;
                               rfadpter.RfCalPeriod_Write();

                               rfadpter.SW_2LO_NULLING_Num = 0;
                               rfadpter.SW_11_Num = 1;
                               rfadpter.RfAtten_Write();
                               System.Threading.Thread.Sleep(10);

                               double ifTIME;
                               int ifIndex;
                               ifTIME = 0;
                               ifIndex = 0;
                               // phaseangle has one element, and SigleFrquencyAlignment writes its
                               // result through the ref parameter. Only phaseangle[0] is read
                               // back.
                               double[] phaseangle=new double[1];
                               string[] Result_List;
                               double ReferenceValue;
                               NewCalibration.Receiver.LoNullingCal LoNullingCal_1 = new NewCalibration.Receiver.LoNullingCal();
                               // The receiver module wraps the same rfadpter that the rest of this
                               // part programs, and inst is handed the analyzer driver. The
                               // alignment therefore runs on the same board state and instrument.
                               NewCalibration.Receiver.ReceiverModule receiverModule = new NewCalibration.Receiver.ReceiverModule(rfadpter);
                               Instrument.InstrumentOperate inst = new Instrument.InstrumentOperate();
                               inst.mPXA = this.mPSA;
                               // AT2Calibratedflag is false while the alignment runs and is set
                               // true afterwards, before the attenuator write that follows.
                               rfadpter.AT2Calibratedflag = false;
                               //Read lonulling.dat to acquiration amplutide value
                               try
                               {
                                   // Any exception from reading the data file is replaced by a new
                                   // Exception with a fixed message. The original exception is not
                                   // attached as its inner exception, and UserRun stops there.
                                   LoNullingCal_1.ReadDataFromFile(ConfigurationService.WorkingDirectory + "\\csv\\LONullingData.dat");
                               }
                               catch
                               {
                                   throw new Exception("Can't open LONullingData.dat");
                               }
                                
                               Agilent.NPIM943X.DCLOnullingNewCalibration.Core.DspLib.Complex temp = LoNullingCal_1.SigleFrquencyAlignment(receiverModule, inst, ifIndex, ifTIME, ref phaseangle);
                               // The phase from the alignment is stored in ActualValue, but the
                               // waveform marker reading below replaces it before the limit check.
                               ActualValue = phaseangle[0];

                               ReferenceValue = 43614;
                               double CalculateValue = 43614;
                               double ReceivedImagineValue = (int)temp.im;
                               double ReceivedRealValue = (int)temp.re;

                               rfadpter.AT2Calibratedflag = true;
                               rfadpter.AT3 = 12;
                               rfadpter.AT27 = 4;
                               rfadpter.RfAtten_Write();
                               System.Threading.Thread.Sleep(10);

                               rfadpter.RfControl_Write();
                               System.Threading.Thread.Sleep(10);

                               // The analyzer switches to the BASIC mode waveform measurement and
                               // is preset. The capture is then centred at 300 MHz, matching the
                               // LO2 value set above.
                               mPSA.DirectIOCommands.WriteDevice(@"INST:SEL BASIC");
                               mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                               mPSA.DirectIOCommands.WriteDevice(":INIT:WAV");
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               
                               mPSA.DirectIOCommands.WriteDevice("SENS:FREQ:CENT 300 MHz");
                               // A 20.48 us capture at a 200 MHz sample rate gives 4096 samples,
                               // since 20.48e-6 x 200e6 = 4096.
                               mPSA.DirectIOCommands.WriteDevice("WAV:SWE:TIME 20.48 us");
                               mPSA.DirectIOCommands.WriteDevice("WAV:SRAT 200 MHz");
                               mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:WAV:MARKer1:MAXimum");
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               
                               // The waveform marker maximum becomes ActualValue, the value
                               // limit-checked for this row.
                               mPSA.DirectIOCommands.WriteDevice(":CALCulate:WAV:MARKer1:Y?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                               ActualValue = Convert.ToDouble(measureTitle);

                               // READ:WAV1? starts a new acquisition and returns its
                               // comma-separated result, held in measureTitle until it is split
                               // below.
                               mPSA.DirectIOCommands.WriteDevice(":READ:WAV1?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               // The analyzer is returned to SA mode and preset, so the next row
                               // or part finds it in spectrum mode.
                               mPSA.DirectIOCommands.WriteDevice("INST:SEL SA");
                               mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                               // The *OPC? reply is read into its own variable so measureTitle
                               // keeps the trace.
                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               string opcReply = null;
                               mPSA.DirectIOCommands.ReadDevice(ref opcReply);

                               // The nulling switch goes back to 1 and both SW_7_8 and SW_9_10 to
                               // 0. The control, attenuator and reference-state writes then follow
                               // in that order, each with a 10 ms settle.
                               rfadpter.SW_2LO_NULLING_Num = 1;
                               rfadpter.SW_7_8_Num = 0;
                               rfadpter.SW_9_10_Num = 0;
                               rfadpter.RfControl_Write();
                               System.Threading.Thread.Sleep(10);

                               rfadpter.RfAtten_Write();
                               System.Threading.Thread.Sleep(10);
                               rfadpter.ReferenceStateSet();
                               System.Threading.Thread.Sleep(10);



                               Result_List = measureTitle.Split(',');
                               // The second comma-separated field of the READ:WAV1? reply becomes
                               // ReferenceValue, logged as Marker2. A reply with fewer than two
                               // fields throws IndexOutOfRangeException, and a non-numeric field
                               // throws FormatException.
                               ReferenceValue = Convert.ToDouble(Result_List[1]);

                               checkFlagsAndPause(subtestNumber, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                               if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                               if ((ActualValue >= inputLL_dBm) && (ActualValue <= inputUL_dBm))
                               {
                                   //Pass
                               }
                               else
                               {
                                   //Fail
                                   result = PrimaryOutcome.Fail;
                               }

                               LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                               BoardType = "StepCalSwitch";

                               // Both markers are formatted with two decimals. Frequency, level
                               // and offset are logged as 0 because this row has no generator
                               // stimulus of its own.
                               LogString = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8:F2};{9,-10:F2}", BoardType, subtestName, 0, 0, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0,ActualValue,ReferenceValue);

                               bool HoldPass = MiscUtils.CheckLimits(ActualValue, inputLL_dBm, inputUL_dBm);
                               StatusService.UpdateConditionStatus(this, LogString, ActualValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));


                           }
                    } while (condRepeat);//end of loopback
                   }
               }
               // After both rows, the calibration clock is disabled, the nulling switch is set to
               // 1 and SW_11 to 0, and these are written to the board before the adapter is
               // closed.
               rfadpter.CAL_CLK_EN_Num = 0;
               rfadpter.RfCalPeriod_Write();
               rfadpter.SW_2LO_NULLING_Num = 1;
               rfadpter.SW_11_Num = 0;
               rfadpter.RfAtten_Write();
               System.Threading.Thread.Sleep(10);
               rfadpter.Close_Analyzer();
               base.IncrementProgress();
               #endregion  Case 3

               #region case 5
                   // The AIF attenuator part runs in two halves on the same CSV. ATT3 is stepped
                   // first, then a separate adapter steps ATT27 with AT3 held at 8.
                   rfadpter = new Register_Analyzer();

                   subtestNumber = 0;

                   mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                   mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                   mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                   mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                   mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                   mPSA.DirectIOCommands.WriteDevice("*OPC?");
                   mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                    mMSG.DirectIOCommands.WriteDevice(@"*RST");
                    mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");

                    rfadpter.IsBealge22HW = vv_bealge;
                   rfadpter.Ininitial_Analyzer();
                   rfadpter.ReferenceStateSet();

                   //Read the CSV driving file
                   mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCAIFattenuatorTest.csv");
                   mSubTests = mDrivingData.GetKeyDataList();

                   // The logged title names the ATT3 half.
                   outputString = string.Format("DCAIFattenuatorTest_ATT3");
                   LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);
                   //

                   // 3. Loop all subtests
                   for (subtestNumber = 0; subtestNumber < 1; subtestNumber++)
                   {
                       // As in the RF attenuator part, only row 0 supplies frequency and level.
                       if ((!testRepeat) && (!this.AbortRequested))
                       {
                           do
                           {
                               // Loop until PASS or FAIL
                               // 2.2 Get subtest parameters
                               mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "freq(MHz)", out inputfreq_MHz);
                               mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "inputlevel(dBm)", out inputlevel_dBm);

                               // The analyzer center reuses the 300 MHz left in
                               // LocalOscillate_PLL_MHz by the RF attenuator part.
                               analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", LocalOscillate_PLL_MHz);
                               mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);

                               analyzerOutputString = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq_MHz);
                               mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                               analyzerOutputString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel_dBm);
                               mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               rfadpter.inputfreq = (decimal)inputfreq_MHz;
                               rfadpter.InputFreq_to_VCOfreq();
                                rfadpter.VCOfreq_to_AT2();
                               rfadpter.InputFreq_to_Channelswitch();
                               System.Threading.Thread.Sleep(10);

                               // The same 100 placeholder is used until a row with AT3 at 0
                               // supplies the reference.
                               MarkerValue = 100;

                               for (int AttentbaleIndex = 0; AttentbaleIndex < mSubTests.Count;AttentbaleIndex++ )
                               {
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "Meas", out subtestName);
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "Attenuation(dB)", out attenutable);
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "LL(dB)", out inputLL_dBm);
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "UL(dB)", out inputUL_dBm);

                                   outputString = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", inputfreq_MHz, attenutable);
                                   // Only rows whose Meas is exactly "ATT3" are measured.
                                   // string.Equals here is an ordinal, case-sensitive comparison,
                                   // so "att3" or a trailing space is skipped. ATT27 rows are
                                   // passed over in this half.
                                   if (string.Equals(subtestName, "ATT3"))
                                   {
                                       rfadpter.AT3 = (uint)attenutable;
                                       rfadpter.RfAtten_Write();
                                       System.Threading.Thread.Sleep(10);

                                       mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                                       mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                       mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                                       mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                                       mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                       mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                                       mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                                       mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);

                                       ActualValue = Convert.ToDouble(analyzerOutputString);

                                       // The reference is the reading at AT3 = 0. Later ATT3 rows
                                       // report reference minus reading in dB, as in the RF
                                       // attenuator part.
                                       if (rfadpter.AT3 == 0)
                                       {
                                           MarkerValue = ActualValue;
                                       }
                                       outputString = string.Format("{0,-30}{1,-20}| ", outputString, ActualValue);



                                       ActualValue = MarkerValue - ActualValue;


                                       checkFlagsAndPause(subtestNumber, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                                       if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                                       if ((ActualValue >= inputLL_dBm) && (ActualValue <= inputUL_dBm))
                                       {
                                           //Pass

                                       }
                                       else
                                       {
                                           //Fail
                                           result = PrimaryOutcome.Fail;
                                       }

                                       #region Write Log File

                                       LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                                       BoardType = "AIFAttenuator";

                                       // Frequency and level are logged as 0 here, although the
                                       // generator is running at the row-0 values.
                                       LogString = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", BoardType, "N/A", 0, 0, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0, Convert.ToDouble(analyzerOutputString), 0);

                                       bool HoldPass = MiscUtils.CheckLimits(ActualValue, inputLL_dBm, inputUL_dBm);
                                       StatusService.UpdateConditionStatus(this, LogString, ActualValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));
                                       #endregion
                                   }
                               }
                           } while (condRepeat);
                       }
                   }
                   rfadpter.Close_Analyzer();

                   #region write ATT27
                   // The ATT27 half builds another adapter and repeats the instrument and board
                   // initialisation.
                   rfadpter = new Register_Analyzer();

                   subtestNumber = 0;

                   mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
                   mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
                   mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
                   mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                   mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
                   mPSA.DirectIOCommands.WriteDevice("*OPC?");
                   mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                   mMSG.DirectIOCommands.WriteDevice(@"*RST");
                   mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");

                    rfadpter.IsBealge22HW = vv_bealge;
                   rfadpter.Ininitial_Analyzer();
                   rfadpter.ReferenceStateSet();
                   // AT3 is held at 8 and written to the board before any ATT27 row, so the ATT27
                   // differences are measured with that fixed ATT3 setting.
                   rfadpter.AT3 = 8;

                   rfadpter.RfAtten_Write();
                   System.Threading.Thread.Sleep(10);
                   //Read the CSV driving file
                   mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCAIFattenuatorTest.csv");
                   mSubTests = mDrivingData.GetKeyDataList();

                   outputString = string.Format("DCAIFattenuatorTest_ATT27");
                   LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);
                   //

                   // 3. Loop all subtests
                   for (subtestNumber = 0; subtestNumber < 1; subtestNumber++)
                   {
                       if ((!testRepeat) && (!this.AbortRequested))
                       {
                           do
                           {
                               // Loop until PASS or FAIL
                               // 2.2 Get subtest parameters
                               mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "freq(MHz)", out inputfreq_MHz);
                               mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "inputlevel(dBm)", out inputlevel_dBm);

                               analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", LocalOscillate_PLL_MHz);
                               mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);

                               analyzerOutputString = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq_MHz);
                               mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                               analyzerOutputString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel_dBm);
                               mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                               mPSA.DirectIOCommands.WriteDevice("*OPC?");
                               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                               rfadpter.inputfreq = (decimal)inputfreq_MHz;
                               rfadpter.InputFreq_to_VCOfreq();
                                rfadpter.VCOfreq_to_AT2();
                               rfadpter.InputFreq_to_Channelswitch();
                               System.Threading.Thread.Sleep(10);

                               MarkerValue = 100;

                               for (int AttentbaleIndex = 0; AttentbaleIndex < mSubTests.Count; AttentbaleIndex++)
                               {
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "Meas", out subtestName);
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "Attenuation(dB)", out attenutable);
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "LL(dB)", out inputLL_dBm);
                                   mDrivingData.GetData((mSubTests[AttentbaleIndex]).ToString(), "UL(dB)", out inputUL_dBm);

                                   outputString = string.Format("{0,-10}{1,-10}{2,-10:F0}", "", inputfreq_MHz, attenutable);
                                   if (string.Equals(subtestName, "ATT27"))
                                   {
                                       // The cast applies before the division, so the CSV value is
                                       // truncated and then integer-halved. For example, 6 dB
                                       // gives register 3 and 7.5 dB gives 7 / 2 = 3.
                                       rfadpter.AT27 = (uint)attenutable / 2;
                                       rfadpter.RfAtten_Write();
                                       System.Threading.Thread.Sleep(10);

                                       mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                                       mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                       mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                                       mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                                       mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                       mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                                       mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                                       mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);

                                       ActualValue = Convert.ToDouble(analyzerOutputString);

                                       // The reference is taken when the halved register value is
                                       // 0, which also holds for a CSV value of 1 because 1 / 2 is
                                       // 0 in integer division.
                                       if (rfadpter.AT27 == 0)
                                       {
                                           MarkerValue = ActualValue;
                                       }
                                       outputString = string.Format("{0,-30}{1,-20}| ", outputString, ActualValue);



                                       ActualValue = MarkerValue - ActualValue;


                                       checkFlagsAndPause(subtestNumber, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                                       if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                                       if ((ActualValue >= inputLL_dBm) && (ActualValue <= inputUL_dBm))
                                       {
                                           //Pass

                                       }
                                       else
                                       {
                                           //Fail
                                           result = PrimaryOutcome.Fail;
                                       }

                                       #region Write Log File

                                       LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                                       BoardType = "AIFAttenuator";

                                       LogString = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", BoardType, "N/A", 0, 0, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0, Convert.ToDouble(analyzerOutputString), 0);

                                       bool HoldPass = MiscUtils.CheckLimits(ActualValue, inputLL_dBm, inputUL_dBm);
                                       StatusService.UpdateConditionStatus(this, LogString, ActualValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));
                                       #endregion
                                   }
                               }
                           } while (condRepeat);
                       }
                   }
                   // The single IncrementProgress for the whole AIF attenuator part follows the
                   // ATT27 half.
                   rfadpter.Close_Analyzer();
                   base.IncrementProgress();
                   #endregion
               #endregion

               #region case 6
               // The filter part checks each anti-alias filter path. The LO2 PLL is stepped across
               // an offset range, and the signal at each offset is compared with the level at zero
               // offset.
               rfadpter = new Register_Analyzer();
               subtestNumber = 0;

               mPSA.DirectIOCommands.WriteDevice(@":SYSTem:PRESet");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:FREQuency:Span 1 MHz");
               mPSA.DirectIOCommands.WriteDevice(@":SENSe:BANDwidth:RESolution 10 KHz");
               mPSA.DirectIOCommands.WriteDevice(@":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
               mPSA.DirectIOCommands.WriteDevice(@":INITiate:CONTinuous OFF");
               mPSA.DirectIOCommands.WriteDevice("*OPC?");
               mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

               mMSG.DirectIOCommands.WriteDevice(@"*RST");
               mMSG.DirectIOCommands.WriteDevice(@":OUTPut:STATe ON");

               rfadpter.IsBealge22HW = vv_bealge;
               rfadpter.Ininitial_Analyzer();
               rfadpter.ReferenceStateSet();

               // Read the CSV driving file
               mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCAIFAntiAliasFilterPathTest.csv");
               mSubTests = mDrivingData.GetKeyDataList();

               outputString = string.Format("DCAIFAntiAliasFilterPathTest");
               LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, outputString);
               //

               // 3. Loop all subtests
               for (subtestNumber = 0; subtestNumber < mSubTests.Count; subtestNumber++)
               {
                   if ((!testRepeat) && (!this.AbortRequested))
                   {
                       do
                       {
                           // Loop until PASS or FAIL
                           // 2.2 Get subtest parameters
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "Inputfreq(MHz)", out inputfreq_MHz);
                           // FilterNum is read as an int and goes straight into both IF select
                           // registers below.
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "FilterNum", out inputIFNum);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "StartFreq(MHz)", out inputStartFreq);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "StopFreq(MHz)", out inputStopFreq);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "SweepStepFreq(MHz)", out inputStepFreq);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "LL(dB)", out inputLL_dBm);
                           mDrivingData.GetData((mSubTests[subtestNumber]).ToString(), "UL(dB)", out inputUL_dBm);

                           rfadpter.inputfreq = (decimal)inputfreq_MHz;
                           rfadpter.InputFreq_to_VCOfreq();
                           rfadpter.VCOfreq_to_AT2();
                           rfadpter.InputFreq_to_Channelswitch();
                           System.Threading.Thread.Sleep(10);

                           analyzerOutputString = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq_MHz);
                           mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                           // The generator level is fixed at -20 dBm for every filter row. The
                           // same -20 is written into the log.
                           analyzerOutputString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -20);
                           mMSG.DirectIOCommands.WriteDevice(analyzerOutputString);

                            if (inputIFNum == 3)
                           {
                               LocalOscillate_PLL_MHz = 300;
                               // Both branches use 300 MHz. For example, a 500 MHz input falls in
                               // the 10..1000 band and gives 500 + 1700 - 300 = 1900 MHz for LO2.
                               inputCochannel_MHz = InputfreqCalculateToVCOfreq(inputfreq_MHz, LocalOscillate_PLL_MHz);
                               

                           }
                           else 
                           {
                               LocalOscillate_PLL_MHz = 300;
                               inputCochannel_MHz = InputfreqCalculateToVCOfreq(inputfreq_MHz, LocalOscillate_PLL_MHz);
                           }

                           // The static LO2 value is set before LO2_PLL_Output_set programs it.
                           // The sweep below offsets this same base value.
                           Register_Analyzer.LO2_PLL_value[0] = (decimal)inputCochannel_MHz;
                           rfadpter.LO2_PLL_Output_set();
                           System.Threading.Thread.Sleep(10);

                           // Both IF select pairs take the row's FilterNum and are applied by
                           // RfAtten_Write.
                           rfadpter.IF_SEL_1_2_Num = inputIFNum;
                           rfadpter.IF_SEL_3_4_Num = inputIFNum;
                           rfadpter.RfAtten_Write();

                           analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", LocalOscillate_PLL_MHz);
                           mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);
                           mPSA.DirectIOCommands.WriteDevice("*OPC?");
                           mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                           mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                           mPSA.DirectIOCommands.WriteDevice("*OPC?");
                           mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                           mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                           mPSA.DirectIOCommands.WriteDevice("*OPC?");
                           mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                           mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                           mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);

                           // The peak at the 300 MHz center with the LO unshifted becomes
                           // MarkerValue, the reference every swept point is differenced against.
                           MarkerValue = Convert.ToDouble(analyzerOutputString);

                           #region Write Log File
                           LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                           BoardType = "AIF_Anti-Alias_Filter";

                           LogString = string.Format("{0};Filter{1};{2};{3};{4};{5};{6};{7};{8};{9,-10}", BoardType, inputIFNum, inputfreq_MHz, -20, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, 0, Convert.ToDouble(analyzerOutputString), 0);
                            // The reference entry is recorded with the value 0 against the row
                            // limits. It does not touch result, so only the swept points can fail
                            // this part.
                            bool HoldPass = MiscUtils.CheckLimits(0, inputLL_dBm, inputUL_dBm);
                            StatusService.UpdateConditionStatus(this, LogString, 0, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));
                            #endregion

                            // The loop steps attenutable from StartFreq to StopFreq by
                            // SweepStepFreq. A zero or negative step with StopFreq above StartFreq
                            // never reaches the end condition, so the CSV step must be positive.
                            for (attenutable = inputStartFreq; attenutable <= inputStopFreq; attenutable = attenutable + inputStepFreq)
                           {
                               // An offset of exactly 0 does no measurement, since that point is
                               // the reference already taken above.
                               if (attenutable == 0)
                               {
                               }
                               else
                               {
                                   // LO2 is moved by the offset before InputfreqCalculateToSACF
                                   // runs, because that helper reads LO2_PLL_value[0]. For a 500
                                   // MHz input and a +10 MHz offset, LO2 becomes 1910 and the
                                   // analyzer center becomes 500 + 1700 - 1910 = 290 MHz.
                                   Register_Analyzer.LO2_PLL_value[0] = (decimal)(inputCochannel_MHz + attenutable);
                                   rfadpter.LO2_PLL_Output_set();
                                   System.Threading.Thread.Sleep(10);

                                   inputAttval = InputfreqCalculateToSACF(inputfreq_MHz, LocalOscillate_PLL_MHz, attenutable);

                                   analyzerOutputString = string.Format(":SENSe:FREQuency:CENTer {0} MHz", inputAttval);
                                   mPSA.DirectIOCommands.WriteDevice(analyzerOutputString);
                                   mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                   mPSA.DirectIOCommands.ReadDevice(ref measureTitle);

                                   mPSA.DirectIOCommands.WriteDevice(@":INITiate:IMMediate"); // "INIT"
                                   mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                   mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                                   mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum"); // "CALC : MARK1:MAX"
                                   mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                   mPSA.DirectIOCommands.ReadDevice(ref measureTitle);
                                   mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?"); // "CALC : MARK1:Y?"
                                   mPSA.DirectIOCommands.ReadDevice(ref analyzerOutputString);

                                   ActualValue = Convert.ToDouble(analyzerOutputString);

                                   outputString = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", inputfreq_MHz, inputIFNum, attenutable, ActualValue, "");

                                   // Each point reports reference minus reading, so a larger
                                   // number means more rejection at that offset. With -15 dBm at
                                   // the reference and -55 dBm at the offset, 40 dB is
                                   // limit-checked.
                                   ActualValue = MarkerValue - ActualValue;

                                   checkFlagsAndPause(subtestNumber, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                                   if (this.AbortRequested) result = PrimaryOutcome.Aborted;

                                   if ((ActualValue >= inputLL_dBm) && (ActualValue <= inputUL_dBm))
                                   {
                                       //Pass
                                   }
                                   else
                                   {
                                       //Fail
                                       result = PrimaryOutcome.Fail;
                                   }

                                   #region Write Log File

                                   LogString = string.Format("Meas(string);Description(string);Freq_MHz(double);InputLevel_dBm(double);ATT1(double);ATT3(double);ATT27(double);Offset_MHz(double);Marker1_dBm(double);Marker2_dBm(double);");

                                   BoardType = "AIF_Anti-Alias_Filter";

                                   // Unlike the other parts, the Offset field carries the swept LO
                                   // offset in MHz.
                                   LogString = string.Format("{0};Filter{1};{2};{3};{4};{5};{6};{7};{8};{9,-10}", BoardType, inputIFNum, inputfreq_MHz, -20, rfadpter.AT1, rfadpter.AT3, rfadpter.AT27, attenutable, Convert.ToDouble(analyzerOutputString), 0);

                                   HoldPass = MiscUtils.CheckLimits(ActualValue, inputLL_dBm, inputUL_dBm);
                                   StatusService.UpdateConditionStatus(this, LogString, ActualValue, inputLL_dBm, inputUL_dBm, (HoldPass ? CalTestStatusEnum.PASS : CalTestStatusEnum.FAIL));
                                   #endregion

                               }
                           }
                       } while (condRepeat);//end of loopback
                   }
               }


               rfadpter.Close_Analyzer();
               base.IncrementProgress();
               #endregion
           } while (testRepeat);//Loopback

            // result is the outcome of the last outer pass only, because each rerun starts again
            // from Pass.
            return result;

        }//UserRun

        #region Private routines

        /// <summary>
        /// Static field initialisers run in textual order, so latchList is assigned before
        /// latchValues reads its Length, which gives latchValues a length of 0 as well.
        /// </summary>
        private static string[] latchList = new string[0];
        private static UInt32[] latchValues = new UInt32[latchList.Length];

        /// <summary>
        /// Returns the analyzer center, in MHz, at which the converted tone is expected for a given
        /// input frequency. The result depends on inputfreq, the fixed 1700 and 6800 values, and
        /// the current static LO2_PLL_value[0]. That static value must already hold the LO setting
        /// being measured.
        /// </summary>
        public double InputfreqCalculateToSACF(double inputfreq, double centerfreq, double sweepfreq)
        {
            double If2ndCentFreq=1700;
            // The decimal LO value is converted to double once, when the method is called, so a
            // later change to LO2_PLL_value does not affect this result.
            double COCH_COfreq=(double)Register_Analyzer.LO2_PLL_value[0];
            double LO2freq=6800;
            double value;
            // The bands are closed at the top and open at the bottom, except the first, which
            // includes 10. For example, 1000 uses the first formula and 1000.5 the second.
            if ((inputfreq >= 10) && (inputfreq <= 1000))
            {
                value = (double)(inputfreq + If2ndCentFreq - COCH_COfreq);
            }
            else if (inputfreq > 1000 && inputfreq <= 2110)
            {
                // In this band the center is LO minus input. For example, input 1500 with LO 1800
                // gives 300 MHz.
                value = (double)(COCH_COfreq - inputfreq);
            }
            else if (inputfreq > 2110 && inputfreq <= 3200)
            {
                value = (double)(inputfreq - COCH_COfreq);
            }
            else if (inputfreq > 3200 && inputfreq <= 3900)
            {
                value = (double)(COCH_COfreq - inputfreq + If2ndCentFreq);
            }
            else if (inputfreq > 3900 && inputfreq <= 4500)
            {
                value = (double)(LO2freq - inputfreq - COCH_COfreq);
            }
            else if (inputfreq > 4500 && inputfreq <= 6000)
            {
                value = (double)(COCH_COfreq + inputfreq - LO2freq);
            }
            else
            {
                // Inputs below 10 MHz or above 6000 MHz fall through to the same formula as the
                // 4500..6000 band.
                value = (double)(COCH_COfreq + inputfreq - LO2freq);
            }
            return value;
        }

        /// <summary>
        /// Returns the LO setting, in MHz, that places a given input frequency at the IF center
        /// passed in. Each band uses its own sum or difference of the input, 1700, 6800 and that
        /// center.
        /// </summary>
        public double InputfreqCalculateToVCOfreq(double inputfreq, double ifcenterfreq)
        {
            double If2ndCentFreq = 1700;
            double If1stCentFreq = ifcenterfreq;
            // Inputs outside 10..6000 MHz match no branch and return this starting value of 50.
            double LocalOscillate_PLL = 50;
            double LO2freq = 6800;
            if ((inputfreq >= 10) && (inputfreq <= 1000))
            {
                LocalOscillate_PLL = (inputfreq + If2ndCentFreq - If1stCentFreq);
            }
            else if (inputfreq > 1000 && inputfreq <= 2110)
            {
                // For example, input 1500 with a 300 MHz center gives 1800, which is consistent
                // with InputfreqCalculateToSACF returning 1800 - 1500 = 300 for the same band.
                LocalOscillate_PLL = (inputfreq + If1stCentFreq);
            }
            else if (inputfreq > 2110 && inputfreq <= 3200)
            {
                LocalOscillate_PLL = (inputfreq - If1stCentFreq);
            }
            else if (inputfreq > 3200 && inputfreq <= 3900)
            {
                LocalOscillate_PLL = (inputfreq - If2ndCentFreq + If1stCentFreq);
            }
            else if (inputfreq > 3900 && inputfreq <= 4500)
            {
                // In the 3900..4500 band the LO sits below 6800 by input plus center. For example,
                // input 4000 with center 300 gives 2500.
                LocalOscillate_PLL = (LO2freq - inputfreq - If1stCentFreq);
            }
            else if (inputfreq > 4500 && inputfreq <= 6000)
            {
                LocalOscillate_PLL = (LO2freq - inputfreq + If1stCentFreq);
            }
            return LocalOscillate_PLL;

        }
        #endregion

    }//end class DCInitialCheck
}//end namespace
