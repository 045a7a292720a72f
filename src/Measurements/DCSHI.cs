/*
 * Runs a spur-level pretest on a downconverter board through three instruments: a signal source, a
 * spectrum analyzer and an RF switch unit, all driven by SCPI text commands. UserSetup fetches the
 * instruments and the board register object and loads one row per sub-test from a CSV file.
 * UserRun presets the instruments and then, for each CSV row, closes a row of switch channels,
 * sets the source, tunes the board, and reads the analyzer's marker peak twice. It logs a table
 * line per row and checks the derived value against the row's limits. UserCleanup resets the
 * source, releases every instrument and closes the board.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Common;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// The attributes register the class as a code operation that continues to the next operation
    /// when it fails.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(220, "DCSHI", OperationTypeEnum.Code, OperationRecoverTypeEnum.RecoverableNextOperation)]
    class DCSHI : M9430xPretestBase
    {
        /// <summary>
        /// Both arrays have length zero: the value array takes its size from the empty name list.
        /// </summary>
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];

        /// <summary>
        /// UserSetup replaces this field with the submodule fetched under the same name.
        /// </summary>
        [Resource(ResourceKind.Instrument, "PSA")]
        protected M9430xDutDriver mPSA;
        protected M9430xDutDriver mMSG2;
        protected M9430xDutDriver mRFSWITCH;

        /// <summary>
        /// Board register object that UserRun programs for switch states and input frequency; it is
        /// created in UserSetup and closed in UserCleanup.
        /// </summary>
        protected NPIM943X.Downconverter.Register_Analyzer mDCboard;

        #region Construction

        public DCSHI(System.ComponentModel.IContainer container)
		        : base(container)
	    {
	    }

	    public DCSHI()
	    {
	    }
        #endregion

        #region User-always-edit test methods

        /// <summary>
        /// The base setup runs first. Each instrument comes from SubmoduleService under its
        /// resource name. Because of the "as" cast, a submodule of another type leaves the field
        /// null, and the first command sent to it then throws a NullReferenceException.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // Init Model
            mPSA = SubmoduleService.GetSubmodule(this, "PSA", typeof(M9430xDutDriver), true) as M9430xDutDriver;
            mMSG2 = SubmoduleService.GetSubmodule(this, "MSG2", typeof(M9430xDutDriver), true) as M9430xDutDriver;
            mRFSWITCH = SubmoduleService.GetSubmodule(this, "34980A", typeof(M9430xDutDriver), true) as M9430xDutDriver;
            mDCboard = new NPIM943X.Downconverter.Register_Analyzer();
            // Every key that GetKeyDataList returns names one CSV row, and UserRun reads its
            // columns by header text, so the file's header names must match those strings exactly.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCSHI.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Returns the module to its initial state of not being setup.
        /// </summary>
        protected override void UserCleanup()
        {
            ((InstrumentBase)(this.mMSG2)).WriteDevice("*RST");
            ((StandAloneVisaInstrumentBase)(this.mPSA)).Dispose();
            ((StandAloneVisaInstrumentBase)(this.mMSG2)).Dispose();
            ((StandAloneVisaInstrumentBase)(this.mRFSWITCH)).Dispose();
            // The source gets its reset while its session is still open, before the Dispose calls;
            // the board is closed last, just before the base cleanup.
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// Maps a frequency in MHz to one row of the switch table and closes each channel in that
        /// row. For example, 300 is above 200 and at most 400, so row 5 is chosen and its six
        /// entries are sent, with "1201" written three times.
        /// </summary>
        public void autoswitchchannel(double inputfreq)
        {
            // This table has the same contents as the one in UserRun. Each row holds six channel
            // addresses, padded with repeats where a path needs fewer.
            string[,] filterchannel = new string[,]
                                          {
                                              {"1101","2301","2101","2201","2401","1201"},
                                              {"1101","2301","2102","2202","2401","1201"},
                                              {"1101","2301","2103","2203","2401","1201"},
                                              {"1101","2301","2104","2204","2401","1201"},
                                              {"1101","2302","2402","1201","1201","1201"},
                                              {"1101","2303","2403","1201","1201","1201"},
                                              {"1101","2304","2404","1201","1201","1201"},
                                              {"1102","3102","4101","4201","3202","1202"},
                                              {"1102","3102","4102","4202","3202","1202"},
                                              {"1102","3101","3201","1202","1202","1202"}
                                          };
            int ChannelNo;
            string addr;
            int i;

            // Each band includes its upper edge, so exactly 15 selects row 0 and 15.0001 selects
            // row 1. Any value at or below 15, negatives included, selects row 0, and anything
            // above 3000 selects row 9.
            if (inputfreq <= 15) ChannelNo = 0;
            else if (inputfreq > 15 && inputfreq <= 25) ChannelNo = 1;
            else if (inputfreq > 25 && inputfreq <= 50) ChannelNo = 2;
            else if (inputfreq > 50 && inputfreq <= 100) ChannelNo = 3;
            else if (inputfreq > 100 && inputfreq <= 200) ChannelNo = 4;
            else if (inputfreq > 200 && inputfreq <= 400) ChannelNo = 5;
            else if (inputfreq > 400 && inputfreq <= 800) ChannelNo = 6;
            else if (inputfreq > 800 && inputfreq <= 1500) ChannelNo = 7;
            else if (inputfreq > 1500 && inputfreq <= 3000) ChannelNo = 8;
            else if (inputfreq > 3000 && inputfreq <= 6000) ChannelNo = 9;
            else ChannelNo = 9;
            // GetLength(1) is the column count, six, so every entry in the row is closed in table
            // order.
            for (i = 0; i < filterchannel.GetLength(1); i++)
            {
                addr = string.Format("ROUTe:CLOSe (@{0})", filterchannel[ChannelNo, i]);
                ((InstrumentBase)(this.mRFSWITCH)).WriteDevice(addr);
            }
        }
        /// <summary>
        /// The outer do loop repeats the whole sweep while checkFlagsAndPause sets testRepeat. The
        /// inner loop repeats one row while it sets condRepeat. testResult is reset to Pass at the
        /// start of each sweep and becomes Fail or Abort only from within that sweep. The method
        /// returns the outcome of the last sweep and stores the collected lines once, after all
        /// repeats.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool abortFlag = false;
            bool condRepeat = false;
            double OutputPowerMean_H;
            double OutputPowerMean_L;
            int iterationCount = OperationNumber;

            string result;
            string addr;
            
            double InputFreqS;
            double inputlevel;
            double CableLoss;
            double LL;
            double UL;
            int PAN;
            int FilterChannel;
            int[] harmonicList = new int[7];
            // UserRun indexes this table with the CSV FilterChannel value, so that value must be 0
            // to 9. Any other value throws IndexOutOfRangeException.
            string[,] filterchannel = new string[,]
                                          {
                                              {"1101","2301","2101","2201","2401","1201"},
                                              {"1101","2301","2102","2202","2401","1201"},
                                              {"1101","2301","2103","2203","2401","1201"},
                                              {"1101","2301","2104","2204","2401","1201"},
                                              {"1101","2302","2402","1201","1201","1201"},
                                              {"1101","2303","2403","1201","1201","1201"},
                                              {"1101","2304","2404","1201","1201","1201"},
                                              {"1102","3102","4101","4201","3202","1202"},
                                              {"1102","3102","4102","4202","3202","1202"},
                                              {"1102","3101","3201","1202","1202","1202"}
                                          };
            var testResult = PrimaryOutcome.Undefined;


            do
            {
                testResult = PrimaryOutcome.Pass;
                testRepeat = false;
                Int32 ResultIndex = 0;
                // Init Model
                #region Pmsg_X Pre Setup
                mPSA.WriteDevice(":SYSTem:PRESet");
                mPSA.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                mPSA.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
                mPSA.WriteDevice(":INITiate:CONTinuous OFF");
                // Each "*OPC?" is followed by a read, which waits for the preset to finish and
                // takes the reply off the output before any marker query is sent.
                mPSA.WriteDevice("*OPC?");
                mPSA.ReadDevice();
                #endregion
                mMSG2.WriteDevice("*RST");
                mMSG2.WriteDevice(":OUTPut:STATe ON");
                // The source output is switched on at -20 dBm. Each row later sets its own
                // frequency and level.
                string cmd1 = string.Format(":SOURce:POWer:AMPLitude {0} dBm", -20);
                mMSG2.WriteDevice(cmd1);               
                mMSG2.WriteDevice("*OPC?");
                mMSG2.ReadDevice();
                #region 模块前置条件设置和打印条件
                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();		

                result = string.Format("DCSHI");
                LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, result );

                // The header lines use the same 10-character columns as the per-row format string
                // further down, so the values line up under these titles.
                result = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}","PA","Input","Singal","Spur","SHD","TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, result);

                result = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "Status","Freq","Level","Level","","");
                LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, result);

                result = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "O/1", "(MHz)", "(dBm)", "(dBm)", "(dBc)", "(dBm)      (dBm)     (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, result);

                result = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}", "", "----", "----", "----","----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, result);                

                #endregion
                //calculate Spur lebel
                for (ResultIndex = 0; ResultIndex < mSubTests.Count; ResultIndex++)
                {
                    mDrivingData.GetData(mSubTests[ResultIndex].ToString(), "InputFreq(MHz)", out InputFreqS);
                    mDrivingData.GetData(mSubTests[ResultIndex].ToString(), "InputLevel(dBm)", out inputlevel);
                    mDrivingData.GetData(mSubTests[ResultIndex].ToString(), "Cable Loss(dB)", out CableLoss);
                    // PA, FilterChannel, LL(dB) and UL(dB) are read for every row before the
                    // repeat and abort check, so an unparseable cell fails the row even when the
                    // row is then skipped.
                    mDrivingData.GetData(mSubTests[ResultIndex].ToString(), "PA", out PAN);
                    mDrivingData.GetData(mSubTests[ResultIndex].ToString(), "FilterChannel", out FilterChannel);
                    mDrivingData.GetData(mSubTests[ResultIndex].ToString(), "LL(dB)", out LL);
                    mDrivingData.GetData(mSubTests[ResultIndex].ToString(), "UL(dB)", out UL);
                    // Once a sweep repeat or an abort is requested, the remaining rows of the
                    // current sweep are skipped. The outer loop then either starts a new sweep or
                    // ends.
                    if (testRepeat == false && AbortRequested == false)
                    {
                        // Repeats the same row while checkFlagsAndPause reports condRepeat.
                        do
                        {
                            #region 开关打开
                            for (int i = 0; i < filterchannel.GetLength(1); i++)
                            {
                                addr = string.Format("ROUTe:CLOSe (@{0})", filterchannel[FilterChannel, i]);
                                ((InstrumentBase)(this.mRFSWITCH)).WriteDevice(addr);
                            }	
                            // Only a PA value of exactly 1 writes 0x00 to both switch numbers. Any
                            // other value, 0 included, writes 0x01. RfAtten_Write is called after
                            // both numbers are set.
                            if (PAN == 1)
                            {
                                mDCboard.SW_1_Num = 0x00;
                                mDCboard.SW_2_Num = 0x00;	
                                mDCboard.RfAtten_Write();	
                            }
                            else
                            {
                                mDCboard.SW_1_Num = 0x01;
                                mDCboard.SW_2_Num = 0x01;	
                                mDCboard.RfAtten_Write();
                            }					
                            #endregion

                            #region 信号频率和功率设置
                            addr = String.Format(":SOURce:FREQuency:CW {0} MHz", InputFreqS);
                            ((InstrumentBase)(this.mMSG2)).WriteDevice(addr);	
                            // The cable loss is added so that the level at the far end of the
                            // cable equals the CSV level. For example, -10 dBm with 2 dB of loss
                            // sets the source to -8 dBm.
                            addr = String.Format(":SOURce:POWer:AMPLitude {0} dBm", inputlevel + CableLoss);
                            ((InstrumentBase)(this.mMSG2)).WriteDevice(addr);
                            ((InstrumentBase)(this.mMSG2)).WriteDevice("*OPC?");
                            ((InstrumentBase)(this.mMSG2)).ReadDevice();
                            #endregion

                            #region 
                            // The board is first set up for the frequency the source emits. The
                            // marker peak read below is stored as the low reading, L.
                            mDCboard.inputfreq = (decimal)InputFreqS;
	                        mDCboard.InputFreq_to_VCOfreq();
	                        mDCboard.InputFreq_to_Channelswitch();	
                            #endregion

                            #region 测试信号频率点功率值
                            // A short pause before the single sweep. Continuous sweeping was
                            // turned off in the preset, so INITiate:IMMediate starts exactly one
                            // sweep.
                            Thread.Sleep(10);
                            mPSA.WriteDevice(":INITiate:IMMediate");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                            string readStr = mPSA.ReadDevice();
                            OutputPowerMean_L = Convert.ToDouble(readStr);

                            #endregion

                            #region 读取频率值改变后的offset值

                            // The source stays at the same frequency while the board is set up for
                            // twice that frequency. For example, 100 MHz becomes 200. The next
                            // peak reading is stored as H.
                            mDCboard.inputfreq = (decimal)InputFreqS  * 2;
	                        mDCboard.InputFreq_to_VCOfreq();
	                        mDCboard.InputFreq_to_Channelswitch();	

                            #endregion

                        Thread.Sleep(50);
                            // Averaging over 10 sweeps applies only to the H reading. It is
                            // switched off again afterwards so that the next row's L reading is
                            // taken from a single sweep.
                            mPSA.WriteDevice(":SENSe:AVERage:COUNt 10");
                            mPSA.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.WriteDevice(":INITiate:IMMediate");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                            readStr = mPSA.ReadDevice();
                            OutputPowerMean_H = Convert.ToDouble(readStr);
                            mPSA.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.WriteDevice("*OPC?");
                            mPSA.ReadDevice();
                            #region 各数据赋值，打印和判断

                            // The logged columns are PA, frequency, L, H and H minus L, each in a
                            // 10-character field, with three decimals for the three levels.
                            string format = "{0,-10}{1,-10}{2,-10:F3}{3,-10:F3}{4,-10:F3}| ";
                            result = string.Format(format, PAN, InputFreqS,
                                                   OutputPowerMean_L, OutputPowerMean_H,OutputPowerMean_H - OutputPowerMean_L);

                            // The variable is reused for the judged value: the input level minus
                            // the difference H minus L. For example, with an input of -10, L = -5
                            // and H = -65, the difference is -60 and the result is 50. The raw H
                            // has already been written into the log text above.
                            OutputPowerMean_H = inputlevel - (OutputPowerMean_H - OutputPowerMean_L);

                            // Both limits are inclusive. A value outside them adds "FAIL" to the
                            // line and fails the whole sweep, even if later rows pass.
                            if (OutputPowerMean_H >= LL && OutputPowerMean_H <= UL)
                            {
                                format = "{0}{1,-10:F3}{2,-10}{3,-10}  ";
                                result = string.Format(format, new object[] { result, OutputPowerMean_H, LL, UL });
                                LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, result);
                            }
                            else
                            {
                                format = "{0}{1,-10:F3}{2,-10}{3,-10}  FAIL";
                                result = string.Format(format, new object[] { result, OutputPowerMean_H, LL, UL });
                                LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Normal, result);
                                testResult = PrimaryOutcome.Fail;
                            }                           
                
                            // Every pass appends one line to this buffer, repeated rows included.
                            // The counter is not reset here, so the lines build up across sweeps
                            // as well.
                            sTempPrintResults[mPADB_str_count] = result;
                            mPADB_str_count++;
                            
                            // Sets condRepeat, testRepeat and abortFlag, which drive the inner and
                            // outer loops.
                            checkFlagsAndPause(ResultIndex, OutputPowerMean_H,"", out condRepeat, out testRepeat ,out abortFlag );
	                        // An abort overrides Pass or Fail for this sweep. The check at the top
	                        // of the row loop then skips any rows left.
	                        if (AbortRequested == true)
		                        testResult = PrimaryOutcome.Abort;
                        } while (condRepeat == true);
                    #endregion
                    }
                    
                }
            } while (testRepeat == true);
            // A "PADB STOP" marker goes after the last collected line, and the buffer is then
            // stored once under the DC configuration type with the current local time.
            sTempPrintResults[mPADB_str_count] = "PADB STOP";
            StorePADB(Convert.ToInt16(ePADBConfigType.DC_PADB_Config), "DCSHI", DateTime.Now.ToString());

            return testResult;
        }
        #endregion

      }

}
