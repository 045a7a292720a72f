/*
 * Measures each band row of a CSV file by driving two RF sources into the board handled by
 * Register_Analyzer and reading the result on a spectrum analyzer, with a switch instrument
 * routing the signal path. UserSetup binds the instruments, creates the board object and loads the
 * row keys. For each row, UserRun then routes the switch from the SG1 frequency and levels SG2 to
 * within 0.5 dB of SG1 at the analyzer. With both sources on, it reads the tone and the spur at 2
 * × SG2 − SG1 and derives an intercept value from them. Each row is measured twice, the second
 * time with the two frequencies exchanged, and each result is checked against the row's limits and
 * reported. UserCleanup presets or resets every instrument, disposes the switch and closes the
 * board, so it relies on UserSetup having assigned all of them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone; 
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Modulator;
using Agilent.NPIM943X.Downconverter;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(219,
        "DCTOIFilter")]
    [DesignerCategoryAttribute("Code")]


    internal class DCTOIFilter : M9430xPretestBase
    {
        /// <summary>
        /// The resource key "SA" matches the key UserSetup passes to SubmoduleService.GetSubmodule,
        /// which overwrites this field with the submodule it returns; the same pairing holds for
        /// SG, SG2 and 34980A below.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "SA")]
        protected Agilent.Etms.Drivers.Interfaces.IMXASpectrumAnalyzer mPSA;
        [ResourceAttribute(ResourceKind.Instrument, "SG")]
        protected Agilent.Etms.Drivers.Interfaces.IMXGRfSource mMSG;
        /// <summary>
        /// Second RF source; UserRun levels its tone to match the first source's tone at the
        /// analyzer before every spur reading.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "SG2")]
        protected Agilent.Etms.Drivers.Interfaces.IMXGRfSource mMSG2;
        /// <summary>
        /// Held as the base instrument type and used only for raw writes; UserCleanup casts it to
        /// StandAloneVisaInstrumentBase to dispose it, and that cast throws InvalidCastException if
        /// the resolved submodule is of another type.
        /// </summary>
        [ResourceAttribute(ResourceKind.Instrument, "34980A")]
        protected Agilent.Etms.Drivers.InstrumentBase mRFSWITCH;
        /// <summary>
        /// Created in UserSetup, reinitialized at the start of each outer pass of UserRun, retuned
        /// through inputfreq before each analyzer reading, and closed in UserCleanup.
        /// </summary>
        protected Register_Analyzer mDCboard;
        private static string[] latchList = new string[] { };
        /// <summary>
        /// Static field initializers run in textual order, so latchList has to stay declared before
        /// latchValues, whose length is taken from it; with the empty list both arrays have length
        /// 0.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
        /// <summary>
        /// Both constructors only chain to the base class; instruments and driving data are bound
        /// later in UserSetup.
        /// </summary>
        public DCTOIFilter(IContainer container) : base(container) { }
        public DCTOIFilter() : base() { }
        protected override void UserSetup() //UserSetup() replaces Setup() in MCC pretest style
        {
            base.UserSetup();
            // UserRun blocks on the analyzer's *OPC? replies after each sweep, including a
            // 10-trace averaged sweep at 100 Hz resolution bandwidth, so those reads run under the
            // timeout set below.
            mPSA = (Agilent.Etms.Drivers.Interfaces.IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mMSG2 = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG2", typeof(IMXGRfSource), true);
            // Set timeout to 1 min
            mPSA.DirectIOCommands.TimeOutmSec = 60000.0;
            mRFSWITCH = (InstrumentBase)SubmoduleService.GetSubmodule(this, "34980A", typeof(InstrumentBase), true);
            // A new board object is created on every setup but is not opened here; UserRun calls
            // Ininitial_Analyzer on it at the start of each outer pass.
            mDCboard = new Register_Analyzer();
            // Rows come from csv\DCTOIFilter.csv under the working directory; each key in
            // mSubTests names one row, and UserRun reads that row's columns by header text, so the
            // header strings used there have to stay in step with the file.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCTOIFilter.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }
        /// <summary>
        /// Closes the six switch channels listed in the table row chosen by inputfreq, given in MHz
        /// as UserRun passes the SG1 frequency; channels are only closed here, never opened.
        /// Example: 120 MHz falls in (100, 200], row 4, so ROUTe:CLOSe is sent for 1101, 2302, 2402
        /// and then 1201 three times.
        /// </summary>
        public void autoswitchchannel(double inputfreq)
        {
            // Each row lists the channels for one frequency band; rows with fewer distinct
            // channels repeat their last one to fill six columns, so every row still yields six
            // commands.
            string[,] arrayswitch=new string[10,6] { {"1101","2301","2101","2201","2401","1201"},
                                                   {"1101","2301","2102","2202","2401","1201"},
                                                   {"1101","2301","2103","2203","2401","1201"},
                                                   {"1101","2301","2104","2204","2401","1201"},
                                                   {"1101","2302","2402","1201","1201","1201"},
                                                   {"1101","2303","2403","1201","1201","1201"},
                                                   {"1101","2304","2404","1201","1201","1201"},
                                                   {"1102","3102","4101","4201","3202","1202"},
                                                   {"1102","3102","4102","4202","3202","1202"},
                                                   {"1102","3101","3201","1202","1202","1202"} };
            int ichnnelinputrow;
            string sSCPI;
            // Band edges are upper-inclusive: 15 selects row 0 and 15.001 selects row 1. Zero or
            // negative values give row 0, and anything above 3000, including values beyond 6000
            // and NaN (which fails every comparison), gives row 9.
            if (inputfreq <= 15)  ichnnelinputrow = 0;
            else if (inputfreq > 15 && inputfreq <= 25) ichnnelinputrow = 1;
            else if (inputfreq > 25 && inputfreq <= 50) ichnnelinputrow = 2;
            else if (inputfreq > 50 && inputfreq <= 100) ichnnelinputrow = 3;
            else if (inputfreq > 100 && inputfreq <= 200) ichnnelinputrow = 4;
            else if (inputfreq > 200 && inputfreq <= 400) ichnnelinputrow = 5;
            else if (inputfreq > 400 && inputfreq <= 800) ichnnelinputrow = 6;
            else if (inputfreq > 800 && inputfreq <= 1500) ichnnelinputrow = 7;
            else if (inputfreq > 1500 && inputfreq <= 3000) ichnnelinputrow = 8;
            else if (inputfreq > 3000 && inputfreq <= 6000) ichnnelinputrow = 9;
            else ichnnelinputrow = 9;
            // GetLength(1) is the column count, 6, so one write per column goes out in table
            // order.
            for (int i=0;i<arrayswitch.GetLength(1);i++)
            {
                sSCPI = string.Format("ROUTe:CLOSe (@{0})", arrayswitch[ichnnelinputrow, i]);
                mRFSWITCH.WriteDevice(sSCPI);
            }
        }
        /// <summary>
        /// Runs even on abort, per the note below, so it assumes UserSetup assigned the four
        /// instruments and the board; a null field throws here before base.UserCleanup is reached.
        /// </summary>
        protected override void UserCleanup()
        {
            // Put any specific cleanup code you want here that should run even if the test will be aborted.
            mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
            // The analyzer is put back in SA mode before the preset, the sources get *RST, and
            // Clear is called on each direct-I/O session after its last write.
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mMSG.DirectIOCommands.Clear();
            mMSG2.DirectIOCommands.WriteDevice("*RST");
            mMSG2.DirectIOCommands.Clear();
            ((StandAloneVisaInstrumentBase)mRFSWITCH).Dispose();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }
        /// <summary>
        /// Runs every band row in the CSV and returns Pass, Refailed or AbortFramework. The outer
        /// do-while restarts the whole band list, with instruments and board reinitialized, as long
        /// as checkFlagsAndPause leaves testRepeat set. The inner do-while repeats the current row
        /// as long as condRepeat is set. Only a Pass or Refailed outcome from the final
        /// pass of the outer loop is returned, because each restart resets testoutcome to Pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat;
            bool condRepeat = false;
            bool abortFlag = false;
            int indexid, iStep = OperationNumber;
            string MSG, MeasurementName;
            string sMessage = null;
            string sResult;
            int[] PAstatus = new int[7];
            PrimaryOutcome testoutcome;
            double sg1frequency, sg2frequency;
            string scondition;
            double Meas_INL, Meas_INT, Meas_PSA, Meas_Spur;
            string SCPIcmd7;
            double Testinputfreq, _Aux_In, _TestLimit_L, _TestLimit_U;
            int el;
            // The progress bar total is the number of CSV rows.
            SetProgressBarTotalSteps(mSubTests.Count);

            do
            {
                // The outcome is reset on every pass, so a restart discards fails from earlier
                // passes; within a pass a fail sets Refailed, and an AbortRequested check after
                // each half of a row's measurement sets AbortFramework.
                testoutcome = PrimaryOutcome.Pass;
                // Cleared here so every row of the new pass is measured until checkFlagsAndPause
                // sets it again.
                testRepeat = false;
                indexid = 0;
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 10 kHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 100  Hz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                // Continuous sweep is turned off so that each later :INITiate:IMMediate followed
                // by *OPC? gives exactly one completed sweep before the marker is read.
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // Writing *OPC? and reading its reply blocks until the instrument has finished the
                // commands sent before it; the reply left in sMessage is not used. The same pair
                // follows many settings in this method.
                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                // Both sources are reset with output off, so no tone reaches the board until a row
                // turns one on.
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe OFF");
                mMSG.DirectIOCommands.WriteDevice(@"*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref sMessage);
                mMSG2.DirectIOCommands.WriteDevice("*RST");
                mMSG2.DirectIOCommands.WriteDevice(":OUTPut:STATe OFF");
                mMSG2.DirectIOCommands.WriteDevice(@"*OPC?");
                mMSG2.DirectIOCommands.ReadDevice(ref sMessage);
                // The hardware flag and board version are set before Ininitial_Analyzer and
                // ReferenceStateSet; IsBealge22HW also decides the analyzer center frequency for
                // each row.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();
                MSG = string.Format("DCTOI", indexid);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, MSG);
                // Header lines use 10-character left-aligned columns, the same layout scondition
                // uses for each measured condition.
                MSG = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "PA", "MSG", "MSG2", "Singal", "Spur", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, MSG);
                MSG = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "Status", "Freq", "Freq", "Level", "Level", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, MSG);
                MSG = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "O/1", "(MHz)", "(MHz)", "(dBm)", "(dBm)", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, MSG);
                MSG = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, MSG);
                // indexid is the row index later passed to checkFlagsAndPause; rows run in the
                // order GetKeyDataList returned them.
                for (indexid = 0; indexid < mSubTests.Count; indexid++)
                {
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "SG1Freq(MHz)", out sg1frequency);
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "SG2Freq(MHz)", out sg2frequency);
                    // Despite the variable name, this is the per-tone input level in dBm: SG1 is
                    // set to it plus the cable loss, SG2 starts at it plus 6 dB, and the intercept
                    // formula is based on it.
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "InputLevel(dBm)", out Testinputfreq);
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "SG1 Cable Loss(dB)", out _Aux_In);
                    // A PA value of 1 sets both board switch numbers to 0; any other value sets
                    // them to 1.
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "PA", out el);
                    // AT3 is read as a double and later cast to uint for the board, which drops
                    // any fraction (7.9 becomes 7).
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "AT3(dB)", out Meas_INL);
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "LL(dBm)", out _TestLimit_L);
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "UL(dBm)", out _TestLimit_U);
                    // MeasurementName holds the band name only until the Band6 check below; the
                    // measurement code then reuses it as the buffer for marker replies.
                    mDrivingData.GetData(mSubTests[indexid].ToString(), "Meas", out MeasurementName);
                    // Only the exact string Band6 sets IsWLAN11ACSpecial, and every other row
                    // clears it, so the flag never carries over between rows.
                    if (MeasurementName == "Band6") mDCboard.IsWLAN11ACSpecial = true;
                    else mDCboard.IsWLAN11ACSpecial = false;
                    double centerfreq;
                    // On the IsBealge22HW board, SG1 frequencies from 600 to 800 MHz inclusive
                    // move the analyzer center to 260 MHz: SG1 at 700 gives 260, at 801 gives 300.
                    // The center stays fixed for every reading in the row while the board is
                    // retuned between readings.
                    if (mDCboard.IsBealge22HW && (sg1frequency >= 600.0 && sg1frequency <= 800.0)) centerfreq = 260.0;
                    else centerfreq = 300.0;
                    SCPIcmd7 = string.Format(":SENSe:FREQuency:CENTer {0} MHz", centerfreq);
                    mPSA.DirectIOCommands.WriteDevice(SCPIcmd7);
                    mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                    mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                    // Rows are skipped once checkFlagsAndPause sets testRepeat or an abort is
                    // requested. The outer loop then decides whether to restart.
                    if (false == testRepeat && !AbortRequested)
                    {
                        // One pass of this loop measures the row twice, first with the CSV
                        // frequencies and then with SG1 and SG2 exchanged.
                        do
                        {
                            // The switch path is chosen from the current SG1 frequency at the
                            // start of each inner pass and is not changed by the frequency swap
                            // later in the pass.
                            autoswitchchannel(sg1frequency);
                            mDCboard.AT3 = (uint)Meas_INL;

                            // RfAtten_Write runs in both branches, after AT3 and both switch
                            // numbers have been assigned.
                            if (el == 1)
                            {
                                mDCboard.SW_1_Num = 0; ;
                                mDCboard.SW_2_Num = 0;
                                mDCboard.RfAtten_Write();
                            }
                            else
                            {
                                mDCboard.SW_1_Num = 1;
                                mDCboard.SW_2_Num = 1;
                                mDCboard.RfAtten_Write();
                            }
                            SCPIcmd7 = string.Format(":SOURce:FREQuency:CW {0} MHz", sg1frequency);
                            mMSG.DirectIOCommands.WriteDevice(SCPIcmd7);
                            // The SG1 level adds the CSV cable loss to the input level; for
                            // example, -10 dBm with a 2 dB loss sets -8 dBm.
                            SCPIcmd7 = string.Format(":SOURce:POWer:AMPLitude {0} dBm", Testinputfreq+_Aux_In);
                            mMSG.DirectIOCommands.WriteDevice(SCPIcmd7);
                            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                            mMSG.DirectIOCommands.WriteDevice(@"*OPC?");
                            mMSG.DirectIOCommands.ReadDevice(ref sMessage);
                            // Each retune assigns inputfreq first, then calls InputFreq_to_VCOfreq
                            // and InputFreq_to_Channelswitch in that order, followed by a 10 ms
                            // sleep before the analyzer sweeps.
                            mDCboard.inputfreq = (decimal)sg1frequency;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);
                            // With only SG1 on, one sweep and a peak search put marker 1 on the
                            // SG1 tone; switching the marker to delta mode makes that tone the
                            // reference, so later marker reads give SG2's level relative to it.
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 20");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE DELT");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            // SG1 is turned off so the next peak search finds only SG2, which
                            // starts 6 dB above the input level.
                            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe OFF");
                            SCPIcmd7 = string.Format(":SOURce:FREQuency:CW {0} MHz", sg2frequency);
                            mMSG2.DirectIOCommands.WriteDevice(SCPIcmd7);
                            SCPIcmd7 = string.Format(":SOURce:POWer:AMPLitude {0} dBm", Testinputfreq + 6.0);
                            mMSG2.DirectIOCommands.WriteDevice(SCPIcmd7);
                            mMSG2.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                            mMSG2.DirectIOCommands.WriteDevice(@"*OPC?");
                            mMSG2.DirectIOCommands.ReadDevice(ref sMessage);
                            mDCboard.inputfreq = (decimal)sg2frequency;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            MeasurementName = Convert.ToString(sMessage);
                            Meas_INT = Convert.ToDouble(MeasurementName);
                            double Meas_INT_temp=(Testinputfreq + 6.0);
                            // Leveling allows at most nine corrections: the counter is decremented
                            // before each one, and reaching 0 on the tenth try throws, so UserRun
                            // ends with the exception instead of an outcome.
                            int adjustcount = 10;
                            while (Math.Abs(Meas_INT) > 0.5)
                            {
                                adjustcount = adjustcount - 1;
                                if (adjustcount == 0)
                                {
                                    throw new Exception("MSG2 can't be adjusted as the same level as MSG");
                                }
                                // Each correction subtracts the measured offset from the last
                                // setting. Starting at -4 dBm, a reading of +1.2 dB sets -5.2 dBm,
                                // and a following reading of -0.3 dB ends the loop.
                                Meas_INT_temp = Meas_INT_temp - Meas_INT;
                                SCPIcmd7 = string.Format(":SOURce:POWer:AMPLitude {0} dBm",  Meas_INT_temp);
                                mMSG2.DirectIOCommands.WriteDevice(SCPIcmd7);
                                mMSG2.DirectIOCommands.WriteDevice(@"*OPC?");
                                mMSG2.DirectIOCommands.ReadDevice(ref sMessage);
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                                MeasurementName = Convert.ToString(sMessage);
                                Meas_INT = Convert.ToDouble(MeasurementName);
                            }
                            // Back in normal marker mode, a fresh sweep reads SG2's absolute level
                            // into Meas_INT; this is the tone level used in the report and in the
                            // intercept formula.
                            mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE POS");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            MeasurementName = Convert.ToString(sMessage);
                            Meas_INT = Convert.ToDouble(MeasurementName);
                            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                            mMSG.DirectIOCommands.WriteDevice(@"*OPC?");
                            mMSG.DirectIOCommands.ReadDevice(ref sMessage);
                            // With SG1 on again, both tones reach the board, which is retuned to
                            // the product frequency 2 × SG2 − SG1; SG1 at 100 MHz and SG2 at 101
                            // MHz give 102 MHz.
                            mDCboard.inputfreq = (decimal)(sg2frequency*2 - sg1frequency);
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);
                            // For the spur reading, the reference level drops to -30 dBm and
                            // averaging over 10 sweeps is turned on; averaging is switched off
                            // right after the read so the next tone sweeps are single traces.
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -30 dBm");
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 20");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 10");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            MeasurementName = Convert.ToString(sMessage);
                            // At this point Meas_PSA holds the raw spur level in dBm.
                            Meas_PSA = Convert.ToDouble(MeasurementName);
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            // scondition is built before Meas_PSA is overwritten, so the logged
                            // columns show the raw spur level.
                            scondition = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", el, sg1frequency, sg2frequency, Meas_INT, Meas_PSA);
                            Meas_Spur = Meas_PSA;
                            // Intercept = input level − (spur − tone) / 2. With an input of -10
                            // dBm, a tone of -12 dBm and a spur of -72 dBm: -10 − (-60) / 2 = 20
                            // dBm. The CSV input level is used here, not the measured tone.
                            Meas_PSA = Testinputfreq - (Meas_PSA - Meas_INT) / 2.0;
                            // Both limits are inclusive. A miss sets Refailed, which only a
                            // restart or an abort outcome replaces within this pass.
                            if (Meas_PSA >= _TestLimit_L && Meas_PSA <= _TestLimit_U)
                            {
                                MSG = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", scondition, Meas_PSA, _TestLimit_L, _TestLimit_U);
                            }
                            else
                            {
                                MSG = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", scondition, Meas_PSA, _TestLimit_L, _TestLimit_U);
                                testoutcome = PrimaryOutcome.Refailed;
                            }
                            sResult = string.Format("PAstatus(int);sg1inputfreq(double);sg2inputfreq(double);signallevel(double);spurlevel(double)");
                            // The condition reported with the result is PA, both frequencies, the
                            // tone level and the raw spur level, separated by semicolons with two
                            // decimals each, for example 1;100.00;101.00;-12.00;-72.00.
                            sResult = string.Format("{0};{1:F2};{2:F2};{3:F2};{4:F2}",
                                el, sg1frequency, sg2frequency, Meas_INT, Meas_Spur);
                            bool REFLeveltestResult;
                            // CheckLimits gets the same value and limits as the test above, and
                            // its result picks the Pass or Fail status sent with the intercept
                            // value.
                            REFLeveltestResult = MiscUtils.CheckLimits(Meas_PSA, _TestLimit_L, _TestLimit_U);
                            StatusService.UpdateConditionStatus(this, sResult, Meas_PSA, _TestLimit_L, _TestLimit_U, ((REFLeveltestResult == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                            // No code acts on these flags before the second call at the end of the
                            // pass overwrites them, so only that later call decides whether the
                            // row repeats or the run restarts.
                            checkFlagsAndPause(indexid, Meas_PSA, "", out condRepeat, out testRepeat, out abortFlag);
                            // An abort marks the outcome but does not stop this pass; the
                            // exchanged half below still runs, and later rows are then skipped by
                            // the guard above.
                            if (AbortRequested)
                                testoutcome = PrimaryOutcome.AbortFramework; ;
                            // The swap is not undone at the end of the pass. If condRepeat repeats
                            // the row, the repeat starts with the frequencies exchanged, its
                            // halves run in the opposite order, and autoswitchchannel routes from
                            // the exchanged SG1 value.
                            double tempfreq = sg1frequency;
                            sg1frequency = sg2frequency;
                            sg2frequency = tempfreq;
                            // The second half repeats the same sequence with the roles exchanged:
                            // SG1 sets the delta reference, SG2 is leveled to it, and the spur is
                            // read at the new 2 × SG2 − SG1.
                            mMSG2.DirectIOCommands.WriteDevice(":OUTPut:STATe OFF");
                            SCPIcmd7 = string.Format(":SOURce:FREQuency:CW {0} MHz", sg1frequency);
                            mMSG.DirectIOCommands.WriteDevice(SCPIcmd7);
                            SCPIcmd7 = string.Format(":SOURce:POWer:AMPLitude {0} dBm", Testinputfreq + _Aux_In);
                            mMSG.DirectIOCommands.WriteDevice(SCPIcmd7);
                            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                            mMSG.DirectIOCommands.WriteDevice(@"*OPC?");
                            mMSG.DirectIOCommands.ReadDevice(ref sMessage);
                            mDCboard.inputfreq = (decimal)sg1frequency;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 20");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE DELT");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe OFF");
                            SCPIcmd7 = string.Format(":SOURce:FREQuency:CW {0} MHz", sg2frequency);
                            mMSG2.DirectIOCommands.WriteDevice(SCPIcmd7);
                            SCPIcmd7 = string.Format(":SOURce:POWer:AMPLitude {0} dBm", Testinputfreq + 6.0);
                            mMSG2.DirectIOCommands.WriteDevice(SCPIcmd7);
                            mMSG2.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                            mMSG2.DirectIOCommands.WriteDevice(@"*OPC?");
                            mMSG2.DirectIOCommands.ReadDevice(ref sMessage);
                            mDCboard.inputfreq = (decimal)sg2frequency;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            MeasurementName = Convert.ToString(sMessage);
                            Meas_INT = Convert.ToDouble(MeasurementName);
                            Meas_INT_temp = (Testinputfreq + 6.0);
                            adjustcount = 10;
                            while (Math.Abs(Meas_INT) > 0.5)
                            {
                                adjustcount = adjustcount - 1;
                                if (adjustcount == 0)
                                {
                                    throw new Exception("MSG2 can't be adjusted as the same level as MSG");
                                }
                                Meas_INT_temp = Meas_INT_temp - Meas_INT;
                                SCPIcmd7 = string.Format(":SOURce:POWer:AMPLitude {0} dBm", Meas_INT_temp);
                                mMSG2.DirectIOCommands.WriteDevice(SCPIcmd7);
                                mMSG2.DirectIOCommands.WriteDevice(@"*OPC?");
                                mMSG2.DirectIOCommands.ReadDevice(ref sMessage);
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                                MeasurementName = Convert.ToString(sMessage);
                                Meas_INT = Convert.ToDouble(MeasurementName);
                            }
                            mPSA.DirectIOCommands.WriteDevice("CALC:MARK1:MODE POS");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            MeasurementName = Convert.ToString(sMessage);
                            Meas_INT = Convert.ToDouble(MeasurementName);
                            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                            mMSG.DirectIOCommands.WriteDevice(@"*OPC?");
                            mMSG.DirectIOCommands.ReadDevice(ref sMessage);
                            // After the swap this lands on the other side of the tone pair; CSV
                            // values of 100 and 101 MHz give 2 × 100 − 101 = 99 MHz.
                            mDCboard.inputfreq = (decimal)(sg2frequency * 2 - sg1frequency);
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -30 dBm");
                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 20");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 10");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            MeasurementName = Convert.ToString(sMessage);
                            Meas_PSA = Convert.ToDouble(MeasurementName);
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice(@"*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref sMessage);
                            // The logged and reported frequencies are the exchanged ones, so the
                            // second line for a row shows SG1 and SG2 reversed.
                            scondition = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| ", el, sg1frequency, sg2frequency, Meas_INT, Meas_PSA);
                            Meas_Spur = Meas_PSA;
                            Meas_PSA = Testinputfreq - (Meas_PSA - Meas_INT) / 2.0;
                            if (Meas_PSA >= _TestLimit_L && Meas_PSA <= _TestLimit_U)
                            {
                                MSG = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", scondition, Meas_PSA, _TestLimit_L, _TestLimit_U);
                            }
                            else
                            {
                                MSG = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", scondition, Meas_PSA, _TestLimit_L, _TestLimit_U);
                                testoutcome = PrimaryOutcome.Refailed;
                            }
                            sResult = string.Format("PAstatus(int);sg1inputfreq(double);sg2inputfreq(double);signallevel(double);spurlevel(double)");
                            sResult = string.Format("{0};{1:F2};{2:F2};{3:F2};{4:F2}",
                                el, sg1frequency, sg2frequency, Meas_INT, Meas_Spur);
                            REFLeveltestResult = MiscUtils.CheckLimits(Meas_PSA, _TestLimit_L, _TestLimit_U);
                            StatusService.UpdateConditionStatus(this, sResult, Meas_PSA, _TestLimit_L, _TestLimit_U, ((REFLeveltestResult == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail));
                            // These are the flags the loop conditions test: condRepeat reruns this
                            // row, while testRepeat makes the guard skip the remaining rows and
                            // then restarts the whole list.
                            checkFlagsAndPause(indexid, Meas_PSA, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested)
                                testoutcome = PrimaryOutcome.AbortFramework; ;
                        }
                        while (condRepeat != false);
                    }
                }
            }

            while (testRepeat != false);

            // Returns the outcome of the last outer pass. An exception from a leveling loop or
            // from parsing a reply leaves the method without returning a value.
            return testoutcome;
        }
    }
}
