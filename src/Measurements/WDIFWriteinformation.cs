/*
 * Writes identity data into a module's receiver board. UserSetup opens an instrument session at
 * the address in one CSV file, builds a ReceiverModule on it, then loads a second CSV whose last
 * row picks the data source. UserRun takes nine comma-separated fields from an operator prompt or
 * from the DUT's *IDN? reply, packs two revisions into one 16-bit field, sets each board field on
 * board 0, and commits them with BoardWrite plus an MD5-based authorization string over the same
 * values. UserCleanup disposes the receiver that UserSetup created, so setup must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Agilent.CalTest.Common.Communication;
using Agilent.CalTest.Common.FixtureObjects;
using Agilent.CalTest.Common.Measurements;
using Agilent.CalTest.Common.TestLib;
using Agilent.CalTest.Instruments;
using Agilent.CalTest.Modules.M9430xPretest;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.Result;
using Agilent.CalTest.ModuleCommon.SubmoduleContracts;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.SwitchBlocks;
using Agilent.ObtPhysics.ModuleDriver.Common.IO;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.DataAccess;
using Agilent.Apa.MfgTools.MfgUtils;
using DevComponent;
using PADBTEST;
using Agilent.Apa.Padb;
using System.Windows.Forms;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.TRxCondition;
using Agilent.ModularInstruments.Common.IO;

#region Constants

#endregion

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithm(402, "WDIFWriteinformation", OperationTypeEnum.Diagnostic, OperationRecoverTypeEnum.NormalRun)]
    [DesignerCategory("Code")]
    class WDIFWriteinformation : M9430xPretestBase
    {
        #region Member Variables
        /// <summary>
        /// Created in UserSetup on the opened session and disposed in UserCleanup; every board
        /// setter and BoardWrite in UserRun goes through it.
        /// </summary>
        protected ReceiverModule mReceiver;
        /// <summary>
        /// Constructed with the object but only opened in UserSetup; the receiver is built on this
        /// same session, so it must stay open while the receiver is in use.
        /// </summary>
        protected VisaSession mVisaSession = new VisaSession();
        #endregion

        #region Constructor
        public WDIFWriteinformation(IContainer container)
            : base(container)
        {
        }
        public WDIFWriteinformation()
        {
        }
        #endregion

        protected override void UserSetup()
        {
            base.UserSetup();
            // This first CSV is read only for the VisaAddress of its first key row, then cleared
            // and replaced at the end of setup.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string lVisaAddress;
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out lVisaAddress);

            mDrivingData.Clear();
            // Opening must precede building the receiver, because ModelName and ModelCode are read
            // from the open session.
            mVisaSession.Open(lVisaAddress, 10000, false);

            // These options are passed straight to the ReceiverModule constructor together with
            // the session.
            Dictionary<string, string> lOption = new Dictionary<string, string>();
            lOption.Add("CanUseBackplaneReference", "true");
            lOption.Add("WithoutGenerateTable", "true");

            mReceiver = new ReceiverModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode,
                                                     mVisaSession,
                                                     null,
                                                     lOption);
            mReceiver.Initialize();
            // Reassigning both fields here means UserRun reads its Meas and Value settings from
            // this second file, not the host file.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\WDIFWriteinformation.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }


        #region Cleanup
        /// <summary>
        /// Perfrom UserDefined terminations here
        /// </summary>
        protected override void UserCleanup()
        {
            // Assumes UserSetup ran; the receiver is released before the base cleanup runs.
            mReceiver.Dispose();
            base.UserCleanup();
        }

        /// <summary>
        /// Cal authentification
        /// </summary>
        /// <param name="seed"></param>
        /// <returns></returns>
        private static string ComputeAuthorization2(string seed)
        {
            // Builds a fixed negative long from a chain of multiplications and one subtraction,
            // appends its decimal text to the seed, hashes the ASCII bytes with MD5 and returns
            // the 16-byte digest as 32 lowercase hex characters.
            long _delay;

            _delay = 13;
            _delay = _delay * 11;
            _delay = _delay * 11;
            _delay = _delay * 3;
            _delay = _delay * 2;
            _delay = _delay * 2;
            _delay = _delay * 2;
            _delay = _delay * 2;
            _delay = _delay * 2;
            _delay = _delay - 1;
            _delay = _delay * 37;
            _delay = _delay * 13;
            _delay = _delay * 7;
            _delay = _delay * -3; //make it negative

            string value = _delay.ToString();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(seed + value);
            MD5CryptoServiceProvider objMD5 = new MD5CryptoServiceProvider();
            inputBytes = objMD5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in inputBytes)
            {
                // Format "x2" gives two lowercase hex digits per byte, so leading zeros are kept
                // and the length is always 32.
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        #endregion
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool validDataEntered = false;
            bool BookMarkValidDataEntered = false;
            bool BookMarkPortCal = false;
            int operationNumber = this.OperationNumber;
            string lstring;
            int a = 0;
            PrimaryOutcome lValidationResult = PrimaryOutcome.Fail;
            string lWRrevision = "";
            string lRFrevision = "";
            string lProductNumber = "";
            string lObjectRevision = "";
            string lSerialNumber = "";
            string lFirmwareRevision = "";
            string lMR = "";
            string lOFR = "";
            string lConfig = "";

            string lValue, lMeasurment;
            string lHeaderinformation = "";
            // get the TestStationName
            SetProgressBarTotalSteps(1);
            // validDataEntered is reset to false at the top of each pass and not set within the
            // body, so the body runs once per call.
            do
            {
                a = 0;
                // On the normal path this NotRun value is what the method returns; only the early
                // exits return Error.
                lValidationResult = PrimaryOutcome.NotRun;
                validDataEntered = false;
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                lstring = string.Format("TestStation: {0}", sStationName); LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, lstring);
                lstring = string.Format("WDIFWriteinformation"); LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, lstring);//to format the output

                // Both settings are read from the last key row of the driving data.
                mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Meas", out lMeasurment);

                mDrivingData.GetData(mSubTests[mSubTests.Count - 1].ToString(), "Value", out lValue);
                // If Meas is not Harnessuse, the fields stay empty and the Convert.ToUInt16 calls
                // below throw FormatException.
                if (String.Equals(lMeasurment, "Harnessuse"))
                {
                    if (Convert.ToInt16(lValue) == 1)
                    {
                        string[] lSeparator = new string[1];
                        lSeparator[0] = "a";
                        // lheader refers to the same array as lSeparator, so its placeholder entry
                        // is replaced by the prompt label on the next lines.
                        string[] lheader = lSeparator;

                        PromptWindow lWindosprotmpt = new PromptWindow();
                        lheader[0] = "Serial Number";
                        lWindosprotmpt.UserConsoleForm(lheader);
                        lHeaderinformation = lWindosprotmpt.inputCollections[0];

                        // An empty reply or one without a comma ends the run with Error before any
                        // board field is written.
                        if (String.Equals(lHeaderinformation, "") || !lHeaderinformation.Contains(','))
                        {
                            lValidationResult = PrimaryOutcome.Error;
                            return lValidationResult;
                        }

                        string[] ln = lHeaderinformation.Split(',');
                        // Nine fields are needed, indices 0 to 8; note that index 3 is the serial
                        // number and index 4 the material revision.
                        if (ln.Length < 9)
                        {
                            System.Windows.Forms.MessageBox.Show("header information is not full, please check the input");
                            lValidationResult = PrimaryOutcome.Error;
                            return lValidationResult;
                        }

                        lWRrevision = ln[0];

                        lRFrevision = ln[1];

                        lProductNumber = ln[2];

                        lObjectRevision = ln[4];

                        lSerialNumber = ln[3];

                        lFirmwareRevision = ln[5];

                        lMR = ln[6];

                        lOFR = ln[7];

                        lConfig = ln[8];
                    }
                    else
                    {
                        // Reached when Value is not 1: the DUT's identity reply takes the place of
                        // operator input; here a short reply throws instead of returning Error.
                        mDut = (IM9430xDutDriver)this.SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);
                        mDut.WriteDevice("*IDN?");
                        lHeaderinformation = mDut.ReadDevice();

                        if (String.Equals(lHeaderinformation, "") || !lHeaderinformation.Contains(','))
                        {
                            lValidationResult = PrimaryOutcome.Error;
                            return lValidationResult;
                        }

                        string[] ln = lHeaderinformation.Split(',');
                        if (ln.Length < 9) throw new Exception("header information is not full, please check the input");

                        lWRrevision = ln[0];

                        lRFrevision = ln[1];

                        lProductNumber = ln[2];

                        lObjectRevision = ln[4];

                        lSerialNumber = ln[3];

                        lFirmwareRevision = ln[5];

                        lMR = ln[6];

                        lOFR = ln[7];

                        lConfig = ln[8];
                    }
                }
                UInt16 WRrevision = Convert.ToUInt16(lWRrevision);
                UInt16 RFrevision = Convert.ToUInt16(lRFrevision);
                // WR keeps its low 11 bits in bits 15 to 5 and RF its low 5 bits in bits 4 to 0;
                // for example WR 3 and RF 2 give (3 << 5) | 2 = 98, and WR 2049 is masked to 1.
                UInt16 magicRevField = (UInt16)(((WRrevision & 0x7FF) << 5) | (RFrevision & 0x1F));//WR: 11 bits, RF: 5 bits

                // Every setter targets board index 0, and all of them precede BoardWrite, which
                // commits them.
                mReceiver.Service.SetBoardHardwareRevision(0, magicRevField);
                mReceiver.Service.SetBoardPartNumber(0, lProductNumber);
                mReceiver.Service.SetBoardSerialNumber(0, lSerialNumber);
                mReceiver.Service.SetBoardMaterialRevision(0, lObjectRevision);
                // Char.Parse needs a string of exactly one character; any other length throws
                // FormatException.
                mReceiver.Service.SetBoardOfRevision(0, Char.Parse(lFirmwareRevision));
                mReceiver.Service.SetBoardName(0, lMR);
                mReceiver.Service.SetBoardOptionFlags(0, Convert.ToUInt16(lOFR));
                // The seed joins the values set above in this order, numbers as decimal text; with
                // magicRevField 98 and product "X" it starts with "98X", so any change to a setter
                // above must be matched here.
                mReceiver.Service.BoardWrite(0, ComputeAuthorization2((magicRevField) +
                                                                                   lProductNumber +
                                                                                   lSerialNumber +
                                                                                   lObjectRevision +
                                                                                   Char.Parse(lFirmwareRevision) +
                                                                                   lMR +
                                                                                   Convert.ToUInt16(lOFR)));

                // Clears the identity string after it has been read, so it is only emptied
                // once the board has been written.
                if (String.Equals(lMeasurment, "Harnessuse") && Convert.ToInt16(lValue) != 1)
                {
                    // mDut is assigned only in the DUT branch, which is why the same condition
                    // guards this call.
                    mDut.WriteDevice("SYSTem:IDN \"\"");
                }

                lstring = string.Format("Writein formation(string)");//to format the output
                // This overwrites the text set on the line above, so the status line shows only
                // the header string.
                lstring = string.Format("{0}  ", lHeaderinformation);
                BookMarkValidDataEntered = true;
                // The flag is set true just above, so the status is always reported as NoError
                // here.
                StatusService.UpdateConditionStatus(this, lstring, 1, 1, 1, BookMarkValidDataEntered ? CalTestStatusEnum.NoError : CalTestStatusEnum.Error);
                IncrementProgress();
            } while (validDataEntered);
            return lValidationResult;
        }
        private static string[] latchList = new string[] { };
        /// <summary>
        /// Sized from latchList, so both arrays have length zero.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];
    }
}
