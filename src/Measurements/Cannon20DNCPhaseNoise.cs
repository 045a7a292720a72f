/*
 * Measures downconverter phase noise for each row of DCPhaseNoiseCannon20.csv. UserSetup binds the
 * analyzer and source, creates the Register_Analyzer board object and loads the row keys. UserRun
 * then puts the analyzer into log-plot phase noise mode and initializes the board from its
 * hardware type. For each row it tunes the board and the source, sweeps, reads a marker at the
 * row's offset and checks that reading against the row's limits. Each row goes to the status
 * service, and the rows fold into one overall outcome. UserCleanup restores both instruments and
 * closes the board, so it relies on the objects UserSetup created.
 */
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.NPIM943X.Downconverter;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.BaseComponents;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Agilent.CalTest.ModuleCommon;
using System.Threading;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Registers the class as operation 809, typed as a performance operation whose recovery
    /// restarts the operation.
    /// </summary>
    [CalTestAlgorithmAttribute(809, "Cannon20DNCPhaseNoise", Agilent.CalTest.ModuleCommon.OperationTypeEnum.Performance, Agilent.CalTest.ModuleCommon.OperationRecoverTypeEnum.RestartOperation)]
    [DesignerCategory("Code")]
    class Cannon20DNCPhaseNoise : M9430xPretestBase
    {
        #region Fields

        #region Resource Fields

        /// <summary>
        /// Bound by the framework as the "SA" module and fetched again in UserSetup, so the field
        /// holds the submodule before UserRun sends any command.
        /// </summary>
        [ResourceAttribute(ResourceKind.Module, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        /// <summary>
        /// The "SG" source that drives the row's input frequency and level into the downconverter.
        /// </summary>
        [ResourceAttribute(ResourceKind.Module, "SG")]
        protected IMXGRfSource mMSG;

        /// <summary>
        /// Board register object; created in UserSetup, re-initialized at the start of every pass
        /// and closed in UserCleanup.
        /// </summary>
        protected Register_Analyzer mDCboard;

        #endregion Resource Fields

        private static string[] latchList = new string[0];

        private static uint[] latchValues = new uint[latchList.Length];

        #endregion Fields

        #region Constructors

        public Cannon20DNCPhaseNoise(System.ComponentModel.IContainer container)
            : base(container)
        {
            // required to support explicit interface implementations and manually created instances

        }

        public Cannon20DNCPhaseNoise()
        {
            // required to support explicit interface implementations and manually created instances
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Calls the base setup first, then binds the instruments, creates the board object and
        /// loads the CSV. UserRun depends on mDrivingData and mSubTests being set here.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            // The timeout is 60000 ms, or 60 s, for every read from the analyzer, including the
            // averaged log-plot read.
            mPSA.DirectIOCommands.TimeOutmSec = 60000.0;

            mDCboard = new Register_Analyzer();

            // create an instance of csvdriving data
            this.mDrivingData = new CSVDrivingData((ConfigurationService.WorkingDirectory
                                                        + "\\csv\\Cannon20\\"  + "DCPhaseNoiseCannon20.csv"));
            // The key list fixes the row order and row count. The progress total and the
            // measurement loop both use its Count.
            this.mSubTests = this.mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Resets the source, switches the analyzer back to the SA application before presetting
        /// it, then clears both I/O sessions and closes the board. The base cleanup runs last.
        /// </summary>
        protected override void UserCleanup()
        {
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }


        /// <summary>
        /// Runs every CSV row once. The whole pass repeats from instrument setup while
        /// checkFlagsAndPause asks for a redo, and a single row repeats while it reports condRepeat.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int measNum = this.OperationNumber;

            // Starts as null because ReadDevice takes it by ref, and a ref argument must be
            // definitely assigned. It collects the *OPC? replies and also holds the header text.
            string mString = null;
            string mString2 = null;

            string temp_str;
            double inputfreq = 800;
            // Set to 0 at the start of every pass, so the first row of each pass retunes after
            // the preset. Later rows with the same input frequency reuse the last log-plot sweep
            // and only move the marker; a row that is measured again retunes and sweeps again.
            double lastInputfreq = 0;
            double inputlevel;

            double result;

            // This value is logged in the Signal column only if the first row of a pass does not
            // sweep. That happens when its input frequency is 0 and equals the reset
            // lastInputfreq.
            double trLL = -100;
            double trUL;

            PrimaryOutcome overallResult = PrimaryOutcome.Pass;
            string this_str;

            double Offset_results, LL_results, UL_results;
            double lowerSideband, upperSideband;
            double csvOffset = 300; //unit in kHz

            // Initialized because it is passed by ref to ReadDevice. It holds first the log-plot
            // reply and then the marker reply.
            string temp = "";


            //===============================================================================

            //start a progress bar as the measurement runs.
            SetProgressBarTotalSteps(mSubTests.Count);

            do
            {
                // Each pass starts from Pass. A failing row lowers it to Fail and an abort sets it
                // to Abort.
                overallResult = PrimaryOutcome.Pass;
                testRepeat = false;
                lastInputfreq = 0;
                int instructLine = 0;

                #region Instrument setup
               
                // The preset clears any state left from earlier operations. The analyzer then uses
                // the external reference, runs single sweeps and sets up a log plot out to a 10
                // MHz offset, with a 300 MHz carrier until the first row retunes it.
                this.mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                this.mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                this.mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                this.mPSA.DirectIOCommands.WriteDevice(":INSTrument PNOISE");
                this.mPSA.DirectIOCommands.WriteDevice(":CONF:LPLOT");
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe OFF");
                this.mPSA.DirectIOCommands.WriteDevice("LPL:FREQ:OFFSET:STOP 10000000");// this value could be adjusted for UL setting
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CARRier 300 MHz");

                // The *OPC? query and the blocking read hold the source setup until the analyzer
                // has finished the preset sequence.
                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                this.mMSG.DirectIOCommands.WriteDevice("*RST");
                this.mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");

                //ininitial instrument variable
                this.mDCboard.IsBealge22HW = this.IsBealge22HW(0);
                // ProductType(0) is cast into the board's version enum. The board's tuning calls
                // later use that version together with the hardware flag set just above.
                this.mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)this.ProductType(0);
                // Initialization runs before the reference state is set, and both run before any
                // row tunes the board.
                this.mDCboard.Ininitial_Analyzer();
                this.mDCboard.ReferenceStateSet();
                
                #endregion Instrument setup
               
                #region Header Line Measurment Description
                sStationName = SystemInformation.ComputerName;
                mString = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                //print the test name at the begining of each test
                mString = string.Format(@"DCPhaseNoise");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    // The header has four lines, with six columns 10 characters wide followed by
                    // the limit section. temp_str uses the same widths for each row.
                    mString = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                    mString = string.Format(mString, "Band", "Freq", "Offset", "Signal", "Lower", "Upper", "TestResult  LL        UL           Result");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    mString = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                    mString = string.Format(mString, "", "", "", "Level", "Sideband", "Sideband", "");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    mString = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                    mString = string.Format(mString, "", "(MHz)", "(kHz)", "(dBm)", "(dBc/Hz)", "(dBc/Hz)", "(dBc/Hz)    (dBc/Hz)     (dBc/Hz)   ");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    mString = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
                    mString = string.Format(mString, "----", "----", "----", "----", "----", "----", "-----------------------");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    instructLine = 0;

                #endregion Header Line Measurment Description
                    
                #region Measurment
                // Once checkFlagsAndPause sets testRepeat, the check below skips every remaining
                // row. The loop runs out and the outer do restarts the pass from the presets. An
                // abort also skips the remaining rows but does not restart.
                for (instructLine = 0; instructLine < mSubTests.Count; instructLine++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        // Repeats the current row while checkFlagsAndPause returns condRepeat. The
                        // repeat also forces the retune branch below.
                        do
                        {
                            #region Read Data From CSV File
                          
                            //read data from csv file
                            mDrivingData.GetData(mSubTests[instructLine].ToString(), "Meas", out mString2);
                            // The value is in MHz. It goes to both the board and the source, and
                            // it is compared with lastInputfreq to decide whether to sweep again.
                            mDrivingData.GetData(mSubTests[instructLine].ToString(), "InputFreq(MHz)", out inputfreq);
                            mDrivingData.GetData(mSubTests[instructLine].ToString(), "InputLevel(dBm)", out inputlevel);
                            mDrivingData.GetData(mSubTests[instructLine].ToString(), "Offset(KHz)", out Offset_results);

                            mDrivingData.GetData(mSubTests[instructLine].ToString(), "LL(dB)", out LL_results);
                            mDrivingData.GetData(mSubTests[instructLine].ToString(), "UL(dB)", out UL_results);

                            #endregion Read Data From CSV File
                          
                            #region Measurement Set Up and Result Capture
                            //tuning engine
                            if (inputfreq != lastInputfreq || condRepeat)
                            {
                                // The frequency is stored on the board before the VCO and
                                // channel-switch calls derive their settings from it. CFoutputFreq
                                // is read only after these calls.
                                lastInputfreq = inputfreq;
                                mDCboard.inputfreq = (decimal)inputfreq;
                                mDCboard.InputFreq_to_VCOfreq();
                                mDCboard.InputFreq_to_Channelswitch();

                                // A 10 ms pause follows the board switching, before the source and
                                // analyzer are changed.
                                System.Threading.Thread.Sleep(10);

                                //change the input frequency
                                this_str = string.Format(":SOURce:FREQuency:CW {0} MHz", inputfreq);
                                this.mMSG.DirectIOCommands.WriteDevice(this_str);
                                this_str = string.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel);
                                this.mMSG.DirectIOCommands.WriteDevice(this_str);

                                // The analyzer carrier follows the board's output frequency, not
                                // the source frequency, so the log plot is taken at the
                                // downconverter output.
                                this_str = string.Format(":SENSe:FREQuency:CARRier {0} MHz", mDCboard.CFoutputFreq);
                                this.mPSA.DirectIOCommands.WriteDevice(this_str);

                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                                // After the range optimization the code waits 500 ms and then an
                                // *OPC? round trip, so the sweep starts on the optimized range.
                                this.mPSA.DirectIOCommands.WriteDevice(":POWer:RANGe:OPTimize IMMediate");
                                System.Threading.Thread.Sleep(500);

                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                                // Averaging of 5 is turned on only for this READ and turned off
                                // right after. The marker reads below therefore use the averaged
                                // trace.
                                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe ON");
                                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:COUNt 5"); 
                                

                                //read in the TestResult
                                this.mPSA.DirectIOCommands.WriteDevice(":READ:LPLOT?");
                                // READ:LPLOT? both sweeps and returns a comma-separated reply.
                                // Only the first two fields are used.
                                this.mPSA.DirectIOCommands.ReadDevice(ref temp);

                                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe OFF"); 
                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                                //===========================Output read in values
                                string[] spearr = temp.Split(',');
                                // With fewer than two fields both values become 0. Otherwise the
                                // second is divided by 1e6, so 2500000 becomes 2.5.
                                if(spearr.Length>1)
                                    {
                                        trLL = Convert.ToDouble(spearr[0]); 
                                        trUL = Convert.ToDouble(spearr[1])/(double)1000000.0;
                                    }
                                    else
                                    {
                                        trLL = 0; trUL = 0;//If no data from SA, set all values to 0. But really should never happen
                                    }
                            }

                            //read in upperside band
                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:MODE POS");
                            // The CSV offset is in kHz and the marker X is written in Hz, so an
                            // offset of 300 gives ":CALCulate:LPLOT:MARKer1:X 300000".
                            this_str = string.Format(":CALCulate:LPLOT:MARKer1:X {0}", Offset_results * 1000);
                            this.mPSA.DirectIOCommands.WriteDevice(this_str);

                            this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                            this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:Y?");
                            // The marker is read for every row, including rows that skipped the
                            // sweep. Those reuse the last trace.
                            this.mPSA.DirectIOCommands.ReadDevice(ref temp);

                            lowerSideband = Convert.ToDouble(temp);
                            upperSideband = lowerSideband;   // UL temporarily equals LL

                            //find out the highest during the sweep
                            result = lowerSideband > upperSideband ? lowerSideband : upperSideband;

                            //new format -ML
                            temp_str = "{0,-10}{1,-10}{2,-10}{3,-10:F3}{4,-10:F3}{5,-10:F3}| ";
                            temp_str = string.Format(temp_str, mString2, inputfreq, Offset_results, trLL, lowerSideband, upperSideband);

                            //check the limits
                            if ((result >= LL_results) && (result <= UL_results))
                            { }
                            else
                            {
                                overallResult = PrimaryOutcome.Fail;
                            }

                            //store the results for results view
                            string overall_name = string.Format("Band(string);Freq(double);Offset(double);Signal(double);Lower(double);Upper(double)");
                            // Six semicolon-separated fields in the order of the template string
                            // above, with three decimals for the measured values. It names the
                            // condition in the results view.
                            overall_name = string.Format("{0};{1};{2};{3:F3};{4:F3};{5:F3}"
                                                            , mString2, inputfreq, Offset_results, trLL, lowerSideband, upperSideband);
                            // The per-row status uses MiscUtils.CheckLimits. The overall outcome
                            // comes only from the inline check above.
                            bool testpass = MiscUtils.CheckLimits(result, LL_results, UL_results);

                            StatusService.UpdateConditionStatus(this, overall_name
                                                                        , result, LL_results, UL_results
                                                                        , (testpass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                                    
                            #endregion  Measurement Set Up and Result Capture
                                
                            #region Results Output

                            // update progress bar
                            IncrementProgress();


                            // Sets condRepeat to repeat this row and testRepeat to restart the whole
                            // pass.
                            checkFlagsAndPause(instructLine, result, "", out condRepeat, out testRepeat, out abortFlag); //send into factory view serial interface

                            // Because the remaining rows are then skipped, Abort is what UserRun
                            // returns, unless the same row is repeated and fails or testRepeat
                            // restarts the pass.
                            if (this.AbortRequested)
                                overallResult = PrimaryOutcome.Abort;

                            #endregion Results Output
                        } while (condRepeat);
                    }
                }

                #endregion Measurment
                        
            }while (testRepeat);

            // Returns the outcome of the last pass only, since every restart resets it to Pass.
            return overallResult;
        }

        #endregion Methods

        #region DNC functions

        #endregion DNC functions

    }
}
