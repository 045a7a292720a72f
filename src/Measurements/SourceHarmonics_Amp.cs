/*
 * Sweeps the RF source over the frequency ranges listed in a CSV plan and checks its harmonics at
 * each point. At each point the spectrum analyzer measures the fundamental, then each harmonic up
 * to the row's order, and the harmonics are turned into dBc relative to the compensated
 * fundamental. The largest harmonic is compared with the row's limits, written to a fixed-width
 * log table and reported as a condition status. UserSetup gets the instruments, starts the
 * register source, sets up the signal generator and loads the CSV rows that UserRun walks through.
 * UserCleanup clears the analyzer and closes the register source.
 */
using System;
using System.ComponentModel;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Xml.XPath;
// CAL/Test Specific Includes
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
using Agilent.CalTest.Modules;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPIM943X.Flash;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;
// CTM Template Includes
using Agilent.Etms.DutDrivers;
using Agilent.Etms.MeasurementDrivers;
using Agilent.Etms.SwitchingDrivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services;
using Agilent.TMFramework.ComponentModel;
//SAF defined attributes
using Agilent.CalTest.ModuleCommon.CDMAFour;
using Agilent.CalTest.ModuleCommon.GSMSixteen;
using Agilent.CalTest.ModuleCommon.GSMFactory;
using Agilent.CalTest.ModuleCommon.WCDMAEight;
using Agilent.CalTest.ModuleCommon.WCDMAThirty_two;
using Agilent.CalTest.ModuleCommon.Debug;
using Agilent.CalTest.ModuleCommon.SaveDataToCSV;
using Agilent.CalTest.ModuleCommon.GetTimeInteger;
using Agilent.CalTest.ModuleCommon.CalTestModuleData;
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// This CAL/Test measurement checks the source harmonics over frequency and output level.
    /// </summary>
    [Agilent.CalTest.ModuleCommon.CalTestAlgorithmAttribute(112, "SourceHarmonics_Amp")]
    [DesignerCategory("Code")]
    class SourceHarmonics_Amp : M9430xPretestBase
    {

      
        /// <summary>
        /// The spectrum analyzer is bound here as a resource, and UserSetup fetches it again
        /// through SubmoduleService before any measurement uses it.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        /// <summary>
        /// The signal generator is assigned in UserSetup, where it is preset and loaded with a
        /// two-tone multitone ARB setup.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SG")]
        private IMXGRfSource mMXG;
        /// <summary>
        /// Both arrays are empty, and latchValues is sized from latchList so the two always have
        /// the same length.
        /// </summary>
        static String[] latchList = new String[] { };          //declare array string to contain latch signal names
        static uint[] latchValues = new uint[latchList.Length];// declare int array to contain latch signal values to correspond with names above.

        #region Constructors
        /// <summary>
        /// Hands the container to the base class and adds no setup of its own; all instrument setup
        /// waits until UserSetup.
        /// </summary>
        public SourceHarmonics_Amp(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Parameterless constructor; as with the container one, nothing is set up here.
        /// </summary>
        public SourceHarmonics_Amp()
        {
        }

        #endregion

        /// <summary>
        /// This function should contain code that needs to run after all submodules have been sorted out and the module is getting ready to run.
        /// </summary>
        protected override void UserSetup()
        {
            // The base setup runs first, and only then are the instruments and the register source
            // taken over here.
            base.UserSetup();

            //////////////////////////////////////////////////////////////////////////////////
            // Add user code here that needs to run before UserRun() function
            // Example:  Setting up the multiplexer or another device before taking a measurement.
            //////////////////////////////////////////////////////////////////////////////////    
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true); //SPCM20 657 ErrorDrift

            // The board flags are set on the new register source before Ininitial_Source is called
            // on it. The board version set here later decides the lowest frequency the sweep will
            // test.
            mRegisterSource = new Register_Source();//SPCR-328
            mRegisterSource.IsBealge22HW = IsBealge22HW(1);
            mRegisterSource.MSOBoardVersion = (Register_Source.BoardVersion)ProductType(1);
            mRegisterSource.Ininitial_Source();
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource));


           // The generator is preset, a stored state is recalled, the TWO_TONE multitone ARB setup
           // is selected and turned on, and then the IQ modulation attenuation is set to 24.4 dB.
           mMXG.SourceSystem.Preset();
            if (mMXG.SourceSystem.OperationComplete)
            {
            }
            mMXG.DirectIOCommands.WriteDevice("*RCL 1,1");
            if (mMXG.SourceSystem.OperationComplete)
            {
            }
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:SETup \"TWO_TONE@MTONE\"");
            if (mMXG.SourceSystem.OperationComplete)
            {
            }
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB on");
            if (mMXG.SourceSystem.OperationComplete)
            {
            }
            mMXG.DirectIOCommands.WriteDevice(":RADio:MTONe:ARB:IQ:MODulation:ATTen 24.4 dB");
            // The plan is read from csv\SourceHarmonics_Amp.csv under the working directory, and
            // each key in mSubTests stands for one row of that file.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\SourceHarmonics_Amp.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            InitCommonPara();
        }

        /// <summary>
        /// This function should contain code that needs to run after the UserRun function so that the station can be left in a quiet state.
        /// </summary>
        protected override void UserCleanup()
        {
            ///////////////////////////////////////////////////////////////////////////////
            // Add user code here that needs to run after UserRun() function
            // Example:  Putting an external multiplexer in the default state
            ///////////////////////////////////////////////////////////////////////////////

            mPSA.DirectIOCommands.Clear();
            // The register source is closed before the base cleanup runs, and the shared
            // parameters are cleaned after it.
            mRegisterSource.Close_Source();
            base.UserCleanup();
            CleanCommonPara();
        }


        /// <summary>
        /// Runs the whole CSV plan and returns the outcome of the last pass. If checkFlagsAndPause
        /// asks for a retest, the plan is started again from the first row.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int iOperationNumber = OperationNumber;//SPCR 167
            double d, LL, UL, OutputAmp;
            double stopFreq, freqStep;
            string s = null;
            int i;
            PrimaryOutcome outcome = PrimaryOutcome.Passed;
            int harmonicsList;
            string sDataType;
            string sResult = "";
            String dataName, data;
            #region Run this test loop if fail and retest = true.
            // Each pass of this loop sweeps every CSV row once, and the loop runs again only when
            // testRepeat is still true at the end of a pass.
            do
            {
                // Outcome and testRepeat are reset on every retest pass, so only the last pass decides
                // the returned result.
                outcome = PrimaryOutcome.Passed;
                testRepeat = false;
                #region PSA setup
                // Applies the user preset, switches the analyzer to an external reference and
                // turns continuous sweep off. This way each later INITiate:IMMediate takes exactly
                // one sweep, and reading back each *OPC? reply waits for that step to finish.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet:USER");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref s);
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref s);
                #endregion


                sStationName = SystemInformation.ComputerName;
                dataName = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ExtraVerbose, dataName);
                dataName = String.Format("SourceHarmonicsTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ExtraVerbose, dataName);
                #region Check Item
                // These three header lines use the same column widths as the data rows (10 for
                // frequency, 10 for output, 90 for the harmonics), so the table lines up.
                String comment = "{0,-10}{1,-10}{2,-90}| {3}";
                dataName = String.Format(comment, "Freq", "Output", "Harmonics", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ExtraVerbose, dataName);
                comment = "{0,-10}{1,-10}{2,-90}| {3}";
                dataName=String.Format(comment,"(MHz)","(dBm)","(dBc)","(dBc)      (dBc)     (dBc)   "); 
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ExtraVerbose, dataName);
                comment = "{0,-10}{1,-10}{2,-90}| {3}";
                dataName = String.Format(comment, "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ExtraVerbose, dataName);
               
                #endregion
                // Progress counts one step per CSV row, and IncrementProgress is called after all
                // of a row's frequency points are done.
                SetProgressBarTotalSteps(mSubTests.Count);

                for (i = 0; i < mSubTests.Count; i++)
                {
                    mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out sDataType);

                    mDrivingData.GetData(mSubTests[i].ToString(), "StartFreq(MHz)", out d);
                    mDrivingData.GetData(mSubTests[i].ToString(), "StopFreq(MHz)", out stopFreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "FreqStep(MHz)", out freqStep);
                    mDrivingData.GetData(mSubTests[i].ToString(), "OutputLevel(dBm)", out OutputAmp); //SPCR 167
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dBm)", out LL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dBm)", out UL);

                    mDrivingData.GetData(mSubTests[i].ToString(), "Stopharmonicsorder", out harmonicsList);

                    // Walks from StartFreq up to and including StopFreq in steps of FreqStep, in
                    // MHz.
                    while (d <= stopFreq)
                    {
                        // On an Arpeggio board, points below 380 MHz are skipped, and on a
                        // Beagle22 board points below 75 MHz are skipped. A skipped point only
                        // moves on by freqStep. Other board versions have no lower bound here.
                        if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Arpeggio) && (d < 380))
                        {
                            d += freqStep;
                            continue;
                        }
                        else if ((mRegisterSource.MSOBoardVersion == Register_Source.BoardVersion.Beagle22))
                        {
                            if (d < 75)
                            {
                                d += freqStep;
                                continue;
                            }
                        }
                        // The PLL value and the source amplitude are set from d before d is
                        // incremented. OutputAmp is cast to int, so a level such as -5.7 dBm
                        // becomes -5.
                        Register_Source.LO2_PLL_value[0] = Convert.ToDecimal(d);//SPCR 167
                        mRegisterSource.AT34_Atten = 0; mRegisterSource.AT32_Atten = 0; mRegisterSource.RfAtten_Write();
                        mRegisterSource.AutoSwitchChannel();
                        SetSourceOutAmplitude("Amp", d, (int)OutputAmp);
                        double dPSAfund, dPSAharms;
                        // From here on d is one MHz higher. For example, with start 100, step 100
                        // and stop 300, the source is set for 100 but the analyzer tunes to 101,
                        // the next point starts at 201 and is measured at 202, and 302 ends the
                        // row.
                        d++;
                        // The maximum starts at -100 dBc, so any harmonic below -100 dBc never
                        // raises it and the value reported is never lower than -100.
                        double maxharmonics = -100;
                        // The fundamental is measured with a 100 kHz span, a 1 kHz resolution
                        // bandwidth and a +10 dBm reference level. Marker 1 then peak-searches,
                        // and its level is read back.
                        mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 100 KHz");//spcr98265
                        mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 1 KHz");//spcr98265
                        mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");//spcr98265
                        s = String.Format(":SENSe:FREQuency:CENTer {0} MHz", d);
                        mPSA.DirectIOCommands.WriteDevice(s);
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref s);
                        mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref s);
                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref s);
                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref sResult);//SPCR328
                        // The analyzer's reply is parsed as a number, so a reply that is not
                        // numeric throws a FormatException here.
                        dPSAfund = Convert.ToDouble(sResult); //SPCR328

                        // Compensation index 1 corrects the fundamental path and index 2 the
                        // harmonic path; the fundamental is looked up at d, each harmonic at d * multiple.
                        GetCompensationOfPxaAndCable(1, d, out mCompensationValue);
                        dPSAfund = dPSAfund + mCompensationValue;

                        #region Retesting
                        // Once a retest is requested or an abort is pending, the rest of the
                        // points in this pass still set the source and read the fundamental, but
                        // they skip the harmonic check.
                        if (!testRepeat && !AbortRequested)   // stop while pass or Abort 
                        {
                            // This loop repeats the harmonic check at the same frequency for as
                            // long as checkFlagsAndPause sets condRepeat.
                            do  // start while for retest
                            {
                                maxharmonics = -100;
                                // Each log row starts with the measured frequency and the
                                // compensated fundamental level.
                                data = String.Format("{0,-10:F2}{1,-10:F2}", d, dPSAfund);
                                // The reference level is lowered to -30 dBm, which suits the much
                                // weaker harmonics.
                                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -30 dBm");//spcr98265
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref s);

                                // Checks harmonics 2 up to the row's Stopharmonicsorder. If that
                                // value is below 2, no harmonic is measured and the maximum stays
                                // at -100.
                                for (int multiple = 2; multiple <= harmonicsList; multiple++)//spcr98243
                                {
                                    // Harmonics above 13000 MHz are logged as -200 without being
                                    // measured and do not count toward the maximum. For example,
                                    // with d at 5001 MHz the third harmonic at 15003 is skipped.
                                    if (d * multiple > 13000)
                                    {
                                        data = data + String.Format("{0,-10}", "-200");
                                    }
                                    else
                                    {
                                        //PXA Writing Harmonics set MXG
                                        s = String.Format(":SENSe:FREQuency:CENTer {0} MHz", d * multiple);
                                        mPSA.DirectIOCommands.WriteDevice(s);
                                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        mPSA.DirectIOCommands.ReadDevice(ref s);
                                        mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        mPSA.DirectIOCommands.ReadDevice(ref s);
                                        // The marker is placed exactly at d times multiple rather
                                        // than peak-searched, so the level is read at the expected
                                        // harmonic frequency.
                                        s = String.Format(":CALCulate:MARKer1:X {0} MHz", d * multiple);
                                        mPSA.DirectIOCommands.WriteDevice(s);
                                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                        mPSA.DirectIOCommands.ReadDevice(ref s);
                                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                        mPSA.DirectIOCommands.ReadDevice(ref sResult);//SPCR328
                                        dPSAharms = Convert.ToDouble(sResult); //SPCR328

                                        GetCompensationOfPxaAndCable(2, d * multiple, out mCompensationValue);
                                        dPSAharms = dPSAharms + mCompensationValue;
                                        // Subtracting the compensated fundamental turns the
                                        // compensated harmonic level into dBc. For example, a
                                        // fundamental of -5 dBm and a harmonic of -45 dBm give -40
                                        // dBc.
                                        dPSAharms = dPSAharms - dPSAfund;
                                        // Results below -200 or above 100 dBc are replaced by
                                        // -200, and this also keeps them from becoming the
                                        // maximum.
                                        if ((dPSAharms < -200) || (dPSAharms > 100))  //spcr 98184
                                            dPSAharms = -200;

                                        data = data + String.Format("{0,-10:F2}", dPSAharms);
                                        if (dPSAharms > maxharmonics)
                                            maxharmonics = dPSAharms;
                                    }
                                }
                                data = data + "| ";
                                // checkFlagsAndPause sets condRepeat to repeat the same point and testRepeat
                                // to restart the whole plan; both are driven only from here.
                                checkFlagsAndPause(i, maxharmonics, "", out condRepeat, out testRepeat, out abortFlag);

                                // An abort sets the outcome to Aborted, but a limit failure at the
                                // same point changes it to Failed.
                                if (AbortRequested) outcome = PrimaryOutcome.Aborted;
                                // Only the maximum harmonic is checked against the limits, and the
                                // limits themselves are included inclusively. A failing point
                                // marks the line with FAIL and sets the pass outcome to Failed.
                                if ((maxharmonics >= LL) && (maxharmonics <= UL))//compare Max harmonics to SPEC (Power Limit check)
                                    dataName = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", data, maxharmonics, LL, UL);
                                else
                                {
                                    dataName = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", data, maxharmonics, LL, UL);
                                    outcome = PrimaryOutcome.Failed;
                                }
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ExtraVerbose, dataName);
                                // The status sent to the service comes from MiscUtils.CheckLimits,
                                // which is a separate check from the one that writes the log line
                                // above.
                                bool satisfied = MiscUtils.CheckLimits(maxharmonics, LL, UL);

                                string datatype = String.Format("Frequency(double);OutputLevel(double)");
                                // The condition key is the measured frequency and the fundamental
                                // level, joined by a semicolon.
                                datatype = String.Format("{0};{1}", d, dPSAfund);
                                StatusService.UpdateConditionStatus(this, datatype, maxharmonics, LL, UL, satisfied ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                            } while (condRepeat);
                        }
                        #endregion
                        // Moves on to the next point, starting from the already incremented value
                        // of d.
                        d += freqStep;
                    }
                    IncrementProgress();
                }
            }
            #endregion
            while (testRepeat);//retest

            // Because the outcome is reset at the start of every pass, only the last full pass
            // decides the result returned here.
            return outcome;
        }
    }
}
