/*
 * Measures receiver noise figure over frequency using the analyzer's noise figure mode, with one
 * subtest per row of the main CSV. UserSetup must run first, because it loads mDrivingData and
 * mSubTests and fetches mPXA for UserRun. For each subtest, UserRun reads the settings, pulls that
 * subtest's frequency and limit column from a second CSV, then configures and calibrates the
 * analyzer with operator prompts. It then sets the RFIO switches, sweeps once per noise figure
 * path and reads a marker at each frequency, logging each reading against its limits.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ModuleFramework;

using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils; // To access configuration tags

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(844, "Cannon25RFIONoiseFigureTest",OperationTypeEnum.Unknown)]
    internal class Cannon25RFIONoiseFigureTest : RFIOPretestBaseCannon25
    {
        //Add new instrument resources here
        [Resource((ResourceKind)ResourceKindEnum.InstrumentDriver, "SA")]
        protected IMXASpectrumAnalyzer mPXA = null;

        /// <summary>
        /// Only Thru is used by name. Its integer value, 10, serves as the channel number when the
        /// NF channel is off, and it differs from the starting value of -1, so the first point
        /// still sweeps.
        /// </summary>
        public enum RcvNFPath
        {
            // RFIO Receiver path, for calculated NF, tweak from CCBH31 LTE Noise FIGURE
            NF1425_1560,
            NF1620_1820,
            NF1820_2030,
            NF2100_2200,
            NF2300_2500,
            NF2500_2700,
            NF3400_3620,
            NF4900_5150,
            NF5150_5400,
            NF5400_5650,
            Thru,
        }
        public Cannon25RFIONoiseFigureTest(System.ComponentModel.IContainer container)
            : base(container)
        {}
        public Cannon25RFIONoiseFigureTest()
        {}

        /// <summary>
        /// Runs the subtests in mSubTests order and returns Status after the last one. An invalid
        /// port or a non-numeric marker reply throws, so later subtests are skipped. Each subtest
        /// blocks on message boxes, an 80 s calibration wait and 30 s per sweep.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            string subTest;
            string port;
            bool NFChannelEn;
            double SARBW;
            double points;
            double average;

            string keyData;

            // Cleared for each subtest, so the lists hold only the current subtest's points. Index
            // m refers to the same frequency in all three lists.
            ArrayList freqList = new ArrayList();
            ArrayList upperLimitList = new ArrayList();
            ArrayList lowerLimitList = new ArrayList();

            SetProgressBarTotalSteps(mSubTests.Count);

            // Each row of this CSV is one frequency point, and each subtest has its own set of
            // columns.
            CSVDrivingData freqDrivingData = new CSVDrivingData(
                ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIONoiseFigureTestCannon25Points.csv");

            ArrayList freqKeyDatalist = freqDrivingData.GetKeyDataList();

            string PXAid = null;
            string RcvPowCal = null;
            double ActualValue;

            string str = System.Windows.Forms.SystemInformation.ComputerName;
            string loggingmsg = string.Format("TestStation: {0}", str);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, loggingmsg);
            loggingmsg = string.Format("RFIOTemperature: {0:F2}", RFIODriver.ReadRFIOTemperature());
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LOW, loggingmsg);

            RFIODriver.Set_Rec_Attn(0);// set to bypass for 
            RFIODriver.Set_UpLink_PA_On_Off(false);

            // Shown only for manual harness tests. MessageBox.Show blocks until the operator
            // closes it.
            if (true == bRFIOHarnessManualTest)
            {
                string message1;
                message1 = string.Format("Please connect Noise Source to PXA, manual calibrate, if don't need, just click to skip");
                System.Windows.Forms.MessageBox.Show(message1);

                message1 = string.Format("Please connect Noise Source to Rx port, Rx output to PXA");
                System.Windows.Forms.MessageBox.Show(message1);
            }

            int curchannel, prevchannel;

            for (int i = 0; i < mSubTests.Count; i++)
            {
                subTest = mSubTests[i].ToString();

                //Get inputs and limits
                mDrivingData.GetData(subTest, "Port", out port);
                // This choice holds for the whole subtest. True selects an NF channel per
                // frequency, and false uses the thru path.
                mDrivingData.GetData(subTest, "NFChannel", out NFChannelEn);
                mDrivingData.GetData(subTest, "SARBW(kHz)", out SARBW);
                mDrivingData.GetData(subTest, "Points", out points);
                mDrivingData.GetData(subTest, "Average", out average);

                freqList.Clear();
                upperLimitList.Clear();
                lowerLimitList.Clear();
                // 2. Read in frequency, limits for each SubTest

                for (int j = 0; j < freqKeyDatalist.Count; j++)
                {
                    // The column names use the subtest index i, not the row index j. For the third
                    // subtest (i = 2), every row is read from Freq2, UpperLimits2 and
                    // LowerLimits2. Reordering the main CSV rows therefore changes which columns a
                    // subtest gets.
                    string freqkey = "Freq" + i.ToString();
                    string UpperLkey = "UpperLimits" + i.ToString();
                    string LowerLKey = "LowerLimits" + i.ToString();
                    keyData = freqKeyDatalist[j].ToString();
                    double tplfreq;

                    //Get data
                    freqDrivingData.GetData(keyData, freqkey, out tplfreq);
                    freqList.Add(tplfreq);

                    //Get upper and lower limits
                    freqDrivingData.GetData(keyData, UpperLkey, out tplfreq);
                    upperLimitList.Add(tplfreq);
                    freqDrivingData.GetData(keyData, LowerLKey, out tplfreq);
                    lowerLimitList.Add(tplfreq);
                }

                //3. Configure measurement driver
                mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPXA.DirectIOCommands.WriteDevice(":INSTrument NFIGURE");
                mPXA.DirectIOCommands.WriteDevice(":CONFigure:NFIGure");
                mPXA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                // Reading the *OPC? reply blocks until the earlier commands have finished. PXAid
                // only receives that reply.
                mPXA.DirectIOCommands.WriteDevice("*OPC?");
                mPXA.DirectIOCommands.ReadDevice(ref PXAid);
                mPXA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                string strAveragingorNot;
                // For example, Average 10 sends ":NFIG:AVER:COUN 10", and SARBW 100 sends
                // ":BWID:RES 100 kHz".
                strAveragingorNot = string.Format(":NFIG:AVER:COUN {0}", average.ToString());
                mPXA.DirectIOCommands.WriteDevice(strAveragingorNot);
                strAveragingorNot = string.Format(":BWID:RES {0} kHz", SARBW.ToString());
                mPXA.DirectIOCommands.WriteDevice(strAveragingorNot);
                strAveragingorNot = string.Format(" SWE:POIN {0}", points.ToString());
                mPXA.DirectIOCommands.WriteDevice(strAveragingorNot);
                // The swept span is fixed at 60–6000 MHz whatever the CSV frequencies are, so
                // marker points must lie within it.
                mPXA.DirectIOCommands.WriteDevice(":NFIGure:FREQuency:MODE SWEPt");
                mPXA.DirectIOCommands.WriteDevice("NFIG:FREQ:STAR 60 MHz");
                mPXA.DirectIOCommands.WriteDevice("NFIG:FREQ:STOP 6000 MHz");
                mPXA.DirectIOCommands.WriteDevice("*OPC?");
                mPXA.DirectIOCommands.ReadDevice(ref PXAid);

                //Received Power Calibration
                System.Windows.Forms.MessageBox.Show("You need Cal now!");
                System.Windows.Forms.MessageBox.Show("Please Connect Noise Source toPXA");
                // The calibration sweep is started, and then the code waits a fixed 80 seconds.
                // The *OPC? reply is then read, so the calibration has finished before the
                // operator reconnects the cables.
                mPXA.DirectIOCommands.WriteDevice(":NFIG:CAL:INIT");
                mPXA.DirectIOCommands.WriteDevice("*OPC?");
                System.Threading.Thread.Sleep(80000);
                mPXA.DirectIOCommands.ReadDevice(ref PXAid);
                System.Windows.Forms.MessageBox.Show("Please connect Noise Source to Rx port, Rx output to PXA");

                // The port string must match exactly, including case. RFIO1 and RFIO3 each make
                // one switching call, while RFIO2 and RFIO4 make none. Any other value throws,
                // even though calibration for this subtest has already run.
                switch (port)
                {
                    case "RFIO1":
                        RFIODriver.SetRxPort();
                        break;
                    case "RFIO2":
                        break;
                    case "RFIO3":
                        RFIODriver.Set_Half_UpLink_2();
                        break;
                    case "RFIO4":
                        break;
                    default:
                        {
                            throw new Exception("Invalid port selection.");
                        }
                }

                // The mapping is inverted: NF channel on turns the thru path off, and NF channel
                // off turns it on.
                if (NFChannelEn == true)
                {
                    RFIODriver.SwitchNF_ThruPath(false);
                }
                else
                {
                    RFIODriver.SwitchNF_ThruPath(true);
                }


                //Read in test and limit values
                double freq, upperLimit, lowerLimit;

                // Reset for each subtest so the first point always starts a sweep.
                curchannel = 0;
                prevchannel = -1;

                for (int m = 0; m < freqList.Count; m++)
                {
                    freq = Convert.ToDouble(freqList[m].ToString());

                    // A 0 ends the subtest's points, and anything after it is skipped. For
                    // example, the values 1500, 2000, 0, 3500 measure only 1500 and 2000.
                    if (0 == freq)
                    {
                        break; //exit for loop
                    }
                    upperLimit = Convert.ToDouble(upperLimitList[m].ToString());
                    lowerLimit = Convert.ToDouble(lowerLimitList[m].ToString());

                    // Checking NFChannel is true? to determine using Low Band or High band?
                    if (NFChannelEn == true)
                    {
                        curchannel = Convert.ToInt16(RFIODriver.GetNFPath(freq));
                    }
                    else
                    {
                        // With the thru path, one sweep is run at the first point. Later marker
                        // reads in this subtest reuse that trace.
                        curchannel = (int)RcvNFPath.Thru;
                    }

                    // Sweep Again when change NF path
                    if (curchannel != prevchannel)
                    {
                        // Only the previous channel is remembered. If GetNFPath gives 3, 3, 4, 3,
                        // sweeps run at the first, third and fourth points.
                        prevchannel = curchannel;
                        if (NFChannelEn == true)
                        {
                            RFIODriver.NFChannelSel(freq);
                        }
                        mPXA.DirectIOCommands.WriteDevice(":NFIG:AVER ON");//Set Averaging
                        mPXA.DirectIOCommands.WriteDevice(":INITiate");
                        // A fixed 30 s wait, followed by *OPC?, makes sure the sweep has finished
                        // before the marker is read.
                        System.Threading.Thread.Sleep(30000);
                        mPXA.DirectIOCommands.WriteDevice("*OPC?");
                        mPXA.DirectIOCommands.ReadDevice(ref PXAid);
                        mPXA.DirectIOCommands.WriteDevice(":NFIG:AVER OFF");//Clear Averaging
                        mPXA.DirectIOCommands.WriteDevice("CALC:NFIG:MARK1 ON");
                    }
                    freq = freq * 1000000; // freq frome CSV translate to MHz, change to Hz
                    // For example, 1500 MHz becomes 1500000000 and is sent as "CALC:NFIG:MARK1:X
                    // 1500000000Hz". The marker reads the most recent sweep.
                    mPXA.DirectIOCommands.WriteDevice("CALC:NFIG:MARK1:X " + freq.ToString() + "Hz");
                    mPXA.DirectIOCommands.WriteDevice("CALC:NFIG:MARK1:Y?");
                    mPXA.DirectIOCommands.ReadDevice(ref RcvPowCal);
                    ActualValue = Double.Parse(RcvPowCal);

                    UpdateStatus(compareDatumToLimits(ActualValue, lowerLimit, upperLimit));

                    // For example, the description "RFIO1;100;1500;True;401;10" means port, RBW in
                    // kHz, frequency in MHz as written in the CSV, NF channel, points and
                    // averaging.
                    UpdateTestResult(port + ";" + SARBW + ";" + freqList[m].ToString() + ";" + NFChannelEn + ";" + points + ";" + average,
                    ActualValue, "dB", upperLimit, lowerLimit);

                }
                IncrementProgress();
            } // subtest for loop
            return Status;
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {            
            base.UserSetup();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIONoiseFigureTestCannon25.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            // Assigned here so mPXA is set before UserRun sends any command.
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);

            //User defined section 1.
            DrivingDataFields.Add("Port");
            // Frequencies are taken from the separate points CSV, not from this file.
            DrivingDataFields.Add("SARBW(kHz)");
            DrivingDataFields.Add("Frequency(MHz)");
            DrivingDataFields.Add("NFChannel");
            DrivingDataFields.Add("Points");
            DrivingDataFields.Add("Average");
            //User defined section 2.
            PrintDrivingDataFields();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }  

    }
}
