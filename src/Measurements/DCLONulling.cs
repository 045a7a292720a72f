/*
 * Measures the peak power a spectrum analyzer sees while a downconverter board, driven through
 * Register_Analyzer, is tuned to each CSV row's LO2 frequency, first without and then with an LO
 * nulling alignment. UserSetup binds the analyzer, hands it to the InstrumentOperate helper and
 * loads the CSV row keys. UserRun presets the analyzer, initializes the board and walks the rows
 * twice. The first pass measures the rows not flagged for nulling. The second pass, for flagged
 * rows, searches ATT2 until the ABUS voltage sits in the row's window, then runs LoNullingCal's
 * alignment. Each row's power is checked against LL/UL and reported, and a repeat request reruns
 * everything from the preset.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.NewCalibration.Receiver;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.DCLOnullingNewCalibration.Core.DspLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(214, "DCLONulling", OperationTypeEnum.Both, OperationRecoverTypeEnum.Both)]
    [DesignerCategory("Code")]
    internal class DCLONulling : M9430xPretestBase
    {
        /// <summary>
        /// The framework resolves this field from the "SA" resource; UserSetup also fetches it
        /// explicitly and copies it into PXAoperate.
        /// </summary>
        [Resource(ResourceKind.MXASpecAn, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        protected Register_Analyzer mDCboard;
        private static string[] latchList = new string[] {};
        private static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// NullCal and Module are recreated at the start of every outer pass of UserRun; Module
        /// wraps mDCboard, so it can only be built after the board object exists.
        /// </summary>
        private LoNullingCal NullCal;
        private ReceiverModule Module;
        /// <summary>
        /// Helper passed to SigleFrquencyAlignment; its mPXA field is filled in UserSetup, so
        /// UserRun depends on setup having run first.
        /// </summary>
        private Instrument.InstrumentOperate PXAoperate = new Instrument.InstrumentOperate();

        public DCLONulling(IContainer container)
            : base(container)
        {
        }

        public DCLONulling()
        {
        }

        #region UserSetup
        protected override void UserSetup()
        {
            base.UserSetup();

            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            // Shares the analyzer with the alignment helper so the nulling routine measures on the
            // same instrument as the rest of the test.
            PXAoperate.mPXA = mPSA;
           
            // A new board object per setup; UserRun opens it with Ininitial_Analyzer and
            // UserCleanup closes it.
            mDCboard = new Register_Analyzer();
          
            // Create data source - LO Nulling,DCNoiseFloor Analyzer Measurements
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCLONulling.csv");

            // Get the list of the configurations we will use from the CSV.
            this.mSubTests = mDrivingData.GetKeyDataList();
        }
        #endregion

        #region UserCleanup
        protected override void UserCleanup()
        {
            // Stop sweeping
            mPSA.DirectIOCommands.Clear();
            // Closes the board opened in UserRun before the base cleanup runs.
            mDCboard.Close_Analyzer();
            // Don't forget to call your base class' function!
            base.UserCleanup();
        }
        #endregion

        #region UserRun
        /// <summary>
        /// UserRun method
        /// </summary>
        /// <param name="passParameters">array of passed in variables from the test executive (can be empty if no parameters are defined)</param>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool abortFlag = false;
            bool testRepeat = false;
            int iTestOperation = this.OperationNumber;
            string strCommand, strTmp = null;
            // One-element buffer that SigleFrquencyAlignment fills through ref; element 0 becomes
            // the reported power of a nulled row.
            double[] iAmp = new double[1];
            double MeasPower = 0;
            double freq = 0;
            int i;
            PrimaryOutcome Results_LNL;

            // Update the ProgressBar to match the number of steps we will be doing
            this.SetProgressBarTotalSteps(mSubTests.Count);

            string strMessage = "";

            // Main Test loop - do not exit until all measurements are complete
            // (retest on pause / abort)
            do
            {
                // Start w/ na pass/fail.  We will set this to fail if any measurements fail.
                Results_LNL = PrimaryOutcome.None;
                // Cleared at the top of each pass, so only a repeat requested during this pass
                // starts another one.
                testRepeat = false;

                // init counter
                i = 0;

                // Reset the One-Pass VSA
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                // Locks the analyzer to an external frequency reference before any measurement.
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");//0402
       
                // A 1 MHz span at 300 MHz with 10 kHz resolution bandwidth and a 20 dBm reference
                // level; the later peak search reads the strongest signal inside this window.
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 20 dBm");
                // *OPC? blocks until the preset and settings complete; its reply is read and
                // discarded so it cannot be taken for a later marker reading.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref strTmp);

                // Open DC Board
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                // The hardware flag is set on the line above so it is already in place when the
                // board is initialized and then put into its reference state.
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                // Log a Comment about the Station name
                NullCal = new LoNullingCal();
                // Module wraps the freshly initialized board and is handed to the nulling
                // alignment in the second loop.
                Module = new ReceiverModule(mDCboard);
                
                sStationName = SystemInformation.ComputerName;
                
                strTmp = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);

                // Log a Comment about the test being executed.
                strTmp = string.Format("DCLONulling");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);

                // Log header; the eight left columns are each padded to 10 characters to line up
                // with the result rows.
                strTmp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}{7,-10}| {8}",
                                      "LOnulling", "Freq", "Q_Common", "Q_Offset", "I_Common", "I_Offset", "ATT2", "AbusVoltage", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);
                strTmp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}{7,-10}| {8}",
                                    "On(1)/Off(0)", "(MHz)", "", "", "", "", "", "", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);
                strTmp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}{7,-10}| {8}",
                                    "----", "----", "----", "", "", "", "", "", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strTmp);

                // First loop: every row whose Lonullingswitch is not 1, measured with the nulling
                // switch number set to 1.
                for (i = 0; i < this.mSubTests.Count; i++)
                {

                    // A pending repeat or abort stops the row loop; the outer do-while then reruns
                    // or returns.
                    if (testRepeat || this.AbortRequested) break;


                    do
                    {
                        //get data from csv file

                      mDrivingData.GetData(mSubTests[i].ToString(), "Lonullingswitch", out int NLSwitch);   
                        mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out double Meas);
                        mDrivingData.GetData(mSubTests[i].ToString(), "Freq(MHz)", out double Freq);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out double LL);
                        mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out double UL);

                        if (NLSwitch == 1)
                        {
                            // In a do-while, continue jumps to the condition check. condRepeat
                            // still holds its last value here, so a skipped row loops again if the
                            // previous row asked for a repeat.
                            continue; //nonull
                        }


                        // Meas picks the band: 1400 sets the board input frequency to 100, any
                        // other value to 1700, and the VCO frequency and channel switch are
                        // derived from that.
                        if (Meas == 1400) // BAND0
                        {
                            mDCboard.inputfreq = 100;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();  
                        }
                        else
                        {
                            mDCboard.inputfreq = 1700;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch(); 
                        }

                        // RfAtten_Write applies the switch setting to the board; the 10 ms pause
                        // lets it take effect before LO2 is retuned.
                        mDCboard.SW_2LO_NULLING_Num = 1;
                        mDCboard.RfAtten_Write();
                        Thread.Sleep(10);


                        // LO2 PLL Frequency Set               
                        Register_Analyzer.LO2_PLL_value[0] = (decimal)Freq;              
                       // The LO2 value travels through the static LO2_PLL_value array, so it is
                       // shared by every Register_Analyzer instance.
                       mDCboard.LO2_PLL_Output_set();
                           
                  

                        Thread.Sleep(10);

                        // aliiement frequency
                        double Align_Freq = (Convert.ToDouble(Register_Analyzer.LO2_PLL_value[0]) - Meas) * 1000000;
                        // Triggers a sweep and waits for it through *OPC? before moving marker 1
                        // to the peak and reading its level.
                        mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref strTmp);
                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref strTmp);
                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref strTmp);
                        MeasPower = System.Convert.ToDouble(strTmp);
                        strMessage = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ",
                                0,Freq,0, 0 , 0, 0 );
                      
                        //set test result  
                        if (!(MeasPower >= LL && MeasPower <= UL))
                            Results_LNL = PrimaryOutcome.Failed;

                        strCommand = string.Format("LOnullingSwitch(double);LOfreq(double);Qplusdac(double);Qminusdac(double);Iplusdac(double);Iminusdac(double);AT2(double);ABUS(double)");
                        // Only Freq is real here; the switch, DAC, ATT2 and ABUS fields are
                        // reported as 0 because this pass runs no nulling.
                        strCommand = String.Format("{0};{1};{2};{3};{4};{5};{6};{7}",
                            0, Freq, 0, 0, 0, 0, 0, 0);

                        // CheckLimits decides the status sent to the status service, while
                        // Results_LNL is set from the inclusive LL/UL comparison above.
                        bool bTmp = MiscUtils.CheckLimits(MeasPower, LL, UL);
                        StatusService.UpdateConditionStatus(this, strCommand, MeasPower, LL, UL, bTmp ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                        // condRepeat repeats this row and testRepeat restarts the whole test. This
                        // loop never calls IncrementProgress, so the progress bar advances only in
                        // the nulling loop.
                        checkFlagsAndPause(i, MeasPower, "", out condRepeat, out testRepeat, out abortFlag);

                        if (this.AbortRequested) Results_LNL = PrimaryOutcome.Aborted;
                 
                    } while (condRepeat);
                }

                //Lonulling on data
                for (i = 0; i < this.mSubTests.Count; i++)
                {

                    // Second loop: rows whose Lonullingswitch is not 0 get the ATT2 search and
                    // nulling. A value other than 0 or 1 is therefore handled by both loops.
                    if (testRepeat || this.AbortRequested) break;


                    do
                    {
                        //get data from csv file
                        mDrivingData.GetData(mSubTests[i].ToString(), "Lonullingswitch", out int NLSwitch);
                        mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out double Meas);
                        mDrivingData.GetData(mSubTests[i].ToString(), "Freq(MHz)", out double Freq);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LonullingLL", out double DACLL);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LonullingUL", out double DACUL);
                        mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out double LL);
                        mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out double UL);

                        if (NLSwitch == 0)                       
                            continue; //nonull

                        // BandSet
                        if (Meas == 1400) // BAND0
                        {
                            mDCboard.inputfreq = 100;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();                            
                        }
                        else 
                        {
                            mDCboard.inputfreq = 1700;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();                            
                        }

                        // Switch number 0 is used during nulling, against 1 in the first loop; it
                        // is set back to 1 after the alignment.
                        mDCboard.SW_2LO_NULLING_Num = 0;
                        mDCboard.RfAtten_Write();
                        Thread.Sleep(10);

                        // LO2 PLL Frequency Set
                        Register_Analyzer.LO2_PLL_value[0] = (decimal)Freq;
                        mDCboard.LO2_PLL_Output_set();
                        Thread.Sleep(10);

                        // aliiement frequency
                        double Align_Freq = (Convert.ToDouble(Register_Analyzer.LO2_PLL_value[0]) - Meas) * 1000000;

                        // Read ABUS Voltage
                        Register_Analyzer.ABUS_Select = 37;
                        // Short pause after selecting the ABUS input before the first voltage
                        // read.
                        Thread.Sleep(2);
                        double VoltageRead = mDCboard.ABUS_Read_Voltage();
                        Thread.Sleep(2);

                        // judge the ABUS Voltage 
                        double upper = 31.5, lower = 0, iteration = 30;
                   
                        // Binary search on ATT2 between 0 and 31.5 in 0.5 steps until the voltage
                        // lies in [LonullingLL, LonullingUL]. A low reading moves upper just below
                        // the current AT2, and a high one moves lower just above it. iteration
                        // starts at 30 and is decremented first, so the 30th pass throws after 29
                        // adjustments. If upper drops below lower, the loop ends and nulling goes
                        // on with the current AT2.
                        while ((VoltageRead < DACLL) || (VoltageRead > DACUL))
                        { 
                            iteration--;

                            // Max Number 
                            if (iteration == 0)
                            {
                                Results_LNL = PrimaryOutcome.Failed;
                                strTmp = string.Format(" LO2 frequency {0} can't be adjusted to required level {1}-{2} V",
                                         (double)Register_Analyzer.LO2_PLL_value[0], DACLL, DACUL);                               
                                throw new System.Exception(strTmp);
                            }

                            //EndLoop
                            if (upper < lower) break;

                            // ATT2 Search
                            if (VoltageRead < DACLL) upper = mDCboard.AT2 - 0.5; else lower = mDCboard.AT2 + 0.5;
                            // The cast binds to (upper + lower), and *2 then /2.0 cancel, so AT2
                            // becomes the truncated sum halved. Lower 10.5 and upper 31.5 give
                            // 42/2 = 21; then upper 20.5 and lower 10.5 give 31/2 = 15.5.
                            mDCboard.AT2 = (int)(upper + lower) * 2 / 2.0 / 2.0;

                            // ATT2 out of range
                            if (mDCboard.AT2 < 0 || mDCboard.AT2 > 31.5)
                            {
                                Results_LNL = PrimaryOutcome.Failed;
                                strTmp = string.Format(" LO2 frequency {0} can't be adjusted to required level {1}-{2} V",
                                         (double)Register_Analyzer.LO2_PLL_value[0], DACLL, DACUL);
                                throw new System.Exception(strTmp); 
                            }
                            // RfControl_Write pushes the new AT2 to the board; the 10 ms pause
                            // comes before the new readings.
                            mDCboard.RfControl_Write();
                            Thread.Sleep(10);

                            // Read ABUS Voltage
                            double SumVoltage = 0;
                            // Averages five reads taken 2 ms apart; the mean decides the next
                            // search step.
                            for (int j = 0; j < 5; j++)
                            {
                                SumVoltage = mDCboard.ABUS_Read_Voltage() + SumVoltage;
                                Thread.Sleep(2);
                            }
                            VoltageRead = SumVoltage / 5;
                           
                            // Passes 1 instead of a measurement; the condRepeat it sets is
                            // overwritten by the call after the limit check.
                            checkFlagsAndPause(i, 1, "", out condRepeat, out testRepeat, out abortFlag);

                            if (this.AbortRequested) Results_LNL = PrimaryOutcome.Aborted;

                        }


                        // AT2Calibratedflag stays false while the alignment runs and is set to
                        // true once it returns.
                        mDCboard.AT2Calibratedflag = false;
                        try
                        {
                            // The nulling data file is read again for every nulled row; any
                            // failure is rethrown as an exception naming the file.
                            NullCal.ReadDataFromFile(ConfigurationService.WorkingDirectory + "\\csv\\LONullingData.dat");
                        }
                        catch
                        {
                            throw new System.Exception("Can't open LONullingData.dat");
                            
                        }
                        
                        // Band 0 for Meas 1400 and band 1 otherwise, matching the input frequency
                        // chosen above.
                        int Band = (Meas == 1400) ? 0 : 1;

                        // Align_Freq is the LO2 value minus Meas, converted from MHz to Hz. If the
                        // LO2 value is still Freq 1700 and Meas is 1400, it is 300 MHz, or 3e8.
                        Complex LOIIQQ = NullCal.SigleFrquencyAlignment(Module, PXAoperate, Band, Align_Freq, ref iAmp);
                        MeasPower = iAmp[0];
                        // Fixed values reported in the third and fifth condition fields, next to
                        // the truncated parts of the alignment result.
                        double iamp = 43614;
                        double qamp = 43614;
                        // The imaginary and real parts are truncated toward zero for reporting.
                        int im = (int)LOIIQQ.im;
                        int re = (int)LOIIQQ.re;

                        mDCboard.AT2Calibratedflag = true;
                        mDCboard.SW_2LO_NULLING_Num = 1;
                        mDCboard.RfAtten_Write();
                        Thread.Sleep(10);

                        strMessage = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ",
                           Freq, iamp, im, qamp, re);


                        //set test result  
                        if (!(MeasPower >= LL && MeasPower <= UL))
                            Results_LNL = PrimaryOutcome.Failed;


                        strCommand = string.Format("LOnullingSwitch(double);LOfreq(double);Qplusdac(double);Qminusdac(double);Iplusdac(double);Iminusdac(double);AT2(double);ABUS(double)");
                        // {7:F2} prints the averaged ABUS voltage with two decimals; AT2 holds the
                        // value the search ended on.
                        strCommand = String.Format("{0};{1};{2};{3};{4};{5};{6};{7:F2}",
                            1, Freq, iamp, im, qamp, re, mDCboard.AT2, VoltageRead);


                        bool bTmp = MiscUtils.CheckLimits(MeasPower, LL, UL);
                        StatusService.UpdateConditionStatus(this, strCommand, MeasPower, LL, UL, bTmp ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                        // Progress advances once per nulled row.
                        IncrementProgress();
                        checkFlagsAndPause(i, MeasPower, "", out condRepeat, out testRepeat, out abortFlag);

                        if (this.AbortRequested) Results_LNL = PrimaryOutcome.Aborted;
                 
                    } while (condRepeat);
                }
            } while (testRepeat);

            // Done!
            return Results_LNL;
        }

        #endregion

    }
}
