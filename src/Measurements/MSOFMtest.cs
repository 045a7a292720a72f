/*
 * Drives a table of RF checks on a source board, using a signal generator as a two-tone stimulus
 * and a spectrum analyser for the readings. UserSetup presets the generator into multi-tone ARB
 * mode, initialises the board registers and picks a CSV table by board version. UserRun then walks
 * the table rows: it writes each row's LO frequency, switch and attenuator settings to the board,
 * updates the generator only when a row changes its offset, spacing or modulation attenuation, and
 * measures through measAmplErr or measDANL. Those two helpers share the LastReflevel field, so the
 * analyser's reference level and attenuation are rewritten only when the expected power changes.
 * Each row is logged, checked against its LL and UL limits and reported to the status service,
 * while checkFlagsAndPause can repeat a row or restart the table.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Agilent.TMFramework;
using Agilent.TMFramework.UserCode;
using Agilent.TMFramework.ComponentModel;
using System.Runtime.CompilerServices;

using Agilent.TMFramework.MeasData;
using Agilent.Etms.MeasurementDrivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.UserServiceInterfaces.CommonResults;
using Agilent.CalTest.Common;
using psaModels = Agilent.Etms.MeasurementDrivers;
using Agilent.CalTest.ModuleCommon.MeasurementComponents;

using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.CalTest.M9430xCommonDriver;

using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.Apa.Padb;
using Agilent.Apa.Padb.Usb;
using Agilent.Apa.MfgTools.MfgUtils;

using Testlib = Agilent.SAFaultDetectives.TestLib;

using IDataManager = Agilent.CalTest.M9430xCommonDriver.Legacy.IDataManagerBase<Agilent.CalTest.ModuleCommon.M9430xSubmoduleDataType, Agilent.CalTest.ModuleCommon.M9430xSubmoduleKeyType>;
using DataManager = Agilent.CalTest.M9430xCommonDriver.Legacy.DataManagerBase<Agilent.CalTest.ModuleCommon.M9430xSubmoduleDataType, Agilent.CalTest.ModuleCommon.M9430xSubmoduleKeyType>;
using System.Threading;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// The attributes register this class as an adjustment-type test algorithm. mRegisterSource,
    /// mDrivingData, mSubTests, SubmoduleService and checkFlagsAndPause are not declared in this
    /// class and come from the base type.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(116, "FMtest", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.OperationSequenceAsAWhole)]

    class MSOFMtest : M9430xPretestBase
    {
        #region Members

        #region ResourceSetup
        /// <summary>
        /// The spectrum analyser is resolved in UserSetup. Every reading goes through its raw
        /// write/read pair, and each *OPC? query is followed by a read so the next command waits
        /// for the analyser to finish.
        /// </summary>
        [TMDeveloper.ComponentModel.Resource(TMDeveloper.ComponentModel.ResourceKind.Submodule, "SA")] // Generic component designation for an MXA
        protected IMXASpectrumAnalyzer mPSA = null;

        /// <summary>
        /// The signal generator is driven only by raw command writes. It is preset and put into
        /// two-tone ARB mode in UserSetup, then reconfigured row by row in UserRun.
        /// </summary>
        [TMDeveloper.ComponentModel.Resource(TMDeveloper.ComponentModel.ResourceKind.Submodule, "SG")]
        IMXGRfSource mMXG = null;

        #endregion

        /// <summary>
        /// Holds the reference level last written to the analyser, always expected power plus 3 dB.
        /// measAmplErr and measDANL skip their attenuation and reference-level writes while it
        /// matches. UserRun sets it to NaN after each user preset, and NaN compares unequal to
        /// every value, so the next measurement always writes them.
        /// </summary>
        double LastReflevel = 10.0;
        # endregion

        #region Construction/Destruction

        /// <summary>
        /// Passes the container to the base class; all instrument and board setup is left to
        /// UserSetup.
        /// </summary>
        public MSOFMtest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public MSOFMtest()
        {
        }


        #endregion

        #region MeasurementComponent-Members

        /// <summary>
        /// Order matters here. The analyser is fetched first, then the board's register object is
        /// created, given its board version and initialised before the generator is fetched and
        /// preset. The CSV table is chosen only once the board version is known, and its row keys
        /// become mSubTests, the list UserRun walks.
        /// </summary>
        protected override void UserSetup()
        {
            string st;
            string FMDataFileIndex = "FM_MOD_D0K_CW_N65_WFM";
            base.UserSetup();


            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);

            mRegisterSource = new Register_Source();
            // ProductType(1) is cast straight to the board-version enum, and the switch below
            // reads this value back to choose the table.
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1);
            mRegisterSource.Ininitial_Source();
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));


            // The preset clears the generator before the two-tone setup. UserRun never presets it
            // again, so the tone count and ARB state set here hold for every pass and retest.
            mMXG.SourceSystem.Preset();
            // Only the read of OperationComplete happens here; the branch is empty, so its value
            // never changes the flow. The same pattern follows every generator write in this
            // class.
            if (mMXG.SourceSystem.OperationComplete == true)
            { }


            //Set 2-TONE TYPE
            st = string.Format(":RADio:MTONe:ARB:SETup:TABLe:NTONes 2");
            mMXG.DirectIOCommands.WriteDevice(st);
            if (mMXG.SourceSystem.OperationComplete == true)
            { }

            //Mutil-tone ARB:ON 
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB ON");
            if (mMXG.SourceSystem.OperationComplete == true)
            { }

            // Only MSO20G boards get their own table; every other board version uses the default
            // table. Both paths are built under the working directory.
            switch (mRegisterSource.MSOBoardVersion)
            {
                case Register_Source.BoardVersion.MSO20G:             
                           //MSO 20G            
                            mDrivingData = new Testlib.CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\Cannon20\\MSOLowBandTestCannon20.csv");                        
                            break;
                default:                          
                            mDrivingData = new Testlib.CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\MSOFMTest.csv");                       
                            break;
                              
            }
          

            // Each key names one test row, and UserRun reads every column by this key, so the key
            // order sets the measurement order.
            mSubTests = mDrivingData.GetKeyDataList();//get test name as key list
            InitCommonPara();
        }

        /// <summary>
        /// Clears the analyser's I/O, closes the board, then runs base cleanup and CleanCommonPara.
        /// It expects UserSetup to have assigned mPSA and mRegisterSource; if either is null, the
        /// first calls throw.
        /// </summary>
        protected override void UserCleanup()
        {
            mPSA.DirectIOCommands.Clear();
            mRegisterSource.Close_Source();
            base.UserCleanup();
            CleanCommonPara();
        }

        /// <summary>
        /// Runs the whole table once per pass. The outer loop repeats the pass while
        /// checkFlagsAndPause reports a retest, and the inner do loop repeats one row while it
        /// reports a hold. The returned outcome starts each pass as Pass, becomes Fail on an
        /// out-of-limit row, and becomes Aborted when AbortRequested is seen after a row.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool bAbortFlag = false;
            bool condRepeat = false;
            int iIndex;

            int iMethod = OperationNumber;

            string st;
            string sMessage = "";
            string headmessage;
            string sStr = null;
            string sData = null;
            string strMeas;
            string strErrorMessage;
            string strErrormessageB;

            PrimaryOutcome ePrimaryOutcomes;

            double dlimit_upper = 0;
            double dlimit_lower = 0;
            double dMeasData = 0;
            double dMeasData2 = 0;
            double LOFreq;
            double ModFreq = 65;
            // Starts at -99 so that the first row with any other offset programs the generator.
            // Like dTemp and dStartErr, it lives outside the pass loop, so a retest does not
            // resend settings that have not changed.
            double LastModFreq = -99;
            // Holds the last two-tone spacing sent, in MHz; -99 forces the first write.
            double dTemp = -99;
            double offsetFreq;
            double dipStepFreq;

            string meas;
            string sRotSrc;
            // Holds the last ABRATT value sent as the generator's IQ modulation attenuation; -99
            // forces the first write.
            double dStartErr = -99;
            double dStepErr;
            double dRepeats = -99;
            int iC;
            int iChannel;
            do
            {
                // Reset on each pass, so a retest pass reports only its own rows.
                ePrimaryOutcomes = PrimaryOutcome.Pass;
                testRepeat = false;
                iIndex = 0;
                //Preset the analyzer

                mPSA.DeviceTimeOutmSec = 100000;      
                // The 100-second timeout set just above covers every *OPC? wait, including
                // measDANL's long averaged sweeps.
                mPSA.DirectIOCommands.WriteDevice(":INSTrument SA");
                mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
                mPSA.DirectIOCommands.ReadDevice(ref sData);

                // The user preset puts the analyser in a known state at the start of each pass,
                // including retests. It also undoes settings kept from a previous pass, so
                // LastReflevel is cleared to make the next measurement rewrite the reference level.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet:USER");       //*RST & *CLS	
                LastReflevel = double.NaN;
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");        //EXT ROSC
                mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
                mPSA.DirectIOCommands.ReadDevice(ref sData);

                //SWEEP single
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");          //INIT:CONT OFF	
                mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
                mPSA.DirectIOCommands.ReadDevice(ref sData);

                
                mRegisterSource.IsFM = true;    // do once.

                // The station name, test name and a column header are logged once per pass, ahead
                // of the row lines.
                sStationName = SystemInformation.ComputerName;

                headmessage = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, headmessage);

                headmessage = string.Format("MSOFMTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, headmessage);

                headmessage = string.Format("Meas(string);LOFrequency(double);SignalFreq(double);SginalLevel(double)");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, headmessage);                


                // The progress total is set per pass to the row count. Each row increments it
                // once, even when its measurement is skipped.
                SetProgressBarTotalSteps(mSubTests.Count);

                for (iIndex = 0; iIndex < mSubTests.Count; iIndex++)
                {
                    //read paras
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "Meas", out meas);
                    // The table gives frequencies in MHz. All columns are read once per row, so a
                    // hold repeats the measurement with these same values.
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "LOFreq(MHz)", out LOFreq);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "ModualtedFreq(MHz)", out ModFreq);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "DANLoffset(MHz)", out dipStepFreq);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "Interval(MHz)", out dStepErr);
                    // ABRATT is read into dRepeats and later sent as the generator's IQ modulation
                    // attenuation; Interval is read into dStepErr and used as the tone spacing.
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "ABRATT", out dRepeats);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "ATT1", out double dATT1);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "ATT2", out double dATT2);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "ATT3", out double dATT3);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "ATT4", out double dATT4);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "AMP7", out int iAMP7);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "LL", out dlimit_lower);
                    mDrivingData.GetData(mSubTests[iIndex].ToString(), "UL", out dlimit_upper);

                    // LO2_PLL_value is written through the class itself, so it is static shared
                    // state. Each row programs the board in this order: LO frequency, channel
                    // selection, switch states, then attenuators, with a 1 ms sleep after each
                    // write.
                    Register_Source.LO2_PLL_value[0] = (decimal)LOFreq;
                    mRegisterSource.LO2_PLL_Output_set();
                    Thread.Sleep(1);

                    mRegisterSource.AutoSwitchChannel();

                    Thread.Sleep(1);

                    // An AMP7 of 1 sets all four switches to 1, and 0 sets them to 0. Any other
                    // value leaves them as the previous row or setup left them, yet
                    // RfControl_Write still sends them.
                    if (iAMP7 == 1)
                    {
                        mRegisterSource.Switch_U64_Num = 1;
                        mRegisterSource.Switch_U65_Num = 1;
                        mRegisterSource.Switch_U29_Num = 1;
                        mRegisterSource.Switch_U59_Num = 1;
                    }
                    else if (iAMP7 == 0) 
                    {
                        mRegisterSource.Switch_U64_Num = 0;
                        mRegisterSource.Switch_U65_Num = 0;
                        mRegisterSource.Switch_U29_Num = 0;
                        mRegisterSource.Switch_U59_Num = 0;
                    }

                    mRegisterSource.RfControl_Write();
                    Thread.Sleep(1);

                    // ATT1 to ATT4 go to AT31, AT38, AT32 and AT34 in that order, and all four are
                    // assigned before the single RfAtten_Write call.
                    mRegisterSource.AT31_Atten = dATT1;
                    mRegisterSource.AT38_Atten = dATT2;
                    mRegisterSource.AT32_Atten = dATT3;
                    mRegisterSource.AT34_Atten = dATT4;
                    mRegisterSource.RfAtten_Write();
                    Thread.Sleep(1);

                    // The generator's baseband offset is rewritten in MHz only when a row's
                    // ModFreq differs from the last value sent.
                    if (ModFreq != LastModFreq)
                    {
                        LastModFreq = ModFreq;
                        // OffStep channel mod freq changed need MXG also.
                        st = string.Format(":RADio:MTONe:ARB:BASeband:FREQuency:OFFSet {0} MHz", ModFreq);  
                        mMXG.DirectIOCommands.WriteDevice(st);
                        if (mMXG.SourceSystem.OperationComplete == true)
                        { }
                    }   

                    if (dStepErr != dTemp)
                    {
                        dTemp = dStepErr;

                        // The spacing is converted from MHz to Hz, so an Interval of 10 is sent as
                        // 10000000. The spacing write and the ROW command are always sent as a
                        // pair.
                        st = string.Format(":RADio:MTONe:ARB:SETup:TABLe:FSPacing {0}", dStepErr * 1000000.0);
                        mMXG.DirectIOCommands.WriteDevice(st);
                        if (mMXG.SourceSystem.OperationComplete == true)
                        { }
                        
                        st = string.Format(":RADio:MTONe:ARB:SETup:TABLe:ROW 2,0,0,0");                                        
                        mMXG.DirectIOCommands.WriteDevice(st);
                        if (mMXG.SourceSystem.OperationComplete == true)
                        { }
                    }

                    // ABRATT is sent as IQ modulation attenuation in dB only when it differs from
                    // the last value sent.
                    if (dRepeats != dStartErr)
                    {
                        dStartErr = dRepeats;

                        st = string.Format(":RADio:MTONe:ARB:IQ:MODulation:ATTen {0} dB", dStartErr);
                        mMXG.DirectIOCommands.WriteDevice(st);
                        if (mMXG.SourceSystem.OperationComplete == true)
                        { }
                    }

                    // Rows are measured only while no retest is pending and no abort was
                    // requested. Otherwise the row is skipped but still counted in progress, and a
                    // pending retest restarts the table once the for loop ends.
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            // offsetFreq is ModFreq less half the tone spacing. With ModFreq 65
                            // and Interval 10 it is 60, so at LOFreq 1000 the signal sits at 1060
                            // MHz, its image at 940, its 2nd and 3rd harmonics at 2120 and 3180,
                            // and the baseband terms at 60 and 120 MHz.
                            offsetFreq = ModFreq - (dStepErr/(double)2.0);
                            // The log line starts with the test name padded to 20 characters,
                            // followed by the LO and signal frequencies in 10-character columns
                            // with two decimals.
                            strMeas = string.Format("{0,-20}{1,-10:F2}{2,-10:F2}", meas, LOFreq,LOFreq + offsetFreq);                                                               

                            // In this switch, bAbortFlag marks an out-of-limit reading. Signal and
                            // NoiseFloor check an absolute level. The other cases subtract the
                            // carrier reading at LOFreq + offsetFreq, so their limits apply to a
                            // level relative to that carrier.
                            switch (meas)
                            {
                                case "Signal":
                                    // An expected power of 10 dBm gives a 13 dBm reference level,
                                    // auto attenuation, and the first-tier span and averaging in
                                    // measAmplErr.
                                    dMeasData = measAmplErr(false, LOFreq + offsetFreq, 10.0);  //CN=-65Meas                                       
                                    dMeasData2 = dMeasData;
                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData);

                                    if ( dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                                 case "LOFeedThrough":
                                    dMeasData2 = measAmplErr(false, LOFreq + offsetFreq, 10.0);      // MHz    //+65,Meas                 
                                    // Example: a carrier of 5.0 dBm and an LO reading of -30.0 dBm
                                    // leave dMeasData at -35.0, and that value is checked against
                                    // LL and UL.
                                    dMeasData = measAmplErr(false, LOFreq, 10.0);    //Meas 65MHz , Loss attenived  (31.8% Modulator Spec. Ref- Page.40)                   
                                    dMeasData -= dMeasData2;

                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData2);
                                    if (dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                                case "ImageRejection":
                                    dMeasData2 = measAmplErr(false, LOFreq + offsetFreq,10.0);  //CN=-76
                                    // The image is read at the mirror frequency LOFreq -
                                    // offsetFreq, for example 940 MHz with the numbers used above.
                                    dMeasData = measAmplErr(false, LOFreq - offsetFreq,10.0);   //Meas Image -65MHz,10.2,CN=-60.2                                   
                                    dMeasData -= dMeasData2;

                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData2);
                                    if (dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                                case "2Harmonics":
                                    dMeasData2 = measAmplErr(false, LOFreq + offsetFreq, 10.0);     //CN=-79.8 
                                    // Harmonics use an expected power of -20, which is not above
                                    // -20, so measAmplErr sets 10 dB attenuation and a -17 dBm
                                    // reference level. The next 10 dBm carrier reading then
                                    // rewrites both.
                                    dMeasData = measAmplErr(false, 2 * (LOFreq + offsetFreq), -20.0);    //Meas 2Harmonic                   
                                    dMeasData -= dMeasData2;

                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData2);
                                    if (dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                                 case "3Harmonics":
                                    dMeasData2 = measAmplErr(false, LOFreq + offsetFreq,10.0);    //CN=-79.8            //3d order--all good.
                                    dMeasData = measAmplErr(false, 3 * (LOFreq + offsetFreq), -20.0);   //Meas 3Harmonic                  
                                    dMeasData -= dMeasData2;

                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData2);
                                    if (dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                                case "Baseband":
                                    dMeasData2 = measAmplErr(false, LOFreq + offsetFreq,10.0);  //CN=-65.0                                   
                                    // Math.Abs keeps the baseband frequency positive when the
                                    // spacing exceeds twice ModFreq. For example, ModFreq 5 and
                                    // Interval 20 give offsetFreq -5 and a reading at 5 MHz.
                                    dMeasData = measAmplErr(false, Math.Abs(offsetFreq),10.0);  //10dBm error         
                                    dMeasData -= dMeasData2;

                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData2);
                                    if (dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                                 case "Baseband2Harmonics":
                                    dMeasData2 = measAmplErr(false, LOFreq + offsetFreq, 10.0);         //CN=-65.3                           
                                    dMeasData = measAmplErr(false, Math.Abs(2.0 * offsetFreq), 10.0);   //CN=-75            
                                    dMeasData -= dMeasData2;

                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData2);

                                    if (dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                               case "NoiseFloor":
                                    // The carrier is read only for the log and status message. The
                                    // limits apply to the absolute level that measDANL returns at
                                    // DANLoffset above the carrier.
                                    dMeasData2 = measAmplErr(false, LOFreq + offsetFreq,10.0);

                                    // An expected power of -80 with spurtest true lands in
                                    // measDANL's second tier: a 1 kHz span and 20 averages.
                                    // Attenuation is 10 dB, because -80 is not above -20.
                                    dMeasData = measDANL(true, LOFreq + offsetFreq + dipStepFreq, -80, true);
                                    strMeas = string.Format("{0}{1,-10:F3}", strMeas, dMeasData2);

                                    if (dMeasData >= dlimit_lower && dMeasData <= dlimit_upper)
                                        bAbortFlag = false;
                                    else
                                        bAbortFlag = true;
                                    break;

                                // An unlisted Meas name passes without a measurement. The log and
                                // status then carry dMeasData and dMeasData2 left from the last
                                // measured row, or 0 if none was measured yet.
                                default:
                                    bAbortFlag = false;
                                    break;

                            }//end switch
                            // On an out-of-limit reading, FAIL is appended to the log line and the
                            // pass outcome becomes Fail; only the next retest pass resets it to
                            // Pass.
                            if (!bAbortFlag)
                            {
                                strErrormessageB = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", strMeas, dMeasData, dlimit_lower, dlimit_upper);
                            }
                            else
                            {
                                strErrormessageB = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", strMeas, dMeasData, dlimit_lower, dlimit_upper);
                                ePrimaryOutcomes = PrimaryOutcome.Fail;
                            }
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, strErrormessageB);


                            // This call overwrites bAbortFlag, condRepeat and testRepeat. A true hold
                            // flag repeats the same row, and a true retest flag restarts the whole
                            // table from its first row.
                            checkFlagsAndPause(iIndex, dMeasData, "", out condRepeat, out testRepeat, out bAbortFlag);

                            // This is checked after every row, so an abort marks the pass Aborted.
                            // Later rows then skip their measurements, which keeps that outcome.
                            if (AbortRequested)
                                ePrimaryOutcomes = PrimaryOutcome.Aborted;

                            sMessage = string.Format("Meas(string);;ChannelAmp(string)LOFrequency(double);SignalFreq(double);SginalLevel(double)");
                            // The status message fields are separated by semicolons: test name,
                            // AMP7, LO, signal frequency and the carrier reading dMeasData2. The
                            // checked value dMeasData is passed separately.
                            sMessage = string.Format("{0};{1};{2:F3};{3:F3};{4:F3}", meas, iAMP7, LOFreq, LOFreq + offsetFreq, dMeasData2);

                                    // CheckLimits sets the status verdict on its own, apart from
                                    // bAbortFlag, which checkFlagsAndPause has already
                                    // overwritten.
                                    bool IPass = MiscUtils.CheckLimits(dMeasData, dlimit_lower, dlimit_upper);

                                    StatusService.UpdateConditionStatus(
                                        this,
                                        sMessage,
                                        dMeasData,
                                        dlimit_lower,
                                        dlimit_upper,
                                        IPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail
                                    );
                            

                        }
                        while (condRepeat);
                    }

                    IncrementProgress();
                }

            } while (testRepeat);

            return ePrimaryOutcomes;
        }

        public void SignalTest(double dLOfreq, string conditionName)
        {
        }

        /// <summary>
        /// Returns the peak marker reading near TestFreq (in MHz). It sets the gain state, then the
        /// cached reference level and attenuation, then a span and averaging tier chosen from
        /// ExpectedPower. It then centres, takes one sweep, runs a peak search, reads marker 1 and
        /// turns averaging off. The gain commands are written on every call, while the
        /// reference-level block is sent only when LastReflevel changes.
        /// </summary>
        public double measAmplErr(bool mPAON, double TestFreq, double ExpectedPower)
        {
            double result = -99.0;
            string st;
            string data = null;

            if (mPAON == true)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT 0"));         //ATT=0
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENSE:POW:GAIN:BAND FULL"));    //GAIN:BAND FULL for >3.4G
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:GAIN:STAT ON"));    //SENSE:POW:GAIN ON         
            }
            else
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:GAIN:STAT OFF"));    //SENSE:POW:GAIN OFF         
            }


            // Both branches set the reference level to ExpectedPower + 3 dB, so 10 gives 13 dBm.
            // Attenuation depends on the level only when mPAON is false: auto above -20, and a
            // fixed 10 dB at or below -20.
            if (LastReflevel != (ExpectedPower + 3.0))
            {
                LastReflevel = ExpectedPower + 3.0;
                if (mPAON == false)
                {
                    if (ExpectedPower > -20.0)
                        mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT:AUTO 1"));
                    else
                        mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT 10"));

                    st = string.Format(":DISPlay:WINDow:TRACe:Y:RLEVel {0} dBm", ExpectedPower + 3.0);
                    mPSA.DirectIOCommands.WriteDevice(st);
                }
                else
                {
                    st = string.Format(":DISPlay:WINDow:TRACe:Y:RLEVel {0} dBm", ExpectedPower + 3.0);
                    mPSA.DirectIOCommands.WriteDevice(st);
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT 0"));
                }
            }

            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            // Lower expected power gets more averaging and, from -105 down, a narrower span. Above
            // -85 the analyser uses one average over 1 kHz, above -105 three averages, and at -105
            // or below (including below -120) five averages over 0.5 kHz.
            if (ExpectedPower > -60)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 1 KHz"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 1"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else if (ExpectedPower > -85)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 1 KHz"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 1"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else if (ExpectedPower > -105)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 1 KHz"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 3"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else if (ExpectedPower >= -120)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 0.5 KHz"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 5"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 0.5 KHz"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 5"));
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }

            // TestFreq is in MHz, and the centre is written after the span and averaging settings.
            st = string.Format(":SENSe:FREQuency:CENTer {0} MHz", TestFreq);
            mPSA.DirectIOCommands.WriteDevice(st);
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            // Marker 1 jumps to the highest point in the span, so the reading is the strongest
            // signal within the span around TestFreq, which may not lie exactly at it.
            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");   //peak search
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");        //read the value
            mPSA.DirectIOCommands.ReadDevice(ref data);

            result = Convert.ToDouble(data);

            // Averaging is switched off after every reading, so each call turns it on again
            // together with its own count.
            mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT OFF"));
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            return result;

        }

        /// <summary>
        /// Works like measAmplErr, with these differences: a 10 Hz resolution bandwidth, a 3 s wait
        /// after the sweep starts, 20 averages whenever spurtest is true, and a marker placed
        /// exactly at TestFreq instead of a peak search. The returned level is the marker reading
        /// minus 10.
        /// </summary>
        public double measDANL(bool mPAON, double TestFreq, double ExpectedPower, bool spurtest)
        {
            // The resolution bandwidth is fixed before anything else and set back to auto at the
            // end, so later measAmplErr calls run with auto bandwidth.
            mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:BANDwidth:RESolution 10 Hz"));

            double result = -99.0;
            string st;
            string data = null;

            if (mPAON == true)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT 0"));         //ATT=0
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENSE:POW:GAIN:BAND FULL"));    //GAIN:BAND FULL for >3.4G
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:GAIN:STAT ON"));    //SENSE:POW:GAIN ON         
            }
            else
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:GAIN:STAT OFF"));    //SENSE:POW:GAIN OFF         
            }


            if (LastReflevel != (ExpectedPower + 3.0))
            {
                LastReflevel = ExpectedPower + 3.0;
                if (mPAON == false)
                {
                    if (ExpectedPower > -20.0)
                        mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT:AUTO 1"));
                    else
                        mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT 10"));

                    st = string.Format(":DISPlay:WINDow:TRACe:Y:RLEVel {0} dBm", ExpectedPower + 3.0);
                    mPSA.DirectIOCommands.WriteDevice(st);
                }
                else
                {
                    st = string.Format(":DISPlay:WINDow:TRACe:Y:RLEVel {0} dBm", ExpectedPower + 3.0);
                    mPSA.DirectIOCommands.WriteDevice(st);
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:POW:ATT 0"));
                }
            }

            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            if (ExpectedPower > -60)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 1 KHz"));
                if (spurtest == true)
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 20"));
                }
                else
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 1"));
                }
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else if (ExpectedPower > -85)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 1 KHz"));
                if (spurtest == true)
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 20"));
                }
                else
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 1"));
                }
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else if (ExpectedPower > -105)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 1 KHz"));
                if (spurtest == true)
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 20"));
                }
                else
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 3"));
                }
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else if (ExpectedPower >= -120)
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 0.5 KHz"));
                if (spurtest == true)
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 20"));
                }
                else
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 5"));
                }
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }
            else
            {
                mPSA.DirectIOCommands.WriteDevice(string.Format(":SENSe:FREQuency:Span 0.5 KHz"));
                if (spurtest == true)
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 20"));
                }
                else
                {
                    mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:COUN 5"));
                }
                mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT ON"));
            }

            st = string.Format(":SENSe:FREQuency:CENTer {0} MHz", TestFreq);
            mPSA.DirectIOCommands.WriteDevice(st);
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
            // The 3-second sleep comes before *OPC?. The reply to *OPC? then blocks until the
            // averaged sweep completes, within the 100-second timeout.
            System.Threading.Thread.Sleep(3000);
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            // The marker position is given in Hz, so TestFreq in MHz is multiplied by 1e6; for
            // example, 1070 MHz becomes 1070000000.
            st = string.Format(":CALCulate:MARKer1:X {0}", TestFreq * 1000000);
            mPSA.DirectIOCommands.WriteDevice(st);
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);

            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");        //read the value
            mPSA.DirectIOCommands.ReadDevice(ref data);

            result = Convert.ToDouble(data);

            mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution:AUTO ON");
            mPSA.DirectIOCommands.WriteDevice(string.Format("SENS:AVER:STAT OFF"));
            mPSA.DirectIOCommands.WriteDevice(string.Format("*OPC?"));
            mPSA.DirectIOCommands.ReadDevice(ref data);
            // Example: a marker reading of -140 returns -150.
            result = result - 10.0;

            return result;
        }

        #endregion

        #region PadbOperation
        private static string[] latchList = new string[0];
        /// <summary>
        /// Static initialisers run in textual order, so latchList is assigned before its length
        /// sizes latchValues; both arrays are empty.
        /// </summary>
        private static UInt32[] latchValues = new UInt32[latchList.Length];

        #endregion

    }
}
