#region File Overview

/********************************************************************
* File Name:
*     DCPreampGainTest.cs
* 
* Description:
*     This file contains the Measurement DCPreampGainTest for the M9430x Source.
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
using Agilent.TMFramework.ComponentModel;

using Agilent.TMDeveloper.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.DutDrivers.MBO.Standalone;

using Agilent.SAFaultDetectives.TestLib;

using Agilent.NPIM943X.Downconverter;



namespace Agilent.CalTest.Modules.M9430xPretest.Measurements 
{
    [CalTestAlgorithm(222, "DCPreampGainTest", OperationTypeEnum.Integer)]
    [DesignerCategory("Code")]
    internal class DCPreampGainTest : M9430xPretestBase
    {
        #region Member Variables

        #region Submodule Declarations

        [Resource(ResourceKind.SubModule, "PSA")]
        protected M9430xDutDriver mPSA;
        protected M9430xDutDriver mMSG;
        #endregion // Submodule Declarations

        protected Register_Analyzer mDCboard;
        #endregion // Member Variables

        #region Constructors

        public DCPreampGainTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public DCPreampGainTest()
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

            mPSA = (M9430xDutDriver)SubmoduleService.GetSubmodule(this, "PSA", typeof(M9430xDutDriver));
            mMSG = (M9430xDutDriver)SubmoduleService.GetSubmodule(this, "MSG", typeof(M9430xDutDriver));

            mDCboard = new Register_Analyzer();


            // Get CSV parameters
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCPreampGainTest.csv");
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
            mMSG.WriteDevice("*RST");
            mPSA.Dispose();
            mMSG.Dispose();

            mDCboard.Close_Analyzer();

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
        static private uint[] latchValues = new uint[latchList.Length];

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool condRepeat = false;
            bool testRepeat = false;
            bool abortFlag = false;

            int CurOp = OperationNumber;

            string cmdstring, result;
            string strReading = "";
            double PAoff_level,PAon_level;
            double ActualValue;
            string MessageName;

            PrimaryOutcome Retval;
            string strData;

            double inputfreq, LowLimit, HighLimit, inputlevel;
            double Outputfreq;


            do
            {
                Retval = PrimaryOutcome.Pass;
                testRepeat = false;

                mPSA.WriteDevice(":SYSTem:PRESet");
                mPSA.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
                mPSA.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");


                mPSA.WriteDevice(":INITiate:CONTinuous OFF");
                mPSA.WriteDevice("*OPC?");
                mPSA.ReadDevice();

                mMSG.WriteDevice("*RST");
                mMSG.WriteDevice(":OUTPut:STATe ON");

                mDCboard.Ininitial_Analyzer();
                mDCboard.ReferenceStateSet();

                MessageName = string.Format("DCPreampGainTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                    "Meas", "freq", "Input", "Output", "Output", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                    "", "", "level", "PAOFF", "PAON", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                    "", "(MHz)", "(dBm)", "(dBm)", "(dBm)", "(dB)      (dB)     (dB)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                MessageName = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}",
                    "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                for (int index = 0; index < mSubTests.Count; index = index + 1)
                {
                    if (testRepeat || AbortRequested) break;
                    do
                    {
                        mDrivingData.GetData(mSubTests[index].ToString(), "Meas", out strData);
                        mDrivingData.GetData(mSubTests[index].ToString(), "freq(MHz)", out inputfreq);
                        mDrivingData.GetData(mSubTests[index].ToString(), "inputlevel(dBm)", out inputlevel);
                        mDrivingData.GetData(mSubTests[index].ToString(), "LL(dBm)", out LowLimit);
                        mDrivingData.GetData(mSubTests[index].ToString(), "UL(dBm)", out HighLimit);

                        mDrivingData.GetData(mSubTests[index].ToString(), "outputfreq(MHz)", out Outputfreq);

                        result = string.Format("{0,-10}{1,-10}{2,-10}", "PAGain", inputfreq, inputlevel);

                        cmdstring = (":SENSe:FREQuency:CENTer " + Outputfreq + " MHz");
                        mPSA.WriteDevice(cmdstring);
                        cmdstring = (":SOURce:FREQuency:CW " + inputfreq + " MHz");
                        mMSG.WriteDevice(cmdstring);
                        cmdstring = (":SOURce:POWer:AMPLitude " + inputlevel + " dBm");
                        mMSG.WriteDevice(cmdstring);
                        mPSA.WriteDevice("*OPC?");
                        mPSA.ReadDevice();

                        mDCboard.inputfreq = (decimal)inputfreq;
                        mDCboard.InputFreq_to_VCOfreq();
                        mDCboard.VCOfreq_to_AT2();
                        mDCboard.InputFreq_to_Channelswitch();

                        System.Threading.Thread.Sleep(10);


                        mPSA.WriteDevice(":INITiate:IMMediate");                        
                        mPSA.WriteDevice("*OPC?");
                        mPSA.ReadDevice();
                        mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                        mPSA.WriteDevice("*OPC?");
                        mPSA.ReadDevice();
                        mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                        strReading = mPSA.ReadDevice();
                        PAoff_level = Convert.ToDouble(strReading);

                        result = string.Format("{0,-30}{1,-10}", result, PAoff_level);

                        mDCboard.SW_1_Num = 0;
                        mDCboard.SW_2_Num = 0;
                        mDCboard.RfAtten_Write();
                        System.Threading.Thread.Sleep(10);
                                                

                        mPSA.WriteDevice(":INITiate:IMMediate");
                        mPSA.WriteDevice("*OPC?");
                        mPSA.ReadDevice();
                        mPSA.WriteDevice(":CALCulate:MARKer1:MAXimum");
                        mPSA.WriteDevice("*OPC?");
                        mPSA.ReadDevice();
                        mPSA.WriteDevice(":CALCulate:MARKer1:Y?");
                        strReading = mPSA.ReadDevice();
                        PAon_level = Convert.ToDouble(strReading);

                        ActualValue = PAon_level - PAoff_level;
                        result = string.Format("{0,-40}{1,-10}| ", result, PAon_level);

#if (!LAB_TEST)
                        checkFlagsAndPause(index, ActualValue, "", out condRepeat, out testRepeat, out abortFlag);
                        if (AbortRequested) Retval = PrimaryOutcome.Aborted;
#endif
                        if ((ActualValue >= LowLimit) && (ActualValue <= HighLimit))
                        {
                            MessageName = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", result, ActualValue, LowLimit, HighLimit);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                        }
                        else
                        {
                            MessageName = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", result, ActualValue, LowLimit, HighLimit);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.SUMMARY, MessageName);
                            Retval = PrimaryOutcome.Fail;
                        }
                        sTempPrintResults[mPADB_str_count] = MessageName; mPADB_str_count++;
                    }
                    while (condRepeat);
                }
            }
            while (testRepeat);
            sTempPrintResults[mPADB_str_count] = "PADB STOP";

            StorePADB(Convert.ToInt16(ePADBConfigType.DC_PADB_Config), "DCPreampGainTest", DateTime.Now.ToString());
            return Retval;
        }
        #endregion // Base Class Over-ride Methods

    }//end DC Preamp
}
