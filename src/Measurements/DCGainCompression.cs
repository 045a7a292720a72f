/*
 * Finds, for each row of a CSV file, the source level at which a second tone shifts a first tone's
 * analyzer reading by a set number of dB, and checks that level against the row's limits.
 * UserSetup binds the spectrum analyzer, two signal generators and a switch unit, creates the DC
 * board helper and loads the CSV rows. UserCleanup resets and releases them. UserRun routes the
 * signal path with autoswitchchannel and tunes the board. It takes a delta-marker reference on the
 * lower tone, then raises the higher tone first in 1 dB and then in 0.1 dB steps. Each result line
 * is logged and buffered, and the buffer is stored once the run ends.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.TestOperation.DataModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.DutDrivers;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.Etms.MeasurementDrivers.MBO;
using Agilent.Etms.MeasurementDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO.Drivers;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using PADBTEST;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.NPIM943X.Debug;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{   
	/// <summary>
	/// Subclass of M9430xPretestBase. UserRun relies on the inherited mDrivingData, mSubTests,
	/// sTempPrintResults, mPADB_str_count, AbortRequested, checkFlagsAndPause and StorePADB.
	/// </summary>
	[CalTestAlgorithmAttribute(221, "DCGainCompression", OperationTypeEnum.NonVerification, OperationRecoverTypeEnum.AlwaysReset)]
	[System.ComponentModel.DesignerCategory("Code")]
	internal class DCGainCompression : M9430xPretestBase
	{
        #region attribtues

        /// <summary>
        /// latchValues takes its length from latchList, so both arrays are empty as declared.
        /// Static initializers run in textual order, so latchList must stay above latchValues or
        /// reading its Length would throw.
        /// </summary>
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];

        [Resource(ResourceKind.PSA, "PSA")]
        protected M9430xDutDriver mPSA;// By convention we give monitoring drivers lower-case "m"

        /// <summary>
        /// Bound in UserSetup. mMSG drives the higher, stepped tone and mMSG2 the fixed lower tone.
        /// </summary>
        protected M9430xDutDriver mMSG;
        protected M9430xDutDriver mMSG2;
        protected M9430xDutDriver mRFSWITCH;

        /// <summary>
        /// Created in UserSetup and closed in UserCleanup. UserRun initialises it at the start of
        /// each pass, then sets its attenuator switches and input frequency for each row.
        /// </summary>
        protected Register_Analyzer mDCboard;

        #endregion attribtues

        #region constructors
        public DCGainCompression()
            : base()
        {
        }

        public DCGainCompression(IContainer container)
            : base(container)
        {
        }
        #endregion constructors

        /// <summary>
        /// Must complete before UserRun, which reads every driver field and the driving data set
        /// here.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            mPSA =(M9430xDutDriver) SubmoduleService.GetSubmodule(this, "PSA", typeof(M9430xDutDriver), true);
            mMSG =(M9430xDutDriver) SubmoduleService.GetSubmodule(this, "MSG", typeof(M9430xDutDriver), true);
            mMSG2 =(M9430xDutDriver) SubmoduleService.GetSubmodule(this, "MSG2", typeof(M9430xDutDriver), true);
            // The switch unit is looked up under the name "34980A" and held as mRFSWITCH.
            // autoswitchchannel sends its route commands to it.
            mRFSWITCH =(M9430xDutDriver) SubmoduleService.GetSubmodule(this, "34980A", typeof(M9430xDutDriver), true);
            mDCboard = new Register_Analyzer();
            // The path is under the configured working directory. Each key returned by
            // GetKeyDataList becomes one subtest row in UserRun.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCGainCompression.csv");
            mSubTests= mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// *RST returns both generators to their default state before their drivers are disposed.
        /// The analyzer and switch unit are disposed without a reset.
        /// </summary>
        protected override void UserCleanup()
        {
            mMSG.WriteDevice("*RST");
            mMSG2.WriteDevice("*RST");
            mPSA.Dispose();
            mMSG.Dispose();
            mMSG2.Dispose();
            mRFSWITCH.Dispose();
          
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// Picks one row of the switch table from the lower-tone frequency in MHz and closes that
        /// row's six channels in column order. Each band includes its upper edge, so 15 maps to row
        /// 0 and 15.01 to row 1. Zero and negative values use row 0, and anything above 3000,
        /// including above 6000, uses row 9. The method sends only close commands, no open command.
        /// </summary>
        public void autoswitchchannel(double inputfreq)
        {
            int rownum = 0;
            // Rows that route through fewer than six channels repeat their last channel, so the
            // same close command is sent more than once.
            string[,] switchmatrix = new string[10, 6] 
            {{"1101","2301","2101","2201","2401","1201"},  // 0-15 MHz  5dB_PMSE300_port
             {"1101","2301","2102","2202","2401","1201"},  // 15-25 MHz 5dB_PMSE300_port
             {"1101","2301","2103","2203","2401","1201"},  // 25-50 MHz 5dB_PMSE300_port
             {"1101","2301","2104","2204","2401","1201"},  // 50-100 MHz 5dB_PMSE300_port
             {"1101","2302","2402","1201","1201","1201"},  // 100-200 MHz (15dB_port)
             {"1101","2303","2403","1201","1201","1201"},  // 200-400 MHz (15dB_port)
             {"1101","2304","2404","1201","1201","1201"},  // 400-800 MHz (15dB_port)
             {"1102","3102","4101","4201","3202","1202"},  // 800-1500 MHz (5dB_MILMXG16_port)
             {"1102","3102","4102","4202","3202","1202"},  // 1500-3000 MHz (5dB_MILMXG16_port)
             {"1102","3101","3201","1202","1202","1202"}  // 3000-6000 MHz (no_8491A_OPT8_port)
            };
            if (inputfreq <= 15)
                rownum = 0;
            else if (inputfreq > 15 && inputfreq <= 25)
                rownum = 1;
            else if (inputfreq > 25 && inputfreq <= 50)
                rownum = 2;
            else if (inputfreq > 50 && inputfreq <= 100)
                rownum = 3;
            else if (inputfreq > 100 && inputfreq <= 200)
                rownum = 4;
            else if (inputfreq > 200 && inputfreq <= 400)
                rownum = 5;
            else if (inputfreq > 400 && inputfreq <= 800)
                rownum = 6;
            else if (inputfreq > 800 && inputfreq <= 1500)
                rownum = 7;
            else if (inputfreq > 1500 && inputfreq <= 3000)
                rownum = 8;
            else if (inputfreq > 3000 && inputfreq <= 6000)
                rownum = 9;
            else
                rownum = 9;
            int colnum;
            string cmdStr;

            // GetLength(1) is 6, so six commands go out. For example, row 4 sends (@1101),
            // (@2302), (@2402), then (@1201) three times.
            for (colnum = 0; colnum < switchmatrix.GetLength(1); colnum++)
            {
                cmdStr = string.Format("ROUTe:CLOSe (@{0})", switchmatrix[rownum, colnum]);
                mRFSWITCH.WriteDevice(cmdStr); 
            }
        }
        /// <summary>
        /// The outer loop repeats the whole pass while checkFlagsAndPause sets testRepeat. The
        /// inner loop repeats one row while it sets condRepeat. The outcome becomes Fail on any
        /// out-of-limit row and Aborted when an abort is requested.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {  
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;

            int loop;
            string line;
            string message;
            int PA;
            double offsetFreq;
            double lowInputFreq;
            double lowInputLevel;
            double PA500nominalLevel;
            double lowCableLoss;
            bool switchOperation = false;
            double compensateValue;
            
            int OperNum = this.OperationNumber;
            
            string cmdStr = "";

            int[] PA500 = new int[7];
            double LLLimit,ULLimit;
            string returnStr="";
            double step;
            double PNValue;
            double checkParameter;
            double cableLoss;
            double stepLimit;
            double TPL;
            PrimaryOutcome PrimaryResult = PrimaryOutcome.Pass;
           stepLimit = 0.05;
            do
            {
               // Reset at the top of each pass so a repeated pass is judged only on its own rows.
               PrimaryResult =  PrimaryOutcome.Pass;
                //Reset loop control flags
                testRepeat = false;
                loop = 0;

                // Analyzer setup is external reference, 300 MHz center, 1 kHz span, 100 Hz RBW, 10
                // dBm reference level and single sweep. Each *OPC? is followed by ReadDevice,
                // which blocks until the instrument answers and keeps the command sequence in
                // step.
                mPSA.WriteDevice(":SYSTem:PRESet"); // preset 
                mPSA.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.WriteDevice(":SENSe:FREQuency:Span 1 kHz");
                mPSA.WriteDevice(":SENSe:BANDwidth:RESolution 100  Hz");
                mPSA.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                mPSA.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.WriteDevice("*OPC?");
                mPSA.ReadDevice();

                // Both generators are reset with RF off, so neither tone is applied until a row
                // turns one on.
                mMSG.WriteDevice("*RST");
                mMSG.WriteDevice(":OUTPut:STATe OFF");
                mMSG.WriteDevice("*OPC?");
                mMSG.ReadDevice();

                mMSG2.WriteDevice("*RST");
                mMSG2.WriteDevice(":OUTPut:STATe OFF");
                mMSG2.WriteDevice("*OPC?");
                mMSG2.ReadDevice();
                // The board is set to its reference state once per pass, before any row changes
                // its attenuator switches or frequency.
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();
               
               
                line = string.Format("DCGainCompression");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.PerInstrument, line);
                
                // Header columns are 10 characters wide to line up with the per-row line built
                // later with the same widths.
                line = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                    "PA", "MSG","Offset", "Compression", "LowSignal", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.PerInstrument, line);
                line = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                    "Status", "Freq", "Freq", "Point", "Level","");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.PerInstrument, line);
                line = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                    "O/1", "(MHz)","(MHz)", "(dB)", "(dBm) ", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.PerInstrument, line);
                line = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                   "","----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.PerInstrument, line);


                for (loop = 0; loop < mSubTests.Count; loop++)
                {
                    // retrieve Driving data from .csv file
                    mDrivingData.GetData(mSubTests[loop].ToString(), "PA", out PA);
                    // Column names must match the CSV headers exactly, including spaces and
                    // bracketed units such as "LowerSignal Cable Loss(dB)".
                    mDrivingData.GetData(mSubTests[loop].ToString(), "LowerSignalFreq(MHz)", out lowInputFreq);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "LowerSignalInputLevel(dBm)", out lowInputLevel);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "HigherSignalOffset(MHz)", out offsetFreq);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "LowerSignal Cable Loss(dB)", out lowCableLoss);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "HigherSignal Cable Loss(dB)", out cableLoss);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "CompressionPoint(dB)", out TPL);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "AdjustLevelStart(dBm)", out PNValue);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "LL(dBm)", out LLLimit);
                    mDrivingData.GetData(mSubTests[loop].ToString(), "UL(dBm)", out ULLimit);

                    // Once testRepeat is set, the remaining rows are skipped so the outer loop
                    // restarts. After an abort, rows not yet begun are skipped too.
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            // Routing depends on the lower-tone frequency only; the higher tone's
                            // offset does not change the band.
                            autoswitchchannel(lowInputFreq);
                            // PA 1 uses switch position 0 and a 5 dBm ceiling on the stepped
                            // source level. Any other PA value uses position 1 and a 15 dBm
                            // ceiling.
                            if (PA == 1)
                            {
                                checkParameter = 5;
                                mDCboard.SW_1_Num = 0;
                                mDCboard.SW_2_Num = 0;
                                mDCboard.RfAtten_Write();
                            }
                            else
                            {
                                checkParameter = 15;
                                mDCboard.SW_1_Num = 1;
                                mDCboard.SW_2_Num = 1;
                                mDCboard.RfAtten_Write();
                            }
                            if (TPL > 0.5)
                            {
                                step = 0.05;
                            }
                            else
                            {
                                step = 0.02;
                            }
                            

                               

                            
                            // The higher-tone source stays off while the reference is taken on the
                            // lower tone alone.
                            mMSG.WriteDevice(":OUTPut:STATe OFF");
                            
                            cmdStr = string.Format(":SOURce:FREQuency:CW {0} MHz", lowInputFreq);
                            mMSG2.WriteDevice(cmdStr);
                            // The set power adds the lower-signal cable loss, so -20 dBm with 2 dB
                            // loss is sent as -18 dBm.
                            cmdStr = string.Format(":SOURce:POWer:AMPLitude {0} dBm", lowInputLevel + lowCableLoss);
                            mMSG2.WriteDevice(cmdStr);
                            mMSG2.WriteDevice(":OUTPut:STATe ON");
                            mMSG2.WriteDevice("*OPC?");
                            mMSG2.ReadDevice();
                            // The board gets the same lower-tone frequency, so its VCO and channel
                            // switch follow the row. A 10 ms pause follows before the analyzer
                            // sweeps.
                            mDCboard.inputfreq = (decimal)lowInputFreq;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);

                            // Five-sweep average, peak marker, then delta mode, so the lower tone
                            // alone becomes the reference for the later marker readings.
                            mPSA.WriteDevice(":SENSe:AVERage:COUNt 5");
                            mPSA.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.WriteDevice(":INITiate:IMMediate");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            
                            mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice("CALC:MARK1:MODE DELT");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":SENSe:AVERage:STATe OFF");

                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();

                            // The higher tone is placed offsetFreq above the lower tone at -80 dBm
                            // before its output is enabled. The 500 ms pause comes before delta
                            // mode is set again.
                            cmdStr = string.Format(":SOURce:FREQuency:CW {0} MHz", lowInputFreq + offsetFreq);
                            mMSG.WriteDevice(cmdStr);
                            cmdStr = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -80);
                            mMSG.WriteDevice(cmdStr);
                            mMSG.WriteDevice("*OPC?");
                            mMSG.ReadDevice();


                            System.Threading.Thread.Sleep(500);

                            mPSA.WriteDevice("CALC:MARK1:MODE DELT");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mMSG.WriteDevice(":OUTPut:STATe ON");
                            mMSG.WriteDevice("*OPC?");
                            mMSG.ReadDevice();
                            // Both values are cleared before the coarse search, so its loop runs
                            // at least once when TPL is positive. With TPL 0 or less the loop body
                            // never runs.
                            compensateValue = 0;
                            switchOperation = false;
                            PA500nominalLevel = PNValue;
                            // Raises the source 1 dB per pass until the delta reading reaches
                            // ±TPL. For example, with start -10 and TPL 1, readings stay within ±1
                            // from -9 to -4 and reach -1.2 at -3, so the loop exits with the level
                            // at -3.
                            while (compensateValue > -TPL && compensateValue < TPL)
                            {

                                PA500nominalLevel = PA500nominalLevel + 1;
                                cmdStr = string.Format(":SOURce:POWer:AMPLitude {0} dBm", PA500nominalLevel);
                                mMSG.WriteDevice(cmdStr);
                                mMSG.WriteDevice("*OPC?");
                                mMSG.ReadDevice();

                                mPSA.WriteDevice(":SENSe:AVERage:STATe ON");
                                mPSA.WriteDevice(":INITiate:IMMediate");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();

                                mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                                returnStr = mPSA.ReadDevice();
                                compensateValue = Convert.ToDouble(returnStr);
                                mPSA.WriteDevice(":SENSe:AVERage:STATe OFF");
                                mPSA.WriteDevice("*OPC?");
                                mPSA.ReadDevice();
                                // The ceiling check comes after the measurement, so the source has
                                // already been driven one step above it. For example, with PA 1
                                // and start 0, readings are taken at 1 to 5. At 6 the check finds
                                // 6 > 5, sets switchOperation and leaves the level at 5.
                                if (PA500nominalLevel > checkParameter)
                                {
                                    switchOperation = true;
                                    PA500nominalLevel = PA500nominalLevel - 1;
                                    break;
                                }
                            }

                            // switchOperation is cleared before each coarse search and set only
                            // in the coarse loop. Only a measurement that hits the ceiling skips
                            // the fine search.
                            if (!switchOperation)
                            {
                                // The fine search restarts one coarse step back and rises 0.1 dB
                                // at a time. Continuing the example, -3 becomes -4, then -3.9,
                                // -3.8 and so on. If the delta first reaches ±1 at -3.4, the loop
                                // exits there.
                                PA500nominalLevel = PA500nominalLevel - 1;
                                compensateValue = 0;
                                while (compensateValue > -TPL && compensateValue < TPL)
                                {
                                    PA500nominalLevel = PA500nominalLevel + 0.1;
                                    cmdStr = string.Format(":SOURce:POWer:AMPLitude {0} dBm", PA500nominalLevel);
                                    mMSG.WriteDevice(cmdStr);
                                    mMSG.WriteDevice("*OPC?");
                                    mMSG.ReadDevice();

                                    mPSA.WriteDevice(":SENSe:AVERage:STATe ON");
                                    mPSA.WriteDevice(":INITiate:IMMediate");
                                    mPSA.WriteDevice("*OPC?");
                                    mPSA.ReadDevice();

                                    mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                    mPSA.WriteDevice("*OPC?");
                                    mPSA.ReadDevice();
                                    mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                                    returnStr = mPSA.ReadDevice();
                                    compensateValue = Convert.ToDouble(returnStr);
                                    mPSA.WriteDevice(":SENSe:AVERage:STATe OFF");
                                    mPSA.WriteDevice("*OPC?");
                                    mPSA.ReadDevice();

                                   
                                    // Unlike the coarse loop, this check compares the marker
                                    // reading, not the source level, with checkParameter.
                                    if (compensateValue > checkParameter)
                                    {
                                        break;
                                    }

                                }
                                // Steps back to the last level whose reading stayed inside ±TPL,
                                // so -3.4 becomes -3.5. With TPL 0 or less neither loop runs and
                                // the level ends at AdjustLevelStart - 1.1. Repeated 0.1 additions
                                // are inexact in floating point, which is why the result is logged
                                // to three decimals.
                                PA500nominalLevel = PA500nominalLevel - 0.1;
                            }
                            

                            // The row prefix logs the CSV inputs, and the result and limits are
                            // appended after the bar.
                            line = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ",
                                PA, lowInputFreq, offsetFreq,TPL, lowInputLevel);
                            // The result is the final source level minus the higher-signal cable
                            // loss. For example, -3.5 dBm with 1.5 dB loss gives -5 dBm, which is
                            // then tested inclusively against LL and UL.
                            compensateValue = PA500nominalLevel - cableLoss;
                            if ((compensateValue >= LLLimit) && (compensateValue <= ULLimit))
                            {
                                message = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ",
                                line, compensateValue, LLLimit, ULLimit);
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.PerInstrument, message);
                            }
                            else
                            {
                                message = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL",
                                line, compensateValue, LLLimit, ULLimit);
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.PerInstrument, message);
                                PrimaryResult = PrimaryOutcome.Fail;
                            }
                            // Each row result, repeats included, takes the next slot of the
                            // inherited buffer. The buffer needs room for every logged row plus
                            // the closing marker, or indexing throws.
                            sTempPrintResults[mPADB_str_count] = message;
                            mPADB_str_count += 1;
                            // Passes the row index and result. The outputs decide whether this row
                            // repeats (condRepeat) or the whole pass restarts (testRepeat).
                            checkFlagsAndPause(loop, compensateValue, "", out condRepeat, out testRepeat, out abortFlag);
                            // An abort only marks the outcome; the current row still repeats if
                            // condRepeat is set.
                            if (AbortRequested)
                                PrimaryResult = PrimaryOutcome.Aborted;
                        } while (condRepeat);
                    }
                }  
            } while (testRepeat);
            // The marker goes after the last stored line. StorePADB then receives the DC
            // configuration type, the test name and the current local time as text.
            sTempPrintResults[mPADB_str_count] = "PADB STOP";
            StorePADB(Convert.ToInt16(M9430xPretestBase.ePADBConfigType.DC_PADB_Config),
                "DCGainCompression", 
                DateTime.Now.ToString());
            return PrimaryResult;
        }
	}



}
