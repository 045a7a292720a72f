/*
 * Measures a two-tone third-order intercept through a board for each row of a CSV table. A signal
 * generator supplies the tones and a spectrum analyzer reads the levels. UserSetup resolves both
 * instruments, creates a Register_Analyzer for the board and loads the table. UserRun then tunes
 * the board and the analyzer for the main tone and for each of the two third-order products, and
 * posts two limit checks per row. UserCleanup resets the instruments and closes the board. Derived
 * classes can replace mDrivingData and mSubTests after this UserSetup, because UserRun only reads
 * them.
 */
using System;
using System.ComponentModel;
using System.Data;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.MeasurementService;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.MeasurementManipulation.EVMAData;
using Agilent.CalTest.MeasurementManipulation.MeasurementSimulation;
using Agilent.NPIM943X;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.Flash;
using Agilent.TMFramework.Visa;
using System.Windows.Forms;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(213, "DCTOI", OperationTypeEnum.Production, OperationRecoverTypeEnum.AbortAllRecover)]
    [System.ComponentModel.DesignerCategory("Code")]
    class DCTOI : M9430xPretestBase
    {
        #region Class Variables

        /// <summary>
        /// mPSA reads every level, and mMSG generates the two-tone stimulus. UserSetup assigns both
        /// through SubmoduleService.GetSubmodule with the last argument set to true.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        [ResourceAttribute(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;

        /// <summary>
        /// Board driver that is created in UserSetup and closed in UserCleanup. Each measurement
        /// sets its inputfreq and then moves the analyzer to the CFoutputFreq the driver computes.
        /// </summary>
        protected Register_Analyzer mDCboard;

        #endregion
        #region UserCode

        #region Constructor

        public DCTOI(System.ComponentModel.IContainer container)
            : base(container)
        { 
        }
        public DCTOI() : base()
        {
        }

        #endregion //Constructor

        #region Overrides

        protected override void UserSetup()
        {

            // Base setup runs first, and everything below depends on it having completed.
            base.UserSetup();
            
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            // Sets the analyzer I/O timeout to 60000 ms, which is 60 s.
            mPSA.DirectIOCommands.TimeOutmSec=60000;

            mDCboard = new Register_Analyzer();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCTOI.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Resets the generator and presets the analyzer in SA mode, then clears both I/O sessions.
        /// After that it closes the board driver, and calls base.UserCleanup last.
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
        /// Starts with Pass and returns it unless a row falls outside its limits (Fail) or an abort
        /// is requested (Abort). The outer loop repeats the whole table while checkFlagsAndPause
        /// reports testRepeat, and each repeat resets the result to Pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {   
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;

            int OperateNo = OperationNumber;
            
            string swr;
            string strbuffer = null;
            string cmdstr;
            
            string dcdata;
            double mSA_measurevalue;
            double mSA_measurevalue2;
            int irowCounter;
            int[] ai3SubstepsCompleted = new int[7];
            int[] AT3_List;
            AT3_List=ai3SubstepsCompleted;
            PrimaryOutcome m_Result;

            double AT3Setting;

            // CSfreq is used in kHz for the ARB tone spacing. It is divided by 2000 to give half
            // that spacing in MHz.
            double CSfreq = 100;
            string Spurfreq = "";
            
            int PAstatus;
            double SG1freq;
            double SG2freq;
            double InputLevel;
            double SG1CableLoss;
            double LowLimit;
            double UpperLimit;
            double SpurLevel;
            string ConditionString;

            // One step per table row. IncrementProgress runs once per row, even for rows that are
            // skipped.
            SetProgressBarTotalSteps(mSubTests.Count);

            do
            {
                // Each pass restarts from a known state. The result is reset, both instruments are
                // preset, and the board is reinitialised below.
                m_Result = PrimaryOutcome.Pass;
                testRepeat = false;
                irowCounter=0;                    
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                #region
                // Uses an external reference, 300 MHz centre, 10 kHz span and 100 Hz resolution
                // bandwidth. Continuous sweep is turned off, so each later INITiate:IMMediate
                // triggers a single sweep. The *OPC? read blocks until the instrument reports
                // completion.
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 10 kHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 100  Hz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref strbuffer);

                //Set SG

                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref strbuffer);
                // With CSfreq = 100, this requests a 100 kHz two-tone spacing on the generator's
                // ARB.
                cmdstr = string.Format(":RAD:TTON:ARB:FSP {0} kHZ",CSfreq);
                mMSG.DirectIOCommands.WriteDevice(cmdstr);
                mMSG.DirectIOCommands.WriteDevice(":RAD:TTON:ARB ON");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref strbuffer);
                #endregion 
                

                //Set Channel 1 and Channel 0
                mDCboard.IsBealge22HW = this.IsBealge22HW(0);
                // Both board properties are assigned before Ininitial_Analyzer and
                // ReferenceStateSet are called.
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)this.ProductType(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                #region
                // Logs the station and a header. The column widths match the per-row dcdata string
                // built later.
                sStationName = SystemInformation.ComputerName;
                swr = String.Format("TestStation: {0}", sStationName);
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, swr);
                swr = string.Format("DCTOI");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, swr);
                swr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "PA", "MSG", "MSG2", "Singal", "Spur", "TestResult  LL        UL           Result");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, swr);
                swr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "Status", "Freq", "Freq", "Level", "Level", "");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, swr); 
                swr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "O/1", "(MHz)", "(MHz)", "(dBm)", "(dBm)","(dBm)      (dBm)     (dBm)   ");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, swr);
                swr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}","","----", "----", "----", "----","-----------------------");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, swr);
                #endregion

                irowCounter = 0;
                //Main 
                for (irowCounter = 0; irowCounter < mSubTests.Count; irowCounter++)
                {                                                 
                    // Each field is looked up by the row key. PA is read as an int, and the rest
                    // as doubles.
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "SG1Freq(MHz)", out SG1freq);
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "SG2Freq(MHz)", out SG2freq);
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "InputLevel(dBm)", out InputLevel);
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "SG1 Cable Loss(dB)", out SG1CableLoss);
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "PA", out PAstatus);
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "AT3(dB)", out AT3Setting);
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "LL(dBm)", out LowLimit);
                    mDrivingData.GetData(mSubTests[irowCounter].ToString(), "UL(dBm)", out UpperLimit);
                    
                    // Once testRepeat is set or an abort is requested, the remaining rows are not
                    // measured, but progress still advances. testRepeat then restarts the outer
                    // loop.
                    if (testRepeat == false && AbortRequested == false)
                    {
                        // Repeats the same row while checkFlagsAndPause returns condRepeat.
                        do
                        {
                            //Write AT3 Values.
                            mDCboard.AT3 = (uint)AT3Setting;

                            // PA = 1 sets both switch numbers to 0. Any other value, including 0,
                            // sets them to 1.
                            if (PAstatus == 1)
                            {
                                mDCboard.SW_1_Num = 0;
                                mDCboard.SW_2_Num = 0;
                            }
                            else
                            {
                                mDCboard.SW_1_Num = 1;
                                mDCboard.SW_2_Num = 1;
                            }
                            // Called only after AT3 and both switch numbers are set. The cast
                            // above drops any fraction, so 10.5 dB becomes 10.
                            mDCboard.RfAtten_Write();
                            #region normal Spur
                            // The carrier is offset by CSfreq/2000 MHz. For example, 100/2000 =
                            // 0.05 MHz, which is half the 100 kHz spacing, so with SG1freq 1000
                            // the CW is 1000.05 MHz.
                            cmdstr = string.Format(":SOURce:FREQuency:CW {0} MHz", SG1freq + CSfreq / 2000);
                            mMSG.DirectIOCommands.WriteDevice(cmdstr);
                            // Adds the cable loss so the level at the far end is InputLevel. For
                            // example, -20 dBm with 1.5 dB loss sets -18.5 dBm.
                            cmdstr = string.Format(":SOURce:POWer:AMPLitude {0} dBm", InputLevel + SG1CableLoss);
                            mMSG.DirectIOCommands.WriteDevice(cmdstr);
                            mMSG.DirectIOCommands.WriteDevice("*OPC?");
                            mMSG.DirectIOCommands.ReadDevice(ref strbuffer);

                            // The VCO frequency is computed before the channel switch. The
                            // analyzer is then centred on the resulting CFoutputFreq. Each tuning
                            // is followed by a 100 ms wait before the analyzer is moved.
                            mDCboard.inputfreq = (decimal)SG1freq;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(100);

                            cmdstr = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                            mPSA.DirectIOCommands.WriteDevice(cmdstr);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);
                            // The main tone is read with a 10 dBm reference level, 20 dB of input
                            // attenuation and no averaging.
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 20");
                            mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE POS");
                            // Single sweep. The *OPC? read waits for it to finish before the
                            // marker peak search.
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate" );
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);

                            //get marker value
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref Spurfreq);
                            mSA_measurevalue = Convert.ToDouble(Spurfreq);
                            #endregion

                            #region DC spur
                            // Lower-side third-order product at 2·SG2 − SG1. For example, SG1 1000
                            // and SG2 1000.1 give 1000.2 MHz.
                            mDCboard.inputfreq = (decimal)((SG2freq * 2) - SG1freq);
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(100);

                            cmdstr = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                            mPSA.DirectIOCommands.WriteDevice(cmdstr);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);
                            // The weaker product is read with a -30 dBm reference and 10 averages.
                            // Averaging is switched off after the read, so the next row's main
                            // tone is unaveraged.
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -30 dBm");
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 20");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 10");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);

                            //get marker value
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref Spurfreq);
                            mSA_measurevalue2 = Convert.ToDouble(Spurfreq);
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);
                            
                            #endregion

                            // The row prefix has the same column widths as the header. SpurLevel
                            // keeps the raw product level before the variable is overwritten with
                            // the intercept.
                            dcdata = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", PAstatus, SG1freq, SG2freq, mSA_measurevalue, mSA_measurevalue2);
                            SpurLevel = mSA_measurevalue2;                            
                            // The intercept is InputLevel + (signal − product)/2. For example, -20
                            // − (-70 − (-10))/2 = -20 + 30 = 10 dBm.
                            mSA_measurevalue2 = InputLevel - (mSA_measurevalue2 - mSA_measurevalue) / 2;

                            // Both limits are inclusive. A Fail, once set, stays for the rest of
                            // the pass.
                            if ((mSA_measurevalue2 >= LowLimit) && (mSA_measurevalue2 <= UpperLimit))
                            {
                                swr = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ",dcdata , mSA_measurevalue2, LowLimit, UpperLimit);
                                
                            }
                            else
                            {
                                swr = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", dcdata, mSA_measurevalue2, LowLimit, UpperLimit);
                                m_Result = PrimaryOutcome.Fail;
                            }
                            ConditionString = String.Format("PAstatus(int);sg1inputfreq(double);sg2inputfreq(double);signallevel(double);spurlevel(double)");
                            ConditionString = String.Format("{0};{1:F2};{2:F2};{3:F2};{4:F2}", PAstatus, SG1freq, SG2freq, mSA_measurevalue, SpurLevel);
                            // The condition status comes from CheckLimits and is posted to
                            // StatusService, separately from m_Result.
                            CalTestStatusEnum ConditionStatus = Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(mSA_measurevalue2, LowLimit, UpperLimit) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail;
                            StatusService.UpdateConditionStatus(this, ConditionString, mSA_measurevalue2, LowLimit, UpperLimit, ConditionStatus);
                            // Can set testRepeat and condRepeat, which drive the row and outer loops.
                            checkFlagsAndPause(irowCounter, mSA_measurevalue2, "", out condRepeat, out testRepeat, out abortFlag);
                            // An abort overrides Pass or Fail for this pass.
                            if (AbortRequested) m_Result = PrimaryOutcome.Abort;


                            //swap sg1 sg2 ,test again 

                            mDCboard.inputfreq = (decimal)((SG1freq * 2) - SG2freq);
                            // Other product at 2·SG1 − SG2, for example 2·1000 − 1000.1 = 999.9
                            // MHz. It reuses mSA_measurevalue from the main-tone read rather than
                            // measuring the tone again.
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(100);

                            cmdstr = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                            mPSA.DirectIOCommands.WriteDevice(cmdstr);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -30 dBm");
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 20");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 10");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);

                            //get marker value
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref Spurfreq);
                            mSA_measurevalue2 = Convert.ToDouble(Spurfreq);
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strbuffer);                         
                            
                            // SG2freq and SG1freq are logged in swapped order for this second
                            // check.
                            dcdata = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", PAstatus, SG2freq, SG1freq, mSA_measurevalue, mSA_measurevalue2);
                            SpurLevel = mSA_measurevalue2;
                            // This is the same intercept formula applied to the second product.
                            mSA_measurevalue2 = InputLevel - (mSA_measurevalue2 - mSA_measurevalue) / 2;

                            if ((mSA_measurevalue2 >= LowLimit) && (mSA_measurevalue2 <= UpperLimit))
                            {
                                swr = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", dcdata, mSA_measurevalue2, LowLimit, UpperLimit);

                            }
                            else
                            {
                                swr = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", dcdata, mSA_measurevalue2, LowLimit, UpperLimit);                               
                                m_Result = PrimaryOutcome.Fail;
                            }
                            ConditionString = String.Format("PAstatus(int);sg1inputfreq(double);sg2inputfreq(double);signallevel(double);spurlevel(double)");
                            ConditionString = String.Format("{0};{1:F2};{2:F2};{3:F2};{4:F2}", PAstatus, SG1freq, SG2freq, mSA_measurevalue, SpurLevel);
                            CalTestStatusEnum ConditionStatus2 = Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(mSA_measurevalue2, LowLimit, UpperLimit) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail;
                            StatusService.UpdateConditionStatus(this, ConditionString, mSA_measurevalue2, LowLimit, UpperLimit, ConditionStatus2);
                            // This call overwrites the flags from the first call, so only its
                            // condRepeat and testRepeat decide whether the row or the table
                            // repeats.
                            checkFlagsAndPause(irowCounter, mSA_measurevalue2, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested) m_Result = PrimaryOutcome.Abort;


                        } while (condRepeat);
                    }

                    // Runs once per row, whether it was measured or skipped.
                    IncrementProgress();
                } 
            }while(testRepeat);

            // Returns the outcome of the last pass of the outer loop.
            return m_Result;
        }


        #endregion

        #region local class variables

        private static string[] latchList = new string[0];
        /// <summary>
        /// Static initialisers run in textual order, so latchList exists here and latchValues gets
        /// its length, zero. Swapping the two declarations would dereference a null array.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion

        #endregion Usercode
    }
}
