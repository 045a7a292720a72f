/*
 * Measures a downconverter board's LO level at each row of a CSV driving file with a spectrum
 * analyser, in two sweeps over the same rows. The first sweep takes rows whose Lonullingswitch is
 * not 1. For each, it sets SW_2LO_NULLING_Num to 1, tunes LO2 to the row's frequency and reads the
 * analyser's peak marker. The second sweep takes rows whose switch is not 0: it clears that
 * switch, runs LoNullingCal.SigleFrquencyAlignment with the board wrapped in ReceiverModule and
 * the analyser reached through PXAoperate, and then sets the switch back. UserSetup must run
 * before UserRun, because it binds the analyser to PXAoperate and creates the board object that
 * UserRun initialises on every pass.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Downconverter;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.NPIM943X.DCLOnullingNewCalibration.Core.DspLib;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest.Measurements;
using Agilent.NewCalibration.Receiver;
using Agilent.Instrument;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithm(813, "Cannon20DNCLONulling", OperationTypeEnum.Measurement)]
    [DesignerCategory("Code")]
    internal class Cannon20DNCLONulling : M9430xPretestBase
    {
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        
        /// <summary>
        /// Static initialisers run in textual order, so latchList already exists when latchValues
        /// is sized from it; because the list is empty, latchValues has zero length.
        /// </summary>
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// Created in UserSetup and closed in UserCleanup; UserRun initialises it again on every
        /// full pass and wraps it in a fresh ReceiverModule.
        /// </summary>
        protected Register_Analyzer mDCboard;

        /// <summary>
        /// Recreated on every full pass of UserRun and used only by the second sweep.
        /// </summary>
        private LoNullingCal NullCal;

        private NewCalibration.Receiver.ReceiverModule Module;
        /// <summary>
        /// Created with the class, but only usable after UserSetup stores the analyser in mPXA; the
        /// alignment call in the second sweep reaches the analyser through it.
        /// </summary>
        private InstrumentOperate PXAoperate = new InstrumentOperate();

        public Cannon20DNCLONulling(IContainer container)
            : base(container)
        {
        }
        public Cannon20DNCLONulling()
            : base()
        { }

        protected override void UserSetup()
        {
            base.UserSetup();
            // The same analyser object is then handed to PXAoperate, so the direct commands in
            // UserRun and the alignment routine drive one instrument.
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            PXAoperate.mPXA = mPSA;
            mDCboard = new Register_Analyzer();
        }
        protected override void UserCleanup()
        {
            
            mPSA.DirectIOCommands.Clear();            
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            #region Initial
            bool testRepeat = false;            
            bool condRepeat = false;
            bool abortFlag = false;
            int OperationID = OperationNumber;            
            string measresultslog;
            string stringlog;

            double[] dMeas = new double[1];
            double dMeaspower;
            double dResultValue = 0.0;

            int pointcount;
            PrimaryOutcome status;

            double dLowerLimit = -100.0;
            double dUpperLimit = 100.0;

            string incommingFreq = "";
            double dMarkerPower;
            string vsgresponse = "";

            double dOffset;
            
            double dQplus, dQminus, dIplus;
            string state = null;

            double dAT2=0;
            int preAmpConditionFlg = 0;
            bool First_Test_Loop = false;            
            #endregion
            
            // Runs the whole test again while checkFlagsAndPause reports a failure, so each pass
            // starts from a fresh analyser preset, board initialisation and limit file; status,
            // testRepeat and pointcount are reset at the top for that reason.
            do
            {
                #region Iniatial the Module

                status = PrimaryOutcome.Pass;
                testRepeat = false;
                pointcount = 0;

                #region P-series Settings
                // Presets the analyser, then sets an external reference and a 1 MHz span around
                // 300 MHz, with 10 kHz RBW and a 20 dBm reference level; the trailing *OPC? reply
                // is read so these settings have completed before the board is set up.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 20 dBm");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref state);
                #endregion

                //hardware
                mDCboard.IsBealge22HW = IsBealge22HW(0);                
                //hardware version
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                // Runs after IsBealge22HW and DNCBoardVersion have been stored on the board
                // object; DNCBoardVersion also selects the CSV file in the switch below.
                mDCboard.Ininitial_Analyzer();  
                mDCboard.ReferenceStateSet();

                NullCal = new LoNullingCal();
                // Wraps the freshly initialised board; the second sweep passes it to
                // SigleFrquencyAlignment.
                Module = new ReceiverModule(mDCboard);
                // Cannon20 boards read their own CSV, while Standalone, Fifth and any other
                // version share DCLONulling.csv, so a version that needs different rows needs its
                // own case.
                switch (mDCboard.DNCBoardVersion)
                {
                    case Register_Analyzer.BoardVersion.Cannon20:
                        mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCLONullingCannon20.csv");
                        break;
                    case Register_Analyzer.BoardVersion.Standalone:
                        mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCLONulling.csv");
                        break;
                    case Register_Analyzer.BoardVersion.Fifth:
                    default:
                        mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCLONulling.csv");
                        break;
                }                
                // Each key is one test point, and both sweeps walk this same list, each taking the
                // rows its switch test lets through.
                mSubTests = mDrivingData.GetKeyDataList();
                #region calculate the process bar scale
                // The total is the number of rows, but only the second sweep calls
                // IncrementProgress.
                SetProgressBarTotalSteps(mSubTests.Count);
                #endregion
                sStationName = SystemInformation.ComputerName;
                stringlog = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                stringlog = String.Format("DCLONulling");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);

                #endregion
                #region CSV Header
                // Each header column is 10 characters wide and left-aligned ({0,-10}); the part
                // after the bar is one preformatted string.
                stringlog = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}{7,-10}" + "| " + "{8}", "LOnulling", "Freq", "Q_Common", "Q_Offset", "I_Common", "I_Offset", "ATT2","AbusVoltage", "TestResult" + "  " + "LL" + "        " + "UL" + "           " + "Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                stringlog = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}{7,-10}" + "| " + "{8}", "On(1)/Off(0)", "(MHz)", "", "", "", "", "","", "(dBm)" + "      " + "(dBm)" + "     " + "(dBm)" + "   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                stringlog = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}{7,-10}" + "| " + "{8}", "----", "----", "----", "", "", "", "","", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Default, stringlog);
                #endregion
                #region Measurement SW Nulling
                for (pointcount = 0; pointcount < mSubTests.Count; pointcount++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        // Repeats the same point for as long as checkFlagsAndPause sets
                        // condRepeat; a continue jumps to the while test, so a skipped row leaves
                        // the point only when condRepeat is false.
                        do
                        {
                            #region get the relative data in csv
                            int sw; double meas; double freq; double LL, UL;
                            // GetData reads the named column of the current row; freq and meas are
                            // both MHz values, which is why the offset below is scaled by 1e6 to
                            // reach Hz.
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "Lonullingswitch", out sw);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "Meas", out meas);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "Freq(MHz)", out freq);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "LL(dB)", out LL);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "UL(dB)", out UL);
                            #endregion


                            // Only rows whose switch is 1 are skipped here, while the second sweep
                            // skips only 0, so a row with any other value, such as 2, is measured
                            // in both sweeps.
                            if (sw == 1)
                                continue;

                            #region ConfigAMP
                            // meas is compared exactly: 1400 and 300 each pick their own settings,
                            // and any other value, for example 1700, takes the last branch with
                            // IF2ndFilter_Num 0 and preAmpConditionFlg 2.
                            if (meas == 1400)
                            {
                                preAmpConditionFlg = 0;
                                mDCboard.SW_7_8_Num = 1;
                                mDCboard.SW_9_10_Num = 1;
                                mDCboard.IF2ndFilter_Num = 1;
                                // The three fields are set first and then sent together by
                                // RfControl_Write, followed by the 10 ms pause used after each
                                // board write in this method.
                                mDCboard.RfControl_Write();
                                System.Threading.Thread.Sleep(10);
                            }
                            else if (meas == 300)
                            {
                                // A 300 row is the only case that sets both switch pairs to 0;
                                // preAmpConditionFlg is set in this sweep, but only the second
                                // sweep passes it on.
                                preAmpConditionFlg = 1;
                                mDCboard.SW_7_8_Num = 0;
                                mDCboard.SW_9_10_Num = 0;
                                mDCboard.IF2ndFilter_Num = 1;
                                mDCboard.RfControl_Write();
                                System.Threading.Thread.Sleep(10);
                            }
                            else
                            {
                                preAmpConditionFlg = 2;
                                mDCboard.SW_7_8_Num = 1;
                                mDCboard.SW_9_10_Num = 1;
                                mDCboard.IF2ndFilter_Num = 0;
                                mDCboard.RfControl_Write();
                                System.Threading.Thread.Sleep(10);
                            }
                            #endregion
                            #region Set SW voltage meas
                                #region ConfigRF
                                // With SW_2LO_NULLING_Num at 1 the level is read directly from the
                                // analyser; the second sweep sets 0 only while the alignment runs
                                // and returns it to 1 afterwards.
                                mDCboard.SW_2LO_NULLING_Num = 1;
                                mDCboard.RfAtten_Write();                                
                                System.Threading.Thread.Sleep(10);
                                #endregion
                                #region ConfigLO2                            
                                //for single nulling measurment
                                Register_Analyzer.LO2_PLL_value[0] = (decimal)freq;
                                // LO2_PLL_value is reached through the type rather than through
                                // mDCboard, and it must be written before LO2_PLL_Output_set is
                                // called.
                                mDCboard.LO2_PLL_Output_set();
                                System.Threading.Thread.Sleep(10);
                                // Example: freq 1700 and meas 1400 give (1700 - 1400) * 1e6 = 3e8
                                // Hz; for whole-MHz values the decimal round trip returns freq
                                // unchanged.
                                dOffset = ((double)Register_Analyzer.LO2_PLL_value[0] - meas) * 1e6;//in Hz
                                #endregion
                                // Triggers a sweep and waits on *OPC?, then moves marker 1 to the
                                // peak and waits again, so the Y query returns the peak level of a
                                // completed sweep.
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref state);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref state);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref incommingFreq);
                                dResultValue = Convert.ToDouble(incommingFreq);

                                #region Writing the Accumulate_VI
                                measresultslog = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}" + "| ", 
                                0, 
                                freq, 
                                0,
                                0,
                                0,
                                0                                 
                                );
                                #endregion

                                // The limits are inclusive, so a reading equal to LL or UL passes,
                                // the same as with CheckLimits below. A failing point only sets
                                // status and never ends the loop; the loop stops early only
                                // through testRepeat or an abort.
                                if (!(dResultValue >= LL && dResultValue <= UL))
                                    status = PrimaryOutcome.Fail;

                                #region log CSDM data to CListMgr
                                stringlog = String.Format("LOnullingSwitch(double);LOfreq(double);Qplusdac(double);Qminusdac(double);Iplusdac(double);Iminusdac(double);AT2(double);ABUS(double)");
                                // The fields follow the names listed in the line above; in this
                                // sweep the first field is 0, and every field except freq is 0.
                                stringlog = String.Format("{0};{1};{2};{3};{4};{5};{6};{7}", 0, freq, 0, 0, 0, 0, 0, 0);
                                // CheckLimits gives the pass flag reported for this point,
                                // separately from the overall status set just above.
                                bool blPass = MiscUtils.CheckLimits(dResultValue, LL, UL);
                                StatusService.UpdateConditionStatus(this, stringlog, dResultValue, LL, UL, blPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                #endregion

                                // The raw reading goes in; condRepeat repeats this row, testRepeat
                                // stops both sweeps and restarts the outer loop, and an abort
                                // request turns the status into Abort.
                                checkFlagsAndPause(pointcount, dResultValue, "", out condRepeat, out testRepeat, out abortFlag);
                                if (AbortRequested)
                                    status = PrimaryOutcome.Abort;
                            #endregion
                        } while (condRepeat);
                    }
                }//for (pointcount = 0; pointcount < mSubTests.Count; pointcount++)
                #endregion
                #region Measurement Single Tone Nulling

                for (pointcount = 0; pointcount < mSubTests.Count; pointcount++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            #region get the relative data in csv
                            int sw; double meas; double freq; double LL, UL; double nullingLL; double nullingUL;
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "Lonullingswitch", out sw);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "Meas", out meas);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "Freq(MHz)", out freq);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "LonullingLL", out nullingLL);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "LonullingUL", out nullingUL);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "LL(dB)", out LL);
                            mDrivingData.GetData(mSubTests[pointcount].ToString(), "UL(dB)", out UL);
                            #endregion

                            // The mirror of the first sweep's test: only rows whose switch is 0
                            // are skipped, so this sweep runs the alignment on every other row.
                            if (sw==0)
                                continue;                     
                            #region ConfigAMP
                            if (meas == 1400)
                            {
                                preAmpConditionFlg = 0;
                                mDCboard.SW_7_8_Num = 1;
                                mDCboard.SW_9_10_Num = 1;
                                mDCboard.IF2ndFilter_Num = 1;
                                mDCboard.RfControl_Write();
                                System.Threading.Thread.Sleep(10);
                            }
                            else if (meas == 300)
                            {
                                preAmpConditionFlg = 1;
                                mDCboard.SW_7_8_Num = 0;
                                mDCboard.SW_9_10_Num = 0;
                                mDCboard.IF2ndFilter_Num = 1;
                                mDCboard.RfControl_Write();
                                System.Threading.Thread.Sleep(10);
                            }
                            else
                            {
                                preAmpConditionFlg = 2;
                                mDCboard.SW_7_8_Num = 1;
                                mDCboard.SW_9_10_Num = 1;
                                mDCboard.IF2ndFilter_Num = 0;
                                mDCboard.RfControl_Write();
                                System.Threading.Thread.Sleep(10);
                            }
                            #endregion
                            #region Set SW voltage meas
                            #region ConfigRF
                            // The alignment runs with SW_2LO_NULLING_Num at 0 and
                            // AT2Calibratedflag cleared, and both are set back after the call.
                            mDCboard.SW_2LO_NULLING_Num = 0;
                            mDCboard.RfAtten_Write();
                            System.Threading.Thread.Sleep(10);
                            #endregion
                            #region ConfigLO2                            
                            //for single nulling measurment
                            Register_Analyzer.LO2_PLL_value[0] = (decimal)freq;
                            mDCboard.LO2_PLL_Output_set();
                            System.Threading.Thread.Sleep(10);
                            dOffset = ((double)Register_Analyzer.LO2_PLL_value[0] - meas) * 1e6;//in Hz
                            #endregion
                            mDCboard.AT2Calibratedflag = false;
                            // The call receives the amplifier path chosen above and the LO offset
                            // in Hz. It writes the measured level into dMeas[0] through the ref
                            // array and returns a complex value.
                            Complex nullvalue = NullCal.SigleFrquencyAlignment(Module, PXAoperate, preAmpConditionFlg, dOffset, ref dMeas);
                            dResultValue = dMeas[0];
                            // dAT2 and dQplus are fixed values written to the log, not readings.
                            dAT2 = 43614;
                            dQplus = 43614;
                            // The int casts truncate the imaginary and real parts toward zero, so
                            // -12.7 is logged as -12 and 12.7 as 12.
                            dQminus = (int)(nullvalue.im);
                            dIplus = (int)(nullvalue.re);
                            mDCboard.AT2Calibratedflag = true;
                            //finish single tone nulling real output measployment  
                            mDCboard.SW_2LO_NULLING_Num = 1;
                            // Returns the switch to 1, the state in which the first sweep takes
                            // its readings.
                            mDCboard.RfAtten_Write();
                            System.Threading.Thread.Sleep(10);
                            #region Writing the Accumulate_VI
                            measresultslog = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}" + "| ",
                            freq,
                            dAT2,
                            dQminus,
                            dQplus,
                            dIplus
                            );
                            #endregion

                            if (!(dResultValue >= LL && dResultValue <= UL))
                                status = PrimaryOutcome.Fail;
                            #endregion
                            
                            #region log CSDM data to CListMgr
                            int AT2 = 0;
                            double dIEQ = 0.0;
                            stringlog = String.Format("LOnullingSwitch(double);LOfreq(double);Qplusdac(double);Qminusdac(double);Iplusdac(double);Iminusdac(double);AT2(double);ABUS(double)");
                            // The first field is 1 here to mark alignment rows. {7:F2} prints dIEQ
                            // with two decimals, so 0.0 appears as 0.00, and the seventh field
                            // takes the board's AT2 value rather than dAT2.
                            stringlog = String.Format("{0};{1};{2};{3};{4};{5};{6};{7:F2}", 1, freq, dAT2, dQminus, dQplus, dIplus, mDCboard.AT2, dIEQ);
                            bool blPass = MiscUtils.CheckLimits(dResultValue, LL, UL);
                            StatusService.UpdateConditionStatus(this, stringlog, dResultValue, LL, UL, blPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            #endregion

                            // This call sits inside the repeat loop, so a repeated row advances
                            // the bar again; rows skipped by the switch test never advance it.
                            IncrementProgress();
                            checkFlagsAndPause(pointcount, dResultValue, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested)
                                status = PrimaryOutcome.Abort;
                        } while (condRepeat);
                    }
                }//for (pointcount = 0; pointcount < mSubTests.Count; pointcount++)
                #endregion
            } while (testRepeat);
            

            #region module exit
            // Each pass resets status to Pass, so the value reflects only the last full pass;
            // within a point, a later Abort replaces an earlier Fail.
            return status;
            #endregion
        }
    }
}
