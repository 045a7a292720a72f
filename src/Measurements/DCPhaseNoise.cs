#region File Overview

/********************************************************************
* File Name:
*     DCPhaseNoise.cs
* 
* Description:
*     This file contains the Measurement DCPhaseNoise for the M9430x Source.
*
* UserManual:
*	
*******************************************************************/

#endregion


using System;
using System.ComponentModel;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.Drivers.Interfaces;

using Agilent.CalTest.ModuleCommon;
using System.Windows.Forms;
using Agilent.TMFramework.ComponentModel;

using Agilent.TMDeveloper.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.DutDrivers.MBO.Standalone;

using Agilent.SAFaultDetectives.TestLib;

using Agilent.NPIM943X.Downconverter;



namespace Agilent.CalTest.Modules.M9430xPretest.Measurements 
{
    /// <summary>
    /// Measures phase noise at the downconverter output for each row of DCPhaseNoise.csv. The MXG
    /// source drives the board input, the analyzer's phase noise log-plot sweep is read, and a
    /// marker at each row's offset gives the value that is checked against the row's limits.
    /// </summary>
    [CalTestAlgorithm(209, "DCPhaseNoise",OperationTypeEnum.Integer)]
    [DesignerCategory("Code")]
    internal class DCPhaseNoise : M9430xPretestBase
    {
        #region Member Variables
        #region Submodule Declarations
        /// <summary>
        /// Holds the spectrum analyzer under the "SA" resource key. UserSetup assigns it, and it
        /// takes every analyzer command in UserRun and UserCleanup.
        /// </summary>
        [Resource(ResourceKind.SubModule, "SA")]
        protected IMXASpectrumAnalyzer mPSA;
        /// <summary>
        /// Holds the RF source under the "SG" resource key. UserRun resets it and enables its
        /// output on each pass, then sets its frequency and level whenever the input frequency
        /// changes.
        /// </summary>
        [Resource(ResourceKind.SubModule, "SG")]
        protected IMXGRfSource mMSG;

        #endregion

        /// <summary>
        /// Created in UserSetup, initialized and set to its reference state at the start of every
        /// pass in UserRun, and closed in UserCleanup.
        /// </summary>
        protected Register_Analyzer mDCboard;
        #endregion // Member Variables

        #region Constructors

        /// <summary>
        /// Passes the container to the base class so the component can be sited; no measurement
        /// state is set up here.
        /// </summary>
        public DCPhaseNoise(System.ComponentModel.IContainer container)
            : base(container)
        {
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public DCPhaseNoise()
        {
        }
        #endregion // Constructors

        #region Base Class Over-ride Methods
        /// <summary> 
        /// Called during 'Cal' mode setup.  
        /// 
        /// This method is called once per program sequence run after the M9430x infrastructure
        /// is setup.  At this point all of the base class logging and status 
        /// services are available.  All of these services will be shut 
        /// down and reset between each run of the M9430x program sequence..
        /// </summary>
        protected override void UserSetup()
        {
            ////////////////////////////////////////
            // Get submodules
            base.UserSetup();
            // The casts throw InvalidCastException if a submodule does not implement the expected
            // interface, so setup fails before any hardware is touched.
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));

            // Gives blocking analyzer queries up to 60000 ms (60 s) before a read times out, such
            // as the five-average :READ:LPLOT? in UserRun.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;

            // Only constructs the board object; UserRun calls Ininitial_Analyzer and
            // ReferenceStateSet on each pass before any retuning.
            mDCboard = new Register_Analyzer();


            // Get CSV parameters
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCPhaseNoise.csv");
            // Each key names one CSV row. The key count sets the progress total and the row loop
            // bound, and every column value is fetched by key and column name.
            mSubTests = mDrivingData.GetKeyDataList();

        }

        /// <summary> 
        /// Called during 'Cal' mode clean up.  
        /// 
        /// This method is called once per program sequence run before the M9430x infrastructure
        /// is destroyed.  At this point all of the calls to the logging 
        /// and status services are still possible.
        /// </summary>
        protected override void UserCleanup()
        {
            // Resets the source, then returns the analyzer from the PNOISE mode that UserRun left
            // it in to SA mode and presets it. Both I/O sessions are cleared before the board is
            // closed.
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();

            // Base cleanup runs last, after the instruments and the board have been released.
            base.UserCleanup();

        }

        /// <summary> 
        /// This method contains the main test routine.
        /// </summary> 
        /// <param name="passParameters">This contains all parameters that
        /// the user has indicated are important.  These parameters are
        /// indicated in the XML driver file.</param>
        /// <returns>Outcome of the measurement</returns>
        static private string[] latchList = new string[0];
        /// <summary>
        /// Static initializers run in textual order, so latchList is already an empty array here
        /// and latchValues also gets length zero.
        /// </summary>
        static private uint[] latchValues = new uint[latchList.Length];

        /// <summary>
        /// The outer do loop repeats the whole pass while checkFlagsAndPause sets testRepeat, and
        /// the inner do loop redoes one row while it sets condRepeat. The result is Pass unless a
        /// row falls outside its limits (Fail) or an abort is requested (Aborted).
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool testRepeat = false;
            bool abortFlag = false;

            int CurOp = OperationNumber;

            string cmdstring,MessageName, result = null;
            double ActualValue;
            double Sideband;
            double output_peak = -100;
            double pregin = 0;
            int index;
            double temp_band = 0;

            PrimaryOutcome Retval;
            string strData;
            string SARawData = "";
            double RFOffset, PhaseNoise, LowLimit, HighLimit;
            // Analyzer carrier frequency in MHz. It is used for the initial setup and for every
            // sweep except rows from 600 to 800 MHz on flagged hardware.
            double PN_0 = 300.0;
            double temp_inputfreq = 800;
            double temp;

            // The total is the row count, but IncrementProgress runs once per measured row,
            // including redone rows and repeated passes.
            base.SetProgressBarTotalSteps(mSubTests.Count);
            do
            {
                // Retval starts over as Pass on each pass, so only the outcome of the final pass
                // is returned.
                Retval = PrimaryOutcome.Pass;
                testRepeat = false;
                temp_band = 0;

                // Preset first, then an external frequency reference and single-sweep mode, so
                // each sweep runs only when a READ asks for it.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");

                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");

                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");

                // Selects the phase noise application and its log-plot measurement with averaging
                // off. The offset axis stops at 10000000 Hz (10 MHz).
                mPSA.DirectIOCommands.WriteDevice(":INSTrument PNOISE");
                mPSA.DirectIOCommands.WriteDevice(":CONF:LPLOT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe OFF");
                mPSA.DirectIOCommands.WriteDevice("LPL:FREQ:OFFSET:STOP 10000000");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CARRier "+ PN_0.ToString()+" MHz");//Default PN@300MHz
                // *OPC? blocks until the analyzer finishes the preceding commands. ReadDevice
                // consumes that reply, so it does not sit in the output buffer.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref result);

                // The source starts from reset with its output enabled; frequency and amplitude
                // are set only inside the row loop.
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                // The hardware flag must be on the board object before initialization. It also
                // decides the analyzer carrier for 600 to 800 MHz rows.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                sStationName = SystemInformation.ComputerName;
                MessageName = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("DCPhaseNoise");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);

                // The header columns are 10 characters wide to match the field widths of the row
                // strings built after each marker read.
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                    "Band", "Freq", "Offset", "Signal", "Lower", "Upper", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                    "", "", "", "Level", "Sideband", "Sideband", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                    "", "(MHz)", "(kHz)", "(dBm)", "(dBc/Hz)", "(dBc/Hz)", "(dBc/Hz)    (dBc/Hz)     (dBc/Hz)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}",
                    "----", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
            

                // Rows are processed in CSV order. The loop breaks early when testRepeat is set,
                // so the outer loop can restart the pass, or when an abort is requested.
                for (index = 0; index < mSubTests.Count; index = index + 1)
                {
                    if (testRepeat || AbortRequested) break;
                    do
                    {


                        // Offset is read in kHz and the limits in dBc/Hz, which match the marker
                        // units used below.
                        mDrivingData.GetData(mSubTests[index].ToString(), "Meas", out strData);
                        mDrivingData.GetData(mSubTests[index].ToString(), "InputFreq(MHz)", out temp_inputfreq);
                        mDrivingData.GetData(mSubTests[index].ToString(), "InputLevel(dBm)", out pregin);
                        mDrivingData.GetData(mSubTests[index].ToString(), "Offset(KHz)", out RFOffset);
                        mDrivingData.GetData(mSubTests[index].ToString(), "LL(dB)", out LowLimit);
                        mDrivingData.GetData(mSubTests[index].ToString(), "UL(dB)", out HighLimit);

                        // Board retuning, source setup and the averaged log-plot sweep run only
                        // when the input frequency changes from the previous row, so rows that
                        // share a frequency and differ only in offset read markers off the same
                        // trace. temp_band is set to 0 at the start of every pass, so the first
                        // row of each pass triggers a sweep; a redone row is swept again.
                        if (temp_band!=temp_inputfreq || condRepeat)
                        {
                            // Remembering the frequency lets the next row with the same input
                            // frequency skip the sweep and reuse this trace.
                            temp_band=temp_inputfreq;
                            // inputfreq must be set before the two board calls below, because they
                            // take no arguments and work from this value. The 10 ms sleep follows
                            // the switch change.
                            mDCboard.inputfreq = (decimal)temp_inputfreq;

                            
                            mDCboard.InputFreq_to_VCOfreq();

                            mDCboard.InputFreq_to_Channelswitch();
                            System.Threading.Thread.Sleep(10);

                            // The frequency and level are joined into SCPI strings with the
                            // default double-to-string conversion, so 800 becomes "800 MHz".
                            cmdstring = (":SOURce:FREQuency:CW " + temp_inputfreq + " MHz");
                            mMSG.DirectIOCommands.WriteDevice(cmdstring);
                            cmdstring = (":SOURce:POWer:AMPLitude " + pregin + " dBm");
                            mMSG.DirectIOCommands.WriteDevice(cmdstring);

                            // Example: a 700 MHz row on flagged hardware measures with a 260 MHz
                            // carrier, while a 900 MHz row, or any row on other hardware, uses 300
                            // MHz.
                            if (mDCboard.IsBealge22HW)
                            {
                                if (temp_inputfreq >= 600 && temp_inputfreq <= 800)
                                    cmdstring = (":SENSe:FREQuency:CARRier " + 260 + " MHz");
                                else
                                    cmdstring = (":SENSe:FREQuency:CARRier " + PN_0 + " MHz");
                            }
                            else
                                cmdstring = (":SENSe:FREQuency:CARRier " + PN_0 + " MHz");
                            mPSA.DirectIOCommands.WriteDevice(cmdstring);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref result);
                            // Optimizes the input range for the new signal. After a 500 ms wait,
                            // *OPC? holds off the sweep until the analyzer is ready.
                            mPSA.DirectIOCommands.WriteDevice(":POWer:RANGe:OPTimize IMMediate");
                            System.Threading.Thread.Sleep(500);
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref result);

                            // Averaging is enabled only for this one READ, with five averages,
                            // then turned off again. The marker reads below then work on the
                            // averaged trace.
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:COUNt 5");
                            mPSA.DirectIOCommands.WriteDevice(":READ:LPLOT?");
                            mPSA.DirectIOCommands.ReadDevice(ref SARawData);
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:LPLOT:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref result);

                            // The first field of the reply is taken as the output level and the
                            // second as the carrier in Hz, divided by 1e6. Example:
                            // "-5.2,3.0E+08,…" gives output_peak -5.2 and temp 300.
                            string[] strArr = SARawData.Split(new Char[] { ',' });
                            if (strArr.Length > 1)
                            {
                                output_peak = Convert.ToDouble(strArr[0]);//First Value
                                temp = Convert.ToDouble(strArr[1]) / 1e6; //PN0 Carrier Freq
                            }
                            else
                            {
                                // With fewer than two fields, the Signal column is logged as 0.
                                output_peak = 0; temp = 0;
                            }
                        }

                        // Marker X is in Hz, so the kHz offset is multiplied by 1000. Example: 10
                        // kHz becomes 10000.
                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:MODE POS");
                        cmdstring = (":CALCulate:LPLOT:MARKer1:X " + RFOffset*1000);
                        mPSA.DirectIOCommands.WriteDevice(cmdstring);

                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref result);

                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:LPLOT:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref SARawData);
                        PhaseNoise = Convert.ToDouble(SARawData);

                        // Sideband is copied from PhaseNoise, so the max below always equals
                        // PhaseNoise. Example: -110.5 gives Lower, Upper and ActualValue all
                        // -110.5.
                        Sideband = PhaseNoise;
                        ActualValue = PhaseNoise > Sideband ? PhaseNoise : Sideband ;//max
                        result = string.Format("{0,-10}{1,-10}{2,-10}{3,-10:F3}{4,-10:F3}{5,-10:F3}| ",
                            strData, temp_inputfreq, RFOffset, output_peak,
                            PhaseNoise, Sideband);

                        // The limits are inclusive. Example: with LL -200 and UL -100, -110.5
                        // passes. Any single failing row leaves Fail for the rest of the pass.
                        if ((ActualValue >= LowLimit) && (ActualValue <= HighLimit))
                        {
                        }
                        else
                        {
                            Retval = PrimaryOutcome.Fail;
                        }
                        MessageName = string.Format("Band(string);Freq(double);Offset(double);Signal(double);Lower(double);Upper(double)");
                        // This semicolon-separated row string is the condition name that the
                        // status service reports for this row.
                        MessageName = string.Format("{0};{1};{2};{3:F3};{4:F3};{5:F3}",
                            strData, temp_inputfreq, RFOffset, output_peak,
                            PhaseNoise, Sideband);
                        // The pass/fail shown in the status service comes from CheckLimits,
                        // separately from the Retval check above.
                        bool isPassed = MiscUtils.CheckLimits(ActualValue, LowLimit, HighLimit);
                        StatusService.UpdateConditionStatus(this, MessageName, ActualValue, LowLimit, HighLimit, isPassed ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                        IncrementProgress();

                        // condRepeat redoes this row and also forces a fresh sweep. testRepeat
                        // ends the row loop so the whole pass starts again.
                        checkFlagsAndPause(index, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                        if (AbortRequested) Retval = PrimaryOutcome.Aborted;

                    }

                    while (condRepeat);
                }
            }
            while (testRepeat);

            // Returns the outcome of the last pass only.
            return Retval;
        }
        #endregion // Base Class Over-ride Methods

    }//end DCPhaseNoise
}
