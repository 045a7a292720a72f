using System;
using System.ComponentModel;
using System.Data;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.CalTest.Common.CalTestResult;  //for resultset in event
using System.Threading;
using System.Windows.Forms;
using CXACommonLib.CSVData;
using Agilent.NPIM943X.Downconverter;

using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;

/*****************************************************************************************************
 *             Includes definition of Calibration & Performance Test class derived from CalTestBase. It will implement 
 *             the essential functions to execute the test
 *****************************************************************************************************/
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithm(218, "DCC2KACPTest", OperationTypeEnum.Performance, OperationRecoverTypeEnum.None),
    DesignerCategory("Code")]

    internal class DCC2KACPTest : M9430xPretestBase
    {
        /// <summary>
        /// Variable declaration - User must define mandatory test variables using System resources.
        /// </summary>

        [Resource(ResourceKind.GpibInstrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        [Resource(ResourceKind.GpibInstrument, "SG")]
        protected IMXGRfSource mMSG;
        
        protected Register_Analyzer mDCboard;

        /// <summary>
        ///  User defined variable all start from here.
        /// </summary>

        protected double[] MXGInputlevel; /*MXG input power lolvel*/ 
        protected double[] centerfreq; /*center frequencies under test*/
        protected double[] testitemorder_ACP; /*testitem order*/
        protected double[] lowerLimit_ACP; 
        protected double[] upperLimit_ACP;
        protected double[] mAT3;
        protected double[] mAT27;
        protected int [] LORange;
        protected String arbfilename;

        protected String[] testitemname_ACP;

        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];


        public DCC2KACPTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public DCC2KACPTest()
            : base()
        {
        }

        protected override void UserSetup()
        {
            string lstermStr = "DCC2KACPTest";
            base.UserSetup();
            
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mDCboard = new Register_Analyzer();
            
            CXACommonLib.CSVData.CSVDrivingData csvdata = new CXACommonLib.CSVData.CSVDrivingData(ConfigurationService.WorkingDirectory + "\\" + "csv"+ "\\" + "DCC2KACPTest.csv");

            csvdata.GetData(lstermStr, "Filename", ref arbfilename);
            csvdata.GetData(lstermStr, "Freq(MHz)", ref centerfreq, true);
            csvdata.GetData(lstermStr, "MXGInputLevel(dBm)", ref MXGInputlevel, true);
            csvdata.GetData(lstermStr, "testitemname_ACP", ref testitemname_ACP);
            csvdata.GetData(lstermStr, "testitemorder_ACP", ref testitemorder_ACP, true);
            csvdata.GetData(lstermStr, "LL_ACP", ref lowerLimit_ACP, true);
            csvdata.GetData(lstermStr, "UL_ACP", ref upperLimit_ACP, true);
            csvdata.GetData(lstermStr, "LORange(dB)", ref LORange);
            csvdata.GetData(lstermStr, "AT3", ref mAT3, true);
            csvdata.GetData(lstermStr, "AT27", ref mAT27, true);
            
            // Close the csv file
            csvdata.Clear();
        }
        /// <summary>
        /// UserCleanup is run after every pass and recover of the test.
        /// Use it to reset or return instruments to a “safe” state.
        /// </summary>

        protected override void UserCleanup()
        {
            String returnString = null;

            mPSA.DirectIOCommands.WriteDevice("inst \"SA\"");
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref returnString);
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref returnString);

            mMSG.DirectIOCommands.WriteDevice("*RST");

            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }

        /// <summary>
        /// Calculate the inputfreq to central freq of IF (for ACP handling)
        /// </summary>
        /// <param name="inputfreq"></param>
        /// <param name="centerfreq"></param>
        /// <param name="sweepfreq"></param>
        /// <returns></returns>
        public double InputfreqCalculateToSACF(double inputfreq, double centerfreq, double sweepfreq)
        {
            // The band edges are checked in order and each upper bound is inclusive, so 1000,
            // 2110, 3200, 3900 and 4500 MHz fall into the lower band. These values mirror
            // InputfreqCalculateToVCOfreq, and the two methods must be changed together.
            double offsetfreq = 1700;// IF frequency used on this test
            // LO frequency in MHz taken from element 0 of the static Register_Analyzer table. It
            // is read on every call, so a change to that table changes every result. The sweepfreq
            // and centerfreq parameters are never used.
            double lo1freq = (double)Register_Analyzer.LO2_PLL_value[0];//PLL2 value, fixed(LO at 1st mixer);
            double lo2freq = 6800;//PLL6 value, fixed;
            double cf;
            if (inputfreq >= 10 && inputfreq <= 1000)
            {
                // Example for the low band: with a 500 MHz input and an LO of 2000, cf = 500 +
                // 1700 - 2000 = 200.
                cf = inputfreq + offsetfreq - lo1freq;
            }
            else if (inputfreq > 1000 && inputfreq <= 2110)
            {
                // Lower sideband: the input sits below the LO, so the IF is the LO minus the
                // input.
                cf = lo1freq - inputfreq;
            }
            else if (inputfreq > 2110 && inputfreq <= 3200)
            {
                cf = inputfreq - lo1freq;
            }
            else if (inputfreq > 3200 && inputfreq <= 3900)
            {
                // This band adds the 1700 offset back in, the same way the 10-1000 MHz band does,
                // but with the LO and input swapped.
                cf = lo1freq - inputfreq + offsetfreq;
            }
            
            else if (inputfreq > 3900 && inputfreq <= 4500)
            {
                // This band and the ones above it fold through the fixed 6800 second LO, so the
                // sign of the input term changes from band to band.
                cf = lo2freq - inputfreq - lo1freq;
            }
            else if (inputfreq > 4500 && inputfreq <= 6000)
            {
                cf = lo1freq + inputfreq - lo2freq;
            }
            else 
            {
                // Inputs above 6000 MHz and inputs below 10 MHz, zero or negative inputs included,
                // all reach this branch and use the 4500-6000 formula.
                cf = lo1freq + inputfreq - lo2freq;//high band, no change, e.g PLL1: (DC,L)=(2,3)
            }
 
            return cf;
        }
        /// <summary>
        /// Calculate the inputfreq to central freq of IF (Normal method)
        /// </summary>
        /// <param name="inputfreq"></param>
        /// <param name="ifcenterfreq"></param>
        /// <returns></returns>
        public double InputfreqCalculateToVCOfreq(double inputfreq, double ifcenterfreq)
        {
            // Band edges must match InputfreqCalculateToSACF. Each branch is the inverse of the
            // corresponding cf formula there, solved for the VCO frequency.
            double offsetfreq = 1700;// IF frequency used on this test
            double cf = ifcenterfreq;
            // Any input outside 10-6000 MHz, zero and negative included, matches no branch and
            // returns this default of 50.
            double vcofreq = 50;
           
            double lo2freq = 6800;
            if (inputfreq >= 10 && inputfreq <= 1000)
            {
                // Example: 500 MHz input with a 200 MHz IF gives 500 + 1700 - 200 = 2000. That is
                // the LO used in the forward example, so the two methods round-trip.
                vcofreq = inputfreq + offsetfreq - cf;
            }
            else if (inputfreq > 1000 && inputfreq <= 2110)
            {
                vcofreq = inputfreq + cf;
            }
            
            else if (inputfreq > 2110 && inputfreq <= 3200)
            {
                vcofreq = inputfreq - cf;
            }
            else if (inputfreq > 3200 && inputfreq <= 3900)
            {
                vcofreq = inputfreq - offsetfreq + cf;
            }
            else if (inputfreq > 3900 && inputfreq <= 4500)
            {
                vcofreq = lo2freq - inputfreq - cf;
            }
            else if (inputfreq > 4500 && inputfreq <= 6000)
            {
                vcofreq = lo2freq - inputfreq + cf;
            }
            return vcofreq;
        }
      
        
        /// <summary>
		/// Users must define their own UserRun( )-
        /// programmatic interface for the Test Module.
        /// All test functionality will be placed in this function call.
        /// </summary>
        /// <param name="passParameters"></param>
        /// <returns></returns>

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool abortFlag = false;
            bool condRepeat = false;
            // This holds the operation number and is never read again.
            int ProcessTimer = OperationNumber;     //Timer to check how long this test has been running.

            string sendString = null;
            string recvString = null;
            string acpString = null;

            string[] tmpstringlist;
            
            double value = 0;

            double AT2;
            double tempValue;
            double AT2Flag;

            int i;


            /*****************************************************************************
             *             Define a string parameter (format and type) for the results logging
             *             logParaDef will be used to define parameter types while write log in the XML format file, the format will be string.
             *****************************************************************************/
            string logParaDef;

            string tempStr0;                //used for ACP test items
            string resultStr0;

            PrimaryOutcome currentTestResult = PrimaryOutcome.Passed; /*point to the measurement result of this test*/
            string resultStr = "";

            /*user define the frequencys which need to be tested when start test item*/
            SetProgressBarTotalSteps(centerfreq.Length);  //updates progress bar with total number of test frequencies

            /*****************************************************************************
             *             Putting test inside a do/while loop to be able to do recursive pass without failure.
             *****************************************************************************/
            do
            {

                // Reset on every repeat, so only the last pass decides the outcome.
                currentTestResult = PrimaryOutcome.Passed;/*assume the measurement result would be pass firstly*/
                testRepeat = false;
                // The analyzer is switched to the CDMA2K application before presetting, so the
                // preset and every later command apply to that mode.
                mPSA.DirectIOCommands.WriteDevice("inst \"CDMA2K\"");   //PSA display in the front
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref recvString);
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");    //set the PSA to initialized state
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref recvString);
                //Set to CDMA2000 MS mode
                mPSA.DirectIOCommands.WriteDevice("RADio:STANdard:Device MS");
                // 300 MHz is a placeholder centre frequency. The per-frequency loop never retunes
                // the analyzer.
                sendString = string.Format("Freq:center {0} MHz", 300);
                //Use ACP measurement function
                mPSA.DirectIOCommands.WriteDevice(sendString);
                mPSA.DirectIOCommands.WriteDevice("CONFigure:ACP");
                //Set the acquisition avearge count which would be repeated to get the average result for 3 times
                mPSA.DirectIOCommands.WriteDevice("ACP:AVERage:COUNT 3");
                mPSA.DirectIOCommands.WriteDevice("sweep:egate 0");
                mPSA.DirectIOCommands.WriteDevice("ACP:BAND 1kHz");
                mPSA.DirectIOCommands.WriteDevice("ACP:BAND:VID 10kHz");
                // Single-sweep mode. Each init:ACP followed by *OPC? then completes exactly one
                // acquisition before the fetch.
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous " + "OFF");
              
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref recvString);
                mMSG.DirectIOCommands.WriteDevice("*RST");      //set the MSG to initialized state
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");//use RF port
                // The waveform file named in the CSV is copied from secure storage into baseband
                // memory before it is selected. The file name is used unchanged in both paths.
                sendString = string.Format("mem:copy \"/user/securewave/{0}\",\"/USER/BBG1/WAVEFORM/{1}\"",
                    arbfilename, arbfilename);
                mMSG.DirectIOCommands.WriteDevice(sendString);
                sendString = string.Format(":SOURce:RADio:ARB:WAVeform 'ARBI:{0}'", arbfilename);
                mMSG.DirectIOCommands.WriteDevice(sendString);
                mMSG.DirectIOCommands.WriteDevice(":SOURce:RADio:ARB on");
                mMSG.DirectIOCommands.WriteDevice(":DM:INT:CHAN:CORR ON");
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref recvString);
                // The hardware variant must be set before Ininitial_Analyzer, which may depend on
                // it.
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.Ininitial_Analyzer();                  /*initial the downconvert DUT and set it back to the original state*/
                mDCboard.ReferenceStateSet();

                sStationName = SystemInformation.ComputerName;

                /*****************************************************************************
                 * output the programe infomation*
                 *                   output the test name
                 *****************************************************************************/

                tempStr0 = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                tempStr0 = string.Format("DCC2KACPTest");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);




           

                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";  //setup title
                tempStr0 = string.Format(tempStr0, "InputFreq", "Output", "AT3", "AT27", "AT2", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
                tempStr0 = string.Format(tempStr0, "", "Level", "", "", "", ""); //set second line of title
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
                tempStr0 = string.Format(tempStr0, "(MHz)", "(dBm)", "", "", "", "()      ()     ()   "); //set third line of title
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

                tempStr0 = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}| {5}";
                tempStr0 = string.Format(tempStr0, "----", "----", "----", "----", "", "-----------------------"); //set forth line of title
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Operation, tempStr0);

              


                // The arrays MXGInputlevel, mAT3 and mAT27 are indexed by i. Each must have at
                // least as many entries as centerfreq, or the loop throws.
                for (i = 0; i < centerfreq.Length; i++)//frequencys
                {
                    //write the generator to ready to output correlated power under this frequency
                    sendString = string.Format(":SOURce:FREQuency:CW {0} MHz", centerfreq[i]);
                    mMSG.DirectIOCommands.WriteDevice(sendString);
                    sendString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", MXGInputlevel[i]);
                    mMSG.DirectIOCommands.WriteDevice(sendString);

                    //update ink-down for current frequency under test
                    mDCboard.inputfreq = (Decimal)centerfreq[i];
                    mDCboard.InputFreq_to_VCOfreq();
                    mDCboard.VCOfreq_to_AT2();
                    mDCboard.InputFreq_to_Channelswitch();
                    mDCboard.AT3 = (uint)mAT3[i];
                    mDCboard.AT27 = (uint)mAT27[i];
                    mDCboard.IF_SEL_1_2_Num = 3;
                    mDCboard.IF_SEL_3_4_Num = 3;
                    mDCboard.RfAtten_Write();

                    // This 10 ms pause lets the attenuator settle after the write.
                    Thread.Sleep(10);                  

                    // This is the nominal AT2 value derived for this frequency. Each LORange step
                    // is added to this base, not to the previous step's value.
                    AT2 = mDCboard.AT2;

                    // The search starts at 100 so that the first item-5 reading is always lower
                    // and gets recorded. tempValue and AT2Flag are not used after the loop.
                    tempValue = 100;
                    AT2Flag = 0;

                    // Every LORange offset is measured and logged against limits. A failure at any
                    // offset fails the whole test, not only the best one.
                    for (int j = 0; j < LORange.Length; j++)  // Loop for finding best AT2 setting
                    {
                        //Set the AT2 setting and output RF
                        mDCboard.AT2 = AT2 + LORange[j];
                        mDCboard.RfControl_Write();
                        Thread.Sleep(10);  //wait

                        // Once a pause or abort is requested, the remaining offsets and
                        // frequencies are skipped without measuring. The loops still run to the
                        // end.
                        if (!testRepeat && !AbortRequested)
                        {
                            do //measurement loop
                            {

                                //Set 1 count measurement and get the lowest dB as current sweep power  
                                mPSA.DirectIOCommands.WriteDevice("ACP:AVERage:COUNT 1");/*set the number of the repeated mesurement of ACP as 1*/
                                mPSA.DirectIOCommands.WriteDevice("ACP:AVERage ON");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);
                                mPSA.DirectIOCommands.WriteDevice("init:ACP");/*restart measurement*/
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);/*after the connection with Analyzer becoming avaliable, continue the following commands*/

                               
                                // The input range is re-optimised for this frequency and AT2
                                // setting before the 3-average measurement that is actually used.
                                mPSA.DirectIOCommands.WriteDevice(":POWer:RANGe:OPTimize IMMediate");
                                Thread.Sleep(100);
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);
                                
                                //Restart the measurement for avearge count 3 to improve accuracy
                                mPSA.DirectIOCommands.WriteDevice("ACP:AVERage:COUNT 3");
                                mPSA.DirectIOCommands.WriteDevice("init:ACP");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);

                                //Get the measurement result
                                mPSA.DirectIOCommands.WriteDevice("Fetch:ACP?");
                                mPSA.DirectIOCommands.ReadDevice(ref acpString);
                                mPSA.DirectIOCommands.WriteDevice("ACP:AVERage OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref recvString);

                               
                                
                                // If the reply has fewer than 28 fields, it is padded with zeros
                                // up to 28. Any item index beyond the returned fields then reads 0
                                // instead of throwing. A non-numeric field throws a
                                // FormatException.
                                tmpstringlist = acpString.Split(',');
                                int DoubleListCount;
                                if (tmpstringlist.Length < 28) DoubleListCount = 28;
                                else DoubleListCount = tmpstringlist.Length;
                                double[] DoubleList = new double[DoubleListCount];
                                for (int a = 0; a < DoubleList.Length; a++)
                                {
                                    DoubleList[a] = 0;
                                }
                                for (int a = 0; a < tmpstringlist.Length; a++)
                                {
                                    DoubleList[a] = Convert.ToDouble(tmpstringlist[a]);
                                }

                                {  //Update results

                                    for (int m = 0; m < testitemname_ACP.Length; m++) /* measurement for each test condition */
                                    {
                                        // testitemorder_ACP is 1-based. A value of 0, or one above
                                        // the padded length, throws IndexOutOfRangeException.
                                        value = DoubleList[(int)(testitemorder_ACP[m]) - 1];  //current measurement value append to double type container
                                        
                                        // Only the result at position 5 drives the search for the
                                        // lowest reading across AT2 offsets.
                                        if (testitemorder_ACP[m] == 5)
                                        {
                                            if (value < tempValue)
                                            {
                                                tempValue = value;
                                                AT2Flag = LORange[j];
                                            }
                                        }

                                        resultStr = string.Format(//write current test data the log
                                            "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-20}| ", centerfreq[i], MXGInputlevel[i],
                                            mAT3[i], mAT27[i] * 2, mDCboard.AT2, testitemname_ACP[m]);


                                        //judge the test result if in the limit value, display in the transfer window with following message
                                        if (value >= lowerLimit_ACP[m] && value <= upperLimit_ACP[m])
                                        {
                                            resultStr0 = string.Format("{0}{1,-20:G}{2,-10}{3,-10}  ",
                                               resultStr, value, lowerLimit_ACP[m], upperLimit_ACP[m]);
                                        }
                                        //if fail, write the message with fail into the transfer window and log, reset currentTestResult with fail value
                                        else
                                        {
                                            resultStr0 = string.Format("{0}{1,-20:G}{2,-10}{3,-10}  Fail",
                                               resultStr, value, lowerLimit_ACP[m], upperLimit_ACP[m]);
                                            currentTestResult = PrimaryOutcome.Failed;
                                        }
                                        //Use for log to the MDF file for the product specific the first column's content,format's content             
                                        logParaDef = string.Format("inputfreq(double);MXGlLevel(double);AT3(double);AT27(double);AT2(double);item(string)");
                                        //Use for log to the MDF file for the product specific the first column's content
                                        resultStr0 = string.Format("{0};{1};{2};{3};{4};{5}",
                                               centerfreq[i], MXGInputlevel[i], mAT3[i], mAT27[i] * 2, mDCboard.AT2, testitemname_ACP[m]);
                                        bool Pass = MiscUtils.CheckLimits(value, lowerLimit_ACP[m], upperLimit_ACP[m]);
                                        StatusService.UpdateConditionStatus(this, resultStr0, value, lowerLimit_ACP[m],
                                          upperLimit_ACP[m], Pass ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                                    } //end ACP measurement 

                                } //end of each testing loop

                                // The pause check receives the value of the last item in the list,
                                // not any particular one.
                                checkFlagsAndPause(i, value, "", out condRepeat, out testRepeat, out abortFlag);

                                // check for abort
                                if (AbortRequested)
                                    currentTestResult = PrimaryOutcome.Aborted;
                            } while (condRepeat); //end of measurement loop
                            // Progress is advanced once per AT2 offset, not once per frequency.
                            IncrementProgress();
                        }
                    }
                }
            } while (testRepeat);//end of channel
            



            return currentTestResult;   //passes the test result to the module wrapper


        }

    }

}
