/*
 * Calibration step 705: sets up a network analyzer with a four-port multiport test set, runs a
 * four-port ECal, and saves the resulting state file on the analyzer's D: drive. UserAssemble
 * obtains the analyzer, and UserSetup loads the configuration CSV and picks the calset row.
 * UserRun depends on both, because it uses NetworkAnalyzer, CalsetSetupCSV and CalsetName.
 * Subclasses change only CalsetName, so they reuse the whole procedure with a different CSV row
 * and output file. The outcome rests on the analyzer's error number after the save.
 */
using System.Collections.Generic;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using System.ComponentModel;
using PADBTEST;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using System.Windows.Forms;
using System.Threading;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Utilities
{
   /// <summary>
   /// The constructors read this attribute back through reflection, and its first argument becomes
   /// OperationNumber.
   /// </summary>
   [CalTestAlgorithm(705, "Cannon2 Cal NA for RFIO pretest loopback configuration", OperationTypeEnum.Cal, OperationRecoverTypeEnum.Continue)]
   [System.ComponentModel.DesignerCategory("Code")]
	class Cannon20CalNARFIOLoopback : TmrMeasurementModule
   {
      private CalTestAlgorithmAttribute mCalTestAttribute;
      private IConfigurationService mConfigurationService;
      private IStatusService mStatusService;
      private IDatapointService mM9430xDatapointService;

      [ResourceAttribute(ResourceKind.Instrument, "NA")]
      protected Agilent.Etms.Drivers.InstrumentBase NetworkAnalyzer;

      protected CSVDrivingData CalsetSetupCSV;
      protected string CalsetName;
      protected bool ShowHookup;

      public Cannon20CalNARFIOLoopback(IContainer container)
         : base(container)
      {
         // If no attribute is found, mCalTestAttribute stays null and OperationNumber would throw.
         object[] attribs = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
         if (attribs.Length > 0)
         {
            CalTestAlgorithmAttribute calTestAttrib = (CalTestAlgorithmAttribute)attribs[0];
            this.mCalTestAttribute = calTestAttrib;
         }
      }

      public Cannon20CalNARFIOLoopback()
      {
         object[] attribs = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
         if (attribs.Length > 0)
         {
            CalTestAlgorithmAttribute calTestAttrib = (CalTestAlgorithmAttribute)attribs[0];
            this.mCalTestAttribute = calTestAttrib;
         }
      }

      public override int OperationNumber
      {
         get
         {
            return this.mCalTestAttribute.OperationNumber;
         }
      }

      protected IConfigurationService ConfigurationService
      {
         get
         {
            // The service is resolved on first use and cached. A null result is not cached, so it
            // is queried again on the next access.
            if (this.mConfigurationService == null)
               this.mConfigurationService = (IConfigurationService)this.GetService(typeof(IConfigurationService));
            return this.mConfigurationService;
         }
      }
      protected IStatusService StatusService
      {
         get
         {
            if (this.mStatusService == null)
               this.mStatusService = (IStatusService)this.GetService(typeof(IStatusService));
            return this.mStatusService;
         }
      }

      protected IDatapointService M9430xDatapointService
      {
         get
         {
            if (this.mM9430xDatapointService == null)
               this.mM9430xDatapointService = (IDatapointService)this.GetService(typeof(IDatapointService));
            return this.mM9430xDatapointService;
         }
      }

      public override PrimaryOutcome UserRun(object[] passParameters)
      {
         this.Status = default(PrimaryOutcome);
         // NA calset setup.  RFIO has four ports.
         int NAPort1, NAPort2, NAPort3, NAPort4;
         // Each value comes from the CSV row named by CalsetName, so the column headers must match
         // these strings exactly.
         CalsetSetupCSV.GetData(CalsetName, "Port 1", out NAPort1);
         CalsetSetupCSV.GetData(CalsetName, "Port 2", out NAPort2);
         CalsetSetupCSV.GetData(CalsetName, "Port 3", out NAPort3);
         CalsetSetupCSV.GetData(CalsetName, "Port 4", out NAPort4);

         double startfreq;
         double stopfreq;
         int NumPts;
         double NAIFBW;
         int Power;
         CalsetSetupCSV.GetData(CalsetName, "Start Freq (MHz)", out startfreq);
         CalsetSetupCSV.GetData(CalsetName, "Stop Freq (MHz)", out stopfreq);
         CalsetSetupCSV.GetData(CalsetName, "Num Points", out NumPts);
         CalsetSetupCSV.GetData(CalsetName, "IF BW (kHz)", out NAIFBW);
         CalsetSetupCSV.GetData(CalsetName, "Level (dBm)", out Power);

         // Pauses on a dialog until the operator confirms the ECal hookup.
         if (this.ShowHookup)
         {
            MessageBox.Show("Please connect the following test set ports to the ECal unit:\nPort " + NAPort1.ToString() + "\nPort " + NAPort2.ToString() +
               "\nPort " + NAPort3.ToString() + "\nPort " + NAPort4.ToString());
         }

         // configure NA for loopback
         // need to convert to Hz
         startfreq *= 1.0e6;
         // The CSV holds MHz and kHz, while the instrument commands take Hz. For example, 10 MHz
         // becomes 1.0e7 and 30 kHz becomes 30000.
         stopfreq *= 1.0e6;
         NAIFBW *= 1.0e3;	// need to convert to Hz
         this.NetworkAnalyzer.Reset();
         this.NetworkAnalyzer.ClearErrorQueue();
         // Selects and enables the multiport test set, then maps analyzer ports 1–4 to the
         // test-set ports read from the CSV.
         this.NetworkAnalyzer.WriteDevice("SENS:MULT1:NAME \"E5092_X10\"");
         this.NetworkAnalyzer.WriteDevice("SENS:MULT1:STATE ON");
         this.NetworkAnalyzer.WriteDevice("SENS:MULT1:DISPLAY ON");
         this.NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT1 \"" + NAPort1.ToString() + "\"");
         this.NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT2 \"" + NAPort2.ToString() + "\"");
         this.NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT3 \"" + NAPort3.ToString() + "\"");
         this.NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT4 \"" + NAPort4.ToString() + "\"");
         this.NetworkAnalyzer.OperationComplete();

         this.NetworkAnalyzer.WriteDevice("SOUR:POW " + Power.ToString());
         this.NetworkAnalyzer.WriteDevice("SENS:FREQ:START " + startfreq.ToString());
         this.NetworkAnalyzer.WriteDevice("SENS:FREQ:STOP " + stopfreq.ToString());
         this.NetworkAnalyzer.WriteDevice("SENS:SWE:POIN " + NumPts.ToString());
         this.NetworkAnalyzer.WriteDevice("SENS:BAND:RES " + NAIFBW.ToString());
         this.NetworkAnalyzer.OperationComplete();

         // Continuous sweeping is turned off and the trigger source is set to bus, so the analyzer
         // sweeps only when commanded.
         this.NetworkAnalyzer.WriteDevice("INIT:CONT OFF");
         this.NetworkAnalyzer.WriteDevice("TRIG:SOUR BUS");
         this.NetworkAnalyzer.WriteDevice("CALC1:FORM MLOG");
         this.NetworkAnalyzer.WriteDevice("CALC1:MARK1 ON");
         this.NetworkAnalyzer.OperationComplete();

         this.NetworkAnalyzer.WriteDevice(":CALC1:SMO:STAT OFF");
         this.NetworkAnalyzer.OperationComplete();

         // Enables isolation and auto-orientation, then starts a four-port SOLT ECal on ports 1–4.
         this.NetworkAnalyzer.WriteDevice("SENS:CORR:COLL:ECAL:ISOL ON");
         this.NetworkAnalyzer.WriteDevice("SENS:CORR:COLL:ECAL:ORI ON");
         this.NetworkAnalyzer.WriteDevice("SENS:CORR:COLL:ECAL:SOLT4 1,2,3,4");
         // Blocks this thread for 60 s (60000 ms) to give the ECal time to run before completion
         // is checked.
         Thread.Sleep(60000);
         this.NetworkAnalyzer.OperationComplete();
         this.NetworkAnalyzer.WriteDevice("MMEM:STOR:STYP CDST");
         // The file name is built from CalsetName; with "Loopback" it becomes
         // D:\C2RFIO_Loopback.sta on the analyzer.
         this.NetworkAnalyzer.WriteDevice("MMEM:STOR \"D:\\C2RFIO_" + CalsetName + ".sta\"");
         // The outcome depends only on this error number read after the save. The CSV reads and
         // the earlier commands are not checked separately.
         if (this.NetworkAnalyzer.GetErrorNumber() != 0)
            this.Status = PrimaryOutcome.Fail;
         else
            this.Status = PrimaryOutcome.Pass;

         return this.Status;
      }

      protected override void UserAssemble()
      {
         base.UserAssemble();
         this.NetworkAnalyzer = (InstrumentBase)base.SubmoduleService.GetSubmodule(this, "NA", typeof(InstrumentBase), true);
      }

      protected override void UserSetup()
      {
         base.UserSetup();
         // The CSV path is relative to the working directory. "Loopback" is the default row;
         // subclasses replace it after calling this method.
         CalsetSetupCSV = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIONACalSetConfigsCannon20.csv");
         CalsetName = "Loopback";
         string showHookupFlag = this.ConfigurationService.GetFlag("Interactive Debug");
         // Any flag value other than null or exactly "Off" turns the hookup prompt on, so "off" in
         // lower case enables it. Nothing here sets ShowHookup back to false.
         if ((showHookupFlag != null) && (showHookupFlag != "Off"))
            ShowHookup = true;

      }

      protected override void UserCleanup()
      {
         // Resets the analyzer after the run, discarding the live setup; the calibration persists
         // only in the saved file.
         this.NetworkAnalyzer.WriteDevice("*RST");
      }

        #region Deprecated and ObtModuleBase virtual functions

        /// <summary>
        /// The calibration-array hooks do nothing here: GetCalArray returns null and
        /// GetCalArraySize returns 0.
        /// </summary>
        protected override void WriteCalArray(string calArrayName, List<double> array)
      {
         return;
      }

      protected override List<double> GetCalArray(string calArrayName)
      {
         return null;
      }

      protected override void SetCalArraySize(string calArrayName, int size)
      {
         return;
      }

      protected override int GetCalArraySize(string calArrayName)
      {
         return 0;
      }

      protected override void PersistCalArrays()
      {
         return;
      }

      protected override void ApplyCalArrays()
      {
         return;
      }
        #endregion
   }
}
