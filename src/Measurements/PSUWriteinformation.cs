/*
 * Writes an identification string into the debug board's flash and then checks that the same
 * string reads back. UserSetup opens the debug register link and loads the CSV rows that drive the
 * run. UserRun takes the string either from an operator prompt or from the DUT's *IDN? reply,
 * passes each row through checkFlagsAndPause, and header-encodes the string into a 256-byte page.
 * It programs that page, closes the register link and reads the header back up to three times. The
 * whole pass repeats while checkFlagsAndPause asks for a rerun, and the link and flash driver are
 * reopened first.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.Text;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.NPIM943X.Debug;
using Agilent.NPIM943X.Flash;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.Etms.Drivers.Standalone;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.Padb;
using Agilent.Apa.MfgTools.MfgUtils;

#endregion

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// UserRun relies on UserSetup having created and opened MyRegister and loaded mSubTests,
    /// because the flash driver is initialised from Register_Debug.myFTDI and the rows come from
    /// mSubTests.
    /// </summary>
    [CalTestAlgorithm(601, "PSUWriteinformation", OperationTypeEnum.Normal, OperationRecoverTypeEnum.Normal)]
    [DesignerCategory("Code")]
    internal class PSUWriteinformation : M9430xPretestBase
    {

        /// <summary>
        /// Opened in UserSetup, closed by UserRun once the page has been programmed, and reopened
        /// only when a rerun follows.
        /// </summary>
        protected Register_Debug MyRegister;
        protected double Abuscalfactora;
        protected double Abuscalfactorb;
        #region Constructors

        public PSUWriteinformation(IContainer container)
            : base(container)
        { }

        public PSUWriteinformation()
        { }

        #endregion
       
        protected override void UserSetup()
        {
            base.UserSetup();
            MyRegister = new Register_Debug();
            // The link has to be open before UserRun starts, because UserRun gives
            // Register_Debug.myFTDI to the flash driver before it does anything else.
            MyRegister.Ininitial_Debug();
            this.mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\PSUWriteinformation.csv");
            // mSubTests holds the CSV row keys in order. UserRun reads the last key for the
            // harness mode and every key in its row walk.
            this.mSubTests = this.mDrivingData.GetKeyDataList();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(Object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;

            int passedOperationNumber = this.OperationNumber;
            string timestamp, measurement, mvalue;
            double meas;
            int i;
            PrimaryOutcome rslt;

            string gettext = "";
            string HWversion = "";
            string HWrevision = "";
            string partnumber = "";
            string ofRev = "";
            string boardname = "";
            string optionflags = "";
            string extra = "";

            string SN_test = "";
           
            Byte[] deviceid = new Byte[256];
            DebugBoardFlash DebugBoardflash = new DebugBoardFlash();
            SetProgressBarTotalSteps(mSubTests.Count);
            bool idnFromDut = false;
            DebugBoardflash.Ininitial(Register_Debug.myFTDI);
            // The ID bytes read here are used only to choose the flash type in the test below.
            DebugBoardflash.Flash_DeviceID(4, ref deviceid);
            // A first ID byte of 0x1F selects Spansion handling, and any other value selects SST.
            if (deviceid[0] == 0x1F)
            {
                DebugBoardflash.SetFlashType(Board.FlashType.SPANSION);
            }
            else
            {
                DebugBoardflash.SetFlashType(Board.FlashType.SST);
            }

            do
            {   // Implement retry for this block of code
                // Each pass starts again from Pass, so an outcome from an earlier pass does not
                // carry into the rerun.
                rslt = PrimaryOutcome.Pass;
                testRepeat = false;
                i = 0;

              sStationName = System.Windows.Forms.SystemInformation.ComputerName;
              timestamp = string.Format("TestStation: {0}", sStationName);
              LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
              timestamp = string.Format("PSUWriteinformation");
              LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);

              // The last CSV row is read as the harness mode, so the table needs at least one row.
              // If that row's Meas is not Harnessuse, SN_test keeps its current value (empty on
              // the first pass), and that value is what gets written.
              this.mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Meas", out measurement);
              this.mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Value", out mvalue);
              if (string.Equals(measurement, "Harnessuse"))
              {
                  // A value of 1 asks the operator for the string. Any other number reads it from
                  // the DUT. A value that is not numeric makes Convert.ToInt16 throw.
                  if (Convert.ToInt16(mvalue) == 1)//让工人输入Serial Number
                  {
                      string[] logics = new string[] { "Serial Number" };
                      PromptWindow prompt = new PromptWindow();
                      prompt.UserConsoleForm(logics);

                      SN_test = prompt.inputCollections[0];
                  }
                  else
                  {
                      // mDut is fetched only in this branch, and idnFromDut becomes true only
                      // here, so the later IDN write runs only when mDut has been set.
                      mDut = (IM9430xDutDriver)SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);

                      mDut.WriteDevice(@"*IDN?");
                      string testsn = mDut.ReadDevice();
                      // An empty reply ends the algorithm with Error before anything is written to
                      // flash.
                      if (string.Equals(testsn, ""))
                      {
                          rslt = PrimaryOutcome.Error;
                          return rslt;
                      }
                      SN_test = testsn;
                      // The DUT's IDN is set to an empty string only after the header has been
                      // written and read back, and no rerun follows.
                      idnFromDut = true;

                  }
              }
              /*---------start testing process-------------- */
              while (i < mSubTests.Count)
              {
                 // Once a row sets testRepeat or an abort is requested, the remaining rows are
                 // skipped but still counted. The write and the readback below still run on this
                 // pass.
                 if (!testRepeat && !AbortRequested)
                  {
                      // The same row is read again while checkFlagsAndPause reports condRepeat,
                      // and the walk moves to the next row once it does not.
                      while (true)
                      {
                          this.mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out measurement);
                          this.mDrivingData.GetData(mSubTests[i].ToString(), "Value", out mvalue);
                          switch (measurement)
                          {
                              case "Hardware ID":
                                  HWversion = mvalue;
                                  break;
                              case "HW Revision":
                                  HWrevision = mvalue;
                                  break;
                              case "Part Number":
                                  partnumber = mvalue;
                                  break;
                              case "OF Revision":
                                  ofRev = mvalue;
                                  break;
                              case "BoardName":
                                     boardname = mvalue;
                                  break;
                              case "Option Flags":
                                  optionflags = mvalue;
                                  break;
                              case "Extra":
                                  extra = mvalue;
                                  break;
                          }
                          // Every row passes the constant value 1, and the row index i identifies
                          // which row it is.
                          checkFlagsAndPause(i, 1, "" , out condRepeat, out testRepeat, out abortFlag);
                          // Aborted is recorded here, but the readback below can still replace it
                          // with Error.
                          if (AbortRequested) rslt = PrimaryOutcome.Aborted;
                          
                          if (!condRepeat) break;
                      }        
                  }
                  i++;
             }
              // The string goes into one 0x100-byte (256-byte) page, with buffer address 0x70000
              // and flash address 0 given to the driver. test_length also sets the size of the
              // encoding buffer.
              int buffer_start = 0x70000;
              int target_address = 0x0000;
              long test_length = 0x100;
              ASCIIEncoding asciiEncoding = new ASCIIEncoding();
              // ASCIIEncoding replaces any non-ASCII character with '?'. Such a string is written
              // altered, and the readback comparison against SN_test does not match.
              byte[] writereadbuffer = asciiEncoding.GetBytes(SN_test);
              byte[] tempwritereadbuffer = new byte[test_length];
              // The string is encoded into the zero-filled 256-byte page before its size is
              // checked.
              HeaderCoding.HeaderEncode(writereadbuffer, ref tempwritereadbuffer);
            // This compares the raw string length with the 256-byte page. For example, a
            // 300-character string gives 300 > 256, so only the message box appears, nothing is
            // programmed, and the readback still runs.
            if (writereadbuffer.Length > tempwritereadbuffer.Length)
            {
                System.Windows.Forms.MessageBox.Show("Too much content for write, only need one page(1024Byte)");
            }
            else
            {
                DebugBoardflash.Flash_PageProgramThroughBuffer(buffer_start, target_address, tempwritereadbuffer, test_length);
            }
            // The link is closed before the readback and is reopened at the end of the pass only
            // when a rerun follows.
            MyRegister.Close_Debug();

            measurement = string.Format("Write information(string)");
            measurement = string.Format("{0}", "Write information");
            timestamp = string.Format("Write Header: {0}", SN_test);

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
            bool success = true;

            string SN_read = null;
            bool toread = false;
            // Up to three reads are tried, and the first exact match ends the loop. SN_read keeps
            // the last value read, which goes into the log line.
            for (int j = 0; j < 3; j++)
            {
                SN_read = ReadHeader(2);
                if (string.Compare(SN_read, SN_test) == 0)
                {
                    toread = true;
                    break;
                }
            }
            // When none of the three reads matches, the result is Error, even if the row walk had
            // set Aborted.
            if (!toread)
            {
                success = false;
                rslt = PrimaryOutcome.Error;
            }
            else if (idnFromDut && !testRepeat)
            {
                // The verbatim string doubles the quotes, so the command sent is SYSTem:IDN
                // followed by an empty quoted string.
                mDut.WriteDevice(@"SYSTem:IDN """"");
            }
            measurement = string.Format("Compare Write Read");
            timestamp = string.Format("Read Header: {0}", SN_read);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);

          // The condition is reported as value 1 against limits 1 to 1, so only the success flag
          // decides between Passed and Failed.
          StatusService.UpdateConditionStatus(this, measurement, 1, 1, 1, success ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
          IncrementProgress();
            // The debug board link was closed above, so a rerun opens it again first.
            if (testRepeat)
            {
                MyRegister.Ininitial_Debug();
                DebugBoardflash.Ininitial(Register_Debug.myFTDI);
            }

            /*---------end of testing process-------------- */

        } while (testRepeat);       // ends do statement for whole algorithm

    // Only the last pass decides the result, which is Pass, Aborted or Error.
    return (rslt);
}

        #region Resource Report
        /// <summary>
        /// latchList must stay declared above latchValues. Static initialisers run in text order,
        /// and latchValues takes its length from latchList, which is 0 here.
        /// </summary>
        private static string[] latchList = new string[0];

        private static uint[] latchValues = new uint[latchList.Length];
        #endregion
    }
}
