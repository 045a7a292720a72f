/*
 * Measures residual responses of the downconverter for each row of DCResidualResponseCannon20.csv,
 * using the analyzer alone. UserSetup binds the analyzer, creates the Register_Analyzer board
 * object and loads the row keys. UserRun sets the analyzer to a 10 kHz span with 1 kHz resolution
 * and initializes the board from its hardware type. For each row it tunes the board to the row's
 * input frequency and IF filter, centers the analyzer on the board's output frequency,
 * peak-searches an averaged sweep and checks the peak against the row's limits. Rows are skipped
 * according to the board version.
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

using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Registers the class as operation 815, a performance operation whose recovery restarts the
    /// operation.
    /// </summary>
    [CalTestAlgorithmAttribute(815, "Cannon20DNCResidualResponse", Agilent.CalTest.ModuleCommon.OperationTypeEnum.Performance, Agilent.CalTest.ModuleCommon.OperationRecoverTypeEnum.RestartOperation)]
    [DesignerCategory("Code")]
    class Cannon20DNCResidualResponse : M9430xPretestBase
    {
        #region Fields

        #region Resource Fields

        /// <summary>
        /// Bound as the "SA" module and fetched again in UserSetup before any command is sent.
        /// </summary>
        [ResourceAttribute(ResourceKind.Module, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        private static string[] latchList = new string[0];

        private static uint[] latchValues = new uint[latchList.Length];

        /// <summary>
        /// Board register object. It is created in UserSetup, re-initialized every pass and closed
        /// in UserCleanup.
        /// </summary>
        protected Register_Analyzer mDCboard;
        #endregion Resource Fields

        #endregion Fields

        #region Constructors

        public Cannon20DNCResidualResponse(System.ComponentModel.IContainer container)
            : base(container)
        {
            // required to support explicit interface implementations and manually created instances

        }

        public Cannon20DNCResidualResponse()
        {
            // required to support explicit interface implementations and manually created instances
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The base setup runs first. Then the analyzer is bound and given a 60 s I/O timeout, the
        /// board object is created and the row keys are loaded. UserRun needs all of these.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);

            mPSA.DirectIOCommands.TimeOutmSec = 60000.0;

            mDCboard = new Register_Analyzer();

            // create an instance of csvdriving data
            this.mDrivingData = new CSVDrivingData((ConfigurationService.WorkingDirectory
                                                        + "\\csv\\Cannon20\\" + "DCResidualResponseCannon20.csv"));
            this.mSubTests = this.mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Clears the analyzer I/O session and closes the board before the base cleanup. Unlike the
        /// phase noise pass, the analyzer is not preset here.
        /// </summary>
        protected override void UserCleanup()
        {
            mPSA.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int measNum = this.OperationNumber;

            // Set to null because ReadDevice takes it by ref. It collects *OPC? replies and the
            // header text.
            string mString = null;
            string mString2 = null;

            string temp_str;
            // Initialized for the same ref reason. It holds the marker amplitude reply.
            string tempResult = "";
            double InputFreq = 800;
            double tempResult1;
            int instrucLine;

            PrimaryOutcome overallResult = PrimaryOutcome.Pass;

            double LL_results, UL_results;


            //---------Driving Data
            int mAIFFilter;

            //===============================================================================

            // start a progress bar as the measurement runs.
            SetProgressBarTotalSteps(mSubTests.Count);


            do
            {
                // Each pass restarts from Pass, so only the last pass decides the returned
                // outcome.
                overallResult = PrimaryOutcome.Pass;
                testRepeat = false;
                instrucLine = 0;

                #region Instrument setup
               
                // Preset, external reference, a 10 kHz span with 1 kHz resolution bandwidth, a -40
                // dBm reference level, an average count of 5 and single sweeps. Each row then only
                // moves the center frequency.
                this.mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                this.mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT"); 
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 10 kHz");
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 1  kHz");
                this.mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5");
                this.mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF"); 

                // The *OPC? round trip holds the board setup until the analyzer has applied these
                // settings.
                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                this.mPSA.DirectIOCommands.ReadDevice(ref mString); 
                

                //ininitial instrument variable
                this.mDCboard.IsBealge22HW = this.IsBealge22HW(0);
                this.mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)this.ProductType(0);
                this.mDCboard.Ininitial_Analyzer();
                this.mDCboard.ReferenceStateSet();

                // LO tuning mode is set only on Cannon60 boards, once per pass, after the board
                // has been initialized and before any row is tuned.
                if (mDCboard.DNCBoardVersion == Register_Analyzer.BoardVersion.Cannon60)
                    mDCboard.LOTuningMode = true;
                #endregion Instrument setup

                #region Header Line Measurment Description
                sStationName = SystemInformation.ComputerName;
                mString = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                //print the test name at the begining of each test
                mString = string.Format(@"DCResidualResponse");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    // The header has four lines, with the frequency in a 20-character column and
                    // the limit section after the bar.
                    mString = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                    mString = string.Format(mString, "", "Freq", "", "", "", "TestResult  LL        UL           Result");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    mString = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                    mString = string.Format(mString, "", "", "", "", "", "");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    mString = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                    mString = string.Format(mString, "", "(MHz)", "", "", "", "(dBm)      (dBm)     (dBm)   ");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    mString = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| {5}";
                    mString = string.Format(mString, "", "----", "", "", "", "-----------------------");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, mString);

                    instrucLine = 0;

                #endregion Header Line Measurment Description
               
                #region Measurment
                // Once testRepeat is set, the remaining rows are skipped and the outer do restarts
                // the pass. AbortRequested skips the rest without restarting.
                for (instrucLine = 0; instrucLine < mSubTests.Count; instrucLine++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            #region Read Data From CSV File

                            //read data from csv file
                            mDrivingData.GetData(mSubTests[instrucLine].ToString(), "Meas", out mString2);
                            mDrivingData.GetData(mSubTests[instrucLine].ToString(), "InputFreq(MHz)", out InputFreq);

                            mDrivingData.GetData(mSubTests[instrucLine].ToString(), "LL(dB)", out LL_results);
                            mDrivingData.GetData(mSubTests[instrucLine].ToString(), "UL(dB)", out UL_results);

                            // The filter number is used both in the skip rule below and in the two
                            // IF select settings on the board.
                            mDrivingData.GetData(mSubTests[instrucLine].ToString(), "AIFFilter", out mAIFFilter);
                            // Rows for AIF filter 3 apply only to Cannon60. On other boards the
                            // continue jumps to the do-while check using the previous condRepeat value
                            // and does not advance progress.
                            if ((mAIFFilter==3) && (mDCboard.DNCBoardVersion != Register_Analyzer.BoardVersion.Cannon60))
                                continue;
                            #endregion Read Data From CSV File

                            #region Measurement Set Up and Result Capture
                            //tuning engine
                            if (this.mDCboard.DNCBoardVersion != Register_Analyzer.BoardVersion.Beagle22)
                            {
                                // On boards other than Beagle22 the flag is set for Band6 rows and
                                // cleared for all others. This happens before the tuning calls
                                // below.
                                if (mString2 == "Band6")
                                    this.mDCboard.IsWLAN11ACSpecial = true;
                                else
                                    this.mDCboard.IsWLAN11ACSpecial = false;

                            }
                            else
                            {
                                // On Beagle22 boards Band6 rows are skipped with the same kind of
                                // continue as the filter-3 rule.
                                if (mString2 == "Band6")
                                    continue;
                                
                            }


                                // The input frequency is stored on the board before the VCO and
                                // channel-switch derivations. CFoutputFreq is read only after
                                // them.
                                mDCboard.inputfreq = (decimal)InputFreq;
                                mDCboard.InputFreq_to_VCOfreq();
                                mDCboard.InputFreq_to_Channelswitch();

                                // Both IF select pairs get the row's filter number. RfAtten_Write
                                // is called after these assignments and after the tuning.
                                mDCboard.IF_SEL_1_2_Num = mAIFFilter;
                                mDCboard.IF_SEL_3_4_Num = mAIFFilter;
                                mDCboard.RfAtten_Write();

                                // A 10 ms pause follows the board writes, before the analyzer is
                                // retuned.
                                System.Threading.Thread.Sleep(10);

                                // set SA center centerfreq
                                temp_str = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                                // The analyzer is centered on the board's output frequency, so the
                                // 10 kHz span covers 5 kHz on each side of it.
                                this.mPSA.DirectIOCommands.WriteDevice(temp_str);

                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref mString);


                                //capture TestResult
                                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                // Averaging is turned on, one measurement is started, and *OPC?
                                // blocks until the averaged sweep is done. The peak search
                                // therefore runs on a finished trace.
                                this.mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                                // The peak search puts marker 1 on the highest point in the span.
                                // Its Y value, in dBm, is the residual reading.
                                this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                                this.mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref tempResult);
                                tempResult1 = Convert.ToDouble(tempResult);

                                // Averaging is switched off again, so every row starts its own
                                // averaged measurement.
                                this.mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                this.mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                this.mPSA.DirectIOCommands.ReadDevice(ref mString);

                                //new format
                                temp_str = "{0,-10}{1,-20}{2,-5}{3,-5}{4,-10}| ";
                                temp_str = string.Format(temp_str, mString2, InputFreq,"", "", "");
                                               
                                //check the limits
                                if ((tempResult1 >= LL_results) && (tempResult1 <= UL_results))
                                { }
                                else
                                {
                                    overallResult = PrimaryOutcome.Fail;
                                }
                                // In this pass the repeat and restart flags are read before the
                                // status entry is stored.
                                checkFlagsAndPause(instrucLine, tempResult1, "", out condRepeat, out testRepeat, out abortFlag);
                                if (this.AbortRequested)
                                    overallResult = PrimaryOutcome.Abort;

                                //store the results for results view
                                string overall_name = string.Format("Band(string);AIFFilter(int);Freq(double)");
                                // Band, filter number and frequency are joined with semicolons, in
                                // the order given by the template above. This lets rows with equal
                                // frequencies but different filters be told apart.
                                overall_name = string.Format("{0};{1};{2}", mString2, mAIFFilter,InputFreq);
                                // The per-row status comes from MiscUtils.CheckLimits, while
                                // overallResult uses the inline check above.
                                bool testpass = MiscUtils.CheckLimits(tempResult1, LL_results, UL_results);

                                StatusService.UpdateConditionStatus(this, overall_name, tempResult1, LL_results, UL_results, (testpass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                                #endregion  Measurement Set Up and Result Capture

                                #region Result Capture

                                // Progress advances once per measured attempt. Rows skipped by
                                // either continue do not advance it, so the bar can end below its
                                // total.
                                IncrementProgress();

                                #endregion Result Capture
                        } while (condRepeat);
                    }
                }
                #endregion Measurment
            }while (testRepeat);

            // Returns the outcome of the last pass, which is Pass, Fail or Abort.
            return overallResult;
        }

        #endregion Methods

        #region DNC functions

        #endregion DNC functions
    }
}
