/*
 * Writes a text header into the RF IO board's flash and reads it back to confirm the write; it is
 * registered as operation 831. Setup opens the debug connection and loads its rows from
 * csv\RFIOWriterHeader.csv. UserRun first picks the flash type from the device ID. The
 * "Harnessuse" row then decides whether the header text comes from an operator prompt or from the
 * DUT's *IDN? reply. After walking the rows, UserRun encodes and programs the header as one page,
 * closes the debug connection, and reads the header back up to three times to compare it. The
 * whole pass repeats while checkFlagsAndPause sets testRepeat.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text.RegularExpressions;          // need to import this for Regex
using System.Text;                       // need to import this for text

using Agilent.CalTest.Common.Database;
using Agilent.CalTest.Common.IO;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest.WrapperServices;
using Agilent.Etms.SupportingComponents.ModuleUtilities;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Services.Utility;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.Utilities;
using Agilent.Etms.DriverInterfaces;
using Agilent.Etms.DriverInterfaces.Services.Runtime;
using Agilent.Etms.DriverInterfaces.Services.Configuration;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;

using Agilent.NPIM943X.Flash;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Debug;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// This is the test explain
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(831, "Cannon25WriteHeader", OperationTypeEnum.NonMeasurement, OperationRecoverTypeEnum.Abort)]
    internal class Cannon25WriteHeader : M9430xPretestBase
    {
        /// <summary>
        /// Opened in UserSetup and closed after the page is programmed; UserRun reaches the
        /// hardware through Register_Debug.myFTDI.
        /// </summary>
        Register_Debug MyRegister = new Register_Debug();
        RFIOBoardFlash Register = new RFIOBoardFlash();
        private static string[] latchList = new string[] { };
        private static uint[] latchValues = new uint[latchList.Length];

        public Cannon25WriteHeader(IContainer container)
            : base(container)
        { }


        public Cannon25WriteHeader()
        { }


        //----------------------------------------------------------------------------------------
        protected override void UserSetup()
        {
            // Base setup runs first, then the debug connection is opened. Each key of the CSV file
            // becomes one entry in mSubTests, and the last entry carries the Harnessuse setting.
            base.UserSetup();
            MyRegister.Ininitial_Debug();
            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + "\\csv\\RFIOWriterHeader.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }


        //----------------------------------------------------------------------------------------
        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
 //----------------------------------------------------------------------------------------
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false, condRepeat = false, abortFlag=false;
            int operationID = OperationNumber;
            string testStep;
            PrimaryOutcome outcome = PrimaryOutcome.Other;
            string tempstr = "";
            double lowLimit, uppLimit;
            string testString = "";
            string measValueString = "";
            string testStringHardwareID = "";
            string testStringHardwareRevision = "";
            string testStringPartNumber = "";
            string testStringOFRevision = "";
            string testStringBoardName = "";
            string testStringOptionflag = "";
            string testStringExtra = "";
            string StatusString;
            RFIOBoardFlash TestUnit = new RFIOBoardFlash(45, 13);
            string HeaderString = "";
            // Buffer for the device ID read; only its first byte is examined below.
            long TotalLength = 1024;
            byte[] Deviceheadervalue_read = new byte[TotalLength];
            SetProgressBarTotalSteps(1);
            bool idnFromDut = false;
          
            TestUnit.Ininitial(Register_Debug.myFTDI);
            TestUnit.Flash_DeviceID(4, ref Deviceheadervalue_read);

            // A first ID byte of 31 selects M25P16; any other value selects GD25.
            if (Deviceheadervalue_read[0] == 31)
            {
                TestUnit.SetFlashType(RFIOBoardFlash.FlashType.M25P16);

            }
            else
            {
                TestUnit.SetFlashType(RFIOBoardFlash.FlashType.GD25);
            }

            // The body repeats only while checkFlagsAndPause leaves testRepeat true; outcome
            // and operationID are reset at the top of each pass.
            do
            {
                outcome = PrimaryOutcome.Passed;
                testRepeat = false;
                operationID = 0;
               
                // -------- Preparation test
                #region WriteStationName, SourceFileName  SN  , userinput
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                testStep = String.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, testStep);
                // record source file
                testStep = String.Format("SourceWriteinformation");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, testStep);
                // If the last row's Meas is not "Harnessuse", HeaderString keeps its previous
                // value, which is "" on the first pass.
                mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Meas", out testString);
                mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Value", out measValueString);

                if (String.Equals(testString.ToString(), "Harnessuse"))
                {
                    // A value of 1 prompts the operator for a serial number; any other number
                    // takes the header from the DUT. Convert.ToInt16 throws if the value is not
                    // numeric.
                    if (Convert.ToInt16(measValueString.ToString()) == 1)
                    {
                        String[] senderParams = new String[1];
                        senderParams[0] = "a";

                        PromptWindow promptWindow = new PromptWindow();
                        senderParams[0] = "Serial Number";
                        promptWindow.UserConsoleForm(senderParams);
                        // The first input collected by the prompt becomes the whole header text.
                        HeaderString = promptWindow.inputCollections[0];
                    }
                    else
                    {
                        mDut = (IM9430xDutDriver)SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);

                        // Check the identity
                        mDut.WriteDevice("*IDN?");
                        string identifier;
                        identifier = mDut.ReadDevice();
                        // An empty identity reply ends UserRun with Failed at once, before
                        // anything is written to flash.
                        if (String.Equals(identifier, ""))
                        {                            
                            outcome = PrimaryOutcome.Failed;                      
                            return outcome;
                        }
                        HeaderString = identifier;
                        // The identity is cleared on the instrument only after the header has
                        // been written and read back, and no rerun follows.
                        idnFromDut = true;
  
                    }
                }
                #endregion

                // --------- Measurement test
                for (operationID = 0; (operationID < mSubTests.Count); operationID++)
                {
                    // Once a rerun is requested or an abort is pending, the remaining rows are
                    // skipped, although the loop still counts through them.
                    if ((testRepeat == false) && (!AbortRequested))
                    {
                        // checkFlagsAndPause can set condRepeat, and then the same row is read
                        // again until it is cleared.
                        do
                        {
                            mDrivingData.GetData(mSubTests[operationID].ToString(), "Meas", out testString);
                            mDrivingData.GetData(mSubTests[operationID].ToString(), "Value", out measValueString);                       

                            // Rows whose Meas names none of these cases leave all the captured
                            // fields unchanged.
                            switch (testString)
                            {

                                case "Hardware ID":
                                    testStringHardwareID = measValueString;
                                    break;
                                case "HW Revision":
                                    testStringHardwareRevision = measValueString;
                                    break;
                                case "Part Number":
                                    testStringPartNumber = measValueString;
                                    break;
                                case "OF Revision":
                                    testStringOFRevision = measValueString;
                                    break;
                                case "BoardName":
                                    testStringBoardName = measValueString;
                                    break;
                                case "Option Flags":
                                    testStringOptionflag = measValueString;
                                    break;
                                case "Extra":
                                    testStringExtra = measValueString;
                                    break;
                            }


                            // Check the flags
                            checkFlagsAndPause(operationID, 1, "", out condRepeat, out testRepeat, out abortFlag);

                            if (AbortRequested == true) outcome = PrimaryOutcome.Aborted;

                        } while (condRepeat == true);

                    }           
                }

                
                // Get Register   pre debug data
                int Device_addr = (int)(0x70000);
                // The header is programmed at address 0x70000, page 0, as one page of 0x100 (256)
                // bytes.
                int pageNum = 0;
                long pageOffset = 0x100;

                ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                byte[] byteSourceArray  = asciiEncoding.GetBytes(HeaderString);
                byte[] byteDestinationArray = new byte[pageOffset];
                // The ASCII bytes are encoded into the page buffer. For example, a 40-character
                // header gives 40 source bytes and is programmed; a source longer than the buffer
                // shows a message box and skips the write.
                Agilent.NPIM943X.Flash.HeaderCoding.HeaderEncode(byteSourceArray, ref byteDestinationArray);              
                if (byteSourceArray.Length > byteDestinationArray.Length) {
                     System.Windows.Forms.MessageBox.Show("Too much content for write, only need one page(1024Byte)");
                }
                else {
                    TestUnit.Flash_PageProgramThroughBuffer(Device_addr, pageNum, byteDestinationArray, pageOffset);
                }
                // The debug connection is closed after programming; a rerun reopens it at the end
                // of the pass.
                MyRegister.Close_Debug();


                tempstr = String.Format("Write information(string)");
                tempstr = String.Format("{0}  ", HeaderString);
           
                testStep = String.Format("Write Header: {0}", HeaderString);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, testStep);

                bool flag = true;
                string HardwareVersion = null;
                bool errorflag = false;
                // Up to three read-backs are tried, and the first match ends the loop.
                for (int i = 0; i < 3; i++)
                {
                    HardwareVersion = ReadHeader(5);
  
                    // The read-back is compared with HeaderString from index 17, for as many
                    // characters as were read. A header shorter than 17 plus that length counts
                    // as a mismatch.
                    if (HeaderString.Length >= 17 + HardwareVersion.Length && string.Compare(HardwareVersion, HeaderString.Substring(17, HardwareVersion.Length)) == 0)
                    {
                        errorflag = true;
                        break;
                    }
                }
                // Here errorflag is true only when a read-back matched; if none of the three
                // attempts matched, the outcome becomes Failed.
                if (errorflag == false)
                {
                    flag = false;
                    outcome = PrimaryOutcome.Failed;
                }
                else if (idnFromDut && testRepeat == false)
                {
                    mDut.WriteDevice("SYSTem:IDN \"\"");
                }

                
                tempstr = String.Format("Compare Write Read");
                testStep = String.Format("Read Header: {0}", HardwareVersion);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, testStep);
                // One condition status per pass: Passed when the read-back matched, Failed
                // otherwise.
                StatusService.UpdateConditionStatus(this, tempstr, 1, 1, 1, ((flag == true) ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed));
                IncrementProgress();
                // The debug connection was closed above, so a rerun opens it again first.
                if (testRepeat == true)
                {
                    MyRegister.Ininitial_Debug();
                    TestUnit.Ininitial(Register_Debug.myFTDI);
                }

            } while (testRepeat == true);

            // Returns the outcome of the last pass. An Aborted set during the row loop is replaced
            // by Passed when a new pass starts, or by Failed when the read-back does not match.
            return (outcome);
        }




    }

}
