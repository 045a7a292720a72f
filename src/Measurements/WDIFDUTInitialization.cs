/*
 * Reads a set of identification values from a receiver board and reports each one as a condition
 * status. UserSetup takes the instrument address from the first row of one CSV file, opens a
 * session, builds and initializes a ReceiverModule on it, and then loads this measurement's own
 * CSV. UserRun walks that CSV row by row, picks the board value named in the row's "Meas" column,
 * and passes it to StatusService. Only the FPGA version row can set a pass or fail, and the Pass
 * flag it leaves is reused by every later row. UserCleanup disposes the receiver before the base
 * cleanup runs. findmodule is a standalone VISA search for a module by model name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using Agilent.TMFramework.AgtExec.TmDevInterface;
using Agilent.TMFramework.TMDevelopment.Connectivity.Common;
using Agilent.TMFramework.InstrumentIO;
using Agilent.TMFramework.TMDevelopment.TestUtilities;
using Agilent.TMFramework.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Instruments;
using Agilent.ObtPhysics.ModuleDriver.Core;
using Agilent.ObtPhysics.ModuleDriver.Interfaces;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.ModularInstruments.Common.IO;
using Agilent.NPITestbase.FTDIoperation;
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Measurement 403 of this module: board identification reads driven by
    /// WDIFDUTInitialization.csv, run through the M9430xPretestBase setup, run and cleanup hooks.
    /// </summary>
    [CalTestAlgorithm(403, "WDIFDUTInitialization", OperationTypeEnum.Manufacturing, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    internal class WDIFDUTInitialization :M9430xPretestBase
     {/// <summary>Initializes a new instance of the <see cref="WDIFDUTInitialization"/> class.</summary>
        /// <param name="container">Used for IContainer</param>
        public WDIFDUTInitialization(System.ComponentModel.IContainer container) : base (container)
        { }
        public WDIFDUTInitialization() { }
        /// <summary>
        /// Created and initialized in UserSetup, read on every UserRun row, and disposed in
        /// UserCleanup, so UserSetup must succeed before either of the other two is called.
        /// </summary>
        protected Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver.ReceiverModule mReceiver;
       /// <summary>
       /// Created with the instance but opened only in UserSetup; the receiver driver takes its
       /// model name, model code and I/O from this open session.
       /// </summary>
       protected Agilent.ModularInstruments.Common.IO.VisaSession mVisaSession = new Agilent.ModularInstruments.Common.IO.VisaSession();
protected override void UserSetup()
        {
            base.UserSetup();
            // The host verification CSV is loaded only to get the instrument address; mDrivingData
            // and mSubTests are replaced further down.
            mDrivingData = new Agilent.SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFHostverification.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            string mdrivaddr;
            // Only the first key row is read, so the address must sit in that row's "VisaAddress"
            // column, and an empty key list throws here.
            mDrivingData.GetData(mSubTests[0].ToString(), "VisaAddress", out mdrivaddr);
            mDrivingData.Clear();
            // The session must be open before the receiver is built, because ModelName and
            // ModelCode are read from it on the next constructor call.
            mVisaSession.Open(mdrivaddr, 10000, false);
            Dictionary<string, string> driverOptions = new Dictionary<string, string>();
            // Driver options are passed as string pairs, so the values are the text "true" rather
            // than booleans.
            driverOptions.Add("CanUseBackplaneReference", "true");
            driverOptions.Add("WithoutGenerateTable", "true");

            mReceiver = new Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver.ReceiverModule(mVisaSession.ModelName, mVisaSession.ModelCode, mVisaSession, null, driverOptions);
            mReceiver.Initialize();
            // The board serial number from index 0 is stored in the base-class field before any
            // row runs.
            this.mSerialNumberofBoard = mReceiver.GetBoardSerialNumber(0);
            // The driving data now points at this measurement's CSV, and UserRun reads its "Meas"
            // and "Value" columns from these rows.
            mDrivingData = new Agilent.SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\WDIFDUTInitialization.csv");
            mSubTests = mDrivingData.GetKeyDataList();
           
            
        }
        #region ModuleUserCleanup
        /// <summary>
        /// ModuleUserCleanup runs when the application closes
        /// It is helpful to close any instruments opened in the testing process
        /// </summary>

        protected override void UserCleanup()
        {
           
            // The receiver is disposed before base.UserCleanup; a failed UserSetup leaves
            // mReceiver null, and this call then throws.
            mReceiver.Dispose();
            base.UserCleanup();
        }

        #endregion
        static string[] latchList = new string[]{};
        static uint[] latchValues = new uint[latchList.Length];
         #region User created methods
        /// <summary>
        /// Returns true once any VISA instrument whose model name contains mymodulename (a
        /// case-sensitive substring match) is found; myvisasession is not written.
        /// </summary>
        protected bool findmodule(System.String mymodulename, ref string myvisasession)
        {
            int viOpenz, viFindListz;
            System.Text.StringBuilder viDescriptionz = new System.Text.StringBuilder(256);

          
            int viUSBsessionz;
            
            // A failure to open the default resource manager ends the search with false before any
            // resource is listed.
            if (visa32.viOpenDefaultRM(out viUSBsessionz) != (int)visaStatusCode.VI_SUCCESS)
            {
                visa32.viClose(viUSBsessionz);

                return false;
            }
          
            // viOpenz receives the number of resources matching the "?*INSTR" pattern, and
            // viDescriptionz receives the first match's resource string.
            visa32.viFindRsrc(viUSBsessionz, "?*INSTR", out viFindListz, out viOpenz, viDescriptionz);
            
            //查找当前模块列表***/
           
            
            int viInstrz;
           // The first match is opened with its resource string; viDescriptionz is then reused to
           // hold that instrument's model name.
           bool firstOpenedz = visa32.viOpen(viUSBsessionz, viDescriptionz.ToString(), 0, System.Convert.ToUInt32(1000000), out viInstrz) == (int)visaStatusCode.VI_SUCCESS;
           if (!firstOpenedz)
            {
                visa32.viClose(viInstrz);

            }


              

            if (firstOpenedz)
            {
                visa32.viGetAttribute(viInstrz, visaConstants.VI_ATTR_MODEL_NAME, viDescriptionz);
                visa32.viClose(viInstrz);
            }
            // A match on the first resource returns at once, and the loop below is not entered.
            if (firstOpenedz && viDescriptionz.ToString().Contains(mymodulename))
            {
                return true;

            }
            // Starts at 1 because the first of the viOpenz matches was already handled above; with
            // one or zero matches the loop does nothing.
            for (int i = 1; i < viOpenz; i++)
            {
                
                // Overwrites viDescriptionz, which held the previous model name, with the next
                // resource string before it is opened.
                visa32.viFindNext(viFindListz, viDescriptionz);
              
                if (visa32.viOpen(viUSBsessionz, viDescriptionz.ToString(), 0, System.Convert.ToUInt32(1000000), out viInstrz) != (int)visaStatusCode.VI_SUCCESS)
                {
                    visa32.viClose(viInstrz);
                    continue;

                }
                visa32.viGetAttribute(viInstrz, visaConstants.VI_ATTR_MODEL_NAME, viDescriptionz);
                visa32.viClose(viInstrz);
                if (viDescriptionz.ToString().Contains(mymodulename))
                {
                    return true;

                }
                
            }
            // Reached only when no resource matched, so the resource manager is closed before
            // returning false.
            visa32.viClose(viUSBsessionz);
            return false;


        }

        #endregion

        ///<summary> User part of run method </summary>
        ///<param name="passParameters">As passed in by the run method, see help on the run method for more details</param>
        ///<returns> The result of the test run</returns>
        #region User Run
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int bnCnt = this.OperationNumber;
            string hstr;
            int stepCount;
            PrimaryOutcome result;
            string myStimulus = "";
            string strParam1, strParam2;
           
            bool Pass = true;

            // The progress bar total is the row count, and it advances once for each pass of the
            // inner loop.
            base.SetProgressBarTotalSteps(this.mSubTests.Count);
          

            // Outer loop. It reruns every row while checkFlagsAndPause sets testRepeat, and result is
            // reset to NA on each pass.
            do
            {
                // The result starts as NA on each pass of the outer loop, and only a version-1
                // FPGA or an abort changes it.
                result = (PrimaryOutcome)MeasurementResultCodes.NA_Measurement;
                testRepeat = false;
                stepCount = 0;
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
				#region LogFileLogText =================================================================================
                hstr = string.Format("TestStation: {0}", sStationName);
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);

                hstr = string.Format("WDIFDUTInitialization");
                Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Mid, hstr);

                #endregion

                stepCount = 0;
                while (stepCount < mSubTests.Count)
                {
                    // "Meas" selects which board value the row reads; a name that matches none of
                    // the branches below leaves myStimulus holding the previous row's reading.
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "Meas", out strParam1);
                    this.mDrivingData.GetData(mSubTests[stepCount].ToString(), "Value", out strParam2);
                   
                        
                    // Once testRepeat is set by a row, the remaining rows are skipped and the outer loop
                    // starts again.
                    if ((!testRepeat) && (!AbortRequested))
                    {
                        do
                        {
                            if (string.Equals(strParam1, "FpgaVersion"))
                            {
                                myStimulus = mReceiver.GetFpgaVersion(0);
                                string[] splitVersion;
                                // A version string with no '.' is treated as a read error, and the
                                // exception ends UserRun.
                                if (myStimulus.Contains("."))
                                {
                                    splitVersion = myStimulus.Split('.');
                                    
                                }
                                else
                                {
                                    throw new Exception("Read FPGA Version Error");
                                }
                                // The major part before the first '.' decides the result: "1.05"
                                // gives a major of 1 and fails the run, while "2.3" passes; a part
                                // that is not numeric throws.
                                if (Convert.ToInt16(splitVersion[0]) == 1)
                                {
                                    result = PrimaryOutcome.Failed;
                                    Pass = false;
                                }
                                else
                                {
                                    Pass = true;
                                }
                                string strParam = String.Format("WDIFDUTInitialization(string);Read Value(string)" );
                                // The version is reported under the name "GoldenImage" with only
                                // its major number, e.g. "GoldenImage;2".
                                strParam = String.Format("{0};{1}", "GoldenImage", splitVersion[0]);
                                bool localPass = Pass;
                                // Reported with value, lower limit and upper limit as 1 or 0, 1
                                // and 1, so the status shows the same pass or fail as the Pass
                                // flag.
                                StatusService.UpdateConditionStatus(this, strParam, Pass ? 1 : 0, 1, 1, localPass ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                                
                            }

                            if (string.Equals(strParam1, "Fpga Date"))
                            {
                                myStimulus = mReceiver.GetFpgaDate(0);
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                          
                            if (string.Equals(strParam1, "Board Temperature"))
                            {                           
                               // The digitizer is cast to the common carrier type to reach its
                               // Temperature, and the cast throws if the digitizer is of another
                               // type.
                               myStimulus= ((Agilent.ObtPhysics.ModuleDriver.TRxModule.Common.AbstractCommonCarrier)this.mReceiver.Digitizer).Temperature.ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1,myStimulus);
                            } 
                            if (string.Equals(strParam1, "Hardware ID"))
                            {
                                UInt16 reg =mReceiver.Service.GetBoardHardwareRevision(0);
                                // Bits 5 to 15 of the revision register: for 0x0123 (291),
                                // shifting right by 5 gives 9, and the 0x7ff mask keeps 11 bits,
                                // so the ID is 9.
                                reg = (ushort)((reg>>5)&0x7ff);
                                myStimulus = reg.ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                            if (string.Equals(strParam1, "HW Revision"))
                            {
                                UInt16 reg = mReceiver.Service.GetBoardHardwareRevision(0);
                                // The low 5 bits of the same register: for 0x0123 the mask 0x1f
                                // leaves 3.
                                reg = (ushort)(reg & 0x1f);
                                myStimulus = reg.ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                            if (string.Equals(strParam1, "Part Number"))
                            {
                                myStimulus = mReceiver.Service.GetBoardPartNumber(0).ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                            if (string.Equals(strParam1, "Serial Number"))
                            {
                                myStimulus = mReceiver.GetBoardSerialNumber(0);
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                            if (string.Equals(strParam1, "Material Revision"))
                            {
                                myStimulus = mReceiver.Service.GetBoardMaterialRevision(0).ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                            if (string.Equals(strParam1, "Of Revision"))
                            {
                                myStimulus = mReceiver.Service.GetBoardOfRevision(0).ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                            if (string.Equals(strParam1, "Board Name"))
                            {                             
                                myStimulus = mReceiver.Service.GetBoardName(0).ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1,myStimulus);
                            }
                            if (string.Equals(strParam1, "Option Flags"))
                            {                           
                                myStimulus = mReceiver.Service.GetBoardOptionFlags(0).ToString();
                                hstr = String.Format("{0,-20}{1,-20}", strParam1, myStimulus);
                            }
                            // condRepeat repeats this same row in the inner do loop, and testRepeat restarts
                            // the whole sequence.
                            checkFlagsAndPause(stepCount, 1, "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested)
                                result = PrimaryOutcome.ApplicationError;
                           
                            string strConditionParam = String.Format("WDIFDUTInitialization(string);Read Value(string)");
                            // Every row is reported as "Meas;reading", for example "Part Number;"
                            // followed by the part number text.
                            strConditionParam = String.Format("{0};{1}", strParam1, myStimulus);
                            bool pass = Pass;
                            // The status uses Pass as left by the last FpgaVersion row, or its
                            // initial true when no such row has run yet.
                            StatusService.UpdateConditionStatus(this, strConditionParam, Pass ? 1 : 0, 1, 1, pass ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                            

                            // Runs once for each pass of the inner loop, so each repeat requested
                            // by condRepeat advances the bar again.
                            this.IncrementProgress();
                        } while (condRepeat);
                    }
                    stepCount++;
                }
            } while (testRepeat);
            // NA when nothing failed, Failed after a version-1 FPGA, and ApplicationError when an
            // abort was seen on the last checked row.
            return result;
        }
        #endregion User Run
        #region User code
        #endregion
    }
}
