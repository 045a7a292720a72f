/*
 * Writes an identification string into the source board's flash and then confirms that the same
 * string reads back. UserSetup opens the source register link and loads the driving CSV. UserRun
 * chooses the flash type from a device ID read and takes the string from an operator prompt or
 * from the DUT's *IDN? reply. It passes each CSV row through checkFlagsAndPause, header-encodes
 * the string into a 256-byte page and programs it at buffer address 0x7C0000. It then closes the
 * link and compares up to three header reads. When checkFlagsAndPause asks for a rerun, the link
 * and flash driver are reopened and the pass runs again.
 */
#region Using directives

using System;
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;
using System.Text;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.NPIM943X.Modulator_and_Source;
using Agilent.NPITestbase.InstrumentControl;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.NPIM943X.Flash;
using Agilent.Etms.Drivers.Standalone;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.Apa.Padb;
#endregion

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// UserRun depends on UserSetup having opened MyRegister, because the flash driver is
    /// initialised from Register_Source.myFTDI, and on mSubTests having been loaded from the CSV.
    /// </summary>
    [CalTestAlgorithm(101, "SourceWriteinformation", OperationTypeEnum.Normal, OperationRecoverTypeEnum.Normal)]
    [DesignerCategory("Code")]


    internal class SourceWriteinformation : M9430xPretestBase
    {
        /// <summary>
        /// Opened in UserSetup, closed by UserRun after programming, and reopened only before a
        /// rerun.
        /// </summary>
        protected Register_Source MyRegister;
        #region Constructors

            public SourceWriteinformation(IContainer container)
            : base(container)
        { }

        public SourceWriteinformation()
        { }

        #endregion
        protected override void UserSetup()
        {
            base.UserSetup();
            MyRegister = new Register_Source();
            // The source link must be open before UserRun, which passes Register_Source.myFTDI to
            // the flash driver as its first step.
            MyRegister.Ininitial_Source();
            this.mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\SourceWriteinformation.csv");
            // mSubTests holds the CSV row keys in order. The last key sets the harness mode, and
            // every key is visited in the row walk.
            this.mSubTests = this.mDrivingData.GetKeyDataList();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(Object[] passParameters)
        {

            int i = 0, loop = 0;
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;

            int passedOperationNumber = this.OperationNumber;
            string timestamp, measurement, mvalue;
            double meas;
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

            byte[] deviceid = new byte[1024];
            ModualtorBoardFlash Flashflash = new ModualtorBoardFlash(45, 0x0D);

            // One progress step is declared, and each pass calls IncrementProgress once, after the
            // status update.
            SetProgressBarTotalSteps(1);
            bool idnFromDut = false;

            Flashflash.Ininitial(Register_Source.myFTDI);
            // The ID bytes read into the 1024-byte buffer are used only to choose the flash type.
            Flashflash.Flash_DeviceID(4, ref deviceid);

            // A first ID byte of 0x1F selects Spansion handling, and any other value selects SST.
            if (deviceid[0] == 0x1F)
            {
                Flashflash.SetFlashType(Board.FlashType.SPANSION);
            }
            else
            {
                Flashflash.SetFlashType(Board.FlashType.SST);
            }

            do
            {   // Implement retry for this block of code
                // Each pass restarts from Pass, so a result from an earlier pass does not carry
                // over.
                rslt = PrimaryOutcome.Pass;
                testRepeat = false;
                i = 0;

                
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                timestamp = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                timestamp = string.Format("SourceWriteinformation");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);

                // The last CSV row is taken as the harness mode, so the file needs at least one
                // row. If its Meas is not Harnessuse, SN_test keeps its current value (empty on
                // the first pass), and that value is written.
                this.mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Meas", out measurement);
                this.mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Value", out mvalue);
                if (string.Equals(measurement, "Harnessuse"))
                {
                    // A value of 1 prompts the operator for the string. Any other number queries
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
                        // mDut is set only here, together with idnFromDut, and idnFromDut is what
                        // guards the later IDN write.
                        mDut = (IM9430xDutDriver)SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);

                        mDut.WriteDevice(@"*IDN?");
                        string testsn = mDut.ReadDevice();
                        // An empty *IDN? reply returns Error before the flash is touched.
                        if (string.Equals(testsn, ""))
                        {
                            rslt = PrimaryOutcome.Error;
                            return rslt;
                        }
                        SN_test = testsn;
                        // The DUT's IDN string is set to empty only after the header has been
                        // written and read back, and no rerun follows.
                        idnFromDut = true;

                    }
                }
                /*---------start testing process-------------- */
                i = 0;

                while (i < mSubTests.Count)
                {
                    // After testRepeat is set or an abort is requested, the remaining rows are
                    // skipped but still counted. The write and the readback below still run on
                    // this pass.
                    if (!testRepeat && !AbortRequested)
                    {
                        // The row is read again while checkFlagsAndPause keeps condRepeat true,
                        // and the walk moves on once it is false.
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
                            // Every row passes the constant value 1, and the row index i
                            // identifies which row it is.
                            checkFlagsAndPause(i, 1, "", out condRepeat, out testRepeat, out abortFlag);
                            // Aborted set here can still be overwritten with Error if the readback
                            // below fails.
                            if (AbortRequested) rslt = PrimaryOutcome.Aborted;
                            if (!condRepeat) break;
                        }
                    }

                    i++;
                }
                // One 0x100-byte (256-byte) page is written, with buffer address 0x7C0000 and
                // flash address 0 passed to the driver. test_length also sets the size of the
                // encoding buffer.
                int buffer_start = 0x7C0000;
                int target_address = 0;
                long test_length = 0x100;
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                // Characters outside ASCII become '?' in these bytes. Such a string would not
                // match SN_test on readback.
                byte[] writereadbuffer = asciiEncoding.GetBytes(SN_test);
                byte[] tempwritereadbuffer = new byte[test_length];
                // Encoding fills the zero-initialised 256-byte page before the size check runs.
                HeaderCoding.HeaderEncode(writereadbuffer, ref tempwritereadbuffer);
                // This compares the raw string length with the 256-byte page. For example, 300
                // characters gives 300 > 256, so the message box appears, nothing is programmed,
                // and the readback still runs.
                if (writereadbuffer.Length > tempwritereadbuffer.Length)
                {
                    System.Windows.Forms.MessageBox.Show("Too much content for write, only need one page(1024Byte)");
                }
                else
                {
                    Flashflash.Flash_PageProgramThroughBuffer(buffer_start, target_address, tempwritereadbuffer, test_length);
                }
                    // The link is closed before the readback and reopened at the end of the pass
                    // only if a rerun follows.
                    MyRegister.Close_Source();

                measurement = string.Format("Write information(string)");
                measurement = string.Format("{0}  ", SN_test);
                timestamp = string.Format("Write Header: {0}", SN_test);

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
            bool success = true;

            string SN_read = null;
            bool toread = false;
            // Up to three reads, stopping at the first exact match. SN_read holds the last value
            // read, which is what gets logged.
            for (int j = 0; j < 3; j++)
            {
                // This algorithm reads the header with argument 1, whereas the debug board
                // algorithm passes 2.
                SN_read = ReadHeader(1);
                if (string.Compare(SN_read, SN_test) == 0)
                {
                    toread = true;
                    break;
                }
            }
            // If no read matches, the result becomes Error, even if an abort had set Aborted.
            if (!toread)
            {
                success = false;
                rslt = PrimaryOutcome.Error;
            }
            else if (idnFromDut && !testRepeat)
            {
                // The doubled quotes in the verbatim string send SYSTem:IDN followed by an empty
                // quoted string.
                mDut.WriteDevice(@"SYSTem:IDN """"");
            }
            measurement = string.Format("Compare Write Read");
            timestamp = string.Format("Read Header: {0}", SN_read);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);

            // The status is reported as value 1 against limits 1 to 1, so only the success flag
            // decides between Passed and Failed.
            StatusService.UpdateConditionStatus(this, measurement, 1, 1, 1, success ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
            IncrementProgress();
            // The source register link was closed above, so a rerun opens it again first.
            if (testRepeat)
            {
                MyRegister.Ininitial_Source();
                Flashflash.Ininitial(Register_Source.myFTDI);
            }

                /*---------end of testing process-------------- */

            } while (testRepeat);       // ends do statement for whole algorithm

            // Only the last pass decides the result, which is Pass, Aborted or Error.
            return (rslt);
        }

        #region Resource Report
        /// <summary>
        /// Static initialisers run in text order, so latchList must stay above latchValues, which
        /// takes its length (0) from it.
        /// </summary>
        private static string[] latchList = new string[0];

        private static uint[] latchValues = new uint[latchList.Length];
        #endregion
    }
}
