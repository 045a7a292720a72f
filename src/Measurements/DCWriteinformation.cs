/*
 * Writes a serial-number header into the downconverter board's flash and checks it by reading it
 * back. UserRun takes the serial number from an operator prompt or from the DUT's *IDN? reply,
 * depending on the last CSV row. It then reads every row's Meas and Value pair, encodes the serial
 * number into a 256-byte page and programs it at a fixed flash sector. ReadHeader(0) is compared
 * with the serial number up to three times; on a match with no rerun pending, a serial taken from
 * the DUT is followed by clearing the DUT's identity string. The board is closed inside UserRun,
 * not in UserCleanup.
 */
using System;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using System.Windows.Forms;
using Agilent.NPITestbase.FTDIoperation;
using Agilent.NPIM943X.Downconverter;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Flash;
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(201, "DCWriteinformation", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.PhysicalReset)]
    [DesignerCategory("Code")]
    internal class DCWriteinformation : M9430xPretestBase
    {
        #region Declarations
        /// <summary>
        /// Created in UserSetup, initialized at the start of each pass and closed after the flash
        /// write in UserRun.
        /// </summary>
        protected Register_Analyzer mDCboard;
        //Latch stuff
        //Note Resource attribute only allows on Constant value (NOT an array or enum)
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];
        #endregion

        #region Constructors
        public DCWriteinformation(System.ComponentModel.IContainer container) : base(container) { }
        public DCWriteinformation() : base() { }
        #endregion

        protected override void UserSetup()
        {
            base.UserSetup();
            mDCboard = new Register_Analyzer();
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\DCWriteinformation.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }

        /// <summary>
        /// Only the base cleanup runs here, since UserRun closes the board itself.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
        }

        /// <summary>
        /// The outer do loop repeats the whole read, write and verify sequence while testRepeat is
        /// set.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            int i = 0;
            bool abortFlag = false;
            bool testRepeat = false;
            bool condRepeat = false;
            bool testPass = false;
            int tmpOperationNumber = OperationNumber;

            string productHeader;
            string strValue;
            double measResult;

            PrimaryOutcome result;
            string strItemName;
            string mParamString;
            string readString = "";

            string Harnessuse = "";
            string HardwareID = "";
            string HardwareRevision = "";
            string PartNumber = "";
            string OFRevision = "";
            string BoardName = "";
            string OFlag = "";
            string Extra = "";
            string SN = "";

            // Created once per UserRun call and initialized again on every pass.
            DownconveterBoardFlash mFlashDriver = new DownconveterBoardFlash(45, 13);
            string headerSN = "";

            // A single step for the whole write and verify; each pass still increments it once.
            SetProgressBarTotalSteps(1);

            do
            {
                // The board is initialized first; the flash driver is then initialized with the
                // static Register_Analyzer.myFTDI connection.
                mDCboard.Ininitial_Analyzer();
                mFlashDriver.Ininitial(Register_Analyzer.myFTDI);
                // The flash type is set before any page is programmed.
                mFlashDriver.SetFlashType(Agilent.NPIM943X.Flash.Board.FlashType.W25Q128FV);
                result = PrimaryOutcome.Pass;
                testRepeat = false;
                i = 0;

                #region Start to Test

                sStationName = SystemInformation.ComputerName;
                mParamString = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);

                mParamString = string.Format("DCWriteinformation");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);

                // The last CSV row picks the serial number source. If its Meas is "Harnessuse", a
                // Value of 1 prompts the operator and any other number queries the DUT. Any other
                // Meas leaves headerSN at its initial value. Convert.ToInt16 throws if Value is
                // not a number.
                mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Meas", out Harnessuse);
                mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Value", out strValue);
                if (String.Equals(Harnessuse, "Harnessuse"))//Get SN from Harness Side
                {
                    if (Convert.ToInt16(strValue) == 1)
                    {
                        string[] testcase = new string[1] { "a" };
                        testcase[0] = "Serial Number";
                        // The prompt shows one "Serial Number" field, and its first input becomes
                        // the header text.
                        PromptWindow underConsole = new PromptWindow();
                        underConsole.UserConsoleForm(testcase);
                        headerSN = underConsole.inputCollections[0];
                    }
                    else
                    {
                        // The DUT submodule is fetched only on this branch; the later identity
                        // clear is guarded by a non-empty SN, which is set only here.
                        mDut = (IM9430xDutDriver)SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);
                        mDut.WriteDevice("*IDN?");
                        SN = mDut.ReadDevice();
                        // An empty *IDN? reply ends UserRun with Fail before anything is written
                        // to flash.
                        if (String.Equals(SN, ""))
                        {
                            result = PrimaryOutcome.Fail;
                            return result;
                        }
                        else
                        {
                            headerSN = SN;
                        }
                        
                    }
                        
                }
                // Every row, including the last one, is read again. Meas selects which local
                // receives Value, and a name with no matching case, such as "Harnessuse", changes
                // nothing.
                for (i = 0; i < mSubTests.Count; i++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            mDrivingData.GetData(mSubTests[i].ToString(), "Meas", out Harnessuse);
                            mDrivingData.GetData(mSubTests[i].ToString(), "Value", out strValue);
                            switch (Harnessuse)
                            {
                                case "Hardware ID":
                                    HardwareID = strValue;
                                    break;
                                case "HW Revision":
                                    HardwareRevision = strValue;
                                    break;
                                case "Part Number":
                                    PartNumber = strValue;
                                    break;
                                case "OF Revision":
                                    OFRevision = strValue;
                                    break;
                                case "BoardName":
                                    BoardName = strValue;
                                    break;
                                case "Option Flags":
                                    OFlag = strValue;
                                    break;
                                case "Extra":
                                    Extra = strValue;
                                    break;
                            }
                            // A constant 1 is passed as the measurement, since this loop only
                            // reads data.
                            checkFlagsAndPause(i, 1, "", out condRepeat, out testRepeat, out abortFlag);
                            #region Abort Process
                            if (AbortRequested)
                            {
                                result = PrimaryOutcome.Aborted;
                            }
                            #endregion

                        } while (condRepeat);
                    }
                }
                #endregion
                #region write information
                // Selects both flash devices before programming.
                mFlashDriver.Flash_Selected = Agilent.NPIM943X.Flash.Board.Flash_Select.DualFlash;
                // The header page goes at sector address 0x7C0000 with start offset 0, as one
                // 256-byte page.
                int w25_SectorAddress = 0x7C0000;
                int StartAddress = 0x00;
                long Length = 256;
                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                byte[] byteArray;
                byteArray = asciiEncoding.GetBytes(headerSN);
                byte[] prog1 = new byte[Length];
                // prog1 is filled from the serial number's ASCII bytes by HeaderEncode.
                HeaderCoding.HeaderEncode(byteArray, ref prog1);

                // The raw serial length is compared with the 256-byte page. For example, a
                // 300-character serial shows this message and skips the write, but the read-back
                // check below still runs.
                if (byteArray.Length > prog1.Length)
                {
                    MessageBox.Show("Too much content for write, only need one page(256Byte)");
                }
                else
                    mFlashDriver.Flash_PageProgramThroughBuffer(w25_SectorAddress, StartAddress, prog1, (long)Length);
                // The board is closed after writing, but ReadHeader runs after this point. On a
                // rerun the board is initialized again at the start of the loop.
                mDCboard.Close_Analyzer();
                #endregion
                #region Save Tbo result string for information
                string resultName = string.Format("Write information(string)");
                // Only the name set for the read-back comparison below reaches the status display.
                resultName = string.Format("{0}  ", headerSN);
                #endregion
                #region Update UI
                // Starts as pass and is cleared only when every read-back attempt fails to match.
                testPass = true;
                #endregion

                #region Check Value
                mParamString = string.Format("Write Header: {0}", headerSN);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                
                readString = null;
                bool isRead = false;
                // Up to three read attempts, stopping at the first one whose culture-sensitive
                // comparison with headerSN returns 0.
                for (i = 0; i < 3; i++)
                {
                    readString = ReadHeader(0);
                    if (string.Compare(readString, headerSN) == 0)
                    {
                        isRead = true;
                        break;
                    }
                    
                }
                // After three mismatches, both the UI status and the outcome show a failure.
                if (!isRead)
                {
                    testPass = false;
                    result = PrimaryOutcome.Fail;
                }
                else if (!testRepeat && !String.Equals(SN, ""))
                {
                    // The DUT identity is cleared only after the header has been read back and
                    // matched, and not when a rerun pass will read it again.
                    mDut.WriteDevice("SYSTem:IDN \"\"");
                }
                resultName = string.Format("Compare Write Read");
                mParamString = string.Format("Read Header: {0}", readString);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, mParamString);
                
                // The value and both limits are a constant 1, so the display carries only pass or
                // fail from testPass.
                StatusService.UpdateConditionStatus(this, resultName, 1, 1, 1, testPass ? CalTestStatusEnum.good : CalTestStatusEnum.bad);
                IncrementProgress();
                #endregion
            } while (testRepeat);

            // An Aborted outcome set in the row loop is replaced by Fail if the read-back does not
            // match.
            return result;
        }
    }

    /// <summary>
    /// Adds no overrides, so it uses the same CSV file and steps as the base class under its own
    /// algorithm number.
    /// </summary>
    [CalTestAlgorithmAttribute(801, "Cannon20DNCWriteinformation", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.PhysicalReset)]
    [DesignerCategory("Code")]
    internal class Cannon20DNCWriteinformation : DCWriteinformation
    {
        #region Constructors
        public Cannon20DNCWriteinformation(System.ComponentModel.IContainer container) : base(container) { }
        public Cannon20DNCWriteinformation() : base() { }
        #endregion

    }
}
