/*
 * Sweeps an RF source across the frequency rows of a CSV file and checks the level measured by a
 * spectrum analyzer through a downconverter board against per-row limits. UserSetup loads a
 * cable-loss table and the test rows. UserRun presets both instruments and initialises the board,
 * then for each row sets the preamp switches, attenuation and channel. At each point it programs
 * the LO2 frequency from InputFreqCalcVCOfreq, measures the marker peak, adds the table loss from
 * compensation and reports the point. UserCleanup resets the source and releases the board.
 */
using System;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using System.Windows.Forms;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.NPIM943X.Downconverter;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;


using Agilent.CalTest.ModuleCommon;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
   /// <summary>
   /// Registers the class as a user-defined algorithm whose rows come from DCRFFrequencResponse.csv
   /// and whose point results go through StatusService.
   /// </summary>
   [CalTestAlgorithmAttribute(207, "DCRFFrequencResponse", OperationTypeEnum.UserDefined, OperationRecoverTypeEnum.AdjustRepair)]
   [System.ComponentModel.DesignerCategory("Code")]
   internal class DCRFFrequencResponse : M9430xPretestBase
   {

      /// <summary>
      /// The attribute declares the "SA" resource; UserSetup also fetches it by the same name and
      /// assigns the field before UserRun uses it.
      /// </summary>
      [ResourceAttribute(ResourceKind.Submodule, "SA")]
      protected IMXASpectrumAnalyzer mPSA;

      [ResourceAttribute(ResourceKind.Submodule, "SG")]
      protected IMXGRfSource mMSG;


      /// <summary>
      /// Created in UserSetup and closed in UserCleanup, so UserSetup must run before the other
      /// overrides touch it.
      /// </summary>
      protected Register_Analyzer mDCboard;


      private static string[] latchList = new string[] { };
      /// <summary>
      /// Sized from latchList at type load, so both arrays keep the same length; as declared, both
      /// are empty.
      /// </summary>
      private static UInt32[] latchValues = new UInt32[latchList.Length];

     
      


      public DCRFFrequencResponse(IContainer container) : base(container) { }
      public DCRFFrequencResponse() { }


      /// <summary>
      /// Parallel to CompensationData: index i of each holds the frequency in MHz and the loss in
      /// dB from row i of the compensation CSV.
      /// </summary>
      protected double[] CompensationFreq;
      protected double[] CompensationData;
      protected override void UserSetup()
      {
         base.UserSetup();

         mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
         mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

         mDCboard = new Register_Analyzer();
         // The compensation table is read first and mSubTests is borrowed for its keys to size the
         // two arrays. compensation's search needs the Freq(MHz) column in ascending order.
         CSVDrivingData cal_data = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" + "DCStationFrequencResponseCompensation.csv");
         mSubTests = cal_data.GetKeyDataList();
         CompensationFreq = new double[mSubTests.Count];
         CompensationData = new double[mSubTests.Count];
         for (int i = 0; i < mSubTests.Count; i++)
         {
            cal_data.GetData(mSubTests[i].ToString(), "Freq(MHz)", out CompensationFreq[i]);
            cal_data.GetData(mSubTests[i].ToString(), "Compensation(dB)", out CompensationData[i]);
         }
         cal_data.Clear();

         mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\" + "DCRFFrequencResponse.csv");
         // mSubTests is then replaced with the driving-data keys, which are the rows UserRun
         // iterates. Reversing these two loads would make UserRun sweep the compensation keys.
         mSubTests = mDrivingData.GetKeyDataList();
      } // UserSetup( )


      protected override void UserCleanup()
      {
         mMSG.DirectIOCommands.WriteDevice("*RST");

         // Clears the I/O sessions of both instruments after the source reset, then closes the
         // board before the base cleanup runs.
         mPSA.DirectIOCommands.Clear();
         mMSG.DirectIOCommands.Clear();
         mDCboard.Close_Analyzer();

         base.UserCleanup();
      }// Cleanup( )

      /// <summary>
      /// Binary search of CompensationFreq that returns the loss at the last probed index. An exact
      /// match returns its own entry. Otherwise the result is a neighbouring entry, not an
      /// interpolated value. Example with frequencies {100, 200, 300} and freq 250: Middle 1 moves
      /// L to 2, Middle 2 moves R to 1, and the loop ends, returning the 300 MHz entry.
      /// </summary>
      public double compensation(double freq)
      {
         int L = 0, R = CompensationFreq.Length - 1, Middle = 0;

         // Frequencies outside the table's first and last entries throw. With an empty table, the
         // index here is -1 and throws before the range check.
         if (freq > CompensationFreq[CompensationFreq.Length-1] || freq < CompensationFreq[0])
         {
            throw new Exception("For cable loss compensation, input frequency error");
         }

         while (L <= R)
         {
            Middle = (L + R) / 2;
            if (freq == CompensationFreq[Middle]) break;
            if (freq < CompensationFreq[Middle]) R = Middle - 1;
            else L = Middle + 1;
         }
         return CompensationData[Middle];
      }


      /// <summary>
      /// Maps an input frequency in MHz and a band name to the value that UserRun writes into the
      /// LO2 PLL setting. Examples for an input of 1000: Band0 gives 1000+1700-300 = 2400, Band1
      /// gives 1300, Band2 gives 700, Band3 gives -400, Band4 gives 6800-1000-300 = 5500, and Band5
      /// gives 6100.
      /// </summary>
      public decimal InputFreqCalcVCOfreq(decimal inputfreq, string band)
      {
         decimal refercuy = 1700, cuy = 300, freqshift = 50, OLcenter = 6800;

         if (string.Equals(band, "Band0"))
         {
            // On boards flagged IsBealge22HW, Band0 inputs from 600 to 800 inclusive use a fixed
            // offset of 260, so 700 gives 960.
            if ((mDCboard.IsBealge22HW == true) && (inputfreq >= 600 && inputfreq <= 800))
            {
               freqshift = inputfreq + 260;
            }
            else
            {
               freqshift = inputfreq + refercuy - cuy;
            }
         }

         else if (string.Equals(band, "Band1"))
         {
            freqshift = inputfreq + cuy;
         }

         else if (string.Equals(band, "Band2"))
         {
            freqshift = inputfreq - cuy;
         }

         else if (string.Equals(band, "Band3"))
         {
            freqshift = inputfreq - refercuy + cuy;
         }
         else if (string.Equals(band, "Band4"))
         {
            freqshift = OLcenter - inputfreq - cuy;
         }
         else if (string.Equals(band, "Band5"))
         {
            freqshift = OLcenter - inputfreq + cuy;
         }
         else
         {
            // Any other name, including Band6, uses the Band5 formula.
            freqshift = OLcenter - inputfreq + cuy;
         }

         return ((decimal)freqshift);
      }

      /// <summary>
      /// User method that performs the test and check for algorithm limits.
      /// </summary>
      public override PrimaryOutcome UserRun(object[] passParameters)
      {
         bool testRepeat = false;
         bool condRepeat = false;
         bool abortFlag = false;

         string strData = null;
         string StrData1 = "";
         double Meas_Level;

         int operationCounter = OperationNumber;

         // The total is the row count. Repeated rows add extra increments, and skipped Band6 rows
         // add none.
         base.SetProgressBarTotalSteps(mSubTests.Count);


         PrimaryOutcome result;
         // The outer loop reruns the whole setup and sweep while checkFlagsAndPause reports
         // testRepeat. The result is reset to Pass at the start of each pass, so only the last pass
         // decides the outcome.
         do
         {
            result = PrimaryOutcome.Pass;
            testRepeat = false;


            int iTest = 0;



            // Presets the analyzer to a 1 MHz span, 10 kHz resolution bandwidth and single-sweep
            // mode. The *OPC? query and read block until the analyzer has finished these settings.
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
            mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
            mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10 KHz");
            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 0 dBm");
            mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref strData);

            mMSG.DirectIOCommands.WriteDevice("*RST");
            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");

            // The board flag is set before initialisation so that the Band6 check and
            // InputFreqCalcVCOfreq in this pass see the value for this board.
            mDCboard.IsBealge22HW = IsBealge22HW(0);
            mDCboard.Ininitial_Analyzer();
            mDCboard.ReferenceStateSet();

            sStationName = System.Windows.Forms.SystemInformation.ComputerName;
            strData = string.Format("TestStation: {0}", sStationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, strData);
            strData = string.Format("DCRFFrequencResponse");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, strData);

            // The header widths here match the per-point CompoensationStr layout: 30 characters
            // for band, PA and attenuation, then 10 each for frequency, level and loss.
            string strTmpFormat = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
            strData = string.Format(strTmpFormat, "Band", "PA", "ATT", "Freq", "InputLevel", "CableLoss", "TestResult  LL        UL           Result");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, strData);
            strTmpFormat = "{0,-5}{1,-15}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
            strData = string.Format(strTmpFormat, "", "ON=1/OFF=0", "(dB)", "(MHz)", "(dBm)", "(dBm)", "(dBm)      (dBm)     (dBc)   ");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, strData);
            strTmpFormat = "{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}";
            strData = string.Format(strTmpFormat, "----", "----", "----", "----", "----", "----", "-----------------------");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, strData);




            for (iTest = 0; iTest < mSubTests.Count; iTest++)
            {
               // Once a repeat of the whole test is requested, or an abort is pending, the
               // remaining rows are skipped and control falls to the outer while (testRepeat).
               if (!testRepeat && !AbortRequested)
               {
                  // The inner loop repeats the same band while condRepeat is true. Progress is
                  // incremented once per pass, so a repeated band adds extra progress steps.
                  do
                  {
                     condRepeat = false;

                     //Get Paramter
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "Meas", out string Meas);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "PA", out int PA);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "RFAtt(dB)", out int RFAtt);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "StartFreq(MHz)", out double StartFreq);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "StopFreq(MHz)", out double StopFreq);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "FreqStep(MHz)", out double FreqStep);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "InputLevel(dBm)", out double InputLevel);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "LL(dBm)", out double LL);
                     mDrivingData.GetData(mSubTests[iTest].ToString(), "UL(dBm)", out double UL);


                     strTmpFormat = "{0,-10}{1,-10}{2,-10}";
                     string strHead = string.Format(strTmpFormat, Meas, PA, RFAtt);

                     // PA equal to 1 sets both switch numbers to 0, and any other value sets them
                     // to 1. The write applies the switches right away, before the attenuation is
                     // set below.
                     if (PA == 1)
                     {
                        mDCboard.SW_1_Num = 0;
                        mDCboard.SW_2_Num = 0;
                        mDCboard.RfAtten_Write();
                     }
                     else
                     {
                        mDCboard.SW_1_Num = 1;
                        mDCboard.SW_2_Num = 1;
                        mDCboard.RfAtten_Write();
                     }
                     strData = string.Format(":SOURce:POWer:AMPLitude {0} dBm", InputLevel);
                     mMSG.DirectIOCommands.WriteDevice(strData);

                     if (mDCboard.IsBealge22HW == true)
                     {
                        if (string.Equals(Meas, "Band6")) mDCboard.IsWLAN11ACSpecial = true;
                        else mDCboard.IsWLAN11ACSpecial = false;
                     }
                     else
                     {
                        if (string.Equals(Meas, "Band6"))
                        {
                           // On boards without the IsBealge22HW flag, Band6 is skipped. Because
                           // continue inside a do-while jumps to the while (condRepeat) test, this
                           // band is also left out of the progress count. condRepeat is cleared at
                           // the top of each pass, so this continue leaves the row.
                           continue;
                        }
                     }

                     // The channel is chosen once per row from the midpoint of the row's range.
                     // Example: 1000 to 2000 MHz gives 1500.
                     mDCboard.inputfreq = ((decimal)(StartFreq + StopFreq)) / 2;

                     mDCboard.InputFreq_to_Channelswitch();
                     mDCboard.AT1 = (uint)RFAtt;
                     mDCboard.RfAtten_Write();
                     // Short settle time after the attenuator write, before the first point.
                     System.Threading.Thread.Sleep(10);

                     // The stop frequency is included when the accumulated double reaches it
                     // exactly. For example, 1000 to 1200 in steps of 100 gives three points. A
                     // FreqStep of zero or less never moves iFreq past StopFreq.
                     for (double iFreq = StartFreq; iFreq <= StopFreq; iFreq = iFreq + FreqStep)
                     {
                        // Uses the same frequency condition as the Band0 special case in
                        // InputFreqCalcVCOfreq, but here it applies to every band when the board
                        // flag is set.
                        if (mDCboard.IsBealge22HW == true && (iFreq >= 600 && iFreq <= 800))
                           strData = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 260);
                        else strData = string.Format(":SENSe:FREQuency:CENTer {0} MHz", 300);

                        mPSA.DirectIOCommands.WriteDevice(strData);
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref strData);

                        // Throws for a point outside the compensation table. The exception leaves
                        // UserRun without a result.
                        double PathLoss = compensation(iFreq);
                        string CompoensationStr = string.Format("{0,-30}{1,-10}{2,-10}{3,-10}| ", strHead, iFreq, InputLevel, PathLoss);

                        // A ref local aliases the shared static array element, so the next
                        // assignment writes straight into Register_Analyzer.LO2_PLL_value[0]
                        // before LO2_PLL_Output_set is called.
                        ref decimal theOutputFreq = ref Register_Analyzer.LO2_PLL_value[0];
                        theOutputFreq = InputFreqCalcVCOfreq((decimal)iFreq, Meas);
                        mDCboard.LO2_PLL_Output_set();
                        string Reg2Str = mDCboard.Read_Data(mDCboard.RfAtten_address);
                        string Reg1Str = mDCboard.Read_Data(mDCboard.RfControl_address);

                        //Step.3 Set Msg frequency to the same as input frequency
                        strData = string.Format(":SOURce:FREQuency:CW {0} MHz", (double)iFreq);
                        mMSG.DirectIOCommands.WriteDevice(strData);
                        mMSG.DirectIOCommands.WriteDevice("*OPC?");
                        mMSG.DirectIOCommands.ReadDevice(ref strData);


                        //Step.4 Single sweep and read marker level
                        mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref strData);

                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                        mPSA.DirectIOCommands.WriteDevice("*OPC?");
                        mPSA.DirectIOCommands.ReadDevice(ref strData);
                        mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                        mPSA.DirectIOCommands.ReadDevice(ref StrData1);
                        // The marker peak in dBm is corrected by adding the table loss. For
                        // example, a reading of -10.5 with a loss of 1.2 gives -9.3.
                        Meas_Level = Convert.ToDouble(StrData1) + PathLoss;


                        // Any point outside LL..UL fails the whole pass. Later passing points do
                        // not restore Pass; only a new outer pass resets the result.
                        if (Meas_Level >= LL && Meas_Level <= UL)
                        { }
                        else
                        {
                           result = PrimaryOutcome.Fail;
                        }

                        // checkFlagsAndPause sets the condRepeat and testRepeat flags that drive the two
                        // enclosing loops. It is called per frequency point, and a request from
                        // any point of the band is kept.
                        bool pointCondRepeat, pointTestRepeat;
                        checkFlagsAndPause(iTest, Meas_Level, "", out pointCondRepeat, out pointTestRepeat, out abortFlag);
                        condRepeat |= pointCondRepeat;
                        testRepeat |= pointTestRepeat;


                        // While AbortRequested is true, each point rewrites Abort after its limit
                        // check, so Abort outranks Fail. The current row still sweeps to StopFreq.
                        if (AbortRequested)
                           result = PrimaryOutcome.Abort;




                        string strAlgoData = string.Format("Band(string);Preamp(double);ATT(double);Freq(double);Input Level(double);Cable Loss(double)");
                        string strData1 = string.Format("{0};{1};{2};{3};{4};{5}", Meas, PA, RFAtt, iFreq, InputLevel, PathLoss);
                        bool testpassfail = MiscUtils.CheckLimits(Meas_Level, LL, UL);
                        // Each point is reported separately with a key built from band, PA,
                        // attenuation, frequency, input level and loss, independent of the overall
                        // result.
                        StatusService.UpdateConditionStatus(this, strData1, Meas_Level, LL, UL, testpassfail ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                     }

                     // Runs once per completed pass over the row's frequency points.
                     base.IncrementProgress();


                  } while (condRepeat);
               }

            }
         } while (testRepeat);

      // Returns the outcome of the last outer pass only.
      return result;
   }
}
}
