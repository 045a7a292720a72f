/*
 * Writes a board header into the first board of a source module and reports the written header as
 * a status row. UserSetup reads an instrument address from a host verification CSV, opens a VISA
 * session, builds and initializes the SourceModule, and then loads this test's own CSV into the
 * shared mDrivingData. UserRun reads its control row, gets nine comma-separated header fields from
 * an operator prompt or from the DUT's identification reply, and writes them with an MD5-based
 * authorization string. UserSetup must run before UserRun.
 */
using System;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel.Common;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils.LogManager;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using System.ComponentModel;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Source;
using System.Security.Cryptography;
using System.Text;
using Agilent.ModularInstruments.Common.IO;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.ModularInstruments.Interactive;



namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
	/// <summary>
	/// Description of a measurement test method.
	/// </summary>
	[CalTestAlgorithmAttribute(502, "BBGWriteinformation", OperationTypeEnum.Adjust, OperationRecoverTypeEnum.Stop)]
	[DesignerCategory("Code")]
	internal class BBGWriteinformation : M9430xPretestBase
	{
		/// <summary>
		/// Built in UserSetup and disposed in UserCleanup; every header write in UserRun goes
		/// through its Service.
		/// </summary>
		protected SourceModule mSource;
		protected VisaSession	  mVisaSession			= new VisaSession();

		
		
				
		//constructor
		public BBGWriteinformation(System.ComponentModel.IContainer container) : base(container)
		{
		}
		
		public BBGWriteinformation()
		{
		}
		
		protected override void UserSetup()
		{
			base.UserSetup();
			
			// The host verification CSV is read only for the VisaAddress of its first key row, and
			// is then cleared before the session opens with a 10000 timeout.
			mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBGHostverification.csv");
			mSubTests = mDrivingData.GetKeyDataList();
			
			string visaAddress = null;
			mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress",out visaAddress);
			mDrivingData.Clear();
			mVisaSession.Open(visaAddress, 10000, false);
			System.Collections.Generic.Dictionary<string, string> drivereg = new System.Collections.Generic.Dictionary<string, string>();
			drivereg.Add("CanUseBackplaneReference", "true");
			drivereg.Add("WithoutGenerateTable", "true");
			
			// The two driver options are passed to the module as string flags, and Initialize must
			// follow before any Service call.
			mSource = new SourceModule(mVisaSession.ModelName, (int)mVisaSession.ModelCode, mVisaSession,null, drivereg);
			mSource.Initialize();
			
			// This replaces mDrivingData and mSubTests, so UserRun reads this test's CSV and not
			// the host verification file.
			mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\BBGWriteinformation.csv");
			mSubTests = mDrivingData.GetKeyDataList();
		}
		
		
		
		/// <summary>
		/// A user defined cleanup function, called once per session of the sequencer.
		/// Programmers should add code using this function to close sessions to instruments.
		/// </summary>
		protected override void UserCleanup()
		{
			mSource.Dispose();
			base.UserCleanup();
		}	

        #region // used for LC boards customized header calculation
        /// <summary>
        /// Creates a 128-bit authorization code string based on a seed using an MD5 Hash Algorithm.  The calculated string for a given seed and secret code will yield the 
        /// same result each time a user calls this method, because of the nature f the hash algorithm.
        /// </summary>
        /// <param name="seed">Seed used generated the hash.  Can be a serial number string for EEPROM access.</param>
        /// <returns>Authorization code string as generated based on the inputted seed.</returns>
        private static string ComputeAuthorization2(string seed)
        {
            // The secret is a fixed constant built by integer arithmetic; its decimal text is
            // appended to the seed, so changing any step changes every authorization string.
            long secret = 13;
            secret *= 11;
            secret *= 11;
            secret *= 3;
            secret *= 2;
            secret *= 2;
            secret *= 2;
            secret *= 2;
            secret *= 2;
            secret--;
            secret *= 37;
            secret *= 13;
            secret *= 7;
            secret *= -3;
            string key = secret.ToString();
            // ASCII encoding is used, so any non-ASCII character in the seed hashes as the same
            // replacement byte.
            Byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(seed + key);
            MD5 provider = new MD5CryptoServiceProvider();
            keyBytes = provider.ComputeHash(keyBytes);
            StringBuilder returnString = new StringBuilder();
            foreach (Byte b in keyBytes)
            {
                // MD5 gives 16 bytes and each becomes two lowercase hex digits, so the result is
                // always 32 characters.
                returnString.Append(b.ToString("x2"));
            }
            return returnString.ToString();
        }
        #endregion

        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
        {
            bool bRetest = false;
            bool bRetry = false;
            bool bSkipStep = false;
			int iMaxSessions = OperationNumber;
			string sLogLine;		//	log to aon report
			string omega = "";
			PrimaryOutcome tmpPrimaryOutcome;
			string MaterialRev = "";
			string SerialNumber = "";
			string HWRev = "";
			string OFRev = "";
			string BoardNumber = "";
			string BoardOFRev = "";
			string BoardName = "";
			string boardOption = "";
			string BoardTestCode = "";
			
			SetProgressBarTotalSteps(1);

			
			do
			{
				tmpPrimaryOutcome = PrimaryOutcome.Pass;
				bRetest = false;
				// Write the test station information into the AoN Report..
				sStationName = SystemInformation.ComputerName;
				sLogLine = String.Format("TestStation: {0}", sStationName);
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);
				
				
				
				// Some verbose logging..
				
				sLogLine = String.Format("BBGWriteinformation");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.LogVerbosity_DUT, sLogLine);

				string BoardHeaderInfo;
				// Only the last key row is used, taking its Meas and Value columns; the header
				// fields stay empty unless Meas equals Harnessuse exactly.
				mDrivingData.GetData(mSubTests[(mSubTests.Count-1)].ToString(), "Meas",out BoardHeaderInfo);
				string BoardHeaderInfovalue;
				mDrivingData.GetData(mSubTests[(mSubTests.Count-1)].ToString(), "Value",out BoardHeaderInfovalue);
				
				if(String.Equals(BoardHeaderInfo,"Harnessuse"))
				{
					// Value 1 asks the operator for the header text; any other number reads it
					// from the DUT with *IDN?.
					if( Convert.ToInt16(BoardHeaderInfovalue) ==1)
					{
						string[] Bdata= { "a"};
						
						PromptWindow pmform = new PromptWindow();
						
					    Bdata[0]="Serial Number";
				        pmform.UserConsoleForm(Bdata);

				        omega = pmform.inputCollections[0];
				        
				        // Empty input, or input without a comma, returns Fail before anything is
				        // written to the board.
				        if(String.Equals(omega,"") || !omega.Contains(","))
						{
							tmpPrimaryOutcome = PrimaryOutcome.Fail;
					       	return tmpPrimaryOutcome;
				        }
						
				        char[] separators = { ',' };
				        string[] substrings = omega.Split(separators);
				        
				        // Fewer than nine fields fails here with a message box, while the DUT
				        // branch throws instead; fields past the ninth are ignored.
				        if (substrings.Length<9)
				        {
				        	MessageBox.Show("header information is not full, please check the input");
				        	tmpPrimaryOutcome = PrimaryOutcome.Fail;
				            return tmpPrimaryOutcome;
				        }
						
						// Field order is hardware revision, OF revision, part number, serial
						// number, material revision, board OF revision, board name, option flags
						// and test code; the test code is read but not written.
						HWRev = substrings[0];
						OFRev = substrings[1];
						BoardNumber = substrings[2];
						SerialNumber = substrings[3];
						MaterialRev = substrings[4];
				        BoardOFRev = substrings[5];
				        BoardName = substrings[6];
						boardOption = substrings[7];
						BoardTestCode = (substrings[8]);
					}
					else
					{
						//get data from CPLD
						mDut = (IM9430xDutDriver)SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver),true);
						
						mDut.WriteDevice("*IDN?");
						omega=mDut.ReadDevice();
						
				        if (String.Equals(omega,"") || !omega.Contains(","))
						{
							tmpPrimaryOutcome = PrimaryOutcome.Fail;
					       	return tmpPrimaryOutcome;
				        }
				        
				        char[] separators = { ',' };
				        string[] substrings = omega.Split(separators);
				        
				        if (substrings.Length<9)
				        {
				        	throw new System.Exception("header information is not full, please check the input");
				        }
				        
						HWRev = substrings[0];
						OFRev = substrings[1];
						BoardNumber = substrings[2];
						SerialNumber = substrings[3];
						MaterialRev = substrings[4];
				        BoardOFRev = substrings[5];
				        BoardName = substrings[6];
						boardOption = substrings[7];
						BoardTestCode = (substrings[8]);
					}
				}
				
				UInt16 temphardwarerevision = Convert.ToUInt16(HWRev);
				UInt16 tempofrevision = Convert.ToUInt16(OFRev);

				//BBG
				UInt16 temp = (UInt16)(((temphardwarerevision & 0x7ff) << 5) | (tempofrevision & 0x1F));
				// temp keeps the low 11 bits of the hardware revision above the low 5 bits of the
				// OF revision, for example HWRev 3 and OFRev 2 give (3 << 5) | 2 = 98.
				mSource.Service.SetBoardHardwareRevision(0,temp);
                mSource.Service.SetBoardPartNumber(0, BoardNumber);
                mSource.Service.SetBoardSerialNumber(0, SerialNumber);	
                mSource.Service.SetBoardMaterialRevision(0, MaterialRev);
                // Char.Parse accepts only a one-character string, so BoardOFRev must be exactly
                // one character.
                mSource.Service.SetBoardOfRevision(0, Char.Parse(BoardOFRev));
                mSource.Service.SetBoardName(0, BoardName);
                mSource.Service.SetBoardOptionFlags(0,Convert.ToUInt16(boardOption));
                // The seed concatenates the decimal text of temp with the other fields, so with
                // temp 98 and part number N1 it starts "98N1", and the field order must match the
                // reader's.
                mSource.Service.BoardWrite(0, ComputeAuthorization2(temp + BoardNumber + SerialNumber + MaterialRev + Char.Parse(BoardOFRev) + BoardName + Convert.ToUInt16(boardOption)));

				// The stored IDN string is written empty only after the board has been written
				// with the fields taken from it.
				if(String.Equals(BoardHeaderInfo,"Harnessuse") && Convert.ToInt16(BoardHeaderInfovalue) !=1)
				{
					// Only in the DUT branch is the DUT's stored identification string set to
					// empty, and this happens after BoardWrite.
					mDut.WriteDevice("SYSTem:IDN \"\"");
				}
				
				
				//Write the functional status
				sLogLine = String.Format("Writein formation(string)");
				// The status row is labelled with the raw comma-separated header text held in
				// omega.
				sLogLine = String.Format("{0}  ", omega);

				bool ConditionStatus=true;
				// The row reports value 1 against limits 1 and 1 with a pass status.
				StatusService.UpdateConditionStatus(this, sLogLine, 1, 1, 1,
				                                    ConditionStatus
				                                    ? CalTestStatusEnum.CalTestStatus_Pass
				                                    : CalTestStatusEnum.CalTestStatus_Fail);
				IncrementProgress();
			} while (bRetest);
			return tmpPrimaryOutcome;
		}
		
		/// <summary>
		/// latchList is empty, so latchValues has length zero.
		/// </summary>
		private static string[] latchList = new string[]{
		};
		private static uint[] latchValues = new uint[latchList.Length];
	}
}
